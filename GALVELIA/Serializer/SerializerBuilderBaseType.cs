/*
 * Generates C# source text for a serializer of one reflected type, based on that type's properties
 * and their attributes. The emitted pieces include a path-based value getter, a static key list,
 * version-number helpers, versioning snippets and a map from lowercase property paths to
 * serialize-as names. TheType and UsedTypes must be assigned before any Make/Get generator runs,
 * because every generator reads them. Include/exclude decisions are cached in TypeInclusions and
 * PropertyInclusions, and IncludeTheseTypes must run before those caches fill, since it adds
 * entries with Dictionary.Add. MakeExternalIdForGetValueGetSubtypes also adds subclasses to
 * UsedTypes, so their serializers become known to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using System.Text;
using System.Drawing;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Provides a way to build a Serializer object for a given class
    /// </summary>
    public abstract class SerializerBuilderBaseType
    {
        /// <summary>
        /// Template for the generated GetValueForPath method, which is filled with String.Format.
        /// {0} is the item type's full name, {1} the switch cases, {2} the ExternalID shortcut and
        /// {3} the subclass dispatch. Braces that must appear in the output are doubled so Format
        /// keeps them. The generated method returns null for a null item or an unknown path
        /// segment.
        /// </summary>
        private const string CSharpGetValueLiteral = @"        public static object GetValueForPath(string[] path, int index, {0} item)
        {{
            if (item == null)
                return null;
{2}
{3}
            switch (path[index])
            {{
{1}
                default:
                    return null;
            }}

            // Not required as all previous paths get us out of here
            // return null;
        }}
";

        /// <summary>
        /// Subclass dispatch snippet: {0} is a subclass full name and {1} its serializer name. It
        /// passes the same path and index on, so the subclass serializer resolves the segment
        /// itself.
        /// </summary>
        private const string CSharpForExternalIdForGetValueGetSubtypesLiteral = @"            if (item is {0})
                return {1}.GetValueForPath(path, index, ({0})item);
";

        /// <summary>
        /// Inserted as a Format argument rather than used as a format string, so its braces stay
        /// single. It answers the "ExternalID" segment only at the root of the path (index 0).
        /// </summary>
        private const string CSharpGetExternalIdForGetValueLiteral = @"            if (index == 0)
                switch (path[0])
                {
                    case ""ExternalID"":
                        return GetExternalIDForObject(item);
                }

";

        /// <summary>
        /// Switch case that makes the generated getter throw for kinds of property it cannot walk.
        /// {0} names the kind (Dictionary, Stream, CIP4ReferenceType) and {1} is the property name
        /// used as the case label.
        /// </summary>
        private const string CSharpMvUnsupportedLiteral = @"                case ""{1}"":
                    throw new NotImplementedException(""{0} properties are not supported in expressions at this time: {1}"");
";

        /// <summary>
        /// One lookup line for GetSerializeAsName: {0} is a lowercase dotted property path and {1}
        /// the serialize-as path returned for it.
        /// </summary>
        private const string CSharpGetSerializeAsEntryLiteral = @"
            if (lowerName == ""{0}"") return ""{1}"";";

        private TypeContextType _TheType;

        /// <summary>
        /// Full type name to context for every type whose serializer is or will be generated.
        /// TargetTypes reads it to skip types already handled, and subtype discovery adds to it.
        /// </summary>
        private Dictionary<string, TypeContextType> _UsedTypes;

        /// <summary>
        /// The TypeContext type that we will build a serializer for
        /// </summary>
        public TypeContextType TheType
        {
            get { return _TheType; }
            set { _TheType = value; }
        }

        /// <summary>
        /// Returns the name a property is stored under: the attribute's SerializeAs when it is
        /// non-empty, otherwise the CLR property name.
        /// </summary>
        public string GetSerializeAs(PropertyInfo prop)
        {
            CIP4PropertyAttribute attribute = CIP4PropertyAttribute.GetAttribute(prop);
            if (attribute != null && !string.IsNullOrEmpty(attribute.SerializeAs))
                return attribute.SerializeAs;
            else
                return prop.Name;
        }
 
        /// <summary>
        /// Keeps a list of all the referenced types
        /// </summary>
        public Dictionary<string, TypeContextType> UsedTypes
        {
            get { return _UsedTypes; }
            set { _UsedTypes = value; }
        }

        /// <summary>
        /// Optimization - prevent deep recursion
        /// </summary>
        protected Dictionary<string, bool> TypeInclusions = new Dictionary<string, bool>();

        /// <summary>
        /// Exposes the version property for this type
        /// </summary>
        protected System.Reflection.PropertyInfo VersionProperty
        {
            // Comes from the type context, not from the CIP4ItemVersion attribute scan that
            // GetVersionProperty does.
            get {
                return TheType.VersionProperty;
            }
        }

        /// <summary>
        /// Optimize the property lookup - every time we botehr with a property, we want to determine if it is one we should use
        /// </summary>
        protected Dictionary<string, bool> PropertyInclusions = new Dictionary<string, bool>();

        /// <summary>
        /// Turn the types we want to include at the root level
        /// </summary>
        /// <param name="typeList"></param>
        public void IncludeTheseTypes(List<string> typeList)
        {
            // Uses Add, so a name given twice, or a name already cached by IncludeThisType, throws
            // ArgumentException.
            foreach (string typeName in typeList)
                TypeInclusions.Add(typeName, true);
        }

        /// <summary>
        /// Should this type be included in the serialization?
        /// </summary>
        /// <param name="aType"></param>
        /// <returns></returns>
        protected bool IncludeThisType(Type aType)
        {
            // Scalable property wrapper types are rejected by name prefix before the cache is
            // consulted, so they are never cached.
            if (aType.Name.StartsWith("CIP4ScalablePropertyType"))
                return false;
 
            // The cache key is namespace plus simple name. The SerializeTarget branch of
            // IncludeThisProperty writes FullName keys into the same dictionary.
            if (TypeInclusions.ContainsKey(aType.Namespace + "." + aType.Name))
                return TypeInclusions[aType.Namespace + "." + aType.Name];

            CIP4ItemAttribute attr = CIP4ItemAttribute.GetAttribute(aType);
            // A type is included only if it carries a CIP4Item attribute that does not set
            // DontSerialize; the answer is cached either way.
            if ((null != attr) && !attr.DontSerialize)
                TypeInclusions.Add(aType.Namespace + "." + aType.Name, true);
            else
                TypeInclusions.Add(aType.Namespace + "." + aType.Name, false);

            return TypeInclusions[aType.Namespace + "." + aType.Name];
        }

        /// <summary>
        /// Should the given type be versioned?
        /// </summary>
        /// <param name="aType"></param>
        /// <returns></returns>
        protected bool VersionThisType(Type aType)
        {
            // Value-like types (see ValueType) are always versioned. Other types are versioned
            // only if their unwrapped element type is a serializable item with a property of type
            // CIP4ItemVersionsType.
            if (ValueType(aType))
                return true;

            Type actualType = GetActualType(aType);
            CIP4ItemAttribute attr = CIP4ItemAttribute.GetAttribute(actualType);
            if ((null != attr) && !attr.DontSerialize)
            {
                // Compares type names rather than Type objects.
                return actualType.GetProperties().Any(t => t.PropertyType.Name == typeof(CIP4ItemVersionsType).Name);
            }
            else
                return false;
        }

        /// <summary>
        /// Should this property be included in the serialization?
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        internal bool IncludeThisProperty(System.Reflection.PropertyInfo prop)
        {
            // Excludes the indexer of list types, whose reflected name is "Item", because it takes
            // an index argument and cannot be read as a plain value.
            if (prop.DeclaringType.GetInterface("IList`1") != null && 
                prop.Name == "Item")
                return false;
 
            // Cache key is declaring type full name plus property name. The indexer rule above and
            // the version-history rule below return before the cache is written, so those
            // properties are never cached.
            if (PropertyInclusions.ContainsKey(prop.DeclaringType.FullName + "." + prop.Name))
                return PropertyInclusions[prop.DeclaringType.FullName + "." + prop.Name];

            CIP4PropertyAttribute attr = CIP4PropertyAttribute.GetAttribute(prop);
            // Open generic parameters and some other constructed types have a null FullName. Those
            // properties fail here instead of producing unusable generated code.
            if (string.IsNullOrEmpty(prop.PropertyType.FullName))
                throw new ApplicationException("Unexpected null property type name");

            // The version history container is bookkeeping for the item and is never serialized as
            // an ordinary property.
            if (prop.PropertyType.Name == "CIP4ItemVersionsType")
                return false;
 
            if (null == attr || !attr.DontSerialize)
            {
                // SerializeTarget forces the property's type to count as included, even when that
                // type lacks a CIP4Item attribute. Such entries are keyed by FullName.
                if (null != attr && attr.SerializeTarget)
                {
                    if (!TypeInclusions.ContainsKey(prop.PropertyType.FullName))
                        TypeInclusions.Add(prop.PropertyType.FullName, true);
                    else
                        TypeInclusions[prop.PropertyType.FullName] = true;
                }

                PropertyInclusions.Add(prop.DeclaringType.FullName + "." + prop.Name, true);
            }
            else
                PropertyInclusions.Add(prop.DeclaringType.FullName + "." + prop.Name, false);

            return PropertyInclusions[prop.DeclaringType.FullName + "." + prop.Name];
        }

        /// <summary>
        /// Returns all the types assciated with the target
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        protected IEnumerable<TypeContextType> TargetTypes(TypeContextType target)
        {
            // Runs lazily as an iterator, so UsedTypes is checked at enumeration time, not when
            // the method is called. Callers that add to UsedTypes while enumerating see those
            // additions.
            if (!UsedTypes.ContainsKey(target.TheTypeFullName))
            {
                yield return target;
            }

            // Looks only in the target's own assembly for types assignable to it. A subclass in
            // another assembly is not found.
            foreach (Type type in target.TheType.Assembly.GetTypes())
            {
                if (target.TheType.IsAssignableFrom(type))
                {
                    TypeContextType ctx = new TypeContextType() { OriginalType = type };
                    if (!UsedTypes.ContainsKey(ctx.TheTypeFullName))
                    {
                        yield return ctx;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of all the external ID properties sorted by their rank
        /// </summary>
        /// <param name="aType"></param>
        /// <returns></returns>
        protected static List<PropertyInfo> GetExternalIdProperties(TypeContextType aType)
        {
            // HashSet of the ranks of the properties as they are found
            HashSet<int> foundRanks = new HashSet<int>();

            // Dictionary of all the properties in this class that are external IDs key is the sort order.
            Dictionary<int, PropertyInfo> externalIdProps = new Dictionary<int, PropertyInfo>();

            // External IDs in the ItemAttribute rank by position not by the Rank property
            List<String> externalIds = (aType.ItemAttribute == null) ? new List<string>() : new List<string>(aType.ItemAttribute.ExternalIds ?? new string[] { }); 
            // Names listed in the item attribute get ranks 1, 2, ... in the order SortedProperties
            // returns them. With ExternalIds {"A","B"}, A gets rank 1 and B rank 2 when A sorts
            // first.
            int nextRank = 0;
 
            // Only public properties are scanned, because GetProperties() is called without
            // binding flags.
            foreach (PropertyInfo prop in WrapperSerializerType.SortedProperties(aType.TheType.GetProperties()).Values)
            {
                PropertyInfo p = prop;
                if (externalIds.Contains(p.Name))
                    externalIdProps.Add(++nextRank, p);
            }

            // This shouldn't happen, but an extra check doesn't kill
            if (externalIdProps.Count != externalIds.Count)
                throw new ArgumentException(string.Format("The properties in the CIP4Item attribute ExternalIDs property do not match the declared properties in {0}", aType.TheTypeFullName));

            // Second pass merges properties marked with CIP4ExternalID into the ranked dictionary.
            // A property named in both places must carry a rank equal to its list position plus
            // one.
            foreach (PropertyInfo prop in WrapperSerializerType.SortedProperties(aType.TheType.GetProperties()).Values)
            {
                PropertyInfo p = prop;
                CIP4ExternalIDAttribute attribute = CIP4ExternalIDAttribute.GetAttribute(p);
                if (null != attribute)
                {
                    // Ranks must be non-negative and unique among CIP4ExternalID attributes. Rank
                    // 0 is accepted here even though listed names start at 1.
                    if (attribute.Rank < 0)
                        throw new ArgumentException(string.Format("Rank {0} on {1}.{2} is not valid: must be a non-negative integer.", attribute.Rank, aType.TheTypeFullName, p.Name));
                    if (!foundRanks.Add(attribute.Rank))
                        throw new ArgumentException(string.Format("The rank value {0} on {1}.{2} appears more than once. This makes the sort order ambiguous.",
                            attribute.Rank, aType.TheTypeFullName, p.Name));
                    if (externalIds.Contains(p.Name) && (externalIds.IndexOf(p.Name) + 1 != attribute.Rank))
                        throw new ArgumentException(string.Format("Properties mentioned as externalIDs in the CIP4Item Attribute ExternalIDs property must have the same rank as properties that have an CIP4ExternalID attribute in class {0}", aType.TheTypeFullName));

                    // The same property reached through both the list and its attribute reuses its
                    // slot. A different property on an occupied rank throws.
                    if (!externalIdProps.ContainsKey(attribute.Rank))
                        externalIdProps.Add(attribute.Rank, p);
                    else if (externalIdProps[attribute.Rank] != p)
                        throw new ArgumentException(String.Format("The ExternalID property {0} has the same rank ({2}) as the ExternalID property {1}",
                            aType.TheTypeFullName + "." + p.Name, externalIdProps[attribute.Rank].Name, attribute.Rank));
                }
            }

            // Sorted by rank, so the result order is the key order that MakeKeys emits.
            List<PropertyInfo> result = externalIdProps.OrderBy(kvpi => kvpi.Key).Select(kvp => kvp.Value).ToList();

            // Make sure we haven't changed the type in mid-stream
            List<Type> outerTypes = new List<Type>();
            foreach (PropertyInfo p in result)
                if (outerTypes.Contains(p.PropertyType) && outerTypes[0] != p.PropertyType)
                    throw new ArgumentException(String.Format("The rank of the properties in a given type must be contiguous - you cannot have t1.p1-rank=1, t2.p2-rank=2, t1.p3-rank=3 - see property {0} in type {1}",
                        p.Name, p.PropertyType.Name));

            return result;
        }

        /// <summary>
        /// Returns true if the indicated type is a value type for our purposes.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static bool ValueType(Type type)
        {
            Type actualType = GetActualType(type);

            if (actualType.IsEnum)
                return true;
            else if (actualType.Name == "String")
                return true;
            else if (actualType.Name == "Color")
                return true;
            else if (actualType.Name == "Uri")
                return true;
            else if (actualType.Name == "TimeZoneInfo")
                return true;
            else if (actualType.GetInterface("IEnumerable") != null)
                return false;
            else return actualType.IsValueType;
        }


        /// <summary>
        /// Returns a generated method to get a value from a given object
        /// </summary>
        /// <returns></returns>
        protected string MakeGetValue()
        {
            // Builds the switch cases by string concatenation, one per property in
            // SortedProperties order. Properties that produce an empty string add no case.
            string cases = string.Empty;

            foreach (System.Reflection.PropertyInfo prop in WrapperSerializerType.SortedProperties(TheType.TheType.GetProperties()).Values)
            {
                CIP4ExternalIDAttribute attribute = CIP4ExternalIDAttribute.GetAttribute(prop);
                // External ID properties get a case even when normal serialization excludes them.
                if (!this.IncludeThisProperty(prop) && (null == attribute)) continue;

                // Dictionaries are checked before SerializeSv because a dictionary would otherwise
                // go through its actual type, its value type.
                if (prop.PropertyType.GetInterface("IDictionary") != null)
                    cases += string.Format(CSharpMvUnsupportedLiteral, "Dictionary", prop.Name);
                else
                    cases += SerializeSv(prop);
            }

            // GetExternalIdProperties is called here for its count, so its validation can throw
            // while the getter is being built. MakeExternalIdForGetValueGetSubtypes runs last and
            // adds subclasses to UsedTypes.
            return String.Format(CSharpGetValueLiteral, TheType.TheTypeFullName, cases,
                GetExternalIdProperties(TheType).Count > 0 ? CSharpGetExternalIdForGetValueLiteral : string.Empty, MakeExternalIdForGetValueGetSubtypes());
        }

        /// <summary>
        /// When we get an external ID, we have to call subclass serializers, so we need to enumerate them
        /// </summary>
        /// <returns></returns>
        private string MakeExternalIdForGetValueGetSubtypes()
        {
            // For each subclass in the same assembly, emits an "is" test that hands the item to
            // that subclass's serializer. The tests appear in assembly type order, and the first
            // one that matches returns.
            string ret = string.Empty;
            foreach (var type in TheType.TheType.Assembly.GetTypes())
            {
                // IsAssignableFrom is true for the type itself, so it is excluded explicitly to
                // avoid dispatching to its own serializer.
                if (!TheType.TheType.IsAssignableFrom(type) || type == TheType.TheType) continue;
                TypeContextType ctx = new TypeContextType() { OriginalType = type };
                ret += string.Format(CSharpForExternalIdForGetValueGetSubtypesLiteral, ctx.TheTypeFullName, ctx.TypeSerializerName);
                // Registers each subclass so that a serializer is known for the name the generated
                // code calls.
                if (!UsedTypes.ContainsKey(ctx.TheTypeFullName))
                    UsedTypes.Add(ctx.TheTypeFullName, ctx);
            }
            return ret;
        }

        /// <summary>
        /// Serialize a scalar value
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private string SerializeSv(System.Reflection.PropertyInfo property)
        {
            // Leaf case: returns the property value directly and ignores any remaining path
            // segments.
            const string CSharpGetSimpleValueLiteral = @"                case ""{0}"":
                    return item.{0};
";

            // Compound case: recurses into the property type's generated serializer with index +
            // 1, so path "Address.City" resolves Address here and City there.
            const string CSharpGetCompoundValueLiteral = @"                case ""{0}"":
                    return GALVELIA.Serializer.{1}_Serializer.GetValueForPath(path, index + 1, item.{0});
";

            TypeContextType actualType = new TypeContextType() { OriginalType = property.PropertyType };
            // Streams and references cannot be walked by a path expression, so they become
            // throwing cases rather than being dropped.
            if (actualType.TheType == typeof(Stream))
                return string.Format(CSharpMvUnsupportedLiteral, "Stream", property.Name);
            else if (actualType.HostTypeName == "CIP4ReferenceType")
                return string.Format(CSharpMvUnsupportedLiteral, "CIP4ReferenceType", property.Name);
            else if (ValueType(actualType.TheType))
                return String.Format(CSharpGetSimpleValueLiteral, property.Name);
            else if (this.IncludeThisType(property.PropertyType))
                return String.Format(CSharpGetCompoundValueLiteral, property.Name, (new TypeContextType(property.PropertyType)).TheTypeName);
            else
                return string.Empty;
        }


        /// <summary>
        /// Create the Keys() and GetKeys()
        /// </summary>
        /// <returns></returns>
        protected string MakeKeys()
        {
            // Ends with a comma and CRLF. A trailing comma is legal in a C# collection
            // initializer, so the last entry needs no special case.
            string mkLiteral = "                    new KeyValuePair<string, int>(\"{0}\", {1}),\r\n";

            string keyList = String.Empty;

            // Do the externalIDs
            List<PropertyInfo> externalIDs = GetExternalIdProperties(TheType);

            // All external ID properties get rank 0, in their sorted rank order.
            foreach (PropertyInfo prop in externalIDs)
            {
                PropertyInfo p = prop;

                keyList += string.Format(mkLiteral, p.Name, 0);
            }


            // Indexed properties are numbered from 1 in GetProperties order. With external IDs Id
            // and Region and indexed Name and Age, the list is (Id,0),(Region,0),(Name,1),(Age,2).
            int nextRank = 1;
            foreach (PropertyInfo prop in TheType.TheType.GetProperties())
            {
                PropertyInfo p = prop;
                // Skips external IDs so a property that is also indexed is not listed twice.
                if (externalIDs.Contains(p)) continue;

                CIP4PropertyAttribute attribute = CIP4PropertyAttribute.GetAttribute(p);
                if (attribute != null && attribute.IsIndexed)
                    keyList += string.Format(mkLiteral, p.Name, nextRank++);
            }
 
            // The generated GetKeys builds its static list on first call and returns the same list
            // afterwards.
            string csText = @"        private static List<KeyValuePair<string, int>> _Keys;
        public static IEnumerable<KeyValuePair<string, int>> GetKeys()
        {{
            if (_Keys == null)
            {{
                _Keys = new List<KeyValuePair<string, int>>
                {{
{0}
                }};
            }}
            return _Keys;
        }}

";

            return string.Format(csText, keyList);
        }

        /// <summary>
        /// Returns the element, underlying or last generic argument type of the given type.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Type GetActualType(Type t)
        {
            Type actualType = t;
            // Unwraps in a fixed order: array element, then Nullable, then the last generic
            // argument. For example, int?[] gives int and Dictionary<string, Order> gives Order.
            if (t.IsArray)
                actualType = t.GetElementType();

            if (actualType == null)
                throw new ApplicationException("Unexpected null actual type");

            // The Nullable step must come before the generic step. Nullable<T> is also generic,
            // but its single argument already gives the same answer, so either way int? becomes
            // int.
            if (Nullable.GetUnderlyingType(actualType) != null)
                actualType = Nullable.GetUnderlyingType(actualType);

            if (actualType.IsGenericType)
            {
                Type[] genargs = actualType.GetGenericArguments();
                // Taking the last argument means a dictionary resolves to its value type and
                // ignores its key type.
                actualType = genargs[genargs.Length - 1];
            }
            return actualType;
        }

#region Item version body functions
        protected string GetItemVersionBody()
        {
            // Generated body: it returns previousVersion unchanged unless the version container
            // holds an entry for versionTimestamp. In that case it rebuilds the item from that
            // entry's stored values.
            string csText = @"
            if (previousVersion == null || previousVersion.{0} == null || !previousVersion.{0}.Versions.ContainsKey(versionTimestamp))
                return previousVersion;
            return GetItemVersion(versionTimestamp, previousVersion, previousVersion.{0}.Versions[versionTimestamp].Values);
";

            // With no version property, the generated method is a pass-through.
            if (VersionProperty == null)
                return "            return previousVersion;";
            else
                return string.Format(csText, VersionProperty.Name);
        }

        /// <summary>
        /// Create the methods for the CheckVersion functionality.  The target of this generator is always
        /// a GALVELIA object
        /// </summary>
        /// <returns></returns>
        protected string MakeCheckVersion()
        {
            // {0} is the item type, {1} the version property, and {2}.{3} the serialize-as names
            // of the type and of the property, joined into the version property path. CheckVersion
            // is generated as a constant false.
            const string CSharpForCheckVersionLiteral = @"
        public bool CheckVersion {{ get {{ return false; }} }}

        public static string GetVersionPropertyPath() {{ return ""{2}.{3}""; }}

        public static Int64 GetVersionNumber(object item)
        {{
            return (({0})item).{1};
        }}

        public static void IncrementVersionNumber(object item)
        {{
            (({0})item).{1} += 1;
        }}
";

            PropertyInfo theProp = GetVersionProperty();
            if (theProp != null)
            {
                // Only int and Int64 work, because the generated getter returns Int64 and the
                // incrementer uses += 1.
                if (theProp.PropertyType != typeof(int) && theProp.PropertyType != typeof(Int64))
                    throw new ArgumentException(string.Format("ItemVersion properties must be Int64 or int: {0}.{1}", theProp.DeclaringType.FullName, theProp.Name));

                return string.Format(CSharpForCheckVersionLiteral, TheType.TheTypeFullName, theProp.Name, TheType.SerializeAs, GetSerializeAs(theProp));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Get the Version property of a GALVELIA object
        /// </summary>
        /// <returns></returns>
        protected PropertyInfo GetVersionProperty()
        {
            // The first public property with a CIP4ItemVersion attribute wins; any others are
            // ignored.
            PropertyInfo theProp = TheType.TheType.GetProperties().FirstOrDefault(prop => CIP4ItemVersionAttribute.GetAttribute(prop) != null);

            if (theProp != null && theProp.PropertyType != typeof(Int64) && theProp.PropertyType != typeof(int))
            {
                throw new ArgumentException(string.Format("Version proeprties must be of type int or Int64: {0}", theProp.Name));
            }

            return theProp;
        }

        /// <summary>
        /// Retrieve the timestamp property if it exists for this object
        /// </summary>
        /// <returns></returns>
        protected PropertyInfo GetTimestampProperty()
        {
            // The first public property with a CIP4ItemModifiedTimestamp attribute is used, with
            // no type check here. The generated assignment of DateTime.Now will only compile for a
            // compatible property.
            return TheType.TheType.GetProperties().FirstOrDefault(prop => CIP4ItemModifiedTimestampAttribute.GetAttribute(prop) != null);
        }

        /// <summary>
        /// Returns the literal that can be used to in-line increment the version number in our serializer code
        /// </summary>
        /// <returns></returns>
        protected string GetSerializeIncrementVersionNumber()
        {
            // The emitted snippets assume a variable named value is in scope in the generated
            // serializer method.
            const string CSharpIncrementVersionNumberLiteral =
            @"
            IncrementVersionNumber(value);";

            const string CSharpSetModifiedDate =
            @"
            value.{0} = DateTime.Now;";

            string ret = string.Empty;

            // Increment the version number if we've got a version property
            if (GetVersionProperty() != null)
                ret = CSharpIncrementVersionNumberLiteral;

            // Reset the timestamp of this object when it changes
            PropertyInfo ts = GetTimestampProperty();
            if (ts != null)
                ret += string.Format(CSharpSetModifiedDate, ts.Name);

            return ret;
        }

        /// <summary>
        /// Serialize a simple propert, versioned
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        protected string SerializeSimpleVersions(PropertyInfo property)
        {
            // Emitted code compares the new value with the current versioned snapshot. When they
            // differ, it records the snapshot's old value under the serialize-as name ({3}). {0}
            // is the property, {1} the version container and {2} the item type.
            const string CSharpVersionSvLiteral = @"
                if (value.{1} != null && value.{0} != (({2})value.{1}.GetCurrent<{2}>()).{0})
                    value.{1}.AddValue(""{3}"", (({2})value.{1}.GetCurrent<{2}>()).{0});
";

            // The nullable variant also requires the new value to have a value, so setting a
            // nullable property to null records nothing here.
            const string CSharpVersionSvNullableLiteral = @"
                if (value.{1} != null && value.{0}.HasValue && value.{0} != (({2})value.{1}.GetCurrent<{2}>()).{0})
                    value.{1}.AddValue(""{3}"", (({2})value.{1}.GetCurrent<{2}>()).{0});
";
            TypeContextType actualType = new TypeContextType() { OriginalType = property.PropertyType };
 
            PropertyInfo myVersionProperty = this.VersionProperty;
            if (myVersionProperty != null)
            {
                // The choice depends on HostTypeName being "Nullable", which decides whether the
                // HasValue test is emitted.
                if (actualType.HostTypeName == "Nullable")
                    return string.Format(CSharpVersionSvNullableLiteral, property.Name, myVersionProperty.Name, TheType.TheTypeFullName, GetSerializeAs(property));
                else
                    return string.Format(CSharpVersionSvLiteral, property.Name, myVersionProperty.Name, TheType.TheTypeFullName, GetSerializeAs(property));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Generate code to set the version number for a null simple value property
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        protected string SerializeSvNullVersion(PropertyInfo property)
        {
            // Returns nothing when the type has no version property, so callers can always append
            // the result.
            if (VersionProperty == null)
                return string.Empty;

            // Emitted as an "else if", so it must follow the generated "if" that handles a
            // non-null value. It records the old value, keyed by the property name, when the
            // snapshot differs from default({3}).
            const string CSharpEmptySvNullPropertyVersionLiteral =
@"
            else if (value.{2} != null && value.{2}.GetCurrent<{1}>().{0} != default({3}))
            {{
                value.{2}.AddValue(""{0}"", value.{2}.GetCurrent<{1}>().{0});
            }}
";
            // Nullable variant: compares with null instead of default(T), because default of a
            // nullable type is already null.
            const string CSharpEmptySvNullNullablePropertyVersionLiteral =
@"
            else if (value.{2} != null && value.{2}.GetCurrent<{1}>().{0} != null)
            {{
                value.{2}.AddValue(""{0}"", value.{2}.GetCurrent<{1}>().{0});
            }}
";
            TypeContextType actualType = new TypeContextType(property.PropertyType);
 
            if (actualType.HostTypeName == "Nullable")
                return string.Format(CSharpEmptySvNullNullablePropertyVersionLiteral, property.Name, TheType.TheTypeFullName, VersionProperty.Name);
            else
                return string.Format(CSharpEmptySvNullPropertyVersionLiteral, property.Name, TheType.TheTypeFullName, VersionProperty.Name, actualType.TheTypeFullName);
        }
#endregion

        /// <summary>
        /// Gets the appropriate IEqualityComparer to use a given actual type when serializing a versioned Vector or
        /// versioned vector of vectors
        /// </summary>
        /// <param name="actualType"></param>
        /// <returns></returns>
        protected static string GetIEqualityComparer(TypeContextType actualType)
        {
            // Strings use culture-sensitive comparison. Value-like types get a lambda comparer
            // using ==, with "?" appended when the context is nullable. Other types use the
            // EqualityComparer nested in their own generated serializer.
            if (actualType.TheType == typeof(string))
                return "StringComparer.CurrentCulture";
            else if (ValueType(actualType.TheType))
                return string.Format("new EqualityComparer<{0}{1}>((x, y) => x == y, x => x.GetHashCode())", actualType.TheTypeFullName, actualType.IsNullable ? "?" : string.Empty);
            else
                return string.Format("new {0}.EqualityComparer()", actualType.TypeSerializerName);
        }

#region SerializeAs methods
        protected string GetSerializeAsNameText()
        {
            const string CSharpGetSerializeAsNameLiteral = @"
        public static string GetSerializeAsName(string fullName)
        {{
            string lowerName = fullName.ToLower();
{0}
            return fullName;
        }}
";

            // recursionDetector holds the types on the current descent path only.
            // duplicatesDetector holds every serialize-as path emitted so far and makes a repeated
            // one throw.
            HashSet<string> recursionDetector = new HashSet<string>();
            HashSet<string> duplicatesDetector = new HashSet<string>();
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // Paths begin with the type name and the type's serialize-as name. With TheTypeName
            // Order, SerializeAs "ord" and a property Customer, the entry is "order.customer" ->
            // "ord.Customer".
            GetSerializeAsNameEntries(TheType, TheType.TheTypeName + ".", TheType.SerializeAs + ".", text, recursionDetector, duplicatesDetector);

            // Always add a trailing entry just in case we were called on a lower level serializer
            text.Append(string.Format(CSharpGetSerializeAsEntryLiteral, TheType.TheTypeName.ToLower(), TheType.SerializeAs));

            return string.Format(CSharpGetSerializeAsNameLiteral, text);
        }

        protected void GetSerializeAsNameEntries(TypeContextType forType, string path, string asPath, System.Text.StringBuilder text,
            HashSet<string> recursionDetector, HashSet<string> duplicatesDetector)
        {
            foreach (PropertyInfo p in forType.TheType.GetProperties())
            {
                if (!IncludeThisProperty(p)) continue;

                // Properties with no setter at all, private setters included, are left out of the
                // map.
                if (p.GetSetMethod(true) == null) continue;

                CIP4PropertyAttribute attribute = CIP4PropertyAttribute.GetAttribute(p);

                string serializeAs = (attribute != null && !string.IsNullOrEmpty(attribute.SerializeAs)) ? attribute.SerializeAs : p.Name;

                // Keys are lowercased so the generated lookup, which lowercases its input, matches
                // any casing. The values keep their case.
                text.Append(string.Format(CSharpGetSerializeAsEntryLiteral, (path + p.Name).ToLower(), asPath + serializeAs));
                if (duplicatesDetector.Contains(asPath + serializeAs))
                    throw new ArgumentException(string.Format("SerializeAs names must be unique - see: {0}", asPath + serializeAs));
                duplicatesDetector.Add(asPath + serializeAs);
 
                Type actualType = GetActualType(p.PropertyType);
                CIP4ItemAttribute itemAttr = CIP4ItemAttribute.GetAttribute(actualType);

                // Nested item types and SerializeTarget properties are expanded. The path repeats
                // the property name and the type name, as in "order.customer.customer.name".
                if (itemAttr != null || (attribute != null && attribute.SerializeTarget))
                {
                   TypeContextType typectx = new TypeContextType(p.PropertyType);

                    // Stops a type from being expanded inside itself. Because the entry is removed
                    // after the call, a type reached by two sibling properties is expanded under
                    // both.
                    if (recursionDetector.Contains(typectx.TheTypeFullName))
                        continue;

                    recursionDetector.Add(typectx.TheTypeFullName);
                    GetSerializeAsNameEntries(typectx, path + p.Name + "." + actualType.Name + ".",
                        asPath + serializeAs + "." + typectx.SerializeAs + ".", text, recursionDetector, duplicatesDetector);
                    recursionDetector.Remove(typectx.TheTypeFullName);
                }
            }
        }
        #endregion
    }
}
