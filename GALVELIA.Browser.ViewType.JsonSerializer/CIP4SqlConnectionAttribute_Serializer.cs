/*
 * Converts CIP4SqlConnectionAttribute objects to and from BSON documents that hold the fields
 * under one wrapper element named "CIP4SqlConnectionAttribute". Serialize builds the inner field
 * document, and SerializeValue and SerializeItem wrap it. The nested EqualityComparer compares
 * items through the JSON text of SerializeValue. Reading goes from DeSerialize into SetProperties,
 * and the list and dictionary variants call DeSerialize once per element. GetItemVersion overlays
 * a dictionary of changed string values on a previous item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;
using MongoDB.Bson;
using MongoDB.Bson.IO;

namespace GALVELIA.Serializer
{
	public class CIP4SqlConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
	{
		/// <summary>
		/// Two items count as equal when their wrapped documents produce identical JSON. Serialize
		/// writes fields in a fixed order and leaves out null strings and zero enums, so the text
		/// is stable. GetHashCode hashes the same text, so equal items always hash equally.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4SqlConnectionAttribute>
		{
			public bool Equals(CIP4SqlConnectionAttribute x, CIP4SqlConnectionAttribute y)
			{
				return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
			}

			public int GetHashCode(CIP4SqlConnectionAttribute obj)
			{
				return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
			}
		}

		#region base serializer methods

		/// <summary>
		/// GetKeys creates this list empty on its first call and returns that same instance on
		/// later calls.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;

		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			if (_Keys == null)
			{
				_Keys = new List<KeyValuePair<string, int>>();
			}

			return _Keys;
		}

		/// <summary>
		/// Only the segment at path[index] is examined, and later segments are ignored. For
		/// example, path {"Conn","Host"} with index 1 returns item.Host. Unknown names yield null,
		/// and "TypeId" throws.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4SqlConnectionAttribute item)
		{
			if (item == null)
				return null;
			switch (path[index])
			{
				case "ApplicationName":
					return item.@ApplicationName;
				case "Database":
					return item.@Database;
				case "Host":
					return item.@Host;
				case "Password":
					return item.@Password;
				case "ProviderKind":
					return item.@ProviderKind;
				case "SerializerKind":
					return item.@SerializerKind;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
				case "UserId":
					return item.@UserId;
				default:
					return null;
			}
		}

		#endregion

		#region public external id methods

		/// <summary>
		/// The parts list stays empty, so the ID is built without reading propDoc.
		/// </summary>
		public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
		{
			var idParts = new List<Object>();
			return Common.ExternalIDType.ExternalIDFromParts(idParts);
		}


		/// <summary>
		/// As with GetExternalID, no part of the value contributes to the ID.
		/// </summary>
		public static Common.ExternalIDType GetExternalIDForObject(CIP4SqlConnectionAttribute value)
		{
			var idParts = new List<Object>();
			return Common.ExternalIDType.ExternalIDFromParts(idParts);
		}

		#endregion

		#region DeSerializer methods

		public static CIP4SqlConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}

		public static CIP4SqlConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4SqlConnectionAttribute defaultValue)
		{
			BsonDocument docData = GetDocumentData(docDataObject, typeof(CIP4SqlConnectionAttribute));

			// An absent or empty document yields the caller's default. A non-empty document that
			// lacks the wrapper element yields null instead.
			if (docData == null || docData.ElementCount == 0)
				return defaultValue;

			if (docData.All(kvp => kvp.Name != "CIP4SqlConnectionAttribute"))
				return null;

			BsonDocument docdoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4SqlConnectionAttribute").Value;
			// The wrapper name is appended with a dot only when a path already exists. For
			// example, "Config" becomes "Config.CIP4SqlConnectionAttribute", and an empty path
			// becomes just "CIP4SqlConnectionAttribute".
			propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4SqlConnectionAttribute";

			GALVELIA.Simple.CIP4SqlConnectionAttribute result = SetProperties(versionTimestamp, docData, docdoc, StreamSeeds, propertyPath);

			return result;
		}

		/// <summary>
		/// The result starts as a new instance, and each field's current value is passed to
		/// StringValue as the fallback. A field missing from propDoc therefore keeps its
		/// constructor default.
		/// </summary>
		public static CIP4SqlConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			CIP4SqlConnectionAttribute result = new CIP4SqlConnectionAttribute();
			result.@Database = StringValue(GetValueFromDoc("Database", propDoc), result.@Database);
			result.@Host = StringValue(GetValueFromDoc("Host", propDoc), result.@Host);
			result.@UserId = StringValue(GetValueFromDoc("UserId", propDoc), result.@UserId);
			result.@Password = StringValue(GetValueFromDoc("Password", propDoc), result.@Password);
			result.@ApplicationName = StringValue(GetValueFromDoc("ApplicationName", propDoc), result.@ApplicationName);
			return result;
		}

		/// <summary>
		/// The previous version is returned unchanged; the timestamp is not consulted.
		/// </summary>
		public static CIP4SqlConnectionAttribute GetItemVersion(long versionTimestamp, CIP4SqlConnectionAttribute previousVersion)
		{
			CIP4SqlConnectionAttribute returnItem = previousVersion;
			return returnItem;
		}

		/// <summary>
		/// Each of the five string fields comes from Values when its key is present and is
		/// otherwise copied from previousVersion. previousVersion must be non-null whenever any key
		/// is missing.
		/// </summary>
		public static CIP4SqlConnectionAttribute GetItemVersion(long versionTimestamp, CIP4SqlConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4SqlConnectionAttribute returnItem = new CIP4SqlConnectionAttribute();

			if (Values.ContainsKey("Database"))
				returnItem.@Database = StringValue(Values["Database"], returnItem.@Database);
			else
				returnItem.@Database = previousVersion.@Database;
			if (Values.ContainsKey("Host"))
				returnItem.@Host = StringValue(Values["Host"], returnItem.@Host);
			else
				returnItem.@Host = previousVersion.@Host;
			if (Values.ContainsKey("UserId"))
				returnItem.@UserId = StringValue(Values["UserId"], returnItem.@UserId);
			else
				returnItem.@UserId = previousVersion.@UserId;
			if (Values.ContainsKey("Password"))
				returnItem.@Password = StringValue(Values["Password"], returnItem.@Password);
			else
				returnItem.@Password = previousVersion.@Password;
			if (Values.ContainsKey("ApplicationName"))
				returnItem.@ApplicationName = StringValue(Values["ApplicationName"], returnItem.@ApplicationName);
			else
				returnItem.@ApplicationName = previousVersion.@ApplicationName;
			return returnItem;
		}

		/// <summary>
		/// values must be a BsonArray of documents. Each element goes through DeSerialize with a
		/// null default, so an empty element adds a null entry. Paths get an index suffix, such as
		/// "Items[0]" and then "Items[1]".
		/// </summary>
		internal static List<CIP4SqlConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4SqlConnectionAttribute> defaultValue)
		{
			if (values == null)
				return defaultValue;

			var result = new List<CIP4SqlConnectionAttribute>();
			int ii = 0;
			foreach (BsonDocument doc in (BsonArray)values)
				result.Add(DeSerialize(versionTimestamp, doc, StreamSeeds, propertyPath + "[" + (ii++) + "]"));

			return result;
		}

		/// <summary>
		/// getDictionary supplies the target collection, and getKey converts each BSON element name
		/// into a key. Each value must be a document. Element paths look like "Map[primary]".
		/// </summary>
		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
		{
			if (values == null)
				return defaultValue;

			var result = getDictionary();
			var bsonDict = (BsonDocument)values;

			foreach (var k in bsonDict.Names)
				result.Add(getKey(k), DeSerialize(versionTimestamp, (BsonDocument)bsonDict[k], StreamSeeds, propertyPath + "[" + k + "]"));

			return result;
		}

		#region Reference DeSerializers
		/// <summary>
		/// A reference is created only when the document yields a non-empty external ID; otherwise
		/// the caller's default is returned.
		/// </summary>
		public static CIP4ReferenceType<CIP4SqlConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4SqlConnectionAttribute> defaultValue)
		{
			var targetExternalId = GetExternalIdFromReferenceDoc((BsonDocument)value);
			if (!String.IsNullOrEmpty(targetExternalId))
			{
				var result = new CIP4ReferenceType<CIP4SqlConnectionAttribute>();
				result.TargetExternalID = targetExternalId;
				return result;
			}

			return defaultValue;
		}

		internal static List<CIP4ReferenceType<CIP4SqlConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			// A null array gives an empty list rather than null.
			var result = new List<CIP4ReferenceType<CIP4SqlConnectionAttribute>>();
			if (doc == null)
				return result;
			foreach (var value in doc)
			{
				var item = Activator.CreateInstance(typeof(CIP4ReferenceType<CIP4SqlConnectionAttribute>));
				((CIP4ReferenceBaseType)item).TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
				result.Add((CIP4ReferenceType<CIP4SqlConnectionAttribute>)item);
			}

			return result;
		}
		#endregion

		#endregion

		#region Serializer methods

		public static BsonDocument SerializeItem(CIP4SqlConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			// The version stamp is taken from the current local clock at serialization time.
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
			BsonDocument valueDoc = new BsonDocument();
			string name = "CIP4SqlConnectionAttribute";
			valueDoc.Add(name, Serialize(value, StreamSeeds, name, serializerWrapper));
			// ModifiedDate sits beside the wrapper element as an XML-formatted date string, using
			// the global serialization mode.
			valueDoc.Add("ModifiedDate", XmlConvert.ToString(versionTimestamp, GALVELIA.Common.Globals.DateTimeSerializationMode));
			return valueDoc;
		}

		public static BsonDocument SerializeValue(CIP4SqlConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
		{
			BsonDocument valueDoc = new BsonDocument();
			string name = "CIP4SqlConnectionAttribute";
			// A dot is always inserted here, so an empty propertyPath gives
			// ".CIP4SqlConnectionAttribute". This differs from the conditional dot used in
			// DeSerialize.
			valueDoc.Add(name, Serialize(value, StreamSeeds, propertyPath + "." + name, serializerWrapper));
			return valueDoc;
		}

		internal static BsonDocument Serialize(CIP4SqlConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
		{
			// Fields are added alphabetically, which keeps the JSON used by EqualityComparer in a
			// stable order.
			BsonDocument valueDoc = new BsonDocument();

			// Null strings are left out entirely, so a reader sees a missing element rather than a
			// null value.
			if (value.@ApplicationName != null)
			{
				valueDoc.Add("ApplicationName", value.@ApplicationName);
			}

			if (value.@Database != null)
			{
				valueDoc.Add("Database", value.@Database);
			}

			if (value.@Host != null)
			{
				valueDoc.Add("Host", value.@Host);
			}

			if (value.@Password != null)
			{
				valueDoc.Add("Password", value.@Password);
			}

			// The zero value of each enum is omitted. Other values are stored as their names
			// through ToString rather than as numbers.
			if (value.@ProviderKind != (ProviderTypesEnum)0)
			{
				valueDoc.Add("ProviderKind", value.@ProviderKind.ToString());
			}

			if (value.@SerializerKind != (SerializerKindEnum)0)
			{
				valueDoc.Add("SerializerKind", value.@SerializerKind.ToString());
			}

			if (value.@UserId != null)
			{
				valueDoc.Add("UserId", value.@UserId);
			}

			return valueDoc;
		}

		#endregion
	}
}
