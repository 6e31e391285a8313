using System;
using System.IO;

using GALVELIA.RulesEngine;

using GALVELIA.Common;
using GALVELIA.Item;

namespace GALVELIA.Simple
{
    /// <summary>
    /// Marks that a class provides access to a MongoDB slice for GALVELIA Mongo Connection types to attach to.
    /// </summary>
    [AttributeUsage ( AttributeTargets.Class )]
    public class CIP4MongoDBSliceConnectionAttribute : CIP4SliceConnectionAttribute
    {
        private string _server;
        private int _portValue;
        private string _database;
        private int _timeout;
        
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public int Port
        {
            get
            {
                // A Port of zero, the unset value, reports 27017, the standard MongoDB port.
                // Assigning 0 restores that default.
                if ( _portValue == 0 )
                {
                    return 27017;
                }
                else
                {
                    return _portValue;
                }
            }
            set { _portValue = value; }
        }

        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Items reached through a MongoDB slice are serialized as JSON. The template connection
        /// below uses the in-memory serializer instead.
        /// </summary>
        public override SerializerKindEnum SerializerKind { get { return SerializerKindEnum.Json; } }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.MongoDBSlice; } }
    }

    /// <summary>
    /// Marks that a class provides or gets access to data with generic providers.
    /// </summary>
    [AttributeUsage ( AttributeTargets.Class )]
    public class CIP4TemplateConnectionAttribute : CIP4ConnectionAttribute
    {
        private string _connection;

        public string Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public override SerializerKindEnum SerializerKind { get { return SerializerKindEnum.InMemory; } }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Template; } }
    }

    #region CIP4ConnectionItemType
    /// <summary>
    /// Encapsulates the registry of connection types currently understood by the GALVELIA toolset.
    /// You create an instance of this class in order to maintain a record of a connection, 
    /// and that record is written to a file.
    /// 
    /// The connection can be via any provider supported by the GALVELIA toolset.
    /// </summary>
    [CIP4Item  ( Collection = "CIPlConnections", AddAllProperties = true )]
    public class CIP4ConnectionItemType
    {
        private static StrongWrapper<CIP4ConnectionItemType> _wrapper;
        public static StrongWrapper<CIP4ConnectionItemType> Wrapper
        {
            get
            {
                // Built once on first access and then cached for the life of the process.
                if ( _wrapper == null )
                {
                    // The GALVELIA folder under the user's application data is created before the
                    // wrapper is built. CreateDirectory does nothing if the folder already exists.
                    System.IO.Directory.CreateDirectory( System.IO.Path.Combine ( System.Environment.GetFolderPath ( System.Environment.SpecialFolder.ApplicationData ),"GALVELIA" ) );

                    // The registry of saved connections is itself stored as an XML file at
                    // Globals.ConnectionsFileLocation.
                    CIP4XmlFileConnectionAttribute xmlFile = new CIP4XmlFileConnectionAttribute() { XmlFileName = Globals.ConnectionsFileLocation };
                    _wrapper = new StrongWrapper<CIP4ConnectionItemType> ( xmlFile, Globals.DefaultLogger );
                }
                return _wrapper;
            }
        }

        private string _name;
        private CIP4ConnectionAttribute _connection;

        /// <summary>
        /// Name is the external ID, so it is what identifies one saved connection in the registry.
        /// </summary>
        [CIP4ExternalID]
        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        [CIP4Property ( SerializeTarget = true )]
        public CIP4ConnectionAttribute Connection {
            get { return _connection; }
            set { _connection = value; }
        }
    }
    #endregion
}
