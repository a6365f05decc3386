/*
 * Reads one log folder, fixed at construction, through the native archive store: summary info with
 * header and position, logger state, raw or bucketed channel series with their text entries, and
 * data export. The series reads first call ReadCounts for the range to learn how many logs and how
 * much text it holds, and size their buffers from that. They then read one flat value array that
 * places each time's channel values side by side. Results are keyed by the requested
 * DataSourceProperties objects, in request order. A failed info read throws LogFileException,
 * while GetLoggerInfo returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AutoMapper;
using Telrelor.BusinessObjects.DataAccess;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.Entities.DataExport;
using Telrelor.BusinessObjects.Logging;
using Telrelor.Scada.Infrastructure.DataPoint;
using Telrelor.Scada.Replays;
using Telrelor.Scada.Replays.DataExport;
using Telrelor.Scada.Replication;
using Common = Telrelor.Scada.Common.Common;
using LogTime = Telrelor.BusinessObjects.Entities.LogTime;

namespace Telrelor.DataAccess.ScadaPro
{
    /// <summary>
    /// Reads the data of one log (a log folder) through the SCADA archive
    /// </summary>
    public class LogDataAccess : ILogDataAccess
    {
        private readonly string logFilePath;

        public LogDataAccess(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        public LogFileInfo GetLogFileInfo(int connectionID, LogTime start, LogTime end)
        {
            return ReadInfo(connectionID, start, end);
        }

        public LogFileInfo GetLogFileInfo(int connectionID)
        {
            // Null bounds let the store report the log's own first and last times.
            return ReadInfo(connectionID, null, null);
        }

        /// <summary>
        /// The log's first/last times (those not given), its number of logs and text size between them, and its live flag
        /// </summary>
        private LogFileInfo ReadCounts(int connectionID, LogTime start, LogTime end)
        {
            // A missing bound becomes a default time_et, and its flag below is false, so the store
            // does not use it.
            var startTime = start == null ? new Common.time_et() : Converters.TimeEt(start);
            var stopTime = end == null ? new Common.time_et() : Converters.TimeEt(end);
            uint logs = 0, textSize = 0;
            bool live = false;
            // The times are passed by ref and come back as the range actually covered; the log
            // count, text size and live flag are outputs only.
            if (!Store.StoreGetInfo(connectionID, logFilePath, start != null, ref startTime, end != null, ref stopTime, ref logs, ref textSize, ref live))
            {
                throw new LogFileException(string.Format("Failed to read the information of the log '{0}'", logFilePath));
            }
            // LastUpdate is taken from the end time that the store read back.
            return new LogFileInfo { StartTime = startTime.Time(), EndTime = stopTime.Time(), LastUpdate = stopTime.Time(), NoOfDataEntries = logs, LogTextEntriesSize = textSize, IsLive = live };
        }

        private LogFileInfo ReadInfo(int connectionID, LogTime start, LogTime end)
        {
            var info = ReadCounts(connectionID, start, end);
            string header = "";
            // 4096 is passed by ref as the header's size. If the call leaves header unchanged, it
            // stays empty and the split list below is empty.
            uint headerSize = 4096;
            Store.StoreGetTextSection(connectionID, logFilePath, "header", ref header, ref headerSize);
            float latitude = 0, longitude = 0;
            Replication.GetReplicationPosition(".", logFilePath, "", ref latitude, ref longitude);

            // Splitting on both CR and LF with empty entries removed turns "A\r\nB" into two
            // lines, with no blank line between them.
            info.Header = header.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            info.Latitude = latitude;
            info.Longitude = longitude;
            return info;
        }

        /// <summary>
        /// The logger's header, live state and time of last update; null when the path holds no log
        /// </summary>
        public LoggerInfo GetLoggerInfo()
        {
            var start = new Common.time_et();
            var stop = new Common.time_et();
            uint logs = 0, textSize = 0;
            bool live = false;
            // Connection 0 with both bounds unused asks about the whole log. A false result is
            // treated as no log at the path and is reported as null instead of an exception.
            if (!Store.StoreGetInfo(0, logFilePath, false, ref start, false, ref stop, ref logs, ref textSize, ref live))
            {
                return null;
            }

            int status = 0;
            var lastUpdate = new Common.SYSTEMTIME();
            // The ?? keeps the Split below from running on null.
            string header = Replication.GetReplicationLoggerHeader(".", logFilePath, "", ref status, ref lastUpdate) ?? "";
            // IsLive is true for any nonzero status. LastUpdated is null when the store leaves the
            // year at zero.
            return new LoggerInfo
            {
                Header = header.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                IsLive = status != 0,
                LastUpdated = lastUpdate.Year > 0 ? lastUpdate.ToDateTime() : (DateTime?)null
            };
        }

        public LogDataResults<Dictionary<LogTime, float>> GetChannelValues(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime start, LogTime end)
        {
            // Materialised once so that index c names the same channel when the buffer is filled
            // and when it is read back.
            var channels = requestCollection.ToList();
            var info = ReadCounts(connectionId, start, end);
            var startTime = Converters.TimeEt(start);
            var stopTime = Converters.TimeEt(end);
            uint noLogs = (uint)info.NoOfDataEntries, textSize = (uint)info.LogTextEntriesSize;
            // Values are stored time-major: log i, channel c sits at i × count + c. With two
            // channels, log 3's second channel is at index 7.
            var times = new Common.time_et[noLogs];
            var values = new float[noLogs * channels.Count];
            string text = null;
            bool live = false;
            // noLogs comes back as the number of logs actually read, and only that many are used
            // below.
            Store.StoreGetChannelSeries(connectionId, logFilePath, true, ref startTime, true, ref stopTime, ChannelString(channels), ref noLogs, ref times, ref values, ref text, ref textSize, ref live);

            var results = new Dictionary<DataSourceProperties, Dictionary<LogTime, float>>();
            for (int c = 0; c < channels.Count; c++)
            {
                results[channels[c]] = Enumerable.Range(0, (int)noLogs).ToDictionary(i => times[i].Time(), i => values[i * channels.Count + c]);
            }
            return new LogDataResults<Dictionary<LogTime, float>> { Start = start, End = end, ChannelValues = results, TextEntries = ReadTextEntries(text) };
        }

        public LogDataResults<IEnumerable<OHLCValue>> GetFilteredChannelValues(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime start, LogTime end, uint noOfSamples, bool getLogTextEntries)
        {
            var channels = requestCollection.ToList();
            var info = ReadCounts(connectionId, start, end);
            var startTime = Converters.TimeEt(start);
            var stopTime = Converters.TimeEt(end);
            // At least one sample keeps the buffers non-empty. noLogs starts at the buffer
            // capacity and comes back as the number of buckets filled.
            uint samples = Math.Max(noOfSamples, 1), noLogs = samples, textSize = (uint)info.LogTextEntriesSize;
            var times = new time_et_open_close[samples];
            // Laid out as in GetChannelValues: bucket i, channel c sits at i × count + c, each
            // with open, high, low and close values.
            var values = new fvalue_open_close[samples * channels.Count];
            string text = null, channelString = ChannelString(channels);
            bool live = false;
            Store.StoreGetGraphFilteredChannelValues(connectionId, logFilePath, true, ref startTime, true, ref stopTime, ref channelString, samples, ref noLogs, ref times, ref values, ref text, ref textSize, ref live);

            var results = new Dictionary<DataSourceProperties, IEnumerable<OHLCValue>>();
            for (int c = 0; c < channels.Count; c++)
            {
                results[channels[c]] = Enumerable.Range(0, (int)noLogs).Select(i =>
                {
                    var v = values[i * channels.Count + c];
                    // Each bucket carries its own open and close times, which all channels share.
                    return new OHLCValue(times[i].open.Time(), times[i].close.Time(), v.open, v.high, v.low, v.close);
                }).ToList();
            }
            // Text entries are parsed only when asked for; otherwise the list is empty.
            return new LogDataResults<IEnumerable<OHLCValue>>
            {
                Start = start,
                End = end,
                ChannelValues = results,
                TextEntries = getLogTextEntries ? ReadTextEntries(text) : new List<LogTextEntry>()
            };
        }

        /// <summary>
        /// The values logged since the start time, reduced to the given number of buckets; null while there is no start time
        /// </summary>
        public LogDataResults<IEnumerable<OHLCValue>> GetLastFilteredChannelValue(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime startTime, LogTime endTime, int resolution)
        {
            // If either bound is missing, the method returns null without reading the log.
            if (startTime == null || endTime == null)
            {
                return null;
            }
            // A resolution of 0 or less becomes one bucket, and text entries are not parsed.
            return GetFilteredChannelValues(connectionId, requestCollection, startTime, endTime, (uint)Math.Max(resolution, 1), false);
        }

        /// <summary>
        /// The export settings of the .webhmi.mec next to the log (or of the defaults folder), with the channel lists at hand
        /// </summary>
        public Settings GetDefaultDataExportSettings(int userId)
        {
            var settings = ExportMapper.Map<Settings>(Store.ReadDataExportSettingsRelativeToLog(logFilePath));
            settings.Source.AvailableChannelLists = Store.GetChannelLists(logFilePath);
            return settings;
        }

        /// <summary>
        /// Exports the log with the given settings
        /// </summary>
        /// <returns>the path of the exported file</returns>
        public string GenerateExportData(Settings settings)
        {
            return Store.ExportData(ExportMapper.Map<DataExportSettings>(settings), logFilePath);
        }

        /// <summary>
        /// One mapper is shared by all instances. It builds maps on demand for type pairs that are
        /// not configured, and it does not report unmapped inline members as errors.
        /// </summary>
        private static readonly IMapper ExportMapper = new MapperConfiguration(cfg => { cfg.CreateMissingTypeMaps = true; cfg.ValidateInlineMaps = false; }).CreateMapper();

        private static string ChannelString(IEnumerable<DataSourceProperties> channels)
        {
            // Only the first string of the sequence is used, or "" when the sequence yields none.
            return channels.BuildChannelString(int.MaxValue).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Text entries as the archive hands them: "seconds[.fraction]\ttext" a line
        /// </summary>
        private static List<LogTextEntry> ReadTextEntries(string text)
        {
            // Example: "1700000000.25\tPump on" gives 1700000000 s, 250 ms and the text "Pump on".
            // Lines are split at the first tab only, so later tabs stay in the text, and lines
            // without a tab are dropped. The number is parsed with the invariant culture, so "."
            // is the decimal point and an unparsable number throws.
            return (text ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => new LogTextEntry
                {
                    Time = BusinessObjects.Converters.UnixTimeMilisecondsToLogTime((long)Math.Round(double.Parse(parts[0], CultureInfo.InvariantCulture) * 1000)),
                    Text = parts[1]
                }).ToList();
        }
    }
}
