/*
 * Converts USAddress objects to and from MongoDB documents. It follows the same wrapper scheme as
 * the other address serializer, except that Zip is an integer and is dropped when zero.
 * SerializeItem and SerializeValue nest the output of Serialize under a "USAddress" key.
 * DeSerialize unwraps that key's value and fills a new object, and the list and dictionary readers
 * call it once per element. Reference documents holding a TargetExternalID become
 * CIP4ReferenceType values.
 */
namespace GALVELIA.Serializer {
    using System;
    using GALVELIA.Item;
    using GALVELIA.Simple;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using GALVELIA.Common;
    using MongoDB;
    using System.Xml;

    public class USAddress_Serializer : SerializerBaseType
    {
        /// <summary>
        /// Private, and nothing in this class fills it, so it stays empty.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Lazily creates the list and returns the same empty instance on every later call.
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
        /// Null input returns defaultValue, while an empty list returns a new empty list. Elements
        /// are cast to Document, so any other element type throws.
        /// </summary>
        internal static List<MiniSessionDemo.USAddress > DeSerializeList(object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<MiniSessionDemo.USAddress >  defaultValue)
        {

            if (values == null)
            {
                return defaultValue;
            }

            List<MiniSessionDemo.USAddress > ret = new List<MiniSessionDemo.USAddress >();
            int count = 0;
            foreach (var subProperty in (System.Collections.IList)values)
            {
                // Indexes start at 0, so the third element of "Home" gets "Home[2]".
                ret.Add(DeSerialize((MongoDB.Document)subProperty, StreamSeeds, propertyPath + "[" + count++ + "]"));
            }
            return ret;

        }
        
        /// <summary>
        /// Uses only the segment at index, matched case-sensitively against City, Country, Street
        /// and Zip. Zip comes back boxed as an int. Any other name, or a null item, gives null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, MiniSessionDemo.USAddress  item)
        {
            if (item == null)
                return null;
                
            switch (path[index])
            {
                  case ("City"):
                      return item.City;
                  case ("Country"):
                      return item.Country;
                  case ("Street"):
                      return item.Street;
                  case ("Zip"):
                      return item.Zip;
            }
            return null;
            
        }
        
        /// <summary>
        /// Both ID methods build the ID from an empty part list, so neither one reads its argument.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Document propDoc)
        {
          List<object> fieldList = new List<object>();
          return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(fieldList);
        }
        
                  
        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(MiniSessionDemo.USAddress  value)
        {
          List<object> fieldList = new List<object>();
          return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(fieldList);
        }
        
        /// <summary>
        /// The collection comes from getDictionary, and keys are converted by getKey from each
        /// document key's string form. With propertyPath "Addr" and key "work", that element's path
        /// is "Addr[work]".
        /// </summary>
        public static System.Collections.IDictionary DeSerializeDictionary(object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
            if (values == null)
            {
                return defaultValue;
            }
            System.Collections.IDictionary ret = getDictionary();
            var valuesDoc = (MongoDB.Document)values;
            foreach (var subProperty in valuesDoc)
            {
                ret.Add(getKey(subProperty.Key.ToString()),
                        DeSerialize((MongoDB.Document)subProperty.Value, StreamSeeds, propertyPath + "[" + subProperty.Key.ToString() + "]"));
            }
            return ret;
        }
        /// <summary>
        /// Overload that returns null when docData is null.
        /// </summary>
        public static MiniSessionDemo.USAddress  DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(docData, StreamSeeds, propertyPath, null);
        }
        public static MiniSessionDemo.USAddress  DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, MiniSessionDemo.USAddress  defaultValue)
        {
            if (docData == null)
            {
                return defaultValue;
            }
            // The first entry's value is taken regardless of its key, which matches the
            // {"USAddress": {...}} wrapper written by SerializeItem and SerializeValue. An empty
            // docData makes First throw.
            MongoDB.Document itemDoc = (MongoDB.Document)docData.First().Value;
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "USAddress";
            MiniSessionDemo.USAddress  result = new MiniSessionDemo.USAddress ();
            // Zip goes through Int32Value instead of StringValue, with the new instance's Zip
            // passed as the second argument.
            result.Zip = Int32Value(GetStringValueFromDoc("Zip", itemDoc), result.Zip);
            result.Country = StringValue(GetStringValueFromDoc("Country", itemDoc), result.Country);
            result.Street = StringValue(GetStringValueFromDoc("Street", itemDoc), result.Street);
            result.City = StringValue(GetStringValueFromDoc("City", itemDoc), result.City);
            return result;
        }
        /// <summary>
        /// value is cast to Document. A null or empty ID gives back defaultValue.
        /// </summary>
        public static GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress > MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress > defaultValue )
        {
            var idString = GetExternalIdFromReferenceDoc((MongoDB.Document)value);
            if (!string.IsNullOrEmpty(idString))
            {
                GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress > reference = new GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >();
                reference.TargetExternalID = idString;
                return reference;
            }
            return defaultValue;
        }

        /// <summary>
        /// Null gives an empty list, not null. Each document needs a "TargetExternalID" entry, and
        /// its value is stored as a string through ToString.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >> DeSerializeReferenceList(List<Document> doc)
        {

            List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >> ret = new List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >>();
            if (doc == null)
            {
                return ret;
            }
            foreach (var dType in doc)
            {
                var resultType = (GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >)Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.USAddress >));
                resultType.TargetExternalID = (dType["TargetExternalID"]).ToString();
                ret.Add(resultType);
            }
            return ret;
        }
        
         /// <summary>
         /// Adds a "ModifiedDate" entry after the wrapper, holding the local time in round-trip XML
         /// form with its UTC offset. DeSerialize reads only the first entry, so the timestamp is
         /// not read back there.
         /// </summary>
         public static Document SerializeItem(MiniSessionDemo.USAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
         {       
            MongoDB.Document returnDoc = new MongoDB.Document();
            string propertyPath = "USAddress";
            returnDoc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
            returnDoc.Add("ModifiedDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
            return returnDoc;
        
        }  
        
        /// <summary>
        /// No timestamp is added here. The path passed down becomes propertyPath + ".USAddress",
        /// for example "Person.USAddress".
        /// </summary>
        public static Document SerializeValue(MiniSessionDemo.USAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {        
           MongoDB.Document returnDoc = new MongoDB.Document();
            string nextPropertyPath = "USAddress";             
            returnDoc.Add(nextPropertyPath, Serialize(value, StreamSeeds, propertyPath + "." + nextPropertyPath, serializerWrapper));
           return returnDoc;

        }

        /// <summary>
        /// value must not be null, since its fields are read directly. Null strings are not written
        /// at all.
        /// </summary>
        internal static Document Serialize(MiniSessionDemo.USAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {       

             MongoDB.Document returnDoc = new MongoDB.Document();
             if (value.City != null)
             {
               returnDoc.Add("City", value.City);
             }
             if (value.Country != null)
             {
               returnDoc.Add("Country", value.Country);
             }
             if (value.Street != null)
             {
               returnDoc.Add("Street", value.Street);
             }
             // A Zip of 0 is treated as absent and not written, so an address with zip 0 is stored
             // without a "Zip" entry.
             if (value.Zip != 0)
             {
               returnDoc.Add("Zip", value.Zip);
             }
             return returnDoc;

        }
    }

} 
