/*
 * Marks every Web API answer of the decorated actions as no-cache and no-store. Response is null
 * when the action threw, so the check skips those answers.
 */
using System.Net.Http.Headers;
using System.Web.Http.Filters;

namespace Telrelor.Web.WebHMI.Security
{
    /// <summary>
    /// Answers of AJAX calls are never cached
    /// </summary>
    public class AjaxHeadersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Response != null)
            {
                actionExecutedContext.Response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
            }
        }
    }
}
