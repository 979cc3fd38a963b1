/*
 * Tests the settings, whitelist, enabled status and members, all stored in INI files under the
 * cleaned install. The static setters and Enable write the files, and new TwoFactorSettings or
 * GetAll calls read them back. A few checks read the raw UTF-16 files to see what is actually kept
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IniParser;
using Xunit;

namespace TwoFactor.Common.Tests
{
    public class SettingsAndMembersTests
    {
        /// <summary>
        /// Names given without a domain are stored under the machine name in capitals.
        /// </summary>
        private static readonly string Host = Environment.MachineName.ToUpperInvariant();

        public SettingsAndMembersTests()
        {
            TestInstall.Clean();
        }

        [Fact]
        public void SettersStoreValuesWithinTheirBoundsAndIgnoreTheRest()
        {
            // 8 is kept, while 3 and 13 fall outside the allowed range and are ignored, so 8
            // remains.
            TwoFactorSettings.SetDigits(8);
            TwoFactorSettings.SetDigits(3);
            TwoFactorSettings.SetDigits(13);
            TwoFactorSettings.SetValidityBeforeFirstSession(120);
            // 0 is ignored and 120 stays, and the negative discrepancy leaves the default in
            // place.
            TwoFactorSettings.SetValidityBeforeFirstSession(0);
            TwoFactorSettings.SetDiscrepancy(-5);

            var settings = new TwoFactorSettings();
            Assert.Equal(8, settings.GetDigits());
            Assert.Equal(120, settings.GetValidityBeforeFirstSession());
            Assert.Equal(TwoFactorSettings.DefaultDiscrepancy, settings.GetDiscrepancy());
            // The file is UTF-16, and the value is written as "Digits = 8".
            Assert.Contains("Digits = 8", File.ReadAllText(TestInstall.Path2FA("twofactorauth.ini"), Encoding.Unicode));
        }

        [Fact]
        public void WhitelistMatchesWholeNamesIgnoringCase()
        {
            TwoFactorSettings.SaveWhitelistedUsers(new List<string> { @"CORP\Alice", "bob" });

            var settings = new TwoFactorSettings();
            Assert.True(settings.IsWhitelisted(@"corp\alice"));
            Assert.True(settings.IsWhitelisted("BOB"));
            // "alice" only matches "CORP\Alice" as a whole name, so a bare user part does not
            // count.
            Assert.False(settings.IsWhitelisted("alice"));
            Assert.False(settings.IsWhitelisted(""));
        }

        [Fact]
        public void EnabledStatusChecksTheGlobalSwitchThenTheUserSectionThenAnActivatedSecret()
        {
            new TwoFactorMember("Alice", MemberType.User).Enable();
            TwoFactorSecrets.Activate(@"CORP\carol");
            // While the global switch is off, even an enabled user is Disabled.
            Assert.Equal(EnabledStatus.Disabled, new TwoFactorSettings().GetEnabledStatus("alice"));

            TwoFactorSettings.Enable();
            var settings = new TwoFactorSettings();
            Assert.Equal(EnabledStatus.Enabled, settings.GetEnabledStatus("alice"));
            // carol has no user section, but her activated secret is enough to make her Enabled.
            Assert.Equal(EnabledStatus.Enabled, settings.GetEnabledStatus(@"CORP\carol"));

            TwoFactorSecrets.Reset(@"CORP\carol");
            // Once the secret is reset, nothing enables carol any more.
            Assert.Equal(EnabledStatus.Disabled, new TwoFactorSettings().GetEnabledStatus(@"CORP\carol"));
        }

        [Fact]
        public void GetAllMergesEnabledMembersWithTheirStoredChannel()
        {
            var alice = new TwoFactorMember("Alice", MemberType.User);
            alice.Enable();
            alice.SetChannel(ReceiveMethod.SMS, "+15550100", "alice@example.com");
            new TwoFactorMember(@"CORP\staff", MemberType.Group).Enable();
            var bob = new TwoFactorMember(@"CORP\bob", MemberType.User);
            bob.SetSecret("admin-password", "JBFHX9CSUMMI2IFV");
            bob.Activate();

            List<TwoFactorMember> all = TwoFactorMember.GetAll();

            // "Alice" comes back as "HOST\alice", and bob, who was activated but never enabled, is
            // listed last.
            Assert.Equal(new[] { Host + @"\alice", @"CORP\staff", @"CORP\bob" }, all.Select(m => m.DomainName));
            TwoFactorMember storedAlice = all[0];
            Assert.Equal(ReceiveMethod.SMS, storedAlice.ReceiveBy);
            Assert.Equal("+15550100", storedAlice.PhoneNumber);
            Assert.Equal("alice@example.com", storedAlice.Email);
            Assert.False(storedAlice.IsActivated);
            Assert.True(all[1].IsGroup);
            // Activating a member that lets the user choose gives it the App channel.
            Assert.True(all[2].IsActivated);
            Assert.Equal(ReceiveMethod.App, all[2].ReceiveBy);
            string secrets = File.ReadAllText(TestInstall.Path2FA("secrets.ini"), Encoding.Unicode);
            // The secret is not kept as plain text in secrets.ini.
            Assert.DoesNotContain("JBFHX9CSUMMI2IFV", secrets);
        }

        [Fact]
        public void ResetSecretDeactivatesAndRemoveDropsTheMember()
        {
            var bob = new TwoFactorMember(@"CORP\bob", MemberType.User);
            bob.Enable();
            bob.SetSecret("admin-password", "JBFHX9CSUMMI2IFV");
            bob.SetChannel(ReceiveMethod.Email, "", "bob@example.com");
            bob.Activate();

            // ResetSecret deactivates bob and returns him to LetTheUserChoose.
            bob.ResetSecret();
            TwoFactorMember reset = TwoFactorMember.GetAll().Single();
            Assert.False(reset.IsActivated);
            Assert.Equal(ReceiveMethod.LetTheUserChoose, reset.ReceiveBy);
            Assert.Null(new TwoFactorSecrets().GetUser(@"CORP\bob"));
            // The user's section stays in secrets.ini with an empty Secret key.
            Assert.Equal("", new FileIniDataParser().ReadFile(TestInstall.Path2FA("secrets.ini"), Encoding.Unicode)[@"User\CORP\bob"]["Secret"]);

            bob.Remove();
            // Remove drops the member and RemoveSecret drops the secret, and both calls are needed
            // before bob disappears from both files.
            bob.RemoveSecret();
            Assert.Empty(TwoFactorMember.GetAll());
            Assert.DoesNotContain("bob", File.ReadAllText(TestInstall.Path2FA("secrets.ini"), Encoding.Unicode));
        }
    }
}
