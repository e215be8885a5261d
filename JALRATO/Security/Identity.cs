using System;
using System.Security.Principal;

namespace JALRATO.Security
{
    /// <summary>
    /// Who is signed in (set as the identity of <c>Csla.ApplicationContext.User</c>): the account name and how it was
    /// authenticated ("Cloud" for the online sign-in). An identity made without a name is not authenticated.
    /// </summary>
    [Serializable]
    public class Identity : IIdentity
    {
        public Identity(string pName, string pAuthenticationType, bool pIsAuthenticated)
        {
            Name = pName ?? string.Empty;
            AuthenticationType = pAuthenticationType ?? string.Empty;
            IsAuthenticated = pIsAuthenticated && !string.IsNullOrEmpty(Name);
        }

        public string Name { get; }

        public string AuthenticationType { get; }

        public bool IsAuthenticated { get; }

        public override string ToString() => Name;
    }

    /// <summary>The signed-in user as <c>Csla.ApplicationContext.User</c> holds it: an <see cref="Identity"/> and the user's group as its role.</summary>
    [Serializable]
    public class Principal : IPrincipal
    {
        private readonly string _role;

        public Principal(Identity pIdentity, string pRole = "")
        {
            Identity = pIdentity ?? throw new ArgumentNullException(nameof(pIdentity));
            _role = pRole ?? string.Empty;
        }

        public Identity Identity { get; }

        IIdentity IPrincipal.Identity => Identity;

        public bool IsInRole(string pRole) => Identity.IsAuthenticated && !string.IsNullOrEmpty(pRole) && string.Equals(pRole, _role, StringComparison.OrdinalIgnoreCase);
    }
}
