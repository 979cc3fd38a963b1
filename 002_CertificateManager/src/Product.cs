/*
 * Reads the product name, install folders and web server settings from registry values under
 * HKEY_LOCAL_MACHINE, falling back to a given default when a key or value is missing. The folder
 * paths build on each other: UserDesktopFilesPath and ClientsWebserverPath extend InstallPath, and
 * AppControlIniFilePath extends UserDesktopFilesPath. Only Name is cached; every other property
 * reads the registry again on each access.
 */
using System;
using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using Certes.Pkcs;
using Certes;

namespace CertificateManager {
    class Product {

        private const string DigitalRiverRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River";
        private const string JwtsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\JWTS";

        private static string name;

        internal static string Name {
            get {
                // The first read is kept for the life of the process, so a later registry change
                // to the name is not seen.
                if (name == null) {
                    name = (string)RegRead(JwtsRegistryKey, "productname", "MelvoVo");
                }
                return name;
            }
        }

        internal static string DisplayName {
            get {
                if (Product.Name == "TCWS")
                    return "Thin Client Web Server";
                else
                    return Product.Name;
            }
        }

        internal static String WindowsDrive {
            get {
                // Keeps only the drive root, for example C:\Windows\system32 gives C:\.
                return WindowsSystemPath.Substring(0, 3);
            }
        }

        internal static String WindowsSystemPath {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.System);
            }
        }

        internal static String AppControlIniFilePath {
            get {
                return Path.Combine(Product.UserDesktopFilesPath, "AppControl.ini");
            }
        }

        internal static String InstallPath {
            get {
                // With an empty install path, Path.Combine returns the relative tail alone, such
                // as UserDesktop\files.
                return (string)RegRead(DigitalRiverRegistryKey, "installpath", string.Empty);
            }
        }

        internal static String UserDesktopFilesPath {
            get {
                return Path.Combine(Product.InstallPath, "UserDesktop\\files");
            }
        }

        internal static String ClientsWebserverPath {
            get {
                return Path.Combine(Product.InstallPath, "Clients\\webserver");
            }
        }

        internal static int HTTPPort {
            get {
                // The cast expects a DWORD value; when no value is found, the boxed default 80 is
                // used.
                return (Int32)RegRead(JwtsRegistryKey, "porthttp", 80);
            }
        }

        internal static String WebRootPath {
            get {
                return (string)RegRead(JwtsRegistryKey, "webrootpath", Path.Combine(Product.InstallPath, "Clients\\www"));
            }
        }

        private static object RegRead(string keyName, string valueName, object defaultValue) {
            // GetValue returns the default when the value name is absent but null when the key
            // itself is absent, so both cases end at the default.
            object value = Registry.GetValue(keyName, valueName, defaultValue);
            if (value == null)
                value = defaultValue;
            return value;
        }
    }
}
