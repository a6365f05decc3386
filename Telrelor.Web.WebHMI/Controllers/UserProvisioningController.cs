/*
 * Returns the default Index view, with no model and no further logic.
 */
using System.Web.Mvc;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class UserProvisioningController : BaseWebHMIController
	{
		public ActionResult Index()
		{
			return View();
		}
	}
}
