/*
 * Converts CIP4MongoDBConnectionAttribute objects to and from XML and resolves property lookups by
 * name, using static methods on a GALVELIA_Simple_SerializerBaseType subclass whose StringValue
 * and Int32Value helpers turn text into fields. Serialize writes Database, Port, ProviderKind,
 * SerializerKind, Server and Timeout in that alphabetical order, leaving out null strings, zero
 * integers and unset kinds. DeSerialize and SetProperties restore Server, Port, Database and
 * Timeout from children in Globals.cioNS, and the list and dictionary readers apply DeSerialize to
 * each child. GetItemVersion merges a partial set of new values over a previous version, and the
 * nested EqualityComparer compares by serialized XML text.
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
  public class CIP4MongoDBConnectionAttribute_Serializer : GALVELIA_Simple_SerializerBaseType
  {
    #region Keys

    /// <summary>
    /// A shared list that GetKeys creates lazily; nothing here adds entries to it.
    /// </summary>
    static List<KeyValuePair<string, int>> _Keys;

    public static IEnumerable<KeyValuePair<string, int>> GetKeys()
    {
      if (_Keys == null)
      {
        _Keys = new List<KeyValuePair<string, int>>();
      }
      return _Keys;
    }

    #endregion Keys

    #region GetValueForPath

    /// <summary>
    /// Looks up the single name at path[index]; Port and Timeout come back boxed as ints. For path
    /// {"Mongo", "Port"} and index 1 the result is item.Port. An unknown name or a null item
    /// returns null.
    /// </summary>
    public static object GetValueForPath(string[] path, int index, CIP4MongoDBConnectionAttribute item)
    {
      if (item == null)
        return null;
      string key = path[index];
      switch (key)
      {
        case "Database":
          return item.Database;
        case "Port":
          return item.Port;
        case "ProviderKind":
          return ((CIP4ConnectionAttribute)item).ProviderKind;
        case "SerializerKind":
          return ((CIP4ConnectionAttribute)item).SerializerKind;
        case "Server":
          return item.Server;
        case "Timeout":
          return item.Timeout;
        default:
          return null;
      }
    }

    #endregion GetValueForPath

    #region DeSerialize

    /// <summary>
    /// A null element returns defaultValue and a different local name returns null. For a match,
    /// each of the four own fields is read from a cioNS child, with the new object's current value
    /// as the helper's second argument; the inherited kinds are not read.
    /// </summary>
    public static CIP4MongoDBConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MongoDBConnectionAttribute defaultValue)
    {
      if (element == null)
        return defaultValue;
      if (element.Name.LocalName != "CIP4MongoDBConnectionAttribute")
        return null;

      CIP4MongoDBConnectionAttribute result = new CIP4MongoDBConnectionAttribute();

      result.Server = StringValue(element.Element(XName.Get("Server", Globals.cioNS)), result.Server);
      result.Port = Int32Value(element.Element(XName.Get("Port", Globals.cioNS)), result.Port);
      result.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), result.Database);
      result.Timeout = Int32Value(element.Element(XName.Get("Timeout", Globals.cioNS)), result.Timeout);
      return result;
    }

    /// <summary>
    /// Does the same field reads as DeSerialize but with no null or name check on element, so a
    /// null element throws. itemElement is ignored.
    /// </summary>
    public static CIP4MongoDBConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      CIP4MongoDBConnectionAttribute result = new CIP4MongoDBConnectionAttribute();

      result.Server = StringValue(element.Element(XName.Get("Server", Globals.cioNS)), result.Server);
      result.Port = Int32Value(element.Element(XName.Get("Port", Globals.cioNS)), result.Port);
      result.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), result.Database);
      result.Timeout = Int32Value(element.Element(XName.Get("Timeout", Globals.cioNS)), result.Timeout);
      return result;
    }

    /// <summary>
    /// Returns previousVersion as is, whatever the timestamp.
    /// </summary>
    public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBConnectionAttribute previousVersion)
    {
      return previousVersion;
    }

    /// <summary>
    /// Builds a merged version: each field present in Values is converted from its ToString text,
    /// and each absent field is copied from previousVersion. For Values {"Port": 27017}, the text
    /// "27017" goes through Int32Value for Port while Server, Database and Timeout are copied.
    /// previousVersion may be null only if all four keys are present, and no value may be null.
    /// </summary>
    public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBConnectionAttribute previousVersion, Dictionary<string, object> Values)
    {
      CIP4MongoDBConnectionAttribute result = new CIP4MongoDBConnectionAttribute();
      if (Values.ContainsKey("Server"))
        result.Server = StringValue(Values["Server"].ToString(), result.Server);
      else
        result.Server = previousVersion.Server;
      if (Values.ContainsKey("Port"))
        result.Port = Int32Value(Values["Port"].ToString(), result.Port);
      else
        result.Port = previousVersion.Port;
      if (Values.ContainsKey("Database"))
        result.Database = StringValue(Values["Database"].ToString(), result.Database);
      else
        result.Database = previousVersion.Database;
      if (Values.ContainsKey("Timeout"))
        result.Timeout = Int32Value(Values["Timeout"].ToString(), result.Timeout);
      else
        result.Timeout = previousVersion.Timeout;
      return result;
    }

    /// <summary>
    /// Children are deserialized in order. A null element gives defaultValue, an empty one gives an
    /// empty list, and a child with another local name gives a null entry.
    /// </summary>
    internal static List<CIP4MongoDBConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MongoDBConnectionAttribute> defaultValue)
    {
      if (element == null)
        return defaultValue;
      List<CIP4MongoDBConnectionAttribute> result = new List<CIP4MongoDBConnectionAttribute>();
      foreach (XElement child in element.Elements())
        result.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));
      return result;
    }

    /// <summary>
    /// Each child's Key attribute text, which must exist, is turned into a key by getKey. Add on
    /// the caller's dictionary decides what happens to a duplicate key.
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
    /// Produces the XML text for one value with no Key attribute, passing the type's full name as
    /// propertyPath.
    /// </summary>
    public static string SerializeItem(CIP4MongoDBConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
      StringWriter resultString = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(resultString);
      Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MongoDBConnectionAttribute", serializerWrapper, true);

      return resultString.ToString();
    }

    /// <summary>
    /// value must be non-null. The element order is fixed and unset values are dropped, so equal
    /// objects give identical text. A Port of 0 is omitted and so looks the same as an unset one,
    /// while an empty Server or Database string is still written.
    /// </summary>
    internal static void Serialize(CIP4MongoDBConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
    {
      xwrtr.WriteStartElement("CIP4MongoDBConnectionAttribute", Globals.cioNS);
      if (!string.IsNullOrEmpty(keyValue))
        xwrtr.WriteAttributeString("Key", keyValue);

      if (value.Database != null)
      {
        xwrtr.WriteStartElement("Database");
        xwrtr.WriteElementString("String", value.Database);
        xwrtr.WriteEndElement();
      }

      // Zero is the skip value for Port, as it is for Timeout below.
      if (value.Port != 0)
      {
        xwrtr.WriteStartElement("Port");
        xwrtr.WriteElementString("Int32", value.Port.ToString());
        xwrtr.WriteEndElement();
      }

      // The zero value of ProviderTypesEnum counts as unset.
      if (((CIP4ConnectionAttribute)value).ProviderKind != default(ProviderTypesEnum))
      {
        xwrtr.WriteStartElement("ProviderKind");
        xwrtr.WriteElementString("ProviderTypesEnum", ((CIP4ConnectionAttribute)value).ProviderKind.ToString());
        xwrtr.WriteEndElement();
      }

      // _undefined, not the zero default, marks SerializerKind as unset.
      if (((CIP4ConnectionAttribute)value).SerializerKind != SerializerKindEnum._undefined)
      {
        xwrtr.WriteStartElement("SerializerKind");
        xwrtr.WriteElementString("SerializerKindEnum", ((CIP4ConnectionAttribute)value).SerializerKind.ToString());
        xwrtr.WriteEndElement();
      }

      if (value.Server != null)
      {
        xwrtr.WriteStartElement("Server");
        xwrtr.WriteElementString("String", value.Server);
        xwrtr.WriteEndElement();
      }

      if (value.Timeout != 0)
      {
        xwrtr.WriteStartElement("Timeout");
        xwrtr.WriteElementString("Int32", value.Timeout.ToString());
        xwrtr.WriteEndElement();
      }

      xwrtr.WriteEndElement();
    }

    /// <summary>
    /// Serializes into a StringWriter and parses the text back into an XElement. The cast throws
    /// InvalidCastException for any other type.
    /// </summary>
    public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
    {
      StringWriter sw = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(sw);

      Serialize((CIP4MongoDBConnectionAttribute)value, null, xwrtr,null,null, serializerWrapper,false);
      var result = XElement.Parse(sw.ToString());
      return result;
    }

    #endregion Serialize

    #region EqualityComparer

    /// <summary>
    /// Equals and GetHashCode both come from the serialized text, so they agree. Each call
    /// serializes again, and a null argument throws inside Serialize.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<CIP4MongoDBConnectionAttribute>
    {
      public bool Equals(CIP4MongoDBConnectionAttribute x, CIP4MongoDBConnectionAttribute y)
      {
        return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
      }

      public int GetHashCode(CIP4MongoDBConnectionAttribute obj)
      {
        return SerializeToXElement(obj, null).ToString().GetHashCode();
      }
    }

    #endregion EqualityComparer
  }
}
