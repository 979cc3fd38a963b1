/*
 * Holds the shared SMS request limits in one INI file, SmsRequests.ini, in the folder passed to
 * Load. As with the per-user file, Load starts from default values and merges an existing file
 * over them, and Save writes Values back. Both serialize through one fixed, system-wide mutex
 * name, waiting up to five seconds. Unlike the per-user file, parse errors in Load are rethrown to
 * the caller, while a lock timeout still returns the defaults.
 */
using IniParser;
using IniParser.Model;
using log4net;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace TwoFactor.Common
{
    /// <summary>
    ///     2FA request settings INI file sections.
    /// </summary>
    internal class TwoFaRequestFileSettingsSection
    {
        internal const string Global = "Global";
    }

    /// <summary>
    ///     2FA request settings INI file keys.
    /// </summary>
    internal class TwoFaRequestFileSettingsKey
    {
        internal const string Period = "Period";
        /// <summary>
        /// This is the key text stored in the file. Changing it would make Load ignore values saved
        /// under the current text and use the default.
        /// </summary>
        internal const string Threashold = "Threashold";
    }

    /// <summary>
    ///     2FA requests settings INI file.
    /// </summary>
    internal sealed class TwoFaRequestFileSettings
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(TwoFaRequestFileSettings));
        private const string SettingsFileName = "SmsRequests.ini";
        /// <summary>
        /// One fixed name serves every process and every settings path, so all reads and writes of
        /// this settings file exclude each other across sessions.
        /// </summary>
        private static readonly string mutexName = "Global\\TwoFa Request File Settings";

        private FileIniDataParser parser;
        private string filePath;

        // INI file content object
        internal IniData Values;

        /// <summary>
        ///     Save 2FA request settings file.
        /// </summary>
        internal void Save()
        {
            // Save does not create the folder. Writing into a missing folder fails inside the try
            // and is only logged.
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
                        log.Error("An error occurred while saving the 2FA requests settings file");
                        log.Error(e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the 2FA requests settings file");
                }
            }
        }

        /// <summary>
        ///     Load 2FA request settings INI file from specific installation path.
        /// </summary>
        /// <param name="userDesktopFilesPath"></param>
        /// <returns></returns>
        internal static TwoFaRequestFileSettings Load(string userDesktopFilesPath)
        {
            if (string.IsNullOrEmpty(userDesktopFilesPath))
            {
                throw new ArgumentException("userdesktop files path is null or empty");
            }

            try
            {
                var filePath = Path.Combine(userDesktopFilesPath, SettingsFileName);
                TwoFaRequestFileSettings twoFaRequestFileSettings = new TwoFaRequestFileSettings
                {
                    Values = GetDefaultData(),
                    parser = new FileIniDataParser(),
                    filePath = filePath
                };

                // With no file on disk, the defaults are returned without taking the mutex or
                // creating the file.
                if (File.Exists(filePath))
                {
                    using (var mutex = new Mutex(false, mutexName))
                    {
                        if (mutex.WaitOne(TimeSpan.FromSeconds(5), false))
                        {
                            try
                            {
                                IniData data = twoFaRequestFileSettings.parser.ReadFile(filePath, Encoding.UTF8);
                                twoFaRequestFileSettings.Values.Merge(data);
                            }
                            catch (Exception e)
                            {
                                log.Error("An error occurred while parsing 2FA requests configuration file: " + filePath);
                                log.Error(e);
                                // The error is rethrown after the finally releases the mutex. The
                                // outer catch below logs it again and rethrows, so callers receive
                                // it.
                                throw e;
                            }
                            finally
                            {
                                mutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            // After a timeout the object is still returned, holding only defaults.
                            log.Error("Failed to acquire exclusive access to the 2FA requests settings file");
                        }
                    }
                }
                return twoFaRequestFileSettings;
            }
            catch (Exception e)
            {
                log.Error("An error occurred while parsing 2FA requests configuration file");
                log.Error(e);
                throw e;
            }
        }

        /// <summary>
        ///     Retrieve the default 2FA requests configuration file content in an IniData object.
        /// </summary>
        /// <returns></returns>
        private static IniData GetDefaultData()
        {
            IniData data = new IniData();
            data.Sections.AddSection(TwoFaRequestFileSettingsSection.Global);
            // The defaults come from TwoFaRequestSettings: a period of 24 and a threshold of 6.
            data[TwoFaRequestFileSettingsSection.Global].AddKey(TwoFaRequestFileSettingsKey.Period, TwoFaRequestSettings.DefaultPeriod.ToString());
            data[TwoFaRequestFileSettingsSection.Global].AddKey(TwoFaRequestFileSettingsKey.Threashold, TwoFaRequestSettings.DefaultThreashold.ToString());
            return data;
        }
    }
}
