/*
 * Sends text messages through the Twilio REST API and probes whether the API endpoint answers. The
 * static constructor adds TLS 1.2 to the process-wide ServicePointManager protocols before either
 * method runs. TrySendSms throws on missing arguments and returns false with a readable error for
 * invalid settings or failed calls. It configures the global TwilioClient with the given
 * credentials on every send.
 */
using log4net;
using System;
using System.Net;
using Twilio;
using Twilio.Exceptions;
using Twilio.Http;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace TwoFactor.Common
{
    internal static class TwilioMessage
    {
        static private readonly ILog log = LogManager.GetLogger(nameof(TwilioMessage));

        static TwilioMessage() // initialize default
        {
            // By default, .net framework 4 use : SSL3 and TLS 1.0 version.
            //SSL 3.0 support is disabled by default due to SSL certificate issues.
            //https://www.twilio.com/blog/upgrade-tls-1-2-in-net-languages-and-applications
            try
            {
                // The |= keeps protocols already enabled and adds TLS 1.2. The setting applies to
                // every HTTP connection in the application domain, not just these calls.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; //use TLS 1.2, this version of TLS is available in .NET 4.6
            }
            catch (NotSupportedException e) // if not OS version part of the allowed protocols...
            {
                //TLS 1.2 not supported by OS
                log.Error("An error occured while enabling TLS 1.2 support");
                log.Error(e);
            }
        }

        /// <summary>
        ///     Try to sent a one-time password via SMS using a Twilio configuration.
        /// </summary>
        /// <remarks>
        ///     https://www.twilio.com/docs/sms/api/message-resource
        /// </remarks>
        /// <param name="twilio"></param>
        /// <returns></returns>
        internal static bool TrySendSms(TwilioConfiguration twilio, string to, string message, out string error)
        {
            // Missing arguments throw instead of returning false, so callers see argument problems
            // and configuration problems through different paths.
            if (twilio == null)
            {
                throw new ArgumentException("Twilio configuration is null.");
            }
            if (string.IsNullOrEmpty(to))
            {
                throw new ArgumentException("Twilio receiver phone number is empty.");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("message is empty.");
            }

            // The out parameter must be set before any return, and it stays empty on success.
            error = "";


            MessageResource r;
            try
            {
                // Checks run in order and only the first failure is reported, before any network
                // call is made.
                if (!twilio.IsValidAccountId)
                {
                    error = "Twilio account ID is invalid: " + twilio.AccountId;
                    return false;
                }

                if (!twilio.IsValidAuthToken)
                {
                    error = "Twilio authentication token is invalid: " + twilio.AuthToken;
                    return false;
                }

                if (!twilio.IsValidPhoneNumber)
                {
                    error = "Twilio phone number " + twilio.PhoneNumber + " does not comply with E.164 format for international phone numbers.";
                    return false;
                }

                if (!SmsConfiguration.IsValidInternationalPhoneNumber(to))
                {
                    error = "User phone number " + to + " does not comply with E.164 format for international phone numbers.";
                    return false;
                }
                 
                // Init replaces the credentials of the static client, so each send uses the
                // configuration passed in rather than an earlier one.
                TwilioClient.Init(twilio.AccountId, twilio.AuthToken);
                var from = new PhoneNumber(twilio.PhoneNumber);

                // The nulls leave those optional positional parameters at their defaults. r.Sid is
                // the identifier the service assigns, and it is only logged.
                r = MessageResource.Create(new PhoneNumber(to), null, from, null, message);

                log.Debug("Twilio message sent to: "  + to + " with ID: " + r.Sid);
            }
            catch (ApiException e)
            {
                log.Error("An error occured while sending verification code via SMS to " + to);
                log.Error(e);
                // The status comes from the last response recorded by the shared client's HTTP
                // client and is only logged.
                var httpResponse = TwilioClient.GetRestClient().HttpClient.LastResponse;
                var httpStatusCode = httpResponse.StatusCode;
                log.Error("HTTP response: " + httpStatusCode.ToString());
                //https://www.twilio.com/docs/usage/troubleshooting/twilio-csharp-ssl-connection-errors
                //Check that your SSL connection is correctly configured to use TLS 1.2 or later.To test this type of problem, use the API Explorer https://www.twilio.com/console/api-explorer to perform a request.
                error = e.Message + "\n\nCode: " + e.Code + "\nMore information: " + e.MoreInfo;
                return false;
            }
            catch (Exception e)
            {
                log.Error("An error occured while sending verification code via SMS to " + to);
                log.Error(e);
                error = e.Message;
                return false;
            }
            return true;
        }

        internal static bool IsEndpointAvailable(out string result)
        {
            result = "";
            // A separate HTTP client is used, so the probe needs no credentials and does not
            // depend on Init.
            var httpClient = new SystemNetHttpClient();
            // Only the host on port 8443 is requested. Success means an HTTP 200 answer; anything
            // else, or an exception, returns false with the reason in result.
            var request = new Request( HttpMethod.Get, "https://api.twilio.com:8443");
            Response response=null;
            try
                {
                    response = httpClient.MakeRequest(request);
                }
            catch(Exception e)
            {
                log.Error("An error occured while checking Twilio endpoint connectivity");
                log.Error(e);
                result = e.Message;
                return false;
            }
            // The null-conditional also covers a null response, which then fails with an empty
            // status in the message.
            if (response?.StatusCode == HttpStatusCode.OK)
                {
                log.Debug("Twilio endpoint connectivity has been established");
                return true;
                }
            log.Error("An error occured while checking Twilio endpoint connectivity");
            log.Error("Request returned HTTP error code: " + response?.StatusCode);
            result = "Request returned HTTP error code: " + response?.StatusCode;
            return false;
        }
    }
}
