/*
 * Converts CIP4MossoConnectionAttribute values to and from XML in the Globals.cioNS namespace, and
 * reads their properties by name. Serialize is the single writer. SerializeItem returns its output
 * as text, SerializeToXElement parses that text into an XElement, and the nested EqualityComparer
 * compares and hashes those strings. DeSerialize rebuilds one object from an element, and
 * DeSerializeList and DeSerializeDictionary apply it to each child of a container element. The
 * only shared state is the key list behind GetKeys, which is built once and cached.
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
	public class CIP4MossoConnectionAttribute_Serializer: GALVELIA_Browser_SerializerBaseType
	{
		/// <summary>
		/// Stays null until the first GetKeys call, then holds the same list for the life of the
		/// process.
		/// </summary>
		static List<KeyValuePair<string, int>> _Keys;
		/// <summary>
		/// Builds an empty key list on first use and returns that same instance on every later
		/// call.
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
		/// Looks only at the segment path[index], not the rest of the path. An unknown name gives
		/// null, and so does a null item.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4MossoConnectionAttribute item)
		{
			if (item == null)
				return null;

			switch (path[index]) {
				case "AccessKey":
					return item.AccessKey;
				case "ProviderKind":
					return item.ProviderKind;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					// TypeId is not resolved here: asking for it always throws, before any value
					// is read.
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
				case "UserName":
					return item.UserName;
			} // switch (path[index])
			return null;
		}

		/// <summary>
		/// A null element gives defaultValue. An element with another local name gives null, not
		/// defaultValue.
		/// </summary>
		public static CIP4MossoConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MossoConnectionAttribute defaultValue)
		{
			if (element == null)
				return defaultValue;

			if (element.Name.LocalName != "CIP4MossoConnectionAttribute")
				return null;

			CIP4MossoConnectionAttribute result = new CIP4MossoConnectionAttribute();
			// Each StringValue call gets the new object's current value as its fallback, so an
			// absent child element leaves that property as constructed.
			result.UserName = SerializerBaseType.StringValue( element.Element(XName.Get("UserName", Globals.cioNS)), result.UserName );
			result.AccessKey = SerializerBaseType.StringValue( element.Element(XName.Get("AccessKey", Globals.cioNS)), result.AccessKey );
			return result;
		}

		/// <summary>
		/// Unlike DeSerialize, this checks neither null nor the element name, and itemElement is
		/// not read.
		/// </summary>
		public static CIP4MossoConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			CIP4MossoConnectionAttribute result = new CIP4MossoConnectionAttribute();
			result.UserName = SerializerBaseType.StringValue( element.Element(XName.Get("UserName", Globals.cioNS)), result.UserName );
			result.AccessKey = SerializerBaseType.StringValue( element.Element(XName.Get("AccessKey", Globals.cioNS)), result.AccessKey );
			return result;
		}

		/// <summary>
		/// Returns the same reference it was given, with no copy.
		/// </summary>
		public static CIP4MossoConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MossoConnectionAttribute previousVersion)
		{
			CIP4MossoConnectionAttribute result = previousVersion;
			return result;
		} // GetItemVersion

		/// <summary>
		/// Takes each property from Values when its key is present, and otherwise from
		/// previousVersion. For example, Values = {"UserName": "u1"} gives UserName from "u1" and
		/// AccessKey copied from previousVersion.
		/// </summary>
		public static CIP4MossoConnectionAttribute GetItemVersion(long versionTimestamp, CIP4MossoConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4MossoConnectionAttribute result = new CIP4MossoConnectionAttribute();
			if (Values.ContainsKey("UserName"))
				result.UserName = SerializerBaseType.StringValue( Values["UserName"].ToString(), result.UserName );
			else
				result.UserName = previousVersion.UserName;
			if (Values.ContainsKey("AccessKey"))
				result.AccessKey = SerializerBaseType.StringValue( Values["AccessKey"].ToString(), result.AccessKey );
			else
				result.AccessKey = previousVersion.AccessKey;
			return result;
		} // GetItemVersion

		internal static List<CIP4MossoConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MossoConnectionAttribute> defaultValue)
		{
			if (element == null)
				return defaultValue;

			// Each child element yields one entry, in document order. A child with another local
			// name adds a null entry, and an element with no children gives an empty list.
			List<CIP4MossoConnectionAttribute> result = new List<CIP4MossoConnectionAttribute>();
			foreach (XElement item in element.Elements())
				result.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}

		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
		{
			if (element == null)
				return defaultValue;
			// The caller chooses the dictionary type through getDictionary, so what happens on a
			// duplicate key is decided by that dictionary's Add.
			var result = getDictionary();
			foreach (XElement item in element.Elements())
				result.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}
		public static string SerializeItem(CIP4MossoConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			// No keyValue is passed, so the root carries no Key attribute. The type name is passed
			// as propertyPath, with versioning on.
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MossoConnectionAttribute", serializerWrapper, true);
			return swrtr.ToString();
		}

		internal static void Serialize(CIP4MossoConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{
			// The root element sets the namespace that DeSerialize later matches by local name.
			xwrtr.WriteStartElement("CIP4MossoConnectionAttribute", Globals.cioNS);
			if (!string.IsNullOrEmpty(keyValue))
				xwrtr.WriteAttributeString("Key", keyValue);
			// Each property is wrapped in its own element around a typed child. A null string is
			// left out entirely.
			if (value.AccessKey != null)
			{
				xwrtr.WriteStartElement("AccessKey");
				xwrtr.WriteElementString("String", value.AccessKey );
				xwrtr.WriteEndElement();
			} // if (value.AccessKey != null)
			// A zero enum value is omitted, just like a null string.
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
			if (value.UserName != null)
			{
				xwrtr.WriteStartElement("UserName");
				xwrtr.WriteElementString("String", value.UserName );
				xwrtr.WriteEndElement();
			} // if (value.UserName != null)

			// Closes the root element opened at the top of this method.
			xwrtr.WriteEndElement();

		}

		/// <summary>
		/// The cast throws InvalidCastException if value is not a CIP4MossoConnectionAttribute. The
		/// written text is parsed back so callers get an XElement.
		/// </summary>
		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			Serialize((CIP4MossoConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			XElement retValue = XElement.Parse(swrtr.ToString());
			return retValue;
		}


		/// <summary>
		/// Two values count as equal when their serialized XML text matches exactly. Because
		/// properties are always written in the same fixed order, equal property values give
		/// identical strings.
		/// </summary>
		public class EqualityComparer : System.Collections.Generic.IEqualityComparer<CIP4MossoConnectionAttribute>
		{
			public bool Equals(CIP4MossoConnectionAttribute x, CIP4MossoConnectionAttribute y)
			{
				return ((XElement)CIP4MossoConnectionAttribute_Serializer.SerializeToXElement(x, null)).ToString() == ((XElement)CIP4MossoConnectionAttribute_Serializer.SerializeToXElement(y, null)).ToString();
			}
			public int GetHashCode(CIP4MossoConnectionAttribute obj)
			{
				// Hashes the same string that Equals compares, so equal items always get equal
				// hash codes.
				return ((XElement)CIP4MossoConnectionAttribute_Serializer.SerializeToXElement(obj, null)).ToString().GetHashCode();
			}
		}

	}
}
