using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// Represents a combination of dateTimes and arithmetics, expressed as string operator operand operand with the possible addition
    /// of parentheses.
    /// </summary>
    /// <remarks>
    /// DateTimeExpression ::= Operator dateTime arithmeticExpression | dateTime
    /// </remarks>
    public class DateTimeExpressionType : ExpressionType
    {
        private DateTimeOperatorsEnum m_ExpressionOperator;

        /// <summary>
        /// The operator of the expression
        /// </summary>
        public DateTimeOperatorsEnum ExpressionOperator
        {
            get { return this.m_ExpressionOperator; }
            set { this.m_ExpressionOperator = value; }
        }

        /// <summary>
        /// The underlying CIP4Primitive type resulting from performing a dateTime expression
        /// </summary>
        public override CIP4PrimitiveType UnderlyingType
        {
            get
            {
                // The result is always DateTime, whichever operator is used.
                return CIP4PrimitiveType.DateTime;
            }
        }


        /// <summary>
        /// Returns a DateTimeOperatorsEnum value initialized using a string value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTimeOperatorsEnum ArithmeticOperatorsEnumFromString(string value)
        {
            // Matching ignores case, so "adddays" and "AddDays" both parse. Any other text,
            // including null or empty, throws ArgumentException.
            if (String.Compare(value, "ADDDAYS", true) == 0) return DateTimeOperatorsEnum.ADDDAYS;
            else if (String.Compare(value, "ADDHOURS", true) == 0) return DateTimeOperatorsEnum.ADDHOURS;
            else if (String.Compare(value, "ADDMINUTES", true) == 0) return DateTimeOperatorsEnum.ADDMINUTES;
            else if (String.Compare(value, "ADDMONTHS", true) == 0) return DateTimeOperatorsEnum.ADDMONTHS;
            else if (String.Compare(value, "ADDYEARS", true) == 0) return DateTimeOperatorsEnum.ADDYEARS; 
            else
            {
                throw new ArgumentException(String.Format("{0} is not a valid ArithmeticOperatorEnum value", value));
            }
        }

        /// <summary>
        /// Constructor with parameters of the logical test
        /// </summary>
        /// <param name="expressionOperator"></param>
        /// <param name="expressionOperands"></param>
        public DateTimeExpressionType(DateTimeOperatorsEnum expressionOperator, List<CIValueType> expressionOperands)
        {
            this.m_ExpressionOperator = expressionOperator;
            Operands.SetOperands(expressionOperands);
        }

        /// <summary>
        /// Constructs a DateTimeExpressionType node using a XElement.  The element must
        /// be properly formed or an exception will be thrown.  
        /// </summary>
        /// <param name="element"></param>
        /// <remarks>
        /// A Build constructor is a constructor that uses a XElement as input that represents the root XML node
        /// for the class type.  The purpose of this method is to create a dynamic instance of a class
        /// from xml data.  This method works hand and hand with the method XmlFor.  The build constructor
        /// makes it easy to parse xml fragments into the appropriate types.
        /// </remarks>
        public DateTimeExpressionType(XElement element)
            : base(element)
        {
            XAttribute expressionOperatorAttribute = element.Attribute("Operator");

            // When the Operator attribute is absent, the operator keeps the enum's default value
            // rather than raising an error.
            if (expressionOperatorAttribute != null)
                this.ExpressionOperator = ArithmeticOperatorsEnumFromString(expressionOperatorAttribute.Value);

        }

        public override CIValueType Clone()
        {
            // Each operand is cloned, so changing the copy's operand list or operand nodes leaves
            // this instance untouched.
            return new DateTimeExpressionType(this.m_ExpressionOperator, this.Operands.Select(val => val.Clone()).ToList());
        }

        /// <summary>
        /// Writes the dateTimeExpression xml for the current instance.
        /// </summary>
        /// <param name="xwrtr"></param>
        /// <param name="writeNamespace">
        /// True if the namespace should be added to the XmlWriter being used, false if the XmlWriter already has had that
        /// namespace added</param>
        /// <remarks>
        /// WriteNamespace is used multiple times by upper level objects so when creating a nested XML structure the consumer of the
        /// method can decide which type properties are written with a namespace.
        /// </remarks>
        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {

            xwrtr.WriteStartElement("dateTimeExpression");
            // The namespace is written only on request, so nested writers don't repeat it.
            if (writeNamespace)
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);

            // The operator is written as its enum name, which ArithmeticOperatorsEnumFromString
            // reads back, so XmlFor and the XML constructor round-trip.
            xwrtr.WriteAttributeString("Operator", this.ExpressionOperator.ToString());
            // Operands are always written without the namespace because they sit inside this
            // element.
            foreach (CIValueType operand in this.Operands)
                operand.XmlFor(xwrtr, false);

            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Evaluate the expression given the current data model.
        /// </summary>
        /// <param name="data">
        /// 	<para>
        /// A GALVELIA data packet representing the current print job and all of the data associated with the job,
        /// the data model.
        /// </para>
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// <para>
        /// Assumes the rule has been checked and possibly optimized. 
        /// </para>
        /// <para>
        /// Applies the dateTime operator to the operands and returns the result.
        /// </para>
        /// </remarks>
        public override object Evaluate(IDataPacketType data)
        {

            // Counts are indexed by the operator's integer value, so the order of
            // DateTimeOperatorsEnum must line up with the DateTimeOperatorsCount slots.
            if ((data != null) && (data.PacketStats != null))
                data.PacketStats.DateTimeOperatorsCount[(int)ExpressionOperator]++;

            object dateTimeValue = Operands[0].Evaluate(data);
            object arithmeticValue = Operands[1].Evaluate(data);

            // The type checks run only after both operands have been evaluated, so an evaluation
            // error in an operand surfaces before an operand-type error is reported.
            if (!(Operands[0] is DateTimeExpressionType || Operands[0] is DateTimeAtomType))
                throw new ApplicationException("unexpected addays operand encountered: working on " + ToString());

            if (!(Operands[1] is ArithmeticAtomType || Operands[1] is ArithmeticExpressionType))
                throw new ApplicationException("unexpected add operand encountered: working on " + ToString());


            switch (ExpressionOperator)
            {
                case DateTimeOperatorsEnum.ADDDAYS:
                    // Days, hours and minutes take fractional amounts as doubles, so 1.5 days adds
                    // 36 hours.
                    return ((DateTime)dateTimeValue).AddDays(Convert.ToDouble(arithmeticValue));

                case DateTimeOperatorsEnum.ADDHOURS:
                    return ((DateTime)dateTimeValue).AddHours(Convert.ToDouble(arithmeticValue));

                case DateTimeOperatorsEnum.ADDMINUTES:
                    return ((DateTime)dateTimeValue).AddMinutes(Convert.ToDouble(arithmeticValue));

                case DateTimeOperatorsEnum.ADDMONTHS:
                    // Convert.ToInt32 rounds a fractional amount to the nearest integer, with
                    // halves going to the even number: 2.5 months becomes 2 and 3.5 becomes 4.
                    // AddMonths also clamps the day, so 31 January plus one month lands on the
                    // last day of February.
                    return ((DateTime)dateTimeValue).AddMonths(Convert.ToInt32(arithmeticValue));

                case DateTimeOperatorsEnum.ADDYEARS:
                    return ((DateTime)dateTimeValue).AddYears(Convert.ToInt32(arithmeticValue));

                default:
                    throw new ApplicationException("unexpected datetime operator type encountered: working on " + ToString());
            }
        }

        private bool SetCheck(IDataPacketType data)
        {
            // Any SetAtomType operand fails the check, whatever operator is in use.
            if (this.Operands.OfType<SetAtomType>().Any())
            {
                data.Logger(MajorEnum.Error, MinorEnum.UNDEFINED_TYPE, "A boolean expression using the {0} operator cannot have a SetAtomType as a parameter", new object[] { ExpressionOperator.ToString(), this.ToString() });
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns a bool if the type will check during the Evaluate phase.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Check(IDataPacketType data)
        {
            // SetCheck logs straight to data.Logger, so its failure reaches result only through
            // its return value.
            bool result = this.SetCheck(data);

            // The delegate captures result, so any Error logged through VerifyLogger turns the
            // method's return value to false while still forwarding the message to data.Logger.
            LoggerDelegate VerifyLogger = delegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
            {
                if (status == MajorEnum.Error) result = false;
                return data.Logger(status, minorStatus, message, paras);
            };



            switch (this.ExpressionOperator)
            {
                case DateTimeOperatorsEnum.ADDYEARS:
                case DateTimeOperatorsEnum.ADDMONTHS:
                case DateTimeOperatorsEnum.ADDDAYS:
                case DateTimeOperatorsEnum.ADDHOURS:
                case DateTimeOperatorsEnum.ADDMINUTES:

                    // The count checks come before any operand is indexed, so Operands[0] and
                    // Operands[1] are read only when exactly two operands are present.
                    if (this.Operands.Count > 2)
                    {
                        VerifyLogger(MajorEnum.Error, MinorEnum.UNDEFINED_TYPE, "A logical expression using the {0} operator cannot have more than two operands: {1}", new object[] { this.ExpressionOperator.ToString(), this.ToString() });
                    }

                    else if (this.Operands.Count < 2)
                    {
                        VerifyLogger(MajorEnum.Error, MinorEnum.UNDEFINED_TYPE, "A logical expression using the {0} operator must have exactly two operands: {1}", new object[] { this.ExpressionOperator.ToString(), this.ToString() });
                    }

                    else if (
                        !((Operands[0] is DateTimeAtomType || Operands[0] is DateTimeExpressionType) && (Operands[1] is IntegerAtomType || Operands[1] is ArithmeticExpressionType)))
                    {
                        VerifyLogger(MajorEnum.Error, MinorEnum.UNDEFINED_TYPE, "The first operand for the {0} operator must be a dateTime the second operand must be an arithmetic expression or an Integer: {1}", new object[] { this.ExpressionOperator.ToString(), this.ToString() });
                    }
                    else
                    {
                        // Operands are checked only when the count and both operand types have
                        // passed.
                        result = Operands[0].Check(data) && result;
                        result = Operands[1].Check(data) && result;
                    }

                    break;

                default:

                    VerifyLogger(MajorEnum.Error, MinorEnum.UNDEFINED_TYPE, "{0} is not a recognized arithmetic operator: {1}", new object[] { this.ExpressionOperator.ToString(), this.ToString() });
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only the JavaScript format has its own rendering; every other format falls back to the
        /// DateAdd form.
        /// </summary>
        public override string ToString(ExpressionFormatEnum format)
        {
            switch (format)
            {
                case ExpressionFormatEnum.javascript:
                    return ToJavaScriptString();
            }
            return ToString();
        }
        /// <summary>
        /// Returns a DateAdd string for the dateTime operator expression represented by the type instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A missing operand is rendered as "InvalidOperand", so this method never throws on a
            // short operand list.
            string operand1 = (Operands.Count > 0) ? (Operands[0].ToString()) : ("InvalidOperand");
            string operand2 = (Operands.Count > 1) ? (Operands[1].ToString()) : ("InvalidOperand");

            switch (ExpressionOperator)
            {
                case DateTimeOperatorsEnum.ADDDAYS:
                    // DateAdd takes its arguments as interval, number, date, which is the reverse
                    // of the operand order. ADDDAYS on operands d and 5 renders as DateAdd("d", 5,
                    // d).
                    return "DateAdd(\"d\", " + operand2 + ", " + operand1 + ")";

                case DateTimeOperatorsEnum.ADDHOURS:
                    return "DateAdd(\"h\", " + operand2 + ", " + operand1 + ")";

                case DateTimeOperatorsEnum.ADDMINUTES:
                    // "n" is the DateAdd interval for minutes, because "m" is already used for
                    // months.
                    return "DateAdd(\"n\", " + operand2 + ", " + operand1 + ")";

                case DateTimeOperatorsEnum.ADDMONTHS:
                    return "DateAdd(\"m\", " + operand2 + ", " + operand1 + ")";

                case DateTimeOperatorsEnum.ADDYEARS:
                    return "DateAdd(\"yyyy\", " + operand2 + ", " + operand1 + ")";

                default:
                    return "DateAdd(\"InvalidOperand\", " + operand2 + ", " + operand1 + ")";
            }
        }

        private string ToJavaScriptString()
        {
            // The JavaScript form needs exactly two operands and throws otherwise, unlike
            // ToString(), which substitutes placeholder text.
            if (Operands.Count != 2)
                throw new InvalidExpressionException(Operands.Count + "operands for DateTimeExpressionType.");

            string[] opStrings = new string[2];
            opStrings[0] = Operands[0].ToString(ExpressionFormatEnum.javascript);
            opStrings[1] = Operands[1].ToString(ExpressionFormatEnum.javascript);

            switch (ExpressionOperator)
            {
                case DateTimeOperatorsEnum.ADDDAYS:
                    return "(" + opStrings[0] + ").valueOf()+(86400000*(" + opStrings[1] + "))";

                case DateTimeOperatorsEnum.ADDHOURS:
                    // JavaScript dates are measured in milliseconds, and one hour is 3600000 ms:
                    // adding 2 hours adds 7200000 to valueOf().
                    return "(" + opStrings[0] + ").valueOf()+(3600000*(" + opStrings[1] + "))";

                case DateTimeOperatorsEnum.ADDMINUTES:
                    // One minute is 60000 ms, so 90 minutes adds 5400000.
                    return "(" + opStrings[0] + ").valueOf()+(60000*(" + opStrings[1] + "))";

                case DateTimeOperatorsEnum.ADDMONTHS:
                    // Month arithmetic has no JavaScript rendering, so asking for one throws.
                    throw new InvalidExpressionException("Unhandled operator: " + ExpressionOperator.ToString());

                case DateTimeOperatorsEnum.ADDYEARS:
                    // The date expression text is emitted twice here, once as the target of
                    // setFullYear and once to read the current year.
                    return "(" + opStrings[0] + ").setFullYear((" + opStrings[0] + ").getFullYear()+" + opStrings[1] + ")";

                default:
                    throw new InvalidExpressionException("Unhandled operator: " + ExpressionOperator);
            }
        }
    }
}
