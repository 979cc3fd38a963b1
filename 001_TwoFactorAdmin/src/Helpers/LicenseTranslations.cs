/*
 * Turns the current license state (UnifiedLicense.Current) into translated status lines for the
 * admin UI. GetStatusText picks a message per LicenseStatus. For a valid license it builds trial,
 * activation, rehost or expiry wording, and for an unreadable file it falls back to the license
 * API response code. GetSupportStatusText describes the support period of the TwoFA product.
 * GetActivationFailureText maps an ActivationResult to an error message. GetRehostedAt pulls the
 * rehost timestamp out of the license notice text.
 */
using OneLicense;
using System;
using System.IO;
using System.Linq;
using TwoFactor.Common;

namespace TwoFactor.Admin.Helpers
{
    internal static class LicenseTranslations
    {
        /// <summary>
        /// Marker searched for in the license notice. The rehost timestamp follows it directly.
        /// </summary>
        private const string RehostedAtSearchString = "Rehosted at ";

        /// <summary>
        /// Returns a string corresponding to the <see cref="LicenseStatus"/>.
        /// </summary>
        internal static string GetStatusText()
        {
            var text = "";
            switch (UnifiedLicense.Current.Status)
            {
                case LicenseStatus.Ok:

                    // The database is valid.
                    if (!UnifiedLicense.Current.Products.ContainsKey(UnifiedLicense.Current.Model))
                    {
                        text = Lang.Translate("V14", "FailureWrongSoftware");
                    }
                    else
                    {
                        if (UnifiedLicense.Current.GetIsTrial())
                        {
                            // The %DAYS% placeholder is replaced with the remaining trial day
                            // count.
                            text = Lang.Translate("twofactor", "licensetrial").Replace("%DAYS%", "" +
                                UnifiedLicense.Current.GetTrialRemainingDays());
                        }
                        else
                        {
                            var rehostedAt = GetRehostedAt();

                            // The "activated" text is set only for a TwoFA product without an
                            // expiry date (Expires == DateTime.MinValue) and no rehost notice.
                            // Otherwise text stays empty, and the appended parts below start with
                            // a space.
                            if (UnifiedLicense.Current.TryGetProduct("TwoFA", out var product) && product.Expires == DateTime.MinValue && string.IsNullOrEmpty(rehostedAt))
                            {
                                text = Lang.Translate("twofactor", "licenseactivated");
                            }

                            // A rehost notice takes precedence over the expiry date. Only one of
                            // the two is appended.
                            if (!string.IsNullOrWhiteSpace(rehostedAt))
                            {
                                text += " " + Lang.Translate("V16", "ComputerRehostedAt").Replace("%REHOSTEDAT%", rehostedAt) + ".";

                            }
                            else if (!UnifiedLicense.Current.GetIsTrial() && product != null && product.Expires > DateTime.MinValue)
                            {
                                // Appends the product expiry formatted as yyyy-MM-dd after the
                                // translated prefix.
                                text += string.Format(" {0} {1:yyyy-MM-dd}.", Lang.Translate("V8", "m273"), product.Expires);
                            }
                        }
                    }
                    break;
                case LicenseStatus.BadFileType:
                    text = Lang.Translate("V14", "FailureWrongFileType");
                    break;
                case LicenseStatus.BadFile:

                    // The file is not readable.
                    if (File.Exists(UnifiedLicense.Current.LicenseFilePath))
                    {
                        text = Lang.Translate("V14", "FailureReadingFile");
                    }
                    else
                    {
                        var responseCode = LicenseApiResponse.Get("TwoFA");
                        switch (responseCode)
                        {
                            case "LI-TR-TOO-MANY-TRIALS":
                                text = Lang.Translate("twofactor", "toomanytriallicenses");
                                break;
                            case "LI-CK-UNKNOWN-HARDWARE-HASH":
                                text = Lang.Translate("V14", "FailureInvalidHardware");
                                break;
                            default:
                                text = Lang.Translate("V14", "FailureReadingFile");
                                break;
                        }

                        // Any non-empty response code is appended in parentheses, even when it
                        // matched no case. For example, "LI-TR-TOO-MANY-TRIALS" gives the
                        // too-many-trials text followed by " (LI-TR-TOO-MANY-TRIALS)".
                        if (!string.IsNullOrEmpty(responseCode))
                        {
                            text += $" ({responseCode})";
                        }
                    }
                    break;
                case LicenseStatus.BadSignature:
                    text = Lang.Translate("V14", "FailureInvalidSignature");
                    break;
                case LicenseStatus.UnknownHardwareHash:
                    text = Lang.Translate("V14", "FailureInvalidHardware");
                    break;
                case LicenseStatus.RegistryCorrupted:
                    text = Lang.Translate("V14", "FailureRegistryCorrupted");
                    break;
                case LicenseStatus.ConnectionFailedWithLicensePortalDuringActivation:
                    text = Lang.Translate("V18", "FailureLicensePortalConnectivity");
                    break;
                // Any other status gives the generic invalid-license text.
                default:
                    text = Lang.Translate("twofactor", "licenseinvalid");
                    break;
            }

            return text;
        }

        /// <summary>
        /// Returns a string corresponding to the support status.
        /// </summary>
        internal static string GetSupportStatusText()
        {
            var text = "";
            // Returns an empty string when there is no TwoFA product or the license is a trial.
            if (UnifiedLicense.Current.TryGetProduct("TwoFA", out var product) && !UnifiedLicense.Current.GetIsTrial())
            {
                if (UnifiedLicense.Current.TryGetSupport("TwoFA", out var support))
                {
                    // Near or past expiry, a common prefix is followed by the expired message or
                    // the expiring message with the support end date in yyyy-MM-dd. Otherwise only
                    // the end date is shown.
                    if (UnifiedLicense.Current.GetIsSupportSoonOrAlreadyExpired())
                    {
                        text = Lang.Translate("V8", "m52") + " ";

                        if (UnifiedLicense.Current.GetIsSupportExpired())
                            text += Lang.Translate("V12", "lic11")
                                .Replace("%PRODUCTLONG%", Product.Name + " 2FA Authentication");
                        else
                            text += Lang.Translate("V12", "lic12")
                                .Replace("%PRODUCTLONG%", Product.Name + " 2FA Authentication")
                                .Replace("%DATE%", support.Expires.ToString("yyyy-MM-dd"));
                    }
                    else
                    {
                        text = Lang.Translate("V6", "m80") + ": " + support.Expires.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    // A licensed product with no support entry gets the same prefix plus the
                    // no-support message.
                    text = Lang.Translate("V8", "m52") + " " +
                           Lang.Translate("V14", "NoSupportActivated")
                               .Replace("%PRODUCTLONG%", Product.Name + " 2FA Authentication");
                }
            }

            return text;
        }

        /// <summary>
        /// Returns text corresponding to the activation result.
        /// </summary>
        internal static string GetActivationFailureText(ActivationResult result)
        {
            // Each handled ActivationResult maps to one message. Unlisted results fall back to the
            // invalid-license-file text.
            switch (result)
            {
                case ActivationResult.BadFileType:
                    return Lang.Translate("V14", "FailureWrongFileType");
                case ActivationResult.BadFile:
                    return Lang.Translate("V14", "FailureReadingFile");
                case ActivationResult.BadSignature:
                    return Lang.Translate("V14", "FailureInvalidSignature");
                case ActivationResult.UnknownHardwareHash:
                    return Lang.Translate("V14", "FailureInvalidHardware");
                case ActivationResult.WrongSoftware:
                    return Lang.Translate("V14", "FailureWrongSoftware");
                case ActivationResult.TooManyTrialLicenses:
                    // The too-many-trials text and the buy-license text are joined with a CRLF, so
                    // they show on two lines.
                    return Lang.Translate("twofactor", "toomanytriallicenses") + "\r\n" + Lang.Translate("twofactor", "buylicense");
                case ActivationResult.ExpiredTrial:
                    return Lang.Translate("twofactor", "expiredtrial");
                default:
                    return Lang.Translate("twofactor", "invalidlicensefile");
            }
        }

        private static string GetRehostedAt()
        {
            // Returns "" when the notice is blank or has no marker. Otherwise it returns the
            // fixed-width text right after the marker.
            if (!string.IsNullOrWhiteSpace(UnifiedLicense.Current.Notice) && UnifiedLicense.Current.Notice.Contains(RehostedAtSearchString))
            {
                // Takes exactly as many characters as the pattern "yyyy-MM-dd hh:mm:ss" has (19),
                // starting just after the marker.
                return UnifiedLicense.Current.Notice.Substring(UnifiedLicense.Current.Notice.IndexOf(RehostedAtSearchString) + RehostedAtSearchString.Length, "yyyy-MM-dd hh:mm:ss".Length);
            }

            return "";
        }
    }
}
