/*
 * Serves template views over GET requests: the two export actions choose between a full view and a
 * simple view, while the options actions return their default view.
 */
using System.Web.Mvc;
using Telrelor.Web.WebHMI.Logic;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class TemplatesController : BaseWebHMIController
	{
		[HttpGet]
		public ActionResult DataExport()
		{
			// The full view needs both conditions; a non-Admin user, or a session without
			// UsingSTO, gets DataExportSimple instead.
			return HttpContext.User.IsInRole("Admin") && UserSessionData.UsingSTO ? View() : View("DataExportSimple");
		}

		[HttpGet]
		public ActionResult TrendDataExport()
		{
			return HttpContext.User.IsInRole("Admin") && UserSessionData.UsingSTO ? View() : View("TrendDataExportSimple");
		}

		[HttpGet]
		public ActionResult LineOptions()
		{
			return View();
		}

		[HttpGet]
		public ActionResult TrendOptions()
		{
			return View();
		}
	}
}
