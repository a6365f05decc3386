/*
 * Converts between Unix times in seconds or milliseconds, DateTimes and LogTimes (whole seconds
 * plus a millisecond part), and maps a channel's configuration to the UI's data point config.
 * Every time conversion counts from the one UTC epoch field. The DateTime-taking methods relabel
 * their input as UTC without shifting it, so a local DateTime is read as though its clock reading
 * were UTC.
 */
using System;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.UI;

namespace Telrelor.BusinessObjects
{
    /// <summary>
    /// Conversions between Unix times, DateTimes and LogTimes, and from entities to UI objects
    /// </summary>
    public static class Converters
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }

        public static long ToUnixTimestamp(DateTime dateTime)
        {
            // Floor rounds toward minus infinity, so half a second before the epoch gives -1
            // rather than 0.
            return (long)Math.Floor((DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) - UnixEpoch).TotalSeconds);
        }

        public static long ToUnixTimestampMiliseconds(DateTime dateTime)
        {
            return (long)Math.Floor((DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) - UnixEpoch).TotalMilliseconds);
        }

        public static long ToUnixTimestampMiliseconds(LogTime logTime)
        {
            // Example: 1700000000 s and 250 ms give 1700000000250.
            return logTime.UnixTimeSeconds * 1000 + logTime.MiliSeconds;
        }

        public static DateTime UnixTimeMilisecondsToDateTime(long unixTimeInMs)
        {
            return UnixEpoch.AddMilliseconds(unixTimeInMs);
        }

        public static LogTime UnixTimeMilisecondsToLogTime(long unixTimeInMs)
        {
            // Dividing by the decimal 1000m keeps the fraction for Floor, so -1500 ms gives -2 s
            // and 500 ms. The millisecond part therefore always stays in 0..999 and fits the short
            // cast below.
            long seconds = (long)Math.Floor(unixTimeInMs / 1000m);
            return new LogTime { UnixTimeSeconds = seconds, MiliSeconds = (short)(unixTimeInMs - seconds * 1000) };
        }

        /// <summary>
        /// A value for the page: NaN and infinities become null
        /// </summary>
        public static double? ToNullableDouble(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? (double?)null : value;
        }

        /// <summary>
        /// The configuration of a channel as the data point that shows it presents it
        /// </summary>
        public static DataPointConfig ToUIConfig(ChannelConfig config, string dataPointId)
        {
            // The as casts give null when the properties are of the other kind, which leaves the
            // units or the on/off texts null.
            var analog = config.Properties as AnalogChannelProperties;
            var digital = config.Properties as DigitalChannelProperties;
            return new DataPointConfig
            {
                DataPointId = dataPointId,
                Identifier = config.ChannelIdentifier,
                Tag = config.Tag,
                Description = config.Description,
                Units = analog != null ? analog.units : null,
                OnText = digital != null ? digital.on_desc : null,
                OffText = digital != null ? digital.off_desc : null,
                IsAnalog = config.IsAnalog,
                Disabled = config.Disabled
            };
        }
    }
}
