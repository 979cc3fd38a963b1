/*
 * Records when a user passed two-factor login from a given client, and later checks whether that
 * record is still inside a validity window. Each user and client pair has its own INI file under
 * Product.LoginGrantedPath, which holds a UTC timestamp and a signature that AESEncryption makes
 * from the lower-cased login, the client and the timestamp. A named mutex built from the file name
 * serialises SetLoginGranted and TryGetLoginGranted across threads and processes working on the
 * same pair. The constructor checks the inputs, works out the path and creates the folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Config = IniParser;

namespace TwoFactor.Common
{
    /// <summary>
    /// The writer and reader share these section and key names; renaming one means files written
    /// earlier no longer validate.
    /// </summary>
    class LoginGrantedSection
    {
        internal const string Status = "Status";
    }

    class LoginGrantedKey
    {
        internal const string LastLoginGranted = "LastLoginGranted";
        internal const string Signature = "Signature";
    }

    class LoginGranted
    {
        /// <summary>
        /// Key passed to both AESEncryption.Encrypt and Decrypt; a file signed with another key
        /// fails validation in TryGetLoginGranted.
        /// </summary>
        private const string Password = @"PLACEHOLDER_SIGNATURE_KEY";
        private const string GrantedDirectory = @"logingranted";
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("LoginGranted");

        private readonly string domainLogin;
        private readonly string clientName;
        private readonly string filePath;
        private readonly string mutexName;

        internal LoginGranted(string domainLogin, string clientName)
        {
            // Both values feed the file name, the mutex name and the signature, so empty values
            // are rejected here.
            if (string.IsNullOrEmpty(domainLogin)) throw new ArgumentException("Login is null or empty");
            if (string.IsNullOrEmpty(clientName)) throw new ArgumentException("Login is null or empty");

            this.domainLogin = domainLogin;
            this.clientName = clientName;

            // For example, login "CORP\bob" and client "PC7" give "CORP_bob_PC7.ini"; only
            // backslashes are replaced.
            string grantedFileName = domainLogin.Replace(@"\", "_") + "_" + clientName + ".ini";
            if (String.IsNullOrEmpty(grantedFileName))
                throw new Exception("Login Granted filename is null or emtpy.");

            // The writer and reader use the same name, so they lock the same file; different user
            // and client pairs do not block each other.
            this.mutexName = "RDP 2FA Controller " + grantedFileName;

            // Relative ProductId path for logingranted folder
            this.filePath = Path.Combine(Product.LoginGrantedPath, grantedFileName);
            // A name that would put the file in a subfolder is rejected. For example, login
            // "CORP/bob" resolves to a file whose parent is a "CORP" folder under the base, so the
            // constructor throws.
            if (!IsDirectlyInside(Product.LoginGrantedPath, this.filePath))
                throw new ArgumentException("Login or client name is not a valid file name");
            log.Debug("Login Granted File Path: " + this.filePath);
            
            // Create logingranted folder if it does not exist in our current product
            if (!Directory.Exists(Product.LoginGrantedPath))
            {
                Directory.CreateDirectory(Product.LoginGrantedPath);
            }
        }

        private static bool IsDirectlyInside(string baseDirectory, string path)
        {
            // An empty base is compared against the current directory. Both sides are made
            // absolute and lose trailing separators, then compared ordinally, ignoring case.
            string fullBase = string.IsNullOrEmpty(baseDirectory) ? Directory.GetCurrentDirectory() : Path.GetFullPath(baseDirectory);
            string fullPath = Path.GetFullPath(path);
            string parent = Path.GetDirectoryName(fullPath);
            // A path with no parent, such as a root, or with no file name part is rejected.
            if (parent == null || string.IsNullOrEmpty(Path.GetFileName(fullPath))) return false;
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(parent.TrimEnd(separators), fullBase.TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
        }

        internal bool SetLoginGranted()
        {
            bool setSuccess = false;
            // The wait lasts up to 30 seconds; on a timeout nothing is written and false is
            // returned. The finally releases the mutex only after a successful wait.
            using (Mutex mutex = new Mutex(false, this.mutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Alert: We set the date to UTC ISO Format, should be UTC app server side and everywhere!
                        string lastLoginGranted = DateTime.UtcNow.ToString("o");
                        // The signature input is the lower-cased login, the lower-cased client and
                        // the exact timestamp text; TryGetLoginGranted rebuilds the same string
                        // from the text stored in the file.
                        string signature = AESEncryption.Encrypt(domainLogin.ToLowerInvariant() + clientName.ToLowerInvariant() + lastLoginGranted, LoginGranted.Password);

                        var fileData = new IniParser.Model.IniData();
                        fileData.Sections.AddSection(LoginGrantedSection.Status);
                        fileData[LoginGrantedSection.Status].AddKey(LoginGrantedKey.LastLoginGranted, lastLoginGranted);
                        fileData[LoginGrantedSection.Status].AddKey(LoginGrantedKey.Signature, signature);

                        var parser = new Config.FileIniDataParser();
                        // The whole file is rewritten for this pair, so only the latest grant is
                        // kept.
                        parser.WriteFile(this.filePath, fileData, Encoding.UTF8);
                        log.Debug("Set 2FA Login Granted for user: " + domainLogin + " and client name: " + clientName + " at " + lastLoginGranted);
                        setSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while setting last login granted for user: " + domainLogin + " and client name: " + clientName);
                        log.Error(ex);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the 2FA login granted file");
                }
            }
            return setSuccess;
        }

        internal bool TryGetLoginGranted(out DateTime loginGranted, int validity)
        {
            loginGranted = DateTime.MinValue;
            bool validFile = false;
            // This takes the same named lock as SetLoginGranted, so a read never sees a
            // half-written file from that method.
            using (Mutex mutex = new Mutex(false, this.mutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    if (!File.Exists(filePath))
                    {
                        log.Debug("Login Granted file does not exist: " + filePath);
                        // This early return sits outside the try/finally below, so it must release
                        // the mutex itself.
                        mutex.ReleaseMutex();
                        return false;
                    }

                    try
                    {
                        // Read as UTF-8, matching the encoding the writer uses.
                        var fileData = new Config.FileIniDataParser().ReadFile(this.filePath, Encoding.UTF8);

                        if (!fileData.Sections.ContainsSection(LoginGrantedSection.Status))
                        {
                            log.Debug("Login Granted file does not contain section: " + LoginGrantedSection.Status);
                            // The finally below releases the mutex on this return.
                            return false;
                        }

                        string lastLoginGranted = fileData[LoginGrantedSection.Status][LoginGrantedKey.LastLoginGranted];
                        string signature = fileData[LoginGrantedSection.Status][LoginGrantedKey.Signature];

                        log.Debug("Login Granted Date: " + lastLoginGranted);
                        log.Debug("Login Granted Signature: " + signature);

                        DateTime loginGrantedTime;
                        // Text written in "o" format from UtcNow ends in Z, which TryParse turns
                        // into local time; ToUniversalTime below converts it back to UTC before
                        // the comparison.
                        if (DateTime.TryParse(lastLoginGranted, out loginGrantedTime))
                        {
                            log.Debug("Login Granted Date validated: " + loginGrantedTime.ToString("o"));
                            log.Debug("Login Granted Validity: " + validity.ToString());

                            // validity is in minutes. A grant that is 12.5 minutes old passes with
                            // validity 15 and fails with 10, and a timestamp in the future gives a
                            // negative span, which passes.
                            double elapsedMinutes = (DateTime.UtcNow - loginGrantedTime.ToUniversalTime()).TotalMinutes;
                            log.Debug("Login Granted Time Span (mins): " + elapsedMinutes.ToString());
                            if (elapsedMinutes <= validity)
                            {
                                // The out value is set before the signature check, so it can hold
                                // the grant time even when the method returns false. The check
                                // uses the stored timestamp text, not the parsed value, so any
                                // change to that text breaks the match.
                                loginGranted = loginGrantedTime.ToUniversalTime();

                                log.Debug("Found 2FA Login Granted for user: " + domainLogin + " and client name: " + clientName + " at " + lastLoginGranted);

                                // We verify the integrity of the login granted file for this specific user
                                if ((domainLogin.ToLowerInvariant() + clientName.ToLowerInvariant() + lastLoginGranted).Equals(AESEncryption.Decrypt(signature, LoginGranted.Password)))
                                {
                                    log.Debug("2FA Login Granted for user: " + domainLogin + " has been validated.");
                                    validFile = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from reading, parsing or decrypting is logged and leaves
                        // the result false.
                        log.Error("An error occured while getting login granted for user: " + domainLogin + " and client name: " + clientName, ex);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the 2FA login granted file");
                }
            }
            // True only when the lock was taken and the file exists, parses, falls inside the
            // window and carries a matching signature.
            return validFile;
        }
    }
}
