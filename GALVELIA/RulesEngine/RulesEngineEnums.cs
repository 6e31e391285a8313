/*
 * Declares the enumerations the rules engine uses to tag where an operand comes from, which output
 * format to render, and the operators of boolean, logical, arithmetic, date-time, string and
 * action expressions. Several enums assign explicit values, so their numbers are not always
 * contiguous.
 */
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    public enum AtomSourceEnum { literal, variable, parameter, function, namedValue, INVALIDOP = 6 };

    public enum ExpressionFormatEnum { text, sql, xpath, javascript };

    public enum BooleanOperatorsEnum
    {
        EQL = 0, NEQ = 1, GTR = 2, LSS = 3, GEQ = 4, LEQ = 5,
        /// <summary>
        /// The values here are out of declaration order and skip 6, 8 and 17, so code that relies
        /// on a value's number must use the assigned numbers.
        /// </summary>
        CONTAINS = 7, ALL = 22, SOME = 23, CONTAINSHTML = 21, HASAVALUE = 12,
        STARTSWITH = 9, ENDSWITH = 10,
        LIKEMATCH = 11, EXACTMATCH = 13,
        PRECISIONTEST = 14, MAXLENGTHTEST = 15, MINLENGTHTEST = 16,
        VALIDURI = 18, VALIDISBN = 19, VALIDUPC = 20,
        INVALIDOP = 24
    };

    public enum LogicalOperatorsEnum { AND, OR, NOT, INVALIDOP };

    public enum ArithmeticOperatorsEnum { PLUS, MINUS, TIMES, DIVIDE, EXPON, INVALIDOP };

    public enum DateTimeOperatorsEnum
    {
        /// <summary>
        /// Numbering starts at 1, so ADDMONTHS is 2 and INVALIDOP is 6.
        /// </summary>
        ADDYEARS = 1, ADDMONTHS, ADDDAYS, ADDHOURS, ADDMINUTES,
        INVALIDOP
    };

    public enum ActionTypesEnum
    {
        ifAction, elseIfAction, doAction, endoAction
    }
    public enum ActionOperatorEnum { ASSIGN, REMOVEFIELD, RUN = 7, CREATEITEM, ADDITEMMESSAGE, ADDPROPERTYMESSAGE, ADDMESSAGE, INVALIDOP = 99 }

    /// <summary>
    /// CONCAT through GETREGEXMATCH are 0 to 4, and StringExpressionType.Evaluate uses these
    /// numbers to index its per-operator counters.
    /// </summary>
    public enum StringOperatorsEnum { CONCAT, REPLACE, SUBSTRING, REMOVEHTML, GETREGEXMATCH, INVALIDOP}

    public enum ActionOriginType { FromPropertyType, FromCurrentType }
}
