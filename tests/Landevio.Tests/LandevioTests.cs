/*
 * Tests ConfigType's round trip of a storage configuration XML. The Sample is written to
 * conf/storage-conf.xml under a temporary home folder named by an environment variable. The config
 * is loaded and its scalars, lists and nested keyspace and column family objects are edited, then
 * it is saved and loaded again. The variable is cleared and the folder deleted in finally, so a
 * failed assertion leaks neither.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Landevio;
using Xunit;

namespace Landevio.Tests
{
    public class LandevioTests
    {
        /// <summary>
        /// One keyspace with one column family, two seeds and two data directories; the test
        /// appends to the keyspaces and seeds and checks their order after reload.
        /// </summary>
        private const string Sample = @"<Storage>
  <ClusterName>Test Cluster</ClusterName>
  <Keyspaces>
    <Keyspace Name=""Keyspace1"">
      <ColumnFamily Name=""Standard1"" CompareWith=""BytesType"" />
      <ReplicaPlacementStrategy>org.apache.cassandra.locator.RackUnawareStrategy</ReplicaPlacementStrategy>
      <ReplicationFactor>1</ReplicationFactor>
    </Keyspace>
  </Keyspaces>
  <Seeds><Seed>seed1</Seed><Seed>seed2</Seed></Seeds>
  <DataFileDirectories><DataFileDirectory>data1</DataFileDirectory><DataFileDirectory>data2</DataFileDirectory></DataFileDirectories>
  <ThriftPort>9160</ThriftPort>
</Storage>";

        [Fact]
        public void AnEditedConfigIsSavedWithABackupAndLoadsBackInItsOrder()
        {
            string home = Path.Combine(Path.GetTempPath(), "landevio" + Guid.NewGuid().ToString("N"));
            string conf = Directory.CreateDirectory(Path.Combine(home, "conf")).FullName;
            File.WriteAllText(Path.Combine(conf, "storage-conf.xml"), Sample);
            // The test expects ConfigType to find conf/storage-conf.xml through this variable, so
            // it is set before ConfigFileExists.
            Environment.SetEnvironmentVariable("CASSANDRA_HOME", home);
            try
            {
                Assert.True(ConfigType.ConfigFileExists());
                ConfigType config = ConfigType.LoadConfig();
                config.ThriftPort = 9161;
                // The new keyspace and column family start from empty elements, and the column
                // family is given its parent keyspace.
                var shop = new KeySpaceType(new XElement("Keyspace")) { Name = "Shop", ReplicationFactor = 1 };
                shop.ColumnFamilies.Add(new ColumnFamilyType(new XElement("ColumnFamily"), shop) { Name = "People", CompareWith = "UTF8Type", KeysCached = 50 });
                config.Keyspaces.Add(shop);
                config.Seeds.Add("seed3");
                var logged = new List<string>();
                // Save must return true, log nothing and leave exactly one
                // storage-conf_Backup*.xml beside the file.
                Assert.True(config.Save((status, message) => logged.Add(message)));

                ConfigType again = ConfigType.LoadConfig();
                Assert.Equal(9161, again.ThriftPort);
                // Order is kept: the original Keyspace1 comes before the appended Shop, and seed3
                // follows seed1 and seed2.
                Assert.Equal(new[] { "Keyspace1", "Shop" }, again.Keyspaces.Select(k => k.Name));
                Assert.Equal(new[] { "seed1", "seed2", "seed3" }, again.Seeds);
                Assert.Equal(new[] { "data1", "data2" }, again.DataFileDirectories);
                ColumnFamilyType people = again.Keyspaces[1].ColumnFamilies.Single();
                // KeysCached comes back as a long, hence 50L in the tuple.
                Assert.Equal(("People", "UTF8Type", 50L), (people.Name, people.CompareWith, people.KeysCached));
                Assert.Single(Directory.GetFiles(conf, "storage-conf_Backup*.xml"));
                Assert.Empty(logged);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CASSANDRA_HOME", null);
                Directory.Delete(home, true);
            }
        }
    }
}
