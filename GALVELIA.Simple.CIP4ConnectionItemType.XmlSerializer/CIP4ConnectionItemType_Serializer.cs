/*
 * Converts CIP4ConnectionItemType values to and from XML, and identifies each item by an external
 * ID built from its Name alone. SerializeItem wraps the element written by Serialize in an Item
 * envelope in the ciiNS namespace, with Valid, ItemStatus and ExternalID children. DeSerialize
 * accepts either that envelope or the bare content element. SetProperties then rebuilds Name and
 * hands Connection to CIP4ConnectionAttribute_Serializer. The same Name-based external ID drives
 * GetValueForPath, the nested EqualityComparer and the ExternalID fallback in GetExternalID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
    public class CIP4ConnectionItemType_Serializer : GALVELIA_Simple_SerializerBaseType
    {
        /// <summary>
        /// Built on the first GetKeys call and reused afterwards; pairs each key property name with
        /// its position among the external ID parts, here only Name at position 0.
        /// </summary>
        static List<KeyValuePair<string, int>> _Keys;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                List<KeyValuePair<string, int>> keys = new List<KeyValuePair<string, int>>();
                keys.Add(new KeyValuePair<string, int>("Name", 0));
                _Keys = keys;
            }
            return _Keys;
        }

        /// <summary>
        /// Walks path one segment at a time, starting at index. For example, ["Connection","X"] at
        /// index 0 is not "ExternalID", matches "Connection", and recurses into the attribute
        /// serializer at index 1. Unknown segments return null, and a null item ends the walk with
        /// null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4ConnectionItemType item)
        {
            if (item == null) return null;
            if (index == 0)
            {
                // "ExternalID" is only recognised as the first segment; at any deeper index it
                // falls through to the second switch and yields null.
                switch (path[0])
                {
                    case "ExternalID": return GetExternalIDForObject(item);
                }
            }
            switch (path[index])
            {
                case "Connection": return CIP4ConnectionAttribute_Serializer.GetValueForPath(path, index +1, item.Connection);
                case "Name": return item.Name;
            }
            return null;
        }
        /// <summary>
        /// Builds the ID from the content's Name/String child, which is the shape Serialize writes.
        /// When ExternalIDFromParts returns null, it falls back to the escaped ExternalID child of
        /// the element passed in.
        /// </summary>
        public static ExternalIDType GetExternalID(XElement itemElement)
        {
            XElement contentElement = null;
            if (itemElement.Name == XName.Get("Item", Globals.ciiNS))
            {
                // The content is the last child because SerializeItem writes Valid, ItemStatus and
                // ExternalID before the content element.
                contentElement = itemElement.LastElement();
            }
            else contentElement = itemElement;
            List<object> values = new List<object>();
            values.Add(StringValue(contentElement.Elements(XName.Get("Name", Globals.cioNS)).Elements(XName.Get("String", Globals.cioNS)).FirstOrDefault(), string.Empty));

            ExternalIDType toReturn = ExternalIDType.ExternalIDFromParts(values);
            // The fallback reads ExternalID from itemElement, the envelope, not from
            // contentElement.
            if (toReturn == null) return ExternalIDType.ExternalIDFromEscapedString(StringValue(itemElement.Element(XName.Get("ExternalID", Globals.ciiNS)), string.Empty));
            else return toReturn;
        }

        /// <summary>
        /// The parts list holds only Name, matching position 0 in GetKeys. value must not be null,
        /// since value.Name is read directly.
        /// </summary>
        public static ExternalIDType GetExternalIDForObject(CIP4ConnectionItemType value)
        {
            List<object> values = new List<object>();
            values.Add(value.Name);

            return ExternalIDType.ExternalIDFromParts(values);
        }

        public static CIP4ConnectionItemType DeSerialize(DateTime versionTimestamp, object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath)
        {
            return DeSerialize(versionTimestamp, itemData, StreamSeeds, propertyPath, null);
        }

        /// <summary>
        /// itemData goes through GetXmlData first, and a null result returns defaultValue.
        /// </summary>
        public static CIP4ConnectionItemType DeSerialize(DateTime versionTimestamp, object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, CIP4ConnectionItemType defaultValue)
        {
            XElement element = GetXmlData(itemData);
            if (element == null) return defaultValue;
            XElement contentElement = null;

            if (element.Name == XName.Get("Item", Globals.ciiNS))
            {
                contentElement = element.LastElement();
                // For an envelope, the property path restarts at the type's full name, the same
                // root that SerializeItem passes to Serialize.
                propertyPath = "GALVELIA.Simple.CIP4ConnectionItemType";

            }
            else
                contentElement = element;
            // A root with another local name returns null, not defaultValue.
            if (contentElement.Name.LocalName != "CIP4ConnectionItemType") return null;
            // The whole element, envelope or content, is passed as itemElement so that the Name
            // lookup can fall back to the envelope's ExternalID.
            CIP4ConnectionItemType toReturn = SetProperties(versionTimestamp, element, contentElement, StreamSeeds, propertyPath);
            return toReturn == null ? defaultValue : toReturn;
        }

        /// <summary>
        /// itemElement may be null, since DeSerializeFromXElement passes null for it.
        /// </summary>
        public static CIP4ConnectionItemType SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath)
        {
            CIP4ConnectionItemType newValue = new CIP4ConnectionItemType();

            // Name is read through GetExternalIDFromElements with GetExternalID as the reader; the
            // new instance's own Name is the fallback.
            newValue.Name = StringValue(GetExternalIDFromElements("Name", element, itemElement, GetExternalID), newValue.Name);

            // A missing Connection element keeps the new instance's Connection: FirstElement and
            // DeSerialize both pass a null element through.
            newValue.Connection = CIP4ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element.Element(XName.Get("Connection", Globals.cioNS)).FirstElement(), StreamSeeds, propertyPath + ".Connection", newValue.Connection);
            return newValue;
        }


        /// <summary>
        /// Returns previousVersion itself; versionTimestamp is not used.
        /// </summary>
        public static CIP4ConnectionItemType GetItemVersion(long versionTimestamp, CIP4ConnectionItemType previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Only Name is set: it comes from Values when that key is present, otherwise from
        /// previousVersion, which must then be non-null. Connection stays as a new instance creates
        /// it.
        /// </summary>
        public static CIP4ConnectionItemType GetItemVersion(long versionTimestamp, CIP4ConnectionItemType previousVersion, Dictionary<string, object> Values)
        {
            CIP4ConnectionItemType newValue = new CIP4ConnectionItemType();

            if (Values.ContainsKey("Name"))
                newValue.Name = SerializerBaseType.StringValue(Values["Name"].ToString(), newValue.Name);
            else
                newValue.Name = previousVersion.Name;

            return newValue;
        }

        /// <summary>
        /// Children are numbered in document order, so the paths read [0], [1] and so on because
        /// p++ post-increments. A child that does not deserialize adds a null entry, because the
        /// four-argument DeSerialize defaults to null.
        /// </summary>
        internal static List<CIP4ConnectionItemType> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, List<CIP4ConnectionItemType> defaultValue)
        {
            if (element == null) return defaultValue;
            List<CIP4ConnectionItemType> toReturn = new List<CIP4ConnectionItemType>();
            int p = 0;
            foreach (XElement e in element.Elements())
            {
                toReturn.Add(DeSerialize(versionTimestamp, e, StreamSeeds, propertyPath + "[" + p++ + "]"));
            }
            return toReturn;
        }


        /// <summary>
        /// The caller supplies the dictionary factory and the key converter. Every child needs a
        /// Key attribute, as written by Serialize with keyValue, or reading .Value throws. getKey
        /// runs twice per child, and IDictionary.Add rejects a duplicate key.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, 
            GetDictionaryDelegate getDictionary, GetKeyDelegate getKey,
            Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, IDictionary defaultValue)
        {


            if (element == null) return defaultValue;
            IDictionary toReturn = getDictionary();
            foreach (XElement e in element.Elements())
            {
                toReturn.Add(getKey(e.Attribute("Key").Value), DeSerialize(versionTimestamp, e, StreamSeeds, propertyPath + "[" + getKey(e.Attribute("Key").Value) + "]"));
            }
            return toReturn;

        }
        /// <summary>
        /// A null element gives null, not an empty list. Each child only sets TargetExternalID, and
        /// no target is deserialized.
        /// </summary>
        public static List<CIP4ReferenceType<CIP4ConnectionItemType>> DeSerializeReferenceList(XElement element)
        {
            if (element == null) return null;
            List<CIP4ReferenceType<CIP4ConnectionItemType>> toReturn = new List<CIP4ReferenceType<CIP4ConnectionItemType>>();
            foreach (XElement e in element.Elements())
            {
                CIP4ReferenceType<CIP4ConnectionItemType> refType = new CIP4ReferenceType<CIP4ConnectionItemType>();
                refType.TargetExternalID = GetExternalIdFromReferenceElement(e);
                toReturn.Add(refType);
            }
            return toReturn;
        }

        /// <summary>
        /// A null or empty ID returns defaultValue instead of an empty reference.
        /// </summary>
        public static CIP4ReferenceType<CIP4ConnectionItemType> MakeCIP4Reference(XElement element, CIP4ReferenceType<CIP4ConnectionItemType> defaultValue)
        {
            string id = GetExternalIdFromReferenceElement(element);
            
            if(!(String.IsNullOrEmpty(id)))
            {
                CIP4ReferenceType<CIP4ConnectionItemType> refType = new CIP4ReferenceType<CIP4ConnectionItemType>();
                refType.TargetExternalID = id;
                return refType;
            }
            return defaultValue;
        }

        /// <summary>
        /// The envelope order matters, because readers take the last child of Item as the content.
        /// Valid and ItemStatus are fixed at "1" and "100".
        /// </summary>
        public static string SerializeItem(CIP4ConnectionItemType value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(stringWriter);
            xwrtr.WriteStartElement("Item", Globals.ciiNS);
            xwrtr.WriteElementString("Valid", "1");
            xwrtr.WriteElementString("ItemStatus", "100");
            xwrtr.WriteElementString("ExternalID", GetExternalIDForObject(value).ToString());
            // Versioning is on here, and the root property path matches the one DeSerialize sets
            // for an envelope.
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4ConnectionItemType", serializerWrapper, true);
            xwrtr.WriteEndElement();
            return stringWriter.ToString();
        }


        /// <summary>
        /// keyValue becomes the Key attribute that DeSerializeDictionary reads back. Null members
        /// are skipped, so on reading they keep a new instance's values.
        /// </summary>
        internal static void Serialize(CIP4ConnectionItemType value, string keyValue, System.Xml.XmlTextWriter xwrtr,  Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, String propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4ConnectionItemType", Globals.cioNS);
            if (!String.IsNullOrEmpty(keyValue)) xwrtr.WriteAttributeString("Key", keyValue);
            if (value.Connection != null)
            {
                xwrtr.WriteStartElement("Connection");
                CIP4ConnectionAttribute_Serializer.Serialize(value.Connection, null, xwrtr, StreamSeeds, propertyPath + ".Connection", serializerWrapper, doVersioning);
                xwrtr.WriteEndElement();
            }
            if (value.Name != null)
            {
                // Name is wrapped in a String child, the path that GetExternalID reads.
                xwrtr.WriteStartElement("Name");
                xwrtr.WriteElementString("String", value.Name);
                xwrtr.WriteEndElement();
            }

            xwrtr.WriteEndElement();

        }

  /// <summary>
  /// Writes with no stream seeds, no property path and versioning off, then parses the text into an
  /// XElement.
  /// </summary>
  public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
  {
    StringWriter stringWriter = new StringWriter();
    XmlTextWriter xwrtr = new XmlTextWriter(stringWriter);  
    Serialize((CIP4ConnectionItemType)value, null, xwrtr, null, null, serializerWrapper, false );
    XElement el = XElement.Parse(stringWriter.ToString());
    return el;
  }


        /// <summary>
        /// Two items are equal when their external ID strings match, that is, when their Names
        /// match, whatever their Connection. The hash comes from the same string, so it stays
        /// consistent with Equals.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4ConnectionItemType>
        {
            #region IEqualityComparer<CIP4ConnectionItemType> Members

            public bool Equals(CIP4ConnectionItemType x, CIP4ConnectionItemType y)
            {
                return GetExternalIDForObject(x).ToString() == GetExternalIDForObject(y).ToString();
            }

            public int GetHashCode(CIP4ConnectionItemType obj)
            {
                return GetExternalIDForObject(obj).ToString().GetHashCode();
            }

            #endregion
        }

    }

}
