/*
 * Represents a string operand in a rule expression, either a literal kept in the atom or a
 * reference by name to a parameter, named value, function or variable. AtomSource decides which:
 * only a literal keeps text in m_AtomValue, and every other source is described by AtomName from
 * the base type. Instances are built directly or from a StringAtom XML element, written back by
 * XmlFor and copied by Clone. The ToString overloads render the atom as rule text, SQL or
 * JavaScript, evaluating literals against a fresh packet with nothing bound.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// This class supports the string atomic value
    /// </summary>
    public class StringAtomType : AtomType
    {
        private string m_AtomValue;

        public override object AtomObjectValue
        {
            get { return AtomValue; }
        }

        public override CIP4PrimitiveType UnderlyingType
        {
            get { return CIP4PrimitiveType.String; }
        }

        /// <summary>
        /// The name of the atom if it is of atomType "namedValue" or a literal string
        /// if it is atomType "Literal"
        /// </summary>
        public string AtomValue
        {
            // Non-literal atoms read as null here even if a value was stored earlier, so XmlFor
            // writes no text for them.
            get
            {
                if (AtomSource == AtomSourceEnum.literal)
                    return m_AtomValue;
                else
                    return null;
            }
            set
            {
                if (AtomSource == AtomSourceEnum.literal)
                    m_AtomValue = value;
                else
                    throw new ArgumentException("Cannot use AtomValue unless the atom is a literal");
            }
        }

        public StringAtomType()
            : base()
        {
        }

        public StringAtomType(string value)
        {
            AtomValue = value;
            AtomSource = AtomSourceEnum.literal;
        }

        /// <summary>
        /// Only for named sources: the string is taken as a name, so asking for a literal throws,
        /// and literals go through the single-string constructor.
        /// </summary>
        public StringAtomType(AtomSourceEnum atomSource, string atomName)
            : base(atomSource, atomName)
        {
            if (AtomSource == AtomSourceEnum.literal)
                throw new ArgumentException(String.Format("A literal atom must have a value - the string parameter ({0}) to this constructor is the atom name not the literal value", atomName));
        }
        public StringAtomType(XElement element)
            : base(element)
        {
            if (element.Name != XName.Get("StringAtom", RuleXmlNS))
                throw new ArgumentException(String.Format("{0} is not a valid xml for a string atom", element));

            // The element's text, when present, becomes the literal value, and empty text leaves
            // it unset; for a non-literal source the AtomValue setter throws on non-empty text.
            if (!string.IsNullOrEmpty(element.Value))
            {
                AtomValue = element.Value;
            }
        }
        public override CIValueType Clone()
        {
            // A literal copy carries the value, and any other copy carries the source and name.
            if (AtomSource == AtomSourceEnum.literal)
                return new StringAtomType(AtomValue);
            else
                return new StringAtomType(AtomSource, AtomName);
        }

        /// <summary>
        /// Creates the XML for a string atomic type
        /// </summary>
        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {
            xwrtr.WriteStartElement("StringAtom");
            if (writeNamespace)
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);

            XmlFor(xwrtr);

            if (!string.IsNullOrEmpty(AtomValue))
                xwrtr.WriteValue(AtomValue);

            xwrtr.WriteEndElement();
        }
        /// <summary>
        /// Creates a string represntation in the indicated format
        /// </summary>
        /// <param name="format">One of the enumerated expression formats.</param>
        /// <returns>The atom as an expression in the indicated syntax.</returns>
        public override string ToString(ExpressionFormatEnum format)
        {
            if (format == ExpressionFormatEnum.javascript)
            {
                return ToJavaScriptString();
            }
            else if (format == ExpressionFormatEnum.sql && AtomSource == AtomSourceEnum.literal)
            {
                // SQL literals use single quotes with each inner single quote doubled, so O'Neil
                // becomes 'O''Neil'. Non-literal atoms fall through to ToString.
                object val = Evaluate(new RulesEngineDataPacket());
                return "'" + val.ToString().Replace("'", "''") + "'";
            }
            else
                return ToString();
        }
        /// <summary>
        /// Convert the atom to a string
        /// </summary>
        /// <returns>The literal that the atom represents</returns>
        public override string ToString()
        {
            if (AtomSource == AtomSourceEnum.literal)
            {
                object val = Evaluate(new RulesEngineDataPacket());

                // Inner double quotes are doubled, so say "hi" renders as "say ""hi""", and a null
                // value renders as the word nothing.
                if (val != null)
                    return "\"" + val.ToString().Replace("\"", "\"\"") + "\"";
                else
                    return "nothing";
            }
            else if (AtomSource == AtomSourceEnum.namedValue)
                return AtomName;
            else if (AtomSource == AtomSourceEnum.parameter)
                return "Parameter." + AtomName;
            else if (AtomSource == AtomSourceEnum.function)
                return "Call " + AtomName + "()";
            else if (AtomSource == AtomSourceEnum.variable)
                return "Call XPath( " + AtomName + ")";
            else return "InvalodOp";
        }
        private string ToJavaScriptString()
        {
            // Only literal and parameter atoms have a JavaScript form; a parameter named abc
            // renders as parameter['ABC'], and every other source, including named values and
            // functions, throws.
            switch (AtomSource)
            {
                case AtomSourceEnum.literal:
                    {
                        // For example, the value a'b renders as 'a\'b'.
                        object val = Evaluate(new RulesEngineDataPacket());
                        // The JavaScript form escapes backslashes and single quotes inside the
                        // value.
                        if (val != null)
                            return "'" + val.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                        else
                            throw new System.Data.InvalidExpressionException("Cannot evaluate boolean literal.");
                    }
                case AtomSourceEnum.parameter:
                    if (String.IsNullOrEmpty(AtomName))
                        throw new System.Data.InvalidExpressionException("Blank atom name for boolean atom.");
                    return "parameter['" + AtomName.ToUpper() + "']";
                case AtomSourceEnum.variable:
                default:
                    throw new System.Data.InvalidExpressionException("Unhandled boolean atom source: " + AtomSource);
            }
        }
    }
}
