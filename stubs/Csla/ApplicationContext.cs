// Stand-in for CSLA .NET 5, written from its callers in 001 (ApplicationContext.User, read for
// Identity.IsAuthenticated, set by sign-in, reset with null): the current user of the app.
using System.Security.Principal;
using Csla.Security;

namespace Csla
{
    public static class ApplicationContext
    {
        private static volatile IPrincipal _user = new UnauthenticatedPrincipal();

        /// <summary>The signed-in user; an unauthenticated principal when nobody is (setting null signs out).</summary>
        public static IPrincipal User
        {
            get => _user;
            set => _user = value ?? new UnauthenticatedPrincipal();
        }
    }
}
