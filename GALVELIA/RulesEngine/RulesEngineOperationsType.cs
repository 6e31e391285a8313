using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// Exposed to COM so rule expressions can call these tests by name; each test takes loosely
    /// typed operands and decides for itself how null, empty and wrong-typed input behave.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RulesEngineOperationsType : IRulesEngineOperationsType
    {
        readonly IDataPacketType m_Owner;

        public RulesEngineOperationsType(IDataPacketType owner) { m_Owner = owner; }

        #region Test members

        /// <summary>
        /// Determines whether the first operand contains the second operand
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool CONTAINS(object op1, object op2)
        {
            // A null operand fails the test
            if (op1 == null || op2 == null)
                return false;

            // Turn op1 and op2 into strings
            string sOp1 = op1.ToString();
            // Matching is case-insensitive under the current culture, unlike ENDSWITH and
            // STARTSWITH, which compare case-sensitively.
            string sOp2 = op2.ToString();

            // return if the string contains the string
            return sOp1.IndexOf(sOp2, StringComparison.CurrentCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Determines whether the string contains html or xml embedded into it
        /// </summary>
        /// <param name="op1"></param>
        /// <returns></returns>
        public bool CONTAINSHTML(object op1)
        {
            // A null value holds no html
            if (op1 == null)
                return false;

            // Null passes as "no html", but any non-string operand throws rather than being
            // converted with ToString.
            if (!(op1 is string))
                throw new ArgumentException(string.Format("{0} cannot be used in a does not contain html expression",op1));

            // NOT beautiful but effective
            Regex rx = new Regex(@"</?\w+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)/?>");
            // True means at least one tag-like fragment such as "<b>" or "</p>" was found, so a
            // rule expecting no html must negate this result.
            return rx.Matches((string)op1).Count > 0;

        }

        /// <summary>
        /// Determines whether the first operand ends with the second operand
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool ENDSWITH(object op1, object op2)
        {
            // A null operand fails the test
            if (op1 == null || op2 == null)
                return false;

            // return if rightmost characters in the 1st operand are equal to the 
            // characters of the 2nd operand
            return op1.ToString().EndsWith(op2.ToString());
        }
        /// <summary>
        /// Does a regular expression match operation between the two operands
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public bool LIKEMATCH(object op1, object op2, bool ignoreCase)
        {
            // A null operand fails the test
            if (op1 == null || op2 == null)
                return false;

            // return if the regular expression matches
            Regex regex = new Regex(op2.ToString(), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            // IsMatch succeeds on a match anywhere in the text; the pattern must carry its own
            // anchors to constrain the whole value.
            return regex.IsMatch(op1.ToString());
        }

        /// <summary>
        /// Does a regular expression match operation between the two operands
        /// Distingushes between upper and lower case operands
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool LIKEMATCH(object op1, object op2)
        {
            return LIKEMATCH(op1, op2, false);
        }

        /// <summary>
        /// Returns TRUE if the first argument is an exact match of the 2nd argument
        /// applied as a regular expression
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public bool EXACTMATCH(object op1, object op2, bool ignoreCase)
        {
            // Null op1 returns true by definition
            if (op1 == null || op1.ToString().Length == 0)
                return true;

            // Null op2 is an error
            if (op2 == null)
                throw new ArgumentException("Invalid EXACTMATCH operator - the regular expression is missing");
 
            // Unlike LIKEMATCH, a null or empty first operand passes here, while a missing pattern
            // throws.
            Regex regex = new Regex(op2.ToString(), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            MatchCollection matches = regex.Matches(op1.ToString());

            // The value passes only if the pattern yields exactly one match covering the whole
            // string. For example, "\d+" against "12a3" gives two matches and fails, while against
            // "123" it passes.
            return matches.Count == 1 && string.Compare(matches[0].Value, op1.ToString(), ignoreCase) == 0;
        }

        /// <summary>
        /// Returns TRUE if the first argument is an exact match of the 2nd argument
        /// applied as a regular expression
        /// Distingushes between upper and lower case operands
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool EXACTMATCH(object op1, object op2)
        {
            return EXACTMATCH(op1, op2, false);
        }

        public bool MAXLENGTHTEST(object op1, object op2)
        {
            // null value first operand passes the test by definition
            if (op1 == null)
                return true;

            // null second operand flags an error
            if (op2 == null)
                return false;

            // The limit may arrive as an int, a short or any value whose text parses as an int;
            // anything else throws.
            int max;
            if (op2 is int || op2 is short)
                max = Convert.ToInt32(op2);
            else if (!int.TryParse(op2.ToString(), out max))
                throw new ArgumentException(string.Format("MAXLENGTHTEST requires an integer as its second parameter: {0} cannot be construed as such", op2));

            // For floating and decimal values the '.' is not counted, so 12.34 has length 4. A
            // minus sign still counts.
            if (op1 is decimal || op1 is double || op1 is float)
                return op1.ToString().Replace(".", "").Length <= max;

            // Strings and all other types are measured by the length of their ToString text.
            return op1.ToString().Length <= max;
        }

        public bool MINLENGTHTEST(object op1, object op2)
        {
            // null value first operand passes the test by definition
            if (op1 == null)
                return true;

            // null second operand flags an error
            if (op2 == null)
                return false;

            // Parsed the same way as the limit in MAXLENGTHTEST.
            int min;
            if (op2 is int || op2 is short)
                min = Convert.ToInt32(op2);
            else if (!int.TryParse(op2.ToString(), out min))
                throw new ArgumentException(string.Format("MINLENGTHTEST requires an integer as its second parameter: {0} cannot be construed as such", op2));

            // convert the decimal to a string in order to determine its length
            if (op1 is decimal || op1 is double || op1 is float)
                return op1.ToString().Replace(".", "").Length >= min;

            // For all other value types, convert to a string and determine the length of the truncated string
            return op1.ToString().Length >= min;
        }

        /// <summary>
        /// TRUE if the first operand is a decimal with a scale that is no longer than the
        /// second operand
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool PRECISIONTEST(object op1, object op2)
        {
            // null value first operand passes the test by definition
            if (op1 == null)
                return true;

            // null second operand flags an error
            if (op2 == null)
                return false;

            // The allowed number of digits after the decimal point.
            int precision;
            if (op2 is int || op2 is short)
                precision = Convert.ToInt32(op2);
            else if (!int.TryParse(op2.ToString(), out precision))
                throw new ArgumentException(string.Format("PRESCISIONTEST requires an integer as its second parameter: {0} cannot be construed as such", op2));

            decimal dec;
            // Non-decimal operands are converted through their text, so a numeric string such as
            // "1.25" is accepted.
            if (op1 is decimal)
                dec = (decimal)op1;
            else if (!decimal.TryParse(op1.ToString(), out dec))
                throw new ArgumentException(string.Format("PRESCISIONTEST requires a decimal as its first parameter: {0} cannot be construed as such", op1));
                    
            // Convert the decimal to a string in order to determine its precision
            string decString = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Digits after the point are the string length minus the point's position minus one.
            // For example, "1.234" has length 5 and the point at 1, giving 3. A decimal keeps
            // trailing zeros, so 1.50m counts as 2 digits; a value without a point has none.
            int index = decString.IndexOf(".");

            // Just check against the max length of the eventual var char
            if (index > -1 && precision < (decString.Length - (index + 1)))
                return false;

            return true;
        }
        public bool STARTSWITH(object op1, object op2)
        {
            // A null operand fails the test
            if (op1 == null || op2 == null)
                return false;

            // return if leftmost characters in the 1st operand are equal to the 
            // characters of the 2nd operand
            return op1.ToString().StartsWith(op2.ToString());
        }

        /// <summary>
        /// TRUE if the first operand is a valid ISBN string
        /// </summary>
        /// <param name="op1"></param>
        /// <returns></returns>
        public bool VALIDISBN(object op1)
        {
            // An unspecified item is valid
            if (op1 == null)
                return true;

            // Blank-looking values are not treated as null here; an empty string fails the ISBN
            // pattern.
            return ValidISBN(op1.ToString());
        }

        /// <summary>
        /// TRUE if the first operand is a valid universal price code
        /// </summary>
        /// <param name="op1"></param>
        /// <returns></returns>
        public bool VALIDUPC(object op1)
        {
            // An unspecified item is valid
            if (op1 == null)
                return true;

            // An empty or whitespace string is rejected by ValidUpc; only a null operand passes.
            return ValidUpc(op1.ToString());
        }

        /// <summary>
        /// TRUE if the first operand is a valid URI
        /// </summary>
        /// <param name="op1"></param>
        /// <returns></returns>
        public bool VALIDURI(object op1)
        {
            // An unspecified item is valid
            if (op1 == null)
                return true;

            // Only absolute URIs can pass, because a relative string makes the Uri constructor
            // throw.
            return ValidUri(op1.ToString());
        }

        /// <summary>
        /// TRUE if the operand contains at least one value
        /// This means a non-empty collection or a value other than null
        /// 
        /// </summary>
        /// <param name="op1"></param>
        /// <returns></returns>
        public bool HASAVALUE(object op1)
        {
            // A null value is always false
            if (op1 == null)
                return false;

            // A collection fails unless it has at least one value
            if (op1 is IEnumerable)
                return ((IEnumerable)op1).GetEnumerator().MoveNext();

            // Any other object returns as true
            return true;
        }

        /// <summary>
        /// Tries to evaluate a condition for all items in a collection
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public bool ALL(object op1, object op2)
        {
            // A null list passes. An empty list also passes, because the loop never runs.
            if (op1 == null)
                return true;

            // The condition is checked before the list, so a wrong condition type is reported even
            // when the list is also invalid.
            if (!(op2 is IBooleanValue))
                throw new ArgumentException(string.Format("The second parameter to ALL must be a Boolean expression: actual parameter was {0}", op2));

            if (!(op1 is IEnumerable))
                throw new ArgumentException(string.Format("The first parameter to ALL must be a list of some sort: actual parameter was {0}", op1));

            RulesEngineDataPacket data;
            foreach (object item in (IEnumerable)op1)
            {
                // Each item gets a fresh packet containing only "each". The condition cannot see
                // the outer packet's bindings.
                data = new RulesEngineDataPacket();
                data.Bind("each", item);

                // Stops at the first failing item; later items are never evaluated.
                if (!((IBooleanValue)op2).Value(data))
                    return false;
            }

            return true;
        }

        public bool SOME(object op1, object op2)
        {
            // A null list counts as satisfied here too. An empty list, however, returns false.
            if (op1 == null)
                return true;

            if (!(op2 is IBooleanValue))
                throw new ArgumentException(string.Format("The second parameter to SOME must be a Boolean expression: actual parameter was {0}", op2));

            if (!(op1 is IEnumerable))
                throw new ArgumentException(string.Format("The first parameter to SOME must be a list of some sort: actual parameter was {0}", op1));

            RulesEngineDataPacket data;
            foreach (object item in (IEnumerable)op1)
            {
                data = new RulesEngineDataPacket();
                data.Bind("each", item);

                // Stops at the first item that satisfies the condition.
                if (((IBooleanValue)op2).Value(data))
                    return true;
            }

            return false;
        }

        #endregion

        #region Modifier Methods

        public void CREATEITEM(object itemType)
        {
            // The creation request is passed to the owner's SetValue delegate with the type's
            // text; a null itemType throws before the call.
            m_Owner.SetValue.Invoke("CreateItem", itemType.ToString(), m_Owner);
        }

        /// <summary>
        /// severity may be a MajorEnum, its number or its name, such as "Warning"; the name is
        /// matched ignoring case.
        /// </summary>
        static MajorEnum Severity(object severity)
        {
            return (MajorEnum)Enum.Parse(typeof(MajorEnum), severity.ToString(), true);
        }

        public void ADDMESSAGE(object messageNumber, object organizationDomain, object severity, object message, object parameter1, object parameter2, object parameter3)
        {
            // A null message throws.
            m_Owner.Logger(Severity(severity), MinorEnum.Generic, 
                            message.ToString(),
                            new[] { organizationDomain, parameter1, parameter2, parameter3 });

        }

        public void ADDITEMMESSAGE(object severity, object message)
        {
            m_Owner.Logger(Severity(severity), MinorEnum.Generic, 
                            message.ToString(),
                            new object[] { });
        }

        public void ADDPROPERTYMESSAGE(object severity, object message, object propertyName)
        {
            m_Owner.Logger(Severity(severity), MinorEnum.Generic,
                            message.ToString(),
                            new[] { propertyName });
        }
        #endregion

        #region Private members

        private static bool ValidISBN(string isbn)
        {
            try
            {
                // Accepts either a 978/979 prefix followed by three or four digit groups, or four
                // digit groups with an optional trailing X. Each group may be joined by single
                // hyphens. A lowercase x does not match.
                Regex isbnRegex = new Regex(@"^(((978)|(979))([-]?[0-9]+){3,4})$|^(([-]?[0-9]+){4}([-]?X)?)$");

                // This match should be the same as the string if it is valid
                if (isbn == null)
                    return true;
                // Match returns only the first match; comparing it with the input ensures the
                // whole string matched and nothing extra surrounds it.
                if (isbnRegex.Match(isbn).Value != isbn)
                    return false;

                isbn = isbn.Replace(" ", "").Replace("-", "");

                // ISBN-13 check: the weights alternate 1,3 across the first 12 digits. For
                // 978030640615, the sum is 93; 93 % 10 = 3 and 10 - 3 = 7, so the check digit must
                // be 7.
                if ((isbn.StartsWith("978") || isbn.StartsWith("979")) && isbn.Length == 13)
                {
                    if (isbn.Length != 13)
                        return false;
                    int sum = 0;
                    for (int x = 0; x < 12; x++)
                        sum += (isbn[x] - '0') * (x % 2 == 0 ? 1 : 3);

                    sum = 10 - (sum % 10);
                    // When the sum is a multiple of 10, the subtraction gives 10, and this maps it
                    // back to the digit 0.
                    sum = sum == 10 ? 0 : sum;
                    return isbn[isbn.Length - 1] == Convert.ToChar(sum + '0');
                }

                // Anything that is not a 978/979 thirteen-digit value must be exactly ten
                // characters; other group totals allowed by the pattern end here.
                if (isbn.Length != 10)
                    return false;
                else
                {
                    int sum = 0;
                    // ISBN-10 check: the weights run 10 down to 2. For 030640615, the sum is 130;
                    // 130 % 11 = 9 and 11 - 9 = 2, so the check digit must be 2.
                    for (int x = 0; x < 9; x++)
                        sum += (isbn[x] - '0') * (10 - x);

                    sum = 11 - (sum % 11);
                    char check;
                    switch (sum)
                    {
                        // A remainder of 1 leaves 10, which ISBN-10 writes as X.
                        case 10:
                            check = 'X';
                            break;
                        // A remainder of 0 leaves 11, which is written as 0.
                        case 11:
                            check = '0';
                            break;
                        default:
                            check = Convert.ToChar(sum + '0');
                            break;
                    }
                    return isbn[isbn.Length - 1] == check;
                }

            }
            catch (ArgumentNullException)
            {
                return false;
            }

        }

        class CheckDigits
        {
            public enum UPCValidationEnum
            {
                UPCChecksumInvalid = 0,
                UPCChecksumValid = 1,
                UPCLengthInvalid = 2
            }

            public static UPCValidationEnum ValidateUPC(string rsUPC)
            {
                // Any non-digit reports a bad checksum rather than a bad length, so callers cannot
                // tell the two cases apart for such input.
                if (!Regex.IsMatch(rsUPC, "^\\d+$"))
                    return UPCValidationEnum.UPCChecksumInvalid;
                else if (rsUPC.Length == 8)
                {
                    string sUPC12 = string.Empty;
                    int iThis;

                    // For 8-digit UPC-E, the seventh digit selects how the body is expanded to a
                    // 12-digit UPC-A. The eighth digit is kept as the check digit.
                    iThis = Convert.ToInt32(rsUPC.Substring(6, 1));
                    if (iThis == 0)
                        sUPC12 = rsUPC.Substring(0, 3) + iThis + "0000" + rsUPC.Substring(3, 3) + rsUPC.Substring(7, 1);
                    else if (iThis == 1)
                        sUPC12 = rsUPC.Substring(0, 3) + iThis + "0000" + rsUPC.Substring(3, 3) + rsUPC.Substring(7, 1);
                    else if (iThis == 2)
                        sUPC12 = rsUPC.Substring(0, 3) + iThis + "0000" + rsUPC.Substring(3, 3) + rsUPC.Substring(7, 1);
                    else if (iThis == 3)
                        sUPC12 = rsUPC.Substring(0, 4) + "00000" + rsUPC.Substring(4, 2) + rsUPC.Substring(7, 1);
                    else if (iThis == 4)
                        sUPC12 = rsUPC.Substring(0, 5) + "00000" + rsUPC.Substring(5, 1) + rsUPC.Substring(7, 1);
                    else if (iThis == 5)
                        sUPC12 = rsUPC.Substring(0, 6) + "0000" + iThis + rsUPC.Substring(7, 1);
                    else if (iThis == 6)
                        sUPC12 = rsUPC.Substring(0, 6) + "0000" + iThis + rsUPC.Substring(7, 1);
                    else if (iThis == 7)
                        sUPC12 = rsUPC.Substring(0, 6) + "0000" + iThis + rsUPC.Substring(7, 1);
                    else if (iThis == 8)
                        sUPC12 = rsUPC.Substring(0, 6) + "0000" + iThis + rsUPC.Substring(7, 1);
                    else if (iThis == 9)
                        sUPC12 = rsUPC.Substring(0, 6) + "0000" + iThis + rsUPC.Substring(7, 1);

                    // The check digit is recomputed over the expanded form's first 11 digits and
                    // compared with its last digit.
                    if (sUPC12.EndsWith(GenerateUPCCheckDigit(sUPC12.Substring(0, 11))))
                        return UPCValidationEnum.UPCChecksumValid;
                    else
                        return UPCValidationEnum.UPCChecksumInvalid;
                }
                else if (rsUPC.Length >= 12 && rsUPC.Length <= 14)
                {
                    // For 12 to 14 digits, everything but the last digit is the payload; the last
                    // digit must equal the computed check digit.
                    if (rsUPC.EndsWith(GenerateUPCCheckDigit(rsUPC.Substring(0, rsUPC.Length - 1))))
                        return UPCValidationEnum.UPCChecksumValid;
                    else
                        return UPCValidationEnum.UPCChecksumInvalid;
                }
                else
                    return UPCValidationEnum.UPCLengthInvalid;
            }
            public static string GenerateUPCCheckDigit(string rsUPC)
            {
                char[] cDigit = rsUPC.ToCharArray();
                int iLen = rsUPC.Length + 1;
                int iEven = 0;
                int iOdd = 0;

                // For 11- or 13-digit payloads, digits at even indexes weigh 3 and odd indexes
                // weigh 1. For example, 03600029145 gives 14*3 + 16 = 58, so the check digit is 10
                // - 8 = 2.
                if (iLen == 12 || iLen == 14)
                {
                    for (int i = 0; i <= iLen - 2; i += 2)
                    {
                        iOdd += int.Parse(cDigit[i].ToString());
                    }
                    iOdd *= 3;

                    for (int i = 1; i <= iLen - 2; i += 2)
                    {
                        iOdd += int.Parse(cDigit[i].ToString());
                    }
                }
                else if (iLen == 13)
                {
                    for (int i = 1; i <= 11; i += 2)
                    {
                        iEven += int.Parse(cDigit[i].ToString());
                    }
                    iEven *= 3;

                    for (int i = 0; i <= 11; i += 2)
                    {
                        iOdd += int.Parse(cDigit[i].ToString());
                    }
                }

                // Payloads of any other length add nothing, so they always yield "0".
                int iTemp = (iEven + iOdd);
                int iMOD = iTemp % 10;
                if (iMOD == 0)
                    return Convert.ToString(0);
                return Convert.ToString(10 - iMOD);

            }


        }

        /// <summary>
        /// Removes control characters except tab, line feed and carriage return, which the later
        /// whitespace handling deals with.
        /// </summary>
        static readonly Regex CleanStringRegex = new Regex("[\x00-\x08]|[\x0b-\x0c]|[\x0e-\x1f]");
        static string CleanString(string rsString)
        {
            return CleanStringRegex.Replace(rsString, string.Empty);
        }

        static bool IsNumericValue(Object ruValue)
        {
            Double result;
            // NumberStyles.Any with invariant format accepts signs, exponents, thousands
            // separators and currency symbols. The later checksum parsing still rejects anything
            // that is not a digit.
            bool numeric = Double.TryParse(Convert.ToString(ruValue), System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo, out result);

            return numeric;
        }

        static bool ValidUpc(string rsUPC)
        {
            if (rsUPC == null)
            {
                //
                // A null string is valid
                //
                return true;
            }
            else
            {
                string sIn = CleanString(rsUPC).Trim();

                if (sIn.Length == 0)
                {
                    return false;
                }
                else if (Regex.IsMatch(sIn, @"NULL|NO\s*UPC|NOT\s*ISSUED|N\/A|N\\A|NIL|H2F|^CDW0", RegexOptions.IgnoreCase))
                {
                    return false;
                }
                else
                {
                    // Strips a leading '#', every hyphen and whitespace character, and one
                    // trailing lowercase 'd'.
                    sIn = Regex.Replace(sIn, @"^#|-|\s|d$", string.Empty);

                    if (sIn.Length == 0)
                    {
                        return false;
                    }
                    else if (string.Empty.PadLeft(sIn.Length, sIn.Substring(0, 1).ToCharArray()[0]).Equals(sIn))
                    {
                        return false;
                    }
                    else
                    {
                        // Rounds DOWN Values that were Erroneously Entered with a Decimal
                        if (Regex.IsMatch(sIn, @"(\d*)(\.)(\d*)"))
                        {
                            // Only the integer part before the first '.' is kept.
                            string[] sIndex = sIn.Split('.');

                            if (sIndex.Length > 0)
                                sIn = sIndex[0];
                        }
                        else if (!IsNumericValue(sIn))
                        {
                            return false;
                        }

                        if (sIn.Length < 12)
                        {
                            // Nine or ten digits are left-padded with zeros to eleven.
                            if (sIn.Length > 8 && sIn.Length < 11)
                            {
                                //
                                // zero pad to 11 to attempt to match common UPC-E with leading zeros
                                //
                                sIn = sIn.PadLeft(11, '0');
                            }

                            if (sIn.Length == 11)
                            {
                                // With eleven digits, first try them as a 12-digit code with a
                                // leading 0. If that checksum fails, a computed check digit is
                                // appended instead, so that path always validates below.
                                CheckDigits.UPCValidationEnum validationValue = CheckDigits.ValidateUPC("0" + sIn);
                                if (validationValue == CheckDigits.UPCValidationEnum.UPCChecksumInvalid)
                                {
                                    // Bad check digit
                                    // Add calculated Check digit and retest
                                    sIn += CheckDigits.GenerateUPCCheckDigit(sIn);
                                }
                                else
                                {
                                    // We have a Valid Check Digit now Adjust String
                                    // This intentionally fixes a common case of UPC erroneous data entry
                                    sIn = "0" + sIn;
                                }
                            }
                        }
                        else if (sIn.Length > 12)
                        {
                            // Leading zeros are dropped until twelve digits remain, so a
                            // zero-padded EAN-13 or GTIN-14 is checked as 12 digits where it can
                            // be.
                            while (sIn.Length > 12 && sIn.StartsWith("0"))
                                sIn = sIn.Substring(1);
                        }

                        CheckDigits.UPCValidationEnum validation = CheckDigits.ValidateUPC(sIn);
                        if (validation == CheckDigits.UPCValidationEnum.UPCChecksumValid)
                            return true;
                        else if (validation == CheckDigits.UPCValidationEnum.UPCChecksumInvalid && sIn.Length == 12 && sIn.StartsWith("0") && (!sIn.StartsWith("01") && !sIn.StartsWith("08") && !sIn.StartsWith("09")))
                            return true;
                        // For 78/79 prefixes, a leading 9 is restored and the 13-digit 978/979
                        // form is tried.
                        if (validation == CheckDigits.UPCValidationEnum.UPCChecksumInvalid && sIn.Length == 12 && (sIn.StartsWith("78") || sIn.StartsWith("79")))
                        {
                            if (CheckDigits.ValidateUPC("9" + sIn) == CheckDigits.UPCValidationEnum.UPCChecksumValid)
                                return true;
                        }
                        else if (validation == CheckDigits.UPCValidationEnum.UPCChecksumInvalid && sIn.Length == 12 && (sIn.StartsWith("978") || sIn.StartsWith("979")))
                            return true;

                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Determines whether a string is a well-formed URI
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        static bool ValidUri(string uriString)
        {
            try
            {
                Uri newUri = new Uri(uriString);
                // Rejects strings the Uri class would have to escape or alter, such as unescaped
                // spaces.
                return newUri.IsWellFormedOriginalString();
            }
            catch (UriFormatException)
            {
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
        }

        #endregion
    }

}
