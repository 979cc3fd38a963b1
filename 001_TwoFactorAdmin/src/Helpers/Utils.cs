/*
 * Static helpers for the admin tool that launch an external program, turn a user principal name
 * into a DOMAIN\login name, and read a registry value with a fallback. The methods do not call one
 * another and share only the static logger. Failures are caught and logged instead of thrown, and
 * ShellExecute also shows a translated error dialog.
 */
namespace TwoFactor.Admin.Helpers
{
    #region

    using Tulpep.ActiveDirectoryObjectPicker;
    using log4net;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using TwoFactor.Admin;
    using TwoFactor.Common;

    #endregion

    /// <summary>
    ///     Regroups useful methods
    /// </summary>
    static class Utils
    {
        static readonly ILog log = LogManager.GetLogger("Utils");
        
        /// <summary>
        /// Starts fileName and, when wait is true, blocks the calling thread until the process
        /// exits. Any exception from starting it is logged and shown to the user, never rethrown.
        /// </summary>
        internal static void ShellExecute(string fileName, string arguments = "", string workingDirectory = "", string verb = "",
                                        bool useShellExecute = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool wait = false)
        {
            // With no directory given, the program's own folder is used; a bare file name yields
            // an empty directory, so the current directory stays in effect.
            if (string.IsNullOrEmpty(workingDirectory))
            {
                workingDirectory = Path.GetDirectoryName(fileName);
            }

            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    WorkingDirectory = workingDirectory,
                    Arguments = arguments,
                    Verb = verb,
                    UseShellExecute = useShellExecute,
                    WindowStyle = windowStyle
                };

                // CreateNoWindow only applies when the shell is not used, so this pairing is what
                // actually hides a console program.
                if ((!processStartInfo.UseShellExecute) && (processStartInfo.WindowStyle == ProcessWindowStyle.Hidden))
                {
                    processStartInfo.CreateNoWindow = true;
                }

                using (var process = Process.Start(processStartInfo))
                {
                    if (process != null && wait)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("An error occured while executing: " + fileName + " with arguments: " + arguments);
                log.Error(exception);
                // The %PROGRAM% and %PRODUCT% placeholders in the translated texts are replaced
                // before display.
                System.Windows.Forms.MessageBox.Show(Lang.Translate("V15", "ErrorExecutingProgram").Replace("%PROGRAM%", fileName) + Environment.NewLine + Lang.Translate("V15", "PleaseRetryOrContactSupport").Replace("%PRODUCT%", Product.BrandName), Lang.Translate("V12", "Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Tries a name translation first, then falls back to LookupAccountName followed by
        /// LookupAccountSid. Exceptions are logged at Debug level and swallowed, so a conversion
        /// that throws returns an empty string.
        /// </summary>
        internal static string ConvertUPNToLogin(string upn)
        {
            string loginName = "";

            try
            {
                // First, attempt to resolve the UPN to Down-Level Logon Name using the Active Directory's Name Translation 
                try
                {
                    loginName = NameTranslator.TranslateUpnToDownLevel(upn);
                    log.Debug("(Down-Level Name) fullname=" + loginName);
                }
                catch (Exception exception)
                {
                    log.Debug("An error occured while converting UPN [" + upn + "] to Down-Level Name: ", exception);
                }

                if (!string.IsNullOrEmpty(loginName))
                {
                    return loginName;
                }

                // Another technique of resolving the UPN to Login (down-level) : API LookupAccountSid()
                byte[]? sid = null;
                int sidLength = 0;
                var domainName = new System.Text.StringBuilder();
                var domainNameCapacity = domainName.Capacity;
                int lastWin32Error = 0;
                int accountNameUse = 0;
                
                // The first call passes a null SID and zero lengths so the API reports the buffer
                // sizes it needs through sidLength and domainNameCapacity.
                if (!Win32.LookupAccountName(null, upn, sid, ref sidLength, domainName, ref domainNameCapacity, out accountNameUse))
                {
                    lastWin32Error = Marshal.GetLastWin32Error();

                    // Only codes 122 and 1004 lead to a retry with buffers of the reported sizes.
                    // A failing retry throws into the outer handler, which makes the result empty.
                    if (lastWin32Error == 122 || lastWin32Error == 1004)
                    {
                        sid = new byte[sidLength];
                        domainName.EnsureCapacity(domainNameCapacity);

                        if (!Win32.LookupAccountName(null, upn, sid, ref sidLength, domainName, ref domainNameCapacity, out accountNameUse))
                        {
                            lastWin32Error = Marshal.GetLastWin32Error();
                            throw new Exception("Lookup Account Name Error Code (2): " + lastWin32Error);
                        }
                    }
                }

                // Second step: using the SID, find the login (down-level)
                var loginSB = new System.Text.StringBuilder();
                var loginSBLength = loginSB.Capacity;
                var domainSB = new System.Text.StringBuilder();
                var domainSBLength = domainSB.Capacity;
                int accountSidUse;

                // The same probe-and-retry pattern is used here: the builders start at their
                // default capacity and are grown to the reported lengths when the call fails with
                // 122.
                if (!Win32.LookupAccountSid(null, sid, loginSB, ref loginSBLength, domainSB, ref domainSBLength, out accountSidUse))
                {
                    lastWin32Error = Marshal.GetLastWin32Error();

                    if (lastWin32Error == 122)
                    {
                        loginSB.EnsureCapacity(loginSBLength);
                        domainSB.EnsureCapacity(domainSBLength);

                        if (!Win32.LookupAccountSid(null, sid, loginSB, ref loginSBLength, domainSB, ref domainSBLength, out accountSidUse))
                        {
                            lastWin32Error = Marshal.GetLastWin32Error();
                            throw new Exception("Lookup Account SID Error Code (2): " + lastWin32Error);
                        }
                    }
                }

                loginName = domainSB + @"\" + loginSB;

                // If both builders stayed empty, the joined result is a lone backslash; it becomes
                // empty when the input contained "@".
                if (@"\".Equals(loginName) && upn.Contains("@"))
                {
                    loginName = string.Empty;
                }
            }
            catch (Exception exception)
            {
                log.Debug("An error occured while converting UPN to Login - UPN: " + upn);
                log.Debug(exception);
            }

            return loginName;
        }       
        
        /// <summary>
        /// GetValue returns defaultValue for a missing value but null for a missing key, so the
        /// null check makes both cases return defaultValue.
        /// </summary>
        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            object value = Microsoft.Win32.Registry.GetValue(keyName, valueName, defaultValue);
            if (value == null)
            {
                value = defaultValue;
            }

            return value;
        }
    }
}
