/*
 * Runs CertificateManager.exe /create and /renew against the AcmeServer fixture, which xUnit
 * builds once and shares across every test of the class. The first test to read acme.Created
 * starts the single two-domain /create run, and the renew tests copy that run's account key into
 * their own fresh installs. Issued confirms the web server keystore holds the new certificate and
 * returns its SHA-1, which the assertions on the recorded host calls compare against. KeyText
 * prints the certificate key so each test can check the key type its keytype setting chose.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace CertificateManager.Tests
{
    /// <summary>
    /// CertificateManager.exe /create and /renew against the local ACME server. Each authorization
    /// waits in the program's 10-second poll loop, so there is one run a job.
    /// </summary>
    public class CertificateManagerTests : IClassFixture<AcmeServer>
    {
        private const string Email = AcmeServer.Email;
        private readonly AcmeServer acme;

        public CertificateManagerTests(AcmeServer acme)
        {
            this.acme = acme;
        }

        [Fact]
        public void CreateGetsCertificateOfTwoDomainsSwapsKeystoreAndBindsRemoteDesktop()
        {
            // Created asserts that the shared /create run exited with 0, and it reports that run's
            // output when it did not.
            Install install = acme.Created;
            foreach (string file in new[] { "one.example.com.pfx", "one.example.com.key", Email + ".key" })
            {
                Assert.True(File.Exists(Path.Combine(install.CertFolder, file)), file);
            }
            // The extension lists one.example.com first and two.example.com second, matching the
            // order of the domain setting.
            Assert.Contains("DNS:one.example.com, DNS:two.example.com", Install.Tool("openssl", "x509", "-noout", "-ext", "subjectAltName", "-in", Path.Combine(install.CertFolder, "one.example.com.crt")));
            string sha1 = Issued(install, "one.example.com");
            // The fixture wrote "earlier keystore" into cert.jks before the run, so exactly one
            // cert_*.jks.bak backup must hold that old text.
            Assert.Equal("earlier keystore", File.ReadAllText(Assert.Single(Directory.GetFiles(install.Webserver, "cert_*.jks.bak"))));
            // Assert.Equal on the array checks that only these two calls happened, in this order:
            // the PFX import, then the Remote Desktop binding by the same hash.
            Assert.Equal(new[] { "certutil.exe -importpfx cert/one.example.com.p12 " + sha1, "wmic.exe Win32_TSGeneralSetting SSLCertificateSHA1Hash=" + sha1 }, install.HostCalls());
            // No keytype setting: ES256.
            Assert.Contains("ASN1 OID: prime256v1", KeyText(install, "one.example.com"));
        }

        [Fact]
        public void RenewReusesTheAccountAndSkipsRemoteDesktopWhenConfiguredNo()
        {
            Install install = RenewInstall("keytype=RS256", "ConfigureCertificateForRDP=no");
            // This log line shows that /renew used the copied account key for the existing
            // account.
            Assert.Contains("ACME account retrieved", Renew(install));
            Issued(install, "renew.example.com");
            // With ConfigureCertificateForRDP=no there are no host calls at all, not even the
            // certutil import.
            Assert.Empty(install.HostCalls());
            Assert.Contains("Private-Key: (2048 bit", KeyText(install, "renew.example.com"));
        }

        [Fact]
        public void RenewBindsRemoteDesktopWhenConfiguredYes()
        {
            Install install = RenewInstall("keytype=ES512", "ConfigureCertificateForRDP=yes");
            Renew(install);
            string sha1 = Issued(install, "renew.example.com");
            // Contains, unlike the Equal of the create test, checks only that the wmic binding is
            // among the calls.
            Assert.Contains("wmic.exe Win32_TSGeneralSetting SSLCertificateSHA1Hash=" + sha1, install.HostCalls());
            Assert.Contains("ASN1 OID: secp521r1", KeyText(install, "renew.example.com"));
        }

        [Fact]
        public void RenewMigratesTheLegacyLegoLayout()
        {
            // The legacy install keeps its settings and account key under Files/.lego, with the
            // key in accounts/acme-v02.api.letsencrypt.org/EMAIL/keys.
            Install install = acme.NewInstall();
            // An install upgraded from the .lego layout has no cert folder yet.
            Directory.Delete(install.CertFolder);
            string lego = Path.Combine(install.Files, ".lego");
            string keys = Path.Combine(lego, "accounts", "acme-v02.api.letsencrypt.org", Email, "keys");
            Directory.CreateDirectory(keys);
            File.Copy(Path.Combine(acme.Created.CertFolder, Email + ".key"), Path.Combine(keys, Email + ".key"));
            Install.WriteSettings(Path.Combine(lego, "FreeCertificateManager.ini"), "email=" + Email, "domain=legacy.example.com", "keytype=ES384");

            Renew(install);

            // The migration must copy the account key byte for byte into the cert folder.
            Assert.Equal(File.ReadAllText(Path.Combine(keys, Email + ".key")), File.ReadAllText(Path.Combine(install.CertFolder, Email + ".key")));
            // The migrated settings file is read as UTF-16 (Encoding.Unicode).
            Assert.Contains("domain=legacy.example.com", File.ReadAllText(Path.Combine(install.CertFolder, "FreeCertificateManager.ini"), Encoding.Unicode));
            Issued(install, "legacy.example.com");
            Assert.Contains("ASN1 OID: secp384r1", KeyText(install, "legacy.example.com"));
        }

        [Fact]
        public void CreateWithoutAnAcmeServerReturnsOne()
        {
            Install install = acme.NewInstall();
            Install.WriteSettings(Path.Combine(install.CertFolder, "FreeCertificateManager.ini"), "email=" + Email, "domain=none.example.com");
            // Nothing answers on port 1, so the connection fails, the run must exit with 1, and no
            // certificate file may appear.
            var run = install.Run("/create", new Dictionary<string, string> { ["ACME_DIRECTORY"] = "https://localhost:1/dir" });
            Assert.Equal(1, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(install.CertFolder, "none.example.com.crt")));
        }

        [Fact]
        public void CreateWithoutSettingsHeaderReturnsOne()
        {
            Install install = acme.NewInstall();
            // Written directly instead of through Install.WriteSettings, so the file has only the
            // two setting lines and lacks the header the test name refers to.
            File.WriteAllText(Path.Combine(install.CertFolder, "FreeCertificateManager.ini"), "email=" + Email + "\r\ndomain=none.example.com\r\n", Encoding.Unicode);
            // No display: the error's message box fails at once instead of waiting for a click.
            var run = install.Run("/create", new Dictionary<string, string> { ["DISPLAY"] = "" });
            Assert.Equal(1, run.ExitCode);

            // The error message is translated without the AppControl.ini that names the language.
            File.Delete(Path.Combine(install.Files, "AppControl.ini"));
            // Without AppControl.ini, the failing run must still end with exit code 1.
            Assert.Equal(1, install.Run("/create", new Dictionary<string, string> { ["DISPLAY"] = "" }).ExitCode);
        }

        /// <summary>A fresh install holding the account key of the create run and settings for renew.example.com.</summary>
        private Install RenewInstall(params string[] settings)
        {
            Install install = acme.NewInstall();
            // The copied key lets /renew find the account registered by the create run.
            File.Copy(Path.Combine(acme.Created.CertFolder, Email + ".key"), Path.Combine(install.CertFolder, Email + ".key"));
            var lines = new List<string> { "email=" + Email, "domain=renew.example.com" };
            lines.AddRange(settings);
            Install.WriteSettings(Path.Combine(install.CertFolder, "FreeCertificateManager.ini"), lines.ToArray());
            return install;
        }

        /// <summary>Runs /renew, which must succeed, and gives what it logged.</summary>
        private string Renew(Install install)
        {
            // acme.Environment holds the NAME=VALUE pairs the fixture parsed from the last line
            // that acme.sh start printed.
            var run = install.Run("/renew", acme.Environment);
            Assert.True(run.ExitCode == 0, run.Output);
            return run.Output;
        }

        /// <summary>
        /// Checks that the web server's cert.jks holds the domain's new certificate under "jwts" and
        /// gives that certificate's SHA-1 in hex.
        /// </summary>
        private static string Issued(Install install, string domain)
        {
            string fingerprint = Install.Tool("openssl", "x509", "-noout", "-fingerprint", "-sha1", "-in", Path.Combine(install.CertFolder, domain + ".crt")).Trim();
            // openssl prints a line such as "SHA1 Fingerprint=AB:CD:…"; cutting at the first '='
            // leaves "AB:CD:…", the same colon form that keytool prints after "SHA1: ".
            fingerprint = fingerprint.Substring(fingerprint.IndexOf('=') + 1);
            string keystore = Install.Tool("keytool", "-list", "-v", "-keystore", Path.Combine(install.Webserver, "cert.jks"), "-storepass", "secret");
            Assert.Contains("Alias name: jwts", keystore);
            Assert.Contains("SHA1: " + fingerprint, keystore);
            // Without colons, "AB:CD:…" becomes "ABCD…", the form the host calls carry.
            return fingerprint.Replace(":", "");
        }

        private static string KeyText(Install install, string domain)
        {
            // The text holds "ASN1 OID: <curve>" for EC keys and "Private-Key: (2048 bit" for RSA
            // keys, which the key-type assertions look for.
            return Install.Tool("openssl", "pkey", "-noout", "-text", "-in", Path.Combine(install.CertFolder, domain + ".key"));
        }
    }
}
