// Stand-in for Xamarin.Essentials DevicePlatform, written from the app's calls:
// the platform names the app keys file types by.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A class here; Xamarin.Essentials declares DevicePlatform as a struct.
    /// </summary>
    public sealed class DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");
        public override string ToString() => name;
    }
}
