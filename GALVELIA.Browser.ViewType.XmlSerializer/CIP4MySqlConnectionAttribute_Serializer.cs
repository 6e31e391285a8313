/*
 * Converts CIP4MySqlConnectionAttribute values to and from XML in the Globals.cioNS namespace and
 * reads their properties by name. Serialize writes a root element holding one wrapped child for
 * each property that is set. SerializeItem and SerializeToXElement run Serialize over a
 * StringWriter and return the text or a parsed XElement. The readers go the other way and restore
 * the four string properties through StringValue. GetItemVersion lays a dictionary of changed
 * values over a previous instance, and the nested comparer compares instances by their XML.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using GALVELIA.Common;
using GALVELIA.Simple;

using GALVELIA.Browser;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// StringValue, which every reader below uses, is inherited from
    /// GALVELIA_Browser_SerializerBaseType.
    /// </summary>
    public class CIP4MySqlConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        private static List<KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Creates the key list lazily on the first call and returns that same instance, empty when
        /// created, on every later call.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Looks only at path[index] and ignores later elements. A null item returns null before
        /// path is read, and an index outside the array throws IndexOutOfRangeException. Unknown
        /// names, and names that differ only in case, return null.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4MySqlConnectionAttribute item)
        {
            if (item == null)
                return null;

            var element = path[index];
            switch (element)
            {
                case "Database":
                    return item.Database;
                case "Host":
                    return item.Host;
                case "Password":
                    return item.Password;
                case "ProviderKind":
                    return item.ProviderKind;
                case "SerializerKind":
                    return item.SerializerKind;
                case "TypeId":
                    // TypeId is a known name but is not supported here, so it throws instead of
                    // returning null.
                    throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                case "UserId":
                    return item.UserId;
            }
            return null;
        }

        /// <summary>
        /// A null element yields defaultValue. Only Database, Host, UserId and Password are read
        /// back, so ProviderKind and SerializerKind are not restored here.
        /// </summary>
        public static CIP4MySqlConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4MySqlConnectionAttribute defaultValue)
        {
            if (element == null)
                return defaultValue;
            // Only the local name is checked, and a mismatch returns null rather than
            // defaultValue.
            if (element.Name.LocalName != "CIP4MySqlConnectionAttribute")
            {
                return null;
            }

            CIP4MySqlConnectionAttribute o = new CIP4MySqlConnectionAttribute();
            // Children are looked up in Globals.cioNS because Serialize writes them without a
            // prefix beneath a root that declares that namespace as the default. The current
            // property value is passed as the fallback for a child that is absent.
            o.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), o.Database);
            o.Host = StringValue(element.Element(XName.Get("Host", Globals.cioNS)), o.Host);
            o.UserId = StringValue(element.Element(XName.Get("UserId", Globals.cioNS)), o.UserId);
            o.Password = StringValue(element.Element(XName.Get("Password", Globals.cioNS)), o.Password);

            return o;
        }

        /// <summary>
        /// Reads the same properties as DeSerialize but skips its null and name checks. So element
        /// must be non-null, and a new instance comes back whatever the element is called.
        /// </summary>
        public static CIP4MySqlConnectionAttribute SetProperties(System.DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4MySqlConnectionAttribute cIP4MySqlConnectionAttribute = new CIP4MySqlConnectionAttribute();
            cIP4MySqlConnectionAttribute.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), cIP4MySqlConnectionAttribute.Database);
            cIP4MySqlConnectionAttribute.Host = StringValue(element.Element(XName.Get("Host", Globals.cioNS)), cIP4MySqlConnectionAttribute.Host);
            cIP4MySqlConnectionAttribute.UserId = StringValue(element.Element(XName.Get("UserId", Globals.cioNS)), cIP4MySqlConnectionAttribute.UserId);
            cIP4MySqlConnectionAttribute.Password = StringValue(element.Element(XName.Get("Password", Globals.cioNS)), cIP4MySqlConnectionAttribute.Password);

            return cIP4MySqlConnectionAttribute;
        }


        /// <summary>
        /// Returns previousVersion itself, the same reference rather than a copy.
        /// </summary>
        public static CIP4MySqlConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4MySqlConnectionAttribute previousVersion)
        {
            return previousVersion;
        }


        /// <summary>
        /// Each string property comes from Values when its key is present and from previousVersion
        /// otherwise, so previousVersion must then be non-null. A key that is present but holds
        /// null throws at ToString.
        /// </summary>
        public static CIP4MySqlConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4MySqlConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4MySqlConnectionAttribute o = new CIP4MySqlConnectionAttribute();
            // Example: Values containing only "Host" = "db1" sets Host from "db1" and copies
            // Database, UserId and Password from previousVersion.
            if (Values.ContainsKey("Database"))
                o.Database = StringValue(Values["Database"].ToString(), o.Database);
            else
                o.Database = previousVersion.Database;
            if (Values.ContainsKey("Host"))
                o.Host = StringValue(Values["Host"].ToString(), o.Host);
            else
                o.Host = previousVersion.Host;
            if (Values.ContainsKey("UserId"))
                o.UserId = StringValue(Values["UserId"].ToString(), o.UserId);
            else
                o.UserId = previousVersion.UserId;
            if (Values.ContainsKey("Password"))
                o.Password = StringValue(Values["Password"].ToString(), o.Password);
            else
                o.Password = previousVersion.Password;
            return o;
        }


        /// <summary>
        /// A null element returns defaultValue, and an element with no children returns an empty
        /// list. Children are decoded in document order.
        /// </summary>
        internal static List<CIP4MySqlConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4MySqlConnectionAttribute> defaultValue)
        {
            if (element == null)
                return defaultValue;
            List<CIP4MySqlConnectionAttribute> ret = new List<CIP4MySqlConnectionAttribute>();

            foreach (var item in element.Elements())
            {
                // Because null is passed as the default, a child not named
                // CIP4MySqlConnectionAttribute adds a null entry instead of being skipped.
                ret.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }

            return ret;
        }

        /// <summary>
        /// getDictionary supplies the container and getKey converts the Key text of each child.
        /// Neither delegate is called when element is null.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null)
                return defaultValue;
            IDictionary ret = getDictionary();
            foreach (var item in element.Elements())
            {
                // Each child needs the Key attribute that Serialize writes for a non-empty
                // keyValue, otherwise reading Value throws NullReferenceException. Duplicate keys
                // follow the Add rule of the container.
                ret.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }

            return ret;

        }

        /// <summary>
        /// Writes with no Key attribute and the full type name as propertyPath, then returns the
        /// text gathered in the StringWriter.
        /// </summary>
        public static string SerializeItem(CIP4MySqlConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4MySqlConnectionAttribute", serializerWrapper, true);
            return sw.ToString();
        }


        /// <summary>
        /// value must be non-null. Properties are written in alphabetical order. Each string is
        /// written only when non-null, and each enum only when it is not at its omitted value, so
        /// an instance with nothing set gives a bare root element.
        /// </summary>
        internal static void Serialize(CIP4MySqlConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning = true)
        {
            xwrtr.WriteStartElement(@"CIP4MySqlConnectionAttribute", Globals.cioNS);
            if (!String.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);

            // A string is nested twice, as a Database element containing a String element. A null
            // writes nothing, but an empty string is still written.
            if (value.Database != null)
            {
                xwrtr.WriteStartElement("Database");
                {
                    {
                        xwrtr.WriteElementString(@"String", value.Database);
                    }
                }
                xwrtr.WriteEndElement();
            }
            if (value.Host != null)
            {
                xwrtr.WriteStartElement("Host");
                {
                    {
                        xwrtr.WriteElementString(@"String", value.Host);
                    }
                }
                xwrtr.WriteEndElement();
            }
            if (value.Password != null)
            {
                xwrtr.WriteStartElement("Password");
                {
                    {
                        xwrtr.WriteElementString(@"String", value.Password);
                    }
                }
                xwrtr.WriteEndElement();
            }
            // The zero value of ProviderTypesEnum is omitted, and any other value is written by
            // its name.
            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind");
                {
                    {
                        xwrtr.WriteElementString(@"ProviderTypesEnum", value.ProviderKind.ToString());
                    }
                }
                xwrtr.WriteEndElement();
            }
            // For this enum the omitted value is CIP4XMLSerializer21, compared explicitly rather
            // than through default.
            if (value.SerializerKind != SerializerKindEnum.CIP4XMLSerializer21)
            {
                xwrtr.WriteStartElement("SerializerKind");
                {
                    {
                        xwrtr.WriteElementString(@"SerializerKindEnum", value.SerializerKind.ToString());
                    }
                }
                xwrtr.WriteEndElement();
            }

            if (value.UserId != null)
            {
                xwrtr.WriteStartElement("UserId");
                {
                    {
                        xwrtr.WriteElementString(@"String", value.UserId);
                    }
                }
                xwrtr.WriteEndElement();
            }
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Serializes without key, seeds, path or versioning, then parses the text into an XElement
        /// that is returned as object. A value of another type fails the cast with
        /// InvalidCastException, while null passes the cast and fails inside Serialize.
        /// </summary>
        public static object SerializeToXElement(Object value, ISerializerType serializerWrapper)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize((CIP4MySqlConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
            XElement ret = XElement.Parse(sw.ToString());
            return ret;
        }



        /// <summary>
        /// Two instances are equal when their serialized XML text matches, so only the properties
        /// that Serialize writes take part. Each call serializes and parses again.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4MySqlConnectionAttribute>
        {

            public bool Equals(CIP4MySqlConnectionAttribute x, CIP4MySqlConnectionAttribute y)
            {
                // Neither argument may be null, because a null reaches Serialize and throws
                // instead of matching another null.
                return (SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString());
            }

            public int GetHashCode(CIP4MySqlConnectionAttribute obj)
            {
                // Hashes the same XML text that Equals compares, so equal instances get equal
                // hashes.
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }
        }
    }
}
