// Stand-in for Syncfusion.Licensing (a paid package, not available here). RegisterLicense only
// records the key it is given: it checks nothing and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static string registeredKey;

        public static void RegisterLicense(string licenseKey) => registeredKey = licenseKey;
    }
}
