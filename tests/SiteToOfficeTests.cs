/*
 * Checks the STO pages through the STO host, mostly as the default operator account and once as
 * the supervisor, against the data folder copy. The tests cover which loggers each user sees on
 * the map, how pin filters and the location popup narrow them, a logger's dashboard list, the
 * server dialogs with repointing a dashboard, and the folder browser.
 */
using System;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// Site-to-office pages with STO mode on: map, pins, log selection, a logger's dashboards, select server, browse folders
    /// </summary>
    public class SiteToOfficeTests
    {
        const string Supervisor = "supervisor:Supervisor1!";
        /// <summary>
        /// Form fields asking for both live and inactive loggers; the filter checks add fields to
        /// it or use one field alone.
        /// </summary>
        const string All = "ShowActive=true&ShowInActive=true";

        /// <summary>
        /// Full path of Pad7's folder in the data copy; pages echo it as a data source or path, so
        /// it is compared verbatim.
        /// </summary>
        static string Pad7 => StubData.In("REPLICATION", "NorthAmerica", "USA", "Acme", "LOGGED_DATA", "Permian", "Pad7");

        [Fact]
        public void TheMapShowsEachUsersOwnLoggers()
        {
            var map = SiteHost.Send("GET", "/Map", sto: true).Body;
            Assert.Contains(">Pad7</a>", map);
            Assert.Contains(">Pad9</a>", map);
            Assert.DoesNotContain("Alpha", map);
            var supervisors = SiteHost.Send("GET", "/Map", user: Supervisor, sto: true).Body;
            Assert.Contains(">Alpha</a>", supervisors);
            Assert.DoesNotContain("Pad7", supervisors);
        }

        [Fact]
        public void PinsAndLogSelectionFollowTheFilters()
        {
            var pins = SiteHost.Send("POST", "/Map/GetMapPins", All, sto: true).Body;
            Assert.Contains("\"Latitude\":31.95,\"Longitude\":-102.08,\"Title\":\"Pad7 - Last Updated: 12/01/2026 04:50:00\",\"NoOfLoggers\":1,\"IsLive\":true", pins);
            Assert.Contains("\"Latitude\":31.8,", pins);
            // Asking only for inactive loggers drops Pad7 and only for active ones drops Pad9, so
            // Pad7 counts as live and Pad9 as not.
            Assert.DoesNotContain("Pad7", SiteHost.Send("POST", "/Map/GetMapPins", "ShowInActive=true", sto: true).Body);
            Assert.DoesNotContain("Pad9", SiteHost.Send("POST", "/Map/GetMapPins", "ShowActive=true", sto: true).Body);
            // A FromDate after Pad7's last update leaves no pin at all, answered as an empty JSON
            // array.
            Assert.Equal("[]", SiteHost.Send("POST", "/Map/GetMapPins", All + "&FromDate=2026-12-02", sto: true).Body);
            Assert.DoesNotContain("Pad7", SiteHost.Send("POST", "/Map/GetMapPins", All + "&LogFilePath=Pad9", sto: true).Body);

            // The coordinates pick the location of Pad7's pin; the answer lists only loggers
            // there, so Pad9 is absent.
            var location = SiteHost.Send("POST", "/Map/LogSelectionScreen", All + "&Latitude=31.95&Longitude=-102.08", sto: true).Body;
            Assert.Contains("<h3>Permian</h3>", location);
            Assert.Contains("Logger Pad7<br/>Customer: Acme", location);
            Assert.DoesNotContain("Pad9", location);
        }

        [Fact]
        public void ALoggersDashboardsLoadFromItsSource()
        {
            // The source is URL-escaped because it is a full file path with backslashes.
            var page = SiteHost.Send("GET", "/Dashboard/Display?source=" + Uri.EscapeDataString(Pad7), sto: true).Body;
            Assert.Contains("data-code=\"overview\">Wellhead overview</a>", page);
            Assert.Contains("data-source=\"" + Pad7 + "\"", page);
        }

        [Fact]
        public void SelectServerRendersAndRepointsTheDashboards()
        {
            var dialog = SiteHost.Send("POST", "/SelectServer/SelectServerDialog", "TCPIPProtocol=TCP&ExtraOptionsTitle=Apply+to&ExtraOptions[All]=All+dashboards", sto: true).Body;
            Assert.Contains("TCP/IP (TCP)", dialog);
            Assert.Contains("value=\"All\" /> All dashboards", dialog);
            Assert.Contains("Server name or address (TCP)", SiteHost.Send("POST", "/SelectServer/ServerTypeProperties", "serverType=TCPIPServer", sto: true).Body);

            // Repointing overview to PLANT2 for all dashboards answers the JSON string "OK"; the
            // live messages then read for that dashboard must carry DataPoint1's value and the
            // PT-201 tag.
            Assert.Equal("\"OK\"", SiteHost.Send("POST", "/SelectServer/SetDashboardServer", "dashboardCode=overview&url=PLANT2&scope=All", sto: true).Body);
            string page = LiveTrendExportTests.Open("overview", source: "PLANT2", sto: true);
            string messages = LiveTrendExportTests.PollUntil(page, "updateValues", sto: true);
            Assert.Contains("{\"DataPointId\":\"DataPoint1\",\"value\":\"250.75\"", messages);
            Assert.Contains("\"Tag\":\"PT-201\"", messages);
        }

        [Fact]
        public void BrowsingListsTheUsersFoldersAndTheFilesAsked()
        {
            // csv and txt are asked for but txt is excluded, so data.csv shows and header.txt does
            // not; Europe is absent as it lies outside the operator's folders.
            var dialog = SiteHost.Send("POST", "/BrowseServerFolders/BrowseServerFoldersDialog", "Title=Logs&FileTypes=csv;txt&ExcludeFileTypes=txt", sto: true).Body;
            Assert.Contains("<h3>Logs</h3>", dialog);
            Assert.Contains(">data.csv</li>", dialog);
            Assert.DoesNotContain("header.txt", dialog);
            Assert.DoesNotContain("Europe", dialog);
            // With ShowFoldersOnly no entry may carry the file class.
            var widget = SiteHost.Send("POST", "/BrowseServerFolders/BrowseServerFoldersWidget", "ShowFoldersOnly=true", sto: true).Body;
            Assert.Contains("data-path=\"" + Pad7 + "\">Pad7", widget);
            Assert.DoesNotContain("class=\"file\"", widget);
        }
    }
}
