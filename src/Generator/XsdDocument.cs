/*
 * Holds the state of one schema: the parsed XDocument, dictionaries of complex, simple and
 * enumeration types keyed by XML name, namespace URIs keyed by prefix, and the generated code with
 * its output name.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Xom.Generator
{
    public class XsdDocument
    {
        public Dictionary<string, XsdComplexType> ComplexTypes;
        public Dictionary<string, XsdSimpleType> SimpleTypes;
        public Dictionary<string, XsdEnumerationType> EnumerationTypes;
        public Dictionary<string, string> NameSpaces;

        public XDocument XsdFile { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }

        public XsdDocument(XDocument xsdfile, string name)
        {
            XsdFile = xsdfile;
            if (!string.IsNullOrEmpty(name))
            {
                // Keeps the text after the last slash and drops the last extension, so a base URI
                // ending in /schemas/order.xsd gives order; an empty or null name leaves Name
                // null.
                Name = name.Substring(name.LastIndexOf("/") + 1);
                if (Name.Contains(".")) Name = Name.Substring(0, Name.LastIndexOf("."));
            }
            ComplexTypes = new Dictionary<string, XsdComplexType>();
            SimpleTypes = new Dictionary<string, XsdSimpleType>();
            EnumerationTypes = new Dictionary<string, XsdEnumerationType>();
            NameSpaces = new Dictionary<string, string>();
        }
    }
}
