using System.Text.RegularExpressions;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using TwoFactor.Common.Settings;

namespace TwoFactor.Common.Helper
{
    internal static class EmailUtils
    {
        /// <summary>
        /// The stored SMTP password is encrypted by the SMTP settings screen with this same value.
        /// </summary>
        private const string EncryptionPassword = "SMTP_PASSWORD_ENCRYPTION_KEY_PLACEHOLDER";

        internal static bool IsEmailValid(string address)
        {
            return !string.IsNullOrEmpty(address) && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Sends a mail through the SMTP settings; the attachment is added only when its bytes are
        /// given. With SSL the connection is encrypted (TLS at once on port 465, STARTTLS on any
        /// other) before the password is sent. Throws when the mail cannot be sent.
        /// </summary>
        internal static void SendMail(string to, string subject, string body, string attachmentName = null, byte[] attachment = null)
        {
            SmtpConfig config = SmtpConfig.Current;
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(config.SenderDisplayName ?? "", config.EmailSender));
            message.To.Add(MailboxAddress.Parse(to));
            message.Subject = subject;

            var builder = new BodyBuilder { TextBody = body };
            if (attachment != null)
            {
                builder.Attachments.Add(attachmentName, attachment);
            }
            message.Body = builder.ToMessageBody();

            using (var client = new SmtpClient())
            {
                if (config.SmtpAllowUntrustedCertificate)
                {
                    client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                }
                client.Connect(config.SmtpHost, config.SmtpPort, config.SmtpUseSsl ? (config.SmtpPort == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls) : SecureSocketOptions.None);
                if (!string.IsNullOrEmpty(config.SmtpUsername))
                {
                    string password = string.IsNullOrEmpty(config.SmtpPassword) ? "" : AESEncryption.Decrypt(config.SmtpPassword, EncryptionPassword);
                    client.Authenticate(config.SmtpUsername, password);
                }
                client.Send(message);
                client.Disconnect(true);
            }
        }
    }
}
