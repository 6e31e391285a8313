/*
 * Represents a two-operand arithmetic node of a rule expression tree: PLUS, MINUS, TIMES, DIVIDE
 * or EXPON applied to operands held in the base class's Operands collection. It is built from
 * code, from an "Operator" attribute on an XElement, or by Clone, and it writes itself back as an
 * ArithmeticExpression XML element. Check validates its structure before use. Evaluate and
 * ResultType follow the same type-promotion rules, so ResultType reports the runtime type that
 * Evaluate returns. ToString renders an infix form, and ToString(javascript) renders a script
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVELIA.Common;
using System.Xml;
using System.Data;
using System.Xml.Linq;

namespace GALVELIA.RulesEngine
{
	/// <summary>
	/// 
	/// </summary>
	public class ArithmeticExpressionType : ExpressionType
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static ArithmeticOperatorsEnum ArithmeticOperatorsEnumFromString(string value)
		{
			// The comparison ignores case, so "plus" and "Plus" both parse; a null or unrecognized
			// string matches none of the five names and reaches the throw below.
			if (string.Compare(value, "DIVIDE", true) == 0)
				return ArithmeticOperatorsEnum.DIVIDE;
			if (string.Compare(value, "EXPON", true) == 0)
				return ArithmeticOperatorsEnum.EXPON;
			if (string.Compare(value, "MINUS", true) == 0)
				return ArithmeticOperatorsEnum.MINUS;
			if (string.Compare(value, "PLUS", true) == 0)
				return ArithmeticOperatorsEnum.PLUS;
			if (string.Compare(value, "TIMES", true) == 0)
				return ArithmeticOperatorsEnum.TIMES;
			throw new ArgumentException(string.Format("{0} is not a valid ArithmeticOperatorEnum value", value));
		}

		/// <summary>
		/// 
		/// </summary>
		public ArithmeticOperatorsEnum ExpressionOperator
		{
			get { return m_ExpressionOperator; }
			set { m_ExpressionOperator = value; }
		}
		/// <summary>
		/// Left at the enum's default value when the XElement constructor finds no "Operator"
		/// attribute.
		/// </summary>
		private ArithmeticOperatorsEnum m_ExpressionOperator;

		/// <summary>
		/// 
		/// </summary>
		public override GALVELIA.Common.CIP4PrimitiveType UnderlyingType
		{
			// Tells callers working on the shared CIValueType base which kind of node this is,
			// without a type test.
			get { return CIP4PrimitiveType.ArithmeticExpression; }
		}

		/// <summary>
		/// 
		/// </summary>
		public ArithmeticExpressionType()
		{ }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="expressionOperator"></param>
		/// <param name="expressionOperands"></param>
		public ArithmeticExpressionType(ArithmeticOperatorsEnum expressionOperator, List<CIValueType> expressionOperands)
		{
			m_ExpressionOperator = expressionOperator;
			// The list is handed to Operands.SetOperands rather than assigned, so the base class's
			// operand collection holds the values.
			Operands.SetOperands(expressionOperands);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="element"></param>
		public ArithmeticExpressionType(XElement element)
			: base(element)
		{
			// When the attribute is missing, the operator keeps its default value, and Check
			// reports it only if that value is none of the five operators.
			XAttribute opAttribute = element.Attribute("Operator");
			if (opAttribute != null)
				this.ExpressionOperator = ArithmeticOperatorsEnumFromString(opAttribute.Value);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override CIValueType Clone()
		{
			// Each operand is cloned as well, so changes to the copy's subtree do not reach this
			// expression through shared operand objects.
			return new ArithmeticExpressionType(m_ExpressionOperator, Operands.Select(val => val.Clone()).ToList());
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="xwrtr"></param>
		/// <param name="writeNamespace"></param>
		public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
		{
			xwrtr.WriteStartElement("ArithmeticExpression");
			if (writeNamespace)
				xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
			// The namespace attribute goes on the outermost element only; resetting the flag stops
			// every nested operand from writing it again.
			writeNamespace = false;
			xwrtr.WriteAttributeString("Operator", this.ExpressionOperator.ToString());
			foreach (var operand in Operands)
				operand.XmlFor(xwrtr, writeNamespace);
			xwrtr.WriteEndElement();
		}

		/// <summary>
		/// Accepts a data packet (could be a product element) and returns the runtime type of the return from this expression.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public Type ResultType(IDataPacketType data)
		{
			object oResult, operand;
			switch (this.ExpressionOperator)
			{
				case ArithmeticOperatorsEnum.DIVIDE:
					//operands can only be arithmetic expressions or atoms of type long, deciaml or double no go for setatoms
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					// Decimal is chosen only when neither side is double and at least one side is
					// decimal; every other pair gives double, so 7L/2L is reported as double.
					if (!(oResult is double) && !(operand is double) && ((oResult is decimal) || (operand is decimal)))
						return typeof(decimal);
					return typeof(double);
				case ArithmeticOperatorsEnum.EXPON:
					oResult = Operands[0].Evaluate(data);
					// Only long raised to a positive long stays long; 2L^0L, 2L^-1L and any double
					// or decimal operand all report double.
					operand = Operands[1].Evaluate(data);
					//this is the only type exponent expression where the operand being long degenerates.. -/+ -/+ stupid decimals!!!
					if ((oResult is long) && (operand is long) && ((long)operand > 0))
						return typeof(long);
					//otherwise to a double!
					return typeof(double);
				case ArithmeticOperatorsEnum.TIMES:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					// Promotion order is double, then decimal, then long, so long*decimal is
					// decimal and decimal*double is double; PLUS and MINUS below use the same
					// order.
					if ((oResult is double) || (operand is double))
						return typeof(double);
					if ((oResult is decimal) || (operand is decimal))
						return typeof(decimal);
					return typeof(long);
				case ArithmeticOperatorsEnum.PLUS:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if ((oResult is double) || (operand is double))
						return typeof(double);
					if ((oResult is decimal) || (operand is decimal))
						return typeof(decimal);
					return typeof(long);
				case ArithmeticOperatorsEnum.MINUS:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if ((oResult is double) || (operand is double))
						return typeof(double);
					if ((oResult is decimal) || (operand is decimal))
						return typeof(decimal);
					return typeof(long);
				default:
					throw new ApplicationException("unexpected arithmetic operator type encountered: working on " + this.ToString());

			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override object Evaluate(IDataPacketType data)
		{
			// Counts how often each operator runs, using the enum's integer value as the index;
			// evaluation still works when there is no packet or no stats object.
			if (data != null && data.PacketStats != null)
				data.PacketStats.ArithmeticOperatorsCount[(int)this.ExpressionOperator]++;
			object oResult, operand;
			switch (this.ExpressionOperator)
			{
				case ArithmeticOperatorsEnum.DIVIDE:
					//operands can only be arithmetic expressions or atoms of type long, deciaml or double no go for setatoms
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if (!(oResult is double) && !(operand is double) && ((oResult is decimal) || (operand is decimal)))
						return Convert.ToDecimal(oResult) / Convert.ToDecimal(operand);
					return Convert.ToDouble(oResult) / Convert.ToDouble(operand);
				case ArithmeticOperatorsEnum.EXPON:
					oResult = Operands[0].Evaluate(data);
					// Math.Pow always works in double; for two longs with a positive exponent the
					// result is cast back, so 2^10 returns 1024L, while 2^-1 returns 0.5 as a
					// double.
					operand = Operands[1].Evaluate(data);
					//this is the only type exponent expression where the operand being long degenerates.. -/+ -/+ stupid decimals!!!
					if ((oResult is long) && (operand is long) && ((long)operand > 0))
						return (long)Math.Pow(Convert.ToDouble(oResult), Convert.ToDouble(operand));
					//otherwise to a double!
					return Math.Pow(Convert.ToDouble(oResult), Convert.ToDouble(operand));
				case ArithmeticOperatorsEnum.TIMES:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if ((oResult is double) || (operand is double))
						return Convert.ToDouble(oResult) * Convert.ToDouble(operand);
					if ((oResult is decimal) || (operand is decimal))
						return Convert.ToDecimal(oResult) * Convert.ToDecimal(operand);
					// Any operand that is neither double nor decimal, a string included, goes
					// through Convert.ToInt64, which parses numeric strings and throws
					// FormatException on text it cannot parse.
					return Convert.ToInt64(oResult) * Convert.ToInt64(operand);
				case ArithmeticOperatorsEnum.PLUS:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if ((oResult is double) || (operand is double))
						return Convert.ToDouble(oResult) + Convert.ToDouble(operand);
					if ((oResult is decimal) || (operand is decimal))
						return Convert.ToDecimal(oResult) + Convert.ToDecimal(operand);
					return Convert.ToInt64(oResult) + Convert.ToInt64(operand);
				case ArithmeticOperatorsEnum.MINUS:
					oResult = Operands[0].Evaluate(data);
					operand = Operands[1].Evaluate(data);
					if ((oResult is double) || (operand is double))
						return Convert.ToDouble(oResult) - Convert.ToDouble(operand);
					if ((oResult is decimal) || (operand is decimal))
						return Convert.ToDecimal(oResult) - Convert.ToDecimal(operand);
					return Convert.ToInt64(oResult) - Convert.ToInt64(operand);
				default:
					throw new ApplicationException("unexpected arithmetic operator type encountered: working on " + this.ToString());


			}
		}

		#region private function to help check
		/// <summary>
		/// Checks to see if this expression references any set atoms... if so then fails
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool SetCheck(IDataPacketType data)
		{
			// The test looks only at the direct operands; a SetAtomType nested inside a child
			// expression is not found here.
			if (Operands.OfType<SetAtomType>().Any())
			{
				data.Logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "A boolean expression using the {0} operator cannot have a SetAtomType as a parameter", this.ExpressionOperator.ToString(), this.ToString());
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override bool Check(IDataPacketType data)
		{
			// The result starts from SetCheck, and the local logger below sets it to false on any
			// Error-level message, while still passing every message on to data.Logger.
			bool result = SetCheck(data);
			LoggerDelegate logger = delegate(MajorEnum status, MinorEnum minorStatus,
				string message, object[] paras)
			{
				if (status == MajorEnum.Error)
					result = false;
				return data.Logger(status, minorStatus, message, paras);
			};
			switch (this.ExpressionOperator)
			{
				case ArithmeticOperatorsEnum.PLUS:
				case ArithmeticOperatorsEnum.MINUS:
				case ArithmeticOperatorsEnum.TIMES:
				case ArithmeticOperatorsEnum.DIVIDE:
				case ArithmeticOperatorsEnum.EXPON:
					// The count is tested before any indexing, so Operands[0] and Operands[1] are
					// only reached when exactly two operands exist.
					if (Operands.Count > 2)
						logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "A logical expression using the {0} operator cannot have more than two operands: {1}", this.ExpressionOperator.ToString(), this.ToString());
					else if (Operands.Count < 2)
						logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "A logical expression using the {0} operator must have exactly two operands: {1}", this.ExpressionOperator.ToString(), this.ToString());
					else if (!(Operands[0] is ArithmeticAtomType || Operands[0] is ArithmeticExpressionType)
						|| !(Operands[1] is ArithmeticAtomType || Operands[1] is ArithmeticExpressionType))
						logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "The operands for the {0} operator must both be arithmetic: {1}", this.ExpressionOperator.ToString(), this.ToString());
					else
					{
						// The results of the operand checks are combined with result. A failed
						// operand check, errors logged through the local logger, or a failed
						// SetCheck make this method return false.
						if (!Operands[0].Check(data))
							result = false;
						// Both checks always run, rather than stopping at the first failure, so
						// errors in both subtrees are logged in one pass.
						if (!Operands[1].Check(data))
							result = false;
					}
                    break;

                default:
					// Reached only when the operator holds a value outside the five named members,
					// for example an integer cast to the enum.
					logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "{0} is not a recognized arithmetic operator in {1}", this.ExpressionOperator.ToString(), this.ToString());
					break;
			}
			return result;
		}

		/// <summary>
		/// Formats the Expression in the indicated representation.
		/// </summary>
		/// <param name="format"></param>
		/// <returns></returns>
		public override string ToString(ExpressionFormatEnum format)
		{
			// Only the javascript format has its own rendering; every other format falls back to
			// the plain infix string.
			switch (format)
			{
				case ExpressionFormatEnum.javascript:
					return ToJavaScriptString();
				default:
					return ToString();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Placeholders replace missing operands, so ToString does not throw on malformed trees
			// and can be used inside Check's error messages.
			string op1 = Operands.Count > 0 ? Operands[0].ToString() : "InvalidOPerand";
			string op2 = Operands.Count > 1 ? Operands[1].ToString() : "InvalidOPerand";
			// Each operand is wrapped in parentheses, so nesting keeps its grouping: PLUS over "a"
			// and a TIMES node of "b" and "c" gives "(a)+((b)*(c))".
			switch (this.ExpressionOperator)
			{
				case ArithmeticOperatorsEnum.PLUS:
					return "(" + op1 + ")+(" + op2 + ")";
				case ArithmeticOperatorsEnum.MINUS:
					return "(" + op1 + ")-(" + op2 + ")";
				case ArithmeticOperatorsEnum.DIVIDE:
					return "(" + op1 + ")/(" + op2 + ")";
				case ArithmeticOperatorsEnum.TIMES:
					return "(" + op1 + ")*(" + op2 + ")";
				case ArithmeticOperatorsEnum.EXPON:
					return "(" + op1 + ")^(" + op2 + ")";
				default:
					return "(" + op1 + ") InvalidOperator (" + op2 + ")";
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		string ToJavaScriptString()
		{
			// Unlike ToString, this form refuses to render a malformed node and throws unless
			// there are exactly two operands.
			if (this.Operands.Count != 2)
				throw new InvalidExpressionException(Operands.Count + "operands for ArithmeticExpressionType.");
			string op1 = this.Operands[0].ToString(ExpressionFormatEnum.javascript);
			string op2 = this.Operands[1].ToString(ExpressionFormatEnum.javascript);
			switch (this.ExpressionOperator)
			{
				case ArithmeticOperatorsEnum.PLUS:
					return "(" + op1 + ")+(" + op2 + ")";
				case ArithmeticOperatorsEnum.MINUS:
					return "(" + op1 + ")-(" + op2 + ")";
				case ArithmeticOperatorsEnum.DIVIDE:
					return "(" + op1 + ")/(" + op2 + ")";
				case ArithmeticOperatorsEnum.TIMES:
					return "(" + op1 + ")*(" + op2 + ")";
				case ArithmeticOperatorsEnum.EXPON:
					// JavaScript has no power operator written "^" (there it is bitwise XOR), so
					// exponentiation is rendered as a Math.pow call.
					return "Math.pow(" + op1 + "," + op2 + ")";
				default:
					throw new InvalidExpressionException("Unhandled operator: " + ExpressionOperator);
			}
		}
	}
}
