/*
 * Builds rule-engine values and actions from a flat list of words and converts them back. Each
 * word is either an operand (atom, expression, action object, type marker) or an operator enum. A
 * stack evaluator walks the list from start to end: operands are pushed, and each operator pops
 * what it needs and pushes the expression, action or sequence it builds. The list is postfix, but
 * an operator's first operand is the word just before it, so operands appear in reverse. The
 * Unravel methods do the opposite, flattening an existing value or action into words in the same
 * layout, so the two directions round-trip.
 */
namespace GALVELIA.RulesEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GALVELIA.Common;

    /// <summary>
    /// Word list plus the conversions that turn it into a CIValueType or ActionSequenceType and
    /// back. For example, `new PolishExpressionType() + "y" + "x" + AtomSourceEnum.namedValue +
    /// BooleanOperatorsEnum.EQL` evaluates to an EQL expression whose operands are the named string
    /// value x and the string "y", in that order.
    /// </summary>
    public class PolishExpressionType
    {
        /// <summary>
        /// Each + overload appends one word to the left operand's own list and returns that same
        /// instance, so a chain of + calls grows a single expression and also changes the variable
        /// it started from. Enum words are stored boxed and are only looked at when the expression
        /// is evaluated.
        /// </summary>
        public static PolishExpressionType operator +(PolishExpressionType expression, ActionTypesEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, LogicalOperatorsEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, BooleanOperatorsEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, ArithmeticOperatorsEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, StringOperatorsEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, DateTimeOperatorsEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, CIValueType word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, ActionOperatorEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        /// <summary>
        /// Action objects are stored as they are; evaluation decides whether they act as a finished
        /// operand or as an operator that still needs operands from the stack.
        /// </summary>
        public static PolishExpressionType operator +(PolishExpressionType expression, BaseActionType word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, AtomSourceEnum word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        /// <summary>
        /// A CIP4PrimitiveType word marks the value type of the named value that follows it;
        /// DoAtomSource takes it off the stack just after the name.
        /// </summary>
        public static PolishExpressionType operator +(PolishExpressionType expression, CIP4PrimitiveType word)
        {
            expression.Expression.Add(word);
            return expression;
        }
        /// <summary>
        /// The raw-value overloads from here on wrap the value in the matching atom class, so the
        /// evaluator only ever sees atoms for these. A raw string reaches the stack only if it is
        /// added to Expression directly.
        /// </summary>
        public static PolishExpressionType operator +(PolishExpressionType expression, bool word)
        {
            expression.Expression.Add(new BooleanAtomType(word));
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, string word)
        {
            expression.Expression.Add(new StringAtomType(word));
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, DateTime word)
        {
            expression.Expression.Add(new DateTimeAtomType(word));
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, Int64 word)
        {
            expression.Expression.Add(new IntegerAtomType(word));
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, Double word)
        {
            expression.Expression.Add(new FloatAtomType(word));
            return expression;
        }
        public static PolishExpressionType operator +(PolishExpressionType expression, decimal word)
        {
            expression.Expression.Add(new DecimalAtomType(word));
            return expression;
        }
        /// <summary>
        /// Handles AND, OR and NOT: pops one or two operands that must implement IBooleanValue and
        /// pushes a LogicalExpressionType built from them.
        /// </summary>
        private static void DoLogicalOperator(Stack<object> evalstack, object word)
        {
            try
            {

                switch ((LogicalOperatorsEnum)word)
                {
                    case LogicalOperatorsEnum.AND:
                        {
                            // The top of the stack is popped first and becomes the first operand,
                            // because Unravel writes operands last-to-first. Changing the pop
                            // order or the list order would swap operands in every round trip.
                            var b = evalstack.Pop();
                            if (!(b is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean expression or a boolean value", b));
                            var a = evalstack.Pop();
                            if (!(a is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean expression or a boolean value", a));
                            LogicalExpressionType logicalword = new LogicalExpressionType(LogicalOperatorsEnum.AND, new List<IBooleanValue> { (IBooleanValue)b, (IBooleanValue)a });
                            evalstack.Push(logicalword);
                        }
                        break;
                    case LogicalOperatorsEnum.OR:
                        {
                            var b = evalstack.Pop();
                            if (!(b is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean expression or a boolean value", b));
                            var a = evalstack.Pop();
                            if (!(a is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean expression or a boolean value", a));
                            LogicalExpressionType logicalword = new LogicalExpressionType(LogicalOperatorsEnum.OR, new List<IBooleanValue> { (IBooleanValue)b, (IBooleanValue)a });
                            evalstack.Push(logicalword);
                        }
                        break;
                    case LogicalOperatorsEnum.NOT:
                        {
                            var t = evalstack.Pop();
                            if (!(t is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean expression or a boolean value", t));
                            // NOT takes exactly one operand, so the operand list has a single
                            // entry.
                            LogicalExpressionType logicalword = new LogicalExpressionType(LogicalOperatorsEnum.NOT, new List<IBooleanValue> { (IBooleanValue)t, });
                            evalstack.Push(logicalword);
                        }
                        break;
                    default:
                        throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));

                }
            }
            catch (InvalidOperationException)
            {
                // Stack.Pop throws InvalidOperationException on an empty stack. Only this handler
                // turns that into an ArgumentException about missing operands; the other Do
                // methods let it propagate.
                throw new ArgumentException(string.Format("There were not enough operands for {0}", word));
            }
        }
        /// <summary>
        /// Maps an atom or expression to a coarse category used for type checks: arithmetic atoms
        /// and expressions give Number, and string, boolean and datetime atoms or expressions give
        /// their own category. Anything else gives Unknown. The result is also written as the type
        /// word for non-string named values in UnravelAtom.
        /// </summary>
        private static CIP4PrimitiveType BaseCIValueType(CIValueType p1)
        {
            return p1 is ArithmeticAtomType ? CIP4PrimitiveType.Number :
                p1 is StringAtomType ? CIP4PrimitiveType.String :
                p1 is BooleanAtomType ? CIP4PrimitiveType.Boolean :
                p1 is DateTimeAtomType ? CIP4PrimitiveType.DateTime :
                p1 is ArithmeticExpressionType ? CIP4PrimitiveType.Number :
                p1 is StringExpressionType ? CIP4PrimitiveType.String :
                p1 is BooleanExpressionType ? CIP4PrimitiveType.Boolean :
                p1 is DateTimeExpressionType ? CIP4PrimitiveType.DateTime :
                CIP4PrimitiveType.Unknown;
        }
        /// <summary>
        /// Builds a BooleanExpressionType for each supported predicate. Each case checks its
        /// operands' classes before casting, pops the top of the stack as the first operand, and
        /// pushes the result. Operators outside the listed cases throw.
        /// </summary>
        private static void DoBooleanOperator(Stack<object> evalstack, object word)
        {
            object b, a;
            BooleanExpressionType booleanword;
            switch ((BooleanOperatorsEnum)word)
            {
                case BooleanOperatorsEnum.EQL:
                case BooleanOperatorsEnum.NEQ:
                case BooleanOperatorsEnum.GTR:
                case BooleanOperatorsEnum.LSS:
                case BooleanOperatorsEnum.GEQ:
                case BooleanOperatorsEnum.LEQ:
                    // The six comparisons need two atoms or expressions of the same category. For
                    // example, a StringAtomType against a StringExpressionType passes (both
                    // String), but a StringAtomType against a DateTimeAtomType throws the "not
                    // comparable" error.
                    b = evalstack.Pop();
                    if (!(b is AtomType || b is ExpressionType)) throw new ArgumentException(string.Format("{0} must be an Atom or an Expression", b));
                    a = evalstack.Pop();
                    if (!(a is AtomType || a is ExpressionType)) throw new ArgumentException(string.Format("{0} must be an Atom or an Expression", a));
                    if (!(BaseCIValueType((CIValueType)b) == BaseCIValueType((CIValueType)a))) throw new ArgumentException(string.Format("{0} and {1} are not comparable types", b, a));
                    booleanword = new BooleanExpressionType((BooleanOperatorsEnum)word, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.HASAVALUE:
                    {
                        b = evalstack.Pop();
                        // HASAVALUE takes a single operand, and it must be a named-value atom, not
                        // a literal or an expression.
                        if (!(b is AtomType) || ((AtomType)b).AtomSource != AtomSourceEnum.namedValue) throw new ArgumentException(string.Format("{0} must be a named value atom", b));
                        booleanword = new BooleanExpressionType(BooleanOperatorsEnum.HASAVALUE, new List<CIValueType>() { (CIValueType)(AtomType)b });
                        evalstack.Push(booleanword);
                    }
                    break;
                // The text predicates accept string atoms, string expressions or decimal atoms on
                // both sides. The top of the stack becomes the first operand.
                case BooleanOperatorsEnum.CONTAINS:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.CONTAINS, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.ENDSWITH:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.ENDSWITH, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.EXACTMATCH:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.EXACTMATCH, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.LIKEMATCH:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.LIKEMATCH, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                // For the length tests, the top of the stack must be the IntegerAtomType limit and
                // the value below it is the text being tested. In the list, the limit comes first.
                case BooleanOperatorsEnum.MAXLENGTHTEST:
                    b = evalstack.Pop();
                    if (!(b is IntegerAtomType)) throw new ArgumentException(string.Format("{0} must be an integer", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.MAXLENGTHTEST, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.MINLENGTHTEST:
                    b = evalstack.Pop();
                    if (!(b is IntegerAtomType)) throw new ArgumentException(string.Format("{0} must be an integer", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.MINLENGTHTEST, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                // PRECISIONTEST is narrower than the length tests: the value under the integer
                // must be a DecimalAtomType, with no string forms allowed.
                case BooleanOperatorsEnum.PRECISIONTEST:
                    b = evalstack.Pop();
                    if (!(b is IntegerAtomType)) throw new ArgumentException(string.Format("{0} must be an integer", b));
                    a = evalstack.Pop();
                    if (!(a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.PRECISIONTEST, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.STARTSWITH:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType || a is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", a));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.STARTSWITH, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                // The four validity checks from here to VALIDURI take one text-like operand.
                case BooleanOperatorsEnum.CONTAINSHTML:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.CONTAINSHTML, new List<CIValueType>() { (CIValueType)b });
                    evalstack.Push(booleanword);
                    break;                
                case BooleanOperatorsEnum.VALIDISBN:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.VALIDISBN, new List<CIValueType>() { (CIValueType)b });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.VALIDUPC:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.VALIDUPC, new List<CIValueType>() { (CIValueType)b });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.VALIDURI:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType || b is DecimalAtomType)) throw new ArgumentException(string.Format("{0} must be a string or a decimal", b));
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.VALIDURI, new List<CIValueType>() { (CIValueType)b });
                    evalstack.Push(booleanword);
                    break;
                // ALL and SOME pop two operands with no type check. A non-CIValueType operand
                // fails at the cast with InvalidCastException instead of the usual
                // ArgumentException.
                case BooleanOperatorsEnum.ALL:
                    b = evalstack.Pop();
                    a = evalstack.Pop();
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.ALL, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                case BooleanOperatorsEnum.SOME:
                    b = evalstack.Pop();
                    a = evalstack.Pop();
                    booleanword = new BooleanExpressionType(BooleanOperatorsEnum.SOME, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(booleanword);
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));
            }
        }
        /// <summary>
        /// PLUS, MINUS, TIMES, DIVIDE and EXPON all take two operands that must be atoms or
        /// expressions whose category is Number. The result is an ArithmeticExpressionType with the
        /// top of the stack first.
        /// </summary>
        private static void DoArithmeticOperator(Stack<object> evalstack, object word)
        {
            object b, a;
            ArithmeticExpressionType arithmeticword;
            switch ((ArithmeticOperatorsEnum)word)
            {
                case ArithmeticOperatorsEnum.PLUS:
                case ArithmeticOperatorsEnum.MINUS:
                case ArithmeticOperatorsEnum.TIMES:
                case ArithmeticOperatorsEnum.DIVIDE:
                case ArithmeticOperatorsEnum.EXPON:
                    b = evalstack.Pop();
                    if (!(b is AtomType || b is ExpressionType)) throw new ArgumentException(string.Format("{0} must be an Atom or an Expression", b));
                    a = evalstack.Pop();
                    if (!(a is AtomType || a is ExpressionType)) throw new ArgumentException(string.Format("{0} must be an Atom or an Expression", a));
                    // Both class and category are checked: a StringAtomType passes the Atom check
                    // above but fails here.
                    if (!(BaseCIValueType((CIValueType)b) == CIP4PrimitiveType.Number)) throw new ArgumentException(string.Format("{0} must be an arithmetic value", b));
                    if (!(BaseCIValueType((CIValueType)a) == CIP4PrimitiveType.Number)) throw new ArgumentException(string.Format("{0} must be an arithmetic value", a));
                    arithmeticword = new ArithmeticExpressionType((ArithmeticOperatorsEnum)word, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(arithmeticword);
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));

            }
        }
        /// <summary>
        /// Builds StringExpressionType values. CONCAT and GETREGEXMATCH take two strings,
        /// REMOVEHTML takes one, and REPLACE and SUBSTRING take three, with operand classes checked
        /// in pop order.
        /// </summary>
        private static void DoStringOperator(Stack<object> evalstack, object word)
        {
            object b, a;
            StringExpressionType stringword;
            object c;
            switch ((StringOperatorsEnum)word)
            {
                case StringOperatorsEnum.CONCAT:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", a));
                    stringword = new StringExpressionType(StringOperatorsEnum.CONCAT, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(stringword);
                    break;
                case StringOperatorsEnum.GETREGEXMATCH:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", a));
                    stringword = new StringExpressionType(StringOperatorsEnum.GETREGEXMATCH, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                    evalstack.Push(stringword);
                    break;
                case StringOperatorsEnum.REMOVEHTML:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", b));
                    stringword = new StringExpressionType(StringOperatorsEnum.REMOVEHTML, new List<CIValueType>() { (CIValueType)b });
                    evalstack.Push(stringword);
                    break;
                // REPLACE pops three strings; the operand list keeps pop order (b, a, c), so the
                // word nearest REPLACE in the list is its first operand.
                case StringOperatorsEnum.REPLACE:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", b));
                    a = evalstack.Pop();
                    if (!(a is StringAtomType || a is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", a));
                    c = evalstack.Pop();
                    if (!(c is StringAtomType || c is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", c));
                    stringword = new StringExpressionType(StringOperatorsEnum.REPLACE, new List<CIValueType>() { (CIValueType)b, (CIValueType)a, (CIValueType)c });
                    evalstack.Push(stringword);
                    break;
                // SUBSTRING needs the string on top and then two numbers below it. Only
                // IntegerAtomType or ArithmeticExpressionType pass as numbers here.
                case StringOperatorsEnum.SUBSTRING:
                    b = evalstack.Pop();
                    if (!(b is StringAtomType || b is StringExpressionType)) throw new ArgumentException(string.Format("{0} must be a string", b));
                    a = evalstack.Pop();
                    if (!(a is IntegerAtomType || a is ArithmeticExpressionType)) throw new ArgumentException(string.Format("{0} must be a number", a));
                    c = evalstack.Pop();
                    if (!(c is IntegerAtomType || c is ArithmeticExpressionType)) throw new ArgumentException(string.Format("{0} must be a number", c));
                    stringword = new StringExpressionType(StringOperatorsEnum.SUBSTRING, new List<CIValueType>() { (CIValueType)b, (CIValueType)a, (CIValueType)c });
                    evalstack.Push(stringword);
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));

            }
        }
        /// <summary>
        /// The five ADD… operators each pop a datetime (atom or expression) and then an integer
        /// atom or arithmetic expression for the amount. They push a DateTimeExpressionType with
        /// the datetime first.
        /// </summary>
        private static void DoDateTimeOperator(Stack<object> evalstack, object word)
        {
            switch ((DateTimeOperatorsEnum)word)
            {
                case DateTimeOperatorsEnum.ADDYEARS:
                case DateTimeOperatorsEnum.ADDMONTHS:
                case DateTimeOperatorsEnum.ADDDAYS:
                case DateTimeOperatorsEnum.ADDHOURS:
                case DateTimeOperatorsEnum.ADDMINUTES:
                    {
                        var b = evalstack.Pop();
                        if (!(b is DateTimeAtomType || b is DateTimeExpressionType)) throw new ArgumentException(string.Format("{0} must be a datetime", b));
                        var a = evalstack.Pop();
                        if (!(a is IntegerAtomType || a is ArithmeticExpressionType)) throw new ArgumentException(string.Format("{0} must be a number", a));
                        DateTimeExpressionType dateword = new DateTimeExpressionType((DateTimeOperatorsEnum)word, new List<CIValueType>() { (CIValueType)b, (CIValueType)a });
                        evalstack.Push(dateword);
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));
            }
        }
        /// <summary>
        /// Builds ActionType values from operands on the stack. Called both for bare
        /// ActionOperatorEnum words and, through DoAction, for ActionType objects that have no
        /// parameters yet.
        /// </summary>
        private static void DoActionOperator(Stack<object> evalstack, object word)
        {
            object b, a;
            ActionType actionword; object c;
            object d;
            switch ((ActionOperatorEnum)word)
            {
                // ASSIGN needs a named-value atom on top as the target, then any atom or
                // expression as the value; the target becomes Parameters[0].
                case ActionOperatorEnum.ASSIGN:
                    {
                        b = evalstack.Pop();
                        if (!(b is AtomType) || ((AtomType)b).AtomSource != AtomSourceEnum.namedValue) throw new ArgumentException(string.Format("{0} must be a named value atom", b));
                        a = evalstack.Pop();
                        if (!(a is AtomType || a is ExpressionType)) throw new ArgumentException(string.Format("{0} must be an atom or an expression", a));
                        actionword = new ActionType(ActionOperatorEnum.ASSIGN, new List<CIValueType> { (CIValueType)b, (CIValueType)a });
                        evalstack.Push(actionword);
                    }
                    break;
                // ADDMESSAGE takes four required string operands, popped in the order message ID,
                // organization domain, severity, message. Each may be a raw string or a
                // StringAtomType.
                case ActionOperatorEnum.ADDMESSAGE:
                    {                        
                        c = evalstack.Pop();
                        if (!(c is string || c is StringAtomType)) throw new ArgumentException(string.Format("Message ID {0} must be a string or a StringAtom", c));
                        // Raw strings are wrapped here so the parameter list only holds
                        // CIValueType items.
                        if (c is string) c = new StringAtomType(c.ToString());
                        d = evalstack.Pop();
                        if (!(d is string || d is StringAtomType)) throw new ArgumentException(string.Format("Organization domain {0} must be a string or a StringAtom", d));
                        if (d is string) d = new StringAtomType(d.ToString());
                        a = evalstack.Pop();
                        if (!(a is string || a is StringAtomType)) throw new ArgumentException(string.Format("Severity {0} must be a string or a StringAtom", a));
                        if (a is string) a = new StringAtomType(a.ToString());
                        b = evalstack.Pop();
                        if (!(b is string || b is StringAtomType)) throw new ArgumentException(string.Format("Message {0} must be a string or a StringAtom", b));
                        if (b is string) b = new StringAtomType(b.ToString());
                        actionword = new ActionType(ActionOperatorEnum.ADDMESSAGE, new List<CIValueType> { (CIValueType)c, (CIValueType)d, (CIValueType)a, (CIValueType)b });
                        object obj;
                        // After the four required values, every further string or StringAtomType
                        // on top of the stack is also taken as an extra parameter, stopping at the
                        // first other word or an empty stack. A named-value string atom counts
                        // too, since it is a StringAtomType.
                        while (evalstack.Count > 0 && (evalstack.Peek() is string || evalstack.Peek() is StringAtomType))
                        {
                            obj = evalstack.Pop();
                            if (obj is string) obj = new StringAtomType(obj.ToString());
                            actionword.Parameters.Add((CIValueType)obj);
                        }
                        evalstack.Push(actionword);
                    }
                    break;
                // ADDITEMMESSAGE takes two string operands, severity first, and wraps raw strings
                // the same way as ADDMESSAGE.
                case ActionOperatorEnum.ADDITEMMESSAGE:
                    {
                        a = evalstack.Pop();
                        if (!(a is string || a is StringAtomType)) throw new ArgumentException(string.Format("Severity {0} must be a string or a StringAtom", a));
                        if (a is string) a = new StringAtomType(a.ToString());
                        b = evalstack.Pop();
                        if (!(b is string || b is StringAtomType)) throw new ArgumentException(string.Format("Message {0} must be a string or a StringAtom", b));
                        if (b is string) b = new StringAtomType(b.ToString());
                        actionword = new ActionType(ActionOperatorEnum.ADDITEMMESSAGE, new List<CIValueType> { (CIValueType)a, (CIValueType)b });
                        evalstack.Push(actionword);
                    }
                    break;
                // ADDPROPERTYMESSAGE takes three string operands in pop order, wrapping raw
                // strings as StringAtomType.
                case ActionOperatorEnum.ADDPROPERTYMESSAGE:
                    {
                        a = evalstack.Pop();
                        if (!(a is string || a is StringAtomType)) throw new ArgumentException(string.Format("Severity {0} must be a string or a StringAtom", a));
                        if (a is string) a = new StringAtomType(a.ToString());
                        b = evalstack.Pop();
                        if (!(b is string || b is StringAtomType)) throw new ArgumentException(string.Format("Message {0} must be a string or a StringAtom", b));
                        if (b is string) b = new StringAtomType(b.ToString());
                        c = evalstack.Pop();
                        if (!(c is string || c is StringAtomType)) throw new ArgumentException(string.Format("Severity {0} must be a string or a StringAtom", c));
                        if (c is string) c = new StringAtomType(c.ToString());
                        actionword = new ActionType(ActionOperatorEnum.ADDPROPERTYMESSAGE, new List<CIValueType> { (CIValueType)a, (CIValueType)b, (CIValueType)c });
                        evalstack.Push(actionword);
                    }
                    break;
                // These operators have enum values but no builder, so they throw like any unknown
                // operator.
                case ActionOperatorEnum.REMOVEFIELD:
                case ActionOperatorEnum.RUN:
                case ActionOperatorEnum.CREATEITEM:
                default:
                    throw new ArgumentException(string.Format("{0} is an unsupported operator on this context", word));
            }
        }
        /// <summary>
        /// Turns a namedValue word into a typed named atom. It pops the name, which must be a
        /// literal StringAtomType or a raw string, then takes an optional CIP4PrimitiveType word
        /// from just below it.
        /// </summary>
        private static void DoAtomSource(Stack<object> evalstack, object word)
        {
            object It3c;
            string It3t;
            CIP4PrimitiveType It4c;
            AtomType It4t;
            switch ((AtomSourceEnum)word)
            {
                case AtomSourceEnum.namedValue:
                    It3c = evalstack.Pop();
                    if (!((It3c is StringAtomType && ((StringAtomType)It3c).AtomSource == AtomSourceEnum.literal) || It3c is string)) throw new ArgumentException(string.Format("{0} must be a string literal", It3c));                    
                    It3t = It3c is string ? It3c.ToString() : ((StringAtomType)It3c).AtomValue;
                    It4c = CIP4PrimitiveType.String;
                    // The type word is optional: if the next item is not a CIP4PrimitiveType, it
                    // stays on the stack and the atom defaults to String. For example, the words
                    // `Integer, "qty", namedValue` push an IntegerAtomType named qty, while
                    // `"qty", namedValue` pushes a StringAtomType.
                    if (evalstack.Count > 0 && evalstack.Peek() is CIP4PrimitiveType)
                        It4c = (CIP4PrimitiveType)evalstack.Pop();
                    switch (It4c)
                    {
                        case CIP4PrimitiveType.String:
                            It4t = new StringAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        case CIP4PrimitiveType.Boolean:
                            It4t = new BooleanAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        case CIP4PrimitiveType.DateTime:
                            It4t = new DateTimeAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        case CIP4PrimitiveType.Decimal:
                            It4t = new DecimalAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        // Number and float both produce a FloatAtomType.
                        case CIP4PrimitiveType.Number:
                        case CIP4PrimitiveType.@float:
                            It4t = new FloatAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        case CIP4PrimitiveType.Integer:
                            It4t = new IntegerAtomType(AtomSourceEnum.namedValue, It3t);
                            break;
                        // Unknown and any other type value are rejected here. This is where a
                        // named atom whose category mapped to Unknown during Unravel fails on
                        // evaluation.
                        default:
                            throw new ArgumentException(string.Format("{0} unrecognized atom type", It4c));                            
                    }
                    evalstack.Push(It4t);
                    break;                
                // Any other AtomSourceEnum word is dropped: nothing is popped or pushed.
                default:
                    return;
            }
        }
        /// <summary>
        /// Sends an action object to the handler for its runtime class; other BaseActionType
        /// subclasses throw.
        /// </summary>
        private static void DoBaseAction(Stack<object> evalstack, object word)
        {
            if (word is ActionType)
                DoAction(evalstack, word);
            else if (word is ConditionalActionType)
                DoConditionalAction(evalstack, word);
            else if (word is ActionSequenceType)
                DoActionSequence(evalstack, word);
            else
                throw new ArgumentException(string.Format("{0} is not a recognized action type", word));
        }
        /// <summary>
        /// A ConditionalActionType with a null Condition or ThenAction fills the gap from the
        /// stack: condition from the top first, then the action. This assigns into the object
        /// stored in the expression, so evaluating the same expression twice only pops the first
        /// time.
        /// </summary>
        private static void DoConditionalAction(Stack<object> evalstack, object word)
        {
            if (((ConditionalActionType)word).Condition == null)
            {
                var boolvalue = evalstack.Pop();
                if (!(boolvalue is IBooleanValue)) throw new ArgumentException(string.Format("{0} must be a boolean value or boolean expression", boolvalue));
                ((ConditionalActionType)word).Condition = (IBooleanValue)boolvalue;
            }
            if (((ConditionalActionType)word).ThenAction == null)
            {
                var baseaction = evalstack.Pop();
                if (!(baseaction is BaseActionType)) throw new ArgumentException(string.Format("{0} must be an action", baseaction));
                ((ConditionalActionType)word).ThenAction = (BaseActionType)baseaction;
            }
            evalstack.Push(word);
        }
        /// <summary>
        /// An ActionSequenceType object is already complete and is pushed as an operand.
        /// </summary>
        private static void DoActionSequence(Stack<object> evalstack, object word)
        {
            evalstack.Push(word);
        }
        /// <summary>
        /// An ActionType with no parameters acts as an operator and pulls its operands from the
        /// stack. One that already has parameters is pushed as a finished action.
        /// </summary>
        private static void DoAction(Stack<object> evalstack, object word)
        {
            if (((ActionType)word).Parameters.Count == 0)
                DoActionOperator(evalstack, ((ActionType)word).ActionOperator);
            else
                evalstack.Push(word);
        }
        /// <summary>
        /// Atoms and expressions are finished operands and go straight onto the stack.
        /// </summary>
        private static void DoCIValue(Stack<object> evalstack, object word)
        {
            evalstack.Push(word);
        }
        /// <summary>
        /// Handles the structural words: doAction closes a sequence, ifAction and elseIfAction
        /// build a conditional, and endoAction is pushed as a marker for doAction to find.
        /// </summary>
        private static void DoActionType(Stack<object> evalstack, object word)
        {
            switch ((ActionTypesEnum)word)
            {
                case ActionTypesEnum.doAction:
                    DoActionSequenceOperator(evalstack, word);
                    break;
                case ActionTypesEnum.ifAction:
                case ActionTypesEnum.elseIfAction:
                    DoConditionalActionOperator(evalstack, word);
                    break;
                case ActionTypesEnum.endoAction:
                    evalstack.Push(word);
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is not expected in this context", word));
            }
        }
        /// <summary>
        /// Pops actions until it reaches the endoAction marker, which is consumed and not pushed
        /// back. Actions are added in pop order, so the action nearest doAction in the list comes
        /// first. A non-action before the marker throws, and if there is no marker, Pop eventually
        /// throws on the empty stack.
        /// </summary>
        private static void DoActionSequenceOperator(Stack<object> evalstack, object word)
        {
            if (!(word is ActionTypesEnum) || (ActionTypesEnum)word != ActionTypesEnum.doAction) throw new ArgumentException(string.Format("{0} is not valid in this context", word));
            ActionSequenceType sequence = new ActionSequenceType();
            object action = evalstack.Pop();
            while (true)
            {
                if (action is ActionTypesEnum && (ActionTypesEnum)action == ActionTypesEnum.endoAction)
                    break;
                if (!(action is BaseActionType)) throw new ArgumentException(string.Format("expecting an action, found {0}", action));
                sequence.Actions.Add((BaseActionType)action);
                action = evalstack.Pop();
            }
            evalstack.Push(sequence);
        }
        /// <summary>
        /// Pops the condition (must implement IBooleanValue) and then the then-action. For
        /// elseIfAction it also pops an else-action below them. The stack must therefore hold, from
        /// top down, condition, then-action and, for elseIf, else-action.
        /// </summary>
        private static void DoConditionalActionOperator(Stack<object> evalstack, object word)
        {
            ConditionalActionType cond = new ConditionalActionType();
            if (!(word is ActionTypesEnum) || ((ActionTypesEnum)word != ActionTypesEnum.ifAction && (ActionTypesEnum)word != ActionTypesEnum.elseIfAction))
                throw new ArgumentException(string.Format("{0} is not valid in this context", word));
            object condition = evalstack.Pop();
            if (!(condition is IBooleanValue)) throw new ArgumentException(string.Format("Expecting a condition not {0}", condition));
            cond.Condition = (IBooleanValue)condition;
            condition = evalstack.Pop();
            if (!(condition is BaseActionType)) throw new ArgumentException(string.Format("Expecting an action not {0}", condition));
            cond.ThenAction = (BaseActionType)condition;
            if ((ActionTypesEnum)word == ActionTypesEnum.elseIfAction)
            {
                condition = evalstack.Pop();
                if (!(condition is BaseActionType)) throw new ArgumentException(string.Format("Expecting an action not {0}", condition));
                cond.ElseAction = (BaseActionType)condition;
            }
            evalstack.Push(cond);
        }
        /// <summary>
        /// Evaluates each word in list order, dispatching on its runtime class. The CIValueType
        /// test comes before the BaseActionType test. Words that match no branch, such as
        /// CIP4PrimitiveType markers and raw strings, are pushed unchanged for a later operator to
        /// consume.
        /// </summary>
        private static void DoExpression(Stack<object> evalstack, PolishExpressionType exp)
        {
            foreach (var word in exp.Expression)
            {
                if (word is LogicalOperatorsEnum)
                {
                    DoLogicalOperator(evalstack, word);
                }
                else if (word is BooleanOperatorsEnum)
                {
                    DoBooleanOperator(evalstack, word);
                }
                else if (word is ArithmeticOperatorsEnum)
                {
                    DoArithmeticOperator(evalstack, word);
                }
                else if (word is StringOperatorsEnum)
                {
                    DoStringOperator(evalstack, word);
                }
                else if (word is DateTimeOperatorsEnum)
                {
                    DoDateTimeOperator(evalstack, word);
                }
                else if (word is ActionOperatorEnum)
                {
                    DoActionOperator(evalstack, word);
                }
                else if (word is AtomSourceEnum)
                {
                    DoAtomSource(evalstack, word);
                }
                else if (word is ActionTypesEnum)
                {
                    DoActionType(evalstack, word);
                }
                else if (word is CIValueType)
                {
                    DoCIValue(evalstack, word);
                }
                else if (word is BaseActionType)
                {
                    DoBaseAction(evalstack, word);
                }
                else
                    evalstack.Push(word);
            }
        }
        /// <summary>
        /// Evaluates the words on a fresh stack and returns the single value left. Any operator
        /// error from DoExpression propagates as is.
        /// </summary>
        public static implicit operator CIValueType(PolishExpressionType exp)
        {
            Stack<object> evalstack = new Stack<object>();
            DoExpression(evalstack, exp);            
            // Exactly one item may remain: a leftover operand, or an empty expression, means the
            // words did not reduce to one value.
            if (evalstack.Count != 1) throw new ArgumentException("{0} is not a valid expression - it must consist of exactly one atom or expression", exp.ToString());
            var value = evalstack.Pop();
            if (!(value is CIValueType)) throw new ArgumentException("{0} is not a valid expression - it must consist of exactly one atom or expression", exp.ToString());
            return (CIValueType)value;
        }
        /// <summary>
        /// Evaluates the words and packs whatever actions remain into a sequence. Zero remaining
        /// items, or any item that is not an action, throws.
        /// </summary>
        public static implicit operator ActionSequenceType(PolishExpressionType exp)
        {
            Stack<object> evalstack = new Stack<object>();
            DoExpression(evalstack, exp);
            ActionSequenceType sequence;
            object elm;
            // With several results, they are popped from the top, so the last action pushed
            // becomes the first in the sequence. For example, pushing actions A then B yields [B,
            // A].
            if (evalstack.Count > 1)
            {
                sequence = new ActionSequenceType();
                while (evalstack.Count > 0)
                {
                    elm = evalstack.Pop();
                    if (!(elm is BaseActionType)) throw new ArgumentException("{0} is not a valid expression - it must consist of one or more actions to be convertible to an actionsequence", exp.ToString());
                    sequence.Actions.Add((BaseActionType)elm);
                }
            }
            else if (evalstack.Count == 1)
            {
                elm = evalstack.Pop();
                if (!(elm is BaseActionType)) throw new ArgumentException("{0} is not a valid expression - it must consist of one or more actions to be convertible to an actionsequence", exp.ToString());
                // A lone sequence is returned as it is, and a lone other action is wrapped in a
                // new one-item sequence.
                sequence = elm is ActionSequenceType ? (ActionSequenceType)elm : new ActionSequenceType(new List<BaseActionType>() { (BaseActionType)elm });
            }
            else 
                throw new ArgumentException("{0} is not a valid expression - it must consist of one or more actions to be convertible to an actionsequence", exp.ToString());
            return sequence;
        }
        /// <summary>
        /// The two conversions into PolishExpressionType flatten an existing action or value into
        /// words through the private constructors.
        /// </summary>
        public static implicit operator PolishExpressionType(BaseActionType action)
        {
            return new PolishExpressionType(action);
        }
        public static implicit operator PolishExpressionType(CIValueType value)
        {
            return new PolishExpressionType(value);
        }
        /// <summary>
        /// Returns the live list, not a copy, so callers can add words directly, including raw
        /// strings that the + overloads would have wrapped.
        /// </summary>
        public List<object> Expression
        {
            get
            {
                return m_Expression;
            }
        }
        /// <summary>
        /// The private constructors start an empty list and let Unravel fill it, so a converted
        /// value holds only words produced by Unravel.
        /// </summary>
        private PolishExpressionType(BaseActionType action)
        {
            m_Expression = new List<object>();
            Unravel(action);
        }
        private PolishExpressionType(CIValueType value)
        {
            m_Expression = new List<object>();
            Unravel(value);
        }
        /// <summary>
        /// Starts an empty expression to be filled with the + overloads.
        /// </summary>
        public PolishExpressionType()
        {
            m_Expression = new List<object>();
        }
        /// <summary>
        /// Writes an action as words laid out so evaluation rebuilds it. Children are written
        /// before the word that collects them, and lists are written last-to-first so the
        /// evaluator's pops restore their order.
        /// </summary>
        private void Unravel(BaseActionType action)
        {
            int j;
            // A one-action sequence is written as that action alone with no doAction. Evaluating
            // it back gives the bare action, which the ActionSequenceType conversion then wraps
            // again.
            if (action is ActionSequenceType)
                if (((ActionSequenceType)action).Actions.Count == 1)
                    Unravel(((ActionSequenceType)action).Actions[0]);
                else
                {
                    // The endoAction marker goes first so that, on evaluation, it sits below all
                    // the sequence's actions and stops the doAction collection loop.
                    Expression.Add(ActionTypesEnum.endoAction);
                    for (j = ((ActionSequenceType)action).Actions.Count - 1; j >= 0; j--)
                        Unravel(((ActionSequenceType)action).Actions[j]);
                    Expression.Add(ActionTypesEnum.doAction);
                }
            else if (action is ConditionalActionType)
            {
                // The else-action is written first, then the then-action, then the condition, so
                // the condition ends up on top as DoConditionalActionOperator expects. A
                // conditional with no then actions cannot be written and throws.
                if (((ConditionalActionType)action).ElseActions.Count > 0)
                    Unravel(((ConditionalActionType)action).ElseAction);
                if (((ConditionalActionType)action).Actions.Count > 0)
                    Unravel(((ConditionalActionType)action).ThenAction);
                else 
                    throw new ArgumentException("{0} cannot be made into a Polish expression because the current implementation requires then Actions", action.ToString());
                // The condition is written through the CIValueType overload, so it must be a
                // CIValueType as well as an IBooleanValue; otherwise the cast throws.
                Unravel((CIValueType)((ConditionalActionType)action).Condition);
                if (((ConditionalActionType)action).ElseActions.Count > 0)
                    Expression.Add(ActionTypesEnum.elseIfAction);
                else
                    Expression.Add(ActionTypesEnum.ifAction);
            }
            else if(action is ActionType)
            {
                //uncategorized action
                for(j=((ActionType)action).Parameters.Count-1; j>=0; j--)
                    Unravel(((ActionType)action).Parameters[j]);
                // Writing the parameters last-to-first puts Parameters[0] on top when the operator
                // runs, matching the first pop in DoActionOperator.
                Expression.Add(((ActionType)action).ActionOperator);
            }
            else
                throw new ArgumentException("{0} is not a recognized action type", action.ToString());
        }
        /// <summary>
        /// Anything that is not an AtomType is treated as an ExpressionType; any other CIValueType
        /// fails at that cast.
        /// </summary>
        private void Unravel(CIValueType value)
        {
            if (value is AtomType)
                UnravelAtom((AtomType)value);
            else
                UnravelExpression((ExpressionType)value);
        }
        /// <summary>
        /// Literal atoms are written as themselves. Named atoms become an optional type word, the
        /// name as a StringAtomType, and a namedValue word, which DoAtomSource reads back in
        /// reverse.
        /// </summary>
        private void UnravelAtom(AtomType atom)
        {
            if (atom.AtomSource == AtomSourceEnum.namedValue)
            {
                // String is the default in DoAtomSource, so no type word is written for string
                // atoms. Arithmetic atoms write their UnderlyingType so that, for example, an
                // integer does not come back as the Number default, which would become a
                // FloatAtomType.
                if (BaseCIValueType(atom) != CIP4PrimitiveType.String)
                    Expression.Add(atom is ArithmeticAtomType ? atom.UnderlyingType : BaseCIValueType(atom));
                Expression.Add(new StringAtomType(atom.AtomName));
                Expression.Add(AtomSourceEnum.namedValue);
            }
            else if (atom.AtomSource == AtomSourceEnum.literal)
            {
                Expression.Add(atom);
            }
            else throw new ArgumentException("{0} does not have a recognized AtomSource type", atom.ToString());
        }
        /// <summary>
        /// Writes operands last-to-first and then the operator, so Operands[0] is on top when the
        /// operator pops. Expression subclasses other than the five listed throw.
        /// </summary>
        private void UnravelExpression(ExpressionType expression)
        {
            for (var j = expression.Operands.Count - 1; j >= 0; j--)
                Unravel(expression.Operands[j]);
            if (expression is StringExpressionType)
                Expression.Add(((StringExpressionType)expression).ExpressionOperator);
            else if (expression is LogicalExpressionType)
                Expression.Add(((LogicalExpressionType)expression).ExpressionOperator);
            else if (expression is BooleanExpressionType)
                Expression.Add(((BooleanExpressionType)expression).ExpressionOperator);
            else if (expression is DateTimeExpressionType)
                Expression.Add(((DateTimeExpressionType)expression).ExpressionOperator);
            else if (expression is ArithmeticExpressionType)
                Expression.Add(((ArithmeticExpressionType)expression).ExpressionOperator);
            else throw new ArgumentException("{0} is not a recognized expression type", expression.ToString());
        }
        /// <summary>
        /// Renders the words for display with a leading colon and a space before each word, for
        /// example ": endoAction doAction" for an empty sequence.
        /// </summary>
        public override string ToString()
        {
            return m_Expression.Aggregate(":", (current, word) => current + (" " + word));
        }
        /// <summary>
        /// Shared by the + overloads, Unravel and DoExpression. It is assigned only in the
        /// constructors, so it is never null.
        /// </summary>
        private readonly List<object> m_Expression;
    }
}
