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
	/// CIP4MongoDBConnectionAttribute_Serializer for CIP4MongoDBConnectionAttribute c
	/// </summary>
    public class CIP4MongoDBConnectionAttribute_Serializer : GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Shared by every caller and created on first use by GetKeys.
		/// </summary>
		private static List<KeyValuePair<string, int>> _Keys;

		/// <summary>
		/// An enumeration of key attributes and precendence for CIP4MongoDBConnectionAttribute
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
		public static object GetValueForPath(string[] path, int index, CIP4MongoDBConnectionAttribute item)
		{
			// A null item gives null for any path, so a lookup through a missing connection
			// setting yields null instead of throwing.
			if (item == null) return null;

			// Only the segment at index is read, and index must lie within path. The value
			// returned here is a leaf, so deeper segments are never followed.
			var name = path[index];
			switch (name)
			{
				case "Database":
				{
					return item.Database;
				}
				case "Port":
				{
					// Port is returned boxed as an int.
					return item.Port;
				}
				case "ProviderKind":
				{
					return item.ProviderKind;
				}
				case "SerializerKind":
				{
					return item.SerializerKind;
				}
				case "Server":
				{
					return item.Server;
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
        public static ExternalIDType GetExternalIDForObject(CIP4MongoDBConnectionAttribute value)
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
		/// <returns>CIP4MongoDBConnectionAttribute</returns>
		public static CIP4MongoDBConnectionAttribute DeSerialize(DateTime versionTimestamp, 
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
		/// <returns>CIP4MongoDBConnectionAttribute</returns>
		public static CIP4MongoDBConnectionAttribute DeSerialize(DateTime versionTimestamp, 
		                                                 object docDataObject, 
		                                                 Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                                 string propertyPath, 
		                                                 CIP4MongoDBConnectionAttribute defaultValue)
		{
			var doc = GetDocumentData(docDataObject, typeof(CIP4MongoDBConnectionAttribute)); 
			// A null or empty document gives defaultValue. A non-empty document without the type's
			// wrapper element gives null instead, whatever the default.
			if (doc == null || doc.ElementCount == 0) return defaultValue;
			if (!doc.Any(kvp => kvp.Name == "CIP4MongoDBConnectionAttribute")) return null;
			// Only the first element with the wrapper name is used. Its value must be a document,
			// or AsBsonDocument throws.
			var data = doc.First(kvp => kvp.Name == "CIP4MongoDBConnectionAttribute").Value.AsBsonDocument;
			
			// Extends the path with a dot only when one already exists. For example, "Parent"
			// becomes "Parent.CIP4MongoDBConnectionAttribute", and an empty path becomes
			// "CIP4MongoDBConnectionAttribute".
			propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MongoDBConnectionAttribute";
			CIP4MongoDBConnectionAttribute item = SetProperties(versionTimestamp, doc, data, StreamSeeds, propertyPath);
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
		/// <returns>CIP4MongoDBConnectionAttribute</returns>
		public static CIP4MongoDBConnectionAttribute SetProperties(DateTime versionTimestamp, 
													 BsonDocument docData, 
													 BsonDocument propDoc, 
		                                             Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                             string propertyPath)
		{
			// Only Server, Port and Database are read back. ProviderKind and SerializerKind, which
			// Serialize writes, keep whatever value the new instance starts with.
			var item = new CIP4MongoDBConnectionAttribute();
								item.Server = StringValue(GetValueFromDoc("Server", propDoc), item.Server);
								// Serialize leaves Port out when it is 0, so a missing Port keeps
								// the instance's initial value.
								item.Port = Int32Value(GetValueFromDoc("Port", propDoc), item.Port);
								item.Database = StringValue(GetValueFromDoc("Database", propDoc), item.Database);
			return item;
		}
		
		/// <summary>
		/// Returns a version from the object tree, if versionTimeStamp == 0, then return the current version
		/// </summary>
		/// <param name="versionTimestamp">The time stamp of the version desired</param>
		/// <param name="previousVersion">The version of the item object that was previously found, could be the seed version of the item</param>
		/// <returns>CIP4MongoDBConnectionAttribute</returns>
		public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, 
		                                                    CIP4MongoDBConnectionAttribute previousVersion)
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
		/// <returns>CIP4MongoDBConnectionAttribute</returns>
		public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, 
		                                                    CIP4MongoDBConnectionAttribute previousVersion, 
		                                                    Dictionary<string, object> Values)
		{
			// Builds a new instance, so previousVersion is never modified.
			var item = new CIP4MongoDBConnectionAttribute();
			// A key present in Values wins, even when its value converts to the fallback. An
			// absent key copies from previousVersion, which must then be non-null. ProviderKind
			// and SerializerKind are not carried over from either source.
			if (Values.ContainsKey("Server")) item.Server = StringValue(Values["Server"], item.Server); else item.Server = previousVersion.Server;
			if (Values.ContainsKey("Port")) item.Port = Int32Value(Values["Port"], item.Port); else item.Port = previousVersion.Port;
			if (Values.ContainsKey("Database")) item.Database = StringValue(Values["Database"], item.Database); else item.Database = previousVersion.Database;
			return item;
		}

		internal static List<CIP4MongoDBConnectionAttribute> DeSerializeList(DateTime versionTimestamp, 
													  object values, 
		                                              Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                              string propertyPath, List<CIP4MongoDBConnectionAttribute> defaultValue)
		{
			// Null gives defaultValue, while an empty array gives a new empty list.
			if (values == null) return defaultValue;
			var list = new List<CIP4MongoDBConnectionAttribute>();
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
		/// <returns>GALVELIA.Simple.CIP4ReferenceType&lt;GALVELIA.Simple.CIP4MongoDBConnectionAttribute&gt;.</returns>
		public static CIP4ReferenceType<CIP4MongoDBConnectionAttribute> MakeCIP4Reference(object value, CIP4ReferenceType<CIP4MongoDBConnectionAttribute> defaultValue)
		{
			// value must be a BsonDocument, or the cast throws.
			var idPair = GetExternalIdFromReferenceDoc((BsonDocument)value);
			// A null or empty ID gives defaultValue, so no reference is ever built with an empty
			// target.
			if (!string.IsNullOrEmpty(idPair))
			{
				var reference = new CIP4ReferenceType<CIP4MongoDBConnectionAttribute>();
				reference.TargetExternalID = idPair;
				return reference;
			}
			return defaultValue;
		}

		internal static List<CIP4ReferenceType<CIP4MongoDBConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
		{
			var list = new List<CIP4ReferenceType<CIP4MongoDBConnectionAttribute>>();
			// Unlike DeSerializeList, a null array gives an empty list and not a caller default.
			if (doc == null) return list;
			foreach(var value in doc)
			{
				// Every element must be a document containing TargetExternalID. The ID is taken
				// from that value's ToString.
				var reference = Activator.CreateInstance(typeof(CIP4ReferenceType<CIP4MongoDBConnectionAttribute>));
				((CIP4ReferenceType<CIP4MongoDBConnectionAttribute>)reference).TargetExternalID = ((BsonDocument)value)["TargetExternalID"].ToString();
				list.Add((CIP4ReferenceType<CIP4MongoDBConnectionAttribute>)reference);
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
		public static BsonDocument SerializeItem(CIP4MongoDBConnectionAttribute value, 
		                                         Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds,
		                                         ISerializerType serializerWrapper)
		{
			// Rebuilding from Ticks keeps the local clock time but sets the kind to Unspecified,
			// so Globals.DateTimeSerializationMode alone decides how ModifiedDate is written.
			var now = new DateTime(DateTime.Now.Ticks);
			var document = new BsonDocument();
			var propertyPath = "CIP4MongoDBConnectionAttribute";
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
		public static BsonDocument SerializeValue(CIP4MongoDBConnectionAttribute value, 
		                                          Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                          string propertyPath,
		                                          ISerializerType serializerWrapper)
		{
			var document = new BsonDocument();
			// Serialize does not read the path, so a null propertyPath, which gives
			// ".CIP4MongoDBConnectionAttribute", has no effect on the output.
			var itemPath = propertyPath + "." + "CIP4MongoDBConnectionAttribute";
			document.Add("CIP4MongoDBConnectionAttribute", Serialize(value, StreamSeeds, itemPath, serializerWrapper));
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
		internal static BsonDocument Serialize(CIP4MongoDBConnectionAttribute value, 
		                                          	Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, 
		                                            string propertyPath,
		                                            ISerializerType serializerWrapper)
		{
            // value must be non-null. Null strings, a Port of 0 and Unknown enum values are left
            // out, so on read they look the same as fields that were never set.
            var document = new BsonDocument();
			// Elements are always added in alphabetical order. Because of that, equal settings
			// always produce identical JSON, which the EqualityComparer depends on.
			if (value.Database != null) { document.Add("Database", (value.Database));}
			if (value.Port != 0) { document.Add("Port", (value.Port));}
			// Enums are stored by name, so renaming an enum member changes the stored text.
			if (value.ProviderKind != default(ProviderTypesEnum)) { document.Add("ProviderKind", value.ProviderKind.ToString());}
			if (value.SerializerKind != SerializerKindEnum.Unknown) { document.Add("SerializerKind", value.SerializerKind.ToString());}
			if (value.Server != null) { document.Add("Server", (value.Server));}
			return document;
		}

		
		#region IEqualityComparer<CIP4MongoDBConnectionAttribute> Members
		/// <summary>
		/// The EqualityComparer
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4MongoDBConnectionAttribute>
		{
			/// <summary>
			/// Tests equality between two references
			/// </summary>
			/// <param name="x">document object 1</param>
			/// <param name="y">document object 2</param>
			/// <returns>bool, true to indicate equal documents</returns>
			public bool Equals(CIP4MongoDBConnectionAttribute x, CIP4MongoDBConnectionAttribute y)
			{
				// A Port of 0 and a null Server or Database are left out of the JSON, so they
				// compare equal to unset values.
				return SerializeValue(x, null, null,null).ToJson() == SerializeValue(y, null, null,null).ToJson();
			}
		
			/// <summary>
			/// Gets the hash of a document object
			/// </summary>
			/// <param name="obj">document object</param>
			/// <returns>int, hash code</returns>
			public int GetHashCode(CIP4MongoDBConnectionAttribute obj)
			{
				// Uses the same JSON as Equals, so objects that are equal always get the same
				// hash.
				return SerializeValue(obj, null, null,null).ToJson().GetHashCode();
			}
		}
		#endregion
    }
}
