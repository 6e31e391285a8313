// Stand-in for System.Data.SqlClient talking to a SQL Server (none can run here; no served package
// runs T-SQL), written from the callers in GALVELIA.Installer. It runs the statements the
// installer's scripts hold - CREATE DATABASE, USE and CREATE TABLE - keeping each database as a
// folder, and each table as a file of its definition, under the folder named by the setting
// GALVELIA_SQLSERVER_DATA (else "GALVELIA.SqlServer" in the temp folder). Like SQL Server it
// answers "already exists" for a database or table made twice.
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    public class SqlException : Exception
    {
        public SqlException(string message) : base(message) { }
    }

    public class SqlConnection : IDisposable
    {
        internal string Database;

        /// <summary>Only Initial Catalog is read; master is the server itself.</summary>
        public SqlConnection(string connectionString)
        {
            Match catalog = Regex.Match(connectionString, @"Initial Catalog=([^;]*)", RegexOptions.IgnoreCase);
            Database = catalog.Success ? catalog.Groups[1].Value.Trim() : "master";
        }

        internal static string DatabasePath(string database)
        {
            string root = Environment.GetEnvironmentVariable("GALVELIA_SQLSERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "GALVELIA.SqlServer");
            return Path.Combine(root, database.ToLowerInvariant());
        }

        public void Open()
        {
            if (!string.Equals(Database, "master", StringComparison.OrdinalIgnoreCase) && !Directory.Exists(DatabasePath(Database)))
                throw new SqlException(string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", Database));
        }

        public SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }

        public void Dispose() { }
    }

    public class SqlCommand : IDisposable
    {
        private static readonly Regex Statement = new Regex(@"\b(CREATE\s+DATABASE|CREATE\s+TABLE|USE)\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?", RegexOptions.IgnoreCase);

        public SqlConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }

        /// <summary>
        /// Runs each statement of the batch in order, comments left out; -1 (no rows affected), as SQL Server gives
        /// for these statements.
        /// </summary>
        public int ExecuteNonQuery()
        {
            string text = Regex.Replace(CommandText ?? string.Empty, @"--[^\r\n]*", string.Empty);
            MatchCollection statements = Statement.Matches(text);
            if (statements.Count == 0 && text.Trim().Length > 0)
                throw new SqlException(string.Format("Incorrect syntax near '{0}'.", text.Trim()));
            foreach (Match statement in statements)
            {
                string verb = Regex.Replace(statement.Groups[1].Value.ToUpperInvariant(), @"\s+", " ");
                string name = statement.Groups[2].Value;
                if (verb == "CREATE DATABASE")
                {
                    if (Directory.Exists(SqlConnection.DatabasePath(name)))
                        throw new SqlException(string.Format("Database '{0}' already exists. Choose a different database name.", name));
                    Directory.CreateDirectory(SqlConnection.DatabasePath(name));
                }
                else if (verb == "USE")
                {
                    if (!Directory.Exists(SqlConnection.DatabasePath(name)))
                        throw new SqlException(string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
                    Connection.Database = name;
                }
                else
                {
                    string table = Path.Combine(SqlConnection.DatabasePath(Connection.Database), name.ToLowerInvariant() + ".sql");
                    if (File.Exists(table))
                        throw new SqlException(string.Format("There is already an object named '{0}' in the database.", name));
                    File.WriteAllText(table, text.Substring(statement.Index));
                }
            }
            return -1;
        }

        public void Dispose() { }
    }
}
