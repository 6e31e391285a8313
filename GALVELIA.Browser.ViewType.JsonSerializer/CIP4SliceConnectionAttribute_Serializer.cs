/*
 * Converts CIP4SliceConnectionAttribute objects to and from BSON documents. An object or document
 * of the CIP4GenericSliceConnectionAttribute or CIP4MongoDBSliceConnectionAttribute subtype is
 * passed to that subtype's serializer before the base fields are handled. Serialization nests the
 * field document under the key "CIP4SliceConnectionAttribute", and DeSerialize unwraps that same
 * key before SetProperties builds the object. The list and dictionary helpers call DeSerialize
 * once per element and add an index or key to the property path. The nested EqualityComparer
 * compares objects by their serialized JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using MongoDB.Bson;

using GALVELIA.Simple;
using GALVELIA.Common;
using GALVELIA.Serializer;

namespace GALVELIA.Serializer
{
	/// <summary>
	/// Serializer code for CIP4SliceConnectionAttribute
	/// </summary>
	public class CIP4SliceConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
	{
		#region declarations

		/// <summary>
		/// Static, so it is shared by every caller; GetKeys creates it on first use.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;

		#endregion

		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			if (_Keys == null)
			{
				_Keys = new List<KeyValuePair<string, int>>();
			}
			
			return _Keys;
		}

		/// <summary>
		/// Reads only path[index], so index must lie inside path. For example, path
		/// {"Root","Basket"} with index 1 returns item.Basket.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4SliceConnectionAttribute item)
		{
			if (item == null) 
				return null; 
			
			// The subtype checks run before the switch, so a subtype's own serializer resolves the
			// name, including names the base switch lacks.
			if (item is CIP4GenericSliceConnectionAttribute)
			{
				return CIP4GenericSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (CIP4GenericSliceConnectionAttribute)item);
			}

			if (item is CIP4MongoDBSliceConnectionAttribute)
			{
				return CIP4MongoDBSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (CIP4MongoDBSliceConnectionAttribute)item);
			}
			
			switch (path[index])
			{
				case "Basket":
					return item.Basket;
				case "BasketIndex":
					return item.BasketIndex;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			}
			
	        // An unknown property name gives null rather than an error.
	        return null;
		}
		
		/// <summary>
		/// Is called for referenced types only
		/// </summary>
		/// <param name="propDoc">Data document</param>
		public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
		{
			// No field of propDoc is read; the ID is built from an empty part list.
			var IDParts = new List<object>();
			return ExternalIDType.ExternalIDFromParts(IDParts);
		}
		
		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(CIP4SliceConnectionAttribute value)
		{
			var IDParts = new List<object>();
			return ExternalIDType.ExternalIDFromParts(IDParts);
		}

		public static CIP4SliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> > StreamSeeds, string propertyPath)
		{
			// Passes a null default, so an empty document yields null.
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}

		public static CIP4SliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath, CIP4SliceConnectionAttribute defaultValue)
		{
			var docData = (BsonDocument)GetDocumentData(docDataObject, typeof(CIP4SliceConnectionAttribute));
			// A null or element-less document returns the caller's default before any key lookup.
			if (docData == null || docData.ElementCount == 0)
				return defaultValue;
			
			// Handle inheritance
			if (docData.Any(kvp => kvp.Name == "CIP4GenericSliceConnectionAttribute"))
				return CIP4GenericSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData,  StreamSeeds, propertyPath);

			// Subtypes are detected by their wrapper key. The Generic key is tested first, so it
			// wins if both keys exist. The subtype calls do not pass defaultValue on.
			if (docData.Any(kvp => kvp.Name == "CIP4MongoDBSliceConnectionAttribute"))
				return CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData,  StreamSeeds, propertyPath);
			
			// A document without the base wrapper key returns null, not defaultValue.
			var subDoc = docData.Where(kvp => kvp.Name == "CIP4SliceConnectionAttribute").FirstOrDefault();
			if (subDoc == null || subDoc.Value == null)
				return null;
			
			// Throws InvalidCastException if the wrapper's value is not a document.
			var propDoc = (BsonDocument)subDoc.Value;
			// "Slices[0]" becomes "Slices[0].CIP4SliceConnectionAttribute"; a null or empty path
			// becomes just "CIP4SliceConnectionAttribute".
			propertyPath = propertyPath + (String.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4SliceConnectionAttribute";
			
			var returnVal = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
			return returnVal;
		}
		
		public static CIP4SliceConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath)
		{
			CIP4SliceConnectionAttribute value = new CIP4SliceConnectionAttribute();

			// Only Basket and BasketIndex are read back. ProviderKind and SerializerKind keep
			// whatever the constructor sets.
			value.Basket = StringValue(GetValueFromDoc("Basket", propDoc), value.Basket);
			value.BasketIndex = StringValue(GetValueFromDoc("BasketIndex", propDoc), value.BasketIndex);
			return (CIP4SliceConnectionAttribute)value;
		}
		
		public static CIP4SliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4SliceConnectionAttribute previousVersion)
		{
			// Ignores the timestamp and returns the same instance unchanged.
			return previousVersion;
		}

		/// <summary>
		/// Values must be non-null. Each property present in Values is taken from it, and every
		/// absent one is copied from previousVersion, which must then be non-null.
		/// </summary>
		public static CIP4SliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4SliceConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
	        CIP4SliceConnectionAttribute retVal = new CIP4SliceConnectionAttribute();

			if (Values.ContainsKey("Basket"))
				retVal.Basket = (System.String)StringValue(Values["Basket"], retVal.Basket);
	        else 
				retVal.Basket = previousVersion.Basket;
			
			if (Values.ContainsKey("BasketIndex"))
				retVal.BasketIndex = (System.String)StringValue(Values["BasketIndex"], retVal.BasketIndex);
	        else 
				retVal.BasketIndex = previousVersion.BasketIndex;
			
			return retVal;
		}
		
		internal static List<CIP4SliceConnectionAttribute> DeSerializeList(DateTime versionTimestamp, Object values, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath, List<CIP4SliceConnectionAttribute> defaultValue)
		{
			// A null input returns the default, but an empty array returns a new empty list.
			if (values == null)
				return defaultValue;
			
			var retVal = new List<CIP4SliceConnectionAttribute>();
			
			var idx = 0;
			// The cast to BsonDocument throws if any array element is not a document.
			foreach (BsonDocument val in ((BsonArray)values))
			{
				// Elements get paths such as "Items[0]" and "Items[1]". The overload used has a
				// null default, so an empty element document becomes a null entry.
				retVal.Add(DeSerialize(versionTimestamp, val, StreamSeeds, (propertyPath + "[" + (idx++).ToString() + "]")));
			}

			return retVal;
			
		}
		
		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath, IDictionary defaultValue)
		{
			if (values == null)
				return defaultValue;

			// getDictionary supplies the target collection, and getKey converts each BSON field
			// name into that collection's key type.
			var returnVal = getDictionary();
			var valDoc = (BsonDocument)values;
			foreach (string key in valDoc.Names)
			{
				// IDictionary.Add throws if two names convert to the same key.
				returnVal.Add(getKey(key), DeSerialize(versionTimestamp, (BsonDocument)valDoc[key], StreamSeeds, propertyPath + "[" + key + "]"));
			}

			return returnVal;
		}
		


		public static CIP4ReferenceType<CIP4SliceConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4SliceConnectionAttribute> defaultValue)
		{
			// The value must be a BsonDocument. An ID that is null or empty returns the default
			// instead of a reference.
			var externalId = GetExternalIdFromReferenceDoc((BsonDocument)value);
			if (!String.IsNullOrEmpty(externalId))
			{
				var reference = new CIP4ReferenceType<CIP4SliceConnectionAttribute>() { TargetExternalID = externalId };
				return reference;
			}
			
			return defaultValue;
		}

		internal static List<CIP4ReferenceType<CIP4SliceConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			var returnVal = new List<CIP4ReferenceType<CIP4SliceConnectionAttribute>>();
			// Unlike DeSerializeList, a null array gives an empty list rather than a default.
			if (doc == null) return returnVal;
			object elem;
			foreach (var value in doc)
			{
				elem = Activator.CreateInstance(typeof(CIP4ReferenceType<CIP4SliceConnectionAttribute>));			
				((CIP4ReferenceType<CIP4SliceConnectionAttribute>)elem).TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
				returnVal.Add((CIP4ReferenceType<CIP4SliceConnectionAttribute>)elem);
			}
			return returnVal;
		}

		public static BsonDocument SerializeItem(CIP4SliceConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, ISerializerType serializerWrapper)
		{
			// A null value fails every type test and reaches Serialize, which dereferences it.
			if (value is CIP4GenericSliceConnectionAttribute)
			{
				return CIP4GenericSliceConnectionAttribute_Serializer.SerializeItem((CIP4GenericSliceConnectionAttribute)value,  StreamSeeds, serializerWrapper);
			}

			if (value is CIP4MongoDBSliceConnectionAttribute)
			{
				return CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeItem((CIP4MongoDBSliceConnectionAttribute)value,  StreamSeeds, serializerWrapper);
			}
			
			// Uses the local clock, copied through its ticks.
			var modDate = new System.DateTime(System.DateTime.Now.Ticks);
			
			var bdoc = new BsonDocument();
			var key = "CIP4SliceConnectionAttribute";
			// Here the property path is just the key, with no parent prefix.
			bdoc.Add(key, Serialize(value,  StreamSeeds, key, serializerWrapper));

			// ModifiedDate is stored as a formatted string beside the wrapper. SerializeValue
			// omits it, so equality comparisons do not depend on the time.
			bdoc.Add("ModifiedDate", System.Xml.XmlConvert.ToString(modDate, Globals.DateTimeSerializationMode));
			return bdoc;
		}
		
		
		public static BsonDocument SerializeValue(CIP4SliceConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
		{
			if (value is CIP4GenericSliceConnectionAttribute)
			{
				return CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue((CIP4GenericSliceConnectionAttribute)value,  StreamSeeds, propertyPath, serializerWrapper);
			}

			if (value is CIP4MongoDBSliceConnectionAttribute)
			{
				return CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeValue((CIP4MongoDBSliceConnectionAttribute)value,  StreamSeeds, propertyPath, serializerWrapper);
			}
			
			var bdoc = new BsonDocument();
			var key = "CIP4SliceConnectionAttribute";
			// With a null path the result is ".CIP4SliceConnectionAttribute", because the dot is
			// added unconditionally.
			bdoc.Add(key, Serialize(value,  StreamSeeds, propertyPath + "." + key, serializerWrapper));

			return bdoc;
		}
		
		/// <summary>
		/// value must be non-null. Null strings are left out. An enum is written by name only when
		/// it differs from its skipped value: default(ProviderTypesEnum) for ProviderKind and ALL
		/// for SerializerKind.
		/// </summary>
		internal static BsonDocument Serialize(CIP4SliceConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object> >StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
		{
			var bdoc = new BsonDocument();
			if (value.Basket != null)
			{
				bdoc.Add("Basket", value.Basket);
			}
			
			if (value.BasketIndex != null)
			{
				bdoc.Add("BasketIndex", value.BasketIndex);
			}
			
			if (value.ProviderKind != default(ProviderTypesEnum))
			{
				bdoc.Add("ProviderKind", value.ProviderKind.ToString());
			}
			
			if (value.SerializerKind != SerializerKindEnum.ALL)
			{
				bdoc.Add("SerializerKind", value.SerializerKind.ToString());
			}
			
			return bdoc;
		}
		#region IComparer
		public class EqualityComparer : IEqualityComparer<CIP4SliceConnectionAttribute>
		{
			public bool Equals(CIP4SliceConnectionAttribute x, CIP4SliceConnectionAttribute y)
			{
				// Two objects are equal when their serialized documents give identical JSON, so
				// field order and omitted defaults count. A null argument reaches Serialize and
				// throws.
				return CIP4SliceConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == CIP4SliceConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson();
			}
	
			// If Equals() returns true for a pair of objects 
			// then GetHashCode() must return the same value for these objects.
			public int GetHashCode(CIP4SliceConnectionAttribute obj)
			{
				// Hashes the same JSON that Equals compares, so equal objects get equal hash
				// codes.
				return CIP4SliceConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
			}
		}
		#endregion
	}
}
