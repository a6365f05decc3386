using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Telrelor.Web.WebHMI.Models;

namespace Telrelor.Web.WebHMI.Security
{
    /// <summary>
    /// Hands the signed-in user of the request on to Web API; refuses the call when there is none
    /// </summary>
    public class AuthorisationAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var user = HttpContext.Current?.User;
            // Only requests signed in by BasicAuthentication carry an ApplicationUser. Anything
            // else gets 401.
            if (user?.Identity is ApplicationUser)
            {
                // Hands the principal to Web API so [Authorize] and User see the same user.
                actionContext.RequestContext.Principal = user;
            }
            else
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }
}
