/*
 * Models SMS provider settings. An abstract base carries the enabled flag, the message template
 * and a shared E.164 phone-number check, and two provider classes add their own credentials and
 * validity checks. The constructors with arguments strip spaces from credentials before storing
 * them. The parameterless ones start disabled with empty credentials, which the validity checks
 * reject.
 */
using log4net;
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace TwoFactor.Common
{
    internal class TalteriaSmsConfiguration : SmsConfiguration
    {
        internal string SenderId { get; set; }

        /// <summary>
        /// Any non-empty value passes; no format is checked.
        /// </summary>
        internal bool IsValidSenderId
        {
            get
            {
                //Not null or empty
                if (string.IsNullOrEmpty(SenderId))
                    return false;
                return true;
            }
        }

        internal override string SmsProviderName { get { return "Talteria"; } }

        internal TalteriaSmsConfiguration()
        {
            IsEnabled = false;
            // An empty SenderId keeps IsValidSenderId false until a value is set.
            SenderId = "";
            MessageTemplate = TwoFactorSettings.DefaultMessageTemplate;
        }

        internal TalteriaSmsConfiguration(bool isEnabled, string senderId, string messageTemplate)
        {
            IsEnabled = isEnabled;
            // senderId must not be null, since Replace is called on it.
            SenderId = senderId.Replace(" ", "");
            MessageTemplate = messageTemplate;
        }
    }

    internal abstract class SmsConfiguration
    {
        internal abstract string SmsProviderName { get; }

        internal bool IsEnabled { get; set; }

        internal string MessageTemplate { get; set; }

        /// <summary>
        ///     Shared method to test SMS channel configuration.
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        internal static bool IsValidInternationalPhoneNumber(string phoneNumber)
        {
            //*E.164 format for international phone numbers * /
            // correspond to 15 digits max + optional + at the beginning
            Regex r = new Regex("^\\+?[1-9]\\d{1,14}$");
            // The pattern allows an optional plus, a first digit from 1 to 9, then 1 to 14 more
            // digits. For example, "+14155550100" passes, "0123" fails on the leading zero and
            // "+1" fails for having one digit.
            if (string.IsNullOrEmpty(phoneNumber) || !r.IsMatch(phoneNumber))
                return false;
            return true;
        }
    }

    internal class TwilioConfiguration : SmsConfiguration
    {
        internal string AccountId { get; set; }
        internal string AuthToken { get; set; }
        internal string PhoneNumber { get; set; }

        internal override string SmsProviderName { get { return "Twilio"; } }

        internal bool IsValidAccountId
        {
            get
            {
                //34 characters from az AZ 09
                Regex r = new Regex("^[A-Za-z0-9]{34}$");
                // Exactly 34 ASCII letters or digits are required. A value containing a space
                // fails when set through the property, while the constructor removes spaces first.
                if (string.IsNullOrEmpty(AccountId) || !r.IsMatch(AccountId))
                    return false;
                return true;
            }
        }

        internal bool IsValidAuthToken
        {
            get
            {
                //32 characters from az 09
                Regex r = new Regex("^[a-z0-9]{32}$");
                // Only lowercase letters and digits pass, which is why the constructor lowercases
                // the token. The same token assigned through the property in uppercase fails.
                if (string.IsNullOrEmpty(AuthToken) || !r.IsMatch(AuthToken))
                    return false;
                return true;
            }
        }

        internal bool IsValidPhoneNumber
        {
            get
            {
                return IsValidInternationalPhoneNumber(PhoneNumber);
            }
        }

        internal TwilioConfiguration()
        {
            IsEnabled = false;
            AccountId = "";
            AuthToken = "";
            PhoneNumber = "";
            MessageTemplate = TwoFactorSettings.DefaultMessageTemplate;
        }

        internal TwilioConfiguration(bool isEnabled, string accountId, string authToken, string phoneNumber, string messageTemplate)
        {
            IsEnabled = isEnabled;
            AccountId = accountId.Replace(" ", "");
            AuthToken = authToken.Replace(" ", "").ToLowerInvariant();
            PhoneNumber = phoneNumber.Replace(" ", "");
            MessageTemplate = messageTemplate;
        }
    }
}
