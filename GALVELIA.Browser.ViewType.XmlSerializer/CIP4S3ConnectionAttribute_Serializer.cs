/*
 * Converts CIP4S3ConnectionAttribute values to and from XML under Globals.cioNS, and reads their
 * properties by name. Serialize writes the element. SerializeItem and SerializeToXElement wrap it
 * to return text or a parsed XElement, and the nested EqualityComparer compares objects by that
 * text. DeSerialize reads AccessKey and SecretKey back from one element, and the list and
 * dictionary readers call it once per child element. GetKeys lazily fills and then caches a static
 * list that stays empty.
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
	public class CIP4S3ConnectionAttribute_Serializer: GALVELIA_Browser_SerializerBaseType
	{
		/// <summary>
		/// Null until GetKeys first runs. After that it is reused on every call.
		/// </summary>
		static List<KeyValuePair<string, int>> _Keys;
		/// <summary>
		/// Creates the empty list once; later calls return the cached instance.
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
		/// Resolves the single name path[index] against the item. A null item or an unmatched name
		/// returns null.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, CIP4S3ConnectionAttribute item)
		{
			if (item == null)
				return null;

			switch (path[index]) {
				case "AccessKey":
					return item.AccessKey;
				case "ProviderKind":
					return item.ProviderKind;
				case "SecretKey":
					return item.SecretKey;
				case "SerializerKind":
					return item.SerializerKind;
				case "TypeId":
					// Requesting TypeId always raises NotImplementedException.
					throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
			} // switch (path[index])
			return null;
		}

		/// <summary>
		/// A missing element returns defaultValue, while an element whose local name differs
		/// returns null.
		/// </summary>
		public static CIP4S3ConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4S3ConnectionAttribute defaultValue)
		{
			if (element == null)
				return defaultValue;

			if (element.Name.LocalName != "CIP4S3ConnectionAttribute")
				return null;

			CIP4S3ConnectionAttribute result = new CIP4S3ConnectionAttribute();
			// The new object's own value is the fallback, so a missing AccessKey or SecretKey
			// child leaves that field at its constructed value.
			result.AccessKey = SerializerBaseType.StringValue( element.Element(XName.Get("AccessKey", Globals.cioNS)), result.AccessKey );
			result.SecretKey = SerializerBaseType.StringValue( element.Element(XName.Get("SecretKey", Globals.cioNS)), result.SecretKey );
			return result;
		}

		/// <summary>
		/// Reads straight from element without the name check DeSerialize makes, and does not use
		/// itemElement.
		/// </summary>
		public static CIP4S3ConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
			CIP4S3ConnectionAttribute result = new CIP4S3ConnectionAttribute();
			result.AccessKey = SerializerBaseType.StringValue( element.Element(XName.Get("AccessKey", Globals.cioNS)), result.AccessKey );
			result.SecretKey = SerializerBaseType.StringValue( element.Element(XName.Get("SecretKey", Globals.cioNS)), result.SecretKey );
			return result;
		}

		/// <summary>
		/// Hands back previousVersion itself rather than a new object.
		/// </summary>
		public static CIP4S3ConnectionAttribute GetItemVersion(long versionTimestamp, CIP4S3ConnectionAttribute previousVersion)
		{
			CIP4S3ConnectionAttribute result = previousVersion;
			return result;
		} // GetItemVersion

		/// <summary>
		/// Builds a fresh object. Keys present in Values override, and absent keys copy from
		/// previousVersion. For example, {"SecretKey": "s"} gives SecretKey from "s" and AccessKey
		/// from previousVersion.
		/// </summary>
		public static CIP4S3ConnectionAttribute GetItemVersion(long versionTimestamp, CIP4S3ConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			CIP4S3ConnectionAttribute result = new CIP4S3ConnectionAttribute();
			if (Values.ContainsKey("AccessKey"))
				result.AccessKey = SerializerBaseType.StringValue( Values["AccessKey"].ToString(), result.AccessKey );
			else
				result.AccessKey = previousVersion.AccessKey;
			if (Values.ContainsKey("SecretKey"))
				result.SecretKey = SerializerBaseType.StringValue( Values["SecretKey"].ToString(), result.SecretKey );
			else
				result.SecretKey = previousVersion.SecretKey;
			return result;
		} // GetItemVersion

		internal static List<CIP4S3ConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4S3ConnectionAttribute> defaultValue)
		{
			if (element == null)
				return defaultValue;

			// Produces one entry per child, including null entries for children whose local name
			// does not match.
			List<CIP4S3ConnectionAttribute> result = new List<CIP4S3ConnectionAttribute>();
			foreach (XElement item in element.Elements())
				result.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}

		public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
		{
			if (element == null)
				return defaultValue;
			// The dictionary instance comes from the caller, and so does its handling of repeated
			// keys.
			var result = getDictionary();
			foreach (XElement item in element.Elements())
				result.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return result;
		}
		public static string SerializeItem(CIP4S3ConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
		{
			DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			// Serializes without a Key attribute and with versioning enabled.
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4S3ConnectionAttribute", serializerWrapper, true);
			return swrtr.ToString();
		}

		internal static void Serialize(CIP4S3ConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
		{
			xwrtr.WriteStartElement("CIP4S3ConnectionAttribute", Globals.cioNS);
			// The Key attribute is written only for a non-empty keyValue, matching what
			// DeSerializeDictionary reads.
			if (!string.IsNullOrEmpty(keyValue))
				xwrtr.WriteAttributeString("Key", keyValue);
			// Properties go out in a fixed order, and null strings are skipped.
			if (value.AccessKey != null)
			{
				xwrtr.WriteStartElement("AccessKey");
				xwrtr.WriteElementString("String", value.AccessKey );
				xwrtr.WriteEndElement();
			} // if (value.AccessKey != null)
			// Enum properties are written as their names and skipped when their value is zero.
			if (value.ProviderKind != (ProviderTypesEnum)0)
			{
				xwrtr.WriteStartElement("ProviderKind");
				xwrtr.WriteElementString("ProviderTypesEnum", ((ProviderTypesEnum)value.ProviderKind).ToString() );
				xwrtr.WriteEndElement();
			} // if (value.ProviderKind != (ProviderTypesEnum)0)
			if (value.SecretKey != null)
			{
				xwrtr.WriteStartElement("SecretKey");
				xwrtr.WriteElementString("String", value.SecretKey );
				xwrtr.WriteEndElement();
			} // if (value.SecretKey != null)
			if (value.SerializerKind != (SerializerKindEnum)0)
			{
				xwrtr.WriteStartElement("SerializerKind");
				xwrtr.WriteElementString("SerializerKindEnum", ((SerializerKindEnum)value.SerializerKind).ToString() );
				xwrtr.WriteEndElement();
			} // if (value.SerializerKind != (SerializerKindEnum)0)

			// Ends the root element begun at the start of the method.
			xwrtr.WriteEndElement();

		}

		/// <summary>
		/// The value is cast to CIP4S3ConnectionAttribute, which throws for any other type. The
		/// text is then parsed into an XElement.
		/// </summary>
		public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
		{
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
			Serialize((CIP4S3ConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			XElement retValue = XElement.Parse(swrtr.ToString());
			return retValue;
		}


		/// <summary>
		/// Equality and hashing both rest on the serialized XML string, so two objects match only
		/// when every written property matches.
		/// </summary>
		public class EqualityComparer : System.Collections.Generic.IEqualityComparer<CIP4S3ConnectionAttribute>
		{
			public bool Equals(CIP4S3ConnectionAttribute x, CIP4S3ConnectionAttribute y)
			{
				return ((XElement)CIP4S3ConnectionAttribute_Serializer.SerializeToXElement(x, null)).ToString() == ((XElement)CIP4S3ConnectionAttribute_Serializer.SerializeToXElement(y, null)).ToString();
			}
			public int GetHashCode(CIP4S3ConnectionAttribute obj)
			{
				// Uses the same string as Equals, which keeps hash codes consistent with equality.
				return ((XElement)CIP4S3ConnectionAttribute_Serializer.SerializeToXElement(obj, null)).ToString().GetHashCode();
			}
		}

	}
}
