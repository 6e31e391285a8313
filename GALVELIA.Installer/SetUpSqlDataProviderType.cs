using System;
using System.IO;
using GALVELIA.Common;

namespace GALVELIA.Installer
{
    /// <summary>
    /// helper class for setting up a sql DataProvider
    /// </summary>
    public class SetUpSqlDataProviderType
    {
        /// <summary>
        /// Counts every ErrorMsg call, including the warnings below, so a non-zero value does not
        /// always mean the setup failed.
        /// </summary>
        private int _ErrorCount;
        private readonly LoggerDelegate _logger;

        /// <summary>
        /// constructor for SetUpDataProviderType
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="host"></param>
        /// <param name="location"></param>
        /// <param name="useExisting"></param>
        /// <param name="logger"></param>
        public SetUpSqlDataProviderType(string databaseName, string host, string location, bool useExisting, LoggerDelegate logger)
        {
            _logger = logger;
            // Only the first failed precondition is reported; nothing is run and no file is
            // touched unless name, location and an existing directory are all given.
            if (string.IsNullOrEmpty(databaseName)) ErrorMsg("You must provide a database name");
            else if (string.IsNullOrEmpty(location)) ErrorMsg("You must provide a database location");
            else if (!Directory.Exists(location)) ErrorMsg(string.Format("The given database location ({0}) does not exist", location));
            else
            {
                try
                {
                    // The script file lives in the current working directory and is named after
                    // the database, so a later run finds and reuses it.
                    if (File.Exists(databaseName + ".sql"))
                    {
                        if (!useExisting)
                        {
                            // TickCount keeps the renamed copy from clashing with an earlier
                            // backup; it can be negative after long uptime, giving names such as
                            // db-123.sql.
                            var index = Environment.TickCount;
                            var file = new FileInfo(databaseName + ".sql");
                            file.MoveTo(databaseName + index + ".sql");
                            InfoMsg(string.Format("Existing sql file as been renamed to {0}{1}.sql - if you want to use this file rename the file back to its original name and run the command with /NewDataProviderUseExistingSqlFile true (or /NewE true)", databaseName, index));
                        }
                    }
                    else if (useExisting) ErrorMsg(">>>>> Warning - you asked to use an existing .sql file but no existing file was found");

                    string sqlText;
                    // Checked again because the rename above may just have removed the file, in
                    // which case a fresh one is built from the embedded resources.
                    if (!File.Exists(databaseName + ".sql"))
                    {
                        if (useExisting) ErrorMsg(">>>>> Warning - you asked to use an existing .sql file but no existing file was found");
                        InfoMsg("Using the default DataProvider.sql file");
                        // The header resource goes first so its text comes before the main script
                        // in the combined file.
                        var rdr = new StreamReader(GetType().Assembly.GetManifestResourceStream("GALVELIA.Installer.DataProviderHeader.sql"));
                        sqlText = rdr.ReadToEnd();
                        rdr.Close();
                        rdr = new StreamReader(GetType().Assembly.GetManifestResourceStream("GALVELIA.Installer.DataProvider.sql"));
                        sqlText += Environment.NewLine + rdr.ReadToEnd();
                        rdr.Close();
                        var writer = new StreamWriter(databaseName + ".sql");
                        writer.Write(sqlText);
                        writer.Close();
                    }
                    else
                    {
                        // Location is always non-empty by this point, so reusing an existing file
                        // always logs this warning and counts as an error.
                        if (!string.IsNullOrEmpty(location)) ErrorMsg(string.Format(">>>> Warning - using existing file - given database location '{0}' will be ignored", location));
                    }

                    // now load the .sql file, parse it and run it
                    var reader = new StreamReader(databaseName + ".sql");
                    sqlText = reader.ReadToEnd();
                    reader.Close();

                    // process the sql file
                    var parsed = SqlScriptProcessorType.ProcessSqlScript(sqlText, host, databaseName, location, InfoMsg, ErrorMsg);

                    // Overwrites the script with the text returned by the processor, which has the
                    // placeholders filled in; on a failed command that text is empty, so the file
                    // is left as it was.
                    if (!string.IsNullOrEmpty(parsed))
                    {
                        var outputwriter = new StreamWriter(databaseName + ".sql");
                        outputwriter.Write(parsed);
                        outputwriter.Close();
                    }
                }
                catch (Exception e)
                {
                    // Any IO or resource failure ends setup here and is counted as one error, with
                    // the full exception passed as extra detail.
                    ErrorMsg("Unexpected exception in SetUpDataProviderType", e.ToString());
                }
            }
        }

        public int ErrorCount { get => _ErrorCount; set => _ErrorCount = value; }
        /// <summary>
        /// helper method for reporting errors to the user
        /// </summary>
        /// <param name="msg"></param>
        public void ErrorMsg(string msg)
        {
            // Callers read ErrorCount after construction to decide on success, so every error path
            // must go through these helpers.
            _ErrorCount++;
            _logger(MajorEnum.Error, MinorEnum.Minor, msg);
        }

        /// <summary>
        /// helper method for reporting errors to the user
        /// </summary>
        /// <param name="msg"></param>
        public void ErrorMsg(string msg, string extras)
        {
            _ErrorCount++;
            _logger(MajorEnum.Error, MinorEnum.Minor, msg, extras);
        }

        /// <summary>
        /// helper method for reporting progress to the user
        /// </summary>
        /// <param name="msg"></param>
        public void InfoMsg(string msg)
        {
            _logger(MajorEnum.Information, MinorEnum.Minor, msg);
        }
    }
}
