/*
 * Converts CIP4MultiThreadConnectionAttribute values to and from XML in the Globals.cioNS
 * namespace, and looks up their properties by name. Serialize is the one writer: SerializeItem
 * returns its text, and SerializeToXElement parses that text back into an XElement, which the
 * nested EqualityComparer then compares. DeSerialize is the one reader of a single element, and
 * DeSerializeList and DeSerializeDictionary call it once for each child element. The two
 * GetItemVersion overloads build a version either from a previous item or from a name-to-value
 * map.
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
 	/// <summary>
 	/// Serializer for CIP4MultiThreadConnectionAttribute; NumberOfThreads round-trips, but
 	/// ProviderKind and SerializerKind are written only.
 	/// </summary>
 	public class CIP4MultiThreadConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Shared by every caller through GetKeys and created lazily on first use.
		/// </summary>
		private static List<KeyValuePair<string,int>> _Keys;

		/// <summary>
		/// The key list is created empty on first call and is never filled here.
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
		/// Reads only path[index], so index must be within path, and other path segments are
		/// ignored; values come back boxed as object.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4MultiThreadConnectionAttribute item)
		{
			if (item == null)
				return null;

			// Unknown path names give null; TypeId throws instead.
			switch (path[index])
			{
				case "NumberOfThreads":
					return item.NumberOfThreads;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			}

			return null;
		}

 		/// <summary>
 		/// A null element gives defaultValue; an element with the wrong local name gives null.
 		/// </summary>
 		public static CIP4MultiThreadConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MultiThreadConnectionAttribute defaultValue)
		{
			if(element == null)
				return defaultValue;
			else if(element.Name.LocalName != "CIP4MultiThreadConnectionAttribute")
				return null;

			// Only NumberOfThreads is read back, so ProviderKind and SerializerKind keep whatever
			// the constructor gives them.
			CIP4MultiThreadConnectionAttribute item = new CIP4MultiThreadConnectionAttribute();
			// A missing NumberOfThreads element keeps the constructor default.
			item.NumberOfThreads = Int32Value(element.Element(XName.Get("NumberOfThreads", Globals.cioNS)), item.NumberOfThreads);
			 
			return item;
		}

		 /// <summary>
		 /// Builds a fresh item from element's NumberOfThreads child; element must be non-null,
		 /// because it is dereferenced without a check.
		 /// </summary>
		 public static CIP4MultiThreadConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath) 
		{
			CIP4MultiThreadConnectionAttribute item = new CIP4MultiThreadConnectionAttribute();
			item.NumberOfThreads = Int32Value(element.Element(XName.Get("NumberOfThreads", Globals.cioNS)), item.NumberOfThreads);
			  
			return item;
		 }


		/// <summary>
		/// Returns the same instance, so later changes affect both.
		/// </summary>
		public static CIP4MultiThreadConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MultiThreadConnectionAttribute previousVersion)
		{
			CIP4MultiThreadConnectionAttribute item = previousVersion;
			
			return item;
		}

		/// <summary>
		/// NumberOfThreads comes from Values when present, otherwise from previousVersion, which
		/// must then be non-null.
		/// </summary>
		public static CIP4MultiThreadConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MultiThreadConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			// A new item is made rather than changing previousVersion, so the earlier version
			// stays as it was.
			CIP4MultiThreadConnectionAttribute item = new CIP4MultiThreadConnectionAttribute();

			// The map value goes through ToString before parsing, so a boxed 4 and the string "4"
			// both give 4.
			if (Values.ContainsKey("NumberOfThreads"))
				item.NumberOfThreads = Int32Value(Values["NumberOfThreads"].ToString(), item.NumberOfThreads);
			else
				item.NumberOfThreads = previousVersion.NumberOfThreads;

			
			return item;
		}

		/// <summary>
		/// Passes null as the default, so a child with another local name adds a null entry rather
		/// than being skipped; an element with no children gives an empty list.
		/// </summary>
		internal static List<CIP4MultiThreadConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MultiThreadConnectionAttribute> defaultValue)
		{
			if(element == null)
				return defaultValue;

			List<CIP4MultiThreadConnectionAttribute> itemList = new List<CIP4MultiThreadConnectionAttribute>();
			foreach (XElement child in element.Elements())
				itemList.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));

			return itemList;
		}

		public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
		{
			if(element == null)
				return defaultValue;

			// The dictionary type comes from the caller's delegate, and Add is used, so what
			// happens on a repeated key is up to that dictionary.
			System.Collections.IDictionary itemDic = getDictionary();
			// Each child needs a Key attribute, the one Serialize writes when given a keyValue;
			// the getKey delegate turns that text into the dictionary key.
			foreach (XElement child in element.Elements())
				itemDic.Add(getKey(child.Attribute("Key").Value), DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null)); 
 
			return itemDic;
		}
 
		public static string SerializeItem(CIP4MultiThreadConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			// The writer wraps a StringWriter, so the XML produced by Serialize is read back as
			// text from sw.
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);

            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MultiThreadConnectionAttribute", serializerWrapper, true);

            return sw.ToString();
		}

        /// <summary>
        /// propertyPath, StreamSeeds, serializerWrapper and doVersioning are taken but not read
        /// here; the output depends only on value and keyValue.
        /// </summary>
        internal static void Serialize(CIP4MultiThreadConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{

            // Declares cioNS as the default namespace, so the unprefixed child elements written
            // below also fall into cioNS, which is the namespace DeSerialize looks them up in.
            xwrtr.WriteStartElement("CIP4MultiThreadConnectionAttribute", Globals.cioNS); 

			if (!string.IsNullOrEmpty(keyValue))
 				xwrtr.WriteAttributeString("Key", keyValue);
			
 			// Zero threads is omitted, so 0 and absent both read back as the default.
 			if(value.NumberOfThreads != 0)
            {
                xwrtr.WriteStartElement("NumberOfThreads");
                // Wraps the number in an Int32 element, e.g. 4 becomes NumberOfThreads containing
                // Int32 with the text 4.
                xwrtr.WriteElementString("Int32", value.NumberOfThreads.ToString());
                xwrtr.WriteEndElement();
            }
 			// Default enum values are left out, in the same way as zero threads.
 			if(value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind");
                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString());
                xwrtr.WriteEndElement();
            }
 			if(value.SerializerKind != SerializerKindEnum.Unknown)
            {
                xwrtr.WriteStartElement("SerializerKind");
                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString());
                xwrtr.WriteEndElement();
            }
			xwrtr.WriteEndElement(); // CIP4MultiThreadConnectionAttribute
		 }

		/// <summary>
		/// Serializes with no key and no stream seeds, so the result is a bare
		/// CIP4MultiThreadConnectionAttribute element whose children depend only on the three
		/// property values.
		/// </summary>
		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			 StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize((CIP4MultiThreadConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			XElement e = XElement.Parse( sw.ToString() );
			return e;
		}
 
        	
		/// <summary>
		/// Equality and hash both use the serialized XML text, so they stay consistent but
		/// serialize on every call.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4MultiThreadConnectionAttribute>
		{
			public bool Equals(CIP4MultiThreadConnectionAttribute x, CIP4MultiThreadConnectionAttribute y)
			{
			    // Two items are equal when all three written properties match; for example, two
			    // items that both have zero threads and default enums serialize to the same empty
			    // element and so compare equal.
			    return CIP4MultiThreadConnectionAttribute_Serializer.SerializeToXElement(x, null).ToString()  == CIP4MultiThreadConnectionAttribute_Serializer.SerializeToXElement(y, null).ToString() ;
			}
	
			public int GetHashCode(CIP4MultiThreadConnectionAttribute obj)
			{
				return CIP4MultiThreadConnectionAttribute_Serializer.SerializeToXElement(obj, null).ToString().GetHashCode();
			}
		}

    }
}
