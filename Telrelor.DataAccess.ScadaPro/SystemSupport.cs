using System;
using Telrelor.BusinessObjects.Entities;
using Telrelor.Scada.Replays;
using Telrelor.Scada.Replication;
using Common = Telrelor.Scada.Common.Common;

namespace Telrelor.DataAccess.ScadaPro
{
    /// <summary>
    /// System information of the SCADA server
    /// </summary>
    public static class SystemSupport
    {
        /// <summary>
        /// The server's date and time (UTC), its offset from UTC in minutes and its time zone name
        /// </summary>
        public static DateTimeAndTimeZone GetSystemDateTimeAndTimeZone(int connectionId, string server)
        {
            var time = new Common.time_et();
            var zone = new Common.TIME_ZONE_INFORMATION();
            // The native call fills both structures in place, which is why they are created first
            // and passed by ref.
            Store.StoreGetSystemTimeAndTimeZoneInfo(connectionId, server, ref time, ref zone);
            return new DateTimeAndTimeZone
            {
                DateTime = time.Time().DateTime,
                TimeDiff = -zone.Bias,
                TimeZoneDescription = zone.StandardName
            };
        }

        public static string GetProductName()
        {
            return Replication.GetProductName();
        }
    }
}
