using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Telrelor.Web.WebHMI.Logic;

namespace Telrelor.Web.WebHMI.Hubs
{
    /// <summary>
    /// The pages' connection: when a page goes away, its dashboard stops sending to it, and a dashboard
    /// that no page shows any more stops receiving
    /// </summary>
    public class DashboardHub : Hub
    {
        /// <summary>
        /// Each user's connection table is locked while it is searched and changed.
        /// </summary>
        public override Task OnDisconnected(bool stopCalled)
        {
            foreach (var user in WebAppData.Users)
            {
                lock (user.SignalRConnections)
                {
                    if (user.SignalRConnections.TryGetValue(Context.ConnectionId, out var dash))
                    {
                        user.SignalRConnections.Remove(Context.ConnectionId);
                        // Events are unhooked only when no connection of any user still shows a
                        // dashboard with that Id. Otherwise the other pages would stop receiving
                        // live data.
                        if (!WebAppData.Users.Any(u => u.SignalRConnections.Values.Any(d => d.Id == dash.Id)))
                        {
                            dash.LiveChannelDataReceived -= UserSessionData.LiveDataReceivedHandler;
                            dash.ChannelConfigChanged -= UserSessionData.ChannelConfigChangedHandler;
                            dash.TrendNavigatorDataReceived -= UserSessionData.TrendNavigatorDataReceivedHandler;
                            dash.TrendLiveDataReceived -= UserSessionData.NewTrendLiveDataReceived;
                        }
                    }
                }
            }
            return base.OnDisconnected(stopCalled);
        }
    }
}
