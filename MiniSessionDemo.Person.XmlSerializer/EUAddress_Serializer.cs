/*
 * Converts EUAddress values to and from XML and reads their properties by name. It works like the
 * base address serializer but adds PostCode and does no subtype dispatch. Address_Serializer hands
 * an EUAddress here whenever it meets one. Serialize names its element "EUAddress", which is the
 * local name Address_Serializer.DeSerialize looks for to route reading back here. Null properties
 * are not written, and on reading they keep a new EUAddress's initial values.
 */
namespace GALVELIA.Serializer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.XPath;
    using System.Xml;
    using System.Xml.Linq;

    using GALVELIA.Common;
    using GALVELIA.Item;
    using GALVELIA.Simple;

    using MiniSessionDemo;

public class EUAddress_Serializer : SerializerBaseType
{
/// <summary>
/// Created on the first GetKeys call and then reused; it is never filled.
/// </summary>
private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> _Keys;

public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, int>> GetKeys(){
	if (_Keys == null)
		{
			_Keys = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();


		}
	return _Keys;
}

/// <summary>
/// Unlike the base serializer there is no further type check; any name other than the four
/// properties, compared case-sensitively, gives null.
/// </summary>
public static object GetValueForPath(System.String[] path, int index, EUAddress item)
	{
		if (item == null)
			return null;

		switch (path[index])
		{
	 	case "City":
		    return item.City;

	 	case "Country":
		    return item.Country;

	 	case "PostCode":
		    return item.PostCode;

	 	case "Street":
		    return item.Street;

	default:
		    return null;
		}
	}

	public static EUAddress DeSerialize(XElement element, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, EUAddress defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		EUAddress ret = new EUAddress();

		
		// Each field falls back to its own current value, so a missing child leaves it as
		// constructed. Lookups are by name, so reading order is free.
		ret.PostCode = StringValue(element.Element(System.Xml.Linq.XName.Get("PostCode", Globals.cioNS)), ret.PostCode);
		ret.Street = StringValue(element.Element(System.Xml.Linq.XName.Get("Street", Globals.cioNS)), ret.Street);
		ret.City = StringValue(element.Element(System.Xml.Linq.XName.Get("City", Globals.cioNS)), ret.City);
		ret.Country = StringValue(element.Element(System.Xml.Linq.XName.Get("Country", Globals.cioNS)), ret.Country);




		return ret;
	}

	/// <summary>
	/// Each child becomes an EUAddress whatever its element name, since this method, unlike the
	/// base one, never checks names; no children give an empty list.
	/// </summary>
	internal static List<EUAddress> DeSerializeList(XElement element, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<EUAddress> defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		List<EUAddress> ret = new List<EUAddress>();

		foreach (XElement item in element.Elements())
		{
		    ret.Add(DeSerialize(item, StreamSeeds, propertyPath, null));
		}
		return ret;
	}

	/// <summary>
	/// A child without a Key attribute throws NullReferenceException when its Value is read. getKey
	/// turns the text into the key type.
	/// </summary>
	public static System.Collections.IDictionary DeSerializeDictionary(XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		System.Collections.IDictionary ret = getDictionary();

		foreach (XElement item in element.Elements())
		{
		    ret.Add(getKey(item.Attribute("Key").Value), DeSerialize(item, StreamSeeds, propertyPath, null));
		}
		return ret;
	}
	
	public static string SerializeItem(MiniSessionDemo.EUAddress value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		System.IO.StringWriter sw = new System.IO.StringWriter();
		XmlTextWriter xwrtr = new XmlTextWriter(sw);

		Serialize(value, null, xwrtr, StreamSeeds, "MiniSessionDemo.EUAddress", serializerWrapper);

		
		string ret = sw.ToString();

		return ret;
	}

	internal static void Serialize(MiniSessionDemo.EUAddress value, string keyValue, System.Xml.XmlTextWriter xwrtr, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		// The fixed name "EUAddress" is what lets the base deserializer choose this type, so it
		// must stay in step with Address_Serializer.DeSerialize. The unprefixed children fall
		// under this element's default namespace.
		xwrtr.WriteStartElement("EUAddress", Globals.cioNS);
		if (!string.IsNullOrEmpty(keyValue))
		    xwrtr.WriteAttributeString("Key", keyValue);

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
		if (value.PostCode != null)
		{
		    xwrtr.WriteStartElement("PostCode");
		    xwrtr.WriteElementString("String", value.PostCode);
		    xwrtr.WriteEndElement();
		}
		if (value.Street != null)
		{
		    xwrtr.WriteStartElement("Street");
		    xwrtr.WriteElementString("String", value.Street);
		    xwrtr.WriteEndElement();
		}

		xwrtr.WriteEndElement();
	}
}
}
