/*
 * Converts the connection attribute holding Database, Host, UserId and Password strings to and
 * from MongoDB BSON. The fields are nested under one outer field named after the type. Writing
 * goes from SerializeItem or SerializeValue down to Serialize, which emits the non-empty fields.
 * Reading goes from DeSerialize, which finds the type-named field, to SetProperties, which copies
 * the four strings into a new object. List and dictionary readers call DeSerialize for each entry
 * and build per-entry paths. The nested comparer, GetValueForPath and GetItemVersion all depend on
 * the same property names, so each needs updating when a property is added.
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
	
	public class CIP4MySqlConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType 
	{
		/// <summary>
		/// Equality is decided by comparing the JSON of each value's serialized form, so every
		/// written field counts, Password included. Fields that are null, and enums equal to 0, are
		/// omitted and so never make two values differ. The hash is taken from the same JSON
		/// string, so equal values always hash alike.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4Item.CIP4MySqlConnectionAttribute>
		{
			public bool Equals(CIP4Item.CIP4MySqlConnectionAttribute x, CIP4Item.CIP4MySqlConnectionAttribute y)
			{
				// The comparer passes null for StreamSeeds, path and wrapper because Serialize
				// reads nothing but the value's own properties.
				var xDoc = CIP4MySqlConnectionAttribute_Serializer.SerializeValue(x, null, null, null);
				var yDoc = CIP4MySqlConnectionAttribute_Serializer.SerializeValue(y, null, null, null);
				return xDoc.ToJson() == yDoc.ToJson();
			}
			
			public int GetHashCode(CIP4Item.CIP4MySqlConnectionAttribute obj)
			{
				var doc = CIP4MySqlConnectionAttribute_Serializer.SerializeValue(obj, null, null, null);
				return doc.ToJson().GetHashCode();
			}
		}
		/// <summary>
		/// Built on the first GetKeys call as an empty list, and the same list is handed back on
		/// every later call.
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
		/// Resolves one property name, path[index], and ignores the rest of the path, so index must
		/// lie inside the array. A null item or an unrecognised name gives null, while TypeId
		/// raises NotImplementedException.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4Item.CIP4MySqlConnectionAttribute item)
		{
			if (item == null) return null;
			switch(path[index])
			{
				case "Database":
					return item.Database;
				case "Host":
					return item.Host;
				case "Password":
					return item.Password;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: " + "TypeId");
				case "UserId":
					return item.UserId;
			}
			return null;
		}
		public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
		{
			var idParts = new List<object>();
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
		}
		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(CIP4Item.CIP4MySqlConnectionAttribute value)
		{
			var idParts = new List<object>();
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
		}
		public static CIP4Item.CIP4MySqlConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}
		/// <summary>
		/// Unwraps a document shaped like { "CIP4MySqlConnectionAttribute": { "Host": "h",
		/// "Database": "d" } }. An absent or empty document returns defaultValue. A non-empty
		/// document without the type-named field returns null, even when a defaultValue was given.
		/// </summary>
		public static CIP4Item.CIP4MySqlConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4Item.CIP4MySqlConnectionAttribute defaultValue)
		{
			BsonDocument doc = GetDocumentData(docDataObject, typeof(CIP4MySqlConnectionAttribute));
			if (doc == null || doc.ElementCount == 0) return defaultValue;
			if (!doc.Any(kvp => kvp.Name == "CIP4MySqlConnectionAttribute")) return null;
			// The value under the type-named field is cast to BsonDocument, so any other BSON type
			// throws here.
			var propDoc = (BsonDocument)doc.First(kvp => kvp.Name == "CIP4MySqlConnectionAttribute").Value;
            
			// The separator is added only when a path already exists: null or "" becomes
			// "CIP4MySqlConnectionAttribute", and "Conn" becomes
			// "Conn.CIP4MySqlConnectionAttribute".
			propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MySqlConnectionAttribute";
			
			var value = SetProperties(versionTimestamp, doc, propDoc, StreamSeeds, propertyPath);
			
			return value;

		}
		/// <summary>
		/// Creates a new item and reads Database, Host, UserId and Password from the inner
		/// document, passing each property's current value as StringValue's second argument.
		/// ProviderKind and SerializerKind are not read from propDoc.
		/// </summary>
		public static CIP4Item.CIP4MySqlConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			var newItem = new CIP4Item.CIP4MySqlConnectionAttribute();
			newItem.Database = StringValue(GetValueFromDoc("Database", propDoc), newItem.Database);
			newItem.Host = StringValue(GetValueFromDoc("Host", propDoc), newItem.Host);
			newItem.UserId = StringValue(GetValueFromDoc("UserId", propDoc), newItem.UserId);
			newItem.Password = StringValue(GetValueFromDoc("Password", propDoc), newItem.Password);
			return newItem;
		}
		public static CIP4Item.CIP4MySqlConnectionAttribute GetItemVersion(long versionTimestamp, CIP4Item.CIP4MySqlConnectionAttribute previousVersion)
		{
			var ret = previousVersion;
		
			return ret;
		}
		/// <summary>
		/// Returns a new object combining two sources. For example, with Values holding only
		/// "Host", Host comes from Values, while Database, UserId and Password are copied from
		/// previousVersion.
		/// </summary>
		public static CIP4Item.CIP4MySqlConnectionAttribute GetItemVersion(long versionTimestamp, CIP4Item.CIP4MySqlConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			var ret = new CIP4Item.CIP4MySqlConnectionAttribute();
		
			if (Values.ContainsKey("Database")) ret.Database = StringValue(Values["Database"], ret.Database); else ret.Database = previousVersion.Database;
			if (Values.ContainsKey("Host")) ret.Host = StringValue(Values["Host"], ret.Host); else ret.Host = previousVersion.Host;
			if (Values.ContainsKey("UserId")) ret.UserId = StringValue(Values["UserId"], ret.UserId); else ret.UserId = previousVersion.UserId;
			if (Values.ContainsKey("Password")) ret.Password = StringValue(Values["Password"], ret.Password); else ret.Password = previousVersion.Password;
			return ret;
		}
		/// <summary>
		/// Each array element is cast to BsonDocument and deserialized with the path propertyPath +
		/// "[i]", where i counts from 0. So "Conns" yields "Conns[0].CIP4MySqlConnectionAttribute"
		/// once DeSerialize adds its segment. A null array returns defaultValue rather than an
		/// empty list.
		/// </summary>
		internal static List<CIP4Item.CIP4MySqlConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4Item.CIP4MySqlConnectionAttribute> defaultValue)
		{
			if (values == null) return defaultValue;
			var ret = new List<CIP4Item.CIP4MySqlConnectionAttribute>();
			var docs = (BsonArray)values;
			var i = 0;
			foreach(var doc in docs)
				ret.Add(DeSerialize(versionTimestamp, (BsonDocument)doc, StreamSeeds, propertyPath + "[" + i++ + "]"));

			return ret;
		}
		/// <summary>
		/// Each field name in the document becomes a key through getKey, and its value is
		/// deserialized with the path propertyPath + "[name]". The dictionary itself comes from
		/// getDictionary. Adding twice under one key makes IDictionary.Add throw.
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
		/// The value must be a BsonDocument. A reference is built only when a non-empty external ID
		/// is found in it; otherwise defaultValue is returned.
		/// </summary>
		public static CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute> defaultValue)
		{
			string externalID = GetExternalIdFromReferenceDoc((BsonDocument)value);
			if (!string.IsNullOrEmpty(externalID))
			{
				var newItem = new CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute>();
				newItem.TargetExternalID = externalID;
				return newItem;
			}
			return defaultValue;	
		}
		/// <summary>
		/// A null array gives an empty list. Otherwise each element must be a document whose
		/// TargetExternalID field exists, since the BsonDocument indexer throws for a missing name.
		/// That field's string form becomes the reference target.
		/// </summary>
		internal static List<CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			var newItems = new List<CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute>>();
			if (doc == null) return newItems;
			foreach(var item in doc)
			{
				var newItem = new CIP4ReferenceType<GALVELIA.Simple.CIP4MySqlConnectionAttribute>();
				newItem.TargetExternalID = ((BsonDocument)item)["TargetExternalID"].ToString();
				newItems.Add(newItem);
			}
			return newItems;
		}
		
		/// <summary>
		/// Produces the stored form: the field document under the type name plus a ModifiedDate
		/// text. That text is the local time at the call, formatted with XmlConvert and
		/// Globals.DateTimeSerializationMode.
		/// </summary>
		public static BsonDocument SerializeItem(CIP4Item.CIP4MySqlConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime dateTimeNow = new DateTime(DateTime.Now.Ticks);

			var ret = new BsonDocument();
			var defRefOrRealName = "CIP4MySqlConnectionAttribute";
			ret.Add(defRefOrRealName, Serialize(value, StreamSeeds, defRefOrRealName, serializerWrapper));
			ret.Add("ModifiedDate", XmlConvert.ToString(dateTimeNow, GALVELIA.Common.Globals.DateTimeSerializationMode));
			return ret;
		}
		public static BsonDocument SerializeValue(CIP4Item.CIP4MySqlConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{	
			var ret = new BsonDocument();
			var defRefOrRealName = "CIP4MySqlConnectionAttribute";
			// The nested path is propertyPath + "." + name, so a null propertyPath produces
			// ".CIP4MySqlConnectionAttribute".
			ret.Add(defRefOrRealName, Serialize(value, StreamSeeds, propertyPath + "." + defRefOrRealName, serializerWrapper));
			return ret;
		}
		/// <summary>
		/// Writes Database, Host, Password, ProviderKind, SerializerKind and UserId in that fixed
		/// order, skipping null strings and enums equal to 0. Password is written as an ordinary
		/// string field like the others. Enums are written as their ToString text. The fixed order
		/// keeps the JSON stable for the comparer. For example, Host "h" with everything else null
		/// or 0 gives { "Host": "h" }.
		/// </summary>
		internal static BsonDocument Serialize(CIP4Item.CIP4MySqlConnectionAttribute value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			var doc = new BsonDocument();
			if (value.Database != null)
			{
				doc.Add("Database", value.Database);
			}
			if (value.Host != null)
			{
				doc.Add("Host", value.Host);
			}
			if (value.Password != null)
			{
				doc.Add("Password", value.Password);
			}
			if (value.ProviderKind != (CIP4Item.ProviderTypesEnum)0)
			{
				doc.Add("ProviderKind", value.ProviderKind.ToString());
			}
			if (value.SerializerKind != (GALVELIA.Common.SerializerKindEnum)0)
			{
				doc.Add("SerializerKind", value.SerializerKind.ToString());
			}
			if (value.UserId != null)
			{
				doc.Add("UserId", value.UserId);
			}
			
			return doc;
		}
	}
}
