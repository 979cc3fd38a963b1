using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// Every test of this assembly shares the one install folder that the static paths read once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SessionPrelaunch.Common.Tests
{
    /// <summary>
    /// A fresh install folder, registry and credential store (the stand-in's, under HOME) for this
    /// test process, set before any class with a static path is touched.
    /// </summary>
    internal static class TestInstall
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "sessionprelaunch-common-tests-" + Guid.NewGuid().ToString("N"));

        static TestInstall()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Environment.SetEnvironmentVariable("HOME", Folder);
            Directory.CreateDirectory(Path.Combine(Folder, "UserDesktop", "files"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River", "installpath", Folder);
        }

        /// <summary>
        /// Starts from empty prelaunch settings.
        /// </summary>
        internal static void Clean()
        {
            File.Delete(Path.Combine(Folder, "UserDesktop", "files", "sessionprelaunchsettings.ini"));
        }
    }
}
