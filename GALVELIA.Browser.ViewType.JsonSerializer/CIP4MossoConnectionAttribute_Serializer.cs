/*
 * Converts the connection attribute with UserName and AccessKey strings to and from MongoDB BSON,
 * where the fields travel inside an outer document whose only field is named after the type.
 * Serialize builds the inner field document. SerializeValue and SerializeItem wrap it, and
 * SerializeItem also adds ModifiedDate. DeSerialize unwraps the outer document and hands the inner
 * one to SetProperties. The list, dictionary and reference helpers call DeSerialize once per
 * element and extend propertyPath with an index or key. The nested comparer, GetValueForPath and
 * GetItemVersion all depend on the same property names, so a new property has to be added to each
 * of them.
 */
namespace GALVELIA.Serializer
{
	using System.Linq;
	using System.Collections.Generic;
	using Common = GALVELIA.Enums;
	using GALVELIA.Enums;

    using GALVELIA.Item;
    using CIP4Item = GALVELIA.Simple;
	using GALVELIA.Simple;
	using System.Reflection;
	using System;
	using System.Xml;
	using MongoDB.Bson;
	
	public class CIP4MossoConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType 
	{
		/// <summary>
		/// Two attributes are equal when their serialized JSON text matches. Only the fields
		/// Serialize writes take part, so null strings and enums equal to 0 add nothing to the
		/// comparison. Equals and GetHashCode are derived from the same string, which keeps them
		/// consistent for hash sets and dictionaries.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4Item.CIP4MossoConnectionAttribute>
		{
			public bool Equals(CIP4Item.CIP4MossoConnectionAttribute x, CIP4Item.CIP4MossoConnectionAttribute y)
			{
				// Null StreamSeeds, path and wrapper are enough here because Serialize reads only
				// the value's own properties.
				var xDoc = CIP4MossoConnectionAttribute_Serializer.SerializeValue(x, null, null, null);
				var yDoc = CIP4MossoConnectionAttribute_Serializer.SerializeValue(y, null, null, null);
				return xDoc.ToJson() == yDoc.ToJson();
			}
			
			public int GetHashCode(CIP4Item.CIP4MossoConnectionAttribute obj)
			{
				var doc = CIP4MossoConnectionAttribute_Serializer.SerializeValue(obj, null, null, null);
				return doc.ToJson().GetHashCode();
			}
		}
		/// <summary>
		/// Cache for GetKeys: it is created empty on the first call, and the same instance is
		/// returned after that.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;
		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			if (_Keys == null)  // never change once built
			{
				_Keys = new List<KeyValuePair<string, int>>();
			}
			return _Keys;
		}
		/// <summary>
		/// Only the segment at path[index] is examined, and any later segments are ignored. A null
		/// item or an unknown name returns null. TypeId throws instead of returning a value.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4Item.CIP4MossoConnectionAttribute item)
		{
			if (item == null) return null;
			switch(path[index])
			{
				case "AccessKey":
					return item.AccessKey;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: " + "TypeId");
				case "UserName":
					return item.UserName;
			}
			return null;
		}
		public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
		{
			var idParts = new List<object>();
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
		}
		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(CIP4Item.CIP4MossoConnectionAttribute value)
		{
			var idParts = new List<object>();
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
		}
		public static CIP4Item.CIP4MossoConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}
		/// <summary>
		/// The outer document must carry a field named after the type. For example, {
		/// "CIP4MossoConnectionAttribute": { "UserName": "u" } } yields an item with UserName "u".
		/// If GetDocumentData gives nothing or an empty document, the result is defaultValue. If
		/// the type-named field is missing, the result is null, not defaultValue.
		/// </summary>
		public static CIP4Item.CIP4MossoConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4Item.CIP4MossoConnectionAttribute defaultValue)
		{
			BsonDocument doc = GetDocumentData(docDataObject, typeof(CIP4MossoConnectionAttribute));
			if (doc == null || doc.ElementCount == 0) return defaultValue;
			if (!doc.Any(kvp => kvp.Name == "CIP4MossoConnectionAttribute")) return null;
			// The wrapped value must be a BsonDocument; any other BSON type makes this cast throw.
			var propDoc = (BsonDocument)doc.First(kvp => kvp.Name == "CIP4MossoConnectionAttribute").Value;
            
			// The path gains one segment: "" becomes "CIP4MossoConnectionAttribute", and "Owner"
			// becomes "Owner.CIP4MossoConnectionAttribute".
			propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MossoConnectionAttribute";
			
			var value = SetProperties(versionTimestamp, doc, propDoc, StreamSeeds, propertyPath);
			
			return value;

		}
		/// <summary>
		/// Builds a fresh item from the inner document. Each StringValue call gets the new item's
		/// current value as its second argument. Only UserName and AccessKey are read from propDoc;
		/// ProviderKind and SerializerKind are not.
		/// </summary>
		public static CIP4Item.CIP4MossoConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			var newItem = new CIP4Item.CIP4MossoConnectionAttribute();
			newItem.UserName = StringValue(GetValueFromDoc("UserName", propDoc), newItem.UserName);
			newItem.AccessKey = StringValue(GetValueFromDoc("AccessKey", propDoc), newItem.AccessKey);
			return newItem;
		}
		public static CIP4Item.CIP4MossoConnectionAttribute GetItemVersion(long versionTimestamp, CIP4Item.CIP4MossoConnectionAttribute previousVersion)
		{
			var ret = previousVersion;
		
			return ret;
		}
		/// <summary>
		/// Merges a change set. Each field named in Values is converted from that entry, and every
		/// other field is copied from previousVersion. The result is a new object, and
		/// previousVersion is not edited.
		/// </summary>
		public static CIP4Item.CIP4MossoConnectionAttribute GetItemVersion(long versionTimestamp, CIP4Item.CIP4MossoConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			var ret = new CIP4Item.CIP4MossoConnectionAttribute();
		
			if (Values.ContainsKey("UserName")) ret.UserName = StringValue(Values["UserName"], ret.UserName); else ret.UserName = previousVersion.UserName;
			if (Values.ContainsKey("AccessKey")) ret.AccessKey = StringValue(Values["AccessKey"], ret.AccessKey); else ret.AccessKey = previousVersion.AccessKey;
			return ret;
		}
		/// <summary>
		/// Elements are deserialized in array order. Element i gets the path propertyPath + "[i]",
		/// for example "Items[0]", and DeSerialize then appends ".CIP4MossoConnectionAttribute". A
		/// null values returns defaultValue. An element without the wrapper field becomes a null
		/// entry.
		/// </summary>
		internal static List<CIP4Item.CIP4MossoConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4Item.CIP4MossoConnectionAttribute> defaultValue)
		{
			if (values == null) return defaultValue;
			var ret = new List<CIP4Item.CIP4MossoConnectionAttribute>();
			var docs = (BsonArray)values;
			var i = 0;
			foreach(var doc in docs)
				ret.Add(DeSerialize(versionTimestamp, (BsonDocument)doc, StreamSeeds, propertyPath + "[" + i++ + "]"));

			return ret;
		}
		/// <summary>
		/// Fills the dictionary from getDictionary with one entry per field of the document. Each
		/// entry's key is getKey(fieldName) and its path is propertyPath + "[fieldName]".
		/// IDictionary.Add throws if getKey maps two names to the same key.
		/// </summary>
		public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
		{			
			if (values == null) return defaultValue;
			var ret = getDictionary();
			var docs = (BsonDocument)values;
			foreach(var name in docs.Names)
				ret.Add(getKey(name), DeSerialize(versionTimestamp, (BsonDocument)docs[name], StreamSeeds, propertyPath + "[" + name + "]"));

			return ret;
		}
		/// <summary>
		/// Returns a reference carrying the external ID read from the document, or defaultValue
		/// when that ID is null or empty.
		/// </summary>
		public static CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute> defaultValue)
		{
			string externalID = GetExternalIdFromReferenceDoc((BsonDocument)value);
			if (!string.IsNullOrEmpty(externalID))
			{
				var newItem = new CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute>();
				newItem.TargetExternalID = externalID;
				return newItem;
			}
			return defaultValue;	
		}
		internal static List<CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			var newItems = new List<CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute>>();
			if (doc == null) return newItems;
			foreach(var item in doc)
			{
				var newItem = new CIP4ReferenceType<GALVELIA.Simple.CIP4MossoConnectionAttribute>();
				// Each array element must be a document containing TargetExternalID, because
				// BsonDocument's name indexer throws when the name is absent.
				newItem.TargetExternalID = ((BsonDocument)item)["TargetExternalID"].ToString();
				newItems.Add(newItem);
			}
			return newItems;
		}
		
		/// <summary>
		/// Wraps the serialized fields under the type name and adds a ModifiedDate string. The time
		/// comes from the local clock at the moment of the call and is formatted by XmlConvert
		/// using the configured DateTimeSerializationMode.
		/// </summary>
		public static BsonDocument SerializeItem(CIP4Item.CIP4MossoConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime dateTimeNow = new DateTime(DateTime.Now.Ticks);

			var ret = new BsonDocument();
			var defRefOrRealName = "CIP4MossoConnectionAttribute";
			ret.Add(defRefOrRealName, Serialize(value, StreamSeeds, defRefOrRealName, serializerWrapper));
			ret.Add("ModifiedDate", XmlConvert.ToString(dateTimeNow, GALVELIA.Common.Globals.DateTimeSerializationMode));
			return ret;
		}
		public static BsonDocument SerializeValue(CIP4Item.CIP4MossoConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{	
			var ret = new BsonDocument();
			var defRefOrRealName = "CIP4MossoConnectionAttribute";
			// The path here is propertyPath + "." + name, so a null path gives
			// ".CIP4MossoConnectionAttribute". SerializeItem passes the bare name instead.
			ret.Add(defRefOrRealName, Serialize(value, StreamSeeds, propertyPath + "." + defRefOrRealName, serializerWrapper));
			return ret;
		}
		/// <summary>
		/// Fields are written in a fixed order, and the comparer relies on that order when it
		/// compares JSON text. Null strings and enums equal to 0 are left out, and enums are stored
		/// as their ToString text. For example, UserName "u" with AccessKey null and both enums 0
		/// gives { "UserName": "u" }.
		/// </summary>
		internal static BsonDocument Serialize(CIP4Item.CIP4MossoConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			var doc = new BsonDocument();
			if (value.AccessKey != null)
			{
				doc.Add("AccessKey", value.AccessKey);
			}
			if (value.ProviderKind != (CIP4Item.ProviderTypesEnum)0)
			{
				doc.Add("ProviderKind", value.ProviderKind.ToString());
			}
			if (value.SerializerKind != (GALVELIA.Common.SerializerKindEnum)0)
			{
				doc.Add("SerializerKind", value.SerializerKind.ToString());
			}
			if (value.UserName != null)
			{
				doc.Add("UserName", value.UserName);
			}
			
			return doc;
		}
	}
}
