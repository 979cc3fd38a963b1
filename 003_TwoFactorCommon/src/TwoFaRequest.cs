/*
 * Tracks how many SMS codes one user has been sent and when that count started, persisted in a
 * per-user INI file through TwoFaRequestFile. The constructor loads the file and repairs a missing
 * or invalid user name, count or date, writing each correction back at once. Increment and Reset
 * update both the properties and the file. Get builds one instance per INI file found in a folder.
 * Dates are stored as UTC text in the form yyyy/MM/dd HH:mm:ss.
 */
using IniParser.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TwoFactor.Common
{
    /// <summary>
    ///     2FA request for a specific user.
    /// </summary>
    internal class TwoFaRequest
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(TwoFaRequest));
        private TwoFaRequestFile twoFaRequestFile;

        /// <summary>
        ///     User name, e.g.: domain.com\username or username.
        /// </summary>
        internal string DomainName { get; set; }
        /// <summary>
        ///     Number of SMS sent.
        /// </summary>
        internal int Requests { get; set; }
        /// <summary>
        ///     Date at which the first SMS was sent.
        /// </summary>
        internal DateTime Since { get; set; }

        /// <summary>
        ///     Load 2FA requests file for the specific user.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="twoFaRequestPath"></param>
        internal TwoFaRequest(string domainName, string twoFaRequestPath)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentException("username is null or empty");
            }
            if (string.IsNullOrEmpty(twoFaRequestPath))
            {
                throw new ArgumentException("2FA request path is null or empty");
            }

            // Load returns null when the file cannot be locked or an error escapes, and the
            // constructor turns that into an exception.
            twoFaRequestFile = TwoFaRequestFile.Load(domainName, twoFaRequestPath);
            if (twoFaRequestFile == null)
            {
                throw new Exception("Failed to parse 2FA requests file for user: " + domainName);
            }
                
            // Values already holds defaults merged with the file, so these keys exist even for a
            // new user.
            var domainNameValue = twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Login];
            // The comparison is case-sensitive, so a stored name that differs only in case is
            // rewritten too.
            if (string.IsNullOrEmpty(domainNameValue) || !domainNameValue.Equals(domainName))
            {
                log.Debug("Resetting 2FA requests domain name: " + domainName);
                twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Login] = domainName;
                twoFaRequestFile.Save();
            }

            int requests;
            var requestsValue = twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Requests];
            // Example: "abc" or "-2" becomes 0, which is saved at once. Each repair in this
            // constructor triggers its own write.
            if (!int.TryParse(requestsValue, out requests) || requests < 0)
            {
                requests = 0;
                log.Debug("Resetting 2FA requests count for user: " + domainName);
                twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Requests] = requests.ToString();
                twoFaRequestFile.Save();
            }

            DateTime since;
            var sinceValue = twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Since];
            // Only the exact format parses. On failure, DateTime.MinValue is stored, written as
            // "0001/01/01 00:00:00".
            if (!DateTime.TryParseExact(sinceValue, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out since))
            {
                since = DateTime.MinValue;
                log.Debug("Resetting 2FA requests date for user: " + domainName);
                twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Since] = since.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                twoFaRequestFile.Save();
            }

            DomainName = domainName;
            Requests = requests;
            // SpecifyKind marks the parsed value as UTC without shifting it, matching Increment,
            // which stores DateTime.UtcNow.
            Since = DateTime.SpecifyKind(since, DateTimeKind.Utc);
            log.Debug("Domain name: " + DomainName);
            log.Debug("Requests: " + Requests.ToString());
            log.Debug("Since: " + Since.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        /// <summary>
        ///     Increment the user requests counter and update the 2FA requests file.
        /// </summary>
        internal void Increment()
        {
            // Increment current requests value
            Requests++;
            twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Requests] = Requests.ToString();
            // Since is set only when the count goes from 0 to 1, so it marks the start of the
            // counted run; counts going 1 to 2 or 2 to 3 leave it unchanged.
            if (Requests == 1)
            {
                // Update since date
                Since = DateTime.UtcNow;
                twoFaRequestFile.Values[TwoFaRequestFileSection.Global][TwoFaRequestFileKey.Since] = Since.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            twoFaRequestFile.Save();
        }

        /// <summary>
        ///     Reset the user requests counter and delete the 2FA requests file.
        /// </summary>
        internal void Reset()
        {
            // Since is left unchanged in memory. The next Increment sets it again because the
            // count restarts at 1, and its Save recreates the file.
            twoFaRequestFile.Delete();
            Requests = 0;
        }


        /// <summary>
        ///     Retrieve the 2FA requests user files.
        /// </summary>
        /// <param name="twoFaRequestPath"></param>
        /// <returns></returns>
        internal static List<TwoFaRequest> Get(string twoFaRequestPath)
        {
            log.Debug("2FA request path: " + twoFaRequestPath);
            List<TwoFaRequest> twoFaRequests = new List<TwoFaRequest>();
            try
            {
                foreach (string fileName in Directory.GetFiles(twoFaRequestPath, "*.ini", SearchOption.TopDirectoryOnly))
                {
                    // Example: folder "C:\req" and file "C:\req\CORP__alice.ini" give
                    // "CORP__alice.ini", then "CORP__alice", then "CORP\alice", reversing the name
                    // mapping in TwoFaRequestFile.Load. The +1 assumes the folder path has no
                    // trailing separator.
                    var domainName = fileName.Substring(twoFaRequestPath.Length + 1);
                    domainName = domainName.Remove(domainName.Length - ".ini".Length);
                    domainName = domainName.Replace("__", "\\");
                    log.Debug("Domain name: " + domainName);
                    var twoFaRequest = new TwoFaRequest(domainName, twoFaRequestPath);
                    twoFaRequests.Add(twoFaRequest);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by a single user's constructor, ends the
                // scan and returns the entries gathered so far.
                log.Error("An error occurred while retrieving lockout entries", e);
            }
            return twoFaRequests;
        }
    }
}
