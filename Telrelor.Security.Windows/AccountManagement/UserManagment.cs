using System;
using System.DirectoryServices.AccountManagement;

namespace Telrelor.Security.Windows.AccountManagement
{
    /// <summary>
    /// Local account operations through System.DirectoryServices.AccountManagement. Every context
    /// comes from GetContextType, which is always ContextType.Machine, so all names refer to
    /// accounts on this computer. Most methods return false for an empty user name rather than
    /// throwing.
    /// </summary>
    public class UserManagment
    {
        /// <summary>
        /// Create a new user
        /// </summary>
        /// <param name="userName">The user name</param>
        /// <param name="password">The user password</param>
        /// <returns>True/False</returns>
        public static bool CreateUser(string userName, string password)
        {
            // A null or empty name returns false before any context is opened.
            if (String.IsNullOrEmpty(userName))
                return false;

            //Create the context
            var ctx = new PrincipalContext(GetContextType(), Environment.MachineName);
            // newUser is bound to ctx, and the finally block disposes both on every path.
            var newUser = new UserPrincipal(ctx);

            // Only an existing name is turned into false. Other failures, such as a
            // PasswordException for a password the policy rejects, propagate to the caller after
            // the finally block has disposed the objects.
            try
            {
                // Sets the newly created user's name & password properties.
                newUser.Name = userName;
                newUser.DisplayName = userName;
                // The password is set before Save, so it is stored as part of creating the
                // account.
                newUser.SetPassword(password);

                //Save the changes
                newUser.Save();
                return true;
            }
            catch (PrincipalExistsException)
            {
                //If the Principle already exists then return false
                return false;
            }
            finally
            {
                //Dispose of the resources
                newUser.Dispose();
                ctx.Dispose();
            }
        }

        /// <summary>
        /// Allows the reset of the user's password
        /// </summary>
        /// <param name="userName">The unique username</param>
        /// <param name="pwd">The new user password</param>
        /// <returns></returns>
        public static bool ResetPassword(string userName, string pwd)
        {
            if (String.IsNullOrEmpty(userName))
                return false;
            // Null when no account has this name; that case falls through to return false.
            var user = GetUserPrincipal(userName);
            if (user != null)
            {
                try
                {
                    user.SetPassword(pwd);
                    user.Save();
                    return true;
                }
                catch (PasswordException)
                {
                    // A rejected password returns false here, whereas ChangePassword rethrows the
                    // PasswordException.
                    return false;
                }
                finally
                {
                    user.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Allows the changing of a password
        /// </summary>
        /// <param name="userName">The username to change the password for</param>
        /// <param name="newPwd">The new password</param>
        /// <param name="oldPwd">The old password for authentication</param>
        /// <returns></returns>
        public static bool ChangePassword(string userName, string oldPwd, string newPwd)
        {
            if (String.IsNullOrEmpty(userName))
                return false;
            var user = GetUserPrincipal(userName);
            if (user != null)
            {
                try
                {
                    // oldPwd must be the account's current password. A PasswordException is
                    // rethrown after disposing, so the caller sees the reason.
                    user.ChangePassword(oldPwd, newPwd);
                    user.Save();
                }
                catch (PasswordException)
                {
                    user.Dispose();
                    throw;
                }
            }
            else
            {
                return false;
            }
            // Reached only after a successful save.
            user.Dispose();
            return true;
        }

        /// <summary>
        /// Deletes a user that exists
        /// </summary>
        /// <param name="userName">The username we want to delete</param>
        /// <returns></returns>
        public static bool DeleteUser(string userName)
        {
            if (String.IsNullOrEmpty(userName))
                return false;
            var user = GetUserPrincipal(userName);
            if (user != null)
            {
                try
                {
                    // Delete acts on the store directly, with no Save. Any exception is reported
                    // as false.
                    user.Delete();
                }
                catch (Exception)
                {
                    user.Dispose();
                    return false;
                }
            }
            else
            {
                return false;
            }
            user.Dispose();
            return true;
        }

        /// <summary>
        /// Allows for the unlocking of an account after being locked out
        /// </summary>
        /// <param name="userName">The username to unlock</param>
        /// <returns></returns>
        public static bool UnlockUser(string userName)
        {
            if (String.IsNullOrEmpty(userName))
                return false;
            var user = GetUserPrincipal(userName);
            if (user != null)
            {
                try
                {
                    user.UnlockAccount();
                }
                catch (Exception)
                {
                    user.Dispose();
                    return false;
                }
            }
            else
            {
                return false;
            }
            user.Dispose();
            return true;
        }

        /// <summary>
        /// Allows for users to be added to groups
        /// </summary>
        /// <param name="userName">The username of the user we are adding</param>
        /// <param name="groupName">The group we are going to add the user to</param>
        /// <returns></returns>
        public static bool AddUserToGroup(string userName, string groupName)
        {
            // Unlike the user methods, an empty or unknown group name throws instead of returning
            // false.
            var group = GetGroupPrincipal(groupName);
            if (group != null)
            {
                try
                {
                    // An unknown user name yields null here. That failure, like any other failure
                    // in this block, is caught below and reported as false.
                    group.Members.Add(GetUserPrincipal(userName));
                    group.Save();
                }
                catch (Exception)
                {
                    group.Dispose();
                    return false;
                }
            }
            else
            {
                throw new Exception("Specified group cannot be found - " + groupName);
            }
            group.Dispose();
            return true;
        }

        /// <summary>
        /// Retrieves a user
        /// </summary>
        /// <param name="userName">The name of the user to retrieve</param>
        /// <returns></returns>
        public static UserPrincipal GetUser(string userName)
        {
            if (String.IsNullOrEmpty(userName))
                return null;

            // The returned principal belongs to the caller, who must dispose it.
            return GetUserPrincipal(userName);
        }


        /// <summary>
        /// Retrieves a list of all the users
        /// </summary>
        /// <returns></returns>
        public static PrincipalSearchResult<Principal> GetAllUsers()
        {
            // "*" is a wildcard, so this filter matches every user in the machine store.
            UserPrincipal user = new UserPrincipal(new PrincipalContext(GetContextType()))
            {
                Name = "*"
            };

            PrincipalSearcher search = new PrincipalSearcher(user);

            // The caller enumerates the results. The context created above stays open for them.
            return search.FindAll();
        }

        /// <summary>
        /// Returns null for an empty name, and also when FindOne finds no group.
        /// </summary>
        public static GroupPrincipal GetAllUsersInGroup(string groupName)
        {
            if (String.IsNullOrEmpty(groupName))
                return null;

            // The constructor sets SamAccountName. This search therefore matches on the account
            // name, whereas GetGroupPrincipal matches on Name.
            GroupPrincipal group = new GroupPrincipal(new PrincipalContext(GetContextType()), groupName);

            PrincipalSearcher searcher = new PrincipalSearcher {QueryFilter = group};

            group = (GroupPrincipal)searcher.FindOne();

            return group;
        }

        /// <summary>
        /// Allows for the checking of a user's group membership
        /// </summary>
        /// <param name="userName">The username</param>
        /// <param name="groupName">The group to check</param>
        /// <returns></returns>
        public static bool CheckIsGroupMember(string userName, string groupName)
        {
            // Unlike the other methods, empty names throw here instead of returning false.
            if (String.IsNullOrEmpty(userName))
                throw new ArgumentNullException("Invalid user name");
            if (String.IsNullOrEmpty(groupName))
                throw new ArgumentNullException("Invalid group name");
            var userPrincipal = GetUserPrincipal(userName);
            if (userPrincipal != null)
            {
                PrincipalSearchResult<Principal> groups = userPrincipal.GetGroups();

                foreach (Principal p in groups)
                {
                    // string.Equals is ordinal and case-sensitive, so the group name must match
                    // its case exactly.
                    if (p.Name.Equals(groupName))
                        return true;
                }
                userPrincipal.Dispose();
            }
            return false;
        }

        private static UserPrincipal GetUserPrincipal(string userName)
        {
            if (String.IsNullOrEmpty(userName))
                return null;

            var user = new UserPrincipal(new PrincipalContext(GetContextType()));
            var search = new PrincipalSearcher();

            // Name acts as a query filter. A '*' in it works as a wildcard, and FindOne then
            // returns only the first match.
            user.Name = userName;
            search.QueryFilter = user;

            // Null when no account matches.
            user = (UserPrincipal)search.FindOne();
            return user;
        }

        private static GroupPrincipal GetGroupPrincipal(string groupName)
        {
            if (String.IsNullOrEmpty(groupName))
                return null;

            var group = new GroupPrincipal(new PrincipalContext(GetContextType()));
            var search = new PrincipalSearcher();

            group.Name = groupName;
            search.QueryFilter = group;

            group = (GroupPrincipal)search.FindOne();
            return group;
        }

        /// <summary>
        /// The single place that chooses the account store for every method in this class.
        /// </summary>
        private static ContextType GetContextType()
        {
            return ContextType.Machine;
        }
    }
}
