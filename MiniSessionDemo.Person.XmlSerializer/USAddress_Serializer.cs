/*
 * Converts USAddress objects to and from XML in the Globals.cioNS namespace, singly, as lists, or
 * as keyed dictionaries. The list and dictionary readers call DeSerialize once per child element.
 * The Key attribute that Serialize writes when given a key is the attribute DeSerializeDictionary
 * reads back. GetValueForPath reads one property by name.
 */
namespace GALVELIA.Serializer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using Common;

    public  class USAddress_Serializer : SerializerBaseType
    {


        static List<KeyValuePair<string, int>> _Keys;
        /// <summary>
        /// Creates the shared list on the first call and returns that same instance afterwards;
        /// nothing in this class adds entries to it.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys==null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Only path[index] is examined, so index must be within the array; an unknown name or a
        /// null item yields null, and Zip comes back boxed.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, MiniSessionDemo.USAddress item)
        {

            if (item == null)
                return null;
            switch (path[index])
            {
                case "City":
                    return item.City;
                case "Country":
                    return item.Country;
                case "Street":
                    return item.Street;
                case "Zip":
                    return item.Zip;

                default:
                    return null;
            }
        }


        public static MiniSessionDemo.USAddress DeSerialize(XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, Object>> StreamSeeds, string propertyPath, MiniSessionDemo.USAddress defaultValue)
        {
            
			if (element == null)
				return defaultValue;

			// Each property read below passes the new object's current value as the fallback, so a
			// missing child element leaves that property as the constructor set it.
			MiniSessionDemo.USAddress obj = new MiniSessionDemo.USAddress();
            

            obj.Zip = Int32Value(element.Element(XName.Get("Zip", Globals.cioNS)), obj.Zip);
            obj.Country = StringValue(element.Element(XName.Get("Country", Globals.cioNS)), obj.Country) ?? default(System.String);
            obj.Street = StringValue(element.Element(XName.Get("Street", Globals.cioNS)), obj.Street) ?? default(System.String);
            obj.City = StringValue(element.Element(XName.Get("City", Globals.cioNS)), obj.City) ?? default(System.String);



			return obj;
        } 

        internal static List<MiniSessionDemo.USAddress> DeSerializeList(XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, Object>> StreamSeeds, string propertyPath, List<MiniSessionDemo.USAddress> defaultValue)
        {

            if (element == null)
                return defaultValue;

            // Every child element becomes one item in document order, whatever its name.
            var list = new List<MiniSessionDemo.USAddress>();

            foreach (var item in element.Elements())
            {

                list.Add(DeSerialize(item, StreamSeeds, propertyPath, null));
            }


            return list;
        }
        public static IDictionary DeSerializeDictionary(XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, Object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {

            if (element == null)
                return defaultValue;

            var dictionary =  getDictionary();

            foreach (var item in element.Elements())
            {

                // Each child needs a Key attribute, or reading Value throws; a repeated key makes
                // Add throw on standard dictionaries.
                dictionary.Add(getKey(item.Attribute("Key").Value), DeSerialize(item, StreamSeeds, propertyPath, null));
            }

            return dictionary;
        }



        public static string SerializeItem(MiniSessionDemo.USAddress value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, Object>> StreamSeeds, ISerializerType serializerWrapper)
        {
	        StringWriter strwrtr = new StringWriter();
	        XmlTextWriter xwrtr = new XmlTextWriter(strwrtr); 
             
	        // A null key means the root element gets no Key attribute.
	        Serialize(value, null, xwrtr, StreamSeeds, "MiniSessionDemo.USAddress", serializerWrapper);
	        return strwrtr.ToString();
        }

        /// <summary>
        /// value must not be null, since its properties are read directly.
        /// </summary>
        internal static void Serialize(MiniSessionDemo.USAddress value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, Object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {

            xwrtr.WriteStartElement("USAddress", Globals.cioNS);

            // Only dictionary entries get a key, which DeSerializeDictionary later reads back
            // through this attribute.
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);

            // Null strings are skipped, so reading them back falls to the fallback path in
            // DeSerialize.
            if (value.City != null)
            {
                xwrtr.WriteStartElement("City");
                xwrtr.WriteElementString("String", value.City);
                xwrtr.WriteEndElement(); 
            }
            if (value.Country != null)
            {
                xwrtr.WriteStartElement("Country");
                xwrtr.WriteElementString("String", value.Country);
                xwrtr.WriteEndElement(); 
            }
            if (value.Street != null)
            {
                xwrtr.WriteStartElement("Street");
                xwrtr.WriteElementString("String", value.Street);
                xwrtr.WriteEndElement(); 
            }
            // Zip 0 is not written at all, while 90210 is written as "90210"; a stored 0 therefore
            // reads back as whatever the new object holds.
            if (!(value.Zip == default(int)))
            {
                xwrtr.WriteStartElement("Zip");
                xwrtr.WriteElementString("Int32", value.Zip.ToString());
                xwrtr.WriteEndElement(); 
            }
    

            // Closes the USAddress element opened at the start, after all present properties.
            xwrtr.WriteEndElement();
        }

 

    }

}
