/*
 * Drives the select-server dialog and applies the chosen server to dashboards. SelectServerDialog
 * stores the posted properties in session state, and ServerTypeProperties later reads them back to
 * render the partial for a server type, so it must follow the dialog call within the same session.
 * SetDashboardServer sets URL and scope on the one dashboard found by code, or on every dashboard
 * for that URL when no code is given, and answers JSON "OK" in each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Telrelor.BusinessObjects.UI;
using Telrelor.Web.WebHMI.Logic;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class SelectServerController : BaseWebHMIController
    {
        public class SelectServerDialogProperties
        {
            /// <summary>
            /// Starts ExtraOptions as an empty dictionary, so it is non-null even when no extra
            /// options are posted.
            /// </summary>
            public SelectServerDialogProperties()
            {
                ExtraOptions = new Dictionary<string, string>();
            }

            public string WebServiceAppPath { get; set; }
            public string TCPIPProtocol { get; set; }
            public string ExtraOptionsTitle { get; set; }
            public Dictionary<string, string> ExtraOptions { get; set; }
            public string CallbackFunction { get; set; }
        }

        private SelectServerDialogProperties Properties
        {
            get
            {
                // A missing session entry raises TimeoutException, e.g. after the session expires
                // or if ServerTypeProperties is called before the dialog.
                if (Session["SelectServerDialogProperties"] == null) 
                    throw new TimeoutException("Sesion has expired and Select Server Dialog Properties been lost");

                return (SelectServerDialogProperties)Session["SelectServerDialogProperties"];
            }

            set
            {
                Session["SelectServerDialogProperties"] = value;
            }
        }

        [HttpPost]
        public ActionResult SelectServerDialog(SelectServerDialogProperties properties)
        {
            Properties = properties;

            return PartialView(Properties);
        }

        [HttpPost]
        public ActionResult ServerTypeProperties(string serverType)
        {
            // The posted serverType is used as the partial view's name.
            return PartialView(serverType, Properties);
        }

        [HttpPost]
        public ActionResult SetDashboardServer(string dashboardCode, string url, string userName, string password, string scope)
        {
            // The password is logged only as asterisks, and as an empty string when none was
            // given.
            Log.Debug("Set Dashboard Server: dashboardCode='{0}', url='{1}', userName='{2}', password='{3}', scope='{4}'", 
                dashboardCode, url, userName, string.IsNullOrEmpty(password) ? "" : "******", scope);
            var dashboards = UserSessionData.UserDashboards(url, User.Identity.Name);
            if (!string.IsNullOrWhiteSpace(dashboardCode))
            {
                // The code is turned into an Id with the URL, so it is only looked up among that
                // URL's dashboards, and a miss is logged rather than reported to the client.
                var d = dashboards.Where(d1 => d1.Id == Dashboard.GetDashboardId(url, dashboardCode)).FirstOrDefault();
                if (d != null)
                {
                    SetDashboardServer(d, url, userName, password, scope);
                }
                else
                {
                    Log.Error("Dashboard Code '{0}' not found. SetDashboardServer skipped", dashboardCode);
                }
            }
            else
            {
                foreach (var d in dashboards)
                {
                    SetDashboardServer(d, url, userName, password, scope);
                }
            }
            return Json("OK", JsonRequestBehavior.AllowGet);
        }

        public static void SetDashboardServer(Dashboard dash, string url, string userName, string password, string scope)
        {
            dash.SetServer(url, scope);
        }
    }
}
