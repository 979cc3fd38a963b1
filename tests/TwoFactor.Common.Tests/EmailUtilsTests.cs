/*
 * Tests mail sending against a small SMTP server on a loopback port that records every line the
 * client sends. The server runs on a pool thread and serves one session, while the test points the
 * shared SmtpConfig at its port and calls SendMail. Once the session ends, the test checks the
 * recorded lines for the sign-in, the envelope and the message. Another test sends to a port that
 * was closed first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TwoFactor.Common.Helper;
using TwoFactor.Common.Settings;
using Xunit;

namespace TwoFactor.Common.Tests
{
    public class EmailUtilsTests
    {
        public EmailUtilsTests()
        {
            // Clearing the install first keeps settings from earlier tests out of SmtpConfig.
            TestInstall.Clean();
        }

        [Fact]
        public async Task SendMailSignsInWithTheStoredPasswordAndDeliversTheMessage()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The server has to run on another thread, because SendMail blocks until the session
            // ends.
            Task<List<string>> session = Task.Run(() => Serve(server));
            SignInTo(server);

            EmailUtils.SendMail("bob@example.com", "Test subject", "Test body", "", null);

            // The session ends when the client sends QUIT or closes the connection.
            List<string> lines = await session;
            server.Stop();
            // AUTH PLAIN sends base64 of "\0user\0password", so this line proves SendMail
            // decrypted the stored password to "s3cret".
            Assert.Contains("AUTH PLAIN " + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0mailer\0s3cret")), lines);
            Assert.Contains("MAIL FROM:<admin@example.com>", lines);
            Assert.Contains("RCPT TO:<bob@example.com>", lines);
            Assert.Contains("Subject: Test subject", lines);
            Assert.Contains("Test body", lines);
        }

        [Fact]
        public async Task SendMailWithSslNeverSignsInOverAPlainConnection()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Task<List<string>> session = Task.Run(() => Serve(server));
            // The server speaks plain text only and announces no STARTTLS, so an SSL session
            // cannot be set up with it.
            SignInTo(server).SmtpUseSsl = true;

            // SendMail is expected to throw, because the secure connection fails.
            Assert.ThrowsAny<Exception>(() => EmailUtils.SendMail("bob@example.com", "subject", "body"));

            List<string> lines = await session;
            server.Stop();
            // Whatever happened, no AUTH line may have reached the server in clear text.
            Assert.DoesNotContain(lines, line => line.StartsWith("AUTH"));
        }

        [Fact]
        public void SendMailThrowsWhenNoServerAnswers()
        {
            // Opening and then stopping a listener gives a port that was free a moment ago and now
            // refuses connections.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            SmtpConfig.Current.SmtpHost = "127.0.0.1";
            SmtpConfig.Current.SmtpPort = port;
            SmtpConfig.Current.EmailSender = "admin@example.com";

            Assert.ThrowsAny<Exception>(() => EmailUtils.SendMail("bob@example.com", "subject", "body"));
            // IsEmailValid is checked here as well, with a whole address and one that stops after
            // "@".
            Assert.True(EmailUtils.IsEmailValid("bob@example.com"));
            Assert.False(EmailUtils.IsEmailValid("bob@"));
        }

        /// <summary>SMTP settings that sign in as mailer with the stored password to the listener.</summary>
        private static SmtpConfig SignInTo(TcpListener server)
        {
            // Current is shared, so these values stay in place for the rest of the test.
            SmtpConfig config = SmtpConfig.Current;
            config.SmtpHost = "127.0.0.1";
            config.SmtpPort = ((IPEndPoint)server.LocalEndpoint).Port;
            config.EmailSender = "admin@example.com";
            config.SenderDisplayName = "Admin";
            config.SmtpUsername = "mailer";
            // The password is stored encrypted, and the AUTH check in the first test shows that
            // SendMail uses its plain value.
            config.SmtpPassword = AESEncryption.Encrypt("s3cret", "SMTP_PASSWORD_ENCRYPTION_KEY_PLACEHOLDER");
            return config;
        }

        /// <summary>
        /// A minimal SMTP server for one session; returns every line the client sent.
        /// </summary>
        private static List<string> Serve(TcpListener server)
        {
            var lines = new List<string>();
            using (TcpClient client = server.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                // The 220 greeting must come first, before the client sends EHLO.
                writer.WriteLine("220 localhost ready");
                // While data is true, each line is message text and gets no reply until the lone
                // "." that ends it.
                bool data = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every line is recorded, including the headers and the body sent after DATA.
                    lines.Add(line);
                    if (data)
                    {
                        if (line == ".")
                        {
                            data = false;
                            writer.WriteLine("250 queued");
                        }
                    }
                    else if (line.StartsWith("EHLO"))
                        writer.WriteLine("250-localhost\r\n250 AUTH PLAIN");
                    else if (line.StartsWith("AUTH"))
                        writer.WriteLine("235 accepted");
                    else if (line == "DATA")
                    {
                        data = true;
                        writer.WriteLine("354 go on");
                    }
                    else if (line == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        // Leaving after QUIT closes the connection, and the lines are returned to
                        // the awaiting test.
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
            }
            return lines;
        }
    }
}
