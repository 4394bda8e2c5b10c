/*
 * Tests the generator end to end. Data/order.xsd is turned into code from a stream, a path and a
 * loaded document. The code is compiled with GeneratedCode.Compile, and the resulting property
 * types are checked by reflection. A small inline schema covers forward type references, untyped
 * leaves and inline enumerations. Other tests check that generated objects raise their events and
 * describe their nodes. The last tests cover how FilterName and GetSimpleBaseType map names and
 * built-in types.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xom.Elements;
using Xom.Generator;
using Xunit;

namespace Xom.Tests
{
    public class BindingGeneratorTests
    {
        [Fact]
        public void StreamsGiveCodeThatCompilesWithTheSchemaTypes()
        {
            string code;
            using (Stream schema = File.OpenRead(GeneratedCode.SchemaPath))
            {
                // Given streams and no folder, Load returns the code strings; Single asserts that
                // one schema gives one file.
                code = BindingGenerator.Load(new[] { schema }, GeneratedCode.NameSpace).Single();
            }
            // The schema's description must reach the generated summary comment.
            Assert.Contains("/// An order of one customer.", code);

            Type order = GeneratedCode.Compile(code).GetType(GeneratedCode.NameSpace + ".Order", true);
            Func<Type, string, Type> typeOf = (type, name) => type.GetProperty(name).PropertyType;
            Assert.Equal(typeof(string), typeOf(order, "Customer"));
            // The optional discount becomes int? while the required Id stays int, as
            // GetSimpleBaseType maps them below.
            Assert.Equal(typeof(int?), typeOf(order, "Discount"));
            Assert.Equal(typeof(int), typeOf(order, "Id"));
            // Generated types exist only in the compiled assembly, so they are compared by name.
            Assert.Equal("ColorEnum", typeOf(order, "Color").Name);
            Assert.Equal("IAddress", typeOf(order, "Address").Name);
            Type lines = typeOf(order, "Lines");
            Assert.Equal(typeof(ObservableCollection<>), lines.GetGenericTypeDefinition());
            Type line = lines.GetGenericArguments()[0];
            Assert.Equal("ILine", line.Name);
            Assert.Equal(typeof(int?), typeOf(line, "Quantity"));
            // Price has its own generated type, whose Value property holds decimal?.
            Assert.Equal(typeof(decimal?), typeOf(typeOf(line, "Price"), "Value"));

            // An element naming a type declared after it, an untyped leaf and an inline enumeration.
            const string parcelSchema = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='parcel' type='parcel' />"
                + "<xs:complexType name='parcel'><xs:sequence><xs:element name='label' /></xs:sequence><xs:attribute name='size'><xs:simpleType>"
                + "<xs:restriction base='xs:string'><xs:enumeration value='small' /></xs:restriction></xs:simpleType></xs:attribute></xs:complexType></xs:schema>";
            using (Stream schema = new MemoryStream(Encoding.UTF8.GetBytes(parcelSchema)))
            {
                code = BindingGenerator.Load(new[] { schema }, GeneratedCode.NameSpace).Single();
            }
            Type parcel = GeneratedCode.Compile(code).GetType(GeneratedCode.NameSpace + ".Parcel", true);
            Assert.Equal("ILabel", typeOf(parcel, "Label").Name);
            Assert.Equal("SizeEnum", typeOf(parcel, "Size").Name);
        }

        [Fact]
        public void PathsAndDocumentsGiveOneFileASchema()
        {
            // Each Load gets its own empty folder, so each folder's listing shows only what that
            // call wrote.
            string byPath = Directory.CreateTempSubdirectory().FullName;
            string byDocument = Directory.CreateTempSubdirectory().FullName;

            BindingGenerator.Load(new[] { GeneratedCode.SchemaPath }, GeneratedCode.NameSpace, byPath);
            BindingGenerator.Load(new[] { XDocument.Load(GeneratedCode.SchemaPath, LoadOptions.SetBaseUri) }, GeneratedCode.NameSpace, byDocument);

            // Exactly one file is written, named after the schema file.
            Assert.Equal(new[] { "order.cs" }, Directory.GetFiles(byPath).Select(Path.GetFileName));
            // A path and a document loaded with its base URI must give identical code.
            Assert.Equal(File.ReadAllText(Path.Combine(byPath, "order.cs")), File.ReadAllText(Path.Combine(byDocument, "order.cs")));
            Assert.Contains("public class Order : IOrder", File.ReadAllText(Path.Combine(byPath, "order.cs")));
        }

        [Fact]
        public void GeneratedObjectsRaiseChangesAndDescribeTheirNodes()
        {
            // The types exist only in the runtime-compiled assembly, so they are built through
            // Activator.
            var order = (IXomElement)Activator.CreateInstance(GeneratedCode.OrderType("Order"));
            string changed = null, collectionChanged = null;
            // Starting at Reset means that seeing Add proves the collection handler ran.
            NotifyCollectionChangedAction action = NotifyCollectionChangedAction.Reset;
            order.PropertyChanged += (sender, args) => changed = args.PropertyName;
            order.XomCollectionChanged += (sender, name, args) =>
            {
                collectionChanged = name;
                action = args.Action;
            };

            order.GetType().GetProperty("Customer").SetValue(order, "Ann");
            dynamic lines = order.GetType().GetProperty("Lines").GetValue(order);
            // dynamic binds Add at runtime to the ObservableCollection<ILine> with a Line
            // instance.
            lines.Add((dynamic)Activator.CreateInstance(GeneratedCode.OrderType("Line")));

            Assert.Equal("Customer", changed);
            Assert.Equal("Lines", collectionChanged);
            Assert.Equal(NotifyCollectionChangedAction.Add, action);
            Assert.Equal("Ann", order.Properties["customer"].Info.GetValue(order));
            Func<string, IXomNode> node = key => (IXomNode)order.Properties[key].GetType().GetProperty("Node").GetValue(order.Properties[key]);
            // Keys are XML names. They are sorted before comparing, so the check does not depend
            // on dictionary order.
            Assert.Equal(new[] { "address", "color", "customer", "discount", "id", "line", "note" }, order.Properties.Keys.OrderBy(key => key));
            // The expected Index values are 0, 10 and 30 for the elements customer, discount and
            // line, and 1000 and 2000 for the attributes id and note.
            Assert.Equal(Tuple.Create("id", true, true, 1000), Describe(node("id")));
            Assert.Equal(Tuple.Create("note", true, false, 2000), Describe(node("note")));
            Assert.Equal(Tuple.Create("customer", false, true, 0), Describe(node("customer")));
            Assert.Equal(Tuple.Create("discount", false, false, 10), Describe(node("discount")));
            Assert.Equal(Tuple.Create("line", false, true, 30), Describe(node("line")));
        }

        /// <summary>
        /// Packing the four values into one tuple lets a single assertion show all of them on
        /// failure.
        /// </summary>
        private static Tuple<string, bool, bool, int> Describe(IXomNode node)
        {
            return Tuple.Create(node.Name, node.IsAttribute, node.IsRequired, node.Index);
        }

        /// <summary>
        /// The cases show the rules: a prefix is dropped, "-" and "." are removed and the next
        /// letter is upper-cased, "_" is kept, and a leading digit gets an underscore.
        /// </summary>
        [Theory]
        [InlineData("tns:Address", "Address")]
        [InlineData("order-line", "OrderLine")]
        [InlineData("color", "Color")]
        [InlineData("dark.red_shade", "DarkRed_shade")]
        [InlineData("1st", "_1st")]
        public void FilterNameGivesAnIdentifier(string name, string expected)
        {
            Assert.Equal(expected, XsdHelper.FilterName(name));
        }

        /// <summary>
        /// The required flag changes only value types: optional xs:int gives int?, while a string
        /// stays string either way. xs:byte is signed, so it maps to sbyte.
        /// </summary>
        [Theory]
        [InlineData("xs:boolean", true, "bool")]
        [InlineData("xs:integer", true, "int")]
        [InlineData("xs:byte", true, "sbyte")]
        [InlineData("xs:unsignedByte", true, "byte")]
        [InlineData("xs:date", true, "DateTime")]
        [InlineData("xs:duration", true, "TimeSpan")]
        [InlineData("xs:int", false, "int?")]
        [InlineData("xs:token", true, "string")]
        [InlineData("xs:anyURI", false, "string")]
        public void GetSimpleBaseTypeMapsBuiltIns(string xsType, bool isRequired, string expected)
        {
            Assert.Equal(expected, XsdHelper.GetSimpleBaseType(xsType, isRequired));
        }
    }
}
