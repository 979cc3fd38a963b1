/*
 * Sends an SMS by issuing an HTTP GET to a fixed proxy URL that carries the receiver, the
 * URL-encoded text and the configured sender ID as query parameters. The static constructor adds
 * TLS 1.2 to the process-wide protocol set before any send, and TrySendSms validates its input,
 * then reports success or failure through its return value and error text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using log4net;
using log4net.Core;
using log4net.Util.TypeConverters;
using Newtonsoft.Json;

namespace TwoFactor.Common.SmsProvider
{
    class CustomSmsProviderMessage
    {
        private static readonly ILog log;

        static CustomSmsProviderMessage()
        {
            log = LogManager.GetLogger("CustomSmsProviderMessage");
            try
            {
                // The |= keeps protocols already enabled; the setting affects every
                // ServicePointManager connection in the process.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException ex)
            {
                log.Error($"An error occurred while enabling TLS 1.2 support", ex);
            }
        }

        internal static bool IsEndpointAvailable(out string result)
        {
            result = "";
            return true;
        }

        internal static bool TrySendSms(TalteriaSmsConfiguration smsConfig, string to, string message, out string error)
        {
            // Missing arguments throw, while validation and network failures are returned as false
            // with a message in error.
            if (smsConfig == null) throw new ArgumentException("SMS Provider's configuration is null.");
            if (string.IsNullOrEmpty(to)) throw new ArgumentException("SMS Provider's receiver phone number is empty.");
            if (string.IsNullOrEmpty(message)) throw new ArgumentException("message is empty.");

            error = "";
            try
            {
                if (!smsConfig.IsValidSenderId)
                {
                    error = "Twilio account ID is invalid: " + smsConfig.SenderId;
                    return false;
                }
                if (!SmsConfiguration.IsValidInternationalPhoneNumber(to))
                {
                    error = "User phone number " + to + " does not comply with E.164 format for international phone numbers.";
                    return false;
                }

                // UrlEncode turns a leading + into %2b, so +15551234567 arrives as %2b15551234567
                // rather than being read as a space.
                string receiver = HttpUtility.UrlEncode(to);
                string text = HttpUtility.UrlEncode(message);
                string url =
                    $"https://smsproxy.example/sms/send?recipient={receiver}&text={text}&context={smsConfig.SenderId}";
                using (var httpClient = new HttpClient()) 
                {
                    try
                    {
                        // Blocks until the request completes; a non-success HTTP status throws
                        // into the catch below, and any successful response body is only logged.
                        var response = httpClient.GetStringAsync(url).Result;
                        log.Debug($"Sending sms to {to} ; result is:{response}");
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Error when sending sms to {to}", ex);
                        error = ex.Message;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"An error occured while sending verification code via SMS to " + to, ex);
                error = ex.Message;
                return false;
            }

            return true;
        }
    }
}
