// Stand-in for Syncfusion.Licensing (a paid package, not available here). RegisterLicense does
// nothing: it checks nothing and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
