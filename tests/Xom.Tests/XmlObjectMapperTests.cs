/*
 * Tests XmlObjectMapper against the classes generated from the order schema. The sample holds
 * attributes, enum text, an optional element and two lines, only the first with a price. The tests
 * cover loading from every source, creating a new document, and saving after edits. They also
 * check the exact round-trip, a missing required node and a namespaced document. Orders are
 * handled as dynamic because their types exist only in the runtime-compiled assembly.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Xom.Elements;
using Xunit;

namespace Xom.Tests
{
    public class XmlObjectMapperTests
    {
        private const string OrderXml =
            "<order id=\"7\" note=\"rush\">" +
            "<customer>Ann</customer><discount>5</discount><color>dark-red</color>" +
            "<line><product>Pen</product><quantity>2</quantity><price currency=\"EUR\">1.5</price></line>" +
            "<line><product>Ink</product><quantity>1</quantity></line>" +
            "</order>";

        /// <summary>
        /// The interface is passed deliberately so the mapper must resolve it to the Order class.
        /// </summary>
        private static readonly Type OrderInterface = GeneratedCode.OrderType("IOrder");

        [Theory]
        [InlineData("file")]
        [InlineData("document")]
        [InlineData("node")]
        [InlineData("text")]
        public void LoadReadsTheRootIntoTheGeneratedClass(string source)
        {
            var mapper = new XmlObjectMapper();
            object loaded;
            // Each case goes through a different public entry point, and all must yield the same
            // object.
            switch (source)
            {
                case "file":
                    string path = Path.GetTempFileName();
                    File.WriteAllText(path, OrderXml);
                    loaded = mapper.Load(path, OrderInterface);
                    break;
                case "document":
                    loaded = mapper.Load(XDocument.Parse(OrderXml), OrderInterface);
                    break;
                case "node":
                    var document = new XmlDocument();
                    document.LoadXml(OrderXml);
                    loaded = mapper.Load(document.DocumentElement, OrderInterface);
                    break;
                default:
                    loaded = mapper.Parse(OrderXml, OrderInterface);
                    break;
            }

            dynamic order = loaded;
            Assert.Equal("Order", loaded.GetType().Name);
            Assert.Equal(7, order.Id);
            Assert.Equal("Ann", order.Customer);
            Assert.Equal(2, order.Lines.Count);
            Assert.Equal(1.5m, order.Lines[0].Price.Value);
            Assert.Equal("order", ((IXomElement)loaded).RootNode.Name);
            // Nested objects get their own RootNode too, here wrapping the second line element.
            Assert.Equal("line", ((XElement)((dynamic)((IXomElement)order.Lines[1]).RootNode).Value).Name.LocalName);
        }

        [Fact]
        public void CreateWritesANewDocumentToAFile()
        {
            dynamic order = Activator.CreateInstance(GeneratedCode.OrderType("Order"));
            order.Id = 3;
            order.Customer = "Bob";
            dynamic line = Activator.CreateInstance(GeneratedCode.OrderType("Line"));
            line.Product = "Pen";
            line.Quantity = 4;
            order.Lines.Add(line);
            string path = Path.GetTempFileName();

            new XmlObjectMapper().Create((IXomElement)order, path, "order");

            // Color is never set, yet it is written. The non-nullable enum holds a value and
            // writes as "dark-red", while the unset Discount is null and left out.
            Assert.Equal("<order id=\"3\"><customer>Bob</customer><color>dark-red</color><line><product>Pen</product><quantity>4</quantity></line></order>",
                XDocument.Load(path).ToString(SaveOptions.DisableFormatting));
            Assert.Equal("order", ((IXomElement)order).RootNode.Name);
        }

        [Fact]
        public void SaveWritesTheLoadedObjectWithItsChanges()
        {
            var mapper = new XmlObjectMapper();
            // Saving before anything was loaded or created throws.
            Assert.Throws<InvalidOperationException>(() => mapper.Save());
            dynamic order = mapper.Parse(OrderXml, OrderInterface);
            order.Customer = "Cy";
            // Removing from the collection is enough for Save to drop that line.
            order.Lines.RemoveAt(1);
            string path = Path.GetTempFileName();

            mapper.Save(path);

            XElement saved = XDocument.Load(path).Root;
            Assert.Equal("Cy", saved.Element("customer").Value);
            Assert.Single(saved.Elements("line"));
            // The no-argument Save gives the same text that was written to the file.
            Assert.Equal(saved.ToString(), mapper.Save());
        }

        [Fact]
        public void SaveRoundTripsEnumsNumbersAndListOrder()
        {
            var mapper = new XmlObjectMapper();
            dynamic order = mapper.Parse(OrderXml, OrderInterface);

            Assert.Equal("DarkRed", order.Color.ToString());
            Assert.Equal(5, order.Discount);
            Assert.Equal("Ink", order.Lines[1].Product);
            // DeepEquals also compares order, so this relies on Index ordering reproducing the
            // original sequence of attributes and children.
            Assert.True(XNode.DeepEquals(XElement.Parse(OrderXml), XElement.Parse(mapper.Save())), mapper.Save());

            // With the optional element gone, the property stays null and nothing is written for
            // it.
            order = mapper.Parse(OrderXml.Replace("<discount>5</discount>", ""), OrderInterface);
            Assert.Null(order.Discount);
            Assert.DoesNotContain("discount", mapper.Save());
        }

        [Fact]
        public void AMissingRequiredNodeThrows()
        {
            // customer is required, so loading without it throws, and the message names the key.
            var exception = Assert.Throws<XmlException>(() => new XmlObjectMapper().Parse(OrderXml.Replace("<customer>Ann</customer>", ""), OrderInterface));

            Assert.Contains("customer", exception.Message);
        }

        [Fact]
        public void ANamespacedDocumentReadsAndWrites()
        {
            var mapper = new XmlObjectMapper();
            // The default namespace on the root applies to every child element but not to
            // attributes.
            string xml = OrderXml.Replace("<order ", "<order xmlns=\"urn:orders\" ");

            dynamic order = mapper.Parse(xml, OrderInterface);

            Assert.Equal("Pen", order.Lines[0].Product);
            Assert.Equal("{urn:orders}order", ((IXomElement)order).RootNode.Name);
            XNamespace orders = "urn:orders";
            XElement saved = XElement.Parse(mapper.Save());
            // Written children inherit the root's namespace from WriteElement.
            Assert.Equal("Pen", saved.Element(orders + "line").Element(orders + "product").Value);
            // Attributes are found with no namespace.
            Assert.Equal("7", saved.Attribute("id").Value);
        }
    }
}
