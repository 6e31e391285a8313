namespace GALVELIA.Item
{
  using System;
  using System.Reflection;

  /// <summary>
  /// Specifies that the given property is the Item's Entered Date ID.
  /// </summary>
  /// <example>
  /// <code>
  /// [CIP4EnteredDateID]
  /// public DateTime? EnteredDateID { get; set; }
  /// </code>
  /// </example>
  /// <seealso cref="CIP4ModifiedDateAttribute"/>
  [AttributeUsage (AttributeTargets.Property)]
  public class CIP4EnteredDateIDAttribute : Attribute
  {
    /// <summary>
    /// Gets the attribute from the property.
    /// </summary>
    /// <returns>the EnteredDateID attribute.</returns>
    public static CIP4EnteredDateIDAttribute GetAttribute (PropertyInfo property)
    {
      // Only markers declared directly on this property count; inherit is false, so base-class
      // declarations are ignored.
      var attribs = property.GetCustomAttributes (typeof (CIP4EnteredDateIDAttribute), false);
      switch (attribs.Length)
      {
        case 0:
          // No marker is not an error: callers get null and must check for it.
          return null;
        case 1:
          return (CIP4EnteredDateIDAttribute) attribs[0];
        default:
          // Two or more markers are ambiguous, so the lookup fails rather than picking one.
          throw new ApplicationException ("Property has more than one CIP4EnteredDateID attribute attached to it.");
      }
    }
  }
}
