/*
 * Converts CIP4CassandraConnectionAttribute objects to and from XML and answers field lookups by
 * name, using static methods on a GALVELIA_Simple_SerializerBaseType subclass whose StringValue
 * helper turns text into fields. Serialize writes one element in Globals.cioNS with a child for
 * each non-null string and each non-default inherited kind, in alphabetical order. SerializeItem
 * and SerializeToXElement wrap Serialize to return a string or an XElement. DeSerialize,
 * SetProperties and the list and dictionary readers go the other way but restore only Keyspace and
 * ColumnFamily, and the nested EqualityComparer compares objects by their serialized XML text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections;
using System.Reflection;
using System.IO;
using GALVELIA.Common;
using System.Xml.Schema;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
  public class CIP4CassandraConnectionAttribute_Serializer : GALVELIA_Simple_SerializerBaseType
  {
    #region Keys

    /// <summary>
    /// Shared by every caller through GetKeys; it is created on first request and nothing here adds
    /// entries, so it stays an empty list.
    /// </summary>
    static List<KeyValuePair<string, int>> _Keys;

    public static IEnumerable<KeyValuePair<string, int>> GetKeys()
    {
      // Because the list is created lazily, every call after the first returns the same list
      // instance.
      if (_Keys == null)
      {
        _Keys = new List<KeyValuePair<string, int>>();
      }
      return _Keys;
    }

    #endregion Keys

    #region GetValueForPath

    /// <summary>
    /// Resolves one step of a property path: only path[index] is read, so index must lie inside the
    /// array or an IndexOutOfRangeException results. A null return can mean a null item, an unknown
    /// name or a property that is itself null; for example path {"Conn", "Keyspace"} with index 1
    /// returns item.Keyspace.
    /// </summary>
    public static object GetValueForPath(string[] path, int index, CIP4CassandraConnectionAttribute item)
    {
      if (item == null)
        return null;
      string key = path[index];
      switch (key)
      {
        case "ColumnFamily":
          return item.ColumnFamily;
        case "Keyspace":
          return item.Keyspace;
        case "ProviderKind":
          // The cast reads the member as declared on CIP4ConnectionAttribute, which gives a
          // different result only if the derived type hides it.
          return ((CIP4ConnectionAttribute)item).ProviderKind;
        case "SerializerKind":
          return ((CIP4ConnectionAttribute)item).SerializerKind;
        default:
          return null;
      }
    }

    #endregion GetValueForPath

    #region DeSerialize

    /// <summary>
    /// A null element yields defaultValue, while an element with any other local name yields null,
    /// so a caller can tell an absent value from a different type. Only the local name is compared,
    /// not the namespace of the outer element.
    /// </summary>
    public static CIP4CassandraConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4CassandraConnectionAttribute defaultValue)
    {
      if (element == null)
        return defaultValue;
      if (element.Name.LocalName != "CIP4CassandraConnectionAttribute")
        return null;

      CIP4CassandraConnectionAttribute result = new CIP4CassandraConnectionAttribute();

      // Each field is read from a child in Globals.cioNS, with the new object's own value passed
      // as StringValue's second argument. Only Keyspace and ColumnFamily are set here;
      // ProviderKind and SerializerKind keep whatever the constructor gives them.
      result.Keyspace = StringValue(element.Element(XName.Get("Keyspace", Globals.cioNS)), result.Keyspace);
      result.ColumnFamily = StringValue(element.Element(XName.Get("ColumnFamily", Globals.cioNS)), result.ColumnFamily);
      return result;
    }

    /// <summary>
    /// Builds the same object as DeSerialize from element, but it skips DeSerialize's null and name
    /// checks, so a null element throws NullReferenceException. itemElement is not read.
    /// </summary>
    public static CIP4CassandraConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      CIP4CassandraConnectionAttribute result = new CIP4CassandraConnectionAttribute();

      result.Keyspace = StringValue(element.Element(XName.Get("Keyspace", Globals.cioNS)), result.Keyspace);
      result.ColumnFamily = StringValue(element.Element(XName.Get("ColumnFamily", Globals.cioNS)), result.ColumnFamily);
      return result;
    }

    /// <summary>
    /// Returns previousVersion itself, not a copy, whatever the timestamp.
    /// </summary>
    public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, CIP4CassandraConnectionAttribute previousVersion)
    {
      return previousVersion;
    }

    /// <summary>
    /// Starts from a new object and, for each field, takes the value from Values when its key is
    /// present (converted through ToString and StringValue) and otherwise copies it from
    /// previousVersion. For example Values {"Keyspace": "ks1"} takes Keyspace from "ks1" and copies
    /// ColumnFamily from previousVersion. previousVersion must therefore be non-null whenever a key
    /// is missing, and a present key must not map to null.
    /// </summary>
    public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, CIP4CassandraConnectionAttribute previousVersion, Dictionary<string, object> Values)
    {
      CIP4CassandraConnectionAttribute result = new CIP4CassandraConnectionAttribute();
      if (Values.ContainsKey("Keyspace"))
        result.Keyspace = StringValue(Values["Keyspace"].ToString(), result.Keyspace);
      else
        result.Keyspace = previousVersion.Keyspace;
      if (Values.ContainsKey("ColumnFamily"))
        result.ColumnFamily = StringValue(Values["ColumnFamily"].ToString(), result.ColumnFamily);
      else
        result.ColumnFamily = previousVersion.ColumnFamily;
      return result;
    }

    /// <summary>
    /// Reads every child of the list element in document order. A child whose local name is not
    /// CIP4CassandraConnectionAttribute adds a null entry rather than being skipped. An empty
    /// element gives an empty list.
    /// </summary>
    internal static List<CIP4CassandraConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4CassandraConnectionAttribute> defaultValue)
    {
      if (element == null)
        return defaultValue;
      List<CIP4CassandraConnectionAttribute> result = new List<CIP4CassandraConnectionAttribute>();
      foreach (XElement child in element.Elements())
        result.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));
      return result;
    }

    /// <summary>
    /// The caller supplies both the dictionary (through getDictionary) and the key conversion
    /// (through getKey, which receives the text of each child's Key attribute). A child without
    /// that attribute throws NullReferenceException. Entries go in through IDictionary.Add, so a
    /// repeated key gets whatever that dictionary's Add does.
    /// </summary>
    public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
    {
      if (element == null)
        return defaultValue;
      IDictionary result = getDictionary();
      foreach (XElement child in element.Elements())
        result.Add(getKey(child.Attribute("Key").Value), DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));
      return result;
    }

    #endregion DeSerialize

    #region Serialize

    /// <summary>
    /// Writes the value as a standalone element with no Key attribute and returns the accumulated
    /// text. The type's fully qualified name is passed as propertyPath.
    /// </summary>
    public static string SerializeItem(CIP4CassandraConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
      StringWriter resultString = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(resultString);
      Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4CassandraConnectionAttribute", serializerWrapper, true);

      return resultString.ToString();
    }

    /// <summary>
    /// value must be non-null, because its fields are read after the start element is written.
    /// Children come in alphabetical order of name and a null string or default kind is left out,
    /// so equal field values always give identical text, which EqualityComparer relies on. An empty
    /// string is still written and so differs from null.
    /// </summary>
    internal static void Serialize(CIP4CassandraConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
    {
      xwrtr.WriteStartElement("CIP4CassandraConnectionAttribute", Globals.cioNS);
      // A null or empty keyValue writes no Key attribute; when written, this attribute carries the
      // key that DeSerializeDictionary reads back.
      if (!string.IsNullOrEmpty(keyValue))
        xwrtr.WriteAttributeString("Key", keyValue);

      if (value.ColumnFamily != null)
      {
        xwrtr.WriteStartElement("ColumnFamily");
        xwrtr.WriteElementString("String", value.ColumnFamily);
        xwrtr.WriteEndElement();
      }

      if (value.Keyspace != null)
      {
        xwrtr.WriteStartElement("Keyspace");
        xwrtr.WriteElementString("String", value.Keyspace);
        xwrtr.WriteEndElement();
      }

      // default(ProviderTypesEnum) is the enum's zero value, and a kind equal to it is left out of
      // the XML.
      if (((CIP4ConnectionAttribute)value).ProviderKind != default(ProviderTypesEnum))
      {
        xwrtr.WriteStartElement("ProviderKind");
        xwrtr.WriteElementString("ProviderTypesEnum", ((CIP4ConnectionAttribute)value).ProviderKind.ToString());
        xwrtr.WriteEndElement();
      }

      // Here the omitted value is SerializerKindEnum._undefined rather than the zero default.
      if (((CIP4ConnectionAttribute)value).SerializerKind != SerializerKindEnum._undefined)
      {
        xwrtr.WriteStartElement("SerializerKind");
        xwrtr.WriteElementString("SerializerKindEnum", ((CIP4ConnectionAttribute)value).SerializerKind.ToString());
        xwrtr.WriteEndElement();
      }

      xwrtr.WriteEndElement();
    }

    /// <summary>
    /// Serializes into a StringWriter and parses that text back, so the result is a detached
    /// XElement; no stream seeds, path or versioning are passed. A value of another type fails the
    /// cast with InvalidCastException.
    /// </summary>
    public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
    {
      StringWriter sw = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(sw);

      Serialize((CIP4CassandraConnectionAttribute)value, null, xwrtr,null,null, serializerWrapper,false);
      var result = XElement.Parse(sw.ToString());
      return result;
    }

    #endregion Serialize

    #region EqualityComparer

    /// <summary>
    /// Two objects are equal when their serialized XML text is equal, and the hash comes from that
    /// same text, so Equals and GetHashCode always agree. Each call serializes afresh, and a null
    /// argument reaches Serialize and throws.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<CIP4CassandraConnectionAttribute>
    {
      public bool Equals(CIP4CassandraConnectionAttribute x, CIP4CassandraConnectionAttribute y)
      {
        return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
      }

      public int GetHashCode(CIP4CassandraConnectionAttribute obj)
      {
        return SerializeToXElement(obj, null).ToString().GetHashCode();
      }
    }

    #endregion EqualityComparer
  }
}
