/*
 * Round-trips test items through the XML and JSON serializers that WrapperSerializerType builds
 * for a type, and checks what the stored form holds. Each test gets a wrapper for one serializer
 * kind and item type, writes an item with GetDataForObject and reads it back with
 * GetObjectForData. The version tests do this twice: the second write of a changed item leaves one
 * entry in Versions, and GetItemVersion rebuilds the earlier item from it. Order covers most
 * property shapes: an external ID, an indexed property, a nested item, lists, a reference, a
 * DontSerialize property and a version history. Ticket and Shelf add private setters, a renamed
 * property and a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Serializer;
using GALVELIA.Simple;
using MongoDB.Bson;
using Xunit;

namespace GALVELIA.Tests
{
    public enum AddressKind { None, Home, Work }

    [CIP4Item]
    public class Address
    {
        public string City { get; set; }
        public AddressKind Kind { get; set; }
        public List<string> Lines { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// Customer is only the target type of Order.Buyer; no test stores one.
    /// </summary>
    [CIP4Item(Collection = "Customers")]
    public class Customer
    {
        [CIP4ExternalID]
        public string Id { get; set; }
    }

    [CIP4Item(Collection = "Orders")]
    public class Order
    {
        [CIP4ExternalID]
        public string Name { get; set; }
        /// <summary>
        /// Being indexed puts Quantity in GetKeys, after the external ID.
        /// </summary>
        [CIP4Property(IsIndexed = true)]
        public int Quantity { get; set; }
        public double Price { get; set; }
        public DateTime Placed { get; set; }
        public Address ShipTo { get; set; }
        public List<string> Tags { get; set; }
        public CIP4ReferenceType<Customer> Buyer { get; set; }
        /// <summary>
        /// Neither serializer writes this, so every Order read back has Notes null.
        /// </summary>
        [CIP4Property(DontSerialize = true)]
        public List<string> Notes { get; set; }
        /// <summary>
        /// Null on a new Order; after an item is loaded, changed and written again, it reads back
        /// holding one version.
        /// </summary>
        public CIP4ItemVersionsType Versions { get; set; }
    }

    [CIP4Item(Collection = "Tickets")]
    public class Ticket
    {
        [CIP4ExternalID]
        public string Code { get; set; }
        /// <summary>
        /// Stored under the name Line and set only through Place, so reading it back needs both the
        /// other name and the private setter.
        /// </summary>
        [CIP4Property(SerializeAs = "Line")]
        public string Row { get; private set; }
        public int Seat { get; private set; }
        public void Place(string row, int seat) { Row = row; Seat = seat; }
        public CIP4ItemVersionsType Versions { get; set; }
    }

    [CIP4Item(Collection = "Shelves")]
    public class Shelf
    {
        [CIP4ExternalID]
        public string Name { get; set; }
        public Dictionary<string, int> Counts { get; set; }
        public CIP4ItemVersionsType Versions { get; set; }
    }

    public class SerializerTests
    {
        /// <summary>
        /// The test assembly's folder, given to every wrapper; the compiled serializer DLL is
        /// written there, as ASecondWrapperReusesTheCompiledSerializer checks.
        /// </summary>
        private static readonly string Location = Path.GetDirectoryName(typeof(Order).Assembly.Location);

        private static WrapperSerializerType Wrapper(SerializerKindEnum kind)
        {
            return new WrapperSerializerType(kind, typeof(Order), Location, CIP4ItemAttribute.GetAttribute(typeof(Order)), null);
        }

        private static Order NewOrder()
        {
            return new Order
            {
                Name = "o_1", Quantity = 2, Price = 0.1, Placed = new DateTime(2020, 5, 6, 7, 8, 9),
                ShipTo = new Address { City = "Gent", Kind = AddressKind.Work, Lines = new List<string> { "Veldstraat 1" }, Number = 9 },
                Tags = new List<string> { "a", "b" },
                Buyer = new CIP4ReferenceType<Customer> { TargetExternalID = "c7" },
                Notes = new List<string> { "not stored" },
            };
        }

        /// <summary>
        /// Compares every stored field, including the nested Address and the list contents, and
        /// requires Notes to come back null; Versions is not compared.
        /// </summary>
        private static void AssertSameOrder(Order expected, Order actual)
        {
            Assert.Equal(new object[] { expected.Name, expected.Quantity, expected.Price, expected.Placed, expected.Buyer.TargetExternalID },
                new object[] { actual.Name, actual.Quantity, actual.Price, actual.Placed, actual.Buyer.TargetExternalID });
            Assert.Equal(expected.Tags, actual.Tags);
            Assert.Equal(new object[] { expected.ShipTo.City, expected.ShipTo.Kind, expected.ShipTo.Number }, new object[] { actual.ShipTo.City, actual.ShipTo.Kind, actual.ShipTo.Number });
            Assert.Equal(expected.ShipTo.Lines, actual.ShipTo.Lines);
            Assert.Null(actual.Notes);
        }

        [Fact]
        public void XmlRoundTripGivesAnEqualItem()
        {
            ISerializerType xml = Wrapper(SerializerKindEnum.Xml);
            Order order = NewOrder();
            // For the Xml kind the data is the item element as text.
            string text = (string)xml.GetDataForObject(order);

            XElement item = XElement.Parse(text);
            // The external ID is written with the underscore of "o_1" escaped as %5f, while Name
            // itself reads back as "o_1".
            Assert.Equal("o%5f1", item.Element(XName.Get("ExternalID", Globals.ciiNS)).Value);
            // GetObjectForData accepts both the parsed element and the raw text.
            AssertSameOrder(order, (Order)xml.GetObjectForData(item));
            AssertSameOrder(order, (Order)xml.GetObjectForData(text));
        }

        [Fact]
        public void JsonRoundTripGivesAnEqualItemWithoutDontSerializeProperties()
        {
            ISerializerType json = Wrapper(SerializerKindEnum.JSon);
            Order order = NewOrder();
            // For the JSon kind the data is a BsonDocument, with the ID under _id and the
            // properties in a nested document named after the type.
            BsonDocument doc = (BsonDocument)json.GetDataForObject(order);

            Assert.Equal("o%5f1", doc["_id"].AsString);
            Assert.False(doc["Order"].AsBsonDocument.Contains("Notes"));
            AssertSameOrder(order, (Order)json.GetObjectForData(doc));
            // The document's JSON text reads back the same as the document itself.
            AssertSameOrder(order, (Order)json.GetObjectForData(doc.ToJson()));
        }

        [Fact]
        public void IdsKeysAndPathsComeFromTheGeneratedSerializer()
        {
            foreach (SerializerKindEnum kind in new[] { SerializerKindEnum.Xml, SerializerKindEnum.JSon })
            {
                ISerializerType serializer = Wrapper(kind);
                Order order = NewOrder();
                Assert.Equal("o%5f1", serializer.GetExternalID(order).ToString());
                // Keys are property names paired with a position: the external ID at 0, then the
                // indexed Quantity at 1.
                Assert.Equal(new[] { new KeyValuePair<string, int>("Name", 0), new KeyValuePair<string, int>("Quantity", 1) }, serializer.GetKeys());
                // Paths are dotted property names resolved on the object; "ExternalID" names the
                // ID rather than a property, and a reference such as Buyer is not resolved but
                // throws.
                Assert.Equal("Gent", serializer.GetValueForPath(order, "ShipTo.City"));
                Assert.Equal(2, serializer.GetValueForPath(order, "Quantity"));
                Assert.Equal("o%5f1", serializer.GetValueForPath(order, "ExternalID").ToString());
                Assert.Throws<NotImplementedException>(() => serializer.GetValueForPath(order, "Buyer"));
                // A new Order has no version history and reports -1.
                Assert.Equal(-1, serializer.GetVersionNumber(order));
            }
        }

        [Fact]
        public void ASavedChangeKeepsThePreviousVersion()
        {
            foreach (SerializerKindEnum kind in new[] { SerializerKindEnum.Xml, SerializerKindEnum.JSon })
            {
                ISerializerType serializer = Wrapper(kind);
                // Writing and reading once gives an item as loaded from the store; changing it and
                // writing again is what records the previous values.
                Order loaded = (Order)serializer.GetObjectForData(serializer.GetDataForObject(NewOrder()));
                loaded.Quantity = 5;
                loaded.Tags.Add("c");
                // An appended element and a replaced one, so the previous version must undo an
                // insert and a change in the same list.
                loaded.Tags[0] = "z";

                Order reloaded = (Order)serializer.GetObjectForData(serializer.GetDataForObject(loaded));
                Assert.Equal(new[] { "z", "b", "c" }, reloaded.Tags);
                KeyValuePair<long, CIP4ItemVersionType> version = reloaded.Versions.Versions.Single();
                // Rebuilds the earlier item from the version key, the current item and the stored
                // values; it matches the first write, with Quantity 2, Tags a and b, and Notes
                // still null.
                Order previous = (Order)serializer.GetItemVersion(version.Key, reloaded, version.Value.Values);
                Assert.Equal(2, previous.Quantity);
                Assert.Equal(new[] { "a", "b" }, previous.Tags);
                Assert.Equal("o_1", previous.Name);
                Assert.Null(previous.Notes);
            }
        }

        [Fact]
        public void PropertiesWithPrivateSettersAreReadBack()
        {
            var ticket = new Ticket { Code = "t1" };
            ticket.Place("B", 7);
            ISerializerType xml = new WrapperSerializerType(SerializerKindEnum.Xml, typeof(Ticket), Location, CIP4ItemAttribute.GetAttribute(typeof(Ticket)), null);
            // Row and Seat have private setters, yet the read-back item holds "B" and 7.
            Ticket back = (Ticket)xml.GetObjectForData(xml.GetDataForObject(ticket));
            Assert.Equal(("B", 7), (back.Row, back.Seat));
        }

        [Fact]
        public void APrivateSetterStoredUnderAnotherNameIsRebuiltInThePreviousVersion()
        {
            var ticket = new Ticket { Code = "t1" };
            ticket.Place("B", 7);
            ISerializerType json = new WrapperSerializerType(SerializerKindEnum.JSon, typeof(Ticket), Location, CIP4ItemAttribute.GetAttribute(typeof(Ticket)), null);
            Ticket loaded = (Ticket)json.GetObjectForData(json.GetDataForObject(ticket));
            // Place goes through the private setters, so both Row, stored as Line, and Seat change
            // from B and 7 to C and 8.
            loaded.Place("C", 8);

            Ticket reloaded = (Ticket)json.GetObjectForData(json.GetDataForObject(loaded));
            KeyValuePair<long, CIP4ItemVersionType> version = reloaded.Versions.Versions.Single();
            Ticket previous = (Ticket)json.GetItemVersion(version.Key, reloaded, version.Value.Values);
            // The previous version has to be rebuilt through the private setters and the Line name
            // to give back "B" and 7.
            Assert.Equal(("B", 7), (previous.Row, previous.Seat));
        }

        [Fact]
        public void AChangedDictionaryValueIsKeptInThePreviousVersion()
        {
            ISerializerType json = new WrapperSerializerType(SerializerKindEnum.JSon, typeof(Shelf), Location, CIP4ItemAttribute.GetAttribute(typeof(Shelf)), null);
            Shelf loaded = (Shelf)json.GetObjectForData(json.GetDataForObject(new Shelf { Name = "s1", Counts = new Dictionary<string, int> { { "pen", 2 }, { "ink", 5 } } }));
            // Only the value under "pen" changes, from 2 to 3; the keys stay the same.
            loaded.Counts["pen"] = 3;

            Shelf reloaded = (Shelf)json.GetObjectForData(json.GetDataForObject(loaded));
            KeyValuePair<long, CIP4ItemVersionType> version = reloaded.Versions.Versions.Single();
            Shelf previous = (Shelf)json.GetItemVersion(version.Key, reloaded, version.Value.Values);
            // The previous version holds the old 2 and the untouched "ink" entry.
            Assert.Equal(new Dictionary<string, int> { { "pen", 2 }, { "ink", 5 } }, previous.Counts);
        }

        [Fact]
        public void ASecondWrapperReusesTheCompiledSerializer()
        {
            WrapperSerializerType first = Wrapper(SerializerKindEnum.Xml);
            WrapperSerializerType second = Wrapper(SerializerKindEnum.Xml);
            // Wrappers for the same type and kind share one compiled serializer instance, while
            // another kind gets its own.
            Assert.Same(first.SerializerType, second.SerializerType);
            Assert.NotSame(first.SerializerType, Wrapper(SerializerKindEnum.JSon).SerializerType);
            // The Xml serializer for Order is compiled into a DLL named from the type's full name
            // and the kind, in Location.
            Assert.True(File.Exists(Path.Combine(Location, "GALVELIA.Tests.Order.XmlSerializer.dll")));
        }

        [Fact]
        public void TheXsdOfATypeValidatesTheXmlWrittenForIt()
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            // Builds the schema for Address on its own, passing an empty dictionary of type
            // contexts.
            string xsd = new XsdBuilderType(new TypeContextType(typeof(Address))).GetXsd(new Dictionary<string, TypeContextType>());
            schemas.Add(XmlSchema.Read(new StringReader(xsd), null));
            XElement written = XElement.Parse((string)Wrapper(SerializerKindEnum.Xml).GetDataForObject(NewOrder()));
            // The Address written for ShipTo sits in the cioNS namespace, while ExternalID at the
            // top of the item is in ciiNS.
            XElement address = written.Descendants(XName.Get("Address", Globals.cioNS)).Single();

            // The element is copied into a new document because it sits inside the Order element;
            // with a null handler, validation throws on the first error, so getting past this line
            // means the written Address fits the schema.
            new XDocument(new XElement(address)).Validate(schemas, null);
            // Number is written as an element holding an Int32 child; giving that child
            // non-numeric text must fail validation.
            address.Element(XName.Get("Number", Globals.cioNS)).Element(XName.Get("Int32", Globals.cioNS)).Value = "nine";
            Assert.Throws<XmlSchemaValidationException>(() => new XDocument(new XElement(address)).Validate(schemas, null));
        }
    }
}
