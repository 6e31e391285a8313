/*
 * Converts CIP4XmlFileConnectionAttribute objects to and from BSON documents that hold the
 * object's fields inside one element named after the type. Writing goes through Serialize, which
 * SerializeValue and SerializeItem wrap, SerializeItem adding a ModifiedDate; the nested
 * EqualityComparer compares the wrapped documents by their JSON text. Reading goes through
 * DeSerialize, which unwraps the type-named element for SetProperties, and DeSerializeList and
 * DeSerializeDictionary repeat DeSerialize for each array element or document field with an
 * extended property path. GetItemVersion rebuilds an object from changed values, taking unchanged
 * ones from the previous version.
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
    public class CIP4XmlFileConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
  	{
        /// <summary>
        /// Lazily created by GetKeys and never given entries here, so callers always receive one
        /// shared empty list.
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
        /// Looks up the member named by path[index] on item: unknown names return null and TypeId
        /// throws NotImplementedException. An index outside path throws from the array access.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4XmlFileConnectionAttribute item)
        {
            // A null item short-circuits to null without touching path.
            if (item == null) return null;

            switch (path[index])
            {

                case "ProviderKind":
                    return item.ProviderKind;
                case "SerializerKind":
                    return item.SerializerKind;
                case "TypeId":
                    throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                case "XmlFileName":
                    return item.XmlFileName;
            }

            return null;
        }
        /// <summary>
        /// Both builders hand an empty parts list to ExternalIDFromParts, so neither propDoc nor
        /// value affects the ID produced.
        /// </summary>
        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {

            List<object> ExternalIDParts = new List<object>();

            return ExternalIDType.ExternalIDFromParts(ExternalIDParts);
        }

        public static ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4XmlFileConnectionAttribute value)
        {

            List<object> ExternalIDParts = new List<object>();
       
            return ExternalIDType.ExternalIDFromParts(ExternalIDParts);
        }

        /// <summary>
        /// Forwards to the overload below with a null default, so an empty or missing document
        /// yields null.
        /// </summary>
        public static GALVELIA.Simple.CIP4XmlFileConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        public static GALVELIA.Simple.CIP4XmlFileConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4XmlFileConnectionAttribute defaultValue)
        {
            BsonDocument docData = GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4XmlFileConnectionAttribute));
            // Null or empty data gives defaultValue, while data without the type-named element
            // gives null regardless of the default.
            if (docData == null || docData.ElementCount == 0)
                return defaultValue;

            if (!docData.Any(kvp => kvp.Name == "CIP4XmlFileConnectionAttribute"))
                return null;

            // The cast throws InvalidCastException if that element's value is not a document.
            BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4XmlFileConnectionAttribute").Value;

            // Example: "Settings" becomes "Settings.CIP4XmlFileConnectionAttribute", and a null or
            // empty path becomes the type name alone.
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4XmlFileConnectionAttribute";
            GALVELIA.Simple.CIP4XmlFileConnectionAttribute value = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
       		return value;
        }

        public static GALVELIA.Simple.CIP4XmlFileConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
    	{
	   		// Only XmlFileName is read from propDoc, with the new object's current value as
	   		// StringValue's second argument; ProviderKind and SerializerKind keep the values the
	   		// constructor sets.
	   		GALVELIA.Simple.CIP4XmlFileConnectionAttribute  value = new GALVELIA.Simple.CIP4XmlFileConnectionAttribute();
	   
	    	            value.XmlFileName = StringValue(GetValueFromDoc("XmlFileName", propDoc), value.XmlFileName);    
    	    	
	   		return value;
    	}

        public static GALVELIA.Simple.CIP4XmlFileConnectionAttribute GetItemVersion(Int64 versionTimestamp, GALVELIA.Simple.CIP4XmlFileConnectionAttribute previousVersion)
        {
            return previousVersion;
    	}

        /// <summary>
        /// XmlFileName comes from Values when the key exists and otherwise from previousVersion,
        /// which must then be non-null. Example: an empty Values dictionary copies the previous
        /// file name. ProviderKind and SerializerKind are not copied.
        /// </summary>
        public static GALVELIA.Simple.CIP4XmlFileConnectionAttribute GetItemVersion(Int64 versionTimestamp, GALVELIA.Simple.CIP4XmlFileConnectionAttribute previousVersion, Dictionary<string, object> Values)
    	{
			GALVELIA.Simple.CIP4XmlFileConnectionAttribute newItem = new GALVELIA.Simple.CIP4XmlFileConnectionAttribute();

	    	if (Values.ContainsKey("XmlFileName"))
				newItem.XmlFileName = StringValue(Values["XmlFileName"], newItem.XmlFileName);
			else
				newItem.XmlFileName = previousVersion.XmlFileName;	
    	    

			return newItem;
		}

        /// <summary>
        /// Null input returns defaultValue; other input must be a BsonArray. Each element is read
        /// by DeSerialize with its index in the path, e.g. "Files" gives
        /// "Files[1].CIP4XmlFileConnectionAttribute" for the second, and elements lacking the
        /// type-named element add null.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4XmlFileConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, 
                                                                                 Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4XmlFileConnectionAttribute> defaultValue)
        {
            if (values == null)
                return defaultValue;
            List<GALVELIA.Simple.CIP4XmlFileConnectionAttribute> list = new List<GALVELIA.Simple.CIP4XmlFileConnectionAttribute>();
            int i = 0;
            foreach (var doc in (BsonArray)values)
            {
                list.Add(DeSerialize(versionTimestamp, doc, StreamSeeds, propertyPath + "[" + i++ + "]"));
            }
            return list;
        }

        /// <summary>
        /// Keys come from getKey applied to each field name and values from DeSerialize on each
        /// field, inserted in document order into the dictionary returned by getDictionary.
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

        /// <summary>
        /// value must be a BsonDocument; when no external ID is found, or it is empty, defaultValue
        /// is returned instead of a new reference.
        /// </summary>
        public static CIP4ReferenceType<CIP4XmlFileConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4XmlFileConnectionAttribute> defaultValue)
        {
            string eid = GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(eid))
            {
                var cip4Ref = new CIP4ReferenceType<Simple.CIP4XmlFileConnectionAttribute>();
			    cip4Ref.TargetExternalID = eid;
			    return cip4Ref;
            }
			return defaultValue;
        }

        internal static List<CIP4ReferenceType<CIP4XmlFileConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
			List<CIP4ReferenceType<CIP4XmlFileConnectionAttribute>> reflist = new List<CIP4ReferenceType<CIP4XmlFileConnectionAttribute>>();
			// A null array yields an empty list, never null.
			if (doc == null) 
				return reflist;
			foreach (BsonDocument refDoc in doc)
			{
				var cip4Ref = new CIP4ReferenceType<CIP4XmlFileConnectionAttribute>();
				// Each element must be a document holding TargetExternalID, or the cast or the
				// lookup throws.
				cip4Ref.TargetExternalID = refDoc["TargetExternalID"].ToString();
				reflist.Add(cip4Ref);
			}
            return reflist;
        }

     	public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4XmlFileConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            // Built from ticks only, so the local time carries DateTimeKind.Unspecified into
            // XmlConvert's formatting with the global mode.
            DateTime tsNow = new DateTime(DateTime.Now.Ticks);
            BsonDocument retDoc = new BsonDocument();
			string propName = "CIP4XmlFileConnectionAttribute";
    	    // Unlike SerializeValue, no caller path is prefixed here; Serialize ignores the path
    	    // anyway.
    	    retDoc.Add(propName, Serialize(value, StreamSeeds, propName, serializerWrapper));
         	retDoc.Add("ModifiedDate", System.Xml.XmlConvert.ToString(tsNow, Globals.DateTimeSerializationMode));
    	    return retDoc;
    	}

    	public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4XmlFileConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
    	{
    	    BsonDocument retDoc = new BsonDocument();
    	    string propName = "CIP4XmlFileConnectionAttribute";
    	    // With the null path that EqualityComparer passes, this yields
    	    // ".CIP4XmlFileConnectionAttribute".
    	    retDoc.Add(propName, Serialize(value, StreamSeeds, propertyPath + "." + propName, serializerWrapper));
    	    return retDoc;
    	}

    	/// <summary>
    	/// value must be non-null. Both enums are always written by name, while a null XmlFileName
    	/// is omitted instead of stored as BSON null. The fixed element order ProviderKind,
    	/// SerializerKind, XmlFileName keeps the JSON text stable for EqualityComparer.
    	/// </summary>
    	internal static BsonDocument Serialize(GALVELIA.Simple.CIP4XmlFileConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
    	{
    	    BsonDocument retDoc = new BsonDocument();
                retDoc.Add("ProviderKind", value.ProviderKind.ToString());
                retDoc.Add("SerializerKind", value.SerializerKind.ToString());
                    if (value.XmlFileName != null)
            {
                retDoc.Add("XmlFileName", value.XmlFileName);
            }    	
    	    return retDoc;
    	}

        // Connection Class Additions

        public class EqualityComparer : IEqualityComparer<CIP4XmlFileConnectionAttribute>
        {

            /// <summary>
            /// Equal when both wrapped documents give identical JSON, so a null file name matches
            /// another null one and the enums must share names. Null arguments throw inside
            /// Serialize.
            /// </summary>
            public bool Equals(GALVELIA.Simple.CIP4XmlFileConnectionAttribute x, GALVELIA.Simple.CIP4XmlFileConnectionAttribute y)
            {
                return (CIP4XmlFileConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() ==
                        CIP4XmlFileConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson());
            }

            public int GetHashCode(GALVELIA.Simple.CIP4XmlFileConnectionAttribute obj)
            {
                // Uses the JSON that Equals compares, so objects that compare equal share a hash
                // code.
                return CIP4XmlFileConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }

        }
	}
}
