/*
 * Evaluates AND, OR and NOT over boolean operands held in the base Operands list, and clones,
 * validates and prints such expressions. Value short-circuits through LINQ All and Any, so later
 * operands may go unevaluated. When the packet has stats, each call is counted under its operator.
 * Check names the first operator, count or operand-type problem it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// AND, OR and NOT over boolean operands; the operands are held as CIValueTypes that are also
    /// IBooleanValues.
    /// </summary>
    public class LogicalExpressionType : ExpressionType, IBooleanValue
    {
        public LogicalOperatorsEnum ExpressionOperator { get; set; }

        public override CIP4PrimitiveType UnderlyingType { get { return CIP4PrimitiveType.Boolean; } }

        public LogicalExpressionType(LogicalOperatorsEnum expressionOperator, List<IBooleanValue> expressionOperands)
        {
            ExpressionOperator = expressionOperator;
            // Each IBooleanValue must also be a CIValueType, or Cast throws InvalidCastException.
            Operands.SetOperands(expressionOperands.Cast<CIValueType>().ToList());
        }

        public LogicalExpressionType(XElement element) : base(element)
        {
            ExpressionOperator = OperatorOf<LogicalOperatorsEnum>(element);
        }

        public override CIValueType Clone()
        {
            // Each operand clone is cast back to IBooleanValue.
            return new LogicalExpressionType(ExpressionOperator, Operands.Select(val => (IBooleanValue)val.Clone()).ToList());
        }

        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {
            XmlFor(xwrtr, writeNamespace, "LogicalExpression", ExpressionOperator);
        }

        public override object Evaluate(IDataPacketType data)
        {
            return Value(data);
        }

        public bool Value(IDataPacketType data)
        {
            // The counter array is indexed by the enum's value, so it must cover every operator.
            if (data != null && data.PacketStats != null) data.PacketStats.LogicalOperatorsCount[(int)ExpressionOperator]++;
            switch (ExpressionOperator)
            {
                // An empty list gives true for AND and false for OR.
                case LogicalOperatorsEnum.AND: return Operands.All(o => ((IBooleanValue)o).Value(data));
                case LogicalOperatorsEnum.OR: return Operands.Any(o => ((IBooleanValue)o).Value(data));
                case LogicalOperatorsEnum.NOT: return !((IBooleanValue)Operands[0]).Value(data);
                default:
                    throw new ApplicationException("unexpected logical operator type encountered: working on " + ToString());
            }
        }

        /// <summary>
        /// Only AND passes on what its operands compare to: under OR or NOT no clause must hold.
        /// </summary>
        public List<string> ComparesTo(string name)
        {
            if (ExpressionOperator != LogicalOperatorsEnum.AND) return new List<string>();
            // OfType skips non-boolean operands; nested AND nodes recurse, so a AND (b AND c)
            // pools all three.
            return Operands.OfType<IBooleanValue>().SelectMany(o => o.ComparesTo(name)).ToList();
        }

        public override bool Check(IDataPacketType data)
        {
            // Tests run in order and the first failure picks the message: an unknown operator,
            // then NOT without exactly one operand or AND/OR with fewer than two, then a
            // non-boolean operand; null when all pass.
            return CheckOperands(data,
                !new[] { LogicalOperatorsEnum.AND, LogicalOperatorsEnum.OR, LogicalOperatorsEnum.NOT }.Contains(ExpressionOperator) ? "{0} is not a recognized logical operator: {1}" :
                (ExpressionOperator == LogicalOperatorsEnum.NOT ? Operands.Count != 1 : Operands.Count < 2) ? "A logical expression using the {0} operator has the wrong number of operands: {1}" :
                !Operands.All(o => o is IBooleanValue) ? "The operands for the {0} operator must be boolean values: {1}" : null,
                ExpressionOperator);
        }

        public override string ToString(ExpressionFormatEnum format)
        {
            if (format != ExpressionFormatEnum.javascript) return ToString();
            if (ExpressionOperator == LogicalOperatorsEnum.NOT) return "!(" + Operands[0].ToString(format) + ")";
            // AND over a and b gives (a)&&(b); every operator but AND joins with ||.
            return string.Join(ExpressionOperator == LogicalOperatorsEnum.AND ? "&&" : "||", Operands.Select(o => "(" + o.ToString(format) + ")"));
        }

        public override string ToString()
        {
            // An operand-less NOT prints InvalidOperand here instead of throwing.
            if (ExpressionOperator == LogicalOperatorsEnum.NOT)
                return "NOT (" + (Operands.Count > 0 ? Operands[0].ToString() : "InvalidOperand") + ")";
            return string.Join(" " + ExpressionOperator + " ", Operands.Select(o => "(" + o + ")"));
        }
    }
}
