using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.UI;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Telrelor.BusinessObjects.DataAccess {
    /// <summary>
    /// Supplies the UI with dashboards, trend objects read from dashboard XML, user groups and the
    /// logger tree for one user. GetTreeData takes both a connection id and a user name, so the
    /// tree it returns can differ from one user to another on the same connection.
    /// </summary>
    public interface IUIDataAccess {
        /// <summary>
        /// Retrieves the list of available Dashboards
        /// </summary>
        /// <returns>A list that contains the Dashboard Entity Objects available</returns>
        List<Dashboard> GetDashboards();

        /// <summary>
        /// Retrieves the Dashboard from the specified Dashboard XML File
        /// </summary>
        /// <param name="XMLfile">The xml file to read</param>
        Dashboard GetDashboard(string path, string XMLfile);

        /// <summary>
        /// From the given XML node, reads the trend object
        /// </summary>
        /// <param name="node">The XML node that contains the trend</param>
        /// <param name="objectId">The trend object id</param>
        /// <returns>A trend object</returns>
        TrendObject ReadTrend(XElement node, int objectId);

        /// <summary>
        /// Gets the list of user groups
        /// </summary>
        IEnumerable<string> GetUserGroups();

        /// <summary>
        /// Gets the tree of logger information for the user
        /// </summary>
        /// <param name="connectionId">The connectionId to use when creating the tree</param>
        /// <param name="userName">The userName of the currently logged in user</param>
        /// <returns>A TreeNode object which contains the children of this tree which are viable for this user</returns>
        TreeNode GetTreeData(int connectionId, string userName);

    }
}
