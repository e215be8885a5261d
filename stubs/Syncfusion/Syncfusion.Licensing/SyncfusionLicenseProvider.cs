// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider, written from the app's one call
// (App: SyncfusionLicenseProvider.RegisterLicense("...")). It keeps the key it is given so it can be read back;
// it makes no key and checks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last given to <see cref="RegisterLicense"/> (null if none).</summary>
        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => LicenseKey = licenseKey;
    }
}
