/*
 * Maps CIP4FileConnectionAttribute objects to and from MongoDB BSON documents. Serialize writes
 * only non-default properties into a flat document, which SerializeValue nests under
 * "CIP4FileConnectionAttribute" and SerializeItem nests the same way with a ModifiedDate string.
 * DeSerialize reverses this by finding that wrapper element and giving its inner document to
 * SetProperties, which restores BaseDirectoryPath, CompressData and SerializerKind. List and
 * dictionary helpers call DeSerialize per element with indexed paths. GetItemVersion overlays
 * changed values on a previous version, and EqualityComparer compares serialized JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using GALVELIA.Common;
using GALVELIA.Serializer;
using GALVELIA.Simple;
using MongoDB.Bson;

namespace GALVELIA.Serializer
{
  public class CIP4FileConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
  {
    #region Static Methods
    /// <summary>
    /// Lazily created empty list; GetKeys hands out this same instance on every call and this class
    /// never adds to it.
    /// </summary>
    static List<KeyValuePair<string, int>> _Keys;
    public static IEnumerable<KeyValuePair<string, int>> GetKeys()
    {
      if (_Keys == null) 
      {
        _Keys = new List<KeyValuePair<string, int>> { };
      }
      return _Keys;

    }
    
     /// <summary>
     /// Looks up the property named by path[index] alone, ignoring later segments. A null item
     /// returns null before path is read; a bad index throws IndexOutOfRangeException.
     /// </summary>
     public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4FileConnectionAttribute item)
     {
       if (item == null)
         return null;
      // Unknown names reach the final return null. CompressData and the enum properties are
      // returned boxed.
      switch(path[index])
      {
        case "BaseDirectoryPath":
          return item.BaseDirectoryPath;
        case "CompressData":
          return item.CompressData;
        case "ProviderKind":
          return item.ProviderKind;
        case "SerializerKind":
          return item.SerializerKind;
        // Requesting TypeId throws NotImplementedException rather than returning null.
        case "TypeId":
          throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
      }
       return null;
     }
    
    /// <summary>
    /// Both methods build the ID from an empty parts list, so their result does not depend on the
    /// document or object passed in.
    /// </summary>
    public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Bson.BsonDocument propDoc)
    {
      List<object> parts = new List<object>();
      return ExternalIDType.ExternalIDFromParts(parts);
    }
    public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4FileConnectionAttribute value)
    {
      List<object> parts = new List<object>();
      return ExternalIDType.ExternalIDFromParts(parts);
    }
    public static GALVELIA.Simple.CIP4FileConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
    }

    /// <summary>
    /// Reads the wrapped form written by SerializeValue or SerializeItem: a container whose element
    /// named CIP4FileConnectionAttribute holds the property document.
    /// </summary>
    public static GALVELIA.Simple.CIP4FileConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4FileConnectionAttribute defaultValue)
    {
      BsonDocument docData = GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4FileConnectionAttribute));
      // An absent or empty container yields defaultValue, while a populated container lacking the
      // wrapper element yields null.
      if (docData == null || docData.ElementCount == 0)
        return defaultValue;
      
      if(docData.Any(kvp => kvp.Name == "CIP4FileConnectionAttribute")==false)
        return null;

      // The wrapper element must hold a document, or the cast throws InvalidCastException. With
      // duplicate names, the first element wins.
      BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4FileConnectionAttribute").Value;
      // Example: a null or empty path becomes "CIP4FileConnectionAttribute", while "Conn" becomes
      // "Conn.CIP4FileConnectionAttribute".
      propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4FileConnectionAttribute";

      GALVELIA.Simple.CIP4FileConnectionAttribute value = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
      return value;
    }
    
    /// <summary>
    /// Creates a new object and restores BaseDirectoryPath, CompressData and SerializerKind.
    /// ProviderKind, though written by Serialize, stays at its constructor value.
    /// </summary>
    public static GALVELIA.Simple.CIP4FileConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      GALVELIA.Simple.CIP4FileConnectionAttribute value = new GALVELIA.Simple.CIP4FileConnectionAttribute();




      // The constructor's value is passed as the fallback for StringValue and BooleanValue.
      value.BaseDirectoryPath = StringValue(GetValueFromDoc("BaseDirectoryPath", propDoc), value.BaseDirectoryPath);




      value.CompressData = BooleanValue(GetValueFromDoc("CompressData", propDoc), value.CompressData);




      // SerializerKind is read as the text Serialize wrote, usually the enum name, and GetEnum
      // converts it back against SerializerKindEnum with the current value as fallback. A zero
      // value is never written, so the element is missing in that case.
      value.SerializerKind = (SerializerKindEnum)GetEnum(GetStringValueFromDoc("SerializerKind", propDoc), typeof(SerializerKindEnum), value.SerializerKind);
      
      return value;
    }

    /// <summary>
    /// Hands back the previousVersion reference unchanged, so the caller shares one object with the
    /// earlier version.
    /// </summary>
    public static GALVELIA.Simple.CIP4FileConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4FileConnectionAttribute previousVersion)
    { 
      return previousVersion;
    }

    /// <summary>
    /// Creates a new object where each of BaseDirectoryPath, CompressData and SerializerKind is
    /// taken from Values if its key exists and from previousVersion if not. Values must be
    /// non-null, and previousVersion must be non-null whenever any of the three keys is missing.
    /// Example: Values {"CompressData": false} keeps the previous path and SerializerKind.
    /// </summary>
    public static GALVELIA.Simple.CIP4FileConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4FileConnectionAttribute previousVersion, Dictionary<string, object> Values)
    { 
      GALVELIA.Simple.CIP4FileConnectionAttribute value = new GALVELIA.Simple.CIP4FileConnectionAttribute();
      
      
      
      if (Values.ContainsKey("BaseDirectoryPath"))
        value.BaseDirectoryPath = StringValue(Values["BaseDirectoryPath"], value.BaseDirectoryPath);
      else
        value.BaseDirectoryPath = previousVersion.BaseDirectoryPath;
      
      
      
      
      
      // Only key presence matters; a present key with a null value is still passed to BooleanValue
      // instead of falling back.
      if (Values.ContainsKey("CompressData"))
        value.CompressData = BooleanValue(Values["CompressData"], value.CompressData);
      else
        value.CompressData = previousVersion.CompressData;
      
      
      
      
      
      // The entry is turned into text with ToString before GetEnum parses it, so a boxed enum and
      // its name string give the same text. A null entry under this key throws
      // NullReferenceException.
      if (Values.ContainsKey("SerializerKind"))
        value.SerializerKind = (SerializerKindEnum)GetEnum(Values["SerializerKind"].ToString(), typeof(SerializerKindEnum), value.SerializerKind);
      else
        value.SerializerKind = previousVersion.SerializerKind;
      return value;
    }

/// <summary>
/// Returns defaultValue for null input. Otherwise values must be a BsonArray whose elements are
/// documents, and element i is deserialized with path "&lt;propertyPath&gt;[i]".
/// </summary>
internal static List<GALVELIA.Simple.CIP4FileConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4FileConnectionAttribute> defaultValue)
    {
      if (values == null)
        return defaultValue;
      List<GALVELIA.Simple.CIP4FileConnectionAttribute> list = new List<GALVELIA.Simple.CIP4FileConnectionAttribute>();
      int i = 0;
      foreach (var value in (BsonArray)values)
      {
        // Each element is passed to DeSerialize as a container, so it needs its own
        // CIP4FileConnectionAttribute wrapper element, or the entry becomes null.
        list.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, propertyPath + "[" + i++ + "]"));
      }
      return list;
    }

/// <summary>
/// Element names become keys through getKey, in document order, and each value is read with a path
/// like "Files[name]". Add is used, so names mapping to an existing key make it throw rather than
/// replace the entry.
/// </summary>
public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
    {
      if (values == null)
        return defaultValue;
      IDictionary dictionary = getDictionary();
      BsonDocument doc = (BsonDocument)values;
      
      foreach (var name in doc.Names)
        dictionary.Add(getKey(name), DeSerialize(versionTimestamp, (BsonDocument)doc[name], StreamSeeds, propertyPath + "[" +  name + "]"));
      return dictionary;
    }
    /// <summary>
    /// Casts value to BsonDocument, which throws for other types. A null or empty ID returns
    /// defaultValue; otherwise a new reference carries only TargetExternalID.
    /// </summary>
    public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute> MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute> defaultValue)
    {
      string extId = GetExternalIdFromReferenceDoc((BsonDocument)value);
      if(!string.IsNullOrEmpty(extId))
      {
        GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute> reference = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>();
        reference.TargetExternalID = extId;
        return reference;
      }
      return defaultValue;
    }
		
/// <summary>
/// A null array yields an empty list. Each element must be a document with a TargetExternalID
/// element, whose BsonValue text becomes the ID; a missing element makes the indexer throw.
/// </summary>
internal static List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
    {
      List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>> refList = new List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>>();
      if (doc == null)
        return refList;
      foreach (var refType in doc) 
      {
        // Created through Activator and assigned through CIP4ReferenceBaseType, so the generic
        // reference type must derive from that base for the cast to succeed.
        var referenceType = Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>));
        ((GALVELIA.Item.CIP4ReferenceBaseType)referenceType).TargetExternalID = ((BsonDocument)(refType))["TargetExternalID"].ToString();
        refList.Add((GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4FileConnectionAttribute>)referenceType);
      }
      return refList;
    }
    
    /// <summary>
    /// Stores the properties under "CIP4FileConnectionAttribute" next to a "ModifiedDate" string,
    /// using the bare type name as the path.
    /// </summary>
    public static MongoDB.Bson.BsonDocument SerializeItem(GALVELIA.Simple.CIP4FileConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      // The ticks copy of DateTime.Now has Kind Unspecified, and that Kind is what the configured
      // XmlConvert mode formats.
      DateTime ModificationTimestamp = new DateTime(DateTime.Now.Ticks);
      BsonDocument propDoc = new BsonDocument();
      string propertyPath = "CIP4FileConnectionAttribute";
      propDoc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
      propDoc.Add("ModifiedDate", XmlConvert.ToString(ModificationTimestamp, GALVELIA.Common.Globals.DateTimeSerializationMode));
      return propDoc;
    }

    /// <summary>
    /// The same nesting as SerializeItem without the timestamp, so the output depends only on the
    /// value. A null propertyPath yields ".CIP4FileConnectionAttribute".
    /// </summary>
    public static MongoDB.Bson.BsonDocument SerializeValue(GALVELIA.Simple.CIP4FileConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
    {
      BsonDocument propDoc = new BsonDocument();
      string name = "CIP4FileConnectionAttribute";
      propDoc.Add(name, Serialize(value, StreamSeeds, propertyPath + "." + name, serializerWrapper));
      return propDoc;
    }

    /// <summary>
    /// Throws for a null value. A null path, false CompressData and zero enums are all omitted, so
    /// readers must treat absent elements as defaults. The fixed element order makes JSON output
    /// repeatable.
    /// </summary>
    internal static MongoDB.Bson.BsonDocument Serialize(GALVELIA.Simple.CIP4FileConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
    {
      BsonDocument propDoc = new BsonDocument();
      if(value.BaseDirectoryPath != null)
      {
        propDoc.Add("BaseDirectoryPath", value.BaseDirectoryPath);
      }
      // Only true is stored; absence means false.
      if(value.CompressData)
      {
        propDoc.Add("CompressData", value.CompressData);
      }
      // Enum names are written via ToString, and an undefined value is written as its number text.
      if(!(value.ProviderKind == 0))
      {
        propDoc.Add("ProviderKind", value.ProviderKind.ToString());
      }
      if(!(value.SerializerKind == 0))
      {
        propDoc.Add("SerializerKind", value.SerializerKind.ToString());
      }
      return propDoc;
    }
    #endregion
    
    #region Equality Compare Class
    /// <summary>
    /// Equality is decided by comparing the JSON of SerializeValue, so objects that differ only in
    /// properties Serialize does not write compare equal.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4FileConnectionAttribute>
    {
      public bool Equals(GALVELIA.Simple.CIP4FileConnectionAttribute x, GALVELIA.Simple.CIP4FileConnectionAttribute y)
      {
        // A null x or y throws when Serialize reads its properties.
        return CIP4FileConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == CIP4FileConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson();
      }

      /// <summary>
      /// Uses the same JSON string as Equals, so equal objects always hash alike.
      /// </summary>
      public int GetHashCode(GALVELIA.Simple.CIP4FileConnectionAttribute obj)
      {
        return CIP4FileConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
      }
    }
    #endregion
  }
}
