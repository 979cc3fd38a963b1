/*
 * Decides whether a given termsrv.dll version is supported on this machine by looking it up in an
 * INI table and matching its platform tag against the process bitness. GetTermsrvVersion reads the
 * four-part file version of System32\termsrv.dll, which can be passed to IsVersionCompatible, and
 * IsVersionCompatible uses IsWow64 to choose between the X86 and X64 tags.
 */
using System;
using System.IO;
using log4net;
using System.Diagnostics;
using IniParser;

namespace TwoFactor.Common.Helper
{
    public static class Compatibility
    {
        private static readonly ILog log = LogManager.GetLogger("Compatibility");

        /// <summary>
        /// Returns true for any 64-bit process without asking Windows; otherwise it calls
        /// IsWow64Process only on Windows XP (5.1 and up) or Vista and later, and returns false
        /// when that call fails or on older versions.
        /// </summary>
        internal static bool IsWow64()
        {
            if (IntPtr.Size == 8) return true;

            bool isWindowsXP = Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1;
            bool isWindowsVistaOrNewer = Environment.OSVersion.Version.Major >= 6;

            if (isWindowsXP || isWindowsVistaOrNewer)
            {
                using (var curProcess = Process.GetCurrentProcess())
                {
                    bool isWow64;
                    if (!Win32.IsWow64Process(curProcess.Handle, out isWow64)) return false;
                    return isWow64;
                }
            }

            return false;
        }

        public static string GetTermsrvVersion()
        {
            try
            {
                var fvi = FileVersionInfo.GetVersionInfo(Path.Combine(Product.WindowsPath, @"System32\termsrv.dll"));
                var version = string.Format("{0}.{1}.{2}.{3}", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
                log.Debug("termsrv version : " + version);
                return version;
            }
            catch (Exception ex)
            {
                log.Error("failed to get termsrv version", ex);
                return "";
            }
        }

        public static bool IsVersionCompatible(string version)
        {
            var compatibilityTableFile = Path.Combine(Product.UserDesktopFilesPath, "svcmain_versions.txt");
            if (!File.Exists(compatibilityTableFile))
            {
                log.Debug("svcmain_versions.txt file missing");
                return true;
            }

            var parser = new FileIniDataParser();
            var config = parser.ReadFile(compatibilityTableFile);
            if (config["compatibility"].ContainsKey(version))
            {
                var entry = config["compatibility"][version]?.ToString();
                if (string.IsNullOrEmpty(entry)) return false;
                log.Debug("platform compatibility: " + entry);
                bool isWow64 = IsWow64();
                if ((!isWow64 && entry.Contains("X86")) || (isWow64 && entry.Contains("X64")))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
