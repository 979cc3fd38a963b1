/*
 * Exposes the SMS request period in hours and the threshold as validated integers on top of
 * TwoFaRequestFileSettings. The constructor loads the settings file and replaces a missing,
 * non-numeric or non-positive value with its default, saving that correction at once. Save copies
 * both properties back into the INI values and writes the file.
 */
using log4net;
using System;


namespace TwoFactor.Common
{
    /// <summary>
    ///     2FA request settings wrapper.
    /// </summary>
    internal class TwoFaRequestSettings
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(TwoFaRequestSettings));

        /// <summary>
        /// These defaults are used both for a new settings file and to replace invalid stored
        /// values.
        /// </summary>
        internal const int DefaultPeriod = 24;
        internal const int DefaultThreashold = 6;

        private TwoFaRequestFileSettings settings;

        /// <summary>
        ///     Two-factor authentication SMS sending period in hours.
        /// </summary>
        internal int Period { get; set; }

        /// <summary>
        ///     Two-factor authentication SMS sending threashold.
        /// </summary>
        internal int Threashold { get; set; }


        /// <summary>
        ///     Constructor for TwoFaRequestSettingsFile.
        /// </summary>
        /// <param name="userDesktopFilesPath"></param>
        internal TwoFaRequestSettings(string userDesktopFilesPath)
        {
            if (string.IsNullOrEmpty(userDesktopFilesPath))
            {
                throw new ArgumentException("userdesktop files path is null or empty");
            }

            // Load rethrows parse errors, so a corrupt settings file makes this constructor throw.
            settings = TwoFaRequestFileSettings.Load(userDesktopFilesPath);
            
            int period;
            // Example: "0", "-3" or "abc" becomes 24 and is written back immediately. If both
            // values are invalid, the file is saved twice.
            if (!int.TryParse(settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Period], out period) || period <= 0)
            {
                period = DefaultPeriod;
                log.Debug("Resetting Two-factor authentication period: " + period.ToString());
                settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Period] = period.ToString();
                settings.Save();
            }
            log.Debug("Two-factor authentication period: " + period.ToString());

            int threashold;
            if (!int.TryParse(settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Threashold], out threashold) || threashold <= 0)
            {
                threashold = DefaultThreashold;
                log.Debug("Resetting Two-factor authentication threshold: " + threashold.ToString());
                settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Threashold] = threashold.ToString();
                settings.Save();
            }
            log.Debug("Two-Factor authentication threshold: " + threashold.ToString());

            Period = period;
            Threashold = threashold;
        }

        /// <summary>
        ///     Save 2FA request settings to file.
        /// </summary>
        internal void Save()
        {
            // Zero and negative values are replaced by the default, as in the constructor.
            if (Period <= 0)
            {
                Period = DefaultPeriod;
                settings.Save();
            }

            // The new period reaches disk only through the final settings.Save call below.
            settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Period] = Period.ToString();
            log.Debug("Saving 2FA request setting period: " + Period.ToString());

            if (Threashold <= 0)
            {
                Threashold = DefaultThreashold;
            }

            settings.Values[TwoFaRequestFileSettingsSection.Global][TwoFaRequestFileSettingsKey.Threashold] = Threashold.ToString();
            log.Debug("Saving 2FA request setting threshold: " + Threashold.ToString());


            // One write covers both values. A lock timeout or write error inside it is only
            // logged, so Save reports no failure.
            settings.Save();
        }     
    }
}
