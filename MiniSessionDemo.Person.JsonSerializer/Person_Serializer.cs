/*
 * Converts Person values to and from MongoDB documents, stores them with an _id built from the
 * name field, and reads single properties by path. Serialize builds the field document and nests
 * Address through Address_Serializer.SerializeValue, so Address_Serializer.DeSerialize can read
 * the same wrapper back later. SerializeItem adds the _id and a modification stamp for top-level
 * storage. DeSerialize reverses this field by field, using the new object's own values as
 * fallbacks. GetKeys, GetExternalID and GetExternalIDForObject all treat name as the only key
 * part.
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
	public class Person_Serializer : SerializerBaseType
	{

        /// <summary>
        /// Built on the first call and then cached. Its single entry ("name", 0) lists the one key
        /// field used for external IDs.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                List<KeyValuePair<string, int>> keys = new List<KeyValuePair<string, int>>();
                keys.Add(new KeyValuePair<string, int>("name", 0));
                _Keys = keys;
            }
            return _Keys;
        }
        /// <summary>
        /// Example: path ["Address","City"] at index 0 is not ExternalID but matches Address, so it
        /// continues in Address_Serializer at index 1 and returns item.Address.City. ExternalID
        /// counts only as the first segment. Unknown names give null, and Tags throws.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, Person item)
        {
			if (item == null)
				return null;

            if (index == 0)
            {
                switch (path[0])
                {
				case "ExternalID":
					return GetExternalIDForObject(item);
				}
			}

			switch (path[index])
            {
            case "Address":
                return Address_Serializer.GetValueForPath(path, index + 1, item.Address);
            case "BirthDate":
                return item.BirthDate;
            case "Description":
                return item.Description;
				case "name":
					return item.name;
			case "Tags":
				throw new System.NotImplementedException("IList properties are not supported in expressions at this time: Tags");
			}
			return null;
        }

        /// <summary>
        /// Reads name from the field document, with String.Empty as the fallback. A stored document
        /// thus gives the same single-part ID that GetExternalIDForObject builds from the object.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Document propDoc)
        {
            var parts = new List<object>();
            parts.Add(StringValue(GetStringValueFromDoc("name", propDoc), String.Empty));
            return ExternalIDType.ExternalIDFromParts(parts);
        }

        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(Person value)
		{

            var parts = new List<object>();
            parts.Add(value.name);
            return ExternalIDType.ExternalIDFromParts(parts);
        }

		public static Person DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath)
				{
					return DeSerialize(docData, StreamSeeds, propertyPath, null);
				}

				/// <summary>
				/// Only the first entry's value is read as the field document. SerializeItem adds
				/// the Person section before _id and ModifiedDate.
				/// </summary>
				public static Person DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, Person defaultValue)
		{
			if (docData == null)
				return defaultValue;

			MongoDB.Document mongodoc = (MongoDB.Document)docData.First().Value;
			// "" gives "Person"; "Team" gives "Team.Person".
			propertyPath = (propertyPath + ((string.IsNullOrEmpty(propertyPath)) ? "" : ".") + "Person");
			Person item = new Person();
			 
			item.name = StringValue(GetStringValueFromDoc("name",mongodoc), item.name);
														
			// If the Address key is missing, null is passed, and Address_Serializer.DeSerialize
			// then returns item.Address, the constructor's value.
			item.Address = Address_Serializer.DeSerialize(( mongodoc.ContainsKey("Address") ? (MongoDB.Document) mongodoc["Address"] : null), StreamSeeds, (propertyPath + ".Address"), item.Address);
			// BirthDate is stored as an XML round-trip string and parsed back here. Serialize
			// leaves out default(DateTime), so that value comes back as the constructor's.
			item.BirthDate = DateTimeValue(GetStringValueFromDoc("BirthDate",mongodoc), item.BirthDate);
			// Tags takes the raw stored value, and no fallback is passed, unlike the other fields.
			item.Tags = ListValues<string>(GetValueFromDoc("Tags",mongodoc));
			item.Description = StringValue(GetStringValueFromDoc("Description",mongodoc), item.Description);
						
			return item;
		}
		
		/// <summary>
		/// A null input returns defaultValue. Each element gets its index in the path, e.g.
		/// "People" gives "People[2]" for the third.
		/// </summary>
		internal static List<Person> DeSerializeList(object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, List<Person> defaultValue)
        {
			if (values == null)
				return defaultValue;

			List<Person> l = new List<Person>();
			int i = 0;
			foreach (var item in ((IList)values)) {
				l.Add(DeSerialize((MongoDB.Document) item, StreamSeeds, (propertyPath + ("[" + (i++) + "]"))));
			}
			return l;
		}
        

        /// <summary>
        /// getKey converts each document key for the dictionary from getDictionary, and each value
        /// is read with that key in brackets on the path.
        /// </summary>
        public static System.Collections.IDictionary DeSerializeDictionary(object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
			if (values == null)
				return defaultValue;

			System.Collections.IDictionary dictionary = getDictionary();
			MongoDB.Document attributes = (MongoDB.Document)values;

			foreach (var item in attributes)
			{
				dictionary.Add(getKey(item.Key.ToString()), Person_Serializer.DeSerialize((MongoDB.Document)item.Value, StreamSeeds, propertyPath + "[" + item.Key.ToString() + "]"));
			}
			
			return dictionary;
        }

        /// <summary>
        /// A null or empty ID gives back defaultValue. Otherwise the result is a new reference that
        /// carries only the ID.
        /// </summary>
        public static CIP4ReferenceType<Person> MakeCIP4Reference(object value, CIP4ReferenceType<Person> defaultValue)
        {
            String Id = GetExternalIdFromReferenceDoc((MongoDB.Document)value);
            if (!string.IsNullOrEmpty(Id))
            {
                CIP4ReferenceType<Person> refData = new CIP4ReferenceType<Person>();
				refData.TargetExternalID = Id;

                return refData;
            }

            return defaultValue;
        }
		        
        /// <summary>
        /// A null input gives an empty list, not null. Each document is read through its
        /// TargetExternalID entry.
        /// </summary>
        internal static List<CIP4ReferenceType<Person>> DeSerializeReferenceList(List<MongoDB.Document> doc)
        {
        	List<CIP4ReferenceType<Person>> l = new List<CIP4ReferenceType<Person>>();
			if (doc == null)
				return l;

			foreach (var item in doc) {
				CIP4ReferenceType<Person> refData = (CIP4ReferenceType<Person>)Activator.CreateInstance(typeof(CIP4ReferenceType<Person>));
				refData.TargetExternalID = ((MongoDB.Document)item)["TargetExternalID"].ToString();
				l.Add(refData);
			}

			return l;
        }

       

#region serialize

        /// <summary>
        /// Top-level form: the Person section, an _id string from the name-based external ID, and a
        /// ModifiedDate in local time, round-trip format.
        /// </summary>
        public static MongoDB.Document SerializeItem(Person value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
			MongoDB.Document data = new MongoDB.Document();
			string section;
			section = "Person";
			data.Add(section, Serialize(value, StreamSeeds, section, serializerWrapper));
			data.Add("_id", GetExternalIDForObject(value).ToString());
			data.Add("ModifiedDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
			
			return data;
        }
		/// <summary>
		/// Wrapper-only form for nesting, with no _id or ModifiedDate.
		/// </summary>
		public static MongoDB.Document SerializeValue(Person value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
		{
			MongoDB.Document data = new MongoDB.Document();
			string section = "Person";
			data.Add(section, Serialize(value, StreamSeeds, propertyPath + "." + section, serializerWrapper));
			return data;
		}
		
		internal static MongoDB.Document Serialize(Person value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
        {
			MongoDB.Document mongodoc = new MongoDB.Document();

			// The Address is stored as a one-key wrapper, so Address_Serializer.DeSerialize can
			// check its type key when reading.
			if (value.Address != null)
			{
				mongodoc.Add("Address", Address_Serializer.SerializeValue(value.Address, StreamSeeds, propertyPath + ".Address", serializerWrapper));
	        }
			// default(DateTime) is never written, so it can't be told apart from an absent
			// BirthDate.
			if (value.BirthDate != default(DateTime))
			{
				mongodoc.Add("BirthDate", XmlConvert.ToString(value.BirthDate, XmlDateTimeSerializationMode.RoundtripKind));
			}

			if ((value.Description != null))
			{
				mongodoc.Add("Description", value.Description);
			}
			if ((value.name != null))
			{
				mongodoc.Add("name", value.name);
			}

			// Null and empty Tags are both left out, so the two cannot be told apart on reading.
			// The items are copied into a plain List<string> for storage.
			if ((value.Tags != null) && (value.Tags.Count() > 0))
			{
				List<string> l = new List<string>();
				foreach (var item in value.Tags)
				{
					l.Add(item);
				}
				mongodoc.Add("Tags", l);
			}

			return mongodoc;
        }

#endregion
	}
}
