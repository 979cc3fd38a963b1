/*
 * Reads product values from the local machine registry on demand. The display name is cached after
 * its first read. The install folder is read again on every access, and the folder for per-user
 * desktop files is derived from it. Missing keys or values fall back to the defaults passed to
 * Utils.RegRead.
 */
using System.IO;
using Microsoft.Win32;

namespace SessionPrelaunch.Common
{
    internal class Product
    {
        private const string DigitalRiverRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River";
        private const string JwtsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\JWTS";

        private static string name;

        internal static string Name
        {
            get
            {
                if (name == null)
                {
                    name = (string)Utils.RegRead(JwtsRegistryKey, "productname", "MelvoVo");
                }
                return name;
            }
        }

        internal static string InstallPath
        {
            get
            {
                return (string)Utils.RegRead(DigitalRiverRegistryKey, "installpath", string.Empty);
            }
        }

        internal static string UserDesktopFilesPath
        {
            get
            {
                return Path.Combine(InstallPath, @"UserDesktop\files");
            }
        }
    }
}
