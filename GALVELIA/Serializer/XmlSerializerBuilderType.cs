/*
 * Generates C# source text for XML serializers by filling large string templates with code
 * fragments built per property from reflection. GetSerializer is the entry point. SerializeHeader
 * builds the serializer class for the current type, records the type in a seen-table, then
 * recurses into every type that the property and subtype builders placed in UsedTypes. Static
 * state accumulates across all builders: the first namespace name and the case blocks of one
 * shared base class, which GetSerializerBaseType emits once all types are done. Types with an
 * external-ID property get the Item template; all others get the value template.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using GALVELIA.Common;
using GALVELIA.Common.ExtensionMethods;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Each instance handles one TypeContextType held in TheType and gathers in UsedTypes the
    /// further types its generated code calls into. SerializeHeader creates a fresh instance for
    /// each such type, so UsedTypes is not shared between types.
    /// </summary>
    public class XmlSerializerBuilderType : SerializerBuilderBaseType
    {
        #region SerializerBaseType

        #region constants
        /// <summary>
        /// Template for the shared base class named {0}_SerializerBaseType that every generated
        /// serializer derives from. {1} and {2} receive the accumulated case blocks, so
        /// DeSerializeFromXElement and SerializeToXml dispatch on a type name to the matching
        /// generated serializer. Names without a case fall to the base helpers for simple values.
        /// Each TheTypeName becomes a case label, so the generated code compiles only while those
        /// names are distinct. Braces are doubled because string.Format consumes single ones.
        /// </summary>
        private const string CSharpSerializerBaseTypeLiteral =
            @"
    public class {0}_SerializerBaseType : SerializerBaseType
    {{
        public static object DeSerializeFromXElement(string typeName, XElement element)
        {{
            switch (typeName)
            {{
{1}
                default:
                    return ValueFromString(typeName, element.Value);
            }}
        }}

        public static void SerializeToXml(string typeName, object value, string keyValue, XmlTextWriter xwrtr)
        {{
            switch (typeName)
            {{
{2}
                default:
                    XmlValueFromObject(typeName, value, keyValue, xwrtr);
                    break;
            }}
        }}
    }}

";

        /// <summary>
        /// Case block for the base-class deserializer switch: {0} is the type-name label and {1}
        /// the serializer class. It calls SetProperties stamped with DateTime.Now and with a null
        /// item element, stream seeds and path, so the value is read without version history or
        /// stream seeding.
        /// </summary>
        private const string CSharpDeSerializerBaseTypeBodyCaseLiteral =
            @"
                case ""{0}"":
                    return {1}.SetProperties(DateTime.Now, null, element, null, null);
";

        /// <summary>
        /// Case block for the base-class serializer switch; {2} is the full type name used to cast
        /// the boxed value. The trailing false turns doVersioning off, and the null arguments leave
        /// out stream seeds, path and serializer wrapper, so a value written this way carries no
        /// version history.
        /// </summary>
        private const string CSharpSerializerBaseTypeBodyCaseLiteral =
            @"
                case ""{0}"":
                    {1}.Serialize(({2})value, keyValue, xwrtr, null, null, null, false);
                    break;
";

        /// <summary>
        /// Object-construction fragment: {0} is the full type, {1} the property-assignment lines
        /// and {2} the trailing private-setter calls. The semicolon after {2} keeps the output
        /// valid when {2} is empty, because it then forms an empty statement. The fragment is used
        /// once for plain deserialization and once for the version replay.
        /// </summary>
        private const string CSharpNewItemLiteral =
            @"
            {0} objectValue = new {0}();
{1} 
{2};
";


        /// <summary>
        /// Template for types with an external ID. DeSerialize accepts either a wrapping Item
        /// element in Globals.ciiNS, whose last child is the object and whose path restarts at the
        /// full type name, or the object element itself. Subtype dispatch ({6}) runs first, then
        /// SetProperties, stream-seed registration ({10}) and version handling ({19}).
        /// SerializeItem writes the Valid, ItemStatus and ExternalID header before the body. A null
        /// objectValue, as from an abstract type, makes DeSerialize return defaultValue. List and
        /// dictionary readers append [index] or [key] to the path for each element.
        /// </summary>
        private const string CSharpHeaderItemLiteral =
            @"
    public class {12} : {22}_SerializerBaseType
    {{
{17}
{16}
{15}
{14}
        public static {5} DeSerialize(DateTime versionTimestamp, object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {{
            return DeSerialize(versionTimestamp, itemData, StreamSeeds, propertyPath, null);
        }}
        public static {5} DeSerialize(DateTime versionTimestamp, object itemData, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, {5} defaultValue)
        {{
            XElement itemElement = GetXmlData(itemData);
            if (itemElement == null)
                return defaultValue;
            XElement element = null;
            if (itemElement.Name == XName.Get(""Item"", Globals.ciiNS))
            {{
                element = itemElement.LastElement();
                propertyPath = ""{5}"";
            }}
            else
                element = itemElement;


{6}

            {5} objectValue = SetProperties(versionTimestamp, itemElement, element, StreamSeeds, propertyPath);
    
{10}
{19}
            return objectValue == null? defaultValue : ({5})objectValue;
        }}

        public static {5} SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {{

{11}
            return ({5})objectValue;
        }}

        public static {5} GetItemVersion(long versionTimestamp, {5} previousVersion)
        {{
{21}
        }}

        public static {5} GetItemVersion(long versionTimestamp, {5}  previousVersion, Dictionary<string, object> Values)
        {{
{20}
            return ({5})objectValue;
        }}


        internal static List<{5}> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<{5}> defaultValue)
        {{
            if (element == null)
                return defaultValue;
            List<{5}> list = new List<{5}>();
            int index = 0;
            foreach (XElement valueElement in element.Elements())
                list.Add(DeSerialize(versionTimestamp, valueElement, StreamSeeds, propertyPath + ""["" + (index++).ToString() + ""]"", null));
            return list;
        }}

        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {{
            if (element == null)
                return defaultValue;
            System.Collections.IDictionary dictionary = getDictionary();
            foreach (XElement valueElement in element.Elements())
                dictionary.Add(getKey(valueElement.Attribute(""Key"").Value), DeSerialize(versionTimestamp, valueElement, StreamSeeds, propertyPath + ""["" + getKey(valueElement.Attribute(""Key"").Value) + ""]"", null));
            return dictionary;
        }}

        public static List<CIP4ReferenceType<{5}>> DeSerializeReferenceList(XElement element)
        {{
            if (element == null)
                return null;
            List<CIP4ReferenceType<{5}>> list = new List<CIP4ReferenceType<{5}>>();
            foreach (XElement valueElement in element.Elements())
            {{
                CIP4ReferenceType<{5}> refValue = new CIP4ReferenceType<{5}>();
                refValue.TargetExternalID = GetExternalIdFromReferenceElement(valueElement);
                list.Add(refValue);
            }}
            return list;
        }}

        public static CIP4ReferenceType<{5}> MakeCIP4Reference(XElement element, CIP4ReferenceType<{5}> defaultValue)
        {{
            string externalID = GetExternalIdFromReferenceElement(element);
            if (!string.IsNullOrEmpty(externalID))
                return new CIP4ReferenceType<{5}> {{ TargetExternalID = externalID }};
            else
                return defaultValue;
        }}

        public static string SerializeItem({5} value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {{
{7}
{23}

            StringWriter swrtr = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
            // write header
            xwrtr.WriteStartElement(""Item"", Globals.ciiNS);
            xwrtr.WriteElementString(""Valid"", ""1"");
            xwrtr.WriteElementString(""ItemStatus"", ""100"");{3}
            xwrtr.WriteElementString(""ExternalID"", GetExternalIDForObject(value).ToString());
            Serialize(value, null, xwrtr, StreamSeeds, ""{5}"", serializerWrapper, true);
            xwrtr.WriteEndElement();
            return swrtr.ToString();
        }}

        internal static void Serialize({5} value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {{
{8}
            xwrtr.WriteStartElement(""{13}"", Globals.cioNS);
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString(""Key"", keyValue);
{2} 
            xwrtr.WriteEndElement();
        }}

        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {{
            StringWriter vswrtr = new StringWriter();
            XmlTextWriter vxwrtr = new XmlTextWriter(vswrtr);
            Serialize(({5})value, null, vxwrtr, null, null, serializerWrapper, false);
            XElement velement = XElement.Parse(vswrtr.ToString());
            return velement;
        }}

{18}
    }}
";

        /// <summary>
        /// Template for types without an external ID. SerializeItem writes only the object element,
        /// with no Item wrapper, and DeSerialize expects that element directly. {20} is either
        /// empty or a comment marker, so itemElement is declared only when the type has a version
        /// property. That is the one case in which the inserted version handling ({16}) reads
        /// itemElement. Unlike the Item template, the list and dictionary readers pass the parent
        /// path unchanged to every element.
        /// </summary>
        private const string CSharpHeaderValueLiteral =
            @"
    public class {10} : {19}_SerializerBaseType
    {{
{14}
{13}
{12}
        public static {3} DeSerialize(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, {3} defaultValue)
        {{
            if (element == null)
                return defaultValue;

            {20}XElement itemElement = null;

{4}
{9}
{8}     
{16}           
            return ({3})objectValue;
        }}

        public static {3} SetProperties(DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {{

{9}
            return ({3})objectValue;
        }}

        public static {3} GetItemVersion(long versionTimestamp, {3} previousVersion)
        {{
{18}
        }}

        public static {3} GetItemVersion(long versionTimestamp, {3}  previousVersion, Dictionary<string, object> Values)
        {{
{17}
            return ({3})objectValue;
        }}

        internal static List<{3}> DeSerializeList(DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<{3}> defaultValue)
        {{
            if (element == null)
                return defaultValue;
            List<{3}> list = new List<{3}>();
            foreach (XElement valueElement in element.Elements())
                list.Add(DeSerialize(versionTimestamp, valueElement, StreamSeeds, propertyPath, null));
            return list;
        }}

        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {{
            if (element == null)
                return defaultValue;
            System.Collections.IDictionary dictionary = getDictionary();
            foreach (XElement valueElement in element.Elements())
                dictionary.Add(getKey(valueElement.Attribute(""Key"").Value), DeSerialize(versionTimestamp, valueElement, StreamSeeds, propertyPath, null));
            return dictionary;
        }}

        public static string SerializeItem({3} value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {{

            // construct the dateTime from ticks so it doesn't add the offset on the end
            DateTime modifiedDate = new DateTime(DateTime.Now.Ticks);{21}

            StringWriter swrtr = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(swrtr);
            // write header
            Serialize(value, null, xwrtr, StreamSeeds, ""{3}"", serializerWrapper, true);
            return swrtr.ToString();
        }}

        internal static void Serialize({3} value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper, bool doVersioning)
        {{
{6}
            xwrtr.WriteStartElement(""{11}"", Globals.cioNS);
            if (!string.IsNullOrEmpty(keyValue))
                xwrtr.WriteAttributeString(""Key"", keyValue);
{2} 
            xwrtr.WriteEndElement();
        }}

        public static object SerializeToXElement(object value, ISerializerType serializerWrapper)
        {{
            StringWriter vswrtr = new StringWriter();
            XmlTextWriter vxwrtr = new XmlTextWriter(vswrtr);
            Serialize(({3})value, null, vxwrtr, null, null, serializerWrapper, false);
            XElement velement = XElement.Parse(vswrtr.ToString());
            return velement;
        }}

{15}
    }}
            ";

        /// <summary>
        /// Generated extension class that gives objects a SetPrivateProperty method. The method
        /// finds the named property by reflection and invokes its setter even when that setter is
        /// non-public. It throws ArgumentException when the property is absent or has no setter at
        /// all, and returns the object so that calls can be chained. {0} is the short type name and
        /// {1} its namespace.
        /// </summary>
        private const string CSharpExtensionMethodsLiteral =
            @"    internal static class {0}ExtensionMethods
    {{
        public static {1}.{0} SetPrivateProperty(this {1}.{0} aThis, string propertyName, object aValue)
        {{
            Type aType = aThis.GetType();

            System.Reflection.PropertyInfo propInfo = aType.GetProperty(propertyName);

            if (propInfo == null)
                throw new ArgumentException(string.Format(""Property {{0}} is not available in type {{1}}"", propertyName, aType.Name));

            System.Reflection.MethodInfo setMethod = propInfo.GetSetMethod(true);

            if (setMethod == null)
                throw new ArgumentException(string.Format(""Property {{0}} in type {{1}} does not have a public, private, internal or protected set method"", propertyName, aType.Name));

            setMethod.Invoke(aThis, new object[] {{ aValue }});

            return aThis;
        }}
    }}
";

        /// <summary>
        /// Generated pair of external-ID readers. GetExternalID(XElement) unwraps an Item element
        /// the same way DeSerialize does and collects one part per key property by walking the
        /// paths in {0}. When ExternalIDFromParts yields null, it falls back to the escaped string
        /// in the item's ExternalID element. GetExternalIDForObject builds the parts from the live
        /// object through the accessors in {1}. Both lists are filled in one pass, so the part
        /// order is the same on both sides.
        /// </summary>
        private const string CSharpGetExternalIDLiteral =
            @"        public static ExternalIDType GetExternalID(XElement itemElement)
        {{
            XElement element = null;
            if (itemElement.Name == XName.Get(""Item"", Globals.ciiNS))
            {{
                element = itemElement.LastElement();
            }}
            else
                element = itemElement;
            List<object> parts = new List<object>();
{0}

            ExternalIDType result = ExternalIDType.ExternalIDFromParts(parts);

            if (result == null)
                return ExternalIDType.ExternalIDFromEscapedString(StringValue(itemElement.Element(XName.Get(""ExternalID"", Globals.ciiNS)), string.Empty));

            return result;
        }}
        public static ExternalIDType GetExternalIDForObject({2} value)
        {{
            List<object> parts = new List<object>();
{1}
            return ExternalIDType.ExternalIDFromParts(parts);
        }}
";
        /// <summary>
        /// One key part read from XML: {0} is a chain of Element(...) steps from the object
        /// element, read as a string with an empty default when absent.
        /// </summary>
        private const string CSharpGetExternalIDFromXmlLiteral = @"            parts.Add(StringValue(element.{0}, string.Empty));
";
        /// <summary>
        /// One key part read from the object: {0} is a dotted property path on the value, such as
        /// P.Q for a key nested in compound property P.
        /// </summary>
        private const string CSharpGetExternalIDFromObjectLiteral = @"            parts.Add(value.{0});
";
        /// <summary>
        /// Single path step that selects a child element by local name in Globals.cioNS;
        /// BuildExternalIdPaths joins these steps with dots.
        /// </summary>
        private const string CSharpGetExternalIDFromXmlPathSegementLiteral = "Element(XName.Get(\"{0}\", Globals.cioNS))";

        /// <summary>
        /// Comparer for keyed types: two objects are equal when their external-ID strings match,
        /// and the hash comes from the same string, so equal objects always hash alike.
        /// </summary>
        private const string CSharpEqualityComparerWithExternalIDLiteral = @"
        public class EqualityComparer : IEqualityComparer<{0}>
        {{
            public bool Equals({0} x, {0} y)
            {{
                return GetExternalIDForObject(x).ToString() == GetExternalIDForObject(y).ToString();
            }}

            public int GetHashCode({0} obj)
            {{
                return GetExternalIDForObject(obj).ToString().GetHashCode();
            }}
        }}
";
        /// <summary>
        /// Comparer for unkeyed types: equality and hash both use the XML text from
        /// SerializeToXElement. That call passes doVersioning false, so version history does not
        /// affect the comparison, but every serialized property does.
        /// </summary>
        private const string CSharpEqualityComparerWithOutExternalIDLiteral = @"
        public class EqualityComparer : IEqualityComparer<{0}>
        {{
            public bool Equals({0} x, {0} y)
            {{
                return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
            }}

            public int GetHashCode({0} obj)
            {{
                return SerializeToXElement(obj, null).ToString().GetHashCode();
            }}
        }}
";

        /// <summary>
        /// Generated version replay. It starts a CIP4ItemVersionsType from the value's current
        /// properties, read again through SetProperties without stream seeds. For each child of the
        /// element named after the version property, it reads the required _version attribute and
        /// collects every grandchild's value by local name before calling AddVersion. A version
        /// element without _version throws ArgumentException. The result is assigned to the version
        /// property on objectValue.
        /// </summary>
        private const string CSharpVersionHandlingLiteral =
            @"
            CIP4ItemVersionsType versions = new CIP4ItemVersionsType(versionTimestamp, SetProperties(versionTimestamp, itemElement, element, null, propertyPath));

            XElement versionsElement = element.Element(XName.Get(""{1}"", Globals.cioNS));
            if (versionsElement != null)
            {{
                foreach (XElement velement in versionsElement.Elements())
                {{
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    XAttribute versionAttribute = velement.Attribute(""_version"");
                    if (versionAttribute == null)
                        throw new ArgumentException(string.Format(""Version information was incorrectly serialized, version _version attribute is missing - see {{0}}"", velement));
                    string version = versionAttribute.Value;
                    foreach (XElement vvelement in velement.Elements())
                    {{
                        values.Add(vvelement.Name.LocalName, ValueFromXElement(vvelement.Name.LocalName, vvelement, DeSerializeFromXElement));
                    }}
                    versions.AddVersion(version, values);
                }}
            }}

            objectValue.{1}= versions;

";
        /// <summary>
        /// Subtype dispatch for deserialization: an element whose local name equals the subtype
        /// name {0} is passed to that subtype's serializer {1}, and its result is returned at once.
        /// </summary>
        private const string CSharpDeSubtypesLiteral =
            @"            if (element.Name.LocalName == ""{0}"")
                return {1}.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
";
        /// <summary>
        /// Rejects any element whose local name differs from the type's own, returning null before
        /// any object is built.
        /// </summary>
        private const string CSharpCheckElementLiteral =
            @"            if (element.Name.LocalName != ""{0}"")
                return null;
";

        #region versioning
        /// <summary>
        /// Replays one public simple property for a version. When the version's value map holds the
        /// property name, the stored text is parsed by the matching {1}Value helper, with the
        /// current value as fallback. Otherwise the value is copied from previousVersion.
        /// </summary>
        private const string CSharpSvVersionLiteral =
            @"
            if (Values.ContainsKey(""{0}""))
                objectValue.{0} = {1}Value(Values[""{0}""].ToString(), objectValue.{0});
            else
                objectValue.{0} = previousVersion.{0};";
        /// <summary>
        /// Enum variant of the version replay, which parses the stored text with GetEnum and the
        /// enum type {1}.
        /// </summary>
        private const string CSharpDeEnumVersionLiteral =
            @"
            if (Values.ContainsKey(""{0}""))
                objectValue.{0} = ({1})GetEnum(Values[""{0}""].ToString(), typeof({1}), objectValue.{0});
            else
                objectValue.{0} = previousVersion.{0};";
        /// <summary>
        /// Compound variant: a stored entry is an XElement deserialized by the property's
        /// serializer {1}, with the long timestamp turned back into a DateTime. A missing entry
        /// recurses into that serializer's GetItemVersion for the previous value.
        /// </summary>
        private const string CSharpCompoundSvVersionLiteral =
            @"
            if (Values.ContainsKey(""{0}""))
                objectValue.{0} = {1}.DeSerialize(new DateTime(versionTimestamp), (XElement)Values[""{0}""], null, null, null);
            else
                objectValue.{0} = {1}.GetItemVersion(versionTimestamp, previousVersion.{0});
";
        /// <summary>
        /// Private-setter variant: values go through SetPrivateProperty, and parsing falls back to
        /// default({1}) rather than to the current value.
        /// </summary>
        private const string CSharpPrivatesVersionLiteral =
            @"
            if (Values.ContainsKey(""{0}""))
                objectValue.SetPrivateProperty(""{0}"", {1}Value(Values[""{0}""].ToString(), default({1})));
            else
                objectValue.SetPrivateProperty(""{0}"", previousVersion.{0});

";
        /// <summary>
        /// List replay through MvVersion; {1}{2} is the element type, with {2} set to ? for
        /// nullable elements.
        /// </summary>
        private const string CSharpMvSimpleVersionLiteral =
            @"
            objectValue.{0} = MvVersion <{1}{2}>(""{0}"", Values, previousVersion.{0});
";
        /// <summary>
        /// Array replay: the list result of MvVersion is turned back into an array.
        /// </summary>
        private const string CSharpMvSimpleArrayVersionLiteral =
            @"
            objectValue.{0} = MvVersion <{1}{2}>(""{0}"", Values, previousVersion.{0}).ToArray();
";
        /// <summary>
        /// HashSet replay: the previous set is converted to a list for MvVersion, and the result is
        /// wrapped in a new HashSet.
        /// </summary>
        private const string CSharpMvSimpleHashSetVersionLiteral =
            @"
            objectValue.{0} = new HashSet<{1}>(MvVersion <{1}>(""{0}"", Values, previousVersion.{0}.ToList()));
";
        /// <summary>
        /// Replay of a list of compound elements through MvVersion, typed by the element's full
        /// name.
        /// </summary>
        private const string CSharpMvCompoundVersionLiteral =
            @"
            objectValue.{0} = MvVersion<{1}>(""{0}"", Values, previousVersion.{0});
";
        /// <summary>
        /// Dictionary replay with simple values; {1} comes from the first generic argument and
        /// {2}{3} from the property's TypeContextType, with {3} set to ? when nullable.
        /// </summary>
        private const string CSharpDictionarySimpleVersionLiteral =
            @"
            objectValue.{0} = MvVersion <{1},{2}{3}>(""{0}"", Values, previousVersion.{0});
";
        /// <summary>
        /// Dictionary replay with compound values, typed by {1} from the first generic argument and
        /// {2} from the property's TypeContextType.
        /// </summary>
        private const string CSharpDictionaryCompoundVersionLiteral =
            @"
            objectValue.{0} = MvVersion<{1},{2}>(""{0}"", Values, previousVersion.{0});
";
        #endregion versioning

        #region DeSerialize
        /// <summary>
        /// Simple property with a non-public setter: it is read from the child element named after
        /// the property and set through SetPrivateProperty, with default({1}) when the element is
        /// absent.
        /// </summary>
        private const string CSharpDeSimplePrivateLiteral = "\r\n            objectValue.SetPrivateProperty(\"{0}\", {1}Value(element.Element(XName.Get(\"{0}\", Globals.cioNS)), default({1})));";
        /// <summary>
        /// Simple property with a public setter; the value objectValue holds after construction
        /// serves as fallback when the element is missing.
        /// </summary>
        private const string CSharpDeSimpleLiteral = "                objectValue.{0} = {1}Value(element.Element(XName.Get(\"{0}\", Globals.cioNS)), objectValue.{0});\r\n";
        /// <summary>
        /// Sole external-ID property: read through GetExternalIDFromElements, which receives the
        /// object element, the outer item element and the generated GetExternalID reader.
        /// </summary>
        private const string CSharpDeExternalIDLiteral = "                objectValue.{0} = {1}Value(GetExternalIDFromElements(\"{0}\", element, itemElement, GetExternalID), objectValue.{0});\r\n";
        /// <summary>
        /// Enum property read with GetEnum, with the value from construction as fallback.
        /// </summary>
        private const string CSharpDeEnumLiteral = "                objectValue.{0} = ({1})GetEnum(element.Element(XName.Get(\"{0}\", Globals.cioNS)), typeof({1}), objectValue.{0});\r\n";
        /// <summary>
        /// Compound property: the first child of the property element is the typed object element,
        /// passed to the property type's serializer with the path extended by .{0}. This mirrors
        /// CSharpCompoundLiteral, which writes the object element inside an element named after the
        /// property.
        /// </summary>
        private const string CSharpDeCompoundLiteral = "                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerialize(versionTimestamp, element.Element(XName.Get(\"{0}\", Globals.cioNS)).FirstElement(), StreamSeeds, propertyPath + \".{0}\", objectValue.{0});\r\n";
        /// <summary>
        /// Reference property: the first child of the property element is passed to
        /// MakeCIP4Reference, which keeps the current value when no external ID is found.
        /// </summary>
        private const string CSharpDeReferenceLiteral = "                objectValue.{0} = {1}.MakeCIP4Reference(element.Element(XName.Get(\"{0}\", Globals.cioNS)).FirstElement(), objectValue.{0});\r\n\r\n";
        /// <summary>
        /// Stream property: when seeds are being collected and the element exists, this registers
        /// the path plus .{0} as key, with the PropertyInfo from type {1} and the owning object.
        /// The key matches the one written by CSharpStreamTypeSerializeLiteral.
        /// </summary>
        private const string CSharpDeStreamLiteral = @"
            if (StreamSeeds != null && element.Element(XName.Get(""{0}"", Globals.cioNS)) != null)
                StreamSeeds.Add(propertyPath + "".{0}"", new KeyValuePair<PropertyInfo, object> (typeof({1}).GetProperty(""{0}""), objectValue));

";
        /// <summary>
        /// List of compound elements read through the element type's DeSerializeList, which gives
        /// each element an indexed path.
        /// </summary>
        private const string CSharpDeMvCompoundLiteral = "                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeList(versionTimestamp, element.Element(XName.Get(\"{0}\", Globals.cioNS)), StreamSeeds, propertyPath + \".{0}\", objectValue.{0});\r\n";
        /// <summary>
        /// Array of compound elements: the property is assigned only when its element exists, so an
        /// absent element leaves the value from construction; the list is converted with ToArray.
        /// {0}Value names one local variable per property, so several such blocks in one method do
        /// not clash.
        /// </summary>
        private const string CSharpDeMvArrayCompoundLiteral = @"                XElement {0}Value = element.Element(XName.Get(""{0}"", Globals.cioNS));
                if ({0}Value != null)
                    objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeList(versionTimestamp, {0}Value, StreamSeeds, propertyPath + "".{0}"", null).ToArray();
";
        /// <summary>
        /// List of simple values read with ListValues.
        /// </summary>
        private const string CSharpDeMvSimpleLiteral = "                objectValue.{0} = ListValues<{1}>(element.Element(XName.Get(\"{0}\", Globals.cioNS)));\r\n";
        /// <summary>
        /// Same as the list case, but typed with a nullable element.
        /// </summary>
        private const string CSharpDeMvSimpleNullableLiteral = "                objectValue.{0} = ListValues<{1}?>(element.Element(XName.Get(\"{0}\", Globals.cioNS)));\r\n";
        /// <summary>
        /// HashSet of simple values read with HashSetValues.
        /// </summary>
        private const string CSharpDeMvSimpleHashSetLiteral = "                objectValue.{0} = HashSetValues<{1}>(element.Element(XName.Get(\"{0}\", Globals.cioNS)));\r\n";
        /// <summary>
        /// Array of simple values read with ArrayValues.
        /// </summary>
        private const string CSharpDeMvArraySimpleLiteral = "                objectValue.{0} = ArrayValues<{1}>(element.Element(XName.Get(\"{0}\", Globals.cioNS)));\r\n";
        /// <summary>
        /// List of references read through DeSerializeReferenceList, which yields one reference per
        /// child element.
        /// </summary>
        private const string CSharpDeMvReferenceLiteral = "                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeReferenceList(element.Element(XName.Get(\"{0}\", Globals.cioNS)));\r\n";
        /// <summary>
        /// Dictionary with compound values: {3} is the key type, {1} the value type and {2} its
        /// serializer. The delegates create the empty dictionary and parse each Key attribute with
        /// {4}Value, matching the Key attribute that Serialize writes.
        /// </summary>
        private const string CSharpDeMvDictCompoundLiteral =
            "                objectValue.{0} = (Dictionary<{3}, {1}>)\r\n" +
            "                    GALVELIA.Serializer.{2}.DeSerializeDictionary(\r\n" +
            "                        versionTimestamp, \r\n" +
            "                        element.Element(XName.Get(\"{0}\", Globals.cioNS)),\r\n" +
            "                        delegate() {{ return new Dictionary<{3}, {1}>(); }},\r\n" +
            "                        delegate(string keyValue) {{ return {4}Value(keyValue, default({3}));}}\r\n" +
            "                        , StreamSeeds, propertyPath + \".{0}\", objectValue.{0});\r\n";
        /// <summary>
        /// Dictionary with simple values: GetObjectDictionary reads the element with value type
        /// {1}{4}, using the delegates to create the dictionary and to parse keys of type {2} via
        /// {3}Value.
        /// </summary>
        private const string CSharpDeMvDictSimpleLiteral =
            "                objectValue.{0} = (Dictionary<{2}, {1}{4}>)\r\n" +
            "                    GetObjectDictionary(\r\n" +
            "                        element.Element(XName.Get(\"{0}\", Globals.cioNS)),\r\n" +
            "                        typeof({1}{4}),\r\n" +
            "                        delegate() {{ return new Dictionary<{2}, {1}{4}>(); }},\r\n" +
            "                        delegate(string keyValue) {{ return {3}Value(keyValue, default({2})); }},\r\n" +
            "                        objectValue.{0});\r\n";
        #endregion DeSerialize

        #region Serialize
        /// <summary>
        /// Serialization dispatch for a runtime subtype {0}: the whole item is written by that
        /// subtype's SerializeItem instead.
        /// </summary>
        private const string CSharpSubtypesLiteral =
            @"            if (value is {0})
                return {1}.SerializeItem(({0})value, StreamSeeds, serializerWrapper);
";
        /// <summary>
        /// Same dispatch for the nested Serialize method, passing the key, path and versioning flag
        /// through unchanged and returning before the base type writes anything.
        /// </summary>
        private const string CSharpSubtypes2Literal =
            @"            if (value is {0})
            {{
                {1}.Serialize(({0})value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning);
                return;
            }}
";
        /// <summary>
        /// Writes version history only when doVersioning is true and at least one version exists.
        /// SerializeItem passes true, while SerializeToXElement and the base-class switch pass
        /// false.
        /// </summary>
        private const string CSharpVersionsPropertySerializeLiteral =
            @"            if (doVersioning && value.{0} != null && value.{0}.Versions.Count > 0)
                SerializeVersions(""{0}"", value.{0}, xwrtr, SerializeToXml);

";

        #region versioning
        /// <summary>
        /// Records a dictionary delta against the current version when a version store exists; this
        /// code is placed inside the non-empty branch of the dictionary writer.
        /// </summary>
        private const string CSharpDictionaryVersionsLiteral =
            @"
                if (value.Versions != null)
                    value.Versions.MakeDictionaryDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";
        /// <summary>
        /// Same delta, but starting with else so it attaches to the writer's if block and runs when
        /// the dictionary is null or empty.
        /// </summary>
        private const string CSharpDictionaryNowNullVersionsLiteral =
            @"
                else if (value.Versions != null)
                    value.Versions.MakeDictionaryDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";
        private const string CSharpMvVersionsLiteral =
            @"
                if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, {3});";
        private const string CSharpMvNowNullVersionsLiteral =
            @"
                if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, {3});";
        #endregion versioning

        /// <summary>
        /// List of compound elements: writes an element named after the property with a Count
        /// attribute, then each element through the element serializer {1}, with paths such as
        /// P.Orders[0] and P.Orders[1]. {3} lands inside the non-empty branch and {4} directly
        /// after it, where an else-prefixed delta can attach.
        /// </summary>
        private const string CSharpMvCompoundSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteAttributeString(""Count"", value.{0}.Count().ToString());
                int index = 0;
                foreach ({2} propertyValue in value.{0})
                    {1}.Serialize(propertyValue, null, xwrtr, StreamSeeds, propertyPath + "".{0}["" + (index++).ToString() + ""]"", serializerWrapper, doVersioning);
                xwrtr.WriteEndElement();{3}
            }}{4}
";
        /// <summary>
        /// List of simple values: each value becomes an element named {1} that holds the text
        /// expression {2}, and a null or empty list writes nothing.
        /// </summary>
        private const string CSharpMvSimpleSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteAttributeString(""Count"", value.{0}.Count().ToString());
                foreach ({3} propertyValue in value.{0})
                    xwrtr.WriteElementString(""{1}"", {2});
                xwrtr.WriteEndElement();{4}
            }}{5}
";
        /// <summary>
        /// List of references: each item becomes CIP4ReferenceType/TargetExternalID/String holding
        /// the target's external ID, the same shape as a single reference, which
        /// DeSerializeReferenceList reads back.
        /// </summary>
        private const string CSharpMvReferenceSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteAttributeString(""Count"", value.{0}.Count().ToString());
                foreach (CIP4ReferenceType<{1}> propertyValue in value.{0})
                {{
                    xwrtr.WriteStartElement(""CIP4ReferenceType"");
                    xwrtr.WriteStartElement(""TargetExternalID"");
                    xwrtr.WriteElementString(""String"", ((CIP4ReferenceBaseType)propertyValue).TargetExternalID);
                    xwrtr.WriteEndElement();  // TargetExternalID
                    xwrtr.WriteEndElement();  // CIP4ReferenceType
                }}
                xwrtr.WriteEndElement();
            }}
";
        /// <summary>
        /// Dictionary of compound values: each value goes through its serializer with the key's
        /// ToString as keyValue. That key becomes the Key attribute on the value element, and the
        /// path gets [key].
        /// </summary>
        private const string CSharpMvDictCompoundSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.Count > 0)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteAttributeString(""Count"", value.{0}.Count.ToString());
                foreach (KeyValuePair<{1}, {2}> propertyValue in value.{0})
                    {3}.Serialize(propertyValue.Value, propertyValue.Key.ToString(), xwrtr, StreamSeeds, propertyPath + "".{0}["" + propertyValue.Key.ToString() + ""]"", serializerWrapper, doVersioning);
                xwrtr.WriteEndElement();{4}
            }}{5}
";
        /// <summary>
        /// Dictionary of simple values: each entry is an element {2} with a Key attribute from {5},
        /// and the value is written by WriteValue({3}).
        /// </summary>
        private const string CSharpMvDictSimpleSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.Count > 0)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteAttributeString(""Count"", value.{0}.Count.ToString());
                foreach (KeyValuePair<{1}, {4}> propertyValue in value.{0})
                {{
                    xwrtr.WriteStartElement(""{2}"");
                    xwrtr.WriteAttributeString(""Key"", {5});
                    xwrtr.WriteValue({3});
                    xwrtr.WriteEndElement();
                }}
                xwrtr.WriteEndElement();{6}
            }}{7}
";

        /// <summary>
        /// Stream property: instead of the content, this writes the path key, for example
        /// Ns.Order.Attachment when SerializeItem started the path at the full type name Ns.Order.
        /// It then records the stream in StreamSeeds under that key, with the declaring type's
        /// PropertyInfo.
        /// </summary>
        private const string CSharpStreamTypeSerializeLiteral =
            @"            if (value.{0} != null)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteElementString(""String"", propertyPath + "".{0}"");
                xwrtr.WriteEndElement();
                StreamSeeds.Add(propertyPath + "".{0}"", new KeyValuePair<PropertyInfo, object> (typeof({1}).GetProperty(""{0}""), value.{0}));
            }}
";

        /// <summary>
        /// Compound property: an element named after the property wraps the object element written
        /// by the property type's serializer. {3}, the note for a previously null version, sits
        /// inside the non-null branch. {2}, an else branch for a value that is now null, follows
        /// it.
        /// </summary>
        private const string CSharpCompoundLiteral =
            @"            if (value.{0} != null)
            {{
                xwrtr.WriteStartElement(""{0}"");
                {1}.Serialize(value.{0}, null, xwrtr, StreamSeeds, propertyPath + "".{0}"", serializerWrapper, doVersioning);
                xwrtr.WriteEndElement();{3}
            }}{2}
";
        /// <summary>
        /// Scalable property: written like a compound property, then Flush is called on the
        /// property with the serializer wrapper right after its element is closed.
        /// </summary>
        private const string CSharpScalableLiteral =
            @"            if (value.{0} != null)
            {{
                xwrtr.WriteStartElement(""{0}"");
                {1}.Serialize(value.{0}, null, xwrtr, StreamSeeds, propertyPath + "".{0}"", serializerWrapper, doVersioning);
                xwrtr.WriteEndElement();
                value.{0}.Flush (serializerWrapper); 
            }}
";
        #region Versioning
        /// <summary>
        /// Else branch for a versioned compound property that is now null: when the current version
        /// still holds a value, that value's XElement is stored under the property name in the
        /// version store.
        /// </summary>
        private const string CSharpSerializeCompoundVersionsLiteral =
            @"
            else if (value.{3} != null && (({0})value.{3}.GetCurrent<{0}>()).{1} != null)
            {{
                value.Versions.AddValue(""{1}"", {2}.SerializeToXElement(
                    (({0})value.{3}.GetCurrent<{0}>()).{1}, serializerWrapper));
            }}
";
        /// <summary>
        /// Placed inside the non-null branch: when the current version held null for the property,
        /// an empty element named after the property is added to the version store.
        /// </summary>
        private const string CSharpCompoundVersionsWasNullLiteral =
            @"
                if (value.{1} != null && (({0})value.{1}.GetCurrent<{0}>()).{2} == null)
                    value.{1}.AddValue(""{2}"", new XElement(""{2}""));  // does this make sense?
";

        /// <summary>
        /// Single reference: written only when the reference has a value, nesting
        /// CIP4ReferenceType, TargetExternalID and a String holding the target's external ID inside
        /// the property element.
        /// </summary>
        private const string CSharpReferenceTypeSerializeLiteral =
            @"            if (value.{0} != null && value.{0}.HasValue)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteStartElement(""CIP4ReferenceType"");
                xwrtr.WriteStartElement(""TargetExternalID"");
                xwrtr.WriteElementString(""String"", ((CIP4ReferenceBaseType)value.{0}).TargetExternalID);
                xwrtr.WriteEndElement();  // TargetExternalID
                xwrtr.WriteEndElement();  // CIP4ReferenceType
                xwrtr.WriteEndElement();  // property name
            }}
";

        /// <summary>
        /// Non-nullable simple value: skipped when it equals default({3}). For example, an int of 0
        /// or a bool of false writes nothing, while an empty string is written because
        /// default(string) is null. {1} names the inner element and {2} is the text expression.
        /// </summary>
        private const string CSharpValueTypeSerializeLiteral =
            @"            if (value.{0} != default({3}))
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteElementString(""{1}"", {2});
                xwrtr.WriteEndElement();{4}
            }}{5}
";
        /// <summary>
        /// Nullable simple value: written only when HasValue, so null writes nothing; {2} already
        /// reads .Value.
        /// </summary>
        private const string CSharpNullableValueTypeSerializeLiteral =
            @"            if (value.{0}.HasValue)
            {{
                xwrtr.WriteStartElement(""{0}"");
                xwrtr.WriteElementString(""{1}"", {2});
                xwrtr.WriteEndElement();{3}
            }}{4}
";
        #endregion Versioning

        #endregion Serialize

        #endregion constants
        #endregion SerializerBaseType

        /// string to hold the serializer base type library
        public static string FirstNamespaceName { get; set; }
        /// <summary>
        /// Case blocks for the base-class deserializer switch. SerializerBaseTypeBodyCase appends
        /// to them once per generated type, and they are only ever appended to here.
        /// </summary>
        public static string DeSerializerBaseTypeBody { get; set; }
        /// <summary>
        /// Matching case blocks for the base-class serializer switch, filled in the same call.
        /// </summary>
        public static string SerializerBaseTypeBody { get; set; }

        /// <summary>
        /// Assembles the shared base class from the static state. Call it after every serializer
        /// has been generated, because each case is added only while its type's header is built.
        /// </summary>
        public static string GetSerializerBaseType()
        {
            return string.Format(CSharpSerializerBaseTypeLiteral,
                FirstNamespaceName,
                DeSerializerBaseTypeBody,
                SerializerBaseTypeBody);
        }

        /// <summary>
        /// Adds one case for this type to both switches. SerializeHeader calls it for each type it
        /// generates, and types already in the seen table are not generated again, so each visited
        /// type contributes one case per switch.
        /// </summary>
        public static void SerializerBaseTypeBodyCase(TypeContextType theType)
        {
            DeSerializerBaseTypeBody += string.Format(CSharpDeSerializerBaseTypeBodyCaseLiteral,
                theType.TheTypeName,
                theType.TypeSerializerName);

            SerializerBaseTypeBody += string.Format(CSharpSerializerBaseTypeBodyCaseLiteral,
                theType.TheTypeName,
                theType.TypeSerializerName,
                theType.TheTypeFullName);
        }


        /// <summary>
        /// UsedTypes starts empty; the property and subtype builders fill it, and SerializeHeader
        /// then generates a serializer for each entry.
        /// </summary>
        public XmlSerializerBuilderType(TypeContextType aType)
        {
            this.TheType = aType;
            this.UsedTypes = new Dictionary<string, TypeContextType>();
        }


        /// <summary>
        /// The actual generator method.  Note that it is recursive in that it will call itself
        /// to build the serializers for all types that it refers to in the UseTypes property.
        /// This basically traverses the whole tree (although potentially in the wrong order the
        /// way that it is building the header here).
        /// </summary>
        /// <param name="alreadyDone">table of types already done so that we don't do them again for them</param>
        /// <returns>the serializer code</returns>
        public string GetSerializer(Dictionary<string, TypeContextType> alreadyDone)
        {
            // The finally block removes the assembly directory on every exit, including the early
            // return and any exception thrown during generation.
            try
            {
                // Types already generated, and type names ending in <>, yield no code.
                if (alreadyDone.ContainsKey(this.TheType.TheTypeFullName) || this.TheType.TheTypeName.EndsWith("<>"))
                    return string.Empty;
                // The directory of the type's assembly is added to the Globals assembly paths for
                // the duration of generation.
                Globals.AddAssemblyPath(Path.GetDirectoryName(this.TheType.TheType.Assembly.Location), Globals.DefaultLogger);
                return this.SerializeHeader(alreadyDone);
            }
            finally
            {
                Globals.RemoveAssemblyPath(Path.GetDirectoryName(this.TheType.TheType.Assembly.Location));
            }
        }


        /// <summary>
        /// Builds this type's serializer class, then those of every type it uses. typesSeen is
        /// shared through the whole recursion, and each type is entered before its used types are
        /// visited, so cycles between types end instead of recursing without limit.
        /// </summary>
        private string SerializeHeader(Dictionary<string, TypeContextType> typesSeen)
        {
            // Only the first type generated sets the namespace; dots become underscores, so
            // namespace A.B gives the base class A_B_SerializerBaseType, which all later types
            // share.
            if (string.IsNullOrEmpty(FirstNamespaceName))
                FirstNamespaceName = this.TheType.TheTypeNamespace.Replace(".", "_");
            SerializerBaseTypeBodyCase(this.TheType);
            string header;

            // fullReferencePaths collects the SetPrivateProperty calls for non-public setters, and
            // setPrivatesFromDeSerMethod collects the stream-seed registrations, because
            // DeSerializeProperties fills them in that parameter order.
            StringBuilder fullReferencePaths = new StringBuilder();
            StringBuilder setPrivatesFromDeSerMethod = new StringBuilder();
            // build the serialization for the item
            string deSerializeProperties = this.DeSerializeProperties(fullReferencePaths, setPrivatesFromDeSerMethod);
            // Serializeproperties also fills UsedTypes with the types of compound, reference and
            // collection properties, which the loop below then visits.
            string serializeProperties = this.Serializeproperties();

            StringBuilder setPrivatesFromVerMethod = new StringBuilder();

            // Version replay lines for properties whose type VersionThisType accepts; the private
            // ones go to setPrivatesFromVerMethod.
            string deSerializeVersionProperties = this.DeSerializeVersionProperties(setPrivatesFromVerMethod);

            //build the header, there are 2 versions for either items (object annotated with [CIP4XMLAttribute("Item")]) or values
            string returnObjectSV = this.TheType.TheType.IsAbstract
                ? "            object objectValue = null;"
                : string.Format(CSharpNewItemLiteral,
                this.TheType.TheTypeFullName,
                deSerializeProperties,
                fullReferencePaths);

            // An abstract type cannot be constructed, so both bodies set objectValue to null. The
            // generated DeSerialize then depends on subtype dispatch; otherwise it yields null, or
            // defaultValue in the Item template.
            string returnObjectMV = this.TheType.TheType.IsAbstract
                ? "            object objectValue = null;"
                : string.Format(CSharpNewItemLiteral,
                this.TheType.TheTypeFullName,
                deSerializeVersionProperties,
                setPrivatesFromVerMethod);

            // GetExternalID returns an empty string when the type has no external-ID property,
            // which selects the value template. Otherwise the Item template gets the ID expression
            // as {4} and the generated GetExternalID readers as {14}.
            if (this.GetExternalID() == string.Empty)
                // if there's an external id, this is an Item
                header = string.Format(CSharpHeaderValueLiteral,
                    // original header
                    this.TheType.TheTypeName,
                    deSerializeProperties,
                    serializeProperties,
                    this.TheType.TheTypeFullName,
                    this.DeSerializeSubtypes(),
                    this.SerializeSubtypes(),
                    this.SerializeSubtypes2(),
                    fullReferencePaths,
                    setPrivatesFromDeSerMethod,
                    returnObjectSV,
                    this.TheType.TypeSerializerName,
                    this.TheType.TheTypeSpecificName,
                    this.MakeGetValue(),
                    this.MakeKeys(),
                    this.MakeCheckVersion(),
                    this.GetEqualityComparer(),
                    this.DeSerializeVersionHandling(),
                    returnObjectMV,
                    this.GetItemVersionBody(),
                    FirstNamespaceName,
                    this.TheType.VersionProperty != null ? string.Empty : "// ",
                    this.GetSerializeIncrementVersionNumber());
            else
                header = string.Format(CSharpHeaderItemLiteral,
                    this.TheType.TheTypeName,
                    deSerializeProperties,
                    serializeProperties,
                    string.Empty,
                    this.GetExternalID(),
                    this.TheType.TheTypeFullName,
                    this.DeSerializeSubtypes(),
                    this.SerializeSubtypes(),
                    this.SerializeSubtypes2(),
                    fullReferencePaths,
                    setPrivatesFromDeSerMethod,
                    returnObjectSV,
                    this.TheType.TypeSerializerName,
                    this.TheType.TheTypeSpecificName,
                    this.MakeExternalIDGets(),
                    this.MakeGetValue(),
                    this.MakeKeys(),
                    this.MakeCheckVersion(),
                    this.GetEqualityComparer(),
                    this.DeSerializeVersionHandling(),
                    returnObjectMV,
                    this.GetItemVersionBody(),
                    FirstNamespaceName,
                    this.GetSerializeIncrementVersionNumber());

            // The SetPrivateProperty extension is emitted only when some non-public setter was
            // used during deserialization.
            if (fullReferencePaths.Length > 0)
                header += string.Format(CSharpExtensionMethodsLiteral,
                    this.TheType.TheTypeName,
                    this.TheType.TheTypeNamespace);

            // Registering the type before its used types are processed stops a type that refers
            // back to this one from generating it again.
            if (!typesSeen.ContainsKey(this.TheType.TheTypeFullName))
                typesSeen.Add(this.TheType.TheTypeFullName, this.TheType);

            //we've done the current type - do the used types
            foreach (TypeContextType theUsedType in this.UsedTypes.Values)
            {
                TypeContextType usedType = theUsedType;
                //don't write out the same type more than once
                if (typesSeen.ContainsKey(usedType.TheTypeFullName))
                    continue;
                // Each used type gets its own builder, and its header is appended after this
                // type's, so the generated classes appear in the order they are discovered.
                header += new XmlSerializerBuilderType(usedType).SerializeHeader(typesSeen);
            }

            // A scalable property type also needs a serializer for ChunkType<T>, built from its
            // TheOtherType, unless that chunk type was already generated.
            if (this.TheType.TheTypeSpecificName == "CIP4ScalablePropertyType")
            {
                Type genericChunkType = typeof(ChunkType<>).MakeGenericType(new Type[] { this.TheType.TheOtherType });
                TypeContextType actualType = new TypeContextType() { OriginalType = genericChunkType };
                if (!typesSeen.ContainsKey(actualType.TheTypeFullName))
                    header += new XmlSerializerBuilderType(new TypeContextType() { OriginalType = genericChunkType }).SerializeHeader(typesSeen);
            }

            return header;
        } // end SerializeHeader


        /// <summary>
        /// Walks the external-ID properties and builds the XML accessor list and the object
        /// accessor list in one pass, so the part order matches on both sides, then formats both
        /// generated readers.
        /// </summary>
        private string MakeExternalIDGets()
        {
            StringBuilder dataGets = new StringBuilder();
            StringBuilder objectGets = new StringBuilder();

            foreach (PropertyInfo m in GetExternalIdProperties(this.TheType))
            {
                BuildExternalIdPaths(m, string.Empty, string.Empty, dataGets, objectGets);
            }

            string res = string.Format(CSharpGetExternalIDLiteral, dataGets, objectGets, this.TheType.TheTypeFullName);

            return res;
        }


        /// <summary>
        /// Recursive path builder. A simple property ends the walk: its XML path gains a step named
        /// after its type, and its object path is the qualifier plus the property name. A compound
        /// property descends into the external-ID properties of its type that IncludeThisProperty
        /// accepts. This extends the qualifier with P. and the XML path with P, then the type name.
        /// For compound P of type T with key Q this gives value.P.Q and
        /// element.Element(P).Element(T).Element(...), where the last step is Q's type name.
        /// </summary>
        private void BuildExternalIdPaths(PropertyInfo prop, string qualifier, string path, StringBuilder dataGets, StringBuilder objectGets)
        {
            TypeContextType actualType = new TypeContextType() { OriginalType = prop.PropertyType };

            if (ValueType(actualType.TheType))
            {
                dataGets.Append(string.Format(CSharpGetExternalIDFromXmlLiteral, path + string.Format(CSharpGetExternalIDFromXmlPathSegementLiteral, actualType.TheTypeName)));
                objectGets.Append(string.Format(CSharpGetExternalIDFromObjectLiteral, qualifier + prop.Name));
            }
            else
            {
                foreach (PropertyInfo p in GetExternalIdProperties(actualType))
                {
                    if (!this.IncludeThisProperty(p))
                        continue;
                    BuildExternalIdPaths(p, qualifier + prop.Name + ".", path + string.Format(CSharpGetExternalIDFromXmlPathSegementLiteral, prop.Name) + "." + string.Format(CSharpGetExternalIDFromXmlPathSegementLiteral, actualType.TheTypeName) + ".", dataGets, objectGets);
                }
            }
        }


        /// <summary>
        /// Chooses the comparer template by HasExternalID; both templates derive Equals and
        /// GetHashCode from one string, so the two stay consistent.
        /// </summary>
        protected string GetEqualityComparer()
        {
            if (this.TheType.HasExternalID)
                return string.Format(CSharpEqualityComparerWithExternalIDLiteral, this.TheType.TheTypeFullName);
            else
                return string.Format(CSharpEqualityComparerWithOutExternalIDLiteral, this.TheType.TheTypeFullName);
        }
        #region versioning

        /// <summary>
        /// Produces the version-replay block when the type has a version property, using its name
        /// for both the XML element and the target property. Otherwise it produces a comment line,
        /// matching the commented-out itemElement declaration in the value template.
        /// </summary>
        private string DeSerializeVersionHandling()
        {
            PropertyInfo versionProperty = this.VersionProperty;
            if (versionProperty != null)
            {
                Type genericParamType = this.TheType.TheType;

                if (genericParamType != this.TheType.TheType && !this.TheType.TheType.IsSubclassOf(genericParamType))
                    throw new System.ArgumentException(string.Format("The version property {0} for {1} must have a must have {1} as its generic parameter type ", versionProperty.Name, this.TheType));

                return string.Format(CSharpVersionHandlingLiteral,
                    genericParamType.FullName,
                    versionProperty.Name);
            }
            else
                return "            // no version handling for this type";
        }
        #endregion versioning


        /// <summary>
        /// Scans every type in the declaring assembly, so only subtypes defined there are found.
        /// Each subtype gets a name check that delegates to its serializer, and is added to
        /// UsedTypes so that serializer gets generated. The own-name check comes after these
        /// checks; placed first, it would reject subtype elements. Generic types, whose names
        /// contain &lt;, get no own-name check.
        /// </summary>
        private string DeSerializeSubtypes()
        {
            string result = string.Empty;

            foreach (Type subtype in this.TheType.TheType.Assembly.GetTypes())
            {
                if (!this.TheType.TheType.IsAssignableFrom(subtype) || subtype == this.TheType.TheType)
                    continue;
                TypeContextType actualType = new TypeContextType() { OriginalType = subtype };
                result += string.Format(CSharpDeSubtypesLiteral,
                    actualType.TheTypeName,
                    actualType.TypeSerializerName);
                if (!this.UsedTypes.ContainsKey(actualType.TheTypeFullName))
                    this.UsedTypes.Add(actualType.TheTypeFullName, actualType);
            }

            if (!this.TheType.TheTypeName.Contains("<"))
                result += string.Format(CSharpCheckElementLiteral, this.TheType.TheTypeName);

            return result;
        }


        /// <summary>
        /// Emits the assignment lines for plain deserialization. A property is kept when
        /// IncludeThisProperty accepts it or it is an external-ID part, and only if it has a
        /// setter, public or not. List-like properties (IList&lt;T&gt;, which arrays also
        /// implement, or HashSet&lt;T&gt;) are tested before IDictionary, and everything else is
        /// treated as single-valued.
        /// </summary>
        private string DeSerializeProperties(StringBuilder setPrivates, StringBuilder deSerializeSeedStream)
        {
            string result = string.Empty;

            List<PropertyInfo> externalIdProperties = GetExternalIdProperties(this.TheType);
            foreach (PropertyInfo prop in this.TheType.TheType.GetProperties())
            {
                if (!this.IncludeThisProperty(prop) && !externalIdProperties.Contains(prop))
                    continue;

                if (prop.GetSetMethod(true) == null) // must have a setter for serialization to work
                    continue;

                if (prop.PropertyType.GetInterface("IList`1") != null || prop.PropertyType.Name == "HashSet`1")
                    result += this.DeserializeMV(prop); // always a list-valued property
                else if (prop.PropertyType.GetInterface("IDictionary") != null)
                    result += this.DeserializeMVDictionary(prop);
                else
                    result += this.DeserializeSV(prop, setPrivates, deSerializeSeedStream);
            }

            return result;
        }


        /// <summary>
        /// Same selection as DeSerializeProperties, further limited to property types that
        /// VersionThisType accepts; it produces the body of GetItemVersion.
        /// </summary>
        private string DeSerializeVersionProperties(StringBuilder setPrivates)
        {
            string result = string.Empty;

            List<PropertyInfo> externalIdProperties = GetExternalIdProperties(this.TheType);
            foreach (PropertyInfo prop in this.TheType.TheType.GetProperties())
            {
                if (!this.IncludeThisProperty(prop) && !externalIdProperties.Contains(prop))
                    continue;

                if (prop.GetSetMethod(true) == null) // must have a setter for serialization to work
                    continue;

                if (this.VersionThisType(prop.PropertyType))
                {
                    if (prop.PropertyType.GetInterface("IList`1") != null || prop.PropertyType.Name == "HashSet`1")
                        result += this.DeserializeMVVersion(prop); // always a list-valued property
                    else if (prop.PropertyType.GetInterface("IDictionary") != null)
                        result += this.DeserializeDictionaryVersion(prop);
                    else
                        result += this.DeserializeSVVersion(prop, setPrivates);
                }
            }

            return result;
        }


        /// <summary>
        /// Streams, references and scalable properties produce no version replay. Simple values
        /// with only a non-public setter are routed into setPrivates and return empty, while public
        /// ones get inline code. Types that IncludeThisType rejects yield nothing.
        /// </summary>
        private string DeserializeSVVersion(PropertyInfo property, StringBuilder setPrivates)
        {
            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            if (propertyType.TheType == typeof(System.IO.Stream))
            {
                return string.Empty;
            }
            else if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;  // can't track references (can we)?
            }
            else if (propertyType.HostTypeName == "CIP4ScalablePropertyType")
            {
                return string.Empty; // scalableProperties aren't versioned.
            }
            else if (propertyType.TheType.IsEnum)
            {
                return string.Format(CSharpDeEnumVersionLiteral, property.Name, propertyType.TheTypeFullName);
            }
            else if (ValueType(propertyType.TheType))
            {
                // GetSetMethod() with no argument finds public setters only. The caller already
                // dropped properties without any setter, so null here means the setter is
                // non-public.
                if (property.GetSetMethod() == null)
                {
                    setPrivates.Append(string.Format(CSharpPrivatesVersionLiteral,
                        property.Name,
                        propertyType.TheTypeName));
                    return string.Empty;
                }
                else
                    return string.Format(CSharpSvVersionLiteral,
                        property.Name,
                        propertyType.TheTypeName);
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                return string.Format(CSharpCompoundSvVersionLiteral,
                    property.Name,
                    propertyType.TypeSerializerName);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// The first check requires a list, array or HashSet, and other types yield nothing. The ?
        /// suffix marks nullable elements, so MvVersion is typed as, for example, int?.
        /// </summary>
        private string DeserializeMVVersion(PropertyInfo property)
        {
            if (property.PropertyType.GetInterface("IList`1") == null && !property.PropertyType.IsArray && property.PropertyType.Name != "HashSet`1")
                return string.Empty; // always a list-valued property

            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;  // can't track references (can we)?
            }
            else if (ValueType(property.PropertyType))
            {
                if (property.PropertyType.IsArray)
                    return string.Format(
                        CSharpMvSimpleArrayVersionLiteral,
                        property.Name,
                        propertyType.TheTypeFullName,
                        propertyType.IsNullable ? "?" : string.Empty);
                else if (property.PropertyType.Name == "HashSet`1")
                    return string.Format(
                        CSharpMvSimpleHashSetVersionLiteral,
                        property.Name,
                        propertyType.TheTypeSpecificName);
                else
                    return string.Format(
                        CSharpMvSimpleVersionLiteral,
                        property.Name,
                        propertyType.TheTypeFullName,  // don't normalize this here
                        propertyType.IsNullable ? "?" : string.Empty);
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                return string.Format(
                    CSharpMvCompoundVersionLiteral,
                    property.Name,
                    propertyType.TheTypeFullName);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Only generic dictionaries are handled. argumentType comes from the first generic
        /// argument, which for Dictionary&lt;K,V&gt; is the key type.
        /// </summary>
        private string DeserializeDictionaryVersion(PropertyInfo property)
        {
            if (!property.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };
            TypeContextType argumentType = new TypeContextType() { OriginalType = property.PropertyType.GetGenericArguments()[0] };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;  // can't track references (can we)?
            }
            else if (ValueType(propertyType.TheType))
            {
                return string.Format(
                    CSharpDictionarySimpleVersionLiteral,
                    property.Name,
                    argumentType.TheTypeFullName,
                    propertyType.TheTypeFullName,
                    propertyType.IsNullable ? "?" : string.Empty);
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                return string.Format(
                    CSharpDictionaryCompoundVersionLiteral,
                    property.Name,
                    argumentType.TheTypeFullName,
                    propertyType.TheTypeFullName);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Chooses the deserialization line for a single-valued property, in a fixed order: stream,
        /// reference, scalable, enum, simple value, compound. A stream property returns empty after
        /// appending its seed registration to deSerializeSeedStream, because the stream itself is
        /// not read from the XML.
        /// </summary>
        private string DeserializeSV(PropertyInfo property, StringBuilder setPrivates, StringBuilder deSerializeSeedStream)
        {
            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            if (propertyType.TheType == typeof(System.IO.Stream))
            {
                deSerializeSeedStream.Append(string.Format(CSharpDeStreamLiteral,
                    property.Name,
                    GetActualType(property.DeclaringType).FullName));
            }
            else if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Format(CSharpDeReferenceLiteral,
                    property.Name,
                    propertyType.TypeSerializerName);  // could have an item reference contained in it
            }
            else if (propertyType.HostTypeName == "CIP4ScalablePropertyType")
            {
                return string.Format(CSharpDeCompoundLiteral,
                    property.Name,
                    propertyType.TypeSerializerName);
            }
            else if (propertyType.TheType.IsEnum)
            {
                return string.Format(CSharpDeEnumLiteral, property.Name, propertyType.TheTypeFullName);
            }
            else if (ValueType(propertyType.TheType))
            {
                List<PropertyInfo> externalIdProperties = GetExternalIdProperties(this.TheType);

                // The GetExternalIDFromElements route is used only when the key has exactly one
                // part; each part of a multi-part key is read like any other simple property.
                if (externalIdProperties.Contains(property) && externalIdProperties.Count == 1)
                {
                    return string.Format(CSharpDeExternalIDLiteral,
                        property.Name,
                        propertyType.TheTypeName);
                }
                else if (property.GetSetMethod() == null)
                {
                    setPrivates.Append(string.Format(CSharpDeSimplePrivateLiteral,
                        property.Name,
                        propertyType.TheTypeName));
                    return string.Empty;
                }
                else
                {
                    return string.Format(CSharpDeSimpleLiteral,
                        property.Name,
                        propertyType.TheTypeName);
                }
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                return string.Format(CSharpDeCompoundLiteral,
                    property.Name,
                    propertyType.TypeSerializerName);
            }

            return string.Empty;
        }


        /// <summary>
        /// Handles list-like properties. Scalable and compound elements are added to UsedTypes so
        /// that their serializers, which provide DeSerializeList, get generated. Arrays take the
        /// guarded ToArray form, HashSets use TheTypeSpecificName, and nullable elements use a ?
        /// type argument.
        /// </summary>
        private string DeserializeMV(PropertyInfo property)
        {
            if (property.PropertyType.GetInterface("IList`1") == null && !property.PropertyType.IsArray && property.PropertyType.Name != "HashSet`1")
                return string.Empty; // always a list-valued property

            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Format(CSharpDeMvReferenceLiteral, property.Name, propertyType.TypeSerializerName);  // could have an item reference contained in it
            }
            else if (propertyType.HostTypeName == "CIP4ScalablePropertyType")
            {
                if (!this.UsedTypes.ContainsKey(propertyType.TheTypeFullName))
                    this.UsedTypes.Add(propertyType.TheTypeFullName, propertyType);
                if (property.PropertyType.IsArray)
                    return string.Format(CSharpDeMvArrayCompoundLiteral, property.Name, propertyType.TypeSerializerName);
                else
                    return string.Format(CSharpDeMvCompoundLiteral, property.Name, propertyType.TypeSerializerName);
            }
            else if (ValueType(propertyType.TheType))
            {
                if (property.PropertyType.IsArray)
                    return string.Format(CSharpDeMvArraySimpleLiteral, property.Name, propertyType.TheTypeFullName);
                else if (property.PropertyType.Name == "HashSet`1")
                    return string.Format(CSharpDeMvSimpleHashSetLiteral, property.Name, propertyType.TheTypeSpecificName);
                else if (propertyType.IsNullable)
                    return string.Format(CSharpDeMvSimpleNullableLiteral, property.Name, propertyType.TheTypeFullName);
                else
                    return string.Format(CSharpDeMvSimpleLiteral, property.Name, propertyType.TheTypeFullName);
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                if (!this.UsedTypes.ContainsKey(propertyType.TheTypeFullName))
                    this.UsedTypes.Add(propertyType.TheTypeFullName, propertyType);
                if (property.PropertyType.IsArray)
                    return string.Format(CSharpDeMvArrayCompoundLiteral, property.Name, propertyType.TypeSerializerName);
                else
                    return string.Format(CSharpDeMvCompoundLiteral, property.Name, propertyType.TypeSerializerName);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// A dictionary of references raises NotImplementedException while the code is being
        /// generated, not in the generated code. Compound values register their type in UsedTypes
        /// for DeSerializeDictionary.
        /// </summary>
        private string DeserializeMVDictionary(PropertyInfo property)
        {
            if (!property.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };
            TypeContextType argumentType = new TypeContextType() { OriginalType = property.PropertyType.GetGenericArguments()[0] };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                throw new System.NotImplementedException("Generated serializer doesn't support dictionaries of references at this time");
            }
            else if (ValueType(propertyType.TheType))
            {
                return string.Format(
                    CSharpDeMvDictSimpleLiteral,
                    property.Name,
                    propertyType.TheTypeFullName,
                    argumentType.TheTypeFullName,
                    argumentType.TheTypeName,
                    propertyType.IsNullable ? "?" : string.Empty);
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                if (!this.UsedTypes.ContainsKey(propertyType.TheTypeFullName))
                    this.UsedTypes.Add(propertyType.TheTypeFullName, propertyType);
                return string.Format(
                    CSharpDeMvDictCompoundLiteral,
                    property.Name,
                    propertyType.TheTypeFullName,
                    propertyType.TypeSerializerName,
                    argumentType.TheTypeFullName,
                    argumentType.TheTypeName);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Emits a runtime type test for each subtype in the assembly, each returning that
        /// subtype's SerializeItem result. The tests run in the order GetTypes returns the types.
        /// </summary>
        private string SerializeSubtypes()
        {
            string result = string.Empty;

            foreach (Type subtype in this.TheType.TheType.Assembly.GetTypes())
            {
                if (!this.TheType.TheType.IsAssignableFrom(subtype) || subtype == this.TheType.TheType)
                    continue;
                TypeContextType actualType = new TypeContextType() { OriginalType = subtype };

                result += string.Format(CSharpSubtypesLiteral,
                    actualType.TheTypeFullName,
                    actualType.TypeSerializerName);
            }

            return result;
        }

        /// <summary>
        /// Like SerializeSubtypes, but for the nested Serialize method, keeping the caller's key,
        /// path and versioning flag.
        /// </summary>
        private string SerializeSubtypes2()
        {
            string result = string.Empty;

            foreach (Type subtype in this.TheType.TheType.Assembly.GetTypes())
            {
                if (!this.TheType.TheType.IsAssignableFrom(subtype) || subtype == this.TheType.TheType)
                    continue;
                TypeContextType actualType = new TypeContextType() { OriginalType = subtype };

                result += string.Format(CSharpSubtypes2Literal,
                    actualType.TheTypeFullName,
                    actualType.TypeSerializerName);
            }

            return result;
        }


        /// <summary>
        /// Returns the expression that renders the external ID for the Item header, taken from the
        /// first external-ID property only: value.P for a string and XmlConvert.ToString(value.P)
        /// otherwise. The loop returns on its first pass, and an empty result means no key, which
        /// selects the value template.
        /// </summary>
        private string GetExternalID()
        {
            foreach (PropertyInfo p in GetExternalIdProperties(this.TheType))
            {
                if (p.PropertyType == typeof(string))
                    return "value." + p.Name;
                return "XmlConvert.ToString(value." + p.Name + ")";
            }
            return string.Empty;
        }


        /// <summary>
        /// Properties are visited in the order SortedProperties gives, which fixes the order of
        /// child elements in the written XML. The same filter as in deserialization applies, except
        /// that no setter is required.
        /// </summary>
        private string Serializeproperties()
        {
            string result = string.Empty;

            List<PropertyInfo> externalIdProperties = GetExternalIdProperties(this.TheType);
            foreach (PropertyInfo property in WrapperSerializerType.SortedProperties(this.TheType.TheType.GetProperties()).Values)
            {
                if (!this.IncludeThisProperty(property) && !externalIdProperties.Contains(property))
                    continue;

                if (property.PropertyType.GetInterface("IList`1") != null || property.PropertyType.Name == "HashSet`1")
                    result += this.SerializeMV(property); // always a list-valued property
                else if (property.PropertyType.GetInterface("IDictionary") != null)
                    result += this.SerializeMVDictionary(property);
                else
                    result += this.SerializeSV(property);
            }

            // need this in order to serialize teh versions themselves.
            if (VersionProperty != null)
                result += string.Format(CSharpVersionsPropertySerializeLiteral,
                    VersionProperty.Name);

            return result;
        }


        #region Versioning
        /// <summary>
        /// Both dictionary version helpers return empty when the type has no version property.
        /// Otherwise they pass the property, the owning type for GetCurrent and the comparer from
        /// GetIEqualityComparer to MakeDictionaryDelta.
        /// </summary>
        protected string SerializeDictionaryVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;

            return string.Format(CSharpDictionaryVersionsLiteral,
                property.Name,
                this.TheType.TheTypeFullName,
                SerializerBuilderBaseType.GetIEqualityComparer(actualType));
        }
        protected string SerializeDictionaryNowNullVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;

            return string.Format(CSharpDictionaryNowNullVersionsLiteral,
                property.Name,
                this.TheType.TheTypeFullName,
                SerializerBuilderBaseType.GetIEqualityComparer(actualType));
        }

        /// <summary>
        /// For lists, simple elements pass null as the element serializer, while compound elements
        /// pass their serializer's SerializeToXElement; this becomes MakeMvDelta's last argument.
        /// </summary>
        protected string SerializeMVVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;

            string internalSerializer = ValueType(actualType.TheType)
                ? "null"
                : string.Format("{0}.SerializeToXElement", actualType.TypeSerializerName);
            return string.Format(@"
                if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, {3});",
                property.Name,
                this.TheType.TheTypeFullName,
                SerializerBuilderBaseType.GetIEqualityComparer(actualType),
                internalSerializer);
        }
        /// <summary>
        /// Else-prefixed twin of SerializeMVVersions. It is attached after the list writer's if
        /// block, so the delta is also taken when the list is null or empty.
        /// </summary>
        protected string SerializeMVNowNullVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;

            string internalSerializer = ValueType(actualType.TheType)
                ? "null"
                : string.Format("{0}.SerializeToXElement", actualType.TypeSerializerName);
            return string.Format(@"
                else if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{0}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, {3});",
                property.Name,
                this.TheType.TheTypeFullName,
                SerializerBuilderBaseType.GetIEqualityComparer(actualType),
                internalSerializer);
        }
        #endregion Versioning


        /// <summary>
        /// Chooses the writer for a list-like property. Reference lists and compound lists add
        /// their TargetTypes to UsedTypes. Simple lists take per-item element names and foreach
        /// types from TheTypeSpecificName for HashSets and from TheTypeName/TheTypeFullName
        /// otherwise. Every branch except references passes both version fragments, so deltas cover
        /// both non-empty and empty lists.
        /// </summary>
        private string SerializeMV(PropertyInfo prop)
        {
            if (prop.PropertyType.GetInterface("IList`1") == null && !prop.PropertyType.IsArray && prop.PropertyType.Name != "HashSet`1")
                return string.Empty; // always a list-valued property

            TypeContextType propertyType = new TypeContextType() { OriginalType = prop.PropertyType };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                TypeContextType tct = new TypeContextType() { OriginalType = propertyType.TheType };
                foreach (TypeContextType w in TargetTypes(tct))
                {
                    TypeContextType u = w;
                    this.UsedTypes.Add(u.TheTypeFullName, u);
                }
                return string.Format(CSharpMvReferenceSerializeLiteral,
                    prop.Name,
                    propertyType.TheType.FullName);  // passing in string that can be pasted in wouldn't work here, the generated code wouldn't compile
            }
            else if (ValueType(propertyType.TheType))
            {
                if (prop.PropertyType.Name == "HashSet`1")
                    return string.Format(CSharpMvSimpleSerializeLiteral, prop.Name,
                        propertyType.TheTypeSpecificName,
                        SerializeSimpleMVValue(prop, "propertyValue"),
                        propertyType.TheTypeSpecificName,
                        SerializeMVVersions(prop, propertyType),
                        SerializeMVNowNullVersions(prop, propertyType));
                else
                    return string.Format(CSharpMvSimpleSerializeLiteral, prop.Name,
                        propertyType.TheTypeName,
                        SerializeSimpleMVValue(prop, "propertyValue"),
                        propertyType.TheTypeFullName,
                        SerializeMVVersions(prop, propertyType),
                        SerializeMVNowNullVersions(prop, propertyType));
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                foreach (TypeContextType w in TargetTypes(propertyType))
                {
                    TypeContextType u = w;
                    this.UsedTypes.Add(u.TheTypeFullName, u);
                }
                return string.Format(CSharpMvCompoundSerializeLiteral,
                    prop.Name,
                    propertyType.TypeSerializerName,
                    propertyType.TheTypeFullName,
                    SerializeMVVersions(prop, propertyType),
                    SerializeMVNowNullVersions(prop, propertyType));
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Keys are rendered through SerializeSimpleMVValue over propertyValue.Key, and simple
        /// values over propertyValue.Value; the foreach value type carries ? when nullable.
        /// Compound values add their TargetTypes to UsedTypes.
        /// </summary>
        private string SerializeMVDictionary(PropertyInfo prop)
        {
            if (!prop.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType propertyType = new TypeContextType() { OriginalType = prop.PropertyType };
            Type argumentType = prop.PropertyType.GetGenericArguments()[0];
            TypeContextType returnType = new TypeContextType() { OriginalType = argumentType };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                throw new System.NotImplementedException("Dictionaries of references are not implemented yet");
            }
            else if (ValueType(propertyType.TheType))
            {
                return string.Format(
                    CSharpMvDictSimpleSerializeLiteral,
                    prop.Name,
                    returnType.TheTypeFullName, // argument type
                    propertyType.TheTypeName,
                    SerializeSimpleMVValue(prop, "propertyValue.Value"),
                    propertyType.TheTypeFullName + (propertyType.IsNullable ? "?" : string.Empty),
                    SerializeSimpleMVValue(prop, "propertyValue.Key"),
                    SerializeDictionaryVersions(prop, propertyType),
                    SerializeDictionaryNowNullVersions(prop, propertyType));
            }
            else if (IncludeThisType(propertyType.TheType))
            {
                foreach (TypeContextType w in TargetTypes(propertyType))
                    this.UsedTypes.Add(w.TheTypeFullName, w);
                return string.Format(
                    CSharpMvDictCompoundSerializeLiteral,
                    prop.Name,
                    returnType.TheTypeFullName,
                    propertyType.TheTypeFullName,
                    propertyType.TypeSerializerName,
                    SerializeDictionaryVersions(prop, propertyType),
                    SerializeDictionaryNowNullVersions(prop, propertyType));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Streams, simple values and everything else (compound, reference, scalable) each go to
        /// their own writer; only a property typed exactly as Stream takes the stream route.
        /// </summary>
        private string SerializeSV(PropertyInfo property)
        {
            if (property.PropertyType == typeof(System.IO.Stream))
                return string.Format(CSharpStreamTypeSerializeLiteral,
                    property.Name,
                    property.DeclaringType.FullName);
            else if (ValueType(property.PropertyType))
                return this.SerializeSimple(property);
            else
                return this.SerializeCompound(property);
        }

        #region Serialize string for property types
        /// <summary>
        /// Serialize a property that is compound.  This will be an element in the generated XML that is named the same as the property
        /// </summary>
        /// <param name="property">the PropertyInfo for this property</param>
        /// <returns>the serialized string</returns>
        private string SerializeCompound(PropertyInfo property)
        {
            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            // References register the target types of the referenced type; scalable and ordinary
            // compound types register the TargetTypes of the property type. Types that
            // IncludeThisType rejects produce no code.
            if (propertyType.HostTypeName == "CIP4ReferenceType")
            {
                TypeContextType tct = new TypeContextType() { OriginalType = propertyType.TheType };
                foreach (TypeContextType w in TargetTypes(tct))
                {
                    TypeContextType u = w;
                    this.UsedTypes.Add(u.TheTypeFullName, u);
                }

                return string.Format(CSharpReferenceTypeSerializeLiteral,
                    property.Name);
            }
            else if (propertyType.HostTypeName == "CIP4ScalablePropertyType")
            {
                foreach (TypeContextType w in TargetTypes(propertyType))
                {
                    TypeContextType u = w;
                    this.UsedTypes.Add(u.TheTypeFullName, u);
                }
                return string.Format(CSharpScalableLiteral,
                    property.Name,
                    propertyType.TypeSerializerName);
            }
            else if (IncludeThisType(property.PropertyType))
            {
                foreach (TypeContextType w in TargetTypes(propertyType))
                {
                    TypeContextType u = w;
                    this.UsedTypes.Add(u.TheTypeFullName, u);
                }  
                return string.Format(CSharpCompoundLiteral,
                    property.Name,
                    propertyType.TypeSerializerName,
                    this.SerializeCompoundVersions(property),
                    this.CompoundVersionsWasNull(property));
            }
            else
                return string.Empty;
        }


        #region versioning
        /// <summary>
        /// Produces the else branch only when both the owning type and the property's type are
        /// versioned; otherwise the compound writer gets no version code.
        /// </summary>
        private string SerializeCompoundVersions(PropertyInfo property)
        {
            TypeContextType actualType = new TypeContextType(property.PropertyType);

            if (this.VersionProperty == null || actualType.VersionProperty == null)
                return string.Empty;

            return string.Format(CSharpSerializeCompoundVersionsLiteral,
                this.TheType.TheTypeFullName,
                property.Name,
                actualType.TypeSerializerName,
                this.VersionProperty.Name);
        }

        /// <summary>
        /// Serialize a versioning notation for a compound property that is supposed to be versioned but whose previous value was null
        /// </summary>
        /// <param name="property">the PropertyInfo for this property</param>
        /// <returns>the serialized string</returns>
        private string CompoundVersionsWasNull(PropertyInfo property)
        {
            TypeContextType propertyType = new TypeContextType(property.PropertyType);

            // Same condition as SerializeCompoundVersions, so the two fragments appear together or
            // not at all.
            if (this.VersionProperty == null || propertyType.VersionProperty == null)
                return string.Empty;

            return string.Format(CSharpCompoundVersionsWasNullLiteral,
                this.TheType.TheTypeFullName,        
                this.VersionProperty.Name,
                property.Name);
        }
        #endregion versioning

        /// <summary>
        /// Nullable types use the HasValue test and all others the default comparison. Each result
        /// ends with a newline, so consecutive fragments stay on separate lines.
        /// </summary>
        private string SerializeSimple(PropertyInfo property)
        {
            TypeContextType propertyType = new TypeContextType() { OriginalType = property.PropertyType };

            if (propertyType.HostTypeName == "CIP4ReferenceType")
                return string.Format(CSharpReferenceTypeSerializeLiteral, property.Name);
            else if (ValueType(propertyType.TheType))
            {
                // A property that IncludeThisProperty rejects yields no code here, even if
                // Serializeproperties let it through as an external-ID part.
                if (!IncludeThisProperty(property)) return string.Empty;
                if (propertyType.HostTypeName == "Nullable")
                    return string.Format(CSharpNullableValueTypeSerializeLiteral,
                            property.Name,
                            propertyType.TheTypeName,
                            SerializeSimpleValue(property),
                            this.SerializeSimpleVersions(property),
                            this.SerializeSvNullVersion(property)) + Environment.NewLine;
                else
                    return string.Format(CSharpValueTypeSerializeLiteral,
                            property.Name,
                            propertyType.TheTypeName,
                            SerializeSimpleValue(property),
                            propertyType.TheTypeFullName,
                            this.SerializeSimpleVersions(property),
                            this.SerializeSvNullVersion(property)) + Environment.NewLine;
            }
            else
                return string.Empty;
        }
        #endregion Serialize string for property types


        /// <summary>
        /// Builds the text expression for one collection element, or one dictionary key or value,
        /// named valueName. Nullable elements read .Value. A char becomes hex of its Int16 code, so
        /// 'A' gives 0x41. DateTime uses Globals.DateTimeSerializationMode, strings pass through
        /// unchanged, and other types fall back to ToString.
        /// </summary>
        private static string SerializeSimpleMVValue(PropertyInfo property, string valueName)
        {
            Type propertyType = GetActualType(property.PropertyType);
            TypeContextType tct = new TypeContextType() { OriginalType = property.PropertyType };
            string suffix = tct.HostTypeName == "Nullable" ? ".Value" : string.Empty;

            if (propertyType == typeof(String))
                return valueName;

            else if (propertyType == typeof(char))
                return string.Format("string.Format(\"0x{{0:X}}\", System.Convert.ToInt16({0}))", valueName + suffix);

            else if (propertyType.IsEnum)
                return string.Format("{0}.ToString()", valueName + suffix);

            else if (propertyType.Name == "Color")
                return string.Format("RgbForColor({0})", valueName + suffix);

            else if (propertyType == typeof(DateTime))
                return string.Format("XmlConvert.ToString({0}, Globals.DateTimeSerializationMode)", valueName + suffix);

            else if (propertyType == typeof(TimeSpan))
                return string.Format("XmlConvert.ToString({0})", valueName + suffix);

            else
                return string.Format("{0}.ToString()", valueName);
        }

        /// <summary>
        /// Single-valued counterpart that reads value.P. It also sends float and double through
        /// DoubleConverter.ToExactString, and its final ToString fallback does not add the .Value
        /// suffix.
        /// </summary>
        private static string SerializeSimpleValue(PropertyInfo property)
        {
            Type propertyType = GetActualType(property.PropertyType);
            TypeContextType tct = new TypeContextType() { OriginalType = property.PropertyType };
            string suffix = tct.HostTypeName == "Nullable" ? ".Value" : string.Empty;

            if (propertyType == typeof(String))
                return string.Format("value.{0}", property.Name);

            else if (propertyType == typeof(char))
                return string.Format("string.Format(\"0x{{0:X}}\", System.Convert.ToInt16(value.{0}))", property.Name + suffix);

            else if (propertyType == typeof(float) || propertyType == typeof(double))
                return string.Format("DoubleConverter.ToExactString(value.{0})", property.Name + suffix);

            else if (propertyType.IsEnum)
                return string.Format("value.{0}.ToString()", property.Name + suffix);

            else if (propertyType.Name == "Color")
                return string.Format("RgbForColor(value.{0})", property.Name + suffix);

            else if (propertyType == typeof(DateTime))
                return string.Format("XmlConvert.ToString(value.{0}, Globals.DateTimeSerializationMode)", property.Name + suffix);

            else if (propertyType == typeof(TimeSpan))
                return string.Format("XmlConvert.ToString(value.{0})", property.Name + suffix);

            else
                return string.Format("value.{0}.ToString()", property.Name);
        }
    }
}
