/*
 * Builds an XML tree of the product's directory hierarchy (Root, Region, Country, Customer,
 * asset-group levels), limited to the directories that a user's UP_Users and UP_Administrators
 * groups grant. GetUserPaths maps each group name to its directory, user groups first and then
 * admin groups, each set sorted. GetTreeData walks that map in order. For each group it renders
 * the group's directory and everything below it with DirToXml. It then either swaps that subtree
 * in for a node with the same Path or hangs it under its ancestors, building missing ancestors
 * with CreateNode. Every node carries AdminAccess (1 admin, 0 view, 2 for the starting root and
 * for ancestors built only to reach a granted node), Name, Path, Latitude, Longitude and
 * UserLimit.
 */
using System;
using System.Web;
using System.IO;
using System.Xml.Linq;
using System.DirectoryServices.AccountManagement;
using System.Security.AccessControl;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Telrelor.Scada.Replication;
using Telrelor.Scada.Channels;

using Tools;

namespace User_Query
{
    public static class UserTree
    {
        /// <summary>
        /// Throws if the user has no groups at all, or has groups but none of them is a UP_Users or
        /// UP_Administrators group. Returns early with the whole tree once the bare
        /// UP_Administrators group is met.
        /// </summary>
        public static XDocument GetTreeData(string strUserName)
        {
            // Everything below runs inside this using block, so the impersonation is disposed on
            // the normal return, on the early return and on any exception.
            using (Impersonator impersonator = new Impersonator("up_administrator", "", "<password>"))
            {
                // Get the userTree XML, based on user permissions.
                // The API gets a list of the user's security privilege groups.
                // If no privileges, it will return a null dictionary.
                Dictionary<string, string> userPaths = GetUserPaths(strUserName);
                if (userPaths == null)
                    throw new Exception(strUserName + " has no security privileges to use the system.");
                if (userPaths.Count <= 0)
                    throw new Exception("Logged on user has no group access.");

                XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
                // The tree starts as a bare Root node for the product root, with AdminAccess 2 and
                // no children. A root-level group replaces it; otherwise it receives only the
                // branches that the groups lead to.
                XElement xElementRoot = new XElement(CreateNode(0, new DirectoryInfo(Replication.GetReplicationProductRoot(".")), 2));
                xDoc.Add(xElementRoot);

                bool bCreateTreePath;
                int nLevel, nAccessLevel;

                // For each group, add all hierarchy nodes that do not yet exist.
                foreach (string strUPGroupFullName in userPaths.Keys)
                {
                    bCreateTreePath = true;

                    // Depth is the underscore count minus one. UP_Users gives 0 (Root),
                    // UP_Users_America gives 1 (Region), UP_Users_America_FL gives 2 (Country),
                    // and so on, matching the level numbers that DirToXml and CreateNode use.
                    nLevel = strUPGroupFullName.Split('_').Length - 1 - 1;

                    // Admin-level groups are named "UP_Administrators", which gives Admin access in Remote View.
                    // This is special because the Root node is set to "UP_Administrators".
                    if (strUPGroupFullName.Contains("UP_Administrators"))
                        nAccessLevel = 1;
                    else
                        nAccessLevel = 0; // Users get View access.

                    string strGroupPath = userPaths[strUPGroupFullName];

                    // Renders the group's whole directory subtree at the group's level. Its first
                    // Path child is the group directory itself, which the loop below compares
                    // against.
                    XElement xElementSecLevel = new XElement(DirToXml(new DirectoryInfo(strGroupPath), nLevel, nAccessLevel));

                    // Check each created node.  If one already exists in the xml document,
                    // then no need to create it, so set the bool variable.
                    foreach (XElement xElement in xDoc.Descendants("Path"))
                    {
                        if (xElement.Value.Equals(xElementSecLevel.Element("Path").Value))
                        {
                            bCreateTreePath = false;

                            // Now, that xml node was where Root replaced, so
                            // ensure it is set correctly in document.
                            if (nLevel == 0)
                            {
                                // Rebinding xElementRoot makes later groups search the new tree.
                                // When this root group is an admin group, every later key is an
                                // admin group below it, so the tree already has admin access
                                // everywhere and the method stops.
                                xElementRoot.ReplaceWith(xElementSecLevel);
                                xElementRoot = xElementSecLevel;
                                if (nAccessLevel == 1)
                                    return xDoc;  // We're done.
                            }
                            else
                                xElement.Parent.ReplaceWith(xElementSecLevel);

                            // Only the first matching node is replaced; the scan stops because the
                            // tree it was walking has just changed.
                            break;
                        }
                    }

                    if (bCreateTreePath)
                    {
                        // A Region-level group hangs directly under the root.
                        if (nLevel == 1)
                            xElementRoot.Add(xElementSecLevel);

                        if (nLevel > 1)
                        {
                            // Gives the components after the UP_ prefix, e.g.
                            // UP_Users_America_FL_Cust becomes [America, FL, Cust]. Index 0 is the
                            // region, 1 the country, 2 the customer and 3 the first asset group.
                            string[] strSplit = SplitPath(strUPGroupFullName);

                            // Regions are matched by Name, not Path. Each deeper level searches
                            // only the children of the match one level up; where nothing matches,
                            // the missing ancestors are built with CreateNode at AdminAccess 2 and
                            // with no children.
                            var xElementRegion = from el in xElementRoot.Elements("Region")
                                                 where el.Element("Name").Value.Equals(strSplit[0])
                                                 select el;

                            foreach (XElement el in xElementRegion)
                            {
                                // If the group is a Region, then add it to the Root.
                                if (nLevel == 2)
                                    el.Add(xElementSecLevel);

                                // Otherwise, look for another path node.
                                if (nLevel > 2)
                                {
                                    var country = from x in el.Elements("Country")
                                                  where x.Element("Name").Value.Equals(strSplit[1])
                                                  select x;

                                    foreach (XElement xCountry in country)
                                    {
                                        // If the group is a country, then add it here.
                                        if (nLevel == 3)
                                            xCountry.Add(xElementSecLevel);

                                        if (nLevel > 3)
                                        {
                                            // Like the other lookups, this query is deferred. Its
                                            // Count() below re-runs it, and that still shows
                                            // whether a match existed, because the loop only adds
                                            // beneath the matched customers and never beside them.
                                            var customer = from x in xCountry.Elements("Customer")
                                                           where x.Element("Name").Value.Equals(strSplit[2])
                                                           select x;

                                            foreach (XElement xCustomer in customer)
                                            {
                                                if (nLevel == 4)
                                                    xCustomer.Add(xElementSecLevel);

                                                if (nLevel > 4)
                                                {
                                                    // Only the first asset-group level is searched,
                                                    // under the element name configured as asset term 1.
                                                    // A group at level 5 or deeper is attached directly
                                                    // under the matching first-level asset group.
                                                    var assetGroup = 
                                                        from x in xCustomer.Elements(Replication.GetReplicationAssetTerm(".", 1))

                                                        where x.Element("Name").Value
                                                        .Equals(strSplit[3])

                                                        select x;

                                                    foreach (XElement xAssetGroup in assetGroup)
                                                        xAssetGroup.Add(xElementSecLevel);

                                                    //  No asset groups found, so create path
                                                    if (assetGroup.Count() == 0)
                                                    {
                                                        // The asset-group directory sits under the
                                                        // customer's LOGGED_DATA folder, the same layout
                                                        // that GetPathFromGroupName builds for group paths.
                                                        XElement xElementAssetGroup = new XElement(
                                                                CreateNode(4,
                                                                new DirectoryInfo(xCustomer.Element("Path").Value + "\\LOGGED_DATA\\" + strSplit[3]), 2));
                                                        xCustomer.Add(xElementAssetGroup);
                                                        xElementAssetGroup.Add(xElementSecLevel);
                                                    }
                                                }
                                            }

                                            // No customer found, so create path
                                            if (customer.Count() == 0)
                                            {
                                                XElement xElementCustomer = new XElement(CreateNode(3,
                                                            new DirectoryInfo(xCountry.Element("Path").Value + "\\" + strSplit[2]),
                                                             2));
                                                xCountry.Add(xElementCustomer);
                                                
                                                if (nLevel == 4)
                                                    xElementCustomer.Add(xElementSecLevel);

                                                if (nLevel > 4)
                                                {
                                                    XElement xElementAssetGroup = new XElement(CreateNode(4, new DirectoryInfo(xElementCustomer.Element("Path").Value + "\\LOGGED_DATA\\" + strSplit[3]), 2));
                                                    xElementCustomer.Add(xElementAssetGroup);
                                                    xElementAssetGroup.Add(xElementSecLevel);
                                                }
                                            }
                                        }
                                    }
                                    // No country found, so create path
                                    if (country.Count() == 0)
                                    {
                                        // No country of that name under the region: build the
                                        // Country, then the Customer and asset group as far as the
                                        // group's level needs, all as childless placeholders.
                                        XElement xElementCountry = new XElement(CreateNode(2,
                                            new DirectoryInfo(el.Element("Path").Value + "\\" + strSplit[1]),
                                            2));

                                        el.Add(xElementCountry);

                                        if (nLevel == 3)
                                            xElementCountry.Add(xElementSecLevel);

                                        // Customer
                                        if (nLevel > 3)
                                        {
                                            XElement xElementCustomer = new XElement(CreateNode(3,
                                            new DirectoryInfo(xElementCountry.Element("Path").Value + "\\" + strSplit[2]),
                                            2));
                                            xElementCountry.Add(xElementCustomer);
                                            
                                            if (nLevel == 4)
                                                xElementCustomer.Add(xElementSecLevel);

                                            if (nLevel > 4)
                                            {
                                                XElement xElementAssetGroup = new XElement(CreateNode(4,
                                               new DirectoryInfo(xElementCustomer.Element("Path").Value + "\\LOGGED_DATA\\" + strSplit[3]),
                                                2));

                                                xElementCustomer.Add(xElementAssetGroup);
                                                xElementAssetGroup.Add(xElementSecLevel);
                                            }
                                        }
                                    }
                                }
                            }

                            // If no region found, then create a region path
                            if (xElementRegion.Count() == 0)
                            {
                                // No matching region at all: build the whole chain from the
                                // product root by joining path parts, inserting LOGGED_DATA only
                                // before the asset group. The chain is attached to the root once
                                // it is complete.
                                string strpath = Replication.GetReplicationProductRoot(".") + "\\" + strSplit[0];
                                XElement xElementRegion1 = new XElement(CreateNode(1, new DirectoryInfo(strpath), 2));

                                // If the group is a Region, then add it to the Root.
                                if (nLevel == 2)
                                    xElementRegion1.Add(xElementSecLevel);

                                // Otherwise, create the country path.
                                if (nLevel > 2)
                                {
                                    strpath = strpath + "\\" + strSplit[1];

                                    var country1 = new XElement(CreateNode(2, new DirectoryInfo(strpath), 2));

                                    xElementRegion1.Add(country1);

                                    // If the group is a country, then add it here.
                                    if (nLevel == 3)
                                        country1.Add(xElementSecLevel);

                                    if (nLevel > 3)
                                    {
                                        strpath = strpath + "\\" + strSplit[2];

                                        var customer1 = new XElement(CreateNode(3, new DirectoryInfo(strpath), 2));

                                        country1.Add(customer1);

                                        if (nLevel == 4)
                                            customer1.Add(xElementSecLevel);

                                        if (nLevel > 4)
                                        {
                                            strpath = strpath + "\\LOGGED_DATA\\" + strSplit[3];

                                            var assetGroup1 = new XElement(CreateNode(4, new DirectoryInfo(strpath), 2));

                                            customer1.Add(assetGroup1);
                                            assetGroup1.Add(xElementSecLevel);
                                        }
                                    }
                                }
                                xElementRoot.Add(xElementRegion1);
                            }
                        }
                    }
                }
                // Reached when no bare UP_Administrators group ended the loop early.
                return xDoc;
            }
        }

        /// <summary>
        /// Splits the groupname by an underscore and returns the hierarchy components (ex. ROOT/REGION/COUNTRY/ETC)
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private static string[] SplitPath(string strPath)
        {
            // Parses the strPath string and removes any occurrences of "UP_User"
            // or UP_Administrators" from it.
            if (strPath.Contains("UP_Administrators"))
            {
                // Only the first occurrence is removed, and UP_Users is checked only when
                // UP_Administrators is absent.
                Int32 i = strPath.IndexOf("UP_Administrators");
                if (i >= 0)
                    strPath = strPath.Remove(i, "UP_Administrators".Length);
            }
            else if (strPath.Contains("UP_Users"))
            {
                Int32 i = strPath.IndexOf("UP_Users");
                if (i >= 0)
                    strPath = strPath.Remove(i, "UP_Users".Length);
            }

            // A bare UP_Users or UP_Administrators leaves an empty string and yields null.
            // GetTreeData calls this only for levels above 1, whose names always leave components
            // here.
            if (!strPath.Equals(""))
            {
                // Check if there's a leading underscore.  If so, we don't want it.
                if (strPath.StartsWith("_"))
                    strPath = strPath.Substring(1);

                // e.g. _America_FL loses its leading underscore and splits into [America, FL].
                string[] strSplit = strPath.Split('_');

                return strSplit;
            }
            else
                return null;
        }

        /// <summary>
        /// This is the centralized method to convert a directory structure into the XML format supported by the webserver's treeview.
        /// If the level and adminlevel parameters are set appropriately, it will also parse asset groups that are not first order
        /// directories after the customer level (these asset group directories are in a directory called 'LOGGED DATA').
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="level"></param>
        /// <param name="nAccessLevel"></param>
        /// <returns></returns>
        private static XElement DirToXml(DirectoryInfo dir, int level, int nAccessLevel)
        {
            string name = "null";
            bool creator = true;

            var arraydir = dir.GetDirectories();

            DirectoryInfo directory = dir;
            // When the directory has a LOGGED_DATA subfolder, its children are listed from inside
            // that folder, so asset groups stored there appear as direct children. Name and Path
            // still describe the directory itself.
            if (arraydir.Any(r => r.FullName.Equals(Path.Combine(dir.FullName, "LOGGED_DATA"))))
            {
                directory = new DirectoryInfo(dir.FullName + @"\LOGGED_DATA");
            }

            // Maps level to element name: 0 Root, 1 Region, 2 Country, 3 Customer, 6 Data (tested
            // before the asset terms), and 4 to 3+N the configured asset terms. Any other level
            // returns null, which ends the recursion because XElement ignores null content.
            switch (level)
            {
                case 0:
                    name = "Root";
                    break;
                case 1:
                    name = "Region";
                    break;
                case 2:
                    name = "Country";
                    break;
                case 3:
                    name = "Customer";
                    break;

                default:
                    // Data directory.
                    if (level == 6)
                    {
                        name = "Data";
                    }

                    // Asset Group directories.
                    else if (level >= (3 + 1) && level <= (3 + Replication.GetReplicationNumberAssetTerms(".")))
                    {
                        creator = true;
                        name = Replication.GetReplicationAssetTerm(".", level - 3);
                    }
                    else
                        creator = false;

                    break;
            }

            if (creator)
            {
                // Children are rendered one level deeper; e.g. a Customer at level 3 renders its
                // children at level 4, the first asset-group term.
                level = level + 1;

                float lat = 0, lon = 0;

                // Get the latitude and longitude, and set them to 0 if they don't
                // exist with logged_data.
                Replication.GetReplicationPosition(".", dir.FullName, "", ref lat, ref lon);

                int userLimit = Replication.GetReplicationUserLimit(".", dir.FullName, "");
                string strUserLimit = userLimit.ToString();

                // Set 'UserLimit' to empty for
                // any User Limit set to No Limit (-1) or No Restrictions (-2)
                if (userLimit == -1 || userLimit == -2)
                    strUserLimit = "";
                
                // Children come from directory, which may be LOGGED_DATA, and each is built
                // recursively with the same AdminAccess, so a whole granted subtree shares one
                // access level.
                XElement xmlFile = new XElement(name,
                    new XElement("AdminAccess", nAccessLevel.ToString()),
                    new XElement("Name", dir.Name),
                    new XElement("Path", dir.FullName),
                    new XElement("Latitude", lat.ToString()),
                    new XElement("Longitude", lon.ToString()),
                    new XElement("UserLimit", strUserLimit),
                    from d in directory.GetDirectories() select DirToXml(d, level, nAccessLevel)
                );

                return xmlFile;
            }
            else
            {
                level = level + 1;
                return null;
            }
        }

        /// <summary>
        /// Builds one node with the same fields as DirToXml, but without children or the
        /// LOGGED_DATA lookup. GetTreeData uses it for the starting root and for ancestors it has
        /// to build.
        /// </summary>
        private static XElement CreateNode(int nlevel, DirectoryInfo directory, int nAccessLevel)
        {
            string strInfo = "";
            float lat = 0;
            float lon = 0;

            switch (nlevel)
            {
                case 0:
                    strInfo = "Root";
                    break;
                case 1:
                    strInfo = "Region";
                    break;
                case 2:
                    strInfo = "Country";
                    break;
                case 3:
                    strInfo = "Customer";
                    break;

                default:
                    // Data directory.
                    if (nlevel == 6)
                    {
                        strInfo = "Data";
                    }

                    // Asset Group directories.
                    else if (nlevel >= (3 + 1) && nlevel <= (3 + Replication.GetReplicationNumberAssetTerms(".")))
                        strInfo = Replication.GetReplicationAssetTerm(".", nlevel - 3);

                    break;
            }

            // lat and lon start at 0 and are passed by ref so the call can supply the directory's
            // position.
            Replication.GetReplicationPosition(".", directory.FullName, "", ref lat, ref lon);

            int userLimit = Replication.GetReplicationUserLimit(".", directory.FullName, "");
            string strUserLimit = userLimit.ToString();

            // Set 'UserLimit' to empty for
            // any User Limit set to No Limit (-1) or No Restrictions (-2)
            if (userLimit == -1 || userLimit == -2)
                strUserLimit = "";

            XElement xmlNewNode = new XElement(strInfo,
                new XElement("AdminAccess", nAccessLevel.ToString()),
                new XElement("Name", directory.Name),
                new XElement("Path", directory.FullName),
                new XElement("Latitude", lat.ToString()),
                new XElement("Longitude", lon.ToString()),
                new XElement("UserLimit", strUserLimit)
            );

            return xmlNewNode;
        }

        /// <summary>
        /// Returns null when the user has no groups, and an empty map when none of the groups
        /// contains UP_Administrators or UP_Users.
        /// </summary>
        private static Dictionary<string, string> GetUserPaths(string strUserName)
        {
            string[] groups = UserQuery.ViewUserPermissions(strUserName);

            if (groups == null || groups.Length < 1)
                return null;

            Dictionary<string, string> dictAdmin = new Dictionary<string, string>();
            Dictionary<string, string> dictUser = new Dictionary<string, string>();

            foreach (string strGroupName in groups)
            {
                if (strGroupName.Contains("UP_Administrators"))
                {
                    // The value is the group's directory: the product root plus the name's
                    // components as folders, with LOGGED_DATA inserted before the asset-group part
                    // and no trailing separator.
                    dictAdmin.Add(strGroupName, Utils.GetPathFromGroupName(strGroupName));
                }
                if (strGroupName.Contains("UP_Users"))
                {
                    dictUser.Add(strGroupName, Utils.GetPathFromGroupName(strGroupName));
                }
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            // Since UP_Administrators get Administrator access, and UP_Users
            // get just View, and the Remote View code checks for user groups
            // first and then admin groups, add the UP_Users first.
            if (dictUser.Count > 0)
            {
                var dictUserList = dictUser.Keys.ToList<string>();
                // Sorting puts a parent group before its children, since UP_Users_America sorts
                // before UP_Users_America_FL. Children that came first would still work, because
                // the parent later replaces the placeholder ancestors by Path.
                dictUserList.Sort();
                foreach (var key in dictUserList)
                {
                    dict.Add(key, dictUser[key]);
                }
            }
            if (dictAdmin.Count > 0)
            {
                // Admin groups are added after all user groups, so GetTreeData reaches them later
                // and their replacements win. Bare UP_Administrators sorts before any
                // UP_Administrators_ group, which lets GetTreeData return as soon as it meets it.
                var dictAdminList = dictAdmin.Keys.ToList<string>();
                dictAdminList.Sort();
                foreach (var key in dictAdminList)
                {
                    dict.Add(key, dictAdmin[key]);
                }
            }
            return dict;
        }
    }
}
