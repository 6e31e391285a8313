/*
 * Converts Address values to and from MongoDB documents, and reads single properties by path. Each
 * value is stored as a one-key wrapper document: the key names the concrete type and the value
 * holds the fields. DeSerialize checks the first key to hand EUAddress and USAddress off to their
 * own serializers. GetValueForPath, SerializeItem and SerializeValue make the same handoff with an
 * is check on the object. Lists, dictionaries and references call DeSerialize for each element and
 * add an index or key to the property path.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;

using System.Reflection;
using MongoDB;

using GALVELIA.Common;
using GALVELIA.Simple;
using GALVELIA.Item;
using MiniSessionDemo;

namespace GALVELIA.Serializer
{
	public class Address_Serializer : SerializerBaseType
	{

        /// <summary>
        /// Built on the first call to GetKeys and then shared by all callers. For Address it stays
        /// empty, which matches the empty part lists used for external IDs below.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                List<KeyValuePair<string, int>> keys = new List<KeyValuePair<string, int>>();
                _Keys = keys;
            }
            return _Keys;
        }
        /// <summary>
        /// Subtype instances go to their own serializer with the same index. A null item gives null
        /// before the path is read. Names other than City, Country and Street give null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, Address item)
        {
			if (item == null)
				return null;

			if (item is EUAddress)
				return EUAddress_Serializer.GetValueForPath(path,index,((EUAddress)item));
			if (item is USAddress)
				return USAddress_Serializer.GetValueForPath(path,index,((USAddress)item));

			switch (path[index])
            {
            case "City":
                return item.City;
			case "Country":
                return item.Country;
			case "Street":
                return item.Street;
			}
			return null;
        }

        /// <summary>
        /// No key fields are added, so the ID is built from an empty part list whatever propDoc
        /// holds.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Document propDoc)
        {
            var parts = new List<object>();
            return ExternalIDType.ExternalIDFromParts(parts);
        }

        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(Address value)
		{

            var parts = new List<object>();
            return ExternalIDType.ExternalIDFromParts(parts);
        }

		public static Address DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath)
				{
					return DeSerialize(docData, StreamSeeds, propertyPath, null);
				}

				/// <summary>
				/// docData is the wrapper, e.g. { "Address": { "City": ... } }. Once the two
				/// subtype keys are ruled out, the first entry's value is taken as the field
				/// document, whatever its key.
				/// </summary>
				public static Address DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, Address defaultValue)
		{
			if (docData == null)
				return defaultValue;

		 	if (docData.First().Key == "EUAddress")
				return EUAddress_Serializer.DeSerialize(docData, StreamSeeds, propertyPath);
		 	if (docData.First().Key == "USAddress")
				return USAddress_Serializer.DeSerialize(docData, StreamSeeds, propertyPath);

			MongoDB.Document mongodoc = (MongoDB.Document)docData.First().Value;
			// The dot is added only when a path already exists: "Person" becomes "Person.Address",
			// and an empty path becomes "Address".
			propertyPath = (propertyPath + ((string.IsNullOrEmpty(propertyPath)) ? "" : ".") + "Address");
			Address item = new Address();
			 
			// Each field passes the new object's own value as the fallback, so a field absent from
			// the document keeps what the Address constructor set.
			item.Street = StringValue(GetStringValueFromDoc("Street",mongodoc), item.Street);
														
			item.City = StringValue(GetStringValueFromDoc("City",mongodoc), item.City);
														
			item.Country = StringValue(GetStringValueFromDoc("Country",mongodoc), item.Country);
														
						
			return item;
		}
		
		/// <summary>
		/// A null input returns defaultValue, not an empty list. Each element is read as a wrapper
		/// document, with its index added to the path, e.g. "Homes" gives "Homes[0]", "Homes[1]".
		/// </summary>
		internal static List<Address> DeSerializeList(object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, List<Address> defaultValue)
        {
			if (values == null)
				return defaultValue;

			List<Address> l = new List<Address>();
			int i = 0;
			foreach (var item in ((IList)values)) {
				l.Add(DeSerialize((MongoDB.Document) item, StreamSeeds, (propertyPath + ("[" + (i++) + "]"))));
			}
			return l;
		}
        

        /// <summary>
        /// getDictionary supplies the target and getKey converts each document key. Each value is
        /// deserialized with its key added to the path in brackets.
        /// </summary>
        public static System.Collections.IDictionary DeSerializeDictionary(object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
			if (values == null)
				return defaultValue;

			System.Collections.IDictionary dictionary = getDictionary();
			MongoDB.Document attributes = (MongoDB.Document)values;

			foreach (var item in attributes)
			{
				dictionary.Add(getKey(item.Key.ToString()), Address_Serializer.DeSerialize((MongoDB.Document)item.Value, StreamSeeds, propertyPath + "[" + item.Key.ToString() + "]"));
			}
			
			return dictionary;
        }

        /// <summary>
        /// A null or empty ID gives back defaultValue. Otherwise the result is a new reference that
        /// carries only that ID.
        /// </summary>
        public static CIP4ReferenceType<Address> MakeCIP4Reference(object value, CIP4ReferenceType<Address> defaultValue)
        {
            String Id = GetExternalIdFromReferenceDoc((MongoDB.Document)value);
            if (!string.IsNullOrEmpty(Id))
            {
                CIP4ReferenceType<Address> refData = new CIP4ReferenceType<Address>();
				refData.TargetExternalID = Id;

                return refData;
            }

            return defaultValue;
        }
		        
        /// <summary>
        /// Unlike the other readers, a null input gives an empty list. Each document is read
        /// through its TargetExternalID entry.
        /// </summary>
        internal static List<CIP4ReferenceType<Address>> DeSerializeReferenceList(List<MongoDB.Document> doc)
        {
        	List<CIP4ReferenceType<Address>> l = new List<CIP4ReferenceType<Address>>();
			if (doc == null)
				return l;

			foreach (var item in doc) {
				CIP4ReferenceType<Address> refData = (CIP4ReferenceType<Address>)Activator.CreateInstance(typeof(CIP4ReferenceType<Address>));
				refData.TargetExternalID = ((MongoDB.Document)item)["TargetExternalID"].ToString();
				l.Add(refData);
			}

			return l;
        }

       

#region serialize

        /// <summary>
        /// Top-level form: the fields under "Address" plus a ModifiedDate stamp in local time,
        /// round-trip format. No _id is added, because Address has no key fields.
        /// </summary>
        public static MongoDB.Document SerializeItem(Address value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
			if (value is EUAddress)
				return EUAddress_Serializer.SerializeItem((EUAddress)value, StreamSeeds, serializerWrapper);
			if (value is USAddress)
				return USAddress_Serializer.SerializeItem((USAddress)value, StreamSeeds, serializerWrapper);

			MongoDB.Document data = new MongoDB.Document();
			string section;
			section = "Address";
			data.Add(section, Serialize(value, StreamSeeds, section, serializerWrapper));
			data.Add("ModifiedDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
			
			return data;
        }
		/// <summary>
		/// Nested form, used by Person_Serializer: only the { "Address": fields } wrapper that
		/// DeSerialize reads back.
		/// </summary>
		public static MongoDB.Document SerializeValue(Address value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			if (value is EUAddress)
				return EUAddress_Serializer.SerializeValue((EUAddress)value, StreamSeeds, propertyPath, serializerWrapper);
			if (value is USAddress)
				return USAddress_Serializer.SerializeValue((USAddress)value, StreamSeeds, propertyPath, serializerWrapper);

			MongoDB.Document data = new MongoDB.Document();
			string section = "Address";
			data.Add(section, Serialize(value, StreamSeeds, propertyPath + "." + section, serializerWrapper));
			return data;
		}
		
		/// <summary>
		/// Null fields are left out rather than stored, so on reading they fall back to the
		/// constructor's values.
		/// </summary>
		internal static MongoDB.Document Serialize(Address value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
			MongoDB.Document mongodoc = new MongoDB.Document();

			if ((value.City != null))
			{
				mongodoc.Add("City", value.City);
			}
			if ((value.Country != null))
			{
				mongodoc.Add("Country", value.Country);
			}
			if ((value.Street != null))
			{
				mongodoc.Add("Street", value.Street);
			}

			return mongodoc;
        }

#endregion
	}
}
