// Stand-in for the Aquiles Cassandra client library and the Cassandra cluster behind it: connections,
// the logger hook and the cluster's store. Data lives in files under the folder named by the setting
// AQUILES_DATA (default: "Aquiles" in the temp folder): <cluster>/<keyspace>/<column family>/<row>/<column>,
// rows and columns named by their bytes in hex, so ordinal name order is the byte order of the keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aquiles.Exceptions;
using Aquiles.Model;

namespace Aquiles
{
    public interface ILogger
    {
        void Fatal(string className, object message);
        void Fatal(string className, object message, Exception exception);
        void Error(string className, object message);
        void Error(string className, object message, Exception exception);
        void Warn(string className, object message);
        void Warn(string className, object message, Exception exception);
        void Info(string className, object message);
        void Info(string className, object message, Exception exception);
        void Trace(string className, object message);
        void Trace(string className, object message, Exception exception);
        void Debug(string className, object message);
        void Debug(string className, object message, Exception exception);
    }

    public interface IAquilesCommand { }

    public interface IAquilesConnection : IDisposable
    {
        void Execute(IAquilesCommand command);
    }

    public static class AquilesHelper
    {
        /// <summary>Folder that holds the clusters' data.</summary>
        public const string DataFolderSetting = "AQUILES_DATA";
        /// <summary>Assembly-qualified name of the ILogger class the library logs through (none when unset).</summary>
        public const string LoggerSetting = "AQUILES_LOGGER";

        public static IAquilesConnection RetrieveConnection(string clusterName)
        {
            return RetrieveConnection(clusterName, null);
        }

        public static IAquilesConnection RetrieveConnection(string clusterName, string keyspace)
        {
            string loggerType = Environment.GetEnvironmentVariable(LoggerSetting);
            ILogger logger = string.IsNullOrEmpty(loggerType) ? null : (ILogger)Activator.CreateInstance(Type.GetType(loggerType, true));
            return new Connection(new Store(clusterName), keyspace, logger);
        }
    }

    internal class Connection : IAquilesConnection
    {
        private readonly Store _store;
        private readonly string _keyspace;
        private readonly ILogger _logger;

        internal Connection(Store store, string keyspace, ILogger logger)
        {
            _store = store;
            _keyspace = keyspace;
            _logger = logger;
        }

        public void Execute(IAquilesCommand command)
        {
            // Every command of every connection in the process runs under this one lock, so
            // commands never overlap. A Cassandra cluster, by contrast, serves requests from many
            // clients at once.
            lock (Store.Lock)
            {
                try
                {
                    _logger?.Debug(nameof(Connection), string.Format("{0} on keyspace {1}", command.GetType().Name, _keyspace));
                    ((Command.AbstractCommand)command).Execute(_store, _keyspace);
                }
                catch (AquilesCommandParameterException e)
                {
                    _logger?.Error(nameof(Connection), e.Message, e);
                    throw;
                }
            }
        }

        public void Dispose() { }
    }

    /// <summary>The cluster: keyspaces, column families and rows kept in folders and files.</summary>
    internal class Store
    {
        internal static readonly object Lock = new object();
        private const string KeyspaceFile = ".keyspace", ColumnFamilyFile = ".columnfamily";
        private readonly string _root;

        internal Store(string clusterName)
        {
            string data = Environment.GetEnvironmentVariable(AquilesHelper.DataFolderSetting);
            _root = Path.Combine(string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "Aquiles") : data, CheckName(clusterName));
        }

        private static string CheckName(string name)
        {
            if (name == null || !Regex.IsMatch(name, @"^\w+$"))
                throw new AquilesCommandParameterException(string.Format("Invalid name '{0}'", name));
            return name;
        }

        internal static string Hex(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                throw new AquilesCommandParameterException("A key or column name must not be empty");
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        internal static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        internal List<AquilesKeyspace> Keyspaces()
        {
            if (!Directory.Exists(_root))
                return new List<AquilesKeyspace>();
            return Directory.GetDirectories(_root).Where(d => File.Exists(Path.Combine(d, KeyspaceFile))).Select(d =>
            {
                string[] ks = File.ReadAllLines(Path.Combine(d, KeyspaceFile));
                var keyspace = new AquilesKeyspace { Name = Path.GetFileName(d), ReplicationFactor = int.Parse(ks[0]), ReplicationPlacementStrategy = ks[1] };
                foreach (string cfFolder in Directory.GetDirectories(d).Where(f => File.Exists(Path.Combine(f, ColumnFamilyFile))))
                {
                    string[] cf = File.ReadAllLines(Path.Combine(cfFolder, ColumnFamilyFile));
                    keyspace.ColumnFamilies.Add(Path.GetFileName(cfFolder), new AquilesColumnFamily
                    {
                        Keyspace = keyspace.Name, Name = Path.GetFileName(cfFolder), Comparator = cf[0],
                        Type = (AquilesColumnFamilyType)Enum.Parse(typeof(AquilesColumnFamilyType), cf[1])
                    });
                }
                return keyspace;
            }).ToList();
        }

        internal void AddKeyspace(AquilesKeyspace keyspace)
        {
            string folder = Path.Combine(_root, CheckName(keyspace.Name));
            if (File.Exists(Path.Combine(folder, KeyspaceFile)))
                throw new AquilesCommandParameterException(string.Format("Keyspace {0} already exists", keyspace.Name));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, KeyspaceFile), new[] { keyspace.ReplicationFactor.ToString(), keyspace.ReplicationPlacementStrategy });
            foreach (AquilesColumnFamily cf in keyspace.ColumnFamilies.Values)
                AddColumnFamily(keyspace.Name, cf);
        }

        internal void AddColumnFamily(string keyspace, AquilesColumnFamily cf)
        {
            string folder = Path.Combine(KeyspaceFolder(keyspace), CheckName(cf.Name));
            if (File.Exists(Path.Combine(folder, ColumnFamilyFile)))
                throw new AquilesCommandParameterException(string.Format("Column family {0} already exists in keyspace {1}", cf.Name, keyspace));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, ColumnFamilyFile), new[] { cf.Comparator ?? "BytesType", cf.Type.ToString() });
        }

        private string KeyspaceFolder(string keyspace)
        {
            if (keyspace == null)
                throw new AquilesCommandParameterException("No keyspace is set on this connection");
            string folder = Path.Combine(_root, CheckName(keyspace));
            if (!File.Exists(Path.Combine(folder, KeyspaceFile)))
                throw new AquilesCommandParameterException(string.Format("Keyspace {0} does not exist", keyspace));
            return folder;
        }

        /// <summary>The folder of an existing column family.</summary>
        internal string ColumnFamily(string keyspace, string columnFamily)
        {
            string folder = Path.Combine(KeyspaceFolder(keyspace), CheckName(columnFamily));
            if (!File.Exists(Path.Combine(folder, ColumnFamilyFile)))
                throw new AquilesCommandParameterException(string.Format("Column family {0} does not exist in keyspace {1}", columnFamily, keyspace));
            return folder;
        }

        /// <summary>Row folders of a column family in key order.</summary>
        internal IEnumerable<string> Rows(string cfFolder)
        {
            return Directory.GetDirectories(cfFolder).OrderBy(Path.GetFileName, StringComparer.Ordinal);
        }

        /// <summary>Columns of a row in name order, only those named when names are given.</summary>
        internal IEnumerable<AquilesColumn> Columns(string rowFolder, List<byte[]> names)
        {
            // Columns come in the byte order of their names whatever Comparator the column family
            // was made with, and named columns come in the order they were asked for. Cassandra
            // sorts a row's columns by the column family's comparator in both cases, so with a
            // comparator such as LongType or TimeUUIDType the order can differ.
            var files = names == null
                ? Directory.GetFiles(rowFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal)
                : names.Select(Hex).Where(n => File.Exists(Path.Combine(rowFolder, n)));
            return files.Select(n => new AquilesColumn { ColumnName = FromHex(n), Value = File.ReadAllBytes(Path.Combine(rowFolder, n)) }).ToList();
        }
    }
}
