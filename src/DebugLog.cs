using System;
using System.IO;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// Appends time-stamped lines to FTSWTool.log beside the executable. Info lines are written
    /// at level Info and above, error lines at Error and above, debug lines only at Debug.
    /// </summary>
    static class DebugLog
    {
        private static readonly string LOG_FILENAME = @"FTSWTool.log";

        private static readonly object lockObject = new object();

        private static DebugLevel debugLevel = DebugLevel.NotTrace;

        private static string logFilePath = String.Empty;

        private static void Trace(DebugLevel minLevel, string tag, string message)
        {
            // The read thread traces too, so writes are serialised.
            lock(lockObject)
            {
                if(debugLevel == DebugLevel.NotTrace || debugLevel < minLevel)
                {
                    return;
                }

                try
                {
                    string line = String.Format(@"{0} [{1}] {2}{3}", DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss.fff"), tag, message, Environment.NewLine);
                    File.AppendAllText(logFilePath, line);
                }
                catch(Exception)
                {
                    // A log that can't be written must not stop the tool.
                }
            }
        }

        public static void Initialize(DebugLevel level)
        {
            lock(lockObject)
            {
                debugLevel = level;
                logFilePath = Path.Combine(Application.StartupPath, LOG_FILENAME);
            }
        }

        public static void TraceInfo(string message)
        {
            Trace(DebugLevel.Info, @"INF", message);
        }

        public static void TraceErr(string message)
        {
            Trace(DebugLevel.Error, @"ERR", message);
        }

        public static void TraceDbg(string message)
        {
            Trace(DebugLevel.Debug, @"DBG", message);
        }
    }
}
