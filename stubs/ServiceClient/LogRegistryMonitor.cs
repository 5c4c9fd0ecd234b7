// Stand-in for the maker's ServiceClient library (logging): a small working replacement.
// The log settings are read from HKCU\SOFTWARE\Prilaria\Log\OutlookAddIn:
//   Enabled  = "1" / "0"   logging on or off
//   ModuleID = number      this add-in's module id (default 1)
//   Modules  = "1,2,..."   the module ids whose lines are written (default: this module)
//   LogFile  = path        the log file (default %TEMP%\OutlookAddIn.log)
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace ServiceClient
{
    public class LogRegistryMonitor
    {
        public const string LOG_KEY = "SOFTWARE\\Prilaria\\Log\\OutlookAddIn";

        public Dictionary<int, bool> LogModules { get; } = new Dictionary<int, bool>();
        public int ModuleID { get; private set; } = 1;
        public bool IsEnabled { get; private set; }

        public LogRegistryMonitor()
        {
            string modules = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LOG_KEY))
            {
                if (key != null)
                {
                    IsEnabled = Convert.ToString(key.GetValue("Enabled")) == "1";
                    int moduleID;
                    if (int.TryParse(Convert.ToString(key.GetValue("ModuleID")), out moduleID))
                        ModuleID = moduleID;
                    modules = Convert.ToString(key.GetValue("Modules"));
                    string logFile = Convert.ToString(key.GetValue("LogFile"));
                    if (!string.IsNullOrEmpty(logFile))
                        Utils.LogClient.FilePath = logFile;
                }
            }
            LogModules[ModuleID] = false;
            foreach (string module in (string.IsNullOrEmpty(modules) ? ModuleID.ToString() : modules).Split(','))
            {
                int id;
                if (int.TryParse(module.Trim(), out id))
                    LogModules[id] = true;
            }
        }
    }

    /// <summary>
    /// Where the log lines go: a file that every writer appends to.
    /// </summary>
    public class LogClient
    {
        private readonly object fileLock = new object();

        public string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "OutlookAddIn.log");

        public void Write(string line)
        {
            lock (fileLock)
                File.AppendAllText(FilePath, line + Environment.NewLine);
        }
    }

    public static class Utils
    {
        public static LogClient LogClient = new LogClient();

        /// <summary>
        /// Writes one log line when logging is on and the module is among the logged ones
        /// </summary>
        public static void WriteLog(Dictionary<int, bool> logModules, int moduleID, bool isEnabled, LogClient logClient, string fileName, int lineNumber, string level, string message)
        {
            bool moduleOn;
            if (!isEnabled || logModules == null || logClient == null || !logModules.TryGetValue(moduleID, out moduleOn) || !moduleOn)
                return;
            try
            {
                logClient.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + fileName + ":" + lineNumber + " " + message);
            }
            catch (IOException)
            {
            }
        }
    }
}
