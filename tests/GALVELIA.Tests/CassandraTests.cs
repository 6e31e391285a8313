/*
 * Exercises the Cassandra data provider end to end through StrongWrapper<Person>, with the client
 * library's data in a fresh temporary folder set as AQUILES_DATA per test. The wrapper is built on
 * a connection subclass that only adds Cache. It logs into _logged, which the tests search for the
 * provider's messages. A page size of 2 makes reads of five items cross page boundaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.RulesEngine;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// The Cassandra provider through StrongWrapper, on the Aquiles stand-in with its data in a fresh
    /// folder (AQUILES_DATA is process-wide: other classes that use Aquiles join this collection).
    /// </summary>
    [Collection("Aquiles")]
    public class CassandraTests : IDisposable
    {
        /// <summary>
        /// A new uniquely named folder per test instance, removed with its contents in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("aquiles").FullName;
        private readonly List<string> _logged = new List<string>();

        public CassandraTests()
        {
            // Set before any wrapper is built and cleared in Dispose; the variable is
            // process-wide, hence the shared collection.
            Environment.SetEnvironmentVariable("AQUILES_DATA", _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AQUILES_DATA", null);
            Directory.Delete(_folder, true);
        }

        private LoggerResponseEnum Log(MajorEnum status, MinorEnum minor, string message, params object[] paras)
        {
            // string.Format runs only when parameters were given, so a message with braces and no
            // parameters is kept as is; the lock stops concurrent calls from corrupting the list.
            lock (_logged)
                _logged.Add(status + " " + minor + ": " + (paras == null || paras.Length == 0 ? message : string.Format(message, paras)));
            // keepGoing tells the provider to carry on after every message, errors included.
            return LoggerResponseEnum.keepGoing;
        }

        private class CachedConnection : CIP4CassandraConnectionAttribute
        {
            /// <summary>
            /// Lets Wrapper pass either null or a File connection as the cache.
            /// </summary>
            public CachedConnection(CIP4ConnectionAttribute cache) { Cache = cache; }
        }

        private StrongWrapper<Person> Wrapper(CIP4ConnectionAttribute cache = null)
        {
            // PageSize 2 means five items come back in three pages: 2, 2 and 1.
            return new StrongWrapper<Person>(new CachedConnection(cache) { Keyspace = "Shop", ColumnFamily = "People" }, Log) { PageSize = 2 };
        }

        private static BooleanExpressionType TownIs(string town)
        {
            // Builds Town == town: the first atom names the item property, the second is the
            // literal it is compared with.
            return new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(AtomSourceEnum.namedValue, "Town"), new StringAtomType(town) });
        }

        private static string[] Names(IEnumerable<Person> people)
        {
            return people.Select(p => p.Name).ToArray();
        }

        [Fact]
        public void ItemsAreSavedPagedFoundFilteredPurgedAndTheCollectionDroppedInAKeyspaceMadeOnFirstUse()
        {
            var wrapper = Wrapper();
            // Saved out of order on purpose; p2 and p4 are in Gent, the others in Brugge.
            wrapper.SaveItems(new[] { "p3", "p1", "p5", "p2", "p4" }.Select(n => new Person { Name = n, Town = n == "p2" || n == "p4" ? "Gent" : "Brugge" }));
            // The keyspace and column family don't exist yet, so the save must create both, which
            // shows in the log.
            Assert.Contains(_logged, m => m.Contains("CreateKeySpace") && m.Contains("Shop"));
            Assert.Contains(_logged, m => m.Contains("CreateColumnFamily") && m.Contains("People"));

            // Expected sorted by name although saved as p3, p1, p5, p2, p4.
            Assert.Equal(new[] { "p1", "p2", "p3", "p4", "p5" }, Names(wrapper.GetItems(null)));
            Assert.Equal("Brugge", wrapper.GetViaExternalID(new ExternalIDType("p3")).Town);
            // An unknown ID gives null rather than an exception.
            Assert.Null(wrapper.GetViaExternalID(new ExternalIDType("p9")));
            Assert.Equal(new[] { "p2", "p4" }, Names(wrapper.GetItems(TownIs("Gent"))));

            // The Brugge filter removes p1, p3 and p5, and the ID purge removes p2, leaving p4.
            wrapper.PurgeItems(TownIs("Brugge"), Log);
            wrapper.PurgeItems(new[] { new ExternalIDType("p2") });
            Assert.Equal(new[] { "p4" }, Names(wrapper.GetItems(null)));

            // After dropping, reads are empty and a new save recreates the collection; a fresh
            // wrapper then sees only p6.
            wrapper.DeleteCollection();
            Assert.Empty(wrapper.GetItems(null));
            wrapper.SaveItems(new[] { new Person { Name = "p6" } });
            Assert.Equal(new[] { "p6" }, Names(Wrapper().GetItems(null)));
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error"));
        }

        [Fact]
        public void AScanThroughACacheSavesEachItemToTheCacheOnce()
        {
            // The cache is a File connection in the same temporary folder.
            var wrapper = Wrapper(new CIP4FileConnectionAttribute { BaseDirectoryPath = _folder });
            wrapper.SaveItems(Enumerable.Range(1, 5).Select(i => new Person { Name = "p" + i }));
            _logged.Clear();

            // A full scan through the cache must save each item to the cache on its own: five "1
            // items saved" messages and none for 2, though each page holds two.
            Assert.Equal(5, wrapper.GetItems(null).Count());
            Assert.Equal(5, _logged.Count(m => m.Contains("1 items saved in People")));
            Assert.DoesNotContain(_logged, m => m.Contains("2 items saved in People"));
        }

        [Fact]
        public void TheClientLibraryLogsThroughTheProvidersLogger()
        {
            var logged = new List<string>();
            LoggerDelegate before = Globals.DefaultLogger;
            // Routes the client library's logging through the provider's Logger class; it and
            // DefaultLogger are process-wide, so finally restores both.
            Environment.SetEnvironmentVariable("AQUILES_LOGGER", "GALVELIA.DataProvider.Cassandra.Logger, GALVELIA.DataProvider.Cassandra");
            Globals.DefaultLogger = (status, minor, message, paras) => { lock (logged) logged.Add(status + " " + string.Format(message, paras)); return LoggerResponseEnum.keepGoing; };
            try
            {
                Wrapper().SaveItems(new[] { new Person { Name = "p1" } });
            }
            finally
            {
                Globals.DefaultLogger = before;
                Environment.SetEnvironmentVariable("AQUILES_LOGGER", null);
            }
            // The client's own debug messages must reach the default logger.
            Assert.Contains(logged, m => m.Contains("[debug]") && m.Contains("InsertCommand"));
        }
    }
}
