/*
 * Converts CIP4MassTransitConnectionAttribute values to and from XML and looks up their properties
 * by name. Serialize is the only writer: SerializeItem returns its text, SerializeToXElement
 * parses that text into an XElement, and the nested EqualityComparer compares and hashes those
 * results. DeSerialize is the only reader and is reused for each child element by DeSerializeList
 * and DeSerializeDictionary. SetProperties and GetItemVersion build fresh instances from an
 * element or from a name-to-value map. Reading restores only TimeOutInMilliSecs and BusId, while
 * writing also emits ProviderKind and SerializerKind.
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
    public class CIP4MassTransitConnectionAttribute_Serializer:GALVELIA.Serializer.GALVELIA_Browser_SerializerBaseType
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
        /// Resolves only path[index] against item and returns that property boxed as object. For
        /// example, path {"BusId"} with index 0 returns item.BusId. Unlisted names return null, as
        /// does a null item, and index must lie inside path or the array access throws.
        /// </summary>
        public static object GetValueForPath(String[] path, int index, CIP4MassTransitConnectionAttribute item)
        {
            if (item == null) return null;
            switch (path[index])
            {
            default:
                return null;
            case "TimeOutInMilliSecs":
                return item.TimeOutInMilliSecs;
            case "BusId":
                return item.BusId;
            case "ProviderKind":
                return item.ProviderKind;
            case "SerializerKind":
                return item.SerializerKind;
            // TypeId is recognised but rejected with NotImplementedException instead of falling
            // through to the null default.
            case "TypeId":
                 throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
            }
        }
        /// <summary>
        /// Returns defaultValue when the element is absent, but null when an element has a
        /// different local name. Each property starts from the constructor's value, which the
        /// helper receives as its fallback; ProviderKind and SerializerKind are not read and keep
        /// that value.
        /// </summary>
        public static CIP4MassTransitConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MassTransitConnectionAttribute defaultValue)
        {
            if (element == null) return defaultValue;
            if (element.Name.LocalName != "CIP4MassTransitConnectionAttribute") return null;

            CIP4MassTransitConnectionAttribute _CIP4MassTransitConnectionAttribute = new CIP4MassTransitConnectionAttribute();
            _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs = Int32Value(element.Element(XName.Get("TimeOutInMilliSecs", GALVELIA.Common.Globals.cioNS)), _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs);
            _CIP4MassTransitConnectionAttribute.BusId = StringValue(element.Element(XName.Get("BusId", GALVELIA.Common.Globals.cioNS)), _CIP4MassTransitConnectionAttribute.BusId);
            return _CIP4MassTransitConnectionAttribute;
        }
        /// <summary>
        /// Reads the same two children as DeSerialize but skips the name check and the null check,
        /// so element must be non-null; itemElement, versionTimestamp, StreamSeeds and propertyPath
        /// are not used.
        /// </summary>
        public static CIP4MassTransitConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4MassTransitConnectionAttribute _CIP4MassTransitConnectionAttribute = new CIP4MassTransitConnectionAttribute();
            _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs = Int32Value(element.Element(XName.Get("TimeOutInMilliSecs", GALVELIA.Common.Globals.cioNS)), _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs);
            _CIP4MassTransitConnectionAttribute.BusId = StringValue(element.Element(XName.Get("BusId", GALVELIA.Common.Globals.cioNS)), _CIP4MassTransitConnectionAttribute.BusId); return _CIP4MassTransitConnectionAttribute;
        }

        /// <summary>
        /// With no changed values, the previous version is returned as the same instance.
        /// </summary>
        public static CIP4MassTransitConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4MassTransitConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Each property found in Values is parsed from its ToString text, and every other property
        /// is copied from previousVersion. For example, Values {"BusId": "b"} gives BusId "b" with
        /// the previous TimeOutInMilliSecs. previousVersion must be non-null whenever a key is
        /// missing.
        /// </summary>
        public static CIP4MassTransitConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4MassTransitConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4MassTransitConnectionAttribute _CIP4MassTransitConnectionAttribute = new CIP4MassTransitConnectionAttribute();
            if (Values.ContainsKey("TimeOutInMilliSecs")) _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs = Int32Value(Values["TimeOutInMilliSecs"].ToString(), _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs); else _CIP4MassTransitConnectionAttribute.TimeOutInMilliSecs = previousVersion.TimeOutInMilliSecs;
            if (Values.ContainsKey("BusId")) _CIP4MassTransitConnectionAttribute.BusId = StringValue(Values["BusId"].ToString(), _CIP4MassTransitConnectionAttribute.BusId); else _CIP4MassTransitConnectionAttribute.BusId = previousVersion.BusId;
            
            return _CIP4MassTransitConnectionAttribute;
        }

       
        /// <summary>
        /// Produces one entry per child element in document order, and a child with a different
        /// local name becomes a null entry. A missing element returns defaultValue, while an empty
        /// one returns an empty list.
        /// </summary>
        internal static List<CIP4MassTransitConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MassTransitConnectionAttribute> defaultValue)
        {
            if (element == null) return defaultValue;
            List<CIP4MassTransitConnectionAttribute> _CIP4MassTransitConnectionAttributeList=new List<CIP4MassTransitConnectionAttribute>();
            foreach (XElement item in element.Elements())
            {
                _CIP4MassTransitConnectionAttributeList.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }
            return _CIP4MassTransitConnectionAttributeList;
        }
        

        /// <summary>
        /// getDictionary supplies the collection, and getKey turns each child's Key attribute text
        /// into a key. A child without a Key attribute throws NullReferenceException, and what a
        /// repeated key does depends on the IDictionary returned.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null) return defaultValue;
            IDictionary _CIP4MassTransitConnectionAttributeDictionaryList = getDictionary();
            foreach (XElement item in element.Elements())
            {
                _CIP4MassTransitConnectionAttributeDictionaryList.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }
            return _CIP4MassTransitConnectionAttributeDictionaryList;
        }
        /// <summary>
        /// Writes no Key attribute; the type name passed as propertyPath and the versioning flag
        /// are not read by Serialize.
        /// </summary>
        public static string SerializeItem(CIP4MassTransitConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            DateTime dt = new DateTime(DateTime.Now.Ticks);
            StringWriter strm = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(strm);
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MassTransitConnectionAttribute", serializerWrapper, true);
            return strm.ToString();
        }

        /// <summary>
        /// Writes one element in cioNS, adding a Key attribute only for a non-empty keyValue, which
        /// DeSerializeDictionary reads back. value must be non-null. Null strings and zero enums or
        /// timeouts are omitted. For example, BusId "b" with timeout 5000 writes only BusId and
        /// then TimeOutInMilliSecs, each wrapping a type-named child such as Int32 holding 5000.
        /// Enums are written as their Int32 number.
        /// </summary>
        internal static void Serialize(CIP4MassTransitConnectionAttribute value, String keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4MassTransitConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            if (!string.IsNullOrEmpty(keyValue)) xwrtr.WriteAttributeString("Key", keyValue);
            if (value.BusId != null) { xwrtr.WriteStartElement("BusId"); xwrtr.WriteElementString("String", value.BusId); xwrtr.WriteEndElement(); };
            if (value.ProviderKind != (GALVELIA.Simple.ProviderTypesEnum)0){ xwrtr.WriteStartElement("ProviderKind"); xwrtr.WriteElementString("ProviderTypesEnum", ((Int32)value.ProviderKind).ToString()); xwrtr.WriteEndElement();};
            if (value.SerializerKind != (GALVELIA.Common.SerializerKindEnum)0){ xwrtr.WriteStartElement("SerializerKind"); xwrtr.WriteElementString("SerializerKindEnum", ((Int32)value.SerializerKind).ToString()); xwrtr.WriteEndElement();};
            if (value.TimeOutInMilliSecs != 0) { xwrtr.WriteStartElement("TimeOutInMilliSecs"); xwrtr.WriteElementString("Int32", value.TimeOutInMilliSecs.ToString()); xwrtr.WriteEndElement(); }; 
            xwrtr.WriteEndElement();
        }
        
        /// <summary>
        /// value must be a CIP4MassTransitConnectionAttribute, or the cast throws
        /// InvalidCastException; the text is parsed back so that callers receive a tree.
        /// </summary>
        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {
            StringWriter strm = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(strm);
            Serialize((CIP4MassTransitConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
            XElement element = XElement.Parse(strm.ToString());
            return element;
        }


        /// <summary>
        /// Two values are equal when their serialized XML strings match, so exactly the four
        /// written properties take part. The hash comes from the same string, which keeps it
        /// consistent with Equals. Arguments must be non-null because Serialize reads their
        /// properties.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4MassTransitConnectionAttribute>
        {
            public bool Equals(CIP4MassTransitConnectionAttribute x, CIP4MassTransitConnectionAttribute y)
            {
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }

            public int GetHashCode(CIP4MassTransitConnectionAttribute obj)
            {
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }

        }
    }
}
