/*
 * Signs each request in from its Authorization header. SignIn decodes Basic credentials and checks
 * them with the local machine provider. It then builds a principal whose identity carries the
 * account's relative id and whose roles are the user's groups. Authenticate sets that principal or
 * answers 401.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using Telrelor.BusinessObjects.Security;
using Telrelor.Security.Windows.Providers;
using Telrelor.Web.WebHMI.Logic;
using Telrelor.Web.WebHMI.Models;

namespace Telrelor.Web.WebHMI.Security
{
    /// <summary>
    /// Signs every request in with HTTP Basic credentials of a local machine account
    /// </summary>
    public static class BasicAuthentication
    {
        private static readonly IAuthenticationProvider provider = new WindowsLocalMachineAuthenticationProvider();

        /// <summary>
        /// Sets the request's user from its credentials; without valid ones, answers 401 and ends the request
        /// </summary>
        public static void Authenticate(HttpApplication application)
        {
            var context = application.Context;
            IPrincipal user = SignIn(context.Request.Headers["Authorization"]);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Telrelor WebHMI\"");
                context.Response.Write("Sign in with a local account of the server.");
                // CompleteRequest skips the remaining pipeline steps up to EndRequest, so no
                // controller runs. The return keeps context.User unset.
                application.CompleteRequest();
                return;
            }
            context.User = user;
        }

        private static IPrincipal SignIn(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string[] credentials;
            try
            {
                // The text after "Basic " is Base64 of UTF-8 "user:password". Splitting at the
                // first colon only lets the password hold colons: "op:a:b" gives user "op" and
                // password "a:b".
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            }
            catch (FormatException)
            {
                return null;
            }
            IIdentity identity = credentials.Length == 2 ? provider.Authenticate(credentials[0], credentials[1]) : null;
            if (identity == null)
            {
                return null;
            }
            // The last part of the account SID is its relative id; for example, a SID ending in
            // "-1001" gives 1001.
            int userId = int.Parse(WindowsLocalMachineActions.GetUser(identity.Name).Sid.Value.Split('-').Last());
            var roles = UserSessionData.UIDataAccess(null, identity.Name).GetUserGroups().ToArray();
            return new GenericPrincipal(new ApplicationUser(identity, userId), roles);
        }
    }
}
