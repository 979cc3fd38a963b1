/*
 * Runs the built admin program with mono, once per test in a process of its own, and checks what
 * it appends to its log file. RunProgram notes the log size first, requires the run to end with 0
 * and returns only the text written after that point. Each test then matches a logged line or
 * reads the stored members back through TwoFactorMember.
 */
using System;
using System.IO;
using System.Linq;
using TwoFactor.Common;
using Xunit;

namespace TwoFactor.Admin.Tests
{
    /// <summary>
    /// The command-line switches, each run by the built program in a process of its own, since
    /// Main ends with Environment.Exit.
    /// </summary>
    public class SwitchTests : AdminTest
    {
        /// <summary>
        /// The program and its log are looked up beside the test assembly, so the build has to copy
        /// them there.
        /// </summary>
        private static readonly string Program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwoFactor.Admin.exe");
        private static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "TwoFactor.Admin.log");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from cleared settings.
        /// </summary>
        public SwitchTests()
        {
            ClearSettings();
        }

        /// <summary>
        /// Runs the program with the arguments and returns what it logged meanwhile.
        /// </summary>
        private static string RunProgram(params string[] args)
        {
            // The old size lets the read below skip earlier runs, and 0 covers a log the program
            // has not created yet.
            long logLength = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            // The arguments follow the program path, as in "mono TwoFactor.Admin.exe /resetuser A
            // B", and the assertion fails the test unless Run gives 0.
            Assert.Equal(0, Run("mono", new[] { Program }.Concat(args).ToArray()));
            // ReadWrite sharing lets the file open even while another handle to it is still open
            // for writing.
            using (FileStream stream = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A log of 1200 bytes before the run makes reading start at byte 1200, so only
                // this run's lines are returned.
                stream.Position = logLength;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void ResetUserResetsExactlyTheUsersNamed()
        {
            string[] names = { @"DOM\alice", @"DOM\bob", @"DOM\carol" };
            foreach (string name in names)
            {
                TwoFactorMember member = new TwoFactorMember(name, MemberType.User);
                member.Enable();
                member.SetSecret("password", "secret");
                member.Activate();
                member.SetChannel(ReceiveMethod.SMS, "+33612345678", "");
            }
            // The names are converted to the form GetAll uses for DomainName, so the dictionary
            // lookups below find them.
            string[] domainNames = names.Select(TwoFactorMember.GetFormattedDomainName).ToArray();

            // Only the first two names are passed, and the third member shows that the switch
            // touches nothing else.
            RunProgram("/resetuser", domainNames[0], domainNames[1]);

            var members = TwoFactorMember.GetAll().ToDictionary(m => m.DomainName);
            foreach (string reset in domainNames.Take(2))
            {
                Assert.Equal(("no", ReceiveMethod.LetTheUserChoose, ""), (members[reset].Activated, members[reset].ReceiveBy, members[reset].PhoneNumber));
            }
            TwoFactorMember untouched = members[domainNames[2]];
            Assert.Equal(("yes", ReceiveMethod.SMS, "+33612345678"), (untouched.Activated, untouched.ReceiveBy, untouched.PhoneNumber));
        }

        [Fact]
        public void ActivateIsRefused()
        {
            // The test creates no file at this path, so the activation is expected to log BadFile.
            string log = RunProgram("/activate", Path.Combine(InstallPath, "missing.lic"));

            Assert.Contains("Activation result: BadFile", log);
        }

        [Theory]
        [InlineData("/install")]
        [InlineData("/license", "/refresh")]
        [InlineData("/vl", "/credits-license", "KEY", "/silent")]
        [InlineData("/proxy", "http://proxy.example:3128")]
        public void SwitchRunsAndEnds(params string[] args)
        {
            string log = RunProgram(args);

            Assert.Contains("Received command: " + string.Join(" ", args), log);
        }
    }
}
