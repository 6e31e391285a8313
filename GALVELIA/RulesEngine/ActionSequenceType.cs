using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using GALVELIA.Common;


namespace GALVELIA.RulesEngine
{

    /// <summary>
    /// A Sequence of actions
    /// </summary>
    public sealed class ActionSequenceType : BaseActionType
    {
        /// <summary>
        /// Created on first access of Actions, so the property never returns null.
        /// </summary>
        private List<BaseActionType> m_ActionsCollection;

        /// <summary>
        /// The collection of ACtions in this Sequence
        /// </summary>
        public List<BaseActionType> Actions
        { get { if (m_ActionsCollection == null) m_ActionsCollection = new List<BaseActionType>(); return m_ActionsCollection; } }

        /// <summary>
        /// A data packet used to communicate to the outside world
        /// </summary>
        public IDataPacketType Data;
        
        /// <summary>
        /// The default constructor
        /// </summary>
        public ActionSequenceType() { }

        /// <summary>
        /// A constructor, initialized with a databinding
        /// </summary>
        /// <param name="dataPacket">The data-description</param>
        public ActionSequenceType(IDataPacketType dataPacket)
        {
            Data = dataPacket;
        }

        /// <summary>
        /// A constructor, initializedwith an initial collection, typically pre-existing
        /// </summary>
        /// <param name="actions">The collection of ActionTypes to add to this ActionSequence</param>
        public ActionSequenceType(IEnumerable<BaseActionType> actions)
        {
            Actions.AddRange(actions);
        }

        /// <summary>
        /// An Xml constructor
        /// </summary>
        /// <param name="node">An ActionSequence node</param>
        /// <param name="owner">Owner of this ActionSequenceType, if any</param>
        public ActionSequenceType(XElement node, BaseActionType owner)
        {
            ObjectOwner = owner;
            Initialize(node);
        }

        /// <summary>
        /// An Xml constructor
        /// </summary>
        /// <param name="node">An ActionSequence node</param>
        void Initialize(XElement node)
        {
            //
            // Check the validity of the node
            //
            if (node == null || node.Name != XName.Get("ActionSequence", RuleXmlNS))
                throw new ArgumentException("An ActionSequence can only be constructed from a ActionSequence Xml node");

            //
            // Resolve the origin string
            //
            XElement origin = node.Element(XName.Get("Origin", RuleXmlNS));
            // Only the exact text of FromCurrentType selects it. Any other Origin text, including
            // a misspelling, falls to FromPropertyType.
            if (origin != null)
                Origin = (origin.Value == ActionOriginType.FromCurrentType.ToString()) ? ActionOriginType.FromCurrentType : ActionOriginType.FromPropertyType;

            //
            // Resolve the usage 
            //
            XAttribute usage = node.Attribute("Usage");

            if (usage != null)
                Usage = ActionUsageEnumFromString(usage.Value);

            //
            // Resolve any descriptional text
            //
            XElement description = node.Element(XName.Get("Description", RuleXmlNS));
            if (description != null)
                Description = description.Value;

            //
            // Resolve any arguments
            //
            InitializeParameters(node);

            //
            // Load all Actions in the collection
            //
            foreach (XElement childElement in node.Elements())
            {
                // Every child except the known header elements is loaded as an action in document
                // order, and that order is the execution order.
                if (childElement.Name != XName.Get("Origin", RuleXmlNS) &&
                    childElement.Name != XName.Get("Usage", RuleXmlNS) &&
                    childElement.Name != XName.Get("Description", RuleXmlNS) &&
                    childElement.Name != XName.Get("FormalParameters", RuleXmlNS))
                    Actions.Add(Initialize(childElement, this));
            }
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        public void Execute()
        {
            //
            // Record our success!
            //
            if (Data != null && Data.PacketStats != null)
                Data.PacketStats.TestedObjectCount += 1;

            //
            // Execute the actions in turn
            //
            foreach (BaseActionType action in Actions)
                action.Execute(Data);
        }

        /// <summary>
        /// Execute the action on the supplied data
        /// </summary>
        /// <param name="data">The data to act on</param>
        public override void Execute(IDataPacketType data)
        {
            // The data is kept on the instance, so it is still set after this call returns and is
            // shared with later Check or Execute calls.
            Data = data;
            Execute();
        }

        /// <summary>
        /// Check the action against ourselves
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // Checks against an empty packet, so any action that depends on bound values sees
            // none.
            return Check(new RulesEngineDataPacket());
        }

        /// <summary>
        /// Check the action against the supplied data
        /// </summary>
        /// <param name="data">The data to check against</param>
        /// <returns></returns>
        public override bool Check(IDataPacketType data)
        {
            bool returnValue = true;
            Data = data;
            foreach (BaseActionType action in Actions)
                returnValue = returnValue && action.Check(Data);

            return returnValue;
        }

        /// <summary>
        /// Xml serialization
        /// </summary>
        /// <param name="xwrtr">The Xml writer</param>
        /// <param name="writeXmlNamespace">Whether we should write the XML Namespace</param>
        public override void XmlFor(XmlWriter xwrtr, bool writeXmlNamespace)
        {
            xwrtr.WriteStartElement("ActionSequence");
            if (writeXmlNamespace)
            {
                // Only the outermost element writes the namespace; children are written with false
                // so they inherit it.
                xwrtr.WriteAttributeString("xmlns", RuleXmlNS);
            }

            // Input is left unwritten, so reading back a sequence with no Usage attribute must
            // yield Input for a faithful round trip.
            if (Usage != null && Usage != ActionUsageEnum.Input)
            {
                xwrtr.WriteAttributeString("Usage", Usage.ToString());
            }

            if (Origin != null)
            {
                xwrtr.WriteElementString("Origin", Origin.ToString());
            }

            if (!string.IsNullOrEmpty(Description))
            {
                xwrtr.WriteElementString("Description", Description);
            }

            //
            // Write the formal paramters
            //
            XmlForFormalParameters(xwrtr);

            // Actions are written in collection order, which the XML constructor reads back as
            // execution order.
            foreach (BaseActionType action in Actions)
                action.XmlFor(xwrtr, false);

            xwrtr.WriteEndElement();
        }

        /// <summary>
        /// Determines whether any portions of this action contains the string
        /// </summary>
        /// <param name="qualifiedName"></param>
        public override void ResolveName(string qualifiedName)
        {
            foreach (BaseActionType action in Actions)
                action.ResolveName(qualifiedName);
        }

        /// <summary>
        /// Diagnostic helper 
        /// </summary>
        /// <param name="indent">Indenting spaces</param>
        /// <returns>A string representation for test</returns>
        public override string ToString(string indent)
        {
            string sReturn = ""; string sDelimiter = "";

            if (!string.IsNullOrEmpty(Description))
            {
                sReturn += (indent + "' " + Description);
                // The first action follows the description on a new indented line; later ones rely
                // on their own ToString to apply the indent.
                sDelimiter = System.Environment.NewLine + indent;
            }

            foreach (BaseActionType theAction in Actions)
            {
                sReturn += (sDelimiter + theAction.ToString(indent));
                sDelimiter = System.Environment.NewLine;
            }

            return sReturn;
        }

        /// <summary>
        /// Diagnostic helper 
        /// </summary>
        /// <returns>A string representation for test</returns>
        public override string ToString()
        {
            return ToString("");
        }


        /// <summary>
        /// Merges the input rule with the actions already in the collection
        /// </summary>
        /// <param name="rule">Rule to merge in</param>
        public void Merge(BaseActionType rule)
        {
            if (rule == null) return;
            if (rule is ActionType) Actions.Add(rule);
            else if (rule is ConditionalActionType) Actions.Add(rule);
            else if (rule is ActionSequenceType)
            {
                // A merged sequence is flattened into its actions. Its own description, origin and
                // parameters are dropped.
                foreach (BaseActionType action in ((ActionSequenceType)rule).Actions) Actions.Add(action);
            }
            else throw new ArgumentException(string.Format("Don't know how to merge rule like {0}", rule));
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <returns></returns>
        public override BaseActionType Copy()
        {
            // The copy goes through the XML form, so it has no owner, no bound Data, and only what
            // XmlFor writes.
            return new ActionSequenceType(XElement.Parse(XmlFor()), null);
        }
    }
}
