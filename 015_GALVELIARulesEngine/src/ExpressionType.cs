using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GALVELIA.RulesEngine
{
    public abstract class ExpressionType : CIValueType
    {
        // protected members
        protected OperandsList m_Operands;

        #region Methods
        /// <summary>
        /// Passes the name down to every operand, so the whole subtree is resolved.
        /// </summary>
        public override void ResolveName(string qualifiedName)
        {
            foreach (CIValueType civt in Operands) civt.ResolveName(qualifiedName);
        }
        #endregion
        #region Properties
        public OperandsList Operands
        {
            get { if (m_Operands == null) m_Operands = new OperandsList(this); return m_Operands; }
        }

        public override bool IsLiteral
        {
            get { return false; }
        }

        public override bool IsNamedValue
        {
            get { return false; }
        }
        #endregion

        protected ExpressionType() {}
        /// <summary>
        /// Only child elements in the rule namespace become operands, kept in document order. Other
        /// elements are skipped. Add also sets each operand's Parent to this expression.
        /// </summary>
        protected ExpressionType(XElement element)
        {
            IEnumerable<XElement> kids = from e in element.Elements() where e.Name.NamespaceName == RuleXmlNS select e;
            foreach (XElement k in kids) Operands.Add(CIValueType.Initialize(k));
        }
    }
}
