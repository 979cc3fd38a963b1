/*
 * Resolves product identity and folder locations from registry values, with fallbacks when a key
 * or value is missing. RegRead wraps Registry.GetValue so that each registry-backed property gets
 * a non-null object, which the property then casts to string. The folder properties build on
 * InstallPath or WebRootPath with Path.Combine. A missing base value defaults to an empty string,
 * and Path.Combine then returns the relative subfolder alone. The brand and product-name flags
 * compare the install folder name or the registry product name against fixed strings.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;

namespace TwoFactor.Common
{
    internal class Product
    {
        internal static string RemoteWorkServiceListeningPort { get; } = "7878";

        private const string DefaultBrandName = "MelvoVo";

        // Product registry keys
        private const string RalleToRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo";
        /// <summary>
        /// Subkey of the key above: Version, WebRootPath and Name read from here, while InstallPath
        /// reads from the parent.
        /// </summary>
        private const string JwtsRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo\\JWTS";

        internal static string Version
        {
            get
            {
                return (string)RegRead(JwtsRegistryKey, "Version", Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString());
            }
        }

        internal static string InstallPath
        {
            get
            {
                return (string)RegRead(RalleToRegistryKey, "installpath", string.Empty);
            }
        }

        internal static string WindowsPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("windir");
            }
        }

        internal static string WebRootPath
        {
            get
            {
                return (string)RegRead(JwtsRegistryKey, "webrootpath", string.Empty);
            }
        }

        internal static string LockoutPath
        {
            get
            {
                // Example: WebRootPath "D:\web" gives "D:\web\cgi-bin\lockout", and an empty
                // WebRootPath gives just "cgi-bin\lockout".
                return Path.Combine(WebRootPath, "cgi-bin\\lockout");
            }
        }

        internal static string TwoFaRequestPath
        {
            get
            {
                return Path.Combine(WebRootPath, "cgi-bin\\smsrequests");
            }
        }
        
        internal static string TwoFactorSettingsPath
        {
            get
            {
                return Path.Combine(InstallPath, "Clients\\webserver\\twofa");
            }
        }

        internal static string LoginRequestsPath
        {
            get
            {
                return Path.Combine(InstallPath, "Clients\\webserver\\loginrequests");
            }
        }

        internal static string LoginGrantedPath
        {
            get
            {
                return Path.Combine(InstallPath, "Clients\\webserver\\logingranted");
            }
        }

        internal static string UserDesktopFilesPath
        {
            get
            {
                return Path.Combine(InstallPath, "UserDesktop\\files");
            }
        }

        internal static string AppControlIniFilePath
        {
            get
            {
                return Path.Combine(UserDesktopFilesPath, "AppControl.ini");
            }
        }

        internal static string BrandName
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(InstallPath))
                    {
                        var directoryInfo = new DirectoryInfo(InstallPath);
                        // The last folder name is used only when the folder exists and, ignoring
                        // case, differs from the default brand. Any exception from DirectoryInfo
                        // is swallowed and the default is returned.
                        if (directoryInfo.Exists && !DefaultBrandName.Equals(directoryInfo.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return directoryInfo.Name;
                        }
                    }
                }
                catch { }
                return DefaultBrandName;
            }
        }

        internal static string Name
        {
            get
            {
                return (string)RegRead(JwtsRegistryKey, "productname", DefaultBrandName);
            }
        }

        internal static bool IsRebranded
        {
            get
            {
                // True unless the default brand name starts with BrandName, ignoring case. Because
                // BrandName falls back to the default, an unset install path reads as not
                // rebranded, and so does a brand that is a prefix of the default.
                return !DefaultBrandName.StartsWith(BrandName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        internal static bool IsTalteria { get { return "FenvoTro.cloud".Equals(Name); } }

        // Wrapper for Registry.GetValue to make sure values are never null
        private static object RegRead(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key itself does not exist, and returns the
            // default only when the value is missing. The check below makes both cases yield
            // defaultValue.
            object value = Registry.GetValue(keyName, valueName, defaultValue);
            if (value == null)
            {
                value = defaultValue;
            }

            return value;
        }

        internal static bool IsRemoteWork()
        {
            string check = Product.Name.ToLowerInvariant();

            // Example: product name "Suite-RemoteWork" lowercases to "suite-remotework" and
            // matches, so the suffix test ignores case.
            return !string.IsNullOrEmpty(check) && check.EndsWith("-remotework");
        }
    }
}
