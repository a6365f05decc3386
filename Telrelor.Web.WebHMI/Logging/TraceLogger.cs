/*
 * Writes each log line through System.Diagnostics.Trace. One shared Instance serves both as the
 * site's ILogger and as Web API's ITraceWriter. Every level method ends in Write, which formats
 * and flushes each line.
 */
using System;
using System.Net.Http;
using System.Web.Http.Tracing;

namespace Telrelor.Web.WebHMI.Logging
{
    /// <summary>
    /// Writes to the trace listeners of Web.config (the site's log file); also Web API's trace writer
    /// </summary>
    public class TraceLogger : ILogger
    {
        public static readonly TraceLogger Instance = new TraceLogger();

        private static void Write(string level, string message, Exception ex = null)
        {
            // Line layout: local time to the second, then the level, then the message. When an
            // exception is given, " - " and its ToString follow, which includes the stack trace.
            System.Diagnostics.Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, ex == null ? "" : " - " + ex));
            System.Diagnostics.Trace.Flush();
        }

        public void Debug(string message) => Write("DEBUG", message);
        /// <summary>
        /// string.Format throws FormatException when the message names more placeholders than there
        /// are args. A call with a single Exception argument binds to the Exception overload, not
        /// to this one.
        /// </summary>
        public void Debug(string message, params object[] args) => Write("DEBUG", string.Format(message, args));
        public void Debug(string message, Exception ex) => Write("DEBUG", message, ex);

        public void Info(string message) => Write("INFO", message);
        public void Info(string message, params object[] args) => Write("INFO", string.Format(message, args));
        public void Info(string message, Exception ex) => Write("INFO", message, ex);

        public void Warn(string message) => Write("WARN", message);
        public void Warn(string message, params object[] args) => Write("WARN", string.Format(message, args));
        public void Warn(string message, Exception ex) => Write("WARN", message, ex);

        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, params object[] args) => Write("ERROR", string.Format(message, args));
        public void Error(string message, Exception ex) => Write("ERROR", message, ex);

        public void Fatal(string message) => Write("FATAL", message);
        public void Fatal(string message, params object[] args) => Write("FATAL", string.Format(message, args));
        public void Fatal(string message, Exception ex) => Write("FATAL", message, ex);

        public void Trace(HttpRequestMessage request, string category, System.Web.Http.Tracing.TraceLevel level, Action<TraceRecord> traceAction)
        {
            // Off and Debug records are dropped before the record is built, so traceAction never
            // runs for them.
            if (level < System.Web.Http.Tracing.TraceLevel.Info)
            {
                return;
            }
            var record = new TraceRecord(request, category, level);
            traceAction(record);
            // The level name in upper case, e.g. Warn becomes WARN, matches the names that the
            // level methods use.
            Write(level.ToString().ToUpper(), string.Format("{0} {1} {2} {3}", category, record.Operator, record.Operation, record.Message), record.Exception);
        }
    }
}
