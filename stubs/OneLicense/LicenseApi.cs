// Part of the stand-in for the licensing library of namespace OneLicense (see UnifiedLicense.cs):
// the licence server's addresses. The server cannot be had here, so it is never online.
namespace OneLicense
{
    public static class LicenseApi
    {
        public const string ActivationUrlTemplate = "https://licenseapi.vendor.example/activate/{{HARDWAREID}}/{{COMPUTERNAME}}";
        public const string RehostUrlTemplate = "https://licenseapi.vendor.example/rehost/{{HARDWAREID}}/{{COMPUTERNAME}}";
        public const string RehostInvalidHardwareUrlTemplate = "https://licenseapi.vendor.example/rehost/{{COMPUTERID}}/{{HARDWAREID}}/{{CURRENTHARDWAREID}}/{{COMPUTERNAME}}";

        public static bool IsLicenseServerOnline()
        {
            return false;
        }
    }

    public static class LicenseApiResponse
    {
        /// <summary>
        /// The last code the licence portal answered for the product: none, as it never answers.
        /// </summary>
        public static string Get(string product)
        {
            return "";
        }
    }
}
