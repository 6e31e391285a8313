/*
 * Evaluates, validates, copies and prints the rules engine's boolean tests. Value evaluates the
 * first one or two operands in test order. It then either compares them through CompareValues or
 * passes them to data.Operations; ALL and SOME pass their condition unevaluated. Check finds
 * unknown operators and wrong operand counts through OperandCount. ToString and ToJavaScriptString
 * print the six comparisons infix. ComparesTo collects the literals set equal to a named value.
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
    /// A test over its operands: a comparison (Operands[0] op Operands[1]), or one of the
    /// RulesEngineOperationsType tests reached through data.Operations. For MAXLENGTHTEST,
    /// MINLENGTHTEST and PRECISIONTEST the bound is Operands[0] and the tested value Operands[1],
    /// as the Polish form builds them.
    /// </summary>
    public class BooleanExpressionType : ExpressionType, IBooleanValue
    {
        public BooleanOperatorsEnum ExpressionOperator { get; set; }

        public override CIP4PrimitiveType UnderlyingType { get { return CIP4PrimitiveType.Boolean; } }

        public BooleanExpressionType() { }

        public BooleanExpressionType(BooleanOperatorsEnum expressionOperator, List<CIValueType> expressionOperands)
        {
            ExpressionOperator = expressionOperator;
            Operands.SetOperands(expressionOperands);
        }

        /// <summary>
        /// OperatorOf reads the operator from the element; the rest is left to the base
        /// constructor.
        /// </summary>
        public BooleanExpressionType(XElement element) : base(element)
        {
            ExpressionOperator = OperatorOf<BooleanOperatorsEnum>(element);
        }

        bool IsBoundTest
        {
            // Only these three operators have their operands reversed; every other operator keeps
            // its stored order, both when evaluated and when printed.
            get { return ExpressionOperator == BooleanOperatorsEnum.MAXLENGTHTEST || ExpressionOperator == BooleanOperatorsEnum.MINLENGTHTEST || ExpressionOperator == BooleanOperatorsEnum.PRECISIONTEST; }
        }

        /// <summary>
        /// ALL and SOME: a set and a condition over each of its members.
        /// </summary>
        bool IsSetTest
        {
            get { return ExpressionOperator == BooleanOperatorsEnum.ALL || ExpressionOperator == BooleanOperatorsEnum.SOME; }
        }

        /// <summary>
        /// The operands in the order the test takes them: the bound tests take the value first.
        /// </summary>
        IEnumerable<CIValueType> Arguments
        {
            // For MAXLENGTHTEST with Operands [10, Name], this yields Name then 10, so op[0] is
            // the tested value and op[1] the bound.
            get { return IsBoundTest ? Operands.Reverse() : Operands; }
        }

        public override CIValueType Clone()
        {
            // Each operand is cloned, so the copy shares no operand with this expression.
            return new BooleanExpressionType(ExpressionOperator, Operands.Select(val => val.Clone()).ToList());
        }

        public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
        {
            XmlFor(xwrtr, writeNamespace, "BooleanExpression", ExpressionOperator);
        }

        /// <summary>
        /// The condition of ALL and SOME names each member as "each", so only the set is resolved.
        /// </summary>
        public override void ResolveName(string qualifiedName)
        {
            if (IsSetTest)
                Operands[0].ResolveName(qualifiedName);
            else
                base.ResolveName(qualifiedName);
        }

        public override object Evaluate(IDataPacketType data)
        {
            return Value(data);
        }

        public bool Value(IDataPacketType data)
        {
            // Counts each evaluation per operator, indexed by the enum's numeric value; a null
            // packet or null stats skips the count.
            if (data != null && data.PacketStats != null) data.PacketStats.BooleanOperatorsCount[(int)ExpressionOperator]++;
            // Take(2) on a one-operand test yields one value, and op[1] is never read for those.
            // The comparisons pass data only to the operands, but every other case reads
            // data.Operations and so needs a non-null packet.
            object[] op = Arguments.Take(IsSetTest ? 1 : 2).Select(o => o.Evaluate(data)).ToArray();
            switch (ExpressionOperator)
            {
                case BooleanOperatorsEnum.EQL: return CompareValues(op[0], op[1]) == 0;
                case BooleanOperatorsEnum.NEQ: return CompareValues(op[0], op[1]) != 0;
                case BooleanOperatorsEnum.GTR: return CompareValues(op[0], op[1]) > 0;
                case BooleanOperatorsEnum.LSS: return CompareValues(op[0], op[1]) < 0;
                case BooleanOperatorsEnum.GEQ: return CompareValues(op[0], op[1]) >= 0;
                case BooleanOperatorsEnum.LEQ: return CompareValues(op[0], op[1]) <= 0;
                case BooleanOperatorsEnum.CONTAINS: return data.Operations.CONTAINS(op[0], op[1]);
                case BooleanOperatorsEnum.STARTSWITH: return data.Operations.STARTSWITH(op[0], op[1]);
                case BooleanOperatorsEnum.ENDSWITH: return data.Operations.ENDSWITH(op[0], op[1]);
                case BooleanOperatorsEnum.LIKEMATCH: return data.Operations.LIKEMATCH(op[0], op[1]);
                case BooleanOperatorsEnum.EXACTMATCH: return data.Operations.EXACTMATCH(op[0], op[1]);
                case BooleanOperatorsEnum.MAXLENGTHTEST: return data.Operations.MAXLENGTHTEST(op[0], op[1]);
                case BooleanOperatorsEnum.MINLENGTHTEST: return data.Operations.MINLENGTHTEST(op[0], op[1]);
                case BooleanOperatorsEnum.PRECISIONTEST: return data.Operations.PRECISIONTEST(op[0], op[1]);
                case BooleanOperatorsEnum.CONTAINSHTML: return data.Operations.CONTAINSHTML(op[0]);
                case BooleanOperatorsEnum.HASAVALUE: return data.Operations.HASAVALUE(op[0]);
                case BooleanOperatorsEnum.VALIDISBN: return data.Operations.VALIDISBN(op[0]);
                case BooleanOperatorsEnum.VALIDUPC: return data.Operations.VALIDUPC(op[0]);
                case BooleanOperatorsEnum.VALIDURI: return data.Operations.VALIDURI(op[0]);
                // The condition is handed over unevaluated; the operation runs it once per member.
                case BooleanOperatorsEnum.ALL: return data.Operations.ALL(op[0], Operands[1]);
                case BooleanOperatorsEnum.SOME: return data.Operations.SOME(op[0], Operands[1]);
                default:
                    // INVALIDOP and undefined operator values reach this throw; Check reports the
                    // same operators as unrecognized.
                    throw new ApplicationException("unexpected boolean operator type encountered: working on " + ToString());
            }
        }

        /// <summary>
        /// Null sorts first; numbers compare as numbers, dates as dates, anything else as text.
        /// </summary>
        static int CompareValues(object a, object b)
        {
            // Null against null gives 0 - 0 = 0, so the two are equal; null against 5 gives 0 - 1
            // = -1, so null sorts first; 5 against null gives 1.
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            // Values of the same runtime type use that type's own comparison, so two strings
            // compare culture-sensitively here, unlike the ordinal fallback below.
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
            // If either side is double or float, both become double, else both become decimal: int
            // 3 against long 3 gives 0, and int 3 against double 2.5 gives 1.
            if (IsNumber(a) && IsNumber(b))
                return a is double || b is double || a is float || b is float
                    ? Convert.ToDouble(a).CompareTo(Convert.ToDouble(b))
                    : Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            // If only one side is a DateTime, the other is converted to one; a value
            // Convert.ToDateTime cannot convert throws.
            if (a is DateTime || b is DateTime) return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
            // An int 10 against the string "9" lands here and compares "10" with "9" ordinally,
            // giving a negative result since '1' precedes '9'.
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        static bool IsNumber(object o)
        {
            // ulong, uint, ushort and sbyte are not counted, so they fall through to the later
            // rules.
            return o is long || o is int || o is short || o is byte || o is decimal || o is double || o is float;
        }

        /// <summary>
        /// The text of each literal this expression sets equal to the named value name.
        /// </summary>
        public List<string> ComparesTo(string name)
        {
            List<string> result = new List<string>();
            // Only an EQL with exactly two operands is inspected, and both orders count: Name =
            // "x" and "x" = Name each add "x". The literal is evaluated against a fresh packet.
            if (ExpressionOperator == BooleanOperatorsEnum.EQL && Operands.Count == 2)
                for (int i = 0; i < 2; i++)
                    if (Operands[i].IsNamedValue && ((AtomType)Operands[i]).AtomName == name && Operands[1 - i].IsLiteral)
                        result.Add(Convert.ToString(Operands[1 - i].Evaluate(new RulesEngineDataPacket())));
            return result;
        }

        static int OperandCount(BooleanOperatorsEnum op)
        {
            // Gives 1 for the single-value tests and 2 for every other defined operator, ALL and
            // SOME included. INVALIDOP and undefined values get 0, which Check reads as
            // unrecognized.
            switch (op)
            {
                case BooleanOperatorsEnum.CONTAINSHTML:
                case BooleanOperatorsEnum.HASAVALUE:
                case BooleanOperatorsEnum.VALIDISBN:
                case BooleanOperatorsEnum.VALIDUPC:
                case BooleanOperatorsEnum.VALIDURI:
                    return 1;
                case BooleanOperatorsEnum.INVALIDOP:
                    return 0;
                default:
                    return Enum.IsDefined(typeof(BooleanOperatorsEnum), op) ? 2 : 0;
            }
        }

        public override bool Check(IDataPacketType data)
        {
            int count = OperandCount(ExpressionOperator);
            // The first failing rule picks the message: unknown operator, then wrong operand
            // count, then a non-boolean condition for ALL or SOME. When no rule fails, null is
            // passed.
            return CheckOperands(data,
                count == 0 ? "{0} is not a recognized boolean operator: {1}" :
                Operands.Count != count ? "A boolean expression using the {0} operator has the wrong number of operands: {1}" :
                IsSetTest && !(Operands[1] is IBooleanValue) ?
                    "The second operand for the {0} operator must be a boolean value: {1}" : null,
                ExpressionOperator);
        }

        public override string ToString(ExpressionFormatEnum format)
        {
            return format == ExpressionFormatEnum.javascript ? ToJavaScriptString() : ToString();
        }

        static readonly Dictionary<BooleanOperatorsEnum, string> Comparisons = new Dictionary<BooleanOperatorsEnum, string>
        {
            { BooleanOperatorsEnum.EQL, "=" }, { BooleanOperatorsEnum.NEQ, "<>" }, { BooleanOperatorsEnum.GTR, ">" },
            { BooleanOperatorsEnum.LSS, "<" }, { BooleanOperatorsEnum.GEQ, ">=" }, { BooleanOperatorsEnum.LEQ, "<=" }
        };

        public override string ToString()
        {
            // Missing operands print as InvalidOperand instead of throwing, so a malformed
            // expression can still be printed.
            string op1 = Operands.Count > 0 ? Operands[0].ToString() : "InvalidOperand";
            string op2 = Operands.Count > 1 ? Operands[1].ToString() : "InvalidOperand";
            // Comparisons print infix in stored order, such as (Price) >= (10). Other operators
            // print as a call over Arguments, so bound tests show the value first:
            // MAXLENGTHTEST(Name, 10).
            if (Comparisons.ContainsKey(ExpressionOperator))
                return "(" + op1 + ") " + Comparisons[ExpressionOperator] + " (" + op2 + ")";
            return ExpressionOperator + "(" + string.Join(", ", Arguments.Select(o => o.ToString())) + ")";
        }

        string ToJavaScriptString()
        {
            // Only the six comparisons with exactly two operands have a JavaScript form; anything
            // else throws.
            if (!Comparisons.ContainsKey(ExpressionOperator) || Operands.Count != 2)
                throw new System.Data.InvalidExpressionException("Unhandled operator: " + ExpressionOperator);
            string op = Comparisons[ExpressionOperator];
            // = and <> become JavaScript's == and !=; the other four are written unchanged.
            op = op == "=" ? "==" : op == "<>" ? "!=" : op;
            return "(" + Operands[0].ToString(ExpressionFormatEnum.javascript) + ")" + op + "(" + Operands[1].ToString(ExpressionFormatEnum.javascript) + ")";
        }
    }
}
