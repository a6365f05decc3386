using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using User_Query;

namespace Telrelor.DataAccess.ScadaPro.SiteToOffice
{
    /// <summary>
    /// Site to office: the loggers and groups of a user
    /// </summary>
    public static class STODataAccess
    {
        /// <summary>
        /// The tree of the folders that the user's groups give access to
        /// </summary>
        public static XDocument GetTreeData(string userName)
        {
            return UserTree.GetTreeData(userName);
        }

        /// <summary>
        /// The names of the user's local groups; none when the user is unknown
        /// </summary>
        public static List<string> GetUserGroups(string userName)
        {
            // A null result from ViewUserPermissions becomes an empty list, so this method never
            // returns null.
            return (UserQuery.ViewUserPermissions(userName) ?? new string[0]).ToList();
        }
    }
}
