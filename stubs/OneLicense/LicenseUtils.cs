// Part of the stand-in for the licensing library of namespace OneLicense (see UnifiedLicense.cs):
// registry access and this machine's identity.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace OneLicense
{
    public static class LicenseUtils
    {
        public const string LicenseRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\License";

        public static object GetRegistryValue(string keyName, string valueName, object defaultValue)
        {
            return Registry.GetValue(keyName, valueName, defaultValue) ?? defaultValue;
        }

        public static string GetTemporaryLicenseFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lic");
        }
    }

    public class Inventory
    {
        public static Inventory Current { get; internal set; } = new Inventory();

        /// <summary>
        /// A digest of this machine's name and network addresses.
        /// </summary>
        public string HardwareId { get; }

        private Inventory()
        {
            string addresses = string.Join(",", NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a));
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + addresses));
                HardwareId = BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }

        internal static void Reset()
        {
            Current = new Inventory();
        }
    }

    public static class RegistryIntegrity
    {
        /// <summary>
        /// The licence registry values are whole when they hold the hardware id stored at
        /// registration.
        /// </summary>
        public static bool IsValid()
        {
            return LicenseUtils.GetRegistryValue(LicenseUtils.LicenseRegistryKey, "HardwareId", null) is string hardwareId && hardwareId.Length > 0;
        }
    }
}
