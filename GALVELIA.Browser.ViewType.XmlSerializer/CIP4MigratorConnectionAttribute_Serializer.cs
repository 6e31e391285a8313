/*
 * Converts CIP4MigratorConnectionAttribute values to and from XML in the Globals.cioNS namespace.
 * Serialize writes a root element with an optional Key attribute and one wrapper child for each
 * kind that is not its default. SerializeItem returns that output as text, while
 * SerializeToXElement returns it as a parsed XElement, which the nested comparer uses for equality
 * and hashing. DeSerializeList and DeSerializeDictionary call DeSerialize once per child element,
 * and the dictionary takes each key from the child's Key attribute. The only shared state is the
 * lazily created key list.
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
 	/// Serializer for CIP4MigratorConnectionAttribute; only ProviderKind and SerializerKind are
 	/// written, and neither is read back.
 	/// </summary>
 	public class CIP4MigratorConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
		/// <summary>
		/// Shared by every caller and stays null until GetKeys first runs.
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
		/// Only ProviderKind and SerializerKind resolve; other names give null.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4MigratorConnectionAttribute item)
		{
			if (item == null)
				return null;

			// index must lie within path, or the array access throws before any name is compared;
			// for example, path {"Outer","SerializerKind"} with index 1 returns
			// item.SerializerKind.
			switch (path[index])
			{
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					// TypeId is a recognised name, yet it throws instead of returning null, so
					// callers can tell it apart from an unknown name.
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			}

			return null;
		}

 		/// <summary>
 		/// The returned item always holds constructor defaults, whatever the element contains.
 		/// </summary>
 		public static CIP4MigratorConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MigratorConnectionAttribute defaultValue)
		{
			// Only the local name is checked, so the element's namespace does not matter. A null
			// element gives defaultValue, but a misnamed element gives null.
			if(element == null)
				return defaultValue;
			else if(element.Name.LocalName != "CIP4MigratorConnectionAttribute")
				return null;

			CIP4MigratorConnectionAttribute item = new CIP4MigratorConnectionAttribute();
			 
			return item;
		}

		 /// <summary>
		 /// None of the arguments is read, and each call returns a new item.
		 /// </summary>
		 public static CIP4MigratorConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath) 
		{
			CIP4MigratorConnectionAttribute item = new CIP4MigratorConnectionAttribute();
			  
			return item;
		 }


		/// <summary>
		/// Returns previousVersion itself, not a copy.
		/// </summary>
		public static CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MigratorConnectionAttribute previousVersion)
		{
			CIP4MigratorConnectionAttribute item = previousVersion;
			
			return item;
		}

		/// <summary>
		/// Values and previousVersion are ignored; the result always holds defaults.
		/// </summary>
		public static CIP4MigratorConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MigratorConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4MigratorConnectionAttribute item = new CIP4MigratorConnectionAttribute();

			
			return item;
		}

		/// <summary>
		/// The list is always new, so an element with no children gives an empty list rather than
		/// defaultValue.
		/// </summary>
		internal static List<CIP4MigratorConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MigratorConnectionAttribute> defaultValue)
		{
			if(element == null)
				return defaultValue;

			List<CIP4MigratorConnectionAttribute> itemList = new List<CIP4MigratorConnectionAttribute>();
			// Each child becomes one entry in document order. A child with another name adds a
			// null entry, so the count always equals the child count.
			foreach (XElement child in element.Elements())
				itemList.Add(DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null));

			return itemList;
		}

		public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
		{
			if(element == null)
				return defaultValue;

			// The container type comes from getDictionary. Each child must carry a Key attribute,
			// or Attribute returns null and reading Value throws.
			System.Collections.IDictionary itemDic = getDictionary();
			foreach (XElement child in element.Elements())
				itemDic.Add(getKey(child.Attribute("Key").Value), DeSerialize(versionTimestamp, child, StreamSeeds, propertyPath, null)); 
 
			return itemDic;
		}
 
		public static string SerializeItem(CIP4MigratorConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);

            // The property path is fixed to the full type name and versioning is on.
            // WriteStartDocument is never called, so the text has no XML declaration.
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MigratorConnectionAttribute", serializerWrapper, true);

            return sw.ToString();
		}

        internal static void Serialize(CIP4MigratorConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{

            // The child elements below are written without a namespace argument, so they take the
            // default namespace declared here.
            xwrtr.WriteStartElement("CIP4MigratorConnectionAttribute", Globals.cioNS); 

			// An empty or null key writes no attribute. This is the attribute
			// DeSerializeDictionary reads back.
			if (!string.IsNullOrEmpty(keyValue))
 				xwrtr.WriteAttributeString("Key", keyValue);
			
 			// Unknown enum values are omitted, so an item with both Unknown serializes to an empty
 			// root element.
 			if(value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind");
                // The enum name from ToString is nested in an element named after the enum type,
                // inside the property element.
                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString());
                xwrtr.WriteEndElement();
            }
 			if(value.SerializerKind != SerializerKindEnum.Unknown)
            {
                xwrtr.WriteStartElement("SerializerKind");
                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString());
                xwrtr.WriteEndElement();
            }
			xwrtr.WriteEndElement(); // CIP4MigratorConnectionAttribute
		 }

		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			 StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            // No key, seeds or path are passed and versioning is off. A null value throws inside
            // Serialize, and an object of another type fails the cast.
            Serialize((CIP4MigratorConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			// Parse needs exactly one root element, and Serialize always writes one.
			XElement e = XElement.Parse( sw.ToString() );
			return e;
		}
 
        	
		/// <summary>
		/// Equality compares the XML text, so it depends only on ProviderKind and SerializerKind.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<CIP4MigratorConnectionAttribute>
		{
			public bool Equals(CIP4MigratorConnectionAttribute x, CIP4MigratorConnectionAttribute y)
			{
			    // Both arguments are serialized again on every call, so a null argument throws
			    // rather than comparing.
			    return CIP4MigratorConnectionAttribute_Serializer.SerializeToXElement(x, null).ToString()  == CIP4MigratorConnectionAttribute_Serializer.SerializeToXElement(y, null).ToString() ;
			}
	
			public int GetHashCode(CIP4MigratorConnectionAttribute obj)
			{
				// The hash comes from the same XML text Equals compares, so equal items always
				// give equal hashes.
				return CIP4MigratorConnectionAttribute_Serializer.SerializeToXElement(obj, null).ToString().GetHashCode();
			}
		}

    }
}
