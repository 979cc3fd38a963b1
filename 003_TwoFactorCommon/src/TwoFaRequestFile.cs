/*
 * Stores one user's request count in an INI file whose name is derived from the user name. Load
 * starts from default values and merges any existing file over them, and Save writes Values back,
 * so keys absent from the file keep their defaults. Both take a named system mutex derived from
 * the path's hash code and wait at most five seconds. On timeout, Load returns null, while Save
 * writes nothing and only logs. Callers edit Values directly and then call Save.
 */
using IniParser;
using IniParser.Model;
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace TwoFactor.Common
{
    /// <summary>
    ///     2FA request INI file sections.
    /// </summary>
    internal class TwoFaRequestFileSection
    {
        internal const string Global = "Global";
    }

    /// <summary>
    ///     2FA request INI file keys.
    /// </summary>
    internal class TwoFaRequestFileKey
    {
        /// <summary>
        /// The constant name differs from the stored text: Login is written as the key "Username".
        /// </summary>
        internal const string Login = "Username";
        internal const string Requests = "Requests";
        internal const string Since = "Since";
    }

    /// <summary>
    ///     2FA request INI file.
    /// </summary>
    internal sealed class TwoFaRequestFile
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(TwoFaRequestFile));
        private FileIniDataParser parser;
        private string filePath;

        internal IniData Values;

        /// <summary>
        ///     Save 2FA request from current file.
        /// </summary>
        internal void Save()
        {
            // Save creates the folder and a blank index.html if either is missing, so the first
            // save for a new user works in an empty location. An existing index.html is left
            // untouched.
            var directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);                
            }
            var index = Path.Combine(directory, "index.html");
            if (!File.Exists(index))
            {
                File.WriteAllText(index, "<html><head></head><body></body></html>");
            }
            // The Global\ prefix makes the mutex visible across sessions. Processes share the lock
            // only when GetHashCode yields the same number for the path in each of them.
            var mutexName = "Global\\TwoFa Request User File " + filePath.GetHashCode();

            using (var mutex = new Mutex(false, mutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(5), false))
                {
                    try
                    {
                        parser.WriteFile(filePath, Values, Encoding.UTF8);
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occurred while saving 2FA requests user file: " + filePath, e);
                    }
                    finally
                    {
                        // Release happens in finally, so a failed write does not leave the mutex
                        // held. Write errors are only logged, and Save returns no result to the
                        // caller.
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to 2FA requests user file: " + filePath);
                }
            }

        }

        /// <summary>
        ///     Delete 2FA request file.
        /// </summary>
        internal void Delete()
        {
            // File.Delete raises no error when the file itself is absent.
            File.Delete(filePath);
        }

        /// <summary>
        ///     Load 2FA request for a specific user,
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="twoFaRequestsPath"></param>
        /// <returns></returns>
        internal static TwoFaRequestFile Load(string domainName, string twoFaRequestsPath)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                throw new ArgumentException("username is null or empty");
            }
            if (string.IsNullOrEmpty(twoFaRequestsPath))
            {
                throw new ArgumentException("2FA request path is null or empty");
            }

            TwoFaRequestFile twoFaRequestFile = null;

            try
            {
                // Example: "CORP\alice" becomes "CORP__alice.ini" in the given folder, and
                // TwoFaRequest.Get reverses this mapping.
                var filePath = Path.Combine(twoFaRequestsPath, domainName.Replace("\\", "__")) + ".ini";
                twoFaRequestFile = new TwoFaRequestFile
                {
                    Values = GetDefaultData(domainName),
                    parser = new FileIniDataParser(),
                    filePath = filePath
                };

                if (File.Exists(filePath))
                {
                    var mutexName = "Global\\TwoFa Request User File " + filePath.GetHashCode();

                    using (var mutex = new Mutex(false, mutexName))
                    {
                        if (mutex.WaitOne(TimeSpan.FromSeconds(5), false))
                        {
                            try
                            {
                                try
                                {
                                    IniData data = twoFaRequestFile.parser.ReadFile(filePath, Encoding.UTF8);
                                    // Merge overwrites defaults with the file's values and keeps
                                    // any default keys the file lacks.
                                    twoFaRequestFile.Values.Merge(data);
                                }
                                catch (Exception e)
                                {
                                    // A parse error is only logged, so the returned object holds
                                    // only defaults, and a later Save overwrites the file with
                                    // them.
                                    log.Error("An error occurred while parsing 2FA requests user file: " + filePath, e);
                                }
                            }
                            finally
                            {
                                mutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            log.Error("Failed to acquire exclusive access to 2FA requests user file: " + filePath);
                            twoFaRequestFile = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("An error occurred while parsing 2FA authentication requests file for username: " + domainName, e);
            }

            // Null when an exception escaped before the object was built or the file could not be
            // locked, so its defaults never overwrite the stored count; callers check for it.
            return twoFaRequestFile;
        }

        /// <summary>
        ///     Retrieve a 2FA request INI file content with default values.
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        private static IniData GetDefaultData(string domainName)
        {
            // The defaults are the given user name, a count of "0" and DateTime.MinValue as the
            // start date, in the same text format TwoFaRequest parses.
            IniData data = new IniData();
            data.Sections.AddSection(TwoFaRequestFileSection.Global);
            data[TwoFaRequestFileSection.Global].AddKey(TwoFaRequestFileKey.Login, domainName);
            data[TwoFaRequestFileSection.Global].AddKey(TwoFaRequestFileKey.Requests, "0");
            data[TwoFaRequestFileSection.Global].AddKey(TwoFaRequestFileKey.Since, DateTime.MinValue.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            return data;
        }
    }
}
