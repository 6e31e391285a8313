/*
 * Exercises StrongWrapper over the directory-based File provider (plain and compressed) and the
 * single-file XmlFile provider. It also covers connections taken from class attributes and from
 * the per-user connection registry. ProviderTests gives each instance its own temporary folder and
 * collects messages through Log, which asks the provider to abort on version conflicts.
 * ConnectionTests changes the current directory and an environment variable, so it joins the
 * "process settings" collection, which ProcessSettings declares with parallel runs switched off.
 * FileNote and XmlNote carry their connection on the class, which lets a StrongWrapper built from
 * a logger alone find its store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.RulesEngine;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    [CIP4Item(Collection = "People")]
    public class Person
    {
        [CIP4ExternalID]
        public string Name { get; set; }
        public string Town { get; set; }
        [CIP4ItemVersion]
        public long Version { get; set; }
        /// <summary>
        /// The versions test reads earlier versions back through GetItemVersions, and this
        /// property's type is shaped for holding them.
        /// </summary>
        public CIP4ItemVersionsType Versions { get; set; }
        /// <summary>
        /// A reference to another Person. The reference test saves it with its Target set and
        /// resolves it back on read.
        /// </summary>
        public CIP4ReferenceType<Person> Friend { get; set; }
        public Stream Photo { get; set; }
    }

    /// <summary>
    /// The jobs of StrongWrapper over the File and XmlFile providers, each in a fresh folder.
    /// </summary>
    public partial class ProviderTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("galvelia").FullName;
        private readonly List<string> _logged = new List<string>();

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returning Abort for a version conflict or for an update by someone else makes the
        /// provider refuse the stale save instead of carrying on.
        /// </summary>
        private LoggerResponseEnum Log(MajorEnum status, MinorEnum minor, string message, params object[] paras)
        {
            lock (_logged)
                _logged.Add(status + " " + minor + ": " + (paras == null || paras.Length == 0 ? message : string.Format(message, paras)));
            return minor == MinorEnum.ItemUpdateBySomeoneElse || minor == MinorEnum.ItemVersionConflict ? LoggerResponseEnum.Abort : LoggerResponseEnum.keepGoing;
        }

        /// <summary>
        /// "XmlFile" keeps every collection in one store.xml. Any other kind uses the File provider
        /// rooted at the folder, with compression switched on only for "CompressedFile".
        /// </summary>
        private CIP4ConnectionAttribute Connection(string kind)
        {
            return kind == "XmlFile"
                ? new CIP4XmlFileConnectionAttribute { XmlFileName = Path.Combine(_folder, "store.xml") }
                : new CIP4FileConnectionAttribute { BaseDirectoryPath = _folder, CompressData = kind == "CompressedFile" };
        }

        private StrongWrapper<Person> Wrapper(string kind)
        {
            // Calls the overload that takes a connection.
            return Wrapper(Connection(kind));
        }

        private static BooleanExpressionType TownIs(string town)
        {
            // Unlike the "item."-prefixed names in MongoTests, the Town name here has no prefix.
            return new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(AtomSourceEnum.namedValue, "Town"), new StringAtomType(town) });
        }

        private static string[] Names(IEnumerable<Person> people)
        {
            return people.Select(p => p.Name).OrderBy(n => n).ToArray();
        }

        [Theory]
        [InlineData("File"), InlineData("XmlFile")]
        public void SavedItemsComeBackAllByIdAndBySelectionAndArePurged(string kind)
        {
            var wrapper = Wrapper(kind);
            // Odd numbers (p1, p3, p5) go to Brugge and even numbers (p2, p4) to Gent.
            wrapper.SaveItems(Enumerable.Range(1, 5).Select(i => new Person { Name = "p" + i, Town = i % 2 == 0 ? "Gent" : "Brugge" }));

            Assert.Equal(new[] { "p1", "p2", "p3", "p4", "p5" }, Names(wrapper.GetItems(null)));
            Assert.Equal("Brugge", wrapper.GetViaExternalID(new ExternalIDType("p3")).Town);
            Assert.Equal(new[] { "p2", "p4" }, Names(wrapper.GetItems(TownIs("Gent"))));

            // Purging Brugge leaves p2 and p4, and the purge by ID then removes p2.
            wrapper.PurgeItems(TownIs("Brugge"), Log);
            wrapper.PurgeItems(new[] { new ExternalIDType("p2") });
            Assert.Equal(new[] { "p4" }, Names(wrapper.GetItems(null)));

            wrapper.DeleteCollection();
            Assert.Empty(wrapper.GetItems(null));
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error"));
        }

        [Theory]
        [InlineData("File"), InlineData("XmlFile")]
        public void AStaleVersionIsRefusedAndEarlierVersionsComeBack(string kind)
        {
            var wrapper = Wrapper(kind);
            // Turns on the version check, so a save made against an outdated version is refused.
            wrapper.CheckItemVersionDuringSave = true;
            wrapper.SaveItems(new[] { new Person { Name = "v", Town = "Gent" } });
            // Both copies carry the same stored version. Saving "mine" first moves the stored
            // version on and leaves "theirs" stale.
            Person mine = wrapper.GetViaExternalID(new ExternalIDType("v"));
            Person theirs = wrapper.GetViaExternalID(new ExternalIDType("v"));
            mine.Town = "Brugge";
            wrapper.SaveItems(new[] { mine });
            theirs.Town = "Ieper";
            wrapper.SaveItems(new[] { theirs });

            Person stored = wrapper.GetViaExternalID(new ExternalIDType("v"));
            Assert.Equal("Brugge", stored.Town);
            // Only the refused save of "theirs" logs an error.
            Assert.Single(_logged, m => m.StartsWith("Error"));
            // The history holds Gent and then Brugge, in that order, and the refused Ieper is not
            // in it.
            Assert.Equal(new[] { "Gent", "Brugge" }, wrapper.GetItemVersions(stored, SerializerKindEnum.Xml).Values.Select(p => p.Town));
        }

        [Theory]
        [InlineData("File"), InlineData("XmlFile")]
        public void AReferenceFindsItsTargetThroughTheCachedWrapper(string kind)
        {
            // Bob is saved with a reference to Ann. Reading Bob back resolves Friend.Target to
            // Ann's stored data, including her Town.
            StrongWrapper<Person> wrapper = StrongWrapperBase.ReplaceWrapper<Person>(Connection(kind), Log);
            var ann = new Person { Name = "ann", Town = "Gent" };
            var bob = new Person { Name = "bob", Friend = new CIP4ReferenceType<Person> { Target = ann } };
            wrapper.SaveItems(new[] { ann, bob });
            Assert.Equal("Gent", wrapper.GetViaExternalID(new ExternalIDType("bob")).Friend.Target.Town);
        }

        [Fact]
        public void ThreadsSavingToCollectionsOfOneXmlFileLoseNothing()
        {
            var connection = (CIP4XmlFileConnectionAttribute)Connection("XmlFile");
            // Two threads write to different collections held in the same XML file, 40 saves each.
            var threads = new[] { "People", "Others" }.Select(collection => new System.Threading.Thread(() =>
            {
                var wrapper = new StrongWrapper<Person>(new CIP4ItemAttribute { Collection = collection }, connection, Log);
                for (int i = 0; i < 40; i++)
                    wrapper.SaveItems(new[] { new Person { Name = collection + i } });
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());

            XDocument file = XDocument.Load(connection.XmlFileName);
            // 2 × 40 = 80 Item elements must all survive the concurrent rewrites of one file.
            Assert.Equal(80, file.Descendants(XName.Get("Item", Globals.ciiNS)).Count());
        }

        [Fact]
        public void AnItemBecomesXmlAndJsonTextAndBack()
        {
            var wrapper = Wrapper("File");
            var ann = new Person { Name = "ann", Town = "Gent" };
            // Each assertion serializes an item and reads it back, once as XML and once as JSON.
            Assert.Equal("Gent", wrapper.GetObjectForXml(XElement.Parse(wrapper.GetXmlForObject(ann))).Town);
            Assert.Equal("Gent", wrapper.GetObjectForJson(wrapper.GetJsonForObject(ann).ToString()).Town);
        }

        [Fact]
        public void TheFileProviderKeepsCompressedItemsWithTheirStreamsBesideThem()
        {
            var wrapper = Wrapper("CompressedFile");
            wrapper.SaveItems(new[] { new Person { Name = "ann", Photo = new MemoryStream(new byte[] { 1, 2, 3 }) }, new Person { Name = "bob" } });
            // Compressed items are stored as "<id>.data". A stream property gets its own file
            // named by the ID, the full type name and the property, and bob, who has no stream,
            // gets no such file.
            Assert.Equal(new[] { "ann.data", "ann.GALVELIA.Tests.Person.Photo", "bob.data" }, Directory.GetFiles(Path.Combine(_folder, "People")).Select(Path.GetFileName).OrderBy(f => f));

            using (Stream photo = wrapper.GetViaExternalID(new ExternalIDType("ann")).Photo)
            {
                var read = new MemoryStream();
                photo.CopyTo(read);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.ToArray());
            }
            Assert.Null(wrapper.GetViaExternalID(new ExternalIDType("bob")).Photo);
        }

        [Fact]
        public void AFileConnectionToAMissingFolderIsLogged()
        {
            var connection = new CIP4FileConnectionAttribute { BaseDirectoryPath = Path.Combine(_folder, "missing") };
            // A base folder that does not exist makes GetProvider return null and log an error,
            // rather than create the folder.
            Assert.Null(Simple.DataProvider.GetProvider(connection, null, Log));
            Assert.Contains(_logged, m => m.StartsWith("Error") && m.Contains("does not exist"));
        }
    }

    public abstract class Note
    {
        [CIP4ExternalID]
        public string Title { get; set; }
        public int Stars { get; set; }
    }

    /// <summary>
    /// BaseDirectoryPath "." is resolved against the current directory, which the ConnectionTests
    /// constructor sets to a temporary folder.
    /// </summary>
    [CIP4Item(Collection = "Notes"), CIP4FileConnection(BaseDirectoryPath = ".")]
    public class FileNote : Note { }

    [CIP4Item(Collection = "Notes"), CIP4XmlFileConnection(XmlFileName = "notes.xml")]
    public class XmlNote : Note { }

    /// <summary>
    /// Every class tagged "process settings" runs alone, because those tests change state shared by
    /// the whole process.
    /// </summary>
    [CollectionDefinition("process settings", DisableParallelization = true)]
    public class ProcessSettings { }

    /// <summary>
    /// Jobs whose connection comes from a constant (a class attribute, the user's application
    /// data): each runs in a fresh current folder, alone, as it changes process-wide settings.
    /// </summary>
    [Collection("process settings")]
    public class ConnectionTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("galvelia").FullName;
        /// <summary>
        /// Captured before the constructor switches folders, so that Dispose can restore it.
        /// </summary>
        private readonly string _current = Environment.CurrentDirectory;

        public ConnectionTests()
        {
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _current;
            Directory.Delete(_folder, true);
        }

        private static void LinqOver<T>() where T : Note, new()
        {
            // One wrapper saves notes n1 to n3 with Stars 1 to 3, and a second wrapper on the same
            // class reads them back through LINQ. Stars > 1 keeps n2 and n3.
            new StrongWrapper<T>(Globals.DefaultLogger).SaveItems(new[] { 1, 2, 3 }.Select(i => new T { Title = "n" + i, Stars = i }));
            Assert.Equal(new[] { "n2", "n3" }, new StrongWrapper<T>(Globals.DefaultLogger).Items.Where(n => n.Stars > 1).Select(n => n.Title).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void LinqRunsOverTheItemsOfTheClassesConnection()
        {
            LinqOver<FileNote>();
            LinqOver<XmlNote>();
            // The uncompressed File provider writes one XML file per item in a folder named after
            // the collection.
            Assert.True(File.Exists(Path.Combine(_folder, "Notes", "n1.xml")));
            Assert.True(File.Exists(Path.Combine(_folder, "notes.xml")));
        }

        [Fact]
        public void TheRegistryKeepsAConnectionByName()
        {
            // The registry file is placed under XDG_CONFIG_HOME. The old value is restored in
            // finally, even when an assertion fails.
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            try
            {
                StrongWrapper<CIP4ConnectionItemType> registry = CIP4ConnectionItemType.Wrapper;
                var local = new CIP4FileConnectionAttribute { BaseDirectoryPath = _folder, CompressData = true };
                registry.SaveItems(new[] { new CIP4ConnectionItemType { Name = "local", Connection = local } });
                Assert.True(File.Exists(Path.Combine(_folder, "GALVELIA", "CIPlConnections.xml")));

                var back = (CIP4FileConnectionAttribute)registry.GetViaExternalID(new ExternalIDType("local")).Connection;
                // Both connection fields must come back unchanged from the registry.
                Assert.Equal(new object[] { _folder, true }, new object[] { back.BaseDirectoryPath, back.CompressData });
                registry.PurgeItems(new[] { new ExternalIDType("local") });
                // After the purge, looking the name up returns null rather than failing.
                Assert.Null(registry.GetViaExternalID(new ExternalIDType("local")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            }
        }
    }
}
