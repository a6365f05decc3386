/*
 * Tests the live and log data access classes against the stub data. Live reads return values with
 * alarm states, and they raise a config-change event. Log reads return file info, raw values with
 * text entries, and bucketed open/close values. Logger info comes from a replication folder, and
 * the default export settings drive an export. The static helpers build channel descriptors on
 * server "." and log times as minute offsets from T0, so every expected time below is T0 plus a
 * number of minutes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.Entities.DataExport;
using Telrelor.BusinessObjects.Logging;
using Telrelor.DataAccess.ScadaPro;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// 003's live and log data access over the SCADA stand-in
    /// </summary>
    public class DataAccessTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 1);
        static DataSourceProperties Channel(string prefix, int number) => new DataSourceProperties { Server = ".", Prefix = prefix, Number = number };
        static LogTime At(int minutes) => new LogTime { DateTime = T0.AddMinutes(minutes) };

        /// <summary>
        /// StubData.Folder is read and the result discarded; only evaluating the property before
        /// each test matters here.
        /// </summary>
        public DataAccessTests() { _ = StubData.Folder; }

        [Fact]
        public void LiveValuesCarryAlarmStatesAndConfigsAreSentWhenTheyChange()
        {
            var live = new LiveDataAccess(".");
            var sent = new List<List<ChannelConfig>>();
            // Each event delivery is kept, so the number of entries in sent shows how many times
            // configs were sent.
            live.ChannelConfigChanged += (da, configs) => sent.Add(configs);
            var channels = new List<DataSourceProperties> { Channel("A", 1), Channel("A", 2), Channel("D", 1) };

            var values = live.GetChannelValues(channels, false);
            Assert.Equal(512.5f, values[0].Value);
            Assert.Equal((true, "AHI", "Temp high"), (values[1].IsInAlarm, values[1].AlertState, values[1].AlarmMessage));
            Assert.Equal("OPEN", values[2].Value);
            // The first read sends one list holding one config per requested channel, in the order
            // requested.
            Assert.Equal(new[] { "PT-101", "TT-102", "XV-201" }, sent.Single().Select(c => c.Tag));
            Assert.Equal("degF", ((AnalogChannelProperties)sent[0][1].Properties).units);

            live.GetChannelValues(channels, false);
            Assert.Single(sent);
            // Moving the file's last-write time forward makes the next read send configs again;
            // the unchanged second read above sent nothing.
            File.SetLastWriteTime(StubData.In("channels.txt"), DateTime.Now.AddMinutes(5));
            live.GetChannelValues(channels, false);
            Assert.Equal(2, sent.Count);
        }

        [Fact]
        public void LogInfoValuesAndTextEntriesComeFromTheLog()
        {
            var log = new LogDataAccess(StubData.In("LOGGED_DATA"));
            var info = log.GetLogFileInfo(1);
            // The log holds one entry per minute, so 180 entries run from T0 to T0 plus 179
            // minutes.
            Assert.Equal((T0, T0.AddMinutes(179), 180L, false), (info.StartTime.DateTime, info.EndTime.DateTime, info.NoOfDataEntries, info.IsLive));
            Assert.Equal(new[] { "Site: Permian Pad 7", "Logger: Main" }, info.Header);

            var a3 = Channel("A", 3);
            var raw = log.GetChannelValues(1, new[] { a3 }, At(10), At(12));
            // Both ends of the range are included: minutes 10, 11 and 12 give three A3 values,
            // rising by 0.5 per minute.
            Assert.Equal(new[] { 1205f, 1205.5f, 1206f }, raw.ChannelValues[a3].Values);
            Assert.Equal("Operator started pump", raw.TextEntries.Single().Text);

            // The 180 minutes are split into 3 buckets of 60 minutes each. Bucket 1 opens at
            // minute 60 with 1230 and closes at minute 119 with 1259.5.
            var ohlc = log.GetFilteredChannelValues(1, new[] { a3 }, At(0), At(180), 3, true).ChannelValues[a3].ToList();
            Assert.Equal(3, ohlc.Count);
            Assert.Equal((1230f, 1259.5f, T0.AddMinutes(60), T0.AddMinutes(119)), (ohlc[1].Open, ohlc[1].Close, ohlc[1].OpenTime.DateTime, ohlc[1].CloseTime.DateTime));

            // With a null start time this call yields null.
            Assert.Null(log.GetLastFilteredChannelValue(1, new[] { a3 }, null, At(180), 10));
            Assert.Null(new LogDataAccess(StubData.In("REPLICATION")).GetLoggerInfo());
            // The replication root gives no logger info, and asking it for log file info throws
            // instead of returning null.
            Assert.Throws<LogFileException>(() => new LogDataAccess(StubData.In("REPLICATION")).GetLogFileInfo(1));
        }

        [Fact]
        public void LoggerInfoGivesHeaderLiveStateAndLastUpdate()
        {
            var info = new LogDataAccess(StubData.In("REPLICATION", "NorthAmerica", "USA", "Acme", "LOGGED_DATA", "Permian", "Pad7")).GetLoggerInfo();
            Assert.Equal(new[] { "Logger Pad7", "Customer: Acme" }, info.Header);
            Assert.Equal((true, T0.AddMinutes(290)), (info.IsLive, info.LastUpdated));
        }

        [Fact]
        public void DefaultExportSettingsAreReadAndTheLogIsExportedWithTheSettingsPosted()
        {
            var log = new LogDataAccess(StubData.In("LOGGED_DATA"));
            Settings settings = log.GetDefaultDataExportSettings(1);
            Assert.Equal((FileTypes.csv, ",", 10), (settings.Destination.FileType, settings.Destination.Delimiter, settings.Destination.ValueWidth));
            Assert.Equal(new[] { "Pressures" }, settings.Source.AvailableChannelLists);

            settings.Source.ExportChannelSelection = ExportSelection.SelectedChannels;
            settings.Content.ChannelsToExport = new List<ChannelRange> { new ChannelRange { ChannelPrefix = "A", From = 3, To = 3 } };
            settings.Source.UseStopDate = true;
            settings.Source.ToDate = T0;
            settings.Destination.Delimiter = ";";
            // The settings limit the export to channel A3 and stop at T0, and the delimiter was
            // changed to a semicolon.
            string file = log.GenerateExportData(settings);

            Assert.EndsWith(".csv", file);
            // The stop date T0 leaves a single row. Each value is padded to the width of 10 with
            // two decimals, so 1200 becomes three spaces followed by 1200.00.
            Assert.Equal("Date/Time;A3\r\n2026-12-01 00:00:00;   1200.00\r\n", File.ReadAllText(file));
        }
    }
}
