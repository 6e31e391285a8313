/*
 * Tests a StrongWrapper of Person that reaches its data only through a message bus. Each test
 * instance gets a fresh bus id and temporary folder. A RequestMessageReceiver on that bus answers
 * from an XmlFile connection, and two lists collect what each side logs. The receiver's static
 * Logger is swapped in the constructor and restored in Dispose, so receiver messages from one test
 * do not land in another test's _received. Tests start the receiver before the wrapper makes its
 * first request; the timeout test starts none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.DataProvider.MassTransit;
using GALVELIA.RulesEngine;
using GALVELIA.Simple;
using MassTransit;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// StrongWrapper over a CIP4MassTransitConnectionAttribute, served by a RequestMessageReceiver
    /// on a bus of its own whose People collection is kept in an XmlFile.
    /// </summary>
    public class MassTransitTests : IDisposable
    {
        /// <summary>
        /// Holds store.xml for the receiver; the whole folder is removed in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("galvelia").FullName;
        /// <summary>
        /// A new GUID per test instance keeps receivers started by other tests off this test's bus.
        /// </summary>
        private readonly string _bus = Guid.NewGuid().ToString();
        private readonly List<string> _logged = new List<string>();
        private readonly List<string> _received = new List<string>();

        public MassTransitTests()
        {
            // The lock keeps adds to _received serialised on whatever thread the receiver logs
            // from.
            RequestMessageReceiver.Logger = (status, minor, message, paras) =>
            {
                lock (_received)
                    _received.Add(status + " " + minor + ": " + string.Format(message, paras));
                return LoggerResponseEnum.keepGoing;
            };
        }

        public void Dispose()
        {
            RequestMessageReceiver.Logger = Globals.DefaultLogger;
            Directory.Delete(_folder, true);
        }

        private string XmlFileName => Path.Combine(_folder, "store.xml");

        /// <summary>
        /// Client-side logger for the wrapper and PurgeItems; the "Major Minor: text" form is what
        /// the assertions match with StartsWith and Contains.
        /// </summary>
        private LoggerResponseEnum Log(MajorEnum status, MinorEnum minor, string message, params object[] paras)
        {
            _logged.Add(status + " " + minor + ": " + string.Format(message, paras));
            return LoggerResponseEnum.keepGoing;
        }

        private void StartReceiver(string collection)
        {
            // Only the collection named here has a connection, so starting with Cars leaves People
            // requests without one.
            new RequestMessageReceiver(_bus, new Dictionary<string, CIP4ConnectionAttribute> { { collection, new CIP4XmlFileConnectionAttribute { XmlFileName = XmlFileName } } });
        }

        private StrongWrapper<Person> Wrapper(int timeOutInMilliSecs = 10000)
        {
            // The default 10000 ms wait is cut to 100 in the timeout test so it fails quickly.
            return new StrongWrapper<Person>(new CIP4MassTransitConnectionAttribute { BusId = _bus, TimeOutInMilliSecs = timeOutInMilliSecs }, Log);
        }

        private string[] NamesOnDisk()
        {
            // Reads names from the file itself, apart from the wrapper: every ExternalID element
            // in ciiNS, sorted so file order does not matter.
            return XDocument.Load(XmlFileName).Descendants(XName.Get("ExternalID", Globals.ciiNS)).Select(e => e.Value).OrderBy(n => n).ToArray();
        }

        private static string[] Names(IEnumerable<Person> people)
        {
            return people.Select(p => p.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void TheReceiverKeepsTheWrappersItemsInItsXmlFile()
        {
            StartReceiver("People");
            var wrapper = Wrapper();
            // p1 and p3 live in Brugge and only p2 in Gent, so the later purge on Town = Brugge
            // must leave just p2.
            wrapper.SaveItems(Enumerable.Range(1, 3).Select(i => new Person { Name = "p" + i, Town = i == 2 ? "Gent" : "Brugge" }));
            Assert.Equal(new[] { "p1", "p2", "p3" }, NamesOnDisk());
            Assert.Equal(new[] { "p1", "p2", "p3" }, Names(wrapper.GetItems(null)));
            Assert.Equal("Gent", wrapper.GetViaExternalID(new ExternalIDType("p2")).Town);

            wrapper.PurgeItems(new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(AtomSourceEnum.namedValue, "Town"), new StringAtomType("Brugge") }), Log);
            Assert.Equal(new[] { "p2" }, Names(wrapper.GetItems(null)));
            Assert.Equal(new[] { "p2" }, NamesOnDisk());

            wrapper.DeleteCollection();
            // After DeleteCollection the file can still be loaded, but its root has no child
            // elements.
            Assert.Empty(XDocument.Load(XmlFileName).Root.Elements());
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error") || m.StartsWith("Warning"));
        }

        [Fact]
        public async Task AnAnswerCarriesTheWorstStatusAndTheClientLogsItsWarnings()
        {
            StartReceiver("People");
            var answer = new TaskCompletionSource<object>();
            // Publishes a raw RequestMessage without the wrapper, a purge of id nobody for Person;
            // the reply callback completes the TaskCompletionSource.
            ServiceBus.Named(_bus).Publish(new RequestMessage { Operation = MinorEnum.PurgeItems, ItemType = typeof(Person).AssemblyQualifiedName, Values = new List<object> { "nobody" } }, answer.SetResult);
            // Purging an id that does not exist gives Warning as the response status, not Error;
            // the wait is capped at 10 s.
            Assert.Equal(MajorEnum.Warning, ((ResponseMessage)await answer.Task.WaitAsync(TimeSpan.FromSeconds(10))).Status);

            // The same purge through the wrapper must pass the receiver's warning, with its minor
            // code and text, to the client logger.
            Wrapper().PurgeItems(new[] { new ExternalIDType("nobody") });
            Assert.Contains("Warning NothingDeleted: Nothing deleted from People", _logged);
        }

        [Fact]
        public void ACollectionWithoutAConnectionIsAnsweredWithTheError()
        {
            // The receiver serves only Cars, so the People request fails on both sides while the
            // client gets an empty result rather than an exception.
            StartReceiver("Cars");
            Assert.Empty(Wrapper().GetItems(null));
            Assert.Contains(_received, m => m.StartsWith("Error Parameter: There is no connection available for the People collection"));
            Assert.Contains(_logged, m => m.StartsWith("Error GetItems: GetItems People failed"));
        }

        [Fact]
        public void NoReceiverOnTheBusIsATimeout()
        {
            // No receiver was started: after 100 ms GetItems returns empty and logs TimedOut
            // naming the bus and the wait.
            Assert.Empty(Wrapper(100).GetItems(null));
            Assert.Contains(_logged, m => m.StartsWith("Error TimedOut: No answer to GetItems People on bus " + _bus + " within 100 ms"));
        }
    }
}
