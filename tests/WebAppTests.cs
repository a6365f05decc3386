/*
 * Drives the plain site (STO only where asked) through SiteHost.Send, mostly as the default
 * operator account. The tests cover sign-in checks, where the home page redirects, the dashboard
 * menu, opening a dashboard from a JSON body, and the small helper endpoints and pages, including
 * one that writes to the site's log file.
 */
using System;
using System.IO;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// The web application as a browser uses it: sign-in, home, dashboard list, opening a dashboard and the small endpoints
    /// </summary>
    public class WebAppTests
    {
        const string Json = "application/json";

        /// <summary>
        /// JSON body for opening a dashboard: the SignalR id, the dashboard code, an empty source
        /// and a 1200 by 800 area.
        /// </summary>
        static string OpenBody(string guid, string code) => "{\"SignalRId\":\"" + guid + "\",\"DashboardCode\":\"" + code + "\",\"Source\":\"\",\"Width\":1200,\"Height\":800}";

        [Fact]
        public void EveryRequestNeedsAValidSignIn()
        {
            // A null user sends no Authorization header; a wrong password and an unknown account
            // are refused alike.
            Assert.Equal(401, SiteHost.Send("GET", "/Home/About", user: null).Status);
            Assert.Equal(401, SiteHost.Send("GET", "/Home/About", user: "operator:wrong").Status);
            Assert.Equal(401, SiteHost.Send("GET", "/Home/About", user: "nosuchuser:x").Status);
            Assert.Equal(200, SiteHost.Send("GET", "/Home/About", user: "supervisor:Supervisor1!").Status);
        }

        [Fact]
        public void HomeGoesToTheDashboardsOrInStoModeToTheMap()
        {
            // The redirect target is read from the Location header: the plain site sends / to
            // /Dashboard, the STO site sends both / and the dashboard list to /Map.
            Assert.Equal("/Dashboard", SiteHost.Send("GET", "/").Location);
            Assert.Equal("/Map", SiteHost.Send("GET", "/", sto: true).Location);
            Assert.Equal("/Map", SiteHost.Send("GET", "/Dashboard/Display", sto: true).Location);
        }

        [Fact]
        public void TheDashboardListShowsTheMenusDashboards()
        {
            var page = SiteHost.Send("GET", "/Dashboard/Display");
            Assert.Equal(200, page.Status);
            Assert.Contains("class=\"default icon-gauge\" data-code=\"overview\">Wellhead overview</a>", page.Body);
            Assert.Contains("data-code=\"trend\">Pressure trend</a>", page.Body);
            // Neither Spare nor Broken may appear in the menu.
            Assert.DoesNotContain("Spare", page.Body);
            Assert.DoesNotContain("Broken", page.Body);
        }

        [Fact]
        public void OpeningADashboardReturnsItsScaledObjects()
        {
            var dashboard = SiteHost.Send("POST", "/Dashboard/Dashboard", OpenBody(Guid.NewGuid().ToString(), "overview"), Json);
            Assert.Equal(200, dashboard.Status);
            Assert.Contains("id=\"ChannelObject1\" class=\"ui ChannelObject big target-Content\" style=\"left:11px;top:11px;width:295px;height:42px", dashboard.Body);
            Assert.Contains("class=\"ui TextObject target-Header\"", dashboard.Body);
            Assert.Contains("data-trend=\"TrendObject1\"", dashboard.Body);
            Assert.Contains("class=\"live-indicator\"", dashboard.Body);

            // A SignalR id that is not a GUID gives 400; an unknown dashboard code gives 404 with
            // an error object in the body.
            Assert.Equal(400, SiteHost.Send("POST", "/Dashboard/Dashboard", OpenBody("not-a-guid", "overview"), Json).Status);
            var missing = SiteHost.Send("POST", "/Dashboard/Dashboard", OpenBody(Guid.NewGuid().ToString(), "nosuch"), Json);
            Assert.Equal(404, missing.Status);
            Assert.Contains("\"Error\":\"Error\"", missing.Body);
        }

        [Fact]
        public void SmallEndpointsAndPlainPagesAnswer()
        {
            string spare = Path.Combine(StubData.In("WEBHMI", "DASHBOARDS"), "spare.xml");
            // Adding spare.xml by its escaped path answers with DashCode spare.
            Assert.Equal("{\"DashCode\":\"spare\"}", SiteHost.Send("POST", "/Dashboard/AddDashboard", "path=" + Uri.EscapeDataString(spare)).Body);
            Assert.Contains("\"dd/MM/yyyy\"", SiteHost.Send("GET", "/Dashboard/GetDateTimeFormats").Body);
            Assert.Contains(".overview .big", SiteHost.Send("GET", "/Dashboard/CustomCss").Body);

            // The message is found afterwards in the plain host's log file, written with a Warning
            // prefix.
            Assert.Equal(200, SiteHost.Send("POST", "/Dashboard/LogInformation", "url=%2Fx&type=warning&message=report-" + Guid.Empty).Status);
            Assert.Contains("Warning: report-" + Guid.Empty, File.ReadAllText(SiteHost.Site.LogFile));

            Assert.Contains("Your contact page.", SiteHost.Send("GET", "/Home/Contact").Body);
            Assert.Contains("Your application description page.", SiteHost.Send("GET", "/Home/About").Body);
            Assert.Contains("Server time (UTC)", SiteHost.Send("GET", "/Home/TimeStampTest").Body);
            Assert.Contains("Mobile device: False", SiteHost.Send("GET", "/Home/DeviceTest").Body);
            // The page names the signed-in account, operator by default.
            Assert.Contains("Signed in as operator", SiteHost.Send("GET", "/UserProvisioning/Index").Body);
        }
    }
}
