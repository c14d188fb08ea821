using System;
using System.IO;
using System.Reflection;

namespace MellaTix.Utilities
{
    /// <summary>
    /// Appends time-stamped lines to one log file per LogFile, in a Logs folder beside the
    /// assembly. A failure to write never reaches the caller.
    /// </summary>
    public static class LoggerM
    {
        public enum LogFile { AUTH, BACKUP, CORE, FILE_ACCESS_ERRORS, GRID_RECOVERY, GRID_RECOVERY_EVENTS, GRID_RECOVERY_INIT, VSS }

        static readonly object _lock = new object();

        public static void logMessage(string message, LogFile logFile)
        {
            try
            {
                lock (_lock)
                {
                    string dir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Logs");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, logFile.ToString().ToLowerInvariant() + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch { }
        }

        public static void logException(Exception e, LogFile logFile)
        {
            logMessage(e == null ? "null exception" : e.ToString(), logFile);
        }
    }
}
