/*
 * Checks group lookups and the enabled status that follows from groups, using this machine's root
 * account. The theory formats "{0}" with the machine name, so each row becomes a user and a group
 * on this host, and the last test combines an enabled group with the global switch.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace TwoFactor.Common.Tests
{
    /// <summary>
    /// Groups through the native stand-ins of stubs/win32, on this machine's own root account and
    /// its groups.
    /// </summary>
    public class GroupsTests
    {
        /// <summary>
        /// The root account named in the machine's own domain, for example "HOST\root".
        /// </summary>
        private static readonly string Root = Environment.MachineName + @"\root";

        /// <summary>
        /// A BUILTIN\root group also counts as a match for root, while another domain prefix or an
        /// unknown user does not.
        /// </summary>
        [Theory]
        [InlineData(@"{0}\root", @"{0}\root", true)]
        [InlineData(@"{0}\root", @"BUILTIN\root", true)]
        [InlineData(@"{0}\root", @"{0}\nogroup", false)]
        [InlineData(@"{0}\no-such-user", @"{0}\root", false)]
        [InlineData(@"OTHERDOM\root", @"{0}\root", false)]
        public void HasOneGroupFindsTheLocalGroupsOfAUser(string user, string group, bool expected)
        {
            // The list always holds the users group and the group of the row, so one match in it
            // is enough.
            List<string> searchedGroups = new List<string> { Environment.MachineName + @"\users", string.Format(group, Environment.MachineName) };

            Assert.Equal(expected, Groups.HasOneGroup(string.Format(user, Environment.MachineName), searchedGroups));
        }

        [Fact]
        public void TryGetComputerDomainIsFalseOutsideADomain()
        {
            // Outside a domain, the result is false and the out value stays null.
            Assert.False(Groups.TryGetComputerDomain(out string domain));
            Assert.Null(domain);
        }

        [Fact]
        public void GetEnabledStatusFollowsAnEnabledGroupAndTheGlobalSwitch()
        {
            TestInstall.Clean();
            TwoFactorSettings.Enable();
            // This enables the group named root, so Root is enabled through it.
            TwoFactorSettings.Enable("root", "group");
            Assert.Equal(EnabledStatus.Enabled, new TwoFactorSettings().GetEnabledStatus(Root));

            TwoFactorSettings.Disable();
            // Turning off the global switch disables Root, even though its group is still enabled.
            Assert.Equal(EnabledStatus.Disabled, new TwoFactorSettings().GetEnabledStatus(Root));
        }
    }
}
