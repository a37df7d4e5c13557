/*
 * Base type for loggers. Subclasses supply Log(string) and Close. The shared Log(Exception) turns
 * an exception and its chain of inner exceptions into one text block and passes it to Log(string).
 * Instance reads a protected static field that starts as null.
 */
namespace NorvoNia.Logging
{
    using System;
    using System.Text;

    abstract public class IEventLogger
    {
        static IEventLogger() { }

        protected static IEventLogger _Instance = null;
        public static IEventLogger Instance { get { return _Instance; } }

        abstract public void Log(string message);
        abstract public void Close();

        public void Log(Exception ex)
        {
            if (ex == null)
                return;

            var sb = new StringBuilder();
            sb.AppendLine(ex.Message);

            if (ex.StackTrace != null)
            {
                sb.AppendLine(ex.StackTrace.ToString());
            }

            var innerEx = ex.InnerException;

            // Walks the whole InnerException chain from outermost to innermost, adding each cause
            // under an "Inner exception:" line.
            while (innerEx != null)
            {

                sb.AppendLine("Inner exception:");
                sb.AppendLine(innerEx.Message);

                if (innerEx.StackTrace != null)
                {
                    sb.AppendLine(innerEx.StackTrace.ToString());
                }

                innerEx = innerEx.InnerException;
            }

            this.Log(sb.ToString());
        }
    }
}
