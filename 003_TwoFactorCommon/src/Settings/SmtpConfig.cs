/*
 * Holds SMTP and mail-text settings that are loaded from and saved to a JSON file, by default
 * smtpConfig.json under Product.UserDesktopFilesPath. FromFile deserializes the file and fills
 * missing values with defaults, Current caches the first load from the default path, and
 * IsConfigured checks that cached instance for the values needed to send mail. ToFile writes an
 * instance back as JSON.
 */
using System;
using System.IO;
using log4net;
using Newtonsoft.Json;

namespace TwoFactor.Common.Settings
{
    public class SmtpConfig
    {
        private static readonly ILog log = LogManager.GetLogger("Config");
        public static string DefaultFilePath = Path.Combine(Product.UserDesktopFilesPath, "smtpConfig.json");
        private static SmtpConfig current = null;

        public string SmtpUsername;
        public string SmtpPassword;
        public string SmtpHost;
        public int SmtpPort;
        public bool SmtpUseSsl;
        public bool SmtpAllowUntrustedCertificate;
        public string EmailSender;
        public string EmailTestReceiver;
        public string SenderDisplayName;
        public string CustomBodyText;
        public string CustomSubject;

        /// <summary>
        /// Loaded lazily on first access and kept afterwards, so later edits to the file, including
        /// ToFile calls, are not seen through Current until the process restarts.
        /// </summary>
        internal static SmtpConfig Current
        {
            get
            {
                if (current == null) current = SmtpConfig.FromFile("");
                return current;
            }
        }

        internal static bool IsConfigured()
        {
            if (Current == null ||
                string.IsNullOrEmpty(Current.EmailSender) ||
                string.IsNullOrEmpty(Current.SmtpHost) ||
                string.IsNullOrEmpty(Current.SmtpPassword) ||
                Current.SmtpPort <= 0 ||
                string.IsNullOrEmpty(Current.SmtpUsername))
            {
                return false;
            }
            return true;
        }

        internal static SmtpConfig FromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = DefaultFilePath;
            }
            // If reading fails, this blank instance is returned without the defaults below, so its
            // strings stay null and SmtpPort stays 0, which IsConfigured rejects.
            var config = new SmtpConfig();
            try
            {
                config = JsonConvert.DeserializeObject<SmtpConfig>(File.ReadAllText(path));
                if (config.SmtpUsername == null) config.SmtpUsername = "";
                if (config.SmtpPassword == null) config.SmtpPassword = "";
                // Only null or zero values are replaced: a file that sets just SmtpHost gets port
                // 25 and empty credentials, so IsConfigured still reports false until username and
                // password are filled in.
                if (config.SmtpHost == null) config.SmtpHost = "localhost";
                if (config.SmtpPort == 0) config.SmtpPort = 25;
                if (config.EmailSender == null) config.EmailSender = "";
                if (config.CustomBodyText == null) config.CustomBodyText = "";
                if (config.CustomSubject == null) config.CustomSubject = "";
                if (config.EmailTestReceiver == null) config.EmailTestReceiver = "";
            }
            catch (FileNotFoundException)
            {
                log.Error($"Config file not found at '{path}', loading default Config.");
            }
            catch (Exception ex)
            {
                log.Error($"Error while trying to load config from file.", ex);
            }

            return config;
        }

        internal void ToFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = DefaultFilePath;
            }

            try
            {
                // Every public field is written; write errors are only logged, so callers get no
                // signal that saving failed.
                string jsonData = JsonConvert.SerializeObject(this);
                File.WriteAllText(path, jsonData);
            }
            catch (Exception ex)
            {
                log.Error($"Error while trying to write config to file.", ex);
            }
               
        }
    }
}
