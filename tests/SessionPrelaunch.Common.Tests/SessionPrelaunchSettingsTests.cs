/*
 * Exercises SessionPrelaunchSettings and SessionPrelaunchMember against the shared test install.
 * The constructor, which xUnit runs before each test, deletes the prelaunch settings file through
 * TestInstall.Clean. It then saves two members: a local user at 08:30 without always-prelaunch,
 * and a domain group at 07:45 with it. Each test therefore starts from exactly those two, in that
 * order, and checks how they read back, filter and are removed, and how the enabled switch and the
 * stored times change.
 */
using System;
using System.Linq;
using Xunit;

namespace SessionPrelaunch.Common.Tests
{
    public class SessionPrelaunchSettingsTests
    {
        /// <summary>
        /// Local users come back qualified by the machine name in upper case, as the expected names
        /// below show.
        /// </summary>
        private static readonly string Machine = Environment.MachineName.ToUpperInvariant();

        public SessionPrelaunchSettingsTests()
        {
            TestInstall.Clean();
            new SessionPrelaunchMember("Alice", MemberType.User, "08:30", false).Save();
            new SessionPrelaunchMember(@"corp\Staff", MemberType.Group, "07:45", true).Save();
        }

        private static string[] Names(SessionPrelaunchSettings.GetMembersFilter filter)
        {
            return SessionPrelaunchMember.GetAll(filter).Select(m => m.DomainName).ToArray();
        }

        [Fact]
        public void MembersRoundTripThroughEachFilter()
        {
            var members = SessionPrelaunchMember.GetAll();
            // Names are expected normalised on read: the bare user name gains the machine prefix
            // and is lower-cased, while the group's domain is upper-cased and its name kept.
            Assert.Equal(new[] { Machine + @"\alice", @"CORP\Staff" }, members.Select(m => m.DomainName));
            Assert.Equal(new[] { "08:30", "07:45" }, members.Select(m => m.PrelaunchTime.ToString("HH:mm")));
            Assert.Equal(new[] { false, true }, members.Select(m => m.AlwaysPrelaunch));
            Assert.True(members[0].IsUser && members[1].IsGroup);

            Assert.Equal(new[] { Machine + @"\alice" }, Names(SessionPrelaunchSettings.GetMembersFilter.UserOnly));
            Assert.Equal(new[] { @"CORP\Staff" }, Names(SessionPrelaunchSettings.GetMembersFilter.GroupOnly));
            // Group explosion needs System.DirectoryServices.AccountManagement (not in Mono); the
            // explicit user stays in any case.
            Assert.Contains(Machine + @"\alice", Names(SessionPrelaunchSettings.GetMembersFilter.ExplodeGroups));
        }

        [Fact]
        public void RemoveDropsOnlyThatMember()
        {
            SessionPrelaunchMember.GetAll().First(m => m.IsUser).Remove();

            Assert.Equal(new[] { @"CORP\Staff" }, Names(SessionPrelaunchSettings.GetMembersFilter.None));
        }

        [Fact]
        public void EnableAndDisableSwitchPrelaunch()
        {
            Assert.False(SessionPrelaunchSettings.IsEnabled());
            SessionPrelaunchSettings.Enable();
            Assert.True(SessionPrelaunchSettings.IsEnabled());
            SessionPrelaunchSettings.Disable();
            Assert.False(SessionPrelaunchSettings.IsEnabled());
        }

        [Fact]
        public void PrelaunchTimeAndAlwaysPrelaunchAreStored()
        {
            foreach (SessionPrelaunchMember member in SessionPrelaunchMember.GetAll())
            {
                // Only the time of day is expected to be stored: the date part is dropped and
                // 09:15 comes back for both members.
                member.SetPrelaunchBefore(new DateTime(2024, 1, 1, 9, 15, 0));
                // Flipping each flag turns the stored false, true into true, false.
                member.SetAlwaysPrelaunch(!member.AlwaysPrelaunch);
            }

            var members = SessionPrelaunchMember.GetAll();
            Assert.Equal(new[] { "09:15", "09:15" }, members.Select(m => m.PrelaunchTime.ToString("HH:mm")));
            Assert.Equal(new[] { true, false }, members.Select(m => m.AlwaysPrelaunch));
        }
    }
}
