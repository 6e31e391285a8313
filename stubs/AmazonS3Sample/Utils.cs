// Stand-in for the Utils helpers of the old Amazon S3 sample client library (com.amazon.s3),
// written from their callers in GALVELIA.DataProvider.S3 (com/amazon/s3/Bucket.cs).
using System;
using System.Globalization;
using System.Xml;

namespace com.amazon.s3
{
    public static class Utils
    {
        /// <summary>
        /// The text of the node's text children, joined.
        /// </summary>
        public static string getXmlChildText(XmlNode node)
        {
            string text = string.Empty;
            foreach (XmlNode child in node.ChildNodes)
                if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    text += child.Value;
            return text;
        }

        /// <summary>
        /// An S3 date ("2006-02-03T16:45:09.000Z") as a UTC DateTime.
        /// </summary>
        public static DateTime parseDate(string dateString)
        {
            return DateTime.Parse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
