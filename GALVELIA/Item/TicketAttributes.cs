namespace GALVELIA.Item
{
  using System;
  using System.Linq;
  using System.Reflection;
  using GALVELIA.Common;

  /// <summary>
  /// Attribute for GALVELIA Simple types
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class CIP4SimpleTypeAttribute : Attribute
  {
    /// <summary>
    /// static method to find the attribute
    /// </summary>
    /// <param name="type">the type to query</param>
    /// <returns>the attribute or null if not found</returns>
    public static CIP4SimpleTypeAttribute GetAttribute(Type type)
    {
      // Inherit is true, so a simple type also picks up the marker from a base class.
      object[] attributes = type.GetCustomAttributes(typeof(CIP4SimpleTypeAttribute), true);
      // Only the first match is used. AllowMultiple is not set, so a type carries at most one.
      CIP4SimpleTypeAttribute att = attributes.Count() > 0 ? (CIP4SimpleTypeAttribute)attributes[0] : null;
      return att;
    }


    /// <summary>
    /// PrimitiveType
    /// </summary>
    private CIP4PrimitiveType primitiveType;
    /// <summary>
    /// MaxLength
    /// </summary>
    private long maxLength;
    /// <summary>
    /// Precision
    /// </summary>
    private int precision;

    /// <summary>
    /// Gets or Sets the PrimitiveType for CIP4SimpleTypeAttribute
    /// </summary>
    ///
    public CIP4PrimitiveType PrimitiveType
    {
      get
      {
        return this.primitiveType;
      }

      set
      {
        this.primitiveType = value;
      }
    }

    /// <summary>
    /// Gets or Sets the MaxLength for CIP4SimpleTypeAttribute
    /// </summary>
    ///
    public long MaxLength
    {
      get
      {
        return this.maxLength;
      }

      set
      {
        this.maxLength = value;
      }
    }

    /// <summary>
    /// Gets or Sets the Precission for CIP4SimpleTypeAttribute
    /// </summary>
    ///
    public int Precision
    {
      get
      {
        return this.precision;
      }

      set
      {
        this.precision = value;
      }
    }
  }

  /// <summary>
  /// Attribute for GALVELIA PublishedIDType
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class CIP4PublishedIDAttribute : Attribute
  {
    /// <summary>
    /// Returns null when the property carries no marker.
    /// </summary>
    public static CIP4PublishedIDAttribute GetAttribute(PropertyInfo property)
    {
      try
      {
        // Unlike the class lookup, inherit is false here, so only markers declared on this
        // property are considered.
        object[] attributes = property.GetCustomAttributes(typeof(CIP4PublishedIDAttribute), false);
        if (attributes.Count() > 0)
          return (CIP4PublishedIDAttribute)attributes[0];
        return null;
      }
      catch (Exception e)
      {
        throw e;
      }
    }
  }
}
