/*
 * Describes one property of a generated complex type: its XML name and role, its ordering Index,
 * and the C# type and interface names that BindingGenerator resolves after construction.
 */
using System.Globalization;

namespace Xom.Generator
{
    public class XsdTypeReference
    {
        public string Name { get; set; }
        public bool IsAttribute { get; set; }
        public bool IsRequired { get; set; }
        public string XmlName { get; set; }
        public bool IsList { get; set; }
        public bool IsSimpleType { get; set; }
        public int Index { get; set; }
        public string Description { get; set; }

        public string TypeInterfaceName { get; set; }
        public string TypeName { get; set; }

        public string PrivateName
        {
            // Builds the backing field name from Name by lowercasing the first character and
            // adding an underscore, so OrderDate gives _orderDate.
            get { return "_" + char.ToLowerInvariant(Name[0]) + Name.Substring(1); }
        }

        public XsdTypeReference(string name, bool isAttribute, bool isRequired, bool isList, int index)
        {
            Name = XsdHelper.FilterName(name);
            // A list gets a trailing s on its code name only, while XmlName keeps the name exactly
            // as the schema wrote it.
            if (isList) Name += "s";
            XmlName = name;
            IsAttribute = isAttribute;
            Index = index;
            IsList = isList;
            IsRequired = isRequired;
            Description = string.Empty;
            TypeInterfaceName = string.Empty;
            TypeName = string.Empty;
        }

        public string GetIsAttributeAsString()
        {
            // Gives true or false in lowercase, independent of culture, in the form of a C#
            // literal.
            return IsAttribute.ToString(CultureInfo.InvariantCulture).ToLower();
        }
        public string GetIsRequiredAsString()
        {
            return IsRequired.ToString(CultureInfo.InvariantCulture).ToLower();
        }
    }

}
