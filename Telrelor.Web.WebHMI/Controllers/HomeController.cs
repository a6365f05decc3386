/*
 * Entry point controller: Index sends the user to the map or to the dashboard depending on the
 * session's UsingSTO flag, and the other actions only render their views, two of them with a fixed
 * message.
 */
using System.Web.Mvc;
using Telrelor.Web.WebHMI.Logic;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class HomeController : BaseWebHMIController
    {
        public ActionResult Index()
        {
            // The choice is made afresh on every visit and logged at info level before the
            // redirect.
            if (UserSessionData.UsingSTO)
            {
                Log.Info("HomeController.Index: redirecting to Map");
                return RedirectToAction("Index", "Map");
            }
            else
            {
                Log.Info("HomeController.Index: redirecting to Dashboard");
                return RedirectToAction("Index", "Dashboard");
            }
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";
            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";
            return View();
        }

        public ActionResult TimeStampTest()
        {
            return View();
        }

        public ActionResult DeviceTest()
        {
            return View();
        }
    }
}
