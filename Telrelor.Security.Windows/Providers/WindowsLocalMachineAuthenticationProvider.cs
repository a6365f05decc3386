using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using Telrelor.BusinessObjects.Security;

namespace Telrelor.Security.Windows.Providers
{
    /// <summary>
    /// Signs users in with their local machine accounts
    /// </summary>
    public class WindowsLocalMachineAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// The user's identity when the password is the user's own and the account is not locked out; else null
        /// </summary>
        public IIdentity Authenticate(string userName, string password)
        {
            // The context is disposed on return. The lookup after validation opens its own
            // context.
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                // Valid credentials still give null if the account then cannot be found by name.
                return context.ValidateCredentials(userName, password) ? FindByUserName(userName) : null;
            }
        }

        public IIdentity FindByUserName(string userName)
        {
            var user = WindowsLocalMachineActions.GetUser(userName);
            // The identity carries only the account's name and the authentication type "Basic".
            return user == null ? null : new GenericIdentity(user.Name, "Basic");
        }
    }
}
