/*
 * Binds advapi32 lookups that map Windows account names to their SIDs and back, including domain
 * names.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TwoFactor.Admin.Helpers
{
    internal static class Win32
    {
        /// <summary>
        /// If a buffer is too small, the call returns false and writes the required sizes into the
        /// ref lengths, so callers can resize and retry.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool LookupAccountName(string systemName, string accountName,
            [MarshalAs(UnmanagedType.LPArray)] byte[] sid, ref int sidLength, StringBuilder domain,
            ref int domainLength, out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool LookupAccountSid(string systemName, [MarshalAs(UnmanagedType.LPArray)] byte[] sid,
            StringBuilder name, ref int nameLength, StringBuilder domain, ref int domainLength, out int use);
    }
}
