/*
 * Exercises StrongWrapper over an S3 connection whose buckets GALVELIA_S3_ROOT points into a
 * temporary folder. S3Folder is an xUnit class fixture. It is created once for the tests in
 * S3Tests and sets the variable before any wrapper exists. It deletes the folder after the last
 * test. Each test gets its own wrapper with page size 10, and Dispose deletes the collection so
 * the next test starts empty in the shared folder.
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
    /// The S3 stand-in's buckets, in a fresh folder for the test run.
    /// </summary>
    public class S3Folder : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("galvelia-s3").FullName;

        public S3Folder()
        {
            // Set process-wide in the constructor, so it is in place before S3Tests builds its
            // wrapper.
            Environment.SetEnvironmentVariable("GALVELIA_S3_ROOT", Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The jobs of StrongWrapper over the S3 provider; each test ends with an empty collection.
    /// </summary>
    public class S3Tests : IClassFixture<S3Folder>, IDisposable
    {
        private readonly List<string> _logged = new List<string>();
        private readonly StrongWrapper<Person> _wrapper;

        public S3Tests(S3Folder folder)
        {
            // With PageSize 10, the 25 items of the paging test span three pages.
            _wrapper = new StrongWrapper<Person>(new CIP4S3ConnectionAttribute { AccessKey = "key", SecretKey = "secret" }, Log) { PageSize = 10 };
        }

        public void Dispose()
        {
            _wrapper.DeleteCollection();
        }

        private LoggerResponseEnum Log(MajorEnum status, MinorEnum minor, string message, params object[] paras)
        {
            lock (_logged)
                _logged.Add(status + " " + minor + ": " + (paras == null || paras.Length == 0 ? message : string.Format(message, paras)));
            return LoggerResponseEnum.keepGoing;
        }

        private static BooleanExpressionType TownIs(string town)
        {
            return new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(AtomSourceEnum.namedValue, "Town"), new StringAtomType(town) });
        }

        private string[] Names(IEnumerable<Person> people)
        {
            // Ordinal order so town/01…town/25 sort by code point and match the order of all.
            return people.Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ItemsComeBackInPagesByIdAndBySelectionAndArePurged()
        {
            // Two-digit numbers make ordinal order equal to numeric order; the names also contain
            // a slash.
            string[] all = Enumerable.Range(1, 25).Select(i => "town/" + i.ToString("00")).ToArray();
            // Index i is named town/(i+1); even indexes go to Gent, so 13 people (town/01, town/03
            // … town/25) are in Gent and 12 in Brugge, town/02 among them.
            _wrapper.SaveItems(all.Select((name, i) => new Person { Name = name, Town = i % 2 == 0 ? "Gent" : "Brugge" }));

            // One cursor is shared by the four GetItems calls below, and each call returns the
            // next page.
            var cursor = new CursorType(_wrapper.GetSerializer, _wrapper) { PageSize = 10, Logger = Log };
            var pages = Enumerable.Range(0, 4).Select(page => Names(_wrapper.GetItems(null, Log, cursor).ToList())).ToList();
            // 25 items in pages of 10 give 10, 10, 5, then an empty fourth page.
            Assert.Equal(new[] { 10, 10, 5, 0 }, pages.Select(p => p.Length));
            Assert.Equal(all, pages.SelectMany(p => p));
            Assert.Equal(all, Names(_wrapper.GetItems(null)));

            Assert.Equal("Brugge", _wrapper.GetViaExternalID(new ExternalIDType("town/02")).Town);
            // 13 items in Gent, fewer than a page of them in each page of keys.
            Assert.Equal(all.Where((name, i) => i % 2 == 0), Names(_wrapper.GetItems(TownIs("Gent"))));

            // Purging the 13 Gent people leaves 12, and deleting town/02 by id leaves 11.
            _wrapper.PurgeItems(TownIs("Gent"), Log);
            _wrapper.PurgeItems(new[] { new ExternalIDType("town/02") });
            Assert.Equal(11, _wrapper.GetItems(null).Count());

            _wrapper.DeleteCollection();
            Assert.Empty(_wrapper.GetItems(null));
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error") || m.StartsWith("Warning"));
        }

        [Fact]
        public void AnItemWithoutAKeyIsSkippedAndAMissingKeyIsLogged()
        {
            // The first person has no Name, which the wrapper takes as its ExternalID, so it is
            // skipped with an error while ann is still saved.
            _wrapper.SaveItems(new[] { new Person { Town = "Gent" }, new Person { Name = "ann", Town = "Gent" } });
            Assert.Equal(new[] { "ann" }, Names(_wrapper.GetItems(null)));
            Assert.Contains(_logged, m => m.StartsWith("Error") && m.Contains("ExternalID must have a value"));

            // A missing id returns null and logs a Warning carrying 404, not an Error.
            Assert.Null(_wrapper.GetViaExternalID(new ExternalIDType("bob")));
            Assert.Contains(_logged, m => m.StartsWith("Warning") && m.Contains("404"));
        }
    }
}
