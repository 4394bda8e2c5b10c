/*
 * Maps between XML and generated objects in both directions. Every Load overload ends in an
 * XDocument passed to ReadElement. ReadElement creates the class, walks its Properties map and
 * fills each property from the element's text, an attribute or child elements, recursing for
 * nested element types. Create and Save go the other way through WriteElement. _element is the
 * state they share: Load and Create set it, and Save writes it, so calling Save before either
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xom.Elements;

namespace Xom
{
    /// <summary>
    /// Reads XML into generated objects through their Properties map and writes them back. Save
    /// writes the object last loaded or created, as it is now.
    /// </summary>
    public class XmlObjectMapper : IXmlObjectMapper
    {
        /// <summary>
        /// Replaced by every Load and Create. The object is kept by reference, so later edits to it
        /// show up in Save.
        /// </summary>
        private IXomElement _element;

        public object Load(string filename, Type type)
        {
            return Load(XDocument.Load(filename), type);
        }

        public object Load(XDocument xmlfile, Type type)
        {
            _element = ReadElement(xmlfile.Root, type);
            return _element;
        }

        public object Load(XmlNode xmlNode, Type type)
        {
            // The node is re-read through XmlNodeReader as a new document, so that node becomes
            // the root.
            return Load(XDocument.Load(new XmlNodeReader(xmlNode)), type);
        }

        public void Save(string filename)
        {
            // The root name is the one stored at load or create time. A namespaced root such as
            // "{urn:orders}order" is parsed back into the same namespace by XName.Get.
            Create(_element, filename, GetRootNodeName());
        }

        public string Save()
        {
            return Create(_element, GetRootNodeName()).ToString();
        }

        public object Parse(string text, Type type)
        {
            return Load(XDocument.Parse(text), type);
        }

        public void Create(IXomElement element, string filename, string rootNodeName)
        {
            Create(element, rootNodeName).Save(filename);
        }

        /// <summary>
        /// rootNodeName may be "{namespace}name"; the child elements then take that namespace.
        /// </summary>
        public XDocument Create(IXomElement element, string rootNodeName)
        {
            // XName.Get accepts the expanded "{namespace}name" form as well as a plain name.
            var root = new XElement(XName.Get(rootNodeName));
            WriteElement(element, root);
            // After saving, RootNode points at the newly written tree, not the one originally
            // loaded.
            element.RootNode = CreateRootNode(root);
            _element = element;
            return new XDocument(root);
        }

        private string GetRootNodeName()
        {
            if (_element == null) throw new InvalidOperationException("Nothing was loaded or created that could be saved.");
            return _element.RootNode.Name;
        }

        private static IXomNode CreateRootNode(XElement root)
        {
            // The name uses XName's expanded string, so a namespace appears in braces. A root node
            // is never an attribute and never required.
            return new XomNode<XElement>(root.Name.ToString(), false, false, 0) { Value = root };
        }

        /// <summary>
        /// type is a generated class, or its interface I&lt;Name&gt;, whose class is &lt;Name&gt; beside it.
        /// </summary>
        private static IXomElement ReadElement(XElement xml, Type type)
        {
            if (type.IsInterface)
            {
                // Drops the first character of the interface name and looks in the same assembly.
                // Xom.Example.IOrder becomes Xom.Example.Order. Passing true makes a missing class
                // throw instead of returning null.
                type = type.Assembly.GetType(type.Namespace + "." + type.Name.Substring(1), true);
            }
            // The parameterless constructor is what builds Properties, so it must run before the
            // loop below.
            var element = (IXomElement)Activator.CreateInstance(type);
            element.RootNode = CreateRootNode(xml);

            foreach (KeyValuePair<string, IXomPropertyInfo> property in element.Properties)
            {
                PropertyInfo info = property.Value.Info;
                if (property.Key.Length == 0)
                {
                    // The key "" is the element's text, as in a simpleContent type.
                    if (xml.Value.Length > 0) info.SetValue(element, ReadValue(xml.Value, info.PropertyType));
                    continue;
                }

                IXomNode node = GetNode(property.Value);
                // Attributes are looked up by the key with no namespace, as unprefixed attributes
                // carry none.
                XAttribute attribute = node.IsAttribute ? xml.Attribute(property.Key) : null;
                string localName = GetLocalName(property.Key);
                // Children match by local name only, so the document's namespace never has to
                // agree with the key's prefix.
                IList<XElement> children = node.IsAttribute ? new List<XElement>() : xml.Elements().Where(child => child.Name.LocalName == localName).ToList();
                // An optional node that is absent keeps its default: null for a nullable type, and
                // the empty collection for a list.
                if (attribute == null && children.Count == 0)
                {
                    if (node.IsRequired) throw new XmlException("The required node '" + property.Key + "' is missing in '" + xml.Name + "'.");
                    continue;
                }

                if (attribute != null)
                {
                    info.SetValue(element, ReadValue(attribute.Value, info.PropertyType));
                }
                else if (typeof(IList).IsAssignableFrom(info.PropertyType))
                {
                    // The list comes from the getter and items are appended to it, which relies on
                    // the constructor having created it.
                    var list = (IList)info.GetValue(element);
                    // ObservableCollection<ILine> gives ILine, which ReadChild turns into a Line
                    // through the interface rule above.
                    Type itemType = info.PropertyType.GetGenericArguments()[0];
                    foreach (XElement child in children)
                    {
                        list.Add(ReadChild(child, itemType));
                    }
                }
                else
                {
                    // Only the first matching child is read into a single-valued property. Any
                    // later ones are ignored.
                    info.SetValue(element, ReadChild(children[0], info.PropertyType));
                }
            }
            return element;
        }

        private static object ReadChild(XElement child, Type type)
        {
            // Element types recurse with a fresh RootNode of their own. Anything else is converted
            // from the child's text.
            return typeof(IXomElement).IsAssignableFrom(type) ? ReadElement(child, type) : ReadValue(child.Value, type);
        }

        private static object ReadValue(string text, Type type)
        {
            // int? becomes int here. The boxed int that results can still be assigned to the int?
            // property.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                // Text is compared with each member's XmlEnum name, not its C# name, so "dark-red"
                // finds DarkRed.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (GetXmlEnumName(field) == text) return field.GetValue(null);
                }
                throw new XmlException("'" + text + "' is no value of " + type.Name + ".");
            }
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
            // The invariant culture makes "1.5" parse as 1.5 whatever the machine's culture is.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the properties in Index order; null values and empty lists are left out.
        /// </summary>
        private static void WriteElement(IXomElement element, XElement target)
        {
            // OrderBy is stable, so properties with equal Index keep their dictionary order. In
            // Order, customer (0) precedes line (10).
            foreach (KeyValuePair<string, IXomPropertyInfo> property in element.Properties.OrderBy(property => GetNode(property.Value).Index))
            {
                object value = property.Value.Info.GetValue(element);
                // An unset nullable such as a missing discount is skipped. An empty list is not
                // null but adds no children in the loop.
                if (value == null) continue;

                if (property.Key.Length == 0)
                {
                    target.Add(WriteValue(value));
                }
                else if (GetNode(property.Value).IsAttribute)
                {
                    // The attribute is created in no namespace, matching how it is read.
                    target.SetAttributeValue(property.Key, WriteValue(value));
                }
                else
                {
                    // The child takes its parent's namespace and drops any prefix from the key, so
                    // a namespaced root keeps its whole tree in that namespace.
                    XName name = target.Name.Namespace + GetLocalName(property.Key);
                    // A single value is wrapped in a one-item array so that single values and
                    // lists share one loop. A string is not an IList, so it is wrapped too.
                    foreach (object item in value as IList ?? new[] { value })
                    {
                        var child = new XElement(name);
                        var childElement = item as IXomElement;
                        if (childElement != null) WriteElement(childElement, child);
                        else child.Value = WriteValue(item);
                        target.Add(child);
                    }
                }
            }
        }

        private static string WriteValue(object value)
        {
            // Finds the field named after the member and writes its XmlEnum name.
            // StatusEnum.Shipped becomes "shipped".
            if (value is Enum) return GetXmlEnumName(value.GetType().GetField(value.ToString()));
            if (value is bool) return XmlConvert.ToString((bool)value);
            if (value is DateTime) return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is TimeSpan) return XmlConvert.ToString((TimeSpan)value);
            // Invariant formatting writes 1.5m as "1.5", so the text reads back through ReadValue.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string GetXmlEnumName(FieldInfo field)
        {
            return field.GetCustomAttribute<XmlEnumAttribute>().Name;
        }

        /// <summary>
        /// The map holds the non-generic IXomPropertyInfo, so its typed Node is read by reflection.
        /// </summary>
        private static IXomNode GetNode(IXomPropertyInfo property)
        {
            // Node is declared on the generic IXomPropertyInfo<T>, so it is fetched by name.
            return (IXomNode)property.GetType().GetProperty("Node").GetValue(property);
        }

        /// <summary>
        /// A ref element's key keeps its prefix, e.g. "tns:line"; the XML matches the local name.
        /// </summary>
        private static string GetLocalName(string key)
        {
            // With no colon, IndexOf returns -1 and the whole key is kept. "tns:line" gives
            // "line".
            return key.Substring(key.IndexOf(':') + 1);
        }
    }
}
