using System;
using System.Data;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    ///<summary>Contains an atom type whose value is a decimal</summary>

    public class DecimalAtomType : ArithmeticAtomType
    {
        /// <summary>The value of this atom</summary>
        decimal ? atomValue;

        /// <summary>An object that represents the value of this atom</summary>
        public override object AtomObjectValue
        {
            get
            {
                return AtomValue;
            }
        }

        /// <summary>The underlying type that this atom represents (ie numeric, boolean, decimal, string, or xml)</summary>
        public override CIP4PrimitiveType UnderlyingType
        {
            get
            {
                return CIP4PrimitiveType.@decimal;
            }
        }

        /// <summary>The underlying decimal value of this atom</summary>
        public decimal ? AtomValue
        {
            get
            {
                return atomValue;
            }
            set
            {
                atomValue = value;
            }
        }

        public DecimalAtomType()
        {
        }

        ///<summary> Constructor for literal atom types: xml and javascript support</summary>
        ///<param name="value">the decimal value for the literal atom that is being created</param>
        public DecimalAtomType(decimal value)
            : base()
        {
            AtomValue = value;
            AtomSource = AtomSourceEnum.literal;
        }

        ///<summary>Creates an atom based upon the current atom atomSource.  New subclasses would implement AND call this function
        ///(all of these constructors are required to support conversion to and from xml.
        ///The name may be required for variables or atomSource based constructs and is used as the "namevalue" for a predicate</summary>
        public DecimalAtomType(AtomSourceEnum atomSource, string atomName)
            : base(atomSource, atomName)
        {
        }

        ///<summary>Creates an atom base on an xml element.</summary>
        ///<param name="element">The xml that contains the definition of the atom.  The value of the &lt;DecimalAtom&gt; element may hold the decimal value of the atom.</param>
        public DecimalAtomType(XElement element) : base(element)
        {
            // The element must be named DecimalAtom in the RuleXmlNS namespace. The same local
            // name in no namespace is rejected.
            if (element.Name != XName.Get("DecimalAtom", RuleXmlNS))
            {
                throw new ArgumentException(string.Format("{0} is not a valid xml for a decimal atom", element));
            }
            // An empty element leaves AtomValue null. This matches XmlFor, which writes no content
            // when there is no value.
            if (!string.IsNullOrEmpty(element.Value))
            {
                decimal parsedValue;
                // Parsing uses the invariant culture, the same as the ToString call that writes the
                // value; values saved earlier under the current culture are still accepted.
                if (!decimal.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)
                    && !decimal.TryParse(element.Value, out parsedValue))
                {
                    throw new ArgumentException(string.Format("attempting to initialize an arithmetic atom " +
                    "with {0} failed because " + "the value was not recognized as a numeric value", element));
                }

                AtomValue = parsedValue;
            }
        }

        ///<summary>Clone the current atom and create a new atom type that is an exact replica of the current one</summary>
        public override CIValueType Clone()
        {
            if (AtomSource == AtomSourceEnum.literal)
            {
                // A literal whose value is null is cloned as a literal 0, so the clone does not
                // keep the null.
                return new DecimalAtomType(AtomValue ?? 0);
            }
            else
            {
                return new DecimalAtomType(AtomSource, AtomName);
            }
        }

        ///<summary>Execute the node based upon the values in the data context "data"
        ///<param name="data">"The data packet context that contains all of the named parameters"</param>
        ///</summary>
        public override object Evaluate(IDataPacketType data)
        {
            if (AtomSource == AtomSourceEnum.namedValue)
            {
                var namedValue = data.GetNamedValue(AtomName);
                // Conversion errors here are not caught, unlike the other sources. A null named
                // value converts to 0.
                return Convert.ToDecimal(namedValue);
            }
            else
            {
                try
                {
                    // Only InvalidCastException is logged and turned into 0. FormatException and
                    // OverflowException from Convert still reach the caller.
                    return Convert.ToDecimal(base.Evaluate(data));
                }
                catch (InvalidCastException ex)
                {
                    data.Logger(MajorEnum.Warning, MinorEnum.ConversionError, "unrecognized decimal value: {0}", ex.Message);
                    return 0;
                }
            }
        }

        ///<summary>Create the xml that represents this atom type</summary>
        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {
            xwrtr.WriteStartElement("DecimalAtom");
            if (writeNamespace)
            {
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            }

            // Any attributes written by the base must come before WriteValue, because XmlWriter
            // accepts attributes only before element content.
            XmlFor(xwrtr);
            if (AtomValue.HasValue)
            {
                // A null value writes an empty element, which the XElement constructor reads back
                // as a null value.
                xwrtr.WriteValue(AtomValue.Value.ToString(CultureInfo.InvariantCulture));
            }

            xwrtr.WriteEndElement();
        }

        ///<summary>produce a string that represents the current value (used for debugging or user output)</summary>
        public override string ToString(ExpressionFormatEnum format)
        {
            // Only the javascript format has its own form. Every other format uses the plain
            // ToString output.
            switch (format)
            {
                case ExpressionFormatEnum.javascript:
                {
                        return ToJavaScriptString();
                    }
                default:
                {
                        return ToString();
                    }
            }
        }
        

        /// <summary>Create a string based on the current value of the atom</summary>
        public override string ToString()
        {
            if (AtomSource == AtomSourceEnum.literal)
            {
                // A literal is read through the base with an empty data packet, so it needs no
                // incoming data. A null result prints as "nothing".
                object value = base.Evaluate(new RulesEngineDataPacket());
                if (value != null)
                {
                    return Convert.ToDecimal(value).ToString();
                }
                else
                {
                    return "nothing";
                }
            }
            else if (AtomSource == AtomSourceEnum.namedValue)
            {
                return AtomName;
            }
            else if (AtomSource == AtomSourceEnum.parameter)
            {
                return "Parameter." + AtomName;
            }
            else if (AtomSource == AtomSourceEnum.function)
            {
                return "Call " + AtomName + "()";
            }
            else if (AtomSource == AtomSourceEnum.variable)
            {
                return "Call XPath( " + AtomName + ")";
            }
            else
            {
                return "InvalodOp";
            }
        }

        /// <summary>create a javascript equivalent of this node</summary>
        private string ToJavaScriptString()
        {
            switch (AtomSource)
            {
                case AtomSourceEnum.literal:
                    {
                        // Unlike ToString, a literal with a null value throws here instead of
                        // printing text.
                        object value = base.Evaluate(new RulesEngineDataPacket());
                        if (value != null)
                        {
                            return value.ToString();
                        }
                        else
                        {
                            throw new InvalidExpressionException("Cannot evaluate boolean literal.");
                        }
                    }

                case AtomSourceEnum.parameter:
                    {
                        if (string.IsNullOrEmpty(AtomName))
                        {
                            throw new InvalidExpressionException("Blank atom name for boolean atom.");
                        }
                        else
                        {
                            // The parameter name is upper-cased, so "rate" becomes
                            // parameter['RATE'].
                            return "parameter['" + AtomName.ToUpper() +"']";
                        }
                    }

                // Variable, named-value and function sources have no script form and always throw.
                case AtomSourceEnum.variable:
                default:
                    {
                        throw new InvalidExpressionException("Unhandled boolean atom source: " + AtomSource);
                    }
            }
        }
    }
}
