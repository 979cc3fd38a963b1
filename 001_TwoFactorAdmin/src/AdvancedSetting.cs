using System;
using System.Collections.Generic;
using System.Globalization;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    /// <summary>
    /// A setting from the Advanced Settings tab.
    /// </summary>
    internal abstract class AdvancedSetting
    {
        /// <summary>
        /// Category of the setting.
        /// </summary>
        protected AdvancedSettingCategory Category { get; private set; }

        /// <summary>
        /// Key of the setting.
        /// </summary>
        protected AdvancedSettingKey Key { get; private set; }

        /// <summary>
        /// Title of the setting.
        /// </summary>
        internal string Title { get; private set; }

        /// <summary>
        /// Description of the setting.
        /// </summary>
        internal string Description { get; private set; }

        /// <summary>
        /// Current value of the setting.
        /// </summary>
        internal string Value { get; set; }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="category">The category of the setting.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="title">A human-readable title.</param>
        /// <param name="description">A description.</param>
        /// <param name="value">The value of the setting.</param>
        /// <exception cref="ArgumentException">If the title is <code>null</code> or empty.</exception>
        internal AdvancedSetting(AdvancedSettingCategory category, AdvancedSettingKey key, string title, string description, string value)
        {
            // Only the title is required. The description and value may be null.
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException("title is null or empty");
            }

            this.Category = category;
            this.Key = key;
            this.Title = title;
            this.Description = description;
            this.Value = value;
        }

        /// <summary>
        /// Returns the setting for a category of settings.
        /// </summary>
        /// <param name="category">The category of settings to return.</param>
        /// <returns>The list of settings with the given category.</returns>
        internal static List<AdvancedSetting> GetSettings(AdvancedSettingCategory category)
        {
            // Every branch that returns replaces this list. It is only a placeholder.
            List<AdvancedSetting> settings = new List<AdvancedSetting>();

            switch (category)
            {
                case AdvancedSettingCategory.Product:
                    settings = GetProductSettings();
                    break;
                case AdvancedSettingCategory.Security:
                    settings = GetSecuritySettings();
                    break;
                default:
                    // A new category value must get a case here, or asking for its settings
                    // throws.
                    throw new ArgumentException("Unknown settings category '" + category.ToString() + "'");
            }

            return settings;
        }

        /// <summary>
        /// Returns the product advanced settings.
        /// </summary>
        /// <returns>A list of settings.</returns>
        private static List<AdvancedSetting> GetProductSettings()
        {
            List<AdvancedSetting> settings = new List<AdvancedSetting>();
            // The current values come from the TwoFactorSettings getters. The local default
            // numbers below only fill the %DEFAULT% placeholder in the descriptions.
            TwoFactorSettings twoFactorSettings = new TwoFactorSettings();

            // discrepancy
            int discrepancyValue = 480;
            // For example, a description "Default: %DEFAULT%" becomes "Default: 480". The shown
            // value is the stored discrepancy, not 480.
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.Discrepency, Lang.Translate("twofactor", "discrepancy"), Lang.Translate("twofactor", "discrepancydescription").Replace("%DEFAULT%", discrepancyValue.ToString()), twoFactorSettings.GetDiscrepancy().ToString()));

            // issuer
            settings.Add(new TextAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.Issuer, Lang.Translate("twofactor", "issuer"), Lang.Translate("twofactor", "issuerdescription"), twoFactorSettings.GetIssuer()));

            // validity after first session
            int validityAfterFirstSessionValue = 480;
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.ValidityAfterFirstSession, Lang.Translate("twofactor", "validityafterfirstsession"), Lang.Translate("twofactor", "validityafterfirstsessiondescription").Replace("%DEFAULT%", validityAfterFirstSessionValue.ToString()), twoFactorSettings.GetValidityAfterFirstSession().ToString()));

            // validity before first session
            int validityBeforeFirstSessionValue = 3600;
            // Here the placeholder becomes 3600, while the value is whatever
            // GetValidityBeforeFirstSession returns.
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.ValidityBeforeFirstSession, Lang.Translate("twofactor", "validitybeforefirstsession"), Lang.Translate("twofactor", "validitybeforefirstsessiondescription").Replace("%DEFAULT%", validityBeforeFirstSessionValue.ToString()), twoFactorSettings.GetValidityBeforeFirstSession().ToString()));

            // digits
            int digitsValue = 6;
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.Digits, Lang.Translate("twofactor", "digits"), Lang.Translate("twofactor", "digitsdescription").Replace("%DEFAULT%", digitsValue.ToString()), twoFactorSettings.GetDigits().ToString()));

            // sms message template
            settings.Add(new TextAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.TwilioMessageTemplate, Lang.Translate("twofactor", "smssendcode"), Lang.Translate("twofactor", "smssendcodedescription").Replace("%DEFAULT%", TwoFactorSettings.DefaultMessageTemplate), twoFactorSettings.GetTwilioMessageTemplate()));

            // display domain in app
            settings.Add(new ChoiceSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.DisplayDomainApp, Lang.Translate("V14", "DisplayDomainApp"), Lang.Translate("V14", "DisplayDomainAppDescription"), twoFactorSettings.IsDisplayDomainApp() ? "yes" : "no"));

            // accept not configured users
            settings.Add(new ChoiceSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.AllowNotConfiguredUsers, Lang.Translate("V14", "AllowNotConfiguredUsers"), Lang.Translate("V14", "AllowNotConfiguredUsersDescription"), twoFactorSettings.GetAllowNotConfiguredUsers() ? "yes" : "no"));

            return settings;
        }

        /// <summary>
        /// Returns the security advanced settings.
        /// </summary>
        /// <returns>A list of settings.</returns>
        private static List<AdvancedSetting> GetSecuritySettings()
        {
            List<AdvancedSetting> settings = new List<AdvancedSetting>();
            // Current Period and Threashold are read from a TwoFaRequestSettings built for
            // Product.UserDesktopFilesPath. Save builds its own instance the same way.
            TwoFaRequestSettings twoFaRequestSettings = new TwoFaRequestSettings(Product.UserDesktopFilesPath);

            // period
            int periodValue = 24;
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Security, AdvancedSettingKey.Period, Lang.Translate("V14", "Period"), Lang.Translate("V14", "PeriodDescription").Replace("%DEFAULT%", periodValue.ToString()), twoFaRequestSettings.Period.ToString()));

            // threashold
            int threasholdValue = 6;
            settings.Add(new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Security, AdvancedSettingKey.Threashold, Lang.Translate("V14", "Threashold"), Lang.Translate("V14", "ThreasholdDescription").Replace("%DEFAULT%", threasholdValue.ToString()), twoFaRequestSettings.Threashold.ToString()));

            return settings;
        }

        /// <summary>
        /// Saves the current value as a system setting.
        /// </summary>
        internal void Save()
        {
            // Save dispatches on Category and then Key. Keys not listed under a category are
            // ignored without error.
            switch (this.Category)
            {
                case AdvancedSettingCategory.Product:
                    switch (this.Key)
                    {
                        case AdvancedSettingKey.ValidityBeforeFirstSession:
                            int validityBeforeFirstSession;
                            // A value that does not parse is skipped silently and the stored
                            // setting stays unchanged. Unlike the Security keys, no check for
                            // values above zero is made here.
                            if (int.TryParse(this.Value, out validityBeforeFirstSession))
                            {
                                TwoFactorSettings.SetValidityBeforeFirstSession(validityBeforeFirstSession);
                            }
                            break;
                        case AdvancedSettingKey.ValidityAfterFirstSession:
                            int validityAfterFirstSession;
                            if (int.TryParse(this.Value, out validityAfterFirstSession))
                            {
                                TwoFactorSettings.SetValidityAfterFirstSession(validityAfterFirstSession);
                            }
                            break;
                        case AdvancedSettingKey.Discrepency:
                            int discrepency;
                            if (int.TryParse(this.Value, out discrepency))
                            {
                                TwoFactorSettings.SetDiscrepancy(discrepency);
                            }
                            break;
                        case AdvancedSettingKey.Issuer:
                            // Text values are passed on as they are, with no parsing.
                            TwoFactorSettings.SetIssuer(this.Value);
                            break;
                        case AdvancedSettingKey.Digits:
                            int digits;
                            if (int.TryParse(this.Value, out digits))
                            {
                                TwoFactorSettings.SetDigits(digits);
                            }
                            break;
                        case AdvancedSettingKey.TwilioMessageTemplate:
                            TwoFactorSettings.SetTwilioMessageTemplate(this.Value);
                            break;
                        case AdvancedSettingKey.DisplayDomainApp:
                            // The "yes" or "no" string from ChoiceSetting is passed on unchanged.
                            TwoFactorSettings.SetDisplayDomainApp(this.Value);
                            break;
                        case AdvancedSettingKey.AllowNotConfiguredUsers:
                            TwoFactorSettings.SetAllowNotConfiguredUsers(this.Value);
                            break;
                        default:
                            break;
                    }
                    break;
                case AdvancedSettingCategory.Security:
                    switch (this.Key)
                    {
                        case AdvancedSettingKey.Period:
                            int period;
                            if (int.TryParse(this.Value, out period))
                            {
                                // Zero and negative values are ignored, leaving the stored value
                                // unchanged.
                                if (period > 0)
                                {
                                    // Each key builds and saves its own TwoFaRequestSettings, so
                                    // saving Period and Threashold means two separate saves.
                                    TwoFaRequestSettings twoFaRequestSettings = new TwoFaRequestSettings(Product.UserDesktopFilesPath);
                                    twoFaRequestSettings.Period = period;
                                    twoFaRequestSettings.Save();
                                }
                            }
                            break;
                        case AdvancedSettingKey.Threashold:
                            int threashold;
                            if (int.TryParse(this.Value, out threashold))
                            {
                                if (threashold > 0)
                                {
                                    TwoFaRequestSettings twoFaRequestSettings = new TwoFaRequestSettings(Product.UserDesktopFilesPath);
                                    twoFaRequestSettings.Threashold = threashold;
                                    twoFaRequestSettings.Save();
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks whether the given value is valid for the setting.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>Whether the value is valid.</returns>
        internal abstract bool IsValidValue(string value);
    }

    /// <summary>
    /// An advanced setting that shows a text field.
    /// </summary>
    internal class TextAdvancedSetting : AdvancedSetting
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="category">The category of the setting.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="title">A human-readable title.</param>
        /// <param name="description">A description.</param>
        /// <param name="value">The value of the setting.</param>
        internal TextAdvancedSetting(AdvancedSettingCategory category, AdvancedSettingKey key, string title, string description, string value) : base(category, key, title, description, value) { }

        /// <summary>
        /// Checks whether the given value is valid for a text setting type: It has to be not <code>null</code> or empty.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>Whether the value is valid.</returns>
        internal override bool IsValidValue(string value)
        {
            // Whitespace-only text counts as valid, because only null and "" are rejected.
            return (!string.IsNullOrEmpty(value));
        }
    }

    /// <summary>
    /// An advanced setting that shows a text field and only allows valid values.
    /// </summary>
    internal class PositiveIntegerAdvancedSetting : TextAdvancedSetting
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="category">The category of the setting.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="title">A human-readable title.</param>
        /// <param name="description">A description.</param>
        /// <param name="value">The value of the setting.</param>
        internal PositiveIntegerAdvancedSetting(AdvancedSettingCategory category, AdvancedSettingKey key, string title, string description, string value) : base(category, key, title, description, value) { }

        /// <summary>
        /// Checks whether the given value is valid for a text setting type: It has to be not <code>null</code>, empty, and an integer larger than zero.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>Whether the value is valid.</returns>
        internal override bool IsValidValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            int valueAsInt;
            // The invariant culture with NumberStyles.Integer allows surrounding whitespace and a
            // leading sign. So " 7 " and "+5" pass, while "1,000" and anything above int.MaxValue
            // fail to parse.
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out valueAsInt))
            {
                return false;
            }

            // Both "0" and "-3" parse but are rejected here.
            if (valueAsInt <= 0)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// An advanced setting that shows a means to choose a limited number of choices.
    /// </summary>
    internal class ChoiceSetting : AdvancedSetting
    {
        /// <summary>
        /// The available choices.
        /// </summary>
        internal string[] AvailableChoices = new string[] { "yes", "no" };

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="category">The category of the setting.</param>
        /// <param name="key">The key of the setting.</param>
        /// <param name="title">A human-readable title.</param>
        /// <param name="description">A description.</param>
        /// <param name="value">The value of the setting.</param>
        internal ChoiceSetting(AdvancedSettingCategory category, AdvancedSettingKey key, string title, string description, string value) : base(category, key, title, description, value) { }

        /// <summary>
        /// Checks whether a given value is valid, that is, availableChoices contains value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>Whether the value is valid.</returns>
        internal override bool IsValidValue(string value)
        {
            // A null value matches nothing in the default array and returns false.
            foreach (string c in this.AvailableChoices)
            {
                if (c == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only "yes" and "no" go through the SettingsDefs translation. Any other choice is shown
        /// as it is.
        /// </summary>
        internal string TranslateAvailableChoice(string availableChoice)
        {
            if (availableChoice == "yes" || availableChoice == "no")
            {
                return Lang.Translate("SettingsDefs", availableChoice);
            }
            else
            {
                return availableChoice;
            }
        }
    }
}
