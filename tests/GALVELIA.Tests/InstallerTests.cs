/*
 * Runs the built GALVELIA.Installer as a child process through dotnet, passing a command line and
 * optional console input, and reading back its exit code and combined output. Each test gets a
 * temporary home folder with a .config folder inside. Run points HOME and XDG_CONFIG_HOME there,
 * so the connection registry starts empty, and passes any other entries of _settings to the child.
 * Connections are added, listed and deleted with /a. Provider results are checked on disk, through
 * the mysql client tools, or by saving to MongoDB in-process first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// Run alone: the MongoDB test sets the stand-in's data folder for this process.
    /// </summary>
    [CollectionDefinition("Installer", DisableParallelization = true)]
    public class InstallerCollection { }

    /// <summary>
    /// Runs the built GALVELIA.Installer with a command line as a user types it, each test in a
    /// home folder of its own (the connection registry lives in its config folder).
    /// </summary>
    [Collection("Installer")]
    public class InstallerTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "GALVELIA.Installer." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Per-test settings for the child; tests add provider settings before calling Run, which
        /// also writes HOME and XDG_CONFIG_HOME here.
        /// </summary>
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public InstallerTests()
        {
            // Made up front so the config folder exists before the first run.
            Directory.CreateDirectory(Path.Combine(_home, ".config"));
        }

        public void Dispose()
        {
            Directory.Delete(_home, true);
        }

        private string Home(params string[] parts)
        {
            // With no parts it returns the home folder itself; otherwise the parts are joined
            // under it.
            return Path.Combine(new[] { _home }.Concat(parts).ToArray());
        }

        private static (int Code, string Output) Start(string fileName, string arguments, string directory, IDictionary<string, string> settings, string input = "")
        {
            var start = new ProcessStartInfo(fileName, arguments) { WorkingDirectory = directory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var setting in settings)
                start.Environment[setting.Key] = setting.Value;
            using (Process p = Process.Start(start))
            {
                // Input is written and stdin closed first, so a console prompt gets the given text
                // followed by end of input instead of waiting.
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                // Both streams are read asynchronously before waiting, so a full pipe buffer can't
                // stall the child.
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(30000))
                {
                    // After 30 s the whole process tree is killed and the test fails.
                    p.Kill(true);
                    Assert.Fail(fileName + " " + arguments + " did not end within 30 s");
                }
                // Standard output comes first, then standard error.
                return (p.ExitCode, output.Result + error.Result);
            }
        }

        private (int Code, string Output) Run(string commandLine, string input = "")
        {
            _settings["HOME"] = _home;
            _settings["XDG_CONFIG_HOME"] = Home(".config");
            // The installer DLL is taken from the tests' own output folder, and its working
            // directory is the home folder.
            return Start("dotnet", Path.Combine(AppContext.BaseDirectory, "GALVELIA.Installer.dll") + " " + commandLine, _home, _settings, input);
        }

        private static string FindOnPath(string program)
        {
            // Takes the first PATH directory holding a file with this exact name; the assert fails
            // with a readable message instead of a null path later.
            string found = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator).Select(d => Path.Combine(d, program)).FirstOrDefault(File.Exists);
            Assert.True(found != null, program + " (the MariaDB client) is not installed");
            return found;
        }

        [Fact]
        public void HelpPrintsTheOptionsAndEndsWithCode8000()
        {
            var (code, output) = Run("/?");
            // Exit codes are cut to one byte on Unix-like systems, so 8000 is compared modulo 256:
            // 8000 - 31 * 256 = 64.
            Assert.Equal(8000 % 256, code % 256);
            Assert.Contains("/Parameters, /p", output);
            Assert.Contains("Defaults:", output);
        }

        [Fact]
        public void ListShowsTheConnectionTypesByShortNameAndNoConnections()
        {
            var (code, output) = Run("/a list");
            Assert.Equal(0, code);
            // Types are listed by short name, such as File rather than the attribute class, with
            // each property shown as name:type.
            Assert.Contains("\nFile:", output);
            Assert.Contains("\tBaseDirectoryPath:String", output);
            Assert.DoesNotContain("CIP4FileConnectionAttribute", output);
            Assert.Contains("There are no installed connections", output);
        }

        [Fact]
        public void AddedConnectionsAreListedWithSecretsHiddenUnlessShowSensitiveData()
        {
            Run("/a add /t File /p BaseDirectoryPath:" + Home("files"));
            Run("/a add /t XmlFile /p XmlFileName:" + Home("xml", "data.xml"));
            Run("/a add /t Dictionary /p BaseDirectoryPath:" + Home("dictionary"));
            Run("/a add /t S3 /p AccessKey:AK1 /p SecretKey:s3cret");
            Run("/a add /t Mosso /p UserName:mo /p AccessKey:mk1");
            // Adding the File and XmlFile connections creates their folders.
            Assert.True(Directory.Exists(Home("files")));
            Assert.True(Directory.Exists(Home("xml")));

            string list = Run("/a list").Output;
            // Each entry is name, tab, description, tab, then the settings with secrets masked
            // unless /ssd is given.
            Assert.Contains("File\tFile:" + Home("files") + "\tFile: BaseDirectoryPath=" + Home("files") + ";", list);
            Assert.Contains("XmlFile\tXmlFile:" + Home("xml", "data.xml") + "\t", list);
            Assert.Contains("Dictionary\tDictionary:" + Home("dictionary") + "\t", list);
            Assert.Contains("Mosso\tMosso:mo\tMosso: UserName=mo;", list);
            Assert.Contains("S3\tS3:AK1\tS3: AccessKey=AK1; SecretKey=********;", list);
            Assert.DoesNotContain("s3cret", list);
            Assert.Contains("SecretKey=s3cret;", Run("/a list /ssd").Output);
        }

        [Fact]
        public void DeleteRemovesANamedConnectionAndWarnsOfAMissingOne()
        {
            Run("/a add /t S3 /n mine /p AccessKey:AK1 /p SecretKey:s3cret");
            Assert.Contains("\tmine\t", Run("/a list").Output);

            Run("/a delete /n mine");
            Assert.Contains("There are no installed connections", Run("/a list").Output);
            // Deleting a name that isn't there again gives a warning instead of failing.
            Assert.Contains("Cannot delete connection mine as it cannot be found", Run("/a delete /n mine").Output);
        }

        [Fact]
        public void AParameterWithoutAColonIsRefusedByTheParser()
        {
            var (code, output) = Run("/a add /t File /p nocolon");
            // A /p value without a colon is refused like bad options, with the same exit code as
            // help, and nothing is saved.
            Assert.Equal(8000 % 256, code % 256);
            Assert.Contains("The parameter value nocolon is not valid", output);
            Assert.Contains("There are no installed connections", Run("/a list").Output);
        }

        [Fact]
        public void MySqlCreatesTheDatabaseAndItsItemTableThenSavesTheConnection()
        {
            // The installer looks for mysql.exe and mysqladmin.exe under <program files>/MySql.
            Directory.CreateDirectory(Home("programs", "MySql", "bin"));
            // Links with the names the installer looks for point at the system's client tools;
            // GALVELIA_PROGRAM_FILES makes it look under this home.
            File.CreateSymbolicLink(Home("programs", "MySql", "bin", "mysql.exe"), FindOnPath("mysql"));
            File.CreateSymbolicLink(Home("programs", "MySql", "bin", "mysqladmin.exe"), FindOnPath("mysqladmin"));
            _settings["GALVELIA_PROGRAM_FILES"] = Home("programs");
            // A random suffix keeps runs apart on the shared server; finally drops the database
            // even if an assertion fails.
            string database = "cip4test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                Run("/a add /t MySql /p Database:" + database + " /p Host:localhost /p UserId:root /p Password:unused /l Information");
                // The mysql client itself must list the item table in the new database.
                Assert.Contains("item", Start("mysql", "-u root --host=localhost --database=" + database + " --execute=\"show tables\"", _home, _settings).Output);
                Assert.Contains("MySql\tMySql:" + database + " on localhost\tMySql: Host=localhost; Database=" + database + ";", Run("/a list").Output);
            }
            finally
            {
                Start("mysqladmin", "-u root --host=localhost --force drop " + database, _home, _settings);
            }
        }

        [Fact]
        public void SqlCreatesTheDatabaseOnceAndAnswersAlreadyExistsTheSecondTime()
        {
            // Data folder for the SqlClient library the installer calls; databases appear under it
            // as folders, tables as files.
            _settings["GALVELIA_SQLSERVER_DATA"] = Home("sqlserver");
            Directory.CreateDirectory(Home("location"));
            string add = "/a add /t Sql /p Database:cip4sql /p Host:localhost /p Location:" + Home("location") + " /l Information";

            // The script's three commands all run, and the table file item.sql appears under the
            // database's folder.
            Assert.Contains("3 commands found 3 commands processed", Run(add).Output);
            Assert.True(File.Exists(Home("sqlserver", "cip4sql", "item.sql")));
            Assert.Contains("Sql\tSql:cip4sql on localhost\t", Run("/a list").Output);
            // A second add finds the database folder already there and reports it.
            Assert.Contains("Database cip4sql already exists", Run(add).Output);
        }

        [Fact]
        public void CassandraCreatesTheKeyspaceAndColumnFamilyThenSavesTheConnection()
        {
            Directory.CreateDirectory(Home("cassandra", "bin"));
            // An empty file stands in the bin folder under CASSANDRA_HOME, so a cassandra program
            // appears to be installed.
            File.WriteAllText(Home("cassandra", "bin", "cassandra"), string.Empty);
            _settings["CASSANDRA_HOME"] = Home("cassandra");
            _settings["AQUILES_DATA"] = Home("aquiles");

            string output = Run("/a add /t Cassandra /p KeySpace:cip4ks /p ColumnFamily:items /l Information").Output;
            Assert.Contains("Added keyspace cip4ks", output);
            Assert.Contains("Added ColumnFamily items in KeySpace cip4ks", output);
            // The keyspace and column family become nested folders under the cluster folder in
            // AQUILES_DATA.
            Assert.True(Directory.Exists(Home("aquiles", "CIP4Cluster", "cip4ks", "items")));
            Assert.Contains("Cassandra\tCassandra:items\tCassandra: Keyspace=cip4ks; ColumnFamily=items;", Run("/a list").Output);
        }

        private void CreateMongoDatabase(string url)
        {
            // The data folder is set both for the child, through _settings, and for this process,
            // where the driver call saves one document so the database exists.
            _settings["GALVELIA_MONGODB_DATA"] = Home("mongo");
            Environment.SetEnvironmentVariable("GALVELIA_MONGODB_DATA", Home("mongo"));
            try
            {
                MongoServer.Create(url)["cip4db"]["things"].Save(new BsonDocument("_id", 1), SafeMode.True);
            }
            finally
            {
                // Cleared at once because the variable is shared by the whole test process.
                Environment.SetEnvironmentVariable("GALVELIA_MONGODB_DATA", null);
            }
        }

        [Fact]
        public void MongoDBIsSavedOnlyWhenItsDatabaseExists()
        {
            _settings["GALVELIA_MONGODB_DATA"] = Home("mongo");
            // Before any data exists the add can't connect, and nothing is saved.
            Assert.Contains("Unable to connect to mongo at localhost:27017", Run("/a add /t MongoDB /p Database:cip4db").Output);
            Assert.Contains("There are no installed connections", Run("/a list").Output);

            CreateMongoDatabase("mongodb://localhost:27017");
            Assert.Contains("Created connection for MongoDB", Run("/a add /t MongoDB /p Database:cip4db").Output);
            Assert.Contains("MongoDB\tMongoDB:localhost.cip4db\tMongoDB: Server=localhost; Port=27017; Database=cip4db;", Run("/a list").Output);
        }

        [Fact]
        public void ANonIntegerMongoDBPortIsAskedForOnTheConsole()
        {
            CreateMongoDatabase("mongodb://localhost:27018");
            // A non-integer port makes the installer prompt; the port written to stdin is the one
            // stored.
            Assert.Contains("enter Port", Run("/a add /t MongoDB /p Database:cip4db /p Port:abc", "27018\n").Output);
            Assert.Contains("MongoDB: Server=localhost; Port=27018; Database=cip4db;", Run("/a list").Output);
        }

        [Fact]
        public void TheLogIsWrittenInTheDesktopFolder()
        {
            Directory.CreateDirectory(Home("Desktop"));
            // With a Desktop folder under HOME, the log file goes there and the output names its
            // path.
            Assert.Contains("Logging to " + Home("Desktop", "GALVELIA.Installer.log"), Run("/?").Output);
            Assert.Contains("Starting GALVELIA.Installer", File.ReadAllText(Home("Desktop", "GALVELIA.Installer.log")));
        }
    }
}
