using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;

namespace SessionPrelaunch.Common
{
    internal static class Utils
    {
        private static readonly ILog log = LogManager.GetLogger("Utils");

        /// <summary>
        /// Registry.GetValue returns null when the key itself does not exist, and defaultValue when
        /// only the value is missing. The null check makes both cases yield the default.
        /// </summary>
        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            object value = Registry.GetValue(keyName, valueName, defaultValue);
            if (value == null)
            {
                value = defaultValue;
            }

            return value;
        }

        internal static void RegWrite(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        /// <summary>
        /// Opens the subkey for writing. A missing subkey is a no-op, and any failure, such as a
        /// missing value or denied access, is swallowed.
        /// </summary>
        internal static void RegDelete(RegistryKey key, string keyPath, string valueName)
        {
            try
            {
                using (RegistryKey rk = key.OpenSubKey(keyPath, true))
                {
                    if (rk != null)
                    {
                        rk.DeleteValue(valueName);
                    }
                }
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Returns the part before the first backslash, so "CORP\alice" gives "CORP". A name
        /// without a backslash gives an empty string, which GetUsersOfGroup treats as the local
        /// machine.
        /// </summary>
        internal static string GetDomainName(string fullUsername)
        {
            if (fullUsername.Contains(@"\"))
            {
                string[] splitted = fullUsername.Split('\\');

                if (splitted != null && splitted.Length > 1)
                {
                    return splitted[0];
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the second backslash-separated part, or the whole input when there is no
        /// backslash. "CORP\alice" gives "alice", and "alice" stays "alice".
        /// </summary>
        internal static string GetUserName(string fullUsername)
        {
            if (fullUsername.Contains(@"\"))
            {
                string[] splitted = fullUsername.Split('\\');

                if (splitted != null && splitted.Length > 1)
                {
                    return splitted[1];
                }
            }

            return fullUsername;
        }

        /// <summary>
        /// Returns the names of direct user members only; nested groups and other principal types
        /// are skipped. A group that cannot be found, or any directory error, is logged and gives
        /// an empty or partly filled list instead of an exception.
        /// </summary>
        internal static List<string> GetUsersOfGroup(string domain, string groupname)
        {
            log.Debug("Getting users of group " + domain + @"\" + groupname);
            List<string> users = new List<string>();

            if (string.IsNullOrEmpty(domain))
            {
                domain = Environment.MachineName;
            }
            try
            {
                // The machine store is used only when the domain equals the machine name exactly,
                // with case counting. Any other domain is looked up as a domain.
                using (PrincipalContext principalContext = new PrincipalContext(Environment.MachineName.Equals(domain) ? ContextType.Machine : ContextType.Domain, domain))
                {
                    GroupPrincipal group = new GroupPrincipal(principalContext, groupname);
                    try
                    {
                        using (PrincipalSearcher searcher = new PrincipalSearcher(group))
                        {
                            // Query by example: the unsaved principal carrying only the name acts
                            // as the filter, and FindOne returns the first group with that name.
                            group = searcher.FindOne() as GroupPrincipal;
                            if (group == null)
                            {
                                log.Debug("Cannot find group " + domain + @"\" + groupname);
                                return users;
                            }
                            // Find user objects
                            foreach (Principal user in group.GetMembers())
                            {
                                UserPrincipal userInstance = user as UserPrincipal;
                                if (userInstance != null && !string.IsNullOrEmpty(userInstance.Name))
                                {
                                    users.Add(userInstance.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while retrieving users of group " + domain + @"\" + groupname);
                        log.Error(ex);
                    }
                    finally
                    {
                        group?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while retrieving users of group " + domain + @"\" + groupname);
                log.Error(ex);
                return users;
            }

            return users;
        }

        /// <summary>
        /// Compares minutes of the day and ignores dates. With a 30 minute window, a target of
        /// 08:00 (480) and a current time of 07:45 (465) differ by 15, so the result is true. At
        /// 08:00 itself the difference is 0 and the result is false.
        /// </summary>
        internal static bool IsNearBeginPrelaunchBefore(DateTime prelaunchBefore, int beginPrelaunchBefore)
        {
            DateTime nowTime = DateTime.Now;
            int prelauchBeforeTotalMinutes = prelaunchBefore.Hour * 60 + prelaunchBefore.Minute;
            int nowTotalMinutes = nowTime.Hour * 60 + nowTime.Minute;

            // We must prelaunch if beginPrelaunchBefore is exceeded
            if (prelauchBeforeTotalMinutes - nowTotalMinutes > 0 && prelauchBeforeTotalMinutes - nowTotalMinutes <= beginPrelaunchBefore)
            {
                return true;
            }

            // argument times are in two days, example 23h59 and 00h01
            if (prelauchBeforeTotalMinutes - nowTotalMinutes < 0 && ((24 * 60) - nowTotalMinutes + prelauchBeforeTotalMinutes <= beginPrelaunchBefore))
            {
                // Wraps past midnight: a target of 00:10 (10) and a current time of 23:50 (1430)
                // give 1440 - 1430 + 10 = 20 minutes, which is within a 30 minute window.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Members without AlwaysPrelaunch are sorted by time of day, and the first time strictly
        /// after now is chosen, or the earliest time if all are past, which means tomorrow. The
        /// result is every such member with that PrelaunchTime, plus all AlwaysPrelaunch members.
        /// Example at 10:00 with times 08:00, 12:00 and 12:00: the nearest time is 12:00 and both
        /// 12:00 members are returned. At 13:00 it wraps to 08:00.
        /// </summary>
        internal static List<SessionPrelaunchMember> GetNearestPrelaunchBeforeUsers(List<SessionPrelaunchMember> members, out DateTime nearestPrelaunchBefore)
        {
            DateTime nowTime = DateTime.Now;
            int nowTotalMinutes = nowTime.Hour * 60 + nowTime.Minute;

            List<SessionPrelaunchMember> usersNoAlwaysPrelaunch = members.Where(user => !user.AlwaysPrelaunch).ToList();
            List<SessionPrelaunchMember> usersWithAlwaysPrelaunch = members.Where(user => user.AlwaysPrelaunch).ToList();

            if (usersNoAlwaysPrelaunch.Count == 0)
            {
                // With only always-prelaunch members there is no schedule to consult, so the
                // current time is reported as the nearest one.
                nearestPrelaunchBefore = nowTime;
                return usersWithAlwaysPrelaunch;
            }

            usersNoAlwaysPrelaunch.Sort(
                delegate (SessionPrelaunchMember x, SessionPrelaunchMember y)
                {
                    int xTotalMinutes = x.PrelaunchTime.Hour * 60 + x.PrelaunchTime.Minute;
                    int yTotalMinutes = y.PrelaunchTime.Hour * 60 + y.PrelaunchTime.Minute;
                    return xTotalMinutes.CompareTo(yTotalMinutes);
                }
            );

            List<SessionPrelaunchMember> usersNoAlwaysPrelaunchAfter = usersNoAlwaysPrelaunch.FindAll(x => (x.PrelaunchTime.Hour * 60 + x.PrelaunchTime.Minute) > nowTotalMinutes);
            if (usersNoAlwaysPrelaunchAfter.Count == 0)
            {
                nearestPrelaunchBefore = usersNoAlwaysPrelaunch.First().PrelaunchTime;
            }
            else
            {
                nearestPrelaunchBefore = usersNoAlwaysPrelaunchAfter.First().PrelaunchTime;
            }

            // Copied to a local because a lambda cannot capture an out parameter.
            DateTime nearest = nearestPrelaunchBefore;
            // Union drops duplicates by reference, since SessionPrelaunchMember does not override
            // Equals.
            return usersNoAlwaysPrelaunch.FindAll(x => x.PrelaunchTime.Equals(nearest)).Union(usersWithAlwaysPrelaunch).ToList();
        }

        /// <summary>
        /// Returns the wait until the next occurrence of the time of day; seconds count for now,
        /// but the target is taken at the start of its minute. At 23:30:00 (84600 s) with target
        /// 00:15 (900 s), 86400 - 84600 + 900 gives 2700 s, or 45 minutes. At 08:00:30 with target
        /// 08:00, the target is already past, so it wraps to 86370 s.
        /// </summary>
        internal static TimeSpan GetTimeLeftBeforePrelaunchDate(DateTime prelaunchBefore)
        {
            TimeSpan timeLeft = TimeSpan.Zero;
            DateTime nowTime = DateTime.Now;
            int nowTotalSeconds = nowTime.Hour * 60 * 60 + nowTime.Minute * 60 + nowTime.Second;
            int prelaunchBeforeTotalSeconds = prelaunchBefore.Hour * 60 * 60 + prelaunchBefore.Minute * 60;
            int oneDayTotalSeconds = 24 * 60 * 60;

            if (prelaunchBeforeTotalSeconds >= nowTotalSeconds)
            {
                timeLeft = timeLeft.Add(new TimeSpan(0, 0, (prelaunchBeforeTotalSeconds - nowTotalSeconds)));
            }
            else
            {
                timeLeft = timeLeft.Add(new TimeSpan(0, 0, (oneDayTotalSeconds - nowTotalSeconds + prelaunchBeforeTotalSeconds)));
            }

            return timeLeft;
        }
    }
}
