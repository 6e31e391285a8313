using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// GALVELIA.RuleEngine.BaseActionType is the root class from which all Actions are drived. 
    /// </summary>
	public abstract class BaseActionType
	{
        /// <summary>
        /// RuleXmlNS set the Namespace that will be used for the Xml by new Action objects.
        /// </summary>
        public static string RuleXmlNS = GALVELIA.Common.Globals.cirNS;
        /// <summary>
        /// This is only ever reached through FormalParameters, which fills it on first use.
        /// </summary>
        Dictionary<string, string> m_FormalParameters;

        /// <summary>
        /// Execute the Action.  No return values are used for Action
        /// </summary>
		public abstract void Execute(IDataPacketType data);

        /// <summary>
        /// Check the status of the Action.  The return value is a simple boolean for some Action Types (Copy, Delete, SetAttribute) 
        /// for conditional Action Types, this indicates the evaluated value of the Condition
        /// </summary>
        /// <param name="data">IDataPacketType that is used for Check method.</param>
        /// <returns>boolean value of the evaluated Condition of ConditionalAction</returns>
		public abstract bool Check(IDataPacketType data);
        
        /// <summary>
        /// ResolveName is used to for the Action.Name value to the plan name.  
        /// </summary>
        /// <param name="qualifiedName">Name of the ConditionalAction</param>
        public abstract void ResolveName(string qualifiedName);
        
        /// <summary>
        /// XmlFor returns the Xml of the Action.  
        /// <para>This method is used when ToString(string) and XmlFor()</para> are called  
        /// </summary>
        /// <param name="xwrtr">Pop open an XmlWriter and send it in.</param>
        /// <param name="writeNamespaceAttribute">a boolean to indicate if the default namespace is to be</param>
        ///   written as an attripute or not.
		public abstract void XmlFor(XmlWriter xwrtr, bool writeNamespaceAttribute);
        
        /// <summary>
        /// Copy is used to copy the Action 
        /// </summary>
        /// <returns>clone of the Action</returns>
		public abstract BaseActionType Copy();
        
        /// <summary>
        /// ToString produces a string representation of the xml for that object.  
        /// </summary>
        /// <param name="indent">indented value for the string that is used for display purposes</param>
        public abstract string ToString(string indent);
        
        /// <summary>
        /// Intialize() is a static method that uses the element name to get the relevant derived type
        /// for the Action and returns it as a BaseActionType
        /// </summary>
        /// <param name="element"></param>
        /// <param name="owner"></param>
        /// <returns>a new object of the derived type based on the element name.</returns>
		public static BaseActionType Initialize(XElement element, BaseActionType owner)
        {
            // Names are matched against RuleXmlNS as it stands at call time. Changing that static
            // field changes which elements are recognised, and elements in any other namespace
            // fall through to the exception below.
            if (element.Name == XName.Get("Action", RuleXmlNS))
                return new ActionType(element, owner);
            if (element.Name == XName.Get("ConditionalAction", RuleXmlNS))
                return new ConditionalActionType(element, owner);
            if (element.Name == XName.Get("ActionSequence", RuleXmlNS))
                return new ActionSequenceType(element, owner);

            // The message formats the XElement itself, so it carries the element's full XML text.
            // A null element fails earlier, when Name is read.
            throw new ArgumentException(String.Format("{0} is not a recognized action type node", element));
        }

        /// <summary>
        /// ActionUsageEnumFromString is static method that takes in a string and returns the appropriate UsageEnum
        /// </summary>
        /// <param name="s"></param>
        /// <returns>the appropriate UsageEnum value </returns>
        public static ActionUsageEnum ActionUsageEnumFromString(String s)
        {
            // Matching is exact and case-sensitive. Null or any other spelling ends in the
            // ArgumentException below.
            if (s == "none")
                return ActionUsageEnum.none;
            if (s ==  "ItemValidation")
                return ActionUsageEnum.ItemValidation;
            if (s == "ItemSelection")
                return ActionUsageEnum.ItemSelection;
            if (s == "ItemMapping")
                return ActionUsageEnum.ItemMapping;
            if (s == "ItemCreation")
                return ActionUsageEnum.ItemCreation;
            if (s == "ItemConstruction")
                return ActionUsageEnum.ItemConstruction;

            throw new ArgumentException(String.Format("{0} is not a valid action usage", s));
        }

        #region PROPERTIES

        /// <summary>
        /// ObjectOwner this plan that the Action is being added to.  Used for ResolveLayoutNames
        /// </summary>
		protected BaseActionType ObjectOwner
        {
            get { return ownerVar; }
            set{ ownerVar = value; }
        }
        
        private BaseActionType ownerVar;

        /// <summary>
        /// Origin is the nullable enum value for the Origin element of the Action
        /// </summary>
        public ActionOriginType? Origin
        {
            get { return originVar; }
            set { originVar = value; }
        }

        private ActionOriginType? originVar;

        /// <summary>
        /// Usage is the nullable enum value for the Usage element of the Action
        /// </summary>
        public ActionUsageEnum? Usage
        {
            get { return usageVar; }
            set { usageVar = value; }
        }

        private ActionUsageEnum? usageVar;

        /// <summary>
        /// Description is a string containing the Description element of the Action
        /// </summary>
        public string Description
        {
            get { return descriptionVar; }
            set { descriptionVar = value; }
        }

        private string descriptionVar;

        /// <summary>
        /// FormalParameters is a collection of FormalParameter of the Action.  
        /// </summary>
        public Dictionary<string, string> FormalParameters
        {
            get 
            {
                // The dictionary is created on first read, so this getter never returns null. Even
                // the Count check when writing XML creates an empty one.
                if (m_FormalParameters == null)
                    m_FormalParameters = new Dictionary<string, string>();
                return m_FormalParameters; 
            }
        }
        #endregion

        /// <summary>
        /// XmlForFormalParameters is used by derived classes to create the Xml for FormalParameters
        /// </summary>
        protected void XmlForFormalParameters(XmlWriter xwrtr)
        {
            // No wrapper element is written when there are no parameters. InitializeParameters
            // treats a missing FormalParameters element as an empty set, so an empty set reads
            // back the same.
            if (FormalParameters.Count > 0)
            {
                xwrtr.WriteStartElement("FormalParameters");
                // Dictionary enumeration order is not guaranteed, so parameter order in the output
                // may differ from the order they were read.
                foreach (KeyValuePair<string, string> formal in FormalParameters)
                {
                    xwrtr.WriteStartElement("FormalParameter");
                    xwrtr.WriteAttributeString("Name", formal.Key);
                    // The value is written as escaped text content, matching the xep.Value read in
                    // InitializeParameters.
                    xwrtr.WriteValue(formal.Value);
                    xwrtr.WriteEndElement();
                }
                xwrtr.WriteEndElement();
            }
        }

        /// <summary>
        /// InitializeParameters is used by the derived type to intialize the Formal Parameters,  
        /// * thus FormalParameter has a Name attribute and the value is the content.
        /// </summary>
        /// <param name="element"></param>
        protected void InitializeParameters(XElement element)
        {
            XElement xe = element.Element(XName.Get("FormalParameters", BaseActionType.RuleXmlNS));
            if (xe != null)
            {
                foreach (XElement xep in xe.Elements())
                {
                    // A parameter without a Name attribute stops the whole load with an
                    // ArgumentException, so no partial set is kept silently.
                    if (xep.Attribute("Name") == null)
                        throw new ArgumentException("The formal paameter must have a Name attribute");
                    string key = xep.Attribute("Name").Value;
                    // Dictionary.Add throws ArgumentException when two parameters share a Name.
                    // Every child element is read whatever its own name, and an empty element
                    // gives an empty string value.
                    FormalParameters.Add(key, xep.Value);
                }
            }
        }

        /// <summary>
        /// XmlFor() is a convenience method that returns the result to XmlFor(XmlWriter, bool)
        /// </summary>
        /// <returns></returns>
        public string XmlFor()
        {
            //Create an XmlWriter and wrap in an XmlTextWriter;
            System.IO.StringWriter sw = new System.IO.StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(sw);

            // Passing true writes the namespace attribute, so the returned string stands on its
            // own as XML.
            XmlFor(xwrtr, true);
            return sw.ToString();
        }
    }
}
