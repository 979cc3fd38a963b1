using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CertificateManager.Tests
{
    /// <summary>
    /// The ACME stand-ins of stubs/acme/acme.sh (Pebble, its DNS and a web server on one web root
    /// that every install of the tests points at), started once for the test class, and the one
    /// /create run whose account the renew tests reuse.
    /// </summary>
    public sealed class AcmeServer : IDisposable
    {
        internal const string Email = "admin@example.com";

        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "CertificateManager.Tests-" + Guid.NewGuid().ToString("N"));
        internal readonly Dictionary<string, string> Environment;
        private readonly Lazy<(Install Install, int ExitCode, string Output)> created;
        private int installs;

        public AcmeServer()
        {
            Directory.CreateDirectory(WebRoot);
            string settings = Install.Tool("bash", Install.Root + "/stubs/acme/acme.sh", "start", State, WebRoot).Trim().Split('\n').Last();
            Environment = settings.Split(' ').Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(s => s[0], s => s[1]);
            created = new Lazy<(Install, int, string)>(() =>
            {
                Install install = NewInstall();
                Install.WriteSettings(Path.Combine(install.CertFolder, "FreeCertificateManager.ini"), "email=" + Email, "domain=one.example.com, two.example.com");
                File.WriteAllText(Path.Combine(install.Webserver, "cert.jks"), "earlier keystore");
                var run = install.Run("/create", Environment);
                return (install, run.ExitCode, run.Output);
            });
        }

        private string State => Path.Combine(Folder, "acme");

        private string WebRoot => Path.Combine(Folder, "www");

        /// <summary>The install of the /create run of two domains, with the account key Email.key.</summary>
        internal Install Created
        {
            get
            {
                Assert.True(created.Value.ExitCode == 0, created.Value.Output);
                return created.Value.Install;
            }
        }

        internal Install NewInstall()
        {
            return new Install(Path.Combine(Folder, "install" + ++installs), WebRoot);
        }

        public void Dispose()
        {
            Install.Tool("bash", Install.Root + "/stubs/acme/acme.sh", "stop", State);
            Directory.Delete(Folder, true);
        }
    }
}
