/*
 * Calls TwoFactor.Common's default providers and prints each result: a QR image saved to a temp
 * file, random bytes and the time. It then adds the same code to AuthorizationCodeCache twice,
 * checks the current user against a group list and tests one version string for compatibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TwoFactor.Common.Helper;
using TwoFactor.Common.TwoFactor;

namespace TwoFactor.Common.Example
{
    /// <summary>
    /// TwoFactor.Common's public calls, on an install laid out by stubs/install/install.sh (see
    /// the README).
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var qrCodeProvider = DefaultProviders.DefaultQrCodeProvider;
            byte[] qrCode = qrCodeProvider.GetQrCodeImage("otpauth://totp/Example:alice?secret=JBFHX9CSUMMI2IFV&issuer=Example", 5);
            string qrCodeFile = Path.Combine(Path.GetTempPath(), "otpauth.jpg");
            // The image is always saved as otpauth.jpg; the MIME type from the provider is only
            // printed beside it.
            File.WriteAllBytes(qrCodeFile, qrCode);
            Console.WriteLine("QR code (" + qrCodeProvider.GetMimeType() + ") written to " + qrCodeFile);

            Console.WriteLine("Random bytes: " + BitConverter.ToString(DefaultProviders.DefaultRngProvider.GetRandomBytes(8)));
            Console.WriteLine("Time (UTC): " + DefaultProviders.DefaultTimeProvider.GetTime().ToString("o"));

            // Four random bytes give a uint up to 4294967295. D10 pads it to ten digits and
            // Substring(4) keeps the last six, so 123456789 gives "0123456789" and then "456789".
            string code = BitConverter.ToUInt32(DefaultProviders.DefaultRngProvider.GetRandomBytes(4), 0).ToString("D10").Substring(4);
            // The same code and value go in twice, so the two printed results show how the cache
            // treats a repeat.
            Console.WriteLine("Code " + code + " accepted the first time: " + AuthorizationCodeCache.Add(new AuthorizationCodeCache(code, 5)));
            Console.WriteLine("Code " + code + " accepted the second time: " + AuthorizationCodeCache.Add(new AuthorizationCodeCache(code, 5)));

            string user = Environment.UserDomainName + @"\" + Environment.UserName;
            // The second entry joins the machine name with the user's own name rather than naming
            // a group.
            var groups = new List<string> { @"BUILTIN\Users", Environment.MachineName + @"\" + Environment.UserName };
            Console.WriteLine(user + " is in one of " + string.Join(", ", groups) + ": " + Groups.HasOneGroup(user, groups));

            // A fixed version string; the result depends only on
            // Compatibility.IsVersionCompatible.
            Console.WriteLine("Version 10.0.19041.1 compatible: " + Compatibility.IsVersionCompatible("10.0.19041.1"));
        }
    }
}
