using System;
using System.IO;
using System.Reflection;
using System.Xml;
using GALVELIA.Simple;
using GALVELIA.Common;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GALVELIA.Serializer
{
    public class CIP4TemplateConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {

        private static List<KeyValuePair<string, int>> _Keys;

        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            // Created on first use and handed back as the same list instance on every later call.
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Resolves one step of a property path against an item, returning the raw property value.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4TemplateConnectionAttribute item)
        {
            if (item == null)
            {
                return null;
            }
            else
            {
                // index must lie within path, or the array access throws. Unknown names give null,
                // the same result as a null item, so callers cannot tell the two apart.
                switch (path[index])
                {


                    case "Connection":
                        {
                            return item.Connection;
                        }

                    case "ProviderKind":
                        {
                            return item.ProviderKind;
                        }

                    case "SerializerKind":
                        {
                            return item.SerializerKind;
                        }

                    case "TypeId":
                        {
                            // TypeId is a recognised name, yet asking for it always throws rather
                            // than returning null.
                            throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                        }


                    default:
                        {
                            return null;
                        }

                }
            }
        }

        /// <summary>
        /// Compares items through their serialized XML, for use in hashed collections and LINQ set
        /// operations.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4TemplateConnectionAttribute>
        {

            public bool Equals(CIP4TemplateConnectionAttribute x, CIP4TemplateConnectionAttribute y)
            {
                // Two items count as equal when they serialize to the same XML text, so only the
                // fields Serialize writes take part: a null Connection and an unknown kind leave
                // no trace in the output.
                return (CIP4TemplateConnectionAttribute_Serializer.SerializeToXElement(x, null).ToString().Equals(CIP4TemplateConnectionAttribute_Serializer.SerializeToXElement(y, null).ToString()));
            }

            public int GetHashCode(CIP4TemplateConnectionAttribute obj)
            {
                // The hash comes from the same XML text Equals compares, so equal items always
                // give equal hashes.
                return (CIP4TemplateConnectionAttribute_Serializer.SerializeToXElement(obj, null).ToString().GetHashCode());
            }

        }


        /// <summary>
        /// This method will DeSerialize a CIP4TemplateConnectionAttribute from a XElement
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="element">The XElement to read</param>
        /// <param name="defaultValue">The value to return in case of an error</param>
        /// <returns>The deserialized CIP4TemplateConnectionAttribute</returns>
        public static CIP4TemplateConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4TemplateConnectionAttribute defaultValue)
        {
            // Builds a new item from a CIP4TemplateConnectionAttribute element. Only Connection is
            // read back.
            CIP4TemplateConnectionAttribute obj;

            if (element == null)
            {
                return (defaultValue);
            }

            // A misnamed element gives null rather than defaultValue; only a missing element falls
            // back to the default.
            if (element.Name.LocalName != "CIP4TemplateConnectionAttribute")
            {
                return (null);
            }

            obj = new CIP4TemplateConnectionAttribute();


            // StringValue gets the freshly constructed Connection as its fallback, so an absent
            // Connection child leaves that starting value in place.
            obj.Connection = SerializerBaseType.StringValue(element.Element(XName.Get("Connection", Common.Globals.cioNS)), obj.Connection);

            return (obj);
        }

        /// <summary>
        /// This method will deserialize the props collection and save the result into CIP4TemplateConnectionAttribute
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="props">The collection of keys and values to be stored</param>
        /// <param name="element">The XElement to store the items to</param>
        /// <param name="StreamSeeds">The dictionary of keys to deserialize from and objects to deserialize onto</param>
        /// <returns>CIP4TemplateConnectionAttribute that has been deserialized</returns>
        public static CIP4TemplateConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            // Always builds a fresh object. element must be non-null, since its child is read
            // without a check.
            var obj = new CIP4TemplateConnectionAttribute();

            obj.Connection = SerializerBaseType.StringValue(element.Element(XName.Get("Connection", Common.Globals.cioNS)), obj.Connection);

            return (obj);
        }

        /// <summary>
        /// This method will return the object version of timestamp
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="previousVersion">The previous version of the element</param>
        /// <returns>CIP4TemplateConnectionAttribute that has been versioned</returns>
        public static CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, CIP4TemplateConnectionAttribute previousVersion)
        {
            // With no changed values the previous version is returned as the same instance, not a
            // copy.
            return (previousVersion);
        }

        /// <summary>
        /// This method will return the object version of timestamp
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="previousVersion">The previous version of the element</param>
        /// <param name="Values">A dictionary of the namestrings of the changed values to the serialized changed values</param>
        /// <returns>CIP4TemplateConnectionAttribute that has been versioned</returns>
        public static CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, CIP4TemplateConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            // Builds a new item, taking each field either from Values or from previousVersion.
            var newVersion = new CIP4TemplateConnectionAttribute();

            // A changed value arrives as serialized text and is parsed again. Without the key the
            // value is copied from previousVersion, which must then be non-null.
            if (Values.ContainsKey("Connection"))
                newVersion.Connection = SerializerBaseType.StringValue((object)Values["Connection"].ToString(), newVersion.Connection);
            else
                newVersion.Connection = previousVersion.Connection;

            return (newVersion);
        }

        /// <summary>
        /// This method will DeSerialize a List<CIP4TemplateConnectionAttribute> from a XElement
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="element">The XElement to deserialize</param>
        /// <param name="StreamSeeds">The dictionary of keys to deserialize from and objects to deserialize onto</param>
        /// <param name="propertyPath">The path of the property that this list represents</param>
        /// <param name="defaultValue">The value to return in case of an error</param>
        /// <returns>The deserialized List<CIP4TemplateConnectionAttribute></returns>
        internal static List<CIP4TemplateConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4TemplateConnectionAttribute> defaultValue)
        {
            // Reads every child element of element as one item.
            List<CIP4TemplateConnectionAttribute> list;

            if (element == null)
            {
                return (defaultValue);
            }

            list = new List<CIP4TemplateConnectionAttribute>();


            // Each child becomes one entry in document order. A child with another name adds a
            // null entry instead of being skipped, so the count always matches the child count.
            foreach (XElement elem in element.Elements())
                list.Add(DeSerialize(versionTimestamp, elem, StreamSeeds, propertyPath, null));

            return (list);
        }

        /// <summary>
        /// This method will DeSerialize a IDictionary<CIP4TemplateConnectionAttribute> from a XElement
        /// </summary>
        /// <param name="versionTimestamp">The current timestamp</param>
        /// <param name="element">The XElement to deserialize</param>
        /// <param name="StreamSeeds">The dictionary of keys to deserialize from and objects to deserialize onto</param>
        /// <param name="propertyPath">The path of the property that this list represents</param>
        /// <param name="getDictionary">The method to create the dictionary</param>
        /// <param name="getKey">The method to deserialize the keys of the dictionary</param>
        /// <param name="defaultValue">The value to return in case of an error</param>
        /// <returns>The deserialized IDictionary<CIP4TemplateConnectionAttribute></returns>
        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, SerializerBaseType.GetDictionaryDelegate getDictionary, SerializerBaseType.GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
            // The dictionary type comes from getDictionary and the key conversion from getKey.
            System.Collections.IDictionary dict;

            if (element == null)
            {
                return (defaultValue);
            }

            dict = getDictionary();


            foreach (XElement elem in element.Elements())
                dict.Add(getKey(elem.Attribute("Key").Value), DeSerialize(versionTimestamp, elem, StreamSeeds, propertyPath, null));

            return (dict);
        }


        #region Static and Dynamic Serialization methods
        /// <summary>
        /// This method will create a Xml string from an object of CIP4TemplateConnectionAttribute
        /// </summary>
        /// <param name="value">The object of type CIP4TemplateConnectionAttribute</param>
        /// <param name="StreamSeeds">The dictionary of keys to deserialize from and objects to deserialize onto</param>
        /// <param name="serializerWrapper">Returns an object containing information about the serializer settings</param>
        /// <returns>Xml string that represents an object of CIP4TemplateConnectionAttribute</returns>
        public static string SerializeItem(CIP4TemplateConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            // Writes the item to a string with its full type name as the property path.
            StringWriter sw;
            XmlTextWriter xwrtr;
            DateTime timestamp;

            timestamp = new DateTime(DateTime.Now.Ticks);
            sw = new StringWriter();
            xwrtr = new XmlTextWriter(sw);

            // The property path is fixed to the full type name, and simple versioning is turned
            // on, unlike in SerializeToXElement.
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4TemplateConnectionAttribute", serializerWrapper, true);

            return (sw.ToString());
        }

        /// <summary>
        /// This method will create a Xml string from an object of CIP4TemplateConnectionAttribute
        /// </summary>
        /// <param name="value">The object of type CIP4TemplateConnectionAttribute</param>
        /// <param name="keyValue">The optional Key of the element</param>
        /// <param name="xwrtr">The XmlTextWriter</param>
        /// <param name="StreamSeeds">The dictionary of keys to deserialize from and objects to deserialize onto</param>
        /// <param name="propertyPath">The path of the property that this element represents</param>
        /// <param name="serializerWrapper">Returns an object containing information about the serializer settings</param>
        /// <param name="doVersioning">If true, simple versioning is performed</param>
        internal static void Serialize(CIP4TemplateConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {

            // Child elements below are written without a namespace, so they take the default
            // namespace this element declares; that is why the readers look up Connection under
            // cioNS.
            xwrtr.WriteStartElement("CIP4TemplateConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            // The Key attribute is written only for a non-empty key, which is the attribute
            // DeSerializeDictionary reads back for each entry.
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);

            // A null Connection writes no element at all, rather than an empty one.
            if (value.Connection != null)
            {
                xwrtr.WriteStartElement("Connection");
                xwrtr.WriteElementString("String", value.Connection);
                xwrtr.WriteEndElement();
            }

            // The unknown kind is treated as unset and left out of the XML, so an absent
            // ProviderKind element stands for unknown.
            if (value.ProviderKind != default(GALVELIA.Simple.ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind");
                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString());
                xwrtr.WriteEndElement();
            }

            // The same rule holds for SerializerKind: unknown writes nothing.
            if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.unknown)
            {
                xwrtr.WriteStartElement("SerializerKind");
                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString());
                xwrtr.WriteEndElement();
            }

            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Serialize a CIP4TemplateConnectionAttribute to XElement
        /// </summary>
        /// <param name="value">The object to serialize</param>
        /// <param name="serializerWrapper">the serialization settings</param>
        /// <returns>The serialized XElement</returns>
        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {
            // Writes the item to text and parses it back, so callers get a detached XElement.
            StringWriter sw;
            XmlTextWriter xwrtr;


            sw = new StringWriter();
            xwrtr = new XmlTextWriter(sw);

            // No key, no stream seeds and no property path are passed, and versioning is off, so
            // the result holds only the item's own fields.
            Serialize((CIP4TemplateConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);

            // The written text must form exactly one root element for Parse to succeed; Serialize
            // always writes a single element.
            return (XElement.Parse(sw.ToString()));
        }

        #endregion

    }
}
