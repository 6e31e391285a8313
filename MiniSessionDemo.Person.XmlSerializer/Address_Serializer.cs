/*
 * Converts Address values to and from XML and reads their properties by name. Every entry point
 * first checks for the EUAddress and USAddress subtypes and hands them to their own serializers.
 * It checks the runtime type when writing or reading properties, and the element's local name when
 * reading XML, so only a plain Address is handled here. Serialize writes the element names that
 * DeSerialize reads back. A null property is left out of the XML and later keeps the value a new
 * Address starts with.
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

public class Address_Serializer : SerializerBaseType
{
/// <summary>
/// Created once by GetKeys and returned on every later call; nothing is ever added to it, so it
/// stays empty.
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
/// index must lie inside path, and names match case-sensitively; a null item or an unknown name
/// gives null. A subtype goes on with the same index, so a Person path {"Address","PostCode"}
/// reaching here at index 1 returns an EUAddress's PostCode.
/// </summary>
public static object GetValueForPath(System.String[] path, int index, Address item)
	{
		if (item == null)
			return null;

		if (item is EUAddress)
		    return EUAddress_Serializer.GetValueForPath(path, index, (EUAddress)item);
		if (item is USAddress)
		    return USAddress_Serializer.GetValueForPath(path, index, (USAddress)item);

		switch (path[index])
		{
	 	case "City":
		    return item.City;

	 	case "Country":
		    return item.Country;

	 	case "Street":
		    return item.Street;

	default:
		    return null;
		}
	}

	public static Address DeSerialize(XElement element, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, Address defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		// Only the local name is compared, so the subtype is chosen whatever namespace the element
		// has; it gets null instead of defaultValue.
		if (element.Name.LocalName == "EUAddress")
		    return EUAddress_Serializer.DeSerialize(element, StreamSeeds, propertyPath, null);
		if (element.Name.LocalName == "USAddress")
		    return USAddress_Serializer.DeSerialize(element, StreamSeeds, propertyPath, null);

		Address ret = new Address();

		
		// Element finds children by name, so this order need not match the order Serialize writes
		// them in; a missing child leaves the field as a new Address has it.
		ret.Street = StringValue(element.Element(System.Xml.Linq.XName.Get("Street", Globals.cioNS)), ret.Street);
		ret.City = StringValue(element.Element(System.Xml.Linq.XName.Get("City", Globals.cioNS)), ret.City);
		ret.Country = StringValue(element.Element(System.Xml.Linq.XName.Get("Country", Globals.cioNS)), ret.Country);




		return ret;
	}

	/// <summary>
	/// Each child picks its own subtype, so one list can mix address kinds; all entries share one
	/// propertyPath.
	/// </summary>
	internal static List<Address> DeSerializeList(XElement element, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<Address> defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		List<Address> ret = new List<Address>();

		foreach (XElement item in element.Elements())
		{
		    ret.Add(DeSerialize(item, StreamSeeds, propertyPath, null));
		}
		return ret;
	}

	/// <summary>
	/// Every child needs a Key attribute, or reading its Value throws NullReferenceException; what
	/// a repeated key does is up to the dictionary getDictionary returns.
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
	
	public static string SerializeItem(MiniSessionDemo.Address value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		System.IO.StringWriter sw = new System.IO.StringWriter();
		XmlTextWriter xwrtr = new XmlTextWriter(sw);

		Serialize(value, null, xwrtr, StreamSeeds, "MiniSessionDemo.Address", serializerWrapper);

		
		string ret = sw.ToString();

		return ret;
	}

	internal static void Serialize(MiniSessionDemo.Address value, string keyValue, System.Xml.XmlTextWriter xwrtr, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		if (value is EUAddress)
		{
		    EUAddress_Serializer.Serialize((EUAddress)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper);
		    return;
		}
		if (value is USAddress)
		{
		    USAddress_Serializer.Serialize((USAddress)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper);
		    return;
		}
		// Children below are written without a namespace, so in the text they fall under the
		// default namespace this element declares, which is where DeSerialize looks for them.
		xwrtr.WriteStartElement("Address", Globals.cioNS);
		if (!string.IsNullOrEmpty(keyValue))
		    xwrtr.WriteAttributeString("Key", keyValue);

		// Each value sits in a String child, e.g. <City><String>Paris</String></City>.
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

		xwrtr.WriteEndElement();
	}
}
}
