/*
 * Builds a whole generated file as text in one shared StringBuilder. TransformText writes the
 * usings and the namespace, then every enumeration, then an interface and a class for each complex
 * type. All output goes through WriteLine, which indents four spaces per level. WriteClass walks
 * the same Properties dictionary three times: once for the node fields, once for the constructor
 * registrations and once for the accessors. Each of these therefore comes out in the dictionary's
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Xom.Generator.Templates
{
    /// <summary>
    /// Writes the C# file of one schema: its enumerations, and for each complex type an interface
    /// and a class that keeps its values in XomNode fields and lists them in Properties.
    /// </summary>
    public class FileTemplate
    {
        private readonly IList<XsdComplexType> _complexTypes;
        private readonly IList<XsdEnumerationType> _enumerationTypes;
        private readonly string _nameSpace;
        private readonly StringBuilder _text = new StringBuilder();

        public FileTemplate(IList<XsdComplexType> complexTypes, IList<XsdEnumerationType> enumerationTypes, string nameSpace)
        {
            _complexTypes = complexTypes;
            _enumerationTypes = enumerationTypes;
            _nameSpace = nameSpace;
        }

        public string TransformText()
        {
            // Without clearing, a second call would append a second copy of the file to the first.
            _text.Clear();
            WriteLine(0, "using System;");
            WriteLine(0, "using System.Collections.Generic;");
            WriteLine(0, "using System.Collections.ObjectModel;");
            WriteLine(0, "using System.ComponentModel;");
            WriteLine(0, "using System.Xml.Serialization;");
            WriteLine(0, "using Xom.Elements;");
            WriteLine(0, "");
            // A class without a list property never raises XomCollectionChanged.
            WriteLine(0, "#pragma warning disable 67");
            WriteLine(0, "");
            WriteLine(0, "namespace " + _nameSpace);
            WriteLine(0, "{");
            foreach (XsdEnumerationType enumerationType in _enumerationTypes)
            {
                WriteSummary(1, enumerationType.Description);
                WriteLine(1, "public enum " + enumerationType.Name);
                WriteLine(1, "{");
                foreach (string value in enumerationType.Enumerations)
                {
                    WriteLine(2, "[XmlEnum(\"" + value + "\")]");
                    // The XmlEnum attribute keeps the raw value for the mapper, while FilterName
                    // makes the member identifier; for example "dark-red" gives DarkRed.
                    WriteLine(2, XsdHelper.FilterName(value) + ",");
                }
                WriteLine(1, "}");
                WriteLine(0, "");
            }
            foreach (XsdComplexType complexType in _complexTypes)
            {
                WriteInterface(complexType);
                WriteClass(complexType);
            }
            WriteLine(0, "}");
            return _text.ToString();
        }

        private void WriteInterface(XsdComplexType complexType)
        {
            WriteSummary(1, complexType.Description);
            WriteLine(1, "public interface " + complexType.InterfaceName + " : IXomElement");
            WriteLine(1, "{");
            foreach (XsdTypeReference property in complexType.Properties.Values)
            {
                WriteSummary(2, property.Description);
                // A list gets only a getter, so callers cannot replace the collection the
                // constructor subscribed to.
                WriteLine(2, GetPropertyType(property) + " " + property.Name + (property.IsList ? " { get; }" : " { get; set; }"));
            }
            WriteLine(1, "}");
            WriteLine(0, "");
        }

        private void WriteClass(XsdComplexType complexType)
        {
            WriteSummary(1, complexType.Description);
            WriteLine(1, "public class " + complexType.Name + " : " + complexType.InterfaceName);
            WriteLine(1, "{");
            foreach (XsdTypeReference property in complexType.Properties.Values)
            {
                string nodeType = "XomNode<" + GetPropertyType(property) + ">";
                // Emits a field such as XomNode<string>("customer", false, true, 0), with the
                // flags and Index written as C# literals.
                WriteLine(2, "private readonly " + nodeType + " " + property.PrivateName + " = new " + nodeType + "(\"" + property.XmlName + "\", "
                    + property.GetIsAttributeAsString() + ", " + property.GetIsRequiredAsString() + ", " + property.Index + ");");
            }
            WriteLine(0, "");
            WriteLine(2, "public IXomNode RootNode { get; set; }");
            WriteLine(2, "public IDictionary<string, IXomPropertyInfo> Properties { get; set; }");
            WriteLine(2, "public event PropertyChangedEventHandler PropertyChanged;");
            WriteLine(2, "public event NotifyXomCollectionChangedEventHandler XomCollectionChanged;");
            WriteLine(0, "");
            WriteLine(2, "public " + complexType.Name + "()");
            WriteLine(2, "{");
            WriteLine(3, "Properties = new Dictionary<string, IXomPropertyInfo>();");
            foreach (XsdTypeReference property in complexType.Properties.Values)
            {
                // A list's collection is created and subscribed before it is registered. Its
                // accessor has no setter, so the constructor is the only place it can be made.
                if (property.IsList)
                {
                    WriteLine(3, property.PrivateName + ".Value = new " + GetPropertyType(property) + "();");
                    // The generated lambda names the C# property, for example "Lines", while the
                    // registration below uses the XML key "line".
                    WriteLine(3, property.PrivateName + ".Value.CollectionChanged += (sender, args) => XomCollectionChanged?.Invoke(this, \"" + property.Name + "\", args);");
                }
                // The key is the XML name, which is how the mapper matches attributes and child
                // elements. GetProperty uses the C# name, which must match the accessor written
                // below.
                WriteLine(3, "Properties.Add(\"" + property.XmlName + "\", new XomPropertyInfo<" + GetPropertyType(property) + ">(typeof("
                    + complexType.Name + ").GetProperty(\"" + property.Name + "\"), " + property.PrivateName + "));");
            }
            WriteLine(2, "}");
            foreach (XsdTypeReference property in complexType.Properties.Values)
            {
                WriteLine(0, "");
                WriteSummary(2, property.Description);
                WriteLine(2, "public " + GetPropertyType(property) + " " + property.Name);
                WriteLine(2, "{");
                WriteLine(3, "get { return " + property.PrivateName + ".Value; }");
                // Lists get no setter here either, matching the interface written by
                // WriteInterface.
                if (!property.IsList)
                {
                    WriteLine(3, "set");
                    WriteLine(3, "{");
                    WriteLine(4, property.PrivateName + ".Value = value;");
                    WriteLine(4, "PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(\"" + property.Name + "\"));");
                    WriteLine(3, "}");
                }
                WriteLine(2, "}");
            }
            WriteLine(1, "}");
            WriteLine(0, "");
        }

        /// <summary>
        /// A list holds its items in an ObservableCollection, so that each change can be raised.
        /// </summary>
        private static string GetPropertyType(XsdTypeReference property)
        {
            // For example, a list of lines gives "ObservableCollection<ILine>", and a single value
            // gives its interface or simple type name unchanged.
            return property.IsList ? "ObservableCollection<" + property.TypeInterfaceName + ">" : property.TypeInterfaceName;
        }

        private void WriteSummary(int indent, string description)
        {
            // A null or blank description writes no summary block at all.
            if (string.IsNullOrWhiteSpace(description)) return;
            WriteLine(indent, "/// <summary>");
            // Each non-empty line becomes one trimmed "///" line. "\r\n" splits into an empty
            // entry, which RemoveEmptyEntries drops, so blank lines vanish.
            foreach (string line in description.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                WriteLine(indent, "/// " + line.Trim());
            }
            WriteLine(indent, "/// </summary>");
        }

        private void WriteLine(int indent, string line)
        {
            // Indent level 2 gives eight spaces before the text.
            _text.Append(' ', indent * 4).AppendLine(line);
        }
    }
}
