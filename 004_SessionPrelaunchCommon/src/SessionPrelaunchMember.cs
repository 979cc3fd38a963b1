/*
 * Models one prelaunch settings entry: a user or group name in DOMAIN\name form, the time of day
 * it should be prelaunched before, and whether it is always prelaunched. The constructor validates
 * and normalises its input. The static and instance methods pass reads and writes straight through
 * to SessionPrelaunchSettings, which persists them to the shared settings file. Setters update the
 * in-memory property first and then the file. Errors in the file write are logged inside
 * SessionPrelaunchSettings and are not reported back here.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SessionPrelaunch.Common
{
    /// <summary>
    /// Type strings as stored in the settings file. Every comparison against them is exact and
    /// case-sensitive.
    /// </summary>
    internal class MemberType
    {
        internal const string User = "user";
        internal const string Group = "group";
    }

    internal class SessionPrelaunchMember
    {
        private static readonly ILog log = LogManager.GetLogger("SessionPrelaunchMember");

        internal string DomainName
        {
            get;
            private set;
        }

        internal string Type
        {
            get;
            private set;
        }

        internal DateTime PrelaunchTime
        {
            get;
            private set;
        }

        internal bool AlwaysPrelaunch
        {
            get;
            private set;
        }

        internal bool IsUser
        {
            get
            {
                return MemberType.User.Equals(Type);
            }
        }

        internal bool IsGroup
        {
            get
            {
                return MemberType.Group.Equals(Type);
            }
        }

        /// <summary>
        /// Throws ArgumentException on any null or empty argument. prelaunchTime must match the
        /// invariant short time pattern "HH:mm", such as "08:30", or ParseExact throws
        /// FormatException. The parsed value carries the current date, because only a time is
        /// given.
        /// </summary>
        internal SessionPrelaunchMember(string domainName, string type, string prelaunchTime, bool alwaysPrelaunch)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentException("name is null or empty");
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentException("type is null or empty");
            }

            if (string.IsNullOrEmpty(prelaunchTime))
            {
                throw new ArgumentException("prelaunch time is null or empty");
            }

            DomainName = GetFormattedDomainName(domainName);
            Type = type;
            PrelaunchTime = DateTime.ParseExact(prelaunchTime, "t", CultureInfo.InvariantCulture);
            AlwaysPrelaunch = alwaysPrelaunch;
        }

        public override string ToString()
        {
            return DomainName;
        }

        /// <summary>
        /// Get all permission users and groups
        /// </summary>
        internal static List<SessionPrelaunchMember> GetAll(SessionPrelaunchSettings.GetMembersFilter filter = SessionPrelaunchSettings.GetMembersFilter.None)
        {
            return SessionPrelaunchSettings.GetMembers(filter);
        }

        /// <summary>
        /// Writes the already formatted name as the section key, so GetMembers reading it back
        /// yields the same DomainName.
        /// </summary>
        internal void Save()
        {
            SessionPrelaunchSettings.Add(DomainName, Type, PrelaunchTime, AlwaysPrelaunch);
        }

        internal void Remove()
        {
            SessionPrelaunchSettings.Remove(DomainName, Type);
        }

        internal void SetPrelaunchBefore(DateTime prelaunchBefore)
        {
            PrelaunchTime = prelaunchBefore;
            SessionPrelaunchSettings.SetPrelaunchBefore(DomainName, PrelaunchTime);
        }

        internal void SetAlwaysPrelaunch(bool alwaysPrelaunch)
        {
            AlwaysPrelaunch = alwaysPrelaunch;
            SessionPrelaunchSettings.SetAlwaysPrelaunch(DomainName, alwaysPrelaunch);
        }

        /// <summary>
        /// Makes the domain name consistent by put to uppercase the domain name OR putting the computername when domain name is empty
        /// </summary>
        internal static string GetFormattedDomainName(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentException("domain name is null or empty");
            }

            // With exactly one backslash, "corp\Alice" becomes "CORP\Alice" and the user part is
            // left as it is. Any other count, such as a bare "Alice", gets the machine name
            // prefixed, giving for example "PC01\alice".
            string[] splitted = domainName.Split('\\');
            if (splitted.Length == 2)
            {
                return splitted[0].ToUpperInvariant() + "\\" + splitted[1];
            }
            else
            {
                // Uppercase like the domain above, so a formatted name formats to itself.
                return Environment.MachineName.ToUpperInvariant() + "\\" + domainName.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Joins a separate domain and user name before formatting. A missing or "." domain means
        /// the local machine, so ("", "Bob") and (".", "Bob") both give the machine name plus
        /// "\bob". An empty username with no domain throws ArgumentException.
        /// </summary>
        internal static string GetFormattedDomainName(string domainName, string username)
        {
            string usernameWithDomain = username;

            if (!string.IsNullOrEmpty(domainName) && !domainName.Equals("."))
            {
                usernameWithDomain = domainName + "\\" + usernameWithDomain;
            }

            return GetFormattedDomainName(usernameWithDomain);
        }
    }
}
