/*
 * Converts CIP4TemplateConnectionAttribute objects to and from BSON documents. Serializing puts
 * the object's fields under a "CIP4TemplateConnectionAttribute" key. Deserializing finds that key
 * in a root document and rebuilds the object through SetProperties. The list and dictionary
 * variants call DeSerialize once per element and extend the property path with an index or a key.
 * The version helpers build an object from a value map and fall back to a previous version. The
 * nested comparer judges two objects equal when their serialized JSON matches.
 */
using System;
using System.Xml; 
using System.Collections.Generic;
using System.Reflection;

using GALVELIA.Simple;
using GALVELIA.Serializer;
using GALVELIA.Item;
using GALVELIA.Common;

using System.Linq;

using System.Collections;
using MongoDB.Bson;

namespace GALVELIA.Serializer
{
	// class to handle the serialization and deserialization of the CIP4TemplateConnectionAttribute type. 
	public class CIP4TemplateConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
	{
		#region Element keys
		/// <summary>
		/// Created empty on the first GetKeys call and then shared by every later call; nothing in
		/// this class adds entries to it.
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
		#endregion

		#region Property Mappings
		/// <summary>
		/// Resolves only the single segment path[index]; a null item returns null before the path
		/// is read, and a name not listed here also returns null.
		/// </summary>
		public static Object GetValueForPath(string[] path, int index, CIP4TemplateConnectionAttribute item)
		{
			if (item == null)
			{
				return null;
			}
			switch (path[index])
			{
				case "Connection":
				return
					item.Connection;
				case "ProviderKind":
				return
					item.ProviderKind;
				case "SerializerKind":
				return
					item.SerializerKind;
				case "TypeId":
				throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			}
			return null;
		}
		#endregion

		#region ExternalID Definition
		/// <summary>
		/// Both ExternalID builders ignore their argument and pass an empty parts list, so every
		/// call builds an ID from zero parts.
		/// </summary>
		public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
		{
			List<Object> keyObjs = new List<object>();
			return
				GALVELIA.Common.ExternalIDType.ExternalIDFromParts(keyObjs);
		}

		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(CIP4TemplateConnectionAttribute value)
		{
			List<Object> keyObjs = new List<object>();
			return
				GALVELIA.Common.ExternalIDType.ExternalIDFromParts(keyObjs);
		}
		#endregion

		#region Generic Functions
		public static CIP4TemplateConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}

		/// <summary>
		/// There are three outcomes: a missing or empty root gives defaultValue, a root without the
		/// type key gives null, and any other root is rebuilt from its nested document.
		/// </summary>
		public static CIP4TemplateConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4TemplateConnectionAttribute defaultValue)
		{
			BsonDocument rootDoc = GetDocumentData(docDataObject, typeof(CIP4TemplateConnectionAttribute));
			if(rootDoc == null || rootDoc.ElementCount == 0)
				return defaultValue;
		
			if(!rootDoc.Any(kvp => kvp.Name == "CIP4TemplateConnectionAttribute"))
				return null;
			BsonDocument propDoc = (BsonDocument) rootDoc.First(kvp => kvp.Name == "CIP4TemplateConnectionAttribute").Value;
			// Adds a dot only after a non-empty path, so "Root" becomes
			// "Root.CIP4TemplateConnectionAttribute" and an empty path becomes just
			// "CIP4TemplateConnectionAttribute".
			propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4TemplateConnectionAttribute";

			CIP4TemplateConnectionAttribute propObject = SetProperties(versionTimestamp, rootDoc, propDoc, StreamSeeds, propertyPath);
			return propObject;
		}
		#endregion

		#region DeSerialization
		public static CIP4TemplateConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			// create an instance of the correct type
			CIP4TemplateConnectionAttribute propObject = new CIP4TemplateConnectionAttribute();
			// Only Connection is read back; the fresh object's current value is passed in as the
			// fallback when the document holds no usable entry.
			propObject.Connection = (String)SerializerBaseType.StringValue
				(GetValueFromDoc("Connection", propDoc), propObject.Connection);
			return propObject;
		}

		/// <summary>
		/// Applies no change for the timestamp and hands back the previous version as it is.
		/// </summary>
		public static CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, CIP4TemplateConnectionAttribute previousVersion)
		{
			return
				previousVersion;
		}

		public static CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, CIP4TemplateConnectionAttribute previousVersion, Dictionary<string, Object> Values)
		{
			CIP4TemplateConnectionAttribute propObject = new CIP4TemplateConnectionAttribute();
			// When Values has no "Connection" entry, the value is copied from previousVersion, so
			// previousVersion must not be null in that case.
			if (Values.ContainsKey("Connection"))
				propObject.Connection = (String)StringValue(
					Values["Connection"], propObject.Connection);
			else
				propObject.Connection = previousVersion.Connection;
			return propObject;
		}

		internal static List<CIP4TemplateConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4TemplateConnectionAttribute> defaultValue)
		{
			if (values == null)
			{
				return defaultValue;
			}
		
			List<CIP4TemplateConnectionAttribute> result = new List<CIP4TemplateConnectionAttribute>();
			int index = 0;
			// values must be a BsonArray. Element paths count from zero, so "Items" yields
			// "Items[0]", "Items[1]" and so on. Each element uses the overload whose default is
			// null.
			foreach (var doc in ((BsonArray) values))
				result.Add(DeSerialize(versionTimestamp, (BsonDocument) doc, StreamSeeds, propertyPath+"["+(index++)+"]"));
			return result;
		}

		public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
		{
			if(values == null)
			{
				return defaultValue;
			}
			// The caller supplies the empty target dictionary, and getKey turns each BSON field
			// name into that dictionary's key type.
			System.Collections.IDictionary result = getDictionary();
			BsonDocument doc = (BsonDocument) values;
			// Each field value must be a document. Its path takes the raw field name, as in
			// "Map[abc]".
			foreach(string kvp in doc.Names)
				result.Add(getKey(kvp), DeSerialize( versionTimestamp, (BsonDocument) doc[kvp], StreamSeeds, propertyPath + "[" + kvp + "]"));

			return result;
		
		}
		public static CIP4ReferenceType<CIP4TemplateConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4TemplateConnectionAttribute> defaultValue)
		{
			// value must be a BsonDocument; if no external ID can be read from it, or the ID is
			// empty, the caller's defaultValue is returned.
			string idVal = GetExternalIdFromReferenceDoc((BsonDocument)value);
			if (!string.IsNullOrEmpty(idVal))
			{
				CIP4ReferenceType<CIP4TemplateConnectionAttribute> newRef = new CIP4ReferenceType<CIP4TemplateConnectionAttribute>();
				newRef.TargetExternalID = idVal;
				return newRef;
			}
			else
				return defaultValue;
		}

		internal static List<CIP4ReferenceType<CIP4TemplateConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			List<CIP4ReferenceType<CIP4TemplateConnectionAttribute>> references = new List<CIP4ReferenceType<CIP4TemplateConnectionAttribute>>();
			// A null array gives an empty list rather than null.
			if(doc == null)
				return references;

			foreach(var refDoc in doc)
			{
				CIP4ReferenceType<CIP4TemplateConnectionAttribute> newRef =
					(CIP4ReferenceType<CIP4TemplateConnectionAttribute>)Activator.CreateInstance(typeof(CIP4ReferenceType<CIP4TemplateConnectionAttribute>));
				// Every element must be a document with a TargetExternalID field; the field's
				// value is stored in its string form.
				newRef.TargetExternalID = ((BsonDocument)refDoc)["TargetExternalID"].ToString();
				references.Add(newRef);
			}

			return references;
		}
		#endregion

		#region Serialization
		public static BsonDocument SerializeItem(CIP4TemplateConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			// Taken from local time, then written under "ModifiedDate" in the format set by
			// Globals.DateTimeSerializationMode.
			DateTime timestamp = new DateTime(DateTime.Now.Ticks);

			BsonDocument doc = new BsonDocument();
			string propertyPath = "CIP4TemplateConnectionAttribute";

			doc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
			doc.Add("ModifiedDate", XmlConvert.ToString(timestamp, Globals.DateTimeSerializationMode));
			return doc;
		}

		public static BsonDocument SerializeValue(CIP4TemplateConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			BsonDocument propDoc = new BsonDocument();
			string subPath = "CIP4TemplateConnectionAttribute";
			// A null propertyPath concatenates as empty, so the comparer's calls pass
			// ".CIP4TemplateConnectionAttribute" down.
			propDoc.Add(subPath, Serialize(value, StreamSeeds, propertyPath + "." + subPath, serializerWrapper));
			return propDoc;
		}

		/// <summary>
		/// value is dereferenced directly and must not be null. StreamSeeds, propertyPath and
		/// serializerWrapper are not read here, which is why the comparer can pass nulls.
		/// </summary>
		internal static BsonDocument Serialize(
				CIP4TemplateConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			BsonDocument propDoc = new BsonDocument();
			if (value.Connection != null)
			
			{
				propDoc.Add("Connection", value.Connection);
			}
			// Fields holding their default are left out: ProviderKind equal to the enum's default,
			// and SerializerKind equal to UnknownSerializer. Enum values are written by name.
			if (value.ProviderKind != default(ProviderTypesEnum))
			
			{
				propDoc.Add("ProviderKind", value.ProviderKind.ToString());
			}
			if (value.SerializerKind != SerializerKindEnum.UnknownSerializer)
			
			{
				propDoc.Add("SerializerKind", value.SerializerKind.ToString());
			}
			
			return propDoc;
		}
		#endregion

		public class EqualityComparer : IEqualityComparer<CIP4TemplateConnectionAttribute>
		{
			public bool Equals(CIP4TemplateConnectionAttribute x, CIP4TemplateConnectionAttribute y)
			{
				// Two objects are equal when their serialized JSON strings match. Fields left out
				// by Serialize do not count, so a null Connection matches another null Connection.
				return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
			}
			public int GetHashCode(CIP4TemplateConnectionAttribute obj)
			{
				// The hash comes from the same JSON text that Equals compares, so objects that are
				// equal always get the same hash code.
				return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
			}
		}
	}
}
