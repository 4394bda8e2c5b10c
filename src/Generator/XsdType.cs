/*
 * Base of the generated types: XmlName keeps the schema name unchanged, while every assignment to
 * Name, the constructor's included, passes through XsdHelper.FilterName.
 */
using System.Xml.Linq;

namespace Xom.Generator
{
    public abstract class XsdType : IXsdType
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = XsdHelper.FilterName(value); }
        }
        public string XmlName { get; set; }
        public XElement XsdNode { get; set; }
        public string Description { get; set; }
        
        protected XsdType(string name)
        {
            XmlName = name;
            Name = name;
            Description = string.Empty;
        }
    }
}
