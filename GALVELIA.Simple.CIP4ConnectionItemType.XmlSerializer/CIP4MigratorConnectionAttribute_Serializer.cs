/*
 * Converts CIP4MigratorConnectionAttribute objects to and from XML through static methods on a
 * GALVELIA_Simple_SerializerBaseType subclass. The type shows no fields of its own: Serialize
 * writes only the inherited ProviderKind and SerializerKind when they differ from their unset
 * values. DeSerialize, SetProperties and the GetItemVersion overload that takes Values each return
 * a newly constructed object without reading their input. SerializeItem and SerializeToXElement
 * wrap Serialize to return a string or an XElement. The nested EqualityComparer compares the
 * resulting XML text, so two instances are equal when both kinds match.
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
  public class CIP4MigratorConnectionAttribute_Serializer : GALVELIA_Simple_SerializerBaseType
  {
    #region Keys

    /// <summary>
    /// An empty list shared by all callers; GetKeys creates it on first use and nothing here adds
    /// entries.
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
    /// Only the inherited ProviderKind and SerializerKind can be looked up; any other name at
    /// path[index], or a null item, returns null. index must lie inside path.
    /// </summary>
    public static object GetValueForPath(string[] path, int index, CIP4MigratorConnectionAttribute item)
    {
      if (item == null)
        return null;
      string key = path[index];
      switch (key)
      {
        case "ProviderKind":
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
    /// A null element returns defaultValue and a different local name returns null. For a matching
    /// element no child is read, so the result is a freshly constructed instance.
    /// </summary>
    public static CIP4MigratorConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MigratorConnectionAttribute defaultValue)
    {
      if (element == null)
        return defaultValue;
      if (element.Name.LocalName != "CIP4MigratorConnectionAttribute")
        return null;

      CIP4MigratorConnectionAttribute result = new CIP4MigratorConnectionAttribute();

      return result;
    }

    /// <summary>
    /// Neither itemElement nor element is read, so even a null element gives a new instance.
    /// </summary>
    public static CIP4MigratorConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      CIP4MigratorConnectionAttribute result = new CIP4MigratorConnectionAttribute();

      return result;
    }

    /// <summary>
    /// Hands back previousVersion unchanged, not a copy.
    /// </summary>
    public static CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MigratorConnectionAttribute previousVersion)
    {
      return previousVersion;
    }

    /// <summary>
    /// Values and previousVersion are not consulted. Each call returns a new instance as the
    /// constructor leaves it, so nothing from the previous version is carried over.
    /// </summary>
    public static CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MigratorConnectionAttribute previousVersion, Dictionary<string, object> Values)
    {
      CIP4MigratorConnectionAttribute result = new CIP4MigratorConnectionAttribute();
      return result;
    }

    /// <summary>
    /// Adds one entry per child element, in order; a child with another local name becomes a null
    /// entry. A null element gives defaultValue.
    /// </summary>
    internal static List<CIP4MigratorConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MigratorConnectionAttribute> defaultValue)
    {
      if (element == null)
        return defaultValue;
      List<CIP4MigratorConnectionAttribute> result = new List<CIP4MigratorConnectionAttribute>();
      foreach (XElement child in element.Elements())
        result.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));
      return result;
    }

    /// <summary>
    /// getKey receives the text of each child's Key attribute, which must be present. Entries go
    /// through IDictionary.Add, so a duplicate key gets whatever the supplied dictionary's Add
    /// does.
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
    /// Returns the text of a single element with no Key attribute, passing the type's full name as
    /// propertyPath.
    /// </summary>
    public static string SerializeItem(CIP4MigratorConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
      StringWriter resultString = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(resultString);
      Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MigratorConnectionAttribute", serializerWrapper, true);

      return resultString.ToString();
    }

    /// <summary>
    /// value must be non-null. Only the two inherited kinds are written, and each is skipped at its
    /// unset value, so an instance with both unset serializes to an empty
    /// CIP4MigratorConnectionAttribute element.
    /// </summary>
    internal static void Serialize(CIP4MigratorConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
    {
      xwrtr.WriteStartElement("CIP4MigratorConnectionAttribute", Globals.cioNS);
      if (!string.IsNullOrEmpty(keyValue))
        xwrtr.WriteAttributeString("Key", keyValue);

      // The zero value of ProviderTypesEnum is treated as unset and not written.
      if (((CIP4ConnectionAttribute)value).ProviderKind != default(ProviderTypesEnum))
      {
        xwrtr.WriteStartElement("ProviderKind");
        xwrtr.WriteElementString("ProviderTypesEnum", ((CIP4ConnectionAttribute)value).ProviderKind.ToString());
        xwrtr.WriteEndElement();
      }

      // SerializerKind uses _undefined, not the zero default, as its unset marker.
      if (((CIP4ConnectionAttribute)value).SerializerKind != SerializerKindEnum._undefined)
      {
        xwrtr.WriteStartElement("SerializerKind");
        xwrtr.WriteElementString("SerializerKindEnum", ((CIP4ConnectionAttribute)value).SerializerKind.ToString());
        xwrtr.WriteEndElement();
      }

      xwrtr.WriteEndElement();
    }

    /// <summary>
    /// Serializes into a StringWriter and parses the text into an XElement. A value of another type
    /// fails the cast with InvalidCastException.
    /// </summary>
    public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
    {
      StringWriter sw = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(sw);

      Serialize((CIP4MigratorConnectionAttribute)value, null, xwrtr,null,null, serializerWrapper,false);
      var result = XElement.Parse(sw.ToString());
      return result;
    }

    #endregion Serialize

    #region EqualityComparer

    /// <summary>
    /// Equality and hash both come from the serialized text, so they agree; with no own fields,
    /// only the two kinds decide the result. A null argument throws inside Serialize.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<CIP4MigratorConnectionAttribute>
    {
      public bool Equals(CIP4MigratorConnectionAttribute x, CIP4MigratorConnectionAttribute y)
      {
        return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
      }

      public int GetHashCode(CIP4MigratorConnectionAttribute obj)
      {
        return SerializeToXElement(obj, null).ToString().GetHashCode();
      }
    }

    #endregion EqualityComparer
  }
}
