/*
 * Declares an attribute for properties and a reflection lookup that returns the one instance
 * attached to a given property, or null when none is attached.
 */
using System;
using System.Reflection;

namespace GALVELIA.Common
{
    /// <summary>
    /// Attribute applied to DomThruster version properties to capue the last time an item was modfied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CIP4ItemModifiedTimestampAttribute : System.Attribute
    {
        public static CIP4ItemModifiedTimestampAttribute GetAttribute(PropertyInfo property)
        {
            // Passing false ignores inherited declarations, so only attributes placed directly on
            // this property are counted.
            var attributes = property.GetCustomAttributes(typeof(CIP4ItemModifiedTimestampAttribute), false);
            switch (attributes.Length)
            {
                case 0:
                    return null;
                case 1:
                    return (CIP4ItemModifiedTimestampAttribute)attributes[0];
                // Two or more matches raise an error rather than returning one of them.
                default:
                    throw new ApplicationException("Property has more than one CIP4ItemModifiedTimestamp attribute attached to it.");
            }
        }
    }
}
