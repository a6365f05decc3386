using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace User_Query
{
    public class UserQuery
    {
        /// <summary>
        /// Gets the names of the local groups that the user belongs to
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns>the group names, or null when the user is not found</returns>
        public static string[] ViewUserPermissions(string strUserName)
        {
            PrincipalContext context = new PrincipalContext(Utils.GetContextType());
            UserPrincipal user = Utils.GetUser(context, strUserName);
            // An unknown user gives null rather than an empty array; GetUserPaths treats both the
            // same way.
            if (user == null)
                return null;

            return user.GetGroups().Select(g => g.Name).ToArray();
        }
    }
}
