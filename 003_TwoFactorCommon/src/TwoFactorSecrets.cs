/*
 * Keeps 2FA user secrets in a Unicode INI file. Each instance reads the file once, in its
 * constructor, and GetActivated and GetUser answer from that snapshot, so a later write is not
 * seen until a new instance is built. Writes never touch an existing instance: each static setter
 * hands one change to Update, which takes a machine-wide named mutex, rereads the file into a
 * fresh instance, edits only the caller's section and rewrites the whole file. Because the file is
 * reread under the lock, concurrent writers in other processes do not overwrite each other's
 * sections. Failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using IniParser;
using IniParser.Model;
using log4net;

namespace TwoFactor.Common
{
    /// <summary>
    /// Per-user secrets of the 2FA members, stored in secrets.ini beside the 2FA settings:
    /// [User\DOMAIN\user]
    /// Secret = (encrypted)
    /// Activated = yes
    /// ReceiveBy = App
    /// PhoneNumber =
    /// Email =
    /// </summary>
    internal class TwoFactorSecrets
    {
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace, so processes in every
        /// Windows session lock the same file.
        /// </summary>
        private const string MutexName = "Global\\6D3B1E52-8A41-4C8E-9E0B-2F7C5A9D4B13";
        private const string SecretsFileName = "secrets.ini";
        private const string PrefixUser = "User\\";

        private static readonly ILog log = LogManager.GetLogger("TwoFactorSecrets");
        /// <summary>
        /// Resolved once, when the type is first used, from Product.TwoFactorSettingsPath.
        /// </summary>
        private static string FilePath = Path.Combine(Product.TwoFactorSettingsPath, SecretsFileName);

        private FileIniDataParser parser = new FileIniDataParser();
        private IniData values = new IniData();

        internal TwoFactorSecrets()
        {
            if (File.Exists(FilePath))
            {
                // Read as Unicode, the same encoding Update writes with; the two must match. A
                // missing file leaves the empty IniData.
                values = parser.ReadFile(FilePath, Encoding.Unicode);
            }
        }

        /// <summary>
        /// Every stored user, with its activation state and receive channel.
        /// </summary>
        internal List<TwoFactorMember> GetActivated()
        {
            List<TwoFactorMember> members = new List<TwoFactorMember>();
            foreach (SectionData section in values.Sections)
            {
                // Sections without the "User\" prefix are skipped and never become members.
                if (section.SectionName.StartsWith(PrefixUser))
                {
                    members.Add(ToMember(section));
                }
            }
            return members;
        }

        /// <summary>
        /// The stored user while it is activated, else null.
        /// </summary>
        internal TwoFactorMember GetUser(string domainName)
        {
            // Built by GetSectionName, the same as Update uses, so a lookup finds the section a
            // setter wrote. A missing section gives null here.
            SectionData section = values.Sections.GetSectionData(GetSectionName(domainName));
            if (section == null)
            {
                return null;
            }
            TwoFactorMember member = ToMember(section);
            return member.IsActivated ? member : null;
        }

        internal static void SetSecret(string domainName, string password, string secret)
        {
            // Stores the output of AESEncryption.Encrypt(secret, password), not the plain secret.
            Update(domainName, section => section["Secret"] = AESEncryption.Encrypt(secret, password));
        }

        internal static void SetChannel(string domainName, string receiveBy, string phoneNumber, string email)
        {
            Update(domainName, section =>
            {
                section["ReceiveBy"] = receiveBy;
                // Null phone or email is written as an empty string, so the key is present with no
                // value.
                section["PhoneNumber"] = phoneNumber ?? "";
                section["Email"] = email ?? "";
            });
        }

        internal static void Activate(string domainName)
        {
            Update(domainName, section => section["Activated"] = "yes");
        }

        internal static void Reset(string domainName)
        {
            // Unlike Remove, keeps the section and its phone and email. It clears the secret,
            // marks the user not activated and puts the channel back to LetTheUserChoose.
            Update(domainName, section =>
            {
                section["Secret"] = "";
                section["Activated"] = "no";
                section["ReceiveBy"] = ReceiveMethod.LetTheUserChoose;
            });
        }

        internal static void Remove(string domainName)
        {
            // A null change is the signal for Update to drop the whole section.
            Update(domainName, null);
        }

        private static TwoFactorMember ToMember(SectionData section)
        {
            KeyDataCollection keys = section.Keys;
            // The member name is the section name minus "User\". A missing key can come through as
            // null; only PhoneNumber is replaced with "".
            return new TwoFactorMember(section.SectionName.Substring(PrefixUser.Length), MemberType.User,
                keys["Activated"], keys["ReceiveBy"], keys["PhoneNumber"] ?? "", keys["Email"]);
        }

        private static string GetSectionName(string domainName)
        {
            return PrefixUser + TwoFactorMember.GetFormattedDomainName(domainName);
        }

        /// <summary>
        /// Reads the file, applies the change to the user's section (or drops the section when the
        /// change is null) and writes the file back, under the machine-wide mutex.
        /// </summary>
        private static void Update(string domainName, Action<KeyDataCollection> change)
        {
            // A new handle on the same named mutex for each call. If it cannot be had within 30
            // seconds, nothing is written and the caller gets no error, only the log entry.
            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        string sectionName = GetSectionName(domainName);
                        // A fresh instance rereads the file while the lock is held, so sections
                        // written by other processes since any earlier read are kept in the
                        // rewrite.
                        TwoFactorSecrets secrets = new TwoFactorSecrets();
                        if (change == null)
                        {
                            if (!secrets.values.Sections.RemoveSection(sectionName))
                            {
                                // No such section means nothing changed, so the file is not
                                // rewritten; finally still releases the mutex.
                                return;
                            }
                        }
                        else
                        {
                            change(secrets.values[sectionName]);
                        }

                        // Creates the settings folder on the first write, before the file exists.
                        Directory.CreateDirectory(Product.TwoFactorSettingsPath);
                        secrets.parser.WriteFile(FilePath, secrets.values, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        // Read, parse, encryption and write errors stop here. The setter returns
                        // normally and the file keeps its old contents, unless the write itself
                        // failed partway.
                        log.Error("An error occurred while updating the 2FA secrets of: " + domainName, e);
                    }
                    finally
                    {
                        // Reached only after WaitOne succeeded, since releasing a mutex this
                        // thread does not own throws.
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the 2FA secrets file");
                }
            }
        }
    }
}
