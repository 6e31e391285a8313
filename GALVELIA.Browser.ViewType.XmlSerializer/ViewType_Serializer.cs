/*
 * Converts ViewType objects to and from XML and resolves property paths used in expressions.
 * SerializeItem wraps the object in an Item element with header fields and calls Serialize, which
 * writes one child element per non-empty property and hands Connection to the connection
 * serializer. DeSerialize unwraps an Item element if there is one and passes the ViewType element
 * to SetProperties, which reads the same children back. Identity rests on the ExternalID property
 * alone: the key list, the equality comparer and GetExternalIDForObject all build on that single
 * part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Browser;
using GALVELIA.Common;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
  public class ViewType_Serializer : GALVELIA_Browser_SerializerBaseType
  {
    private static List<KeyValuePair<string, int>> _Keys;

    /// <summary>
    /// Two ViewType objects are equal when their ExternalID values give the same ExternalIDType
    /// string, so items compare by identity rather than by reference. GetHashCode hashes that same
    /// string so that equal items hash alike.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<ViewType>
    {
      public bool Equals(ViewType x, ViewType y)
      {
        return ViewType_Serializer.GetExternalIDForObject(x).ToString() == ViewType_Serializer.GetExternalIDForObject(y).ToString();
      }

      public int GetHashCode(ViewType obj)
      {
        return ViewType_Serializer.GetExternalIDForObject(obj).ToString().GetHashCode();
      }
    }

    /// <summary>
    /// Builds the list on the first call and returns the cached list afterwards. It holds one key,
    /// ExternalID at position 0, matching the single part that GetExternalIDForObject uses.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, int>> GetKeys()
    {
      if (_Keys == null)
      {
        List<KeyValuePair<string, int>> keys = new List<KeyValuePair<string, int>>();
        keys.Add(new KeyValuePair<string, int>("ExternalID", 0));
        _Keys = keys;
      }
      return _Keys;
    }

    /// <summary>
    /// Resolves path from path[index] on. For example, {"Connection", "X"} at index 0 matches
    /// Connection and passes the same array with index 1 to the connection serializer. ExternalID
    /// at index 0 returns the composed ExternalIDType, while at a deeper index it returns the raw
    /// property. Unlisted names return null, and a null item returns null before path is read.
    /// </summary>
    public static object GetValueForPath(string[] path, int index, ViewType item)
    {
      if (item == null)
        return null;

      if (index == 0)
      {
        switch (path[0])
        {
          case "ExternalID":
            return GetExternalIDForObject(item);
        }
      }

      switch (path[index])
      {
        case "AssemblyPath":
          return item.AssemblyPath;

        case "BatchSize":
          return item.BatchSize;

        case "CollectionName":
          return item.CollectionName;

        case "Connection":
          return CIP4ConnectionAttribute_Serializer.GetValueForPath(path, index + 1, item.Connection);

        case "CurrentTemplate":
          return item.CurrentTemplate;

        case "CurrentType":
          return item.CurrentType;

        case "ExternalID":
          return item.ExternalID;

        // These two properties throw NotImplementedException rather than returning null.
        case "StrongWrapper":
          throw new NotImplementedException("object properties are not supported in expressions at this time: StrongWrapper");
        case "Wrapper":
          throw new NotImplementedException("Generic type properties are not supported in expressions at this time: Wrapper");
      }
      return null;
    }

    /// <summary>
    /// Accepts either an Item wrapper, whose last child is taken as the ViewType element, or a bare
    /// ViewType element. The ID is first built from a String child of that element. If
    /// ExternalIDFromParts gives null, the code parses the escaped ExternalID child of the element
    /// passed in.
    /// </summary>
    public static ExternalIDType GetExternalID(XElement itemElement)
    {
      XElement valueElement = null;
      if (itemElement.Name == XName.Get("Item", Globals.ciiNS))
      {
        valueElement = itemElement.LastElement();
      }
      else
        valueElement = itemElement;
      List<object> parts = new List<object>();
      parts.Add(StringValue(valueElement.Element(XName.Get("String", Globals.cioNS)), String.Empty));
      ExternalIDType result = ExternalIDType.ExternalIDFromParts(parts);
      return result == null ? ExternalIDType.ExternalIDFromEscapedString(StringValue(itemElement.Element(XName.Get("ExternalID", Globals.ciiNS)), String.Empty)) : result;
    }

    public static ExternalIDType GetExternalIDForObject(ViewType value)
    {
      List<object> parts = new List<object>();
      parts.Add(value.ExternalID);
      return ExternalIDType.ExternalIDFromParts(parts);
    }

    public static ViewType DeSerialize(DateTime versionTimestamp, Object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      return DeSerialize(versionTimestamp, itemData, StreamSeeds, propertyPath, (ViewType)null);
    }

    /// <summary>
    /// GetXmlData turns itemData into an XElement, and no data gives defaultValue. An Item wrapper
    /// is unwrapped to its last child, and propertyPath is reset to the root name that
    /// SerializeItem also uses, so nested paths match on both sides. An element not named ViewType
    /// gives null, not defaultValue.
    /// </summary>
    public static ViewType DeSerialize(DateTime versionTimestamp, Object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ViewType defaultValue)
    {
      XElement parent = GetXmlData(itemData);
      if (parent == null)
        return defaultValue;

      XElement element = null;
      if (parent.Name == XName.Get("Item", Globals.ciiNS))
      {
        element = parent.LastElement();
        propertyPath = "GALVELIA.Browser.ViewType";
      }
      else
        element = parent;

      if (element.Name.LocalName != "ViewType")
        return null;

      ViewType result = SetProperties(versionTimestamp, parent, element, StreamSeeds, propertyPath);
      return result == null ? defaultValue : result;
    }

    /// <summary>
    /// Starts from a new ViewType and uses each current property value as the fallback. A missing
    /// element therefore keeps the constructor default; for example, BatchSize is missing when
    /// Serialize skipped a 0. Elements are looked up by name, so their order does not matter, and
    /// ExternalID is not read here.
    /// </summary>
    public static ViewType SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      ViewType result = new ViewType();
      result.AssemblyPath = SerializerBaseType.StringValue(element.Element(XName.Get("AssemblyPath", Globals.cioNS)), result.AssemblyPath);
      // Reads the first child of the Connection element, which is the element the connection
      // serializer wrote, and extends the path with .Connection.
      result.Connection = CIP4ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element.Element(XName.Get("Connection", Globals.cioNS)).FirstElement(), StreamSeeds, propertyPath + ".Connection", result.Connection);
      result.CurrentType = SerializerBaseType.StringValue(element.Element(XName.Get("CurrentType", Globals.cioNS)), result.CurrentType);
      result.CollectionName = SerializerBaseType.StringValue(element.Element(XName.Get("CollectionName", Globals.cioNS)), result.CollectionName);
      result.BatchSize = SerializerBaseType.Int32Value(element.Element(XName.Get("BatchSize", Globals.cioNS)), result.BatchSize);
      result.CurrentTemplate = SerializerBaseType.StringValue(element.Element(XName.Get("CurrentTemplate", Globals.cioNS)), result.CurrentTemplate);
      return result;
    }

    public static ViewType GetItemVersion(long versionTimestamp, ViewType previousVersion)
    {
      return previousVersion;
    }

    /// <summary>
    /// Lays Values over previousVersion: each of the five listed properties comes from Values,
    /// parsed from its string form, when the key is present, and is copied from previousVersion
    /// otherwise. For example, {BatchSize: 50} with a previous value of 10 gives 50.
    /// previousVersion must not be null when any key is missing, and Connection is not carried
    /// over.
    /// </summary>
    public static ViewType GetItemVersion(long versionTimestamp, ViewType previousVersion, Dictionary<string, object> Values)
    {
      ViewType result = new ViewType();
      if (Values.ContainsKey("AssemblyPath"))
        result.AssemblyPath = SerializerBaseType.StringValue(Values["AssemblyPath"].ToString(), result.AssemblyPath);
      else
        result.AssemblyPath = previousVersion.AssemblyPath;

      if (Values.ContainsKey("CurrentType"))
        result.CurrentType = SerializerBaseType.StringValue(Values["CurrentType"].ToString(), result.CurrentType);
      else
        result.CurrentType = previousVersion.CurrentType;

      if (Values.ContainsKey("CollectionName"))
        result.CollectionName = SerializerBaseType.StringValue(Values["CollectionName"].ToString(), result.CollectionName);
      else
        result.CollectionName = previousVersion.CollectionName;

      if (Values.ContainsKey("BatchSize"))
        result.BatchSize = SerializerBaseType.Int32Value(Values["BatchSize"].ToString(), result.BatchSize);
      else
        result.BatchSize = previousVersion.BatchSize;

      if (Values.ContainsKey("CurrentTemplate"))
        result.CurrentTemplate = SerializerBaseType.StringValue(Values["CurrentTemplate"].ToString(), result.CurrentTemplate);
      else
        result.CurrentTemplate = previousVersion.CurrentTemplate;
      return result;
    }

    /// <summary>
    /// A null element gives defaultValue, and an element with no children gives an empty list. Each
    /// child's path gets its position in document order, for example [0], [1].
    /// </summary>
    internal static List<ViewType> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<ViewType> defaultValue)
    {
      if (element == null)
        return defaultValue;

      List<ViewType> resultList = new List<ViewType>();
      int nextIndex = 0;
      foreach (XElement childElement in element.Elements())
      {
        resultList.Add(DeSerialize(versionTimestamp, childElement, StreamSeeds, propertyPath + "[" + nextIndex++ + "]", null));
      }
      return resultList;
    }

    /// <summary>
    /// getDictionary supplies the target, and getKey turns each child's Key attribute, the one
    /// Serialize writes from keyValue, into the key; getKey runs twice per child. Every child needs
    /// a Key attribute, and keys must be distinct, since IDictionary.Add rejects duplicates.
    /// </summary>
    public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
    {
      if (element == null)
        return defaultValue;

      IDictionary resultDictionary = getDictionary();
      foreach (XElement childElement in element.Elements())
      {
        resultDictionary.Add(getKey(childElement.Attribute("Key").Value),
                             DeSerialize(versionTimestamp, childElement, StreamSeeds, propertyPath + "[" + getKey(childElement.Attribute("Key").Value) + "]", null));
      }
      return resultDictionary;
    }

    /// <summary>
    /// Each child becomes a reference holding only the target's external ID. A null element gives
    /// null rather than an empty list.
    /// </summary>
    public static List<CIP4ReferenceType<ViewType>> DeSerializeReferenceList(XElement element)
    {
      if (element == null)
        return null;

      List<CIP4ReferenceType<ViewType>> resultList = new List<CIP4ReferenceType<ViewType>>();
      foreach (XElement childElement in element.Elements())
      {
        CIP4ReferenceType<ViewType> reference = new CIP4ReferenceType<ViewType>();
        reference.TargetExternalID = SerializerBaseType.GetExternalIdFromReferenceElement(childElement);
        resultList.Add(reference);
      }
      return resultList;
    }

    public static CIP4ReferenceType<ViewType> MakeCIP4Reference(XElement element, CIP4ReferenceType<ViewType> defaultValue)
    {
      string result = SerializerBaseType.GetExternalIdFromReferenceElement(element);
      if (!string.IsNullOrEmpty(result))
      {
        CIP4ReferenceType<ViewType> reference = new CIP4ReferenceType<ViewType>();
        reference.TargetExternalID = result;
        return reference;
      }
      else
        return defaultValue;
    }

    /// <summary>
    /// Writes the stored form: an Item element holding fixed Valid and ItemStatus values, the
    /// external ID, the current time as ModifiedDate, and then the ViewType element. Serialize runs
    /// here with versioning on and the root path that DeSerialize also sets.
    /// </summary>
    public static string SerializeItem(ViewType value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      DateTime versionDateTime = new DateTime(DateTime.Now.Ticks);
      StringWriter sWriter = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(sWriter);
      xwrtr.WriteStartElement("Item", GALVELIA.Common.Globals.ciiNS);
      xwrtr.WriteElementString("Valid", "1");
      xwrtr.WriteElementString("ItemStatus", "100");
      xwrtr.WriteElementString("ExternalID", GetExternalIDForObject(value).ToString());
      xwrtr.WriteElementString("ModifiedDate", XmlConvert.ToString(DateTime.Now, GALVELIA.Common.Globals.DateTimeSerializationMode));

      Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Browser.ViewType", serializerWrapper, true);

      xwrtr.WriteEndElement();
      return sWriter.ToString();
    }

    /// <summary>
    /// Adds a Key attribute only for a non-empty keyValue. A null string, a null Connection or a
    /// BatchSize of 0 is left out, so SetProperties restores the default for it, while an empty
    /// string is still written. ExternalID appears only in the SerializeItem header.
    /// </summary>
    internal static void Serialize(ViewType value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
    {
      xwrtr.WriteStartElement("ViewType", GALVELIA.Common.Globals.cioNS);
      if (!string.IsNullOrEmpty(keyValue))
        xwrtr.WriteAttributeString("Key", keyValue);

      if (value.AssemblyPath != null)
      {
        xwrtr.WriteStartElement("AssemblyPath");
        xwrtr.WriteElementString("String", value.AssemblyPath);
        xwrtr.WriteEndElement();
      }

      if (value.BatchSize != 0)
      {
        xwrtr.WriteStartElement("BatchSize");
        xwrtr.WriteElementString("Int32", value.BatchSize.ToString());
        xwrtr.WriteEndElement();
      }

      if (value.CollectionName != null)
      {
        xwrtr.WriteStartElement("CollectionName");
        xwrtr.WriteElementString("String", value.CollectionName);
        xwrtr.WriteEndElement();
      }

      if (value.Connection != null)
      {
        xwrtr.WriteStartElement("Connection");
        // The connection serializer writes its own element inside Connection, which is why
        // SetProperties reads that element's first child.
        CIP4ConnectionAttribute_Serializer.Serialize(value.Connection, null, xwrtr, StreamSeeds, propertyPath + ".Connection", serializerWrapper, doVersioning);
        xwrtr.WriteEndElement();
      }

      if (value.CurrentTemplate != null)
      {
        xwrtr.WriteStartElement("CurrentTemplate");
        xwrtr.WriteElementString("String", value.CurrentTemplate);
        xwrtr.WriteEndElement();
      }

      if (value.CurrentType != null)
      {
        xwrtr.WriteStartElement("CurrentType");
        xwrtr.WriteElementString("String", value.CurrentType);
        xwrtr.WriteEndElement();
      }
      xwrtr.WriteEndElement();
    }

    /// <summary>
    /// Writes with no key, stream seeds, path or versioning and parses the text into an XElement
    /// rooted at the ViewType element; a value of another type makes the cast throw.
    /// </summary>
    public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
    {
      StringWriter sWriter = new StringWriter();
      XmlTextWriter xwrtr = new XmlTextWriter(sWriter);
      Serialize((ViewType)value, null, xwrtr, null, null, serializerWrapper, false);
      XElement result = XElement.Parse(sWriter.ToString());
      return result;
    }
  }
}
