/*
 * Converts CIP4MassTransitConnectionAttribute values to and from BSON documents in which the value
 * sits under one element named CIP4MassTransitConnectionAttribute, with helpers for lists,
 * dictionaries, references, version merging and lookup by property name. Writing runs
 * SerializeItem or SerializeValue into Serialize, which emits only fields that differ from their
 * defaults. Reading runs DeSerialize into SetProperties, and DeSerializeList and
 * DeSerializeDictionary call DeSerialize once per element. The nested EqualityComparer reuses
 * SerializeValue, so two values match exactly when their JSON text matches. The only static state
 * is the lazily created key list.
 */
using System;
using MongoDB.Bson;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.Xml;

using GALVELIA.Simple;
using GALVELIA.Common;



namespace GALVELIA.Serializer
{
    public class CIP4MassTransitConnectionAttribute_Serializer : GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType

	    
	
	   {

		        /// <summary>
		        /// Shared by every caller through GetKeys; nothing in this class adds entries to
		        /// it.
		        /// </summary>
		        private static List<KeyValuePair<string, int>> _Keys;
		        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		        {
		            // Created on first call, so every later call returns the same list instance.
		            if (_Keys == null)
		            {
		                _Keys = new List<KeyValuePair<string, int>>();
		            }
		            return _Keys;
		        }
		    /// <summary>
		    /// Resolves the single segment path[index] to a property value; a null item or an
		    /// unknown name gives null rather than an error.
		    /// </summary>
		    public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4MassTransitConnectionAttribute item)
		    {
		   		if (item == null) return null;

		        switch (path[index])
		        {
		            
		            case "BusId":
		                return item.BusId;


		            case "ProviderKind":
		                // ProviderKind and SerializerKind are read through the
		                // CIP4ConnectionAttribute view of the item.
		                return ((GALVELIA.Simple.CIP4ConnectionAttribute)item).ProviderKind;


		            case "SerializerKind":
		                return ((GALVELIA.Simple.CIP4ConnectionAttribute)item).SerializerKind;


		            case "TimeOutInMilliSecs":
		                return item.TimeOutInMilliSecs;


		            case "TypeId":
		                // TypeId is recognised but cannot be evaluated, so an expression naming it
		                // fails instead of quietly yielding null.
		                throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId" );


		            }
		        return null;
		    }
		    
		    public static Common.ExternalIDType GetExternalID(BsonDocument propDoc) {
		        // The parts list stays empty, so neither propDoc nor value feeds into the
		        // resulting ID.
		        var values = new List<object>();
		        
		        return ExternalIDType.ExternalIDFromParts(values);
		    }
		    
		    public static Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.CIP4MassTransitConnectionAttribute value) {
		        var values = new List<object>();
		        
		        return ExternalIDType.ExternalIDFromParts(values);
		    }
		    
			    
				public static GALVELIA.Simple.CIP4MassTransitConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
				{
			        return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
			    }
			    
				public static GALVELIA.Simple.CIP4MassTransitConnectionAttribute DeSerialize(DateTime versionTimestamp, Object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4MassTransitConnectionAttribute defaultValue)
			    {
			        // If the extracted data is null or has no elements, defaultValue is returned;
			        // if it has elements but none named CIP4MassTransitConnectionAttribute, null
			        // is returned instead.
			        var docData = (BsonDocument)SerializerBaseType.GetDocumentData(docDataObject, typeof(GALVELIA.Simple.CIP4MassTransitConnectionAttribute));
			        if (docData == null || docData.ElementCount == 0) return defaultValue;
			        if (!docData.Any(kvp => kvp.Name == "CIP4MassTransitConnectionAttribute")) return null;
			        
			        // The first matching element must hold a BsonDocument, otherwise the cast
			        // throws.
			        var propDoc = (BsonDocument)docData.First(kvp => kvp.Name == "CIP4MassTransitConnectionAttribute").Value;
			        
			        // Extends the path for nested values, e.g. "" gives
			        // "CIP4MassTransitConnectionAttribute" and "Cfg" gives
			        // "Cfg.CIP4MassTransitConnectionAttribute".
			        propertyPath += (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "CIP4MassTransitConnectionAttribute";
			        
			        var item = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
			        return item;
			    }

			    public static GALVELIA.Simple.CIP4MassTransitConnectionAttribute SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
				{
			        // Only TimeOutInMilliSecs and BusId are read from propDoc; every other
			        // property keeps the value the constructor gives it.
			        var item = new GALVELIA.Simple.CIP4MassTransitConnectionAttribute();

			        // Each reader receives the freshly constructed field value as its fallback
			        // argument.
			        item.TimeOutInMilliSecs = Int32Value( GetValueFromDoc("TimeOutInMilliSecs", propDoc), item.TimeOutInMilliSecs);
		            item.BusId = StringValue( GetValueFromDoc("BusId", propDoc), item.BusId);

			        return item;
			    }

			    
				/// <summary>
				/// Returns previousVersion unchanged; versionTimestamp is not consulted.
				/// </summary>
				public static GALVELIA.Simple.CIP4MassTransitConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MassTransitConnectionAttribute previousVersion)
				{
			        return previousVersion;
			    }
			    
				/// <summary>
				/// Builds a new item field by field, taking the value from Values when its key is
				/// present and copying it from previousVersion otherwise. For example, Values
				/// {"BusId":"b"} gives BusId "b" and the previous timeout. Values must not be null,
				/// and previousVersion must not be null unless both keys are present.
				/// </summary>
				public static GALVELIA.Simple.CIP4MassTransitConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4MassTransitConnectionAttribute previousVersion, Dictionary<string, object> Values)
				{
			        var item = new GALVELIA.Simple.CIP4MassTransitConnectionAttribute();

			        if (Values.ContainsKey("TimeOutInMilliSecs")) item.TimeOutInMilliSecs = Int32Value(Values["TimeOutInMilliSecs"], item.TimeOutInMilliSecs); else item.TimeOutInMilliSecs = previousVersion.TimeOutInMilliSecs;
		            if (Values.ContainsKey("BusId")) item.BusId = StringValue(Values["BusId"], item.BusId); else item.BusId = previousVersion.BusId;

			        return item;
			    }
			    
			    
			    internal static List<GALVELIA.Simple.CIP4MassTransitConnectionAttribute> DeSerializeList(DateTime versionTimestamp, Object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4MassTransitConnectionAttribute> defaultValue)
				{
			        // A null input returns defaultValue, while an empty BsonArray returns an empty
			        // list.
			        if (values == null) return defaultValue;
			        var items = new List<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>();
			        var propDoc = (BsonArray)values;
			        var count = 0;
			        foreach (var val in propDoc)
			            items.Add(DeSerialize(versionTimestamp, (BsonDocument)val, StreamSeeds, propertyPath + "[" + (count++) + "]"));
			        return items;
			    }

			    public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, Object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
				{
			        if (values == null) return defaultValue;
			        // The caller supplies both the dictionary instance and the mapping from BSON
			        // element names to keys.
			        var items =  getDictionary();
			         var propDoc = (BsonDocument)values;
					foreach (var val in propDoc.Names)
			            items.Add(getKey(val), DeSerialize(versionTimestamp, (BsonDocument)propDoc[val], StreamSeeds, propertyPath + "[" + val + "]"));
			        return items;
			    }
			    
			    public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute> MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute> defaultValue) 
			    {
			        // value must be a BsonDocument; a null or empty external ID makes the method
			        // return defaultValue instead of a reference.
			        var externalIDStr = GetExternalIdFromReferenceDoc((BsonDocument)value);
			        if (!string.IsNullOrEmpty(externalIDStr)) {
			            var reference = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>();
			            reference.TargetExternalID = externalIDStr;
			            return reference;
			        }
			        else return defaultValue;
			    }

			    internal static List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>> DeSerializeReferenceList(BsonArray doc)
				{
			        var items = new List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>>();
			        
			            // A null array gives an empty list, not null.
			            if (doc == null) return items;
			            foreach (var val in doc)
			            {
			                var item = Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>));
			                ((GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>)item).TargetExternalID = ((BsonDocument)val)["TargetExternalID"].ToString();
			                items.Add((GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>)item);
			            }
			            
			        return items;
			    }
			    

			    public static BsonDocument SerializeItem(GALVELIA.Simple.CIP4MassTransitConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
			    {
			        // Rebuilding from ticks gives a DateTime whose Kind is Unspecified, which
			        // shapes how the configured serialization mode formats ModifiedDate.
			        var versionTimestamp = new DateTime(DateTime.Now.Ticks);
			        var docData = new BsonDocument();
			        
						var memberKey = "CIP4MassTransitConnectionAttribute";
						// The path passed here is just the member key, with no caller prefix.
						docData.Add(memberKey, Serialize(value, StreamSeeds, memberKey, serializerWrapper));
		           
			        // ModifiedDate changes on every call, which is why the equality comparer uses
			        // SerializeValue rather than this method.
			        docData.Add("ModifiedDate", XmlConvert.ToString(versionTimestamp, GALVELIA.Common.Globals.DateTimeSerializationMode));
			        return docData;
			    }

				public static BsonDocument SerializeValue(GALVELIA.Simple.CIP4MassTransitConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
				{
		            var docData = new BsonDocument();
					var memberKey = "CIP4MassTransitConnectionAttribute";
					// A null propertyPath concatenates as empty, producing
					// ".CIP4MassTransitConnectionAttribute".
					docData.Add(memberKey, Serialize(value, StreamSeeds, propertyPath + "." + memberKey, serializerWrapper));
			        return docData;
			    }

			    /// <summary>
			    /// Writes a field only when it differs from its default, so null BusId, zero enums
			    /// and a zero timeout are omitted; for example BusId "bus1" with timeout 0 yields
			    /// {"BusId":"bus1"}. value must not be null. StreamSeeds, propertyPath and
			    /// serializerWrapper are not used.
			    /// </summary>
			    internal static BsonDocument Serialize(GALVELIA.Simple.CIP4MassTransitConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
				{
					var doc = new BsonDocument();

		            if (value.BusId != null) {
		                doc.Add("BusId", (BsonValue)value.BusId);
		            }
		            if (value.ProviderKind != (GALVELIA.Simple.ProviderTypesEnum)0) {
		                // Enums are stored by name through Enum.ToString rather than by number.
		                doc.Add("ProviderKind", ((Enum)((GALVELIA.Simple.CIP4ConnectionAttribute)value).ProviderKind).ToString());
		            }
		            if (value.SerializerKind != (GALVELIA.Common.SerializerKindEnum)0) {
		                doc.Add("SerializerKind", ((Enum)((GALVELIA.Simple.CIP4ConnectionAttribute)value).SerializerKind).ToString());
		            }
		            if (value.TimeOutInMilliSecs != 0) {
		                doc.Add("TimeOutInMilliSecs", (BsonValue)value.TimeOutInMilliSecs);
		            }

			        return doc;
			    }

			
			/// <summary>
			/// Compares by serialized form, so both arguments must be non-null, and the element
			/// order fixed in Serialize keeps the JSON deterministic.
			/// </summary>
			public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4MassTransitConnectionAttribute>
			{
			    public bool Equals(GALVELIA.Simple.CIP4MassTransitConnectionAttribute x, GALVELIA.Simple.CIP4MassTransitConnectionAttribute y)
			    {
			        
			        return GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.SerializeValue(x, null, null, null).ToJson() == GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.SerializeValue(y, null, null, null).ToJson();
				}

			    public int GetHashCode(GALVELIA.Simple.CIP4MassTransitConnectionAttribute obj)
			    {
			        
					// The hash is taken from the same JSON string that Equals compares, so equal
					// items always hash alike.
					return GALVELIA.Serializer.CIP4MassTransitConnectionAttribute_Serializer.SerializeValue(obj, null, null, null).ToJson().GetHashCode();
			    }
			}
        }
		
}
