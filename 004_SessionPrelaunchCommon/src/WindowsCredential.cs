/*
 * Wraps the Windows credential store and a logon check through the Win32 helper class. Add stores
 * a password as a generic credential under a target name. Read returns the password together with
 * the domain taken from that target, and Delete removes the credential. ValidateCredentials tries
 * a network logon to test a domain, user name and password. Add, Delete and Read report failure as
 * false, and only Add and Delete log it.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SessionPrelaunch.Common
{
    internal static class WindowsCredential
    {
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
        // Defines the password expired error code returned by the LogonUser function. 
        private const int ERROR_PASSWORD_MUST_CHANGE = 1907;
        private const int ERROR_PASSWORD_EXPIRED = 1330;

        private static readonly ILog log = LogManager.GetLogger("WindowsCredential");

        /// <summary>
        /// The blob size is the UTF-16 byte count of the password, matching the UTF-16 copy that
        /// StringToCoTaskMemUni makes, without its terminator, so Read decodes exactly the
        /// password.
        /// </summary>
        internal static bool Add(string target, string userName, string password)
        {
            Win32.Credential cred = new Win32.Credential();
            cred.targetName = target;
            cred.type = (uint)Win32.CRED_TYPE.CRED_TYPE_GENERIC;
            cred.userName = userName;
            cred.attributeCount = 0;
            cred.persist = 3;   // CRED_PERSIST_ENTERPRISE
            byte[] b = Encoding.Unicode.GetBytes(password);
            cred.credentialBlobSize = (uint)b.Length;
            cred.credentialBlob = Marshal.StringToCoTaskMemUni(password);
            try
            {
                if (!Win32.CredWrite(ref cred, 0))
                {
                    log.Error("An error occured while adding credential: " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
                    return false;
                }
            }
            finally
            {
                // CredWrite copies the blob, so the password is wiped and freed here.
                Marshal.ZeroFreeCoTaskMemUnicode(cred.credentialBlob);
            }

            return true;
        }
        internal static bool Delete(string target)
        {
            if (!Win32.CredDelete(target, Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0))
            {
                log.Error("An error occured while deleting credential: " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The out values start empty, so callers see blank strings on failure. The domain comes
        /// from the target, not the stored user name: target "CORP\alice" with stored user
        /// "CORP\alice" gives "CORP" and "alice". A target without a backslash gives an empty
        /// domain.
        /// </summary>
        internal static bool Read(string target, out string domain, out string username, out string password)
        {
            domain = "";
            username = "";
            password = "";

            Win32.UnMarshalledCredential ncred;
            if (Win32.CredRead(target, Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0, out ncred))
            {
                domain = Utils.GetDomainName(target);
                username = Utils.GetUserName(ncred.UserName);
                password = Encoding.Unicode.GetString(ncred.CredentialBlob);
                return true;
            }

            return false;
        }

        // Cheick if credentials are right for mstsc client
        internal static bool ValidateCredentials(string domain, string username, string password)
        {
            // Both are lowercased before logon. A name containing "@" is passed with a null
            // domain, as a user principal name. An empty domain becomes ".", the local account
            // database.
            string tmpDomain = domain.ToLowerInvariant();
            string tmpUsername = username.ToLowerInvariant();

            if (tmpUsername.Contains("@"))
            {
                tmpDomain = null;
            }
            else if (string.IsNullOrEmpty(tmpDomain))
            {
                tmpDomain = ".";
            }

            log.Debug("Checking credentials for domain: " + tmpDomain + "| username: " + tmpUsername);
            // Call LogonUser to obtain a handle to an access token.  
            IntPtr accessTokenHandle = IntPtr.Zero;
            bool logonUserResult = Win32.LogonUser(tmpUsername, tmpDomain, password, LOGON32_LOGON_NETWORK_CLEARTEXT, LOGON32_PROVIDER_DEFAULT, ref accessTokenHandle);

            // Check Error code
            int errorCode = Marshal.GetLastWin32Error();
            // An expired or must-change password means the password itself was accepted, so the
            // credentials count as valid.
            if (errorCode == ERROR_PASSWORD_MUST_CHANGE || errorCode == ERROR_PASSWORD_EXPIRED)
            {
                log.Debug("Logon User Error Code: " + errorCode);
                logonUserResult = true;
            }

            // Close Handle
            Win32.CloseHandle(accessTokenHandle);

            log.Debug("Are Credentials Valid: " + logonUserResult);
            return logonUserResult;
        }
    }
}
