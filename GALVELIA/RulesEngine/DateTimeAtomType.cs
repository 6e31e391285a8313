/*
 * Represents a date-and-time operand in a rule expression: either a literal DateTime held here or
 * a source kind plus an atom name that the AtomType base resolves from a data packet. It follows
 * the same pattern as the other atom types: construction from a DateTimeAtom XML element,
 * serialization with XmlFor, conversion through Convert.ToDateTime in Evaluate, and text or
 * JavaScript rendering. Literal values reach ToString and the JavaScript writer through
 * base.Evaluate with a new RulesEngineDataPacket.
 */
using System;
using System.Xml;
using System.Xml.Linq;

using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    public class DateTimeAtomType : AtomType
	{
        /// <summary>
        /// Null means the element carried no value text.
        /// </summary>
        private DateTime? atomValue;
        public override object AtomObjectValue => AtomValue;

        public override CIP4PrimitiveType UnderlyingType => CIP4PrimitiveType.dateTime;

        public DateTime? AtomValue { get => atomValue; set => atomValue = value; }

		#region Constructors

		public DateTimeAtomType()
			{
            }

		public DateTimeAtomType(DateTime value)
			{
			AtomValue = value;
			AtomSource = AtomSourceEnum.literal;
			}

		public DateTimeAtomType(AtomSourceEnum atomSource, string atomName)
			: base(atomSource, atomName)
			{
			}

		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeAtomType"/> class.
		/// </summary>
		/// <param name="element">The element - may be for something defined in another namespace.</param>
		public DateTimeAtomType(XElement element)
			: base(element)
			{
			if (element.Name != XName.Get("DateTimeAtom", RuleXmlNS))
				throw new ArgumentException(string.Format("{0} is not a valid xml for a dateTime atom", element));
			if (!string.IsNullOrEmpty(element.Value))
				{
				DateTime b;
				// DateTime.TryParse uses the current culture, the same culture whose default
				// format XmlFor writes, so read and write agree only under matching culture
				// settings.
				if (!DateTime.TryParse(element.Value, out b))
					throw new ArgumentException(string.Format("attempting to initialize a dateTime atom with {0} failed because " +
					                                          "the value was not recognized as a boolean value", element));
				AtomValue = b;
				}
			}

		#endregion // Constructors


		public override CIValueType Clone()
		{
			// A literal with no value is cloned as a DateTime.MinValue literal; other sources copy
			// only source and name.
			return AtomSource == AtomSourceEnum.literal ? new DateTimeAtomType(AtomValue ?? DateTime.MinValue) : new DateTimeAtomType(AtomSource, AtomName);
		}

		public override object Evaluate(IDataPacketType data)
		{
			try
				{
				// A null result from the base converts to DateTime.MinValue; only
				// InvalidCastException reaches the catch block, and other exceptions such as
				// FormatException propagate.
				return Convert.ToDateTime(base.Evaluate(data));
				}
			catch (InvalidCastException e)
				{
				data.Logger(MajorEnum.RulesEngine, MinorEnum.UnrecognizedValue, "unrecognized boolean value: {0}", e.Message);
				return false;
				}
			}

		public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
			{
			xwrtr.WriteStartElement("DateTimeAtom");
			if (writeNamespace)
				xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
			// The single-argument overload is called before the value text, so its output sits
			// inside the DateTimeAtom element ahead of the value.
			XmlFor(xwrtr);
			if (AtomValue != null)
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
				RulesEngineDataPacket data = new RulesEngineDataPacket();
				object obj = base.Evaluate(data);
				if (obj != null)
					return "#" + Convert.ToDateTime(obj).ToString("G") + "#";
				return "nothing";
				}
			if (AtomSource == AtomSourceEnum.namedValue)
				return AtomName;
			if (AtomSource == AtomSourceEnum.parameter)
				return "Paramater." + AtomName;
			if (AtomSource == AtomSourceEnum.function)
				return "Call " + AtomName + "()";
			if (AtomSource == AtomSourceEnum.variable)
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
					// The evaluated literal is turned back into a string and re-parsed, so a value
					// that does not parse under the current culture throws below.
					DateTime val;
					if (obj != null && DateTime.TryParse(obj.ToString(), out val))
					{
						// JavaScript Date months are zero-based, hence Month - 1: a March value
						// (Month 3) is written as 2, with the other parts passed unchanged down to
						// milliseconds.
						return "new Date(" + val.Year + "," + (val.Month - 1)
						       + "," + val.Day + "," + val.Hour + "," + val.Minute + "," + val.Second + "," + val.Millisecond + ")";
					}
					throw new System.Data.InvalidExpressionException("Cannot evaluate date time literal.");

				case AtomSourceEnum.parameter:
					if (string.IsNullOrEmpty(AtomName))
						throw new System.Data.InvalidExpressionException("Blank atom name for date time atom.");
					// The name is upper-cased, so "start" becomes parameter['START'].
					return "parameter['" + AtomName.ToUpper() + "']";

				// Variable, named-value and function sources all fall through to the exception.
				case AtomSourceEnum.variable:
				default:
					throw new System.Data.InvalidExpressionException("Unhandled date time atom source: " + AtomSource);
				}
			}

		}
	}
