using System;
using System.Globalization;
using System.Numerics;
using System.Xml;

namespace GALVELIA.Serializer
{
    public static class DoubleConverter
    {
        /// <summary>
        /// The exact decimal value of the double, every digit written out (0.1 gives
        /// 0.1000000000000000055511151231257827021181583404541015625), so it reads back as the
        /// same double anywhere. NaN and the infinities are written as XmlConvert writes them.
        /// </summary>
        public static string ToExactString(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return XmlConvert.ToString(value);
            long bits = BitConverter.DoubleToInt64Bits(value);
            int exponent = (int)((bits >> 52) & 0x7FF);
            long mantissa = bits & 0xFFFFFFFFFFFFFL;
            // value = mantissa * 2^exponent, with the implicit leading bit of normal numbers
            if (exponent == 0)
                exponent++;
            else
                mantissa |= 1L << 52;
            exponent -= 1075;
            // = digits / 10^scale, as 2^-n = 5^n / 10^n
            BigInteger digits = exponent >= 0 ? new BigInteger(mantissa) << exponent : new BigInteger(mantissa) * BigInteger.Pow(5, -exponent);
            int scale = exponent >= 0 ? 0 : -exponent;
            string text = digits.ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
            if (scale > 0)
                text = (text.Substring(0, text.Length - scale) + "." + text.Substring(text.Length - scale)).TrimEnd('0').TrimEnd('.');
            return (bits < 0 ? "-" : string.Empty) + text;
        }
    }
}
