// Stand-in for CSLA .NET 5, written from its callers in 003/004: two files import Csla.Configuration and
// use nothing from it; the namespace has to exist. The one setting here is the data portal's kind.
namespace Csla.Configuration
{
    public static class CslaConfiguration
    {
        /// <summary>Always "Local": this stand-in's DataPortal runs every call in process.</summary>
        public static string DataPortalProxy => "Local";
    }
}
