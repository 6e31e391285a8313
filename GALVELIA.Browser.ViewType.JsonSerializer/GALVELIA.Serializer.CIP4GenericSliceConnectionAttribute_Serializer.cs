/*
 * Converts CIP4GenericSliceConnectionAttribute objects to and from BSON documents in which the
 * properties sit under an element named after the type. Serialize builds the inner property
 * document, and SerializeItem and SerializeValue wrap it under that name. DeSerialize unwraps that
 * element and passes the inner document to SetProperties. The list, dictionary and reference
 * helpers apply the same per-item logic to BSON arrays and documents. The nested EqualityComparer
 * compares items by their serialized JSON.
 */
namespace GALVELIA.Serializer
{
    using System;
    using System.Xml;
    using System.Linq;
    using System.Xml.XPath;
    using System.Collections;
    using System.Reflection;
    using System.Collections.Generic;
    using MongoDB.Bson;
    using GALVELIA.Common;
    using GALVELIA.Simple;

    public class CIP4GenericSliceConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Static and shared by every caller. Nothing in this class adds entries.
		/// </summary>
		private static List<KeyValuePair<string,int>> _Keys;

		/// <summary>
		/// Creates the list on the first call and returns that same empty list afterwards.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
		    if (_Keys == null)
		    {
		        _Keys = new List<KeyValuePair<string, int>>();
		    }
		    return _Keys;
		}

        /// <summary>
        /// Reads only path[index], so one call resolves one segment. A null item or an unknown name
        /// gives null. TypeId throws instead of returning a value.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4GenericSliceConnectionAttribute item)
        {
            if (item == null) { return null; }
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
                    throw new NotImplementedException("object properties are not supported in expressions at this time: " + "TypeId");
                default:
                    break;
            }
            return null;
		}
        
        /// <summary>
        /// The document is not read, and the ID is built from an empty list of parts.
        /// </summary>
        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            List<object> externalIDParameterList = new List<object>();
  		    return ExternalIDType.ExternalIDFromParts(externalIDParameterList);
        }
        
        /// <summary>
        /// As with GetExternalID, the value is ignored and no parts are supplied.
        /// </summary>
        public static ExternalIDType GetExternalIDForObject( CIP4GenericSliceConnectionAttribute value)
        {
            List<object> externalIDParameterList = new List<object>();
  		    return ExternalIDType.ExternalIDFromParts(externalIDParameterList);
        }

        public static CIP4GenericSliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        /// <summary>
        /// There are three outcomes. A null or empty document gives defaultValue. A document
        /// without the type-named element gives null, not defaultValue. Otherwise the inner
        /// document is deserialized. The cast throws if that element is not a document.
        /// </summary>
        public static CIP4GenericSliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4GenericSliceConnectionAttribute defaultValue)
        {
            BsonDocument thisDoc = (BsonDocument)GetDocumentData(docDataObject, typeof(CIP4GenericSliceConnectionAttribute));
            if (thisDoc == null || thisDoc.ElementCount == 0)
            {
                return defaultValue;
            }
            else if (!thisDoc.Any(kvp => kvp.Name == "CIP4GenericSliceConnectionAttribute"))
            {
                return null;
            }
            else
            {
                BsonDocument propDoc = (BsonDocument)thisDoc.First(kvp => kvp.Name == "CIP4GenericSliceConnectionAttribute").Value;
                // Extends the path with a dot only when one already exists: "" becomes
                // "CIP4GenericSliceConnectionAttribute", and "Item" becomes
                // "Item.CIP4GenericSliceConnectionAttribute".
                propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4GenericSliceConnectionAttribute";
                CIP4GenericSliceConnectionAttribute newObj = SetProperties(versionTimestamp, thisDoc, propDoc, StreamSeeds, propertyPath);
                return newObj;
            }
		}

        /// <summary>
        /// Only Basket and BasketIndex are read back. ProviderKind and SerializerKind keep the
        /// values of a new instance, even though Serialize writes them. The docData, StreamSeeds,
        /// propertyPath and timestamp arguments are not used.
        /// </summary>
        public static CIP4GenericSliceConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4GenericSliceConnectionAttribute thisItem = new CIP4GenericSliceConnectionAttribute();

			thisItem.Basket = StringValue(GetValueFromDoc("Basket", propDoc), thisItem.Basket);
			thisItem.BasketIndex = StringValue(GetValueFromDoc("BasketIndex", propDoc), thisItem.BasketIndex);
            return thisItem;
        }

		/// <summary>
		/// Returns the same instance, unchanged.
		/// </summary>
		public static CIP4GenericSliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4GenericSliceConnectionAttribute previousVersion)
		{
			return previousVersion;
        }

		/// <summary>
		/// Builds a new instance. Each key found in Values overrides the matching property, and
		/// missing keys copy from previousVersion, which must then be non-null. For example, Values
		/// {"Basket":"b2"} with a previous BasketIndex of "3" gives Basket "b2" and BasketIndex
		/// "3".
		/// </summary>
		public static CIP4GenericSliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4GenericSliceConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4GenericSliceConnectionAttribute newVersion = new CIP4GenericSliceConnectionAttribute();

			if (Values.ContainsKey("Basket")) newVersion.Basket = StringValue(Values["Basket"], newVersion.Basket); else newVersion.Basket = previousVersion.Basket;
			if (Values.ContainsKey("BasketIndex")) newVersion.BasketIndex = StringValue(Values["BasketIndex"], newVersion.BasketIndex); else newVersion.BasketIndex = previousVersion.BasketIndex;
            return newVersion;
        }

        /// <summary>
        /// Null input gives defaultValue, not an empty list. Each element must be a document that
        /// wraps its own type-named element. An element without that element adds null to the list.
        /// </summary>
        internal static List<CIP4GenericSliceConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4GenericSliceConnectionAttribute> defaultValue)
        {
            if (values == null) { return defaultValue; }
            List<CIP4GenericSliceConnectionAttribute> list = new List<CIP4GenericSliceConnectionAttribute>();
            int index = 0;
            foreach (BsonDocument doc in (BsonArray)values)
            {
                // The post-increment numbers the paths from zero, as "p[0]", "p[1]" and so on.
                list.Add(DeSerialize(versionTimestamp, doc, StreamSeeds, propertyPath + "[" + index++ + "]"));
            }
            return list;
        }

        /// <summary>
        /// The getDictionary delegate supplies the target collection, and getKey turns each BSON
        /// element name into a key. Two names that map to the same key make Add throw.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (values == null) { return defaultValue; }
            IDictionary dictionary = getDictionary();
            BsonDocument collection = (BsonDocument)values;
            foreach (string name in collection.Names)
            {
                dictionary.Add(getKey(name),DeSerialize(versionTimestamp, (BsonDocument)collection[name], StreamSeeds, propertyPath + "[" + name + "]"));
            }
            return dictionary;
        }

        // Reference
        public static GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute> MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute> defaultValue)
        {
            // The value must be a BsonDocument. A null or empty external ID falls back to
            // defaultValue.
            string targetExternalID = SerializerBaseType.GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(targetExternalID))
            {
                GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute> obj = new GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>();
                obj.TargetExternalID = targetExternalID;
                return obj;
            }
            return defaultValue;
        }
        /// <summary>
        /// Unlike DeSerializeList, a null array gives an empty list rather than a default.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
            List<GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>> list = new List<GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>>();
            if (doc == null) { return list; }
            foreach (object o in doc)
            {
                var reference = (GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>)Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>));
                ((GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4GenericSliceConnectionAttribute>)(reference)).TargetExternalID = ((BsonDocument)o)["TargetExternalID"].ToString();
                list.Add((GALVELIA.Simple.CIP4ReferenceType<CIP4GenericSliceConnectionAttribute>)reference);
            }
            return list;
        }

        // Generation
        public static BsonDocument SerializeItem(CIP4GenericSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            // Building from ticks gives a DateTime of kind Unspecified, which holds the local
            // clock time.
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            
            BsonDocument itemDoc = new BsonDocument();
			string propertyPath = "CIP4GenericSliceConnectionAttribute";
			itemDoc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
			// Only whole items get ModifiedDate. SerializeValue leaves it out.
			itemDoc.Add("ModifiedDate", XmlConvert.ToString(versionTimestamp, Globals.DateTimeSerializationMode));
			
            return itemDoc;
        }
 
        public static BsonDocument SerializeValue(CIP4GenericSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            BsonDocument itemDoc = new BsonDocument();
			string localPath = "CIP4GenericSliceConnectionAttribute";
            // The path is joined with a dot even when propertyPath is null or empty, giving
            // ".CIP4GenericSliceConnectionAttribute".
            itemDoc.Add(localPath, Serialize(value, StreamSeeds, propertyPath + "." + localPath, serializerWrapper));
			
            return itemDoc;
        }

        /// <summary>
        /// The value must be non-null. Null strings and default enums are omitted, so a value whose
        /// properties are all default yields an empty document. StreamSeeds, propertyPath and
        /// serializerWrapper are not read.
        /// </summary>
        internal static BsonDocument Serialize(CIP4GenericSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            BsonDocument propDoc = new BsonDocument();

            if (value.Basket != null)
            {
                propDoc.Add("Basket", value.Basket);
            }
            if (value.BasketIndex != null)
            {
                propDoc.Add("BasketIndex", value.BasketIndex);
            }
            // default(ProviderTypesEnum) is the enum's zero value.
            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                propDoc.Add("ProviderKind", value.ProviderKind.ToString());
            }
            if (value.SerializerKind != SerializerKindEnum.NONE)
            {
                propDoc.Add("SerializerKind", value.SerializerKind.ToString());
            }
            return propDoc;
        }

		// IEqualityComparer
		public class EqualityComparer : IEqualityComparer<CIP4GenericSliceConnectionAttribute>
		{
	        /// <summary>
	        /// Two items are equal when their serialized documents give the same JSON. Serialize
	        /// adds elements in a fixed order, so matching properties produce identical strings. A
	        /// null argument throws.
	        /// </summary>
	        public bool Equals(CIP4GenericSliceConnectionAttribute x, CIP4GenericSliceConnectionAttribute y)
	        {
	            return CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson();
	        }
	
	        /// <summary>
	        /// Hashes the same JSON string that Equals compares, which keeps the two methods
	        /// consistent.
	        /// </summary>
	        public int GetHashCode(CIP4GenericSliceConnectionAttribute obj)
	        {
	            return CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
	        }
	    }
    }
}
