using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using MongoDB.Bson;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Base of every generated serializer. The readers take what the generated writers put in an
    /// XML element or a BSON value (a property element such as &lt;Port&gt;&lt;Int32&gt;27017&lt;/Int32&gt;&lt;/Port&gt;,
    /// its text, or the value itself) and give the value back, or the default when there is none.
    /// </summary>
    public class SerializerBaseType
    {
        public delegate IDictionary GetDictionaryDelegate();
        public delegate object GetKeyDelegate(string keyValue);

        /// <summary>
        /// Compares the elements of versioned lists of simple values; generated code names it where
        /// the framework's EqualityComparer would be abstract.
        /// </summary>
        public class EqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _equals;
            private readonly Func<T, int> _getHashCode;

            public EqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
            {
                _equals = equals;
                _getHashCode = getHashCode;
            }

            public bool Equals(T x, T y) { return _equals(x, y); }

            public int GetHashCode(T obj) { return _getHashCode(obj); }
        }

        /// <summary>
        /// Reads the text each writer gives a value of the key type; the type's Name is the element
        /// name the XML writers use for it.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, object>> Parsers = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string), t => t },
            { typeof(bool), t => bool.Parse(t) },
            { typeof(byte), t => XmlConvert.ToByte(t) },
            { typeof(sbyte), t => XmlConvert.ToSByte(t) },
            { typeof(char), t => (char)Convert.ToUInt16(t, 16) },
            { typeof(short), t => XmlConvert.ToInt16(t) },
            { typeof(ushort), t => XmlConvert.ToUInt16(t) },
            { typeof(int), t => XmlConvert.ToInt32(t) },
            { typeof(uint), t => XmlConvert.ToUInt32(t) },
            { typeof(long), t => XmlConvert.ToInt64(t) },
            { typeof(ulong), t => XmlConvert.ToUInt64(t) },
            { typeof(float), t => XmlConvert.ToSingle(t) },
            { typeof(double), t => XmlConvert.ToDouble(t) },
            { typeof(decimal), t => XmlConvert.ToDecimal(t) },
            { typeof(DateTime), t => XmlConvert.ToDateTime(t, Globals.DateTimeSerializationMode) },
            // The JSON writer stores a DateTimeOffset as its ticks.
            { typeof(DateTimeOffset), t => t.All(char.IsDigit) ? new DateTimeOffset(long.Parse(t), TimeSpan.Zero) : DateTimeOffset.Parse(t, CultureInfo.InvariantCulture) },
            { typeof(TimeSpan), t => XmlConvert.ToTimeSpan(t) },
            { typeof(Guid), t => new Guid(t) },
            { typeof(Uri), t => new Uri(t, UriKind.RelativeOrAbsolute) },
            { typeof(TimeZoneInfo), t => TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.DisplayName == t || z.Id == t) ?? TimeZoneInfo.FindSystemTimeZoneById(t) },
            { typeof(Color), t => t.StartsWith("#") ? Color.FromArgb(Convert.ToInt32(t.Substring(1), 16)) : Color.FromName(t) },
        };

        #region readers
        public static String StringValue(object value, String defaultValue) { return Read(value, defaultValue); }
        public static Boolean BooleanValue(object value, Boolean defaultValue) { return Read(value, defaultValue); }
        public static Boolean? BooleanValue(object value, Boolean? defaultValue) { return Read(value, defaultValue); }
        public static Byte ByteValue(object value, Byte defaultValue) { return Read(value, defaultValue); }
        public static Byte? ByteValue(object value, Byte? defaultValue) { return Read(value, defaultValue); }
        public static SByte SByteValue(object value, SByte defaultValue) { return Read(value, defaultValue); }
        public static SByte? SByteValue(object value, SByte? defaultValue) { return Read(value, defaultValue); }
        public static Char CharValue(object value, Char defaultValue) { return Read(value, defaultValue); }
        public static Char? CharValue(object value, Char? defaultValue) { return Read(value, defaultValue); }
        public static Int16 Int16Value(object value, Int16 defaultValue) { return Read(value, defaultValue); }
        public static Int16? Int16Value(object value, Int16? defaultValue) { return Read(value, defaultValue); }
        public static UInt16 UInt16Value(object value, UInt16 defaultValue) { return Read(value, defaultValue); }
        public static UInt16? UInt16Value(object value, UInt16? defaultValue) { return Read(value, defaultValue); }
        public static Int32 Int32Value(object value, Int32 defaultValue) { return Read(value, defaultValue); }
        public static Int32? Int32Value(object value, Int32? defaultValue) { return Read(value, defaultValue); }
        public static UInt32 UInt32Value(object value, UInt32 defaultValue) { return Read(value, defaultValue); }
        public static UInt32? UInt32Value(object value, UInt32? defaultValue) { return Read(value, defaultValue); }
        public static Int64 Int64Value(object value, Int64 defaultValue) { return Read(value, defaultValue); }
        public static Int64? Int64Value(object value, Int64? defaultValue) { return Read(value, defaultValue); }
        public static UInt64 UInt64Value(object value, UInt64 defaultValue) { return Read(value, defaultValue); }
        public static UInt64? UInt64Value(object value, UInt64? defaultValue) { return Read(value, defaultValue); }
        public static Single SingleValue(object value, Single defaultValue) { return Read(value, defaultValue); }
        public static Single? SingleValue(object value, Single? defaultValue) { return Read(value, defaultValue); }
        public static Double DoubleValue(object value, Double defaultValue) { return Read(value, defaultValue); }
        public static Double? DoubleValue(object value, Double? defaultValue) { return Read(value, defaultValue); }
        public static Decimal DecimalValue(object value, Decimal defaultValue) { return Read(value, defaultValue); }
        public static Decimal? DecimalValue(object value, Decimal? defaultValue) { return Read(value, defaultValue); }
        public static DateTime DateTimeValue(object value, DateTime defaultValue) { return Read(value, defaultValue); }
        public static DateTime? DateTimeValue(object value, DateTime? defaultValue) { return Read(value, defaultValue); }
        public static DateTimeOffset DateTimeOffsetValue(object value, DateTimeOffset defaultValue) { return Read(value, defaultValue); }
        public static DateTimeOffset? DateTimeOffsetValue(object value, DateTimeOffset? defaultValue) { return Read(value, defaultValue); }
        public static TimeSpan TimeSpanValue(object value, TimeSpan defaultValue) { return Read(value, defaultValue); }
        public static TimeSpan? TimeSpanValue(object value, TimeSpan? defaultValue) { return Read(value, defaultValue); }
        public static Guid GuidValue(object value, Guid defaultValue) { return Read(value, defaultValue); }
        public static Guid? GuidValue(object value, Guid? defaultValue) { return Read(value, defaultValue); }
        public static Uri UriValue(object value, Uri defaultValue) { return Read(value, defaultValue); }
        public static TimeZoneInfo TimeZoneInfoValue(object value, TimeZoneInfo defaultValue) { return Read(value, defaultValue); }
        public static Color ColorValue(object value, Color defaultValue) { return Read(value, defaultValue); }
        public static Color? ColorValue(object value, Color? defaultValue) { return Read(value, defaultValue); }

        private static T Read<T>(object value, T defaultValue)
        {
            object result = ValueFromObject(typeof(T), value);
            return result == null ? defaultValue : (T)result;
        }

        /// <summary>
        /// An element gives its text and a BSON value its .NET value; null, BsonNull and (but for
        /// strings) empty text give null. A type of null returns the value as it is.
        /// </summary>
        public static object ValueFromObject(Type type, object value)
        {
            if (value is XElement)
                value = ((XElement)value).Value;
            else if (value is BsonValue)
                value = ((BsonValue)value).IsBsonNull ? null : BsonTypeMapper.MapToDotNetValue((BsonValue)value);
            if (value == null || type == null)
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return value;
            string text = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(string))
                return text;
            if (text.Length == 0)
                return null;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            Func<string, object> parse;
            return Parsers.TryGetValue(type, out parse) ? parse(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public static object ValueFromString(string typeName, string value)
        {
            return ValueFromObject(GetTypeForName(typeName), value);
        }

        /// <summary>
        /// The simple type whose Name is typeName (Int32, String, ...), or null.
        /// </summary>
        public static Type GetTypeForName(string typeName)
        {
            return Parsers.Keys.FirstOrDefault(t => t.Name == typeName);
        }

        /// <summary>
        /// The enum member named by the element's text or the text, or the default when there is
        /// no text or it names no member.
        /// </summary>
        public static object GetEnum(object value, Type enumType, object defaultValue)
        {
            string text = value is XElement ? ((XElement)value).Value : value == null ? null : value.ToString();
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            try
            {
                return Enum.Parse(enumType, text);
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// One value per child of a list element (&lt;Tags Count="2"&gt;&lt;String&gt;a&lt;/String&gt;...)
        /// or per item of a BsonArray; a missing list gives an empty one.
        /// </summary>
        public static List<T> ListValues<T>(object values)
        {
            IEnumerable items = values is XElement ? ((XElement)values).Elements() : values is BsonNull ? null : values as IEnumerable;
            List<T> list = new List<T>();
            if (items != null)
                foreach (object item in items)
                    list.Add(Read(item, default(T)));
            return list;
        }

        public static HashSet<T> HashSetValues<T>(object values)
        {
            return new HashSet<T>(ListValues<T>(values));
        }

        public static T[] ArrayValues<T>(object values)
        {
            return ListValues<T>(values).ToArray();
        }

        /// <summary>
        /// A dictionary of simple values from &lt;P&gt;&lt;Int32 Key="k"&gt;v&lt;/Int32&gt;... or from a
        /// BsonDocument of key to value; the default when there is neither.
        /// </summary>
        public static IDictionary GetObjectDictionary(object values, Type valueType, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, IDictionary defaultValue)
        {
            if (values == null)
                return defaultValue;
            IDictionary dictionary = getDictionary();
            if (values is XElement)
                foreach (XElement element in ((XElement)values).Elements())
                    dictionary.Add(getKey(element.Attribute("Key").Value), ValueFromObject(valueType, element));
            else
                foreach (BsonElement element in (BsonDocument)values)
                    dictionary.Add(getKey(element.Name), ValueFromObject(valueType, element.Value));
            return dictionary;
        }
        #endregion readers

        #region writers
        /// <summary>
        /// The text the readers parse, in the formats the generated writers use.
        /// </summary>
        private static string TextForValue(object value)
        {
            if (value is char)
                return string.Format("0x{0:X}", (int)(char)value);
            if (value is double || value is float)
                return DoubleConverter.ToExactString(Convert.ToDouble(value));
            if (value is Color)
                return RgbForColor((Color)value);
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, Globals.DateTimeSerializationMode);
            if (value is DateTimeOffset)
                return XmlConvert.ToString((DateTimeOffset)value);
            if (value is TimeSpan)
                return XmlConvert.ToString((TimeSpan)value);
            if (value is bool)
                return XmlConvert.ToString((bool)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void XmlValueFromObject(string typeName, object value, string keyValue, XmlTextWriter xwrtr)
        {
            xwrtr.WriteStartElement(typeName);
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);
            xwrtr.WriteString(TextForValue(value));
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Strings, booleans, Int32, Int64 and doubles become BSON values of their own; other values
        /// are stored as the text the readers parse.
        /// </summary>
        public static BsonValue BsonValueFromObject(string typeName, object value)
        {
            if (value == null)
                return BsonNull.Value;
            if (value is string || value is bool || value is int || value is long || value is double)
                return BsonValue.Create(value);
            return new BsonString(TextForValue(value));
        }

        /// <summary>
        /// A named color by its name, any other as #AARRGGBB.
        /// </summary>
        public static string RgbForColor(Color color)
        {
            return color.IsNamedColor ? color.Name : string.Format("#{0:X8}", color.ToArgb());
        }
        #endregion writers

        #region data
        /// <summary>
        /// The XElement for an element, a document or XML text; null for null.
        /// </summary>
        public static XElement GetXmlData(object itemData)
        {
            if (itemData == null || itemData is XElement)
                return (XElement)itemData;
            if (itemData is XDocument)
                return ((XDocument)itemData).Root;
            return XElement.Parse(itemData.ToString());
        }

        /// <summary>
        /// The BsonDocument for a document or JSON text; null for null.
        /// </summary>
        public static BsonDocument GetDocumentData(object docDataObject, Type forType)
        {
            if (docDataObject == null || docDataObject is BsonDocument)
                return (BsonDocument)docDataObject;
            return BsonDocument.Parse(docDataObject.ToString());
        }

        public static object GetValueFromDoc(string name, BsonDocument doc)
        {
            return doc != null && doc.Contains(name) ? doc[name] : null;
        }

        public static string GetStringValueFromDoc(string name, BsonDocument doc)
        {
            return doc != null && doc.Contains(name) && !doc[name].IsBsonNull ? doc[name].ToString() : null;
        }

        public static string GetExternalIdFromReferenceDoc(BsonDocument doc)
        {
            return GetStringValueFromDoc("TargetExternalID", doc);
        }

        /// <summary>
        /// The id in &lt;CIP4ReferenceType&gt;&lt;TargetExternalID&gt;&lt;String&gt;id..., or null.
        /// </summary>
        public static string GetExternalIdFromReferenceElement(XElement element)
        {
            XElement id = element == null ? null : element.Element(XName.Get("TargetExternalID", Globals.cioNS));
            return id == null ? null : id.Value;
        }

        /// <summary>
        /// For a type whose external ID is one property: the property's element, else an element
        /// holding part 0 of the ID read from the Item header.
        /// </summary>
        public static XElement GetExternalIDFromElements(string propertyName, XElement element, XElement itemElement, Func<XElement, ExternalIDType> getExternalID)
        {
            XElement propertyElement = element.Element(XName.Get(propertyName, Globals.cioNS));
            if (propertyElement != null || itemElement == null)
                return propertyElement;
            ExternalIDType externalID = getExternalID(itemElement);
            return externalID == null ? null : new XElement(propertyName, externalID.GetPart(0));
        }

        public static byte[] Compress(string text)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return stream.ToArray();
            }
        }

        public static string DeCompress(byte[] data)
        {
            using (StreamReader reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress), Encoding.UTF8))
                return reader.ReadToEnd();
        }
        #endregion data

        #region versions
        /// <summary>
        /// Marks a dictionary among the JSON version values, which are otherwise told apart by shape.
        /// </summary>
        private const string DictionaryMarker = "_dictionary";

        private static string TypeNameOf(object value)
        {
            return value == null ? "String" : value.GetType().Name;
        }

        /// <summary>
        /// Writes the history as &lt;P&gt;&lt;Version _version="ticks"&gt;&lt;Name&gt;value&lt;/Name&gt;...; a list
        /// or dictionary value carries a Count attribute and one child per item (with a Key for
        /// dictionaries), an XElement value is written as it is.
        /// </summary>
        public static void SerializeVersions(string propertyName, CIP4ItemVersionsType versions, XmlTextWriter xwrtr, Action<string, object, string, XmlTextWriter> serializeToXml)
        {
            xwrtr.WriteStartElement(propertyName);
            foreach (KeyValuePair<long, CIP4ItemVersionType> version in versions.Versions)
            {
                xwrtr.WriteStartElement("Version");
                xwrtr.WriteAttributeString("_version", version.Key.ToString(CultureInfo.InvariantCulture));
                foreach (KeyValuePair<string, object> value in version.Value.Values)
                {
                    xwrtr.WriteStartElement(value.Key);
                    IDictionary dictionary = value.Value as IDictionary;
                    IEnumerable list = value.Value is string || value.Value is XElement ? null : value.Value as IEnumerable;
                    if (value.Value is XElement)
                        ((XElement)value.Value).WriteTo(xwrtr);
                    else if (dictionary != null)
                    {
                        xwrtr.WriteAttributeString("Count", dictionary.Count.ToString(CultureInfo.InvariantCulture));
                        foreach (DictionaryEntry entry in dictionary)
                            serializeToXml(TypeNameOf(entry.Value), entry.Value, Convert.ToString(entry.Key, CultureInfo.InvariantCulture), xwrtr);
                    }
                    else if (list != null)
                    {
                        List<object> items = list.Cast<object>().ToList();
                        xwrtr.WriteAttributeString("Count", items.Count.ToString(CultureInfo.InvariantCulture));
                        foreach (object item in items)
                            serializeToXml(TypeNameOf(item), item, null, xwrtr);
                    }
                    else if (value.Value != null)
                        serializeToXml(TypeNameOf(value.Value), value.Value, null, xwrtr);
                    xwrtr.WriteEndElement();
                }
                xwrtr.WriteEndElement();
            }
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Reads back one value SerializeVersions wrote: a list or dictionary of values, a compound
        /// value as its XElement, a simple one through deSerializeFromXElement.
        /// </summary>
        public static object ValueFromXElement(string name, XElement element, Func<string, XElement, object> deSerializeFromXElement)
        {
            if (element.Attribute("Count") != null)
            {
                if (element.Elements().Any(e => e.Attribute("Key") != null))
                    return element.Elements().ToDictionary(e => e.Attribute("Key").Value, e => deSerializeFromXElement(e.Name.LocalName, e));
                return element.Elements().Select(e => deSerializeFromXElement(e.Name.LocalName, e)).ToList();
            }
            XElement value = element.FirstElement();
            if (value == null)
                return null;
            return value.HasElements ? value : deSerializeFromXElement(value.Name.LocalName, value);
        }

        /// <summary>
        /// Adds the history to the item's document, under the name of the item's version property,
        /// as an array of documents each holding its "_version" and the values it recorded.
        /// </summary>
        public static void JsonSerializeVersion(CIP4ItemVersionsType versions, BsonDocument propDoc, Func<string, object, BsonValue> serializeToJson)
        {
            BsonArray history = new BsonArray();
            foreach (KeyValuePair<long, CIP4ItemVersionType> version in versions.Versions)
            {
                BsonDocument versionDoc = new BsonDocument("_version", version.Key);
                foreach (KeyValuePair<string, object> value in version.Value.Values)
                    versionDoc.Add(value.Key, JsonVersionValue(value.Value, serializeToJson));
                history.Add(versionDoc);
            }
            object current = versions.GetCurrent<object>();
            propDoc.Add(current.GetType().GetProperties().First(p => p.PropertyType == typeof(CIP4ItemVersionsType)).Name, history);
        }

        private static BsonValue JsonVersionValue(object value, Func<string, object, BsonValue> serializeToJson)
        {
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                BsonDocument entries = new BsonDocument();
                foreach (DictionaryEntry entry in dictionary)
                    entries.Add(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), JsonVersionValue(entry.Value, serializeToJson));
                return new BsonDocument(DictionaryMarker, entries);
            }
            if (value is IEnumerable && !(value is string))
                return new BsonArray(((IEnumerable)value).Cast<object>().Select(v => JsonVersionValue(v, serializeToJson)));
            return value == null ? BsonNull.Value : serializeToJson(TypeNameOf(value), value);
        }

        /// <summary>
        /// Reads back one value JsonSerializeVersion wrote: an array as a list, a one-element
        /// document as the compound value it names, anything else as its .NET value.
        /// </summary>
        public static object ValueFromJson(BsonValue value, Func<string, BsonValue, object> deSerializeFromJson)
        {
            if (value.IsBsonArray)
                return value.AsBsonArray.Select(v => ValueFromJson(v, deSerializeFromJson)).ToList();
            if (value.IsBsonDocument && value.AsBsonDocument.ElementCount == 1)
            {
                BsonElement element = value.AsBsonDocument.GetElement(0);
                if (element.Name == DictionaryMarker)
                    return element.Value.AsBsonDocument.ToDictionary(e => e.Name, e => ValueFromJson(e.Value, deSerializeFromJson));
                return deSerializeFromJson(element.Name, element.Value);
            }
            return ValueFromObject(null, value);
        }

        /// <summary>
        /// Turns the newer list back into the one a version recorded: the indexes under
        /// name_deleteThese are removed, then the values under name go back in at the indexes under
        /// name_added (see CIP4ItemVersionsType.MakeMvDelta).
        /// </summary>
        public static List<T> MvVersion<T>(string name, Dictionary<string, object> values, IEnumerable<T> previous)
        {
            List<T> list = previous == null ? new List<T>() : previous.ToList();
            if (values.ContainsKey(name + "_deleteThese"))
                foreach (int index in Indexes(values[name + "_deleteThese"]).OrderByDescending(i => i))
                    list.RemoveAt(index);
            if (values.ContainsKey(name + "_added"))
            {
                List<int> added = Indexes(values[name + "_added"]);
                List<object> old = ((IEnumerable)values[name]).Cast<object>().ToList();
                for (int i = 0; i < added.Count; i++)
                    list.Insert(added[i], Read(old[i], default(T)));
            }
            return list;
        }

        private static List<int> Indexes(object values)
        {
            return ((IEnumerable)values).Cast<object>().Select(i => Convert.ToInt32(i, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Turns the newer dictionary back into the one a version recorded: the keys under
        /// name_deleteThese are removed and the entries under name put back
        /// (see CIP4ItemVersionsType.MakeDictionaryDelta).
        /// </summary>
        public static Dictionary<K, V> MvVersion<K, V>(string name, Dictionary<string, object> values, Dictionary<K, V> previous)
        {
            Dictionary<K, V> dictionary = previous == null ? new Dictionary<K, V>() : new Dictionary<K, V>(previous);
            if (values.ContainsKey(name + "_deleteThese"))
                foreach (object key in (IEnumerable)values[name + "_deleteThese"])
                    dictionary.Remove(Read(key, default(K)));
            IDictionary added = values.ContainsKey(name) ? values[name] as IDictionary : null;
            if (added != null)
                foreach (DictionaryEntry entry in added)
                    dictionary[Read(entry.Key, default(K))] = Read(entry.Value, default(V));
            return dictionary;
        }
        #endregion versions
    }
}
