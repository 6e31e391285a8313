using System;
using System.Reflection;

namespace GALVELIA.Item
{
    /// <summary>
    /// Marks a class as an item: the collection it is stored in and how it is serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4ItemAttribute : System.Attribute
    {
        public string Collection { get; set; }

        /// <summary>
        /// The name the item is known by; the wrapper fills it in from the type when it is not given.
        /// </summary>
        public string ActualName { get; set; }

        public bool AddAllProperties { get; set; }

        public bool DontSerialize { get; set; }

        /// <summary>
        /// Property names that make up the external ID, ranked by their position.
        /// </summary>
        public string[] ExternalIds { get; set; }

        public string SerializeAs { get; set; }

        /// <summary>
        /// Each call returns a new instance, so callers may change what they get.
        /// </summary>
        public static CIP4ItemAttribute GetAttribute(Type type)
        {
            var attributes = type.GetCustomAttributes(typeof(CIP4ItemAttribute), true);
            return attributes.Length == 0 ? null : (CIP4ItemAttribute)attributes[0];
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CIP4PropertyAttribute : System.Attribute
    {
        public bool DontSerialize { get; set; }

        /// <summary>
        /// The property's value is serialized as the object it holds, not as the declared type.
        /// </summary>
        public bool SerializeTarget { get; set; }

        public bool IsIndexed { get; set; }

        public string SerializeAs { get; set; }

        public static CIP4PropertyAttribute GetAttribute(PropertyInfo property)
        {
            var attributes = property.GetCustomAttributes(typeof(CIP4PropertyAttribute), true);
            return attributes.Length == 0 ? null : (CIP4PropertyAttribute)attributes[0];
        }
    }

    /// <summary>
    /// Marks a property as a part of the item's external ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CIP4ExternalIDAttribute : System.Attribute
    {
        private int _rank = 1;

        /// <summary>
        /// The part's position in the external ID, counting from 1.
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }

        public static CIP4ExternalIDAttribute GetAttribute(PropertyInfo property)
        {
            var attributes = property.GetCustomAttributes(typeof(CIP4ExternalIDAttribute), true);
            return attributes.Length == 0 ? null : (CIP4ExternalIDAttribute)attributes[0];
        }
    }
}
