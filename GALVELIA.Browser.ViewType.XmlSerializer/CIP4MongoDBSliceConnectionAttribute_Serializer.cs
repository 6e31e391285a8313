/*
 * Converts CIP4MongoDBSliceConnectionAttribute objects, which carry a server, port and database as
 * well as basket fields, to and from XML elements in the Globals.cioNS namespace. Serialize writes
 * a root element with one wrapper child for each set property, and DeSerialize and SetProperties
 * read the fields back by child name. DeSerializeList and DeSerializeDictionary run DeSerialize
 * over the children of a container. GetItemVersion merges a change set over a previous instance,
 * and the nested EqualityComparer compares instances by the XML text that SerializeToXElement
 * produces.
 */
namespace GALVELIA.Serializer
{
    using GALVELIA.Common;
    using GALVELIA.Simple;
    using GALVELIA.Simple.Interfaces;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;

    public class CIP4MongoDBSliceConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        /// <summary>
        /// Static list shared by all callers and created lazily by GetKeys; this class never adds
        /// entries to it.
        /// </summary>
        static private List<KeyValuePair<string, int>> _Keys = null;

        /// <summary>
        /// Returns the same instance on every call, and that instance is always empty here.
        /// </summary>
        static public IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Switches on path[index] only, so for path {"conn","Port"} and index 1 the result is
        /// item.Port, boxed as an object. A null item or an unmatched name returns null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute item)
        {
            if (item == null) return null;
            switch (path[index])
            {
                case "Basket": return item.Basket;
                case "BasketIndex": return item.BasketIndex;
                case "Database": return item.Database;
                case "Port": return item.Port;
                case "ProviderKind": return item.ProviderKind;
                case "SerializerKind": return item.SerializerKind;
                case "Server": return item.Server;
                // TypeId is matched but deliberately throws, so expression code that reaches it
                // fails rather than seeing null.
                case "TypeId": throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
            }
            return null;
        }
  
        /// <summary>
        /// A null element returns defaultValue, while an element whose local name differs returns
        /// null, not the default.
        /// </summary>
        public static GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute defaultValue)
        {
            if (element == null) return defaultValue;
            if (element.Name.LocalName != "CIP4MongoDBSliceConnectionAttribute")  return null;

            // Fields are looked up by child name, so the order of child elements in the XML does
            // not matter, even though Serialize writes them in a different order from the one read
            // here.
            var item = new GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute();
            item.Server = SerializerBaseType.StringValue(element.Element(XName.Get("Server", GALVELIA.Common.Globals.cioNS)), item.Server);
            // Port goes through Int32Value rather than StringValue, with the constructed Port
            // passed as the second argument.
            item.Port = SerializerBaseType.Int32Value(element.Element(XName.Get("Port", GALVELIA.Common.Globals.cioNS)), item.Port);
            item.Database = SerializerBaseType.StringValue(element.Element(XName.Get("Database", GALVELIA.Common.Globals.cioNS)), item.Database);
            item.Basket = SerializerBaseType.StringValue(element.Element(XName.Get("Basket", GALVELIA.Common.Globals.cioNS)), item.Basket);
            item.BasketIndex = SerializerBaseType.StringValue(element.Element(XName.Get("BasketIndex", GALVELIA.Common.Globals.cioNS)), item.BasketIndex);

            return item; 
        }

        /// <summary>
        /// Reads the same five fields as DeSerialize into a new instance, but ignores itemElement
        /// and the seeds and checks neither for null nor for the element name, so a null element
        /// throws here.
        /// </summary>
        public static GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            var item = new GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute();
            item.Server = SerializerBaseType.StringValue(element.Element(XName.Get("Server", GALVELIA.Common.Globals.cioNS)), item.Server);
            item.Port = SerializerBaseType.Int32Value(element.Element(XName.Get("Port", GALVELIA.Common.Globals.cioNS)), item.Port);
            item.Database = SerializerBaseType.StringValue(element.Element(XName.Get("Database", GALVELIA.Common.Globals.cioNS)), item.Database);
            item.Basket = SerializerBaseType.StringValue(element.Element(XName.Get("Basket", GALVELIA.Common.Globals.cioNS)), item.Basket);
            item.BasketIndex = SerializerBaseType.StringValue(element.Element(XName.Get("BasketIndex", GALVELIA.Common.Globals.cioNS)), item.BasketIndex);

            return item;
        }

        /// <summary>
        /// Without a change set the previous instance is handed back unchanged, not copied.
        /// </summary>
        public static GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// For each field, a key in Values overrides it through its ToString text, and otherwise
        /// the field is copied from previousVersion, which must be non-null in that case. For
        /// example, Values {"Port": 5000, "Server": "s1"} yields Port parsed from "5000" and Server
        /// "s1", with Database, Basket and BasketIndex taken from previousVersion.
        /// </summary>
        public static GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            var item = new GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute();
            if (Values.ContainsKey("Server")) { item.Server = SerializerBaseType.StringValue(Values["Server"].ToString(), item.Server); } else item.Server = previousVersion.Server;
            if (Values.ContainsKey("Port")) { item.Port = SerializerBaseType.Int32Value(Values["Port"].ToString(), item.Port); } else item.Port = previousVersion.Port;
            if (Values.ContainsKey("Database")) { item.Database = SerializerBaseType.StringValue(Values["Database"].ToString(), item.Database); } else item.Database = previousVersion.Database;
            if (Values.ContainsKey("Basket")) { item.Basket = SerializerBaseType.StringValue(Values["Basket"].ToString(), item.Basket); } else item.Basket = previousVersion.Basket;
            if (Values.ContainsKey("BasketIndex")) { item.BasketIndex = SerializerBaseType.StringValue(Values["BasketIndex"].ToString(), item.BasketIndex); } else item.BasketIndex = previousVersion.BasketIndex;
            return item;
        }
   
        /// <summary>
        /// A null element gives defaultValue and a childless one gives an empty list. Children are
        /// deserialized with a null default, so any child with another name becomes a null entry.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute> defaultValue)
        {
            if (element == null) return defaultValue;
            List<GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute> items = new List<GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute>();
            foreach (XElement eitem in element.Elements())
            {
                items.Add(GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, eitem, StreamSeeds, propertyPath, null));
            }
            return items;
        }

        /// <summary>
        /// The dictionary comes from getDictionary, and each key comes from getKey applied to the
        /// child's Key attribute text, which Serialize emits when given a keyValue.
        /// </summary>
        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
            if (element == null) return defaultValue;
            IDictionary dictionary = getDictionary();
            foreach (XElement eitem in element.Elements())
            {
                // A child missing the Key attribute throws on .Value, and a duplicate key throws
                // under the IDictionary.Add contract.
                dictionary.Add(getKey(eitem.Attribute("Key").Value), GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, eitem, StreamSeeds, propertyPath, null));
            }
            return dictionary;
        }

        /// <summary>
        /// Serializes with no Key attribute and the full type name as the property path, then
        /// returns the StringWriter's text.
        /// </summary>
        public static string SerializeItem(GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
           DateTime nowTicks = new DateTime(DateTime.Now.Ticks);
          StringWriter output = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(output);
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute", serializerWrapper, true);
            return output.ToString();
        }

        /// <summary>
        /// Each set property is written as a wrapper element that holds one typed element, such as
        /// Port 5000 written as a Port element containing an Int32 element with the text 5000. A
        /// null value throws at the first property access.
        /// </summary>
        internal static void Serialize(GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4MongoDBSliceConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            // The Key attribute appears only for a non-empty keyValue, and it is what
            // DeSerializeDictionary reads back.
            if (!string.IsNullOrEmpty(keyValue)) xwrtr.WriteAttributeString("Key", keyValue);

            // Null strings are omitted entirely, so a null and an absent field look the same in
            // the output.
            if (value.Basket != null) { xwrtr.WriteStartElement("Basket"); xwrtr.WriteElementString("String", value.Basket); xwrtr.WriteEndElement(); }
            if (value.BasketIndex != null) { xwrtr.WriteStartElement("BasketIndex"); xwrtr.WriteElementString("String", value.BasketIndex); xwrtr.WriteEndElement(); }
            if (value.Database != null) { xwrtr.WriteStartElement("Database"); xwrtr.WriteElementString("String", value.Database); xwrtr.WriteEndElement(); }
            // A Port of 0 is treated as unset and produces no element.
            if (value.Port != 0) { xwrtr.WriteStartElement("Port"); xwrtr.WriteElementString("Int32", value.Port.ToString()); xwrtr.WriteEndElement(); }
            if (value.ProviderKind != default(GALVELIA.Simple.ProviderTypesEnum)) { xwrtr.WriteStartElement("ProviderKind"); xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString()); xwrtr.WriteEndElement(); }
            // NotDefined counts as unset and is not written.
            if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.NotDefined) { xwrtr.WriteStartElement("SerializerKind"); xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString()); xwrtr.WriteEndElement(); }
            if (value.Server != null) { xwrtr.WriteStartElement("Server"); xwrtr.WriteElementString("String", value.Server); xwrtr.WriteEndElement(); }
       
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Casts value to this type, which throws for any other type, and parses the written text
        /// so that the caller receives an XElement.
        /// </summary>
        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {
           StringWriter output = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(output);
            Serialize((GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
            XElement element = XElement.Parse(output.ToString());
            return element;
        }

        /// <summary>
        /// Compares instances by their serialized XML text, so two instances are equal when every
        /// property that Serialize writes matches, and properties it skips do not count.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute>
        {
            public bool Equals(GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute x,  GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute y)
            {
                return (((XElement )GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeToXElement(x, null)).ToString() == ((XElement )GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeToXElement(y, null)).ToString());
            }

            /// <summary>
            /// Hashes the same text that Equals compares, which keeps the hash consistent with
            /// equality; each call reserializes the object.
            /// </summary>
            public int GetHashCode(GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute obj)
            {
                return ((XElement )GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeToXElement(obj, null)).ToString().GetHashCode();
            }
        }
   }
}
