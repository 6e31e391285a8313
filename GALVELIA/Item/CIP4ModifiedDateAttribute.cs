namespace GALVELIA.Item
{
  using System;
  using System.Reflection;

  /// <summary>
  /// Specifies that the given property is the Item's Modified date.
  /// </summary>
  /// <example>
  /// <code>
  /// [CIP4ModifiedDate]
  /// public DateTime? Modified { get; set; }
  /// </code>
  /// </example>
  /// <seealso cref="CIP4EnteredDateIDAttribute"/>
  [AttributeUsage (AttributeTargets.Property)]
  public class CIP4ModifiedDateAttribute : Attribute
  {
    /// <summary>
    /// Returns CIP4ModifiedDateAttribute if the specified property has one.
    /// Throws an exception if it finds more than one, returns null if 
    /// no matches are found.
    /// </summary>
    public static CIP4ModifiedDateAttribute GetAttribute (PropertyInfo property)
    {
      // Inherit is false, so a marker declared only on an overridden base property is not found
      // here. A null property throws before the lookup.
      var attribs = property.GetCustomAttributes (typeof (CIP4ModifiedDateAttribute), false);
      switch (attribs.Length)
      {
        case 0:
          return null;
        case 1:
          return (CIP4ModifiedDateAttribute) attribs[0];
        default:
          // AttributeUsage leaves AllowMultiple false, so the compiler normally rejects a second
          // marker; this branch guards against attributes supplied some other way.
          throw new ApplicationException ("Property has more than one CIP4ModifiedDate attribute attached to it.");
      }
    }
  }
}
