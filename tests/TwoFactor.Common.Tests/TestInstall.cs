using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// Every test of this assembly shares the one install folder that the static paths read once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwoFactor.Common.Tests
{
    /// <summary>
    /// A fresh install folder and registry for this test process, set before any class with a
    /// static path is touched.
    /// </summary>
    internal static class TestInstall
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "twofactor-common-tests-" + Guid.NewGuid().ToString("N"));

        static TestInstall()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Directory.CreateDirectory(Path.Combine(Folder, "UserDesktop", "files"));
            Directory.CreateDirectory(Path.Combine(Folder, "Clients", "www", "cgi-bin"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "installpath", Folder);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo\JWTS", "webrootpath", Path.Combine(Folder, "Clients", "www"));
        }

        internal static string Path2FA(string fileName)
        {
            return Path.Combine(Folder, "Clients", "webserver", "twofa", fileName);
        }

        /// <summary>
        /// Starts from empty settings and secrets.
        /// </summary>
        internal static void Clean()
        {
            foreach (string name in new[] { "twofactorauth.ini", "secrets.ini" })
            {
                File.Delete(Path2FA(name));
            }
        }
    }
}
