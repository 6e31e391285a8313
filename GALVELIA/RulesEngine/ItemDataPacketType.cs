using System.Collections.Generic;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    /// <summary>
    /// The packet a data provider evaluates a selection expression with: one bound item whose
    /// named values are read through the item's serializer.
    /// </summary>
    public class ItemDataPacketType : IDataPacketType
    {
        string m_RootName;
        object m_Item;
        IRulesEngineOperationsType m_Operations;
        readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        public ISerializerType Serializer { get; set; }

        public void Bind(string rootName, object value)
        {
            m_RootName = rootName;
            m_Item = value;
        }

        /// <summary>
        /// The root name gives the item itself; "item.A.B" and a bare "A.B" both give the path A.B
        /// of the item, as its serializer resolves it.
        /// </summary>
        public object GetNamedValue(string name)
        {
            if (name == m_RootName) return m_Item;
            string path = name.StartsWith(m_RootName + ".") ? name.Substring(m_RootName.Length + 1) : name;
            return Serializer.GetValueForPath(m_Item, path);
        }

        public Dictionary<string, object> Parameters { get { return m_Parameters; } }

        public IRulesEngineOperationsType Operations
        {
            get { if (m_Operations == null) m_Operations = new RulesEngineOperationsType(this); return m_Operations; }
            set { m_Operations = value; }
        }

        public LoggerDelegate Logger { get; set; } = Globals.DefaultLogger;

        public IPacketStatsType PacketStats { get; set; }

        public GetValueDelegate GetValue { get; set; }

        public SetValueDelegate SetValue { get; set; }

        public void Reset()
        {
            m_RootName = null;
            m_Item = null;
            Parameters.Clear();
        }
    }
}
