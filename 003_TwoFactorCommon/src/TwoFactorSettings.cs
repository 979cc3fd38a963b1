/*
 * Loads the two-factor settings INI file on top of built-in defaults, answers lookups from it, and
 * provides static writers for its keys. Each instance builds default Global and SMS keys at
 * construction and merges the file over them. Readers therefore see file values where present and
 * defaults elsewhere, and an instance never reloads. Every static writer takes a machine-wide
 * named mutex for up to 30 seconds and builds a fresh instance to get the current file. It then
 * applies its change and rewrites the file as UTF-16, logging failures instead of reporting them
 * to the caller. Users and groups are sections named "User\" or "Group\" plus the formatted name,
 * carrying Enabled and Type keys. GetEnabledStatus combines those sections with the secrets store
 * and group membership.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IniParser;
using IniParser.Model;
using log4net;
using TwoFactor.Common.QRCoder;

namespace TwoFactor.Common {
    /// <summary>
    /// Two factor settings operations class
    /// The generated 2FA settings file has the following structure:
    /// [Global]
    /// Enabled = no
    /// Validity = 3600 
    /// Digits = 6
    /// Discrepancy = 480
    /// Issuer = [default MachineName - brand name]
    /// WhitelistedUsers = user1;user2
    /// 
    /// Twilio related settings
    /// [Twilio]
    /// Enabled = no
    /// AccountID =
    /// AuthToken = 
    /// PhoneNumber = 
    /// </summary>
    internal class TwoFactorSettings {
        #region Constants and Fields

        /// <summary>
        /// Fallback for Discrepancy when the stored value is missing, not an integer or not
        /// positive; it is also seeded into the defaults, so a newly written file contains 480.
        /// </summary>
        internal const int DefaultDiscrepancy = 480;
        /// <summary>
        /// Seeded as the Validity key and returned by GetValidityBeforeFirstSession whenever the
        /// stored value can't be used.
        /// </summary>
        internal const int DefaultValidityBeforeFirstSession = 3600;
        /// <summary>
        /// Seeded as the ValidityAfterFirstSession key and returned by GetValidityAfterFirstSession
        /// when the stored value can't be used.
        /// </summary>
        internal const int DefaultValidityAfterFirstSession = 480;
        /// <summary>
        /// Default code length; GetDigits and SetDigits both accept only 4 through 12, and 6 lies
        /// inside that range.
        /// </summary>
        internal const int DefaultDigits = 6;

        /// <summary>
        /// The "Global\" prefix places this named mutex in the machine-wide namespace, so writers
        /// in other sessions and processes serialize on the same object; every static writer in
        /// this class waits on this one name.
        /// </summary>
        private const string MutexName = "Global\\4FA946C9-0C83-45B2-AEAA-AE3949B1B9EB";
        /// <summary>
        /// File name joined to Product.TwoFactorSettingsPath in FilePath; the static constructor
        /// creates that directory before the first read or write.
        /// </summary>
        private const string SettingsFileName = "twofactorauth.ini";

        /// <summary>
        /// Section name prefixes; GetUserDomainName and GetGroupDomainName strip exactly their
        /// lengths, 5 and 6 characters, so "User\alice" yields "alice" and "Group\Admins" yields
        /// "Admins".
        /// </summary>
        private const string PrefixUser = "User\\";
        private const string PrefixGroup = "Group\\";

        /// <summary>
        /// Computed once when the type initializes, as "&lt;machine name&gt; - &lt;brand name&gt;";
        /// GetIssuer builds the same string again when the stored Issuer is empty.
        /// </summary>
        internal static readonly string DefaultIssuer = 
            Environment.MachineName + " - " + Product.BrandName;
        /// <summary>
        /// Translated once at type initialization, so the text in effect then is what the defaults
        /// and the empty-template fallbacks use for the rest of the process.
        /// </summary>
        internal static readonly string DefaultMessageTemplate =
            Lang.Translate("twofactor", "smssendcodemessage");

        private static readonly ILog log = LogManager.GetLogger("TwoFactorSettings");
        /// <summary>
        /// Every read in the constructor and every write in the static methods targets this single
        /// path.
        /// </summary>
        private static string FilePath = Path.Combine(Product.TwoFactorSettingsPath, SettingsFileName);

        /// <summary>
        /// The parser reads and writes the file; values holds the defaults merged with the file, is
        /// read by every getter, and is edited by each static writer before it writes back.
        /// </summary>
        private FileIniDataParser parser;
        private IniData values;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static TwoFactorSettings() {
            // Runs once before the type's first use, so the directory exists before any
            // constructor or writer touches the file.
            if (!Directory.Exists(Product.TwoFactorSettingsPath)) {
                Directory.CreateDirectory(Product.TwoFactorSettingsPath);
            }

        }

        /// <summary>
        /// Class constructor
        /// </summary>
        internal TwoFactorSettings() {
            this.parser = new FileIniDataParser();
            // Starting from the defaults means keys missing from the file still have values, and a
            // later write from a static writer persists every default key as well.
            this.values = GetDefaultData();

            // Without a file the instance keeps only the defaults; the file is read as UTF-16,
            // matching the encoding every writer uses.
            if (File.Exists(FilePath)) {
                IniData settings = this.parser.ReadFile(TwoFactorSettings.FilePath, Encoding.Unicode);
                // Merge overwrites default keys with the file's values and adds the file's user,
                // group and any other sections.
                values.Merge(settings);
            }
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Checks if the 2fa functionality is enabled globaly
        /// </summary>
        /// <returns>True if the 2FA is enabled or false otherwise</returns>
        internal bool IsEnabled() {
            try {
                // Global exists because the constructor seeds it; the comparison is
                // case-sensitive, so only "yes" enables the feature, while "Yes" or "true" count
                // as disabled.
                string globalEnabled = values["Global"]["Enabled"];
                return "yes".Equals(globalEnabled);
            } catch (Exception ex) {
                log.Error("An error occured while checking if 2FA is enabled globally");
                log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Checks if a user has the 2fa functionality enabled
        /// </summary>
        /// <param name="domainName">username  to be verified represented as a string</param>
        /// <returns>EnabledStatus</returns>
        internal EnabledStatus GetEnabledStatus(string domainName) {
            // An empty name, or the global switch being off, returns Disabled before any per-user
            // lookup is done.
            if (string.IsNullOrEmpty(domainName) || !IsEnabled()) {
                log.Error("2FA authentication feature is disabled");
                return EnabledStatus.Disabled;
            }

            try {
                log.Debug("GetEnabledStatus for domainName = " + domainName);
                // Two section names are tried: the formatted one, and the same with every
                // "<machine name>\" removed. For example, on machine PC1, a formatted name of
                // "PC1\alice" checks both "User\PC1\alice" and "User\alice".
                string sectionName = GetUserSectionName(domainName);
                string sectionNameLegacy = sectionName.Replace(Environment.MachineName + @"\", string.Empty);

                log.Debug("sectionName = " + sectionName);
                log.Debug("sectionNameLegacy = " + sectionNameLegacy);
                // A section counts only when its Enabled key is exactly "yes". A user section with
                // Enabled = no does not return Disabled here; it falls through to the secrets and
                // group checks.
                if ((values.Sections.ContainsSection(sectionName) && "yes".Equals(values[sectionName]["Enabled"])) ||
                    (values.Sections.ContainsSection(sectionNameLegacy) &&
                     "yes".Equals(values[sectionNameLegacy]["Enabled"]))) {
                    return EnabledStatus.Enabled;
                }

                log.Debug("No section found in 2FA settings for domain name: " + domainName +
                          " using section name: " + sectionName);
                // Second route: a user already recorded in the secrets store counts as enabled
                // even without a settings section.
                TwoFactorSecrets secrets = new TwoFactorSecrets();
                //check if the user is activated
                var configTwoFactorData = secrets.GetUser(domainName);
                if (configTwoFactorData != null) {
                    return EnabledStatus.Enabled;
                }

                log.Debug("No activated user found for domain name: " + domainName);
                List<string> enabledGroups = new List<string>();
                // Collects enabled group names on a delegate thread and waits at most 2000 ms. If
                // that wait times out, the result is TooManyGroups rather than Disabled, and group
                // membership is never checked.
                if (!new Action(() => { enabledGroups = GetGroupsNames(); }).BeginInvoke(null, null).AsyncWaitHandle
                    .WaitOne(2000)) {
                    return EnabledStatus.TooManyGroups;
                }

                // Third route: membership in any group named in the settings, as decided by
                // Groups.HasOneGroup against the collected list.
                if (Groups.HasOneGroup(domainName, enabledGroups)) {
                    return EnabledStatus.Enabled;
                }

                log.Debug("No enabled group found for domain name: " + domainName);
                return EnabledStatus.Disabled;
            } catch (Exception e) {
                log.Error("An error occured while checking if 2FA is enabled for user: " + domainName);
                log.Error(e);
            }

            return EnabledStatus.Disabled;
        }

        /// <summary>
        /// Checks if non configured users are allowed
        /// </summary>
        /// <returns>True if the non configured users are allowed or false otherwise</returns>
        internal bool GetAllowNotConfiguredUsers() {
            // A missing or empty value counts as allowed, matching the default seeded in
            // GetDefaultData. Any other value than exactly "yes", such as "no" or "YES",
            // disallows.
            string allowNotConfiguredUsers = values["Global"]["AllowNotConfiguredUsers"];
            if (string.IsNullOrEmpty(allowNotConfiguredUsers)) {
                allowNotConfiguredUsers = "yes";
                log.Debug("AllowNotConfiguredUsers value is empty - default value:" + allowNotConfiguredUsers);
            }

            return "yes".Equals(allowNotConfiguredUsers);
        }

        /// <summary>
        /// Gets the list of all 2fa enabled data (users and groups)
        /// </summary>
        /// <returns>2faEnabled list as List[twoFactorMember]</returns>
        internal List<TwoFactorMember> GetEnabled() {
            // Collects one member per user or group section; each member is built from its section
            // name alone.
            List<TwoFactorMember> twoFactorMemberList = new List<TwoFactorMember>();
            try {
                // Walks every section, including Global and the SMS sections; only sections whose
                // Type key is "user" or "group" produce members.
                foreach (SectionData section in values.Sections) {
                    TwoFactorMember member = null;
                    // A section without a Type key reads as null here and falls to the default
                    // branch, which skips it.
                    switch (values[section.SectionName]["Type"]) {
                        case "user":
                            string domainName = GetUserDomainName(section.SectionName);
                            // Members get fixed values ("no", "LetTheUserChoose", an empty string,
                            // null) rather than values read from the section; only the name and
                            // type come from the file.
                            member = new TwoFactorMember(domainName, "user", "no", "LetTheUserChoose", string.Empty, null);
                            break;
                        case "group":
                            domainName = GetGroupDomainName(section.SectionName);
                            member = new TwoFactorMember(domainName, "group", "no", "LetTheUserChoose", string.Empty, null);
                            break;
                        default:
                            continue;
                    }

                    // Duplicates are detected by case-sensitive Equals on the name alone, so
                    // "Admins" and "admins" both appear. A user and a group with the same name
                    // keep only the one seen first.
                    if (member != null && !twoFactorMemberList.Exists(m => m.DomainName.Equals(member.DomainName))) {
                        twoFactorMemberList.Add(member);
                    }
                }
            } catch (Exception e) {
                // On error, the members gathered before the failure are still returned.
                log.Error("An error occured while retrieving 2FA enabled users");
                log.Error(e);
            }

            return twoFactorMemberList;
        }

        /// <summary>
        /// Returns the 2FA code validity (duration of validity 30 seconds intervals)
        /// </summary>
        /// <returns>2FA code validity as int</returns>
        internal int GetValidityBeforeFirstSession() {
            // Reads the Validity key. The default stands when the key is missing, not an integer,
            // or not positive; for example, "abc", "0" and "-5" all give 3600, while "600" gives
            // 600.
            int validity = DefaultValidityBeforeFirstSession; //default value
            try {
                if (values.Sections.ContainsSection("Global") && int.TryParse(values["Global"]["Validity"], out int v) &&
                    v > 0) {
                    validity = v;
                }
            } catch (Exception e) {
                log.Error("An error occured while getting 2FA code validity");
                log.Error(e);
            }

            return validity;
        }

        /// <summary>
        /// Returns the 2FA code validity (duration of validity 30 seconds intervals)
        /// </summary>
        /// <returns>2FA code validity as int</returns>
        internal int GetValidityAfterFirstSession() {
            // Same rule for the ValidityAfterFirstSession key: an empty value or "0" gives 480,
            // and "120" gives 120.
            int validity = DefaultValidityAfterFirstSession; //default value
            try {
                if (values.Sections.ContainsSection("Global") &&
                    int.TryParse(values["Global"]["ValidityAfterFirstSession"], out int v) && v > 0) {
                    validity = v;
                }
            } catch (Exception e) {
                log.Error("An error occurred while getting 2FA code validity after first session");
                log.Error(e);
            }

            return validity;
        }

        /// <summary>
        /// Returns the 2FA Barcode Issuer
        /// </summary>
        /// <returns>default issuer as string</returns>
        internal string GetIssuer() {
            // Global exists from the defaults, so the indexer returns the stored text. An empty
            // value is replaced by the machine and brand name, built fresh here.
            string issuer = values["Global"]["Issuer"];
            if (string.IsNullOrEmpty(issuer)) {
                issuer = Environment.MachineName + " - " + Product.BrandName;
                log.Debug("Issuer value is empty - default value: " + issuer);
            }

            return issuer;
        }

        /// <summary>
        /// Returns the 2FA Display Domain App
        /// </summary>
        /// <returns>default Display Domain App as string</returns>
        internal bool IsDisplayDomainApp() {
            // Empty means yes, as with AllowNotConfiguredUsers; only the exact text "yes" returns
            // true.
            string displayDomainApp = values["Global"]["DisplayDomainApp"];
            if (string.IsNullOrEmpty(displayDomainApp)) {
                displayDomainApp = "yes";
                log.Debug("Display Domain App value is empty - default value:" + displayDomainApp);
            }

            return "yes".Equals(displayDomainApp);
        }

        /// <summary>
        /// Returns the 2FA code discrepancy (duration of validity of the past generated 2FA code)
        /// </summary>
        /// <returns>2FA code discrepancy as int</returns>
        internal int GetDiscrepancy() {
            // Same rule as the validity getters: a positive integer in Discrepancy is used, and
            // anything else gives 480.
            int discrepancy = DefaultDiscrepancy; //default value
            try {
                if (values.Sections.ContainsSection("Global") &&
                    int.TryParse(values["Global"]["Discrepancy"], out int d) && d > 0) {
                    discrepancy = d;
                }
            } catch (Exception e) {
                log.Error("An error occured while getting 2FA code discrepancy");
                log.Error(e);
            }

            return discrepancy;
        }

        
        /// <summary>
        /// Returns the 2FA code digits (number of digits that the 2FA code is composed of)
        /// </summary>
        /// <returns>2FA code digits as int</returns>
        internal int GetDigits() {
            int digits = DefaultDigits; //default value
            try {
                // Values outside 4 to 12 fall back to 6; for example, "3" or "13" give 6, while
                // "8" gives 8.
                if (values.Sections.ContainsSection("Global") &&
                    int.TryParse(values["Global"]["Digits"], out int d) && d >= 4 && d <= 12) {
                    digits = d;
                }
            } catch (Exception e) {
                log.Error("An error occured while getting 2FA code digits");
                log.Error(e);
            }

            return digits;
        }

        /// <summary>
        /// Checks if a user is in the whitelisted users list
        /// </summary>
        /// <param name="username">The username to check</param>
        /// <returns>True if the user is whitelisted or false otherwise</returns>
        internal bool IsWhitelisted(string username) {
            // Null or empty never matches, which also stops empty list entries, such as those
            // produced by ";;", from matching.
            if (string.IsNullOrEmpty(username)) {
                return false;
            }

            foreach (string whitelistedUser in GetWhitelistedUsers()) {
                // Ignores case under the invariant culture, so "Alice" matches a stored "alice".
                // Names are compared whole, with no special handling of a domain part.
                if (string.Equals(username, whitelistedUser, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves the WhitelistUsers list
        /// </summary>
        /// <returns>The whitelisted users list</returns>
        internal List<string> GetWhitelistedUsers() {
            List<string> whitelistedUsers = new List<string>();

            try {
                // The list is split on ';' without trimming, so "a; b" yields "a" and " b", and
                // the second entry won't match "b". An empty value gives an empty list.
                string users = values["Global"]["WhitelistedUsers"];
                if (!string.IsNullOrEmpty(users)) {
                    whitelistedUsers = new List<string>(users.Split(';'));
                }
            } catch (Exception e) {
                // On error the empty list is returned, so IsWhitelisted then reports false.
                log.Error("An error occured while getting whitelisted users");
                log.Error(e);
            }

            return whitelistedUsers;
        }

        /// <summary>
        /// Retrieves SMS Configuration
        /// </summary>
        /// <param name="password">The administration password</param>
        /// <returns>The SMS Configuration</returns>
        internal TwilioConfiguration GetTwilioConfiguration(string password) {
            // An empty password throws before the try, so it reaches the caller. Later failures,
            // such as a decryption error from a wrong password, are logged and turn into a default
            // TwilioConfiguration.
            if (string.IsNullOrEmpty(password)) {
                throw new ArgumentException("password is null or empty");
            }

            try {
                // Enabled, the phone number and the template are stored as plain text; only
                // AccountID and AuthToken are encrypted with the password.
                bool isEnabled = "yes".Equals(values["Twilio"]["Enabled"]);
                string phoneNumber = values["Twilio"]["PhoneNumber"];
                string template = GetTwilioMessageTemplate();

                string accountId = "";
                string accountIdStr = values["Twilio"]["AccountID"];
                // An empty stored value skips decryption and yields "", which matches the writer
                // storing "" for an empty account ID.
                if (!string.IsNullOrEmpty(accountIdStr)) {
                    accountId = AESEncryption.Decrypt(accountIdStr, password);
                }

                string authToken = "";
                string authTokenStr = values["Twilio"]["AuthToken"];
                // Same handling for the auth token: decrypted only when present, with the same
                // password used to encrypt it.
                if (!string.IsNullOrEmpty(authTokenStr)) {
                    authToken = AESEncryption.Decrypt(authTokenStr, password);
                }

                return new TwilioConfiguration(isEnabled, accountId, authToken, phoneNumber, template);
            } catch (Exception e) {
                log.Error("An error occurred while retrieving Twilio configuration");
                log.Error(e);
            }


            // Reached only after an exception was caught above.
            return new TwilioConfiguration();
        }

        /// <summary>
        /// Retrieves custom SMS provider configuration
        /// </summary>
        /// <param name="password">The administration password</param>
        /// <returns>The SMS provider configuration</returns>
        internal SmsConfiguration GetCustomSmsProviderConfiguration(string password) {
            // Unlike the Twilio getter, there is no up-front password check; the password matters
            // only when a SenderId is stored.
            try {
                // No Enabled key is seeded for this section, so the provider reads as disabled
                // until SetCustomSmsProviderConfiguration writes one.
                bool isEnabled = "yes".Equals(values["CustomSmsProvider"]["Enabled"]);
                string template = GetCustomSmsProviderMessageTemplate();

                string senderId = "";
                string senderIdStr = values["CustomSmsProvider"]["SenderId"];
                if (!string.IsNullOrEmpty(senderIdStr)) {
                    // Decrypted with the same password SetCustomSmsProviderConfiguration used to
                    // encrypt it.
                    senderId = AESEncryption.Decrypt(senderIdStr, password);
                }

                // Returns the custom provider's concrete configuration type, exposed as
                // SmsConfiguration.
                return new TalteriaSmsConfiguration(isEnabled, senderId, template);
            } catch (Exception e) {
                log.Error("An error occurred while retrieving custom sms provider configuration");
                log.Error(e);
            }

            // Reached only after an exception was caught above.
            return new TalteriaSmsConfiguration();
        }

        /// <summary>
        /// Retrieves SMS message template
        /// </summary>
        /// <returns>The SMS message template</returns>
        internal string GetTwilioMessageTemplate() {
            // A missing or empty MessageTemplate falls back to the translated default.
            string msgTemplate = values["Twilio"]["MessageTemplate"];
            if (string.IsNullOrEmpty(msgTemplate)) {
                msgTemplate = DefaultMessageTemplate;
            }

            return msgTemplate;
        }

        /// <summary>
        /// Retrieves custom SMS message template
        /// </summary>
        /// <returns>The custom SMS message template</returns>
        internal string GetCustomSmsProviderMessageTemplate() {
            // The custom provider keeps its template under CustomMessageTemplate, not
            // MessageTemplate.
            string msgTemplate = values["CustomSmsProvider"]["CustomMessageTemplate"];
            if (string.IsNullOrEmpty(msgTemplate)) {
                msgTemplate = DefaultMessageTemplate;
            }

            return msgTemplate;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Produces the group names GetEnabledStatus checks membership against; it runs on the
        /// delegate thread started there and only reads values.
        /// </summary>
        private List<string> GetGroupsNames() {
            List<string> groups = new List<string>();
            try {
                foreach (SectionData section in values.Sections) {
                    // Only sections typed "group" count, whatever their Enabled key says. The
                    // prefix is stripped, so "Group\Admins" gives "Admins", and exact duplicates
                    // are dropped.
                    if ("group".Equals(values[section.SectionName]["Type"])) {
                        string name = GetGroupDomainName(section.SectionName);
                        if (!groups.Exists(g => g.Equals(name))) {
                            groups.Add(name);
                        }
                    }
                }
            } catch (Exception e) {
                // A failure returns whatever names were gathered so far, possibly none.
                log.Error("An error occurred while retrieving 2FA enabled groups");
                log.Error(e);
            }

            return groups;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Enables the 2FA settings
        /// </summary>
        internal static void Enable() {
            // Waits up to 30 seconds for the shared mutex; a timeout only logs, so the setting
            // stays as it was.
            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        // A fresh instance re-reads the file while the lock is held, so changes
                        // other writers made since any earlier load are kept and only Enabled
                        // changes.
                        TwoFactorSettings twoFactorSettings = new TwoFactorSettings();
                        twoFactorSettings.values["Global"]["Enabled"] = "yes";
                        // Rewrites the whole file, including default values for keys the file
                        // lacked.
                        twoFactorSettings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            twoFactorSettings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while enabling 2FA");
                        log.Error(e);
                    } finally {
                        // Released in finally, so a failed write does not leave the mutex held by
                        // this thread.
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Disables the 2FA settings
        /// </summary>
        internal static void Disable() {
            using (Mutex mutex = new Mutex(false, MutexName)) {
                // Same locked read-modify-write as Enable, here storing "no".
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Global"]["Enabled"] = "no";
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while disabling 2FA");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets AllowNotConfiguredUsers field
        /// </summary>
        /// <param name="value">The value to be set</param>
        internal static void SetAllowNotConfiguredUsers(string value) {
            // An empty value is ignored; any other text is stored as given, and
            // GetAllowNotConfiguredUsers treats only "yes" as allowed.
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        // Written under the lock on a freshly read copy, like every other writer.
                        settings.values["Global"]["AllowNotConfiguredUsers"] = value;
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting SetAllowNotConfiguredUsers");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA code validity (duration of validity 30 seconds intervals)
        /// </summary>
        /// <param name="validity">defines the code validity</param>
        internal static void SetValidityBeforeFirstSession(int validity) {
            // Zero or negative values are ignored, matching the getter, which would reject them
            // anyway.
            if (validity <= 0) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        // Stored under the Validity key, which GetValidityBeforeFirstSession
                        // reads.
                        settings.values["Global"]["Validity"] = validity.ToString();
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code validity before first session");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA code validity (duration of validity 30 seconds intervals)
        /// </summary>
        /// <param name="validity">defines the code validity</param>
        internal static void SetValidityAfterFirstSession(int validity) {
            // Zero or negative values are ignored, the same range the getter rejects.
            if (validity <= 0) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        // Stored under ValidityAfterFirstSession, which
                        // GetValidityAfterFirstSession reads.
                        settings.values["Global"]["ValidityAfterFirstSession"] = validity.ToString();
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code validity after first session");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA barcode issuer
        /// </summary>
        /// <param name="issuer">defines the issuer</param>
        internal static void SetIssuer(string issuer) {
            // An empty issuer is ignored, so the issuer can't be cleared here; the getter would
            // fall back to the machine and brand name anyway.
            if (string.IsNullOrEmpty(issuer)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Global"]["Issuer"] = issuer;
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code issuer");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA DisplayDomainApp field
        /// </summary>
        internal static void SetDisplayDomainApp(string displayDomainApp) {
            // Stored as given; only "yes" reads back as true in IsDisplayDomainApp.
            if (string.IsNullOrEmpty(displayDomainApp)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Global"]["DisplayDomainApp"] = displayDomainApp;
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code displayDomainApp");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA code discrepancy (duration of validity of a past code)
        /// </summary>
        /// <param name="discrepancy">defines the code validity</param>
        internal static void SetDiscrepancy(int discrepancy) {
            // Non-positive values are ignored, the same ones GetDiscrepancy replaces with 480.
            if (discrepancy <= 0) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Global"]["Discrepancy"] = discrepancy.ToString();
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code discrepancy");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Sets the 2FA code digits (number of digits that the 2FA code is composed of)
        /// </summary>
        /// <param name="digits">defines the code digits</param>
        internal static void SetDigits(int digits) {
            // This is the same 4 to 12 range GetDigits accepts; out-of-range values leave the file
            // untouched.
            if (digits < 4 || digits > 12) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Global"]["Digits"] = digits.ToString();
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting 2FA code digits");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Saves the whitelisted users
        /// </summary>
        internal static void SaveWhitelistedUsers(List<string> whitelistedUsers) {
            // Null is treated as an empty list, which writes an empty WhitelistedUsers key and so
            // clears the whitelist.
            if (whitelistedUsers == null) {
                whitelistedUsers = new List<string>();
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        // Joined with ';', the separator GetWhitelistedUsers splits on; for
                        // example, ["alice", "bob"] becomes "alice;bob".
                        settings.values["Global"]["WhitelistedUsers"] = string.Join(";", whitelistedUsers.ToArray());
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting whitelisted users");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Saves Twilio configuration
        /// </summary>
        /// <param name="config">The Twilio configuration to save</param>
        /// <param name="password">The administration password</param>
        internal static void SetTwilioConfiguration(TwilioConfiguration config, string password) {
            // A null configuration or an empty password skips saving entirely.
            if (config == null || string.IsNullOrEmpty(password)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Twilio"]["Enabled"] = config.IsEnabled ? "yes" : "no";
                        // Empty fields are stored as "" rather than encrypted, and the getter
                        // decrypts only non-empty values; the same password must be passed to
                        // GetTwilioConfiguration to read them back.
                        settings.values["Twilio"]["AccountID"] = string.IsNullOrEmpty(config.AccountId)
                            ? ""
                            : AESEncryption.Encrypt(config.AccountId, password);
                        settings.values["Twilio"]["AuthToken"] = string.IsNullOrEmpty(config.AuthToken)
                            ? ""
                            : AESEncryption.Encrypt(config.AuthToken, password);
                        // The phone number is stored as given, in plain text.
                        settings.values["Twilio"]["PhoneNumber"] = config.PhoneNumber;
                        // A template is kept only if it contains the case-sensitive %CODE% token.
                        // Otherwise the stored template stays as it was, while the other fields
                        // are still saved.
                        if (!string.IsNullOrEmpty(config.MessageTemplate) &&
                            config.MessageTemplate.Contains("%CODE%")) {
                            settings.values["Twilio"]["MessageTemplate"] = config.MessageTemplate;
                        }

                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occurred while setting 2FA Twilio settings", e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Saves custom SMS provider configuration
        /// </summary>
        /// <param name="config">The SMS provider configuration to save</param>
        /// <param name="password">The administration password</param>
        internal static void SetCustomSmsProviderConfiguration(TalteriaSmsConfiguration config, string password) {
            // A null configuration or an empty password skips saving entirely.
            if (config == null || string.IsNullOrEmpty(password)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["CustomSmsProvider"]["Enabled"] = config.IsEnabled ? "yes" : "no";
                        // Empty SenderId is stored as ""; otherwise it is encrypted with the
                        // password the getter must later be given.
                        settings.values["CustomSmsProvider"]["SenderId"] = string.IsNullOrEmpty(config.SenderId)
                            ? ""
                            : AESEncryption.Encrypt(config.SenderId, password);
                        // Same %CODE% requirement as the Twilio template; a template without the
                        // token leaves the stored one unchanged.
                        if (!string.IsNullOrEmpty(config.MessageTemplate) &&
                            config.MessageTemplate.Contains("%CODE%")) {
                            settings.values["CustomSmsProvider"]["CustomMessageTemplate"] = config.MessageTemplate;
                        }

                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occurred while setting 2FA custom sms provider settings", e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Saves SMS message
        /// </summary>
        internal static void SetTwilioMessageTemplate(string messageTemplate) {
            // Templates lacking %CODE% are ignored entirely, so the stored or default template
            // remains.
            if (string.IsNullOrEmpty(messageTemplate) ||
                !messageTemplate.Contains("%CODE%")) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        TwoFactorSettings settings = new TwoFactorSettings();
                        settings.values["Twilio"]["MessageTemplate"] = messageTemplate;
                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while setting Twilio message template");
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Enables for the user
        /// </summary>
        /// <param name="domainName">username as string</param>
        /// <param name="type">type of credentials (group, localuser or domainuser) as string</param>
        internal static void Enable(string domainName, string type) {
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        // Only "user" or "group" are accepted; any other type makes GetSectionName
                        // throw, the catch below logs it, and the file is left unchanged.
                        string sectionName = GetSectionName(domainName, type);

                        TwoFactorSettings settings = new TwoFactorSettings();
                        // Both keys are written because readers differ: GetEnabledStatus reads
                        // Enabled for user sections, while GetEnabled and GetGroupsNames look only
                        // at Type.
                        settings.values[sectionName]["Enabled"] = "yes";
                        settings.values[sectionName]["Type"] = type;

                        settings.parser.WriteFile(
                            TwoFactorSettings.FilePath,
                            settings.values,
                            Encoding.Unicode);
                    } catch (Exception e) {
                        log.Error("An error occured while enabling 2FA for username: " + domainName);
                        log.Error(e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Removes the 2FA settings section of the user
        /// </summary>
        /// <param name="domainName">username as string</param>
        /// <param name="type">type of credentials (group, localuser or domainuser) as string</param>
        internal static void Remove(string domainName, string type) {
            if (string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(type)) {
                return;
            }

            using (Mutex mutex = new Mutex(false, MutexName)) {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false)) {
                    try {
                        // Unsupported types throw here and are logged by the catch, as in Enable.
                        string sectionName = GetSectionName(domainName, type);

                        TwoFactorSettings settings = new TwoFactorSettings();
                        // The file is rewritten only when the section exists, so removing an
                        // unknown member leaves the file untouched.
                        if (settings.values.Sections.ContainsSection(sectionName)) {
                            settings.values.Sections.RemoveSection(sectionName);

                            settings.parser.WriteFile(
                                TwoFactorSettings.FilePath,
                                settings.values,
                                Encoding.Unicode);
                        }
                    } catch (Exception e) {
                        log.Error("An error occurred while removing 2FA username: " + domainName, e);
                    } finally {
                        mutex.ReleaseMutex();
                    }
                } else {
                    log.Error("Failed to acquire exclusive access to the 2FA settings file");
                }
            }
        }

        /// <summary>
        /// Gets the 2FA settings default data
        /// </summary>
        /// <returns>The default data</returns>
        private static IniData GetDefaultData() {
            // Builds the baseline every instance starts from; these keys are what a writer
            // persists even when the file lacked them.
            IniData result = new IniData();
            result.Sections.AddSection("Global");
            result["Global"].AddKey("Enabled", "no");
            result["Global"].AddKey("Validity", DefaultValidityBeforeFirstSession.ToString());
            result["Global"].AddKey("ValidityAfterFirstSession", DefaultValidityAfterFirstSession.ToString());
            result["Global"].AddKey("Issuer", DefaultIssuer);
            result["Global"].AddKey("Discrepancy", DefaultDiscrepancy.ToString());
            result["Global"].AddKey("Digits", DefaultDigits.ToString());
            result["Global"].AddKey("WhitelistedUsers", "");
            result["Global"].AddKey("DisplayDomainApp", "yes");
            result["Global"].AddKey("AllowNotConfiguredUsers", "yes");

            // Only one SMS section is seeded, chosen by the Product flag; the other exists only if
            // the file itself contains it.
            if (Product.IsTalteria) {
                result["CustomSmsProvider"].AddKey("SmsProviderName", "Talteria");
                result["CustomSmsProvider"].AddKey("SenderId", "");
                result["CustomSmsProvider"].AddKey("CustomMessageTemplate", DefaultMessageTemplate);
            } else {
                result["Twilio"].AddKey("Enabled", "no");
                result["Twilio"].AddKey("AccountID", "");
                result["Twilio"].AddKey("AuthToken", "");
                result["Twilio"].AddKey("PhoneNumber", "");
                result["Twilio"].AddKey("MessageTemplate", DefaultMessageTemplate);
            }

            return result;
        }

        /// <summary>
        /// Return the username from the section name
        /// </summary>
        /// <param name="sectionName">section name to be converted to username as string</param>
        /// <returns>username or group name parsed from the section name</returns>
        private static string GetUserDomainName(string sectionName) {
            if (string.IsNullOrEmpty(sectionName)) {
                throw new ArgumentException("section name is null or empty");
            }

            // Strips the first five characters, the length of "User\", so "User\PC1\alice" gives
            // "PC1\alice"; GetEnabled passes only sections whose Type is "user".
            return sectionName.Remove(0, PrefixUser.Length);
        }

        /// <summary>
        /// Returns the group name from the section name
        /// </summary>
        /// <param name="sectionName">section name to be converted to group name as string</param>
        /// <returns>the group name as string</returns>
        private static string GetGroupDomainName(string sectionName) {
            if (string.IsNullOrEmpty(sectionName)) {
                throw new ArgumentException("section name is null or empty");
            }

            // Strips the first six characters, the length of "Group\", so "Group\Admins" gives
            // "Admins"; callers pass only sections whose Type is "group".
            return sectionName.Remove(0, PrefixGroup.Length);
        }

        /// <summary>
        /// Gets the 2FA settings section name for the provided domain name and type
        /// </summary>
        /// <param name="domainName">domain name</param>
        /// <param name="type">type of credentials (group, localuser or domainuser) as string</param>
        /// <returns>section name as string</returns>
        private static string GetSectionName(string domainName, string type) {
            // Maps the two accepted type strings to prefixes; anything else throws
            // ArgumentException, which both callers, Enable and Remove, catch and log.
            switch (type) {
                case "user":
                    return GetUserSectionName(domainName);
                case "group":
                    return GetGroupSectionName(domainName);
                default:
                    throw new ArgumentException("invalid value for type: " + type);
            }
        }

        /// <summary>
        /// Gets the 2FA settings section name for the provided username
        /// </summary>
        /// <param name="domainName">username as string</param>
        /// <returns>section name as string</returns>
        private static string GetUserSectionName(string domainName) {
            // Uses the same formatting as the lookup in GetEnabledStatus, so enabling and checking
            // the same input resolve to the same section.
            return PrefixUser + TwoFactorMember.GetFormattedDomainName(domainName);
        }

        /// <summary>
        /// Gets the 2FA settings section name for the provided group name
        /// </summary>
        /// <param name="domainName">group name as string</param>
        /// <returns>section name as string</returns>
        private static string GetGroupSectionName(string domainName) {
            // Group names go through the same formatting as user names, with only the prefix
            // differing.
            return PrefixGroup + TwoFactorMember.GetFormattedDomainName(domainName);
        }

        #endregion
    }
}
