/*
 * Obtains or renews a Let's Encrypt certificate through the Certes ACME client, then converts it
 * into the formats a local web server and Remote Desktop use. Main sets the three static paths and
 * passes the first argument to Start, which runs Create or Renew and turns any exception into exit
 * code 1. Both flows read email, domain list and key type from an INI file. They answer one
 * HTTP-01 challenge per authorization by writing a token file under the web root, finalize the
 * order with a new key, and write .pfx, .crt and .key files named after the first domain. They
 * then call ConvertCertificateFilesAndReloadWebServer, which reads that .crt and .key, and
 * ConfigureCertificateForRDP, which imports a .p12 file and fingerprints the .crt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Threading.Tasks;
using Certes;
using Certes.Acme;
using Certes.Acme.Resource;
using Certes.Pkcs;
using IniParser;
using IniParser.Model;
using log4net;
using log4net.Config;
using Microsoft.Win32;

namespace CertificateManager
{
    /// <summary>
    /// Static-only class whose shared state is the three path fields filled by Main, so none of its
    /// methods may run before Main has set them.
    /// </summary>
    public class CertificateManager


    {
        /// <summary>
        /// Named log4net logger; its levels and outputs come from the XML configuration Main loads,
        /// so the many Debug lines below appear only if that configuration enables debug output.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("CertificateManager");
        /// <summary>
        /// Install root taken from Product.InstallPath; Renew's legacy branch and
        /// GetJavaKeytoolPath build paths under it.
        /// </summary>
        private static string installPath;
        /// <summary>
        /// Folder &lt;UserDesktopFilesPath&gt;\cert that receives the INI, the account key and the
        /// certificate, key, pfx, p12 and jks files.
        /// </summary>
        private static string certPath;
        /// <summary>
        /// Full path of FreeCertificateManager.ini inside certPath; Renew checks whether it exists
        /// to choose between the current and the legacy configuration.
        /// </summary>
        private static string certIniPath;

        /// <summary>
        /// Registers a new ACME account and issues a first certificate, reading the INI from
        /// certPath (the same file as certIniPath). Any exception propagates to Start, which logs
        /// it and returns 1. Unlike Renew, this method always runs the RDP step at the end.
        /// </summary>
        private static async Task Create()
        {
            SettingsIni certIni = new SettingsIni(Path.Combine(certPath, "FreeCertificateManager.ini"), false);
            string email = certIni.Data["settings"]["email"];

            string domain = certIni.Data["settings"]["domain"];
            string[] domains = domain.Split(',');
            for (int i = 0; i < domains.Length; i++)
            {
                domains[i] = domains[i].Trim(' ');
            }

            // Context for the Let's Encrypt production v2 directory; no account key is passed, so
            // context.AccountKey read below is the key this context uses for the new account.
            IAcmeContext context = new AcmeContext(WellKnownServers.LetsEncryptV2);

            // The second argument agrees to the terms of service as part of registration.
            IAccountContext account = await context.NewAccount(email, true);

            // Saves the account key as PEM at certPath\<email>.key. Renew reads exactly this path
            // to sign in as the same account, so the two names must stay in step.
            File.WriteAllText(Path.Combine(certPath, email + ".key"), context.AccountKey.ToPem());
            log.Debug("ACME account created using email: " + email);

            // Accept terms of service
            await account.Update(contact: null, agreeTermsOfService: true);
            log.Debug("Accout has aggreed the terms of service");

            // Submit a certificate order for the given domain
            IOrderContext order = await context.NewOrder(domains);

            // Stops with a message naming the domain list and email when no order comes back,
            // instead of failing on the next call.
            if (order == null)
            {
                throw new ApplicationException("Could not create certificate order for domain/email = " + domain + "/" + email + ".");
            }

            // The order holds one authorization per identifier, handled one after another. Each
            // must end in a non-Invalid state before the next starts, so N domains take at least N
            // polling delays of 10 seconds.
            foreach (IAuthorizationContext authz in await order.Authorizations())
            {

                // Picks this authorization's HTTP-01 challenge; the CA fetches the token file from
                // the web root over HTTP.
                IChallengeContext httpChallenge = await authz.Http();

                Challenge challengeInfo = await httpChallenge.Resource();

                log.Debug("HTTP Challenge URL: " + challengeInfo.Url);
                log.Debug("HTTP Challenge type: " + challengeInfo.Type);
                log.Debug("HTTP Challenge status: " + challengeInfo.Status);

                // Only the Invalid status aborts here. The error and each subproblem are logged
                // first because the exception message carries only the top-level detail.
                if (challengeInfo.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("HTTP Challenge Error Identifier: " + challengeInfo.Error.Identifier);
                    log.Debug("HTTP Challenge Error Status: " + challengeInfo.Error.Status);
                    log.Debug("HTTP Challenge Error Type: " + challengeInfo.Error.Type);
                    log.Debug("HTTP Challenge Error Detail: " + challengeInfo.Error.Detail);
                    if (challengeInfo.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in challengeInfo.Error.Subproblems)
                        {
                            log.Debug("HTTP Challenge Sub Error Identifier: " + error.Identifier);
                            log.Debug("HTTP Challenge Sub Error Status: " + error.Status);
                            log.Debug("HTTP Challenge Sub Error Type: " + error.Type);
                            log.Debug("HTTP Challenge Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("HTTP challenge has an invalid status. The error is : " + challengeInfo.Error.Detail);
                }

                // Key authorization string the CA expects as the body of the token file.
                string keyAuthz = httpChallenge.KeyAuthz;


                log.Debug("Web Root Path: " + Product.WebRootPath);
                // The path is built with backslashes, so the file lands at <web
                // root>\.well-known\acme-challenge\<token>, matching the URL path of the HTTP-01
                // check; the web server must serve that folder for validation to pass.
                string challengeValidationDirectory = Product.WebRootPath + "\\.well-known\\acme-challenge";
                log.Debug("Using path: " + challengeValidationDirectory);
                log.Debug("Using token name: " + httpChallenge.Token);
                // CreateDirectory does nothing when the folder already exists, so repeated runs
                // and further authorizations reuse it.
                Directory.CreateDirectory(challengeValidationDirectory);
                log.Debug("Writing Key Auth: " + keyAuthz);
                // Written before Validate so the file is in place when the CA is told to check; a
                // file with the same token name is overwritten and older token files stay.
                File.WriteAllText(Path.Combine(challengeValidationDirectory, httpChallenge.Token), keyAuthz);

                // Asks the CA to start checking; the returned status may still be pending or
                // processing, which the polling loop below resolves.
                Challenge httpResult = await httpChallenge.Validate();

                log.Debug("Domain Validation URL: " + httpResult.Url);
                log.Debug("Domain Validation type: " + httpResult.Type);
                log.Debug("Domain Validation status: " + httpResult.Status);

                // Invalid right after Validate counts as a failed ownership check and aborts the
                // whole run, so no later domain is tried.
                if (httpResult.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("Domain Validation Error Identifier: " + httpResult.Error.Identifier);
                    log.Debug("Domain Validation Error Status: " + httpResult.Error.Status);
                    log.Debug("Domain Validation Error Type: " + httpResult.Error.Type);
                    log.Debug("Domain Validation Error Detail: " + httpResult.Error.Detail);
                    if (httpResult.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in httpResult.Error.Subproblems)
                        {
                            log.Debug("Domain Validation Sub Error Identifier: " + error.Identifier);
                            log.Debug("Domain Validation Sub Error Status: " + error.Status);
                            log.Debug("Domain Validation Sub Error Type: " + error.Type);
                            log.Debug("Domain Validation Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("Could not validate domain ownership for domain/email = " + domain + "/" + email + ": " + httpResult.Error.Detail);
                }

                Challenge httpChallengeRes;
                // Polls the challenge until it leaves Pending and Processing. Each pass fetches
                // first and waits 10 seconds before testing, so even a challenge already Valid
                // costs one 10-second wait, and the number of passes has no upper bound.
                while (true)
                {
                    httpChallengeRes = await httpChallenge.Resource();
                    await Task.Delay(10 * 1000); // 10 seconds
                    if ((httpChallengeRes.Status != ChallengeStatus.Pending) && (httpChallengeRes.Status != ChallengeStatus.Processing))
                    {
                        break;
                    }
                }

                log.Debug("Challenge URL: " + httpChallengeRes.Url);
                log.Debug("Challenge type: " + httpChallengeRes.Type);
                log.Debug("Challenge status: " + httpChallengeRes.Status);

                // After polling, only Invalid throws; any other final status moves on to the next
                // authorization.
                if (httpChallengeRes.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("Challenge Error Identifier: " + httpChallengeRes.Error.Identifier);
                    log.Debug("Challenge Error Status: " + httpChallengeRes.Error.Status);
                    log.Debug("Challenge Error Type: " + httpChallengeRes.Error.Type);
                    log.Debug("Challenge Error Detail: " + httpChallengeRes.Error.Detail);
                    if (httpChallengeRes.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in httpChallengeRes.Error.Subproblems)
                        {
                            log.Debug("Challenge Sub Error Identifier: " + error.Identifier);
                            log.Debug("Challenge Sub Error Status: " + error.Status);
                            log.Debug("Challenge Sub Error Type: " + error.Type);
                            log.Debug("Challenge Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("Could not validate HTTP challenge for domain/email = " + domain + "/" + email + ": " + httpChallengeRes.Error.Detail);
                }
            }

            // Key algorithm for the certificate key, ES256 by default. The INI value must match
            // exactly "ES384", "ES512" or "RS256"; anything else, including lower-case "es384",
            // falls back to ES256.
            KeyAlgorithm keytype = KeyAlgorithm.ES256;

            if (certIni.Data["settings"].ContainsKey("keytype"))
            {
                switch (certIni.Data["settings"]["keytype"])
                {
                    case "ES384":
                        keytype = KeyAlgorithm.ES384;
                        break;
                    case "ES512":
                        keytype = KeyAlgorithm.ES512;
                        break;
                    case "RS256":
                        keytype = KeyAlgorithm.RS256;
                        break;
                    default:
                        keytype = KeyAlgorithm.ES256;
                        break;
                }
            }

            // A fresh certificate key is made each run, separate from the account key saved
            // earlier.
            IKey privateKey = KeyFactory.NewKey(keytype);
            var csr = new CertificationRequestBuilder(privateKey);
            csr.AddName("CN=" + domains[0]);
            for (int i = 1; i < domains.Length; i++)
            {
                csr.SubjectAlternativeNames.Add(domains[i]);
            }

            // Finalize the order
            await order.Finalize(csr.Generate());
            log.Debug("Order has been finalized.");

            // Download the certificate chain
            CertificateChain cert = await order.Download();
            log.Debug("Order has been downloaded.");

            // Bundles the downloaded chain with the new private key for the PKCS#12 output built
            // below.
            PfxBuilder pfxBuilder = cert.ToPfx(privateKey);

            //PEM files
            string certPem = cert.ToPem();
            string privateKeyPem = privateKey.ToPem();

            //PFX/P12 file
            //FreeCertificateManager is not yet ready to add passwords to PFX files
            byte[] pfxBytes = pfxBuilder.Build(friendlyName: domains[0].Replace(".", "") + "_cert", password: "secret");

            // Writes <domain>.pfx, .crt and .key into certPath, overwriting earlier files. The pfx
            // friendly name drops the dots, so "example.com" becomes "examplecom_cert". The .crt
            // and .key must exist before the next call because its openssl step reads them.
            File.WriteAllBytes(Path.Combine(certPath, domains[0] + ".pfx"), pfxBytes);
            File.WriteAllText(Path.Combine(certPath, domains[0] + ".crt"), certPem);
            File.WriteAllText(Path.Combine(certPath, domains[0] + ".key"), privateKeyPem);

            // Builds .p12 and .jks files, swaps the web server's keystore, then configures RDP.
            // Create does this unconditionally, while Renew first checks the
            // ConfigureCertificateForRDP setting.
            ConvertCertificateFilesAndReloadWebServer(domains[0]);
            ConfigureCertificateForRDP(domains[0]);
        }

        /// <summary>
        /// Renews with the existing ACME account instead of registering a new one. Settings come
        /// from certIniPath when both certPath and that INI exist; otherwise they are migrated from
        /// the legacy .lego layout under installPath. After that, the order, challenge, key and
        /// file steps match Create.
        /// </summary>
        private async static Task Renew()
        {
            string email;
            string[] domains;
            string domain;
            // This local string has the same name as the method ConfigureCertificateForRDP and
            // hides it inside Renew, which is why the call at the end is qualified with the class
            // name.
            string ConfigureCertificateForRDP;
            string accountKeyPem;
            SettingsIni certIni;
            // The current branch runs only if both the folder and the INI exist; if either is
            // missing, the legacy branch runs and recreates them.
            if (Directory.Exists(certPath) && File.Exists(certIniPath))
            {
                certIni = new SettingsIni(certIniPath, false);
                email = certIni.Data["settings"]["email"];
                domain = certIni.Data["settings"]["domain"];
                domains = domain.Split(',');
                for (int i = 0; i < domains.Length; i++)
                {
                    domains[i] = domains[i].Trim(' ');
                }
                // RDP switch read from the INI and tested at the end of Renew.
                ConfigureCertificateForRDP = certIni.Data["settings"]["ConfigureCertificateForRDP"];
                // Reads the account key that Create wrote to certPath\<email>.key.
                accountKeyPem = File.ReadAllText(Path.Combine(certPath, email + ".key"));
            }
            else
            {
                //Note the code compatibility difference between renew and create.
                certIni = new SettingsIni(Path.Combine(installPath, "UserDesktop\\files\\.lego\\FreeCertificateManager.ini"), false);
                email = certIni.Data["settings"]["email"];
                domain = certIni.Data["settings"]["domain"];
                domains = domain.Split(',');
                for (int i = 0; i < domains.Length; i++)
                {
                    domains[i] = domains[i].Trim(' ');
                }
                ConfigureCertificateForRDP = certIni.Data["settings"]["ConfigureCertificateForRDP"];

                // Creates certPath and writes the legacy settings to certIniPath, so the next run
                // takes the first branch.
                Directory.CreateDirectory(certPath);
                certIni.Write(certIniPath);
                // Reads the account key from the legacy accounts folder for the Let's Encrypt v2
                // host and this email, then copies it to certPath\<email>.key where the first
                // branch expects it. File.Copy without overwrite throws if that key file already
                // exists.
                accountKeyPem = File.ReadAllText(Path.Combine(installPath, "UserDesktop\\files\\.lego\\accounts\\acme-v02.api.letsencrypt.org\\" + email + "\\keys\\" + email + ".key"));
                File.Copy(Path.Combine(installPath, "UserDesktop\\files\\.lego\\accounts\\acme-v02.api.letsencrypt.org\\" + email + "\\keys\\" + email + ".key"), Path.Combine(certPath, email + ".key"));
            }

            // Rebuilds the stored account key from PEM so that the context signs its requests as
            // the existing account.
            IKey acmeKey = KeyFactory.FromPem(accountKeyPem);
            IAcmeContext context = new AcmeContext(WellKnownServers.LetsEncryptV2, acmeKey);

            // Looks up the account bound to that key; no new registration takes place.
            IAccountContext account = await context.Account();

            log.Debug("ACME account retrieved");

            // Submit a certificate order for the given domain
            IOrderContext order = await context.NewOrder(domains);

            if (order == null)
            {
                throw new ApplicationException("Could not create certificate order for domain/email = " + domain + "/" + email + ".");
            }

            // Same per-authorization HTTP-01 sequence as in Create: check the status, write the
            // token file, validate, poll, and abort on Invalid.
            foreach (IAuthorizationContext authz in await order.Authorizations())
            {
                IChallengeContext httpChallenge = await authz.Http();

                Challenge challengeInfo = await httpChallenge.Resource();

                log.Debug("HTTP Challenge URL: " + challengeInfo.Url);
                log.Debug("HTTP Challenge type: " + challengeInfo.Type);
                log.Debug("HTTP Challenge status: " + challengeInfo.Status);

                if (challengeInfo.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("HTTP Challenge Error Identifier: " + challengeInfo.Error.Identifier);
                    log.Debug("HTTP Challenge Error Status: " + challengeInfo.Error.Status);
                    log.Debug("HTTP Challenge Error Type: " + challengeInfo.Error.Type);
                    log.Debug("HTTP Challenge Error Detail: " + challengeInfo.Error.Detail);
                    if (challengeInfo.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in challengeInfo.Error.Subproblems)
                        {
                            log.Debug("HTTP Challenge Sub Error Identifier: " + error.Identifier);
                            log.Debug("HTTP Challenge Sub Error Status: " + error.Status);
                            log.Debug("HTTP Challenge Sub Error Type: " + error.Type);
                            log.Debug("HTTP Challenge Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("HTTP challenge has an invalid status. The error is : " + challengeInfo.Error.Detail);
                }

                string keyAuthz = httpChallenge.KeyAuthz;

                log.Debug("Web Root Path: " + Product.WebRootPath);
                string challengeValidationDirectory = Product.WebRootPath + "\\.well-known\\acme-challenge";
                log.Debug("Using path: " + challengeValidationDirectory);
                log.Debug("Using token name: " + httpChallenge.Token);
                Directory.CreateDirectory(challengeValidationDirectory);
                log.Debug("Writing Key Auth: " + keyAuthz);
                File.WriteAllText(Path.Combine(challengeValidationDirectory, httpChallenge.Token), keyAuthz);

                Challenge httpResult = await httpChallenge.Validate();

                log.Debug("Domain Validation URL: " + httpResult.Url);
                log.Debug("Domain Validation type: " + httpResult.Type);
                log.Debug("Domain Validation status: " + httpResult.Status);

                if (httpResult.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("Domain Validation Error Identifier: " + httpResult.Error.Identifier);
                    log.Debug("Domain Validation Error Status: " + httpResult.Error.Status);
                    log.Debug("Domain Validation Error Type: " + httpResult.Error.Type);
                    log.Debug("Domain Validation Error Detail: " + httpResult.Error.Detail);
                    if (httpResult.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in httpResult.Error.Subproblems)
                        {
                            log.Debug("Domain Validation Sub Error Identifier: " + error.Identifier);
                            log.Debug("Domain Validation Sub Error Status: " + error.Status);
                            log.Debug("Domain Validation Sub Error Type: " + error.Type);
                            log.Debug("Domain Validation Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("Could not validate domain ownership for domain/email = " + domain + "/" + email + ": " + httpResult.Error.Detail);
                }

                // Check status
                Challenge httpChallengeRes;
                // Same fetch-then-wait polling as in Create: at least one 10-second wait per
                // authorization and no cap on the number of passes.
                while (true)
                {
                    httpChallengeRes = await httpChallenge.Resource();
                    await Task.Delay(10 * 1000); // 10 seconds
                    if ((httpChallengeRes.Status != ChallengeStatus.Pending) && (httpChallengeRes.Status != ChallengeStatus.Processing))
                    {
                        break;
                    }
                }

                log.Debug("Challenge URL: " + httpChallengeRes.Url);
                log.Debug("Challenge type: " + httpChallengeRes.Type);
                log.Debug("Challenge status: " + httpChallengeRes.Status);

                if (httpChallengeRes.Status == ChallengeStatus.Invalid)
                {
                    log.Debug("Challenge Error Identifier: " + httpChallengeRes.Error.Identifier);
                    log.Debug("Challenge Error Status: " + httpChallengeRes.Error.Status);
                    log.Debug("Challenge Error Type: " + httpChallengeRes.Error.Type);
                    log.Debug("Challenge Error Detail: " + httpChallengeRes.Error.Detail);
                    if (httpChallengeRes.Error.Subproblems != null)
                    {
                        foreach (AcmeError error in httpChallengeRes.Error.Subproblems)
                        {
                            log.Debug("Challenge Sub Error Identifier: " + error.Identifier);
                            log.Debug("Challenge Sub Error Status: " + error.Status);
                            log.Debug("Challenge Sub Error Type: " + error.Type);
                            log.Debug("Challenge Sub Error Detail: " + error.Detail);
                        }
                    }
                    throw new ApplicationException("Could not validate HTTP challenge for domain/email = " + domain + "/" + email + ": " + httpChallengeRes.Error.Detail);
                }
            }

            // Same key-type rule as in Create: exactly "ES384", "ES512" or "RS256", otherwise
            // ES256.
            KeyAlgorithm keytype = KeyAlgorithm.ES256;

            if (certIni.Data["settings"].ContainsKey("keytype"))
            {
                switch (certIni.Data["settings"]["keytype"])
                {
                    case "ES384":
                        keytype = KeyAlgorithm.ES384;
                        break;
                    case "ES512":
                        keytype = KeyAlgorithm.ES512;
                        break;
                    case "RS256":
                        keytype = KeyAlgorithm.RS256;
                        break;
                    default:
                        keytype = KeyAlgorithm.ES256;
                        break;
                }
            }

            // A new certificate key is made for each renewal; the previous certificate's key is
            // not reused.
            IKey privateKey = KeyFactory.NewKey(keytype);
            var csr = new CertificationRequestBuilder(privateKey);
            csr.AddName("CN=" + domains[0]);
            for (int i = 1; i < domains.Length; i++)
            {
                csr.SubjectAlternativeNames.Add(domains[i]);
            }

            // Finalize the order
            await order.Finalize(csr.Generate());
            log.Debug("Order has been finalized.");

            // Download the certificate chain
            CertificateChain cert = await order.Download();
            log.Debug("Order has been downloaded.");

            PfxBuilder pfxBuilder = cert.ToPfx(privateKey);

            //PEM files
            string certPem = cert.ToPem();
            string privateKeyPem = privateKey.ToPem();

            //PFX/P12 file
            byte[] pfxBytes = pfxBuilder.Build(friendlyName: domains[0].Replace(".", "") + "_cert", password: "secret");

            // Overwrites the previous <domain>.pfx, .crt and .key in certPath before the
            // conversion step reads them.
            File.WriteAllBytes(Path.Combine(certPath, domains[0] + ".pfx"), pfxBytes);
            File.WriteAllText(Path.Combine(certPath, domains[0] + ".crt"), certPem);
            File.WriteAllText(Path.Combine(certPath, domains[0] + ".key"), privateKeyPem);

            ConvertCertificateFilesAndReloadWebServer(domains[0]);

            // RDP is configured when the setting is null or empty or exactly "yes"; any other
            // value, including "Yes", skips it.
            if ((string.IsNullOrEmpty(ConfigureCertificateForRDP)) || ((ConfigureCertificateForRDP == "yes")))
            {
                CertificateManager.ConfigureCertificateForRDP(domains[0]);
            }
        }

        /// <summary>
        /// Binds the certificate to Remote Desktop in three external steps. Certutil imports a
        /// PKCS#12 file into the Windows certificate store, openssl reads the SHA-1 fingerprint of
        /// the .crt, and wmic writes that hash to the Terminal Services general setting. Returns
        /// false only when the openssl output lacks the expected prefix, and true once wmic has
        /// exited.
        /// </summary>
        private static bool ConfigureCertificateForRDP(string domain)
        {
            //Import PFX file to user store
            Process process;
            // The .p12 path "cert\<domain>.p12" is relative, so it resolves against the current
            // directory, which Main sets to the executable's folder. The -p password matches the
            // pass:secret used when the .p12 is produced.
            process = Process.Start(new ProcessStartInfo()
            {
                FileName = "certutil.exe",
                //Hardcode secret instead of Environment.UserName to update the existing cert until we have parameters to feed the certificate password to install scripts
                Arguments = "-p secret -importpfx \"cert\\" + domain + ".p12\"",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            // Waits until the import has finished before the hash is set for RDP.
            process.WaitForExit();

            //Execute openssl to calculate the thumbprint of the certificate & pass it as a variable to set the cert
            process = Process.Start(new ProcessStartInfo()
            {
                FileName = Path.Combine(Product.UserDesktopFilesPath, "openssl.exe"),
                WorkingDirectory = certPath,
                Arguments = "x509 -in \"" + Path.Combine(certPath, domain) + ".crt\" -fingerprint -noout",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Stdout is read to the end before WaitForExit, so the child cannot block on a full
            // output pipe while this process waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // Any output that does not start with "SHA1 Fingerprint=", such as empty output, an
            // error or another digest label, ends the method with false after logging openssl's
            // stderr.
            if (!(output.StartsWith("SHA1 Fingerprint=")))
            {
                log.Error("Error while trying to get certificate fingerprint, please contact support: " + process.StandardError.ReadToEnd());
                return false;
            }

            // "SHA1 Fingerprint=AB:CD:EF" and its line break become "AB:CD:EF", and the next line
            // makes it "ABCDEF", the colon-free hex form the WMI hash property is given.
            string fingerprint = output.Substring("SHA1 Fingerprint=".Length).Trim();
            fingerprint = fingerprint.Replace(":", "");

            //Use WMI to set the certificate on RDP
            process = Process.Start(new ProcessStartInfo()
            {
                FileName = "wmic.exe",
                WorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wbem"),
                Arguments = "/namespace:\\\\root\\cimv2\\TerminalServices PATH Win32_TSGeneralSetting Set SSLCertificateSHA1Hash=\"" + fingerprint + "\"",
                Verb = "open",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            // Waits for wmic to exit, then reports success.
            process.WaitForExit();
            return true;
        }


        /// <summary>
        /// Turns the PEM certificate and key into a PKCS#12 file with openssl and then into a Java
        /// keystore with keytool, both with alias jwts and password secret. It then replaces
        /// cert.jks in Product.ClientsWebserverPath after moving the old one aside, and sends a
        /// local HTTP request. Each external tool is awaited, so every step finds the previous
        /// step's file.
        /// </summary>
        private static void ConvertCertificateFilesAndReloadWebServer(string domain)
        {
            // Base path without extension, for example <certPath>\example.com, to which each step
            // appends .crt, .key, .p12 or .jks.
            string certFile = Path.Combine(certPath, domain);

            //Delete the generated files since we are unable to overwrite them without an error
            File.Delete(certFile + ".p12");
            File.Delete(certFile + ".jks");

            // Logs the same openssl command line that is started below.
            log.Debug("Executing: \"" + Path.Combine(Product.UserDesktopFilesPath, "openssl.exe") + "\" pkcs12 -export -name jwts -in \"" + certFile + ".crt\" -inkey \"" + certFile + ".key\" -out \"" + certFile + ".p12\" -password pass:secret");
            //Execute openssl to make a compatible p12
            ProcessStartInfo ps = new ProcessStartInfo();
            ps.FileName = Path.Combine(Product.UserDesktopFilesPath, "openssl.exe");
            ps.WorkingDirectory = certPath;
            ps.Arguments = "pkcs12 -export -name jwts -in \"" + certFile + ".crt\" -inkey \"" + certFile + ".key\" -out \"" + certFile + ".p12\" -password pass:secret";
            ps.Verb = "open";
            ps.UseShellExecute = false;
            ps.WindowStyle = ProcessWindowStyle.Hidden;
            ps.CreateNoWindow = true;
            // Waits so the .p12 exists before keytool reads it.
            Process process = Process.Start(ps);
            process.WaitForExit();

            log.Debug("Executing: cmd.exe /c \"" + GetJavaKeytoolPath() + "\" -importkeystore -deststorepass secret -destkeystore \"" + certFile + ".jks\" -srckeystore \"" + certFile + ".p12\" -srcstoretype PKCS12 -srcstorepass secret -alias jwts");
            //Execute Java's keytool.exe to make a compatible jks
            ps = new ProcessStartInfo();
            // The tool folder comes from GetJavaKeytoolPath; when it returns "", Path.Combine
            // leaves the file name as plain keytool.exe.
            ps.FileName = Path.Combine(GetJavaKeytoolPath(), "keytool.exe");
            ps.WorkingDirectory = GetJavaKeytoolPath();
            ps.Arguments = "-importkeystore -deststorepass secret -destkeystore \"" + certFile + ".jks\" -srckeystore \"" + certFile + ".p12\" -srcstoretype PKCS12 -srcstorepass secret -alias jwts";
            ps.UseShellExecute = false;
            ps.WindowStyle = ProcessWindowStyle.Hidden;
            // Blocks until the .jks is written, since the copy below depends on it.
            Process.Start(ps).WaitForExit();

            //Backup the existing certificate just in case so we can restore it just in case the new cert is broken or fails to save, hopefully we don't need to go this far though.
            string oldCert = Path.Combine(Product.ClientsWebserverPath, "cert.jks");
            // The old keystore is moved aside first so the later File.Copy, which does not
            // overwrite, can succeed. The backup is named cert_<timestamp>.jks.bak, using the
            // round-trip "o" format with colons replaced by hyphens because Windows file names
            // cannot contain colons; backups accumulate.
            if (File.Exists(oldCert))
            {
                File.Move(oldCert, Path.Combine(Product.ClientsWebserverPath, "cert_" + DateTime.Now.ToString("o").Replace(":", "-") + ".jks.bak"));
            }
            //Store the certificate in Product.ClientsWebserverPath
            File.Copy(certFile + ".jks", Path.Combine(Product.ClientsWebserverPath, "cert.jks"));


            //Restarting the web server by making a request
            try
            {
                // The WebClient is disposed after the request, and the cache policy makes the
                // request go to the server rather than being answered from a local cache.
                using (var w = new WebClient())
                {
                    w.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    w.DownloadString("http://127.0.0.1/w0j3?cert.jks");
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the folder that holds keytool.exe by trying, in order: a Java folder under
        /// installPath, the Path value of the javaws.exe App Paths entry, and JavaHome\bin for the
        /// CurrentVersion under the JavaSoft JRE key and then under the Java Runtime Environment
        /// key. Returns the first folder where keytool.exe exists, otherwise "".
        /// </summary>
        private static string GetJavaKeytoolPath()
        {
            string path = "";
            // Both java.exe and keytool.exe must be present for the install folder to be chosen;
            // if keytool.exe alone is missing, the search moves on to the registry.
            if ((installPath != "") && File.Exists(Path.Combine(installPath, "Java\\bin\\java.exe")))
            {
                path = Path.Combine(installPath, "Java\\bin");
                if (File.Exists(Path.Combine(path, "keytool.exe")))
                {
                    return path;
                }
            }

            // Registry.GetValue returns null when the key is absent and the default "" when only
            // the value is absent. Convert.ToString turns null into "", and the check then looks
            // for keytool.exe relative to the current directory.
            path = Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\javaws.exe", "Path", ""));
            if (File.Exists(Path.Combine(path, "keytool.exe")))
            {
                return path;
            }

            object CurrentVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JavaSoft\JRE", "CurrentVersion", "");
            string CurrentVersionString;
            // A missing key gives null, which is treated as "", so the next lookup targets the JRE
            // key path with nothing appended.
            if (CurrentVersion == null)
            {
                CurrentVersionString = "";
            }
            else
            {
                CurrentVersionString = CurrentVersion.ToString();
            }

            // Reads JavaHome from the subkey named by CurrentVersion, for example JRE\<version>.
            object JavaHome = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JavaSoft\JRE\" + CurrentVersionString, "JavaHome", "");
            string JavaHomeString;
            if (JavaHome == null)
            {
                JavaHomeString = "";
            }
            else
            {
                JavaHomeString = JavaHome.ToString();
            }

            if (File.Exists(Path.Combine(JavaHomeString, @"bin\keytool.exe")))
            {
                return Path.Combine(JavaHomeString, "bin");
            }

            // The same two-step lookup is repeated under the Java Runtime Environment key.
            CurrentVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JavaSoft\Java Runtime Environment", "CurrentVersion", "");
            if (CurrentVersion == null)
            {
                CurrentVersionString = "";
            }
            else
            {
                CurrentVersionString = CurrentVersion.ToString();
            }

            JavaHome = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JavaSoft\Java Runtime Environment\" + CurrentVersionString, "JavaHome", "");
            if (JavaHome == null)
            {
                JavaHomeString = "";
            }
            else
            {
                JavaHomeString = JavaHome.ToString();
            }

            if (File.Exists(Path.Combine(JavaHomeString, @"bin\keytool.exe")))
            {
                return Path.Combine(JavaHomeString, "bin");
            }

            // No location holds keytool.exe; callers then fall back to plain keytool.exe.
            return "";

        }

        //"/create" Create a new certificate based on the configuration file, only fails if the configuration file is invalid or if there is already an existing certificate for the domain.
        //"/renew" Renew the existing certificate based on the configuration file, if the configuration file is missing, generate it from the existing the legacy configuration and files.
        private static async Task<int> Start(string option)
        {
            // Options are matched exactly and case-sensitively. Each branch catches every
            // exception, logs it and returns 1, so the returned task never faults. Success or an
            // unrecognised option returns 0.
            if (option == "/create")
            {
                try
                {
                    await Create();
                }
                catch (Exception ex)
                {
                    log.Error("Could not create certificate");
                    log.Error(ex);
                    return 1;
                }
            }

            if (option == "/renew")
            {
                try
                {
                    await Renew();
                }
                catch (Exception ex)
                {
                    log.Error("Could not renew certificate");
                    log.Error(ex);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Entry point; returns Start's exit code, or 0 when no argument is given.
        /// </summary>
        public static int Main(string[] args)
        {
            // Makes the executable's folder the current directory, so relative paths such as
            // certutil's cert\ path resolve there wherever the program was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // Loads log4net settings from the application configuration file and reloads them
            // whenever it changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            log.Info("=== Start Certificate Manager ===");
            log.Debug("Try adding TLS 1.2 support");
            try
            {
                // Adds TLS 1.2 to the enabled protocols with OR, keeping those already set;
                // platforms that reject the value throw NotSupportedException, which is logged and
                // ignored.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException)
            {
                log.Debug("TLS 1.2 is not supported");
            }

            // These fields must be set before Start runs, because Create, Renew and the helpers
            // read them.
            installPath = Product.InstallPath;
            certPath = Path.Combine(Product.UserDesktopFilesPath, "cert");
            certIniPath = Path.Combine(certPath, "FreeCertificateManager.ini");

            if (args.Length >= 1)
            {
                // Blocks on the async Start and uses only the first argument; because Start
                // catches its own exceptions, Result returns its exit code.
                return Start(args[0]).Result;
            }
            return 0;
        }
    }
}
