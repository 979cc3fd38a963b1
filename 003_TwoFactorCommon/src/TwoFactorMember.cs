using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TwoFactor.Common
{
    internal class MemberType
    {
        internal const string User = "user";
        internal const string Group = "group";
    }
    internal class ReceiveMethod
    {
        internal const string LetTheUserChoose = "LetTheUserChoose";
        internal const string App = "App";
        internal const string SMS = "SMS";
        internal const string Email = "Email";
    }

    /// <summary>
    ///     2FA member.
    /// </summary>
    /// <remarks>
    /// Type: user or group.
    /// </remarks>
    internal class TwoFactorMember
    {

        static private readonly ILog log = LogManager.GetLogger(nameof(TwoFactorMember));

        // domain name.
        // format: domainname\username for a user
        internal string DomainName { get; private set; }

        // Type of member (user or group)
        internal string Type { get; private set; }

        // Whether the 2fa has been activated or not
        internal string Activated { get; private set; }

        // Receive method used to receive the TOTP validation code via "App", "SMS", or "Email"
        internal string ReceiveBy { get; private set; }
        internal string PhoneNumber { get; private set; }
        internal string Email { get; private set; }

        internal bool IsUser { get { return MemberType.User.Equals(Type); } }
        internal bool IsGroup { get { return MemberType.Group.Equals(Type); } }
        /// <summary>
        /// Only the exact lowercase "yes" counts as activated.
        /// </summary>
        internal bool IsActivated { get { return "yes".Equals(Activated); } }
        internal bool ReceiveCodeBySMS { get { return ReceiveMethod.SMS.Equals(ReceiveBy); } }
        internal bool ReceiveCodeByEmail { get { return ReceiveMethod.Email.Equals(ReceiveBy); } }

        internal TwoFactorMember(string domainName, string type, string activated = "no", string receiveBy = "LetTheUserChoose", string phoneNumber ="", string email = null)
        {
            if (string.IsNullOrEmpty(domainName))
                throw new ArgumentException("name is null or empty");
            if (string.IsNullOrEmpty(type))
                throw new ArgumentException("type is null or empty");

            DomainName = GetFormattedDomainName(domainName);
            Type = type;
            // Null or empty optional values fall back to "no" and "LetTheUserChoose" instead of
            // being stored as given.
            Activated = "no";
            if (!string.IsNullOrEmpty(activated))
                Activated = activated;
            ReceiveBy = "LetTheUserChoose";
            if (!string.IsNullOrEmpty(receiveBy))
                ReceiveBy = receiveBy;
            PhoneNumber = phoneNumber;
            Email = email;
        }

        internal void Enable()
        {
            TwoFactorSettings.Enable(DomainName, Type);
        }

        internal void Remove()
        {
            TwoFactorSettings.Remove(DomainName, Type);
        }

        internal void SetSecret(string password, string secret)
        {
            // Does nothing, without any error, when either value is empty.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(secret))
                return;
            TwoFactorSecrets.SetSecret(DomainName, password, secret);
        }

        internal void SetChannel(string receiveBy, string phoneNumber, string email)
        {
            if (string.IsNullOrEmpty(receiveBy))
                return;
            ReceiveBy = receiveBy;
            PhoneNumber = phoneNumber;
            Email = email;
            TwoFactorSecrets.SetChannel(DomainName, ReceiveBy, PhoneNumber, Email);
        }

        internal void Activate()
        {
            Activated = "yes";
            TwoFactorSecrets.Activate(DomainName);

            //If the receivebymethod is to let the user choose, then it should default to App as the method to receive the TOTP codes when the secret 
            //is activated
            if (ReceiveMethod.LetTheUserChoose.Equals(ReceiveBy))
            {
                SetChannel(ReceiveMethod.App, PhoneNumber, Email);
            }
        }

        internal void RemoveSecret()
        {
            Activated = "no";
            TwoFactorSecrets.Remove(DomainName);
        }

        internal void ResetSecret()
        {
            Activated = "no";
            ReceiveBy = ReceiveMethod.LetTheUserChoose;
            TwoFactorSecrets.Reset(DomainName);
        }

        public override string ToString()
        {
            return DomainName;
        }

        ///<summary>
        ///     Retrieve enabled 2FA members.
        ///</summary>
        ///<returns></returns>
        internal static List<TwoFactorMember> GetAll()
        {
            List<TwoFactorMember> twoFactorMembers = new List<TwoFactorMember>();

            try
            {
                //Retrieve the 2FA settings
                TwoFactorSettings twoFactorSettings = new TwoFactorSettings();

                //Retrieve the 2FA "enabled" users and groups included in the above 2FA settings
                twoFactorMembers = twoFactorSettings.GetEnabled();

                //Retrieve the 2FA "activated" users and groups that include the TOTP validation codes.
                //Pass the above enabled users and groups in case a secret needs to be reset to ensure a user and group are not duplicated with the appropriate
                //receive method set.
                TwoFactorSecrets twoFactorSecrets = new TwoFactorSecrets();
                foreach (TwoFactorMember activatedUser in twoFactorSecrets.GetActivated())
                {
                    //If the current user exists in the enabled users list, then replace the existing user object by the new one
                    //We can look up a member name in an enabled members list because an enabled members list does not accept duplicated
                    //entries. Conversly, an activated members list does not have such constraint. 
                    //When reseting a member's TOTP secret, we need to remove the member from the enabled list so that another activated
                    //member can be added with the same name. 
                    //While the activated secret is cleaned up in the secrets.ini file, the member set in the activated group list of members 
                    //is not (seems to be a bug), so we search for it anyways.
                    int index = twoFactorMembers.FindIndex(u => u.DomainName.Equals(activatedUser.DomainName));

                    if (index >= 0)
                    {
                        //Replace enabled user with an activated user object because it carries the secret flag (which is more
                        //complete than the enabled user). The activated version is SHOULD be the
                        //same group object instantiated by the activated check box in the 2FA Manager GUI...
                        twoFactorMembers[index] = activatedUser;
                    }
                    else
                    {
                        //Add activated user
                        twoFactorMembers.Add(activatedUser);
                    }
                }
               
            }
            catch (Exception e)
            {
                log.Error("An error occurred while retrieving 2FA members");
                log.Error(e);
            }

            return twoFactorMembers;
        }

        internal static string GetFormattedDomainName(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentException("domain name is null or empty");
            }

            string[] splitDomainUserName = domainName.Split('\\');
            if (splitDomainUserName.Length == 2)
            {
                // Domain is uppercased and user lowercased, e.g. "corp\Bob" gives "CORP\bob".
                return splitDomainUserName[0].ToUpperInvariant() + "\\" + splitDomainUserName[1].ToLowerInvariant();
            }
            else
            {
                //Local user, uppercased like the domain above, so a formatted name formats to itself
                return Environment.MachineName.ToUpperInvariant() + "\\" + domainName.ToLowerInvariant();
            }
        }

    }
}
