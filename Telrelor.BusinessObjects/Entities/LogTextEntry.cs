namespace Telrelor.BusinessObjects.Entities {
    /// <summary>
    /// A class to represent a particular log text entry
    /// </summary>
    public class LogTextEntry {
        /// <summary>
        /// The time of the log text entry
        /// </summary>
        public LogTime Time {
            // LogTime compares by its DateTime, so entries sort by Time.
            get;
            set;
        }

        /// <summary>
        /// The actual log text
        /// </summary>
        public string Text {
            get;
            set;
        }
    }
}
