using System;
using System.Data;
using System.Data.SqlClient;

namespace GALVELIA.Installer
{
    /// <summary>
    /// helper class for processing sql script
    /// breaks the script up into seperate commands and then runs each command in turn
    /// </summary>
    internal class SqlScriptProcessorType
    {
        /// <summary>
        /// delegate type for reporting errors
        /// </summary>
        /// <param name="msg"></param>
        public delegate void ErrorMsgDelegate(string msg);

        /// <summary>
        /// delegate type for reporting progress
        /// </summary>
        /// <param name="msg"></param>
        public delegate void InfoMsgDelegate(string msg);

        /// <summary>
        /// does the work of processing the sql script - it
        /// - breaks the script into individual commands\
        /// - runs each command in turn, collecting and reporting any errors
        /// - returns the parsed script
        /// </summary>
        /// <param name="sqlText"></param>
        /// <param name="host"></param>
        /// <param name="databaseName"></param>
        /// <param name="location"></param>
        /// <param name="infoMsg"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static string ProcessSqlScript(string sqlText, string host, string databaseName, string location, InfoMsgDelegate infoMsg, ErrorMsgDelegate errorMsg)
        {
            sqlText = sqlText.Replace("<database name - do not edit this text>", databaseName);
            sqlText = sqlText.Replace("<database location - do not edit this text>", location);
            var masterConnectStr = string.Format("Connect Timeout=60;Data Source={0};Initial Catalog=master;Integrated Security=SSPI", host);
            var userConnectStr = string.Format("Connect Timeout=60;Data Source={0};Initial Catalog={1};Integrated Security=SSPI", host, databaseName);

            // start with the master database connection
            var connectStr = masterConnectStr;

            // we don't have to verify that these commands are to the database just trust the sql developer      
            var cmds = sqlText.Replace("\r\ngo\r\n", "\r\nGO\r\n").Split(new[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var sucessfullyProcessedCmdsCount = 0;

            foreach (var cmd in cmds)
            {
                try
                {
                    if (cmd.ToLower().Contains("use [" + databaseName.ToLower() + "]")) connectStr = userConnectStr;
                    using (var conn = new SqlConnection(connectStr))
                    {
                        conn.Open();
                        var dbCmd = conn.CreateCommand();
                        dbCmd.CommandType = CommandType.Text;
                        dbCmd.CommandText = cmd;
                        var result = dbCmd.ExecuteNonQuery();
                        if (result == 0)
                        {
                            errorMsg("Unexpected sql schema process result - check the database");
                        }
                        else
                        {
                            sucessfullyProcessedCmdsCount++;
                        }
                    }
                }
                catch (SqlException e)
                {
                    if (e.Message.Contains("already exists"))
                    {
                        infoMsg(string.Format("Database {0} already exists", databaseName));
                        return sqlText;
                    }
                    else
                    {
                        errorMsg(string.Format("Unexpected exception processing\n{0}\nIn {1}\n{2}", cmd, connectStr, e));
                        return string.Empty;
                    }
                }
                catch (Exception e)
                {
                    errorMsg(string.Format("Unexpected exception processing\n{0}\nIn {1}\n{2}", cmd, connectStr, e));
                    return string.Empty;
                }
            }
            infoMsg(string.Format("Setup DataProvider {0} at {1} completed: {2} commands found {3} commands processed", databaseName, location, cmds.Length, sucessfullyProcessedCmdsCount));
            return sqlText;
        }
    }
}
