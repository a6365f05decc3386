/*
 * Turns local-machine Windows accounts, found through the inherited UserManagment lookups, into
 * WindowsLocalMachineUser objects. Each public method fetches principals (one user, every user, or
 * the user members of one group) and passes each through ConvertUserPrincipalToLocalUser, which
 * flattens the principal's fields and fills missing dates with the current time.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Web;
using System.Web.Security;
using Telrelor.BusinessObjects.Security;
using Telrelor.Security.Windows.AccountManagement;

namespace Telrelor.Security.Windows.Providers
{
    public class WindowsLocalMachineActions : UserManagment
    {
        //Class specific methods
        public static WindowsLocalMachineUser GetWindowsUser(string userName)
        {
            //Get the user based on what we have in the username
            return ConvertUserPrincipalToLocalUser(GetUser(userName));
        }

        public static List<WindowsLocalMachineUser> GetAllWindowsUsers()
        {
            PrincipalSearchResult<Principal> results = GetAllUsers();

            List<WindowsLocalMachineUser> lstUsers = new List<WindowsLocalMachineUser>();
            // Each search result is cast to UserPrincipal here, so a result of another type would
            // throw InvalidCastException.
            foreach (UserPrincipal p in results)
            {
                lstUsers.Add(ConvertUserPrincipalToLocalUser(p));
            }

            return lstUsers;
        }

        public static List<WindowsLocalMachineUser> GetAllWindowsUsersInGroup(string groupName)
        {
            GroupPrincipal group = GetAllUsersInGroup(groupName);
            List<WindowsLocalMachineUser> lstUsers = new List<WindowsLocalMachineUser>();

            // OfType keeps only user members, so nested groups or other principal types in the
            // group are skipped rather than failing the cast.
            foreach (UserPrincipal p in group.GetMembers().OfType<UserPrincipal>())
            {
                lstUsers.Add(ConvertUserPrincipalToLocalUser(p));
            }

            return lstUsers;
        }



        //Helper methods that are not exposed
        private static WindowsLocalMachineUser ConvertUserPrincipalToLocalUser(UserPrincipal user)
        {
            // A null principal, for example when GetUser got an empty name or found no match,
            // yields null instead of a user object.
            if (user != null)
            {

                string userName = user.Name;
                string userId = user.Sid.ToString();
                string email = "";
                string comment = "";
                if (user.Description != null)
                {
                    if (user.Description.Contains("@"))
                    {
                        email = user.Description; //We will always store the email as the description if we store it
                    }
                    else
                    {
                        comment = user.Description;
                    }
                }
                // Dates the principal lacks default to the moment of conversion, so a user who
                // never logged on reports now as its last login.
                DateTime lastLoginDate = DateTime.Now;
                DateTime lastPasswordChangedDate = DateTime.Now;
                DateTime lastLockoutDate = DateTime.Now;
                if (user.LastLogon != null) lastLoginDate = user.LastLogon.Value;
                if (user.LastPasswordSet != null) lastPasswordChangedDate = user.LastPasswordSet.Value;
                if (user.AccountLockoutTime != null) lastLockoutDate = user.AccountLockoutTime.Value;

                // lastLoginDate is passed in two argument positions, so both always carry the same
                // value.
                WindowsLocalMachineUser u = new WindowsLocalMachineUser("WindowsAuthentication", userName, userId, email,
                                                                        "", comment, true, user.IsAccountLockedOut(), DateTime.Now,
                                                                        lastLoginDate, lastLoginDate, lastPasswordChangedDate, lastLockoutDate,
                                                                        user.DisplayName);
                return u;
            }
            else 
            {
                return null;
            }
        }
    }
}
