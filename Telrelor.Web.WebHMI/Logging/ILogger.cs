/*
 * Declares a logging contract that extends Web API's ITraceWriter, so one implementation can also
 * take Web API trace records. Each of five severity levels has three overloads: a plain message, a
 * format string with arguments, or a message with an exception.
 */
using System;
using System.Web.Http.Tracing;

namespace Telrelor.Web.WebHMI.Logging
{
    public interface ILogger : ITraceWriter
    {
		void Debug(string message);
		void Debug(string message, params object[] args);
		void Debug(string message, Exception ex);

		void Info(string message);
	    void Info(string message, params object[] args);
		void Info(string message, Exception ex);

		void Warn(string message);
		void Warn(string message, params object[] args);
		void Warn(string message, Exception ex);

		void Error(string message);
		void Error(string message, params object[] args);
		void Error(string message, Exception ex);

		void Fatal(string message);
		void Fatal(string message, params object[] args);
		void Fatal(string message, Exception ex);
    }
}
