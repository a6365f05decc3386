/*
 * Metadata about a log: its start and end LogTime, the data entry count and text entry size, a
 * live flag with last update time, header lines, and a latitude and longitude.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.Entities {
    /// <summary>
    /// This is a metadata class that tells us information about the log file
    /// </summary>
    public class LogFileInfo {
        public LogTime StartTime {
            get;
            set;
        }

        public LogTime EndTime {
            get;
            set;
        }

        public long NoOfDataEntries {
            get;
            set;
        }

        public long LogTextEntriesSize {
            get;
            set;
        }

        public bool IsLive {
            get;
            set;
        }

        public LogTime LastUpdate {
            get;
            set;
        }

        public List<string> Header {
            get;
            set;
        }

        /// <summary>
        /// Coordinates are float here while TreeNode holds them as decimal, so copying between the
        /// two can lose precision.
        /// </summary>
        public float Latitude {
            get;
            set;
        }

        public float Longitude {
            get;
            set;
        }
    }
}
