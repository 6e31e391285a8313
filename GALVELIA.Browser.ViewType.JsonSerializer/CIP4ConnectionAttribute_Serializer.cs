/*
 * Converts CIP4ConnectionAttribute objects to and from BSON documents, and reads their properties
 * by name. GetValueForPath, DeSerialize, SerializeItem and SerializeValue first match the object
 * or document against a fixed list of connection-attribute subtypes, and hand off to that
 * subtype's serializer when one matches. Only a plain base instance, or a document with just a
 * "CIP4ConnectionAttribute" element, is handled here. On write the properties go under a
 * "CIP4ConnectionAttribute" element, with ProviderKind and SerializerKind stored as enum names.
 * The list, dictionary and reference helpers loop over BSON arrays or documents, call DeSerialize
 * for each element, and add an index or key to propertyPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using GALVELIA.Item;
using GALVELIA.Serializer;
using System.Collections;
using GALVELIA.Common;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using T = GALVELIA.Simple.CIP4ConnectionAttribute;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Static serializer for the base connection-attribute type. It acts as the entry point for the
    /// whole family: its read, write and lookup methods dispatch to the per-subtype serializer
    /// classes before handling the base case.
    /// </summary>
    public class CIP4ConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
		
		// Declarations
		private static List<KeyValuePair<string,int>> _Keys;
		


        /// <summary>
        /// Returns the property names and positions that make up this type's external id. The list
        /// is built on the first call and that same instance is returned afterwards. It is empty
        /// here, which is why both external-id methods below build their ids from no parts.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            // Lazy initialisation, so the list exists only after the first call and later calls
            // skip this block.
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>()
                {
				};
            }

            return _Keys;
        }

		/// <summary>
		/// Returns the value of the property named by path[index] for the given item. The subtype
		/// branches pass path and index through unchanged, so each subtype serializer resolves the
		/// same segment against its own properties. For example, a plain base instance with path
		/// ["Conn", "ProviderKind"] and index 1 returns item.ProviderKind.
		/// </summary>
		public static object GetValueForPath(String[] path, Int32 index, GALVELIA.Simple.CIP4ConnectionAttribute item)
		{
			// A null item yields null before any type test. The chain stops at the first matching
			// type, so if any listed type derives from another, the derived one must stay above
			// its base.
			if (item == null)
				return null;

            else if (item is GALVELIA.Simple.CIP4SqlConnectionAttribute)
                return CIP4SqlConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4SqlConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MySqlConnectionAttribute)
                return CIP4MySqlConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MySqlConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MossoConnectionAttribute)
                return CIP4MossoConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MossoConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4S3ConnectionAttribute)
                return CIP4S3ConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4S3ConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4XmlFileConnectionAttribute)
                return CIP4XmlFileConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4XmlFileConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4FileConnectionAttribute)
                return CIP4FileConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4FileConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4DictionaryConnectionAttribute)
                return CIP4DictionaryConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4DictionaryConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4CassandraConnectionAttribute)
                return CIP4CassandraConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4CassandraConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MongoDBConnectionAttribute)
                return CIP4MongoDBConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MongoDBConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MigratorConnectionAttribute)
                return CIP4MigratorConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MigratorConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)
                return CIP4MultiThreadConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MassTransitConnectionAttribute)
                return CIP4MassTransitConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MassTransitConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4SliceConnectionAttribute)
                return CIP4SliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4SliceConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)
                return CIP4GenericSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)
                return CIP4MongoDBSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)item);

            else if (item is GALVELIA.Simple.CIP4TemplateConnectionAttribute)
                return CIP4TemplateConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4TemplateConnectionAttribute)item);

            else
            {

				// Reached only for an instance that is none of the listed subtypes. index must be
				// a valid position in path, or the array access throws.
				switch (path[index])
				{
					// Returns the enum value itself, not its string form as written by Serialize.
					case "ProviderKind":
						return item.ProviderKind;

					case "SerializerKind":
						return item.SerializerKind;

					// TypeId is a recognised name, but asking for it in an expression throws
					// instead of returning null. Callers can therefore tell it apart from an
					// unknown name.
					case "TypeId":
						throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");

				}

				// Any name not in the switch, including one that differs only in case, gives null
				// rather than an error.
				return null;
			}
		}
		
		/// <summary>
		/// Builds the external id for a stored document. propDoc is not read, and the id comes from
		/// an empty list of parts, in line with the empty key list from GetKeys.
		/// </summary>
		public static ExternalIDType GetExternalID(BsonDocument propDoc)
		{

            List<Object> values = new List<Object>();
            return ExternalIDType.ExternalIDFromParts(values);
		}
		 
		/// <summary>
		/// Same id construction as GetExternalID but starting from an object. The value is not
		/// inspected, so every instance gets an id built from an empty list of parts.
		/// </summary>
		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4ConnectionAttribute value)
		{
			List<Object> values = new List<Object>();

			return ExternalIDType.ExternalIDFromParts(values);
		}

        /// <summary>
        /// Convenience overload that uses null as the default, so an empty or missing document
        /// yields null.
        /// </summary>
        public static GALVELIA.Simple.CIP4ConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath)
        {

            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }

        /// <summary>
        /// Rebuilds a connection attribute from stored data. The name of an element in the document
        /// picks the concrete type. The whole document, not the inner element, is handed to the
        /// chosen subtype serializer, and that serializer locates its own element.
        /// </summary>
        public static GALVELIA.Simple.CIP4ConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath, GALVELIA.Simple.CIP4ConnectionAttribute defaultValue)
        {
            // GetDocumentData is a base-class helper. It turns the incoming object into a
            // BsonDocument for this type, and a null result is treated like an empty document.
            BsonDocument docData = GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4ConnectionAttribute));

            // A missing or element-less document returns the caller's default rather than an empty
            // object, so list and dictionary callers can keep their own fallback.
            if (docData == null || docData.ElementCount == 0)
                return defaultValue;

            // Each test scans the document's element names in order, and the first subtype name
            // found wins. A document that somehow held two subtype elements would be read as
            // whichever appears earlier in this sequence.
            if (docData.Any(kvp => kvp.Name == "CIP4SqlConnectionAttribute"))
                return GALVELIA.Serializer.CIP4SqlConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MySqlConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MySqlConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MossoConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MossoConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4S3ConnectionAttribute"))
                return GALVELIA.Serializer.CIP4S3ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4XmlFileConnectionAttribute"))
                return GALVELIA.Serializer.CIP4XmlFileConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4FileConnectionAttribute"))
                return GALVELIA.Serializer.CIP4FileConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4DictionaryConnectionAttribute"))
                return GALVELIA.Serializer.CIP4DictionaryConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4CassandraConnectionAttribute"))
                return GALVELIA.Serializer.CIP4CassandraConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MongoDBConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MongoDBConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MigratorConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MigratorConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MultiThreadConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MultiThreadConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MassTransitConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4SliceConnectionAttribute"))
                return GALVELIA.Serializer.CIP4SliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4GenericSliceConnectionAttribute"))
                return GALVELIA.Serializer.CIP4GenericSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4MongoDBSliceConnectionAttribute"))
                return GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            if (docData.Any(kvp => kvp.Name == "CIP4TemplateConnectionAttribute"))
                return GALVELIA.Serializer.CIP4TemplateConnectionAttribute_Serializer.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);

            // A document that names neither a known subtype nor the base type yields null, not
            // defaultValue. This differs from the empty-document case above.
            if (!docData.Any(kvp => kvp.Name == "CIP4ConnectionAttribute"))
                return null;


            // First is safe here because the check just above guarantees the element exists. The
            // cast assumes that element is itself a sub-document.
            var properties = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4ConnectionAttribute").Value;
            // Adds the type name to the path with a dot only when a prefix exists. An empty path
            // gives "CIP4ConnectionAttribute"; "Source" gives "Source.CIP4ConnectionAttribute".
            propertyPath = propertyPath + (String.IsNullOrEmpty(propertyPath)? String.Empty : ".") + "CIP4ConnectionAttribute";
            // The outer document and the inner property document are both passed, so SetProperties
            // can read values from the nested element while still seeing the surrounding data.
            var item = SetProperties(versionTimestamp, docData, properties, StreamSeeds, propertyPath);


            return item;
        }

        public static GALVELIA.Simple.CIP4ConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath)
        {

            GALVELIA.Simple.CIP4ConnectionAttribute value = null;

            return value;
        }

        /// <summary>
        /// Version lookup for this type hands back the previous version unchanged, whatever
        /// timestamp is given.
        /// </summary>
        public static GALVELIA.Simple.CIP4ConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4ConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        public static GALVELIA.Simple.CIP4ConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4ConnectionAttribute previousVersion, Dictionary<String, object> Values)
        {
            GALVELIA.Simple.CIP4ConnectionAttribute value = null;

            return value;
        }

        /// <summary>
        /// Rebuilds a list from a BSON array. Each element gets its own DeSerialize call, with a
        /// path suffix made from its position.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ConnectionAttribute> DeSerializeList(DateTime versionTimestamp, Object values, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath, List<GALVELIA.Simple.CIP4ConnectionAttribute> defaultValue)
        {
            // A null input returns the caller's default, but an empty array still returns a new
            // empty list.
            if (values == null)
                return defaultValue;

            var list = new List<GALVELIA.Simple.CIP4ConnectionAttribute>();
            // Position counter for path suffixes. With propertyPath "Items", the elements get
            // "Items[0]", "Items[1]" and so on.
            int i = 0;

            // The foreach casts the value to BsonArray and each element to BsonDocument, so an
            // input that is not an array, or an element that is not a document, throws
            // InvalidCastException. The single-argument DeSerialize is used, so an empty element
            // is added as null and the list keeps the same length as the array.
            foreach (BsonDocument item in ((BsonArray)values))
                list.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath + "[" + i++ + "]"));

            return list;
        }

        /// <summary>
        /// Rebuilds a dictionary from a BSON document whose element names are the keys. The caller
        /// supplies getDictionary to create the concrete dictionary and getKey to turn each string
        /// name into the real key type.
        /// </summary>
        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, Object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath, System.Collections.IDictionary defaultValue)
        {
            if (values == null)
                return defaultValue;

            // A fresh dictionary is requested on every call that gets past the null check, so
            // results are never shared between calls.
            System.Collections.IDictionary dictionary = getDictionary();
            BsonDocument doc = (BsonDocument)values;

            // Keys are visited in document order. The path suffix uses the raw element name, so
            // "Conns" with key "main" becomes "Conns[main]".
            foreach (string key in doc.Names)
            {
                // Add is used rather than the indexer, so if getKey maps two names to one key the
                // entry is not silently replaced; the result then depends on the dictionary that
                // getDictionary returned. Each value must be a BsonDocument or the cast throws.
                dictionary.Add((Object)getKey(key), (Object)DeSerialize(versionTimestamp, (BsonDocument)doc[key], StreamSeeds, propertyPath + "[" + key + "]"));
            }

            return dictionary;
        }


        /// <summary>
        /// Turns a stored reference document into a typed reference that holds only the target's
        /// external id. It falls back to the caller's default when no id can be read.
        /// </summary>
        public static CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute> MakeCIP4Reference(Object value, CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute> defaultValue)
        {
            // The value must be a BsonDocument. GetExternalIdFromReferenceDoc, from the base
            // class, pulls the id string out of it.
            string newExternalId = GetExternalIdFromReferenceDoc((BsonDocument)value);
            // Both null and empty ids count as no reference and lead to defaultValue.
            if (!String.IsNullOrEmpty(newExternalId))
            {
                CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute> newReference = new CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>();
                newReference.TargetExternalID = newExternalId;

                return newReference;
            }

            return defaultValue;
        }

        /// <summary>
        /// Rebuilds a list of references from a BSON array of documents. Each document contributes
        /// its TargetExternalID element as a string.
        /// </summary>
        internal static List<CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
        {
            List<CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>> generatedCol = new List<CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>>();


            // Unlike the other list helper, a null array gives an empty list, never null, so
            // callers can iterate the result directly.
            if (doc == null)
                return generatedCol;

            foreach (var row in doc)
            {
                // Activator.CreateInstance with the closed generic type does the same as a
                // parameterless constructor call here. The result is object-typed, hence the casts
                // that follow.
                var colRef = Activator.CreateInstance(typeof(CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>));
                ((CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>)colRef).TargetExternalID = ((BsonDocument)row)["TargetExternalID"].ToString();

                generatedCol.Add((CIP4ReferenceType<GALVELIA.Simple.CIP4ConnectionAttribute>)colRef);
            }

            return generatedCol;
        }

        /// <summary>
        /// Produces the top-level stored form of a connection attribute. A matching subtype
        /// serializer builds the whole document; otherwise the base properties are wrapped here and
        /// stamped with a modification time.
        /// </summary>
        public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4ConnectionAttribute value, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, ISerializerType serializerWrapper)
        {


            // Tested in the same order as GetValueForPath, and the first match wins. If any listed
            // type derives from another, the derived type must stay above its base.
            if (value is GALVELIA.Simple.CIP4SqlConnectionAttribute)
                return GALVELIA.Serializer.CIP4SqlConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4SqlConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MySqlConnectionAttribute)
                return GALVELIA.Serializer.CIP4MySqlConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MySqlConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MossoConnectionAttribute)
                return GALVELIA.Serializer.CIP4MossoConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MossoConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4S3ConnectionAttribute)
                return GALVELIA.Serializer.CIP4S3ConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4S3ConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4XmlFileConnectionAttribute)
                return GALVELIA.Serializer.CIP4XmlFileConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4XmlFileConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4FileConnectionAttribute)
                return GALVELIA.Serializer.CIP4FileConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4FileConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4DictionaryConnectionAttribute)
                return GALVELIA.Serializer.CIP4DictionaryConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4DictionaryConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4CassandraConnectionAttribute)
                return GALVELIA.Serializer.CIP4CassandraConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4CassandraConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MongoDBConnectionAttribute)
                return GALVELIA.Serializer.CIP4MongoDBConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MongoDBConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MigratorConnectionAttribute)
                return GALVELIA.Serializer.CIP4MigratorConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MigratorConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)
                return GALVELIA.Serializer.CIP4MultiThreadConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MassTransitConnectionAttribute)
                return GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MassTransitConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4SliceConnectionAttribute)
                return GALVELIA.Serializer.CIP4SliceConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4SliceConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)
                return GALVELIA.Serializer.CIP4GenericSliceConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)
                return GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)value, StreamSeeds, serializerWrapper);

            else if (value is GALVELIA.Simple.CIP4TemplateConnectionAttribute)
                return GALVELIA.Serializer.CIP4TemplateConnectionAttribute_Serializer.SerializeItem((GALVELIA.Simple.CIP4TemplateConnectionAttribute)value, StreamSeeds, serializerWrapper);


            // Constructing from the ticks of DateTime.Now gives a value with unspecified Kind. How
            // it is written then depends on the serialization mode set in Globals.
            DateTime modifiedDate = new DateTime(DateTime.Now.Ticks);
            BsonDocument doc = new BsonDocument();
            // The element name doubles as the starting property path for Serialize. It must match
            // the name DeSerialize looks for, or stored base instances would read back as null.
            string propertyPath = "CIP4ConnectionAttribute";
            doc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
            // The timestamp is stored as an XML date string, not a BSON date, using the shared
            // mode from Globals.
            doc.Add("ModifiedDate", XmlConvert.ToString(modifiedDate, GALVELIA.Common.Globals.DateTimeSerializationMode));

            return doc;
        }

        /// <summary>
        /// Produces the nested form used when a connection attribute is the value of another
        /// object's property. Unlike SerializeItem, it adds no ModifiedDate and carries the
        /// caller's property path forward.
        /// </summary>
        public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4ConnectionAttribute value, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath, ISerializerType serializerWrapper)
        {


            // Each subtype branch gets the unchanged propertyPath. The base case below appends its
            // own segment itself.
            if (value is GALVELIA.Simple.CIP4SqlConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4SqlConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4SqlConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MySqlConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MySqlConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MySqlConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MossoConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MossoConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MossoConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4S3ConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4S3ConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4S3ConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4XmlFileConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4XmlFileConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4XmlFileConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4FileConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4FileConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4FileConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4DictionaryConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4DictionaryConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4DictionaryConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4CassandraConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4CassandraConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4CassandraConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MongoDBConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MongoDBConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MongoDBConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MigratorConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MigratorConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MigratorConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MultiThreadConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MassTransitConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MassTransitConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4SliceConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4SliceConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4SliceConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }

            if (value is GALVELIA.Simple.CIP4TemplateConnectionAttribute)
            {
                var item = (GALVELIA.Simple.CIP4TemplateConnectionAttribute)value;
                return GALVELIA.Serializer.CIP4TemplateConnectionAttribute_Serializer.SerializeValue(item, StreamSeeds, propertyPath, serializerWrapper);
            }


            // The base-case result is a document with a single "CIP4ConnectionAttribute" element.
            // That matches the shape DeSerialize expects for a plain base instance.
            var doc = new BsonDocument();
            string docPropertyPath = "CIP4ConnectionAttribute";
            // The path is always joined with a dot, so a null or empty propertyPath yields
            // ".CIP4ConnectionAttribute". This path only labels nested values; the stored element
            // name stays the same.
            doc.Add(docPropertyPath, Serialize((GALVELIA.Simple.CIP4ConnectionAttribute)value, StreamSeeds, propertyPath + "." + docPropertyPath, serializerWrapper));

            return doc;
        }

        /// <summary>
        /// Writes only the two base properties, as enum names, into a new document. A value equal
        /// to the enum's default, or to Uninitialized, is left out rather than written.
        /// </summary>
        internal static BsonDocument Serialize(GALVELIA.Simple.CIP4ConnectionAttribute value, Dictionary<String, KeyValuePair<PropertyInfo, Object>> StreamSeeds, String propertyPath, ISerializerType serializerWrapper)
        {
            BsonDocument doc = new BsonDocument();

            // Only non-default ProviderKind values are stored. When the element is missing, the
            // reader cannot tell whether it was the default or simply absent.
            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                doc.Add("ProviderKind", ((ProviderTypesEnum)value.ProviderKind).ToString());
            }

            // SerializerKind is compared with the named Uninitialized member rather than with
            // default, so whichever member has the underlying value zero is still written unless
            // it is Uninitialized.
            if (value.SerializerKind != SerializerKindEnum.Uninitialized)
            {
                doc.Add("SerializerKind", ((SerializerKindEnum)value.SerializerKind).ToString());
            }

            return doc;
        }
        /// <summary>
        /// Compares connection attributes by their serialized JSON instead of by reference. Two
        /// objects are equal exactly when SerializeValue produces the same text for both, including
        /// which subtype serializer handled each one.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4ConnectionAttribute>
        {
            public bool Equals(GALVELIA.Simple.CIP4ConnectionAttribute x, GALVELIA.Simple.CIP4ConnectionAttribute y)
            {
                // StreamSeeds, path and wrapper are all passed as null. Equality therefore rests
                // only on what the serializers write without that context, and a differing
                // ProviderKind or SerializerKind makes the JSON differ.
                return (CIP4ConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == CIP4ConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson());
            }

            public int GetHashCode(GALVELIA.Simple.CIP4ConnectionAttribute obj)
            {
                // The hash is taken from the same JSON text that Equals compares. Equal objects
                // therefore always get equal hash codes, as dictionary and set lookups require.
                return CIP4ConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }
        }
    }
}
