using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace GALVELIA.Common
{
    /// <summary>
    /// Settings shared by the whole framework: the XML namespaces, the default logger and the
    /// folders searched for provider and serializer assemblies.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Namespace of serialized objects.
        /// </summary>
        public static string cioNS = "urn:GALVELIA:object";
        /// <summary>
        /// Namespace of the Item element that wraps a serialized object.
        /// </summary>
        public static string ciiNS = "urn:GALVELIA:item";
        /// <summary>
        /// Namespace of the XmlFile provider's control elements.
        /// </summary>
        public static string cicNS = "urn:GALVELIA:control";
        /// <summary>
        /// Namespace of the rules engine's XML form.
        /// </summary>
        public static string cirNS = "urn:GALVELIA:rules";

        public static XmlDateTimeSerializationMode DateTimeSerializationMode = XmlDateTimeSerializationMode.RoundtripKind;

        /// <summary>
        /// Used wherever no logger is given: errors and warnings go to standard error.
        /// </summary>
        public static LoggerDelegate DefaultLogger { get; set; } = delegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
        {
            if (status <= MajorEnum.Warning)
                Console.Error.WriteLine("{0} {1}: {2}", status, minorStatus, paras == null || paras.Length == 0 ? message : string.Format(message, paras));
            return LoggerResponseEnum.keepGoing;
        };

        /// <summary>
        /// Logs through the given logger, or the default one; true means carry on.
        /// </summary>
        public static bool LoggerWrapper(MajorEnum status, MinorEnum minorStatus, string message, object[] paras, LoggerDelegate logger)
        {
            return (logger ?? DefaultLogger)(status, minorStatus, message, paras) == LoggerResponseEnum.keepGoing;
        }

        /// <summary>
        /// The XML file that holds the saved connections, in the user's application data.
        /// </summary>
        public static string ConnectionsFileLocation
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GALVELIA", "CIPlConnections.xml"); }
        }

        /// <summary>
        /// Where installed programs live: the GALVELIA_PROGRAM_FILES setting, else the system's.
        /// </summary>
        public static string ProgramFilesDirectory
        {
            get { return Environment.GetEnvironmentVariable("GALVELIA_PROGRAM_FILES") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }

        /// <summary>
        /// The folder GALVELIA's own assemblies are in.
        /// </summary>
        public static string CIP4Bin
        {
            get { return Path.GetDirectoryName(typeof(Globals).Assembly.Location); }
        }

        private static readonly List<string> AssemblyPaths = new List<string>();

        static Globals()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => AssemblyResolve(new AssemblyName(args.Name).Name);
        }

        /// <summary>
        /// Adds a folder to those searched for assemblies; each call is undone by one RemoveAssemblyPath.
        /// </summary>
        public static void AddAssemblyPath(string directory, LoggerDelegate logger)
        {
            if (!Directory.Exists(directory))
            {
                LoggerWrapper(MajorEnum.Warning, MinorEnum.AssemblyPathDoesNotExist, "The assembly path {0} does not exist", new object[] { directory }, logger);
                return;
            }
            lock (AssemblyPaths)
                AssemblyPaths.Add(directory);
            LoggerWrapper(MajorEnum.Noise, MinorEnum.AssemblyAddedToAssemblyCache, "Added assembly path {0}", new object[] { directory }, logger);
        }

        public static void RemoveAssemblyPath(string directory)
        {
            lock (AssemblyPaths)
                AssemblyPaths.Remove(directory);
        }

        private static List<string> SearchedPaths()
        {
            List<string> paths = new List<string> { CIP4Bin, AppDomain.CurrentDomain.BaseDirectory };
            lock (AssemblyPaths)
                paths.AddRange(AssemblyPaths);
            return paths.Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
        }

        public static string GetAssemblyPathsString()
        {
            return string.Join(";", SearchedPaths());
        }

        /// <summary>
        /// Finds the named assembly among those loaded, else beside this one or on the added
        /// assembly paths; null if it is nowhere.
        /// </summary>
        public static Assembly AssemblyResolve(string assemblyName)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (loaded != null)
                return loaded;
            foreach (string path in SearchedPaths())
            {
                string file = Path.Combine(path, assemblyName + ".dll");
                if (File.Exists(file))
                    return Assembly.LoadFrom(file);
            }
            return null;
        }
    }

    public static class CIP4Versions
    {
        /// <summary>
        /// Prefix of the names of machine-wide locks.
        /// </summary>
        public static string CIPlVersionDomain = "GALVELIA";
    }
}
