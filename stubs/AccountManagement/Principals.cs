// STAND-IN for System.DirectoryServices.AccountManagement (and the DirectoryEntry behind a principal):
// the Windows local-machine account store, which this machine lacks. Only the members that the program
// calls. Users and groups live in accounts.xml in the stand-ins' data folder (SCADA_STUB_DATA, default
// stubs/data); passwords are kept as SHA-256 hashes.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalExistsException : Exception
    {
        public PrincipalExistsException(string message) : base(message) { }
    }

    public class PasswordException : Exception
    {
        public PasswordException() : base("The password does not meet the password policy requirements.") { }
    }

    /// <summary>
    /// The account store: accounts.xml in the data folder
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        private static readonly object sync = new object();

        public ContextType ContextType { get; }

        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        /// <summary>
        /// The name argument is ignored in this stub, so every context uses the one accounts.xml,
        /// while the real class uses it as the machine or domain to bind to.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
        }

        internal static string StoreFile
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCADA_STUB_DATA");
                return Path.Combine(string.IsNullOrEmpty(folder) ? Path.Combine("stubs", "data") : folder, "accounts.xml");
            }
        }

        internal static T Use<T>(bool write, Func<XElement, T> action)
        {
            lock (sync)
            {
                XDocument doc = File.Exists(StoreFile) ? XDocument.Load(StoreFile) : new XDocument(new XElement("accounts"));
                T result = action(doc.Root);
                if (write)
                {
                    doc.Save(StoreFile);
                }
                return result;
            }
        }

        internal static string Hash(string password)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// True when the user exists, is not locked out and the password is its own
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            return Use(false, root => root.Elements("user").Any(u => Matches(u, userName)
                && (string)u.Attribute("locked") != "true" && (string)u.Attribute("password") == Hash(password)));
        }

        internal static bool Matches(XElement e, string name)
        {
            return string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        internal bool stored;

        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public SecurityIdentifier Sid { get; internal set; }

        internal abstract string Kind { get; }

        internal abstract void Read(XElement e);

        internal abstract void Write(XElement e);

        internal static Principal Load(PrincipalContext context, XElement e)
        {
            Principal p = e.Name == "user" ? (Principal)new UserPrincipal(context) : new GroupPrincipal(context);
            p.Name = (string)e.Attribute("name");
            p.DisplayName = (string)e.Attribute("displayName");
            p.Description = (string)e.Attribute("description");
            p.Sid = new SecurityIdentifier((string)e.Attribute("sid"));
            p.stored = true;
            p.Read(e);
            return p;
        }

        /// <summary>
        /// Adds the principal to the store, or writes its changes
        /// </summary>
        public void Save()
        {
            PrincipalContext.Use(true, root =>
            {
                XElement e = root.Elements(Kind).FirstOrDefault(x => PrincipalContext.Matches(x, Name));
                if (e == null)
                {
                    int rid = root.Elements().Select(x => int.Parse(((string)x.Attribute("sid")).Split('-').Last())).DefaultIfEmpty(1000).Max() + 1;
                    Sid = new SecurityIdentifier("S-1-5-21-1000-2000-3000-" + rid);
                    e = new XElement(Kind, new XAttribute("name", Name), new XAttribute("sid", Sid.Value));
                    root.Add(e);
                }
                else if (!stored)
                {
                    throw new PrincipalExistsException("The principal " + Name + " already exists.");
                }
                e.SetAttributeValue("displayName", DisplayName);
                e.SetAttributeValue("description", Description);
                Write(e);
                stored = true;
                return true;
            });
        }

        public void Delete()
        {
            string name = Name;
            PrincipalContext.Use(true, root =>
            {
                root.Elements(Kind).Where(x => PrincipalContext.Matches(x, name)).Remove();
                if (Kind == "user")
                {
                    root.Elements("group").Elements("member").Where(m => string.Equals(m.Value, name, StringComparison.OrdinalIgnoreCase)).Remove();
                }
                return true;
            });
            stored = false;
        }

        /// <summary>
        /// The groups that hold this principal
        /// </summary>
        public PrincipalSearchResult<Principal> GetGroups()
        {
            string name = Name;
            return new PrincipalSearchResult<Principal>(PrincipalContext.Use(false, root => root.Elements("group")
                .Where(g => g.Elements("member").Any(m => string.Equals(m.Value, name, StringComparison.OrdinalIgnoreCase)))
                .Select(g => Load(Context, g)).ToList()));
        }

        /// <summary>
        /// The directory entry behind the principal
        /// </summary>
        public object GetUnderlyingObject()
        {
            return new DirectoryEntry(Kind, Name);
        }

        public void Dispose() { }

        public override string ToString() => Name;
    }

    public class UserPrincipal : Principal
    {
        private string passwordHash;
        private bool locked;

        public UserPrincipal(PrincipalContext context) : base(context) { }

        internal override string Kind => "user";

        /// <summary>
        /// Never assigned in this stub, so it stays null, whereas the real property reports the
        /// account's last logon.
        /// </summary>
        public DateTime? LastLogon { get; private set; }
        public DateTime? LastPasswordSet { get; private set; }
        public DateTime? AccountLockoutTime { get; private set; }

        internal override void Read(XElement e)
        {
            passwordHash = (string)e.Attribute("password");
            locked = (string)e.Attribute("locked") == "true";
            LastPasswordSet = (DateTime?)e.Attribute("passwordSet");
            AccountLockoutTime = (DateTime?)e.Attribute("lockoutTime");
        }

        internal override void Write(XElement e)
        {
            e.SetAttributeValue("password", passwordHash);
            e.SetAttributeValue("locked", locked ? "true" : null);
            e.SetAttributeValue("passwordSet", LastPasswordSet);
            e.SetAttributeValue("lockoutTime", locked ? AccountLockoutTime : null);
        }

        /// <summary>
        /// Sets a new password (taken on Save); an empty one breaks the password policy
        /// </summary>
        public void SetPassword(string newPassword)
        {
            // This stub rejects only a null or empty password and takes any other, whereas the
            // real method checks the machine's password policy.
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new PasswordException();
            }
            passwordHash = PrincipalContext.Hash(newPassword);
            LastPasswordSet = DateTime.Now;
        }

        public void ChangePassword(string oldPassword, string newPassword)
        {
            if (PrincipalContext.Hash(oldPassword) != passwordHash)
            {
                throw new PasswordException();
            }
            SetPassword(newPassword);
            Save();
        }

        public bool IsAccountLockedOut() => locked;

        public void UnlockAccount()
        {
            locked = false;
            Save();
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context) { }

        public GroupPrincipal(PrincipalContext context, string samAccountName) : base(context)
        {
            Name = samAccountName;
        }

        internal override string Kind => "group";

        public PrincipalCollection Members { get; } = new PrincipalCollection();

        internal override void Read(XElement e)
        {
            Members.names.AddRange(e.Elements("member").Select(m => m.Value));
        }

        internal override void Write(XElement e)
        {
            e.Elements("member").Remove();
            e.Add(Members.names.Select(n => new XElement("member", n)));
        }

        /// <summary>
        /// The users and groups that the group holds
        /// </summary>
        public PrincipalSearchResult<Principal> GetMembers()
        {
            var names = Members.names;
            return new PrincipalSearchResult<Principal>(PrincipalContext.Use(false, root => root.Elements()
                .Where(u => names.Any(n => PrincipalContext.Matches(u, n))).Select(u => Load(Context, u)).ToList()));
        }
    }

    /// <summary>
    /// The members of a group, by name
    /// </summary>
    public class PrincipalCollection : IEnumerable<Principal>
    {
        internal readonly List<string> names = new List<string>();

        public void Add(Principal principal)
        {
            if (principal == null)
            {
                throw new ArgumentNullException(nameof(principal));
            }
            // A name already in the collection is skipped silently here, whereas the real Add
            // throws PrincipalExistsException.
            if (!names.Contains(principal.Name, StringComparer.OrdinalIgnoreCase))
            {
                names.Add(principal.Name);
            }
        }

        public IEnumerator<Principal> GetEnumerator()
        {
            // Each member is returned as a new UserPrincipal holding only its name and a null
            // context, even when it is a group, unlike the real collection, which returns the
            // stored principals.
            return names.Select(n => (Principal)new UserPrincipal(null) { Name = n }).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }

    /// <summary>
    /// Query by example: principals of the filter's kind whose name matches its Name ('*' matches any text)
    /// </summary>
    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher() { }

        public PrincipalSearcher(Principal queryFilter)
        {
            QueryFilter = queryFilter;
        }

        public Principal QueryFilter { get; set; }

        public PrincipalSearchResult<Principal> FindAll()
        {
            // Only the filter's kind and Name are matched here, whereas the real searcher also
            // matches the other properties set on the filter.
            var pattern = new Regex("^" + Regex.Escape(QueryFilter.Name ?? "*").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            return new PrincipalSearchResult<Principal>(PrincipalContext.Use(false, root => root.Elements(QueryFilter.Kind)
                .Where(e => pattern.IsMatch((string)e.Attribute("name"))).Select(e => Principal.Load(QueryFilter.Context, e)).ToList()));
        }

        public Principal FindOne() => FindAll().FirstOrDefault();

        public void Dispose() { }
    }
}

namespace System.DirectoryServices
{
    /// <summary>
    /// The directory entry of a user or group: its properties are attributes of its element in accounts.xml
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        private readonly string kind, name;
        private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        internal DirectoryEntry(string kind, string name)
        {
            this.kind = kind;
            this.name = name;
        }

        public void InvokeSet(string propertyName, params object[] args)
        {
            changes[propertyName] = string.Join(",", args);
        }

        public void CommitChanges()
        {
            AccountManagement.PrincipalContext.Use(true, root =>
            {
                XElement e = root.Elements(kind).First(x => AccountManagement.PrincipalContext.Matches(x, name));
                foreach (var change in changes)
                {
                    e.SetAttributeValue(change.Key, change.Value);
                }
                return true;
            });
        }

        public void Dispose() { }
    }
}
