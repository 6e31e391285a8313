/*
 * Registers, lists and deletes stored data-provider connection items from the command line. Main
 * opens an append-mode log on the desktop, parses options through CheckArgs into the shared
 * _options, optionally asks the user to confirm, then runs one action. For an add it picks a
 * provider type, asking for one if none was given, and calls the matching ConnectionFor method.
 * Those methods take each value from the command-line parameters or the console, prepare the
 * backend where needed (directories, a Cassandra keyspace and column family, a MongoDB check, a
 * MySQL database built with the client tools) and usually end by saving a CIP4ConnectionItemType
 * through Wrapper.SaveItems. All output goes through Logger and the Show methods, which use
 * _logFile as both log and lock and use _lastMessage to skip repeated log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Aquiles;
using Aquiles.Command;
using Aquiles.Model;
using Aquiles.Command.System;

using GALVELIA.Common;
using GALVELIA.Simple;

using System.IO;
using MongoDB.Driver;

using Plossum.CommandLine;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections;

using GALVELIA.Serializer;

namespace GALVELIA.Installer
{
    /// <summary>
    /// Every member is static. The shared fields below are set in Main or CheckArgs and then read
    /// by all the helpers, so the helpers assume Main has set them up first.
    /// </summary>
    class InstallerProgram
    {
        /// <summary>
        /// Used as the stem of the log file name and in the startup line. The log path is built
        /// from it both in Main and in the help output of CheckArgs, so the two stay in step only
        /// through this constant.
        /// </summary>
        public const string Appname = "GALVELIA.Installer";
        /// <summary>
        /// Cluster name passed to every AquilesHelper.RetrieveConnection call in the keyspace and
        /// column family helpers.
        /// </summary>
        private const string ClusterName = "CIP4Cluster";

        /// <summary>
        /// Filled by CheckArgs through the command-line parser. Logger, ShowWarning, GetName and
        /// the value getters all read it, so none of them may run before CheckArgs.
        /// </summary>
        static OptionsType _options;

        /// <summary>
        /// Opened in append mode in Main. It is also the object that every Monitor lock in Logger,
        /// ShowError and ShowWarning uses, so console colour changes and log lines from output
        /// handler threads do not interleave.
        /// </summary>
        static StreamWriter _logFile;
        /// <summary>
        /// Start of the run. Logger uses it to show elapsed time on progress lines.
        /// </summary>
        static DateTime _startTime;
        /// <summary>
        /// Trimmed text of the last line written to the log. WriteLog skips a message equal to it,
        /// so a message repeated back to back is logged once.
        /// </summary>
        static string _lastMessage;

        static void Main()
        {
            // Captured before anything else, so the elapsed time on progress lines also covers
            // argument parsing and prompts.
            _startTime = DateTime.Now;
            // The second constructor argument true appends to an existing file, so each run adds
            // to the same desktop log after its own starting marker.
            _logFile = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Appname + ".log"), true);
            // Library code that logs through Globals.DefaultLogger is routed to Logger here, so
            // its messages reach this console and log file.
            Globals.DefaultLogger = Logger;
            // AlwaysWriteLog can be called before CheckArgs because, unlike Logger and
            // ShowWarning, it does not read _options.
            AlwaysWriteLog(MajorEnum.Info, ">>>>>> Starting GALVELIA.Installer");

            // CheckArgs returns false on parse errors, on unrecognised arguments or when help was
            // requested. In each case the run ends here with a nonzero exit code.
            if (!CheckArgs())
            {
                Environment.ExitCode = 8000;
                return;
            }
            // The parsed options are recorded in the log for every run that gets past CheckArgs.
            AlwaysWriteLog(MajorEnum.Info, _options.ToString());

            // The reply is compared in lower case, so "Y", "yes" and "YES" all go on. Any other
            // reply ends the run with a nonzero exit code, including an empty line or end of
            // input, which ?? maps to empty.
            if (_options.Confirm)
            {
                ShowInformational(_options.ToString());
                ShowInformational("Enter Yes to run with these options, No to exit");
                string resp = Console.ReadLine() ?? string.Empty;
                if (resp.ToLower() != "y" && resp.ToLower() != "yes")
                {
                    Environment.ExitCode = 1000;
                    return;
                }

            }

            // Exactly one action runs. Only List, Delete and Add do any work.
            if (_options.Action == OptionsType.ActionEnum.None)
            {
                ShowWarning("Nothing to do");
            }
            else if (_options.Action == OptionsType.ActionEnum.List)
            {
                ListConnections();
            }
            else if (_options.Action == OptionsType.ActionEnum.Delete)
            {
                // The Name option doubles as the connection's external id. Looking it up first
                // means a missing connection gets a warning instead of a purge call.
                CIP4ConnectionItemType cii = GALVELIA.Simple.CIP4ConnectionItemType.Wrapper.GetViaExternalID(new ExternalIDType(_options.Name));

                if (cii != null)
                {
                    // PurgeItems takes an array of ids; here it holds just the one name.
                    GALVELIA.Simple.CIP4ConnectionItemType.Wrapper.PurgeItems(new ExternalIDType[] { new ExternalIDType(_options.Name) });
                }
                else
                {
                    ShowWarning(string.Format("Cannot delete connection {0} as it cannot be found", _options.Name));
                }

            }
            else if (_options.Action == OptionsType.ActionEnum.Add)
            {
                // When no provider type came from the command line, the user is asked for one. The
                // loop below accepts only an exact, case-sensitive match with an enum member name.
                if (_options.Target == ProviderTypesEnum.none)
                {
                    string providerList = string.Empty;
                    List<string> validList = new List<string>();
                    // GetFields on an enum also returns the instance field value__ that holds the
                    // underlying value. The IsLiteral test drops it and the name test drops the
                    // none member, so only real provider names are offered.
                    foreach (FieldInfo f in typeof(ProviderTypesEnum).GetFields())
                    {
                        if (!f.IsLiteral || f.Name == "none")
                            continue;
                        providerList += providerList.Seperator(",") + f.Name;
                        validList.Add(f.Name);
                    }
                    // Starting with a value that is not in the list forces at least one prompt.
                    string res = "bogus";

                    while (!validList.Contains(res))
                    {
                        Console.WriteLine(string.Format("Enter the type of provider connection you want to add - must be one of\n{0}", providerList));
                        res = Console.ReadLine();
                    }
                    // By this point res is one of the listed names, so the none fallback passed to
                    // GetEnum is not reached from this path.
                    _options.Target = (ProviderTypesEnum)SerializerBaseType.GetEnum(res, typeof(ProviderTypesEnum), ProviderTypesEnum.none);
                }
                // Each case builds and saves a connection item for its provider. A target with no
                // case here, which can only arrive through the command line, gets an error and
                // nothing is saved.
                switch (_options.Target)
                {
                    case ProviderTypesEnum.File:
                        ConnectionForFile();
                        break;
                    case ProviderTypesEnum.XmlFile:
                        ConnectionForXmlFile();
                        break;
                    case ProviderTypesEnum.Sql:
                        ConnectionForSql();
                        break;
                    case ProviderTypesEnum.MySql:
                        ConnectionForMySql();
                        break;
                    case ProviderTypesEnum.Dictionary:
                        ConnectionForDictionary();
                        break;
                    case ProviderTypesEnum.Mosso:
                        ConnectionForMosso();
                        break;
                    case ProviderTypesEnum.S3:
                        ConnectionForS3();
                        break;
                    case ProviderTypesEnum.Cassandra:
                        ConnectionForCassandra();
                        break;
                    case ProviderTypesEnum.MongoDB:
                        ConnectionForMongoDb();
                        break;
                    default:
                        ShowError(string.Format("{0} is not a supported connection type", _options.Target));
                        break;
                }
            }
        }

        /// <summary>
        /// Prints two things: the parameters each connection type accepts, found by reflection, and
        /// then the connections already saved.
        /// </summary>
        static void ListConnections()
        {
            Console.WriteLine("Available connection types and their parameters:");
            Console.WriteLine("================================================");

            Type cType = typeof(CIP4ConnectionAttribute);
            // List the available types

            foreach (Type ctype in cType.Assembly.GetTypes())
            {
                // Only types whose direct base type is CIP4ConnectionAttribute are listed. A class
                // deriving from one of those subclasses is skipped.
                if (ctype.BaseType != cType)
                    continue;
                Console.WriteLine(TruncateConnectionClassName(ctype.Name) + ":");

                // Writable public properties are shown as the parameters the user can set for that
                // type, and read-only ones are skipped. For the File type this prints "File:"
                // followed by a tab-indented "BaseDirectoryPath:String".
                foreach (PropertyInfo pi in ctype.GetProperties())
                {
                    if (!pi.CanWrite)
                        continue;
                    Console.WriteLine(string.Format("\t{0}:{1}", pi.Name, pi.PropertyType.Name));
                }
            }

            // The table header is printed just before the first saved item. With nothing saved,
            // the user sees only the hint further down.
            bool connectionFound = false;
            foreach (CIP4ConnectionItemType ci in CIP4ConnectionItemType.Wrapper.GetItems(null))
            {
                if (!connectionFound)
                    Console.WriteLine("Installed Connections\n=====================\nConnection Type\tConnection Id\tConnection String");
                connectionFound = true;
                // An item with a null Connection is reported as an error and listing goes on with
                // the rest. For valid items, ToString(_options.ShowSensitiveData) decides whether
                // sensitive parameters appear in the connection string column.
                if (ci.Connection == null)
                    ShowError(string.Format("ConnectionItem is invalid: {0}", ci));
                else
                    Console.WriteLine(string.Format("{0}\t{1}\t{2}", ci.Connection.ProviderKind, ci.Name, ci.Connection.ToString(_options.ShowSensitiveData)));
            }
            if (!connectionFound)
            {
                Console.WriteLine("There are no installed connections - use /action add to add one");
            }
        }

        /// <summary>
        /// Builds a file-based connection from a base directory. The directory must exist, or be
        /// created here, before the item is saved.
        /// </summary>
        static void ConnectionForFile()
        {
            string baseDirectoryPath = GetValue("BaseDirectoryPath", "A directory will be created in this directory for each of the collections handled by the DataProvider");

            // Without Confirm the directory is created without asking. With Confirm only a reply
            // of "yes", in any case, creates it, and any other reply returns before anything is
            // saved. Unlike the top-level confirmation, "y" is not enough here.
            if (!Directory.Exists(baseDirectoryPath))
            {
                if (_options.Confirm)
                {
                    ShowWarning(string.Format("the given BaseDirectoryPath does not exist - do you want to create it? Enter 'yes' to create {0}", baseDirectoryPath));
                    string resp = Console.ReadLine() ?? string.Empty;
                    if (resp.ToLower() != "yes")
                        return;
                }
                else
                {
                    ShowWarning(string.Format("the given BaseDirectoryPath does not exist or is not a directory. Will now attempt to create it: {0}", baseDirectoryPath));
                }
                // CreateDirectory also makes any missing parent directories, so a new folder
                // inside another new folder is created in one call. An exception here is not
                // caught and ends the program.
                Directory.CreateDirectory(baseDirectoryPath);
            }

            // Only BaseDirectoryPath is set on the attribute; its other properties keep their
            // defaults.
            CIP4FileConnectionAttribute cfc = new CIP4FileConnectionAttribute();
            cfc.BaseDirectoryPath = baseDirectoryPath;

            // GetName returns the /Name option when one is given. Otherwise it returns a default
            // such as "File:C:\data", which includes the path, so different directories get
            // different names.
            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("File:" + baseDirectoryPath), Connection = cfc } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));

        }

        /// <summary>
        /// Works like ConnectionForFile but for a single file. Only the file's directory is
        /// checked, so the file itself need not exist.
        /// </summary>
        static void ConnectionForXmlFile()
        {
            string fileName = GetValue("XmlFileName", "There will be an xml element in this file for each of the collections handled by the DataProvider");

            // Path.GetFileName returns empty for a path ending in a directory separator, so
            // "C:\data\" is rejected while "C:\data\items.xml" passes.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(Path.GetFileName(fileName)))
            {
                ShowError(string.Format("The given file name does not seem to be a file: {0}", fileName));
                return;
            }

            // Applies the same confirm-or-create rule as ConnectionForFile to the directory part
            // of the file name, which is "C:\data" for "C:\data\items.xml".
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                if (_options.Confirm)
                {
                    ShowWarning(string.Format("the given directory (i.e. the directory for the file name you supplied) does not exist - do you want to create it? Enter 'yes' to create {0}",Path.GetDirectoryName(fileName)));
                    string resp = Console.ReadLine() ?? string.Empty;
                    if (resp.ToLower() != "yes")
                        return;
                }
                else
                {
                ShowWarning(string.Format("the directory for the given XmlFileName does not exist. Will now attempt to create it: {0}", Path.GetDirectoryName(fileName)));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            CIP4XmlFileConnectionAttribute cfc = new CIP4XmlFileConnectionAttribute();
            cfc.XmlFileName = fileName;

            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("XmlFile:" + fileName), Connection = cfc } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));
        }

        /// <summary>
        /// Follows the same flow as ConnectionForFile, but builds a dictionary connection with a
        /// default name prefixed "Dictionary:".
        /// </summary>
        static void ConnectionForDictionary()
        {
            string baseDirectoryPath = GetValue("BaseDirectoryPath", "A dictionary will be serialized to a file in this directory for each of the collections handled by the DataProvider");

            if (!Directory.Exists(baseDirectoryPath))
            {
                if (_options.Confirm)
                {
                    ShowWarning(string.Format("the given BaseDirectoryPath does not exist - do you want to create it? Enter 'yes' to create {0}", baseDirectoryPath));
                    string resp = Console.ReadLine() ?? string.Empty;
                    if (resp.ToLower() != "yes")
                        return;
                }
                else
                {
                ShowWarning(string.Format("the given BaseDirectoryPath does not exist or is not a directory. Will now attempt to create it: {0}", baseDirectoryPath));
                }
                Directory.CreateDirectory(baseDirectoryPath);
            }

            CIP4DictionaryConnectionAttribute dictC = new CIP4DictionaryConnectionAttribute();
            dictC.BaseDirectoryPath = baseDirectoryPath;

            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("Dictionary:" + baseDirectoryPath), Connection = dictC } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));

        }

        /// <summary>
        /// The access key is echoed as typed, while the secret key is read through GetSecretValue
        /// so it is masked at the prompt. Either can come from the command line instead.
        /// </summary>
        static void ConnectionForS3()
        {
            string accessKey = GetValue("AccessKey", "This is the public access key provided by Amazon - you must have an S3 account in order to get one");
            string secretKey = GetSecretValue("SecretKey");

            CIP4S3ConnectionAttribute cfc = new CIP4S3ConnectionAttribute();
            cfc.AccessKey = accessKey;
            cfc.SecretKey = secretKey;

            // The default name uses only the access key, so two connections with the same key get
            // the same default name unless /Name is given.
            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("S3:" + accessKey), Connection = cfc } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));

        }

        /// <summary>
        /// Same pattern as ConnectionForS3: a plain user name and a masked access key, with the
        /// user name in the default item name.
        /// </summary>
        static void ConnectionForMosso()
        {

            string userName = GetValue("UserName", "This is the public username providfed by Mosso");
            string accessKey = GetSecretValue("AccessKey");

            CIP4MossoConnectionAttribute cfc = new CIP4MossoConnectionAttribute();
            cfc.UserName = userName;
            cfc.AccessKey = accessKey;
            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("Mosso:" + userName), Connection = cfc } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));


        }

        /// <summary>
        /// Checks for a local Cassandra install, then asks for a keyspace and column family,
        /// creates them through Aquiles and saves the connection.
        /// </summary>
        static void ConnectionForCassandra()
        {
            string cassandraHome = Environment.GetEnvironmentVariable("CASSANDRA_HOME");
            // Cassandra counts as installed only when CASSANDRA_HOME is set, names an existing
            // directory and holds bin/cassandra with no extension.
            if (string.IsNullOrEmpty(cassandraHome) || !Directory.Exists(cassandraHome) || !File.Exists(Path.Combine(cassandraHome, "bin", "cassandra")))
            {
                // With Confirm, a reply of "yes" goes on to the keyspace prompts and any other
                // reply returns. Without Confirm, the user is shown install instructions and the
                // method returns, so nothing is saved.
                if (_options.Confirm)
                {
                    ShowInformational("Cassandra does not seem to be installed (there is no CASSANDRA_HOME environment variable) do you want to install it? - enter 'yes' to install");
                    string resp = Console.ReadLine() ?? string.Empty;
                    if (resp.ToLower() != "yes")
                        return;
                }
                else
                {
                    ShowError("Cassandra does not seem to be installed - attempting install now");
                    ShowWarning("Cassandra can be installed from the cassandra apache download site\n http://cassandra.apache.org/download/ you must install 7.0 or later\nInstall Java 6\n Download Cassandra extract to a directory (avoid spaces in the directory path)\nset JAVA_HOME To the directory where you installed java (i.e. the directory that contains the bin directory) \nset CASSANDRA_HOME to the directory you extracted cassandra to - again the directory that cntains the bin directory\nAt a command prompt run %CASSANDRA_HOME%\\bin\\cassandra.bat");
                    return;
                }

            }
            // AddColumnFamily needs both values and reports an error when either is empty.
            string keySpace = GetValue("KeySpace", "This is the KeySpace in which the columnFamily will be allocated - keysapce is roughly equivalent to a database");
            string columnFamily = GetValue("ColumnFamily", "This is the columnfamily that will be used to store the CIPl items - all items for this DataProvider will go in the same ColumnFamily");

            // CreateColumnFamilyInKeySpace returns true once AddColumnFamily returns. So this
            // branch saves the connection after AddColumnFamily has shown its own success, warning
            // or error message.
            if (CreateColumnFamilyInKeySpace(keySpace, columnFamily))
            {

                CIP4CassandraConnectionAttribute cfc = new CIP4CassandraConnectionAttribute();
                cfc.Keyspace = keySpace;
                cfc.ColumnFamily = columnFamily;

                CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("Cassandra:" + columnFamily), Connection = cfc } });
            }
            else
            {
                ShowError(string.Format("Unable to create columnfamily {0} in keyspace {1}", columnFamily, keySpace));
            }
        }

        /// <summary>
        /// Server and port have defaults and are never prompted for; the database name is prompted
        /// for unless it was given. The server is then contacted, and the connection is saved only
        /// if the database is found there.
        /// </summary>
        static void ConnectionForMongoDb()
        {
            string server = GetValueOrDefault("Server", "localhost");
            int port = -1;
            // TryParse sets port to 0 when it fails, and that is what makes the loop below run. A
            // value that parses is used as is, even 0 or a negative number.
            if (!Int32.TryParse(GetValueOrDefault("Port", "27017"), out port))
            {
                // The bad Port value is dropped, so GetValue asks on the console. The loop repeats
                // while port is 0. An entry of 0 is mapped to 27017, which ends it; input that
                // does not parse leaves port at 0 and the prompt repeats.
                _options.ParameterValues.Remove("Port");
                while (port == 0)
                {
                    Console.WriteLine("You must provide an integer - if you provide 0, it will use the default value which is 27017");
                    if (Int32.TryParse(
                        GetValue("Port", "The port that will be used to get to Mongo - enter zero to get the default which is 27017"), out port) && port == 0)
                        port = 27017;
                }
            }
            // The database name has no default, so it is prompted for when it is absent from the
            // parameters.
            string database = GetValue("Database", "This is the MongoDatabase where the collections will live");

            CIP4MongoDBConnectionAttribute cfc = new CIP4MongoDBConnectionAttribute();
            cfc.Database = database;
            cfc.Port = port;
            cfc.Server = server;

            try
            {
                // buid the connection string
                MongoServer mongoServer = MongoServer.Create(string.Format("mongodb://{0}:{1}", cfc.Server, cfc.Port));
                // A reachable server that lacks this database also counts as a failure and gets
                // the same "unable to connect" message, so the database must already exist.
                if (!mongoServer.DatabaseExists(cfc.Database))
                {
                    ShowError(string.Format("Unable to connect to mongo at {0}:{1} - if it's not installed try installing from http://www.mongodb.org/downloads", server, port));
                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError(string.Format("Exception - Unable to connect to MongoDB at {0}:{1}: {2} ", server, port, ex));
                return;
            }

            // The default name joins server and database, giving "MongoDB:localhost.items" for a
            // database named items on the default server.
            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("MongoDB:" + server + "." + database), Connection = cfc } });
            ShowInformational(string.Format("Created connection for {0}", _options.Target));

        }


        /// <summary>
        /// Hands the database, host and data file location, together with Logger, to
        /// SetUpSqlDataProviderType. The connection is saved only when that object reports an
        /// ErrorCount of zero, and this method shows no message either way. Location is used for
        /// the setup but is not stored on the connection.
        /// </summary>
        static void ConnectionForSql()
        {
            string database = GetValue("Database", "This is the sql database name - a new database with this name will be created");
            string host = GetValue("Host", "This is the host where the database is to be found");
            string location = GetValue("Location", "This is the physical location for the database files, usually something like C:\\Program Files\\Microsoft SQL Server\\MSSQL.1\\MSSQL\\Data");

            SetUpSqlDataProviderType supdpt = new SetUpSqlDataProviderType(database, host, location, false, Logger);
            if (supdpt.ErrorCount == 0)
            {
                CIP4SqlConnectionAttribute cfc = new CIP4SqlConnectionAttribute();
                cfc.Database = database;
                cfc.Host = host;
                CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("Sql:" + database + " on " + host), Connection = cfc } });
            }
        }
        /// <summary>
        /// Gathers logon details and finds the mysql client. It probes the database with a query
        /// and creates the database and schema when the probe output shows either of two error
        /// codes, then saves the connection.
        /// </summary>
        static void ConnectionForMySql()
        {
            string database = GetValue("Database", "This is the sql database name - a new database with this name will be created");
            string host = GetValue("Host", "This is the host where the database is to be found");
            string userId = GetValue("UserId", "This is the userId that will be used in logging on to the database - root might work");
            string password = GetSecretValue("Password");
            // The client is found by a file search, not through PATH. An empty result ends the
            // method before any tool is run.
            string mySqlExe = FindMySql();
            if (string.IsNullOrEmpty(mySqlExe))
            {
                ShowError("You must first install mysql - see http://dev.mysql.com/downloads/mysql/");
                return;
            }
            // These three values are formatted straight into command-line arguments, so each must
            // pass IsSafeArgument. The password is not checked because it never goes on a command
            // line.
            if (!IsSafeArgument(userId) || !IsSafeArgument(database) || !IsSafeArgument(host))
            {
                ShowError("UserId, Database and Host may only contain letters, digits and the characters . _ - : @");
                return;
            }
            // the password is passed to the mysql tools through the environment rather than the command line
            Environment.SetEnvironmentVariable("MYSQL_PWD", password);
            // The same executable runs both the probe and, later, the schema script.
            string exePath = mySqlExe;
            // The probe selects one row from the item table. RunCommandGetValue collects standard
            // error lines together with standard output, so the client's error text is what the
            // check below scans.
            string runArgsTemplate = "-u {0} --database={1} --host={2} --execute=\"select * from item limit 1\" --verbose";
            string runArgs = string.Format(runArgsTemplate, userId, database, host);
            // cmdMessage is the argument string itself here, so the full arguments appear in the
            // log.
            List<string> outputValues = RunCommandGetValue(exePath, runArgs, runArgs, Logger);

            //  create the database if it's not already there
            if (outputValues.Any(t => t.Contains("ERROR 1146") || t.Contains("ERROR 1049")))
            {
                // The schema script is an embedded resource. Every occurrence of cip4data in it is
                // replaced with the chosen name, so for a database named shop the script refers to
                // shop throughout.
                StreamReader sr = new StreamReader(typeof(InstallerProgram).Assembly.GetManifestResourceStream("GALVELIA.Installer.GALVELIA.MySql.Schema.txt"));
                string cmdArgs = sr.ReadToEnd().Replace("cip4data", database);
                sr.Close();
                // must run mysqladmin
                string adminPath = Path.Combine(Path.GetDirectoryName(mySqlExe), "mysqladmin.exe");
                // mysqladmin.exe is looked for in the folder that holds mysql.exe. Its create
                // command makes the empty database, which has to exist before the schema script
                // runs against it.
                string adminArgs = string.Format("-u {0} --host={1} --verbose  create {2}", userId, host, database);
                RunCmd(adminPath, adminArgs, adminArgs, Logger);


                //  then the import command
                string addSchemaArgsTemplate = "-u {0} --database={1} --host={2} --verbose  --execute=\"{3}\"";
                // The whole script is passed as a single --execute argument wrapped in double
                // quotes.
                string addSchemaArgs = string.Format(addSchemaArgsTemplate, userId, database, host, cmdArgs);
                RunCmd(mySqlExe, addSchemaArgs, addSchemaArgs, Logger);

            }
            // The password variable is cleared once all the tool runs are done, so child processes
            // started later by this program do not inherit it.
            Environment.SetEnvironmentVariable("MYSQL_PWD", null);
            // The connection is saved whatever the tool runs reported, because RunCmd only logs
            // failures and returns nothing.
            CIP4MySqlConnectionAttribute cfc = new CIP4MySqlConnectionAttribute();
            cfc.Database = database;
            cfc.Host = host;
            cfc.UserId = userId;
            cfc.Password = password;
            CIP4ConnectionItemType.Wrapper.SaveItems(new List<GALVELIA.Simple.CIP4ConnectionItemType>() { new CIP4ConnectionItemType() { Name = GetName("MySql:" + database + " on " + host), Connection = cfc } });

        }

        /// <summary>
        /// \w matches letters, digits and underscore, so "db_1", "localhost" and "root@host" pass,
        /// while "my db", "a;b" and a null or empty value fail. The ^ and $ anchors require the
        /// whole string to match, not just part of it.
        /// </summary>
        static bool IsSafeArgument(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[\w.\-:@]+$");
        }

        /// <summary>
        /// A /Name option, when set, overrides every default name, so any add run with /Name saves
        /// under exactly that name.
        /// </summary>
        static string GetName(string defaultName)
        {
            if (!string.IsNullOrEmpty(_options.Name)) return _options.Name;
            return defaultName;
        }

        /// <summary>
        /// Turns "CIP4FileConnectionAttribute" into "File". A name lacking either affix keeps that
        /// part unchanged.
        /// </summary>
        static string TruncateConnectionClassName(string name)
        {
            string s = name;

            if (name.StartsWith("CIP4"))
                s = s.Substring(4);
            if (s.EndsWith("ConnectionAttribute"))
                s = s.Substring(0, s.Length - "ConnectionAttribute".Length);
            return s;
        }

        /// <summary>
        /// Looks only in folders named MySql directly under Globals.ProgramFilesDirectory. It then
        /// searches every level below each one for mysql.exe and returns the first hit in
        /// enumeration order, or an empty string when there is none.
        /// </summary>
        static string FindMySql()
        {
            foreach (string dir in Directory.GetDirectories(Globals.ProgramFilesDirectory, "MySql", SearchOption.TopDirectoryOnly))
            {
                foreach (string subdir in Directory.GetFiles(dir, "mysql.exe", SearchOption.AllDirectories))
                {
                    return subdir;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Parameters are looked up by the lower-cased name, and only the first value of a repeated
        /// parameter is used. "Port" reads the "port" entry; with no entry, the default is returned
        /// without a prompt.
        /// </summary>
        static string GetValueOrDefault(string valueName, string defaultValue)
        {
            string value;
            if (!_options.ParameterValues.ContainsKey(valueName.ToLower()))
            {
                value = defaultValue;
            }
            else
            {
                value = _options.ParameterValues[valueName.ToLower()][0];
            }
            return value;
        }

        /// <summary>
        /// Uses the same lookup as GetValueOrDefault but prompts on the console when the parameter
        /// is absent. The typed line is returned as it is, so it can be empty, or null at end of
        /// input.
        /// </summary>
        static string GetValue(string valueName, string explanation)
        {
            string value;
            if (!_options.ParameterValues.ContainsKey(valueName.ToLower()))
            {
                Console.WriteLine("enter " + valueName + " " + explanation);
                value = Console.ReadLine();
            }
            else
            {
                value = _options.ParameterValues[valueName.ToLower()][0];
            }
            return value;
        }

        /// <summary>
        /// Uses the same lookup again, but the prompt shows only the name, and ReadPassword masks
        /// the typed value.
        /// </summary>
        static string GetSecretValue(string valueName)
        {
            string value;
            if (!_options.ParameterValues.ContainsKey(valueName.ToLower()))
            {
                Console.WriteLine("enter " + valueName);
                value = ReadPassword();
            }
            else
            {
                value = _options.ParameterValues[valueName.ToLower()][0];
            }
            return value;
        }


        /// <summary>
        /// Runs an external program and logs its output line by line. Success or failure is only
        /// logged, never returned to the caller.
        /// </summary>
        static void RunCmd(string exe, string cmd, string cmdMessage, LoggerDelegate logger)
        {

            // Standard output lines containing ": error " are logged as errors and the rest as
            // information. Empty lines are dropped.
            DataReceivedEventHandler outputLine = delegate(object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    if (e.Data.Contains(": error "))
                        logger.Invoke(MajorEnum.Error, MinorEnum.None, "\n{0}", e.Data);
                    else
                        logger.Invoke(MajorEnum.Info, MinorEnum.None, "\n{0}", e.Data);
                }


            };

            // Every non-empty standard error line is logged as an error.
            DataReceivedEventHandler errorLine = delegate(object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                    logger.Invoke(MajorEnum.Error, MinorEnum.None, "\n{0}", e.Data);


            };

            EventHandler procExited = delegate(object sender, EventArgs e)
            {

                logger.Invoke(MajorEnum.Info, MinorEnum.None, "\n{0} exited", sender.ToString());


            };

            // Globals.CIP4Bin is the working directory for every command started through RunCmd
            // and RunCommandGetValue.
            if (RunCommand(exe, cmd, Globals.CIP4Bin, outputLine, errorLine, procExited, cmdMessage, logger))
                logger.Invoke(MajorEnum.Info, MinorEnum.None, "Finished running {0} {1}", exe, cmdMessage);
            else
                logger.Invoke(MajorEnum.Error, MinorEnum.None, "Error running {0} {1}", exe, cmdMessage);
        }

        /// <summary>
        /// Works like RunCmd but gathers the non-empty lines from both standard output and standard
        /// error, in arrival order, into the returned list. Standard error lines are also logged as
        /// errors.
        /// </summary>
        public static List<string> RunCommandGetValue(string exe, string cmd, string cmdMessage, LoggerDelegate logger)
        {
            List<string> values = new List<string>();

            DataReceivedEventHandler outputLine = delegate(object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    values.Add(e.Data);
                }


            };

            DataReceivedEventHandler errorLine = delegate(object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    values.Add(e.Data);
                }

                if (!string.IsNullOrEmpty(e.Data))
                    logger.Invoke(MajorEnum.Error, MinorEnum.None, "\n{0}", e.Data);


            };

            EventHandler procExited = delegate(object sender, EventArgs e)
            {

                logger.Invoke(MajorEnum.Info, MinorEnum.None, "\n{0} exited", sender.ToString());


            };

            if (RunCommand(exe, cmd, Globals.CIP4Bin, outputLine, errorLine, procExited, cmdMessage, logger))
                logger.Invoke(MajorEnum.Info, MinorEnum.None, "Finished running {0} {1}", exe, cmdMessage);
            else
                logger.Invoke(MajorEnum.Error, MinorEnum.None, "Error running {0} {1}", exe, cmdMessage);
            // RunCommand waits for the process and its pending output before returning, so the
            // list is complete at this point.
            return values;
        }

        /// <summary>
        /// Starts the process, streams its output to the given handlers and blocks until it ends.
        /// True means the process started and finished without an exception; the exit code is not
        /// examined. Any exception, such as a missing executable, is logged and returns false.
        /// </summary>
        public static bool RunCommand(string exe, string cmd, string workingDirectory,
                                           DataReceivedEventHandler outData,
                                           DataReceivedEventHandler errorData,
                                           EventHandler procExited,
                                           string cmdMessage, LoggerDelegate logger)
        {

            try
            {
                logger.Invoke(MajorEnum.Trace, MinorEnum.None, "workingDirectory {0}\n{1} {2}", workingDirectory, exe, cmdMessage);
                // Redirecting both streams requires UseShellExecute to be false. CreateNoWindow
                // keeps the child from opening a console window of its own.
                ProcessStartInfo psInfo = new ProcessStartInfo()
                {
                    Verb = "runas",
                    Arguments = cmd,
                    FileName = exe,
                    WorkingDirectory = workingDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                logger.Invoke(MajorEnum.Trace, MinorEnum.None, "-- {0} started doing {1}", exe, cmdMessage);

                Process p = new Process() { StartInfo = psInfo };
                p.OutputDataReceived += outData;
                p.ErrorDataReceived += errorData;
                p.Exited += procExited;

                // The asynchronous reads can only begin after Start. From then on the handlers run
                // on other threads as lines arrive.
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                int time = 0;
                // Polls once a second and logs a Progress line with the running count. A process
                // that takes 2.5 s produces "waited 1" and "waited 2" before the wait succeeds.
                while (!p.WaitForExit(1000))
                    logger.Invoke(MajorEnum.Progress, MinorEnum.None, "-- waited {0} secs for exe to finished doing {1}", ++time, cmdMessage);
                // A timed wait can return before the last output lines are handled; this one waits
                // for them.
                p.WaitForExit();

                // might not be needed but just to be sure
                p.CancelOutputRead();
                p.CancelErrorRead();

                p.Dispose();

            }
            catch (Exception x)
            {
                logger.Invoke(MajorEnum.Error, MinorEnum.None, "Error running {0} {1}: {2}", exe, cmdMessage, x);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns true whenever AddColumnFamily returns; the outcome is reported only through the
        /// console and log messages.
        /// </summary>
        private static bool CreateColumnFamilyInKeySpace(string keySpace, string columnFamily)
        {
            AddColumnFamily(keySpace, columnFamily);
            return true;
        }

        /// <summary>
        /// Ensures the keyspace exists, creating it with replication factor 1 when it is absent. It
        /// returns true only when a fresh listing shows the keyspace. An empty name is rejected
        /// before any server call.
        /// </summary>
        private static bool AddKeySpace(string keySpace)
        {
            if (string.IsNullOrEmpty(keySpace))
            {
                ShowError("You must provide a KeySpace name with the /KeySpace argument");
                return false;
            }

            // Each server call opens its own connection to the cluster and disposes it afterwards.
            // This command object is executed again later, which refreshes its Keyspaces list.
            RetrieveKeyspacesCommand rkc = new RetrieveKeyspacesCommand();

            using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                connection.Execute(rkc);

            // An existing keyspace is not an error: it gives a warning and counts as success.
            if (rkc.Keyspaces.Any(ks => ks.Name.CompareTo(keySpace) == 0))
            {
                ShowWarning(string.Format("KeySpace {0} already exists", keySpace));
                return true;
            }
            AddKeyspaceCommand command = new AddKeyspaceCommand()
            {
                KeyspaceDefinition = new AquilesKeyspace()
                {
                    Name = keySpace,
                    ReplicationFactor = 1
                }
            };
            using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                connection.Execute(command);

            // Success is confirmed by listing again after the add, not by any result from the add
            // command itself.
            using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                connection.Execute(rkc);


            if (rkc.Keyspaces.Any(ks => ks.Name.CompareTo(keySpace) == 0))
            {
                ShowInformational(string.Format("Added keyspace {0}", keySpace));
                return true;
            }
            ShowError(string.Format("Unable to add keyspace {0}", keySpace));
            return false;

        }

        /// <summary>
        /// Checks both names, makes sure the keyspace exists and adds the column family unless it
        /// is already there, then lists again to confirm. Outcomes are reported to the user only;
        /// nothing is returned.
        /// </summary>
        private static void AddColumnFamily(string keySpace, string columnFamily)
        {
            if (string.IsNullOrEmpty(keySpace))
                ShowError("You must provide a KeySpace name with the /KeySpace argument");
            else if (string.IsNullOrEmpty(columnFamily))
                ShowError("You must provide a ColumnFamily name with the /ColumnFamily argument");
            else
            {
                RetrieveKeyspacesCommand command = new RetrieveKeyspacesCommand();

                using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                    connection.Execute(command);
                if (!command.Keyspaces.Any(k => k.Name.CompareTo(keySpace) == 0))
                {
                    // If the keyspace cannot be added, AddKeySpace has already shown an error, so
                    // this just returns.
                    if (!AddKeySpace(keySpace))
                        return;
                }

                // The listing is run again so that a keyspace just added by AddKeySpace appears in
                // command.Keyspaces.
                using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                    connection.Execute(command);

                AquilesKeyspace ks = command.Keyspaces.FirstOrDefault(k => k.Name.CompareTo(keySpace) == 0);
                if (ks != null)
                {
                    // An existing column family gives only a warning before returning, so
                    // repeating an add for the same keyspace and column family does not fail.
                    if (ks.ColumnFamilies.ContainsKey(columnFamily))
                    {
                        ShowWarning(string.Format("ColumnFamily {0} already exists in KeySpace {1}", columnFamily, keySpace));
                        return;
                    }
                }
                else
                {
                    ShowError(string.Format("Unable to access keyspace {0}", keySpace));
                    return;
                }



                // The new column family is a standard one with a UTF8Type comparator. Its
                // connection is opened for this keyspace, while the listing calls use a connection
                // without one.
                AddColumnFamilyCommand acc = new AddColumnFamilyCommand()
                {
                    ColumnFamilyDefinition = new AquilesColumnFamily()
                    {
                        Keyspace = keySpace,
                        Name = columnFamily,
                        Comparator = "UTF8Type",
                        Type = AquilesColumnFamilyType.Standard
                    }
                };
                using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName, keySpace))
                    connection.Execute(acc);
                // One more listing confirms the add; the message depends on whether the column
                // family now shows in the keyspace.
                using (IAquilesConnection connection = AquilesHelper.RetrieveConnection(ClusterName))
                    connection.Execute(command);

                ks = command.Keyspaces.FirstOrDefault(k => k.Name.CompareTo(keySpace) == 0);
                if (ks != null)
                {
                    if (ks.ColumnFamilies.ContainsKey(columnFamily))
                        ShowInformational(string.Format("Added ColumnFamily {0} in KeySpace {1}", columnFamily, keySpace));
                    else
                        ShowError(string.Format("Unable to add ColumnFamily {0} in KeySpace {1}", columnFamily, keySpace));
                }
                else
                    ShowError(string.Format("Unable to add keyspace {0}", keySpace));

            }
        }
        /// <summary>
        /// Reads a line without echoing it, printing one asterisk per character until Enter.
        /// Backspace moves the cursor back, blanks the last asterisk and drops the last character,
        /// and does nothing on an empty entry. Any other key is kept, including keys that have no
        /// printable character.
        /// </summary>
        public static string ReadPassword()
        {
            Stack<string> passWordStack = new Stack<string>();
            ConsoleKeyInfo key = Console.ReadKey(true);
            while (key.Key != ConsoleKey.Enter)
            {
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (passWordStack.Count > 0)
                    {
                        Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
                        Console.Write(" ");
                        Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
                        passWordStack.Pop();
                    }
                }
                else
                {
                    Console.Write("*");
                    passWordStack.Push(key.KeyChar.ToString());
                }
                key = Console.ReadKey(true);
            }
            // Stack.ToArray lists the last-pushed item first, so the array is reversed. Typing a,
            // b, c gives {"c","b","a"}, which reversed and joined becomes "abc".
            string[] passWordArr = passWordStack.ToArray();
            Array.Reverse(passWordArr);

            return string.Join(string.Empty, passWordArr);
        }

        /// <summary>
        /// Logging delegate for library code and the command runners. Messages whose level value is
        /// above the configured LoggingLevel are dropped. The rest are shown on the console in a
        /// style chosen by level and written to the log. It always returns DoNothing.
        /// </summary>
        static LoggerResponseEnum Logger(MajorEnum status, MinorEnum minorStatus, string message, params object[] paras)
        {
            if ((int)_options.LoggingLevel < (int)status)
                return LoggerResponseEnum.DoNothing;


            bool lockTaken = false;
            try
            {
                // ShowInformational, ShowWarning and ShowError take the same lock again on this
                // thread. Monitor locks are re-entrant, so this does not block.
                Monitor.Enter(_logFile, ref lockTaken);

                if (status == MajorEnum.Info)
                    ShowInformational(string.Format(message, paras));
                else if (status == MajorEnum.Warning)
                    ShowWarning(string.Format(message, paras));
                else if (status == MajorEnum.Error)
                    ShowError(string.Format(message, paras));
                else if (status == MajorEnum.Progress)
                    Console.Write(string.Format("\r{0} - {1}", TimeSpanString(DateTime.Now - _startTime), message.Substring(0, Math.Min(Console.WindowWidth - 12, message.Length))));
                else
                    Console.WriteLine(string.Format(message, paras));

                // WriteLog skips a message equal to the last one logged. For an Error, ShowError
                // has just logged the text, so this call writes nothing more.
                WriteLog(status, string.Format(message, paras));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_logFile);
            }

            return LoggerResponseEnum.DoNothing;
        }
        /// <summary>
        /// Shows only the hours, minutes and seconds fields, each as two digits; 1 h 2 min 3 s
        /// gives "01:02:03". Whole days are not included.
        /// </summary>
        static string TimeSpanString(TimeSpan value)
        {
            return string.Format("{0,2:00}:{1,2:00}:{2,2:00}", value.Hours, value.Minutes, value.Seconds);
        }

        /// <summary>
        /// Errors always go to the log, subject to WriteLog's repeat check, and are shown white on
        /// dark red.
        /// </summary>
        static void ShowError(string message)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_logFile, ref lockTaken);

                WriteLog(MajorEnum.Error, message);
                Console.BackgroundColor = ConsoleColor.DarkRed;
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(message);
                Console.ResetColor();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_logFile);
            }
        }
        /// <summary>
        /// Warnings go to the log only when LoggingLevel, as a number, is 2 or more. They are shown
        /// white on dark yellow.
        /// </summary>
        static void ShowWarning(string message)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_logFile, ref lockTaken);

                if ((int)_options.LoggingLevel >= 2)
                    WriteLog(MajorEnum.Warning, message);
                Console.BackgroundColor = ConsoleColor.DarkYellow;
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(message);
                Console.ResetColor();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_logFile);
            }
        }

        /// <summary>
        /// Console only; informational text reaches the log only when it comes through Logger.
        /// </summary>
        static void ShowInformational(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Skips null, empty and whitespace-only messages, as well as a message that matches the
        /// last one written once trimmed. "Done" followed by "Done " is logged once.
        /// </summary>
        static void WriteLog(MajorEnum level, string message)
        {
            if (string.IsNullOrEmpty(message) || message.Trim().Length == 0 || message.Trim() == _lastMessage)
                return;
            _lastMessage = message.Trim();
            AlwaysWriteLog(level, message);
        }

        /// <summary>
        /// Writes without the repeat check but still updates _lastMessage, so a WriteLog of the
        /// same text right after it is skipped. Each line is flushed at once, so the file stays
        /// current even if the program stops abruptly.
        /// </summary>
        static void AlwaysWriteLog(MajorEnum level, string message)
        {
            _lastMessage = message.Trim();
            // hh is the 12-hour clock and there is no AM/PM marker, so 14:05 and 02:05 both appear
            // as 02:05.
            _logFile.WriteLine(string.Format("{0} - {1}: {2}", DateTime.Now.ToString("MM:dd hh:mm:ss.fff"), level, message.Trim()));
            _logFile.Flush();
        }


        /// <summary>
        /// Creates _options, lets the command-line parser fill it and prints any errors or
        /// unrecognised arguments in red, then always prints the usage header. Returns false when
        /// anything was wrong or help was asked for, which makes Main exit.
        /// </summary>
        static bool CheckArgs()
        {
            bool ret = true;
            _options = new OptionsType();


            CommandLineParser Parser = new CommandLineParser(_options);
            Parser.Parse();
            if (Parser.HasErrors)
            {
                Console.BackgroundColor = ConsoleColor.DarkRed;
                Console.ForegroundColor = ConsoleColor.White;
                foreach (ErrorInfo err in Parser.Errors)
                    Console.WriteLine(err);
                Console.ResetColor();
                ret = false;
            }

            // Bad value
            if (Parser.RemainingArguments.Count > 0)
            {
                Console.BackgroundColor = ConsoleColor.DarkRed;
                Console.ForegroundColor = ConsoleColor.White;
                Console.Write("Unrecognized input: ");
                foreach (string argument in Parser.RemainingArguments)
                    Console.Write(argument + " ");
                Console.WriteLine();
                Console.ResetColor();
                ret = false;
            }

            // The usage text is wrapped two columns narrower than the console window, or than the
            // fallback width from GetWidth.
            Console.WriteLine(Parser.UsageInfo.GetHeaderAsString(GetWidth() - 2));
            // Help prints the options, the current settings as defaults and the log file path. It
            // then returns false so that no action runs.
            if (_options.Help)
            {
                Console.WriteLine(Parser.UsageInfo.GetOptionsAsString(GetWidth() - 2));
                Console.WriteLine("Defaults:");
                Console.WriteLine(_options.ToString());
                Console.WriteLine(string.Format("Logging to {0}", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Appname + ".log")));
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Reading Console.WindowWidth can throw, for instance when there is no console window, so
        /// any exception falls back to a width of 72.
        /// </summary>
        static int GetWidth()
        {
            try
            {
                return Console.WindowWidth;
            }
            catch
            {
                return 72;
            }
        }
    }
}
