/*
 * Saves three prelaunch members and lists them, all and users only. It asks Utils for the nearest
 * prelaunch time and the members due then. It then takes one credential target through a
 * WindowsCredential round trip: add, read, delete, and a last read whose result shows whether the
 * entry is gone.
 */
using System;

namespace SessionPrelaunch.Common.Example
{
    /// <summary>
    /// SessionPrelaunch.Common's members, schedule and credentials, on an install laid out by
    /// stubs/install/install.sh (see the README).
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            new SessionPrelaunchMember("alice", MemberType.User, "08:30", false).Save();
            new SessionPrelaunchMember(@"CORP\Sales", MemberType.Group, "07:45", false).Save();
            new SessionPrelaunchMember("bob", MemberType.User, "23:00", true).Save();

            foreach (SessionPrelaunchMember member in SessionPrelaunchMember.GetAll())
            {
                // AlwaysPrelaunch adds ", always" to the line; the time prints as 24-hour HH:mm.
                Console.WriteLine(member.Type + " " + member + ": prelaunch before " + member.PrelaunchTime.ToString("HH:mm") + (member.AlwaysPrelaunch ? ", always" : ""));
            }
            Console.WriteLine("Users only: " + string.Join(", ", SessionPrelaunchMember.GetAll(SessionPrelaunchSettings.GetMembersFilter.UserOnly)));

            // The out value receives the nearest time, which is then passed to
            // GetTimeLeftBeforePrelaunchDate.
            var nearest = Utils.GetNearestPrelaunchBeforeUsers(SessionPrelaunchMember.GetAll(), out DateTime nearestPrelaunchBefore);
            Console.WriteLine("Nearest prelaunch " + nearestPrelaunchBefore.ToString("HH:mm") + ", in " + Utils.GetTimeLeftBeforePrelaunchDate(nearestPrelaunchBefore) + ": " + string.Join(", ", nearest));

            const string target = @"CORP\alice";
            Console.WriteLine("Credential stored: " + WindowsCredential.Add(target, @"CORP\alice", "Secret-1"));
            WindowsCredential.Read(target, out string domain, out string username, out string password);
            // Prints one asterisk per character, so the length of the password shows but not its
            // text.
            Console.WriteLine("Credential read: " + domain + " " + username + " " + new string('*', password.Length));
            // The discards keep only Read's bool, printed to show whether the delete took effect.
            Console.WriteLine("Credential deleted: " + WindowsCredential.Delete(target) + ", still there: " + WindowsCredential.Read(target, out _, out _, out _));
        }
    }
}
