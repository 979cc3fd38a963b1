/*
 * Stores the prelaunch configuration in a UTF-16 INI file under the product's desktop files
 * folder. The file holds a Global section with an Enabled flag, and one section per user or group,
 * named DOMAIN\name, holding Type, PrelaunchTime and AlwaysPrelaunch. Every operation except the
 * private GetGroupsNames is static and follows the same pattern: take a machine-wide named mutex
 * for up to 30 seconds, build a fresh instance that loads the file over the defaults, read or
 * change the data, write the whole file back, and release the mutex. Errors inside the locked
 * section and lock timeouts are logged rather than thrown, so callers get default results or
 * unchanged settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using IniParser.Model;
using IniParser;
using log4net;
using System.Linq;
using System.Globalization;
using System.DirectoryServices.AccountManagement;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// Name of the one section that holds global flags rather than a member. GetMembers skips it.
    /// </summary>
    internal class SessionPrelaunchSettingsSection
    {
        internal const string Global = "Global";
    }

    /// <summary>
    /// Key names used inside each section. Flags hold "yes" or "no", Type holds "user" or "group",
    /// and times use the invariant "HH:mm" form.
    /// </summary>
    internal class SessionPrelaunchSettingsKey
    {
        internal const string Enabled = "Enabled";
        internal const string Type = "Type";
        internal const string PrelaunchTime = "PrelaunchTime";
        internal const string AlwaysPrelaunch = "AlwaysPrelaunch";
    }

    internal class SessionPrelaunchSettings
    {
        /// <summary>
        /// The "Global\" prefix makes the named mutex visible across all sessions on the machine.
        /// Every process using these settings therefore serialises its file access through it.
        /// </summary>
        private const string MutexName = "Global\\73A20C98-258F-4D72-B012-2490BD42E78B";
        private const string SettingsFileName = "sessionprelaunchsettings.ini";

        private static readonly ILog log = LogManager.GetLogger("SessionPrelaunchSettings");

        /// <summary>
        /// Set once by the static constructor. All instances read and write this same path.
        /// </summary>
        static string FilePath;

        /// <summary>
        /// Per instance: each static operation builds its own instance, so these values reflect the
        /// file at the moment the mutex was taken.
        /// </summary>
        private FileIniDataParser parser;
        private IniData values;

        /// <summary>
        /// Runs once before the class is first used. The path is fixed from that point on, even if
        /// the install path in the registry changes later. Creating the folder gives later
        /// WriteFile calls a directory to write into.
        /// </summary>
        static SessionPrelaunchSettings()
        {
            FilePath = Path.Combine(Product.UserDesktopFilesPath, SettingsFileName);
            if (!Directory.Exists(Product.UserDesktopFilesPath))
            {
                Directory.CreateDirectory(Product.UserDesktopFilesPath);
            }
        }

        /// <summary>
        /// Starts from GetDefaultData, so Global/Enabled exists even when there is no file, then
        /// merges in the file read as UTF-16, the same encoding every WriteFile here uses. The
        /// constructor itself takes no lock; every caller in this class creates an instance only
        /// while holding the mutex.
        /// </summary>
        internal SessionPrelaunchSettings()
        {
            parser = new FileIniDataParser();
            values = GetDefaultData();

            // Replace missing values if file exists
            if (File.Exists(FilePath))
            {
                IniData file = parser.ReadFile(FilePath, Encoding.Unicode);
                values.Merge(file);
            }
        }

        /// <summary>
        /// None and ExplodeGroups keep both users and groups from the file. UserOnly drops groups
        /// and GroupOnly drops users. ExplodeGroups then replaces each group with its users.
        /// </summary>
        internal enum GetMembersFilter
        {
            None,
            UserOnly,
            GroupOnly,
            ExplodeGroups
        };

        /// <summary>
        /// Retrieves all users/groups in settings file
        /// </summary>
        internal static List<SessionPrelaunchMember> GetMembers(GetMembersFilter filter = GetMembersFilter.None)
        {
            // Declared outside the lock so that a timeout or an exception still returns what was
            // collected: an empty list, or the members added before a failing section.
            List<SessionPrelaunchMember> members = new List<SessionPrelaunchMember>();

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                // If the mutex is not obtained within 30 seconds, the file is not read at all and
                // the method returns an empty list.
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();

                        foreach (SectionData section in reloadedSettings.values.Sections)
                        {
                            // Ordinal comparison, so only a section named exactly "Global" is
                            // skipped.
                            if (!section.SectionName.Equals(SessionPrelaunchSettingsSection.Global))
                            {
                                SessionPrelaunchMember member = null;
                                string memberType = reloadedSettings.values[section.SectionName][SessionPrelaunchSettingsKey.Type];
                                // Sections whose Type is missing, or is neither "user" nor
                                // "group", are ignored rather than causing a failure.
                                if (MemberType.User.Equals(memberType) || MemberType.Group.Equals(memberType))
                                {
                                    // Reads as: skip users when the filter is GroupOnly and skip
                                    // groups when it is UserOnly. Every other filter keeps both.
                                    if ((!MemberType.User.Equals(memberType) || !filter.Equals(GetMembersFilter.GroupOnly)) && (!MemberType.Group.Equals(memberType) || !filter.Equals(GetMembersFilter.UserOnly)))
                                    {
                                        string memberPrelaunchTime = reloadedSettings.values[section.SectionName][SessionPrelaunchSettingsKey.PrelaunchTime];
                                        bool memberAlwaysPrelaunch = false;
                                        if (reloadedSettings.values[section.SectionName].ContainsKey(SessionPrelaunchSettingsKey.AlwaysPrelaunch))
                                        {
                                            // Only the exact string "yes" counts as true. "Yes",
                                            // "true" or a missing key all give false.
                                            memberAlwaysPrelaunch = "yes".Equals(reloadedSettings.values[section.SectionName][SessionPrelaunchSettingsKey.AlwaysPrelaunch]);
                                        }
                                        // Throws if PrelaunchTime is missing or not in "HH:mm"
                                        // form. The catch below then ends the whole scan, so only
                                        // the members gathered before this section are returned.
                                        member = new SessionPrelaunchMember(section.SectionName, memberType, memberPrelaunchTime, memberAlwaysPrelaunch);
                                        // Deduplicates on the formatted name, so sections
                                        // "corp\alice" and "CORP\alice" collapse into the first
                                        // one read.
                                        if (member != null && !members.Exists(m => m.DomainName.Equals(member.DomainName)))
                                        {
                                            members.Add(member);
                                        }
                                    }
                                }
                            }
                        }

                        // Exploding happens after filtering and deduplication and while the mutex
                        // is still held, so directory lookups for every group lengthen the time
                        // other processes wait.
                        if (filter.Equals(GetMembersFilter.ExplodeGroups))
                        {
                            // If exploding throws, this assignment never happens and the
                            // unexploded list is returned.
                            members = ExplodeGroupMember(members);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while retrieving prelaunch session users");
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }

            return members;
        }

        /// <summary>
        /// Works on a copy and iterates the original, so the copy can change mid-loop. Each entry
        /// that is not a user is treated as a group: its directory members are added as users with
        /// the group's time and always flag, and the group entry is removed. Users already present,
        /// whether listed explicitly or added from an earlier group, keep their own settings.
        /// Example: [PC\alice user 08:00, PC\staff group 09:00 with members Alice and Bob] gives
        /// [PC\alice 08:00, PC\bob 09:00].
        /// </summary>
        private static List<SessionPrelaunchMember> ExplodeGroupMember(List<SessionPrelaunchMember> members)
        {
            List<SessionPrelaunchMember> membersList = new List<SessionPrelaunchMember>(members);
            foreach (SessionPrelaunchMember group in members)
            {
                if (!group.IsUser)
                {
                    // Splits the stored "DOMAIN\group" into domain and group name. A failed lookup
                    // yields an empty list, so the group simply vanishes from the result.
                    List<string> users = Utils.GetUsersOfGroup(Utils.GetDomainName(group.DomainName), Utils.GetUserName(group.DomainName));
                    foreach (string user in users)
                    {
                        // Bare account names from the directory get the machine name prefixed and
                        // are lowercased. The time is turned back into "HH:mm" because the
                        // constructor only accepts a string.
                        SessionPrelaunchMember memberFromGroup = new SessionPrelaunchMember(SessionPrelaunchMember.GetFormattedDomainName(user), MemberType.User, group.PrelaunchTime.ToString("t", CultureInfo.InvariantCulture), group.AlwaysPrelaunch);
                        if (memberFromGroup != null && !membersList.Exists(m => m.DomainName.Equals(memberFromGroup.DomainName)))
                        {
                            membersList.Add(memberFromGroup);
                        }
                    }

                    membersList.Remove(group);
                }
            }

            return membersList;
        }

        /// <summary>
        /// Returns false on a lock timeout or an error, as well as when Enabled is not exactly
        /// "yes". With no file, the default "no" applies.
        /// </summary>
        internal static bool IsEnabled()
        {
            bool isEnabled = false;

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        // Indexing Global cannot miss, because the defaults always create that
                        // section before the file is merged.
                        isEnabled = "yes".Equals(reloadedSettings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled]);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while checking if session prelaunch is enabled");
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// Reads this instance's already loaded values and takes no lock. Returns group section
        /// names in file order without duplicates, or the part gathered before an error.
        /// </summary>
        private List<string> GetGroupsNames()
        {
            List<string> groupNames = new List<string>();
            try
            {
                foreach (SectionData section in values.Sections)
                {
                    if (MemberType.Group.Equals(values[section.SectionName][SessionPrelaunchSettingsKey.Type]))
                    {
                        string domainName = section.SectionName;

                        if (!groupNames.Exists(g => g.Equals(domainName)))
                        {
                            groupNames.Add(domainName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("An error occured while retrieving session prelaunch enabled groups");
                log.Error(e);
            }
            return groupNames;
        }

        /// <summary>
        /// Rewrites the whole file with Enabled set to "yes". Member sections survive the write
        /// because they were just reloaded under the lock.
        /// </summary>
        internal static void Enable()
        {
            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        reloadedSettings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled] = "yes";
                        reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while enabling session prelaunch");
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// The name is formatted first so it matches the section key that Add writes from a
        /// member's DomainName. A bare "alice" and the stored machine-prefixed "alice" then name
        /// the same section. Empty names are ignored.
        /// </summary>
        internal static void SetPrelaunchBefore(string domainName, DateTime prelaunchBefore)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return;
            }

            string formattedDomainName = SessionPrelaunchMember.GetFormattedDomainName(domainName);

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        // Stored in the same invariant "HH:mm" form that SessionPrelaunchMember
                        // parses, for example 08:30.
                        reloadedSettings.values[formattedDomainName][SessionPrelaunchSettingsKey.PrelaunchTime] = prelaunchBefore.ToString("t", CultureInfo.InvariantCulture);
                        reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while setting PrelaunchBefore for username: " + domainName);
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Same formatting and locking as SetPrelaunchBefore. Stores "yes" or "no"; GetMembers
        /// treats only "yes" as true.
        /// </summary>
        internal static void SetAlwaysPrelaunch(string domainName, bool alwaysPrelaunch)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return;
            }

            string formattedDomainName = SessionPrelaunchMember.GetFormattedDomainName(domainName);

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        reloadedSettings.values[formattedDomainName][SessionPrelaunchSettingsKey.AlwaysPrelaunch] = alwaysPrelaunch ? "yes" : "no";
                        reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while setting AlwaysPrelaunch for username: " + domainName);
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Counterpart of Enable. It touches only Global/Enabled, which IsEnabled reads and
        /// GetMembers does not.
        /// </summary>
        internal static void Disable()
        {
            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        reloadedSettings.values[SessionPrelaunchSettingsSection.Global][SessionPrelaunchSettingsKey.Enabled] = "no";
                        reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while disabling session prelaunch");
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the session prelaunch settings file");
                }
            }
        }

        /// <summary>
        /// Sets all three keys of the member's section in a single write, whether or not the
        /// section already existed.
        /// </summary>
        internal static void Add(string domainName, string type, DateTime prelaunchTime, bool alwaysPrelaunch)
        {
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type))
            {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Unlike the setters, the name is used exactly as given. Callers pass
                        // SessionPrelaunchMember.DomainName, which is already formatted.
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        reloadedSettings.values[domainName][SessionPrelaunchSettingsKey.Type] = type;
                        reloadedSettings.values[domainName][SessionPrelaunchSettingsKey.PrelaunchTime] = prelaunchTime.ToString("t", CultureInfo.InvariantCulture);
                        reloadedSettings.values[domainName][SessionPrelaunchSettingsKey.AlwaysPrelaunch] = alwaysPrelaunch ? "yes" : "no";
                        reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while adding prelaunch session user: " + domainName);
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }
        }

        /// <summary>
        /// Matches the section name exactly, with no formatting, so it must be given the stored
        /// DomainName. The type argument is only checked for being non-empty.
        /// </summary>
        internal static void Remove(string domainName, string type)
        {
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type))
            {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Force refresh to set data from file else if file is currently used by another process it will overwrite it
                        SessionPrelaunchSettings reloadedSettings = new SessionPrelaunchSettings();
                        // Writes only when a section was removed, so removing a name that is
                        // absent leaves the file untouched.
                        if (reloadedSettings.values.Sections.ContainsSection(domainName))
                        {
                            reloadedSettings.values.Sections.RemoveSection(domainName);
                            reloadedSettings.parser.WriteFile(FilePath, reloadedSettings.values, Encoding.Unicode);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occured while removing session prelaunch user: " + domainName);
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the prelaunch session settings file");
                }
            }
        }

        /// <summary>
        /// Baseline that the file's contents are merged over. It guarantees a Global section whose
        /// Enabled is "no" until the file says otherwise.
        /// </summary>
        private static IniData GetDefaultData()
        {
            IniData data = new IniData();

            // Set data
            data.Sections.AddSection(SessionPrelaunchSettingsSection.Global);
            data[SessionPrelaunchSettingsSection.Global].AddKey(SessionPrelaunchSettingsKey.Enabled, "no");

            return data;
        }
    }
}
