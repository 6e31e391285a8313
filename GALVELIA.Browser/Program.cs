/*
 * Opens an append-mode log on the desktop, runs the main browser form and writes start and end
 * markers around it. An exception that escapes is shown in a message box and logged. The log is
 * closed in finally. WriteLog is public and writes only entries whose numeric level is below 5, so
 * Debug markers reach the file only if Debug's value is below 5.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GALVELIA.Common;

namespace GALVELIA.Browser
{
	static class Program
	{
		/// <summary>
		/// Stays null until SetupLog succeeds. WriteLog's own catch then turns writes into console
		/// output.
		/// </summary>
		private static StreamWriter log;
		[STAThread]
		static void Main()
		{
            try
            {
                SetupLog();
                // The leading "\n\n" inserts blank lines in the file, separating this run from
                // earlier runs.
                WriteLog("\n\n========================");
                WriteLog("Starting GALVELIA.Browser");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainBrowserForm());
                WriteLog("Ending GALVELIA.Browser");
                WriteLog("========================");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unexpected exeption occurred, details are in the log: " + ex);
                WriteLog(MajorEnum.Error, ex.ToString());
                WriteLog("Ending GALVELIA.Browser");
                WriteLog("========================");
            }
            finally
            {
                // The log is still null here if SetupLog threw.
                if (log != null)
                {
                    log.Close();
                }
            }
		}

        public static void WriteLog(string message)
        {
            WriteLog(MajorEnum.Debug, message);
        }
        public static void WriteLog(MajorEnum entryType, string message)
        {
            try
            {
                // Entries at numeric level 5 or above are dropped.
                if ((int)entryType < 5)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        // The timestamp starts with the day of the month, e.g. "07:14:03:22.105 -
                        // Debug - Starting GALVELIA.Browser".
                        log.WriteLine(DateTime.Now.ToString("dd:HH:mm:ss.fff") + " - " + entryType + " - " + message);
                    }
                }
            }
            catch (Exception e)
            {
                // Write failures, including a null log, go only to the console so that logging
                // never breaks the caller.
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Tries GALVELIA.Browser.log, then GALVELIA.Browser_1.log through GALVELIA.Browser_10.log on the
        /// desktop. Each file is opened in append mode, so earlier runs' entries are kept.
        /// </summary>
        static void SetupLog()
        {
            // A count of 0 gives the unsuffixed name, and later counts add "_1", "_2" and so on.
            int count = 0;
            while (true)
            {
                try
                {
                    string logFile = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
                                     + Path.DirectorySeparatorChar + string.Format("{0}{1}.log",
                                                     "GALVELIA.Browser",
                                                     count == 0
                                                         ? string.Empty
                                                         : "_" + count);
                    log = new StreamWriter(logFile, true);


                    break;
                }
                catch (IOException ex)
                {
                    // Opening a file already held by another writer raises IOException, so the
                    // next name is tried.
                    count++;
                    if (count > 10)
                    {
                        // After the eleventh failed name this propagates to Main's catch, which
                        // shows it in a message box.
                        throw new ApplicationException(string.Format("Unable to open the GALVELIA.Browser log file: {0}", ex));
                    }
                }
            }
        }

	}
}
