/*
 * Chooses a separator based on whether the text built so far is empty, and maps an enum member
 * name to its integer value by reflection.
 */
using System;
using System.Reflection;

namespace GALVELIA.Common
{
	public static class JALRARIOExtensionMethods
	{
		public static string Seperator(this string fromValue, string seperator)
		{
			if (string.IsNullOrEmpty(fromValue))
				return string.Empty;
			return seperator;
		}

		public static string Seperator(this string fromValue, string firstSeperator, string subsequentSeperator)
		{
			if (string.IsNullOrEmpty(fromValue))
				return firstSeperator;
			return subsequentSeperator;
		}

		public static int StringToEnum(this string fromValue, Type enumType)
		{
			int result = 0;
			foreach (var field in enumType.GetFields())
			{
				// Skips the enum's non-literal instance field, since only literal fields are
				// members.
				if(field.IsLiteral)
				{
					// The name match is exact and case-sensitive.
					if (field.Name == fromValue)
						return (int)field.GetValue(null);
					result++;
				}
			}
			// default to 0 (The enumerated version of null)
			return 0;
		}


	}
}
