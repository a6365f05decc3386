using System;
using System.Runtime.InteropServices;

namespace Telrelor.Scada.Common
{
    /// <summary>
    /// Structures and helpers shared by the wrappers of the native SCADA library
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// UTC kind, so times built from it are UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Native time stamp: seconds since 1970 with milliseconds and microseconds
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct time_et
        {
            public Int32 time;
            public Int16 ms;
            public Int16 us;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SYSTEMTIME
        {
            public UInt16 Year;
            public UInt16 Month;
            public UInt16 DayOfWeek;
            public UInt16 Day;
            public UInt16 Hour;
            public UInt16 Minute;
            public UInt16 Second;
            public UInt16 Milliseconds;
        };

        /// <summary>
        /// Unicode with 32-character names to match the Windows layout; Bias, StandardBias and
        /// DaylightBias are minutes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            public Int32 Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public Int32 StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public Int32 DaylightBias;
        };

        /// <summary>
        /// A range of channels of one prefix
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CHAN_RANGE
        {
            /// <summary>
            /// Two bytes, like PREFIX_SIZE.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] prefix;
            public UInt16 from;
            public UInt16 to;
        };

        /// <summary>
        /// Converts a time_et time (seconds since 1970) to a DateTime
        /// </summary>
        public static DateTime TimeetToDateTime(this Int32 time)
        {
            return UnixEpoch.AddSeconds(time);
        }

        /// <summary>
        /// Converts a DateTime to a time_et time (seconds since 1970)
        /// </summary>
        public static Int64 DateTimeToTimeet(this DateTime dateTime)
        {
            // Dates before 1970 give 0. SpecifyKind relabels without converting, so a local time
            // is read as if it were UTC; fractional seconds are cut off by the cast.
            return dateTime < UnixEpoch ? 0 : (Int64)(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) - UnixEpoch).TotalSeconds;
        }
    }
}
