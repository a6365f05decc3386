/*
 * Timestamp stored as whole Unix seconds plus separate millisecond and microsecond counts;
 * DateTime rebuilds a DateTime from the first two, and CompareTo orders instances by that rebuilt
 * value.
 */
using System;

namespace Telrelor.BusinessObjects.Entities {
    /// <summary>
    /// A class to represent a logtime
    /// We store the timestamp in seconds, and the miliseconds+microseconds
    /// </summary>
    public class LogTime : IComparable {
        public DateTime DateTime {
            get {
                return Converters.UnixTimeStampToDateTime(UnixTimeSeconds).AddMilliseconds(MiliSeconds);
            }
            set {
                UnixTimeSeconds = Converters.ToUnixTimestamp(value);
                MiliSeconds = Convert.ToInt16(value.Millisecond);
            }
        }

        public Int64 UnixTimeSeconds {
            get;
            set;
        }

        public Int16 MiliSeconds {
            get;
            set;
        }

        public Int16 MicroSeconds {
            get;
            set;
        }

        /// <summary>
        /// MicroSeconds is ignored here, so two times differing only there compare as equal; a
        /// non-LogTime argument throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) {
            LogTime otherTime = (LogTime)obj;
            return this.DateTime.CompareTo(otherTime.DateTime);
        }
    }
}
