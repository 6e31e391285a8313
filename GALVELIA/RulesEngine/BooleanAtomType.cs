/*
 * Represents a boolean operand in a rule expression: either a literal value held in this object or
 * a source kind plus an atom name that the AtomType base resolves against a data packet. Instances
 * are built from a BooleanAtom XML element or in code, written back with XmlFor, turned into a
 * bool by Evaluate and Value, and rendered as readable text or as a JavaScript expression by the
 * ToString overloads. Both text renderings get a literal's value through base.Evaluate with a
 * freshly created RulesEngineDataPacket rather than reading AtomValue directly.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

using GALVELIA.Common;


namespace GALVELIA.RulesEngine
{
	public class BooleanAtomType 
        : AtomType, IBooleanValue
	{
        /// <summary>
        /// Null means no value was set, for example when the BooleanAtom element has empty content.
        /// </summary>
        private bool? atomValue;
        public override object AtomObjectValue => AtomValue;

        public override CIP4PrimitiveType UnderlyingType => CIP4PrimitiveType.boolean;

        public bool? AtomValue { get => atomValue; set => atomValue = value; }



		#region Constructors

		public BooleanAtomType()
		{
		}

		public BooleanAtomType(bool value)
		{
			AtomValue = value;
			AtomSource = AtomSourceEnum.literal;
		}

		public BooleanAtomType(AtomSourceEnum atomSource, string atomName)
			: base(atomSource, atomName)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanAtomType"/> class.
		/// </summary>
		/// <param name="element">The element - may be for something defined in another namespace.</param>
		public BooleanAtomType(XElement element)
			: base(element)
			{
			// The element name must match in the rule namespace, so an element with the same local
			// name in another namespace is rejected.
			if (element.Name != XName.Get("BooleanAtom", RuleXmlNS))
				throw new ArgumentException(string.Format("{0} is not a valid xml for a boolean atom", element));
			if (!string.IsNullOrEmpty(element.Value))
				{
				bool b;
				// Boolean.TryParse ignores case and surrounding whitespace, so "True" or " false "
				// is accepted, while "1" or "yes" raises ArgumentException.
				if (!Boolean.TryParse(element.Value, out b))
					throw new ArgumentException(string.Format("attempting to initialize a boolean atom with {0} failed because " +
					                                          "the value was not recognized as a boolean value", element));
				AtomValue = b;
				}
			}

		#endregion // Constructors


		public override CIValueType Clone()
		{
			// A literal whose value is null is cloned as a false literal; a non-literal copies
			// only its source and name.
			return AtomSource == AtomSourceEnum.literal ? new BooleanAtomType(AtomValue ?? false) : new BooleanAtomType(AtomSource, AtomName);
		}

		public override object Evaluate(IDataPacketType data)
		{
			// Only InvalidCastException is turned into a logged false; Convert.ToBoolean(null)
			// already gives false, and a FormatException, for example from the string "maybe",
			// propagates to the caller.
			try
				{
				return Convert.ToBoolean(base.Evaluate(data));
				}
			catch (InvalidCastException e)
				{
				data.Logger(MajorEnum.RulesEngine, MinorEnum.UnrecognizedValue, "unrecognized boolean value: {0}", e.Message);
				return false;
				}
			}

		public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
			{
			xwrtr.WriteStartElement("BooleanAtom");
			if (writeNamespace)
				xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
			// The single-argument overload runs before the value text is written, so whatever it
			// emits lands inside the BooleanAtom element ahead of the value.
			XmlFor(xwrtr);
			if (AtomValue != null)
			    xwrtr.WriteValue(AtomValue.ToString());
			xwrtr.WriteEndElement();
			}

		/// <summary>
		/// Computes the current value of this boolean atom
		/// </summary>
		/// <param name="data">The data to use to resolve the values</param>
		/// <returns>the boolean value</returns>
		public bool Value(IDataPacketType data)
			{
			return Convert.ToBoolean(Evaluate(data));
			}

		public List<string> ComparesTo(string name)
			{
			// Returns a new empty list on every call.
			return new List<string>();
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
				// The literal is evaluated against a new RulesEngineDataPacket; a null result is
				// shown as "nothing".
				RulesEngineDataPacket data = new RulesEngineDataPacket();
				object obj = base.Evaluate(data);
				if (obj != null)
					return (Convert.ToBoolean(obj) ? "true" : "false");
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
			return "InvalodOp";
			}

		private string ToJavaScriptString()
			{
			// Only literal and parameter sources produce JavaScript; any other source throws, and
			// unlike ToString a null literal throws instead of printing "nothing".
			switch (AtomSource)
				{
				case AtomSourceEnum.literal:
					RulesEngineDataPacket data = new RulesEngineDataPacket();
					object obj = base.Evaluate(data);
					if (obj != null)
						return (Convert.ToBoolean(obj) ? "true" : "false");
					throw new System.Data.InvalidExpressionException("Cannot evaluate boolean literal.");

				case AtomSourceEnum.parameter:
					if (string.IsNullOrEmpty(AtomName))
						throw new System.Data.InvalidExpressionException("Blank atom name for boolean atom.");
					// The name is upper-cased, so an atom named "flag" becomes parameter['FLAG'].
					return "parameter['" + AtomName.ToUpper() + "']";

				case AtomSourceEnum.variable:
				default:
					throw new System.Data.InvalidExpressionException("Unhandled boolean atom source: " + AtomSource);
				}
			}
		}
	}
