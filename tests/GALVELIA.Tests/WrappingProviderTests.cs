/*
 * Each test stores Person items through StrongWrapper over a connection that wraps other
 * connections, then lists, purges or deletes and checks what reached the inner stores. File stores
 * get their own folders under _folder, and every wrapper uses a PageSize of 2, so the larger
 * listings span several pages. Failing inner stores are XmlFile paths in a folder that does not
 * exist, and the tests check that the resulting DirectoryNotFoundException is raised from
 * SaveItems.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// The providers that wrap others, through StrongWrapper: MultiThread over a File target, the
    /// Migrator from an XmlFile source to a File target.
    /// </summary>
    public partial class ProviderTests
    {
        private CIP4FileConnectionAttribute Files(string name)
        {
            // CreateDirectory also returns a folder that already exists, so two calls with the
            // same name share one store.
            return new CIP4FileConnectionAttribute { BaseDirectoryPath = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName };
        }

        private StrongWrapper<Person> Wrapper(CIP4ConnectionAttribute connection)
        {
            return new StrongWrapper<Person>(connection, Log) { PageSize = 2 };
        }

        private static IEnumerable<Person> People(params string[] names)
        {
            return names.Select(n => new Person { Name = n });
        }

        /// <summary>
        /// Sets Cache in its constructor so a test can give a multi-thread connection a cache and
        /// still set Target in an initializer.
        /// </summary>
        private class CachedMultiThreadConnection : CIP4MultiThreadConnectionAttribute
        {
            public CachedMultiThreadConnection(CIP4ConnectionAttribute cache)
            {
                Cache = cache;
            }
        }

        [Fact]
        public void MultiThreadSavesAndPurgesInBatchesOnThreadsAndReportsTheTotals()
        {
            // Seven items over three threads, listed two per page.
            var wrapper = Wrapper(new CIP4MultiThreadConnectionAttribute { Target = Files("target"), NumberOfThreads = 3 });
            wrapper.SaveItems(People("p1", "p2", "p3", "p4", "p5", "p6", "p7"));
            Assert.Equal(7, wrapper.GetItems(null).Count());

            wrapper.PurgeItems(new[] { "p1", "p2", "p3", "p4" }.Select(n => new ExternalIDType(n)));
            Assert.Equal(new[] { "p5", "p6", "p7" }, Names(wrapper.GetItems(null)));
            // Log messages are matched only by their ending, which carries the totals: 7 saved,
            // then 4 deleted.
            Assert.Contains(_logged, m => m.EndsWith(": 7 items saved in People"));
            Assert.Contains(_logged, m => m.EndsWith(": 4 items deleted from People"));

            // The target's folder is never created, so the save fails.
            var broken = Wrapper(new CIP4MultiThreadConnectionAttribute { Target = new CIP4XmlFileConnectionAttribute { XmlFileName = Path.Combine(_folder, "missing", "t.xml") } });
            Assert.Throws<DirectoryNotFoundException>(() => broken.SaveItems(People("p1")));
        }

        [Fact]
        public void MultiThreadWithoutANumberOfThreadsSavesAndFeedsItsCacheWhatItLists()
        {
            CIP4FileConnectionAttribute target = Files("target"), cache = Files("cache");
            // No NumberOfThreads is set, yet all three items are saved.
            Wrapper(new CIP4MultiThreadConnectionAttribute { Target = target }).SaveItems(People("a", "b", "c"));

            // Listing through a second connection to the same target, this one with a cache,
            // writes each listed item into the cache as one file in a People folder.
            Assert.Equal(3, Wrapper(new CachedMultiThreadConnection(cache) { Target = target }).GetItems(null).Count());
            Assert.Equal(new[] { "a.xml", "b.xml", "c.xml" }, Directory.GetFiles(Path.Combine(cache.BaseDirectoryPath, "People")).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void TheMigratorMovesSavedItemsFromSourceToTargetAndListsPurgesAndDeletesBoth()
        {
            var source = new CIP4XmlFileConnectionAttribute { XmlFileName = Path.Combine(_folder, "source.xml") };
            CIP4FileConnectionAttribute target = Files("target");
            Wrapper(source).SaveItems(People("s1", "s2", "s3"));
            Wrapper(target).SaveItems(People("t1", "t2"));
            var migrator = Wrapper(new CIP4MigratorConnectionAttribute { Source = source, Target = target });

            // Saving s1 through the migrator moves it: it leaves the source, is written to the
            // target and counts as one save.
            migrator.SaveItems(People("s1"));
            Assert.Equal(1, migrator.WrapperStats.TotalSaveCount);
            Assert.Equal(new[] { "s2", "s3" }, Names(Wrapper(source).GetItems(null)));
            Assert.Equal(new[] { "s1", "t1", "t2" }, Names(Wrapper(target).GetItems(null)));
            // A migrator listing joins both stores.
            Assert.Equal(new[] { "s1", "s2", "s3", "t1", "t2" }, Names(migrator.GetItems(null)));
            var toMissing = new CIP4XmlFileConnectionAttribute { XmlFileName = Path.Combine(_folder, "missing", "t.xml") };
            // The save fails at the target, and s3 stays in the source.
            Assert.Throws<DirectoryNotFoundException>(() => Wrapper(new CIP4MigratorConnectionAttribute { Source = source, Target = toMissing }).SaveItems(People("s3")));
            Assert.Equal(new[] { "s2", "s3" }, Names(Wrapper(source).GetItems(null)));

            // s2 is only in the source and t1 only in the target; one purge removes both.
            migrator.PurgeItems(new[] { new ExternalIDType("s2"), new ExternalIDType("t1") });
            Assert.Equal(new[] { "s1", "s3", "t2" }, Names(migrator.GetItems(null)));
            // Deleting the collection empties both the source and the target.
            migrator.DeleteCollection();
            Assert.Empty(Wrapper(source).GetItems(null));
            Assert.Empty(Wrapper(target).GetItems(null));
        }
    }
}
