/*
 * Wraps a user or group name and passes enable, reset and remove actions to TwoFactorSettings and
 * TwoFactorSecrets, along with a flag saying whether the entry is a user. GetEnabled builds
 * entries from the users and groups in settings, while GetActivated builds user entries from
 * secrets. Groups never reach TwoFactorSecrets.
 */
using System;
using System.Collections.Generic;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    enum UserOrGroupType { User, Group };

    class UserOrGroup
    {
        internal string Name { get; private set; }
        internal UserOrGroupType Type { get; set; }

        internal UserOrGroup(string name, UserOrGroupType type)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentException("name is null or empty.");

            Name = name;
            Type = type;
        }

        internal void Enable()
        {
            if (String.IsNullOrEmpty(Name)) return;

            bool isUser = Type == UserOrGroupType.User;
            TwoFactorSettings.Enable(Name, isUser);
        }

        internal void Reset()
        {
            if (String.IsNullOrEmpty(Name)) return;
            // Secrets are handled per user only, so resetting a group is a silent no-op.
            if (Type == UserOrGroupType.Group) return;

            TwoFactorSecrets.Reset(Name);
        }

        internal void Remove()
        {
            if (String.IsNullOrEmpty(Name)) return;

            bool isUser = Type == UserOrGroupType.User;
            // Settings drop the entry for either kind, but only users also lose their stored
            // secret.
            TwoFactorSettings.Remove(Name, isUser);
            if (isUser) 
                TwoFactorSecrets.Remove(Name);
        }

        public override string ToString()
        {
            return Name;
        }

        internal static List<UserOrGroup> GetEnabled()
        {
            var li = new List<UserOrGroup>();

            var settings = new TwoFactorSettings();
            var users = settings.GetUsers();
            var groups = settings.GetGroups();

            // Blank names are skipped because the constructor would throw on them.
            foreach (string s in users) if (!String.IsNullOrEmpty(s)) li.Add(new UserOrGroup(s, UserOrGroupType.User));
            foreach (string s in groups) if (!String.IsNullOrEmpty(s)) li.Add(new UserOrGroup(s, UserOrGroupType.Group));

            return li;
        }

        internal static List<UserOrGroup> GetActivated()
        {
            var li = new List<UserOrGroup>();

            var secrets = new TwoFactorSecrets();
            var users = secrets.GetUsers();
            // Every entry here is typed User.
            foreach (string s in users) if (!String.IsNullOrEmpty(s)) li.Add(new UserOrGroup(s, UserOrGroupType.User));

            return li;
        }
    }
}
