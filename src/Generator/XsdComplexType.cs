using System.Collections.Generic;

namespace Xom.Generator
{
    public class XsdComplexType : XsdType, IXsdType
    {
        /// <summary>
        /// Built from Name, so renaming the type also renames its interface.
        /// </summary>
        public string InterfaceName
        {
            get { return "I" + Name; }
        }
        /// <summary>
        /// Keyed by each property's XmlName, so Add throws on a duplicate.
        /// </summary>
        public IDictionary<string, XsdTypeReference> Properties { get; set; }

        public XsdComplexType(string name) : base(name)
        {
            Properties = new Dictionary<string, XsdTypeReference>();
        }

    }
}
