// Stand-in for CSLA .NET 5, written from its callers in 001/003/004 (ApplicationContext.User before
// sign-in; some files import Csla.Security): the principal of nobody signed in.
using System;
using System.Security.Claims;

namespace Csla.Security
{
    /// <summary>A principal whose identity is not authenticated and has no name.</summary>
    [Serializable]
    public class UnauthenticatedPrincipal : ClaimsPrincipal
    {
        public UnauthenticatedPrincipal() : base(new ClaimsIdentity()) { }
    }
}
