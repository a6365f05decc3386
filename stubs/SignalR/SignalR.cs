// STAND-IN for ASP.NET SignalR, whose server packages are not served here. Only the members that the web
// code calls. A message sent to a client (Clients.Client(id).method(args)) waits in that connection's queue
// until the page asks for it: GET signalr/poll?connectionId=id hands the queue over as JSON
// ([{ "Hub", "Method", "Args" }]). A connection that has not asked for 30 seconds is disconnected: the
// OnDisconnected of every hub is called for it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Clients.Client(id).Method(args) reaches a ClientProxy, whose dynamic call Connections.Send
    /// queues for that connection, and a poll request empties the queue through Take. Take always
    /// stamps the connection's last time, while Send stamps it only for a connection not yet known.
    /// A timer started by MapHubs checks every five seconds, so a quiet connection is dropped 30 to
    /// 35 seconds after its last stamp. Dropping it discards its queue and runs OnDisconnected on a
    /// fresh instance of each concrete Hub type.
    /// </summary>
    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }

    /// <summary>
    /// A hub: told when one of its connections goes away
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }
    }

    public static class RouteExtensions
    {
        /// <summary>
        /// Serves signalr/poll and starts watching the connections for the hubs of the loaded assemblies
        /// </summary>
        public static void MapHubs(this RouteCollection routes)
        {
            routes.Add(new PollRoute());
            Connections.Start();
        }
    }

    /// <summary>
    /// Serves signalr/poll; makes no links
    /// </summary>
    internal class PollRoute : Route
    {
        public PollRoute() : base("signalr/poll", new PollRouteHandler()) { }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;
    }

    internal class PollRouteHandler : IRouteHandler, IHttpHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string id = context.Request.QueryString["connectionId"] ?? "";
            context.Response.ContentType = "application/json";
            context.Response.Cache.SetNoStore();
            context.Response.Write(JsonConvert.SerializeObject(Connections.Take(id)));
        }
    }

    internal class Message
    {
        public string Hub { get; set; }
        public string Method { get; set; }
        public object[] Args { get; set; }
    }

    internal static class Connections
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<Message>> queues = new ConcurrentDictionary<string, ConcurrentQueue<Message>>();
        private static readonly ConcurrentDictionary<string, DateTime> lastAsked = new ConcurrentDictionary<string, DateTime>();
        private static Timer timer;

        internal static TimeSpan Timeout = TimeSpan.FromSeconds(30);

        internal static void Start()
        {
            timer = timer ?? new Timer(_ => DropSilent(), null, 5000, 5000);
        }

        internal static void Send(string hub, string connectionId, string method, object[] args)
        {
            lastAsked.TryAdd(connectionId, DateTime.UtcNow);
            queues.GetOrAdd(connectionId, _ => new ConcurrentQueue<Message>()).Enqueue(new Message { Hub = hub, Method = method, Args = args });
        }

        internal static List<Message> Take(string connectionId)
        {
            lastAsked[connectionId] = DateTime.UtcNow;
            var result = new List<Message>();
            if (queues.TryGetValue(connectionId, out var queue))
            {
                while (queue.TryDequeue(out var message))
                {
                    result.Add(message);
                }
            }
            return result;
        }

        private static void DropSilent()
        {
            foreach (var connection in lastAsked.Where(c => DateTime.UtcNow - c.Value > Timeout).Select(c => c.Key).ToList())
            {
                lastAsked.TryRemove(connection, out _);
                queues.TryRemove(connection, out _);
                foreach (var hubType in HubTypes())
                {
                    var hub = (Hub)Activator.CreateInstance(hubType);
                    hub.Context = new HubCallerContext(connection);
                    hub.OnDisconnected(false);
                }
            }
        }

        private static IEnumerable<Type> HubTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => t.IsSubclassOf(typeof(Hub)) && !t.IsAbstract);
        }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext(string hubName);
    }

    internal class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext(string hubName) => new HubContext(hubName);
    }

    internal class HubContext : IHubContext
    {
        public HubContext(string hubName)
        {
            Clients = new HubClients(hubName);
        }

        public IHubConnectionContext<dynamic> Clients { get; }
    }

    internal class HubClients : IHubConnectionContext<object>
    {
        private readonly string hubName;

        public HubClients(string hubName)
        {
            this.hubName = hubName;
        }

        public object Client(string connectionId) => new ClientProxy(hubName, connectionId);
    }

    /// <summary>
    /// A call on it is a message queued for its connection
    /// </summary>
    internal class ClientProxy : DynamicObject
    {
        private readonly string hubName, connectionId;

        public ClientProxy(string hubName, string connectionId)
        {
            this.hubName = hubName;
            this.connectionId = connectionId;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Connections.Send(hubName, connectionId, binder.Name, args);
            // Unlike SignalR, whose client calls return a task tied to sending the message, this
            // stub returns a task that is already complete once the message is only queued.
            result = Task.FromResult(0);
            return true;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T Client(string connectionId);
    }
}
