/*
 * Models a whole-number operand in rule expressions. It can be built from an IntegerAtom XML
 * element, a literal long, or a source and name pair. Evaluate reads named values from the data
 * packet, passes every other source to the base evaluation, and converts the result to Int64.
 * XmlFor, ToString and ToJavaScriptString turn the atom back into XML, display text and script
 * text, and AtomSource chooses the path each one takes.
 */
using System;
using System.Xml.Linq;
using System.Xml;

using GALVELIA.Common;
using System.Data;

namespace GALVELIA.RulesEngine
{
    public class IntegerAtomType : ArithmeticAtomType
    {
        /// <summary>
        /// Null means no literal value is set; the XML constructor leaves it null when the element
        /// body is empty.
        /// </summary>
        private long? atomValue=null;
        #region Constructors
        public IntegerAtomType() : base() { }
        public IntegerAtomType(XElement element) : base(element)
        {            
            // Both the local name and the RuleXmlNS namespace must match, otherwise it throws
            // before the value is read.
            if (element.Name != XName.Get("IntegerAtom", RuleXmlNS))
                throw new ArgumentException(string.Format("{0} is not a valid xml for a integer atom", element));
            if (!string.IsNullOrEmpty(element.Value))
            {
                long value;
                // Text such as "3.5", or anything beyond the long range, fails TryParse and throws
                // ArgumentException.
                if (!long.TryParse(element.Value, out value))
                    throw new ArgumentException(string.Format("attempting to initialize an arithmetic atom with {0} failed because the value was not recognized as a numeric value", element));
                AtomValue = value;
            }            
        }

        public IntegerAtomType(long value)
            : base()
        {
            AtomValue = value;
            // Set after base() so Clone can tell the atom is a literal and copy its value.
            AtomSource = AtomSourceEnum.literal;
        }

        public IntegerAtomType(AtomSourceEnum atomSource, string atomName) : base(atomSource, atomName)
        { }
        #endregion
        #region Properties
        public long? AtomValue { get { return atomValue; } set { atomValue=value; } }
        public override object AtomObjectValue { get { return AtomValue; } }
        public override CIP4PrimitiveType UnderlyingType { get { return CIP4PrimitiveType.cip4Integer; } }      
        #endregion
        #region Methods
        public override CIValueType Clone()
        {
            // A literal with a null value clones as the literal 0.
            if(AtomSource == AtomSourceEnum.literal)
                return new IntegerAtomType(AtomValue??0);
            else
                return new IntegerAtomType(AtomSource, AtomName);
        }

        public override object Evaluate(IDataPacketType data)
        {            
            // Named values skip the base evaluation. Convert.ToInt64 parses numeric strings and
            // rounds doubles to the nearest even number, so 2.5 becomes 2, and its exceptions are
            // not caught here.
            if (AtomSource == AtomSourceEnum.namedValue)
            {
                 object val = data.GetNamedValue(AtomName);
                 return Convert.ToInt64(val);
            }

            // Only InvalidCastException is logged and turned into 0; format and overflow errors
            // still propagate.
            try
            {
                 return Convert.ToInt64(base.Evaluate(data));
            }
            catch (InvalidCastException e)
            {
                data.Logger(MajorEnum.error, MinorEnum.rule_IncompatibleTypes, "unrecognized decimal value: {0}", e.Message);
            }
            return 0;
        }

        public override void XmlFor(System.Xml.XmlWriter xwrtr, bool writeNamespace)
        {
            xwrtr.WriteStartElement("IntegerAtom");
            if (writeNamespace)
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            // The single-argument overload writes inside the element, before the value text.
            XmlFor(xwrtr);
            // A null value leaves the element empty, which the XML constructor reads back as no
            // value.
            if(AtomValue.HasValue)
                xwrtr.WriteValue(AtomValue.ToString());
            xwrtr.WriteEndElement();
        }

        public override string ToString(ExpressionFormatEnum format)
        {
            switch (format)
            {
                case ExpressionFormatEnum.javascript:
                    return ToJavaScriptString();
                default:
                    return ToString();
            }
        }

        public override string ToString()
        {
            if (AtomSource == AtomSourceEnum.literal)
            {
                // A literal is evaluated against a new, empty packet, and a null result is shown
                // as "nothing".
                object val = base.Evaluate(new RulesEngineDataPacket());
                return val != null ? Convert.ToInt64(val).ToString() : "nothing";
            }
            else if (AtomSource == AtomSourceEnum.namedValue)
                return AtomName;
            else if (AtomSource == AtomSourceEnum.parameter)
                return "Parameter." + AtomName;
            else if (AtomSource == AtomSourceEnum.function)
                return "Call " + AtomName + "()";
            else if (AtomSource == AtomSourceEnum.variable)
                return "Call XPath( " + AtomName + ")";
            else
                return "InvalodOp";
        }
        private string ToJavaScriptString()
        {
            switch (AtomSource)
            {
                case AtomSourceEnum.literal:
                    // Literals have no input data, so they are evaluated against an empty packet.
                    object val = base.Evaluate(new RulesEngineDataPacket());
                    if (val == null)
                        throw new InvalidExpressionException("Cannot evaluate boolean literal.");
                    else
                        return val.ToString();
                case AtomSourceEnum.parameter:
                    if (string.IsNullOrEmpty(AtomName))
                        throw new InvalidExpressionException("Blank atom name for boolean atom.");
                    else
                        return "parameter['" + AtomName.ToUpper() + "']";
                case AtomSourceEnum.variable:
                // Named values, functions and variables all fall through to this throw.
                default:
                    throw new InvalidExpressionException("Unhandled boolean atom source: " + AtomSource);
            }
        }
        #endregion
    }
}
