using System.Threading.Tasks;
using JALRATO.Services;

namespace JALRATO.Security
{
    /// <summary>Signing out.</summary>
    public static class Logout
    {
        /// <summary>
        /// Nobody is signed in any more: the principal goes, and with it the user's and the entity's information. What the
        /// device keeps (the user name, the default connection, the language) stays for the next sign-in.
        /// </summary>
        public static Task SignOutAsync()
        {
            var name = Csla.ApplicationContext.User?.Identity?.Name;
            Csla.ApplicationContext.User = null;
            Ctx.DeleteOldUserContext();
            if (!string.IsNullOrEmpty(name)) TextLogger.Log("Signed out " + name);
            return Task.CompletedTask;
        }
    }
}
