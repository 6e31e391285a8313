/*
 * Converts Person values to and from XML, reads their properties by path, and derives a Person's
 * external ID from its name. SerializeItem wraps the Person element in an Item envelope. The
 * envelope carries status fields and the ExternalID. Reading accepts either that envelope or a
 * bare Person element; with the envelope, the Person data is its last child. Address values are
 * delegated to Address_Serializer, which picks the concrete address type. List and dictionary
 * readers add an index or key to the property path of each entry.
 */
namespace GALVELIA.Serializer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.XPath;
    using System.Xml;
    using System.Xml.Linq;

    using GALVELIA.Common;
    using GALVELIA.Item;
    using GALVELIA.Simple;

    using MiniSessionDemo;

public class Person_Serializer : SerializerBaseType
{
/// <summary>
/// One entry, pairing "name" with 0, built on the first call and cached; it matches the single part
/// GetExternalIDForObject uses.
/// </summary>
private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> _Keys;

public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, int>> GetKeys(){
	if (_Keys == null)
		{
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> theKeys = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
		theKeys.Add(new System.Collections.Generic.KeyValuePair<string, int>("name", 0));


			_Keys = theKeys;
		}
	return _Keys;
}

public static object GetValueForPath(System.String[] path, int index, Person item)
	{
		if (item == null)
			return null;
	// "ExternalID" is recognized only as the first path segment; deeper it falls to the switch and
	// gives null.
	if (index == 0 && path[0] == "ExternalID")
		   return GetExternalIDForObject(item);

		switch (path[index])
		{
	 	// The path moves one step into the address, so {"Address","City"} at index 0 returns the
	 	// city; a null Address gives null.
	 	case "Address":
		    return Address_Serializer.GetValueForPath(path, index + 1, item.Address);

	 	case "BirthDate":
		    return item.BirthDate;

	 	case "Description":
		    return item.Description;

	 	case "name":
		    return item.name;

	 	case "Tags":
		    throw new System.NotImplementedException("IList properties are not supported in expressions at this time: Tags");

	default:
		    return null;
		}
	}


/// <summary>
/// The ID is built from the name child, with an empty string if that child is missing. If
/// ExternalIDFromParts yields null, the ExternalID child of the envelope itself is used. That is
/// the element SerializeItem writes.
/// </summary>
public static GALVELIA.Common.ExternalIDType GetExternalID(System.Xml.Linq.XElement itemElement)
	{
		XElement containerElement = null;

		if (itemElement.Name == System.Xml.Linq.XName.Get("Item", Globals.ciiNS))
		{
		    containerElement = itemElement.LastElement();
		}
		else
		{
		    containerElement = itemElement;
		}

	GALVELIA.Common.ExternalIDType externalID;

	System.Collections.Generic.List<object> parts = new System.Collections.Generic.List<object>();

	parts.Add(StringValue(containerElement.Element(System.Xml.Linq.XName.Get("name", Globals.cioNS)), string.Empty));

	externalID = GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
	if (externalID == null)
	    return ExternalIDType.ExternalIDFromEscapedString(StringValue(itemElement.Element(System.Xml.Linq.XName.Get("ExternalID", Globals.ciiNS)), string.Empty));
	else
	    return externalID;
	}


	public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(MiniSessionDemo.Person value)
	{
		GALVELIA.Common.ExternalIDType externalID;
		
		System.Collections.Generic.List<object> parts = new System.Collections.Generic.List<object>();
		
		parts.Add(value.name);
		
		externalID = GALVELIA.Common.ExternalIDType.ExternalIDFromParts(parts);
		return externalID;
	}


	public static Person DeSerialize(XElement itemElement, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
	{
		return DeSerialize(itemElement, StreamSeeds, propertyPath, null);
	}

	public static Person DeSerialize(XElement itemElement, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, Person defaultValue)
	{
		XElement containerElement = null;

		// The Person element is the envelope's last child because SerializeItem writes it after
		// the status fields. The path is reset to the root name SerializeItem uses.
		if (itemElement.Name == System.Xml.Linq.XName.Get("Item", Globals.ciiNS))
		{
		    containerElement = itemElement.LastElement();
		        propertyPath = "MiniSessionDemo.Person";
		}
		else
		{
		    containerElement = itemElement;
		}

		MiniSessionDemo.Person ret = new MiniSessionDemo.Person();

		
		ret.name = StringValue(GetExternalIDFromElements("name", containerElement, itemElement, GetExternalID), ret.name);
		// Without an Address element the address keeps its value: FirstElement and DeSerialize pass
		// null through. Otherwise its first child picks the address kind.
		ret.Address = Address_Serializer.DeSerialize(containerElement.Element(System.Xml.Linq.XName.Get("Address", Globals.cioNS)).FirstElement(), StreamSeeds, propertyPath + ".Address", ret.Address);

		ret.BirthDate = DateTimeValue(containerElement.Element(System.Xml.Linq.XName.Get("BirthDate", Globals.cioNS)), ret.BirthDate);
		ret.Tags = ListValues<string>(containerElement.Element(System.Xml.Linq.XName.Get("Tags", Globals.cioNS)));
		ret.Description = StringValue(containerElement.Element(System.Xml.Linq.XName.Get("Description", Globals.cioNS)), ret.Description);




		return ret ?? defaultValue;
	}

	internal static List<Person> DeSerializeList(XElement element, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<Person> defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		List<Person> ret = new List<Person>();

		int index = 0;
		foreach (XElement item in element.Elements())
		{
		    // Each entry gets its position in the path, e.g. "People" becomes "People[0]",
		    // "People[1]". Each item may itself be an envelope, which resets the path.
		    ret.Add(DeSerialize(item, StreamSeeds, propertyPath + "[" + index++ + "]"));
		}
		return ret;
	}

	public static System.Collections.IDictionary DeSerializeDictionary(XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
	{
		if (element == null)
		{
		    return defaultValue;
		}
		System.Collections.IDictionary ret = getDictionary();

		foreach (XElement item in element.Elements())
		{
		    // getKey runs twice per child, once for the entry and once for the path. Key "bob"
		    // under "People" gives "People[bob]".
		    ret.Add(getKey(item.Attribute("Key").Value), DeSerialize(item, StreamSeeds, propertyPath + "[" + getKey(item.Attribute("Key").Value) + "]"));
		}
		return ret;
	}


	/// <summary>
	/// Each entry holds only the target's external ID; no Person is loaded. A missing element gives
	/// null, not an empty list.
	/// </summary>
	public static System.Collections.Generic.List<CIP4ReferenceType<Person>> DeSerializeReferenceList(XElement element)
	{
		if (element == null)
		{
		    return null;
		}
		System.Collections.Generic.List<CIP4ReferenceType<Person>> ret = new System.Collections.Generic.List<CIP4ReferenceType<Person>>();

		foreach (XElement item in element.Elements())
		{
		CIP4ReferenceType<Person> theItem = new CIP4ReferenceType<Person>();
		theItem.TargetExternalID = GetExternalIdFromReferenceElement(item);

		    ret.Add(theItem);
		}
		return ret;
	}

	public static CIP4ReferenceType<Person> MakeCIP4Reference(XElement element, CIP4ReferenceType<Person> defaultValue)
	{
		string refExternalID = GetExternalIdFromReferenceElement(element);
		// A null or empty ID yields defaultValue instead of a reference.
		if (!string.IsNullOrEmpty(refExternalID))
		{
		    CIP4ReferenceType<Person> theReference = new CIP4ReferenceType<Person>();
		    theReference.TargetExternalID = refExternalID;
		    return theReference;
		}
		return defaultValue;
	}

	public static string SerializeItem(MiniSessionDemo.Person value, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		System.IO.StringWriter sw = new System.IO.StringWriter();
		XmlTextWriter xwrtr = new XmlTextWriter(sw);

		// The envelope children are written before the Person element, so the Person ends up last,
		// which is what the readers rely on.
		xwrtr.WriteStartElement("Item", Globals.ciiNS);
		xwrtr.WriteElementString("Valid", "1");
		xwrtr.WriteElementString("ItemStatus", "100");
		
		xwrtr.WriteElementString("ExternalID", GetExternalIDForObject(value).ToString());
		// The local time in round-trip form keeps its offset.
		xwrtr.WriteElementString("ModifiedDate", System.Xml.XmlConvert.ToString(System.DateTime.Now, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));

		Serialize(value, null, xwrtr, StreamSeeds, "MiniSessionDemo.Person", serializerWrapper);

		xwrtr.WriteEndElement();

		
		string ret = sw.ToString();

		return ret;
	}


	internal static void Serialize(MiniSessionDemo.Person value, string keyValue, System.Xml.XmlTextWriter xwrtr, System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper)
	{
		xwrtr.WriteStartElement("Person", Globals.cioNS);
		if (!string.IsNullOrEmpty(keyValue))
		    xwrtr.WriteAttributeString("Key", keyValue);

		if (value.Address != null)
		{
		// The wrapper holds the concrete address element, e.g.
		// <Address><EUAddress>…</EUAddress></Address>, so the reader takes its first child.
		xwrtr.WriteStartElement("Address");
		    Address_Serializer.Serialize(value.Address, null, xwrtr, StreamSeeds, propertyPath + ".Address", serializerWrapper);
		xwrtr.WriteEndElement();
		}
		// A BirthDate equal to DateTime's default is not written, so on reading it comes back as a
		// new Person's value.
		if (value.BirthDate != default(System.DateTime))
		{
		    xwrtr.WriteStartElement("BirthDate");
		    xwrtr.WriteElementString("DateTime", System.Xml.XmlConvert.ToString(value.BirthDate, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
		    xwrtr.WriteEndElement();
		}
		if (value.Description != null)
		{
		    xwrtr.WriteStartElement("Description");
		    xwrtr.WriteElementString("String", value.Description);
		    xwrtr.WriteEndElement();
		}
		if (value.name != null)
		{
		    xwrtr.WriteStartElement("name");
		    xwrtr.WriteElementString("String", value.name);
		    xwrtr.WriteEndElement();
		}
		// An empty list is omitted like a null one. Count records the number of String children
		// that follow.
		if (value.Tags != null && value.Tags.Count() > 0)
		{
		    xwrtr.WriteStartElement("Tags");
		    xwrtr.WriteAttributeString("Count", value.Tags.Count().ToString());
		    foreach (System.String theValue in value.Tags)
		    {
		        xwrtr.WriteElementString("String", theValue);
		    }
		    xwrtr.WriteEndElement();
		}

		xwrtr.WriteEndElement();
	}
}
}
