// Stand-in for CSLA .NET 5, written from its callers in 001 (App sets HttpProxy.UseTextSerialization = true).
// Only the setting is kept: the data portal of this stand-in always runs locally.
namespace Csla.DataPortalClient
{
    public class HttpProxy
    {
        /// <summary>Kept for the callers; it changes nothing, as nothing goes over HTTP.</summary>
        public static bool UseTextSerialization { get; set; }
    }
}
