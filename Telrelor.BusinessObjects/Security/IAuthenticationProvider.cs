/*
 * Contract to check a user name and password, or look up a user by name, each returning an
 * IIdentity.
 */
using System.Security.Principal;

namespace Telrelor.BusinessObjects.Security {
    public interface IAuthenticationProvider {
        IIdentity Authenticate(string userName, string password);

        IIdentity FindByUserName(string userName);
    }
}
