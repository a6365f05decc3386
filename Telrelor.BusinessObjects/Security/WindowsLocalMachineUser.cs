/*
 * Extends the membership user with a FullName, built either from another MembershipUser or from
 * explicit field values passed straight to the base constructor.
 */
using System;
using System.Web.Security;

namespace Telrelor.BusinessObjects.Security
{
    public class WindowsLocalMachineUser : MembershipUser
    {
        private string fullName;
        public string FullName { get { return fullName; } set { fullName = value; } }

        public WindowsLocalMachineUser()
        {
        }

        /// <summary>
        /// Copies every base field from user, so user must be non-null because its members are read
        /// before the body runs.
        /// </summary>
        public WindowsLocalMachineUser(MembershipUser user) : base(user.ProviderName, user.UserName, user.ProviderUserKey, user.Email, user.PasswordQuestion, user.Comment, user.IsApproved, user.IsLockedOut, user.CreationDate, user.LastLoginDate, user.LastActivityDate, user.LastPasswordChangedDate, user.LastLockoutDate)
        {
            // This is an exact type check, so FullName is copied only from a
            // WindowsLocalMachineUser itself, not from a subclass; otherwise it stays null.
            if (user.GetType() == typeof(WindowsLocalMachineUser))
            {
                this.FullName = ((WindowsLocalMachineUser)user).FullName;
            }
        }

        public WindowsLocalMachineUser(string providername, string username, object providerUserKey, string email, string passwordQuestion, string comment, bool isApproved, bool isLockedOut, DateTime creationDate, DateTime lastLoginDate, DateTime lastActivityDate, DateTime lastPasswordChangedDate, DateTime lastLockedOutDate, string fullName) : base(providername, username, providerUserKey, email, passwordQuestion, comment, isApproved, isLockedOut, creationDate, lastLoginDate, lastActivityDate, lastPasswordChangedDate, lastLockedOutDate)
        {
            this.FullName = fullName;
        }
    }
}
