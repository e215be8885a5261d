// Stand-in for the product's check that the cloud can be reached (InternetChecker): the cloud is this stand-in, on this
// machine, so it can always be reached.
using JALRATO.Helper.Exceptions;

namespace JALRATO.Services
{
    public static class InternetChecker
    {
        /// <summary>Whether the cloud can be reached: always.</summary>
        public static bool IsOnline() => true;

        /// <summary>Stops with a message when the cloud cannot be reached.</summary>
        public static void OnlineGuard()
        {
            if (!IsOnline()) ExceptionThower.WarningAndStop("No internet connection: the cloud cannot be reached");
        }
    }
}
