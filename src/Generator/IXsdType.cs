/*
 * Common shape of generated schema types: code name, XML name, schema node and description.
 */
using System.Xml.Linq;

namespace Xom.Generator
{
    public interface IXsdType
    {
        string Name { get; set; }
        string XmlName { get; set; }
        XElement XsdNode { get; set; }
        string Description { get; set; }
    }
}
