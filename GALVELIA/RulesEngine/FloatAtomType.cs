/*
 * Represents a floating-point operand for arithmetic rule expressions, storing a literal double or
 * a source kind plus an atom name resolved through the ArithmeticAtomType chain. XML is written
 * with the invariant culture and read with the invariant culture first, so saved rules survive
 * culture changes. Evaluate reads named values straight from the data packet and sends every other
 * source through the base, converting the result to double. ToString and the JavaScript writer
 * render literals by evaluating them against a new RulesEngineDataPacket.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
	public class FloatAtomType
        : ArithmeticAtomType
        {
        /// <summary>
        /// Null means no numeric text was present in the element.
        /// </summary>
        private double? atomValue;
        public override object AtomObjectValue => AtomValue;

        public double? AtomValue { get => atomValue; set => atomValue = value; }

        public override CIP4PrimitiveType UnderlyingType => CIP4PrimitiveType.@float;

        #region Constructors

        public FloatAtomType()
			{
			}

		public FloatAtomType(double value)
			{
			AtomValue = value;
			AtomSource = AtomSourceEnum.literal;
			}

		public FloatAtomType(AtomSourceEnum atomSource, string atomName)
			: base(atomSource, atomName)
			{
			}

		/// <summary>
		/// Initializes a new instance of the <see cref="FloatAtomType"/> class.
		/// </summary>
		/// <param name="element">The element - may be for something defined in another namespace.</param>
		public FloatAtomType(XElement element)
			: base(element)
			{
			if (element.Name != XName.Get("FloatAtom", RuleXmlNS))
				throw new ArgumentException(string.Format("{0} is not a valid xml for a float atom", element));
			if (!String.IsNullOrEmpty(element.Value))
				{
				double b;
				// Parses with the invariant culture, falling back to the current culture for
				// values written before. XmlFor writes with the invariant culture.
				if (!Double.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out b)
				    && !Double.TryParse(element.Value, out b))
					throw new ArgumentException(string.Format("attempting to initialize an arithmetic atom with {0} failed because " +
					                                          "the value was not recognized as a numeric value", element));
				AtomValue = b;
				}
			}

		#endregion // Constructors


		public override CIValueType Clone()
		{
			// A literal with no value is cloned as a 0.0 literal; other sources keep only source
			// and name.
			return AtomSource == AtomSourceEnum.literal ? new FloatAtomType(AtomValue ?? 0.0) : new FloatAtomType(AtomSource, AtomName);
		}

		public override object Evaluate(IDataPacketType data)
		{
			// Named values bypass the base Evaluate and the catch block, so a conversion failure
			// here propagates; a missing value that comes back null converts to 0.
			if (AtomSource == AtomSourceEnum.namedValue)
				{
				object absval = data.GetNamedValue(AtomName);
				return Convert.ToDouble(absval);
				}
			try
				{
				// Only InvalidCastException is logged and mapped to 0; a FormatException from text
				// such as "abc" is not caught.
				return Convert.ToDouble(base.Evaluate(data));
				}
			catch (InvalidCastException e)
				{
				data.Logger(MajorEnum.RulesEngine, MinorEnum.UnrecognizedValue,
				            "unrecognized float value: {0}", e.Message);
				// The int 0 is returned boxed as an int, not a double.
				return 0;
				}
			}

		public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
			{
			xwrtr.WriteStartElement("FloatAtom");
			if (writeNamespace)
				xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
			XmlFor(xwrtr);
			if (AtomValue != null)
				xwrtr.WriteValue(AtomValue.Value.ToString(CultureInfo.InvariantCulture));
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
				RulesEngineDataPacket data = new RulesEngineDataPacket();
				object obj = base.Evaluate(data);
				if (obj != null)
					return Convert.ToDouble(obj).ToString();
				return "nothing";
				}
			else if (AtomSource == AtomSourceEnum.namedValue)
				return AtomName;
			else if (AtomSource == AtomSourceEnum.parameter)
				return "Paramater." + AtomName;
			else if (AtomSource == AtomSourceEnum.function)
				return "Call " + AtomName + "()";
			else if (AtomSource == AtomSourceEnum.variable)
				return "Call XPath( " + AtomName + ")";
			return "InvalodOp";
			}

		private string ToJavaScriptString()
			{
			switch (AtomSource)
				{
				case AtomSourceEnum.literal:
					RulesEngineDataPacket data = new RulesEngineDataPacket();
					object obj = base.Evaluate(data);
					if (obj != null)
						return Convert.ToString(obj, CultureInfo.InvariantCulture);
					throw new System.Data.InvalidExpressionException("Cannot evaluate boolean literal.");

				case AtomSourceEnum.parameter:
					if (String.IsNullOrEmpty(AtomName))
						throw new System.Data.InvalidExpressionException("Blank atom name for boolean atom.");
					// The name is upper-cased, so "rate" becomes parameter['RATE'].
					return "parameter['" + AtomName.ToUpper() + "']";

				// Sources other than literal and parameter have no JavaScript form and throw
				// InvalidExpressionException.
				case AtomSourceEnum.variable:
				default:
					throw new System.Data.InvalidExpressionException("Unhandled boolean atom source: " + AtomSource);
				}
			}
		}
	}
