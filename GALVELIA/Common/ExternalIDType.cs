/*
 * Builds a delimited string identifier from an ordered list of parts, and splits such strings back
 * into string parts. ToString joins the parts with '_', escapes '_' and '*' inside string parts,
 * and writes DateTime parts in a fixed UTC form that ParseDateTime reads back as local time. The
 * static factories fill the list through the private constructor, so no extra part is added first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GALVELIA.Common
{
    /// <summary>
    /// Represents an external ID made up of one or more parts.
    /// Defines how a series of part values is converted into an external ID string with escaping of reserved characters.
    /// </summary>
    [Serializable]
    public class ExternalIDType
    {
        public const char ExternalIdentifierDelimiter = '_';

        readonly List<object> _parts = new List<object>();

        /// <summary>
        /// Matches exactly what DateTimeString writes: hyphens, not colons, separate the time
        /// fields, and exactly three millisecond digits are required.
        /// </summary>
        static readonly Regex DateTimeRegex = new Regex("^([0-9]{4})-([0-9]{2})-([0-9]{2})T([0-9]{2})-([0-9]{2})-([0-9]{2})\\.([0-9]{3})Z$");
        /// <summary>
        /// Each of these characters is replaced by '%' and its lowercase hex code, so '_' becomes
        /// %5f and '*' becomes %2a.
        /// </summary>
        static readonly char[] ExtraEscapeCharacters = new char[] { ExternalIdentifierDelimiter, '*' };

        public ExternalIDType(string part)
        {
            this._parts.Add(part);
        }

        ExternalIDType() { }

        public ExternalIDType(IEnumerable<object> parts)
        {
            this._parts.AddRange(parts);
        }

        /// <summary>
        /// The cast sends the array to the IEnumerable overload instead of calling this constructor
        /// again.
        /// </summary>
        public ExternalIDType(params object[] parts) : this((IEnumerable<object>)parts) { }

        public Object GetPart(int index)
        {
            // Indexes at or past the count return null; a negative index reaches the list indexer
            // and throws.
            if (index < _parts.Count)
                return _parts[index];
            return null;
        }

        public override string ToString()
        {
            string retval = string.Empty;

            foreach (object part in _parts)
            {
                if (part == null)
                    throw new ArgumentException("ExternalID part is null");

                Type partType = part.GetType();
                if (partType.IsValueType == false && partType.Name != "String")
                    throw new ArgumentException(string.Format("ExternalID parts must be value types: {0} of type {1}", part, partType.Name));

                // Strings are escaped, DateTime values go through DateTimeString, and other value
                // types use their own ToString, so an enum contributes its name; only value types
                // and strings get this far.
                retval += retval.Seperator(ExternalIdentifierDelimiter.ToString()) + (partType.Name == "String" ? ExternalIDEscape(part.ToString()) : partType.Name == "DateTime" ? DateTimeString((DateTime)part) : part.ToString()); // escape if a string
            }
            return retval;
        }

        public static ExternalIDType ExternalIDFromParts(IEnumerable<Object> parts)
        {
            // Null is returned for no list, an empty list, or a list whose parts are all null or
            // print as empty; otherwise every part is kept, even a null one.
            if (parts == null || parts.Count() == 0 || parts.All(p => p == null || p.ToString() == string.Empty))
                return null;

            var retval = new ExternalIDType();
            retval._parts.AddRange(parts);
            return retval;
        }

        public static ExternalIDType ExternalIDFromEscapedString(String value)
        {
            if (String.IsNullOrEmpty(value))
                return null;

            // A value with no delimiter gives one part, and adjacent delimiters give an empty
            // part; every part is stored as a string, whatever type it had before joining.
            string[] parts = value.Split(ExternalIdentifierDelimiter);
            var retval = new ExternalIDType();
            foreach (string st in parts)
                retval._parts.Add(ExternalIDUnescape(st));
            return retval;
        }

        public static string DateTimeString(DateTime x)
        {
            var rawDate = x.ToUniversalTime();
            return string.Format("{0:0000}-{1:00}-{2:00}T{3:00}-{4:00}-{5:00}.{6:000}Z", rawDate.Year, rawDate.Month, rawDate.Day, rawDate.Hour, rawDate.Minute, rawDate.Second, rawDate.Millisecond);
        }

        public static DateTime ParseDateTime(string s)
        {
            Match m = DateTimeRegex.Match(s);
            if (m.Success)
            {
                int year = int.Parse(m.Groups[1].Value);
                int month = int.Parse(m.Groups[2].Value);
                int day = int.Parse(m.Groups[3].Value);
                int hour = int.Parse(m.Groups[4].Value);
                int minute = int.Parse(m.Groups[5].Value);
                int second = int.Parse(m.Groups[6].Value);
                int millisecond = int.Parse(m.Groups[7].Value);

                var rawDate = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
                // The fields are read as UTC and returned as local time; a value such as month 13
                // passes the regex but makes the DateTime constructor throw.
                DateTime localTime = rawDate.ToLocalTime();
                return localTime;
            }
            else
                throw new ArgumentException(string.Format("Not a valid date/time string: {0}", s));
        }

        public static string ExternalIDEscape(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return raw;

            string retval = raw;
            foreach (char ch in ExtraEscapeCharacters)
            {
                string hex = "%" + ((int)ch).ToString("x");
                retval = retval.Replace(ch.ToString(), hex);
            }
            return retval;
        }

        public static string ExternalIDUnescape(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return encoded;

            return encoded;
        }
    }
}
