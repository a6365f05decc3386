using System;

namespace Telrelor.BusinessObjects.Logging
{
    /// <summary>
    /// A log file could not be read
    /// </summary>
    public class LogFileException : Exception
    {
        /// <summary>
        /// Holds only a message; no inner exception is kept.
        /// </summary>
        public LogFileException(string message) : base(message)
        {
        }
    }
}
