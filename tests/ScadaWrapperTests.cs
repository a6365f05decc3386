/*
 * Calls the static SCADA wrappers against the stub server "." and the sample data under StubData.
 * These cover channels, system requests, text substitution, log stores, data export and
 * replication. Results come back through ref arguments, as lists, or as arrays sized by the
 * caller. Several checks rest on the sample log: one entry per minute from T0 for 180 minutes, A3
 * rising 0.5 per minute from 1200, and A1 equal to 500 plus 40 times the sine of the minute
 * divided by 15. Writes change the stub files, so channels.txt is restored from the repository
 * copy where later reads need the sample values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrelor.Scada.Channels;
using Telrelor.Scada.Infrastructure.DataPoint;
using Telrelor.Scada.Replays;
using Telrelor.Scada.Replays.DataExport;
using Telrelor.Scada.SubstituteText;
using Xunit;
using static Telrelor.Scada.Common.Common;
using Repl = Telrelor.Scada.Replication.Replication;
using Sys = Telrelor.Scada.SystemRequests.SystemRequests;

namespace Telrelor.Tests
{
    /// <summary>
    /// The 007 wrappers over the SCADA stand-in and its sample data
    /// </summary>
    public class ScadaWrapperTests
    {
        const int T0 = 1796083200; // first log of the sample log, 2026-12-01 00:00 UTC
        static string Log => StubData.In("LOGGED_DATA");
        static string Pad7 => StubData.In("REPLICATION", "NorthAmerica", "USA", "Acme", "LOGGED_DATA", "Permian", "Pad7");

        /// <summary>
        /// This repository copy of channels.txt is used to put the sample values back after writes.
        /// </summary>
        static string SampleChannels => Path.Combine(StubData.Repository, "stubs", "data", "channels.txt");

        public ScadaWrapperTests() { _ = StubData.Folder; }

        [Fact]
        public void ChannelValuesCarryAlarmAndErrorStatesFromTheLimits()
        {
            var times = new List<time_et>();
            var status = new List<D_STATUS>();
            var values = new List<float>();
            // The request lists a prefix followed by its channel numbers, so here it asks for A1,
            // A2, A4 and D1. Four values and four statuses come back, but only two times.
            Channels.GetChannelValues(".", "A,1,2,4,D,1", ref times, ref status, ref values);

            Assert.Equal(2, times.Count);
            Assert.Equal(new[] { 512.5f, 165.25f }, values.Take(2));
            Assert.Equal((1, 0, 0), (status[0].an_dig, status[0].alarm, status[0].error_status));
            Assert.Equal(1, status[1].alarm);
            // A4 reads as NaN with error_status 1, and D1 is digital (an_dig 0) with status 1 and
            // value 1.
            Assert.True(float.IsNaN(values[2]) && status[2].error_status == 1);
            Assert.Equal((0, 1, 1f), (status[3].an_dig, status[3].status, values[3]));
        }

        [Fact]
        public void ChannelConfigsAreParsedFromTheNativeLayout()
        {
            var times = new List<time_et>();
            var configs = new List<CHAN_CONFIG>();
            Channels.GetChannelConfigs(".", "A,2,D,1", ref times, ref configs);

            var an = configs[0];
            Assert.Equal(("TT-102", "Flow line temperature", 0), (an.tag, an.desc, an.type));
            // The warning limits are held in separate fields from the alarm limits, so both pairs
            // are checked.
            Assert.Equal(("degF", 150f, 0f, 1), (an.chan.an.units, an.chan.an.al_high, an.chan.an.al_low, an.chan.an.al_hi_on));
            Assert.Equal(("Temp high", "Temp low"), (an.chan.an.al_hi_message, an.chan.an.al_lo_message));
            Assert.Equal((120f, 10f), (an.chan.an.wn_high, an.chan.an.wn_low));
            var dig = configs[1];
            Assert.Equal((1, "OPEN", "CLOSED", "Valve closed"), (dig.type, dig.chan.dig.on_desc, dig.chan.dig.off_desc, dig.chan.dig.al_message));

            var many = new List<CHAN_CONFIG>();
            // One config comes back per requested channel, in request order: 200 here, with index
            // 1 being A2.
            Channels.GetChannelConfigs(".", "A," + string.Join(",", Enumerable.Range(1, 200)), ref times, ref many);
            Assert.Equal((200, "TT-102"), (many.Count, many[1].tag));

            string sources = null;
            // The sources come back as a comma-separated list of prefixes.
            Channels.GetChannelSources(".", ref sources);
            Assert.Equal("A,D", sources);
        }

        [Fact]
        public void RemoteWritesAreReadBack()
        {
            float value = 950f;
            // Returns the number of channels written: 1 here, and 0 for the channel 99 below.
            Assert.Equal(1, Channels.RemWriteAn(".", "A", 3, 3, ref value));
            var off = new D_STATUS { status = 0 };
            Channels.RemWriteDig(".", "D", 2, 2, ref off);
            var config = new CHAN_CONFIG();
            Channels.RemReadConfig(".", "A", 3, 3, ref config);
            // Enabling the high alarm at 900 makes the earlier write of 950 read back as in alarm.
            config.chan.an.al_hi_on = 1;
            config.chan.an.al_high = 900f;
            Channels.RemWriteConfig(".", "A", 3, 3, ref config);

            float read = 0;
            Channels.RemReadAn(".", "A", 3, 3, ref read);
            var an = new D_STATUS();
            Channels.RemReadStat(".", "A", 3, 3, ref an);
            // dig starts at 1, so reading back 0 shows the stored status replaced it.
            var dig = new D_STATUS { status = 1 };
            Channels.RemReadStat(".", "D", 2, 2, ref dig);
            Assert.Equal((950f, 1, 0), (read, an.alarm, dig.status));
            Assert.Equal("FT-103", config.tag);
            Assert.Equal(0, Channels.RemWriteAn(".", "A", 99, 99, ref value));
        }

        [Fact]
        public void ArrayFormsReadAndWriteARangeOfChannels()
        {
            string channels = StubData.In("channels.txt");
            // The writes below change channels.txt, so it is reset from the repository copy here
            // and again in the finally block.
            File.Copy(SampleChannels, channels, true);
            try
            {
                var values = new float[3];
                var configs = new CHAN_CONFIG[2];
                var statuses = new D_STATUS[2];
                // The array forms take a first and last channel and fill the caller's array in
                // that order. RemReadAn returns the count read, 3 for A1 to A3.
                Assert.Equal(3, Channels.RemReadAn(".", "A", 1, 3, ref values));
                Channels.RemReadConfig(".", "A", 1, 2, ref configs);
                Channels.RemReadStat(".", "D", 1, 2, ref statuses);
                Assert.Equal(new[] { 512.5f, 165.25f, 1250.125f }, values);
                Assert.Equal(("PT-101", "degF", 1, 0), (configs[0].tag, configs[1].chan.an.units, statuses[0].status, statuses[1].status));

                values = new[] { 11f, 22f };
                // Only the second config's units change, and writing both configs back must keep
                // the first config's tag.
                configs[1].chan.an.units = "degC";
                statuses = new[] { new D_STATUS { status = 0 }, new D_STATUS { status = 1 } };
                Assert.Equal(2, Channels.RemWriteAn(".", "A", 1, 2, ref values));
                Channels.RemWriteConfig(".", "A", 1, 2, ref configs);
                Channels.RemWriteDig(".", "D", 1, 2, ref statuses);

                values = new float[2];
                configs = new CHAN_CONFIG[2];
                statuses = new D_STATUS[2];
                Channels.RemReadAn(".", "A", 1, 2, ref values);
                Channels.RemReadConfig(".", "A", 1, 2, ref configs);
                Channels.RemReadStat(".", "D", 1, 2, ref statuses);
                Assert.Equal(new[] { 11f, 22f }, values);
                Assert.Equal(("PT-101", "degC", 0, 1), (configs[0].tag, configs[1].chan.an.units, statuses[0].status, statuses[1].status));
            }
            finally
            {
                File.Copy(SampleChannels, channels, true);
            }
        }

        [Fact]
        public void ARemoteWriteLeavesTheOtherChannelsAsTheyWere()
        {
            // Resets the channel file first, so A3 holds its sample value before only A1 is
            // written.
            File.Copy(SampleChannels, StubData.In("channels.txt"), true);
            float pressure = 512.5f, flow = 0;
            Channels.RemWriteAn(".", "A", 1, 1, ref pressure);
            Channels.RemReadAn(".", "A", 3, 3, ref flow);
            Assert.Equal(1250.125f, flow);
        }

        [Fact]
        public void SystemRequestsReportStatusTimeAndZone()
        {
            Sys.DisableSystem(".");
            // Disabling and then enabling the system makes its status read 0 and then 1.
            Assert.Equal(0, Sys.GetSystemStatus("."));
            Sys.EnableSystem(".");
            Assert.Equal(1, Sys.GetSystemStatus("."));

            var time = new time_et();
            var zone = new TIME_ZONE_INFORMATION();
            Assert.Equal(1, Sys.GetSystemTimeAndTimeZoneInfo(".", ref time, ref zone));
            // The returned time must be within one minute of UtcNow, and the zone's standard name
            // is UTC's.
            Assert.InRange(time.time.TimeetToDateTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("Coordinated Universal Time", zone.StandardName);
        }

        [Fact]
        public void TextIsSubstitutedWithProductServerAndChannelValues()
        {
            string text = null, path = null;
            // %p and %s expand to the product and server names, while {A1} and {D1} expand to
            // channel values, with D1 shown as its on text.
            Substitute.SubstituteDelimitedText(".", ref text, "%p on %s: {A1} psi, valve {D1}", 256);
            Substitute.SubstituteTextPath(".", ref path, @"C:\%p\WEBHMI", 256);
            Assert.Equal("ScadaPro on LOCALHOST: 512.5 psi, valve OPEN", text);
            // The path form maps the product folder onto the stub data folder.
            Assert.Equal(StubData.In("WEBHMI"), path);
        }

        [Fact]
        public void StoreInfoGivesTheFirstAndLastTimesAndCountOfALog()
        {
            time_et start = new time_et(), stop = new time_et();
            uint logs = 0, textSize = 0;
            bool live = true;
            Assert.True(Store.StoreGetInfo(1, Log, false, ref start, false, ref stop, ref logs, ref textSize, ref live));
            // 180 logs, with the first at T0 and the last 179 minutes later, in seconds.
            Assert.Equal((T0, T0 + 179 * 60, 180u, false), (start.time, stop.time, logs, live));
            Assert.True(textSize > 0);

            // A log folder that does not exist makes StoreGetInfo return false.
            Assert.False(Store.StoreGetInfo(1, StubData.In("NO_SUCH_LOG"), false, ref start, false, ref stop, ref logs, ref textSize, ref live));
        }

        [Fact]
        public void StoreSeriesReturnsTheLoggedValuesAndTextBetweenTheTimesAsked()
        {
            time_et start = new time_et { time = T0 + 10 * 60 }, stop = new time_et { time = T0 + 20 * 60 };
            uint noLogs = 100, textSize = 1024;
            var times = new time_et[100];
            var values = new float[200];
            string text = null;
            bool live = false;
            // With A,1,D,1 each log gives two values, so values holds A1 then D1 for each log in
            // turn. noLogs goes in as the capacity of 100 and comes back as the count read.
            Store.StoreGetChannelSeries(1, Log, true, ref start, true, ref stop, "A,1,D,1", ref noLogs, ref times, ref values, ref text, ref textSize, ref live);

            // Minutes 10 to 20, with both ends included, give 11 logs.
            Assert.Equal(11u, noLogs);
            Assert.Equal(T0 + 600, times[0].time);
            // A1 at minute 10 is 500 + 40·sin(10/15), which is compared to two decimal places.
            Assert.Equal(500 + 40 * Math.Sin(10 / 15.0), values[0], 2);
            Assert.Equal(1f, values[1]);
            // Each text entry is the time in seconds with three decimals, a tab, the message and a
            // newline; minute 10 is 1796083800.
            Assert.Equal("1796083800.000\tOperator started pump\n", text);
        }

        [Fact]
        public void FilteredSeriesReducesEachBucketToOpenHighLowClose()
        {
            time_et start = new time_et { time = T0 }, stop = new time_et { time = T0 + 180 * 60 };
            uint noLogs = 6, textSize = 1024;
            var times = new time_et_open_close[6];
            var values = new fvalue_open_close[6];
            string text = null, channels = "A,3";
            bool live = false;
            // 180 minutes in 6 buckets gives 30-minute buckets, and noLogs comes back as the
            // bucket count.
            Store.StoreGetGraphFilteredChannelValues(1, Log, true, ref start, true, ref stop, ref channels, 6, ref noLogs, ref times, ref values, ref text, ref textSize, ref live);

            Assert.Equal(6u, noLogs);
            Assert.Equal((T0 + 30 * 60, T0 + 59 * 60), (times[1].open.time, times[1].close.time));
            // Bucket 1 runs from minute 30 to minute 59. Since A3 only rises, open and low are
            // 1215, and high and close are 1229.5.
            Assert.Equal((1215f, 1229.5f, 1215f, 1229.5f), (values[1].open, values[1].high, values[1].low, values[1].close));
            // Three text entries come back, counted by their closing newlines.
            Assert.Equal(3, text.Split('\n').Length - 1);
        }

        [Fact]
        public void ExportUsesTheDefaultSettingsAndWritesTheLogToAFile()
        {
            var settings = Store.ReadDataExportSettingsRelativeToLog(Log);
            Assert.Equal((",", "\r\n", 10), (settings.Destination.Delimiter, settings.Destination.EndLine, settings.Destination.ValueWidth));
            Assert.Equal(new[] { "Pressures" }, Store.GetChannelLists(Log));

            settings.Source.ExportChannelSelection = ExportSelection.ChannelList;
            settings.Source.ChannelListSource = "Pressures";
            // With ExportTags set, the column headers are the channel tags instead of the channel
            // names.
            settings.Content.DataSheet.ColumnHeaders.ExportTags = true;
            settings.Source.UseStopDate = true;
            // The stop time of T0 plus one minute is included, so two rows follow the header.
            settings.Source.ToDate = T0.TimeetToDateTime().AddMinutes(1);
            settings.Destination.TemporaryFilePath = StubData.In("export.csv");
            string file = Store.ExportData(settings, Log);

            Assert.Equal(new[]
            {
                "Date/Time,PT-101,TT-102,XV-201",
                "2026-12-01 00:00:00,    500.00,     65.00,      1.00",
                "2026-12-01 00:01:00,    502.66,     64.99,      1.00",
            }, File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void DefaultExportWritesTheLogWithTheDefaultSettings()
        {
            string file = Store.DefaultDataExport(Log);

            Assert.EndsWith(".csv", file);
            // The 181 lines are a header plus one row for each of the 180 logs.
            Assert.Equal(181, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void ReplicationReadsTheProductTreeAndStoresLoggerSettings()
        {
            Assert.Equal(StubData.In("REPLICATION"), Repl.GetReplicationProductRoot("."));
            Assert.True(Repl.IsReplicationProductInstalled());
            Assert.Equal(2, Repl.GetReplicationNumberAssetTerms("."));
            Assert.Equal("WELL", Repl.GetReplicationAssetTerm(".", 2));
            Assert.Equal(3, Repl.GetReplicationNumberLoggers("."));
            // The logger count is three, and logger index 1 resolves to the Pad7 folder.
            Assert.Equal(Pad7, Repl.GetReplicationLoggerDir(".", 1));

            string alpha = StubData.In("REPLICATION", "Europe", "UK", "NorthSea", "LOGGED_DATA", "Brent", "Alpha");
            float lat = 0, lon = 0;
            Assert.True(Repl.GetReplicationPosition(".", alpha, "", ref lat, ref lon));
            Assert.Equal((61.05f, 1.72f), (lat, lon));
            // Setting a position and reading it back shows the new value is stored, replacing the
            // sample's 61.05 and 1.72.
            Assert.True(Repl.SetReplicationPosition(".", alpha, "", 32.5f, -101f));
            Repl.GetReplicationPosition(".", alpha, "", ref lat, ref lon);
            Assert.Equal((32.5f, -101f), (lat, lon));

            // The user limit reads -1 before any limit is set.
            Assert.Equal(-1, Repl.GetReplicationUserLimit(".", alpha, ""));
            Assert.True(Repl.SetReplicationUserLimit(".", alpha, "", 3));
            Assert.Equal(3, Repl.GetReplicationUserLimit(".", alpha, ""));
            Repl.SetReplicationBccEmails(".", alpha, "", "a@b.example");
            Assert.Equal("a@b.example", Repl.GetReplicationBccEmails(".", alpha, ""));
            int w = 0, e = 0, wc = 0, ec = 0;
            Repl.SetReplicationUserExpiryDetails(".", alpha, "", 7, 30, 255, 65280);
            Repl.GetReplicationUserExpiryDetails(".", alpha, "", ref w, ref e, ref wc, ref ec);
            Assert.Equal((7, 30, 255, 65280), (w, e, wc, ec));

            int status = 0;
            var updated = new SYSTEMTIME();
            Assert.StartsWith("Logger Pad7", Repl.GetReplicationLoggerHeader(".", Pad7, "", ref status, ref updated));
            // Status 1 and a last update at 4:50, which is T0 plus 290 minutes.
            Assert.Equal((1, 2026, 12, 1, 4, 50), (status, updated.Year, updated.Month, updated.Day, updated.Hour, updated.Minute));
        }

        [Fact]
        public void SubscriberLoggerKeysAreAlwaysRefused()
        {
            // status starts at 1, so the reset to 0 by each refused call is visible.
            int status = 1, expire = 0;
            var date = new SYSTEMTIME { Year = 2030, Month = 1, Day = 1 };
            Assert.True(string.IsNullOrEmpty(Repl.CreateSubscriberLoggerKey(".", Pad7, "", true, ref date)));
            Assert.True(string.IsNullOrEmpty(Repl.GetSubscriberLoggerKey(".", Pad7, "", ref status)));
            Assert.Equal(0, status);
            status = 1;
            Assert.True(string.IsNullOrEmpty(Repl.GetNextSubscriberLoggerKey(".", Pad7, "", "KEY", ref expire, ref date, ref status)));
            Assert.Equal(0, status);
            Assert.False(Repl.ExtendSubscriberLoggerKey(".", "KEY", ref date));
            // Deleting a key returns -1, and extending one returns false.
            Assert.Equal(-1, Repl.DeleteSubscriberLoggerKey(".", "KEY"));
        }
    }
}
