using System;
using System.Reflection;

namespace GALVELIA.Common
{
    public static class JalrarioExtensionMethods
    {
        /// <summary>
        /// Seperator method used to seperate the string with a given seperator if its not empty
        /// </summary>
        /// <param name="fromValue"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static string Seperator(this string fromValue, string seperator)
        {
            // Null counts as empty, so for example "".Seperator(", ") gives "" and
            // "a".Seperator(", ") gives ", ".
            if (String.IsNullOrEmpty(fromValue)) return String.Empty;
            return seperator;
        }

        /// <summary>
        /// Seperator method to see if its the first item, in which case use one seperator, otherwise use second.
        /// </summary>
        /// <param name="fromValue"></param>
        /// <param name="firstSeperator"></param>
        /// <param name="subsequentSeperator"></param>
        /// <returns></returns>
        public static string Seperator(this string fromValue, string firstSeperator, string subsequentSeperator)
        {
            // An empty accumulator means the first item, so it takes the first separator.
            if (String.IsNullOrEmpty(fromValue)) return firstSeperator;
            return subsequentSeperator;
        }

        /// <summary>
        /// Matches constant field names exactly and case-sensitively. An unknown name returns 0,
        /// which is indistinguishable from a member whose value is 0.
        /// </summary>
        public static int StringToEnum(this string fromValue, Type enumType)
        {
            object o = new object();
            foreach (FieldInfo field in enumType.GetFields())
            {
                if (field.IsLiteral)
                {
                    // The unboxing cast only succeeds for enums whose underlying type is int.
                    if (field.Name == fromValue) return (int) field.GetValue(o);
                }
            }
            return 0;
        }
    }
}
