/*
 * Converts CIP4S3ConnectionAttribute objects to and from BSON documents in which the object's
 * fields sit under a single element named after the type. Serialize builds the inner document,
 * SerializeValue and SerializeItem wrap it (SerializeItem also adds a ModifiedDate), and the
 * nested EqualityComparer compares wrapped documents as JSON text. On the read side, DeSerialize
 * unwraps the type-named element and hands it to SetProperties, while DeSerializeList and
 * DeSerializeDictionary call DeSerialize once per array element or document field, extending the
 * property path as they go. GetItemVersion builds a new object from a set of changed values,
 * falling back to the previous version field by field.
 */
using MongoDB.Bson;
using GALVELIA.Simple;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALVELIA.Common;


namespace GALVELIA.Serializer
{
    // Serializer Class (Connection)
    [CLSCompliant(false)]
    public class CIP4S3ConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
  	{
        /// <summary>
        /// Created lazily by GetKeys and never filled in this class, so every call gets back the
        /// same empty list.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys = null;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Resolves one step of a property path against item: path[index] picks the member, unknown
        /// names give null, and TypeId throws instead of returning a value. index must be a valid
        /// position in path or the array access throws.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4S3ConnectionAttribute item)
        {
            // A null item yields null for any path, before path is even read.
            if (item == null) return null;

            switch (path[index])
            {

                case "AccessKey":
                    return item.AccessKey;
                case "ProviderKind":
                    return item.ProviderKind;
                case "SecretKey":
                    return item.SecretKey;
                case "SerializerKind":
                    return item.SerializerKind;
                case "TypeId":
                    throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
            }

            return null;
        }
        /// <summary>
        /// Both external-ID builders pass an empty parts list, so the result does not depend on
        /// propDoc or value, only on what ExternalIDFromParts makes of no parts.
        /// </summary>
        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {

            List<object> ExternalIDParts = new List<object>();

            return ExternalIDType.ExternalIDFromParts(ExternalIDParts);
        }

        public static ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4S3ConnectionAttribute value)
        {

            List<object> ExternalIDParts = new List<object>();
       
            return ExternalIDType.ExternalIDFromParts(ExternalIDParts);
        }

        /// <summary>
        /// Shorthand for the overload below with a null default, so an empty or missing document
        /// also yields null.
        /// </summary>
        public static GALVELIA.Simple.CIP4S3ConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        public static GALVELIA.Simple.CIP4S3ConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4S3ConnectionAttribute defaultValue)
        {
            BsonDocument docData = GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4S3ConnectionAttribute));
            // Null or empty data returns the caller's default, but data lacking the type-named
            // element returns null, not the default.
            if (docData == null || docData.ElementCount == 0)
                return defaultValue;

            if (!docData.Any(kvp => kvp.Name == "CIP4S3ConnectionAttribute"))
                return null;

            // The cast throws InvalidCastException if the type-named element holds something other
            // than a document.
            BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4S3ConnectionAttribute").Value;

            // Example: a path of "Items[2]" becomes "Items[2].CIP4S3ConnectionAttribute"; an empty
            // or null path becomes just the type name.
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4S3ConnectionAttribute";
            GALVELIA.Simple.CIP4S3ConnectionAttribute value = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
       		return value;
        }

        public static GALVELIA.Simple.CIP4S3ConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
    	{
	   		// Starts from a freshly constructed object and overwrites only AccessKey and
	   		// SecretKey, each time passing the field's current value as StringValue's second
	   		// argument. ProviderKind and SerializerKind are not read from propDoc, so they keep
	   		// whatever the constructor gives them.
	   		GALVELIA.Simple.CIP4S3ConnectionAttribute  value = new GALVELIA.Simple.CIP4S3ConnectionAttribute();
	   
	    	            value.AccessKey = StringValue(GetValueFromDoc("AccessKey", propDoc), value.AccessKey);    
	            value.SecretKey = StringValue(GetValueFromDoc("SecretKey", propDoc), value.SecretKey);    
    	    	
	   		return value;
    	}

        public static GALVELIA.Simple.CIP4S3ConnectionAttribute GetItemVersion(Int64 versionTimestamp, GALVELIA.Simple.CIP4S3ConnectionAttribute previousVersion)
        {
            return previousVersion;
    	}

        /// <summary>
        /// Keys present in Values override the matching field; absent keys copy the field from
        /// previousVersion, which must then be non-null. Example: Values holding only "SecretKey"
        /// gives a new object with that secret and the old AccessKey. ProviderKind and
        /// SerializerKind are not carried over.
        /// </summary>
        public static GALVELIA.Simple.CIP4S3ConnectionAttribute GetItemVersion(Int64 versionTimestamp, GALVELIA.Simple.CIP4S3ConnectionAttribute previousVersion, Dictionary<string, object> Values)
    	{
			GALVELIA.Simple.CIP4S3ConnectionAttribute newItem = new GALVELIA.Simple.CIP4S3ConnectionAttribute();

	    	if (Values.ContainsKey("AccessKey"))
				newItem.AccessKey = StringValue(Values["AccessKey"], newItem.AccessKey);
			else
				newItem.AccessKey = previousVersion.AccessKey;	
    	    		    	if (Values.ContainsKey("SecretKey"))
				newItem.SecretKey = StringValue(Values["SecretKey"], newItem.SecretKey);
			else
				newItem.SecretKey = previousVersion.SecretKey;	
    	    		    

			return newItem;
		}

        /// <summary>
        /// Null input returns defaultValue; otherwise values must be a BsonArray. Each element goes
        /// through DeSerialize with its index added to the path, so "Conns" gives
        /// "Conns[0].CIP4S3ConnectionAttribute" for the first one, and an element without the
        /// type-named element becomes a null entry.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4S3ConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, 
                                                                                 Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4S3ConnectionAttribute> defaultValue)
        {
            if (values == null)
                return defaultValue;
            List<GALVELIA.Simple.CIP4S3ConnectionAttribute> list = new List<GALVELIA.Simple.CIP4S3ConnectionAttribute>();
            int i = 0;
            foreach (var doc in (BsonArray)values)
            {
                list.Add(DeSerialize(versionTimestamp, doc, StreamSeeds, propertyPath + "[" + i++ + "]"));
            }
            return list;
        }

        /// <summary>
        /// Each field name of the BSON document becomes a key through getKey and its value becomes
        /// an object through DeSerialize, added in document order to the dictionary that
        /// getDictionary creates.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, 
                                                        GetKeyDelegate getKey, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (values == null)
                return defaultValue;
            IDictionary dictionary = getDictionary();
            BsonDocument dictionaryDoc = (BsonDocument)values;
            foreach (string key in dictionaryDoc.Names)
                dictionary.Add(getKey(key), DeSerialize(versionTimestamp, dictionaryDoc[key], StreamSeeds, propertyPath + "[" + key + "]"));
            return dictionary;
        }

        public static CIP4ReferenceType<CIP4S3ConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4S3ConnectionAttribute> defaultValue)
        {
            // value must be a BsonDocument; a null or empty external ID falls back to defaultValue
            // instead of building a reference.
            string eid = GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(eid))
            {
                var cip4Ref = new CIP4ReferenceType<Simple.CIP4S3ConnectionAttribute>();
			    cip4Ref.TargetExternalID = eid;
			    return cip4Ref;
            }
			return defaultValue;
        }

        internal static List<CIP4ReferenceType<CIP4S3ConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
			List<CIP4ReferenceType<CIP4S3ConnectionAttribute>> reflist = new List<CIP4ReferenceType<CIP4S3ConnectionAttribute>>();
			// A null array gives an empty list rather than null.
			if (doc == null) 
				return reflist;
			foreach (BsonDocument refDoc in doc)
			{
				var cip4Ref = new CIP4ReferenceType<CIP4S3ConnectionAttribute>();
				// Each element must be a document with a TargetExternalID element, otherwise the
				// cast or the lookup throws.
				cip4Ref.TargetExternalID = refDoc["TargetExternalID"].ToString();
				reflist.Add(cip4Ref);
			}
            return reflist;
        }

     	public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4S3ConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            // Built from ticks alone, so the timestamp is local time with DateTimeKind.Unspecified
            // when it is formatted with the global serialization mode.
            DateTime tsNow = new DateTime(DateTime.Now.Ticks);
            BsonDocument retDoc = new BsonDocument();
			string propName = "CIP4S3ConnectionAttribute";
    	    // Here the path is just the type name, while SerializeValue prefixes the caller's
    	    // path; Serialize itself never reads the path.
    	    retDoc.Add(propName, Serialize(value, StreamSeeds, propName, serializerWrapper));
         	retDoc.Add("ModifiedDate", System.Xml.XmlConvert.ToString(tsNow, Globals.DateTimeSerializationMode));
    	    return retDoc;
    	}

    	public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4S3ConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
    	{
    	    BsonDocument retDoc = new BsonDocument();
    	    string propName = "CIP4S3ConnectionAttribute";
    	    // A null propertyPath, as EqualityComparer passes, gives ".CIP4S3ConnectionAttribute".
    	    retDoc.Add(propName, Serialize(value, StreamSeeds, propertyPath + "." + propName, serializerWrapper));
    	    return retDoc;
    	}

    	/// <summary>
    	/// value must be non-null. Null strings are left out rather than stored as BSON null, and
    	/// both enums are written by name. Elements are added in the fixed order AccessKey,
    	/// ProviderKind, SecretKey, SerializerKind, which keeps the JSON text stable for
    	/// EqualityComparer.
    	/// </summary>
    	internal static BsonDocument Serialize(GALVELIA.Simple.CIP4S3ConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
    	{
    	    BsonDocument retDoc = new BsonDocument();
    	                    if (value.AccessKey != null)
            {
                retDoc.Add("AccessKey", value.AccessKey);
            }    	
                retDoc.Add("ProviderKind", value.ProviderKind.ToString());
            if (value.SecretKey != null)
            {
                retDoc.Add("SecretKey", value.SecretKey);
            }    	
                retDoc.Add("SerializerKind", value.SerializerKind.ToString());
    	    return retDoc;
    	}

        // Connection Class Additions

        public class EqualityComparer : IEqualityComparer<CIP4S3ConnectionAttribute>
        {

            /// <summary>
            /// Two objects are equal when their wrapped documents render to the same JSON, meaning
            /// the same non-null strings and the same enum names; a null string and an omitted one
            /// look alike. Neither argument may be null, since Serialize dereferences it.
            /// </summary>
            public bool Equals(GALVELIA.Simple.CIP4S3ConnectionAttribute x, GALVELIA.Simple.CIP4S3ConnectionAttribute y)
            {
                return (CIP4S3ConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() ==
                        CIP4S3ConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson());
            }

            public int GetHashCode(GALVELIA.Simple.CIP4S3ConnectionAttribute obj)
            {
                // Hashes the same JSON that Equals compares, so equal objects get equal hash
                // codes.
                return CIP4S3ConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }

        }
	}
}
