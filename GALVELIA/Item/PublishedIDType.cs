namespace GALVELIA.Item
{
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Type for PublishID to be serialized wihout a ""
  /// The implicit operators simplify the conversion from and to string and guid
  /// </summary>
  [Serializable]
  public class PublishedIDType
  {
    /// <summary>
    /// value - what to serialize
    /// </summary>
    private string idValue;

    public string Value
    {
      get
      {
        return idValue;
      }

      set
      {
        idValue = value;
      }
    }

    /// All of these operators are needed to assign a string and GUID to
    /// a PublishedItemType
    /// <summary>
    /// ToString method for conversion to base attribute type
    /// </summary>
    /// <returns>the internal type</returns>
    public override string ToString()
    {
      return Value;
    }

    public bool HasValue
    {
      get
      {
        // An empty string counts as no value, the same as null.
        return !string.IsNullOrEmpty(Value);
      }
    }

    /********************************************
     * Now the conversion operators, where they differ
     ********************************************/

    /// <summary>
    /// Conversion from a Guid
    /// </summary>
    /// <param name="id">PublishID as Guid</param>
    /// <returns>PublishedID instance</returns>
    public static implicit operator PublishedIDType(Guid id)
    {
      // Guid.ToString gives the lowercase hyphenated form, which still equals uppercase text
      // through Equals.
      return new PublishedIDType { Value = id.ToString() };
    }

    /// <summary>
    /// Conversion to a Guid
    /// </summary>
    /// <param name="id">PublishID</param>
    /// <returns>PublishID as Guid</returns>
    public static implicit operator Guid(PublishedIDType id)
    {
      // Throws if id is null or if its Value is not GUID text.
      return new Guid(id.ToString());
    }

    /// <summary>
    /// Conversion from a string
    /// </summary>
    /// <param name="id">PublishID as string</param>
    /// <returns>PublishID</returns>
    public static implicit operator PublishedIDType(string id)
    {
      return new PublishedIDType { Value = id };
    }

    public override bool Equals(object obj)
    {
      // Matches any object whose text equals Value, ignoring case under the current culture. A
      // plain string can therefore equal an ID, and two IDs whose Value is null are equal.
      return obj != null && string.Compare(Value, obj.ToString(), true) == 0;
    }

    public override int GetHashCode()
    {
      if (Value == null)
        return 0;
      // Uses the same culture and case rule as Equals so that equal IDs share a hash code; a null
      // Value hashes to 0.
      return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Value);
    }

    public static bool operator ==(PublishedIDType a, PublishedIDType b)
    {
      if (Object.ReferenceEquals(a, b))
        return true;
      // The object casts keep this null check from calling back into this operator.
      if (((object)a == null) || ((object)b == null))
        return false;
      return a.Equals(b);
    }

    public static bool operator !=(PublishedIDType a, PublishedIDType b)
    {
      return !(a == b);
    }
  }
}
