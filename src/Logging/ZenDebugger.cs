/*
 * Static entry point for debug logging. Every overload formats its input and ends in Log(string).
 * Log(string) always writes to a lazily created InMemoryLogger. It also writes to a lazily created
 * FileLogger, but only when the app setting "trace-log" equals "file". The file logger writes
 * "debug.Log" without append, so the file is overwritten on the first file write of each run.
 */
namespace NorvoNia.Logging
{
    using System;
    using System.Configuration;

    public class ZenDebugger
    {
        static ZenDebugger() { }

        /// <summary>
        /// Levels passed to Log(int, string, string); both spellings name the same level.
        /// </summary>
        public static class ZenDebugLevel
        {
            public const int INFO = 1;
            public const int Info = INFO;
        }
        
        private static IEventLogger _TraceLogger;
        public static IEventLogger TraceLogger
        {
            get { 
                if(_TraceLogger == null)
                    _TraceLogger = new FileLogger("debug.Log", false); 

                return _TraceLogger; 
            }
        }

        private static IEventLogger _InMemoryLog;
        public static IEventLogger InMemoryLog
        {
            get { if (_InMemoryLog == null) _InMemoryLog = new InMemoryLogger(); return _InMemoryLog; }
        }

        private static bool DebugLoggingEnabled
        {
            // A missing key yields null, which leaves file logging off. The setting is checked on
            // every Log call.
            get { return System.Configuration.ConfigurationManager.AppSettings["trace-log"] == "file"; }
        }

        public static void Log(int level, string category, string message)
        {
            // For example, Log(1, "net", "down") writes "Level=1, Category=net, Message : down".
            ZenDebugger.Log(string.Format("Level={0}, Category={1}, Message : {2}", level.ToString(), category, message));
        }

        public static void Log(Exception e)
        {
            // Only the top-level message and stack trace are written. Inner exceptions are not
            // included here, unlike IEventLogger.Log(Exception).
            ZenDebugger.Log(e.Message + " " + (e.StackTrace != null ? e.StackTrace.ToString() : string.Empty));
        }

        public static void Log(int value)
        {
            ZenDebugger.Log(value.ToString());
        }

        public static void LogImportant(string message)
        {
            // Pads with dots to 80 characters and then upper-cases, so "sync" becomes "SYNC"
            // followed by 76 dots. Longer messages are only upper-cased.
            ZenDebugger.Log(message.PadRight(80, '.').ToUpper());
        }
        
        public static void Log(string message)
        {
            ZenDebugger.InMemoryLog.Log(message);

            if (DebugLoggingEnabled)
                ZenDebugger.TraceLogger.Log(message);
        }
    }
}
