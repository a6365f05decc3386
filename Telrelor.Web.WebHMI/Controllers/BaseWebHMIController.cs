using System.Web.Mvc;
using Telrelor.Web.WebHMI.Logging;

namespace Telrelor.Web.WebHMI.Controllers
{
    /// <summary>
    /// The site's controllers: with the site's log
    /// </summary>
    public abstract class BaseWebHMIController : Controller
    {
        /// <summary>
        /// Every controller shares the single TraceLogger.Instance.
        /// </summary>
        protected ILogger Log
        {
            get { return TraceLogger.Instance; }
        }
    }
}
