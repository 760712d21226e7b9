// Stand-in for Xceed.Wpf.Toolkit.Licenser (outside library, not served): keeps the key it is given and grants
// nothing; no feature of the stand-in depends on it.
namespace Xceed.Wpf.Toolkit
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
