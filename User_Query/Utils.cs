using System.DirectoryServices.AccountManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using Telrelor.Scada.Channels;
using Telrelor.Scada.Replication;

namespace User_Query
{
    /// <summary>
    /// Helpers that translate between UP_ group names, replication directory paths and local
    /// accounts. Group names use '_' where paths use '\', so a name part that itself holds an
    /// underscore reads the same as a level break.
    /// </summary>
    public class Utils
    {
        // This method returns the context type used for account lookups.
        public static ContextType GetContextType()
        {
            // Every PrincipalContext built here uses this, so all lookups go to the local
            // machine's account store.
            return ContextType.Machine;
        }

        /// <summary>
        /// Takes the group name given in the xad file and makes it into a group name to be used in Active Directory
        /// </summary>
        /// <param name="group"></param>
        /// <returns>Formatted logical group name</returns>
        public static string FormatGroupPath(string group)
        {
            // Every underscore becomes a separator and a leading one is added: "America_FL" gives
            // "\America\FL".
            string strReplicationGroup = "\\" + group.Replace("_", @"\");
            return strReplicationGroup;
        }

        /// <summary>
        /// Takes the group name given in the xad file and makes it into a group name to be used in Active Directory
        /// </summary>
        /// <param name="strGroupType"></param>
        /// <param name="strLogicalGroupName"></param>
        /// <returns>Formatted logical group name</returns>
        public static string FormatGroupName(string strGroupType, string strLogicalGroupName)
        {
            string strReplicationGroup = "UP_" + strGroupType;

            // ("Users", "America_FL") gives "UP_Users_America_FL"; an empty logical name gives
            // just "UP_Users". A null name passes this test and yields "UP_Users_".
            if (strLogicalGroupName != "")
                strReplicationGroup = strReplicationGroup + "_" + strLogicalGroupName;

            return strReplicationGroup;
        }

        /// <summary>
        /// Retrieves the associated local path of a User Query group
        /// </summary>
        /// <param name="strGroupName"></param>
        /// <returns></returns>
        public static string GetPathFromGroupName(string strGroupName)
        {
            // Underscores become backslashes first, so the prefixes below are matched in their
            // backslash form. Example: "UP_Users_America_FL" becomes "UP\Users\America\FL", then
            // "\America\FL" once the prefix is removed.
            strGroupName = strGroupName.Replace("_", "\\");

            // Only the first occurrence of each prefix is removed, wherever it sits in the name.
            Int32 i = strGroupName.IndexOf("UP\\Administrators");
            if (i >= 0)
                strGroupName = strGroupName.Remove(i, "UP\\Administrators".Length);

            i = strGroupName.IndexOf("UP\\Users");
            if (i >= 0)
                strGroupName = strGroupName.Remove(i, "UP\\Users".Length);

            // The stripped name keeps its leading backslash, which AddLoggedDataToPath counts as a
            // level.
            string strFullPathName = Replication.GetReplicationProductRoot(".") + AddLoggedDataToPath(strGroupName);
            
            // Remove the trailing slash from paths like: Region\Country\Customer\Site\
            if (strFullPathName.EndsWith(@"\"))
                strFullPathName = strFullPathName.Remove(strFullPathName.Length - 1);

            return strFullPathName;
        }

        /// <summary>
        /// Returns a simple name of UP group.
        /// For instance, UP_Users_America_FL would be parsed into America_FL
        /// </summary>
        /// <param name="strFullGroupName"></param>
        /// <returns></returns>
        public static string RemoveUPFromGroupName(string strFullGroupName)
        {
            string strGroupName = "";

            // Gives "" for the bare top-level groups and for names holding neither prefix.
            // Example: "UP_Administrators_America" gives "America".
            if (strFullGroupName.Contains("UP_Administrators"))
            {
                if (strFullGroupName.Equals("UP_Administrators"))
                    return strGroupName;

                Int32 i = strFullGroupName.IndexOf("UP_Administrators_");
                if (i >= 0)
                    strGroupName = strFullGroupName.Remove(i, "UP_Administrators_".Length);
            }

            if (strFullGroupName.Contains("UP_Users"))
            {
                if (strFullGroupName.Equals("UP_Users"))
                    return strGroupName;

                Int32 i = strFullGroupName.IndexOf("UP_Users_");
                if (i >= 0)
                    strGroupName = strFullGroupName.Remove(i, "UP_Users_".Length);
            }

            return strGroupName;
        }

        public static string GetBCCEmails(string strGroupName)
        {
            string strPath = GetPathFromGroupName(strGroupName);
            int nLevel = strGroupName.Split('_').Length - 1 - 1;

            return "";
        }

        public static int GetUserLimit(string strGroupName)
        {
            string strPath = GetPathFromGroupName(strGroupName);
            // The level is the number of name parts after UP_Users or UP_Administrators:
            // "UP_Users_Region_Country_Customer" splits into 5 parts, and 5 - 1 - 1 = 3
            // (Customer). These levels match the indexes of NodeList.
            int nLevel = strGroupName.Split('_').Length - 1 - 1;
            int nLimit = -1;

            // Only levels 3 to 5 carry a limit; every other level keeps -1.
            switch (nLevel)
            {
                case 3: // Customer
                case 4: // Asset Group #1
                case 5: // Asset Group #2
                    // The level of directory is obtained by splitting its absolute path
                    // with the platform's directory separator char, and subtracting the
                    // length of the base directory path extracted from Replication.cfg.
                    // With this level extracted, we can hard-code directory levels we want
                    // to retrieve user limits for, and set all others to -1 (no user limit).

                    nLimit = Replication.GetReplicationUserLimit(".", strPath, "");
                    break;
            }

            return nLimit;
        }

        /// <summary>
        /// Sums the members of the group and of its counterpart with the same suffix
        /// (Administrators and Users). A principal in both groups is counted twice. If the
        /// counterpart is not found, only this group is counted.
        /// </summary>
        public static int GetTotalGroupLimit(GroupPrincipal group)
        {
            string userGroup = "";
            if (group.Name.Contains("UP_Administrators"))
                userGroup = group.Name.Replace("UP_Administrators", "UP_Users");
            else if (group.Name.Contains("UP_Users"))
                userGroup = group.Name.Replace("UP_Users", "UP_Administrators");

            GroupPrincipal usergroup = GetGroup(group.Context, userGroup);
            if (usergroup != null)
                return group.Members.Count() + usergroup.Members.Count();
            else
                return group.Members.Count();
        }

        public static string[] NodeList()
        {
            int nLength = Replication.GetReplicationNumberAssetTerms(".");
            // The four fixed levels take indexes 0 to 3 and asset term i goes to index 3 + i. With
            // two asset terms the array has 6 entries, and each index equals the level used in
            // GetUserLimit.
            string[] stringArray = new string[4 + nLength];

            stringArray[0] = "ROOT";
            stringArray[1] = "REGION";
            stringArray[2] = "COUNTRY";
            stringArray[3] = "CUSTOMER";

            for (int i = 1; i <= nLength; i++)
            {
                stringArray[3 + i] = Replication.GetReplicationAssetTerm(".", i);
            }
            return stringArray;
        }

        public static PrincipalSearchResult<Principal> GetUPGroups(PrincipalContext principalContext, string strFilter)
        {
            try
            {
                GroupPrincipal qbeGroup = new GroupPrincipal(principalContext);
                PrincipalSearcher userPrincipalSearch = new PrincipalSearcher(qbeGroup);
                qbeGroup.Name = strFilter;

                userPrincipalSearch.QueryFilter = qbeGroup;
                PrincipalSearchResult<Principal> result = userPrincipalSearch.FindAll();

                return result;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message,
                // so callers cannot catch it by its original type.
                throw new Exception(e.Message);
            }
        }

        public static PrincipalSearchResult<Principal> GetUPUsers(PrincipalContext principalContext, string strFilter)
        {
            try
            {
                UserPrincipal qbeUser = new UserPrincipal(principalContext);
                PrincipalSearcher userPrincipalSearch = new PrincipalSearcher();
                qbeUser.Name = strFilter;

                userPrincipalSearch.QueryFilter = qbeUser;
                PrincipalSearchResult<Principal> result = userPrincipalSearch.FindAll();

                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static UserPrincipal GetUser(PrincipalContext principalContext, string strFilter)
        {
            try
            {
                UserPrincipal qbeUser = new UserPrincipal(principalContext);
                PrincipalSearcher userPrincipalSearch = new PrincipalSearcher();
                qbeUser.Name = strFilter;

                userPrincipalSearch.QueryFilter = qbeUser;
                // FindOne returns null when nothing matches, so the result can be null.
                qbeUser = (UserPrincipal)userPrincipalSearch.FindOne();

                return qbeUser;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static GroupPrincipal GetGroup(PrincipalContext principalContext, string strFilter)
        {
            try
            {
                GroupPrincipal grPrincipal = new GroupPrincipal(principalContext);
                PrincipalSearcher userPrincipalSearch = new PrincipalSearcher();
                grPrincipal.Name = strFilter;

                userPrincipalSearch.QueryFilter = grPrincipal;
                // Null when no group matches; GetTotalGroupLimit and SetUserLimit check for it.
                grPrincipal = (GroupPrincipal)userPrincipalSearch.FindOne();

               
                return grPrincipal;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static void AddRemoteDesktopRestriction(UserPrincipal userPrincipal)
        {
            try
            {
                string fullPath = Channels.GetChannelDir(".", "ORC_BIN");

                System.DirectoryServices.DirectoryEntry oUserEntry = (System.DirectoryServices.DirectoryEntry)userPrincipal.GetUnderlyingObject();

                // The initial program runs in place of the desktop when the user logs on through
                // Remote Desktop; here it is logon.bat from the ORC_BIN channel directory. Any
                // failure, including the cast, surfaces only as the fixed message below.
                oUserEntry.InvokeSet("TerminalServicesInitialProgram", fullPath + @"\logon.bat");
                oUserEntry.CommitChanges();
            }
            catch (Exception )
            {
                throw new Exception("Cannot add Terminal Services Initial Program.");
            }
        }

        public static void RemoveRemoteDesktopRestriction(UserPrincipal userPrincipal)
        {
            try
            {
                System.DirectoryServices.DirectoryEntry oUserEntry = (System.DirectoryServices.DirectoryEntry)userPrincipal.GetUnderlyingObject();

                // An empty value clears the initial program.
                oUserEntry.InvokeSet("TerminalServicesInitialProgram", "");
                oUserEntry.CommitChanges();
            }
            catch (Exception )
            {
                throw new Exception("Cannot remove Terminal Services Initial Program.");
            }
        }

        public static int SetUserLimit(string strGroup, string strPath, string strUserLimit)
        {
            int nLevel = strGroup.Split('_').Length - 1 - 1;
            switch (nLevel)
            {
                case 3: // Customer
                case 4: // Asset Group #1
                case 5: // Asset Group #2
                    
                    int nLimit;
                    // An empty limit stores -1 (no limit) and skips the member-count check.
                    if (strUserLimit.Equals(""))
                        nLimit = -1;
                    else
                    {
                        // Non-numeric text throws FormatException, and values outside
                        // -32768..32767 throw OverflowException, before anything is written.
                        nLimit = Convert.ToInt16(strUserLimit);

                        // Check to see if the user limit has already been reached, but ONLY
                        // if the user limit being set is not EMPTY.

                        ContextType contextType = GetContextType();
                        PrincipalContext context = new PrincipalContext(contextType);
                        GroupPrincipal group = GetGroup(context, strGroup);

                        if (group == null)
                            throw new Exception("Group cannot be found - cannot set limit.");

                        int nLimitNow = GetTotalGroupLimit(group);

                        // Only a limit below the current total is refused. With 5 members, a limit
                        // of 5 is accepted and 4 is not.
                        if(nLimitNow > nLimit)
                            throw new Exception("The specified user limit has already been reached. Total amount of current users: " + nLimitNow);
                    }
                    // The limit is written to strPath as given; here it is not derived from
                    // strGroup.
                    Replication.SetReplicationUserLimit(".", strPath, "", nLimit);

                    break;

                default:
                    // This level cannot be set - no action.
                    break;
            }
            // Always 0; levels outside 3 to 5 are ignored without error.
            return 0;
        }

        /// <summary>
        /// Takes the directory path of a security privilege group, and
        /// returns that path, correctly formatted to be used as a
        /// Group Policy path.  For example:
        ///    d:\data\region\country\site
        ///        becomes
        ///    _region_country_site
        /// </summary>
        public static string GetGroupNameFromPath(string path)
        {
            string groupName = null;
            string[] split = path.Split('\\');
            // The first two parts (drive and data folder) are skipped, so fewer than three parts
            // gives null.
            for (int i = 2; i < split.Length; i++)
            {
                groupName = groupName + "_" + split[i];
            }

            // A trailing backslash leaves an empty last part and so a trailing '_'. The name is
            // rebuilt without it, so "d:\data\region\" gives "_region" and "d:\data\" gives null.
            if (groupName != null && groupName.EndsWith("_"))
            {
                string[] split2 = groupName.Split('_');

                groupName = null;
                for (int i = 1; i < split2.Length - 1; i++)
                {
                    groupName = groupName + "_" + split2[i];
                }
            }

            return groupName;
        }

        /// <summary>
        /// Checks current user for an allowed access policy.
        ///   If not an allowed policy, setsTerminalServicesInitialProgram to ""
        /// </summary>
        public static void CheckAccessRights(UserPrincipal userPrincipal)
        {
            ContextType contextType = GetContextType();
            PrincipalContext context = new PrincipalContext(contextType);

            /**
             * * The following code checks user's group policies
             * * for an ALLOWED POLICY.  If the user has an allowed group policy, then
             * * this means that the user is either an Administrator or Developer
             * * and has been given direct access to the box.  If the user does NOT have
             * * an allowed policy, then set "TerminalServicesInitialProgram" to "",
             * * which will = Remote Viewer Up.
             **/
            bool bAllowed = false;
            // Membership in any group whose name starts with UP_Administrators, at any level,
            // counts as allowed; allowed users are left unchanged.
            foreach (Principal p in userPrincipal.GetGroups())
            {
                if (p.Name.StartsWith("UP_Administrators"))
                    bAllowed = true;
            }
            if (!bAllowed)
            {
                try
                {
                    System.DirectoryServices.DirectoryEntry oUserEntry = (System.DirectoryServices.DirectoryEntry)userPrincipal.GetUnderlyingObject();

                    // Users with no such group have the initial program cleared.
                    oUserEntry.InvokeSet("TerminalServicesInitialProgram", "");
                    oUserEntry.CommitChanges();
                }
                catch (Exception)
                {
                    throw new Exception("Cannot not set Terminal Services Initial Program.");
                }
            }
        }

        /// <summary>
        /// Adds "LOGGED_DATA" to the directory path of a security group,
        ///    just before the asset groups are specified.
        /// </summary>
        public static string AddLoggedDataToPath(string strPath)
        {
            string[] split = strPath.Split('\\');
            // Paths with fewer than four parts are returned with a trailing backslash and no
            // LOGGED_DATA.
            if (split.Length < 4)
                return strPath + @"\";
            else
            {
                int nLevel = 0;
                int nPathSize = 4;
                string strReturn = "";
                foreach (string strDir in split)
                {
                    // The count includes the empty part before a leading backslash, so
                    // "\Region\Country\Customer\Asset1" gives
                    // "\Region\Country\Customer\LOGGED_DATA\Asset1\". A path of exactly four parts
                    // never reaches level 4 and gets no LOGGED_DATA. The result always ends with a
                    // backslash.
                    if (nLevel == nPathSize)
                    {
                        strReturn += "LOGGED_DATA" + @"\";
                    }
                    strReturn += strDir + @"\";
                    nLevel++;
                }
                return strReturn;
            }
        }
    }
}
