// Stand-in for Xamarin.Essentials' device information (the served package is a reference assembly
// that throws off a device): the phone that the host program plays. Its name is this machine's
// name, its screen a common phone size, it is online (the cloud is reached through the loopback
// stand-in), and the app's version is APP_VERSION from the environment, or 1.0.0.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static string Model => "AndroidHost";
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>In pixels.</summary>
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public enum NetworkAccess { Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Environment.GetEnvironmentVariable("APP_VERSION") is string version && version.Length > 0 ? version : "1.0.0";
    }
}
