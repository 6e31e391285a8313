using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using GALVELIA.Common;
using GALVELIA.Serializer;
using System.Xml;
using GALVELIA.Simple;
using System.Collections;
using System.IO;



namespace GALVELIA.Serializer
{
    /// <summary>
    /// Class to serialize and deserialize CIP4FileConnectionAttribute to and from XML
    /// </summary>
    public class CIP4FileConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        private static List<KeyValuePair<string, int>> _Keys;
        /// <summary>
        /// Get the property Keys for CIP4FileConnectionAttribute
        /// </summary>
        /// <returns>An iterator returning the property Keys for CIP4FileConnectionAttribute</returns>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            // The list is created lazily and stays empty, so callers always get an empty sequence.
            // The check is not synchronized, so two threads arriving first may each assign a list.
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();

            }

            return _Keys;
        }

        /// <summary>
        /// returns the property value by string reference
        /// </summary>
        /// <param name="path">the string reference to the property</param>
        /// <param name="index">the index within the path of the current string</param>
        /// <param name="item">the object within which the property is contained</param>
        /// <returns>The value of the property</returns>
        public static object GetValueForPath(string[] path, int index, CIP4FileConnectionAttribute item)
        {
            if (item == null)
                return null;


            // Path segments are matched case-sensitively. An unknown name returns null, the same
            // result as a null item, so callers cannot tell the two apart.
            switch (path[index])
            {
                case "BaseDirectoryPath":
                   return item.BaseDirectoryPath;
                case "CompressData":
                   return item.CompressData;
                case "ProviderKind":
                   return item.ProviderKind;
                case "SerializerKind":
                   return item.SerializerKind;
                case "TypeId":
                   // TypeId is recognised only so that it fails loudly instead of returning null.
                   throw new System.NotImplementedException("object properties are not supported in expressions at this time: " + path[index]);
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of a CIP4FileConnectionAttribute object from an XElement element. Version timestamp is not considored.
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4FileConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of CIP4FileConnectionAttribute if the XElement element is null</param>
        /// <returns>The CIP4FileConnectionAttribute serialized in element</returns>
        public static CIP4FileConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4FileConnectionAttribute defaultValue)
        {
            if (element == null)
                return defaultValue;


            // An element with a different local name yields null rather than an exception.
            // DeSerializeList and DeSerializeDictionary pass that null on into their results.
            if (element.Name.LocalName != "CIP4FileConnectionAttribute")
                return null;

            // Each property starts from the value a new instance holds and is overwritten only
            // when its child element is present.
            CIP4FileConnectionAttribute retVal = new CIP4FileConnectionAttribute();
            retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("BaseDirectoryPath", GALVELIA.Common.Globals.cioNS)), retVal.BaseDirectoryPath);

            retVal.CompressData = GALVELIA.Serializer.SerializerBaseType.BooleanValue(element.Element(System.Xml.Linq.XName.Get("CompressData", GALVELIA.Common.Globals.cioNS)), retVal.CompressData);

            // ProviderKind is written by Serialize but is not read here, so it keeps the value a
            // new instance starts with.
            retVal.SerializerKind = (GALVELIA.Common.SerializerKindEnum)GALVELIA.Serializer.SerializerBaseType.GetEnum(element.Element(System.Xml.Linq.XName.Get("SerializerKind", GALVELIA.Common.Globals.cioNS)), typeof(GALVELIA.Common.SerializerKindEnum), retVal.SerializerKind);


            return retVal;
        }

        /// <summary>
        /// Creates an instance of a CIP4FileConnectionAttribute object from an XElement element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="itemElement">XElement containing the constructor seeds</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4FileConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <returns>The CIP4FileConnectionAttribute serialized in element</returns>
        public static CIP4FileConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            // This reads the same child elements as DeSerialize but does not check the element
            // name or handle a null element. A null element throws.
            CIP4FileConnectionAttribute retVal = new CIP4FileConnectionAttribute();
            retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("BaseDirectoryPath", GALVELIA.Common.Globals.cioNS)), retVal.BaseDirectoryPath);

            retVal.CompressData = GALVELIA.Serializer.SerializerBaseType.BooleanValue(element.Element(System.Xml.Linq.XName.Get("CompressData", GALVELIA.Common.Globals.cioNS)), retVal.CompressData);

            retVal.SerializerKind = (GALVELIA.Common.SerializerKindEnum)GALVELIA.Serializer.SerializerBaseType.GetEnum(element.Element(System.Xml.Linq.XName.Get("SerializerKind", GALVELIA.Common.Globals.cioNS)), typeof(GALVELIA.Common.SerializerKindEnum), retVal.SerializerKind);


            return retVal;
        }



        /// <summary>
        /// Creates an instance of a CIP4FileConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4FileConnectionAttribute that is the previous version</param>
        /// <returns>a CIP4FileConnectionAttribute with version requestedVersion</returns>
        public static CIP4FileConnectionAttribute GetItemVersion(long versionTimestamp, CIP4FileConnectionAttribute previousVersion)
        {
            // Versioning has no effect here: the previous version is returned as it is, whatever
            // the timestamp.
            return previousVersion;
        }

        /// <summary>
        /// Creates an instance of a CIP4FileConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4FileConnectionAttribute that is the previous version</param>
        /// <param name="Values">a dictionary of the values of modified properties</param>
        /// <returns>a CIP4FileConnectionAttribute with version requestedVersion</returns>
        public static CIP4FileConnectionAttribute GetItemVersion(long versionTimestamp, CIP4FileConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4FileConnectionAttribute retVal = new CIP4FileConnectionAttribute();
            // A property named in Values takes its value from the ToString form of that entry, and
            // every other property is copied from previousVersion. A null entry in Values throws
            // at ToString. A null previousVersion throws as soon as a property is missing from
            // Values.
            if (Values.ContainsKey("BaseDirectoryPath"))
                retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(Values["BaseDirectoryPath"].ToString(), retVal.BaseDirectoryPath);
            else
                retVal.BaseDirectoryPath = previousVersion.BaseDirectoryPath;
            if (Values.ContainsKey("CompressData"))
                retVal.CompressData = GALVELIA.Serializer.SerializerBaseType.BooleanValue(Values["CompressData"].ToString(), retVal.CompressData);
            else
                retVal.CompressData = previousVersion.CompressData;
            if (Values.ContainsKey("SerializerKind"))
                retVal.SerializerKind = (GALVELIA.Common.SerializerKindEnum)GALVELIA.Serializer.SerializerBaseType.GetEnum(Values["SerializerKind"].ToString(), typeof(GALVELIA.Common.SerializerKindEnum), retVal.SerializerKind);
            else
                retVal.SerializerKind = previousVersion.SerializerKind;
            return retVal;
        }

        /// <summary>
        ///  Creates an instance of List&lt;CIP4FileConnectionAttribute&gt; from element, which is a &lt;CIP4FileConnectionAttributes&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">XElement containing the serialized representation of the List&lt;CIP4FileConnectionAttribute&gt; object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of List&lt;CIP4FileConnectionAttribute&gt; if the XElement element is null</param>
        /// <returns>The List&lt;CIP4FileConnectionAttribute&gt; serialized in element</returns>
        internal static List<CIP4FileConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4FileConnectionAttribute> defaultValue)
        {
            if (element == null)
                return defaultValue;

            List<CIP4FileConnectionAttribute> retVal = new List<CIP4FileConnectionAttribute>();

            // Every child element becomes one entry, in document order. Children with an
            // unexpected name add null entries rather than being skipped.
            foreach (XElement el in element.Elements())
            {
                retVal.Add(DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }
            return retVal;
        }


        /// <summary>
        ///  Creates an instance of IDictionary from element, which is a &lt;IDictionary&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">element The serialized version of the IDictionary to instantiate</param>
        /// <param name="getDictionary">delegate to retrieve the IDictionary to hydrate</param>
        /// <param name="getKey">delegate to retrieve the Key from a serialized string object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">element The value to which to set the List, inthe instance of</param>
        /// <returns>The List&lt;CIP4FileConnectionAttribute&gt; serialized in element</returns>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null)
                return defaultValue;

            // The caller's delegate supplies the dictionary, which decides its concrete type.
            IDictionary retVal = getDictionary();

            foreach (XElement el in element.Elements())
            {
                // A child without a Key attribute throws a NullReferenceException. Two children
                // whose keys map to the same value make IDictionary.Add throw an
                // ArgumentException.
                retVal.Add(getKey(el.Attribute("Key").Value), DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }

            return retVal;
        }


        /// <summary>
        /// Serializes value without versioning
        /// </summary>
        /// <param name="value">the CIP4FileConnectionAttribute to serialize</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>a string containing the serialized object</returns>
        public static string SerializeItem(CIP4FileConnectionAttribute value, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            // The timestamp is not passed to Serialize and has no effect on the output.
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            // The writer here is never flushed explicitly, and the result is read straight from
            // the StringWriter after Serialize closes the root element.
            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4FileConnectionAttribute", serializerWrapper, true);

            return stringWriter.ToString();
        }

        /// <summary>
        /// Serialize to XML all the known states of the object with the objects primary key as an XML attribute. For use in lists or dictionaries.
        /// </summary>
        /// <param name="value">the CIP4FileConnectionAttribute to serialize</param>
        /// <param name="keyValue">the object's key value of the object within a list or dictionary</param>
        /// <param name="xwrtr">The XmlWriter that is serializing the object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <param name="doVersioning">flag to determine whether or not to process versioning, not currently implemented in any code</param>
        internal static void Serialize(CIP4FileConnectionAttribute value, string keyValue, System.Xml.XmlTextWriter xwrtr, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4FileConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            // The Key attribute is written only for items inside a dictionary.
            // DeSerializeDictionary needs it on every child element.
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);


            // A null path writes nothing, so null and a missing element are the same thing to
            // DeSerialize.
            if (value.BaseDirectoryPath != null)
            {
                xwrtr.WriteStartElement("BaseDirectoryPath"); // Property Start

                xwrtr.WriteElementString("String", value.BaseDirectoryPath); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            // Only non-default values are written. For example, CompressData = true with every
            // other property at its default produces a single CompressData child. A false value is
            // left out, and on reading it comes back as the default of a new instance.
            if (value.CompressData != false)
            {
                xwrtr.WriteStartElement("CompressData"); // Property Start

                xwrtr.WriteElementString("Boolean", value.CompressData.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            // ProviderKind is written only when it differs from CIP4FileProvider, and
            // SerializerKind only when it differs from CIP4XmlSerializer. If the default that a
            // new instance starts with ever changes, these comparisons must change with it, or
            // non-default values will be dropped from the output.
            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind"); // Property Start

                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.CIP4XmlSerializer)
            {
                xwrtr.WriteStartElement("SerializerKind"); // Property Start

                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            xwrtr.WriteEndElement();  // CIP4FileConnectionAttribute
        }

        /// <summary>
        /// Serializes value to Xml without versioning
        /// </summary>
        /// <param name="value">the CIP4FileConnectionAttribute to serialize</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>an XElement containing the serialized object</returns>
        public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper)
        {

            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            // value must be a CIP4FileConnectionAttribute; any other type fails the cast.
            // Round-tripping through XElement.Parse normalises the text, so Equals and GetHashCode
            // compare parsed XML rather than raw writer output.
            Serialize((GALVELIA.Simple.CIP4FileConnectionAttribute) value, null, xwrtr, null, null, serializerWrapper, false);

            // The parsed element carries the cioNS namespace from the root written by Serialize.
            XElement element = XElement.Parse(stringWriter.ToString());

            return element;
        }


        /// <summary>
        /// IEqualityComparer&lt;CIP4FileConnectionAttribute&gt; is implemented to enable comparison between two CIP4FileConnectionAttributes by value.
        /// Implemented by comparing the XML representation of the two objects
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4FileConnectionAttribute>
        {
            /// <summary>
            /// Compare the XML representation of two CIP4FileConnectionAttributes
            /// </summary>
            /// <param name="x">one XML object to compare</param>
            /// <param name="y">the other XML object to compare</param><returns>true if the serialized objects are equal</returns>
            public bool Equals(CIP4FileConnectionAttribute x, CIP4FileConnectionAttribute y)
            {
                // Two values are equal when their XML text matches. Properties left at their
                // defaults are never written, so an instance with default settings and one built
                // from an empty element compare equal. Neither argument may be null, because
                // Serialize reads its properties directly.
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }
            /// <summary>
            /// Uses the hashcode of the XML string representaion for performance.
            /// </summary>
            /// <param name="obj">the Object to be hashed</param>
            /// <returns>the hashcode of the serialized object</returns>
            public int GetHashCode(CIP4FileConnectionAttribute obj)
            {
                // The hash comes from the same XML text that Equals compares, so two instances
                // that Equals treats as equal always get the same hash code.
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }
        }
    }
    /// <summary>
    /// Class to serialize and deserialize CIP4DictionaryConnectionAttribute to and from XML
    /// </summary>
    public class CIP4DictionaryConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        private static List<KeyValuePair<string, int>> _Keys;
        /// <summary>
        /// Get the property Keys for CIP4DictionaryConnectionAttribute
        /// </summary>
        /// <returns>An iterator returning the property Keys for CIP4DictionaryConnectionAttribute</returns>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();

            }

            return _Keys;
        }

        /// <summary>
        /// returns the property value by string reference
        /// </summary>
        /// <param name="path">the string reference to the property</param>
        /// <param name="index">the index within the path of the current string</param>
        /// <param name="item">the object within which the property is contained</param>
        /// <returns>The value of the property</returns>
        public static object GetValueForPath(string[] path, int index, CIP4DictionaryConnectionAttribute item)
        {
            if (item == null)
                return null;


            switch (path[index])
            {
                case "BaseDirectoryPath":
                   return item.BaseDirectoryPath;
                case "ProviderKind":
                   return item.ProviderKind;
                case "SerializerKind":
                   return item.SerializerKind;
                case "Temporary":
                   return item.Temporary;
                case "TypeId":
                   throw new System.NotImplementedException("object properties are not supported in expressions at this time: " + path[index]);
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of a CIP4DictionaryConnectionAttribute object from an XElement element. Version timestamp is not considored.
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4DictionaryConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of CIP4DictionaryConnectionAttribute if the XElement element is null</param>
        /// <returns>The CIP4DictionaryConnectionAttribute serialized in element</returns>
        public static CIP4DictionaryConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4DictionaryConnectionAttribute defaultValue)
        {
            if (element == null)
                return defaultValue;


            // An element with a different local name yields null. The list and dictionary loaders
            // pass that null on into their results.
            if (element.Name.LocalName != "CIP4DictionaryConnectionAttribute")
                return null;

            // Only BaseDirectoryPath and Temporary are read back. ProviderKind and SerializerKind
            // keep the values a new instance starts with, even though Serialize writes them when
            // they differ.
            CIP4DictionaryConnectionAttribute retVal = new CIP4DictionaryConnectionAttribute();
            retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("BaseDirectoryPath", GALVELIA.Common.Globals.cioNS)), retVal.BaseDirectoryPath);

            retVal.Temporary = GALVELIA.Serializer.SerializerBaseType.BooleanValue(element.Element(System.Xml.Linq.XName.Get("Temporary", GALVELIA.Common.Globals.cioNS)), retVal.Temporary);


            return retVal;
        }

        /// <summary>
        /// Creates an instance of a CIP4DictionaryConnectionAttribute object from an XElement element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="itemElement">XElement containing the constructor seeds</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4DictionaryConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <returns>The CIP4DictionaryConnectionAttribute serialized in element</returns>
        public static CIP4DictionaryConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            // Same reads as DeSerialize, but without a name check or a null check on element.
            CIP4DictionaryConnectionAttribute retVal = new CIP4DictionaryConnectionAttribute();
            retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("BaseDirectoryPath", GALVELIA.Common.Globals.cioNS)), retVal.BaseDirectoryPath);

            retVal.Temporary = GALVELIA.Serializer.SerializerBaseType.BooleanValue(element.Element(System.Xml.Linq.XName.Get("Temporary", GALVELIA.Common.Globals.cioNS)), retVal.Temporary);


            return retVal;
        }



        /// <summary>
        /// Creates an instance of a CIP4DictionaryConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4DictionaryConnectionAttribute that is the previous version</param>
        /// <returns>a CIP4DictionaryConnectionAttribute with version requestedVersion</returns>
        public static CIP4DictionaryConnectionAttribute GetItemVersion(long versionTimestamp, CIP4DictionaryConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Creates an instance of a CIP4DictionaryConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4DictionaryConnectionAttribute that is the previous version</param>
        /// <param name="Values">a dictionary of the values of modified properties</param>
        /// <returns>a CIP4DictionaryConnectionAttribute with version requestedVersion</returns>
        public static CIP4DictionaryConnectionAttribute GetItemVersion(long versionTimestamp, CIP4DictionaryConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4DictionaryConnectionAttribute retVal = new CIP4DictionaryConnectionAttribute();
            // Properties named in Values are parsed from their ToString form, and the rest are
            // copied from previousVersion, which must be non-null whenever a property is missing
            // from Values.
            if (Values.ContainsKey("BaseDirectoryPath"))
                retVal.BaseDirectoryPath = GALVELIA.Serializer.SerializerBaseType.StringValue(Values["BaseDirectoryPath"].ToString(), retVal.BaseDirectoryPath);
            else
                retVal.BaseDirectoryPath = previousVersion.BaseDirectoryPath;
            if (Values.ContainsKey("Temporary"))
                retVal.Temporary = GALVELIA.Serializer.SerializerBaseType.BooleanValue(Values["Temporary"].ToString(), retVal.Temporary);
            else
                retVal.Temporary = previousVersion.Temporary;
            return retVal;
        }

        /// <summary>
        ///  Creates an instance of List&lt;CIP4DictionaryConnectionAttribute&gt; from element, which is a &lt;CIP4DictionaryConnectionAttributes&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">XElement containing the serialized representation of the List&lt;CIP4DictionaryConnectionAttribute&gt; object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of List&lt;CIP4DictionaryConnectionAttribute&gt; if the XElement element is null</param>
        /// <returns>The List&lt;CIP4DictionaryConnectionAttribute&gt; serialized in element</returns>
        internal static List<CIP4DictionaryConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4DictionaryConnectionAttribute> defaultValue)
        {
            if (element == null)
                return defaultValue;

            List<CIP4DictionaryConnectionAttribute> retVal = new List<CIP4DictionaryConnectionAttribute>();

            foreach (XElement el in element.Elements())
            {
                retVal.Add(DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }
            return retVal;
        }


        /// <summary>
        ///  Creates an instance of IDictionary from element, which is a &lt;IDictionary&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">element The serialized version of the IDictionary to instantiate</param>
        /// <param name="getDictionary">delegate to retrieve the IDictionary to hydrate</param>
        /// <param name="getKey">delegate to retrieve the Key from a serialized string object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">element The value to which to set the List, inthe instance of</param>
        /// <returns>The List&lt;CIP4DictionaryConnectionAttribute&gt; serialized in element</returns>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null)
                return defaultValue;

            IDictionary retVal = getDictionary();

            foreach (XElement el in element.Elements())
            {
                // Every child needs a Key attribute, and keys must be distinct after getKey,
                // otherwise Add throws.
                retVal.Add(getKey(el.Attribute("Key").Value), DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }

            return retVal;
        }


        /// <summary>
        /// Serializes value without versioning
        /// </summary>
        /// <param name="value">the CIP4DictionaryConnectionAttribute to serialize</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>a string containing the serialized object</returns>
        public static string SerializeItem(CIP4DictionaryConnectionAttribute value, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4DictionaryConnectionAttribute", serializerWrapper, true);

            return stringWriter.ToString();
        }

        /// <summary>
        /// Serialize to XML all the known states of the object with the objects primary key as an XML attribute. For use in lists or dictionaries.
        /// </summary>
        /// <param name="value">the CIP4DictionaryConnectionAttribute to serialize</param>
        /// <param name="keyValue">the object's key value of the object within a list or dictionary</param>
        /// <param name="xwrtr">The XmlWriter that is serializing the object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <param name="doVersioning">flag to determine whether or not to process versioning, not currently implemented in any code</param>
        internal static void Serialize(CIP4DictionaryConnectionAttribute value, string keyValue, System.Xml.XmlTextWriter xwrtr, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4DictionaryConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);


            if (value.BaseDirectoryPath != null)
            {
                xwrtr.WriteStartElement("BaseDirectoryPath"); // Property Start

                xwrtr.WriteElementString("String", value.BaseDirectoryPath); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind"); // Property Start

                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.CIP4XmlSerializer)
            {
                xwrtr.WriteStartElement("SerializerKind"); // Property Start

                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            // Temporary is written only when true. A missing element reads back as the default of
            // a new instance.
            if (value.Temporary != false)
            {
                xwrtr.WriteStartElement("Temporary"); // Property Start

                xwrtr.WriteElementString("Boolean", value.Temporary.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            xwrtr.WriteEndElement();  // CIP4DictionaryConnectionAttribute
        }

        /// <summary>
        /// Serializes value to Xml without versioning
        /// </summary>
        /// <param name="value">the CIP4DictionaryConnectionAttribute to serialize</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>an XElement containing the serialized object</returns>
        public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper)
        {

            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            // value must be a CIP4DictionaryConnectionAttribute, or the cast throws.
            Serialize((GALVELIA.Simple.CIP4DictionaryConnectionAttribute) value, null, xwrtr, null, null, serializerWrapper, false);

            XElement element = XElement.Parse(stringWriter.ToString());

            return element;
        }


        /// <summary>
        /// IEqualityComparer&lt;CIP4DictionaryConnectionAttribute&gt; is implemented to enable comparison between two CIP4DictionaryConnectionAttributes by value.
        /// Implemented by comparing the XML representation of the two objects
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4DictionaryConnectionAttribute>
        {
            /// <summary>
            /// Compare the XML representation of two CIP4DictionaryConnectionAttributes
            /// </summary>
            /// <param name="x">one XML object to compare</param>
            /// <param name="y">the other XML object to compare</param><returns>true if the serialized objects are equal</returns>
            public bool Equals(CIP4DictionaryConnectionAttribute x, CIP4DictionaryConnectionAttribute y)
            {
                // Equality is by XML text, so default-valued properties that are omitted make
                // otherwise different-looking instances equal. Null arguments throw.
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }
            /// <summary>
            /// Uses the hashcode of the XML string representaion for performance.
            /// </summary>
            /// <param name="obj">the Object to be hashed</param>
            /// <returns>the hashcode of the serialized object</returns>
            public int GetHashCode(CIP4DictionaryConnectionAttribute obj)
            {
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }
        }
    }
    /// <summary>
    /// Class to serialize and deserialize CIP4CassandraConnectionAttribute to and from XML
    /// </summary>
    public class CIP4CassandraConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        private static List<KeyValuePair<string, int>> _Keys;
        /// <summary>
        /// Get the property Keys for CIP4CassandraConnectionAttribute
        /// </summary>
        /// <returns>An iterator returning the property Keys for CIP4CassandraConnectionAttribute</returns>
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys = new List<KeyValuePair<string, int>>();

            }

            return _Keys;
        }

        /// <summary>
        /// returns the property value by string reference
        /// </summary>
        /// <param name="path">the string reference to the property</param>
        /// <param name="index">the index within the path of the current string</param>
        /// <param name="item">the object within which the property is contained</param>
        /// <returns>The value of the property</returns>
        public static object GetValueForPath(string[] path, int index, CIP4CassandraConnectionAttribute item)
        {
            if (item == null)
                return null;


            switch (path[index])
            {
                case "ColumnFamily":
                   return item.ColumnFamily;
                case "Keyspace":
                   return item.Keyspace;
                case "ProviderKind":
                   return item.ProviderKind;
                case "SerializerKind":
                   return item.SerializerKind;
                case "TypeId":
                   throw new System.NotImplementedException("object properties are not supported in expressions at this time: " + path[index]);
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of a CIP4CassandraConnectionAttribute object from an XElement element. Version timestamp is not considored.
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4CassandraConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of CIP4CassandraConnectionAttribute if the XElement element is null</param>
        /// <returns>The CIP4CassandraConnectionAttribute serialized in element</returns>
        public static CIP4CassandraConnectionAttribute DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, CIP4CassandraConnectionAttribute defaultValue)
        {
            if (element == null)
                return defaultValue;


            // An element with a different local name yields null. The list and dictionary loaders
            // pass that null on into their results.
            if (element.Name.LocalName != "CIP4CassandraConnectionAttribute")
                return null;

            // Only Keyspace and ColumnFamily are read back. The provider and serializer kinds keep
            // the values a new instance starts with.
            CIP4CassandraConnectionAttribute retVal = new CIP4CassandraConnectionAttribute();
            retVal.Keyspace = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("Keyspace", GALVELIA.Common.Globals.cioNS)), retVal.Keyspace);

            retVal.ColumnFamily = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("ColumnFamily", GALVELIA.Common.Globals.cioNS)), retVal.ColumnFamily);


            return retVal;
        }

        /// <summary>
        /// Creates an instance of a CIP4CassandraConnectionAttribute object from an XElement element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="itemElement">XElement containing the constructor seeds</param>    
        /// <param name="element">XElement containing the serialized representation of the CIP4CassandraConnectionAttribute object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <returns>The CIP4CassandraConnectionAttribute serialized in element</returns>
        public static CIP4CassandraConnectionAttribute SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath)
        {
            CIP4CassandraConnectionAttribute retVal = new CIP4CassandraConnectionAttribute();
            retVal.Keyspace = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("Keyspace", GALVELIA.Common.Globals.cioNS)), retVal.Keyspace);

            retVal.ColumnFamily = GALVELIA.Serializer.SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("ColumnFamily", GALVELIA.Common.Globals.cioNS)), retVal.ColumnFamily);


            return retVal;
        }



        /// <summary>
        /// Creates an instance of a CIP4CassandraConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4CassandraConnectionAttribute that is the previous version</param>
        /// <returns>a CIP4CassandraConnectionAttribute with version requestedVersion</returns>
        public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, CIP4CassandraConnectionAttribute previousVersion)
        {
            return previousVersion;
        }

        /// <summary>
        /// Creates an instance of a CIP4CassandraConnectionAttribute with the requested version number
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created or retrieved</param>
        /// <param name="previousVersion">an instance of CIP4CassandraConnectionAttribute that is the previous version</param>
        /// <param name="Values">a dictionary of the values of modified properties</param>
        /// <returns>a CIP4CassandraConnectionAttribute with version requestedVersion</returns>
        public static CIP4CassandraConnectionAttribute GetItemVersion(long versionTimestamp, CIP4CassandraConnectionAttribute previousVersion, Dictionary<string, object> Values)
        {
            CIP4CassandraConnectionAttribute retVal = new CIP4CassandraConnectionAttribute();
            // Keys missing from Values fall back to previousVersion, which must then be non-null.
            // A present entry must be non-null for ToString.
            if (Values.ContainsKey("Keyspace"))
                retVal.Keyspace = GALVELIA.Serializer.SerializerBaseType.StringValue(Values["Keyspace"].ToString(), retVal.Keyspace);
            else
                retVal.Keyspace = previousVersion.Keyspace;
            if (Values.ContainsKey("ColumnFamily"))
                retVal.ColumnFamily = GALVELIA.Serializer.SerializerBaseType.StringValue(Values["ColumnFamily"].ToString(), retVal.ColumnFamily);
            else
                retVal.ColumnFamily = previousVersion.ColumnFamily;
            return retVal;
        }

        /// <summary>
        ///  Creates an instance of List&lt;CIP4CassandraConnectionAttribute&gt; from element, which is a &lt;CIP4CassandraConnectionAttributes&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">XElement containing the serialized representation of the List&lt;CIP4CassandraConnectionAttribute&gt; object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">The default value of an instance of List&lt;CIP4CassandraConnectionAttribute&gt; if the XElement element is null</param>
        /// <returns>The List&lt;CIP4CassandraConnectionAttribute&gt; serialized in element</returns>
        internal static List<CIP4CassandraConnectionAttribute> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, List<CIP4CassandraConnectionAttribute> defaultValue)
        {
            if (element == null)
                return defaultValue;

            List<CIP4CassandraConnectionAttribute> retVal = new List<CIP4CassandraConnectionAttribute>();

            foreach (XElement el in element.Elements())
            {
                retVal.Add(DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }
            return retVal;
        }


        /// <summary>
        ///  Creates an instance of IDictionary from element, which is a &lt;IDictionary&gt; XML element
        /// </summary>
        /// <param name="versionTimestamp">Timestamp identifying the version to be created</param>
        /// <param name="element">element The serialized version of the IDictionary to instantiate</param>
        /// <param name="getDictionary">delegate to retrieve the IDictionary to hydrate</param>
        /// <param name="getKey">delegate to retrieve the Key from a serialized string object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="defaultValue">element The value to which to set the List, inthe instance of</param>
        /// <returns>The List&lt;CIP4CassandraConnectionAttribute&gt; serialized in element</returns>
        public static IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, IDictionary defaultValue)
        {
            if (element == null)
                return defaultValue;

            IDictionary retVal = getDictionary();

            foreach (XElement el in element.Elements())
            {
                // A missing Key attribute or a duplicate key throws while loading.
                retVal.Add(getKey(el.Attribute("Key").Value), DeSerialize(versionTimestamp, el, StreamSeeds, propertyPath, null));
            }

            return retVal;
        }


        /// <summary>
        /// Serializes value without versioning
        /// </summary>
        /// <param name="value">the CIP4CassandraConnectionAttribute to serialize</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>a string containing the serialized object</returns>
        public static string SerializeItem(CIP4CassandraConnectionAttribute value, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper)
        {
            DateTime versionTimestamp = new DateTime(DateTime.Now.Ticks);
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4CassandraConnectionAttribute", serializerWrapper, true);

            return stringWriter.ToString();
        }

        /// <summary>
        /// Serialize to XML all the known states of the object with the objects primary key as an XML attribute. For use in lists or dictionaries.
        /// </summary>
        /// <param name="value">the CIP4CassandraConnectionAttribute to serialize</param>
        /// <param name="keyValue">the object's key value of the object within a list or dictionary</param>
        /// <param name="xwrtr">The XmlWriter that is serializing the object</param>
        /// <param name="StreamSeeds">Dictionary of stream hydration seeds</param>
        /// <param name="propertyPath">The path to the current property</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <param name="doVersioning">flag to determine whether or not to process versioning, not currently implemented in any code</param>
        internal static void Serialize(CIP4CassandraConnectionAttribute value, string keyValue, System.Xml.XmlTextWriter xwrtr, Dictionary<string,KeyValuePair<System.Reflection.PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning)
        {
            xwrtr.WriteStartElement("CIP4CassandraConnectionAttribute", GALVELIA.Common.Globals.cioNS);
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString("Key", keyValue);


            // Properties are written in alphabetical order, ColumnFamily before Keyspace. Because
            // Equals compares XML text, this order has to stay fixed for equal values to match.
            if (value.ColumnFamily != null)
            {
                xwrtr.WriteStartElement("ColumnFamily"); // Property Start

                xwrtr.WriteElementString("String", value.ColumnFamily); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.Keyspace != null)
            {
                xwrtr.WriteStartElement("Keyspace"); // Property Start

                xwrtr.WriteElementString("String", value.Keyspace); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.ProviderKind != default(ProviderTypesEnum))
            {
                xwrtr.WriteStartElement("ProviderKind"); // Property Start

                xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.CIP4XmlSerializer)
            {
                xwrtr.WriteStartElement("SerializerKind"); // Property Start

                xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString()); // Close XML element.
                xwrtr.WriteEndElement(); // PropertyEnd
            }

            xwrtr.WriteEndElement();  // CIP4CassandraConnectionAttribute
        }

        /// <summary>
        /// Serializes value to Xml without versioning
        /// </summary>
        /// <param name="value">the CIP4CassandraConnectionAttribute to serialize</param>
        /// <param name="serializerWrapper">An object which can serialize embedded objects</param>
        /// <returns>an XElement containing the serialized object</returns>
        public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper)
        {

            System.IO.StringWriter stringWriter = new System.IO.StringWriter();

            System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(stringWriter);

            // value must be a CIP4CassandraConnectionAttribute, or the cast throws.
            Serialize((GALVELIA.Simple.CIP4CassandraConnectionAttribute) value, null, xwrtr, null, null, serializerWrapper, false);

            XElement element = XElement.Parse(stringWriter.ToString());

            return element;
        }


        /// <summary>
        /// IEqualityComparer&lt;CIP4CassandraConnectionAttribute&gt; is implemented to enable comparison between two CIP4CassandraConnectionAttributes by value.
        /// Implemented by comparing the XML representation of the two objects
        /// </summary>
        public class EqualityComparer : IEqualityComparer<CIP4CassandraConnectionAttribute>
        {
            /// <summary>
            /// Compare the XML representation of two CIP4CassandraConnectionAttributes
            /// </summary>
            /// <param name="x">one XML object to compare</param>
            /// <param name="y">the other XML object to compare</param><returns>true if the serialized objects are equal</returns>
            public bool Equals(CIP4CassandraConnectionAttribute x, CIP4CassandraConnectionAttribute y)
            {
                // Equality is by XML text of the non-default properties only. Null arguments throw
                // inside Serialize.
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }
            /// <summary>
            /// Uses the hashcode of the XML string representaion for performance.
            /// </summary>
            /// <param name="obj">the Object to be hashed</param>
            /// <returns>the hashcode of the serialized object</returns>
            public int GetHashCode(CIP4CassandraConnectionAttribute obj)
            {
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }
        }
    }
}
