/*
 * Converts CIP4XmlFileConnectionAttribute values to and from XML under Globals.cioNS, and looks up
 * their properties by name. Serialize produces the element. SerializeItem returns it as text,
 * SerializeToXElement reparses it into an XElement, and the nested EqualityComparer relies on that
 * text. DeSerialize restores XmlFileName from one element, and the list and dictionary readers run
 * it over each child element. GetKeys caches a static list that is created empty on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;
using GALVELIA.Simple;
using GALVELIA.Core;
using GALVELIA.Core.Diagnostics;
using GALVELIA.Core.Utils;
using GALVELIA.Core.Exceptions;
using GALVELIA.Common;

namespace GALVELIA.Serializer
{
	public class CIP4XmlFileConnectionAttribute_Serializer: GALVELIA_Browser_SerializerBaseType
	{
		/// <summary>
		/// Remains null until the first GetKeys call fills it.
		/// </summary>
		static List<KeyValuePair<string, int>> _Keys;
		/// <summary>
		/// Allocates the empty list once and returns the same list afterward.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, int>> GetKeys() 
		{
			if (_Keys == null) {
				_Keys = new List<KeyValuePair<string, int>> { 
				};
			} // if (_Keys == null)
			return _Keys;
		}

		/// <summary>
		/// Only path[index] is examined. A null item or an unrecognised name gives null.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4XmlFileConnectionAttribute item)
		{
			if (item == null)
				return null;

			switch (path[index]) {
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					// TypeId is never resolved; it always throws.
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
				case "XmlFileName":
					return item.XmlFileName;
			} // switch (path[index])
			return null;
		}

		/// <summary>
		/// With no element it returns defaultValue. With an element of another local name it
		/// returns null.
		/// </summary>
		public static CIP4XmlFileConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4XmlFileConnectionAttribute defaultValue)
		{
			if (element == null)
				return defaultValue;

			if (element.Name.LocalName != "CIP4XmlFileConnectionAttribute")
				return null;

			CIP4XmlFileConnectionAttribute result = new CIP4XmlFileConnectionAttribute();
			// Falls back to the freshly constructed XmlFileName when the child element is absent.
			result.XmlFileName = SerializerBaseType.StringValue( element.Element(XName.Get("XmlFileName", Globals.cioNS)), result.XmlFileName );
			return result;
		}

		/// <summary>
		/// Performs no null or name check on element and ignores itemElement.
		/// </summary>
		public static CIP4XmlFileConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			CIP4XmlFileConnectionAttribute result = new CIP4XmlFileConnectionAttribute();
			result.XmlFileName = SerializerBaseType.StringValue( element.Element(XName.Get("XmlFileName", Globals.cioNS)), result.XmlFileName );
			return result;
		}

		/// <summary>
		/// Returns previousVersion unchanged, as the same reference.
		/// </summary>
		public static CIP4XmlFileConnectionAttribute GetItemVersion(long versionTimestamp, CIP4XmlFileConnectionAttribute previousVersion)
		{
			CIP4XmlFileConnectionAttribute result = previousVersion;
			return result;
		} // GetItemVersion

		/// <summary>
		/// Uses Values["XmlFileName"] when present, converting it with ToString. Otherwise it
		/// copies the name from previousVersion.
		/// </summary>
		public static CIP4XmlFileConnectionAttribute GetItemVersion(long versionTimestamp, CIP4XmlFileConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4XmlFileConnectionAttribute result = new CIP4XmlFileConnectionAttribute();
			if (Values.ContainsKey("XmlFileName"))
				result.XmlFileName = SerializerBaseType.StringValue( Values["XmlFileName"].ToString(), result.XmlFileName );
			else
				result.XmlFileName = previousVersion.XmlFileName;
			return result;
		} // GetItemVersion

		internal static List<CIP4XmlFileConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4XmlFileConnectionAttribute> defaultValue)
		{
			if (element == null)
				return defaultValue;

			// Maps each child in order, giving null for children with a different local name and
			// an empty list when there are no children.
			List<CIP4XmlFileConnectionAttribute> result = new List<CIP4XmlFileConnectionAttribute>();
			foreach (XElement item in element.Elements())
				result.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}

		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
		{
			if (element == null)
				return defaultValue;
			// Duplicate keys behave however the caller-supplied dictionary's Add behaves.
			var result = getDictionary();
			foreach (XElement item in element.Elements())
				result.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}
		public static string SerializeItem(CIP4XmlFileConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			// Writes no Key attribute and requests versioning.
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4XmlFileConnectionAttribute", serializerWrapper, true);
			return swrtr.ToString();
		}

		internal static void Serialize(CIP4XmlFileConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{
			xwrtr.WriteStartElement("CIP4XmlFileConnectionAttribute", Globals.cioNS);
			// A Key attribute appears only when keyValue is non-empty.
			if (!string.IsNullOrEmpty(keyValue))
				xwrtr.WriteAttributeString("Key", keyValue);
			// Zero enum values and a null XmlFileName are left out of the output.
			if (value.ProviderKind != (ProviderTypesEnum)0)
			{
				xwrtr.WriteStartElement("ProviderKind");
				xwrtr.WriteElementString("ProviderTypesEnum", ((ProviderTypesEnum)value.ProviderKind).ToString() );
				xwrtr.WriteEndElement();
			} // if (value.ProviderKind != (ProviderTypesEnum)0)
			if (value.SerializerKind != (SerializerKindEnum)0)
			{
				xwrtr.WriteStartElement("SerializerKind");
				xwrtr.WriteElementString("SerializerKindEnum", ((SerializerKindEnum)value.SerializerKind).ToString() );
				xwrtr.WriteEndElement();
			} // if (value.SerializerKind != (SerializerKindEnum)0)
			// The file name is wrapped in a String child inside its XmlFileName element.
			if (value.XmlFileName != null)
			{
				xwrtr.WriteStartElement("XmlFileName");
				xwrtr.WriteElementString("String", value.XmlFileName );
				xwrtr.WriteEndElement();
			} // if (value.XmlFileName != null)

			// Closes the root element opened at the top.
			xwrtr.WriteEndElement();

		}

		/// <summary>
		/// Casting a value of another type throws InvalidCastException. The XML text is then parsed
		/// into an XElement.
		/// </summary>
		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			Serialize((CIP4XmlFileConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			XElement retValue = XElement.Parse(swrtr.ToString());
			return retValue;
		}


		/// <summary>
		/// Compares items by their serialized XML text, which is written in a fixed property order.
		/// </summary>
		public class EqualityComparer : System.Collections.Generic.IEqualityComparer<CIP4XmlFileConnectionAttribute>
		{
			public bool Equals(CIP4XmlFileConnectionAttribute x, CIP4XmlFileConnectionAttribute y)
			{
				return ((XElement)CIP4XmlFileConnectionAttribute_Serializer.SerializeToXElement(x, null)).ToString() == ((XElement)CIP4XmlFileConnectionAttribute_Serializer.SerializeToXElement(y, null)).ToString();
			}
			public int GetHashCode(CIP4XmlFileConnectionAttribute obj)
			{
				// Hashes that same text, so items that are equal hash alike.
				return ((XElement)CIP4XmlFileConnectionAttribute_Serializer.SerializeToXElement(obj, null)).ToString().GetHashCode();
			}
		}

	}
}
