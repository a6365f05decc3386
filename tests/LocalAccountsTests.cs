/*
 * Tests WindowsLocalMachineActions against the machine's local accounts, checking passwords by
 * signing in through a machine PrincipalContext. One test takes a single user through creation,
 * password reset and change, group membership and deletion, so its steps depend on each other and
 * must stay in order. The other lists users with their details and unlocks a locked-out account.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Telrelor.Security.Windows.Providers;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// 004's local account actions over the account stand-in
    /// </summary>
    public class LocalAccountsTests
    {
        public LocalAccountsTests() { _ = StubData.Folder; }

        /// <summary>
        /// True only when the machine context accepts this name and password.
        /// </summary>
        static bool SignsIn(string user, string password) => new PrincipalContext(ContextType.Machine).ValidateCredentials(user, password);

        [Fact]
        public void AUserIsCreatedGivenPasswordsAndGroupsThenDeleted()
        {
            Assert.True(WindowsLocalMachineActions.CreateUser("newbie", "First1!"));
            // A second create with an existing name returns false and keeps the first password, as
            // the next sign-in shows.
            Assert.False(WindowsLocalMachineActions.CreateUser("newbie", "Other1!"));
            Assert.True(SignsIn("newbie", "First1!"));

            Assert.True(WindowsLocalMachineActions.ResetPassword("newbie", "Second1!"));
            // ResetPassword returns false for an empty password, while ChangePassword throws when
            // the old password is wrong.
            Assert.False(WindowsLocalMachineActions.ResetPassword("newbie", ""));
            Assert.Throws<PasswordException>(() => WindowsLocalMachineActions.ChangePassword("newbie", "wrong", "Third1!"));
            Assert.True(WindowsLocalMachineActions.ChangePassword("newbie", "Second1!", "Third1!"));
            Assert.True(SignsIn("newbie", "Third1!") && !SignsIn("newbie", "Second1!"));

            Assert.True(WindowsLocalMachineActions.AddUserToGroup("newbie", "UP_Users_Europe"));
            Assert.True(WindowsLocalMachineActions.CheckIsGroupMember("newbie", "UP_Users_Europe"));
            Assert.False(WindowsLocalMachineActions.CheckIsGroupMember("newbie", "UP_Administrators_Europe"));
            // Nesting the administrators group inside the users group checks that the member
            // listing returns only user accounts and skips groups.
            var europe = (GroupPrincipal)new PrincipalSearcher(new GroupPrincipal(new PrincipalContext(ContextType.Machine), "UP_Users_Europe")).FindOne();
            europe.Members.Add(new GroupPrincipal(europe.Context, "UP_Administrators_Europe")); // a nested group is listed with no users
            europe.Save();
            Assert.Equal(new[] { "newbie" }, WindowsLocalMachineActions.GetAllWindowsUsersInGroup("UP_Users_Europe").Select(u => u.UserName));
            // An unknown group makes AddUserToGroup throw a plain Exception instead of returning
            // false.
            Assert.Throws<Exception>(() => WindowsLocalMachineActions.AddUserToGroup("newbie", "UP_Nowhere"));

            Assert.True(WindowsLocalMachineActions.DeleteUser("newbie"));
            Assert.Null(WindowsLocalMachineActions.GetWindowsUser("newbie"));
            Assert.False(WindowsLocalMachineActions.CheckIsGroupMember("operator", "UP_Users_Europe"));
            // Deleting a user that no longer exists returns false.
            Assert.False(WindowsLocalMachineActions.DeleteUser("newbie"));
        }

        [Fact]
        public void UsersAreListedWithTheirDetailsAndALockedOneIsUnlocked()
        {
            var users = WindowsLocalMachineActions.GetAllWindowsUsers();
            Assert.Contains("supervisor", users.Select(u => u.UserName));
            var op = WindowsLocalMachineActions.GetWindowsUser("operator");
            Assert.Equal(("ops@acme.example", "", "Field Operator"), (op.Email, op.Comment, op.FullName));
            Assert.Equal("Supervises the North Sea loggers", WindowsLocalMachineActions.GetWindowsUser("supervisor").Comment);

            // The locked account fails to sign in even with its password, until UnlockUser clears
            // the lock.
            Assert.True(WindowsLocalMachineActions.GetWindowsUser("former").IsLockedOut);
            Assert.False(SignsIn("former", "Former1!"));
            Assert.True(WindowsLocalMachineActions.UnlockUser("former"));
            Assert.False(WindowsLocalMachineActions.GetWindowsUser("former").IsLockedOut);
            Assert.True(SignsIn("former", "Former1!"));
        }
    }
}
