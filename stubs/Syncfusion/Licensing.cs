// Stand-in for Syncfusion.Licensing: registering a licence key for the PDF library.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// This stand-in accepts no key, whatever is passed: the library stays unlicensed, and
        /// PdfDocument.Save puts the trial notice on every page.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
