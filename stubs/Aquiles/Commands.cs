// Stand-in for the Aquiles Cassandra client library: the data and schema commands GALVELIA's
// Cassandra provider and installer run, each carried out on the stand-in cluster's store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aquiles.Model;

namespace Aquiles.Command
{
    public abstract class AbstractCommand : IAquilesCommand
    {
        /// <summary>Accepted and kept; the stand-in cluster has one node, so every level reads the same data.</summary>
        public AquilesConsistencyLevel ConsistencyLevel { get; set; } = AquilesConsistencyLevel.QUORUM;

        internal abstract void Execute(Store store, string keyspace);
    }

    public class GetCommand : AbstractCommand
    {
        public string ColumnFamily { get; set; }
        public byte[] Key { get; set; }
        public byte[] ColumnName { get; set; }
        /// <summary>Null when the row or the column is not there.</summary>
        public Out Output { get; private set; }

        public class Out
        {
            public AquilesColumn Column { get; set; }
        }

        internal override void Execute(Store store, string keyspace)
        {
            string row = Path.Combine(store.ColumnFamily(keyspace, ColumnFamily), Store.Hex(Key));
            AquilesColumn column = Directory.Exists(row) ? store.Columns(row, new List<byte[]> { ColumnName }).FirstOrDefault() : null;
            Output = column == null ? null : new Out { Column = column };
        }
    }

    public class InsertCommand : AbstractCommand
    {
        public string ColumnFamily { get; set; }
        public byte[] Key { get; set; }
        public AquilesColumn Column { get; set; }

        internal override void Execute(Store store, string keyspace)
        {
            string row = Path.Combine(store.ColumnFamily(keyspace, ColumnFamily), Store.Hex(Key));
            string column = Store.Hex(Column.ColumnName);
            Directory.CreateDirectory(row);
            File.WriteAllBytes(Path.Combine(row, column), Column.Value ?? new byte[0]);
        }
    }

    /// <summary>Removes a whole row; a missing row is no error.</summary>
    public class DeleteCommand : AbstractCommand
    {
        public string ColumnFamily { get; set; }
        public byte[] Key { get; set; }

        internal override void Execute(Store store, string keyspace)
        {
            string row = Path.Combine(store.ColumnFamily(keyspace, ColumnFamily), Store.Hex(Key));
            if (Directory.Exists(row))
                Directory.Delete(row, true);
        }
    }

    /// <summary>Rows from StartKey (inclusive) to EndKey (inclusive; empty means to the end) in key order, at most Count.</summary>
    public class GetKeyRangeSliceCommand : AbstractCommand
    {
        public string ColumnFamily { get; set; }
        public AquilesKeyRange KeyTokenRange { get; set; }
        public AquilesSlicePredicate Predicate { get; set; }
        public List<Out> Output { get; private set; }

        public class Out
        {
            public byte[] Key { get; set; }
            public List<GetCommand.Out> Columns { get; set; }
        }

        internal override void Execute(Store store, string keyspace)
        {
            string start = KeyTokenRange.StartKey == null || KeyTokenRange.StartKey.Length == 0 ? "" : Store.Hex(KeyTokenRange.StartKey);
            string end = KeyTokenRange.EndKey == null || KeyTokenRange.EndKey.Length == 0 ? null : Store.Hex(KeyTokenRange.EndKey);
            // Rows come in the byte order of their keys, and a deleted row is gone at once. A
            // Cassandra cluster with the random partitioner returns rows in token order instead,
            // and still lists a deleted row, with no columns, until its tombstone is compacted
            // away.
            Output = store.Rows(store.ColumnFamily(keyspace, ColumnFamily))
                .Where(row => string.CompareOrdinal(Path.GetFileName(row), start) >= 0 && (end == null || string.CompareOrdinal(Path.GetFileName(row), end) <= 0))
                .Take(KeyTokenRange.Count)
                .Select(row => new Out
                {
                    Key = Store.FromHex(Path.GetFileName(row)),
                    Columns = store.Columns(row, Predicate?.Columns).Select(c => new GetCommand.Out { Column = c }).ToList()
                }).ToList();
        }
    }
}

namespace Aquiles.Command.System
{
    public class RetrieveKeyspacesCommand : AbstractCommand
    {
        public List<AquilesKeyspace> Keyspaces { get; private set; }

        internal override void Execute(Store store, string keyspace)
        {
            // Only keyspaces added through this store are listed, whereas Cassandra's own list
            // also holds its system keyspace.
            Keyspaces = store.Keyspaces();
        }
    }

    public class AddKeyspaceCommand : AbstractCommand
    {
        public AquilesKeyspace KeyspaceDefinition { get; set; }

        internal override void Execute(Store store, string keyspace)
        {
            store.AddKeyspace(KeyspaceDefinition);
        }
    }

    /// <summary>Adds the column family to the keyspace its definition names, else the connection's.</summary>
    public class AddColumnFamilyCommand : AbstractCommand
    {
        public AquilesColumnFamily ColumnFamilyDefinition { get; set; }

        internal override void Execute(Store store, string keyspace)
        {
            store.AddColumnFamily(ColumnFamilyDefinition.Keyspace ?? keyspace, ColumnFamilyDefinition);
        }
    }

    public class DropColumnFamilyCommand : AbstractCommand
    {
        public string ColumnFamily { get; set; }

        internal override void Execute(Store store, string keyspace)
        {
            Directory.Delete(store.ColumnFamily(keyspace, ColumnFamily), true);
        }
    }
}
