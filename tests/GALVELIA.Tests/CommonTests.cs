/*
 * Unit tests for shared helpers: ExternalIDType's escaping, parts, parsing and date text, the
 * GoogleTokenizerType query splitter, and how LoggerDelegate and Globals.LoggerWrapper pass
 * parameters. Each test builds its own values, so they share no state.
 */
using System;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.Serializer;
using Xunit;

namespace GALVELIA.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ExternalIdJoinsEscapedPartsAndReadsThemBack()
        {
            // Parts are joined with "_", and "_" or "*" inside a part is percent-escaped so the
            // separator stays unambiguous.
            var id = new ExternalIDType("a_b*c", 7);
            Assert.Equal("a%5fb%2ac_7", id.ToString());
            Assert.Equal(7, id.GetPart(1));
            Assert.Null(id.GetPart(2));

            var back = ExternalIDType.ExternalIDFromEscapedString(id.ToString());
            Assert.Equal(id.ToString(), back.ToString());
            // After parsing, part 1 is the string "7" rather than the int 7, because the joined
            // text keeps no types.
            Assert.Equal("7", back.GetPart(1));
        }

        [Fact]
        public void ExternalIdRejectsNullAndReferenceParts()
        {
            // Null and plain-object parts are accepted by the constructor and throw only when
            // ToString joins them.
            Assert.Throws<ArgumentException>(() => new ExternalIDType("a", null).ToString());
            Assert.Throws<ArgumentException>(() => new ExternalIDType(new object()).ToString());
            // ExternalIDFromParts returns null for a null and an empty part instead of throwing.
            Assert.Null(ExternalIDType.ExternalIDFromParts(new object[] { null, "" }));
        }

        [Fact]
        public void ExternalIdDateTimePartRoundTripsThroughItsString()
        {
            var when = new DateTime(2020, 5, 6, 7, 8, 9, 10, DateTimeKind.Utc);
            // The time uses dashes and ends in Z, so the text can sit inside an ID.
            string text = ExternalIDType.DateTimeString(when);
            Assert.Equal("2020-05-06T07-08-09.010Z", text);
            // ParseDateTime's result is compared after ToUniversalTime; a date without a time part
            // is rejected.
            Assert.Equal(when, ExternalIDType.ParseDateTime(text).ToUniversalTime());
            Assert.Throws<ArgumentException>(() => ExternalIDType.ParseDateTime("2020-05-06"));
        }

        [Fact]
        public void GoogleTokenizerKeepsQuotedPhraseMarksAndLanguageNames()
        {
            // Null tokens are dropped before comparing; the phrase keeps its quotes, and "-"
            // becomes a token of its own.
            var tokens = new GoogleTokenizerType("\"red car\" -c# c++ 10%").TokenStrings.Where(t => t != null).ToList();
            Assert.Equal(new[] { "\"red car\"", "-", "c#", "c++", "10%" }, tokens);
            // A closing quote after a backslash does not close the phrase, which then runs to the end.
            Assert.Equal(new[] { "\"C:\\dir\\\"" }, new GoogleTokenizerType("\"C:\\dir\\\"").TokenStrings.Where(t => t != null));
        }

        [Fact]
        public void LoggerTakesItsParametersOneByOne()
        {
            object[] seen = null;
            LoggerDelegate logger = (status, minor, message, paras) => { seen = paras; return LoggerResponseEnum.giveUp; };
            // LoggerWrapper returns false when the logger answers giveUp.
            Assert.False(Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.Generic, "{0} {1}", new object[] { 1, 2 }, logger));
            // Separate arguments after the message reach the delegate as one paras array.
            logger(MajorEnum.Info, MinorEnum.None, "{0} {1}", "a", "b");
            Assert.Equal(new object[] { "a", "b" }, seen);
        }
    }
}
