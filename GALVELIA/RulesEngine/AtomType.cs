using System;
using System.Collections.Generic;
using GALVELIA.Common;
using System.Xml;
using System.Xml.Linq;

namespace GALVELIA.RulesEngine
{
	/// <summary>
	/// Abstract class for any Rules element or data that could be the left side or right side of a relational statement - BooleanAtomType or ArithmeticatmType.
	/// </summary>
	public abstract class AtomType : CIValueType
	{
		/// <summary>
		/// This regular expression represents the valid naming convention for the unbound variable in an xpath expression - an xpath expression like './@Color'
		/// is being applied to the 'this' element.. thus the regular expression can substitute 'this' for the . and any other leading characters ('/' , '(' , or ' ' )
		/// </summary>
        public const string UNBOUNDVARIABLEPATTERN = "unbound variable|this|item|each";

        /// <summary>
        /// 
        /// </summary>
        public const string UNBOUNDVARIABLELITERAL = "item";

        /// <summary>
        /// 
        /// </summary>
        public const string UNBOUNDPROPERTYLITERAL = "this";

		/// <summary>
		/// 4.0
		/// </summary>
		/// <param name="op"></param>
		/// <param name="logger"></param>
		/// <returns></returns>
		public string XPathString(BooleanOperatorsEnum op, LoggerDelegate logger)
		{
			// Stays empty when the operator and atom type are rejected. In that case the error
			// goes only to the logger, and callers receive an empty string.
			string result = string.Empty;
			switch (op)
			{
				case BooleanOperatorsEnum.EQL:
				case BooleanOperatorsEnum.NEQ:
					if (this is BooleanAtomType)
					{
						// Any boolean text is normalized to the lowercase form 'true' or 'false'.
						// Text that is not a boolean makes Convert.ToBoolean throw.
						result = "'" + (Convert.ToBoolean(ToString()).ToString().ToLower()) + "'";
					}
					else if (this is DateTimeAtomType)
						result = "'" + XmlConvert.ToString(DateTime.Parse(ToString()), Globals.DateTimeSerializationMode) + "'";
					else if (this is StringAtomType)
						result = "'" + ToString().Trim('"').Replace("'", "''") + "'";
					else
						result = ToString();
					break;
				case BooleanOperatorsEnum.GTR:
				case BooleanOperatorsEnum.LSS:
				case BooleanOperatorsEnum.GEQ:
				case BooleanOperatorsEnum.LEQ:
					if (this is BooleanAtomType)
					{
						logger(MajorEnum.Error, MinorEnum.UnsupportedXpathExpression, "You cannot use operator {0} with value {1}",
							op, ToString());
					}
					else if (this is DateTimeAtomType || this is StringAtomType)
						result = "'" + ToString().Trim('"').Replace("'", "''") + "'";
					else
						result = ToString();
					break;
				case BooleanOperatorsEnum.STARTSWITH:
					if (!(this is StringAtomType || this is DateTimeAtomType))
					{
						logger(MajorEnum.Error, MinorEnum.UnsupportedXpathExpression, "You cannot use operator {0} with value {1}",
							op, ToString());
					}
					else
						result = "'" + EscapeSqlLikeLiteral(ToString().Trim('"')) + "%' ESCAPE '!' ";
					break;
				case BooleanOperatorsEnum.CONTAINS:
					if (!(this is StringAtomType || this is DateTimeAtomType))
					{
						logger(MajorEnum.Error, MinorEnum.UnsupportedXpathExpression, "You cannot use operator {0} with value {1}",
							op, ToString());
					}
					else
						result = "'%" + EscapeSqlLikeLiteral(ToString().Trim('"')) + "%' ESCAPE '!' ";
					break;
				default:
					logger(MajorEnum.Error, MinorEnum.UnsupportedXpathExpression, "Unsupported operator: {0}",
						op.ToString());
					break;
			}
			return result;
		}

		/// <summary>
		/// 4.0
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		static string EscapeSqlLikeLiteral(string s)
		{
			// The ! character is doubled first, so escapes added afterwards are not escaped again.
			// Quotes are doubled so that a value such as O'Neil stays inside the literal: O'Neil
			// becomes O''Neil, and 50%_off becomes 50!%!_off.
			return s.Replace("'", "''").Replace("!", "!!").Replace("[", "![").Replace("]", "!]").Replace("_", "!_").Replace("%", "!%").Replace("^", "!^");
		}

		/// <summary>
		/// The underlying value of this Atom - might not be the atom value - but the underlying value of this atom.  This will be overridden by literal atoms to 
		/// return the actual value.
		/// </summary>
		public virtual object AtomObjectValue
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// 
		/// </summary>
		public AtomSourceEnum AtomSource
		{
			get { return m_AtomSource; }
			set { m_AtomSource = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public string AtomName
		{
			get { return m_AtomName; }
			set { m_AtomName = value; }
		}
		/// <summary>
		/// 
		/// </summary>
		private AtomSourceEnum m_AtomSource;

		/// <summary>
		/// 
		/// </summary>
		private string m_AtomName;

		/// <summary>
		/// 
		/// </summary>
		protected bool m_IsCompiled;

		/// <summary>
		/// 
		/// </summary>
		protected string m_FunctionName;

		/// <summary>
		/// We need a unique function name for this atom - so when a rule has the same atoms twice it will use different function names
		/// </summary>
		private string m_AtomFunctionName;

		/// <summary>
		/// 
		/// </summary>
		protected string AtomFunctionName
		{
			get
			{
				// The name is created lazily, once per instance, so repeated calls return the same
				// function name. Two atoms with equal content still get distinct names.
				if (m_AtomFunctionName == null)
					m_AtomFunctionName = "f" + Guid.NewGuid().ToString("N");
				return m_AtomFunctionName;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public override bool IsLiteral
		{
			get { return AtomSource == AtomSourceEnum.literal; }
		}

		/// <summary>
		/// 
		/// </summary>
		public override bool IsNamedValue
		{
			get { return AtomSource == AtomSourceEnum.namedValue; }
		}

		/// <summary>
		/// 
		/// </summary>
		protected AtomType()
		{ }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="atomSource"></param>
		protected AtomType(AtomSourceEnum atomSource)
		{
			this.AtomSource = atomSource;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="atomSource"></param>
		/// <param name="atomName"></param>
		protected AtomType(AtomSourceEnum atomSource, string atomName)
		{
			this.AtomSource = atomSource;
			this.AtomName = atomName;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="element"></param>
		protected AtomType(XElement element)
		{
			XAttribute sourceAttribute = element.Attribute("AtomSource");
			if (sourceAttribute != null)
				this.AtomSource = CIValueType.AtomSourceEnumFromString(sourceAttribute.Value);
			XAttribute nameAttribute = element.Attribute("Name");
			if (nameAttribute != null)
				this.AtomName = nameAttribute.Value;
		}

		/// <summary>
		/// Assigns the atom to the referringElement as its value - this would only work on set atoms (atoms used in a set theory context)
		/// or atoms that refer to parameters or function value callbacks.  Should only be used in assignment clauses in Actions - Conditional 
		/// statements would use Set operators, perhaps Equals...
		/// </summary>
		/// <param name="value"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public CIValueType Assign(CIValueType value, IDataPacketType data)
		{

			if (AtomSource == AtomSourceEnum.literal)
			{
				throw new ArgumentException(string.Format("Cannot assign {0} to {1} because {1} is a literal value", value, this));
			}
			//3rd party data source... using a set atom to retrieve the value of a node...
			if (AtomSource == AtomSourceEnum.function)
			{
				// The message mentions GetValue, but the check is on the SetValue callback.
				if (data.SetValue == null)
					throw new ArgumentException("Rule references a get value function but none was supplied - you must provide a function for the Execute Data parameter's GetValue function");
				string fieldName = AtomName;
				// The value is evaluated before storing and passed on as a string. A null
				// evaluation result throws NullReferenceException.
				data.SetValue(fieldName, value.Evaluate(data).ToString(), data);
				return value;
			}
			//this refers to a property in the rules collection...
			if (AtomSource == AtomSourceEnum.parameter)
			{
				if (data.Parameters.ContainsKey(AtomName))
				{
					// Parameters store the evaluated value rather than the expression, so later
					// changes to the source do not affect it.
					data.Parameters[AtomName] = value.Evaluate(data);
				}
				else
				{
					data.Parameters.Add(AtomName, value.Evaluate(data));
				}
				return value;
			}
			if (AtomSource == AtomSourceEnum.namedValue)
			{
				throw new NotImplementedException();
			}
			throw new ArgumentException(string.Format("The rule is not properly formed, {0} has an unknown source type", this.ToString()));
		}

		/// <summary>
		/// Attempts to remove a value, if it is in the ParametersCollection..
		/// Mainly for cleanup.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool Remove(IDataPacketType data)
		{
			if (AtomSource == AtomSourceEnum.literal)
			{
				throw new ArgumentException(string.Format("Cannot remove {0} because {0} is a literal value", ToString()));
			}
			//3rd party data source... using a set atom to retrieve the value of a node...
			if (AtomSource == AtomSourceEnum.function)
			{
				throw new ArgumentException(string.Format("Cannot remove {0} because {0} is a function value", ToString()));
			}
			//this refers to a property in the rules collection...
			if (AtomSource == AtomSourceEnum.parameter)
			{
				// A parameter name that is not present returns false.
				if (data.Parameters.ContainsKey(AtomName))
				{
					return data.Parameters.Remove(AtomName);
				}
				return false;
			}
			else if (AtomSource == AtomSourceEnum.namedValue)
			{
				throw new NotImplementedException();
			}
			throw new ArgumentException(string.Format("The rule is not properly formed, {0} has an unknown source type", this.ToString()));
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override object Evaluate(IDataPacketType data)
		{
			if (AtomSource == AtomSourceEnum.literal)
			{
				// Literals are always returned as strings (or null), so arithmetic on them relies
				// on the Convert calls in the caller.
				return AtomObjectValue == null ? null : AtomObjectValue.ToString();
			}
			//xpath from a document
			if (AtomSource == AtomSourceEnum.namedValue)
			{
				return data.GetNamedValue(AtomName);
			}
			//this refers to a property in the rules collection...
			if (AtomSource == AtomSourceEnum.parameter)
			{
				//see if we have it in the rules collection
				if (data.Parameters.ContainsKey(AtomName))
					return data.Parameters[AtomName].ToString();
				//nope sorry
				else
					return "";
			}
			//3rd party data source... using a set atom to retrieve the value of a node...
			if (AtomSource == AtomSourceEnum.function)
			{
				if (data.GetValue == null)
					throw new ArgumentException("Rule references a get value function but none was supplied - you must provide a function for the Execute Data parameter's GetValue function");
				string fieldName = AtomName;
				return data.GetValue(fieldName, data);
			}
			throw new ApplicationException("Invalid rule unknown Atom type encountered");
		}

		/// <summary>
		/// 
		/// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		public override bool Check(IDataPacketType data)
		{
			bool result = true;
			LoggerDelegate logger = delegate(MajorEnum status, MinorEnum minorStatus,
				string message, object[] paras)
			{
				if (status == MajorEnum.Error)
					result = false;
				return data.Logger(status, minorStatus, message, paras);
			};

			if ((AtomSource == AtomSourceEnum.function || AtomSource == AtomSourceEnum.namedValue ||
				AtomSource == AtomSourceEnum.parameter) && String.IsNullOrEmpty(AtomName))
			{
				logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "Atoms of type {0} must have a name: {1}", AtomSource.ToString(), this.ToString());
			}
			else if (AtomSource == AtomSourceEnum.variable)
			{
				// Only a null name fails here; an empty name goes on to the XPath test.
				if (AtomName == null)
					logger(MajorEnum.Error, MinorEnum.ExpressionStructure, "Literal must have a name", this.ToString());
				else
				{
					//Test xpath
					try
					{
                        XmlDocument doc = new XmlDocument();
						// The empty document is used only to make SelectNodes compile the XPath.
						// Syntax errors surface as XPathException, and the result itself is
						// discarded.
						XmlNodeList nodes = doc.SelectNodes(AtomName);
					}
					catch (System.Xml.XPath.XPathException ex)
					{
						logger(MajorEnum.Error, MinorEnum.ExpressionStructure,
							"AtomName for a variable name must be a valid XPath expression in {1}: {0} ",
							ex.Message, this.ToString());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="xwrtr"></param>
		protected void XmlFor(XmlWriter xwrtr)
		{
			if (!String.IsNullOrEmpty(AtomName))
				xwrtr.WriteAttributeString("Name", AtomName);
			xwrtr.WriteAttributeString("AtomSource", AtomSource.ToString());
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="qualifiedName"></param>
		public override void ResolveName(string qualifiedName)
		{
			if (String.IsNullOrEmpty(AtomName))
				return;
			//regex for named value is weird, different.
			System.Text.RegularExpressions.Regex rx = null;
			// Named values match the unbound-variable words only at the start of the name, and
			// only the matched prefix is replaced. Other sources replace every whole-word occurrence
			// in the name; for example "this/@Color" with the qualified name "p" becomes
			// "p/@Color".
			if (AtomSource == AtomSourceEnum.namedValue)
				rx = new System.Text.RegularExpressions.Regex(@"^(" + AtomType.UNBOUNDVARIABLEPATTERN + @")\b");
			else
				rx = new System.Text.RegularExpressions.Regex(@"\b(" + AtomType.UNBOUNDVARIABLEPATTERN + @")\b");
			System.Text.RegularExpressions.Match match = rx.Match(AtomName);
			if (AtomSource == AtomSourceEnum.namedValue && match.Success)
			{
				// For named values, the prefix is replaced even when qualifiedName is empty or
				// null, which strips the leading word.
				AtomName = qualifiedName + AtomName.Substring(match.Length);
			}
			else if (!String.IsNullOrEmpty(AtomName) && match.Success && !String.IsNullOrEmpty(qualifiedName))
			{
				AtomName = rx.Replace(AtomName, qualifiedName);
			}
		}
	}
}
