/*
 * Represents a rule expression that produces a string: an operator plus operands held in the
 * inherited Operands list. It is built either from an operator and operand list or from an XML
 * element with an Operator attribute, and XmlFor writes it back out. Evaluate evaluates the
 * operands against a data packet and applies the operator. Check validates operand counts and
 * types and reports errors through the packet's logger. Evaluate assumes the counts that Check
 * enforces. ToString renders readable text, or a JavaScript expression for the javascript format.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using System.Xml;
using System.Linq;

using GALVELIA.Common;

using System.Text.RegularExpressions;

namespace GALVELIA.RulesEngine 
{
  public class StringExpressionType : ExpressionType 
  {
    /// <summary>
    /// Matching ignores case; any other text throws.
    /// </summary>
    public static StringOperatorsEnum StringOperatorsEnumFromString(string value)
    {
      // INVALIDOP has no text form here, so the text "INVALIDOP" throws just like unknown text.
      // For example, "concat" returns CONCAT.
      if (string.Compare(value, "CONCAT", true) == 0) return StringOperatorsEnum.CONCAT;
      else if (string.Compare(value, "REPLACE", true) == 0) return StringOperatorsEnum.REPLACE;
      else if (string.Compare(value, "SUBSTRING", true) == 0) return StringOperatorsEnum.SUBSTRING;
      else if (string.Compare(value, "REMOVEHTML", true) == 0) return StringOperatorsEnum.REMOVEHTML;
      else if (string.Compare(value, "GETREGEXMATCH", true) == 0) return StringOperatorsEnum.GETREGEXMATCH;
      else throw new System.ArgumentException(string.Format("{0} is not a valid StringOperatorsEnum value", value));
    }
    private StringOperatorsEnum m_ExpressionOperator;
    public StringOperatorsEnum ExpressionOperator
    {
      get { return m_ExpressionOperator; }
      set { m_ExpressionOperator = value; }
    }
    public override CIP4PrimitiveType UnderlyingType { get { return CIP4PrimitiveType.String; } }

    public StringExpressionType(StringOperatorsEnum expressionOperator, List<CIValueType> expressionOperands)
    {
      m_ExpressionOperator = expressionOperator;
      Operands.SetOperands(expressionOperands);
    }
    /// <summary>
    /// Without an Operator attribute the field keeps its default value of 0, which is CONCAT.
    /// </summary>
    public StringExpressionType(XElement element) : base(element)
    {
      XAttribute opAttr = element.Attribute("Operator");
      if (opAttr != null) ExpressionOperator = StringOperatorsEnumFromString(opAttr.Value);
    }
    public override CIValueType Clone()
    {
      // Each operand is cloned, so the copy does not hold this expression's operand objects.
      return new StringExpressionType(m_ExpressionOperator, Operands.Select(val => val.Clone()).ToList());
    }
    public override void XmlFor(XmlWriter xwrtr, bool writeNamespace)
    {
      xwrtr.WriteStartElement("StringExpression");
      // Only the outer element gets the namespace attribute; operands are written with false so
      // they inherit it.
      if (writeNamespace) xwrtr.WriteAttributeString("xmlns", CIValueType.RuleXmlNS);
      // The enum name is written, and StringOperatorsEnumFromString reads it back when the element
      // is loaded.
      xwrtr.WriteAttributeString("Operator", ExpressionOperator.ToString());
      foreach (CIValueType operand in Operands) operand.XmlFor(xwrtr, false);
      xwrtr.WriteEndElement();
    }
    public override object Evaluate(IDataPacketType data)
    {
      // The operator's numeric value selects the counter, so CONCAT bumps slot 0 and GETREGEXMATCH
      // slot 4.
      if (data != null && data.PacketStats != null) data.PacketStats.StringOperatorsCount[(int)ExpressionOperator]++;
      switch (ExpressionOperator)
      {
        case StringOperatorsEnum.CONCAT:
          object left = Operands[0].Evaluate(data);
          object right = Operands[1].Evaluate(data);
          // A null operand counts as empty text: "ab" with null gives "ab".
          return (left == null ? string.Empty : left.ToString()) + (right == null ? string.Empty : right.ToString());

        case StringOperatorsEnum.REPLACE:
          object _original = Operands[0].Evaluate(data);
          object _find = Operands[1].Evaluate(data);
          object _replacewith = Operands[2].Evaluate(data);
          // A null original gives null. A null replacement becomes empty, so the found text is
          // deleted: "a-b" with "-" and null gives "ab".
          if (_original == null) return null;
          else return _original.ToString().Replace(_find == null ? string.Empty : _find.ToString(), _replacewith == null ? string.Empty : _replacewith.ToString());

        case StringOperatorsEnum.SUBSTRING:
          object strValue = Operands[0].Evaluate(data);
          object start = Operands[1].Evaluate(data);
          // The length is optional. Start and length must come back as boxed long values, because
          // the cast unboxes to long before narrowing to int. "abcdef" with 2 and 3 gives "cde".
          object length = Operands.Count > 2 ? Operands[2].Evaluate(data) : null;
          if (strValue == null) return null;
          else if (length == null) return strValue.ToString().Substring((int)(long)start);
          else return strValue.ToString().Substring((int)(long)start, (int)(long)length);
          
        case StringOperatorsEnum.REMOVEHTML:
          // Tags are stripped and the text between them stays, so "<b>hi</b>" becomes "hi".
          return removeHtml(Operands[0].Evaluate(data).ToString());

        case StringOperatorsEnum.GETREGEXMATCH:
          object _original2 = Operands[0].Evaluate(data);
          object _expression = Operands[1].Evaluate(data);
          // Null operands become empty text before matching. The result is the first match's text,
          // or null when nothing matches.
          return getRegexMatch(_original2 == null ? string.Empty : _original2.ToString(),
                               _expression == null ? string.Empty : _expression.ToString());
          
        default:
          throw new System.ApplicationException("unexpected string operator type encountered: working on " + ToString());
      }               
    }

    /// <summary>
    /// Rejects any SetAtomType operand, whatever the operator. Like Check, it calls data.Logger
    /// without a null test, so data must be non-null.
    /// </summary>
    private bool SetCheck(IDataPacketType data)
    {
      if (Operands.OfType<SetAtomType>().Any())
      {
        data.Logger(MajorEnum.Error, MinorEnum.Size,
          "A string expression using the {0} operator cannot have a SetAtomType as a parameter", ExpressionOperator.ToString(), ToString());
        return false;
      }
      else return true;
    }
    public override bool Check(IDataPacketType data)
    {
      bool result = SetCheck(data);
      // Wraps the packet logger so that any Error-level message clears result, while the switch
      // still logs every problem it finds.
      LoggerDelegate logMessage = (status, minorStatus, message, paras) =>
        {
          if (status == MajorEnum.Error) result = false;
          return data.Logger(status, minorStatus, message, paras);
        };
      switch (ExpressionOperator)
      {
        case StringOperatorsEnum.CONCAT:
        case StringOperatorsEnum.REPLACE:
          // REPLACE takes the text, what to find and what to put in its place.
          int count = ExpressionOperator == StringOperatorsEnum.REPLACE ? 3 : 2;
          // The {2} placeholder receives count: REPLACE with four operands logs "cannot have more
          // than 3 operands".
          if (Operands.Count > count) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator cannot have more than {2} operands: {1}", ExpressionOperator.ToString(), ToString(), count);
          else if (Operands.Count < count) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator must have exactly {2} operands: {1}", ExpressionOperator.ToString(), ToString(), count);
          else if (!Operands.All(o => o is StringAtomType || o is StringExpressionType))
            logMessage(MajorEnum.Error, MinorEnum.Size, "The operands for the {0} operator must all be strings: {1}", ExpressionOperator.ToString(), ToString());
          else
          {
            // Operands run their own Check only when the count and the types have passed.
            foreach (CIValueType o in Operands) if (!o.Check(data)) result = false;
          }
          break;

        case StringOperatorsEnum.SUBSTRING:
          // The length operand that Evaluate and ToJavaScriptString accept is optional.
          if (Operands.Count > 3) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator cannot have more than three operands: {1}", ExpressionOperator.ToString(), ToString());
          else if (Operands.Count < 2) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator must have two or three operands: {1}", ExpressionOperator.ToString(), ToString());
          else if (!((Operands[0] is StringAtomType) || (Operands[0] is StringExpressionType)) ||
                   !Operands.Skip(1).All(o => o is IntegerAtomType || o is ArithmeticExpressionType))
            logMessage(MajorEnum.Error, MinorEnum.Size, "The first operand for the {0} operator must be a string, the others must be arthmetic expressions or Integers: {1}", ExpressionOperator.ToString(), ToString());
          else
          {
            foreach (CIValueType o in Operands) if (!o.Check(data)) result = false;
          }
          break;

        case StringOperatorsEnum.REMOVEHTML:
          // REMOVEHTML and GETREGEXMATCH accept only plain StringAtomType operands, and their
          // operands' own Check is not called.
          if (Operands.Count != 1) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator must have exactly one operand: {1}", ExpressionOperator.ToString(), ToString());
          else if (!(Operands[0] is StringAtomType)) logMessage(MajorEnum.Error, MinorEnum.Size, "The operand for the {0} operator must be a string: {1}", ExpressionOperator.ToString(), ToString());
          break;

        case StringOperatorsEnum.GETREGEXMATCH:
          if (Operands.Count != 2) logMessage(MajorEnum.Error, MinorEnum.Size, "A string expression using the {0} operator must have exactly two operands: {1}", ExpressionOperator.ToString(), ToString());
          else if (!(Operands[0] is StringAtomType) || !(Operands[1] is StringAtomType))
            logMessage(MajorEnum.Error, MinorEnum.Size, "Both operands for the {0} operator must be a string: {1}", ExpressionOperator.ToString(), ToString());
          break;
          
        default:
          // Reached for INVALIDOP.
          logMessage(MajorEnum.Error, MinorEnum.Size, "{0} is not a recognized string operator: {1}", ExpressionOperator.ToString(), ToString());
          break;
      }
      // False if SetCheck failed, any error was logged, or any operand's Check failed.
      return result;
    }

    private static string removeHtml(string originalString)
    {
      // Matches opening, closing and self-closing tags, with attribute values that are
      // double-quoted, single-quoted or unquoted, and replaces each with nothing. "<p
      // class=\"x\">Hi</p>" becomes "Hi".
      Regex re = new Regex("</?\\w+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>");
      string subst = "";
      string result = re.Replace(originalString, subst);
      
      return result;
    }

    private static string getRegexMatch(string originalString, string expression)
    {
      string returnValue = null;
      // The expression text is used as the pattern unchanged, and the @ prefix on an identifier
      // has no effect. A malformed pattern makes the Regex constructor throw ArgumentException.
      Regex r = new Regex(@expression);
      Match m = r.Match(originalString);

      // Only the first match is taken, and no match leaves null.
      if (m.Success)
      {
          returnValue = m.Value;
      }

      return returnValue;
    }
      
    /// <summary>
    /// Only javascript has its own rendering; text, sql and xpath fall back to ToString().
    /// </summary>
    public override string ToString(ExpressionFormatEnum format)
    {
      switch (format)
      {
        case ExpressionFormatEnum.javascript:
          return ToJavaScriptString();
          
        default:
          break;
      }
      return ToString();
    }
    public override string ToString()
    {
      string outString;
      string separator = "";
      string op1;
      string op2;
      switch (ExpressionOperator)
      {
        case StringOperatorsEnum.CONCAT:
          // A missing operand is shown as "InvalidOperand" instead of throwing.
          op1 = (Operands.Count > 0) ? Operands[0].ToString() : "InvalidOperand";
          op2 = (Operands.Count > 1) ? Operands[1].ToString() : "InvalidOperand";
          return "(" + op1 + ") + (" + op2 + ")";

        case StringOperatorsEnum.GETREGEXMATCH:
          outString = "Call REGEXMATCH(";
          // The separator is empty before the first operand and ", " after it, so the operands a
          // and b give "(a, b)".
          foreach (CIValueType cival in Operands)
          {
            outString += (separator + cival);
            separator = ", ";
          }
          return outString + ")";

        case StringOperatorsEnum.REMOVEHTML:
          outString = "Call REGEXMATCH(";
          foreach (CIValueType cival in Operands)
          {
            outString += (separator + cival);
            separator = ", ";
          }
          return outString + ")";
          
        case StringOperatorsEnum.REPLACE:
          outString = "REPLACE(";
          foreach (CIValueType cival in Operands)
          {
            outString += (separator + cival);
            separator = ", ";
          }
          return outString + ")";

        case StringOperatorsEnum.SUBSTRING:
          // SUBSTRING is shown as MID with its two or three operands.
          outString = "MID(";
          foreach (CIValueType cival in Operands)
          {
            outString += (separator + cival);
            separator = ", ";
          }
          return outString + ")";

         default:
          // Reached for INVALIDOP.
          return "InvalidOperator";
      }
    }

    private string ToJavaScriptString()
    {
      string op1 = Operands[0].ToString(ExpressionFormatEnum.javascript);
      string op2 = Operands[1].ToString(ExpressionFormatEnum.javascript);
      // op3 is used only by REPLACE and the three-operand SUBSTRING, so a placeholder is enough
      // when there are two operands.
      string op3 = (Operands.Count > 2) ? Operands[2].ToString(ExpressionFormatEnum.javascript) : "InvalidOPerand";
      switch (ExpressionOperator)
      {
      case StringOperatorsEnum.CONCAT:
        if (Operands.Count != 2) throw new System.Data.InvalidExpressionException(Operands.Count + "operands for 'CONCAT' StringExpressionType.");
        return "(" + op1 + ")+(" + op2 + ")";
      case StringOperatorsEnum.GETREGEXMATCH:
        if (Operands.Count != 2) throw new System.Data.InvalidExpressionException(Operands.Count + "operands for 'GETREGEXMATCH' StringExpressionType.");
        // The pattern is op2 and the text is op1, so the operands swap places in the JavaScript
        // call.
        return "new RegExp(" + op2 + ").exec(" + op1 + ")[0]" ;
      case StringOperatorsEnum.REPLACE:
        if (Operands.Count != 3) throw new System.Data.InvalidExpressionException(Operands.Count + "operands for 'REPLACE' StringExpressionType.");
        // The find text is compiled as a global RegExp, so every match is replaced, not just the
        // first.
        return "(" + op1 + ").replace(new RegExp(" + op2 + ",'g')," + op3 + ")";
      case StringOperatorsEnum.SUBSTRING:
        switch (Operands.Count)
        {
          case 2: return "(" + op1 + ").substring(" + op2 + ")";
          // JavaScript substring takes an end index, so the end is start plus length. A start of 2
          // and length of 3 gives substring(2,(2)+(3)), the same characters as Substring(2, 3).
          case 3: return "(" + op1 + ").substring(" + op2 + ",(" + op2 + ")+(" + op3 + "))";
        }
        throw new System.Data.InvalidExpressionException(Operands.Count + "operands for 'SUBSTRING' StringExpressionType.");
      }
      // REMOVEHTML and INVALIDOP have no JavaScript form and end here.
      throw new System.Data.InvalidExpressionException("Unhandled operator: " + ExpressionOperator);
    }
  }
}
