using JALRATO.Helper.Exceptions;

namespace JALRATO.Security
{
    /// <summary>Signing in without the cloud.</summary>
    public static class Login
    {
        /// <summary>
        /// Signing in with a user name that is not an e-mail address, against the local SQLite copy of the data (offline).
        /// This version keeps no credentials in the local copy, so it cannot check them: nobody is signed in, and the user
        /// is told to sign in online with the e-mail address.
        /// </summary>
        public static void LoginToLocalSQlite(string pUserName, string pPassword)
        {
            Csla.ApplicationContext.User = null;
            ExceptionThower.WarningAndStop($"Signing in as '{pUserName}' without an e-mail address needs the local copy of the data, which cannot sign anybody in yet. Please sign in with your e-mail address while online.");
        }
    }
}
