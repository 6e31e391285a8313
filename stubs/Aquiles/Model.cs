// Stand-in for the Aquiles Cassandra client library: its model types and its parameter exception,
// only the members GALVELIA's Cassandra provider and installer use.
using System;
using System.Collections.Generic;

namespace Aquiles.Model
{
    public class AquilesColumn
    {
        public byte[] ColumnName { get; set; }
        public byte[] Value { get; set; }
    }

    public class AquilesKeyRange
    {
        public byte[] StartKey { get; set; }
        public byte[] EndKey { get; set; }
        public int Count { get; set; }
    }

    public class AquilesSlicePredicate
    {
        public List<byte[]> Columns { get; set; }
    }

    public class AquilesKeyspace
    {
        public string Name { get; set; }
        public int ReplicationFactor { get; set; }
        public string ReplicationPlacementStrategy { get; set; } = "org.apache.cassandra.locator.SimpleStrategy";
        public Dictionary<string, AquilesColumnFamily> ColumnFamilies { get; set; } = new Dictionary<string, AquilesColumnFamily>();
    }

    public class AquilesColumnFamily
    {
        public string Keyspace { get; set; }
        public string Name { get; set; }
        public string Comparator { get; set; }
        public AquilesColumnFamilyType Type { get; set; }
    }

    public enum AquilesColumnFamilyType { Standard, Super }

    /// <summary>
    /// Only three levels are here; Cassandra also has ANY, LOCAL_QUORUM and EACH_QUORUM.
    /// </summary>
    public enum AquilesConsistencyLevel { ONE, QUORUM, ALL }
}

namespace Aquiles.Exceptions
{
    public class AquilesCommandParameterException : Exception
    {
        public AquilesCommandParameterException(string message) : base(message) { }
    }
}
