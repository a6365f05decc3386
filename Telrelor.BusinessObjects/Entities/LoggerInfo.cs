/*
 * Logger summary: header lines as an array, a live flag, and a nullable last-update time that is
 * null until set.
 */
using System;

namespace Telrelor.BusinessObjects.Entities {
    public class LoggerInfo {
        public string[] Header {
            get;
            set;
        }

        public bool IsLive {
            get;
            set;
        }

        public DateTime? LastUpdated {
            get;
            set;
        }
    }
}
