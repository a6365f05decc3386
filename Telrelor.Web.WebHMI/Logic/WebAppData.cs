using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Telrelor.BusinessObjects.UI;

namespace Telrelor.Web.WebHMI.Logic
{
    /// <summary>
    /// What the application keeps for each signed-in user
    /// </summary>
    public static class WebAppData
    {
        /// <summary>
        /// Keyed by user name. Nothing here ever removes an entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, WebAppUser> users = new ConcurrentDictionary<string, WebAppUser>();

        public static WebAppUser GetApplicationUser(string userName)
        {
            // A user's entry is created empty on first use.
            return users.GetOrAdd(userName, name => new WebAppUser());
        }

        public static IEnumerable<WebAppUser> Users
        {
            get { return users.Values; }
        }

        /// <summary>
        /// The connections (SignalR ids) of all users that show the dashboard
        /// </summary>
        public static List<string> ConnectionsOf(Dashboard dashboard)
        {
            // Each user's table is read under its lock. Connections match by dashboard reference,
            // not by Id.
            var result = new List<string>();
            foreach (var user in Users)
            {
                lock (user.SignalRConnections)
                {
                    result.AddRange(user.SignalRConnections.Where(c => c.Value == dashboard).Select(c => c.Key));
                }
            }
            return result;
        }

        public static bool IsTablet(HttpRequestBase request)
        {
            string agent = request.UserAgent ?? "";
            // Android phones send "Mobile", so Android without it counts as a tablet. All tests
            // are case-sensitive.
            return agent.Contains("iPad") || agent.Contains("Tablet") || (agent.Contains("Android") && !agent.Contains("Mobile"));
        }
    }

    /// <summary>
    /// SignalRConnections is a plain Dictionary, so readers and writers lock it.
    /// </summary>
    public class WebAppUser
    {
        /// <summary>
        /// The dashboard that each of the user's pages (by its SignalR id) shows
        /// </summary>
        public Dictionary<string, Dashboard> SignalRConnections { get; } = new Dictionary<string, Dashboard>();
    }
}
