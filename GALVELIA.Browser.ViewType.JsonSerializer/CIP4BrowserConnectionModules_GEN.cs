/*
 * Converts two connection attribute types to and from BSON documents, with one static serializer
 * class for each type. On the write side, SerializeItem and SerializeValue wrap the output of
 * Serialize under a field named after the type. SerializeItem also adds a ModifiedDate stamp. On
 * the read side, DeSerialize unwraps that field and passes the inner document to SetProperties.
 * The list, dictionary and reference helpers loop over a BsonArray or BsonDocument and handle each
 * element that way. Each class keeps a static key list, created empty on the first GetKeys call.
 * Each class also has an equality comparer that compares the JSON of SerializeValue.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using MongoDB.Bson;

using GALVELIA.Common;
using components = GALVELIA.Common.Components;
using core = GALVELIA.Core;
using mongo = MongoDB;
using simple = GALVELIA.Simple;

using SerializerBaseType=GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Serializer for CIP4MigratorConnectionAttribute. Serialize writes only ProviderKind and
    /// SerializerKind, and skips either one when it holds its default value.
    /// </summary>
    public class CIP4MigratorConnectionAttribute_Serializer : SerializerBaseType
    {
    
		#region __inner__
    
        /// <summary>
        /// Shared by every caller of GetKeys in this class. It stays null until the first GetKeys
        /// call, and nothing shown here adds entries to it.
        /// </summary>
        static List<KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Two values are equal when their serialized JSON strings match, so properties left at
        /// their default value are treated the same as missing ones. GetHashCode hashes that same
        /// string, which keeps it consistent with Equals. A null argument reaches
        /// value.ProviderKind in Serialize and throws NullReferenceException.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4MigratorConnectionAttribute>
        { 
            public bool Equals(GALVELIA.Simple.CIP4MigratorConnectionAttribute x, GALVELIA.Simple.CIP4MigratorConnectionAttribute y)
            {
                // The null propertyPath is harmless here, because null + "." + name concatenates
                // to ".CIP4MigratorConnectionAttribute".
                return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
            }

            public int GetHashCode(GALVELIA.Simple.CIP4MigratorConnectionAttribute obj)
            {
                return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }
        }

        
        /// <summary>
        /// Creates the list on the first call and then returns that same instance on every later
        /// call.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }

            return _Keys;
        }

        #endregion

        /// <summary>
        /// Resolves only the single path segment at index and does not descend into later segments.
        /// For example, path {"A","SerializerKind"} with index 1 returns item.SerializerKind boxed
        /// as object. A null item returns null, and an index beyond the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4MigratorConnectionAttribute item)
        {
            if (item == null)
                return null;
            switch (path[index])
            {
                // concrete properties
                case "ProviderKind":
                    {
                      return item.ProviderKind;
                    }

				case "SerializerKind":
                    {
                      return item.SerializerKind;
                    }


				// inherited abstract properties
				case "TypeId":
                    {
						// TypeId cannot be used in expressions, so asking for it throws rather
						// than returning a value.
						throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                    }
            }

            // Any segment name that matches no case returns null.
            return default(object);
        }

        
        /// <summary>
        /// No key properties are collected into parts, so the id is built from an empty part list
        /// whatever propDoc contains.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            var parts = new List<Object>();
			
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }


        /// <summary>
        /// As with GetExternalID, the part list stays empty, so the value's contents do not affect
        /// the id.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4MigratorConnectionAttribute value)
        {
            var parts = new List<Object>();

			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }

        #region DeSerialize

        /// <summary>
        /// Convenience overload that passes null as the fallback for an empty document.
        /// </summary>
        public static GALVELIA.Simple.CIP4MigratorConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        /// <summary>
        /// Separates two cases. A missing or empty document returns defaultValue, while a document
        /// without the type's field returns null. Only the first field with the type's name is
        /// used.
        /// </summary>
        public static GALVELIA.Simple.CIP4MigratorConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4MigratorConnectionAttribute defaultValue)
        {
            var docData = SerializerBaseType.GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4MigratorConnectionAttribute));

            if (docData == null || docData.ElementCount == 0) return defaultValue;

            if (!docData.Any(kvp => kvp.Name == "CIP4MigratorConnectionAttribute"))
                return null;

            // The cast throws InvalidCastException if the type's field holds something other than
            // a document.
            var propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4MigratorConnectionAttribute").Value;

            // Appends the type name to the path, adding a dot only when a prefix exists. For
            // example, "" becomes "CIP4MigratorConnectionAttribute" and "Root" becomes
            // "Root.CIP4MigratorConnectionAttribute".
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MigratorConnectionAttribute";

            var item = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
            return item;
        }

        /// <summary>
        /// Reads nothing from propDoc. The returned instance keeps whatever ProviderKind and
        /// SerializerKind the constructor sets, even when Serialize wrote them out.
        /// </summary>
        public static GALVELIA.Simple.CIP4MigratorConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath)
        {
            var returnItem = new GALVELIA.Simple.CIP4MigratorConnectionAttribute();

            return returnItem;
        }


        /// <summary>
        /// Returns the previous version as it is, with no copy made.
        /// </summary>
        public static GALVELIA.Simple.CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MigratorConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Ignores both previousVersion and Values and returns a freshly constructed instance.
        /// </summary>
        public static GALVELIA.Simple.CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MigratorConnectionAttribute previousVersion, Dictionary<string, Object> Values)
        {
            var returnItem = new GALVELIA.Simple.CIP4MigratorConnectionAttribute();

            return returnItem;
        }

        /// <summary>
        /// A null input returns defaultValue rather than an empty list. Each array element must be
        /// a BsonDocument, or the cast throws. An element without the type's field adds a null
        /// entry.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4MigratorConnectionAttribute> DeSerializeList(DateTime versionTimestamp, Object values, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4MigratorConnectionAttribute> defaultValue)
        {
            if (values == null) return defaultValue;

            var returnList = new List<GALVELIA.Simple.CIP4MigratorConnectionAttribute>();

            int i = 0;
            foreach (var doc in (BsonArray)values)
            {
                // Indexes the path per element. For example, "Conns" becomes "Conns[0]", and
                // DeSerialize then extends it to "Conns[0].CIP4MigratorConnectionAttribute".
                returnList.Add(DeSerialize(versionTimestamp, (BsonDocument)doc, StreamSeeds, propertyPath + "[" + (i++) + "]"));
            }


            return returnList;
        }

        /// <summary>
        /// getDictionary supplies the target collection, and getKey turns each field name into that
        /// collection's key type. Values must be subdocuments, because AsBsonDocument throws
        /// InvalidCastException otherwise. For example, path "Map" with field "a" gives "Map[a]".
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, Object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (values == null) return defaultValue;

            var dataDictionary = getDictionary();

            var returnDocument = (BsonDocument)values;

            foreach (var kvp in returnDocument.Names)
            {
                dataDictionary.Add(getKey(kvp), DeSerialize(versionTimestamp, returnDocument[kvp].AsBsonDocument, StreamSeeds, propertyPath + "[" + kvp + "]"));
            }

            return dataDictionary;
        }

        /// <summary>
        /// Builds a reference only when the base helper finds a non-empty external id. Otherwise
        /// defaultValue is returned. A value that is not a BsonDocument fails the cast.
        /// </summary>
        public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute> MakeCIP4Reference(Object value, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute> defaultValue)
        {
            string exIdString = GetExternalIdFromReferenceDoc((BsonDocument)value);

            if (!string.IsNullOrEmpty(exIdString))
            {
                var x = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute>();
                x.TargetExternalID = exIdString;
                return x;
            }


            return defaultValue;
        }

        /// <summary>
        /// A null array returns an empty list rather than null. Each element must be a document
        /// containing TargetExternalID, and that id is copied in its ToString form.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
            var returnList = new List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute>>();
            if (doc == null)
                return returnList;

            foreach (BsonDocument item in doc)
            {
                // Creates the reference through its parameterless constructor.
                GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute> reference = (GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute>)Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MigratorConnectionAttribute>));
                reference.TargetExternalID = item["TargetExternalID"].ToString();
                returnList.Add(reference);
            }

            return returnList;
        }

        #endregion


        #region Serialize

        /// <summary>
        /// Builds the stored form of the value: the type's field plus a ModifiedDate string taken
        /// from the local clock. Rebuilding the DateTime from ticks gives it
        /// DateTimeKind.Unspecified before XmlConvert formats it with the shared serialization
        /// mode. The path passed on is the bare node name, without the leading dot that
        /// SerializeValue adds.
        /// </summary>
        public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4MigratorConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime tmpModifiedDate = new DateTime(DateTime.Now.Ticks);

            var item = new BsonDocument();
            string ItemNodeName = "CIP4MigratorConnectionAttribute";

            item.Add(ItemNodeName, Serialize(value, StreamSeeds, ItemNodeName, serializerWrapper));
            item.Add("ModifiedDate", XmlConvert.ToString(tmpModifiedDate, Common.Globals.DateTimeSerializationMode));

            return item;
        }

        /// <summary>
        /// Unlike SerializeItem, this adds no timestamp. The output therefore depends only on the
        /// value, which the equality comparer relies on.
        /// </summary>
        public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4MigratorConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            var doc = new BsonDocument();
            string ItemNodeName = "CIP4MigratorConnectionAttribute";
            doc.Add(ItemNodeName, Serialize(value, StreamSeeds, propertyPath + "." + ItemNodeName, serializerWrapper));
            return doc;
        }

        /// <summary>
        /// Writes only non-default properties, with enums stored by name. A value whose properties
        /// are all default produces an empty document.
        /// </summary>
        internal static BsonDocument Serialize(GALVELIA.Simple.CIP4MigratorConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {

            var propDoc = new BsonDocument();

			
			// The enum's zero value is omitted, so it reads back through whatever the constructor
			// sets.
			if (!value.ProviderKind.Equals(default(GALVELIA.Simple.ProviderTypesEnum))) 
            {
                propDoc.Add("ProviderKind", value.ProviderKind.ToString());
		    }


			// NONE is the value skipped here, rather than the enum default.
			if (!value.SerializerKind.Equals(GALVELIA.Common.SerializerKindEnum.NONE)) 
            {
                propDoc.Add("SerializerKind", value.SerializerKind.ToString());
		    }


			return propDoc;
        }
		
        #endregion

    }

    /// <summary>
    /// Serializer for CIP4MultiThreadConnectionAttribute. It follows the same layout as the
    /// migrator serializer and adds an integer NumberOfThreads. That property is the only one
    /// SetProperties reads back.
    /// </summary>
    public class CIP4MultiThreadConnectionAttribute_Serializer : SerializerBaseType
    {
    
		#region __inner__
    
        static List<KeyValuePair<string, int>> _Keys;
        /// <summary>
        /// Compares by the JSON of SerializeValue, so a NumberOfThreads of 0 matches an omitted
        /// one.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>
        { 
            public bool Equals(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute x, GALVELIA.Simple.CIP4MultiThreadConnectionAttribute y)
            {
                return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
            }

            public int GetHashCode(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute obj)
            {
                return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }
            
        }
        
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }

            return _Keys;
        }

        #endregion

        /// <summary>
        /// Looks up a single segment among NumberOfThreads, ProviderKind and SerializerKind.
        /// Unknown names return null, and TypeId throws.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4MultiThreadConnectionAttribute item)
        {
            if (item == null)
                return null;
            switch (path[index])
            {
                // concrete properties
                case "NumberOfThreads":
                    {
                      return item.NumberOfThreads;
                    }

				case "ProviderKind":
                    {
                      return item.ProviderKind;
                    }

				case "SerializerKind":
                    {
                      return item.SerializerKind;
                    }


				// inherited abstract properties
				case "TypeId":
                    {
						// TypeId is refused in expressions here as well.
						throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                    }
            }

            return default(object);
        }

        
        public static GALVELIA.Common.ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            var parts = new List<Object>();
			
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }


        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute value)
        {
            var parts = new List<Object>();

			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
        }

        #region DeSerialize

        public static GALVELIA.Simple.CIP4MultiThreadConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        public static GALVELIA.Simple.CIP4MultiThreadConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4MultiThreadConnectionAttribute defaultValue)
        {
            var docData = SerializerBaseType.GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute));

            if (docData == null || docData.ElementCount == 0) return defaultValue;

            if (!docData.Any(kvp => kvp.Name == "CIP4MultiThreadConnectionAttribute"))
                return null;

            var propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4MultiThreadConnectionAttribute").Value;

            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MultiThreadConnectionAttribute";

            var item = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
            return item;
        }

        /// <summary>
        /// Restores NumberOfThreads only. ProviderKind and SerializerKind stay at their constructor
        /// values.
        /// </summary>
        public static GALVELIA.Simple.CIP4MultiThreadConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath)
        {
            var returnItem = new GALVELIA.Simple.CIP4MultiThreadConnectionAttribute();

			// The constructor's NumberOfThreads is passed to Int32Value as the fallback value.
			returnItem.NumberOfThreads = Int32Value(GetValueFromDoc("NumberOfThreads", propDoc), returnItem.NumberOfThreads); 

            return returnItem;
        }


        public static GALVELIA.Simple.CIP4MultiThreadConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MultiThreadConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Starts from a new instance and merges in the update. NumberOfThreads comes from Values
        /// when the key is present, and otherwise from previousVersion. For example, Values
        /// {"NumberOfThreads": 8} gives 8, and an empty Values copies the previous count. A null
        /// Values, or a null previousVersion when the key is absent, throws NullReferenceException.
        /// </summary>
        public static GALVELIA.Simple.CIP4MultiThreadConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MultiThreadConnectionAttribute previousVersion, Dictionary<string, Object> Values)
        {
            var returnItem = new GALVELIA.Simple.CIP4MultiThreadConnectionAttribute();

			if (Values.ContainsKey("NumberOfThreads")) 
                returnItem.NumberOfThreads = Int32Value(Values["NumberOfThreads"], returnItem.NumberOfThreads);
            else 
                returnItem.NumberOfThreads = previousVersion.NumberOfThreads;
            
            return returnItem;
        }

        internal static List<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute> DeSerializeList(DateTime versionTimestamp, Object values, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute> defaultValue)
        {
            if (values == null) return defaultValue;

            var returnList = new List<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>();

            int i = 0;
            foreach (var doc in (BsonArray)values)
            {
                // Each element's path gets its array index, as in the migrator list helper.
                returnList.Add(DeSerialize(versionTimestamp, (BsonDocument)doc, StreamSeeds, propertyPath + "[" + (i++) + "]"));
            }


            return returnList;
        }

        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, Object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (values == null) return defaultValue;

            var dataDictionary = getDictionary();

            var returnDocument = (BsonDocument)values;

            foreach (var kvp in returnDocument.Names)
            {
                // Each field becomes a dictionary entry keyed by getKey, and its value must be a
                // subdocument.
                dataDictionary.Add(getKey(kvp), DeSerialize(versionTimestamp, returnDocument[kvp].AsBsonDocument, StreamSeeds, propertyPath + "[" + kvp + "]"));
            }

            return dataDictionary;
        }

        /// <summary>
        /// Returns defaultValue when the reference document yields no external id.
        /// </summary>
        public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute> MakeCIP4Reference(Object value, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute> defaultValue)
        {
            string exIdString = GetExternalIdFromReferenceDoc((BsonDocument)value);

            if (!string.IsNullOrEmpty(exIdString))
            {
                var x = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>();
                x.TargetExternalID = exIdString;
                return x;
            }


            return defaultValue;
        }

        /// <summary>
        /// Returns an empty list for null. A missing TargetExternalID in any element throws.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
            var returnList = new List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>>();
            if (doc == null)
                return returnList;

            foreach (BsonDocument item in doc)
            {
                GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute> reference = (GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>)Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MultiThreadConnectionAttribute>));
                reference.TargetExternalID = item["TargetExternalID"].ToString();
                returnList.Add(reference);
            }

            return returnList;
        }

        #endregion


        #region Serialize

        /// <summary>
        /// Wraps the value under its type name and adds the current local time as ModifiedDate.
        /// </summary>
        public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime tmpModifiedDate = new DateTime(DateTime.Now.Ticks);

            var item = new BsonDocument();
            string ItemNodeName = "CIP4MultiThreadConnectionAttribute";

            item.Add(ItemNodeName, Serialize(value, StreamSeeds, ItemNodeName, serializerWrapper));
            item.Add("ModifiedDate", XmlConvert.ToString(tmpModifiedDate, Common.Globals.DateTimeSerializationMode));

            return item;
        }

        /// <summary>
        /// Builds the same wrapper as SerializeItem but without a timestamp, so repeated calls on
        /// the same value give the same output.
        /// </summary>
        public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            var doc = new BsonDocument();
            string ItemNodeName = "CIP4MultiThreadConnectionAttribute";
            doc.Add(ItemNodeName, Serialize(value, StreamSeeds, propertyPath + "." + ItemNodeName, serializerWrapper));
            return doc;
        }

        /// <summary>
        /// Omits properties that hold default values. For example, NumberOfThreads 4 with both
        /// enums at their skipped values produces {"NumberOfThreads": 4}.
        /// </summary>
        internal static BsonDocument Serialize(GALVELIA.Simple.CIP4MultiThreadConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {

            var propDoc = new BsonDocument();

            
                
			// A count of 0 is not written, so reading the document back gives whatever the
			// constructor sets.
			if (value.NumberOfThreads != 0) 
            {
                // Stored as a BSON integer, while the enum properties are stored as strings.
                propDoc.Add("NumberOfThreads", value.NumberOfThreads);
		    }


			// The enum's zero value is omitted, and SetProperties does not read this field.
			if (!value.ProviderKind.Equals(default(GALVELIA.Simple.ProviderTypesEnum))) 
            {
                propDoc.Add("ProviderKind", value.ProviderKind.ToString());
		    }


			if (!value.SerializerKind.Equals(GALVELIA.Common.SerializerKindEnum.NONE)) 
            {
                propDoc.Add("SerializerKind", value.SerializerKind.ToString());
		    }


			return propDoc;
        }
		
        #endregion

    }

}
