/*
 * Imports kernel32's IsWow64Process: the out flag tells whether a process runs as 32-bit code on
 * 64-bit Windows, and a false return means failure.
 */
using System;
using System.Runtime.InteropServices;

namespace TwoFactor.Common.Helper
{
    internal static class Win32
    {
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWow64Process([In] IntPtr hProcess, [Out][MarshalAs(UnmanagedType.Bool)] out bool wow64Process);
    }
}
