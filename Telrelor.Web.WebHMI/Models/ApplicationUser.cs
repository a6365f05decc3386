using System.Security.Principal;

namespace Telrelor.Web.WebHMI.Models
{
    /// <summary>
    /// The signed-in user
    /// </summary>
    public class ApplicationUser : IIdentity
    {
        /// <summary>
        /// Only the name and authentication type are copied from the checked identity.
        /// </summary>
        public ApplicationUser(IIdentity identity, int userId)
        {
            Name = identity.Name;
            AuthenticationType = identity.AuthenticationType;
            UserId = userId;
        }

        public string Name { get; }
        public string AuthenticationType { get; }
        /// <summary>
        /// Always true, since this type is built only after the credentials are checked.
        /// </summary>
        public bool IsAuthenticated { get { return true; } }

        /// <summary>
        /// The user's number on the machine (the relative id of its account)
        /// </summary>
        public int UserId { get; }
    }
}
