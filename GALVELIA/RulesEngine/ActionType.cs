/*
 * Models one rule action: an operator plus an ordered list of operand values, which can be loaded
 * from rule XML, checked, executed against a data packet, written back to XML and rendered as
 * readable text. All operands live in one Parameters list, and Left, Right and Other are views of
 * positions 0, 1 and 2 of it. The XML constructor and XmlFor read and write the same attribute and
 * element layout, which lets Copy rebuild an action by serializing and re-parsing it. Check is
 * meant to run before Execute: Execute assumes operand shapes and counts that Check reports on.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
	#region Action
	public class ActionType :
	  BaseActionType
	{
		#region PrivateMembers
		/// <summary>
		/// Created on first read of Parameters, so code inside this class reaches it through that
		/// property rather than the field.
		/// </summary>
		private List<CIValueType> m_Parameters;
		/// <summary>
		/// Shared display tables, filled lazily by InitializeOperatorLabels the first time either
		/// public accessor finds them empty.
		/// </summary>
		private static readonly Dictionary<ActionOperatorEnum, string> m_ActionOperatorLabels = new Dictionary<ActionOperatorEnum, string>();
		private static readonly Dictionary<ActionOperatorEnum, string[]> m_ActionOperatorAtomLabels = new Dictionary<ActionOperatorEnum, string[]>();
		#endregion PrivateMembers

		#region Factory
		/// <summary>
		/// Matches case-insensitively, so "assign" and "Assign" both give ASSIGN. Any unmatched
		/// text, including null, ends in the ArgumentException.
		/// </summary>
		public static ActionOperatorEnum ActionOperatorTypeFromString(string value)
		{
			if (string.Compare(value, "ASSIGN", true) == 0)
				return ActionOperatorEnum.ASSIGN;
			else if (string.Compare(value, "CREATEITEM", true) == 0)
				return ActionOperatorEnum.CREATEITEM;
			else if (string.Compare(value, "REMOVEFIELD", true) == 0)
				return ActionOperatorEnum.REMOVEFIELD;
			else if (string.Compare(value, "RUN", true) == 0)
				return ActionOperatorEnum.RUN;
			else if (string.Compare(value, "ADDMESSAGE", true) == 0)
				return ActionOperatorEnum.ADDMESSAGE;
			else if (string.Compare(value, "ADDITEMMESSAGE", true) == 0)
				return ActionOperatorEnum.ADDITEMMESSAGE;
			else if (string.Compare(value, "ADDPROPERTYMESSAGE", true) == 0)
				return ActionOperatorEnum.ADDPROPERTYMESSAGE;
			else
				throw new ArgumentException(string.Format("{0} is not a valid {1} value", value, "ActionOperatorTypeEnum"));
		}
		#endregion Factory

		#region Operator
		private ActionOperatorEnum m_ActionOperator;
		public ActionOperatorEnum ActionOperator
		{
			get { return m_ActionOperator; }
			set { m_ActionOperator = value; }
		}
		#endregion Operator

		#region Left, Right and Other
		public List<CIValueType> Parameters
		{
			get
			{
				if (m_Parameters == null)
					m_Parameters = new List<CIValueType>();
				return m_Parameters;
			}
		}
		/// <summary>
		/// Reading gives null when the list is empty. Writing replaces position 0, or appends when
		/// the list is empty, so Left is always stored first.
		/// </summary>
		public CIValueType Left
		{
			get
			{
				if (Parameters.Count > 0)
					return Parameters[0];
				else
					return null;
			}
			set
			{
				if (Parameters.Count > 0)
					Parameters[0] = value;
				else
					Parameters.Add(value);
			}
		}

		/// <summary>
		/// Setting Right on an empty list first inserts an empty StringAtomType at position 0, so
		/// the value still lands at index 1. For example, new ActionType() followed by Right = x
		/// gives Parameters [StringAtom, x], and Left then reads the placeholder.
		/// </summary>
		public CIValueType Right
		{
			get
			{
				if (Parameters.Count > 1)
					return Parameters[1];
				else
					return null;
			}
			set
			{
				if (Parameters.Count == 0)
					Parameters.Add(new StringAtomType());
				if (Parameters.Count == 1)
					Parameters.Add(value);
				else
					Parameters[1] = value;
			}
		}

		/// <summary>
		/// Read-only view of the third operand. ADDMESSAGE uses it as severity and
		/// ADDPROPERTYMESSAGE as the property name.
		/// </summary>
		public CIValueType Other
		{
			get
			{
				if (Parameters.Count > 2)
					return Parameters[2];
				else
					return null;
			}
		}
		#endregion Left, Right and Other

		#region Construction
		public ActionType()
		{ }
		/// <summary>
		/// Left is assigned before Right, so the two operands take positions 0 and 1 without the
		/// placeholder Right inserts on an empty list.
		/// </summary>
		public ActionType(AtomType LeftValue, ActionOperatorEnum ActionOperatorValue, AtomType RightValue)
		{
			Left = LeftValue;
			ActionOperator = ActionOperatorValue;
			Right = RightValue;
		}
		public ActionType(CIValueType LeftValue, ActionOperatorEnum ActionOperatorValue)
		{
			Left = LeftValue;
			ActionOperator = ActionOperatorValue;
		}
		/// <summary>
		/// Keeps the given operands in their order, so for ADDMESSAGE the sequence must already
		/// follow the positional layout that Execute reads.
		/// </summary>
		public ActionType(ActionOperatorEnum ActionOperatorValue, IEnumerable<CIValueType> parameters)
		{
			ActionOperator = ActionOperatorValue;
			Parameters.AddRange(parameters);
		}

		/// <summary>
		/// Builds the action from an Action element; the result is serialized again by XmlFor. The
		/// owner is stored first. Origin, Usage, ActionOperator and Description are then read, and
		/// every other child element is turned into an operand in document order.
		/// </summary>
		public ActionType(XElement cNode, BaseActionType owner)
		{
			ObjectOwner = owner;

			XElement n = cNode.Element(XName.Get("Origin", RuleXmlNS));
			if (n != null)
				Origin = (n.Value == "FromCurrentType") ? ActionOriginType.FromCurrentType : ActionOriginType.FromPropertyType;
			// The attribute is read after the element, so when both are present the attribute
			// wins. Any value other than "FromCurrentType" maps to FromPropertyType.
			XAttribute na = cNode.Attribute(XName.Get("Origin"));
			if (na != null)
				Origin = (na.Value == "FromCurrentType") ? ActionOriginType.FromCurrentType : ActionOriginType.FromPropertyType;

			XAttribute tn = cNode.Attribute(XName.Get("Usage"));
			if (tn != null)
				Usage = ActionUsageEnumFromString(tn.Value);

			XAttribute ksn = cNode.Attribute("ActionOperator");
			if (ksn != null)
				ActionOperator = ActionOperatorTypeFromString(ksn.Value);

			XElement n1 = cNode.Element(XName.Get("Description", RuleXmlNS));
			if (n1 != null)
				Description = n1.Value;

			// Only FormalParameters and Description are skipped. Each remaining child goes to
			// CIValueType.Initialize and is appended, so document order decides which child
			// becomes Left, Right and Other.
			foreach (XElement n2 in cNode.Elements())
			{
				if(n2.Name == XName.Get("FormalParameters", RuleXmlNS))
					continue;
				if(n2.Name == XName.Get("Description", RuleXmlNS))
					continue;
				Parameters.Add(CIValueType.Initialize(n2));
			}
			// Runs after the operands are collected.
			InitializeParameters(cNode);
		}
		#endregion Construction

		#region Execution

		/// <summary>
		/// Dispatches on the operator. Operators without a case here reach the default branch and
		/// throw.
		/// </summary>
		public override void Execute(GALVELIA.Common.IDataPacketType data)
		{
			// The counter is indexed by the operator's integer value and is bumped before
			// dispatch. An operator that then throws is still counted.
			if (data.PacketStats != null)
				data.PacketStats.ActionOperatorsCount[(int) ActionOperator]++; 

			switch (ActionOperator)
			{
				// Left must be an AtomType here; Check rejects a literal or expression on the left
				// for ASSIGN.
				case ActionOperatorEnum.ASSIGN:
					((AtomType)Left).Assign(Right, data);
					break;
				case ActionOperatorEnum.REMOVEFIELD:
					// In removeField the left operand IS the path to remove - do not evaluate it
					//	there is no right operand
					((AtomType)Left).Remove(data);
					break;
				case ActionOperatorEnum.ADDMESSAGE:
					{
						// Positions are those of ADDMESSAGE and of the Polish form: 0 message ID,
						// 1 organization domain, 2 severity, 3 message; 3 to 6 are optional and
						// become an empty string when absent. Anything past index 6 is not read
						// here, and Check rejects more than seven.
						if (Parameters.Count < 3)
							throw new ArgumentException(string.Format("{0} requires at least three parameters", ToString()));

						string messageID = Convert.ToString(Parameters[0].Evaluate(data));
						string domain = Convert.ToString(Parameters[1].Evaluate(data));
						string severity = Convert.ToString(Parameters[2].Evaluate(data));
						string message = (Parameters.Count > 3) ? Convert.ToString(Parameters[3].Evaluate(data)) : string.Empty;
						string parameter1 = (Parameters.Count > 4) ? Convert.ToString(Parameters[4].Evaluate(data)) : string.Empty;
						string parameter2 = (Parameters.Count > 5) ? Convert.ToString(Parameters[5].Evaluate(data)) : string.Empty;
						string parameter3 = (Parameters.Count > 6) ? Convert.ToString(Parameters[6].Evaluate(data)) : string.Empty;

						data.Operations.ADDMESSAGE(messageID, domain, severity, message, parameter1, parameter2, parameter3);
						break;
					}
				case ActionOperatorEnum.ADDITEMMESSAGE:
					{
						// Requires exactly two operands; Left is passed first and Right second.
						if (Parameters.Count != 2)
							throw new ArgumentException(string.Format("{0} requires two parameters", ToString()));
						data.Operations.ADDITEMMESSAGE(
							Convert.ToString(Left.Evaluate(data)),
							Convert.ToString(Right.Evaluate(data)));
						break;
					}
				case ActionOperatorEnum.ADDPROPERTYMESSAGE:
					{
						// Requires exactly three operands, passed in positions 0, 1 and 2.
						if (Parameters.Count != 3)
							throw new ArgumentException(string.Format("{0} requires three parameters", ToString()));
						data.Operations.ADDPROPERTYMESSAGE(
							Convert.ToString(Left.Evaluate(data)),
							Convert.ToString(Right.Evaluate(data)),
							Convert.ToString(Parameters[2].Evaluate(data)));
						break;
					}
				// Operators without a case above end up here.
				default:
					throw new ApplicationException("unexpected value operator type encountered: working on " + ToString());
			}
		}
		#endregion Execution

		#region CheckExecution
		/// <summary>
		/// Logs every problem it finds and returns false if any was found. The general checks keep
		/// going after a failure so several problems can be reported. The operator-specific checks
		/// below return at the first missing operand.
		/// </summary>
		public override bool Check(GALVELIA.Common.IDataPacketType data)
		{
			bool bRet = true;
			if (Left == null)
			{
				data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The Left operand is missing", ToString());
				bRet = false;
			}
			else if ((Left is ExpressionType || ((AtomType)Left).AtomSource == AtomSourceEnum.literal) && ActionOperator != ActionOperatorEnum.RUN && ActionOperator != ActionOperatorEnum.ADDPROPERTYMESSAGE && ActionOperator != ActionOperatorEnum.ADDITEMMESSAGE && ActionOperator != ActionOperatorEnum.ADDMESSAGE)
			{
				data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The Left operand of a {0} cannot be a literal or an expression", new object[] { ActionOperator.ToString(), ToString() });
				bRet = false;
			}

			// Every operand is also checked on its own, and any failure marks the whole action
			// invalid.
			foreach (CIValueType p in Parameters)
				if (!p.Check(data)) bRet = false;

			switch (ActionOperator)
			{
				case ActionOperatorEnum.ASSIGN:
					break;
				case ActionOperatorEnum.REMOVEFIELD:
					if (Right != null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "Remove field does not allow a Right operand", ToString());
						bRet = false;
					}
					break;
				case ActionOperatorEnum.ADDMESSAGE:
					if (Left == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The message id parameter is missing", ToString());
						return false;
					}
					if (Right == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The organization domain parameter is missing", ToString());
						return false;
					}
					if (Other == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The severity parameter is missing - it should contain a severity value 'Error', 'Warning' or 'Informational'", ToString());
						return false;
					}
					// Execute reads at most seven positions, 0 to 6, so an eighth operand is
					// refused here.
					if (Parameters.Count > 7)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "There are too many parameters", ToString());
						return false;
					}
					break;
				case ActionOperatorEnum.ADDITEMMESSAGE:
					if (Left == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The severity parameter is missing - it should contain a severity value 'Error', 'Warning' or 'Informational'", ToString());
						return false;
					}
					if (Right == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The message parameter is missing - it should contain a message", ToString());
						return false;
					}
					break;
				case ActionOperatorEnum.ADDPROPERTYMESSAGE:
					if (Left == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The severity parameter is missing - it should contain a severity value 'Error', 'Warning' or 'Informational'", ToString());
						return false;
					}
					if (Right == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The message parameter is missing - it should contain a message", ToString());
						return false;
					}
					if (Other == null)
					{
						data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, "The property Name parameter is missing - it should contain a message", ToString());
						return false;
					}
					break;
				// The operators without a case here, for example CREATEITEM and RUN, are reported
				// as unrecognized.
				default:
					data.Logger(GALVELIA.Common.MajorEnum.Error, GALVELIA.Common.MinorEnum.InvalidData, ActionOperator + " is not a recognized operator", ToString());
					bRet = false;
					break;
			}
			return bRet;
		}
		#endregion CheckExecution

		#region XmlSerializer
		/// <summary>
		/// Writes the layout that the XML constructor reads: operator, Usage and Origin as
		/// attributes, then Description, formal parameters and the operands in list order. Keeping
		/// this order is what makes Copy reproduce the same operand positions.
		/// </summary>
		public override void XmlFor(XmlWriter xwrtr, bool writeXmlNamespace)
		{
			xwrtr.WriteStartElement("Action");
			if (writeXmlNamespace)
			{
				xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
			}
			xwrtr.WriteAttributeString("ActionOperator", ActionOperator.ToString());

			// Unknown is left out, so reading the XML back leaves Usage at whatever the base class
			// defaults to.
			if (Usage != null && Usage != ActionUsageEnum.Unknown)
			{
				xwrtr.WriteAttributeString("Usage", Usage.ToString());
			}

			if (Origin != null)
			{
				xwrtr.WriteAttributeString("Origin", Origin.ToString());
			}

			if (!string.IsNullOrEmpty(Description))
			{
				xwrtr.WriteElementString("Description", Description);
			}
			XmlForFormalParameters(xwrtr);

			foreach (CIValueType p in Parameters)
			{
				p.XmlFor(xwrtr, false);
			}
			xwrtr.WriteEndElement();
		}
		/// <summary>
		/// Passes the qualified name to every operand; the action itself holds no name to resolve.
		/// </summary>
		public override void ResolveName(string qualifiedName)
		{
			foreach (CIValueType p in Parameters)
				p.ResolveName(qualifiedName);
		}

		/// <summary>
		/// Has labels for only four operators, ASSIGN, REMOVEFIELD, CREATEITEM and RUN, so a lookup
		/// for the message operators finds no key. Each atom-label array names positions 0 to 2.
		/// </summary>
		static void InitializeOperatorLabels()
		{
			m_ActionOperatorLabels.Add(ActionOperatorEnum.ASSIGN, "gets");
			m_ActionOperatorLabels.Add(ActionOperatorEnum.REMOVEFIELD, "remove field");
			m_ActionOperatorLabels.Add(ActionOperatorEnum.CREATEITEM, "create item");
			m_ActionOperatorLabels.Add(ActionOperatorEnum.RUN, "run");

			m_ActionOperatorAtomLabels.Add(ActionOperatorEnum.ASSIGN, new string[] { "destination", "source value", "not used" });
			m_ActionOperatorAtomLabels.Add(ActionOperatorEnum.REMOVEFIELD, new string[] { "target", "not used", "not used" });
			m_ActionOperatorAtomLabels.Add(ActionOperatorEnum.CREATEITEM, new string[] { "item type", "not used", "not used" });
			m_ActionOperatorAtomLabels.Add(ActionOperatorEnum.RUN, new string[] { "sub name", "script", "not used" });
		}
		public static Dictionary<ActionOperatorEnum, string> ActionOperatorLabels
		{
			get
			{
				// Uses an empty table as the "not yet filled" signal. The tables are only filled
				// here, so the fill happens once per process.
				if (m_ActionOperatorLabels.Count == 0)
					InitializeOperatorLabels();
				return m_ActionOperatorLabels;
			}

		}

		public static Dictionary<ActionOperatorEnum, string[]> ActionOperatorAtomLabels
		{
			get
			{
				if (m_ActionOperatorAtomLabels.Count == 0)
					InitializeOperatorLabels();
				return m_ActionOperatorAtomLabels;
			}
		}
		#endregion XmlSerializer

		/// <summary>
		/// Deep copy by round-trip through XML. The copy has no owner, and it gets any state the
		/// XML constructor rebuilds, including the InitializeParameters step.
		/// </summary>
		public override BaseActionType Copy()
		{
			return new ActionType(XElement.Parse(XmlFor()), null);
		}

		/// <summary>
		/// Renders the action as a script-like line, preceded by a comment line when Description is
		/// set. Missing operand positions print as "InvalidParameter".
		/// </summary>
		public override string ToString(string indent)
		{
			string retstr = "";
			if (!string.IsNullOrEmpty(Description))
				retstr = retstr + indent + "' " + Description + Environment.NewLine;

			string leftstr = (Parameters.Count > 0) ? Parameters[0].ToString() : "InvalidParameter";
			string rightstr = (Parameters.Count > 1) ? Parameters[1].ToString() : "InvalidParameter";
			string otherstr = (Parameters.Count > 2) ? Parameters[2].ToString() : "InvalidParameter";
			switch (ActionOperator)
			{
				case ActionOperatorEnum.ASSIGN:
					return retstr + indent + leftstr + " = " + rightstr;
				case ActionOperatorEnum.CREATEITEM:
					return retstr + indent + "Call CreateItem(" + leftstr + ")";
				case ActionOperatorEnum.REMOVEFIELD:
					return retstr + indent + "Call RemoveField(" + leftstr + ")";
				// RUN prints its first operand as it is, with no indent and no call wrapper.
				case ActionOperatorEnum.RUN:
					return retstr + leftstr;
				case ActionOperatorEnum.ADDMESSAGE:
					{
						string msg = retstr + indent + "Call ADDMESSAGE(" + leftstr + ", " + rightstr + ", " + otherstr;
						// The optional parameters from position 3 on are appended after the first
						// three. For example, five operands render as "Call ADDMESSAGE(a, b, c, d,
						// e)".
						for (int n = 3; n < Parameters.Count; n++)
							msg = msg + ", " + Parameters[n];
						msg = msg + ")";
						return msg;
					}
				case ActionOperatorEnum.ADDITEMMESSAGE:
					return retstr + indent + "Call ADDITEMMESSAGE(" + leftstr + ", " + rightstr + ")";
				case ActionOperatorEnum.ADDPROPERTYMESSAGE:
					return retstr + indent + "Call ADDPROPERTYMESSAGE(" + leftstr + ", " + rightstr + ", " + otherstr + ")";
				default:
					return retstr + indent + "InvalidAction";
			}
		}

		public override string ToString()
		{
			return ToString("");
		}
	}
	#endregion Action

}
