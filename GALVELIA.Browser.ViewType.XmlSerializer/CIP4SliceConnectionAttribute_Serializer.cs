/*
 * Converts CIP4SliceConnectionAttribute values to and from XML and looks up their properties by
 * name, handing CIP4GenericSliceConnectionAttribute and CIP4MongoDBSliceConnectionAttribute off to
 * their own serializers. GetValueForPath and Serialize choose by the item's runtime type and
 * DeSerialize by the element's local name; the base-class code runs only when neither subtype
 * matches. SerializeItem and SerializeToXElement wrap Serialize, and the nested EqualityComparer
 * compares their output. DeSerializeList and DeSerializeDictionary call DeSerialize for each
 * child, so subtype elements inside lists and dictionaries come back as subtype instances. Reading
 * restores Basket and BasketIndex, while writing also emits ProviderKind and SerializerKind.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using GALVELIA.Simple;
using GALVELIA.Common;

namespace GALVELIA.Serializer
{
    public class CIP4SliceConnectionAttribute_Serializer:GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType
    {
        /// <summary>
        /// Shared by every caller through GetKeys, which creates it on first request; nothing in
        /// this class adds entries, so it stays empty.
        /// </summary>
        private static List<KeyValuePair<string, int>> _Keys;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }
        /// <summary>
        /// Only path[index] is resolved. Unlisted names and a null item return null, and index must
        /// lie inside path.
        /// </summary>
        public static object GetValueForPath(String[] path, int index, CIP4SliceConnectionAttribute item)
        {
            if (item == null) return null;
            // The subtype checks run first and the first match returns, so a subtype instance
            // never reaches the base switch below.
            if (item is CIP4GenericSliceConnectionAttribute) return CIP4GenericSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (CIP4GenericSliceConnectionAttribute)item);
            if (item is CIP4MongoDBSliceConnectionAttribute) return CIP4MongoDBSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (CIP4MongoDBSliceConnectionAttribute)item);
            switch (path[index])
            {
            default:
                return null;
            case "BasketIndex":
                return item.BasketIndex;
            case "Basket":
                return item.Basket;
            case "ProviderKind":
                return item.ProviderKind;
            case "SerializerKind":
                return item.SerializerKind;
            case "TypeId":
                 // TypeId is rejected with NotImplementedException instead of returning null.
                 throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
            }
        }
        /// <summary>
        /// A missing element returns defaultValue. Subtype element names are forwarded with a null
        /// default, any other foreign name returns null, and only a CIP4SliceConnectionAttribute
        /// element is read here. Unread properties keep the constructor's values, which also serve
        /// as the fallbacks for missing children.
        /// </summary>
        public static CIP4SliceConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4SliceConnectionAttribute defaultValue)
        {
            if (element == null) return defaultValue;
            if (element.Name.LocalName == "CIP4GenericSliceConnectionAttribute") return CIP4GenericSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath,  null);
            if (element.Name.LocalName == "CIP4MongoDBSliceConnectionAttribute") return CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath,  null);
            if (element.Name.LocalName != "CIP4SliceConnectionAttribute") return null;

            CIP4SliceConnectionAttribute _CIP4SliceConnectionAttribute = new CIP4SliceConnectionAttribute();
            _CIP4SliceConnectionAttribute.Basket = StringValue(element.Element(XName.Get("Basket", GALVELIA.Common.Globals.cioNS)), _CIP4SliceConnectionAttribute.Basket);
            _CIP4SliceConnectionAttribute.BasketIndex = StringValue(element.Element(XName.Get("BasketIndex", GALVELIA.Common.Globals.cioNS)), _CIP4SliceConnectionAttribute.BasketIndex);
            return _CIP4SliceConnectionAttribute;
        }
        /// <summary>
        /// Reads the same two children without checking the name, so element must be non-null; the
        /// other parameters are not used.
        /// </summary>
        public static CIP4SliceConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4SliceConnectionAttribute _CIP4SliceConnectionAttribute = new CIP4SliceConnectionAttribute();
            _CIP4SliceConnectionAttribute.Basket = StringValue(element.Element(XName.Get("Basket", GALVELIA.Common.Globals.cioNS)), _CIP4SliceConnectionAttribute.Basket);
            _CIP4SliceConnectionAttribute.BasketIndex = StringValue(element.Element(XName.Get("BasketIndex", GALVELIA.Common.Globals.cioNS)), _CIP4SliceConnectionAttribute.BasketIndex); return _CIP4SliceConnectionAttribute;
        }

        /// <summary>
        /// With no changed values, the previous version is returned as the same instance.
        /// </summary>
        public static CIP4SliceConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4SliceConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Each property found in Values is parsed from its ToString text, and every other property
        /// is copied from previousVersion. For example, Values {"Basket": "x"} gives Basket "x"
        /// with the previous BasketIndex. previousVersion must be non-null when a key is missing.
        /// The result is always a base instance, even when previousVersion is a subtype.
        /// </summary>
        public static CIP4SliceConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4SliceConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4SliceConnectionAttribute _CIP4SliceConnectionAttribute = new CIP4SliceConnectionAttribute();
            if (Values.ContainsKey("Basket")) _CIP4SliceConnectionAttribute.Basket = StringValue(Values["Basket"].ToString(), _CIP4SliceConnectionAttribute.Basket); else _CIP4SliceConnectionAttribute.Basket = previousVersion.Basket;
            if (Values.ContainsKey("BasketIndex")) _CIP4SliceConnectionAttribute.BasketIndex = StringValue(Values["BasketIndex"].ToString(), _CIP4SliceConnectionAttribute.BasketIndex); else _CIP4SliceConnectionAttribute.BasketIndex = previousVersion.BasketIndex;
            
            return _CIP4SliceConnectionAttribute;
        }

       
        /// <summary>
        /// Produces one entry per child element in document order; a child with an unrecognised
        /// name becomes a null entry. A missing element returns defaultValue, while an empty one
        /// returns an empty list.
        /// </summary>
        internal static List<CIP4SliceConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4SliceConnectionAttribute> defaultValue)
        {
            if (element == null) return defaultValue;
            List<CIP4SliceConnectionAttribute> _CIP4SliceConnectionAttributeList=new List<CIP4SliceConnectionAttribute>();
            foreach (XElement item in element.Elements())
            {
                _CIP4SliceConnectionAttributeList.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }
            return _CIP4SliceConnectionAttributeList;
        }
        

        /// <summary>
        /// getDictionary supplies the collection and getKey converts each child's Key attribute; a
        /// child lacking that attribute throws NullReferenceException. What a repeated key does
        /// depends on the IDictionary returned.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null) return defaultValue;
            IDictionary _CIP4SliceConnectionAttributeDictionaryList = getDictionary();
            foreach (XElement item in element.Elements())
            {
                _CIP4SliceConnectionAttributeDictionaryList.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }
            return _CIP4SliceConnectionAttributeDictionaryList;
        }
        /// <summary>
        /// Writes no Key attribute; the type name passed as propertyPath and the versioning flag
        /// are forwarded to Serialize.
        /// </summary>
        public static string SerializeItem(CIP4SliceConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            DateTime dt = new DateTime(DateTime.Now.Ticks);
            StringWriter strm = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(strm);
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4SliceConnectionAttribute", serializerWrapper, true);
            return strm.ToString();
        }

        /// <summary>
        /// value must be non-null, since a null value fails both type tests and the base branch
        /// then reads its properties.
        /// </summary>
        internal static void Serialize(CIP4SliceConnectionAttribute value, String keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {
            // keyValue is forwarded so that subtype elements inside a dictionary still carry their
            // Key attribute.
            if (value is CIP4GenericSliceConnectionAttribute) CIP4GenericSliceConnectionAttribute_Serializer.Serialize((CIP4GenericSliceConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning);
            else if (value is CIP4MongoDBSliceConnectionAttribute) CIP4MongoDBSliceConnectionAttribute_Serializer.Serialize((CIP4MongoDBSliceConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning);
            else
            {
                // Null strings and zero enums are omitted. For example, Basket "x" alone writes a
                // single Basket element wrapping a String child holding "x". Enums are written as
                // their Int32 number.
                xwrtr.WriteStartElement("CIP4SliceConnectionAttribute", GALVELIA.Common.Globals.cioNS);
                if (!string.IsNullOrEmpty(keyValue)) xwrtr.WriteAttributeString("Key", keyValue);
                if (value.Basket != null) { xwrtr.WriteStartElement("Basket"); xwrtr.WriteElementString("String", value.Basket); xwrtr.WriteEndElement(); };
                if (value.BasketIndex != null) { xwrtr.WriteStartElement("BasketIndex"); xwrtr.WriteElementString("String", value.BasketIndex); xwrtr.WriteEndElement(); };
                if (value.ProviderKind != (GALVELIA.Simple.ProviderTypesEnum)0){ xwrtr.WriteStartElement("ProviderKind"); xwrtr.WriteElementString("ProviderTypesEnum", ((Int32)value.ProviderKind).ToString()); xwrtr.WriteEndElement();};
                if (value.SerializerKind != (GALVELIA.Common.SerializerKindEnum)0){ xwrtr.WriteStartElement("SerializerKind"); xwrtr.WriteElementString("SerializerKindEnum", ((Int32)value.SerializerKind).ToString()); xwrtr.WriteEndElement();}; 
                xwrtr.WriteEndElement();
            }
        }
        
        /// <summary>
        /// value must be a CIP4SliceConnectionAttribute or a subtype, or the cast throws
        /// InvalidCastException. The written text is parsed back so that callers receive an
        /// XElement.
        /// </summary>
        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {
            StringWriter strm = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(strm);
            Serialize((CIP4SliceConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
            XElement element = XElement.Parse(strm.ToString());
            return element;
        }


        /// <summary>
        /// Equality and hashing both come from the serialized string, so they stay consistent with
        /// each other and cover whatever the chosen serializer writes. Null arguments reach
        /// Serialize and throw.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4SliceConnectionAttribute>
        {
            public bool Equals(CIP4SliceConnectionAttribute x, CIP4SliceConnectionAttribute y)
            {
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }

            public int GetHashCode(CIP4SliceConnectionAttribute obj)
            {
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }

        }
    }
}
