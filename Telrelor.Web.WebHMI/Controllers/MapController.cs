/*
 * Serves the map page and its AJAX data. Index builds the map from the user's tree data, while
 * GetMapPins and LogSelectionScreen both run the posted filters through GetLoggers over that
 * tree's data descendants. GetPins groups the matching loggers by exact coordinates, one pin each.
 * LogSelectionScreen groups them by the name of a client-level ancestor for a partial view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Telrelor.BusinessObjects.Entities;
using Telrelor.Web.WebHMI.Logic;
using Telrelor.Web.WebHMI.ViewModels;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class MapController : BaseWebHMIController
    {
        /// <summary>
        /// Filter values posted by the map page; null coordinates or dates, or a blank path, turn
        /// that filter off.
        /// </summary>
        public class LogSelectionFilters
        {
            public decimal? Latitude { get; set; }
            public decimal? Longitude { get; set; }
            public System.DateTime? FromDate { get; set; }
            public System.DateTime? ToDate { get; set; }
            public bool ShowActive { get; set; }
            public bool ShowInActive { get; set; }
            public string LogFilePath { get; set; }
        }

        public ActionResult Index()
        {
            Log.Debug("Map Index start");
            var viewData = new MapViewModel(UserSessionData.TreeData(User.Identity.Name));
            return View(viewData);
        }

        private IEnumerable<MapPinViewModel> GetPins(LogSelectionFilters filters)
        {
            // One pin per distinct coordinate pair; e.g. three loggers at one point with two
            // distinct LoggerNames give the title "Logs: 3 - Last Updated: <latest EndDate>" and
            // NoOfLoggers 2, a lone logger shows its Name, and IsLive is true if any logger there
            // is live.
            var pins = GetLoggers(filters)
                .GroupBy(l => new { Latitude = l.Latitude, Longitude = l.Longitude })
                .Select(g => new MapPinViewModel()
                {
                    Latitude = g.Key.Latitude,
                    Longitude = g.Key.Longitude,
                    Title = string.Format("{0} - Last Updated: {1:G}", g.Count() > 1 ? "Logs: " + g.Count() : g.First().Name, g.Max(d => d.EndDate)),
                    NoOfLoggers = g.Select(l => l.LoggerName).Distinct().Count(),
                    IsLive = g.Any(l => l.IsLive)
                });
            
            return pins;
        }

        private IEnumerable<TreeNode> GetLoggers(LogSelectionFilters filters)
        {
            IEnumerable<TreeNode> loggers = UserSessionData.TreeData(User.Identity.Name).DataDescendants;
            // The location filter applies only when both coordinates are given, and it matches
            // exactly.
            if (filters.Latitude != null && filters.Longitude != null)
            {
                loggers = loggers.Where(l => l.Latitude == filters.Latitude.Value && l.Longitude == filters.Longitude.Value);
            }

            // ShowActive false drops live loggers and ShowInActive false drops the others, so with
            // both false nothing is left.
            if (!filters.ShowActive)
            {
                loggers = loggers.Where(l => !l.IsLive);
            }

            if (!filters.ShowInActive)
            {
                loggers = loggers.Where(l => l.IsLive);
            }

            if (filters.FromDate != null)
            {
                // Both date bounds test EndDate and are inclusive.
                loggers = loggers.Where(l => l.EndDate >= filters.FromDate);
            }

            if (filters.ToDate != null)
            {
                loggers = loggers.Where(l => l.EndDate <= filters.ToDate);
            }

            if (!string.IsNullOrWhiteSpace(filters.LogFilePath))
            {
                // A case-sensitive substring match on the logger's path.
                loggers = loggers.Where(l => l.Path.Contains(filters.LogFilePath));
            }

            return loggers;
        }

        [HttpPost]
        public ActionResult GetMapPins(LogSelectionFilters filters)
        {
            // Pins are serialised to JSON for the map script.
            return Json(GetPins(filters), JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult LogSelectionScreen(LogSelectionFilters filters)
        {
            var locationView = new MapLocationViewModel();
            foreach (var logger in GetLoggers(filters))
            {
                var clientName = "Unknown"; 
                // Customer and FIELD ancestors are always searched for, and WELL only when the
                // logger itself is not a WELL.
                var types = new List<string> { "Customer", "FIELD" };
                if (logger.Type != "WELL") { types.Add("WELL"); }

                var client = logger.GetParent(types.ToArray());
                if (client != null) { clientName = client.Name; }

                // Clients are matched by title, so loggers under same-named clients share one
                // entry, and only the first logger's Header lines, joined with <br/>, become its
                // Information.
                var clientView = locationView.Clients.Where(c => c.Title == clientName).FirstOrDefault();
                if (clientView == null)
                {
                    clientView = new MapLocationClientViewModel()
                    {
                        Title = clientName,
                        Information = (logger.Header != null && logger.Header.Count > 0) ? string.Join("<br/>", logger.Header) : ""
                    };
                    locationView.Clients.Add(clientView);
                }
                clientView.Loggers.Add(logger);
            }

            return PartialView("_LogSelectionScreen", locationView);
        }
    }
}
