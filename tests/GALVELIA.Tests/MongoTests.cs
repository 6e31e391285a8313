/*
 * Runs the MongoDB item and slice providers end to end through StrongWrapper. Each test instance
 * points the provider's data-folder environment variable at a new temporary folder and uses a
 * database named with a fresh GUID, so no stored data carries over between tests. Every provider
 * message passes through Log into _logged, and tests assert on both the items returned and those
 * lines. SavedPlayers seeds five players that the query, purge and linear-search tests filter.
 * LinesOfSavedOrders seeds three carts and returns a slice wrapper over their Lines lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.RulesEngine;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// The linear-search test expects queries on Town, the one indexed property, to keep working
    /// while a query on Score is refused. Photo is stored under the name Picture.
    /// </summary>
    [CIP4Item(Collection = "Players")]
    public class Player
    {
        [CIP4ExternalID]
        public string Name { get; set; }
        [CIP4Property(IsIndexed = true)]
        public string Town { get; set; }
        public int Score { get; set; }
        public bool Retired { get; set; }
        /// <summary>
        /// The stream test saves "ann" again with Version set to 4 and expects that save to be
        /// refused, so this value takes part in the stale-update check.
        /// </summary>
        [CIP4ItemVersion]
        public long Version { get; set; }
        [CIP4Property(SerializeAs = "Picture")]
        public Stream Photo { get; set; }
    }

    /// <summary>
    /// Lines is the list that the slice wrapper in LinesOfSavedOrders reads and edits as its
    /// basket.
    /// </summary>
    [CIP4Item(Collection = "Carts")]
    public class Cart
    {
        [CIP4ExternalID]
        public string Number { get; set; }
        public List<CartLine> Lines { get; set; }
    }

    [CIP4Item(Collection = "CartLines")]
    public class CartLine
    {
        public string Product { get; set; }
        public int Qty { get; set; }
    }

    /// <summary>
    /// The MongoDB and MongoDBSlice providers through StrongWrapper, on the MongoDB stand-in with
    /// its data in a fresh folder (a process-wide setting), one database per test.
    /// </summary>
    [Collection("process settings")]
    public class MongoTests : IDisposable
    {
        /// <summary>
        /// This is a new folder per test instance, and Dispose deletes it together with its
        /// contents.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("galvelia").FullName;
        /// <summary>
        /// This is "t" followed by the 32 hex digits of a new GUID, so each test writes to a
        /// database no other test uses.
        /// </summary>
        private readonly string _database = "t" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Collects every provider message as "Status Minor: text". Log locks it because the
        /// provider may call back from more than one thread.
        /// </summary>
        private readonly List<string> _logged = new List<string>();

        public MongoTests()
        {
            // An environment variable applies to the whole process, which is why the class joins
            // the "process settings" collection and does not run alongside the other tests there.
            Environment.SetEnvironmentVariable("GALVELIA_MONGODB_DATA", _folder);
        }

        public void Dispose()
        {
            // The variable is cleared before the folder is deleted, so later code in the process
            // does not pick up a path that no longer exists.
            Environment.SetEnvironmentVariable("GALVELIA_MONGODB_DATA", null);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// string.Format runs only when parameters are given, so a message without them is kept
        /// verbatim even if it contains braces. The return value steers the provider: giveUp for a
        /// "Failed on linear search" message, keepGoing for everything else.
        /// </summary>
        private LoggerResponseEnum Log(MajorEnum status, MinorEnum minor, string message, params object[] paras)
        {
            lock (_logged)
                _logged.Add(status + " " + minor + ": " + (paras == null || paras.Length == 0 ? message : string.Format(message, paras)));
            return message.StartsWith("Failed on linear search") ? LoggerResponseEnum.giveUp : LoggerResponseEnum.keepGoing;
        }

        private StrongWrapper<Player> Players()
        {
            // No port is needed beyond the default one. PageSize is 2, which is below the five
            // items SavedPlayers stores, yet the all-items assertions still expect all five names
            // back.
            return new StrongWrapper<Player>(new CIP4MongoDBConnectionAttribute { Server = "localhost", Port = 27017, Database = _database }, Log) { PageSize = 2 };
        }

        /// <summary>
        /// The left operand names "item." plus the property, typed as a string atom for a string
        /// literal and as an integer atom otherwise. For example, ("Score", 9) compares integer
        /// item.Score with IntegerAtomType(9). Convert.ToInt64 widens the boxed int.
        /// </summary>
        private static BooleanExpressionType Test(BooleanOperatorsEnum op, string property, object literal)
        {
            CIValueType name = literal is string ? new StringAtomType(AtomSourceEnum.namedValue, "item." + property) : new IntegerAtomType(AtomSourceEnum.namedValue, "item." + property);
            CIValueType value = literal is string s ? new StringAtomType(s) : new IntegerAtomType(Convert.ToInt64(literal));
            return new BooleanExpressionType(op, new List<CIValueType> { name, value });
        }

        private static IBooleanValue Logical(LogicalOperatorsEnum op, params IBooleanValue[] operands)
        {
            return new LogicalExpressionType(op, operands.ToList());
        }

        /// <summary>
        /// Names are sorted so that assertions do not depend on the order the provider returns
        /// items in.
        /// </summary>
        private static string[] Names(IEnumerable<Player> players)
        {
            return players.Select(p => p.Name).OrderBy(n => n).ToArray();
        }

        private StrongWrapper<Player> SavedPlayers()
        {
            var players = Players();
            // Retired is true only for a score above 8, which makes "dirk" (9) the only retired
            // player. The towns are Gent twice, Brugge, Gentbrugge and Ieper.
            players.SaveItems(new[] { ("ann", "Gent", 3), ("bob", "Brugge", 7), ("cas", "Gentbrugge", 5), ("dirk", "Ieper", 9), ("eva", "Gent", 1) }
                .Select(p => new Player { Name = p.Item1, Town = p.Item2, Score = p.Item3, Retired = p.Item3 > 8 }));
            return players;
        }

        [Fact]
        public void SavedItemsComeBackAllByIdAndByQueries()
        {
            var players = SavedPlayers();
            // A null selection returns every item.
            Assert.Equal(new[] { "ann", "bob", "cas", "dirk", "eva" }, Names(players.GetItems(null)));
            Assert.Equal(7, players.GetViaExternalID(new ExternalIDType("bob")).Score);

            Assert.Equal(new[] { "ann", "eva" }, Names(players.GetItems(Test(BooleanOperatorsEnum.EQL, "Town", "Gent"))));
            Assert.Equal(new[] { "bob", "cas", "dirk" }, Names(players.GetItems(Test(BooleanOperatorsEnum.NEQ, "Town", "Gent"))));
            // STARTSWITH also picks up Gentbrugge, which the exact EQL match above leaves out.
            Assert.Equal(new[] { "ann", "cas", "eva" }, Names(players.GetItems(Test(BooleanOperatorsEnum.STARTSWITH, "Town", "Gent"))));
            // "rug" occurs in both Brugge and Gentbrugge.
            Assert.Equal(new[] { "bob", "cas" }, Names(players.GetItems(Test(BooleanOperatorsEnum.CONTAINS, "Town", "rug"))));
            Assert.Equal(new[] { "dirk" }, Names(players.GetItems(Test(BooleanOperatorsEnum.EQL, "Score", 9))));
            Assert.Equal(new[] { "ann", "bob", "cas", "eva" }, Names(players.GetItems(Test(BooleanOperatorsEnum.NEQ, "Score", 9))));
            // A bare boolean atom naming item.Retired works as a whole selection by itself.
            Assert.Equal(new[] { "dirk" }, Names(players.GetItems(new BooleanAtomType(AtomSourceEnum.namedValue, "item.Retired"))));
            // Score 3 or more and below 9 keeps ann (3), bob (7) and cas (5). Town above "C" and
            // at most "H" keeps Gent and Gentbrugge but drops Brugge and Ieper. Together they
            // leave ann and cas.
            Assert.Equal(new[] { "ann", "cas" }, Names(players.GetItems(Logical(LogicalOperatorsEnum.AND,
                Logical(LogicalOperatorsEnum.AND, Test(BooleanOperatorsEnum.GEQ, "Score", 3), Test(BooleanOperatorsEnum.LSS, "Score", 9)),
                Logical(LogicalOperatorsEnum.AND, Test(BooleanOperatorsEnum.GTR, "Town", "C"), Test(BooleanOperatorsEnum.LEQ, "Town", "H"))))));
            // dirk passes on score (9 > 8), while ann and eva pass on town.
            Assert.Equal(new[] { "ann", "dirk", "eva" }, Names(players.GetItems(Logical(LogicalOperatorsEnum.OR, Test(BooleanOperatorsEnum.GTR, "Score", 8), Test(BooleanOperatorsEnum.EQL, "Town", "Gent")))));
            // NOT gives the complement of the OR above: bob and cas.
            Assert.Equal(new[] { "bob", "cas" }, Names(players.GetItems(Logical(LogicalOperatorsEnum.NOT, Logical(LogicalOperatorsEnum.OR, Test(BooleanOperatorsEnum.GTR, "Score", 8), Test(BooleanOperatorsEnum.EQL, "Town", "Gent"))))));
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error"));
        }

        [Fact]
        public void ItemsArePurgedByIdsAndByExpressionAndTheCollectionIsDeleted()
        {
            var players = SavedPlayers();
            // Removing bob and cas by ID, and then ann and eva by expression, leaves only dirk.
            players.PurgeItems(new[] { new ExternalIDType("bob"), new ExternalIDType("cas") });
            players.PurgeItems(Test(BooleanOperatorsEnum.EQL, "Town", "Gent"), Log);
            Assert.Equal(new[] { "dirk" }, Names(players.GetItems(null)));
            // Both purges log a line with the same text, each for two items, so two matching lines
            // are expected.
            Assert.Equal(2, _logged.Count(m => m == "Info Delete: 2 items deleted from Players"));

            players.DeleteCollection();
            // After DeleteCollection, reading returns an empty result rather than failing.
            Assert.Empty(players.GetItems(null));
        }

        [Fact]
        public void AStreamPropertyIsSavedAndReadBack()
        {
            var players = Players();
            players.SaveItems(new[] { new Player { Name = "ann", Town = "Gent", Photo = new MemoryStream(new byte[] { 1, 2, 3 }) }, new Player { Name = "bob", Town = "Gent" } });
            // The using block disposes the stream the provider returns.
            using (Stream photo = players.GetViaExternalID(new ExternalIDType("ann")).Photo)
            {
                var read = new MemoryStream();
                photo.CopyTo(read);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.ToArray());
            }
            // An item saved without a stream reads back with a null Photo.
            Assert.Null(players.GetViaExternalID(new ExternalIDType("bob")).Photo);

            // Version 4 does not match the version stored for "ann", so her update is refused and
            // logged, and her Town stays Gent. The test does not check the save of "cas".
            players.SaveItems(new[] { new Player { Name = "cas", Photo = new MemoryStream(new byte[] { 5 }) }, new Player { Name = "ann", Town = "Brugge", Version = 4, Photo = new MemoryStream(new byte[] { 4 }) } });
            Assert.Equal("Gent", players.GetViaExternalID(new ExternalIDType("ann")).Town);
            Assert.Contains(_logged, m => m.Contains("ann has been updated by another user"));
        }

        [Fact]
        public void AQueryOnNoKeyIsRefusedWhenLinearSearchesFail()
        {
            var players = SavedPlayers();
            // The property name is used as spelled.
            players.QueryShouldFailOnLinerSearch = true;
            // Score has no index, so this query needs a linear search. Log answers giveUp to the
            // logged failure, and no items come back.
            Assert.Empty(players.GetItems(Test(BooleanOperatorsEnum.EQL, "Score", 9)));
            Assert.Contains(_logged, m => m.StartsWith("Error") && m.Contains("Failed on linear search"));
            // The same wrapper still answers a query on the indexed Town.
            Assert.Equal(new[] { "ann", "eva" }, Names(players.GetItems(Test(BooleanOperatorsEnum.EQL, "Town", "Gent"))));
        }

        private StrongWrapper<CIP4SliceType<CartLine, Cart>> LinesOfSavedOrders()
        {
            // o3 is saved with no lines, so it contributes nothing to any slice listing.
            new StrongWrapper<Cart>(new CIP4MongoDBConnectionAttribute { Server = "localhost", Port = 27017, Database = _database }, Log).SaveItems(new[]
            {
                new Cart { Number = "o1", Lines = new List<CartLine> { new CartLine { Product = "pen", Qty = 2 }, new CartLine { Product = "ink", Qty = 5 } } },
                new Cart { Number = "o2", Lines = new List<CartLine> { new CartLine { Product = "pad", Qty = 1 } } },
                new Cart { Number = "o3" },
            });
            // The slice wrapper reads the "Carts" collection through an explicit item attribute.
            // Basket names the list property whose entries become slices.
            return new StrongWrapper<CIP4SliceType<CartLine, Cart>>(new CIP4ItemAttribute { Collection = "Carts" }, new CIP4MongoDBSliceConnectionAttribute { Server = "localhost", Database = _database, Basket = "Lines" }, Log);
        }

        private static string[] Lines(IEnumerable<CIP4SliceType<CartLine, Cart>> slices)
        {
            // Each slice shows as "parent:ProductQty", with "-" when it has no child. Sorting
            // makes the comparison independent of order.
            return slices.Select(s => s.ParentId + ":" + (s.ChildObject == null ? "-" : ((CartLine)s.ChildObject).Product + ((CartLine)s.ChildObject).Qty)).OrderBy(l => l).ToArray();
        }

        private static IBooleanValue InOrder(string number)
        {
            // The literal comes first and the ExternalID name second, the form RulesTests shows
            // ComparesTo pulling the ID from.
            return new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(number), new StringAtomType(AtomSourceEnum.namedValue, "ExternalID") });
        }

        [Fact]
        public void SliceChildrenAreListedAddedReplacedClearedAndPurged()
        {
            var lines = LinesOfSavedOrders();
            Assert.Equal(new[] { "o1:ink5", "o1:pen2", "o2:pad1" }, Lines(lines.GetItems(null)));
            // Nested ANDs with constant true atoms still narrow the result to order o1.
            Assert.Equal(new[] { "o1:ink5", "o1:pen2" }, Lines(lines.GetItems(Logical(LogicalOperatorsEnum.AND,
                Logical(LogicalOperatorsEnum.AND, InOrder("o1"), new BooleanAtomType(true)), new BooleanAtomType(true)))));

            // With a parent and no selection, the child is added to that order's lines.
            lines.SaveItems(new[] { new CIP4SliceType<CartLine, Cart>(new CartLine { Product = "cap", Qty = 3 }, new ExternalIDType("o2"), null) });
            Assert.Equal(new[] { "o2:cap3", "o2:pad1" }, Lines(lines.GetItems(InOrder("o2"))));

            // With a selection that matches the "ink" line, the new child replaces that line.
            lines.SaveItems(new[] { new CIP4SliceType<CartLine, Cart>(new CartLine { Product = "nib", Qty = 4 }, new ExternalIDType("o1"), Test(BooleanOperatorsEnum.EQL, "Lines.Product", "ink")) });
            // A null child with a selection clears the matching "pen" line, which leaves only nib4
            // in o1.
            lines.SaveItems(new[] { new CIP4SliceType<CartLine, Cart>(null, new ExternalIDType("o1"), Test(BooleanOperatorsEnum.EQL, "Lines.Product", "pen")) });
            Assert.Equal(new[] { "o1:nib4" }, Lines(lines.GetItems(InOrder("o1"))));

            // Purging by expression removes all of o2's slices, and later listings no longer show
            // o2.
            lines.PurgeItems(InOrder("o2"), Log);
            Assert.Equal(new[] { "o1:nib4" }, Lines(lines.GetItems(null)));
            lines.PurgeItems(new[] { new ExternalIDType("o1") });
            // Purging o1 by ID deletes the cart itself, logged as an Audit line.
            Assert.Contains(_logged, m => m.StartsWith("Audit") && m.EndsWith(": 1 items deleted from Carts"));
            Assert.Empty(lines.GetItems(null));
            Assert.DoesNotContain(_logged, m => m.StartsWith("Error"));
        }

        [Fact]
        public void ASliceWithNeitherParentNorSelectionIsRefusedAndTheCollectionIsDeleted()
        {
            var lines = LinesOfSavedOrders();
            // A slice with neither a parent ID nor a selection is logged as an error and is not
            // saved, so all three original lines remain.
            lines.SaveItems(new[] { new CIP4SliceType<CartLine, Cart>(new CartLine { Product = "cap", Qty = 3 }, null, null) });
            Assert.Contains(_logged, m => m.StartsWith("Error") && m.Contains("either a ParentId or a selection expression"));
            Assert.Equal(3, lines.GetItems(null).Count());
            lines.DeleteCollection();
            Assert.Empty(lines.GetItems(null));
        }
    }
}
