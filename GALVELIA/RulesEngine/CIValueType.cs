/*
 * Builds and describes the nodes of a rule expression tree read from XML. Initialize picks a
 * concrete value or expression type by the element's qualified name, and ExpressionType's
 * constructor calls it for each child in the rule namespace, so a whole tree is built recursively.
 * Subclasses supply XML writing, evaluation and checking against a data packet, cloning, name
 * resolution and formatting. Each node's Parent is the expression holding it; its setter keeps
 * that expression's Operands in step, and Autochthon climbs these links to the root.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    [Serializable]
    public abstract class CIValueType
    {
        /// <summary>
        /// Matches ignoring case, so "Literal" gives literal; null or any other text matches none
        /// of the five and throws ArgumentException.
        /// </summary>
        public static AtomSourceEnum AtomSourceEnumFromString(string value)
        {
            if (string.Compare(value, "function", true) == 0) return AtomSourceEnum.function;
            else if (string.Compare(value, "literal", true) == 0) return AtomSourceEnum.literal;
            else if (string.Compare(value, "namedValue", true) == 0) return AtomSourceEnum.namedValue;
            else if (string.Compare(value, "parameter", true) == 0) return AtomSourceEnum.parameter;
            else if (string.Compare(value, "variable", true) == 0) return AtomSourceEnum.variable;
            else throw new ArgumentException(string.Format("{0} is not a valid AtomSourceEnum value", value));
        }

        #region Static methods
        /// <summary>
        /// Namespace that Initialize matches element names in, and that ExpressionType filters
        /// children by and writes as xmlns.
        /// </summary>
        public static string                     RuleXmlNS = Globals.cirNS;

        /// <summary>
        /// XName equality compares namespace and local name exactly, with case, so an element in
        /// another namespace or spelled otherwise throws ArgumentException.
        /// </summary>
        public static CIValueType Initialize(XElement element)
        {
            if (element.Name == XName.Get("ArithmeticExpression", RuleXmlNS)) return new ArithmeticExpressionType(element);
            else if (element.Name == XName.Get("BooleanExpression", RuleXmlNS)) return new BooleanExpressionType(element);
            else if (element.Name == XName.Get("LogicalExpression", RuleXmlNS)) return new LogicalExpressionType(element);
            else if (element.Name == XName.Get("StringExpression", RuleXmlNS)) return new StringExpressionType(element);
            else if (element.Name == XName.Get("dateTimeExpression", RuleXmlNS)) return new DateTimeExpressionType(element);
            else if (element.Name == XName.Get("IntegerAtom", RuleXmlNS)) return new IntegerAtomType(element);
            else if (element.Name == XName.Get("DecimalAtom", RuleXmlNS)) return new DecimalAtomType(element);
            else if (element.Name == XName.Get("FloatAtom", RuleXmlNS)) return new FloatAtomType(element);
            else if (element.Name == XName.Get("BooleanAtom", RuleXmlNS)) return new BooleanAtomType(element);
            else if (element.Name == XName.Get("StringAtom", RuleXmlNS)) return new StringAtomType(element);
            else if (element.Name == XName.Get("DateTimeAtom", RuleXmlNS)) return new DateTimeAtomType(element);
            else if (element.Name == XName.Get("SetAtom", RuleXmlNS)) return new SetAtomType(element);
            else throw new ArgumentException(string.Format("Cannot initialize a CIValueType from {0}", element));
        }
        #endregion

        #region 3.3.3 Methods
        public abstract void XmlFor(XmlWriter xwrtr, bool writeNamespace);
        public abstract object Evaluate(IDataPacketType data);
        public abstract bool Check(IDataPacketType data);
        public abstract CIValueType Clone();
        public abstract void ResolveName(string qualifiedName);
        public abstract string ToString(ExpressionFormatEnum format);
        #endregion

        #region 3.3.4 Properties
        /// <summary>
        /// Declares the namespace on this node only, since expressions pass false when writing
        /// their operands, and returns the text gathered in the buffer.
        /// </summary>
        public string XmlFor()
        {
            System.IO.StringWriter buf = new System.IO.StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(buf);
            xwrtr.Namespaces = true;
            this.XmlFor(xwrtr, true);
            return buf.ToString();
        }

        /// <summary>
        /// Created on first read, so callers never see null.
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get { if (m_Parameters == null) m_Parameters = new Dictionary<string, object>(); return m_Parameters; }
        }

        public abstract CIP4PrimitiveType UnderlyingType { get; }

        /// <summary>
        /// For a literal inside a BooleanExpression that is an operand of a LogicalExpression, the
        /// climb goes literal, BooleanExpression, LogicalExpression, which has no Parent and is
        /// returned.
        /// </summary>
        public CIValueType Autochthon
        {
            get { if (Parent == null) return this; else return Parent.Autochthon; }
        }

        public ExpressionType Parent
        {
            get { return m_Parent; }
            // Moving a node from A to B: A.Operands.Remove drops it and sets Parent to null, which
            // re-enters here and clears m_Parent; B.Operands.Add then appends it and sets Parent
            // to B, re-entering again, where the Contains checks stop any further add or removal.
            set {
                if (m_Parent != value && m_Parent != null && m_Parent.Operands.Contains(this)) m_Parent.Operands.Remove(this);
                if (value != null && !value.Operands.Contains(this)) value.Operands.Add(this);
                m_Parent = value;
            }
        }

        public abstract bool IsLiteral { get; }
        public abstract bool IsNamedValue { get; }
        #endregion

        protected CIValueType() { }
        #region Private data
  
        private Dictionary<string, object> m_Parameters;
        private ExpressionType             m_Parent;
        #endregion
    }
}
