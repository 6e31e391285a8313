/*
 * Generates an XML Schema text for a .NET type by filling named templates from an "XsdTemplates"
 * set and writing them into one shared writer. GetXsd is the entry point: it writes the schema
 * header once, the root type's start element and the root as a compound type, then a trailer that
 * publishes every type reached along the way. Each property of a compound type queues its own
 * type, plus every type derived from it in that type's assembly, into a to-do map. A done map
 * keeps any type from being written twice. The queue is drained in rounds until publishing finds
 * no new types, and then the closing template is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using GALVELIA.Common;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// One instance holds the state of one schema build; the header flag and the done and to-do
    /// maps are never reset, so repeated calls on the same instance append to the same output.
    /// </summary>
    public class XsdBuilderType : SerializerBuilderBaseType
    {
        #region private Type and constants section

        private readonly TypeContextType _type;
        /// <summary>
        /// Supplies templates by key through its indexer and owns the writer that every publish
        /// step appends to; Xsd returns the writer's whole contents.
        /// </summary>
        private readonly GeneratorTemplateType _context;
        /// <summary>
        /// Set by PublishHeader so the schema header is written at most once per instance.
        /// </summary>
        private bool _writtenHeader;

        // Xsd conts
        public string Xsd { get { return _context.Writer.ToString(); } }

        // List of things already done, don't do them again...
        private readonly Dictionary<string, TypeContextType> _doneThese = new Dictionary<string, TypeContextType>();

        // List of things to do separately
        private readonly Dictionary<string, TypeContextType> _doThese = new Dictionary<string, TypeContextType>();

        // These are never added to the list of things to do
        private readonly HashSet<string> _dontDoThese = new HashSet<string>
        {
            typeof (System.IO.Stream).ToString()
        };

        #endregion

        #region Constructor and destructor section

        /// <summary>
        /// Only stores the type and loads the template set; nothing is written until GetXsd runs.
        /// </summary>
        public XsdBuilderType(TypeContextType aType)
        {
            _type = aType;
            _context = new GeneratorTemplateType("XsdTemplates");
        }

        #endregion

        /// <summary>
        /// Returns string.Empty without writing when the caller's map already holds the type's full
        /// name or the type name ends in "&lt;&gt;"; the map is only read here, never updated.
        /// Otherwise the directory of the type's assembly is registered with Globals while the
        /// schema is built, and the finally block removes it again, also after the early return or
        /// an exception.
        /// </summary>
        public string GetXsd(Dictionary<string, TypeContextType> alreadyDone)
        {
            try
            {
                if (alreadyDone.ContainsKey(_type.TheTypeFullName) || _type.TheTypeName.EndsWith("<>"))
                    return string.Empty;

                Globals.AddAssemblyPath(Path.GetDirectoryName(_type.TheType.Assembly.Location), Globals.DefaultLogger);
                return XsdHeader();
            }
            finally
            {
                Globals.RemoveAssemblyPath(Path.GetDirectoryName(_type.TheType.Assembly.Location));
            }
        }

        #region Xsd Impression Methods

        private string XsdHeader()
        {
            // The header goes first; if this instance has already published the root type, the
            // accumulated text is returned as is, with no second start element or trailer.
            PublishHeader(_type.TheTypeFullName);

            if (_doneThese.ContainsKey(_type.TheTypeFullName))
                return Xsd;

            // The template's <typeString> and <typeName> placeholders both receive the short type
            // name; only <qualifiedTypeName> gets the full name.
            _context.Writer.WriteLine(
                _context["TypeXsdStart"].Replace("<typeString>", _type.TheTypeName).Replace("<typeName>", _type.TheTypeName).Replace(
                    "<qualifiedTypeName>", _type.TheTypeFullName));
            // PublishCompound must come before PublishTrailer, because it queues the property
            // types that the trailer then publishes before writing the closing template.
            PublishCompound(_type);
            PublishTrailer();

            return Xsd;
        }

        private void PublishHeader(string path)
        {
            if (_writtenHeader) return;

            // The <date> placeholder gets the local date and time at the moment of writing, so two
            // builds of the same type differ in that text.
            _context.Writer.WriteLine(
                _context["ItemXsdStart"].Replace("<schemaName>", path).Replace(
                    "<date>", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()).Replace(
                        "<companyName>", "GALVELIA.org").Replace("<namespace>", Globals.cioNS));
            _writtenHeader = true;
        }

        public void PublishTrailer()
        {
            // nothing more to publish, do the remaining types
            DoUsedTypes();
            // The closing template is written only after DoUsedTypes has emptied the queue, so
            // every queued type ends up inside the schema.
            _context.Writer.WriteLine(_context["XsdEnd"]);
        }

        #endregion

        #region Xsd For Complex (Compound) Types

        /// <summary>
        /// Adds the type to the done map before writing, so when the same type comes off the queue
        /// again in a later round it is skipped. Two blocks are written: one naming the outer
        /// element and listing the type with all its derived types, then one with an element for
        /// each included property.
        /// </summary>
        public void PublishCompound(TypeContextType type)
        {
            if (_doneThese.ContainsKey(type.TheTypeFullName))
                return;

            _doneThese.Add(type.TheTypeFullName, type);
            _context.Writer.WriteLine(
                _context["XsdForCompound"].Replace(
                    "<outerElement>", XsdForOuterElement(type)).Replace(
                    "<className>", type.TheTypeFullName).Replace(
                        "<classProperties>", XsdForTypeProperties(type)));

            _context.Writer.WriteLine(
                _context["XsdForCompoundProperties"].Replace(
                    "<className>", type.TheTypeFullName).Replace(
                        "<classProperties>", XsdForProperties(type)).Replace("<facets>", ""));
        }

        /// <summary>
        /// Properties are taken in the order given by SortedProperties and filtered by
        /// IncludeThisProperty; each XsdForProperty call also queues the property's type, which is
        /// how the queue grows.
        /// </summary>
        private string XsdForProperties(TypeContextType type)
        {
            TextWriter writer = new StringWriter();

            foreach (PropertyInfo prop in WrapperSerializerType.SortedProperties(type.TheType.GetProperties()).Values)
                if (IncludeThisProperty(prop))
                    XsdForProperty(prop, writer);

            return writer.ToString();
        }

        /// <summary>
        /// Adds the type and, recursively, each type derived from it. The ContainsKey check both
        /// prevents duplicates and ends the recursion, since Subtypes already returns indirect
        /// descendants that would otherwise be visited again. A name in _dontDoThese is left out
        /// together with its whole subtree. The done map is not consulted, so published types can
        /// be queued again; the publish methods skip them.
        /// </summary>
        private void AddTypeTree(TypeContextType type, Dictionary<string, TypeContextType> doThese)
        {
            if (doThese.ContainsKey(type.TheTypeFullName) || _dontDoThese.Contains(type.TheTypeFullName)) return;

            doThese.Add(type.TheTypeFullName, type);

            foreach (var subType in Subtypes(type.TheType))
                AddTypeTree(new TypeContextType(subType), doThese);
        }

        /// <summary>
        /// Evaluated lazily; for an interface it yields every implementing type in the interface's
        /// assembly, and Assembly.GetTypes can throw ReflectionTypeLoadException when some types
        /// there fail to load.
        /// </summary>
        private static IEnumerable<Type> Subtypes(Type aType)
        {
            //
            // get all types in the "defining assembly", the same assembly where the base type is declared.
            // (nothing at all to do with our current, presently executing, assembly...)
            // then select the types for which aType is assignable 
            // e.g. all of the derived classes for your inheritance tree from Type aType

            foreach (var derived in from ct in aType.Assembly.GetTypes()
                                    where aType.IsAssignableFrom(ct) && ct != aType
                                    select ct)
                yield return derived;
        }

        #endregion

        #region XSD Simple Types

        /// <summary>
        /// Uses the same ValueType test that DoUsedTypes uses to choose between PublishSimple and
        /// PublishCompound, so the property element and the published type definition agree.
        /// </summary>
        private static bool IsSimpleType(PropertyInfo prop)
        {
            return ValueType(prop.PropertyType);
        }

        private void XsdForProperty(PropertyInfo prop, TextWriter writer)
        {
            // Queued before the template is chosen, so simple and compound property types alike
            // get their own definitions later in DoUsedTypes.
            if (!_doThese.ContainsKey(new TypeContextType(prop.PropertyType).TheTypeFullName))
                AddTypeTree(new TypeContextType(prop.PropertyType), _doThese);

            if (IsSimpleType(prop))
            {
                // GetInterface matches the simple name "IList", so arrays and List<T> count as
                // lists through the non-generic interface, while a type implementing only IList<T>
                // (named IList`1) does not.
                if (prop.PropertyType.GetInterface("IList") != null && prop.PropertyType.IsEnum)
                    writer.WriteLine(
                        _context["XsdSimpleMVEnumProperty"].Replace("<propertyName>", prop.Name).Replace(
                            "<maxOccurs>", "unbounded").Replace(
                                "<instanceName>", new TypeContextType(prop.PropertyType).TheTypeName).Replace(
                                    "<typeName>", new TypeContextType(prop.PropertyType).TheTypeFullName));

                else if (prop.PropertyType.GetInterface("IList") != null)
                    writer.WriteLine(
                        _context["XsdSimpleMVProperty"].Replace("<propertyName>", prop.Name).Replace(
                            "<maxOccurs>", "unbounded").Replace(
                                "<instanceName>", new TypeContextType(prop.PropertyType).TheTypeName).Replace(
                                    "<typeName>", new TypeContextType(prop.PropertyType).TheTypeFullName));
                else
                    writer.WriteLine(
                        _context["XsdSimpleSVProperty"].Replace("<propertyName>", prop.Name).Replace(
                            "<typeName>", XsdSuitableType(prop.PropertyType).FullName).Replace("<minOccurs>", "0"));
            }
            else
            {
                // A compound list does not refer to one element type; it embeds the listing from
                // XsdForTypeProperties, that is the property type and each of its derived types,
                // under <classproperties>. Single values always get minOccurs 0, making the
                // element optional.
                if (prop.PropertyType.GetInterface("IList") != null)
                    writer.WriteLine(_context["XsdCompoundMVProperty"].Replace("<propertyName>", prop.Name).Replace(
                        "<maxOccurs>", "unbounded").Replace(
                            "<classproperties>", XsdForTypeProperties(new TypeContextType(prop.PropertyType))));
                else
                    writer.WriteLine(
                        _context["XsdCompoundSVProperty"].Replace("<propertyName>", prop.Name).Replace(
                            "<typeName>", XsdSuitableType(prop.PropertyType).FullName).Replace("<minOccurs>", "0"));
            }
        }

        /// <summary>
        /// A property declared as Stream is written with the string type's full name; types derived
        /// from Stream fail this equality test and pass through unchanged.
        /// </summary>
        private static Type XsdSuitableType(Type aType)
        {
            // Streams are expressed as strings
            if (aType == typeof(Stream))
                return typeof(string);
            return aType;
        }

        /// <summary>
        /// Builds one XsdTypeProperty entry for the type itself followed by one per derived type,
        /// so a base class with two subclasses yields three entries, concatenated without
        /// separators.
        /// </summary>
        private string XsdForTypeProperties(TypeContextType type)
        {
            var classProperties = _context["XsdTypeProperty"].Replace("<propertyName>", type.TheType.Name).Replace(
                "<typeName>", type.TheTypeFullName);

            foreach (Type subType in Subtypes(type.TheType))
                classProperties += _context["XsdTypeProperty"].Replace("<propertyName>", subType.Name).Replace(
                    "<typeName>", new TypeContextType(subType).TheTypeFullName);

            return classProperties;
        }

        private string XsdForOuterElement(TypeContextType type)
        {
            var outerElement = _context["XsdForOuterElement"].Replace("<propertyName>", type.TheType.Name).Replace(
                "<typeName>", type.TheTypeFullName);
            return outerElement;
        }

        /// <summary>
        /// Same done-map guard as PublishCompound, applied to types that ValueType accepts.
        /// </summary>
        private void PublishSimple(TypeContextType type)
        {
            if (_doneThese.ContainsKey(type.TheTypeFullName))
                return;

            _doneThese.Add(type.TheTypeFullName, type);
            XsdForSimple(type);
        }

        /// <summary>
        /// Enums become an enumeration on xs:string, Guid uses its own template, and any other
        /// value type is mapped through XsdUnderlyingTypeName, which throws for types it does not
        /// list.
        /// </summary>
        public void XsdForSimple(TypeContextType type)
        {
            if (type.TheType.IsEnum)
            {
                _context.Writer.WriteLine(
                    _context["XsdEnumType"].Replace("<enumName>", type.TheTypeFullName).Replace(
                        "<instanceName>", type.TheType.Name).Replace(
                            "<baseType>", "xs:string").Replace("<enums>", EnumList(type)).Replace("<facets>", ""));
            }
            else if (type.TheType == typeof(Guid))
            {
                _context.Writer.WriteLine(
                    _context["xsdSimpleGuidProperty"].Replace("<typeName>", type.TheTypeFullName).Replace(
                        "<instanceName>", type.TheType.Name).Replace("<facets>", ""));
            }
            else 
            {
                _context.Writer.WriteLine(
                    _context["XsdSimpleType"].Replace("<typeName>", type.TheTypeFullName).Replace(
                       "<instanceName>", type.TheTypeName).Replace(
                           "<underlyingTypeName>", XsdUnderlyingTypeName(type)).Replace("<facets>", ""));
            }
        }

        private string EnumList(TypeContextType type)
        {
            var enumWriter = new StringWriter();

            // Enum members are the public literal fields; the instance field holding the value is
            // not literal and is skipped. GetValue ignores its argument for these static fields
            // and returns the member as an enum value, so <value> receives its name and <id> its
            // underlying number: for a member Red = 1, value is "Red" and id is "1".
            foreach (var fieldInfo in type.TheType.GetFields())
                if (fieldInfo.IsLiteral)
                    enumWriter.WriteLine(_context["XsdEnumValueId"].Replace("<value>", fieldInfo.GetValue(new object()).ToString()).Replace("<id>", fieldInfo.GetRawConstantValue().ToString()).Replace("<documentation>", ""));

            return enumWriter.ToString();
        }

        public string XsdUnderlyingTypeName(TypeContextType type)
        {
            // Only forwards to XsdTypeForPrimitiveType.
            return XsdTypeForPrimitiveType(type);
        }

        // do properties here: simple types should all be primitives
        public string XsdTypeForPrimitiveType(TypeContextType type)
        {
            // The types int, long, uint and ulong all map to xs:long, and float and double both
            // map to xs:double; any type not listed, such as short or byte, ends in the
            // InvalidOperationException below.
            if (type.TheType == typeof(bool))
                return "xs:boolean";
            if (type.TheType == typeof(DateTime))
                return "xs:dateTime";
            if (type.TheType == typeof(decimal))
                return "xs:decimal";
            if (type.TheType == typeof(float) || type.TheType == typeof(double))
                return "xs:double";
            if (type.TheType == typeof(int) || type.TheType == typeof(long) || type.TheType == typeof(uint) || type.TheType == typeof(ulong))
                return "xs:long";
            if (type.TheType == typeof(Guid))
                return "xs:string";
            if (type.TheType == typeof(string))
                return "xs:string";
            throw new InvalidOperationException(string.Format("{0} is not a recognized type", type));
        }
        #endregion

        /// <summary>
        /// Each round copies the queued values and clears the map before publishing, because
        /// publishing a compound adds its property types to _doThese, and a Dictionary cannot be
        /// changed while it is being enumerated. The loop ends once a round queues nothing; types
        /// already in the done map are skipped without queuing more, so repeats cannot keep it
        /// going.
        /// </summary>
        private void DoUsedTypes()
        {
            // do sub-properties and cousins, until there are no more to do                 
            do
            {
                var tmpdoThese = new List<TypeContextType>();
                tmpdoThese.AddRange(_doThese.Values);
                _doThese.Clear();

                foreach (var item in tmpdoThese)
                {
                    // For a root with an enum property of type Color and a class property of type
                    // Address, round one publishes Color as simple and Address as compound, and
                    // Address's property types are queued for round two.
                    if (ValueType(item.TheType))
                        PublishSimple(item);
                    else
                        PublishCompound(item);
                }
            }
            while (_doThese.Count > 0);
        }
    }
}
