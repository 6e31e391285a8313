/*
 * Converts CIP4DictionaryConnectionAttribute objects to and from MongoDB BSON documents. Writing
 * starts in Serialize, which emits only properties that differ from their defaults. SerializeValue
 * and SerializeItem wrap that result under the element name "CIP4DictionaryConnectionAttribute",
 * and SerializeItem also adds a ModifiedDate string. Reading runs the other way: DeSerialize finds
 * that wrapper element and passes its inner document to SetProperties, while the list and
 * dictionary helpers call DeSerialize once per element with an indexed property path.
 * GetItemVersion merges a dictionary of changed values over a previous version, and
 * EqualityComparer judges objects by their serialized JSON.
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
  public class CIP4DictionaryConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
  {
    #region Static Methods
    /// <summary>
    /// Created on the first GetKeys call and never filled in this class, so every caller receives
    /// the same empty list instance.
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
     /// Reads only the segment at path[index] and ignores any later segments. A null item yields
     /// null, and an index outside path throws IndexOutOfRangeException.
     /// </summary>
     public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4DictionaryConnectionAttribute item)
     {
       if (item == null)
         return null;
      // Names not listed here fall through to the final return null rather than failing. Enum and
      // bool values come back boxed.
      switch(path[index])
      {
        case "BaseDirectoryPath":
          return item.BaseDirectoryPath;
        case "ProviderKind":
          return item.ProviderKind;
        case "SerializerKind":
          return item.SerializerKind;
        case "Temporary":
          return item.Temporary;
        // TypeId is the one listed name that throws instead of returning a value.
        case "TypeId":
          throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
      }
       return null;
     }
    
    /// <summary>
    /// Both external-ID methods pass an empty parts list, so their result never depends on propDoc
    /// or value; every instance gives ExternalIDFromParts the same input.
    /// </summary>
    public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Bson.BsonDocument propDoc)
    {
      List<object> parts = new List<object>();
      return ExternalIDType.ExternalIDFromParts(parts);
    }
    public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4DictionaryConnectionAttribute value)
    {
      List<object> parts = new List<object>();
      return ExternalIDType.ExternalIDFromParts(parts);
    }
    public static GALVELIA.Simple.CIP4DictionaryConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
    }

    /// <summary>
    /// Expects a container holding an element named CIP4DictionaryConnectionAttribute whose value
    /// is the property document, which is the shape SerializeValue and SerializeItem produce.
    /// </summary>
    public static GALVELIA.Simple.CIP4DictionaryConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4DictionaryConnectionAttribute defaultValue)
    {
      BsonDocument docData = GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4DictionaryConnectionAttribute));
      // A missing or empty container gives defaultValue. A non-empty container without the wrapper
      // element gives null instead, so the caller can tell the two cases apart.
      if (docData == null || docData.ElementCount == 0)
        return defaultValue;
      
      if(docData.Any(kvp => kvp.Name == "CIP4DictionaryConnectionAttribute")==false)
        return null;

      // If the wrapper element is not a document, the cast throws InvalidCastException. If several
      // elements share the name, First takes the earliest.
      BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4DictionaryConnectionAttribute").Value;
      // Adds a dot only when a path already exists. For example, "" becomes
      // "CIP4DictionaryConnectionAttribute", and "Settings" becomes
      // "Settings.CIP4DictionaryConnectionAttribute".
      propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4DictionaryConnectionAttribute";

      GALVELIA.Simple.CIP4DictionaryConnectionAttribute value = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
      return value;
    }
    
    /// <summary>
    /// Starts from a freshly constructed object and overwrites only BaseDirectoryPath and
    /// Temporary. ProviderKind and SerializerKind are written by Serialize but keep whatever the
    /// constructor gives them here.
    /// </summary>
    public static GALVELIA.Simple.CIP4DictionaryConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
    {
      GALVELIA.Simple.CIP4DictionaryConnectionAttribute value = new GALVELIA.Simple.CIP4DictionaryConnectionAttribute();




      // Each property's constructor value is passed as the fallback alongside the value looked up
      // in propDoc.
      value.BaseDirectoryPath = StringValue(GetValueFromDoc("BaseDirectoryPath", propDoc), value.BaseDirectoryPath);




      value.Temporary = BooleanValue(GetValueFromDoc("Temporary", propDoc), value.Temporary);
      
      return value;
    }

    /// <summary>
    /// Returns previousVersion itself rather than a new object, so later changes to the result also
    /// change the previous version.
    /// </summary>
    public static GALVELIA.Simple.CIP4DictionaryConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4DictionaryConnectionAttribute previousVersion)
    { 
      return previousVersion;
    }

    /// <summary>
    /// Builds a fresh object in which BaseDirectoryPath and Temporary each come from Values when
    /// the key is present and from previousVersion otherwise; other properties keep their
    /// constructor values. Values must not be null, and previousVersion must not be null whenever a
    /// key is absent. Example: Values {"Temporary": true} keeps the previous BaseDirectoryPath and
    /// sets Temporary through BooleanValue.
    /// </summary>
    public static GALVELIA.Simple.CIP4DictionaryConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4DictionaryConnectionAttribute previousVersion, Dictionary<string, object> Values)
    { 
      GALVELIA.Simple.CIP4DictionaryConnectionAttribute value = new GALVELIA.Simple.CIP4DictionaryConnectionAttribute();
      
      
      
      // Presence of the key is what decides. A key mapped to null still goes through StringValue
      // and does not fall back to previousVersion.
      if (Values.ContainsKey("BaseDirectoryPath"))
        value.BaseDirectoryPath = StringValue(Values["BaseDirectoryPath"], value.BaseDirectoryPath);
      else
        value.BaseDirectoryPath = previousVersion.BaseDirectoryPath;
      
      
      
      
      
      if (Values.ContainsKey("Temporary"))
        value.Temporary = BooleanValue(Values["Temporary"], value.Temporary);
      else
        value.Temporary = previousVersion.Temporary;
      
      return value;
    }

/// <summary>
/// A null values argument returns defaultValue. Otherwise values must be a BsonArray of documents,
/// each read through DeSerialize with a null default. Indexes start at zero, so "Items" gives
/// "Items[0]", "Items[1]" and so on.
/// </summary>
internal static List<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> defaultValue)
    {
      if (values == null)
        return defaultValue;
      List<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> list = new List<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>();
      int i = 0;
      foreach (var value in (BsonArray)values)
      {
        // Each element is treated as a container, so it must itself hold the
        // CIP4DictionaryConnectionAttribute wrapper element; otherwise its list entry is null.
        list.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, propertyPath + "[" + i++ + "]"));
      }
      return list;
    }

/// <summary>
/// getDictionary supplies the target collection and getKey turns each element name into a key. Each
/// value document is deserialized with a path such as "Map[alpha]". Entries go in through
/// IDictionary.Add, so two names that getKey maps to the same key make Add throw instead of
/// overwriting.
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
    /// value must be a BsonDocument, or the cast throws. A null or empty external ID gives
    /// defaultValue; any other ID gives a new reference holding only that ID.
    /// </summary>
    public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> defaultValue)
    {
      string extId = GetExternalIdFromReferenceDoc((BsonDocument)value);
      if(!string.IsNullOrEmpty(extId))
      {
        GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute> reference = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>();
        reference.TargetExternalID = extId;
        return reference;
      }
      return defaultValue;
    }
		
/// <summary>
/// Unlike the other helpers, a null array gives an empty list, never null. Every element must be a
/// document containing TargetExternalID, or the indexer throws, and the text of that BsonValue
/// becomes the reference's ID.
/// </summary>
internal static List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
    {
      List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>> refList = new List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>>();
      if (doc == null)
        return refList;
      foreach (var refType in doc) 
      {
        // The instance is created by reflection and its ID is set through a CIP4ReferenceBaseType
        // cast, which requires CIP4ReferenceType<T> to derive from that type.
        var referenceType = Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>));
        ((GALVELIA.Item.CIP4ReferenceBaseType)referenceType).TargetExternalID = ((BsonDocument)(refType))["TargetExternalID"].ToString();
        refList.Add((GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>)referenceType);
      }
      return refList;
    }
    
    /// <summary>
    /// Produces the top-level stored form: the serialized properties under
    /// "CIP4DictionaryConnectionAttribute" plus a "ModifiedDate" string. The path passed down is
    /// the bare type name, with no parent prefix.
    /// </summary>
    public static MongoDB.Bson.BsonDocument SerializeItem(GALVELIA.Simple.CIP4DictionaryConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
    {
      // Building a DateTime from raw ticks gives it Kind Unspecified rather than Local, and the
      // XmlConvert mode used for ModifiedDate sees that Kind.
      DateTime ModificationTimestamp = new DateTime(DateTime.Now.Ticks);
      BsonDocument propDoc = new BsonDocument();
      string propertyPath = "CIP4DictionaryConnectionAttribute";
      propDoc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
      propDoc.Add("ModifiedDate", XmlConvert.ToString(ModificationTimestamp, GALVELIA.Common.Globals.DateTimeSerializationMode));
      return propDoc;
    }

    /// <summary>
    /// Wraps the property document under the type name without a timestamp, so equal values give
    /// identical documents; EqualityComparer depends on this. A null propertyPath concatenates as
    /// empty, giving ".CIP4DictionaryConnectionAttribute".
    /// </summary>
    public static MongoDB.Bson.BsonDocument SerializeValue(GALVELIA.Simple.CIP4DictionaryConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
    {
      BsonDocument propDoc = new BsonDocument();
      string name = "CIP4DictionaryConnectionAttribute";
      propDoc.Add(name, Serialize(value, StreamSeeds, propertyPath + "." + name, serializerWrapper));
      return propDoc;
    }

    /// <summary>
    /// value must not be null. Properties at their defaults are left out, so a default object
    /// serializes as an empty document. Elements are always added in this fixed order, which keeps
    /// ToJson output stable.
    /// </summary>
    internal static MongoDB.Bson.BsonDocument Serialize(GALVELIA.Simple.CIP4DictionaryConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
    {
      BsonDocument propDoc = new BsonDocument();
      if(value.BaseDirectoryPath != null)
      {
        propDoc.Add("BaseDirectoryPath", value.BaseDirectoryPath);
      }
      // Enums are stored by name through ToString, so a value with no named member is written as
      // its numeric text. Zero is omitted.
      if(!(value.ProviderKind == 0))
      {
        propDoc.Add("ProviderKind", value.ProviderKind.ToString());
      }
      if(!(value.SerializerKind == 0))
      {
        propDoc.Add("SerializerKind", value.SerializerKind.ToString());
      }
      // Only true is written; false is represented by the element being absent.
      if(value.Temporary)
      {
        propDoc.Add("Temporary", value.Temporary);
      }
      return propDoc;
    }
    #endregion
    
    #region Equality Compare Class
    /// <summary>
    /// Two objects are equal when their serialized JSON matches, so only the properties Serialize
    /// writes take part. A null argument throws inside Serialize.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4DictionaryConnectionAttribute>
    {
      public bool Equals(GALVELIA.Simple.CIP4DictionaryConnectionAttribute x, GALVELIA.Simple.CIP4DictionaryConnectionAttribute y)
      {
        return CIP4DictionaryConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == CIP4DictionaryConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson();
      }

      /// <summary>
      /// Hashes the same JSON string that Equals compares, so objects that are equal always get the
      /// same hash code.
      /// </summary>
      public int GetHashCode(GALVELIA.Simple.CIP4DictionaryConnectionAttribute obj)
      {
        return CIP4DictionaryConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
      }
    }
    #endregion
  }
}
