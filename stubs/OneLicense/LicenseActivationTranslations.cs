// Part of the stand-in for the licensing library of namespace OneLicense (see UnifiedLicense.cs):
// what the activation forms are asked to do and the texts they show.
namespace OneLicense
{
    /// <summary>
    /// LicenseControl passes Start, Rehost and Reactivate; the activation forms name the same three
    /// actions under their older names.
    /// </summary>
    public enum FormAction
    {
        Start,
        Rehost,
        Reactivate,
        Activate = Start,
        ActivateNewLicense = Start,
        ChangeLicensedComputer = Rehost,
        RehostInvalidHardware = Reactivate,
        RehostLicenseRequest = Reactivate
    }

    public class LicenseActivationTranslations
    {
        public string Title { get; set; } = "License Activation";
        public string CopyUrl { get; set; } = "Copy activation URL";
        public string ActivateLicense { get; set; } = "Activate your license";
        public string ActivationSuccess { get; set; } = "";
        public string HelpOfflineActivation { get; set; } = "";
        public string LocateLicenseFile { get; set; } = "";
    }
}
