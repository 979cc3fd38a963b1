/*
 * Calls the Windows Credential Manager to write, read and delete generic credentials, and imports
 * LogonUser and CloseHandle. CredRead is reachable only through a managed overload. It copies the
 * native CREDENTIALW into an UnMarshalledCredential and frees the system buffer with CredFree, so
 * a reader gets only managed copies. The other internal imports are called directly and, with
 * SetLastError, leave their error code for Marshal.GetLastWin32Error. A token from LogonUser is a
 * handle the caller must close with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// Windows credentials and logon (advapi32.dll, kernel32.dll), through their Unicode entry
    /// points.
    /// </summary>
    internal static class Win32
    {
        internal enum CRED_TYPE : uint
        {
            /// <summary>
            /// 1 is Windows' generic credential type.
            /// </summary>
            CRED_TYPE_GENERIC = 1
        }

        /// <summary>
        /// The native CREDENTIALW record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct Credential
        {
            /// <summary>
            /// LayoutKind.Sequential marshals by position, so these fields must keep CREDENTIALW's
            /// exact order and sizes. With CharSet.Unicode, each string goes across as a pointer to
            /// UTF-16 text.
            /// </summary>
            public uint flags;
            public uint type;
            public string targetName;
            public string comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME lastWritten;
            /// <summary>
            /// Byte count of the buffer that credentialBlob points to.
            /// </summary>
            public uint credentialBlobSize;
            public IntPtr credentialBlob;
            public uint persist;
            public uint attributeCount;
            public IntPtr attributes;
            public string targetAlias;
            public string userName;
        }

        /// <summary>
        /// A credential read back, copied out of the native record.
        /// </summary>
        internal class UnMarshalledCredential
        {
            internal string UserName { get; set; }
            /// <summary>
            /// Raw bytes; this class applies no text encoding to them.
            /// </summary>
            internal byte[] CredentialBlob { get; set; }
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredWrite([In] ref Credential userCredential, [In] uint flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredDelete(string target, CRED_TYPE type, int reservedFlag);

        /// <summary>
        /// On success the system allocates the buffer behind credential, and it must be freed with
        /// CredFree.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credential);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree([In] IntPtr buffer);

        [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Reads the credential of target and frees the native record.
        /// </summary>
        internal static bool CredRead(string target, CRED_TYPE type, int reservedFlag, out UnMarshalledCredential credential)
        {
            // Set first, so a failed read leaves the out value null.
            credential = null;
            if (!CredRead(target, type, reservedFlag, out IntPtr credentialPointer))
            {
                // The reason stays in Marshal.GetLastWin32Error, for example ERROR_NOT_FOUND when
                // no credential has that target.
                return false;
            }

            try
            {
                // PtrToStructure copies the record, strings included, into managed memory, so the
                // values stay valid after CredFree.
                Credential native = (Credential)Marshal.PtrToStructure(credentialPointer, typeof(Credential));
                byte[] blob = new byte[native.credentialBlobSize];
                // An empty blob skips the copy, because the blob pointer need not be valid then;
                // the caller gets an empty array rather than null.
                if (blob.Length > 0)
                {
                    Marshal.Copy(native.credentialBlob, blob, 0, blob.Length);
                }
                credential = new UnMarshalledCredential { UserName = native.userName, CredentialBlob = blob };
            }
            finally
            {
                // Runs even when copying throws, so the system buffer is always freed.
                CredFree(credentialPointer);
            }
            return true;
        }
    }
}
