/*
 * Maps a ViewType to and from BSON documents shaped {"ViewType": {properties}}, and SerializeItem
 * adds "_id" and "ModifiedDate" for storage. Identity is a single-part ExternalID, which is used
 * for the key list, the stored _id, path lookups and the equality comparer. The Connection
 * property is handed to CIP4ConnectionAttribute_Serializer in both directions. Property-path
 * strings grow by ".Name" or "[i]" as the code descends. DeSerialize unwraps the outer element and
 * calls SetProperties, and the list and dictionary helpers call DeSerialize once per element.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using MongoDB.Bson;
using MongoDB.Bson.Serialization;

using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;
using GALVELIA.Browser;

namespace GALVELIA.Serializer
{
	/// <summary>
	/// Inherits the type-name dispatcher so that a nested value of any listed type can be converted
	/// from inside this serializer.
	/// </summary>
	public class ViewType_Serializer : GALVELIA_Browser_SerializerBaseType
	{
		/// <summary>
		/// Built on the first call to GetKeys and shared by every later call.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;

		/// <summary>
		/// Returns one key, ExternalID at position 0. This matches the single part that
		/// GetExternalIDForObject puts into the identifier.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			if (_Keys == null)
			{
				_Keys = new List<KeyValuePair<string, int>>()
				{ 
					new KeyValuePair<string, int>("ExternalID", 0)
				};
			}
			return _Keys;
		}

        /// <summary>
        /// path holds property-name segments and index selects the current one. At the root (index
        /// 0), "ExternalID" returns the composed ExternalIDType; at deeper levels it returns the
        /// raw property. "Connection" recurses with index + 1. For example, ["Connection","X"] at
        /// index 0 makes the connection serializer examine "X". Unmatched names and a null item
        /// give null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, ViewType item)
        {
            if (item == null)
                return null;
            switch (index == 0 ? path[0] : path[index])
            {
                case "ExternalID": return index == 0 ? GetExternalIDForObject(item) : item.ExternalID;

                case "AssemblyPath": return item.AssemblyPath;
                case "BatchSize": return item.BatchSize;
                case "CollectionName": return item.CollectionName;
                case "Connection": return CIP4ConnectionAttribute_Serializer.GetValueForPath(path, index + 1, item.Connection);
                case "CurrentTemplate": return item.CurrentTemplate;
                case "CurrentType": return item.CurrentType;
                // Both wrapper properties throw NotImplementedException, so an expression that
                // names them fails instead of yielding null.
                case "StrongWrapper": throw new NotImplementedException("object properties are not supported in expressions at this time: StrongWrapper"); 
                case "Wrapper": throw new NotImplementedException("Generic type properties are not supported in expressions at this time: Wrapper"); 
            }
            return null;
        }

        /// <summary>
        /// Reads ExternalID from the inner property document. When the field is absent, the single
        /// part falls back to string.Empty.
        /// </summary>
        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            return ExternalIDType.ExternalIDFromParts(new List<object>{ StringValue(GetValueFromDoc("ExternalID", propDoc), string.Empty)});
        }

        /// <summary>
        /// Dereferences value, so a null argument throws NullReferenceException.
        /// </summary>
        public static ExternalIDType GetExternalIDForObject(ViewType value)
        {
            return ExternalIDType.ExternalIDFromParts(new List<object> { value.ExternalID });
        }

        /// <summary>
        /// Passes null as the default, so empty input produces null.
        /// </summary>
        public static ViewType DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        public static ViewType DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ViewType defaultValue)
        {
            BsonDocument docData = GetDocumentData(docDataObject, typeof(ViewType));
            // A null or empty document returns defaultValue. A non-empty document that has no
            // "ViewType" element returns null, even when a default was supplied.
            if (docData == null || docData.ElementCount == 0)
                return defaultValue;

            if (!docData.Any(kvp => kvp.Name == "ViewType"))
                return null;

            // Takes the first "ViewType" element. Its value must be a document, or the cast throws
            // InvalidCastException.
            BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "ViewType").Value;

            // Appends the segment with a dot only when a prefix exists. For example, "" gives
            // "ViewType" and "Views[2]" gives "Views[2].ViewType".
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "ViewType";

            var result = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);

            return result;
        }

        /// <summary>
        /// Starts from a new ViewType and passes each current value as the fallback, so a field
        /// missing from propDoc keeps its constructor default. This pairs with Serialize, which
        /// leaves out null strings and a zero BatchSize.
        /// </summary>
        public static ViewType SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            var value = new ViewType();

			value.AssemblyPath = SerializerBaseType.StringValue(GetValueFromDoc("AssemblyPath", propDoc), value.AssemblyPath);

			// The sub-document is passed only when the key exists, otherwise null. The path is
			// extended with ".Connection", and the constructor's Connection is passed as the
			// default.
			value.Connection = CIP4ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, propDoc.Contains("Connection") ? (BsonDocument)propDoc["Connection"] : null, StreamSeeds, propertyPath + ".Connection", value.Connection);

			value.CurrentType = SerializerBaseType.StringValue(GetValueFromDoc("CurrentType", propDoc), value.CurrentType);

			value.CollectionName = SerializerBaseType.StringValue(GetValueFromDoc("CollectionName", propDoc), value.CollectionName);

			value.BatchSize = SerializerBaseType.Int32Value(GetValueFromDoc("BatchSize", propDoc), value.BatchSize);

			value.CurrentTemplate = SerializerBaseType.StringValue(GetValueFromDoc("CurrentTemplate", propDoc), value.CurrentTemplate);

            return value;
        }

        /// <summary>
        /// Returns the same previousVersion reference unchanged.
        /// </summary>
        public static ViewType GetItemVersion(long versionTimestamp, ViewType previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Builds a new instance. Each of the five scalar properties comes from Values when its key
        /// is present and is otherwise copied from previousVersion, so previousVersion must be
        /// non-null whenever a key is missing. Connection is not assigned here. For example, Values
        /// {"BatchSize": 50} gives BatchSize 50 and takes the other four from previousVersion.
        /// </summary>
        public static ViewType GetItemVersion(long versionTimestamp, ViewType previousVersion, Dictionary<string, object> Values)
        {
            var value = new ViewType();

			if (Values.ContainsKey("AssemblyPath"))
				value.AssemblyPath = SerializerBaseType.StringValue(Values["AssemblyPath"], value.AssemblyPath);
			else
				value.AssemblyPath = previousVersion.AssemblyPath;

			if (Values.ContainsKey("CurrentType"))
				value.CurrentType = SerializerBaseType.StringValue(Values["CurrentType"], value.CurrentType);
			else
				value.CurrentType = previousVersion.CurrentType;

			if (Values.ContainsKey("CollectionName"))
				value.CollectionName = SerializerBaseType.StringValue(Values["CollectionName"], value.CollectionName);
			else
				value.CollectionName = previousVersion.CollectionName;

			if (Values.ContainsKey("BatchSize"))
				value.BatchSize = SerializerBaseType.Int32Value(Values["BatchSize"], value.BatchSize);
			else
				value.BatchSize = previousVersion.BatchSize;

			if (Values.ContainsKey("CurrentTemplate"))
				value.CurrentTemplate = SerializerBaseType.StringValue(Values["CurrentTemplate"], value.CurrentTemplate);
			else
				value.CurrentTemplate = previousVersion.CurrentTemplate;

            return value;
        }

        /// <summary>
        /// values must be a BsonArray whose elements are documents. Element paths become prefix[0],
        /// prefix[1], and so on. Each element goes through DeSerialize, so an element with no
        /// "ViewType" wrapper adds null. An empty array gives an empty list, while null gives
        /// defaultValue.
        /// </summary>
        internal static List<ViewType> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<ViewType> defaultValue)
        {
            if (values == null)
                return defaultValue;

            List<ViewType> result = new List<ViewType>();
            int index = 0;
            foreach (var value in (BsonArray)values)
            {
                result.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, propertyPath + "[" + (index++).ToString() + "]"));
            }
            return result;
        }

        /// <summary>
        /// getDictionary supplies the container and getKey converts each element name. Paths become
        /// prefix[name]. IDictionary.Add throws ArgumentException if two names convert to the same
        /// key.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, SerializerBaseType.GetDictionaryDelegate getDictionary, SerializerBaseType.GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (values == null)
                return defaultValue;
            IDictionary result = getDictionary();
            var docs = (BsonDocument)values;
            foreach (string key in docs.Names)
            {
                result.Add(getKey(key), DeSerialize(versionTimestamp, (BsonDocument)docs[key], StreamSeeds, propertyPath + "[" + key + "]"));
            }

            return result;
        }

        /// <summary>
        /// The reference carries only TargetExternalID. A null or empty extracted ID returns
        /// defaultValue. value must be a BsonDocument.
        /// </summary>
        public static CIP4ReferenceType<ViewType> MakeCIP4Reference(object value, CIP4ReferenceType<ViewType> defaultValue)
        {
            string externalID = SerializerBaseType.GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(externalID))
            {
                var refValue = new CIP4ReferenceType<ViewType>();
                refValue.TargetExternalID = externalID;
                return refValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// A null array returns an empty list, not null. Each element must be a document that
        /// contains "TargetExternalID", or the indexer throws KeyNotFoundException.
        /// </summary>
        internal static List<CIP4ReferenceType<ViewType>> DeSerializeReferenceList(BsonArray doc)
        {
            List<CIP4ReferenceType<ViewType>> result = new List<CIP4ReferenceType<ViewType>>();
            if (doc == null)
                return result;
            foreach (var value in doc)
            {
                CIP4ReferenceType<ViewType> reference = (CIP4ReferenceType<ViewType>)Activator.CreateInstance(typeof(CIP4ReferenceType<ViewType>));
                reference.TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
                result.Add(reference);
            }

            return result;
        }

        /// <summary>
        /// Builds the stored top-level document {"ViewType": properties, "_id": ExternalID string,
        /// "ModifiedDate": timestamp}. The path root is "ViewType" with no leading dot, unlike
        /// SerializeValue.
        /// </summary>
        public static BsonDocument SerializeItem(ViewType value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            // Rebuilding the value from Ticks gives DateTimeKind.Unspecified, which XmlConvert
            // then formats according to Globals.DateTimeSerializationMode.
            DateTime now = new DateTime(DateTime.Now.Ticks);
            BsonDocument docData = new BsonDocument();
            string propertyString = "ViewType";
            docData.Add(propertyString, Serialize(value, StreamSeeds, propertyString, serializerWrapper));

            docData.Add("_id", GetExternalIDForObject(value).ToString());
            docData.Add("ModifiedDate", XmlConvert.ToString(now, Globals.DateTimeSerializationMode));
            return docData;
        }

        /// <summary>
        /// Produces only the type-name wrapper, with no _id or ModifiedDate. The path gains
        /// ".ViewType", so "Parent" becomes "Parent.ViewType".
        /// </summary>
        public static BsonDocument SerializeValue(ViewType value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {
            BsonDocument docData = new BsonDocument();
            string propertyString = "ViewType";

            docData.Add(propertyString, Serialize(value, StreamSeeds, propertyPath + "." + propertyString, serializerWrapper));

            return docData;
        }

        /// <summary>
        /// Writes AssemblyPath, BatchSize, CollectionName, Connection, CurrentTemplate and
        /// CurrentType. Null strings, a null Connection and a BatchSize of 0 are left out, and on
        /// reading they fall back to the constructor defaults. value must be non-null.
        /// </summary>
        internal static BsonDocument Serialize(ViewType value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {
            BsonDocument docData = new BsonDocument();

            if (value.AssemblyPath != null)
            {
				docData.Add("AssemblyPath", value.AssemblyPath);
            }

            if (value.BatchSize != 0)
            {
				docData.Add("BatchSize", value.BatchSize);
            }

            if (value.CollectionName != null)
            {
				docData.Add("CollectionName", value.CollectionName);
            }

            if (value.Connection != null)
            {
                // Nests the connection serializer's own wrapper document, with the path extended
                // by ".Connection".
                docData.Add("Connection", CIP4ConnectionAttribute_Serializer.SerializeValue(value.Connection, StreamSeeds, propertyPath + ".Connection", serializerWrapper));
            }

            if (value.CurrentTemplate != null)
            {
				docData.Add("CurrentTemplate", value.CurrentTemplate);
            }

            if (value.CurrentType != null)
            {
				docData.Add("CurrentType", value.CurrentType);
            }

            return docData;
        }

        /// <summary>
        /// Treats two views as equal when their ExternalID strings match, regardless of other
        /// properties. GetHashCode hashes that same string, so it stays consistent with Equals. A
        /// null argument throws NullReferenceException.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<ViewType>
        {
            public bool Equals(ViewType x, ViewType y)
            {
                return (ViewType_Serializer.GetExternalIDForObject(x)).ToString() == (ViewType_Serializer.GetExternalIDForObject(y)).ToString();
            }

            public int GetHashCode(ViewType obj)
            {
                return (ViewType_Serializer.GetExternalIDForObject(obj)).ToString().GetHashCode();
            }
        }
    }
}
