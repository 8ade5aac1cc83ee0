// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider: the chart and schedule stand-ins check no
// licence, so the key that the app registers is accepted and not kept.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
