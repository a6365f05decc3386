using System.Collections.Generic;

namespace Telrelor.BusinessObjects.Entities {
    /// <summary>
    /// Represents the results of a log data request
    /// It contains the start and end times, the channel values and the text entries
    /// </summary>
    public class LogDataResults<T> {
        public LogTime Start {
            get; set;
        }

        public LogTime End {
            get; set;
        }

        /// <summary>
        /// Keys use DataSourceProperties equality; T is the value shape each channel carries.
        /// </summary>
        public Dictionary<DataSourceProperties, T> ChannelValues {
            get; set;
        }

        public IEnumerable<LogTextEntry> TextEntries {
            get; set;
        }
    }
}
