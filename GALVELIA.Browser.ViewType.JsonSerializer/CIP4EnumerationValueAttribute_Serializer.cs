/*
 * Converts CIP4MongoDBSliceConnectionAttribute objects to and from MongoDB BsonDocuments, and
 * looks up their properties by name. Writing goes through Serialize, which builds a flat document
 * of the non-default properties. SerializeValue and SerializeItem wrap that document under an
 * element named after the type, and SerializeItem also stamps a ModifiedDate. Reading reverses
 * this: DeSerialize finds the wrapper element and SetProperties copies five fields from it into a
 * new object, while the list and dictionary helpers call DeSerialize once per entry and extend the
 * property path with an index or key. GetItemVersion merges changed values over a previous
 * version.
 */
namespace GALVELIA.Serializer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using System.Reflection;
    using System.Linq;
    using System.Linq.Expressions;
    using GALVELIA.Simple;
    using MongoDB.Bson;

    public class CIP4MongoDBSliceConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
    /// <summary>
    /// Treats two attributes as equal when their wrapped serialized forms give the same JSON text.
    /// Since Serialize omits null strings, a zero Port and default enums, an unset property and one
    /// set to that default compare equal. Serialize fixes the field order, so the text does not
    /// depend on the order in which properties were assigned.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<CIP4MongoDBSliceConnectionAttribute>
    {
        public bool Equals(CIP4MongoDBSliceConnectionAttribute x, CIP4MongoDBSliceConnectionAttribute y)
            {
                return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
            }

        /// <summary>
        /// Hashes the same JSON text that Equals compares, so items that compare equal always get
        /// equal hash codes.
        /// </summary>
        public int GetHashCode(CIP4MongoDBSliceConnectionAttribute obj)
        {
            return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
        }

    }

        /// <summary>
        /// Created lazily by GetKeys and shared by every caller of this static member; nothing in
        /// this class adds entries.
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
        /// Looks only at the segment at path[index] and returns that property's value; deeper path
        /// segments are not followed. Basket and BasketIndex are read through the
        /// CIP4SliceConnectionAttribute base, and the two kinds through CIP4ConnectionAttribute. A
        /// null item returns null before the path is read, and an unrecognised name also returns
        /// null. Example: path {"a","Port"} with index 1 returns item.Port.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4MongoDBSliceConnectionAttribute item)
        {
            if (item == null)
                return null;
            switch (path[index])
            {
                case "Basket":
                    {
                        return ((CIP4SliceConnectionAttribute)item).Basket;
                    }
                case "BasketIndex":
                    {
                        return ((CIP4SliceConnectionAttribute)item).BasketIndex;
                    }
                case "Database":
                    {
                        return item.Database;
                    }
                case "Port":
                    {
                        return item.Port;
                    }
                case "ProviderKind":
                    {
                        return ((CIP4ConnectionAttribute)item).ProviderKind;
                    }
                case "SerializerKind":
                    {
                        return ((CIP4ConnectionAttribute)item).SerializerKind;
                    }
                case "Server":
                    {
                        return item.Server;
                    }
                // Any expression that names TypeId fails here with NotImplementedException.
                case "TypeId":
                    {
                        throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Builds the ID from an empty parts list, so the result does not depend on propDoc;
        /// GetExternalIDForObject likewise does not use its value.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            List<object> parts = new List<object>();

            return  GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }

        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(CIP4MongoDBSliceConnectionAttribute value)
        {
            List<object> parts = new List<object>();

            return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }

        /// <summary>
        /// Same as the five-argument overload with a null default, so empty data yields null.
        /// </summary>
        public static CIP4MongoDBSliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        public static CIP4MongoDBSliceConnectionAttribute DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MongoDBSliceConnectionAttribute defaultValue)
        {
            // An absent or empty document counts as no value and returns the caller's default. A
            // non-empty document without the type-named wrapper element returns null instead of
            // the default.
            BsonDocument docData = (BsonDocument)GetDocumentData(docDataObject, typeof(CIP4MongoDBSliceConnectionAttribute));
            if(docData == null || docData.ElementCount == 0)
                return defaultValue;

            if(! docData.Any(kvp => kvp.Name == "CIP4MongoDBSliceConnectionAttribute"))
                return null;

            BsonDocument propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4MongoDBSliceConnectionAttribute").Value;

            // Adds a dot only when a path already exists: "" becomes
            // "CIP4MongoDBSliceConnectionAttribute", and "Items[0]" becomes
            // "Items[0].CIP4MongoDBSliceConnectionAttribute".
            propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MongoDBSliceConnectionAttribute";

            CIP4MongoDBSliceConnectionAttribute rGet = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
			CIP4MongoDBSliceConnectionAttribute returnGet = rGet;
			return returnGet;
        }

        /// <summary>
        /// Starts from a new instance and reads Server, Port, Database, Basket and BasketIndex from
        /// propDoc, passing each property's current value from that instance into the conversion.
        /// ProviderKind and SerializerKind are written by Serialize but not read back, so they keep
        /// whatever the constructor gives them. The other parameters are not used here.
        /// </summary>
        public static CIP4MongoDBSliceConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
            {
            CIP4MongoDBSliceConnectionAttribute _item = new CIP4MongoDBSliceConnectionAttribute();

            _item.Server = SerializerBaseType.StringValue(GetValueFromDoc("Server", propDoc), _item.Server);

            _item.Port = SerializerBaseType.Int32Value(GetValueFromDoc("Port", propDoc), _item.Port);

            _item.Database = SerializerBaseType.StringValue(GetValueFromDoc("Database", propDoc), _item.Database);

            _item.Basket = SerializerBaseType.StringValue(GetValueFromDoc("Basket", propDoc), _item.Basket);

            _item.BasketIndex = SerializerBaseType.StringValue(GetValueFromDoc("BasketIndex", propDoc), _item.BasketIndex);

            return _item;
        }

		/// <summary>
		/// With no changed values, the previous version is returned as the same instance, not a
		/// copy.
		/// </summary>
		public static CIP4MongoDBSliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBSliceConnectionAttribute previousVersion)
		{
			return previousVersion;
		}

		/// <summary>
		/// Builds a new item in which each of the five fields comes from Values when its key is
		/// present, and otherwise from previousVersion. Example: if Values holds only "Port", that
		/// entry is converted through Int32Value and Server, Database, Basket and BasketIndex are
		/// copied from previousVersion. ProviderKind and SerializerKind are not carried over.
		/// previousVersion is read for every key that Values lacks.
		/// </summary>
		public static CIP4MongoDBSliceConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBSliceConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4MongoDBSliceConnectionAttribute versionItem = new CIP4MongoDBSliceConnectionAttribute();


      if(Values.ContainsKey("Server")) versionItem.Server = SerializerBaseType.StringValue(Values["Server"], versionItem.Server); else versionItem.Server = previousVersion.Server;


      if(Values.ContainsKey("Port")) versionItem.Port = SerializerBaseType.Int32Value(Values["Port"], versionItem.Port); else versionItem.Port = previousVersion.Port;


      if(Values.ContainsKey("Database")) versionItem.Database = SerializerBaseType.StringValue(Values["Database"], versionItem.Database); else versionItem.Database = previousVersion.Database;


      if(Values.ContainsKey("Basket")) versionItem.Basket = SerializerBaseType.StringValue(Values["Basket"], versionItem.Basket); else versionItem.Basket = previousVersion.Basket;


      if(Values.ContainsKey("BasketIndex")) versionItem.BasketIndex = SerializerBaseType.StringValue(Values["BasketIndex"], versionItem.BasketIndex); else versionItem.BasketIndex = previousVersion.BasketIndex;


			return versionItem;
	}




        /// <summary>
        /// A null input returns defaultValue. Otherwise values must be a BsonArray whose elements
        /// are BsonDocuments. Each element goes through DeSerialize with its position added to the
        /// path, so "Items" gives "Items[0]", "Items[1]". An element lacking the wrapper element
        /// adds a null entry.
        /// </summary>
        internal  static List<CIP4MongoDBSliceConnectionAttribute> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MongoDBSliceConnectionAttribute> defaultValue)
        {
            if(values == null)
                return defaultValue;
            List<CIP4MongoDBSliceConnectionAttribute> valueList = new List<CIP4MongoDBSliceConnectionAttribute>();
    
            Int32 i = 0;
            foreach (var value in (BsonArray)values)
            {
                valueList.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, "" + propertyPath + "[" + i++ + "]"));
            }
            return valueList;
        }

        /// <summary>
        /// Creates the target with getDictionary and uses getKey to turn each element name of the
        /// BsonDocument into a key. Each element's value is deserialized under a path such as
        /// "Map[name]". Because IDictionary.Add is used, two names that getKey maps to the same key
        /// make the usual dictionary implementations throw.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {

            if(values == null)
                return defaultValue;
            IDictionary dict = getDictionary();
            BsonDocument documentReader = (BsonDocument)values;
            foreach (var name in documentReader.Names)
            {
                dict.Add(getKey(name), DeSerialize(versionTimestamp, (BsonDocument)documentReader[name], StreamSeeds, propertyPath + "[" + name + "]"));
            }
            return dict;
        }

        /// <summary>
        /// Returns a reference carrying only the target's external ID when the reference document
        /// yields a non-empty ID; otherwise the caller's default is returned. value must be a
        /// BsonDocument.
        /// </summary>
        public static CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute> defaultValue)
        {
            string externalId = GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(externalId))
            {
                CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute> returnCIP4Reference = new CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute>();

                returnCIP4Reference.TargetExternalID = externalId;
                return returnCIP4Reference;
            }
            return defaultValue;
        }

        /// <summary>
        /// A null array gives an empty list, not null. Each element must be a BsonDocument, and its
        /// TargetExternalID value is stored as text; no target object is loaded.
        /// </summary>
        internal static List<CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
            List<CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute>> valueList = new List<CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute>>();

            if (doc == null)
                return valueList;

            foreach (var value in doc)
            {
                CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute> cip4Reference = new CIP4ReferenceType<CIP4MongoDBSliceConnectionAttribute>();
                cip4Reference.TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
                valueList.Add(cip4Reference);
            }
            return valueList;
        }

        public static BsonDocument SerializeItem(CIP4MongoDBSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            // The timestamp is taken before serializing and stored as ModifiedDate, using the
            // globally configured date mode.
            DateTime start = new DateTime(DateTime.Now.Ticks);
            BsonDocument document = new BsonDocument();
            BsonDocument valueDocument;
            // For a top-level item the path is just the type name, with no leading dot.
            string propertyPath = "CIP4MongoDBSliceConnectionAttribute";

            valueDocument = Serialize(value, StreamSeeds, propertyPath, serializerWrapper);

            document.Add(propertyPath, valueDocument);
            document.Add("ModifiedDate", System.Xml.XmlConvert.ToString(start, GALVELIA.Common.Globals.DateTimeSerializationMode));
            return document;
        }

        /// <summary>
        /// Produces the same wrapper that DeSerialize looks for, but without ModifiedDate. The
        /// child path is propertyPath plus a dot, so the null propertyPath that the comparer passes
        /// yields ".CIP4MongoDBSliceConnectionAttribute".
        /// </summary>
        public static BsonDocument SerializeValue(CIP4MongoDBSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
			BsonDocument document = new BsonDocument();

			BsonDocument valueDocument;
			string name_CIP4MongoDBSliceConnectionAttribute = "CIP4MongoDBSliceConnectionAttribute";

			valueDocument = Serialize(value, StreamSeeds, propertyPath + "." + name_CIP4MongoDBSliceConnectionAttribute, serializerWrapper);

			document.Add(name_CIP4MongoDBSliceConnectionAttribute, valueDocument);
			return document;
		}

        /// <summary>
        /// Writes only properties that differ from their defaults, in fixed alphabetical order.
        /// Strings are written when non-null, so an empty string is still written; Port is written
        /// when non-zero. value must not be null, and StreamSeeds, propertyPath and
        /// serializerWrapper are not read.
        /// </summary>
        static internal BsonDocument Serialize (CIP4MongoDBSliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            BsonDocument returnDocument = new BsonDocument();


                if (value.Basket != null) 
                {
                    returnDocument.Add("Basket", value.Basket);
                }

                if (value.BasketIndex != null) 
                {
                    returnDocument.Add("BasketIndex", value.BasketIndex);
                }

                if (value.Database != null) 
                {
                    returnDocument.Add("Database", value.Database);
                }

                if (value.Port != 0) 
                {
                    returnDocument.Add("Port", value.Port);
                }

                // ProviderKind is compared with its enum's zero value, while SerializerKind is
                // compared with its named Default member. Both are stored as their names rather
                // than as numbers.
                if (value.ProviderKind != default(Simple.ProviderTypesEnum)) 
                {
                    returnDocument.Add("ProviderKind", value.ProviderKind.ToString());
                }

                if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.Default) 
                {
                    returnDocument.Add("SerializerKind", value.SerializerKind.ToString());
                }

                if (value.Server != null) 
                {
                    returnDocument.Add("Server", value.Server);
                }
                

            return returnDocument;
        }
    }
}
