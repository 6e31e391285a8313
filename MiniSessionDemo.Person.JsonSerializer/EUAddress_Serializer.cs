/*
 * Converts EUAddress objects to and from MongoDB documents, one field at a time. Writing goes
 * through SerializeItem or SerializeValue into Serialize. Serialize copies each of the four string
 * fields that is not null, and the outer methods nest the result under an "EUAddress" key. Reading
 * goes the other way: DeSerialize unwraps that outer document and rebuilds the object, and the
 * list and dictionary readers call DeSerialize once per element. The reference helpers turn
 * documents that hold a TargetExternalID into CIP4ReferenceType values instead of full addresses.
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

    public class EUAddress_Serializer : SerializerBaseType
    {
        /// <summary>
        /// Private, and nothing in this class adds to it, so once created it stays empty.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Creates the list on the first call and returns that same instance afterwards, so every
        /// caller receives an empty sequence.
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
        /// A null input returns defaultValue unchanged, while an empty list yields a new empty
        /// list. Each element must be a Document in the wrapper shape that DeSerialize expects.
        /// </summary>
        internal static List<MiniSessionDemo.EUAddress > DeSerializeList(object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<MiniSessionDemo.EUAddress >  defaultValue)
        {

            if (values == null)
            {
                return defaultValue;
            }

            List<MiniSessionDemo.EUAddress > ret = new List<MiniSessionDemo.EUAddress >();
            int count = 0;
            foreach (var subProperty in (System.Collections.IList)values)
            {
                // The postfix increment numbers the elements in order from zero. With propertyPath
                // "Addresses", the first two elements get "Addresses[0]" and "Addresses[1]".
                ret.Add(DeSerialize((MongoDB.Document)subProperty, StreamSeeds, propertyPath + "[" + count++ + "]"));
            }
            return ret;

        }
        
        /// <summary>
        /// Reads only path[index] and ignores any later path segments. A null item, or any name
        /// other than the four exact, case-sensitive field names, gives null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, MiniSessionDemo.EUAddress  item)
        {
            if (item == null)
                return null;
                
            switch (path[index])
            {
                  case ("City"):
                      return item.City;
                  case ("Country"):
                      return item.Country;
                  case ("PostCode"):
                      return item.PostCode;
                  case ("Street"):
                      return item.Street;
            }
            return null;
            
        }
        
        /// <summary>
        /// The ID is built from an empty part list, so the result does not depend on propDoc.
        /// GetExternalIDForObject below does the same with its own argument.
        /// </summary>
        public static GALVELIA.Common.ExternalIDType GetExternalID(MongoDB.Document propDoc)
        {
          List<object> fieldList = new List<object>();
          return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(fieldList);
        }
        
                  
        public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(MiniSessionDemo.EUAddress  value)
        {
          List<object> fieldList = new List<object>();
          return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(fieldList);
        }
        
        /// <summary>
        /// getDictionary supplies the target instance, and getKey converts each document key from
        /// its string form. Each entry's value must be a Document that the single-object
        /// DeSerialize can read. For key "home" and propertyPath "Addr", that entry's path is
        /// "Addr[home]".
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
        public static MiniSessionDemo.EUAddress  DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            return DeSerialize(docData, StreamSeeds, propertyPath, null);
        }
        public static MiniSessionDemo.EUAddress  DeSerialize(MongoDB.Document docData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, MiniSessionDemo.EUAddress  defaultValue)
        {
            if (docData == null)
            {
                return defaultValue;
            }
            // Takes the value of the first entry, whatever its key. This matches the {"EUAddress":
            // {...}} wrapper that SerializeItem and SerializeValue write. SerializeItem adds
            // "ModifiedDate" after the wrapper, so that entry is not picked up. An empty document
            // makes First throw.
            MongoDB.Document itemDoc = (MongoDB.Document)docData.First().Value;
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ".") + "EUAddress";
            MiniSessionDemo.EUAddress  result = new MiniSessionDemo.EUAddress ();
            // Each read hands StringValue the field's value on the freshly constructed instance as
            // its second argument, alongside the raw value found under the same key.
            result.PostCode = StringValue(GetStringValueFromDoc("PostCode", itemDoc), result.PostCode);
            result.Street = StringValue(GetStringValueFromDoc("Street", itemDoc), result.Street);
            result.City = StringValue(GetStringValueFromDoc("City", itemDoc), result.City);
            result.Country = StringValue(GetStringValueFromDoc("Country", itemDoc), result.Country);
            return result;
        }
        /// <summary>
        /// value must be a Document. When the ID read from it is null or empty, defaultValue is
        /// returned instead of a new reference.
        /// </summary>
        public static GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress > MakeCIP4Reference(object value, GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress > defaultValue )
        {
            var idString = GetExternalIdFromReferenceDoc((MongoDB.Document)value);
            if (!string.IsNullOrEmpty(idString))
            {
                GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress > reference = new GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >();
                reference.TargetExternalID = idString;
                return reference;
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike DeSerializeList, a null input gives an empty list rather than a default. Each
        /// document must contain a "TargetExternalID" entry, and its value is stored through
        /// ToString.
        /// </summary>
        internal static List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >> DeSerializeReferenceList(List<Document> doc)
        {

            List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >> ret = new List<GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >>();
            if (doc == null)
            {
                return ret;
            }
            foreach (var dType in doc)
            {
                var resultType = (GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >)Activator.CreateInstance(typeof(GALVELIA.Simple.CIP4ReferenceType<MiniSessionDemo.EUAddress >));
                resultType.TargetExternalID = (dType["TargetExternalID"]).ToString();
                ret.Add(resultType);
            }
            return ret;
        }
        
         /// <summary>
         /// Builds the top-level document: the address fields under "EUAddress", plus a
         /// "ModifiedDate" string. That string holds the local time in XmlConvert's round-trip
         /// form, which includes the local UTC offset.
         /// </summary>
         public static Document SerializeItem(MiniSessionDemo.EUAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
         {       
            MongoDB.Document returnDoc = new MongoDB.Document();
            string propertyPath = "EUAddress";
            returnDoc.Add(propertyPath, Serialize(value, StreamSeeds, propertyPath, serializerWrapper));
            returnDoc.Add("ModifiedDate", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
            return returnDoc;
        
        }  
        
        /// <summary>
        /// Used for nesting inside another object, so no timestamp is added. The path passed on is
        /// propertyPath followed by ".EUAddress"; for "Person" it becomes "Person.EUAddress".
        /// </summary>
        public static Document SerializeValue(MiniSessionDemo.EUAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {        
           MongoDB.Document returnDoc = new MongoDB.Document();
            string nextPropertyPath = "EUAddress";             
            returnDoc.Add(nextPropertyPath, Serialize(value, StreamSeeds, propertyPath + "." + nextPropertyPath, serializerWrapper));
           return returnDoc;

        }

        /// <summary>
        /// value must not be null, because its properties are read directly. Null string fields are
        /// left out rather than stored as nulls, so the document holds zero to four entries.
        /// </summary>
        internal static Document Serialize(MiniSessionDemo.EUAddress  value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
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
             if (value.PostCode != null)
             {
               returnDoc.Add("PostCode", value.PostCode);
             }
             if (value.Street != null)
             {
               returnDoc.Add("Street", value.Street);
             }
             return returnDoc;

        }
    }

} 
