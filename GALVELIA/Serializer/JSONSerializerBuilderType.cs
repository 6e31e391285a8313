/*
 * Generates C# source text for serializer classes that map objects to BSON documents and back,
 * plus code that rebuilds past versions of an object. Each builder holds one TypeContextType and
 * fills the numbered placeholders of large string templates with snippets built per property.
 * GetSerializer guards against repeats and calls SerializeHeader, which builds the bodies, records
 * the dependent types found along the way in UsedTypes, and then generates those types recursively
 * into the same text. All builders share one alreadyDone dictionary, which stops cycles. The
 * static FirstNamespaceName and the two switch bodies grow with every generated type, so
 * GetSerializerBaseType can emit the single shared base class once generation is finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using GALVELIA.Common;
using GALVELIA.Item;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Each instance generates code for one type, held in TheType. UsedTypes is keyed by full type
    /// name. It collects the types that this type's properties need, and SerializeHeader works
    /// through it after the bodies are built.
    /// </summary>
    public class JsonSerializerBuilderType : SerializerBuilderBaseType
    {
    /// <summary>
    /// Shared base for all generated serializers: {0} is the name prefix and {1}, {2} are the case
    /// lists built by SerializerBaseTypeBodyCase; unknown type names fall back to the generic value
    /// helpers.
    /// </summary>
    private const string CSharpSerializerBaseTypeLiteral = @"
    public class {0}_SerializerBaseType : SerializerBaseType
    {{
        public static object DeSerializeFromJson(string typeName, BsonValue value)
        {{
            switch (typeName)
            {{
{1}
                default:
                    return ValueFromObject(GetTypeForName(typeName), value);
            }}
        }}

        public static BsonValue SerializeToJson(string typeName, object value)
        {{
            switch (typeName)
            {{
{2}
                default:
                    return BsonValueFromObject(typeName, value);
            }}
        }}
    }}

";
    /// <summary>
    /// {0} is the case label (the type name) and {1} is that type's serializer class. The case
    /// calls SetProperties with null docData and null StreamSeeds, so the passed value is read
    /// directly as the property document, and the cast requires that value to be a BsonDocument.
    /// </summary>
    private const string CSharpDeSerializerBaseTypeBodyCaseLiteral = @"
                case ""{0}"":
                    // this had better be a value and it had better not have an externalId - at least 
                    // a Dont serialize externalid as there will be no where to get it from hence the null docData parameter
                    return {1}.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null);
";

    /// <summary>
    /// {2} is the full type name used in the cast. StreamSeeds, the property path and the wrapper
    /// are all null, so values reached through this switch carry no stream seeds.
    /// </summary>
    private const string CSharpSerializerBaseTypeBodyCaseLiteral = @"
                case ""{0}"":
                    return {1}.SerializeValue(({2})value, null, null, null);
";

        /// <summary>
        /// {3} is the optional id extraction line. It comes before the object is created so that
        /// the id variable is in scope for properties read back from id parts. {1} holds the public
        /// property assignments, and {2} the private-setter lines that run after them.
        /// </summary>
        private const string CSharpNewItemLiteral = @"
            {3}
            {0} objectValue = new {0}();
{1} 
{2}
";


        /// <summary>
        /// Reads "_id" from docData, the item-level document, not from propDoc, because
        /// CSharpExternalIDLiteral writes the id next to the type element rather than inside it.
        /// </summary>
        private const string CSharpExtactExternalIDLiteral = @"
            ExternalIDType id = ExternalIDType.ExternalIDFromEscapedString(GetStringValueFromDoc(""_id"", docData));";

        /// <summary>
        /// DeSerialize resolves the document and returns defaultValue when it is null or empty. It
        /// then runs the subtype checks in {7} and takes the element named {22} as propDoc. The
        /// path is extended, so "Order" becomes "Order.Line" and an empty path becomes just "Line".
        /// First throws when no element has that name; for non-generic types the element check in
        /// {7} returns null before that point. SerializeItem writes the value under {22} and,
        /// through {5}, the id.
        /// </summary>
        private const string CSharpHeaderItemLiteral = @"
    public class {11} : {20}_SerializerBaseType
    {{
{15}
{14}
{13}
{12}
{23}
        public static {1}.{0} DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {{
            return DeSerialize(versionTimestamp, docDataObject, StreamSeeds, propertyPath, null);
        }}
        public static {1}.{0} DeSerialize(DateTime versionTimestamp, object docDataObject, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, {1}.{0} defaultValue)
        {{
            BsonDocument docData = GetDocumentData(docDataObject, typeof({1}.{0}));


            if (docData == null || docData.ElementCount == 0)
                return defaultValue;
{7}
            BsonDocument propDoc = (BsonDocument)docData.First(kvp=> kvp.Name == ""{22}"").Value;
            propertyPath = propertyPath + (string.IsNullOrEmpty(propertyPath) ? string.Empty : ""."") + ""{22}"";
            {1}.{0} objectValue = SetProperties(versionTimestamp, docData, propDoc, StreamSeeds, propertyPath);
{6}    
{16}
            return ({1}.{0})objectValue;
        }}

        public static {1}.{0} SetProperties(DateTime versionTimestamp, BsonDocument docData, BsonDocument propDoc, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
        {{
{10}
            return ({1}.{0})objectValue;
        }}

        public static {1}.{0} GetItemVersion(long versionTimestamp, {1}.{0} previousVersion)
        {{
{18}
        }}

        public static {1}.{0} GetItemVersion(long versionTimestamp, {1}.{0}  previousVersion, Dictionary<string, object> Values)
        {{
{17}
            return ({1}.{0})objectValue;
        }}


        internal static List<{1}.{0}> DeSerializeList(DateTime versionTimestamp, object values, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<{1}.{0}> defaultValue)
        {{
            if (values == null)
                return defaultValue;
            List<{1}.{0}> list = new List<{1}.{0}>();
            int index = 0;
            foreach (object value in ((BsonArray)values))
                list.Add(DeSerialize(versionTimestamp, (BsonDocument)value, StreamSeeds, propertyPath + ""["" + (index++).ToString() + ""]""));
            return list;
        }}

        public static System.Collections.IDictionary DeSerializeDictionary(DateTime versionTimestamp, object values, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {{
            if (values == null)
                return defaultValue;
            System.Collections.IDictionary dictionary = getDictionary();
            BsonDocument valuesDict = (BsonDocument)values;
            foreach (string name in valuesDict.Names)
                dictionary.Add(getKey(name), DeSerialize(versionTimestamp, (BsonDocument)valuesDict[name], StreamSeeds, propertyPath + ""["" + name + ""]""));
            return dictionary;
        }}

        public static CIP4ReferenceType<{1}.{0}> MakeCIP4Reference(object value, CIP4ReferenceType<{1}.{0}> defaultValue)
        {{
            string externalID = GetExternalIdFromReferenceDoc((BsonDocument)value);
            if (!string.IsNullOrEmpty(externalID))
                return new CIP4ReferenceType<{1}.{0}> {{ TargetExternalID = externalID }};
            else
                return defaultValue;
        }}

        internal static List<CIP4ReferenceType<{1}.{0}>> DeSerializeReferenceList(BsonArray doc)
        {{
            List<CIP4ReferenceType<{1}.{0}>> list = new List<CIP4ReferenceType<{1}.{0}>>();
            if (doc == null)
                return list;
            foreach (object value in doc)
            {{
                object objectValue = Activator.CreateInstance(typeof(CIP4ReferenceType<{1}.{0}>), new object[] {{ }});
                ((CIP4ReferenceBaseType)objectValue).TargetExternalID = ((BsonDocument)value)[""TargetExternalID""].ToString();
                list.Add((CIP4ReferenceType<{1}.{0}>)objectValue);
            }}
            return list;
        }}

        public static BsonDocument SerializeItem({1}.{0} value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, ISerializerType serializerWrapper)
        {{
{8}
{21}
            
            BsonDocument doc = new BsonDocument();
            string valueName = ""{22}"";
            doc.Add(valueName, Serialize(value, StreamSeeds, valueName, serializerWrapper));{5}
            return doc;
        }}

        public static BsonDocument SerializeValue({1}.{0} value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {{
{9}
            BsonDocument doc = new BsonDocument();
            string valueName = ""{22}"";
            doc.Add(valueName, Serialize(value, StreamSeeds, propertyPath + ""."" + valueName, serializerWrapper));
            return doc;
        }}

        internal static BsonDocument Serialize({1}.{0} value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, ISerializerType serializerWrapper)
        {{
            BsonDocument propDoc = new BsonDocument();
{3}
            return propDoc;
        }}
{19}
    }}

";

        /// <summary>
        /// Placed after the value element is added in SerializeItem only. SerializeValue, used for
        /// nested values, never writes an "_id".
        /// </summary>
        private const string CSharpExternalIDLiteral = @"
            doc.Add(""_id"", GetExternalIDForObject(value).ToString());";

        /// <summary>
        /// Braces are doubled for the outer String.Format, so {{0}} and {{1}} survive as
        /// placeholders for the generated string.Format. GetSetMethod(true) also finds non-public
        /// setters, and returning aThis lets calls be chained. The class name is built from the
        /// type name, so each type that needs it gets its own class.
        /// </summary>
        private const string CSharpExtensionMethodsLiteral = "    internal static class {0}ExtensionMethods\r\n" +
                                                              "    {{\r\n" +
                                                              "        public static {1}.{0} SetPrivateProperty(this {1}.{0} aThis, string propertyName, object aValue)\r\n" +
                                                              "        {{\r\n" +
                                                              "            Type aType = aThis.GetType();\r\n" +
                                                              "\r\n" +
                                                              "            System.Reflection.PropertyInfo propInfo = aType.GetProperty(propertyName);\r\n" +
                                                              "\r\n" +
                                                              "            if (propInfo == null)\r\n" +
                                                              "                throw new ArgumentException(string.Format(\"Property {{0}} is not available in type {{1}}\", propertyName, aType.Name));\r\n" +
                                                              "\r\n" +
                                                              "            System.Reflection.MethodInfo setMethod = propInfo.GetSetMethod(true);\r\n" +
                                                              "\r\n" +
                                                              "            if (setMethod == null)\r\n" +
                                                              "                throw new ArgumentException(string.Format(\"Property {{0}} in type {{1}} does not have a public, private, internal or protected set method\", propertyName, aType.Name));\r\n" +
                                                              "\r\n" +
                                                              "            setMethod.Invoke(aThis, new object[] {{ aValue }});\r\n" +
                                                              "\r\n" +
                                                              "            return aThis;\r\n" +
                                                              "        }}\r\n" +
                                                              "    }}\r\n";

        /// <summary>
        /// {0} reads the id parts from a stored document and {1} from a live object; both lists
        /// must give parts in the same order or the two ids will differ.
        /// </summary>
        private const string CSharpGetExternalIDLiteral = "" +
@"        public static ExternalIDType GetExternalID(BsonDocument propDoc)
        {{
            List<object> parts = new List<object>();
{0}
            return ExternalIDType.ExternalIDFromParts(parts);
        }}
        public static ExternalIDType GetExternalIDForObject({2} value)
        {{
            List<object> parts = new List<object>();
{1}
            return ExternalIDType.ExternalIDFromParts(parts);
        }}
";


        /// <summary>
        /// {0} is an indexer chain built by BuildExternalIdPaths, such as ["Zip"] at top level, or
        /// a longer chain through nested documents. A missing value becomes string.Empty through
        /// the StringValue default.
        /// </summary>
        private const string CSharpGetExternalIDFromJsonLiteral = @"            parts.Add(StringValue(propDoc{0}, string.Empty));
";

        /// <summary>
        /// {0} is a dotted member path such as Zip or Address.Zip, matching the indexer chain added
        /// at the same step to the document list.
        /// </summary>
        private const string CSharpGetExternalIDFromObjectLiteral = @"            parts.Add(value.{0});
";

        /// <summary>
        /// Turns a property name into a BSON indexer, so Zip becomes ["Zip"].
        /// </summary>
        private const string CSharpGetExternalIDPathLiteral = "[\"{0}\"]";

        /// <summary>
        /// Both Equals and GetHashCode use only the id string, so two items with the same id
        /// compare equal and hash alike even when their other fields differ.
        /// </summary>
        private const string CSharpEqualityComparerWithExternalIDLiteral =
@"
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
        /// Without an external id, two values are equal when their serialized JSON is identical, so
        /// equality costs one full serialization of each side.
        /// </summary>
        private const string CSharpEqualityComparerWithOutExternalIDLiteral =
@"
        public class EqualityComparer : IEqualityComparer<{0}>
        {{
            public bool Equals({0} x, {0} y)
            {{
                return SerializeValue(x, null, null, null).ToJson() == SerializeValue(y, null, null, null).ToJson();
            }}

            public int GetHashCode({0} obj)
            {{
                return SerializeValue(obj, null, null, null).ToJson().GetHashCode();
            }}
        }}
";

        /// <summary>
        /// Rebuilds the history: each stored version document is split into its "_version" tag and
        /// changed values, then a second, separate copy of the item becomes the current image so
        /// that later diffs have a before image.
        /// </summary>
        private const string CSharpVersionHandlingLiteral =
@"            // Cannot just reference the item that just got deserialized, as we must have the before 
            // image in order to be able to calculate the diffs, hence the need for a completely new copy  
            // Versioning may be priceless - it certainly ain't cheap
            CIP4ItemVersionsType versions = new CIP4ItemVersionsType(versionTimestamp);

            if (propDoc.Contains(""{0}""))
            {{
                foreach (BsonDocument vDoc  in (BsonArray)propDoc[""{0}""])
                {{
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    string version = string.Empty;
                    foreach (string name in vDoc.Names)
                    {{
                        if (name == ""_version"")
                            version = vDoc[name].ToString();
                        else
                            values.Add(name, ValueFromJson(vDoc[name], DeSerializeFromJson));
                    }}
                    versions.AddVersion(version, values);
                }}
            }}

            versions.SetCurrent<{1}>(SetProperties(versionTimestamp, docData, propDoc, null, propertyPath));

            versions.GetCurrent<{1}>().{0} = versions;

            objectValue.{0} = versions;

";

        /// <summary>
        /// {0} is the subtype's element name and {1} its serializer. The whole docData is passed
        /// on, so the subtype reads its own element from the top-level document.
        /// </summary>
        private const string CSharpDeSubtypesLiteral = @"            if (docData.Any(kvp=>kvp.Name == ""{0}""))
                return {1}.DeSerialize(versionTimestamp, docData, StreamSeeds, propertyPath);
";

        /// <summary>
        /// Returns null when the document lacks this type's element.
        /// </summary>
        private const string CSharpCheckElementLiteral = @"            if (!docData.Any(kvp=>kvp.Name == ""{0}""))
                return null;
";

        /// <summary>
        /// Emitted only for types with a version property, so each rebuilt version shares the
        /// previous version's history object.
        /// </summary>
        private const string CSharpPerpetuateVersionsLiteral = @"
            objectValue.{0} = previousVersion.{0};
";

        /// <summary>
        /// {0} is the property, {1} is the type name placed before "Value" to name the converter
        /// call, and {2} is the stored element name. A recorded change wins; otherwise the previous
        /// version's value is carried forward.
        /// </summary>
        private const string CSharpSvNullableVersionLiteral = @"
            if (Values.ContainsKey(""{2}""))
                objectValue.{0} = {1}Value(Values[""{2}""], objectValue.{0});
            else 
                objectValue.{0} = previousVersion.{0};";

        /// <summary>
        /// Same shape as the nullable form; DeserializeSVVersion chooses between them by whether
        /// the host type is Nullable.
        /// </summary>
        private const string CSharpSvVersionLiteral = @"
            if (Values.ContainsKey(""{2}""))
                objectValue.{0} = {1}Value(Values[""{2}""], objectValue.{0});
            else 
                objectValue.{0} = previousVersion.{0};";

        /// <summary>
        /// The stored value is turned to text and parsed by name against {1}, with the new object's
        /// current value as the fallback.
        /// </summary>
        private const string CSharpDeEnumVersionLiteral = @"
            if (Values.ContainsKey(""{2}""))
                objectValue.{0} = ({1})GetEnum(Values[""{2}""].ToString(), typeof({1}), objectValue.{0});
            else 
                objectValue.{0} = previousVersion.{0};";

        /// <summary>
        /// The stored object is cast directly to {1}; it was already deserialized into the Values
        /// dictionary, so no serializer call is needed here.
        /// </summary>
        private const string CSharpCompoundSvVersionLiteral = @"
            if (Values.ContainsKey(""{2}""))
                objectValue.{0} = ({1})Values[""{2}""];
            else 
                objectValue.{0} = previousVersion.{0};
";

        /// <summary>
        /// {3} is the nested type's own versions property and {4} the stored name. The order is: a
        /// recorded change, else the nested history rebuilt at this timestamp through
        /// {2}.GetItemVersion, else the previous object as it stands. If the previous value is
        /// null, none of the branches runs and the property keeps its initial value.
        /// </summary>
        private const string CSharpVersionedCompoundSvVersionLiteral = @"
            if (Values.ContainsKey(""{4}""))
                objectValue.{0} = ({1})Values[""{4}""];
//            else if (previousVersion.{0} != null && previousVersion.{0}.{3} != null && previousVersion.{0}.{3}.Versions.ContainsKey(versionTimestamp))
//                objectValue.{0} = {2}.GetItemVersion(versionTimestamp, previousVersion.{0}, previousVersion.{0}.{3}.Versions[versionTimestamp].Values);
            else if (previousVersion.{0} != null && previousVersion.{0}.{3} != null)
                objectValue.{0} = previousVersion.{0}.{3}.GetItemVersion<{1}>(versionTimestamp, {2}.GetItemVersion);
            else if (previousVersion.{0} != null)
                objectValue.{0} = previousVersion.{0};
";

        /// <summary>
        /// Private properties go through SetPrivateProperty. The stored value is converted from its
        /// text form, with default({1}) as the fallback rather than the current value.
        /// </summary>
        private const string CSharpPrivatesVersionLiteral = @"
            if (Values.ContainsKey(""{2}""))
                objectValue.SetPrivateProperty(""{0}"", {1}Value(Values[""{2}""].ToString(), default({1})));
            else 
                objectValue.SetPrivateProperty(""{0}"", previousVersion.{0});

";

        /// <summary>
        /// {1}{2} is the element type, with "?" added for nullable elements; MvVersion merges
        /// recorded changes with the previous list.
        /// </summary>
        private const string CSharpMvSimpleVersionLiteral = @"
            objectValue.{0} = MvVersion <{1}{2}>(""{3}"", Values, previousVersion.{0});
";

        /// <summary>
        /// Arrays are merged as lists and converted back with ToArray.
        /// </summary>
        private const string CSharpMvSimpleArrayVersionLiteral = @"
            objectValue.{0} = MvVersion <{1}{2}>(""{3}"", Values, previousVersion.{0}).ToArray();
";

        /// <summary>
        /// The previous set is turned into a list for MvVersion and the result wrapped in a new
        /// HashSet, so ordering is not kept.
        /// </summary>
        private const string CSharpMvSimpleHashSetVersionLiteral = @"
            objectValue.{0} = new HashSet<{1}>(MvVersion <{1}>(""{2}"", Values, previousVersion.{0}.ToList()));
";

        /// <summary>
        /// Compound element lists use the element type alone, without a nullable marker.
        /// </summary>
        private const string CSharpMvCompoundVersionLiteral = @"
            objectValue.{0} = MvVersion<{1}>(""{2}"", Values, previousVersion.{0});
";

        /// <summary>
        /// {1} is the key type and {2}{3} the value type, with "?" for nullable values.
        /// </summary>
        private const string CSharpDictionarySimpleVersionLiteral = @"
            objectValue.{0} = MvVersion <{1},{2}{3}>(""{4}"", Values, previousVersion.{0});
";

        /// <summary>
        /// Compound-valued dictionaries are merged without a nullable marker on the value type.
        /// </summary>
        private const string CSharpDictionaryCompoundVersionLiteral = @"
            objectValue.{0} = MvVersion<{1},{2}>(""{3}"", Values, previousVersion.{0});
";
        /// <summary>
        /// Unlike the public-setter form, the fallback here is default({1}), so the object's
        /// initial value is overwritten when the element is absent.
        /// </summary>
        private const string CSharpDeSimplePrivateLiteral = @"
            objectValue.SetPrivateProperty(""{0}"", {1}Value(GetValueFromDoc(""{2}"", propDoc), default({1})));";

        /// <summary>
        /// The property's current value is passed as the fallback argument, so the converter can
        /// leave the initial value from the constructor in place.
        /// </summary>
        private const string CSharpDeSimpleLiteral = @"                objectValue.{0} = {1}Value(GetValueFromDoc(""{2}"", propDoc), objectValue.{0});
";

        /// <summary>
        /// {2} is the zero-based part index, taken from the id extracted at the top of
        /// SetProperties.
        /// </summary>
        private const string CSharpDeSimpleExternalIdLiteral = @"                objectValue.{0} = {1}Value(id.GetPart({2}), objectValue.{0});
";

        /// <summary>
        /// The id part is converted to text and parsed as the enum {1}.
        /// </summary>
        private const string CSharpDeEnumExternalIdLiteral = @"                objectValue.{0} = ({1})GetEnum(id.GetPart({2}).ToString(), typeof({1}), objectValue.{0});
";

        /// <summary>
        /// Enums are stored as names (see the enum serialize templates), so they are read back as
        /// strings and parsed.
        /// </summary>
        private const string CSharpDeEnumLiteral = @"                objectValue.{0} = ({1})GetEnum(GetStringValueFromDoc(""{2}"", propDoc), typeof({1}), objectValue.{0});
";

        /// <summary>
        /// A missing element passes a null document, which makes DeSerialize return the property's
        /// current value.
        /// </summary>
        private const string CSharpDeCompoundLiteral = @"                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerialize(versionTimestamp, propDoc.Contains(""{2}"")? (BsonDocument)propDoc[""{2}""] : default(BsonDocument), StreamSeeds, propertyPath + "".{0}"", objectValue.{0});
";

        /// <summary>
        /// A missing element passes null; MakeCIP4Reference then returns the current value when no
        /// external id can be read.
        /// </summary>
        private const string CSharpDeReferenceLiteral = @"                objectValue.{0} = {1}.MakeCIP4Reference(propDoc.Contains(""{2}"")? propDoc[""{2}""] : null, objectValue.{0});

";

        /// <summary>
        /// {0} is the declaring type, {1} the stored name and {2} the property name. A seed is
        /// recorded only when StreamSeeds is supplied and the document holds the element, keyed by
        /// a path such as "Item.Photo".
        /// </summary>
        private const string CSharpDeStreamLiteral = @"            if (StreamSeeds != null && propDoc.Contains(""{1}""))
                StreamSeeds.Add(propertyPath + "".{1}"", new KeyValuePair<PropertyInfo, object> (typeof({0}).GetProperty(""{2}""), objectValue));
";

        /// <summary>
        /// The current list is passed as the default, which DeSerializeList returns when the
        /// element is absent.
        /// </summary>
        private const string CSharpDeMvCompoundLiteral = @"                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeList(versionTimestamp, GetValueFromDoc(""{2}"", propDoc), StreamSeeds, propertyPath + "".{2}"", objectValue.{0});
";

        /// <summary>
        /// The element is looked up first, and the array is only assigned when it exists, so an
        /// absent element leaves the array untouched.
        /// </summary>
        private const string CSharpDeMvArrayCompoundLiteral = @"                object {0}Values = GetValueFromDoc(""{2}"", propDoc);
                if ({0}Values != null)
                    objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeList(versionTimestamp, GetValueFromDoc(""{2}"", propDoc), StreamSeeds, propertyPath + "".{2}"", null).ToArray();
";

        /// <summary>
        /// {1}{2} is the element type with an optional "?", read through the generic ListValues
        /// helper.
        /// </summary>
        private const string CSharpDeMvSimpleLiteral = @"                objectValue.{0} = ListValues<{1}{2}>(GetValueFromDoc(""{3}"", propDoc));
";

        /// <summary>
        /// Hash sets of simple values take the element type name from TheTypeSpecificName.
        /// </summary>
        private const string CSharpDeMvSimpleHashSetLiteral = @"                objectValue.{0} = HashSetValues<{1}>(GetValueFromDoc(""{2}"", propDoc));
";

        /// <summary>
        /// Simple arrays are read as a list and converted with ToArray.
        /// </summary>
        private const string CSharpDeMvArraySimpleLiteral = @"                objectValue.{0} = ListValues<{1}{2}>(GetValueFromDoc(""{3}"", propDoc)).ToArray();
";

        /// <summary>
        /// The element is cast to BsonArray; DeSerializeReferenceList returns an empty list when
        /// given null.
        /// </summary>
        private const string CSharpDeMvReferenceLiteral = @"                objectValue.{0} = GALVELIA.Serializer.{1}.DeSerializeReferenceList((BsonArray)GetValueFromDoc(""{2}"", propDoc));
";

        /// <summary>
        /// {1} is the value type, {2} its serializer, {3} the key type and {4} the key converter
        /// prefix. The first delegate creates an empty dictionary, the second turns each stored
        /// element name back into a key, and the current dictionary comes back when the element is
        /// absent.
        /// </summary>
        private const string CSharpDeMvDictCompoundLiteral =
@"                objectValue.{0} = (Dictionary<{3}, {1}>)
                    GALVELIA.Serializer.{2}.DeSerializeDictionary(
                        versionTimestamp, 
                        GetValueFromDoc(""{5}"", propDoc),
                        delegate() {{ return new Dictionary<{3}, {1}>(); }},
                        delegate(string keyValue) {{ return {4}Value(keyValue, default({3}));}},
                        StreamSeeds, propertyPath + "".{5}"", objectValue.{0});
";


        /// <summary>
        /// Simple-valued dictionaries go through GetObjectDictionary with the value type passed as
        /// a Type. {1}{4} is the value type with an optional "?".
        /// </summary>
        private const string CSharpDeMvDictSimpleLiteral =
@"                objectValue.{0} = (Dictionary<{2}, {1}{4}>)
                    GetObjectDictionary(
                        GetValueFromDoc(""{5}"", propDoc),
                        typeof({1}{4}),
                        delegate() {{ return new Dictionary<{2}, {1}{4}>(); }},
                        delegate(string keyValue) {{ return {3}Value(keyValue, default({2})); }}, 
                        objectValue.{0});
";

        /// <summary>
        /// Emitted into SerializeItem before the normal body. A match hands the whole item to the
        /// subtype's serializer, whose own checks handle deeper subtypes.
        /// </summary>
        private const string CSharpSubtypesLiteral = @"            if (value is {0})
                return {1}.SerializeItem(({0})value, StreamSeeds, serializerWrapper);
";

        /// <summary>
        /// The SerializeValue form keeps the current property path instead of starting a new item
        /// document.
        /// </summary>
        private const string CSharpSubtypes2Literal = @"            if (value is {0})
            {{
                return {1}.SerializeValue(({0})value, StreamSeeds, propertyPath, serializerWrapper);
            }}
";

        /// <summary>
        /// Emitted only when the type has a version property. An empty history writes nothing, and
        /// SerializeToJson from the shared base type is passed in to serialize the stored values.
        /// </summary>
        private const string CSharpVersionsPropertySerializeLiteral = "" +
@"            if (value.{0} != null && value.{0}.Versions.Count > 0)
                JsonSerializeVersion(value.{0}, propDoc, SerializeToJson);

";


        /// <summary>
        /// {3} is the stored name and {2} the comparer expression from GetIEqualityComparer. The
        /// delta compares the live dictionary with the one in the current history image.
        /// </summary>
        private const string CSharpDictionaryVersionsLiteral =
@"
                if (value.Versions != null)
                    value.Versions.MakeDictionaryDelta(""{3}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";

        /// <summary>
        /// Begins with else, so it attaches to the non-empty check and records a delta when the
        /// dictionary is now null or empty.
        /// </summary>
        private const string CSharpDictionaryNowNullVersionsLiteral =
@"
                else if (value.Versions != null)
                    value.Versions.MakeDictionaryDelta(""{3}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";

        /// <summary>
        /// Placed inside the non-empty branch, after the array is added to propDoc.
        /// </summary>
        private const string CSharpMvVersionsLiteral =
@"
                if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{3}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";

        /// <summary>
        /// The else form records the change when the list has become null or empty.
        /// </summary>
        private const string CSharpMvNowNullVersionsLiteral =
@"
                else if (value.Versions != null)
                    value.Versions.MakeMvDelta(""{3}"", value.{0}, value.Versions.GetCurrent<{1}>().{0}, {2}, null);";

        /// <summary>
        /// Each element is written through the element serializer with an indexed path such as
        /// "Order.Lines[0]". {3} is the in-branch delta and {4} the else-branch delta.
        /// </summary>
        private const string CSharpMvCompoundSerializeLiteral =
@"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                BsonArray values = new BsonArray();
                int index = 0;
                foreach ({2} propertyValue in value.{0})
                    values.Add({1}.SerializeValue(propertyValue, StreamSeeds, propertyPath + "".{5}["" + (index++).ToString() + ""]"", serializerWrapper));
                propDoc.Add(""{5}"", values);{3}
            }}{4}
";

        /// <summary>
        /// Each element is converted by BsonValueFromObject using the element type's simple name.
        /// Empty lists are not written at all.
        /// </summary>
        private const string CSharpMvSimpleSerializeLiteral =
@"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                BsonArray values = new BsonArray();
                foreach ({1} propertyValue in value.{0})
                    values.Add(BsonValueFromObject(typeof({1}).Name, propertyValue));
                propDoc.Add(""{4}"", values);{2}
            }}{3}
";

        /// <summary>
        /// Each reference becomes a small document holding only TargetExternalID, the same shape
        /// DeSerializeReferenceList reads.
        /// </summary>
        private const string CSharpMvReferenceSerializeLiteral =
@"            if (value.{0} != null && value.{0}.Count() > 0)
            {{
                BsonArray values = new BsonArray();
                foreach (CIP4ReferenceType<{1}> propertyValue in value.{0})
                {{
                    values.Add(new BsonDocument(""TargetExternalID"", propertyValue.TargetExternalID));
                }}
                propDoc.Add(""{2}"", values);
            }}
";

        /// <summary>
        /// Keys are written with ToString as element names, so a key 5 becomes "5", and the element
        /// path becomes something like "Prices[5]".
        /// </summary>
        private const string CSharpMvDictCompoundSerializeLiteral =
@"            if (value.{0} != null && value.{0}.Count > 0)
            {{
                BsonDocument dictDoc = new BsonDocument();
                foreach (KeyValuePair<{1}, {2}> propertyValue in value.{0})
                    dictDoc.Add(propertyValue.Key.ToString(), {3}.SerializeValue(propertyValue.Value, StreamSeeds, propertyPath + "".{6}["" +  propertyValue.Key.ToString() + ""]"", serializerWrapper));
                propDoc.Add(""{6}"", dictDoc);{4}
            }}{5}
";

        /// <summary>
        /// {2}{5} is the value type, with "?" when it is nullable; values go through
        /// BsonValueFromObject by the underlying type name.
        /// </summary>
        private const string CSharpMvDictSimpleSerializeLiteral =
@"            if (value.{0} != null && value.{0}.Count > 0)
            {{
                BsonDocument dictDoc = new BsonDocument();
                foreach (KeyValuePair<{1}, {2}{5}> propertyValue in value.{0})
                    dictDoc.Add(propertyValue.Key.ToString(), BsonValueFromObject(typeof({2}).Name, propertyValue.Value));
                propDoc.Add(""{6}"", dictDoc);{3}
            }}{4}
";

        /// <summary>
        /// Only the property path is stored in the document; the stream itself goes to StreamSeeds
        /// for writing elsewhere.
        /// </summary>
        private const string CSharpStreamTypeSerializeLiteral =
@"            if (value.{0} != null)
            {{
                propDoc.Add(""{2}"", propertyPath + "".{2}"");
                if (StreamSeeds != null)
                    StreamSeeds.Add(propertyPath + "".{2}"", new KeyValuePair<PropertyInfo, object> (typeof({1}).GetProperty(""{0}""), value.{0}));
            }}
";

        /// <summary>
        /// {3} sits inside the branch and comes from CompoundVersionsWasNull; {2} follows the
        /// closing brace and comes from SerializeCompoundVersions, which begins with else.
        /// </summary>
        private const string CSharpCompoundLiteral =
@"            if (value.{0} != null)
            {{
                propDoc.Add(""{4}"", {1}.SerializeValue(value.{0}, StreamSeeds, propertyPath + "".{4}"", serializerWrapper));{3}
            }}{2}
";

        /// <summary>
        /// A scalable property is flushed through the serializer wrapper right after its header is
        /// written.
        /// </summary>
        private const string CSharpScalableLiteral =
@"            if (value.{0} != null)
            {{
                propDoc.Add(""{2}"", {1}.SerializeValue(value.{0}, StreamSeeds, propertyPath + "".{2}"", serializerWrapper));
                value.{0}.Flush (serializerWrapper);
            }}
";

        /// <summary>
        /// Runs when the property is now null. If the current history image still held a value,
        /// that value is recorded under the stored name.
        /// </summary>
        private const string CSharpSerializeCompoundVersionsLiteral =
@"
            else if (value.{2} != null && (({0})value.{2}.GetCurrent<{0}>()).{1} != null)
            {{
                value.{2}.AddValue(""{3}"", (({0})value.{2}.GetCurrent<{0}>()).{1});
            }}
";

        /// <summary>
        /// Runs inside the non-null branch. If the current history image had null here, a null
        /// value is recorded so the earlier absence is kept.
        /// </summary>
        private const string CSharpCompoundVersionsWasNullLiteral =
@"
                if (value.{1} != null && (({0})value.{1}.GetCurrent<{0}>()).{2} == null)
                    value.{1}.AddValue(""{3}"", null);
";

        /// <summary>
        /// A reference is written only when it is set and HasValue is true. {1} is the
        /// simple-version snippet.
        /// </summary>
        private const string CSharpReferenceTypeSerializeLiteral =
@"            if (value.{0} != null && value.{0}.HasValue)
            {{
                propDoc.Add(""{2}"", new BsonDocument(""TargetExternalID"", ((CIP4ReferenceBaseType)value.{0}).TargetExternalID));{1}
            }}
";

        /// <summary>
        /// Values equal to their type's default are not written; on reading, the missing element
        /// leaves the property at the object's initial value.
        /// </summary>
        private const string CSharpValueTypeSerializeLiteral =
@"            if (value.{0} != default({2}))
            {{
                propDoc.Add(""{5}"", {1});{3}
            }}{4}
";

        /// <summary>
        /// Enums are written by name and skipped when they equal the enum's default.
        /// </summary>
        private const string CSharpValueTypeSerializeEnumLiteral =
@"            if (value.{0} != default({1}))
            {{
                propDoc.Add(""{4}"", value.{0}.ToString());{2}
            }}{3}
";

        /// <summary>
        /// A nullable value is written only when it has a value. Note that {3} is the stored name
        /// here, not {5} as in the non-nullable form.
        /// </summary>
        private const string CSharpNullableValueTypeSerializeLiteral =
@"            if (value.{0}.HasValue)
            {{
                propDoc.Add(""{3}"", value.{0});{1}
            }}{2}
";

        /// <summary>
        /// Nullable enums are written by name when present.
        /// </summary>
        private const string CSharpNullableValueTypeSerializeEnumLiteral =
@"            if (value.{0}.HasValue)
            {{
                propDoc.Add(""{3}"", value.{0}.ToString());{1}
            }}{2}
";

        /// <summary>
        /// Static state shared by every builder instance; the two bodies only grow, so a new
        /// generation run must reset them.
        /// </summary>
        public static string FirstNamespaceName { get;  set; }
        /// <summary>
        /// Holds the concatenated deserialize cases. It starts as null, and += on null yields just
        /// the appended text.
        /// </summary>
        public static string DeSerializerBaseTypeBody {get;  set; }
        /// <summary>
        /// Holds the concatenated serialize cases, filled in step with DeSerializerBaseTypeBody by
        /// SerializerBaseTypeBodyCase.
        /// </summary>
        public static string SerializerBaseTypeBody { get;  set; }

        /// <summary>
        /// Wraps all the accumulated cases in one base class named from FirstNamespaceName. Call it
        /// only after every type is generated, or later cases will be missing from the switch.
        /// </summary>
        public static string GetSerializerBaseType()
        {
            return string.Format(
                CSharpSerializerBaseTypeLiteral,
                FirstNamespaceName,
                DeSerializerBaseTypeBody,
                SerializerBaseTypeBody
            );
        }

        /// <summary>
        /// Kept so that builders created for dependent types get the same logger.
        /// </summary>
        private readonly LoggerDelegate _logger;

        /// <summary>
        /// Each builder starts with an empty UsedTypes, so dependencies are collected per type and
        /// not shared between builders.
        /// </summary>
        public JsonSerializerBuilderType(TypeContextType aType, LoggerDelegate logger)
        {
            _logger = logger;

            TheType = aType;
            UsedTypes = new Dictionary<string, TypeContextType>();
        }

        /// <summary>
        /// Returns the class text for this type followed by the text for every dependent type not
        /// already in alreadyDone. The caller owns alreadyDone and can share it across several
        /// calls so that no type is emitted twice.
        /// </summary>
        public string GetSerializer(Dictionary<string, TypeContextType> alreadyDone)
        {
            try
            {
                // A type already generated, or an open generic whose name ends in "<>", yields no
                // text; this is what stops the recursion in SerializeHeader from generating a type
                // twice.
                if (alreadyDone.ContainsKey(TheType.TheTypeFullName) || TheType.TheTypeName.EndsWith("<>"))
                    return String.Empty;
                // The assembly's folder is added to the search path while generating and always
                // removed again in the finally block, even when generation throws.
                Common.Globals.AddAssemblyPath(Path.GetDirectoryName(TheType.TheType.Assembly.Location), Common.Globals.DefaultLogger);
                return SerializeHeader(alreadyDone);
            }
            finally
            {
                // Recomputes the same folder as the add step, so the path removed is the one that
                // was added.
                Common.Globals.RemoveAssemblyPath(Path.GetDirectoryName(TheType.TheType.Assembly.Location));
            }
        }

        /// <summary>
        /// Public and static, so each call appends one more case to both bodies. Calling it twice
        /// for the same type gives duplicate case labels in the generated switch.
        /// </summary>
        public static void SerializerBaseTypeBodyCase(TypeContextType theType)
        {
            DeSerializerBaseTypeBody += string.Format(
                CSharpDeSerializerBaseTypeBodyCaseLiteral,
                theType.TheTypeName,
                theType.TypeSerializerName);

            SerializerBaseTypeBody += string.Format(
                CSharpSerializerBaseTypeBodyCaseLiteral,
                theType.TheTypeName,
                theType.TypeSerializerName,
                theType.TheTypeFullName);
        }

        /// <summary>
        /// Builds the full class text for TheType. It must run in this order: the shared cases,
        /// then the bodies that fill the builders and UsedTypes, then the header format, then the
        /// extension class, then the dependent types.
        /// </summary>
        private string SerializeHeader(Dictionary<string, TypeContextType> alreadyDone)
        {
            // The first type generated fixes the prefix of the shared base type name, with dots
            // replaced by underscores; later types keep that prefix, so every generated class
            // derives from the same {prefix}_SerializerBaseType.
            if (String.IsNullOrEmpty(FirstNamespaceName))
                FirstNamespaceName = TheType.TheTypeNamespace.Replace(".", "_");
            // Appends this type's case to the static switch bodies; these accumulate across every
            // type generated, and GetSerializerBaseType should only be called once all types are
            // done.
            SerializerBaseTypeBodyCase(TheType);

            // Receives the private-setter lines for normal deserialization.
            StringBuilder setPrivates = new StringBuilder();
            // Receives the private-setter lines for version rebuilding, kept apart from
            // setPrivates because the two bodies are formatted separately.
            StringBuilder versionSetPrivates = new StringBuilder();
            // Receives the stream seed lines, which are placed in DeSerialize after SetProperties
            // returns.
            StringBuilder deSerializeSeedStream = new StringBuilder();
            // Deserializing properties also fills setPrivates and deSerializeSeedStream as side
            // effects, so it must run before those builders are read below.
            string propertiesBody = DeSerializeProperties(setPrivates, deSerializeSeedStream);

            // Uses its own private-setter builder. The extension-method class below is emitted
            // only when setPrivates, the normal one, is non-empty.
            string versionPropertiesBody = DeSerializeVersionProperties(versionSetPrivates);


            // Besides returning text, this call adds compound, reference and scalable target types
            // to UsedTypes.
            string serializeBody = Serializeproperties();

            // Abstract types cannot be created, so their SetProperties body only declares a null
            // objectValue; the concrete subtype is reached through the subtype checks in
            // DeSerialize instead.
            string objectValueBody = !TheType.TheType.IsAbstract ? string.Format(CSharpNewItemLiteral, TheType.TheTypeFullName, propertiesBody, setPrivates, TheType.HasExternalID ? CSharpExtactExternalIDLiteral : string.Empty) : "            object objectValue = null;";
            // The version body gets no id extraction line, because versions are rebuilt from the
            // Values dictionary rather than from the document.
            string objectValueVersionBody = !TheType.TheType.IsAbstract ? string.Format(CSharpNewItemLiteral, TheType.TheTypeFullName, versionPropertiesBody, versionSetPrivates, string.Empty) : "            object objectValue = null;";


            // The argument order must match the numbered placeholders in CSharpHeaderItemLiteral:
            // {0} name, {1} namespace, {2} properties body, {3} serialize body, {4} unused, {5} id
            // line, and so on up to {23}; moving an argument shifts the generated code.
            string text = String.Format(CSharpHeaderItemLiteral,
                TheType.TheTypeName, 
                TheType.TheTypeNamespace,
                propertiesBody,
                serializeBody,
                string.Empty,
                GetExternalID(),
                deSerializeSeedStream,
                DeSerializeSubtypes(),
                SerializeSubtypes(),
                SerializeSubtypes2(),
                objectValueBody,
                TheType.TypeSerializerName,
                MakeExternalIDGets(),
                MakeGetValue(),
                MakeKeys(),
                MakeCheckVersion(),
                DeSerializeVersionHandling(),
                objectValueVersionBody,
                GetItemVersionBody(),
                GetEqualityComparer(),
                FirstNamespaceName,
                GetSerializeIncrementVersionNumber(),
                TheType.SerializeAs,
                GetSerializeAsNameText()
                );

            // The extension-method class is needed only when some property has a non-public setter
            // and must be set through reflection.
            if (setPrivates.Length > 0)
                text += String.Format(CSharpExtensionMethodsLiteral, TheType.TheTypeName, TheType.TheTypeNamespace);

            // The type is marked as done before its dependent types are generated, so a cycle back
            // to this type stops at the alreadyDone check instead of recursing forever.
            if (!alreadyDone.ContainsKey(TheType.TheTypeFullName))
                alreadyDone.Add(TheType.TheTypeFullName, TheType);

            // UsedTypes is filled while the bodies above are built, so this loop must come after
            // them; each dependent type is generated recursively into the same text.
            foreach (TypeContextType dependentType in UsedTypes.Values)
            {
                // Each dependent type gets a fresh builder with its own UsedTypes, so this
                // builder's dictionary is not changed while it is being enumerated.
                TypeContextType aType = dependentType;
                if (alreadyDone.ContainsKey(aType.TheTypeFullName))
                    continue;

                // The logger is passed on, but the static name and switch bodies are shared
                // through the class, not through this instance.
                JsonSerializerBuilderType serializer = new JsonSerializerBuilderType(aType, _logger);
                // Calls SerializeHeader directly and skips GetSerializer, so the assembly path
                // step and the "<>" check are not repeated for dependents.
                text += serializer.SerializeHeader(alreadyDone);
            }

            // A scalable property also needs a serializer for its chunk type, ChunkType<T> built
            // from the other type argument, which is not found through the properties.
            if (TheType.TheTypeSpecificName == "CIP4ScalablePropertyType")
            {
                // Builds the closed chunk type from the scalable property's other type argument,
                // for example ChunkType<int> when that argument is int.
                Type chunkType = typeof (ChunkType<>).MakeGenericType(TheType.TheOtherType);

                // A temporary context is built only to get the full name and serializer name for
                // the chunk type.
                TypeContextType aType = new TypeContextType {OriginalType = chunkType};

                if (!alreadyDone.ContainsKey(aType.TheTypeFullName))
                {
                    JsonSerializerBuilderType serializer = new JsonSerializerBuilderType(aType, _logger);
                    text += serializer.SerializeHeader(alreadyDone);
                }
            }
            return text;
        }

        /// <summary>
        /// Both lists are filled in one pass over the same properties, so the document reader and
        /// the object reader add id parts in the same order.
        /// </summary>
        private string MakeExternalIDGets()
        {
            StringBuilder dataGets = new StringBuilder();
            StringBuilder objectGets = new StringBuilder();

            foreach (PropertyInfo property in GetExternalIdProperties(TheType))
            {
                BuildExternalIdPaths(property, String.Empty, String.Empty, dataGets, objectGets);
            }

            return String.Format(CSharpGetExternalIDLiteral, dataGets, objectGets, TheType.TheTypeFullName);
        }

		// ***********************
		// this function is recursive
		// ***********************
        private void BuildExternalIdPaths(PropertyInfo prop, string qualifier, string path, StringBuilder dataGets, StringBuilder objectGets)
        {
            // For a value-typed property it appends one part to each list. Otherwise it recurses
            // into that type's id properties. For example, take an Address property whose type has
            // the type name AddressType and an id property Zip. The document path becomes
            // ["Address"].AsBsonDocument["AddressType"].AsBsonDocument["Zip"] and the object path
            // becomes value.Address.Zip, because nested compound values are stored under an
            // element named after their type.
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = prop.PropertyType
                                        };
            if (ValueType(aType.TheType))
            {
                dataGets.Append(string.Format(CSharpGetExternalIDFromJsonLiteral, path + String.Format(CSharpGetExternalIDPathLiteral, prop.Name)));
                objectGets.Append(string.Format(CSharpGetExternalIDFromObjectLiteral, qualifier + prop.Name));
            }
            else
            {
                foreach (PropertyInfo propertyInfo in GetExternalIdProperties(aType))
                {
                    // Nested properties that are not included do not count as id parts.
                    if (!IncludeThisProperty(propertyInfo))
                        continue;
                    // The qualifier grows by "Address." and the path by the two nested indexers,
                    // so each deeper level appends to both chains together.
                    BuildExternalIdPaths(propertyInfo, qualifier + prop.Name + ".", String.Format(CSharpGetExternalIDPathLiteral, prop.Name) + ".AsBsonDocument" + String.Format(CSharpGetExternalIDPathLiteral, aType.TheTypeName) + ".AsBsonDocument", dataGets, objectGets);
                }
            }
        }

        /// <summary>
        /// Types with an id compare by id alone; other types fall back to comparing their
        /// serialized JSON text.
        /// </summary>
        protected string GetEqualityComparer()
        {
            if (TheType.HasExternalID)
                return string.Format(CSharpEqualityComparerWithExternalIDLiteral, TheType.TheTypeFullName);
            return string.Format(CSharpEqualityComparerWithOutExternalIDLiteral, TheType.TheTypeFullName);
        }

        /// <summary>
        /// Returns either the history-loading snippet, which is placed in DeSerialize after the
        /// stream seeds, or a single comment line so the generated method still compiles.
        /// </summary>
        private string DeSerializeVersionHandling()
        {
            PropertyInfo versionProperty = VersionProperty;
            if (versionProperty != null)
            {
                // baseType is set to the type itself, so this check never throws as written.
                Type baseType = TheType.TheType;
                if (baseType != TheType.TheType && !TheType.TheType.IsSubclassOf(baseType))
                    throw new ArgumentException(String.Format("The version property {0} for {1} must have a {1} as its generic parameter type ", versionProperty.Name, TheType));
                return String.Format(CSharpVersionHandlingLiteral, versionProperty.Name, TheType.TheTypeFullName);
            }
            return "            // no version handling for this type";
        }

        /// <summary>
        /// Every type in the same assembly that can be assigned to this type gets a check; a
        /// document whose element name matches a subtype is handed to that subtype's serializer,
        /// and the subtype is queued for generation.
        /// </summary>
        private string DeSerializeSubtypes()
        {
            // Builds plain string text here; the same assembly scan is repeated in
            // SerializeSubtypes and SerializeSubtypes2.
            string text = string.Empty;
            foreach (Type type in TheType.TheType.Assembly.GetTypes())
            {
                if (!TheType.TheType.IsAssignableFrom(type) || type == TheType.TheType)
                    continue;
                TypeContextType aType = new TypeContextType
                                            {
                                                OriginalType = type
                                            };
                // Emitted in assembly type order. The first subtype whose element is present takes
                // over the whole deserialization.
                text += String.Format(CSharpDeSubtypesLiteral, aType.TheTypeName, aType.TypeSerializerName);
                if (!UsedTypes.ContainsKey(aType.TheTypeFullName))
                    UsedTypes.Add(aType.TheTypeFullName, aType);
            }
            // For non-generic types a document without this type's own element returns null, so a
            // document of another type does not deserialize as an empty object.
            if (!TheType.TheTypeName.Contains("<"))
                text += String.Format(CSharpCheckElementLiteral, TheType.SerializeAs);
            return text;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a property is skipped when it is excluded and not
        /// an id part, or when it has no setter at all.
        /// </summary>
        private string DeSerializeProperties(StringBuilder setPrivates, StringBuilder deSerializeSeedStream)
        {
            string text = string.Empty;
            List<PropertyInfo> externalIdProperties = GetExternalIdProperties(TheType);
            foreach (PropertyInfo property in TheType.TheType.GetProperties())
            {
                // Properties without any setter, public or not, cannot be filled and are skipped;
                // external id properties are kept even when excluded, since they can be rebuilt
                // from the id.
                if (!IncludeThisProperty(property) && !externalIdProperties.Contains(property) || property.GetSetMethod(true) == null)
                    continue;
                // Lists and hash sets are checked before dictionaries, and anything that is
                // neither is handled as a single value.
                if (property.PropertyType.GetInterface("IList`1") != null || property.PropertyType.Name == "HashSet`1")
                    text += DeserializeMV(property);
                else if (property.PropertyType.GetInterface("IDictionary") != null)
                    text += DeserializeMVDictionary(property);
                else
                    text += DeserializeSV(property, setPrivates, deSerializeSeedStream);
            }
            return text;
        }

        /// <summary>
        /// Builds the body of GetItemVersion with Values. It applies the same filter as
        /// DeSerializeProperties and also drops property types rejected by VersionThisType.
        /// </summary>
        private string DeSerializeVersionProperties(StringBuilder setPrivates)
        {
            string text = string.Empty;
			List<PropertyInfo> externalIdProperties = GetExternalIdProperties(TheType);
			foreach (PropertyInfo property in TheType.TheType.GetProperties())
			{
                // As in DeSerializeProperties: excluded properties are skipped unless they are
                // external id parts, and so are properties with no setter at all.
                if ((!IncludeThisProperty(property) && !externalIdProperties.Contains(property)) || property.GetSetMethod(true) == null) continue;

                if (!VersionThisType(property.PropertyType))
                    continue;

                if (property.PropertyType.GetInterface("IList`1") != null || property.PropertyType.Name=="HashSet`1")
                    text += DeserializeMVVersion(property);
                else if (property.PropertyType.GetInterface("IDictionary") != null)
                    text += DeserializeDictionaryVersion(property);
                else
                    text += DeserializeSVVersion(property, setPrivates);
			}

            // The versions property itself is always carried over from the previous version, so
            // every rebuilt version keeps pointing at the same history.
            if (VersionProperty != null)
			    text += String.Format(CSharpPerpetuateVersionsLiteral, VersionProperty.Name);
           
            return text;
		}

        /// <summary>
        /// Returns the snippet that picks a recorded value or the previous one for a single-valued
        /// property. It returns empty text for kinds that are not versioned here.
        /// </summary>
        private string DeserializeSVVersion(PropertyInfo property, StringBuilder setPrivates)
        {
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType 
                                        };
            // Streams, references and scalable properties are not versioned field by field, so
            // they add nothing to the version body.
            if (aType.TheType == typeof(Stream))
            {
                return string.Empty;
            }
            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;
            }
            if (aType.HostTypeName == "CIP4ScalablePropertyType")
            {
                return string.Empty;
            }

            // Enums are tested before the general value check, so they get the parse-by-name
            // snippet.
            if (aType.TheType.IsEnum)
            {
                return String.Format(CSharpDeEnumVersionLiteral, property.Name, aType.TheTypeFullName, GetSerializeAs(property));
            }
            if (ValueType(aType.TheType))
            {
                // A value property with no public setter is set through the generated
                // SetPrivateProperty extension, so its line goes to setPrivates rather than to the
                // returned text.
                if (property.GetSetMethod() == null)
                {
                    setPrivates.Append(String.Format(CSharpPrivatesVersionLiteral, property.Name, aType.TheTypeName, GetSerializeAs(property)));
                    return string.Empty;
                }
                if (aType.HostTypeName == "Nullable")
                    return String.Format(CSharpSvNullableVersionLiteral, property.Name, aType.TheTypeName, GetSerializeAs(property));
                return String.Format(CSharpSvVersionLiteral, property.Name, aType.TheTypeName, GetSerializeAs(property));
            }            
            // Only compound types accepted by IncludeThisType are versioned; anything else falls
            // through to empty text.
            if (IncludeThisType(aType.TheType))
            {
                // A compound type that keeps its own version history is rebuilt from that history
                // at the same timestamp; otherwise the stored value or the previous one is used as
                // is.
                if (aType.VersionProperty != null)
                {
                    return String.Format(CSharpVersionedCompoundSvVersionLiteral, property.Name, aType.TheTypeFullName, aType.TypeSerializerName, aType.VersionProperty.Name, GetSerializeAs(property));
                }
                return String.Format(CSharpCompoundSvVersionLiteral, property.Name, aType.TheTypeFullName, GetSerializeAs(property));
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces MvVersion calls for collections. Array and hash set forms are chosen before the
        /// plain list form.
        /// </summary>
        private string DeserializeMVVersion(PropertyInfo property)
        {
            // Only lists, arrays and hash sets are versioned here; other collection types give no
            // code.
            if (property.PropertyType.GetInterface("IList`1") == null && !property.PropertyType.IsArray && property.PropertyType.Name!="HashSet`1")
                return string.Empty;
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;
            }
            if (ValueType(property.PropertyType))
            {
                if (property.PropertyType.IsArray)
                    return String.Format(CSharpMvSimpleArrayVersionLiteral, property.Name, aType.TheTypeFullName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
                if (property.PropertyType.Name=="HashSet`1")
                    return String.Format(CSharpMvSimpleHashSetVersionLiteral, property.Name, aType.TheTypeSpecificName, GetSerializeAs(property));
                // For a HashSet the element type is passed without the nullable marker and the
                // previous set is turned into a list first, because MvVersion works on lists; the
                // result is wrapped back into a new HashSet.
                return String.Format(CSharpMvSimpleVersionLiteral, property.Name, aType.TheTypeFullName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
            }
            if (IncludeThisType(aType.TheType))
            {
                return String.Format(CSharpMvCompoundVersionLiteral, property.Name, aType.TheTypeFullName, GetSerializeAs(property));
            }
            return string.Empty;
        }

        /// <summary>
        /// The key type is the first generic argument, and its full name is used in the generated
        /// MvVersion call.
        /// </summary>
        private string DeserializeDictionaryVersion(PropertyInfo property)
        {
            // Non-generic dictionaries have no key type to read, so they are skipped.
            if (!property.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            TypeContextType keyType = new TypeContextType
                                            {
                                                OriginalType = property.PropertyType.GetGenericArguments()[0]
                                            };
            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                return string.Empty;
            }
            // Value-typed dictionaries add a "?" to the value type when it is nullable; compound
            // ones do not.
            if (ValueType(aType.TheType))
            {
                return String.Format(CSharpDictionarySimpleVersionLiteral, property.Name, keyType.TheTypeFullName, aType.TheTypeFullName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
            }
            if (IncludeThisType(aType.TheType))
            {
                return String.Format(CSharpDictionaryCompoundVersionLiteral, property.Name, keyType.TheTypeFullName, aType.TheTypeFullName, GetSerializeAs(property));
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the assignment line for one single-valued property, or empty text when the line
        /// goes to setPrivates or deSerializeSeedStream instead.
        /// </summary>
        private string DeserializeSV(PropertyInfo property, StringBuilder setPrivates, StringBuilder deSerializeSeedStream)
        {
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            // Either attribute may be null; the id-part branches below check both before use.
            CIP4PropertyAttribute prop = CIP4PropertyAttribute.GetAttribute(property);

            CIP4ExternalIDAttribute exId = CIP4ExternalIDAttribute.GetAttribute(property);

            if (aType.TheType == typeof(Stream))
            {
                // Stream contents are not in the document; the declaring property and the object
                // are recorded in StreamSeeds under the property path so the stream can be filled
                // in later.
                deSerializeSeedStream.Append(string.Format(CSharpDeStreamLiteral, GetActualType(property.DeclaringType).FullName, GetSerializeAs(property), property.Name));
            }
            else
            {
                // References and scalable properties are checked by host type name before enums
                // and value types.
                if (aType.HostTypeName == "CIP4ReferenceType")
                {
                    return String.Format(CSharpDeReferenceLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
                }
                // A scalable property is read through its serializer just like a compound value.
                if (aType.HostTypeName == "CIP4ScalablePropertyType")
                {
                    return String.Format(CSharpDeCompoundLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
                }
                if (aType.TheType.IsEnum)
                {
                    // A property marked DontSerialize that is part of the external id is read back
                    // from the id; Rank starts at 1 and parts start at 0, so rank 1 reads part 0.
                    if (prop != null && prop.DontSerialize && exId != null)
                        return String.Format(CSharpDeEnumExternalIdLiteral, property.Name, aType.TheTypeFullName, exId.Rank - 1);
                    return String.Format(CSharpDeEnumLiteral, property.Name, aType.TheTypeFullName, GetSerializeAs(property));
                }
                if (ValueType(aType.TheType))
                {
                    if (prop != null && prop.DontSerialize && exId != null)
                    {
                        // Rank 1 reads part 0 here as well; the value is converted by the
                        // converter named after the type name.
                        return String.Format(CSharpDeSimpleExternalIdLiteral, property.Name, aType.TheTypeName, exId.Rank - 1);
                    }
                    // GetSetMethod() without arguments returns only a public setter, so null here
                    // means the setter that passed the caller's filter is non-public.
                    if (property.GetSetMethod() == null)
                    {
                        setPrivates.Append(String.Format(CSharpDeSimplePrivateLiteral, property.Name, aType.TheTypeName, GetSerializeAs(property)));
                        return string.Empty;
                    }
                    return String.Format(CSharpDeSimpleLiteral, property.Name, aType.TheTypeName, GetSerializeAs(property));
                }
                // Unlike the list and dictionary paths, single compound types are not added to
                // UsedTypes on this side; the serialize side adds them through TargetTypes.
                if (IncludeThisType(aType.TheType))
                {
                    return String.Format(CSharpDeCompoundLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Mirrors SerializeMV for reading. Compound element types are registered with a
        /// ContainsKey check, so a repeat is harmless here.
        /// </summary>
        private string DeserializeMV(PropertyInfo property)
        {
            if (property.PropertyType.GetInterface("IList`1") == null && !property.PropertyType.IsArray &&  property.PropertyType.Name!="HashSet`1")
                return string.Empty;
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            // Reference lists are read before the value-type check, so they never reach
            // ListValues.
            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                return String.Format(CSharpDeMvReferenceLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
            }
            if (ValueType(property.PropertyType))
            {
                if (property.PropertyType.IsArray)
                    return String.Format(CSharpDeMvArraySimpleLiteral, property.Name, aType.TheTypeFullName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
                if (property.PropertyType.Name == "HashSet`1")
                    return String.Format(CSharpDeMvSimpleHashSetLiteral, property.Name, aType.TheTypeSpecificName, GetSerializeAs(property));
				return String.Format(CSharpDeMvSimpleLiteral, property.Name, aType.TheTypeFullName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
            }
            if (IncludeThisType(aType.TheType))
            {
                // Compound element types are queued so their serializers are generated too.
                if (!UsedTypes.ContainsKey(aType.TheTypeFullName))
                    UsedTypes.Add(aType.TheTypeFullName, aType);
                // Arrays of compound values use the array template, which leaves the property
                // untouched when the element is absent.
                if (property.PropertyType.IsArray)
                    return String.Format(CSharpDeMvArrayCompoundLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
                return String.Format(CSharpDeMvCompoundLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
            }
            return string.Empty;
        }


        /// <summary>
        /// Handles generic dictionaries only. The key is converted by the converter named after the
        /// key type.
        /// </summary>
        private string DeserializeMVDictionary(PropertyInfo property)
        {
            if (!property.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            TypeContextType keyType = new TypeContextType
                                            {
                                                OriginalType = property.PropertyType.GetGenericArguments()[0]
                                            };
            // Dictionaries of references are not supported and stop the whole generation with an
            // exception.
            if (aType.HostTypeName == "CIP4ReferenceType")
                throw new NotImplementedException("Generated serializer doesn't support dictionaries of references at this time");
            if (ValueType(aType.TheType))
            {
                // The argument order matches CSharpDeMvDictSimpleLiteral: value type, key full
                // name, key converter prefix, nullable marker, stored name.
                return String.Format(CSharpDeMvDictSimpleLiteral, property.Name, aType.TheTypeFullName, keyType.TheTypeFullName, keyType.TheTypeName, aType.IsNullable ? "?" : string.Empty, GetSerializeAs(property));
            }
            if (IncludeThisType(aType.TheType))
            {
                if (!UsedTypes.ContainsKey(aType.TheTypeFullName))
                    UsedTypes.Add(aType.TheTypeFullName, aType);
                // The compound template's argument order is property, value type, serializer, key
                // type, key converter prefix, stored name.
                return String.Format(CSharpDeMvDictCompoundLiteral, property.Name, aType.TheTypeFullName, aType.TypeSerializerName, keyType.TheTypeFullName, keyType.TheTypeName, GetSerializeAs(property));
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the SerializeItem checks: an instance of a subtype is written by that subtype's
        /// serializer, so its own element and fields are used.
        /// </summary>
        private string SerializeSubtypes()
        {
            string text = string.Empty;
            foreach (Type type in TheType.TheType.Assembly.GetTypes())
            {
                if (!TheType.TheType.IsAssignableFrom(type) || type == TheType.TheType) continue;
                TypeContextType aType = new TypeContextType
                                            {
                                                OriginalType = type
                                            };
                // The full type name is used in the generated is-check and cast, so the check
                // works whatever namespace the generated class is in.
                text += String.Format(CSharpSubtypesLiteral, aType.TheTypeFullName, aType.TypeSerializerName);
            }
            return text;
        }

        /// <summary>
        /// Same subtype checks for SerializeValue, which passes the property path on instead of
        /// starting a new item.
        /// </summary>
        private string SerializeSubtypes2()
        {
            string text = string.Empty;
            foreach (Type type in TheType.TheType.Assembly.GetTypes())
            {
                if (!TheType.TheType.IsAssignableFrom(type) || type == TheType.TheType) continue;
                TypeContextType aType = new TypeContextType
                                            {
                                                OriginalType = type
                                            };
                // Emitted at the top of SerializeValue, before the normal document is built.
                text += String.Format(CSharpSubtypes2Literal, aType.TheTypeFullName, aType.TypeSerializerName);
            }
            return text;
        }

        /// <summary>
        /// Types with external id properties also store the id as "_id" in the item document.
        /// </summary>
        private string GetExternalID()
        {
            // Checks the property list itself rather than HasExternalID, which GetEqualityComparer
            // and SerializeHeader use.
            if (GetExternalIdProperties(TheType).Count > 0)
                return CSharpExternalIDLiteral;
            return String.Empty;
        }

        /// <summary>
        /// Unlike the deserialize side, properties are not filtered by setter, so read-only
        /// properties are still written.
        /// </summary>
        private string Serializeproperties()
        {
            string text = string.Empty;
            List<PropertyInfo> externalIdProperties = GetExternalIdProperties(TheType);
            // Properties are written in sorted order, so the same object always gives the same
            // document; the equality comparer without an external id compares documents by their
            // JSON text and relies on this.
            foreach(PropertyInfo property in WrapperSerializerType.SortedProperties(TheType.TheType.GetProperties()).Values)
            {
                // This check uses IList, not IList`1 as deserialization does, so non-generic lists
                // are routed here too.
                if (!IncludeThisProperty(property) && !externalIdProperties.Contains(property))
                    continue;
                // Lists and hash sets are checked first, dictionaries second, and everything else
                // is written as a single value.
                if (property.PropertyType.GetInterface("IList") != null || property.PropertyType.Name == "HashSet`1")
                    text += SerializeMV(property);
                else if (property.PropertyType.GetInterface("IDictionary") != null)
                    text += SerializeMVDictionary(property);
                else
                    text += SerializeSV(property);
            }
            // The version history is written after all ordinary properties.
            if (VersionProperty != null)
                text += String.Format(CSharpVersionsPropertySerializeLiteral, VersionProperty.Name);
            return text;
        }

        /// <summary>
        /// The delta snippets are only emitted when the owning type keeps versions; they compare
        /// the current value with the value held as current in the history.
        /// </summary>
        protected string SerializeDictionaryVersions(PropertyInfo property, TypeContextType actualType)
        {
            // When the owning type keeps no versions, an empty string drops both delta slots from
            // the dictionary template.
            if (VersionProperty == null)
                return string.Empty;
            return String.Format(CSharpDictionaryVersionsLiteral, property.Name, TheType.TheTypeFullName, GetIEqualityComparer(actualType), GetSerializeAs(property));
        }

        /// <summary>
        /// Gives the else form that records a delta when the dictionary is null or empty.
        /// </summary>
        protected string SerializeDictionaryNowNullVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;
            return String.Format(CSharpDictionaryNowNullVersionsLiteral, property.Name, TheType.TheTypeFullName, GetIEqualityComparer(actualType), GetSerializeAs(property));
        }
        /// <summary>
        /// List form of the in-branch delta, using the same comparer lookup as dictionaries.
        /// </summary>
        protected string SerializeMVVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;
            return String.Format(CSharpMvVersionsLiteral, property.Name,TheType.TheTypeFullName, GetIEqualityComparer(actualType), GetSerializeAs(property));
        }
        /// <summary>
        /// List form of the else-branch delta.
        /// </summary>
        protected string SerializeMVNowNullVersions(PropertyInfo property, TypeContextType actualType)
        {
            if (VersionProperty == null)
                return string.Empty;
            return String.Format(CSharpMvNowNullVersionsLiteral, property.Name, TheType.TheTypeFullName, GetIEqualityComparer(actualType), GetSerializeAs(property));
        }


        /// <summary>
        /// Writes list, array and hash set properties and registers the target types needed for the
        /// elements.
        /// </summary>
        private string SerializeMV(PropertyInfo prop)
        {
            if (prop.PropertyType.GetInterface("IList") == null && !prop.PropertyType.IsArray && prop.PropertyType.Name!="HashSet`1")
                return string.Empty;
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = prop.PropertyType
                                        };
            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                // A context for the referenced type is built so that TargetTypes can list the
                // types the reference can point at.
                TypeContextType propType = new TypeContextType
                                               {
                                                   OriginalType = aType.TheType
                                               };
                // The referenced target types are added with Add, not a ContainsKey check, so a
                // target type met twice by the same builder throws.
                foreach (TypeContextType type in TargetTypes(propType))
                    UsedTypes.Add(type.TheTypeFullName, type);
                // Uses the reference's own type name, via Type.FullName, in the generated foreach.
                return String.Format(CSharpMvReferenceSerializeLiteral, prop.Name,aType.TheType.FullName, GetSerializeAs(prop));
            }
            if (ValueType(aType.TheType))
            {
                // The simple form fills the in-branch and else-branch delta slots but registers no
                // types.
                return String.Format(CSharpMvSimpleSerializeLiteral, prop.Name, aType.TheTypeFullName, SerializeMVVersions(prop, aType), SerializeMVNowNullVersions(prop, aType), GetSerializeAs(prop));
            }
            if (IncludeThisType(aType.TheType))
            {
                foreach (TypeContextType type in TargetTypes(aType))
                    UsedTypes.Add(type.TheTypeFullName, type);
				// The argument order is property, element serializer, element type, in-branch
				// delta, else-branch delta, stored name.
				return String.Format(CSharpMvCompoundSerializeLiteral, prop.Name, aType.TypeSerializerName, aType.TheTypeFullName, SerializeMVVersions(prop, aType), SerializeMVNowNullVersions(prop, aType), GetSerializeAs(prop));
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes generic dictionaries keyed by ToString; non-generic dictionaries produce no code.
        /// </summary>
        private string SerializeMVDictionary(PropertyInfo prop)
        {
            if (!prop.PropertyType.IsGenericType)
                return string.Empty;

            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = prop.PropertyType
                                        };
            TypeContextType keyType = new TypeContextType
                                            {
                                                OriginalType = prop.PropertyType.GetGenericArguments()[0]
                                            };
            // Matches the deserialization side: dictionaries of references are rejected.
            if (aType.HostTypeName == "CIP4ReferenceType")
                throw new NotImplementedException("Dictionaries of references are not implemented yet");
            if (ValueType(aType.TheType))
            {
                // The nullable marker is passed last but one, matching {5} in the dictionary
                // template.
                return String.Format(CSharpMvDictSimpleSerializeLiteral, prop.Name, keyType.TheTypeFullName, aType.TheTypeFullName, SerializeDictionaryVersions(prop, aType), SerializeDictionaryNowNullVersions(prop, aType), aType.IsNullable ? "?" : string.Empty,GetSerializeAs(prop));
            }
            if (IncludeThisType(aType.TheType))
            {
                foreach (TypeContextType type in TargetTypes(aType))
                    UsedTypes.Add(type.TheTypeFullName, type);

                // Compound values are written through the value type's serializer with each key in
                // the path.
                return String.Format(CSharpMvDictCompoundSerializeLiteral, prop.Name, keyType.TheTypeFullName, aType.TheTypeFullName, aType.TypeSerializerName, SerializeDictionaryVersions(prop, aType), SerializeDictionaryNowNullVersions(prop, aType), GetSerializeAs(prop));
            }
            return string.Empty;
        }

        /// <summary>
        /// Only an exact Stream property type takes the stream path; other value types go to
        /// SerializeSimple, and everything else goes to SerializeCompound.
        /// </summary>
        private string SerializeSV(PropertyInfo property)
        {
            if (property.PropertyType == typeof(Stream))
                return String.Format(CSharpStreamTypeSerializeLiteral, property.Name, GetActualType(property.DeclaringType).FullName, GetSerializeAs(property));
            if (ValueType(property.PropertyType))
                return SerializeSimple(property);
            return SerializeCompound(property);
        }

        /// <summary>
        /// Writes a single non-value property. It registers the types the value may need so that
        /// their serializers are generated afterward.
        /// </summary>
        private string SerializeCompound(PropertyInfo property)
        {
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };

            if (aType.HostTypeName == "CIP4ReferenceType")
            {
                TypeContextType propType = new TypeContextType
                                               {
                                                   OriginalType = aType.TheType
                                               };
                // The reference snippet stores only the target id; the targets are registered so
                // that their serializers still get generated.
                foreach (TypeContextType type in TargetTypes(propType))
                    UsedTypes.Add(type.TheTypeFullName, type);
                return String.Format(CSharpReferenceTypeSerializeLiteral, property.Name, SerializeSimpleVersions(property), GetSerializeAs(property));
            }
            // Scalable targets are added with a ContainsKey check, so repeats are skipped here.
            if (aType.HostTypeName == "CIP4ScalablePropertyType")
            {
                foreach (TypeContextType type in TargetTypes(aType))
                    if (!UsedTypes.ContainsKey(type.TheTypeFullName))
                        UsedTypes.Add(type.TheTypeFullName, type);
                return String.Format(CSharpScalableLiteral, property.Name, aType.TypeSerializerName, GetSerializeAs(property));
            }
            if (IncludeThisType(property.PropertyType))
            {
                foreach (TypeContextType type in TargetTypes(aType))
                    UsedTypes.Add(type.TheTypeFullName, type);
                // The argument order puts the else delta {2} before the in-branch delta {3},
                // matching CSharpCompoundLiteral.
                return String.Format(CSharpCompoundLiteral, property.Name, aType.TypeSerializerName, SerializeCompoundVersions(property), CompoundVersionsWasNull(property), GetSerializeAs(property));
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the else-branch snippet that keeps the old compound value when the property has
        /// become null.
        /// </summary>
        private string SerializeCompoundVersions(PropertyInfo property)
        {
            TypeContextType aType = new TypeContextType(property.PropertyType);
            // Compound version tracking needs both this type and the property type to have a
            // versions property.
            if (VersionProperty == null || aType.VersionProperty == null )
                return string.Empty;
            return String.Format(CSharpSerializeCompoundVersionsLiteral, TheType.TheTypeFullName, property.Name, VersionProperty.Name, GetSerializeAs(property));
        }

        /// <summary>
        /// Returns the in-branch snippet that records null when the property was previously empty.
        /// </summary>
        private string CompoundVersionsWasNull(PropertyInfo property)
        {
            TypeContextType aType = new TypeContextType(property.PropertyType);
            if (VersionProperty == null || aType.VersionProperty == null )
                return string.Empty;
            return String.Format(CSharpCompoundVersionsWasNullLiteral, TheType.TheTypeFullName, VersionProperty.Name, property.Name, GetSerializeAs(property));
        }

        /// <summary>
        /// Writes references, enums and other value types. Each enum or value template ends with a
        /// newline so that consecutive snippets stay on separate lines.
        /// </summary>
        private string SerializeSimple(PropertyInfo property)
        {
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            if (aType.HostTypeName == "CIP4ReferenceType")
                return String.Format(CSharpReferenceTypeSerializeLiteral, property.Name, SerializeSimpleVersions(property), GetSerializeAs(property));
            if (aType.TheType.IsEnum)
            {
                // Excluded enum and value properties are not written, even though external id
                // parts may still be read back from the id.
                if (!IncludeThisProperty(property))
                    return string.Empty;
                // Nullable enums use the HasValue template; non-nullable ones are compared with
                // the enum's default.
                if (aType.HostTypeName == "Nullable")
                    return String.Format(CSharpNullableValueTypeSerializeEnumLiteral, property.Name, SerializeSimpleVersions(property), SerializeSvNullVersion(property), GetSerializeAs(property)) + Environment.NewLine;
                return String.Format(CSharpValueTypeSerializeEnumLiteral, property.Name, aType.TheTypeFullName, SerializeSimpleVersions(property), SerializeSvNullVersion(property), GetSerializeAs(property)) + Environment.NewLine;
            }            
            if (ValueType(aType.TheType))
            {
                if (!IncludeThisProperty(property))
                    return string.Empty;
                if (aType.HostTypeName == "Nullable")
                    return String.Format(CSharpNullableValueTypeSerializeLiteral, property.Name, SerializeSimpleVersions(property), SerializeSvNullVersion(property), GetSerializeAs(property)) + Environment.NewLine;
                // The stored expression comes from SerializeSimpleValue; the {2} type is used only
                // in the default(...) comparison.
                return String.Format(CSharpValueTypeSerializeLiteral, property.Name, SerializeSimpleValue(property), aType.TheTypeFullName, SerializeSimpleVersions(property), SerializeSvNullVersion(property), GetSerializeAs(property)) + Environment.NewLine;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the C# expression used to store a simple value. A char 'A' becomes the string
        /// "0x41"; DateTime is written in sortable "s" form; DateTimeOffset as its ticks; Nullable
        /// values get ".Value" added before conversion.
        /// </summary>
        static private string SerializeSimpleValue(PropertyInfo property)
        {
            // The converter is chosen from the actual type, while the nullable suffix is worked
            // out from the host type name.
            Type actualType = GetActualType(property.PropertyType);
            TypeContextType aType = new TypeContextType
                                        {
                                            OriginalType = property.PropertyType
                                        };
            // A nullable int property Age gives "value.Age.Value" in the converted expressions
            // below.
            string nullable = (aType.HostTypeName == "Nullable") ? ".Value" : string.Empty;
            // Strings are stored as they are; null strings fail the default check in the value
            // template and are not written.
            if (actualType == typeof(string))
                return string.Format("value.{0}", property.Name);
            if (actualType == typeof(char))
                return string.Format("string.Format(\"0x{{0:X}}\", System.Convert.ToInt16(value.{0}))", property.Name + nullable);
            // Floats and doubles go through DoubleConverter.ToExactString, so the stored text
            // keeps the exact value.
            if (actualType == typeof(float) || actualType == typeof(double))
                return string.Format("DoubleConverter.ToExactString(value.{0})", property.Name + nullable);
            if (actualType.IsEnum)
                return string.Format("value.{0}.ToString()", property.Name + nullable);
            // Matched by type name only, so any value type named Color goes through RgbForColor.
            if (actualType.Name=="Color")
                return string.Format("RgbForColor(value.{0})", property.Name + nullable);
            if (actualType == typeof(DateTime))
                return string.Format("value.{0}.ToString(\"s\")", property.Name + nullable);
            // Ticks are stored as a number, so the offset part is not kept.
            if (actualType == typeof(DateTimeOffset))
                return string.Format("value.{0}.Ticks", property.Name + nullable);
            // XmlConvert.ToString writes a TimeSpan in its XML duration form; for example, 90
            // minutes becomes "PT1H30M".
            if (actualType == typeof(TimeSpan))
                return string.Format("XmlConvert.ToString(value.{0})", property.Name + nullable);
            if (actualType == typeof(decimal))
                return string.Format("value.{0}.ToString()", property.Name + nullable);
            // Other value types are passed as they are, and anything else is stored through
            // ToString.
            if (actualType.IsValueType)
                return string.Format("value.{0}", property.Name);
            return string.Format("value.{0}.ToString()", property.Name);
        }
    }

}
