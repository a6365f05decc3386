/*
 * Drives the hosted site through SiteHost requests. Dashboards are opened under a SignalR
 * connection id, and the messages pushed to that id are collected by polling it. The tests cover
 * live value pushes and how they stop, the trend config, range and data endpoints, live points
 * appended to the log, trend XML import, data export as CSV or zip, and the export and option
 * templates. Tests that edit channels.txt, data.csv or text.txt keep the original text and write
 * it back in a finally block, so later tests read the sample data again. Request times are Unix
 * milliseconds, and the log's first entry is 1796083200000.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// Live values pushed to the page, trend endpoints, trend import, data export and the templates
    /// </summary>
    public class LiveTrendExportTests
    {
        /// <summary>
        /// This form body names the trend object on the trend dashboard; tests append further
        /// fields such as times and sample counts to it.
        /// </summary>
        const string Trend = "source=&dashboardCode=trend&trendId=TrendObject1";

        /// <summary>
        /// Credentials are given as user:password. With sto set, this account receives the full
        /// trend export template.
        /// </summary>
        const string Supervisor = "supervisor:Supervisor1!";

        /// <summary>
        /// Registers the connection id for a dashboard by posting JSON built by concatenation, so
        /// the values go in unescaped. A new GUID is used when no id is given, and passing an id
        /// already in use moves that connection to another dashboard.
        /// </summary>
        internal static string Open(string code, string user = "operator:Operator1!", string source = "", bool sto = false, string id = null)
        {
            id = id ?? Guid.NewGuid().ToString();
            SiteHost.Send("POST", "/Dashboard/Dashboard", "{\"SignalRId\":\"" + id + "\",\"DashboardCode\":\"" + code + "\",\"Source\":\"" + source + "\",\"Width\":1200,\"Height\":800}", "application/json", user, sto);
            return id;
        }

        /// <summary>
        /// Polls every 500 ms, at most 20 times (about ten seconds), and appends every response
        /// body. It stops early once the collected text contains expected. A timeout returns
        /// whatever was gathered without failing, so callers still assert on the result.
        /// </summary>
        internal static string PollUntil(string connectionId, string expected, bool sto = false)
        {
            var seen = new StringBuilder();
            for (int i = 0; i < 20 && !seen.ToString().Contains(expected); i++)
            {
                Thread.Sleep(500);
                seen.Append(SiteHost.Send("GET", "/signalr/poll?connectionId=" + connectionId, sto: sto).Body);
            }
            return seen.ToString();
        }

        [Fact]
        public void AnOpenDashboardPushesItsLiveValuesConfigsAndChanges()
        {
            string page = Open("overview");
            string messages = PollUntil(page, "updateValues");
            Assert.Contains("\"Method\":\"updateValues\"", messages);
            // Live values are sent as strings, and A1's 512.5 is sent with two decimals.
            Assert.Contains("{\"DataPointId\":\"DataPoint1\",\"value\":\"512.50\"", messages);
            Assert.Contains("\"DataPointId\":\"DataPoint2\",\"value\":\"362.5\",\"AlertState\":\"AHI\"", messages);
            Assert.Contains("\"Tag\":\"PT-101\",\"Description\":\"Wellhead pressure\",\"Units\":\"psi\"", messages);

            string channels = StubData.In("channels.txt"), sample = File.ReadAllText(channels);
            try
            {
                // The replace depends on the exact "|psi|512.5|" text of the sample row; the new
                // value must appear in a later push.
                File.WriteAllText(channels, sample.Replace("|psi|512.5|", "|psi|601.25|"));
                Assert.Contains("\"value\":\"601.25\"", PollUntil(page, "601.25"));
            }
            finally
            {
                File.WriteAllText(channels, sample);
            }
        }

        [Fact]
        public void ADashboardThatNoPageShowsStopsSending()
        {
            string page = Open("spare", Supervisor);
            Assert.Contains("updateValues", PollUntil(page, "updateValues"));
            // After the disconnect, one poll drains anything already queued. A poll 2.5 seconds
            // later returns an empty JSON array, which shows nothing more was sent.
            SiteHost.Site.Disconnect(page);
            SiteHost.Send("GET", "/signalr/poll?connectionId=" + page);
            Thread.Sleep(2500);
            Assert.Equal("[]", SiteHost.Send("GET", "/signalr/poll?connectionId=" + page).Body);
        }

        [Fact]
        public void TrendConfigRangeAndDataComeFromTheLog()
        {
            string page = Open("trend");
            // The config reports the log directory with %p left unexpanded, and an unknown trend
            // id gives 404.
            Assert.Contains("\"LogDirectory\":\"C:\\\\%p\\\\LOGGED_DATA\"", SiteHost.Send("POST", "/Dashboard/GetTrendUIConfig", Trend).Body);
            Assert.Equal(404, SiteHost.Send("POST", "/Dashboard/GetTrendUIConfig", "source=&dashboardCode=trend&trendId=TrendObject9").Status);

            var range = SiteHost.Send("POST", "/Dashboard/GetTrendDataRange", Trend + "&noOfSamples=90").Body;
            // The range gives the first and last log times in ms with null values: T0, and T0 plus
            // 179 minutes (1796093940000). The navigator series itself arrives afterwards over
            // SignalR.
            Assert.Equal("{\"IsLive\":false,\"NavigatorData\":[[1796083200000,null],[1796093940000,null]],\"HeaderText\":[\"Site: Permian Pad 7\",\"Logger: Main\"]}", range);
            Assert.Contains("\"Method\":\"trendNavigatorData\",\"Args\":[\"TrendObject1\",[[1796083200000.0,500.0]", PollUntil(page, "trendNavigatorData"));

            // One hour from T0 is asked for in 32 samples. With isOHLC, each point holds time,
            // open, high, low and close.
            var data = SiteHost.Send("POST", "/Dashboard/GetTrendData", Trend + "&unixStartTimeInMs=1796083200000&unixEndTimeInMs=1796086800000&noOfSamples=32&textLogsGroupSize=4&isOHLC=true").Body;
            Assert.StartsWith("{\"ChannelData\":[[[1796083200000,500,502.66000366210938,500,502.66000366210938],", data);
            Assert.Contains("\"TextEntries\":[{\"Time\":\"01/12/2026 00:10:00\",\"Message\":\"Operator started pump\"}", data);
            Assert.Contains("\"EventsInfo\":[{\"minTime\":1796083800000,\"totalLabels\":1,\"message\":\"\\u003cspan class=\\u0027event-entry\\u0027\\u003e00:10:00 - Operator started pump", data);
            // This request's range ends at minute 190, past the last logged minute, and the live
            // push checked below is awaited only after it.
            SiteHost.Send("POST", "/Dashboard/GetTrendData", Trend + "&unixStartTimeInMs=1796083200000&unixEndTimeInMs=1796094600000&noOfSamples=32&textLogsGroupSize=4&isOHLC=true");
            string log = StubData.In("LOGGED_DATA", "data.csv"), logged = File.ReadAllText(log);
            try
            {
                // Appends a row at minute 185, past the end of the log. The row is pushed as a
                // single point whose open, high, low and close are all 555.5.
                File.AppendAllText(log, "1796094300,555.5,60,1290,1\n");
                var live = PollUntil(page, "trendLiveData");
                Assert.Contains("\"Method\":\"trendLiveData\",\"Args\":[{\"TrendObject1\":{\"A1\":[[", live);
                Assert.Contains("[1796094300000.0,555.5,555.5,555.5,555.5]]}}]", live);
            }
            finally
            {
                File.WriteAllText(log, logged);
            }
            var line = SiteHost.Send("POST", "/Dashboard/GetTrendData", Trend + "&unixStartTimeInMs=1796083200000&unixEndTimeInMs=1796086800000&noOfSamples=32&textLogsGroupSize=0&isOHLC=false").Body;
            // Without OHLC, a bucket's values arrive as separate points that share the bucket's
            // start time: 500, then 502.66, then 500, all at T0.
            Assert.StartsWith("{\"ChannelData\":[[[1796083200000,500],[1796083200000,502.66000366210938],[1796083200000,500],", line);

            string text = StubData.In("LOGGED_DATA", "text.txt"), entries = File.ReadAllText(text);
            try
            {
                // This entry at minute 155 falls inside the window of minutes 100 to 160 asked for
                // below, and its markup must come back HTML-encoded.
                File.AppendAllText(text, "1796092500|Valve <b>V-2</b> opened\n");
                var events = SiteHost.Send("POST", "/Dashboard/GetTrendData", Trend + "&unixStartTimeInMs=1796089200000&unixEndTimeInMs=1796092800000&noOfSamples=32&textLogsGroupSize=4&isOHLC=true").Body;
                Assert.Contains("02:35:00 - Valve &lt;b&gt;V-2&lt;/b&gt; opened", events);
            }
            finally
            {
                File.WriteAllText(text, entries);
            }
        }

        [Fact]
        public void APageThatSwitchesToATrendGetsItsLivePoints()
        {
            const string nobody = "nobody:Nobody1!";
            // The inner Open registers the id on the overview dashboard, and the outer Open reuses
            // it for the trend, so one connection switches dashboards before the trend data
            // request.
            string page = Open("trend", nobody, id: Open("overview", nobody));
            SiteHost.Send("POST", "/Dashboard/GetTrendData", Trend + "&unixStartTimeInMs=1796083200000&unixEndTimeInMs=1796094600000&noOfSamples=32&textLogsGroupSize=4&isOHLC=true", user: nobody);
            string log = StubData.In("LOGGED_DATA", "data.csv"), logged = File.ReadAllText(log);
            try
            {
                File.AppendAllText(log, "1796094300,555.5,60,1290,1\n");
                Assert.Contains("[1796094300000.0,555.5,555.5,555.5,555.5]]}}]", PollUntil(page, "trendLiveData"));
            }
            finally
            {
                File.WriteAllText(log, logged);
            }
        }

        /// <summary>
        /// Builds a multipart body with one file part, bounded by XYZ to match the content type
        /// used in the import test.
        /// </summary>
        static string Upload(string fileName, string content)
        {
            string body = "--XYZ\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: text/xml\r\n\r\n" + content + "\r\n--XYZ--\r\n";
            return body;
        }

        [Fact]
        public void ImportingATrendReplacesItAndBadFilesAreRefused()
        {
            Open("trend", Supervisor);
            const string multipart = "multipart/form-data; boundary=XYZ";
            string path = "/Dashboard/ImportTrendXML?" + Trend;
            string xml = "<TrendXML><TrendsOptions><crBkColor>0</crBkColor></TrendsOptions><LinesOptions><Prefix>A</Prefix><Number>3</Number><Visual><crColor>65280</crColor></Visual></LinesOptions></TrendXML>";
            // A valid import answers with the rebuilt channel bar and trend config, and later
            // config reads include the imported line for channel A3.
            var imported = SiteHost.Send("POST", path, Upload("new.xml", xml), multipart, Supervisor);
            Assert.Equal(200, imported.Status);
            Assert.Contains("\"ChannelBar\":\"", imported.Body);
            Assert.Contains("A3 \\u003cspan data-dp-config=", imported.Body);
            Assert.Contains("\"LogDirectory\":\"C:\\\\%p\\\\LOGGED_DATA\"", imported.Body);
            Assert.Contains("\"Number\":3", SiteHost.Send("POST", "/Dashboard/GetTrendUIConfig", Trend, user: Supervisor).Body);

            var bad = SiteHost.Send("POST", path, Upload("bad.xml", "<Other/>"), multipart, Supervisor);
            // XML without a TrendXML root is refused with 400 and a message naming the uploaded
            // file.
            Assert.Equal((400, true), (bad.Status, bad.Body.Contains("Failed to load Trend from the file bad.xml")));
            // A body with only the closing boundary carries no file part, which gives 400 with
            // "File not selected".
            var none = SiteHost.Send("POST", path, "--XYZ--\r\n", multipart, Supervisor);
            Assert.Equal((400, true), (none.Status, none.Body.Contains("File not selected")));
        }

        [Fact]
        public void ExportSettingsAndExportsOfTheLog()
        {
            Open("trend");
            string settings = SiteHost.Send("POST", "/Dashboard/GetDataExportSettings", "source=&dashboardCode=trend").Body;
            Assert.Contains("\"AvailableChannelLists\":[\"Pressures\"]", settings);
            Assert.Contains("\"Delimiter\":\",\",\"EndLine\":\"\\r\\n\",\"ValueWidth\":10,\"ValuePrecision\":2", settings);
            // The dashboard and trend export-settings endpoints return identical JSON for this
            // trend.
            Assert.Equal(settings, SiteHost.Send("POST", "/Dashboard/GetTrendDataExportSettings", Trend).Body);

            // The settings are posted back with the /Date(0)/ form replaced by an ISO date and
            // FileName set to pad7, which also names the zip entry.
            string posted = settings.Replace("\\/Date(0)\\/", "1970-01-01T00:00:00").Replace("\"FileName\":\"\"", "\"FileName\":\"pad7\"");
            // Comparing the temp folder's file count before and after shows that the CSV export
            // leaves no file behind there.
            int tempFiles = Directory.GetFiles(Path.GetTempPath()).Length;
            var csv = SiteHost.Send("POST", "/api/DataExport/GenerateExportData", "{\"exportSettings\":" + posted + ",\"source\":\"\",\"dashboardCode\":\"trend\"}", "application/json");
            // Values are right-aligned in a width of 10 with two decimals, as the settings read
            // above specify.
            Assert.StartsWith("Date/Time,A1,A2,A3,D1\r\n2026-12-01 00:00:00,    500.00,     65.00,   1200.00,      1.00\r\n", csv.Body);
            Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath()).Length);

            var zip = SiteHost.Send("POST", "/api/DataExport/GenerateTrendData", "{\"exportSettings\":" + posted.Replace("\"UseZipArchive\":false", "\"UseZipArchive\":true") + ",\"source\":\"\",\"dashboardCode\":\"trend\",\"trendId\":\"TrendObject1\"}", "application/json");
            Assert.Equal(200, zip.Status);
            // A zip archive begins with the bytes PK, and its entry is named from FileName plus a
            // _1 suffix.
            Assert.StartsWith("PK", zip.Body);
            Assert.Contains("pad7_1.csv", zip.Body);

            // Missing exportSettings gives 400. An unknown dashboard code or trend id is named in
            // the response body instead.
            Assert.Equal(400, SiteHost.Send("POST", "/api/DataExport/GenerateExportData", "{\"source\":\"\",\"dashboardCode\":\"trend\"}", "application/json").Status);
            Assert.Contains("Dashboard", SiteHost.Send("POST", "/api/DataExport/GenerateExportData", "{\"exportSettings\":" + posted + ",\"source\":\"\",\"dashboardCode\":\"nosuch\"}", "application/json").Body);
            Assert.Contains("Trend", SiteHost.Send("POST", "/api/DataExport/GenerateTrendData", "{\"exportSettings\":" + posted + ",\"source\":\"\",\"dashboardCode\":\"trend\",\"trendId\":\"x\"}", "application/json").Body);
        }

        [Fact]
        public void TemplatesAreFullForStoAdministratorsAndSimpleOtherwise()
        {
            // An anonymous request, and an sto request from the default operator, both get the
            // simple form. Only the supervisor with sto gets the full form marked as a trend
            // export.
            Assert.Contains("export-form simple", SiteHost.Send("GET", "/Templates/DataExport").Body);
            Assert.Contains("export-form simple", SiteHost.Send("GET", "/Templates/TrendDataExport", sto: true).Body);
            var full = SiteHost.Send("GET", "/Templates/TrendDataExport", user: "supervisor:Supervisor1!", sto: true).Body;
            Assert.Contains("export-form full", full);
            Assert.Contains("data-trend=\"True\"", full);
            Assert.Contains("Line options", SiteHost.Send("GET", "/Templates/LineOptions").Body);
            Assert.Contains("Trend options", SiteHost.Send("GET", "/Templates/TrendOptions").Body);
        }
    }
}
