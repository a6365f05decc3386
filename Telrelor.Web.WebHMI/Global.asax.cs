/*
 * Sets up the site once at start: a trace log file under App_Data, the Web API and SignalR routes
 * ahead of the MVC default route, and Basic sign-in for each request.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.Tracing;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Telrelor.Web.WebHMI.Logging;
using Telrelor.Web.WebHMI.Security;

namespace Telrelor.Web.WebHMI
{
    /// <summary>
    /// The application: its routes, its log and its sign-in
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // The folder must exist before the listener opens its log file in it; CreateDirectory
            // does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(Server.MapPath("~/App_Data"));
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Server.MapPath("~/App_Data/webhmi.log")));
            System.Diagnostics.Trace.AutoFlush = true;
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
                config.Services.Replace(typeof(ITraceWriter), TraceLogger.Instance);
            });
            // Routes match in the order they were added, so the API and SignalR routes come before
            // the catch-all MVC route.
            RouteTable.Routes.MapHubs();
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            TraceLogger.Instance.Info("Telrelor WebHMI started");
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            BasicAuthentication.Authenticate(this);
        }
    }
}
