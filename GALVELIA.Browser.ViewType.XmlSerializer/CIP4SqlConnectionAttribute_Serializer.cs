/*
 * Maps CIP4SqlConnectionAttribute values, including ApplicationName, to and from XML in the
 * Globals.cioNS namespace and exposes their properties by name. Serialize builds the XML through
 * an XmlTextWriter: a root element with an optional Key attribute and a wrapped child for each
 * property that is set. SerializeItem returns that XML as text, and SerializeToXElement returns it
 * parsed. DeSerialize and SetProperties read the five string properties back from one element, and
 * the list and dictionary readers call DeSerialize once for each child. GetItemVersion merges
 * changed values over a previous instance, and the nested comparer bases equality and hashing on
 * the serialized XML.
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
    /// Every reader below calls StringValue, which is inherited from
    /// GALVELIA_Browser_SerializerBaseType.
    /// </summary>
    public class CIP4SqlConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        private static List<KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Builds an empty key list on the first call and hands back that same instance from then
        /// on.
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
        /// Resolves a single name, path[index]; deeper entries are not followed. A null item
        /// short-circuits to null before path is indexed, and an index past the end of path throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, CIP4SqlConnectionAttribute item)
        {
            if (item == null)
                return null;

            var element = path[index];
            switch (element)
            {
                case "ApplicationName":
                    return item.ApplicationName;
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
                    // TypeId matches a case but throws NotImplementedException rather than
                    // yielding a value.
                    throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                case "UserId":
                    return item.UserId;
            }
            // Names that match no case, including the same names in a different letter case,
            // return null.
            return null;
        }

        /// <summary>
        /// A null element returns defaultValue unchanged. The five string properties are restored;
        /// ProviderKind and SerializerKind are not read here even when Serialize wrote them.
        /// </summary>
        public static CIP4SqlConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4SqlConnectionAttribute defaultValue)
        {
            if (element == null)
                return defaultValue;
            // Only the local name is compared. A wrongly named element gives null, not
            // defaultValue.
            if (element.Name.LocalName != "CIP4SqlConnectionAttribute")
            {
                return null;
            }

            CIP4SqlConnectionAttribute o = new CIP4SqlConnectionAttribute();
            // Lookups use Globals.cioNS because the unprefixed children that Serialize writes
            // inherit the default namespace declared on the root. Each call passes the current
            // value as the fallback, so a missing child keeps the constructed default.
            o.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), o.Database);
            o.Host = StringValue(element.Element(XName.Get("Host", Globals.cioNS)), o.Host);
            o.UserId = StringValue(element.Element(XName.Get("UserId", Globals.cioNS)), o.UserId);
            o.Password = StringValue(element.Element(XName.Get("Password", Globals.cioNS)), o.Password);
            // Read order does not matter, since each child is found by name; ApplicationName is
            // simply read last.
            o.ApplicationName = StringValue(element.Element(XName.Get("ApplicationName", Globals.cioNS)), o.ApplicationName);

            return o;
        }

        /// <summary>
        /// Performs the same five reads as DeSerialize with no null or name check. So element must
        /// be non-null, and any element name produces a new instance.
        /// </summary>
        public static CIP4SqlConnectionAttribute SetProperties(System.DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4SqlConnectionAttribute cIP4SqlConnectionAttribute = new CIP4SqlConnectionAttribute();
            cIP4SqlConnectionAttribute.Database = StringValue(element.Element(XName.Get("Database", Globals.cioNS)), cIP4SqlConnectionAttribute.Database);
            cIP4SqlConnectionAttribute.Host = StringValue(element.Element(XName.Get("Host", Globals.cioNS)), cIP4SqlConnectionAttribute.Host);
            cIP4SqlConnectionAttribute.UserId = StringValue(element.Element(XName.Get("UserId", Globals.cioNS)), cIP4SqlConnectionAttribute.UserId);
            cIP4SqlConnectionAttribute.Password = StringValue(element.Element(XName.Get("Password", Globals.cioNS)), cIP4SqlConnectionAttribute.Password);
            cIP4SqlConnectionAttribute.ApplicationName = StringValue(element.Element(XName.Get("ApplicationName", Globals.cioNS)), cIP4SqlConnectionAttribute.ApplicationName);

            return cIP4SqlConnectionAttribute;
        }


        /// <summary>
        /// Hands back previousVersion as is, the same object rather than a copy.
        /// </summary>
        public static CIP4SqlConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4SqlConnectionAttribute previousVersion)
        {
            return previousVersion;
        }


        /// <summary>
        /// Builds a fresh instance and takes each string property from Values if its key exists,
        /// else from previousVersion. previousVersion must be non-null whenever a key is missing,
        /// and a key mapped to null throws at ToString.
        /// </summary>
        public static CIP4SqlConnectionAttribute GetItemVersion(Int64 versionTimestamp, CIP4SqlConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4SqlConnectionAttribute o = new CIP4SqlConnectionAttribute();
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
            // Example: Values with only "ApplicationName" = "app1" takes ApplicationName from
            // "app1" through StringValue, while Database, Host, UserId and Password come from
            // previousVersion.
            if (Values.ContainsKey("ApplicationName"))
                o.ApplicationName = StringValue(Values["ApplicationName"].ToString(), o.ApplicationName);
            else
                o.ApplicationName = previousVersion.ApplicationName;
            return o;
        }


        /// <summary>
        /// Returns defaultValue for a null element and an empty list for an element without
        /// children. Otherwise there is one entry per child, in document order.
        /// </summary>
        internal static List<CIP4SqlConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4SqlConnectionAttribute> defaultValue)
        {
            if (element == null)
                return defaultValue;
            List<CIP4SqlConnectionAttribute> ret = new List<CIP4SqlConnectionAttribute>();

            foreach (var item in element.Elements())
            {
                // null is passed as the default, so any child not named CIP4SqlConnectionAttribute
                // becomes a null list entry rather than being dropped.
                ret.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }

            return ret;
        }

        /// <summary>
        /// The caller supplies the container through getDictionary and the key conversion through
        /// getKey. A null element returns defaultValue before either delegate runs.
        /// </summary>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null)
                return defaultValue;
            IDictionary ret = getDictionary();
            foreach (var item in element.Elements())
            {
                // Each child must carry the Key attribute that Serialize adds when keyValue is
                // non-empty; without it, reading Value throws NullReferenceException. Repeated
                // keys go to IDictionary.Add, so the container decides what happens.
                ret.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
            }

            return ret;

        }

        /// <summary>
        /// Serializes with no Key attribute, the full type name as propertyPath and versioning on,
        /// then returns the StringWriter text.
        /// </summary>
        public static string SerializeItem(CIP4SqlConnectionAttribute value, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4SqlConnectionAttribute", serializerWrapper, true);
            return sw.ToString();
        }


        /// <summary>
        /// value must be non-null. Properties are written in alphabetical order, and each is
        /// skipped when it is null or at the omitted value of its enum, so an instance with nothing
        /// set produces an empty root element.
        /// </summary>
        internal static void Serialize(CIP4SqlConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning = true)
        {
            xwrtr.WriteStartElement(@"CIP4SqlConnectionAttribute", Globals.cioNS);
            if (!String.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);

            // ApplicationName comes first to keep the alphabetical order. Like every string, it is
            // wrapped in an inner String element and skipped only when null, so an empty string is
            // still written.
            if (value.ApplicationName != null)
            {
                xwrtr.WriteStartElement("ApplicationName");
                {
                    {
                        xwrtr.WriteElementString(@"String", value.ApplicationName);
                    }
                }
                xwrtr.WriteEndElement();
            }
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
            // ProviderKind is left out at the zero value of its enum; any other value is written
            // by name through ToString.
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
            // The value left out here is CIP4XMLSerializer21, named explicitly rather than taken
            // from default.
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
            // Closes the root element; every child opened above has already been closed.
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Writes with no key, seeds, path or versioning, then parses the text into an XElement
        /// returned as object. A value of another type throws InvalidCastException at the cast, and
        /// null gets past the cast but fails in Serialize.
        /// </summary>
        public static object SerializeToXElement(Object value, ISerializerType serializerWrapper)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);
            Serialize((CIP4SqlConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
            XElement ret = XElement.Parse(sw.ToString());
            return ret;
        }



        /// <summary>
        /// Equality means identical serialized XML text, so only the properties that Serialize
        /// emits are compared, and every call serializes and reparses.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4SqlConnectionAttribute>
        {

            public bool Equals(CIP4SqlConnectionAttribute x, CIP4SqlConnectionAttribute y)
            {
                // A null argument is not handled separately: it reaches Serialize and throws, even
                // when both arguments are null.
                return (SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString());
            }

            public int GetHashCode(CIP4SqlConnectionAttribute obj)
            {
                // Derives the hash from the same XML text that Equals compares, keeping equal
                // instances on equal hashes.
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }
        }
    }
}
