using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using GALVELIA.Item;
using GALVELIA.Common;
using GALVELIA.Serializer;
using MongoDB.Bson;
using System.Dynamic;
using System.Xml;
using System.Reflection;
using GALVELIA.Simple;


namespace GALVELIA.Serializer
{
	/// <summary>
	/// CIP4CassandraConnectionAttribute_Serializer for CIP4CassandraConnectionAttribute c
	/// </summary>
    public class CIP4CassandraConnectionAttribute_Serializer : GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Shared by every caller and created on first use by GetKeys.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;

		/// <summary>
		/// An enumeration of key attributes and precendence for CIP4CassandraConnectionAttribute
		/// </summary>
		/// <returns>A collection of sort precedence and keys</returns>
		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			// The list is created empty and nothing here ever adds to it, so this type has no key
			// attributes.
			if (_Keys == null) { _Keys = new List<KeyValuePair<string, int>>(); }
			return _Keys;
		}
		
		/// <summary>
		/// Get a value from a property path
		/// </summary>
		/// <param name="path">An enumerable of the path to this property from the root</param>
		/// <param name="index">The current path location</param>
		/// <param name="item">The item to start from</param>
		/// <returns>name</returns>
		public static object GetValueForPath(string[] path, int index, CIP4CassandraConnectionAttribute item)
		{
			// A null item gives null for any path, so a lookup through a missing connection
			// setting yields null instead of throwing.
			if (item == null) return null;

			// Only the segment at index is read, and index must lie within path. The value
			// returned here is a leaf, so deeper segments are never followed.
			var name = path[index];
			switch (name)
			{
				case "ColumnFamily":
				{
					return item.ColumnFamily;
				}
				case "Keyspace":
				{
					return item.Keyspace;
				}
				case "ProviderKind":
				{
					return item.ProviderKind;
				}
				case "SerializerKind":
				{
					return item.SerializerKind;
				}
				// TypeId can be named in a path but not evaluated, so any expression that reaches
				// it throws instead of returning a value.
				case "TypeId":
				{
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
				}
			}

			// Names not listed above, and names in a different case, fall through to null. An
			// unknown path looks the same as a property that holds null.
			return null;
		}

        /// <summary>
        /// Gets the external ID for the given type.
        /// </summary>
        /// <param name="propDoc">The property doc.</param>
        /// <returns>ExternalIDType.</returns>
        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {
            // No parts are passed, which matches the empty GetKeys list. Every document of this
            // type gets the ID built from an empty part list.
            var values = new List<object> { };
            return ExternalIDType.ExternalIDFromParts(values);
        }

        /// <summary>
        /// Gets the external ID for the object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>ExternalIDType.</returns>
        public static ExternalIDType GetExternalIDForObject(CIP4CassandraConnectionAttribute value)
        {
            // No fields of value are read, so every object gets the same ID as GetExternalID.
            var values = new List<object> { };
            return ExternalIDType.ExternalIDFromParts(values);
        }

		/// <summary>
		/// De-serialize an item and return a reference
		/// </summary>
		/// <param name="versionTimestamp">The time stamp of the version desired</param>
		/// <param name="docDataObject">The data bson document</param>
		/// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="propertyPath">The current property path</param>
		/// <returns>CIP4CassandraConnectionAttribute</returns>
		public static CIP4CassandraConnectionAttribute DeSerialize(DateTime versionTimestamp, 
		                                                 object docDataObject, 
		                                                 Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                                 string propertyPath)
		{
			// Passing null as the default means an empty or missing document comes back as null.
			return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
		}
		
		/// <summary>
		/// De-serialize an item and return a reference
		/// </summary>
		/// <param name="versionTimestamp">The time stamp of the version desired</param>
		/// <param name="docDataObject">The data bson document</param>
		/// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="propertyPath">The current property path</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>CIP4CassandraConnectionAttribute</returns>
		public static CIP4CassandraConnectionAttribute DeSerialize(DateTime versionTimestamp, 
		                                                 object docDataObject, 
		                                                 Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                                 string propertyPath, 
		                                                 CIP4CassandraConnectionAttribute defaultValue)
		{
			var doc = GetDocumentData(docDataObject, typeof(CIP4CassandraConnectionAttribute)); 
			// A null or empty document gives defaultValue. A non-empty document without the type's
			// wrapper element gives null instead, whatever the default.
			if (doc == null || doc.ElementCount == 0) return defaultValue;
			if (!doc.Any(kvp => kvp.Name == "CIP4CassandraConnectionAttribute")) return null;
			// Only the first element with the wrapper name is used. Its value must be a document,
			// or AsBsonDocument throws.
			var data = doc.First(kvp => kvp.Name == "CIP4CassandraConnectionAttribute").Value.AsBsonDocument;
			
			// Extends the path with a dot only when one already exists. For example, "Parent"
			// becomes "Parent.CIP4CassandraConnectionAttribute", and an empty path becomes
			// "CIP4CassandraConnectionAttribute".
			propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4CassandraConnectionAttribute";
			CIP4CassandraConnectionAttribute item = SetProperties(versionTimestamp, doc, data, StreamSeeds, propertyPath);
			return item;
		}
		
		/// <summary>
		/// De-serialize an item and return a reference
		/// </summary>
	    /// <param name="versionTimestamp">The time stamp of the version desired</param>
	    /// <param name="docData">The data bson document</param>
	    /// <param name="propDoc">The property doc.</param>
	    /// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="propertyPath">The current property path</param>
		/// <returns>CIP4CassandraConnectionAttribute</returns>
		public static CIP4CassandraConnectionAttribute SetProperties(DateTime versionTimestamp, 
													 BsonDocument docData, 
													 BsonDocument propDoc, 
		                                             Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                             string propertyPath)
		{
			// Only Keyspace and ColumnFamily are read back. ProviderKind and SerializerKind, which
			// Serialize writes, keep whatever value the new instance starts with.
			var item = new CIP4CassandraConnectionAttribute();
								// The fallback passed to StringValue is the new instance's own
								// value, so a missing field leaves that initial value in place.
								item.Keyspace = StringValue(GetValueFromDoc("Keyspace", propDoc), item.Keyspace);
								item.ColumnFamily = StringValue(GetValueFromDoc("ColumnFamily", propDoc), item.ColumnFamily);
			return item;
		}
		
		/// <summary>
		/// Returns a version from the object tree, if versionTimeStamp == 0, then return the current version
		/// </summary>
		/// <param name="versionTimestamp">The time stamp of the version desired</param>
		/// <param name="previousVersion">The version of the item object that was previously found, could be the seed version of the item</param>
		/// <returns>CIP4CassandraConnectionAttribute</returns>
		public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, 
		                                                    CIP4CassandraConnectionAttribute previousVersion)
		{
			// This overload has no stored values to apply, so the version found earlier is
			// returned unchanged whatever versionTimestamp is.
			return previousVersion;
		}
		
		/// <summary>
		/// Returns a version from the object tree, if versionTimeStamp == 0, then return the current version
		/// </summary>
		/// <param name="versionTimestamp">The time stamp of the version desired</param>
		/// <param name="previousVersion">The version of the item object that was previously found, could be the seed version of the item</param>
		/// <param name="values">A dictionary of values.</param>
		/// <returns>CIP4CassandraConnectionAttribute</returns>
		public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, 
		                                                    CIP4CassandraConnectionAttribute previousVersion, 
		                                                    Dictionary<string, object> Values)
		{
			// Builds a new instance, so previousVersion is never modified.
			var item = new CIP4CassandraConnectionAttribute();
			// A key present in Values wins, even when its value converts to the fallback. An
			// absent key copies from previousVersion, which must then be non-null. ProviderKind
			// and SerializerKind are not carried over from either source.
			if (Values.ContainsKey("Keyspace")) item.Keyspace = StringValue(Values["Keyspace"], item.Keyspace); else item.Keyspace = previousVersion.Keyspace;
			if (Values.ContainsKey("ColumnFamily")) item.ColumnFamily = StringValue(Values["ColumnFamily"], item.ColumnFamily); else item.ColumnFamily = previousVersion.ColumnFamily;
			return item;
		}

		internal static List<CIP4CassandraConnectionAttribute> DeSerializeList(DateTime versionTimestamp, 
													  object values, 
		                                              Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                              string propertyPath, List<CIP4CassandraConnectionAttribute> defaultValue)
		{
			// Null gives defaultValue, while an empty array gives a new empty list.
			if (values == null) return defaultValue;
			var list = new List<CIP4CassandraConnectionAttribute>();
			var index = 0;
			// Each element must be a BsonDocument, or the cast throws. Paths are numbered in array
			// order, for example "Items[0]" and "Items[1]".
			foreach (var value in (BsonArray)values) list.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, propertyPath + "[" + (index++) + "]")); 
			return list;
		}
		
		/// <summary>
		/// Rebuilds a dictionary from a BSON document whose element names are the keys.
		/// getDictionary supplies the empty container and getKey converts each name.
		/// </summary>
		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, 
															object values, 
															SerializerBaseType.GetDictionaryDelegate getDictionary, 
															SerializerBaseType.GetKeyDelegate getKey, 
		                                                    Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                                    string propertyPath, 
		                                                    IDictionary defaultValue)
		{
			if (values == null) return defaultValue;
			var dictionary = getDictionary();
			// Entries are added with Add, so if getKey maps two names to the same key, the
			// dictionary's Add rule for duplicates applies. Every value must be a document.
			foreach (var key in ((BsonDocument)values).Names) dictionary.Add(getKey(key), DeSerialize(versionTimestamp, ((BsonDocument)values)[key].AsBsonDocument, StreamSeeds, propertyPath + "[" + key + "]")); 
			return dictionary;
		}
		
		/// <summary>
		/// Makes the GALVELIA reference.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>GALVELIA.Simple.CIP4ReferenceType&lt;GALVELIA.Simple.CIP4CassandraConnectionAttribute&gt;.</returns>
		public static CIP4ReferenceType<CIP4CassandraConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4CassandraConnectionAttribute> defaultValue)
		{
			// value must be a BsonDocument, or the cast throws.
			var idPair = GetExternalIdFromReferenceDoc((BsonDocument)value);
			// A null or empty ID gives defaultValue, so no reference is ever built with an empty
			// target.
			if (!string.IsNullOrEmpty(idPair))
			{
				var reference = new CIP4ReferenceType<CIP4CassandraConnectionAttribute>();
				reference.TargetExternalID = idPair;
				return reference;
			}
			return defaultValue;
		}

		internal static List<CIP4ReferenceType<CIP4CassandraConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			var list = new List<CIP4ReferenceType<CIP4CassandraConnectionAttribute>>();
			// Unlike DeSerializeList, a null array gives an empty list and not a caller default.
			if (doc == null) return list;
			foreach(var value in doc)
			{
				// Every element must be a document containing TargetExternalID. The ID is taken
				// from that value's ToString.
				var reference = Activator.CreateInstance(typeof(CIP4ReferenceType<CIP4CassandraConnectionAttribute>));
				((CIP4ReferenceType<CIP4CassandraConnectionAttribute>)reference).TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
				list.Add((CIP4ReferenceType<CIP4CassandraConnectionAttribute>)reference);
			}
			return list;
		}
		
		/// <summary>
		/// Serialize an item
		/// </summary>
		/// <param name="value">The item to serialize</param>
		/// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="serializerWrapper">The wrapper.</param>
		/// <returns>BsonDocument.</returns>
		public static BsonDocument SerializeItem(CIP4CassandraConnectionAttribute value, 
		                                         Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds,
		                                         ISerializerType serializerWrapper)
		{
			// Rebuilding from Ticks keeps the local clock time but sets the kind to Unspecified,
			// so Globals.DateTimeSerializationMode alone decides how ModifiedDate is written.
			var now = new DateTime(DateTime.Now.Ticks);
			var document = new BsonDocument();
			var propertyPath = "CIP4CassandraConnectionAttribute";
			// The settings are nested under the type name, which is the same wrapper element
			// DeSerialize looks for.
			document.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
			document.Add("ModifiedDate", XmlConvert.ToString(now, Globals.DateTimeSerializationMode));
			return document;
		}

		/// <summary>
		/// Serialize an item value
		/// </summary>
		/// <param name="value">The item to serialize</param>
		/// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="propertyPath">The current property path</param>
        /// <param name="serializerWrapper">The serializer wrapper.</param>
		/// <returns>BsonDocument</returns>
		public static BsonDocument SerializeValue(CIP4CassandraConnectionAttribute value, 
		                                          Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                          string propertyPath,
		                                          ISerializerType serializerWrapper)
		{
			var document = new BsonDocument();
			// Serialize does not read the path, so a null propertyPath, which gives
			// ".CIP4CassandraConnectionAttribute", has no effect on the output.
			var itemPath = propertyPath + "." + "CIP4CassandraConnectionAttribute";
			document.Add("CIP4CassandraConnectionAttribute", Serialize(value, StreamSeeds, itemPath, serializerWrapper));
			return document;
		}
		
		/// <summary>
		/// Serialize a reference to a BSON object
		/// </summary>
		/// <param name="value">The reference to serialize.</param>
		/// <param name="StreamSeeds">Cached seeded data from any stream, may be null</param>
		/// <param name="propertyPath">The current property path</param>
		/// <param name="serializerWrapper">The wrapper.</param>
		/// <returns>BsonDocument.</returns>
		internal static BsonDocument Serialize(CIP4CassandraConnectionAttribute value, 
		                                          	Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                            string propertyPath,
		                                            ISerializerType serializerWrapper)
		{
            // value must be non-null. Null strings and Unknown enum values are left out, so on
            // read they look the same as fields that were never set.
            var document = new BsonDocument();
			// Elements are always added in this fixed order. Because of that, equal settings
			// always produce identical JSON, which the EqualityComparer depends on.
			if (value.ColumnFamily != null) { document.Add("ColumnFamily", (value.ColumnFamily));}
			if (value.Keyspace != null) { document.Add("Keyspace", (value.Keyspace));}
			// Enums are stored by name, so renaming an enum member changes the stored text.
			if (value.ProviderKind != default(ProviderTypesEnum)) { document.Add("ProviderKind", value.ProviderKind.ToString());}
			if (value.SerializerKind != SerializerKindEnum.Unknown) { document.Add("SerializerKind", value.SerializerKind.ToString());}
			return document;
		}

		
		#region IEqualityComparer<CIP4CassandraConnectionAttribute> Members
		/// <summary>
		/// The EqualityComparer
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4CassandraConnectionAttribute>
		{
			/// <summary>
			/// Tests equality between two references
			/// </summary>
			/// <param name="x">document object 1</param>
			/// <param name="y">document object 2</param>
			/// <returns>bool, true to indicate equal documents</returns>
			public bool Equals(CIP4CassandraConnectionAttribute x, CIP4CassandraConnectionAttribute y)
			{
				// A null string and an absent one serialize alike, so they compare equal here.
				return SerializeValue(x, null, null,null).ToJson() == SerializeValue(y, null, null,null).ToJson();
			}
		
			/// <summary>
			/// Gets the hash of a document object
			/// </summary>
			/// <param name="obj">document object</param>
			/// <returns>int, hash code</returns>
			public int GetHashCode(CIP4CassandraConnectionAttribute obj)
			{
				// Uses the same JSON as Equals, so objects that are equal always get the same
				// hash.
				return SerializeValue(obj, null, null,null).ToJson().GetHashCode();
			}
		}
		#endregion
    }
}
