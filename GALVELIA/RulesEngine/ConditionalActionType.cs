/*
 * Models an if/then/else rule action, in which a boolean condition chooses which of two optional
 * action branches runs against a data packet. Instances are built either through the constructors
 * or from rule XML through Initialize, and XmlFor writes back the same element names, which Copy
 * relies on to clone by round-trip. Each branch is held as a single action, and the Actions and
 * ElseActions views turn that action into an ActionSequenceType on first read so that lists can be
 * appended to it. Execute runs the chosen branch through those views, Check validates the
 * condition and both branches, and ToString renders IF ... THEN ... ELSE ... END IF text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// Class ConditionalActionType
    /// </summary>
    /// 
    public class ConditionalActionType : BaseActionType
    {
        /// <summary>
        /// The then branch, or null when none was given; reading Actions replaces it with an
        /// ActionSequenceType.
        /// </summary>
        BaseActionType m_ThenAction = null;
        /// <summary>
        /// The else branch, or null when none was given; reading ElseActions replaces it with an
        /// ActionSequenceType.
        /// </summary>
        BaseActionType m_ElseAction = null;
        
        /// <summary>
        /// The value of the condition for the action to execute.
        /// </summary>
        public IBooleanValue Condition { get; set; }

        public BaseActionType ThenAction
        {
            get
            {
                return m_ThenAction;
            }
            set
            {
                m_ThenAction = value;
            }
        }

        /// <summary>
        /// Reading this property changes ThenAction: null becomes an empty sequence, and a lone
        /// action X becomes a sequence holding just X, so the returned list can be appended to and
        /// still belong to ThenAction. For example, with ThenAction = A, a call to Actions.Add(B)
        /// leaves ThenAction as the sequence [A, B].
        /// </summary>
        public List<BaseActionType> Actions
        {
            get
            {
                if (m_ThenAction == null)
                    m_ThenAction = new ActionSequenceType();

                if (!(m_ThenAction is ActionSequenceType))
                    m_ThenAction = new ActionSequenceType(new List<BaseActionType>() { m_ThenAction });

                return ((ActionSequenceType)m_ThenAction).Actions;
            }
        }

        public BaseActionType ElseAction
        {
            get
            {
                return m_ElseAction;
            }
            set
            {
                m_ElseAction = value;
            }
        }

        /// <summary>
        /// Wraps the else branch the same way Actions wraps the then branch, so appending to this
        /// list changes ElseAction.
        /// </summary>
        public List<BaseActionType> ElseActions
        {
            get
            {
                if (m_ElseAction == null)
                    m_ElseAction = new ActionSequenceType();

                if (!(m_ElseAction is ActionSequenceType))
                    m_ElseAction = new ActionSequenceType(new List<BaseActionType>() { m_ElseAction });

                return ((ActionSequenceType)m_ElseAction).Actions;
            }
        }

        /// <summary>
        /// ConditionalActionType constructor
        /// </summary>
        public ConditionalActionType() : base()
        {
        }

        public ConditionalActionType(IBooleanValue ConditionValue)
        {
            Condition = ConditionValue;
        }

        public ConditionalActionType(IBooleanValue condition, BaseActionType action)
        {
            Condition = condition;
            ThenAction = action;
        }

        public ConditionalActionType(IBooleanValue condition, BaseActionType action, BaseActionType elseAction)
        {
            Condition = condition;
            ThenAction = action;
            ElseAction = elseAction;
        }
        /// <summary>
        /// A single action is stored directly and several are wrapped in a sequence; an empty list
        /// leaves ThenAction null, which Check then reports as missing actions.
        /// </summary>
        public ConditionalActionType(IBooleanValue condition, List<BaseActionType> actions)
        {
            Condition = condition;
            if (actions.Count > 1)
                ThenAction = new ActionSequenceType(actions);
            if (actions.Count == 1)
                ThenAction = actions[0];
        }

        /// <summary>
        /// Each list is handled as in the two-argument form, so an empty else list leaves
        /// ElseAction null and the action has no else branch.
        /// </summary>
        public ConditionalActionType(IBooleanValue condition, List<BaseActionType> actions, List<BaseActionType> elseActions)
        {
            Condition = condition;

            if (actions.Count > 1)
                ThenAction = new ActionSequenceType(actions);
            if (actions.Count == 1)
                ThenAction = actions[0];

            if (elseActions.Count > 1)
                ElseAction = new ActionSequenceType(elseActions);
            if (elseActions.Count == 1)
                ElseAction = elseActions[0];
        }

        /// <summary>
        /// The owner is set before Initialize so that it is already in place while the child
        /// actions are parsed with this action as their owner.
        /// </summary>
        public ConditionalActionType(XElement caNode, BaseActionType owner)
        {
            ObjectOwner = owner;

            Initialize(caNode); 
        }

        public ConditionalActionType(XElement caNode)
        {
            Initialize(caNode);
        }
        
        /// <summary>
        /// Reads the optional children from the rule namespace, and any child that is absent leaves
        /// its property untouched. A ThenAction element and an Actions element can both appear; in
        /// that case the Actions loop wraps the parsed ThenAction into a sequence and appends after
        /// it, so both run. Formal parameters are read last.
        /// </summary>
        private void Initialize(XElement caNode)
        {
            // Origin
            XElement oNode = caNode.Element(XName.Get("Origin", RuleXmlNS));
            // Any Origin text other than FromCurrentType's name, including an unknown value, is
            // read as FromPropertyType.
            if (oNode != null)
                Origin = (oNode.Value == ActionOriginType.FromCurrentType.ToString()) ? ActionOriginType.FromCurrentType : ActionOriginType.FromPropertyType;

            // Usage
            XAttribute usageAttr = caNode.Attribute("Usage");
            if (usageAttr != null)
                Usage = ActionUsageEnumFromString(usageAttr.Value);

            // Description
            XElement dNode = caNode.Element(XName.Get("Description", RuleXmlNS));
            if (dNode != null)
                Description = dNode.Value;

            // Condition
            XElement cNode = caNode.Element(XName.Get("Condition", RuleXmlNS));
            if (cNode != null)
                Condition = (IBooleanValue)CIValueType.Initialize(cNode.FirstElement());

            // ThenAction
            XElement thenNode = caNode.Element(XName.Get("ThenAction", RuleXmlNS));
            if (thenNode != null)
                ThenAction = BaseActionType.Initialize(thenNode.FirstElement(), this);

            // ElseAction
            XElement elseNode = caNode.Element(XName.Get("ElseAction", RuleXmlNS));
            if (elseNode != null)
                ElseAction = BaseActionType.Initialize(elseNode.FirstElement(), this);

            // Actions
            XElement actionsNode = caNode.Element(XName.Get("Actions", RuleXmlNS));
            if (actionsNode != null)
            {
                foreach (XElement oneRuleElement in actionsNode.Elements())
                {
                    XElement cur = oneRuleElement;
                    // Each child element becomes one action appended through Actions, which
                    // creates or wraps ThenAction on the first append.
                    Actions.Add(BaseActionType.Initialize(cur, this));
                }
            }

            // ElseActions
            XElement elseActionsNode = caNode.Element(XName.Get("ElseActions", RuleXmlNS));
            if (elseActionsNode != null)
            {
                foreach (XElement oneRuleElement in elseActionsNode.Elements())
                {
                    XElement cur = oneRuleElement;
                    ElseActions.Add(BaseActionType.Initialize(cur, this));
                }
            }

            InitializeParameters(caNode);
        }

        /// <summary>
        /// Every call counts one tested object and, whichever branch is taken, one acted-on object.
        /// An absent branch reads as an empty sequence through Actions or ElseActions, so nothing
        /// runs, but the field is left holding that empty sequence.
        /// </summary>
        public override void Execute(IDataPacketType data)
        {
            if (data.PacketStats != null)
                data.PacketStats.TestedObjectCount++;

            if (Condition.Value(data))
            {
                if (data.PacketStats != null)
                    data.PacketStats.ActedOnObjectCount++;

                foreach (BaseActionType baseAction in Actions)
                    baseAction.Execute(data);
            }
            else
            {
                if (data.PacketStats != null)
                    data.PacketStats.ActedOnObjectCount++;

                foreach (BaseActionType baseAction in ElseActions)
                    baseAction.Execute(data);
            }
        }
        /// <summary>
        /// This method checks the ConditionalAction object to see that it is complete and properly formed.
        /// If it is not, an error message is output and a flag is set in the return value to indicate that
        /// the object is invalid.
        /// </summary>
        /// <returns>A pass parameter is set if the object is valid</returns>
        public override bool Check(IDataPacketType data)
        {
            bool pass = true;
            if (Condition == null)
            {
                data.Logger(MajorEnum.Warning, MinorEnum.MissingData,
                    "ConditonalAction is missing the condition", new object[] { ToString() });
                pass = false;
            }
            else
            {
                // A failed nested check, a missing condition or the lack of both branches makes
                // this return false.
                if (!Condition.Check(data)) pass = false;
            }

            // At least one branch is required. Each branch that exists is checked in turn, and any
            // failure sets pass to false while the checks and their logging continue for the rest.
            if (ThenAction == null && ElseAction == null)
            {
                data.Logger(MajorEnum.Warning, MinorEnum.MissingData,
                    "ConditonalAction has no actions", new object[] { ToString() });
                pass = false;
            }
            else
            {
                if (ThenAction != null && !ThenAction.Check(data))
                    pass = false;
                if (ElseAction != null && !ElseAction.Check(data))
                    pass = false;
            }

            return pass;
        }


        /// <summary>
        /// This method produces the XML that represents this ConditionalAction
        /// </summary>
        /// <param name="xwrtr">The XML writer to stream to.</param>
        public override void XmlFor(XmlWriter xwrtr, bool writeNamespaceAttribute)
        {
            // Only ThenAction and ElseAction are written; a list built through Actions already
            // lives inside ThenAction as a sequence, so it is written under ThenAction.
            xwrtr.WriteStartElement("ConditionalAction");
            if (writeNamespaceAttribute)
            {
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            }

            if (Usage != null && Usage != ActionUsageEnum.NotUsed)
                xwrtr.WriteAttributeString("Usage", Usage.ToString());

            if (Origin != null)
                xwrtr.WriteElementString("Origin", Origin.ToString());

            if (!string.IsNullOrEmpty(Description))
            {
                xwrtr.WriteElementString("Description", Description);
            }

            XmlForFormalParameters(xwrtr);

            if (Condition != null)
            {
                xwrtr.WriteStartElement("Condition");
                Condition.XmlFor(xwrtr, false);
                xwrtr.WriteEndElement();
            }
            if (ThenAction != null)
            {
                xwrtr.WriteStartElement("ThenAction");
                ThenAction.XmlFor(xwrtr, false);
                xwrtr.WriteEndElement();
            }
            if (ElseAction != null)
            {
                xwrtr.WriteStartElement("ElseAction");
                ElseAction.XmlFor(xwrtr, false);
                xwrtr.WriteEndElement();
            }

            xwrtr.WriteEndElement();
        }

        public override void ResolveName(string qualifiedName)
        {
            Condition.ResolveName(qualifiedName);
            if (ThenAction != null)
                ThenAction.ResolveName(qualifiedName);
            if (ElseAction != null)
                ElseAction.ResolveName(qualifiedName);
        }

        /// <summary>
        /// Clones by serializing through the parameterless XmlFor and parsing the result back, so
        /// only what XmlFor writes survives, and the copy has no owner.
        /// </summary>
        public override BaseActionType Copy()
        {
            return new ConditionalActionType(XElement.Parse(this.XmlFor()), null);
        }

        public override string ToString(string indent)
        {
            string ret = "";
            if (!string.IsNullOrEmpty(Description))
                ret += indent + "' " + Description + System.Environment.NewLine;
            ret += indent + "IF ";

            if (Condition == null)
                ret += "<missing condition> THEN" + System.Environment.NewLine;
            else
                ret += Condition + " THEN" + System.Environment.NewLine;

            if (ThenAction == null && ElseAction == null)
            {
                ret += indent + "    <missing action>" + System.Environment.NewLine;
            }
            else if (ThenAction != null)
            {
                // An empty sequence prints nothing, so a branch that was only read through Actions
                // adds no blank lines; likewise ELSE appears only for a non-empty else branch.
                if (!(ThenAction is ActionSequenceType) || ((ActionSequenceType)ThenAction).Actions.Count > 0)
                {
                    ret += ThenAction.ToString(indent + "    ") + System.Environment.NewLine;
                }
            }
            if (ElseAction != null)
            {
                if (!(ElseAction is ActionSequenceType) || ((ActionSequenceType)ElseAction).Actions.Count > 0)
                {
                    ret += indent + "ELSE" + System.Environment.NewLine;
                    ret += ElseAction.ToString(indent + "    ") + System.Environment.NewLine;
                }
            }

            return ret + indent + "END IF";
        }

        public override string ToString()
        {
            return ToString("");
        }

    }
}
