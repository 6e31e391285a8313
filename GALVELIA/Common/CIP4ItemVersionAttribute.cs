using System;
using System.Reflection;

namespace GALVELIA.Common
{
    /// <summary>
    /// Attribute applied to DomThruster version properties to capue the current version number of an item.
    /// 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CIP4ItemVersionAttribute : System.Attribute
    {
        public CIP4ItemVersionAttribute()
            : base()
        {

        }

        /// <summary>
        /// Returns null both when the marker is absent and when more than one is found. This
        /// differs from the timestamp lookup, which throws in the second case.
        /// </summary>
        public static CIP4ItemVersionAttribute GetAttribute(PropertyInfo property)
        {
            var attributes = property.GetCustomAttributes(typeof(CIP4ItemVersionAttribute), false);
            switch (attributes.Length)
            {
                case 0:
                    return null;
                case 1:
                    return (CIP4ItemVersionAttribute)attributes[0];
                default:
                    // Callers cannot tell this case apart from an unmarked property.
                    return null;
            }
        }
    }
}
