/*
 * Tests WindowsCredential's add, read, delete and local password check. The first test stores a
 * credential under a target made unique per run, reads back the domain, user and a non-ASCII
 * password, then deletes it and expects a second read and delete to fail. The second creates a
 * local account with the system's user tools and sets its password through chpasswd. It then
 * checks ValidateCredentials with right and wrong passwords and domains, removing the account in
 * finally.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace SessionPrelaunch.Common.Tests
{
    /// <summary>
    /// Windows credentials through the stand-ins of stubs/win32 (libadvapi32.so, libkernel32.so).
    /// </summary>
    public class WindowsCredentialTests
    {
        [Fact]
        public void CredentialIsAddedReadAndDeleted()
        {
            // The install folder name holds a new GUID, so its hash gives each run its own target
            // in the credential store.
            string target = @"CORP\prelaunch-" + TestInstall.Folder.GetHashCode();

            Assert.True(WindowsCredential.Add(target, @"CORP\bob", "pässwörd €"));
            Assert.True(WindowsCredential.Read(target, out string domain, out string username, out string password));
            // The stored user name comes back split at the backslash into domain and user.
            Assert.Equal(new[] { "CORP", "bob", "pässwörd €" }, new[] { domain, username, password });

            Assert.True(WindowsCredential.Delete(target));
            Assert.False(WindowsCredential.Read(target, out _, out _, out _));
            Assert.False(WindowsCredential.Delete(target));
        }

        private static void Run(string command, string arguments, string input = null)
        {
            // Standard input is always redirected and then closed, so a command that reads it, as
            // chpasswd does, sees end of input instead of waiting. Exit codes are not looked at.
            var start = new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardInput = true };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// A local account made for the test (the run is root, as in CI) and removed after it.
        /// </summary>
        [Fact]
        public void ValidateCredentialsChecksTheLocalPassword()
        {
            const string user = "prelaunchtest";
            // Deleting first clears an account left by an earlier run; when none exists the
            // failure is ignored.
            Run("userdel", user);
            // -M creates no home directory and -N no group of the user's name.
            Run("useradd", "-M -N " + user);
            try
            {
                Run("chpasswd", "", user + ":Right-Pässword\n");
                Assert.True(WindowsCredential.ValidateCredentials("", user, "Right-Pässword"));
                // The machine name counts as the local domain, so only the password fails here;
                // another domain fails even with the right password.
                Assert.False(WindowsCredential.ValidateCredentials(Environment.MachineName, user, "wrong"));
                Assert.False(WindowsCredential.ValidateCredentials("OTHERDOMAIN", user, "Right-Pässword"));

                // A password that must be changed was still the right one.
                Run("chage", "-d 0 " + user);
                Assert.True(WindowsCredential.ValidateCredentials(".", user, "Right-Pässword"));
            }
            finally
            {
                Run("userdel", user);
            }
        }
    }
}
