using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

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

        /// <summary>
        /// The Operator attribute of element as a T, matched ignoring case; default(T) without one.
        /// Unknown text throws ArgumentException.
        /// </summary>
        protected static T OperatorOf<T>(XElement element) where T : struct
        {
            XAttribute opAttribute = element.Attribute("Operator");
            return opAttribute == null ? default(T) : (T)System.Enum.Parse(typeof(T), opAttribute.Value, true);
        }

        /// <summary>
        /// The element in the shape every expression writes: the operator as an attribute, then
        /// the operands in order.
        /// </summary>
        protected void XmlFor(XmlWriter xwrtr, bool writeNamespace, string elementName, object expressionOperator)
        {
            xwrtr.WriteStartElement(elementName);
            if (writeNamespace) xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            xwrtr.WriteAttributeString("Operator", expressionOperator.ToString());
            foreach (CIValueType operand in Operands) operand.XmlFor(xwrtr, false);
            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Logs error, if there is one, with the operator and this expression as its parameters;
        /// otherwise checks every operand. True only when nothing failed.
        /// </summary>
        protected bool CheckOperands(IDataPacketType data, string error, object expressionOperator)
        {
            if (error != null)
            {
                data.Logger(MajorEnum.Error, MinorEnum.ExpressionStructure, error, expressionOperator.ToString(), ToString());
                return false;
            }
            bool result = true;
            foreach (CIValueType operand in Operands)
                if (!operand.Check(data)) result = false;
            return result;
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
