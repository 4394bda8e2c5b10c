/*
 * An enumeration to generate, holding its allowed values in the order the schema lists them.
 */
using System.Collections.Generic;

namespace Xom.Generator
{
    public class XsdEnumerationType : XsdType, IXsdType
    {
        public IList<string> Enumerations { get; set; }

        public XsdEnumerationType(string name) : base(name)
        {
            Enumerations = new List<string>();
        }
    }
}
