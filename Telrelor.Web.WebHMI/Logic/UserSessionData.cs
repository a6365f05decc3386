/*
 * Caches each user's dashboards per source in a static dictionary. They are read through
 * UIDataAccess the first time they are asked for and kept for the application's lifetime. The
 * handlers at the end push dashboard events to SignalR clients. Send asks WebAppData.ConnectionsOf
 * for the connections whose page shows the sending dashboard. DashboardHub.OnDisconnected detaches
 * these same handlers once no page shows a dashboard any more.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using Microsoft.AspNet.SignalR;
using Telrelor.BusinessObjects;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.UI;
using Telrelor.Scada.Replication;

namespace Telrelor.Web.WebHMI.Logic
{
    /// <summary>
    /// The dashboards each user has opened, by source, and the push of their live data to the pages
    /// </summary>
    public static class UserSessionData
    {
        /// <summary>
        /// Keyed by Key(source, userName). Each list is shared by all of the user's requests for
        /// that source, so GetDashboardByPath locks it before adding to it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<Dashboard>> dashboards = new ConcurrentDictionary<string, List<Dashboard>>();

        public const string CustomDashboardStylesFileName = "custom.css";

        /// <summary>
        /// Site to office mode (Web.config setting STOMode)
        /// </summary>
        public static bool UsingSTO
        {
            get { return string.Equals(WebConfigurationManager.AppSettings["STOMode"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        private static string Locale
        {
            get { return WebConfigurationManager.AppSettings["Locale"] ?? "en-US"; }
        }

        private static string Key(string source, string userName)
        {
            // A null source and an empty source give the same key: user "op" yields "op|" for
            // both.
            return userName + "|" + (source ?? "");
        }

        public static bool UserHasDashboardsLoaded(string source, string userName)
        {
            return dashboards.ContainsKey(Key(source, userName));
        }

        /// <summary>
        /// The user's dashboards of the source, read when first asked for
        /// </summary>
        public static List<Dashboard> UserDashboards(string source, string userName)
        {
            return UserHasDashboardsLoaded(source, userName) ? dashboards[Key(source, userName)] : GetDashboards(source, userName);
        }

        /// <summary>
        /// Reads the dashboards of the source's WebHMI folder for the user; their channels are read from the source
        /// </summary>
        public static List<Dashboard> GetDashboards(string source, string userName)
        {
            var list = UIDataAccess(source, userName).GetDashboards();
            if (!string.IsNullOrWhiteSpace(source))
            {
                list.ForEach(d => d.SetServer(source, null));
            }
            // Replaces any cached list for this user and source. Calling GetDashboards directly
            // therefore reloads the dashboards and drops any objects added earlier.
            dashboards[Key(source, userName)] = list;
            return list;
        }

        public static Dashboard GetDashboard(string userName, string source, string dashboardCode)
        {
            // Null when no dashboard has this exact code; the == comparison is ordinal and
            // case-sensitive.
            return UserDashboards(source, userName).FirstOrDefault(d => d.DashCode == dashboardCode);
        }

        /// <summary>
        /// Reads the dashboard file at the path into the user's dashboards of the source
        /// </summary>
        public static Dashboard GetDashboardByPath(string source, string userName, string path)
        {
            // The dashboard code is the file name without its extension, so a path ending in
            // Main.ext looks up code Main.
            string code = Path.GetFileNameWithoutExtension(path);
            var list = UserDashboards(source, userName);
            // Locking the list keeps two requests from both reading the file and adding the same
            // dashboard twice.
            lock (list)
            {
                var dashboard = list.FirstOrDefault(d => d.DashCode == code);
                if (dashboard == null)
                {
                    dashboard = UIDataAccess(source, userName).GetDashboard(Path.GetDirectoryName(path), Path.GetFileName(path), code, code, null, false, true);
                    if (!string.IsNullOrWhiteSpace(source))
                    {
                        dashboard.SetServer(source, null);
                    }
                    list.Add(dashboard);
                }
                return dashboard;
            }
        }

        public static global::Telrelor.WebHMI.UI.ScadaPro.UIDataAccess UIDataAccess(string source, string userName = null)
        {
            // Without a userName, the current request's user is used. Outside a request,
            // HttpContext.Current is null and the name passed on is null.
            return new global::Telrelor.WebHMI.UI.ScadaPro.UIDataAccess(GetWebHMIPath(source), userName ?? HttpContext.Current?.User?.Identity?.Name, Locale);
        }

        /// <summary>
        /// The WebHMI folder of the source (the site's own when there is no source)
        /// </summary>
        public static string GetWebHMIPath(string source, string fileName = null)
        {
            return Replication.GetDirectory(string.IsNullOrWhiteSpace(source) ? "." : source, "ORC_WEBHMI");
        }

        /// <summary>
        /// The user's logger tree
        /// </summary>
        public static TreeNode TreeData(string userName)
        {
            return UIDataAccess(null, userName).GetTreeData(0, userName);
        }

        private static void Send(Dashboard sender, Action<dynamic> call)
        {
            // The hub context is looked up by name on each send. Each connection whose page shows
            // this exact Dashboard object receives the call.
            var hub = GlobalHost.ConnectionManager.GetHubContext("dashboardHub");
            foreach (string connectionId in WebAppData.ConnectionsOf(sender))
            {
                call(hub.Clients.Client(connectionId));
            }
        }

        public static void LiveDataReceivedHandler(Dashboard sender, List<DataPointValue> data)
        {
            // The client method name is bound at run time through dynamic, so it must match the
            // name that the page's script handles.
            Send(sender, client => client.updateValues(data));
        }

        public static void ChannelConfigChangedHandler(Dashboard sender, List<DataPointConfig> configs)
        {
            Send(sender, client => client.updateConfigs(configs));
        }

        public static void TrendNavigatorDataReceivedHandler(Dashboard sender, string trendId, Dictionary<LogTime, float> data)
        {
            // Each entry becomes a two-element array of [time in Unix milliseconds, value], so the
            // page receives a list of points.
            var points = data.Select(d => new double?[] { Converters.ToUnixTimestampMiliseconds(d.Key), Converters.ToNullableDouble(d.Value) }).ToList();
            Send(sender, client => client.trendNavigatorData(trendId, points));
        }

        public static void NewTrendLiveDataReceived(Dashboard sender, Dictionary<string, Dictionary<string, IEnumerable<OHLCValue>>> data)
        {
            // Keeps the nesting of trend id, then channel key, then list. Each OHLC value becomes
            // [open time in Unix milliseconds, open, high, low, close].
            var trends = data.ToDictionary(t => t.Key, t => t.Value.ToDictionary(c => c.Key, c => c.Value.Select(v =>
                new double?[] { Converters.ToUnixTimestampMiliseconds(v.OpenTime), Converters.ToNullableDouble(v.Open), Converters.ToNullableDouble(v.High), Converters.ToNullableDouble(v.Low), Converters.ToNullableDouble(v.Close) }).ToList()));
            Send(sender, client => client.trendLiveData(trends));
        }
    }
}
