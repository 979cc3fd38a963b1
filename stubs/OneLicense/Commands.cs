// Part of the stand-in for the licensing library of namespace OneLicense (see UnifiedLicense.cs):
// the command-line switches the program hands on. Each one refuses, as the licence server does.
using Microsoft.Win32;

namespace OneLicense
{
    public static class LicenseCommand
    {
        /// <summary>
        /// Asks the licence server again for the product's licence; the state read back stays refused.
        /// </summary>
        public static void Execute(string product, string[] args)
        {
            UnifiedLicense.Refresh(product, true);
        }

        /// <summary>
        /// Forgets this machine's inventory so that it is read anew.
        /// </summary>
        public static void Reset()
        {
            Inventory.Reset();
        }
    }

    public static class VLCommand
    {
        public static bool Execute(string product, string version, string[] args, out string message, out int credits)
        {
            credits = 0;
            message = "The volume licensing server could not be reached: no " + product + " " + version + " volume licence or credit is available.";
            return false;
        }
    }

    public static class ProxyCommand
    {
        /// <summary>
        /// /proxy ADDRESS stores the proxy to reach the licence server through; /proxy alone clears it.
        /// </summary>
        public static void Execute(string[] args)
        {
            Registry.SetValue(LicenseUtils.LicenseRegistryKey, "Proxy", args.Length > 1 ? args[1] : "");
        }
    }
}
