/*
 * Exercises the rules engine in memory: boolean, arithmetic, string and date expressions evaluated
 * over the Parameters of an ItemDataPacketType, together with their XML and Polish forms, the
 * action types and the operation helpers. Packet builds each packet with a logger that appends to
 * the static Logged list. Param, Text and Test shorten the building of parameter atoms and
 * comparisons. No test reads Logged, so it only collects messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.RulesEngine;
using Xunit;

namespace GALVELIA.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Static, so every packet from every test in the class appends to the same list.
        /// </summary>
        static readonly List<string> Logged = new List<string>();

        static ItemDataPacketType Packet(params (string, object)[] parameters)
        {
            // The logger keeps only the status and the text, and always answers keepGoing.
            var data = new ItemDataPacketType { Logger = (s, m, text, p) => { Logged.Add(s + ": " + text); return LoggerResponseEnum.keepGoing; } };
            foreach (var (name, value) in parameters) data.Parameters[name] = value;
            return data;
        }

        /// <summary>
        /// Param and Text read a parameter of the packet by name, as an integer and as a string.
        /// </summary>
        static IntegerAtomType Param(string name) => new IntegerAtomType(AtomSourceEnum.parameter, name);
        static StringAtomType Text(string name) => new StringAtomType(AtomSourceEnum.parameter, name);
        static BooleanExpressionType Test(BooleanOperatorsEnum op, params CIValueType[] operands) => new BooleanExpressionType(op, new List<CIValueType>(operands));

        [Fact]
        public void ExpressionBuiltInCodeEvaluatesOverParameters()
        {
            // The total is Qty × 2.5. Qty 5 gives 12.5, which is above 12, while Qty 4 gives 10,
            // which is not.
            var total = new ArithmeticExpressionType(ArithmeticOperatorsEnum.TIMES, new List<CIValueType> { Param("Qty"), new DecimalAtomType(2.5m) });
            var both = new LogicalExpressionType(LogicalOperatorsEnum.AND, new List<IBooleanValue>
            {
                Test(BooleanOperatorsEnum.GTR, total, new IntegerAtomType(12L)),
                Test(BooleanOperatorsEnum.LIKEMATCH, Text("Name"), new StringAtomType("^Wid")),
            });
            Assert.True(both.Value(Packet(("Qty", 5), ("Name", "Widget"))));
            Assert.False(both.Value(Packet(("Qty", 4), ("Name", "Widget"))));
            // The text form wraps each operand in parentheses and prefixes parameter names with
            // "Parameter.".
            Assert.Equal("NOT ((Parameter.Qty) >= (5))", new LogicalExpressionType(LogicalOperatorsEnum.NOT, new List<IBooleanValue> { Test(BooleanOperatorsEnum.GEQ, Param("Qty"), new IntegerAtomType(5L)) }).ToString());
        }

        [Fact]
        public void ComparesToFindsTheLiteralSetEqualToANameUnderAndOnly()
        {
            var id = Test(BooleanOperatorsEnum.EQL, new StringAtomType("42"), new StringAtomType(AtomSourceEnum.namedValue, "ExternalID"));
            var other = Test(BooleanOperatorsEnum.EQL, new StringAtomType(AtomSourceEnum.namedValue, "Name"), new StringAtomType("x"));
            // Under AND, the ID branch fixes ExternalID to "42" whatever the other branch says, so
            // ComparesTo reports that literal.
            Assert.Equal(new[] { "42" }, new LogicalExpressionType(LogicalOperatorsEnum.AND, new List<IBooleanValue> { other, id }).ComparesTo("ExternalID"));
            // Under OR, the other branch alone can make the whole expression true, so no literal
            // is reported.
            Assert.Empty(new LogicalExpressionType(LogicalOperatorsEnum.OR, new List<IBooleanValue> { other.Clone() as IBooleanValue, id.Clone() as IBooleanValue }).ComparesTo("ExternalID"));
            // A NEQ comparison never pins the name to a value.
            Assert.Empty(Test(BooleanOperatorsEnum.NEQ, new StringAtomType("42"), new StringAtomType(AtomSourceEnum.namedValue, "ExternalID")).ComparesTo("ExternalID"));
        }

        [Fact]
        public void XmlFormIsWrittenAndReadBack()
        {
            // Adds the Days parameter to a fixed date.
            var due = new DateTimeExpressionType(DateTimeOperatorsEnum.ADDDAYS, new List<CIValueType> { new DateTimeAtomType(new DateTime(2020, 1, 31)), Param("Days") });
            var rule = new LogicalExpressionType(LogicalOperatorsEnum.OR, new List<IBooleanValue>
            {
                Test(BooleanOperatorsEnum.EQL, due, new DateTimeAtomType(new DateTime(2020, 2, 1))),
                Test(BooleanOperatorsEnum.EQL, new StringExpressionType(StringOperatorsEnum.REMOVEHTML, new List<CIValueType> { Text("Html") }), new StringAtomType("x")),
            });
            // The expression is rebuilt from its own XML, and that XML must come back unchanged.
            var back = CIValueType.Initialize(XElement.Parse(rule.XmlFor()));
            Assert.Equal(rule.XmlFor(), back.XmlFor());
            // With one day added, the date branch equals the literal date.
            Assert.True(((IBooleanValue)back).Value(Packet(("Days", 1), ("Html", "<b>y</b>"))));
            // With two days added, only the second branch holds, because stripping the tags from
            // "<b>x</b>" leaves "x".
            Assert.True(((IBooleanValue)back).Value(Packet(("Days", 2), ("Html", "<b>x</b>"))));

            var action = new ConditionalActionType(Test(BooleanOperatorsEnum.HASAVALUE, Text("Qty")), new ActionType(Text("Seen"), ActionOperatorEnum.ASSIGN, new StringAtomType("y")))
            { Usage = ActionUsageEnum.ItemValidation, Origin = ActionOriginType.FromCurrentType };
            var sequence = new ActionSequenceType(new[] { action }) { Usage = ActionUsageEnum.ItemSelection, Origin = ActionOriginType.FromCurrentType };
            var copy = (ActionSequenceType)sequence.Copy();
            // Copy keeps Usage and Origin, both on the sequence and on the action inside it.
            Assert.Equal(ActionUsageEnum.ItemSelection, copy.Usage);
            Assert.Equal(ActionUsageEnum.ItemValidation, copy.Actions[0].Usage);
            Assert.Equal(ActionOriginType.FromCurrentType, copy.Actions[0].Origin);
            Assert.Equal(sequence.XmlFor(), copy.XmlFor());
            // A Usage of None comes back as null in the copy.
            Assert.Null(((ActionSequenceType)new ActionSequenceType(new[] { action }) { Usage = ActionUsageEnum.None }.Copy()).Usage);
        }

        [Fact]
        public void PolishWordsBuildExpressionsAndActions()
        {
            // In Polish form, operands are pushed before their operator. For REPLACE the order is
            // replacement, target, source, so "b" in "abc" becomes "x", giving "axc".
            CIValueType replace = new PolishExpressionType() + "x" + "b" + "abc" + StringOperatorsEnum.REPLACE;
            Assert.Equal("axc", replace.Evaluate(Packet()));
            Assert.True(((StringExpressionType)replace).Check(Packet()));

            CIValueType tooLong = new PolishExpressionType() + "abcd" + 3L + BooleanOperatorsEnum.MAXLENGTHTEST;
            // "abcd" has 4 characters, which is more than the limit of 3.
            Assert.False(((IBooleanValue)tooLong).Value(Packet()));
            // Converting to Polish form and back leaves the XML unchanged.
            CIValueType again = (PolishExpressionType)tooLong;
            Assert.Equal(tooLong.XmlFor(), again.XmlFor());

            var named = Test(BooleanOperatorsEnum.GTR, new IntegerAtomType(AtomSourceEnum.namedValue, "Qty"), new DecimalAtomType(AtomSourceEnum.namedValue, "Price"));
            // Through the Polish round trip, each named operand keeps its atom type.
            var rebuilt = (BooleanExpressionType)(CIValueType)(PolishExpressionType)named;
            Assert.IsType<IntegerAtomType>(rebuilt.Operands[0]);
            Assert.IsType<DecimalAtomType>(rebuilt.Operands[1]);

            var messages = new List<object[]>();
            var data = Packet();
            data.Logger = (s, m, text, p) => { messages.Add(new object[] { s, text, p[0] }); return LoggerResponseEnum.keepGoing; };
            // ADDMESSAGE takes the text, then the severity word, then a value that reaches the
            // logger as its first parameter, and then a code.
            ActionSequenceType message = new PolishExpressionType() + "Check the price" + "Warning" + "acme.com" + "M1" + ActionOperatorEnum.ADDMESSAGE;
            message.Execute(data);
            Assert.Equal(new object[] { MajorEnum.Warning, "Check the price", "acme.com" }, messages[0]);
        }

        [Fact]
        public void ConditionalActionAndSequenceRunOverParameters()
        {
            var big = Test(BooleanOperatorsEnum.GTR, Param("Qty"), new IntegerAtomType(10L));
            var size = new ConditionalActionType(big, new ActionType(Text("Size"), ActionOperatorEnum.ASSIGN, new StringAtomType("big")),
                new ActionType(Text("Size"), ActionOperatorEnum.ASSIGN, new StringAtomType("small")));
            var rule = new ActionSequenceType(new BaseActionType[] { size, new ActionType(Text("Qty"), ActionOperatorEnum.REMOVEFIELD) });

            var data = Packet(("Qty", 20));
            // The sequence passes its structural check before it runs.
            Assert.True(rule.Check(data));
            rule.Execute(data);
            Assert.Equal("big", data.Parameters["Size"]);
            // The conditional assigns Size first, and REMOVEFIELD then drops Qty from the
            // parameters.
            Assert.False(data.Parameters.ContainsKey("Qty"));

            data = Packet(("Qty", 3));
            rule.Execute(data);
            // Qty 3 is not above 10, so the else action runs.
            Assert.Equal("small", data.Parameters["Size"]);
        }

        [Fact]
        public void OperationsTestValues()
        {
            var ops = new RulesEngineOperationsType(Packet());
            // CONTAINS finds "widget" despite the capital W, while STARTSWITH with "blue" fails
            // against "Blue".
            Assert.True(ops.CONTAINS("Blue Widget", "widget"));
            Assert.False(ops.STARTSWITH("Blue Widget", "blue"));
            // EXACTMATCH needs the whole string to match, so the trailing letter in "12a3" fails
            // it.
            Assert.True(ops.EXACTMATCH("123", @"\d+"));
            Assert.False(ops.EXACTMATCH("12a3", @"\d+"));
            Assert.True(ops.MAXLENGTHTEST(12.34m, 4));
            Assert.False(ops.MINLENGTHTEST("abc", 4));
            // 12345 has no fractional digits, while 1.234 has three, more than the allowed 2.
            Assert.True(ops.PRECISIONTEST(12345m, 2));
            Assert.False(ops.PRECISIONTEST(1.234m, 2));
            // Both the 13-digit and the 10-digit forms are accepted, and changing only the last
            // digit, the check digit, makes the ISBN fail.
            Assert.True(ops.VALIDISBN("978-0-306-40615-7"));
            Assert.True(ops.VALIDISBN("0-306-40615-2"));
            Assert.False(ops.VALIDISBN("978-0-306-40615-8"));
            Assert.True(ops.VALIDURI("http://example.com/a"));
            // Without a scheme and with a space in it, the text is not a URI.
            Assert.False(ops.VALIDURI("example.com/a b"));
            // An empty array counts as having no value.
            Assert.False(ops.HASAVALUE(new int[0]));
            Assert.True(ops.CONTAINSHTML("a <b>c</b>"));
            Assert.False(ops.CONTAINSHTML(null));

            // The named value "each" stands for each element of the set in turn.
            var each = Test(BooleanOperatorsEnum.GTR, new IntegerAtomType(AtomSourceEnum.namedValue, "each"), new IntegerAtomType(2L));
            var set = new SetAtomType(AtomSourceEnum.parameter, "Sizes");
            var data = Packet(("Sizes", new List<object> { 3, 1 }));
            // The set holds 3 and 1, so ALL fails on 1 and SOME holds on 3.
            Assert.False(Test(BooleanOperatorsEnum.ALL, set, each).Value(data));
            Assert.True(Test(BooleanOperatorsEnum.SOME, set, each).Value(data));
        }

        [Fact]
        public void ChecksReportMalformedExpressionsAndActions()
        {
            var substring = new StringExpressionType(StringOperatorsEnum.SUBSTRING, new List<CIValueType> { new StringAtomType("abcdef"), new IntegerAtomType(2L), new IntegerAtomType(3L) });
            // SUBSTRING starts at zero-based index 2 and takes 3 characters: "cde".
            Assert.True(substring.Check(Packet()));
            Assert.Equal("cde", substring.Evaluate(Packet()));
            Assert.False(new StringExpressionType(StringOperatorsEnum.REPLACE, new List<CIValueType> { new StringAtomType("abc"), new StringAtomType("b") }).Check(Packet()));
            // An ASSIGN with no operands fails its check.
            Assert.False(new ActionType { ActionOperator = ActionOperatorEnum.ASSIGN }.Check(Packet()));
            // VALIDURI given two operands fails its check.
            Assert.False(Test(BooleanOperatorsEnum.VALIDURI, new StringAtomType("a"), new StringAtomType("b")).Check(Packet()));
            // SOME over an empty set, with a string instead of a boolean test, fails its check.
            Assert.False(Test(BooleanOperatorsEnum.SOME, new SetAtomType(new List<object>()), new StringAtomType("b")).Check(Packet()));

            // A nested operand that fails its own check fails the whole tree.
            var halfSum = new ArithmeticExpressionType(ArithmeticOperatorsEnum.PLUS, new List<CIValueType> { new IntegerAtomType(1L) });
            Assert.False(new ArithmeticExpressionType(ArithmeticOperatorsEnum.TIMES, new List<CIValueType> { halfSum, new IntegerAtomType(2L) }).Check(Packet()));
            var halfReplace = new StringExpressionType(StringOperatorsEnum.REPLACE, new List<CIValueType> { new StringAtomType("abc"), new StringAtomType("b") });
            Assert.False(new StringExpressionType(StringOperatorsEnum.CONCAT, new List<CIValueType> { halfReplace, new StringAtomType("c") }).Check(Packet()));
            Assert.False(new ConditionalActionType(Test(BooleanOperatorsEnum.EQL, halfSum, new IntegerAtomType(1L)), new ActionType(Text("Seen"), ActionOperatorEnum.ASSIGN, new StringAtomType("y"))).Check(Packet()));
            // An ASSIGN whose value is a malformed expression fails its check as well.
            Assert.False(new ActionType(ActionOperatorEnum.ASSIGN, new CIValueType[] { Param("Total"), halfSum }).Check(Packet()));
        }

        [Fact]
        public void RuleNumbersAreWrittenAndReadAlikeUnderEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The reference text is written under the invariant culture and kept for comparison.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string[] written = { new FloatAtomType(1.5).XmlFor(), new DecimalAtomType(2.25m).XmlFor() };
            // German formatting uses a comma as its decimal separator, so any number written or
            // parsed through the current culture would differ from the reference here.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(written, new[] { new FloatAtomType(1.5).XmlFor(), new DecimalAtomType(2.25m).XmlFor() });
                Assert.Equal(1.5, ((FloatAtomType)CIValueType.Initialize(XElement.Parse(written[0]))).AtomValue);
                Assert.Equal(2.25m, ((DecimalAtomType)CIValueType.Initialize(XElement.Parse(written[1]))).AtomValue);
            }
            finally
            {
                // The process culture is restored, so that later tests are not affected.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OperandsAndSetsBuiltInCodeBehave()
        {
            var sum = new ArithmeticExpressionType(ArithmeticOperatorsEnum.PLUS, new List<CIValueType> { new IntegerAtomType(10L), new IntegerAtomType(1L) });
            // Operands is a live list: replacing its first entry changes the sum to 5 + 1 = 6.
            sum.Operands[0] = new IntegerAtomType(5L);
            Assert.Equal(6L, sum.Evaluate(Packet()));
            sum.Operands.RemoveAt(0);
            Assert.Single(sum.Operands);

            // Set members are joined by commas with no spaces.
            Assert.Equal("1,2", new SetAtomType(new List<object> { 1, 2 }).ToString(ExpressionFormatEnum.text));
        }
    }
}
