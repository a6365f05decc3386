/*
 * Carries a date-time together with an integer time difference and a time zone description; every
 * member is virtual.
 */
using System;

namespace Telrelor.BusinessObjects.Entities {
    public class DateTimeAndTimeZone {
        public virtual System.DateTime DateTime {
            get;
            set;
        }

        public virtual int TimeDiff {
            get;
            set;
        }

        public virtual string TimeZoneDescription {
            get;
            set;
        }
    }
}
