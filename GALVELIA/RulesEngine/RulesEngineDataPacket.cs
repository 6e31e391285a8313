using System;
using System.Collections.Generic;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// Minimal packet holding a single bound root value, used to evaluate atoms without real data;
    /// Reset and Run do nothing.
    /// </summary>
    internal class RulesEngineDataPacket : IDataPacketType
    {
        object _value = null;
        string _rootName = null;
        RulesEngineOperationsType m_Operations = null;

        /// <summary>
        /// Binding replaces any earlier binding, and only one name is held at a time.
        /// </summary>
        public void Bind(string rootName, object value)
        {
            _rootName = rootName;
            _value = value;
        }

        #region IDataPacketType Members

        /// <summary>
        /// A delegate for error handling. The IDataPacketType object must provide it.
        /// </summary>
        public LoggerDelegate Logger { get; set; }

        /// <summary>
        /// What are we doing with a rule set - ValidationOnly, CheckAndRun, etc.
        /// </summary>
        public ActionUsageEnum PacketUsage { get; set; }

        public IRulesEngineOperationsType Operations
        {
            get
            {
                // Created on first read and passed this packet as its argument.
                if (m_Operations == null)
                    m_Operations = new RulesEngineOperationsType(this);
                return m_Operations;
            }
            set
            {
                // The cast throws if given another IRulesEngineOperationsType implementation.
                m_Operations = (RulesEngineOperationsType)value;
            }
        }

        /// <summary>
        /// Statistics about the operation of the packet - optional.
        /// </summary>
        public IPacketStatsType PacketStats { get; set; }

        /// <summary>
        /// Only an exact, case-sensitive match on the bound root name returns the value; every
        /// other name, including null when nothing is bound, gives null.
        /// </summary>
        public object GetNamedValue(string name)
        {
            if (_rootName == name)
                return _value;
            return null;
        }

        public Dictionary<string, object> Parameters
        {
            // Reading Parameters always throws, so atoms that need parameters cannot be evaluated
            // with this packet.
            get { throw new NotImplementedException(); }
        }

        public void Reset()
        {
        }

        public void Run(string name, string script)
        {
        }

        #endregion

        /// <summary>
        /// A function to retrieve the value object that a name represents.
        /// </summary>
        public GetValueDelegate GetValue { get; set; }

        /// <summary>
        /// A funnction to store a value in the object that a name represents.
        /// </summary>
        public SetValueDelegate SetValue { get; set; }
    }
}
