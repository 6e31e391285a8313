/*
 * Wraps the serializer class generated for one item type and forwards every ISerializerType call
 * to its public static methods, which are looked up by name and argument count. The constructor
 * finds the class in GetSerializerType. It first checks a process-wide cache keyed by kind and
 * type. It then tries a stored assembly no older than the type's assembly and this one. Failing
 * both, it generates C# with the XML or JSON builder, compiles it with Roslyn against a walked set
 * of references and stores the image. A stack of loggers lets callers lay a temporary logger over
 * the constructor's one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using GALVELIA.Common;
using GALVELIA.Item;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using MongoDB.Bson;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// The XML or JSON serializer of one item type. It hands every call to the statics of the
    /// generated GALVELIA.Serializer.&lt;Type&gt;_Serializer class, which it loads from
    /// &lt;SerializerLocation&gt;/&lt;Type full name&gt;.XmlSerializer.dll (or .JsonSerializer.dll) when that
    /// is not older than the type's assembly, or else generates with the builders, compiles and
    /// stores there. Each class is loaded once per process and kind; XML and JSON serializers share
    /// class names, so each kind has its own assembly.
    /// </summary>
    public class WrapperSerializerType : ISerializerType
    {
        /// <summary>
        /// {0} takes extra using directives (MongoDB.Bson for JSON, nothing for XML) and {1} the
        /// base type followed by all generated classes; the namespace braces are doubled because
        /// the text goes through string.Format.
        /// </summary>
        private const string SourceLiteral = @"using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;
{0}
namespace GALVELIA.Serializer
{{
{1}
}}
";

        /// <summary>
        /// Keys are "Xml:" or "Json:" plus the assembly-qualified type name; entries are only
        /// added, so a loaded class is reused for every later wrapper of that kind and type.
        /// </summary>
        private static readonly Dictionary<string, Type> Serializers = new Dictionary<string, Type>();

        private readonly bool _json;
        /// <summary>
        /// The bottom entry is the constructor's logger; Logger reads the top, so a pushed logger
        /// takes over until it is popped.
        /// </summary>
        private readonly Stack<LoggerDelegate> _loggers = new Stack<LoggerDelegate>();
        /// <summary>
        /// Keys are "name/count", and a missing method is stored as null, so probes for optional
        /// methods reach reflection only once per instance.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// JSon (alias Json, Bson) gives the JSON serializer, any other kind the XML one.
        /// </summary>
        public WrapperSerializerType(SerializerKindEnum serializerKind, Type targetType, string serializerLocation, CIP4ItemAttribute itemAttribute, LoggerDelegate logger)
        {
            _json = serializerKind == SerializerKindEnum.JSon;
            TargetType = targetType;
            SerializerLocation = serializerLocation;
            ItemAttribute = itemAttribute;
            _loggers.Push(logger);
            // Shared by the calls below: generated methods fill it with the stream properties of
            // the item they handle.
            StreamSeeds = new Dictionary<string, KeyValuePair<PropertyInfo, object>>();
            // Must come last: it reads TargetType, SerializerLocation and Logger, which the lines
            // above set.
            SerializerType = GetSerializerType();
        }

        public Type TargetType { get; private set; }

        public string SerializerLocation { get; private set; }

        public CIP4ItemAttribute ItemAttribute { get; private set; }

        public Type SerializerType { get; private set; }

        public Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds { get; set; }

        /// <summary>
        /// Whether providers check the item's version number when saving it.
        /// </summary>
        public bool CheckVersion { get; set; }

        public LoggerDelegate Logger
        {
            get { return _loggers.Peek(); }
        }

        /// <summary>
        /// Replaces the top entry, which is the constructor's logger only when no pushed logger is
        /// still on the stack.
        /// </summary>
        public void SetLogger(LoggerDelegate logger)
        {
            _loggers.Pop();
            _loggers.Push(logger);
        }

        public void PushLogger(LoggerDelegate logger)
        {
            _loggers.Push(logger);
        }

        /// <summary>
        /// The logger given at construction (or by SetLogger) is never popped.
        /// </summary>
        public void PopLogger()
        {
            // Keeping one entry means Peek in Logger never meets an empty stack.
            if (_loggers.Count > 1)
                _loggers.Pop();
        }

        /// <summary>
        /// The properties by name, so the generated serializers write them in the same order
        /// whatever order reflection gives; a property hidden by one of the same name is left out.
        /// </summary>
        public static SortedDictionary<string, PropertyInfo> SortedProperties(PropertyInfo[] properties)
        {
            // Ordinal comparison keeps the order independent of culture, so "Zeta" sorts before
            // "alpha"; when two properties share a name, the one earlier in the array is kept.
            SortedDictionary<string, PropertyInfo> sorted = new SortedDictionary<string, PropertyInfo>(StringComparer.Ordinal);
            foreach (PropertyInfo property in properties)
                if (!sorted.ContainsKey(property.Name))
                    sorted.Add(property.Name, property);
            return sorted;
        }

        #region ISerializerType
        public object GetDataForObject(object forObject)
        {
            // Cleared first so the seeds reflect only this item; the wrapper passes itself as the
            // last argument.
            StreamSeeds.Clear();
            return Call("SerializeItem", forObject, StreamSeeds, this);
        }

        public object GetDataForValue(object forObject)
        {
            // StreamSeeds is not cleared here, so JSON values add their seeds to those of the last
            // item call.
            return _json ? Call("SerializeValue", forObject, StreamSeeds, null, this) : Call("SerializeToXElement", forObject, this);
        }

        /// <summary>
        /// XML data may be an XElement (an Item or the object's own element), an XDocument or text;
        /// JSON data a BsonDocument or text. The current state is stamped DateTime.Now.
        /// StreamSeeds then hold the stream properties of this item only, as after GetDataForObject.
        /// </summary>
        public object GetObjectForData(object data)
        {
            StreamSeeds.Clear();
            // GetXmlData turns the accepted XML forms into the form DeSerialize takes; JSON data
            // goes through as given.
            object itemData = _json ? data : SerializerBaseType.GetXmlData(data);
            // The oldest serializers (MiniSessionDemo.Person.XmlSerializer) take no version timestamp.
            return Method("DeSerialize", 5) == null ? Call("DeSerialize", itemData, StreamSeeds, null) : Call("DeSerialize", DateTime.Now, itemData, StreamSeeds, null, null);
        }

        /// <summary>
        /// Null for a type with no external ID.
        /// </summary>
        public ExternalIDType GetExternalID(object forObject)
        {
            // The generated class only has GetExternalIDForObject when the type has an external
            // ID, and the missing lookup is cached by Method.
            return Method("GetExternalIDForObject", 1) == null ? null : (ExternalIDType)Call("GetExternalIDForObject", forObject);
        }

        public object GetValueForSimpleValue(object valueObject, string typeName, OtherConverterDelegate otherConverter)
        {
            // An unknown type name with a converter is handed to the converter as invariant text.
            // Otherwise ValueFromObject receives the type, which may be null.
            Type type = SerializerBaseType.GetTypeForName(typeName);
            if (type == null && otherConverter != null)
                return otherConverter(Convert.ToString(valueObject, CultureInfo.InvariantCulture));
            return SerializerBaseType.ValueFromObject(type, valueObject);
        }

        /// <summary>
        /// path is a dotted property path such as "Address.City", or "ExternalID".
        /// </summary>
        public object GetValueForPath(object item, string path)
        {
            // "Address.City" becomes ["Address", "City"], with 0 as the index of the first segment
            // to read.
            return Call("GetValueForPath", path.Split('.'), 0, item);
        }

        public string GetSerializeAsName(string fullName)
        {
            // Without a GetSerializeAsName in the generated class, the name is returned unchanged.
            return Method("GetSerializeAsName", 1) == null ? fullName : (string)Call("GetSerializeAsName", fullName);
        }

        public IEnumerable<KeyValuePair<string, int>> GetKeys()
        {
            // Required: Call logs and throws MissingMethodException if the generated class lacks
            // it.
            return (IEnumerable<KeyValuePair<string, int>>)Call("GetKeys");
        }

        /// <summary>
        /// -1 when the type has no CIP4ItemVersion property.
        /// </summary>
        public long GetVersionNumber(object item)
        {
            return Method("GetVersionNumber", 1) == null ? -1 : (long)Call("GetVersionNumber", item);
        }

        public void IncrementVersionNumber(object item)
        {
            // Does nothing for a type without a version property.
            if (Method("IncrementVersionNumber", 1) != null)
                Call("IncrementVersionNumber", item);
        }

        public string GetVersionPropertyPath()
        {
            return Method("GetVersionPropertyPath", 0) == null ? null : (string)Call("GetVersionPropertyPath");
        }

        public object GetItemVersion(long versionTimestamp, object previousVersion, Dictionary<string, object> values)
        {
            // Required, like GetKeys.
            return Call("GetItemVersion", versionTimestamp, previousVersion, values);
        }
        #endregion ISerializerType

        private MethodInfo Method(string name, int parameterCount)
        {
            // The count keeps overloads apart, so "DeSerialize/5" and "DeSerialize/3" are cached
            // separately; with the same name and count, the first match GetMethods gives wins.
            string key = name + "/" + parameterCount;
            // The lock guards the dictionary when one instance is called from several threads at
            // once.
            lock (_methods)
            {
                if (!_methods.ContainsKey(key))
                    _methods.Add(key, SerializerType.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount));
                return _methods[key];
            }
        }

        private object Call(string name, params object[] args)
        {
            // The method is chosen by args.Length, so a null argument still counts toward the
            // arity.
            MethodInfo method = Method(name, args.Length);
            if (method == null)
            {
                Globals.LoggerWrapper(MajorEnum.Error, name == "DeSerialize" ? MinorEnum.CannotFindDeSerializerFunction : MinorEnum.CannotFindSerializerFunction,
                    "{0} has no {1} taking {2} parameters", new object[] { SerializerType.FullName, name, args.Length }, Logger);
                throw new MissingMethodException(SerializerType.FullName, name);
            }
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the generated method's own exception with its stack trace, instead of
                // the reflection wrapper; the throw below is never reached and only satisfies the
                // compiler's flow analysis.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        #region finding and building the serializer
        private Type GetSerializerType()
        {
            string kind = _json ? "Json" : "Xml";
            string className = "GALVELIA.Serializer." + new TypeContextType(TargetType).TypeSerializerName;
            // The kind is part of the key because XML and JSON serializers use the same class
            // names.
            string key = kind + ":" + TargetType.AssemblyQualifiedName;
            // Holding the lock across loading and building means two wrappers of one type never
            // build it twice, at the cost of building one type at a time.
            lock (Serializers)
            {
                Type serializer;
                if (!Serializers.TryGetValue(key, out serializer))
                {
                    // With no location, file is null, so nothing is read or stored; for kind
                    // "Json" and MiniSessionDemo.Person the file is
                    // MiniSessionDemo.Person.JsonSerializer.dll.
                    string file = string.IsNullOrEmpty(SerializerLocation) ? null : Path.Combine(SerializerLocation, TargetType.FullName + "." + kind + "Serializer.dll");
                    // A build happens when the stored file is missing, stale, unloadable or lacks
                    // the class.
                    serializer = Load(ReadyImage(file), className) ?? Load(BuildImage(kind, file), className);
                    if (serializer == null)
                    {
                        Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.CannotFndSerializerType, "The serializer built for {0} has no {1}", new object[] { TargetType.FullName, className }, Logger);
                        throw new TypeLoadException(className);
                    }
                    // Only found classes are cached; a failure throws, so the next construction
                    // tries again.
                    Serializers.Add(key, serializer);
                }
                return serializer;
            }
        }

        private Type Load(byte[] image, string className)
        {
            if (image == null)
                return null;
            try
            {
                // Each byte-array load brings in a fresh assembly, which is why the cache above
                // matters.
                return Assembly.Load(image).GetType(className);
            }
            catch (BadImageFormatException ex)
            {
                Globals.LoggerWrapper(MajorEnum.Warning, MinorEnum.CannotLoadSerializerAssembly, "Cannot load the serializer assembly for {0}: {1}", new object[] { TargetType.FullName, ex.Message }, Logger);
                return null;
            }
        }

        private byte[] ReadyImage(string file)
        {
            // The file is stale when older than either the target type's assembly or this
            // assembly, so changing either forces a rebuild.
            if (file == null || !File.Exists(file) || File.GetLastWriteTimeUtc(file) < WriteTime(TargetType.Assembly) || File.GetLastWriteTimeUtc(file) < WriteTime(typeof(WrapperSerializerType).Assembly))
            {
                Globals.LoggerWrapper(MajorEnum.Noise, MinorEnum.CannotFndSerializerAssembly, "No ready serializer assembly {0}", new object[] { file }, Logger);
                return null;
            }
            Globals.LoggerWrapper(MajorEnum.Trace, MinorEnum.LoadingSerializer, "Loading the serializer assembly {0}", new object[] { file }, Logger);
            return File.ReadAllBytes(file);
        }

        private static DateTime WriteTime(Assembly assembly)
        {
            // An in-memory assembly has no Location; MaxValue makes every stored file count as
            // older, so such types are always rebuilt.
            return string.IsNullOrEmpty(assembly.Location) ? DateTime.MaxValue : File.GetLastWriteTimeUtc(assembly.Location);
        }

        /// <summary>
        /// Generates the serializers of the type and of every type it reaches, compiles them and
        /// stores the assembly in file when it can.
        /// </summary>
        private byte[] BuildImage(string kind, string file)
        {
            Globals.LoggerWrapper(MajorEnum.Information, MinorEnum.SpontaneousSerializer, "Building the {0} serializer for {1}", new object[] { kind, TargetType.FullName }, Logger);
            TypeContextType context = new TypeContextType(TargetType);
            string code;
            if (_json)
            {
                // The builders keep these as static fields, so they are cleared before generating;
                // otherwise they could still hold values from an earlier build in the process.
                JsonSerializerBuilderType.FirstNamespaceName = JsonSerializerBuilderType.DeSerializerBaseTypeBody = JsonSerializerBuilderType.SerializerBaseTypeBody = null;
                string serializers = new JsonSerializerBuilderType(context, Logger).GetSerializer(new Dictionary<string, TypeContextType>());
                // The base type text is asked for only after GetSerializer has run on the line
                // above.
                code = string.Format(SourceLiteral, "using MongoDB.Bson;", JsonSerializerBuilderType.GetSerializerBaseType() + serializers);
            }
            else
            {
                XmlSerializerBuilderType.FirstNamespaceName = XmlSerializerBuilderType.DeSerializerBaseTypeBody = XmlSerializerBuilderType.SerializerBaseTypeBody = null;
                string serializers = new XmlSerializerBuilderType(context).GetSerializer(new Dictionary<string, TypeContextType>());
                code = string.Format(SourceLiteral, string.Empty, XmlSerializerBuilderType.GetSerializerBaseType() + serializers);
            }

            // The assembly is named like the stored file without its .dll extension.
            CSharpCompilation compilation = CSharpCompilation.Create(TargetType.FullName + "." + kind + "Serializer",
                new[] { CSharpSyntaxTree.ParseText(code) }, References(), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (MemoryStream image = new MemoryStream())
            {
                EmitResult result = compilation.Emit(image);
                if (!result.Success)
                {
                    // At most 20 errors are reported, both in the log and in the exception.
                    string errors = string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Take(20));
                    Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.SpontaneousSerializer, "The {0} serializer for {1} does not compile:{2}{3}", new object[] { kind, TargetType.FullName, Environment.NewLine, errors }, Logger);
                    throw new InvalidOperationException(string.Format("The {0} serializer for {1} does not compile:{2}{3}", kind, TargetType.FullName, Environment.NewLine, errors));
                }
                // A failed store is only a warning; the image is still returned and used in
                // memory.
                if (file != null)
                {
                    try
                    {
                        File.WriteAllBytes(file, image.ToArray());
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        Globals.LoggerWrapper(MajorEnum.Warning, MinorEnum.SpontaneousSerializer, "Cannot store the serializer assembly {0}: {1}", new object[] { file, ex.Message }, Logger);
                    }
                }
                return image.ToArray();
            }
        }

        /// <summary>
        /// The platform's assemblies (on .NET Core its trusted platform assemblies), this assembly,
        /// MongoDB.Bson, the target type's assembly and everything they reference.
        /// </summary>
        private IEnumerable<MetadataReference> References()
        {
            // On .NET Framework the data is absent, so the list starts empty and references come
            // from the walk alone.
            List<string> paths = ((AppDomain.CurrentDomain.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string) ?? string.Empty)
                .Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Seeding with the platform names keeps the walk from loading those assemblies again.
            HashSet<string> names = new HashSet<string>(paths.Select(Path.GetFileNameWithoutExtension), StringComparer.OrdinalIgnoreCase);
            Assembly[] roots = { typeof(object).Assembly, typeof(WrapperSerializerType).Assembly, typeof(BsonDocument).Assembly, TargetType.Assembly };
            Queue<Assembly> pending = new Queue<Assembly>(roots);
            paths.AddRange(roots.Select(a => a.Location));
            names.UnionWith(roots.Select(a => a.GetName().Name));
            // Breadth-first: names.Add fails for a name already seen, so each assembly is visited
            // once. An assembly that fails to load with an IOException is skipped along with its
            // references.
            while (pending.Count > 0)
                foreach (AssemblyName name in pending.Dequeue().GetReferencedAssemblies())
                    if (names.Add(name.Name))
                        try
                        {
                            Assembly referenced = Assembly.Load(name);
                            paths.Add(referenced.Location);
                            pending.Enqueue(referenced);
                        }
                        catch (IOException)
                        {
                        }
            // Empty locations are dropped, and for a file name found twice (such as a root that is
            // also a platform assembly) the first path, the platform one, is used.
            return paths.Where(p => !string.IsNullOrEmpty(p)).GroupBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase)
                .Select(g => MetadataReference.CreateFromFile(g.First()));
        }
        #endregion finding and building the serializer
    }
}
