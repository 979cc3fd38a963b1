// Stand-in for the licensing library of namespace OneLicense and its licence server, which
// cannot be had here. The server always refuses: no licence is ever valid and there is no key.
using System;
using System.Collections.Generic;
using System.IO;

namespace OneLicense
{
    public enum LicenseStatus
    {
        Ok,
        INVALID,
        BadFileType,
        BadFile,
        BadSignature,
        UnknownHardwareHash,
        RegistryCorrupted,
        ConnectionFailedWithLicensePortalDuringActivation
    }

    public enum ActivationResult
    {
        SUCCESS,
        EXPIRED,
        BadFileType,
        BadFile,
        BadSignature,
        UnknownHardwareHash,
        WrongSoftware,
        TooManyTrialLicenses,
        ExpiredTrial
    }

    public class LicenseProduct
    {
        public DateTime Expires { get; }
    }

    public class LicenseSupport
    {
        public DateTime Expires { get; }
    }

    public class UnifiedLicense
    {
        public static UnifiedLicense Current { get; private set; } = new UnifiedLicense();

        /// <summary>
        /// Where an activated licence is kept: beside the install folder that the installer
        /// writes to the registry.
        /// </summary>
        public string LicenseFilePath { get; } = Path.Combine((string)LicenseUtils.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River", "installpath", ""), "license.lic");

        /// <summary>
        /// A missing file is a bad file; a present one has a signature that nothing here can verify.
        /// </summary>
        public LicenseStatus Status => File.Exists(LicenseFilePath) ? LicenseStatus.BadSignature : LicenseStatus.BadFile;

        /// <summary>
        /// Given by the licence server at registration, which never happens here.
        /// </summary>
        public string ComputerId { get; } = "";
        public string Notice { get; } = "";
        public string Model { get; } = "TwoFA";
        public Dictionary<string, LicenseProduct> Products { get; } = new Dictionary<string, LicenseProduct>();

        public static bool Register(string product, string commandPath)
        {
            return LicenseApi.IsLicenseServerOnline();
        }

        public static bool Setup(string product, string commandPath)
        {
            return Register(product, commandPath);
        }

        public static ActivationResult Activate(string product, string licenseFilePath)
        {
            return File.Exists(licenseFilePath) ? ActivationResult.BadSignature : ActivationResult.BadFile;
        }

        public static ActivationResult ActivateAll(string product, string licenseFilePath)
        {
            return Activate(product, licenseFilePath);
        }

        public static void Refresh(string product, bool refreshAllProducts)
        {
            Current = new UnifiedLicense();
        }

        public bool GetLicenseIsCurrentlyValid()
        {
            return Status == LicenseStatus.Ok;
        }

        public bool GetLicenseIsCurrentlyValid(string product)
        {
            return GetLicenseIsCurrentlyValid() && Products.ContainsKey(product);
        }

        public bool GetIsTrial()
        {
            return false;
        }

        public int GetTrialRemainingDays()
        {
            return 0;
        }

        public bool TryGetProduct(string product, out LicenseProduct licenseProduct)
        {
            return Products.TryGetValue(product, out licenseProduct);
        }

        public bool TryGetSupport(string product, out LicenseSupport support)
        {
            support = null;
            return false;
        }

        public bool GetIsSupportExpired()
        {
            return true;
        }

        public bool GetIsSupportSoonOrAlreadyExpired()
        {
            return GetIsSupportExpired();
        }
    }
}
