/*
 * Declares an abstract AtomType subclass that adds no members; each constructor passes its
 * arguments to the matching AtomType constructor.
 */
using System.Xml.Linq;

namespace GALVELIA.RulesEngine
{
  public abstract class ArithmeticAtomType : AtomType
  {
    #region Constructor(s)
    protected ArithmeticAtomType()
    {
    }

    protected ArithmeticAtomType(AtomSourceEnum atomSource) : base(atomSource) {}

    protected ArithmeticAtomType(AtomSourceEnum atomSource, string atomName) : base(atomSource, atomName) { }

    /// <summary>
    /// Building from an XElement is left entirely to AtomType.
    /// </summary>
    protected ArithmeticAtomType(XElement element) : base(element) { }
    #endregion
  }
}
