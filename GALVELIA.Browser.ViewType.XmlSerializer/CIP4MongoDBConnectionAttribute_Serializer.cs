/*
 * Converts a MongoDB connection attribute to and from XML and reads its properties by name for
 * path-based lookups. Serialize writes one element in the cio namespace with a child for each
 * property that is set, and SerializeItem, SerializeToXElement and the nested EqualityComparer all
 * go through it. DeSerialize, and the list and dictionary readers built on it, rebuild an item
 * from Server, Port and Database alone. GetItemVersion makes a new version from a previous item
 * plus a map of changed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Serializer;
using GALVELIA.Simple;
using GALVELIA.Common;
using System.Reflection;

namespace GALVELIA.Serializer
{
 	public class CIP4MongoDBConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Created empty on first call to GetKeys and never filled in this class, so callers get an
		/// empty sequence.
		/// </summary>
		private static List<KeyValuePair<string,int>> _Keys;

		public static IEnumerable<KeyValuePair<string, int>> GetKeys()
		{
			if (_Keys == null)
			{
				_Keys = new List<KeyValuePair<string, int>>();			
			}
			return _Keys;
		}

		/// <summary>
		/// Only path[index] is matched, so deeper path segments are ignored; an unknown name or a
		/// null item gives null rather than an error.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4MongoDBConnectionAttribute item)
		{
			if (item == null)
				return null;

			switch (path[index])
			{
				case "Database":
					return item.Database;
				case "Port":
					return item.Port;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "Server":
					return item.Server;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			}

			return null;
		}

 		/// <summary>
 		/// A null element yields the caller's default, but an element with another name yields
 		/// null, not the default. Only Server, Port and Database are read, so ProviderKind and
 		/// SerializerKind keep the values of a new instance.
 		/// </summary>
 		public static CIP4MongoDBConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MongoDBConnectionAttribute defaultValue)
		{
			if(element == null)
				return defaultValue;
			else if(element.Name.LocalName != "CIP4MongoDBConnectionAttribute")
				return null;

			CIP4MongoDBConnectionAttribute item = new CIP4MongoDBConnectionAttribute();
			item.Server = StringValue(element.Element(XName.Get("Server", Globals.cioNS)), item.Server);
			item.Port = Int32Value(element.Element(XName.Get("Port", Globals.cioNS)), item.Port);
			item.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), item.Database);
			 
			return item;
		}

		 /// <summary>
		 /// Reads the same three children as DeSerialize but without the null and name checks, so
		 /// element must not be null.
		 /// </summary>
		 public static CIP4MongoDBConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath) 
		{
			CIP4MongoDBConnectionAttribute item = new CIP4MongoDBConnectionAttribute();
			item.Server = StringValue(element.Element(XName.Get("Server", Globals.cioNS)), item.Server);
			item.Port = Int32Value(element.Element(XName.Get("Port", Globals.cioNS)), item.Port);
			item.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), item.Database);
			  
			return item;
		 }


		/// <summary>
		/// Returns the previous instance itself, so the caller gets the same object, not a copy.
		/// </summary>
		public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBConnectionAttribute previousVersion)
		{
			CIP4MongoDBConnectionAttribute item = previousVersion;
			
			return item;
		}

		/// <summary>
		/// Each property takes the map's value if its key is present and otherwise the previous
		/// version's value. With Values holding only Port = 27017, Port is parsed from "27017" and
		/// Server and Database come from previousVersion, which must then be non-null.
		/// </summary>
		public static CIP4MongoDBConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MongoDBConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4MongoDBConnectionAttribute item = new CIP4MongoDBConnectionAttribute();

			if (Values.ContainsKey("Server"))
				item.Server = StringValue(Values["Server"].ToString(), item.Server);
			else
				item.Server = previousVersion.Server;

			if (Values.ContainsKey("Port"))
				item.Port = Int32Value(Values["Port"].ToString(), item.Port);
			else
				item.Port = previousVersion.Port;

			if (Values.ContainsKey("Database"))
				item.Database = StringValue(Values["Database"].ToString(), item.Database);
			else
				item.Database = previousVersion.Database;

			
			return item;
		}

		internal static List<CIP4MongoDBConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MongoDBConnectionAttribute> defaultValue)
		{
			if(element == null)
				return defaultValue;

			List<CIP4MongoDBConnectionAttribute> itemList = new List<CIP4MongoDBConnectionAttribute>();
			// A child with a different element name adds a null entry, so the list keeps one slot
			// per child.
			foreach (XElement child in element.Elements())
				itemList.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));

			return itemList;
		}

		public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
		{
			if(element == null)
				return defaultValue;

			System.Collections.IDictionary itemDic = getDictionary();
			foreach (XElement child in element.Elements())
				itemDic.Add(getKey(child.Attribute("Key").Value), DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null)); 
 
			return itemDic;
		}
 
		public static string SerializeItem(CIP4MongoDBConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);

            // The property path given here is the type's full name, and true turns on versioning.
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MongoDBConnectionAttribute", serializerWrapper, true);

            return sw.ToString();
		}

        internal static void Serialize(CIP4MongoDBConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{

            xwrtr.WriteStartElement("CIP4MongoDBConnectionAttribute", Globals.cioNS); 

			if (!string.IsNullOrEmpty(keyValue))
 				xwrtr.WriteAttributeString("Key", keyValue);
			
 			// Null strings, a Port of 0 and default enum values are left out, so on reading back,
 			// an absent Port falls to the new instance's value.
 			if(value.Database != null)
            {
                xwrtr.WriteStartElement("Database");
                xwrtr.WriteElementString("String", value.Database);
                xwrtr.WriteEndElement();
            }
 			if(value.Port != 0)
            {
                xwrtr.WriteStartElement("Port");
                xwrtr.WriteElementString("Int32", value.Port.ToString());
                xwrtr.WriteEndElement();
            }
 			if(value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind");
                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString());
                xwrtr.WriteEndElement();
            }
 			// Unknown counts as unset for SerializerKind, matching the default test used for
 			// ProviderKind.
 			if(value.SerializerKind != SerializerKindEnum.Unknown)
            {
                xwrtr.WriteStartElement("SerializerKind");
                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString());
                xwrtr.WriteEndElement();
            }
 			if(value.Server != null)
            {
                xwrtr.WriteStartElement("Server");
                xwrtr.WriteElementString("String", value.Server);
                xwrtr.WriteEndElement();
            }
			xwrtr.WriteEndElement(); // CIP4MongoDBConnectionAttribute
		 }

		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			 StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize((CIP4MongoDBConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			// Parsing the written text checks that it is well-formed XML and gives callers an
			// XElement rather than a string.
			XElement e = XElement.Parse( sw.ToString() );
			return e;
		}
 
        	
		/// <summary>
		/// Two items count as equal when their serialized XML text matches, so a property left at
		/// its omitted default matches one that was never set. The hash comes from the same text,
		/// which keeps it consistent with Equals.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4MongoDBConnectionAttribute>
		{
			public bool Equals(CIP4MongoDBConnectionAttribute x, CIP4MongoDBConnectionAttribute y)
			{
			    return CIP4MongoDBConnectionAttribute_Serializer.SerializeToXElement(x, null).ToString()  == CIP4MongoDBConnectionAttribute_Serializer.SerializeToXElement(y, null).ToString() ;
			}
	
			public int GetHashCode(CIP4MongoDBConnectionAttribute obj)
			{
				return CIP4MongoDBConnectionAttribute_Serializer.SerializeToXElement(obj, null).ToString().GetHashCode();
			}
		}

    }
}
