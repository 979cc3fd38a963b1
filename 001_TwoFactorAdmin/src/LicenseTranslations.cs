/*
 * Turns the current license state, or the outcome of an activation attempt, into a localized
 * message for the user. GetStatusText reads UnifiedLicense.Current on every call and, for some
 * statuses, also checks the product list, the trial state, whether the license file exists and the
 * last recorded API error code. GetActivationFailureText maps an activation result straight to
 * text. All text comes from Lang.Translate as a section and key pair, and neither method keeps any
 * state.
 */
using System.IO;
using OneLicense;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    static class LicenseTranslations
    {
        /// <summary>
        /// An Ok status alone does not give the activated message: the license must also list the
        /// current model among its products, and a trial license gets its own text.
        /// </summary>
        internal static string GetStatusText()
        {
            string message = "";
            switch (UnifiedLicense.Current.Status)
            {
                case LicenseStatus.Ok:
                    // Products is keyed by model, so a valid license for another product reports
                    // wrong software instead of success.
                    if (!UnifiedLicense.Current.Products.ContainsKey(UnifiedLicense.Current.Model))
                    {
                        message = Lang.Translate("V14", "FailureWrongSoftware");
                    }
                    else if (UnifiedLicense.Current.GetIsTrial())
                    {
                        // The %DAYS% placeholder takes the remaining trial days, so 12 remaining
                        // days puts "12" into the translated sentence.
                        message = Lang.Translate("twofactor", "licensetrial").Replace("%DAYS%", UnifiedLicense.Current.GetTrialRemainingDays().ToString() ?? "");
                    }
                    else
                    {
                        message = Lang.Translate("twofactor", "licenseactivated");
                    }
                    break;
                case LicenseStatus.WrongProductNamespace:
                    message = Lang.Translate("V14", "FailureWrongFileType");
                    break;
                case LicenseStatus.FileIntegrationFailed:
                    // A file that exists but failed to integrate is reported as a read failure;
                    // when the file is absent, the reason comes from the API response recorded
                    // under "TwoFA".
                    if (File.Exists(UnifiedLicense.Current.LicenseFilePath))
                    {
                        message = Lang.Translate("V14", "FailureReadingFile");
                    }
                    else
                    {
                        string apiErrorCode = LicenseApiResponse.Get("TwoFA");
                        // Only two API codes get specific text; any other code, including an empty
                        // one, falls back to the generic read failure.
                        switch(apiErrorCode)
                        {
                            case "LI-TR-TOO-MANY-TRIALS":
                                message = Lang.Translate("twofactor", "toomanytriallicenses");
                                break;
                            case "LI-CK-UNKNOWN-HARDWARE-HASH":
                                message = Lang.Translate("V14", "FailureInvalidHardware");
                                break;
                            default:
                                message = Lang.Translate("V14", "FailureReadingFile");
                                break;
                        }
                        // A non-empty code is appended in parentheses, e.g.
                        // "(LI-CK-UNKNOWN-HARDWARE-HASH)", so the raw code is visible even when
                        // the text is generic.
                        if (!string.IsNullOrEmpty(apiErrorCode))
                        {
                            message += $" ({apiErrorCode})";
                        }
                    }
                    break;
                case LicenseStatus.FileIntegrationInvalidSignature:
                    message = Lang.Translate("V14", "FailureInvalidSignature");
                    break;
                case LicenseStatus.InvalidHardwareId:
                    message = Lang.Translate("V14", "FailureInvalidHardware");
                    break;
                case LicenseStatus.RegistryIntegrationFailed:
                    message = Lang.Translate("V14", "FailureRegistryCorrupted");
                    break;
                // Any status not handled above, reaching this branch, is shown as an invalid
                // license.
                default:
                    message = Lang.Translate("twofactor", "licenseinvalid");
                    break;
            }
            return message;
        }

        internal static string GetActivationFailureText(ActivationResult result)
        {
            switch (result)
            {
                case ActivationResult.WrongProductNamespace:
                    return Lang.Translate("V14", "FailureWrongFileType");
                case ActivationResult.FileIntegrationFailed:
                    return Lang.Translate("V14", "FailureReadingFile");
                case ActivationResult.FileIntegrationInvalidSignature:
                    return Lang.Translate("V14", "FailureInvalidSignature");
                case ActivationResult.InvalidHardwareId:
                    return Lang.Translate("V14", "FailureInvalidHardware");
                case ActivationResult.WrongModel:
                    return Lang.Translate("V14", "FailureWrongSoftware");
                case ActivationResult.HardwareTrialLimit:
                    // The trial-limit text is followed on a new line (CRLF) by the buy-license
                    // prompt.
                    return Lang.Translate("twofactor", "toomanytriallicenses") + "\r\n" + Lang.Translate("twofactor", "buylicense");
                case ActivationResult.UtcTrialExpiration:
                    return Lang.Translate("twofactor", "expiredtrial");
                case ActivationResult.InvalidLicenseFile:
                // InvalidLicenseFile and any result not listed above share the same invalid-file
                // message.
                default:
                    return Lang.Translate("twofactor", "invalidlicensefile");
            }
        }
    }
}
