/*
 * Serves dashboards and their trend data to the browser over MVC actions. Display picks the
 * dashboard list for the user and source. Dashboard binds a SignalR connection id to one Dashboard
 * in the user's SignalRConnections dictionary, attaches the UserSessionData event handlers when
 * the first connection for a dashboard id arrives, detaches them when the last one leaves, and
 * returns a scaled clone as a partial view. The trend actions look up the dashboard by user,
 * source and code, then the trend by id, answer with a JSON error when either is missing, and read
 * log data using Unix millisecond times. ImportTrendXML swaps a trend for one parsed from an
 * uploaded XML file, and the static dashboardsLock serializes every change to the connection
 * dictionaries.
 */
namespace Telrelor.Web.WebHMI.Controllers
{
    using BusinessObjects;
    using BusinessObjects.DataAccess;
    using BusinessObjects.Entities;
    using BusinessObjects.Logging;
    using BusinessObjects.UI;

    using Telrelor.Web.WebHMI.Logic;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using System.Xml;
    using System.Xml.Linq;

    public class DashboardController : BaseWebHMIController
    {
        /// <summary>
        /// Static, so one lock object serves every controller instance and every user. Dashboard
        /// holds it while it checks, adds, reassigns and counts entries in a SignalRConnections
        /// dictionary, so the count-then-attach and count-then-detach steps for event handlers run
        /// as one unit per request; because it is shared, requests from different users queue on it
        /// too.
        /// </summary>
        private static object dashboardsLock = new object();

        //
        // GET: /Dashboard/

        /// <summary>
        /// Redirects to the Display action.
        /// </summary>
        /// <returns></returns>
        /// Request URL: /Dashboard
        public ActionResult Index()
        {
            Log.Info("Index(): Redirecting to Display");
            return RedirectToAction("Display");
        }

        /// <summary>
        /// Open Dashboard by request. If not found or STO Mode is set redirects to Map.
        /// </summary>
        /// <param name="id">Dashboard name</param>
        /// <param name="source">Source of data</param>
        /// <returns>View with list of  available Dashboards</returns>
        /// Request URL: /Dashboard/Display/{id}?source=XXXXXXXXXXXXXXX
        public ActionResult Display(string id, string source)
        {
            Log.Info("Display(id='{0}', source='{1}')", id, source);

            // In STO mode a dashboard list already loaded for this user and source is reused;
            // otherwise it is loaded on demand when a source is given, and the user is sent to the
            // Map when it is not. Outside STO mode UserDashboards is returned with no check.
            if (UserSessionData.UsingSTO)
            {
                if (UserSessionData.UserHasDashboardsLoaded(source, User.Identity.Name))
                {
                    Log.Info("Dashboards were loaded for the user '{0}', Source '{1}'. Displaying Dashboard", User.Identity.Name, source);
                    return View(UserSessionData.UserDashboards(source, User.Identity.Name));
                }
                Log.Warn("Dashboards were NOT loaded for the user '{0}', Source '{1}'", User.Identity.Name, source);

                // Loading needs a source, so a null, empty or whitespace-only source falls through
                // to the Map redirect.
                if (!string.IsNullOrWhiteSpace(source))
                {
                    try
                    {
                        Log.Info("Loading Dashboards for Source '{0}', User '{1}'...", source, User.Identity.Name);
                        List<Dashboard> dashboards = UserSessionData.GetDashboards(source, User.Identity.Name);
                        // Count() runs on the returned list, so a null list from GetDashboards
                        // would throw here and be logged and rethrown by the general catch.
                        Log.Info("'{0}' Dashboards loaded.", dashboards.Count());

                        return View(dashboards);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // A denied access is shown to the user as a model error over an empty
                        // list, so the view renders with the message instead of failing the
                        // request.
                        Log.Error("Failed to Display Dashboard", ex);
                        ModelState.AddModelError("", ex.Message);
                        return View(new List<Dashboard>());
                    }
                    catch (Exception ex)
                    {
                        // Every other failure is logged and rethrown unchanged, leaving the error
                        // response to the MVC pipeline.
                        Log.Error("Failed to Display Dashboard", ex);
                        throw;
                    }
                }
                else
                {
                    Log.Info("STO Mode, dashboards were not loaded and no Source set. Redirecting to the Map");
                    return RedirectToAction("Index", "Map");
                }
            }
            else
            {
                return View(UserSessionData.UserDashboards(source, User.Identity.Name));
            }
        }

        /// <summary>
        /// Get Dashboard with all means to update dashboard 
        /// </summary>
        /// <param name="parameters">Parameters of the Dashboard</param>
        /// <returns>View of HTML Document and Rendering Information</returns>
        /// Request URL: POST /Dashboard/Dashboard
        /// Request Body: JSON
        /// Response Body: HTML with JS script in it
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [HttpPost]
        public ActionResult Dashboard(DashboardParameters parameters)
        {
            // Width and Height in parameters are only used at the end, for scaling; SignalRId,
            // Source and DashboardCode drive the binding.
            Log.Debug("Getting Dashboard for SignalRId: {0}", parameters.SignalRId);

            try
            {
                // The parse only validates the id, and the Guid value is dropped. The Guid
                // constructor throws for a null or malformed string, for example "abc", and the
                // bare catch turns that into a 400 before any shared state is touched.
                var connectionGuid = new Guid(parameters.SignalRId); //check if value is valid (Guid)
            }
            catch
            {
                Log.Error("SignalRId needs to be valid Guid");
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest, "SignalRId needs to be valid Guid");
            }
            // This per-user dictionary maps each SignalR connection id to the Dashboard that
            // connection is watching. Several connections, such as two browser tabs, may point at
            // dashboards with the same Id, and the handler bookkeeping below depends on counting
            // them.
            Dictionary<string, Dashboard> dashboards = WebAppData.GetApplicationUser(User.Identity.Name).SignalRConnections;
            Dashboard dashboard;

            lock (dashboardsLock)
            {
                // A connection id not yet in the dictionary is being bound for the first time.
                if (!dashboards.ContainsKey(parameters.SignalRId))
                {
                    //Find Dashboard in the list
                    Dashboard dash = UserSessionData.GetDashboard(User.Identity.Name, parameters.Source, parameters.DashboardCode);

                    // A missing dashboard returns 404 JSON before anything is added, so the
                    // dictionary only ever holds found dashboards.
                    if (dash == null)
                    {
                        var message = string.Format("Dashboard Source '{0}', Code '{1}' was not found. Signal R Connection Id '{2}', User Name: '{3}'", parameters.Source, parameters.DashboardCode, parameters.SignalRId, User.Identity.Name);
                        Log.Info(message);
                        Response.StatusCode = (int)HttpStatusCode.NotFound;
                        return Json(new AJAXGenericErrorMessage() { Error = "Error", Message = message }, JsonRequestBehavior.AllowGet);
                    }

                    Log.Info("Adding Dashboard Code '{0}' to the users Signal R Connection Id '{1}' list", parameters.DashboardCode, parameters.SignalRId);
                    dashboards.Add(parameters.SignalRId, dash);
                    // Setting ResendConfig makes the next push carry the full configuration, which
                    // a newly bound connection has not received yet.
                    dash.ResendConfig = true;//new dashboard will receive full config

                    // The count runs after the Add, so 1 means this connection is the only one on
                    // this dashboard Id and the handlers are attached exactly once. With two tabs
                    // on the same dashboard, the first sees a count of 1 and attaches; the second
                    // sees 2 and skips, which avoids duplicate deliveries.
                    if (dashboards.Where(c => c.Value.Id == dash.Id).Count() == 1)
                    {
                        //first listner for Map ID assigned
                        dash.LiveChannelDataReceived += UserSessionData.LiveDataReceivedHandler;
                        dash.ChannelConfigChanged += UserSessionData.ChannelConfigChangedHandler;
                        dash.TrendNavigatorDataReceived += UserSessionData.TrendNavigatorDataReceivedHandler;
                        dash.TrendLiveDataReceived += UserSessionData.NewTrendLiveDataReceived;
                        Log.Info("Dashboard '{0}' Event handlers added", dash.Id);
                    }
                }
                else
                {
                    // The connection is already bound, so this branch either keeps or moves its
                    // binding.
                    Dashboard dash = dashboards[parameters.SignalRId];

                    // GetDashboardId builds the Id from source and code, so the same source and
                    // code mean the connection already watches this dashboard and nothing changes.
                    if (dash.Id == BusinessObjects.UI.Dashboard.GetDashboardId(parameters.Source, parameters.DashboardCode))
                    {
                        //Do nothing. Connection has same Id. 
                        Log.Warn("Signal R Connection Id '{1}' already is assigned to the Dashboard Id '{0}'. No need to change anything.", dash.Id, parameters.SignalRId);
                    }
                    else
                    {
                        //Change Id for the Connection
                        Dashboard newDash = UserSessionData.GetDashboard(User.Identity.Name, parameters.Source, parameters.DashboardCode);

                        // When the requested dashboard is missing, the 404 leaves the connection
                        // bound to its old dashboard with its handlers untouched.
                        if (newDash == null)
                        {
                            Response.StatusCode = (int)HttpStatusCode.NotFound;
                            return Json(new AJAXGenericErrorMessage() { Error = "Error", Message = string.Format("Dashboard Source '{0}', Code '{1}' was not found", parameters.Source, parameters.DashboardCode) }, JsonRequestBehavior.AllowGet);
                        }

                        Log.Info("Changing Dashboard Id '{0}' for the '{1}' to the users Signal R Connection Id '{2}' list", dash.Id, newDash.Id, parameters.SignalRId);

                        //old map
                        var dashCount = dashboards.Where(c => c.Value.Id == dash.Id).Count();

                        // The connection still points at the old dashboard while counting, so
                        // dashCount includes it. A value of 1 means it is the last listener and
                        // the handlers come off. With 3 connections on it, 2 remain, the log
                        // reports "2 more listener(s)" and the handlers stay.
                        if (dashCount == 1)
                        {
                            dash.LiveChannelDataReceived -= UserSessionData.LiveDataReceivedHandler;
                            dash.ChannelConfigChanged -= UserSessionData.ChannelConfigChangedHandler;
                            dash.TrendNavigatorDataReceived -= UserSessionData.TrendNavigatorDataReceivedHandler;
                            dash.TrendLiveDataReceived -= UserSessionData.NewTrendLiveDataReceived;
                            Log.Info("Dashboard '{0}' Event handlers removed", dash.Id);
                        }
                        else
                        {
                            Log.Info("{0} more listener(s) are for the Dashboard '{1}'. Event handlers are NOT removed", dashCount - 1, dash.Id);
                        }

                        //new map
                        newDash.ResendConfig = true;

                        // This count runs before the reassignment below, so 0 means no connection
                        // watches newDash's Id yet and the handlers must be attached now. Moving
                        // the assignment above this check would make the count at least 1, and the
                        // handlers would never be attached.
                        if (dashboards.Where(c => c.Value.Id == newDash.Id).Count() == 0)
                        {
                            newDash.LiveChannelDataReceived += UserSessionData.LiveDataReceivedHandler;
                            newDash.ChannelConfigChanged += UserSessionData.ChannelConfigChangedHandler;
                            newDash.TrendNavigatorDataReceived += UserSessionData.TrendNavigatorDataReceivedHandler;
                            newDash.TrendLiveDataReceived += UserSessionData.NewTrendLiveDataReceived;

                            Log.Info("Dashboard '{0}' Event handlers added", newDash.Id);
                        }
                        else
                        {
                            Log.Info("There are listeners for the Dashboard '{0}' assigned", newDash.Id);
                        }

                        // The reassignment comes last so both counts above see the dictionary as
                        // it was before the move.
                        dashboards[parameters.SignalRId] = newDash;
                        Log.Info("Changing Dashboard Code '{0}' for the '{1}' to the users Signal R Connection Id '{2}' list", dash.Id, newDash.Id, parameters.SignalRId);
                    }
                }
                // The bound dashboard is read inside the lock, so it matches the binding this
                // request just made or kept.
                dashboard = dashboards[parameters.SignalRId];
            }

            // Scale is applied to the copy returned by Clone, not to the Dashboard stored in the
            // dictionary that other connections and the event handlers keep using.
            var dashboardClone = (Dashboard)dashboard.Clone();
            //scale dashboard if not mobile device or if tablet
            if (!Request.Browser.IsMobileDevice || WebAppData.IsTablet(Request))
            {
                // Desktop browsers and tablets get the layout scaled to the posted browser Width
                // and Height in pixels; other mobile devices get it unscaled.
                dashboardClone.Scale(parameters.Width, parameters.Height);
            }
            Log.Debug("Returning Dashboard '{0}' for SignalRId: {1}", parameters.DashboardCode, parameters.SignalRId);
            return PartialView("_Dashboard", dashboardClone);
        }

        /// <summary>
        /// Adds Dashboard by path for current user
        /// </summary>
        /// <param name="path">Full path of the Dashboard</param>
        /// <param name="source">Source of data</param>
        /// <returns>New Dashboard Code</returns>
        /// Request URL: POST /Dashboard/AddDashboard
        /// Request Body: path: {path}
        /// Response Body: New Dashboard Code
        /// Error Code: 500 (Internal Server Error)
        [HttpPost]
        public ActionResult AddDashboard(string path, string source)
        {
            Log.Debug("Adding Dashboard by Path {0}", path);
            // The dashboard is resolved by its full path for this user and source, and only its
            // DashCode goes back, as JSON of the form {"DashCode": ...}.
            Dashboard dashboard = UserSessionData.GetDashboardByPath(source, User.Identity.Name, path);

            return Json(new { dashboard.DashCode }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieves the Trend UI Config and Data Points
        /// </summary>
        /// <param name="source">Source Id</param>
        /// <param name="dashboardCode">Dashboard position</param>
        /// <param name="trendId">Trend Id</param>
        /// <returns>Trend UI Config and Data Points</returns>
        /// Request URL: POST /Dashboard/GetTrendUIConfig
        /// Request Body: source={source};dashboardCode={dashboardCode};trendId={trendId}
        /// Response Body: Settings
        /// Error Code: 500 (Internal Server Error) and if not found 404            
        [HttpPost]
        public ActionResult GetTrendUIConfig(string source, string dashboardCode, string trendId)
        {
            // The log call has no placeholder, so trendId does not appear in the message.
            Log.Debug("Getting Trend Info", trendId);
            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Dashboard Code '{0}'  not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            // A trend is matched by Id among the dashboard's TrendObject elements only; if several
            // share the Id, the first one wins.
            TrendObject trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == trendId).FirstOrDefault();

            if (trend == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Trend Id '{0}'  not found", trendId) }, JsonRequestBehavior.AllowGet);
            }

            // The whole TrendObject is serialized as the response, so its public properties make
            // up the UI config sent to the client.
            return Json(trend, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieves the default Data Export Settings for the Trend
        /// </summary>
        /// <param name="source">Source Id</param>
        /// <param name="dashboardCode">Dashboard position</param>
        /// <param name="trendId">Trend Id</param>
        /// <returns>Data Export Settings</returns>
        /// Request URL: POST /Dashboard/GetTrendDataExportSettings
        /// Request Body: source={source};dashboardCode={dashboardCode};trendId={trendId}
        /// Response Body: Settings
        /// Error Code: 500 (Internal Server Error) and if not found 404            
        [HttpPost]
        public ActionResult GetTrendDataExportSettings(string source, string dashboardCode, string trendId)
        {
            Log.Debug("Getting Trend Data Export Settings", trendId);
            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Dashboard Code '{0}'  not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            TrendObject trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == trendId).FirstOrDefault();

            if (trend == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Trend Id '{0}'  not found", trendId) }, JsonRequestBehavior.AllowGet);
            }

            // The trend is only checked for existence; the settings come from the source's log
            // data access and are keyed by the signed-in user's UserId, so they match what
            // GetDataExportSettings returns for the same dashboard.
            var settings = dashboard.GetLogDataAccess(source).GetDefaultDataExportSettings(((ApplicationUser)User.Identity).UserId);

            return Json(settings, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieves the default Data Export Settings for the Dashboard
        /// </summary>
        /// <param name="source">Source Id</param>
        /// <param name="dashboardCode">Dashboard position</param>
        /// <returns>Data Export Settings</returns>
        /// Request URL: POST /Dashboard/GetDataExportSettings
        /// Request Body: source={source};dashboardCode={dashboardCode}
        /// Response Body: Settings
        /// Error Code: 500 (Internal Server Error) and if not found 404            
        [HttpPost]
        public ActionResult GetDataExportSettings(string source, string dashboardCode)
        {
            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Dashboard Code '{0}'  not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            // Same lookup as the trend variant, without a trend check.
            var settings = dashboard.GetLogDataAccess(source).GetDefaultDataExportSettings(((ApplicationUser)User.Identity).UserId);

            return Json(settings, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Get supported Date Formats from the server
        /// </summary>
        /// <returns></returns>
        /// Request URL: GET /Dashboard/GetDateTimeFormats
        /// Response Body: List of supported time formats in standart .NET format 
        [HttpGet]
        public ActionResult GetDateTimeFormats()
        {
            // Only the dictionary values, the format strings, are sent as a JSON array; the keys
            // are dropped.
            return Json(Dictionaries.DateTimeFormats.Select(d => d.Value).ToArray(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieves the Trend Initial Data
        /// </summary>
        /// <param name="source">Source Id</param>
        /// <param name="dashboardCode">Dashboard position</param>
        /// <param name="trendId">Trend Id</param>
        /// <param name="noOfSamples">Number of samples to retrieve</param> 
        /// <returns>Live state, Navigator Data and Header Text of the Trend</returns>
        /// Request URL: POST /Dashboard/GetTrendDataRange
        /// Request Body: source={source};dashboardCode={dashboardCode};trendId={trendId}
        /// Response Body: Settings
        /// Error Code: 500 (Internal Server Error) and if not found 404            
        [HttpPost]
        public ActionResult GetTrendDataRange(string source, string dashboardCode, string trendId, int noOfSamples)
        {
            Log.Debug("Getting Trend Info", trendId);
            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Dashboard Code '{0}'  not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            TrendObject trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == trendId).FirstOrDefault();

            if (trend == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Trend Id '{0}'  not found", trendId) }, JsonRequestBehavior.AllowGet);
            }

            TrendInitialData trendData = null;
            try
            {
                // Only LogFileException is caught here; any other exception from the read
                // propagates out of the action.
                trendData = dashboard.ReadTrendInitialData(((ApplicationUser)User.Identity).UserId, trendId, (uint)noOfSamples);
            }
            catch (LogFileException e)
            {
                // A log read failure becomes a 500 with a generic JSON message, and the details go
                // to the server log only.
                Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                Log.Error("Failed to read Trend Initial Data", e);
                return Json(new AJAXGenericErrorMessage() { Error = "Failed to read data", Message = "See log file for more information" }, JsonRequestBehavior.AllowGet);
            }

            // The navigator series keeps only timestamps: each key becomes a pair [unixMs, null],
            // so the client gets the time points with no values.
            IEnumerable<double?[]> channelValues = trendData.NavigatorData.Select(d => new double?[] { Converters.ToUnixTimestampMiliseconds(d.Key), default(double?) });

            return Json(new { trendData.IsLive, NavigatorData = channelValues, trendData.HeaderText }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieves the Trend Extended Data
        /// </summary>
        /// <param name="source">Source Id</param>
        /// <param name="dashboardCode">Dashboard position</param>
        /// <param name="trendId">Trend Id</param>
        /// <param name="unixStartTimeInMs">Range Start</param>
        /// <param name="unixEndTimeInMs">Range End</param>
        /// <param name="noOfSamples">Number of samples to retrieve</param>
        /// <param name="textLogsGroupSize">Field to set how many rows should be returned. Other will be just counted and summarized in another row</param>
        /// <returns>Channel Data, Text Entries and Events Info</returns>
        /// Request URL: POST /Dashboard/GetTrendData
        /// Request Body: source={source};dashboardCode={dashboardCode};trendId={trendId}
        /// Response Body: Settings
        /// Error Code: 500 (Internal Server Error) and if not found 404            
        [HttpPost]
        public ActionResult GetTrendData(string source, string dashboardCode, string trendId, long unixStartTimeInMs, long unixEndTimeInMs, uint noOfSamples, int textLogsGroupSize, bool isOHLC)
        {
            Log.Debug("Getting Trend Info", trendId);

            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Dashboard Code '{0}'  not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            // A group size outside 0 to 50 is replaced by 4. For example, 60 and -1 both become 4,
            // while 0 is kept and makes GroupTextEntries return no event info.
            if (textLogsGroupSize < 0 || textLogsGroupSize > 50)
            {
                textLogsGroupSize = 4;
            }

            // The dashboard is checked before the group size is clamped, and the trend after it.
            TrendObject trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == trendId).FirstOrDefault();

            if (trend == null)
            {
                Response.StatusCode = (int)HttpStatusCode.NotFound;
                Response.ContentType = "application/json";
                return Json(new AJAXGenericErrorMessage() { Error = "Not Found", Message = string.Format("Trend Id '{0}'  not found", trendId) }, JsonRequestBehavior.AllowGet);
            }

            // The client's Unix millisecond bounds are converted to the log time type the read
            // expects.
            var startTime = Converters.UnixTimeMilisecondsToLogTime(unixStartTimeInMs);
            var endTime = Converters.UnixTimeMilisecondsToLogTime(unixEndTimeInMs);
            var trendData = dashboard.ReadTrendFilteredLogData(((ApplicationUser)User.Identity).UserId, trendId, startTime, endTime, noOfSamples, true);

            // Each channel contributes the CloseTime of its last value, or null when it has no
            // values, and the largest of these is taken as the latest returned point.
            var lastPointTime = trendData.ChannelValues.Max(val => (val.Value.Count() > 0) ? val.Value.Last().CloseTime : null);
            // The requested range, the latest returned point and the sample count are passed to
            // the trend object taken from the dashboard, not to a copy.
            trend.SetNumberOfPointsToRequest(startTime, endTime, lastPointTime, (int)noOfSamples);

            // With isOHLC set, each channel becomes an array of [openTimeMs, open, high, low,
            // close] rows. Otherwise each sample expands into four [timeMs, value] points that
            // share the open time. For example, a sample at t with open 1, high 3, low 0 and close
            // 2 yields [t,1], [t,3], [t,0], [t,2], and a missing value becomes null through
            // ToNullableDouble.
            var result = ((isOHLC)
                             ? trendData.ChannelValues.Select(channels => channels.Value.Select(ohlc => new double?[] { Converters.ToUnixTimestampMiliseconds(ohlc.OpenTime), Converters.ToNullableDouble(ohlc.Open), Converters.ToNullableDouble(ohlc.High), Converters.ToNullableDouble(ohlc.Low), Converters.ToNullableDouble(ohlc.Close) }).ToArray()).ToArray()
                             : trendData.ChannelValues.Select(channels => channels.Value.SelectMany(ohlc => new[] { new[] { new double?(Converters.ToUnixTimestampMiliseconds(ohlc.OpenTime)), Converters.ToNullableDouble(ohlc.Open) }, new[] { new double?(Converters.ToUnixTimestampMiliseconds(ohlc.OpenTime)), Converters.ToNullableDouble(ohlc.High) }, new[] { new double?(Converters.ToUnixTimestampMiliseconds(ohlc.OpenTime)), Converters.ToNullableDouble(ohlc.Low) }, new[] { new double?(Converters.ToUnixTimestampMiliseconds(ohlc.OpenTime)), Converters.ToNullableDouble(ohlc.Close) } }).ToArray()).ToArray());

            // TextEntries lists every entry with a dd/MM/yyyy HH:mm:ss time string, while
            // EventsInfo groups the same entries into time buckets; end is passed before start to
            // match GroupTextEntries' parameter order.
            var jsonDatacontent = new
            {
                ChannelData = result,
                TextEntries = trendData.TextEntries.Select(e => new { Time = e.Time.DateTime.ToString("dd/MM/yyyy HH:mm:ss"), Message = e.Text }),
                EventsInfo = GroupTextEntries(unixEndTimeInMs, unixStartTimeInMs, noOfSamples, trendData.TextEntries, textLogsGroupSize)
            };
            return Json(jsonDatacontent, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Splits the requested range into buckets about noOfSamples / 16 wide and groups the text
        /// entries by bucket. Each bucket yields its earliest time, its entry count and an HTML
        /// message: the entries themselves when all fit within groupSize, or else a time range
        /// header, the first groupSize entries and a zoom hint.
        /// </summary>
        private IEnumerable<object> GroupTextEntries(long unixEndTimeInMs, long unixStartTimeInMs, uint noOfSamples, IEnumerable<LogTextEntry> textEntries, int groupSize)
        {
            // A group size of 0 switches event grouping off entirely.
            if (groupSize == 0)
            {
                return Enumerable.Empty<object>();
            }

            // The entries are converted once to Unix millisecond times with their text and
            // materialized, so the grouping below does not re-enumerate the source.
            var entries = textEntries.Select((t, i) => new { Time = Converters.ToUnixTimestampMiliseconds(t.Time), t.Text }).ToArray();
            var labelsPerRow = 16;

            var timelapse = unixEndTimeInMs - unixStartTimeInMs;
            // With a range of 3,200,000 ms and noOfSamples 320, 320 / 16 = 20 buckets of 160,000
            // ms each. Fewer than 16 samples gives 0, which is raised to 1, so the whole range
            // forms one bucket. A zero or negative range gives a width of 1 ms, so the divisor is
            // never zero.
            var timeLabelSeparation = Math.Max(1, timelapse / Math.Max(1, noOfSamples / labelsPerRow));

            // The subtraction and division are integer (long) arithmetic, so the key is the
            // truncated quotient before it is cast to decimal. An entry at 500,000 ms in the
            // example above gets key 3, and entries in the same bucket share a group.
            var data = entries.GroupBy(l => Math.Round((decimal)((l.Time - unixStartTimeInMs) / timeLabelSeparation), 0))
                       .Select(l => new { key = l.Key, values = new { SampleNo = l.Key, MinTime = l.Min(l1 => l1.Time), MaxTime = l.Max(l1 => l1.Time), TotalLabels = l.Count(), FirstFew = l.Take(groupSize) } }).Select(l => l.values).ToList();

            // Each entry is formatted as a span with its HH:mm:ss time and its text HTML-encoded,
            // and the spans are joined with line breaks. The parameter is dynamic because the
            // items are anonymous types.
            var joinEvents = new Func<IEnumerable<dynamic>, string>(list => string.Join("<br/>", list.Select(le => string.Format("<span class='event-entry'>{0:HH:mm:ss} - {1}</span>", (Converters.UnixTimeMilisecondsToDateTime((long)le.Time)), HttpUtility.HtmlEncode((string)le.Text)))));

            // A bucket lists its entries in full only when Take(groupSize) returned all of them.
            // With groupSize 4, a bucket of 3 shows all 3, while a bucket of 10 shows its first
            // and last times as day and time, the first 4 entries and the "(Zoom in for more
            // info)" hint.
            return data.Select(l => new { minTime = l.MinTime, totalLabels = l.TotalLabels, message = l.FirstFew.Count() >= l.TotalLabels ? joinEvents(l.FirstFew) : string.Format("<span>{0:ddd, HH:mm:ss} <em>to</em> {1:ddd, HH:mm:ss}</span><br />{2}<br /><br /><i>(Zoom in for more info)</i>", Converters.UnixTimeMilisecondsToDateTime(l.MinTime), Converters.UnixTimeMilisecondsToDateTime(l.MaxTime), joinEvents(l.FirstFew)) }).ToList();
        }

        /// <summary>
        /// Import XML format Trend and adds it to the Dashboard instead of existing one
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dashboardCode"></param>
        /// <param name="trendId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ImportTrendXML(string source, string dashboardCode, string trendId)
        {
            // Unlike the read actions, a missing dashboard or trend here gives 400, not 404.
            Dashboard dashboard = UserSessionData.GetDashboard(User.Identity.Name, source, dashboardCode);

            if (dashboard == null)
            {
                Response.StatusCode = (int)HttpStatusCode.BadRequest;
                return Json(new AJAXGenericErrorMessage() { Error = "Invalid Dashboard", Message = string.Format("Dashboard Code '{0}' not found", dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            TrendObject trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == trendId).FirstOrDefault();

            if (trend == null)
            {
                Response.StatusCode = (int)HttpStatusCode.BadRequest;
                return Json(new AJAXGenericErrorMessage() { Error = "Invalid Trend", Message = string.Format("Tren Id '{0}' not found in the Dashboard Code '{1}'", trendId, dashboardCode) }, JsonRequestBehavior.AllowGet);
            }

            // Only the first uploaded file is used, and a missing or zero-length upload ends in
            // the 400 "File not selected" below.
            if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
            {
                // Get the uploaded file from the Files collection
                HttpPostedFileBase file = Request.Files[0];

                // The whole upload is read into memory and decoded as UTF-8 before parsing.
                var inputStream = new BinaryReader(file.InputStream).ReadBytes(file.ContentLength);
                string fileContent = Encoding.UTF8.GetString(inputStream);

                XElement xml;

                //load file and check if it was valid for xml
                try
                {
                    // DTD processing is prohibited and the resolver is null, so a document with a
                    // DOCTYPE throws and no external resource is fetched during parsing.
                    // Whitespace-only nodes are dropped.
                    using (var reader = XmlReader.Create(new StringReader(fileContent), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
                    {
                        xml = XElement.Load(reader);
                    }
                    if (xml == null)
                    {
                        throw new Exception("Empty Document");
                    }
                    // The root name is compared in lower case, so <TrendXML> and <trendxml> are
                    // both accepted.
                    if (xml.Name.ToString().ToLower() != "trendxml")
                    {
                        throw new Exception("Bad format for XML file");
                    }
                }
                catch (Exception ex)
                {
                    // Any parse error, empty document or wrong root ends here as a 400 naming the
                    // uploaded file, with the exception written to the log.
                    string message = string.Format("Failed to load Trend from the file {0}", file.FileName);
                    Log.Error(message, ex);
                    Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    return Json(new AJAXGenericErrorMessage() { Error = "Invalid File", Message = message }, JsonRequestBehavior.AllowGet);
                }

                TrendObject newTrend = UserSessionData.UIDataAccess(string.Empty).ReadTrend(xml, 0);

                // The imported trend takes the old trend's DataSource and LogFileSource, so it
                // reads from the same server and log files as the trend it replaces.
                newTrend.SetServer(trend.DataSource, trend.LogFileSource);

                //copy old position and size onto the new element
                newTrend.position = trend.position;
                newTrend.size = trend.size;
                // Extend flags and Anchor are copied too, so the new trend occupies the same slot
                // and resizes the same way as the old one.
                newTrend.ExtendDown = trend.ExtendDown;
                newTrend.ExtendRight = trend.ExtendRight;
                newTrend.Anchor = trend.Anchor;

                //remove existing element, add new one
                dashboard.RemoveUIObject(trend);
                // Removal comes before adding, so the dashboard never holds both trends at once.
                dashboard.AddUIObject(newTrend);

                //clone old ID for the new element
                newTrend.Number = trend.Number;
                // Along with the trend object, the response carries the channel bar HTML rendered
                // on the server from the _ChannelBar partial for the new trend's DataPoints.
                var result = new { NewTrendObject = newTrend, ChannelBar = RazorSupport.RenderViewToString(this.ControllerContext, "_ChannelBar", newTrend.DataPoints) };
                // ResendConfig makes the next push send the full configuration, which now includes
                // the replaced trend.
                dashboard.ResendConfig = true;
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            Response.StatusCode = (int)HttpStatusCode.BadRequest;
            return Json(new AJAXGenericErrorMessage() { Error = "Invalid File", Message = "File not selected" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns custom CSS file if exists in the folder
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public FilePathResult CustomCss(string source)
        {
            Log.Debug("CustomCss(source:='{0}')", source);

            // GetWebHMIPath is given the source and the styles file name and returns the folder;
            // the file name is then joined onto it to form the full path.
            string fullFilePath = Path.Combine(UserSessionData.GetWebHMIPath(source, UserSessionData.CustomDashboardStylesFileName), UserSessionData.CustomDashboardStylesFileName);

            if (new FileInfo(fullFilePath).Exists)
            {
                Log.Info("Adding content of Custom Dashboard Styles File '{0}'", fullFilePath);
                // An existing file is streamed with the text/css content type.
                return File(fullFilePath, "text/css");
            }
            Log.Debug("Custom Styles File '{0}' not found. Returning no CSS", fullFilePath);
            // MVC treats a null action result as an empty response, so a missing styles file gives
            // an empty body.
            return null;
        }

        /// <summary>
        /// Provides all User Reports for the further processing
        /// </summary>
        /// <param name="url"></param>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="stack"></param>
        [HttpPost]
        public void LogInformation(string url, string message, string type, string stack)
        {
            // Matching is exact and case-sensitive: "info", "error" and "warning" map to their log
            // levels, the stack is logged only for "error", and any other type, including null, is
            // logged as a warning.
            switch (type)
            {
                case "info":
                    Log.Info("User ({0}) URL: {1} ;\n Info: {2}", User.Identity.Name, url, message);
                    break;
                case "error":
                    Log.Error("User ({0}) URL: {1} ;\n Error: {2} \n Stack: {3}", User.Identity.Name, url, message, stack);
                    break;
                case "warning":
                    Log.Warn("User ({0}) URL: {1} ;\n Warning: {2}", User.Identity.Name, url, message);
                    break;
                default:
                    Log.Warn("Received report from User {0} at URL: {1} ;\n Report: {2}", User.Identity.Name, url, message);
                    break;
            }
        }


        /// <summary>
        /// Inner class for the Dashboard Parameters
        /// </summary>
        public class DashboardParameters
        {
            /// <summary>
            /// Gets or sets SignalR id - Guid from string
            /// </summary>
            public string SignalRId { get; set; }

            /// <summary>
            /// Gets or sets Dashboard Code
            /// </summary>
            public string DashboardCode { get; set; }

            /// <summary>
            /// Gets or sets Data Source Id
            /// </summary>
            public string Source { get; set; }

            /// <summary>
            /// Gets or sets Browser width in Pixels
            /// </summary>
            public int Width { get; set; }

            /// <summary>
            /// Gets or sets Browser height in Pixels
            /// </summary>
            public int Height { get; set; }
        }
    }
}
