/*
 * Turns XSD schemas into C# source, one block of code per schema. Each Load clears the shared
 * static document list, wraps every schema in an XsdDocument, then runs ReadSchemaElements and
 * GenerateCode, and either returns the code or writes .cs files. Reading has two passes. First
 * every document registers its top-level simple, enumeration and complex types. Then the
 * attributes, content and element groups of each complex type become XsdTypeReference properties,
 * whose types are resolved across all loaded documents. Because the list is static, each run's
 * results replace the previous run's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xom.Generator.Templates;

namespace Xom.Generator
{
    public static class BindingGenerator
    {
        /// <summary>
        /// Holds the documents of the current run and is shared by every step. Each Load clears it
        /// first, so only one run's schemas are held at a time.
        /// </summary>
        static readonly IList<XsdDocument> XsdFiles = new List<XsdDocument>();

        #region Public methods
        ///<summary>
        /// Loads the specified XSD files content.
        ///</summary>
        ///<param name="xsdFiles">The XSD selected files content.</param>
        ///<param name="nameSpace">The wanted name space for the generated code.</param>
        ///<returns>The generated code of each XSD file</returns>
        public static IList<string> Load(IList<Stream> xsdFiles, string nameSpace)
        {
            XsdFiles.Clear();

            foreach (Stream xsdFile in xsdFiles)
            {
                // A stream carries no URI, so the document gets no Name. This overload returns
                // code strings and never needs one.
                XsdFiles.Add(new XsdDocument(XDocument.Load(xsdFile), ""));
            }

            // The steps must run in this order: every type is registered and its details are read
            // before any code is generated from it.
            ReadSchemaElements();
            GenerateCode(nameSpace);
            return CreateCodeStrings();
        }

        ///<summary>
        /// Loads the specified XSD files.
        ///</summary>
        ///<param name="xsdFiles">The paths of the selected XSD files.</param>
        ///<param name="nameSpace">The wanted name space for the generated code.</param>
        ///<param name="directory">The wanted target directory where all .cs files should be stored in.</param>
        public static void Load(IList<string> xsdFiles, string nameSpace, string directory)
        {
            XsdFiles.Clear();

            XDocument xsdDocument;
            foreach (string xsdFile in xsdFiles)
            {
                // SetBaseUri fills BaseUri, and XsdDocument takes the output file name from it.
                xsdDocument = XDocument.Load(xsdFile, LoadOptions.SetBaseUri);
                XsdFiles.Add(new XsdDocument(xsdDocument, xsdDocument.BaseUri));
            }

            ReadSchemaElements();
            GenerateCode(nameSpace);
            CreateCodeFiles(directory);
        }

        ///<summary>
        /// Loads the specified XSD files content.
        ///</summary>
        ///<param name="xsdFiles">The XSD selected files content.</param>
        ///<param name="nameSpace">The wanted name space for the generated code.</param>
        ///<param name="directory">The wanted target directory where all .cs files should be stored in.</param>
        public static void Load(IList<XDocument> xsdFiles, string nameSpace, string directory)
        {
            XsdFiles.Clear();

            foreach (XDocument xsdDocument in xsdFiles)
            {
                // BaseUri is an empty string unless the caller loaded the document with
                // LoadOptions.SetBaseUri; in that case the document gets no Name.
                XsdFiles.Add(new XsdDocument(xsdDocument, xsdDocument.BaseUri));
            }

            ReadSchemaElements();
            GenerateCode(nameSpace);
            CreateCodeFiles(directory);
        }
        #endregion Public methods

        #region Read XSD
        /// <summary>
        /// Runs the first pass over each document: it records the root attributes, then registers
        /// every top-level simpleType, complexType and element. Complex type details are read only
        /// after all documents are registered, so references and renames across documents can
        /// resolve.
        /// </summary>
        private static void ReadSchemaElements()
        {
            foreach (var xsdDocument in XsdFiles)
            {
                foreach (var attribute in xsdDocument.XsdFile.Root.Attributes())
                {
                    // Each root attribute is stored by its local name, so xmlns:xs lands under key
                    // xs, the prefix every later lookup uses to qualify schema element names.
                    // Dictionary.Add throws if two root attributes share a local name.
                    xsdDocument.NameSpaces.Add(attribute.Name.LocalName, attribute.Value);
                }

                // Types come before elements, so an element can rename a type declared after it.
                foreach (var element in xsdDocument.XsdFile.Root.Elements().OrderBy(node => node.Name.LocalName.ToLower() == "element"))
                {
                    // OrderBy is stable and sorts false before true, so non-element children keep
                    // their document order ahead of the elements. Include children are skipped, so
                    // an included schema is only read if it is also passed to Load.
                    if (element.Name.LocalName.ToLower() != "include")
                        CreateXsdType(xsdDocument, element, GetDescription(element));
                }
            }

            ReadAllComplexeTypesDetails();
        }

        /// <summary>
        /// Returns the text of an XML comment that sits directly before the element. It returns an
        /// empty string when there is no previous sibling or when that sibling is anything else,
        /// such as another element.
        /// </summary>
        static string GetDescription(XElement element)
        {
            string result = string.Empty;
            if (element.PreviousNode == null) return result;

            if (element.PreviousNode.GetType() == typeof(XComment))
            {
                result = ((XComment)element.PreviousNode).Value;
            }
            return result;
        }
        #endregion Read XSD

        /// <summary>
        /// Dispatches on the lowercased local name and returns the XML name the type was registered
        /// under. Any other node, such as annotation or attribute, yields an empty string.
        /// </summary>
        private static string CreateXsdType(XsdDocument document, XElement element, string description)
        {
            switch (element.Name.LocalName.ToLower())
            {
                case "simpletype":
                    return ReadSimpleTypes(document, element);
                case "element":
                    return ReadComplexeTypes(document, element, description);
                case "complextype":
                    return ReadComplexeTypes(document, element, description);
            }
            return string.Empty;
        }

        /// <summary>
        /// Registers a simple type and, when its restriction lists enumeration values, also an
        /// enumeration type under the same XML name. For example, a type color that restricts
        /// xs:string with values red and green gets a TypeName from XsdHelper and an enumeration
        /// named after Name with an Enum suffix, holding red then green.
        /// </summary>
        private static string ReadSimpleTypes(XsdDocument document, XElement element)
        {
            // An inline simpleType has no name attribute and takes the name of its element or attribute.
            var newType = new XsdSimpleType((element.Attribute("name") ?? element.Parent.Attribute("name")).Value);
            newType.XsdNode = element;
            var restriction = element.Element("{" + document.NameSpaces["xs"] + "}restriction");
            string baseType;

            if (restriction != null)
            {
                baseType = restriction.Attribute("base").Value;
                // Only a base with the xs: prefix sets TypeName. A restriction of a user type
                // leaves TypeName null, so a reference to this type falls back to the derived name
                // in SetReferenceType.
                if (baseType.StartsWith("xs:"))
                {
                    newType.TypeName = XsdHelper.GetSimpleBaseType(baseType, false);
                }

                foreach (var simpleType in restriction.Elements())
                {
                    if (simpleType.Name.LocalName == "enumeration")
                    {
                        // The first enumeration value creates the enumeration type, and later
                        // values are appended to it.
                        if (!document.EnumerationTypes.ContainsKey(newType.XmlName))
                        {
                            var enumType = new XsdEnumerationType(newType.Name + "Enum");
                            enumType.XsdNode = restriction;
                            document.EnumerationTypes.Add(newType.XmlName, enumType);
                        }
                        document.EnumerationTypes[newType.XmlName].Enumerations.Add(simpleType.Attribute("value").Value);
                    }
                }
            }

            var union = element.Element("{" + document.NameSpaces["xs"] + "}union");
            string memberTypes;
            string[] types;

            if (union != null)
            {
                memberTypes = union.Attribute("memberTypes").Value;
                types = memberTypes.Split(new[] { ' ' });

                // Takes the TypeName of the first member type already registered in this
                // document's SimpleTypes. Members not registered here yet, such as built-in xs:
                // types, later declarations or types from other documents, are passed over.
                foreach (var type in types)
                {
                    if (document.SimpleTypes.ContainsKey(type))
                    {
                        newType.TypeName = document.SimpleTypes[type].TypeName;
                        break;
                    }
                }
            }

            // Dictionary.Add throws when two simple types share an XML name, including inline ones
            // named after their parent.
            document.SimpleTypes.Add(newType.XmlName, newType);
            return newType.XmlName;
        }

        /// <summary>
        /// Registers a complexType, or an element whose details come from its inline complexType. A
        /// childless element whose type attribute names an already registered complex type
        /// registers nothing; instead it renames that type's code name to the element's and keeps
        /// the type's XML key. This works for types declared later in the file because
        /// ReadSchemaElements visits elements last.
        /// </summary>
        private static string ReadComplexeTypes(XsdDocument document, XElement element, string description)
        {
            var newType = new XsdComplexType(element.Attribute("name").Value);
            newType.Description = description;

            var children = element;
            if (children.Name.LocalName.ToLower() == "element")
            {
                if (children.HasElements)
                {
                    // An element that has children but no complexType child, for example only a
                    // simpleType, leaves children null and registers nothing.
                    children = element.Element("{" + document.NameSpaces["xs"] + "}complexType");
                }
                else
                {
                    XAttribute typeRef = children.Attribute("type");
                    if (typeRef != null && document.ComplexTypes.ContainsKey(typeRef.Value))
                    {
                        document.ComplexTypes[typeRef.Value].Name = newType.Name;
                        return newType.XmlName;
                    }
                }
            }

            // A childless element with no type attribute, or one naming a type not registered as
            // complex, arrives here with children still set to the element itself. It is
            // registered with no child nodes, so it gets no properties.
            if (children == null) return string.Empty;

            newType.XsdNode = children;
            document.ComplexTypes.Add(newType.XmlName, newType);
            return newType.XmlName;
        }

        /// <summary>
        /// Builds an attribute property that is required only for use set to required and is never
        /// a list; GetElementType resolves its type.
        /// </summary>
        private static XsdTypeReference ReadAttributeElement(XsdDocument document, XElement element, int index)
        {
            var name = element.Attribute("name");
            var use = element.Attribute("use");
            bool isRequired = (use != null && use.Value == "required");

            var newElement = new XsdTypeReference(name.Value, true, isRequired, false, index);
            GetElementType(document, element, newElement);
            return newElement;
        }

        /// <summary>
        /// Iterates a ToList snapshot because GetElementType can add inline types to ComplexTypes
        /// while details are read, and changing a Dictionary during its enumeration throws.
        /// </summary>
        private static void ReadAllComplexeTypesDetails()
        {
            IList<XsdComplexType> complexTypes;

            foreach (var document in XsdFiles)
            {
                complexTypes = document.ComplexTypes.Values.ToList();
                foreach (XsdComplexType type in complexTypes)
                {
                    ReadComplexeTypesDetails(document, type);
                }
            }
        }

        /// <summary>
        /// Reads one complex type's attributes, simple content and model groups into Properties,
        /// keyed by XML name. Attributes get indexes 1000, 2000 and so on. Each top-level sequence,
        /// choice or all numbers its elements from 0 in steps of 10, so with fewer than 100
        /// elements every attribute sorts after the elements.
        /// </summary>
        private static void ReadComplexeTypesDetails(XsdDocument document, XsdComplexType xsdComplexType)
        {
            int propertyIndex = 1000;
            string subElementName;
            XsdTypeReference xsdPropertyType;
            XElement simpleContent;            
            int contentElementIndex;

            foreach (var subnode in xsdComplexType.XsdNode.Elements())
            {
                subElementName = subnode.Name.LocalName.ToLower();
                switch (subElementName)
                {
                    case "simplecontent":
                        simpleContent = subnode.Element("{" + document.NameSpaces["xs"] + "}extension");

                        // Text content becomes a property named Value with an empty XML name and
                        // index 0, typed from the extension's base. A type can hold only one such
                        // entry because the empty key must be unique.
                        xsdPropertyType = new XsdTypeReference("Value", false, false, false, 0) {Description = GetDescription(subnode), XmlName = ""};
                        GetElementType(document, simpleContent, xsdPropertyType);
                        xsdComplexType.Properties.Add(xsdPropertyType.XmlName, xsdPropertyType);

                        contentElementIndex = 1000;
                        // The extension's attributes are numbered separately from 1000 and get no
                        // description.
                        foreach (var subElementOfSimpleContentElement in simpleContent.Elements())
                        {
                            if (subElementOfSimpleContentElement.Name.LocalName.ToLower() == "attribute")
                            {
                                xsdPropertyType = ReadAttributeElement(document, subElementOfSimpleContentElement, contentElementIndex);
                                xsdComplexType.Properties.Add(xsdPropertyType.XmlName, xsdPropertyType);
                                contentElementIndex += 1000;
                            }
                        }
                        break;
                    case "attribute":
                        xsdPropertyType = ReadAttributeElement(document, subnode, propertyIndex);
                        xsdPropertyType.Description = GetDescription(subnode);
                        xsdComplexType.Properties.Add(xsdPropertyType.XmlName, xsdPropertyType);
                        propertyIndex += 1000;
                        break;
                    // A choice or an all makes each of its elements optional, whatever its
                    // minOccurs says.
                    case "choice":
                        ReadSequenceElements(document, subnode, xsdComplexType, true, 0);
                        break;
                    case "sequence":
                        ReadSequenceElements(document, subnode, xsdComplexType, false, 0);
                        break;
                    case "all":
                        ReadSequenceElements(document, subnode, xsdComplexType, true, 0);
                        break;
                }
            }
        }


        /// <summary>
        /// Adds each element of a sequence, choice or all as a property and returns the next free
        /// index, so nested groups continue the parent's numbering. For example, minOccurs 0 and
        /// maxOccurs unbounded on item give an optional list property with XmlName item and a code
        /// name ending in s. The next element gets this index plus 10.
        /// </summary>
        private static int ReadSequenceElements(XsdDocument document, XElement sequence, XsdComplexType complexType, bool allOptional, int index)
        {
            XAttribute nameAttribute, minOccurs, maxOccurs;
            bool isRequired, isList;

            foreach (var element in sequence.Elements())
            {
                // Matching here is case-sensitive, and any other child, such as any or group, is
                // ignored.
                switch (element.Name.LocalName)
                {
                    case "element":
                        nameAttribute = element.Attribute("name");
                        if (nameAttribute == null)
                        {
                            nameAttribute = element.Attribute("ref");
                            // An element with neither name nor ref is skipped and takes no index.
                            if (nameAttribute == null) continue;
                        }

                        minOccurs = element.Attribute("minOccurs");
                        maxOccurs = element.Attribute("maxOccurs");

                        isRequired = true;
                        isList = false;
                        // Convert.ToUInt32 throws FormatException for non-numeric values;
                        // unbounded is the only text accepted, and only for maxOccurs.
                        if (minOccurs != null && Convert.ToUInt32(minOccurs.Value) == 0)
                        {
                            isRequired = false;
                        }
                        if (maxOccurs != null && (maxOccurs.Value == "unbounded" || Convert.ToUInt32(maxOccurs.Value) > 1))
                        {
                            isList = true;
                        }

                        // allOptional overrides minOccurs, so an element with minOccurs 1 inside a
                        // choice is still optional.
                        if (allOptional) isRequired = false;

                        var newElement = new XsdTypeReference(nameAttribute.Value, false, isRequired, isList, index);
                        newElement.Description = GetDescription(element);
                        GetElementType(document, element, newElement);
                        complexType.Properties.Add(newElement.XmlName, newElement);

                        index += 10;
                        break;
                    case "choice":
                        index = ReadSequenceElements(document, element, complexType, true, index);
                        break;
                    case "sequence":
                        index = ReadSequenceElements(document, element, complexType, false, index);
                        break;
                }
            }
            return index;
        }

        /// <summary>
        /// Resolves a property's type from the first of its type, ref or base attributes, or else
        /// from an inline definition, and writes the names into reference. IsSimpleType is reset
        /// first and is set again only by SetReferenceType.
        /// </summary>
        private static void GetElementType(XsdDocument document, XElement element, XsdTypeReference reference)
        {
            XAttribute typeAttribute = element.Attribute("type");
            reference.IsSimpleType = false;

            if (typeAttribute == null)
            {
                XAttribute referenceAttribute = element.Attribute("ref");
                if (referenceAttribute != null)
                {
                    SetReferenceType(referenceAttribute.Value, reference);
                }
                else
                {
                    XAttribute extensionAttribute = element.Attribute("base");
                    if (extensionAttribute != null)
                    {
                        SetReferenceType(extensionAttribute.Value, reference);
                    }
                    else
                    {
                        // An inline type has no type, ref or base attribute. It is registered
                        // under the element's name and read at once, because the snapshot in
                        // ReadAllComplexeTypesDetails does not contain it. An inline simpleType
                        // is read from the child itself.
                        var typeName = CreateXsdType(document, element.Element("{" + document.NameSpaces["xs"] + "}simpleType") ?? element, GetDescription(element));
                        // Only a complex type needs its details read here; a simple type is
                        // complete once ReadSimpleTypes returns.
                        if (document.ComplexTypes.ContainsKey(typeName))
                        {
                            ReadComplexeTypesDetails(document, document.ComplexTypes[typeName]);                           
                        } 
                        SetReferenceType(typeName, reference);
                    }
                }
            }
            else
            {
                SetReferenceType(typeAttribute.Value, reference);
            }
        }

        /// <summary>
        /// Maps a schema type name to C# names. Built-in xs: types go through XsdHelper with
        /// IsRequired passed along. Other names are looked up in every loaded document in load
        /// order, and a later match overwrites an earlier one. Within one document an enumeration
        /// beats a simple type, which beats a complex type. A simple type with enumerations sits in
        /// both SimpleTypes and EnumerationTypes under one key, so the property gets the
        /// enumeration type.
        /// </summary>
        private static void SetReferenceType(string type, XsdTypeReference reference)
        {
            if (type.StartsWith("xs:"))
            {
                reference.TypeInterfaceName = XsdHelper.GetSimpleBaseType(type, reference.IsRequired);
                reference.TypeName = XsdHelper.GetSimpleBaseType(type, reference.IsRequired);
                reference.IsSimpleType = true;
            }
            else
            {
                foreach (XsdDocument doc in XsdFiles)
                {
                    if (doc.ComplexTypes.ContainsKey(type))
                    {
                        reference.TypeInterfaceName = doc.ComplexTypes[type].InterfaceName;
                        reference.TypeName = doc.ComplexTypes[type].Name;
                    }

                    if (doc.SimpleTypes.ContainsKey(type))
                    {
                        reference.TypeInterfaceName = doc.SimpleTypes[type].TypeName;
                        reference.TypeName = doc.SimpleTypes[type].TypeName;
                        reference.IsSimpleType = true;
                    }

                    if (doc.EnumerationTypes.ContainsKey(type))
                    {
                        reference.TypeInterfaceName = doc.EnumerationTypes[type].Name;
                        reference.TypeName = doc.EnumerationTypes[type].Name;
                        reference.IsSimpleType = true;
                    }
                }
            }

            if (string.IsNullOrEmpty(reference.TypeName))
            {
                string name = XsdHelper.FilterName(type);
                reference.TypeInterfaceName = "I" + name;
                reference.TypeName = name;
            }
        }

        private static IList<string> CreateCodeStrings()
        {
            // Returns one string per document, in load order.
            return XsdFiles.Select(document => document.Code).ToList();
        }

        /// <summary>
        /// Writes each document's code to a file named after its Name with .cs in directory;
        /// File.WriteAllText replaces any file already there.
        /// </summary>
        private static void CreateCodeFiles(string directory)
        {
            string filename;
            foreach (var document in XsdFiles)
            {
                filename = document.Name + ".cs";
                File.WriteAllText(Path.Combine(directory, filename), document.Code);
            }
        }

        /// <summary>
        /// Hands each document's complex and enumeration types to FileTemplate. Simple types are
        /// not passed, because references already carry their resolved C# type names.
        /// </summary>
        private static void GenerateCode(string nameSpace)
        {
            IList<XsdComplexType> complexTypes;
            IList<XsdEnumerationType> enumerationTypes;

            foreach (var document in XsdFiles)
            {
                complexTypes = document.ComplexTypes.Values.ToList();
                enumerationTypes = document.EnumerationTypes.Values.ToList();
                var template = new FileTemplate(complexTypes, enumerationTypes, nameSpace);
                document.Code = template.TransformText();
            }
        }
    }
}
