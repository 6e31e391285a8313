/*
 * A set-valued rule operand that either holds a literal list or looks up its value when evaluated,
 * using the data packet and the atom's name. The lookup goes through a named value, a parameter,
 * or the packet's GetValue delegate. It can be built from a SetAtom XML element, whose children
 * become list entries, and XmlFor writes it back with each entry as a child element.
 * UnderlyingType reads ElementType, so ElementType has to be set first. Clone and ToString choose
 * their behaviour from AtomSource, as Evaluate does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using GALVELIA.Common;
using System.Xml;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// Set-valued operand whose value is either a literal list or is fetched at evaluation time by
    /// name, from a named value, a parameter or a caller-supplied function.
    /// </summary>
    public class SetAtomType : AtomType
    {
        private IList<object> atomValue;

        public IList<object> AtomValue { get => atomValue; set => atomValue = value; }
        public override object AtomObjectValue => (AtomValue);
        /// <summary>
        /// Chooses a path by AtomSource; a parameter name missing from data.Parameters yields an
        /// empty object array rather than null or an exception, and the variable source falls
        /// through to the ApplicationException.
        /// </summary>
        public override object Evaluate(IDataPacketType data)
        {
            if (AtomSource == AtomSourceEnum.literal)
                return AtomObjectValue;
            else if (AtomSource == AtomSourceEnum.namedValue)
                return data.GetNamedValue(this.AtomName);
            else if (AtomSource == AtomSourceEnum.parameter)
                if (data.Parameters.ContainsKey(this.AtomName))
                    return data.Parameters[this.AtomName];
                else return new object[] { };
            else if (AtomSource == AtomSourceEnum.function)
            {
                // Function-sourced atoms need a GetValue delegate on the packet; without one,
                // evaluation fails here.
                if (data.GetValue == null)
                    throw new ArgumentException("Rule references a get value function but none was supplied - you must provide a function for the Execute Data parameter's GetValue function");
                return data.GetValue(this.AtomName, data);
            }
            else
                throw new ApplicationException("Invalid rule unknown Atom type encountered");
        }

        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {
            xwrtr.WriteStartElement("SetAtom");

            if (writeNamespace)
            {
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            }
            // Base attributes are written before any child element, since XmlWriter attributes
            // must come before child content.
            base.XmlFor(xwrtr);
            if (AtomValue != null)
            {
                // Each entry is cast to AtomType, so a list holding any other object type throws
                // InvalidCastException here.
                foreach (AtomType atom in AtomValue)
                {
                    // Children are written without the namespace attribute, so it appears at most
                    // once, on the SetAtom element.
                    atom.XmlFor(xwrtr, false);
                }
            }
            xwrtr.WriteEndElement();
        }
        public override CIP4PrimitiveType UnderlyingType
        {
            get
            {
                // return the element type now
                return ElementType.UnderlyingType;
            }
        }
        public override Boolean IsLiteral
        {
            get
            {
                return (AtomSource == AtomSourceEnum.literal);

            }
        }

        public override Boolean IsNamedValue
        {
            get
            {
                return AtomSource == AtomSourceEnum.namedValue;
            }
        }
        private AtomType elementType;

        public AtomType ElementType { get => elementType; set => elementType = value; }

        public SetAtomType() { }
        
        /// <summary>
        /// Marks the atom as literal; ElementType is left unset and must be assigned separately.
        /// </summary>
        public SetAtomType(IList<Object> value)
        {
            AtomValue = value;
            AtomSource = AtomSourceEnum.literal;
        }
        /// <summary>
        /// Only source and name are recorded; AtomValue stays null.
        /// </summary>
        public SetAtomType(AtomSourceEnum atomSource, String atomName) : base(atomSource, atomName) { }

        public SetAtomType(XElement element) : base(element)
        {
            // XName comparison includes the namespace, so a SetAtom element without the RuleXmlNS
            // namespace is rejected.
            if (element.Name != XName.Get("SetAtom", RuleXmlNS))
                throw new ArgumentException(string.Format("{0} is not a valid xml for a set atom", element));
            AtomValue = new List<Object>();

            // Each child element becomes one entry, in document order.
            foreach (XElement e in element.Elements())
                AtomValue.Add(CIValueType.Initialize(e));
            
         
        }

        public override CIValueType Clone()
        {
            // The literal copy is handed the same list reference, so the clone and the original
            // share their entries; other sources copy just source and name.
            if (AtomSource == AtomSourceEnum.literal)
                return new SetAtomType(this.AtomValue) { ElementType = this.ElementType };
            else
                return new SetAtomType(this.AtomSource, AtomName) { ElementType = this.ElementType };
        }
        public override string ToString(ExpressionFormatEnum format)
        {

            if (AtomSource == AtomSourceEnum.literal)
            {
                String returnString = String.Empty;
                String seperator    = String.Empty;
                // Evaluating with an empty packet is enough, because the literal branch never
                // reads the packet. Entries are joined with a bare comma, so entries 1, 2 and 3
                // give "1,2,3", and an empty list gives an empty string.
                foreach (Object o in (IList) Evaluate(new RulesEngineDataPacket()))
                {
                    returnString += seperator+o;
                    seperator = ",";
                }
                return returnString;
            }
            else if (AtomSource == AtomSourceEnum.namedValue)
                return AtomName;
            else if (AtomSource == AtomSourceEnum.parameter)
                return "Parameter."+AtomName;
            else if (AtomSource == AtomSourceEnum.function)
                return "Call " + AtomName + "()";
            else if (AtomSource == AtomSourceEnum.variable)
                return "Call XPath( "+ AtomName + ")";
            else
                return "InvalodOp";

        }
    }
}
