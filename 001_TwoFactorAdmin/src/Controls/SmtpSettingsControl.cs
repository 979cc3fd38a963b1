/*
 * Connects the SMTP settings form to the shared SmtpConfig.Current object. On construction it
 * translates the labels and loads the saved values into the fields, decrypting the stored password
 * with AESEncryption. Apply validates the fields in CheckSmtpSettings, copies them back into
 * SmtpConfig.Current (encrypting the password) and writes the config with ToFile. Editing any
 * connection field disables the test button, and only a successful Apply enables it again. Test
 * repeats the validation, checks the recipient address, and sends the message through
 * EmailUtils.SendMail.
 */
using System;
using System.Windows.Forms;
using TwoFactor.Common;
using TwoFactor.Common.Helper;
using TwoFactor.Common.Settings;
using log4net;

namespace TwoFactor.Admin.Controls
{
    internal partial class SmtpSettingsControl : AbstractControl
    {
        /// <summary>
        /// The same key is passed to Encrypt in SaveSmtpSettings and to Decrypt in RefreshSettings.
        /// It must match the key used to encrypt the value already saved, or that value cannot be
        /// read back.
        /// </summary>
        private const string EncryptionPassword = "SMTP_PASSWORD_ENCRYPTION_KEY_PLACEHOLDER";

        internal SmtpSettingsControl()
        {
            // Controls must exist before the two refresh calls write to them. Because loading sets
            // Text to non-empty values, such as the port string, the TextChanged handlers fire, so
            // the test button starts out disabled.
            InitializeComponent();
            RefreshTranslatedTexts();
            RefreshSettings();
        }

        private void RefreshTranslatedTexts()
        {
            Text = Product.Name + " - " + Lang.Translate("V16", "EmailSettings");

            labelTitle.Text = Lang.Translate("V16", "EmailSettings");
            // The translated description carries a %PRODUCT% token, which is replaced with the
            // product name here.
            labelDescription.Text = Lang.Translate("V16", "SmtpSettingsDescription").Replace("%PRODUCT%", Product.Name);
            labelSmtpHostname.Text = Lang.Translate("V16", "SmtpHostname");
            labelSmtpPort.Text = Lang.Translate("V16", "SmtpPort");
            labelSmtpUseSsl.Text = Lang.Translate("V16", "SmtpUseSsl");
            labelSmtpUsername.Text = Lang.Translate("V16", "SmtpUsername");
            labelSmtpPassword.Text = Lang.Translate("V16", "SmtpPassword");
            labelSmtpSendFrom.Text = Lang.Translate("V16", "SmtpSendFrom");
            labelSmtpSendTestEmailTo.Text = Lang.Translate("V16", "SmtpSendTestEmailTo");

            buttonApply.Text = Lang.Translate("twofactor", "save");
            buttonTestEmailSending.Text = Lang.Translate("V16", "Test");
        }

        private void RefreshSettings()
        {
            SmtpConfig config = SmtpConfig.Current;

            textBoxSmtpHostname.Text = config.SmtpHost;
            textBoxSmtpPort.Text = config.SmtpPort.ToString();
            checkBoxSmtpUseSsl.Checked = config.SmtpUseSsl;
            textBoxSmtpUsername.Text = config.SmtpUsername;
            textBoxSendFrom.Text = config.EmailSender;
            textBoxSendTestEmailTo.Text = config.EmailTestReceiver;
            // An empty stored password is not decrypted, so the box stays empty. SaveSmtpSettings
            // then leaves the stored password unchanged.
            if (!string.IsNullOrEmpty(config.SmtpPassword)) {
                textBoxSmtpPassword.Text = AESEncryption.Decrypt(config.SmtpPassword, EncryptionPassword);
            }
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            // The guard returns before the rest of the method when validation fails, so saving and
            // enabling the test button happen only for valid input.
            Cursor.Current = Cursors.WaitCursor;

            if (!CheckSmtpSettings())
                return;

            SaveSmtpSettings();

            Cursor.Current = Cursors.Default;

            // This is the only place that re-enables testing, after the change handlers disabled
            // it.
            buttonTestEmailSending.Enabled = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing one warning. Empty-field
        /// checks run first, then the port parse. For example, port "25a" fails TryParse, the box
        /// is cleared and false is returned. The port value itself is not range-checked.
        /// </summary>
        private bool CheckSmtpSettings()
        {
            if (string.IsNullOrEmpty(textBoxSmtpHostname.Text)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpHostnameEmpty"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(textBoxSmtpPort.Text)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpPortEmpty"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(textBoxSendFrom.Text)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpSendFromEmpty"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if (!int.TryParse(textBoxSmtpPort.Text, out int port)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpPortNoInteger"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                textBoxSmtpPort.Text = "";
                return false;
            }

            // The empty test on the left can never be true at this point, because an empty sender
            // already returned false above. An invalid address clears the box.
            if (!String.IsNullOrEmpty(textBoxSendFrom.Text) && !EmailUtils.IsEmailValid(textBoxSendFrom.Text)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpSendFromInvalidMail"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                textBoxSendFrom.Text = "";
                return false;
            }

            return true;
        }

        private void SaveSmtpSettings()
        {
            SmtpConfig.Current.SmtpHost = textBoxSmtpHostname.Text;
            // int.Parse cannot throw here, because every caller runs CheckSmtpSettings first and
            // that method rejects non-integer ports.
            SmtpConfig.Current.SmtpPort = int.Parse(textBoxSmtpPort.Text);
            SmtpConfig.Current.SmtpUseSsl = checkBoxSmtpUseSsl.Checked;
            SmtpConfig.Current.SmtpUsername = textBoxSmtpUsername.Text;
            // Leaving the password box empty keeps the previously encrypted password rather than
            // clearing it.
            if (!string.IsNullOrEmpty(textBoxSmtpPassword.Text)) {
                SmtpConfig.Current.SmtpPassword = AESEncryption.Encrypt(textBoxSmtpPassword.Text, EncryptionPassword);
            }
            SmtpConfig.Current.EmailSender = textBoxSendFrom.Text;
            SmtpConfig.Current.EmailTestReceiver = textBoxSendTestEmailTo.Text;
            SmtpConfig.Current.ToFile("");
        }

        private void buttonTestEmailSending_Click(object sender, EventArgs e)
        {
            // The test re-validates the form but does not save it. The recipient is validated only
            // when non-empty, so an empty recipient is passed on to SendTestEmail.
            if (!CheckSmtpSettings())
                return;

            if (!String.IsNullOrEmpty(textBoxSendTestEmailTo.Text) && !EmailUtils.IsEmailValid(textBoxSendTestEmailTo.Text)) {
                MessageBox.Show(
                    Lang.Translate("V16", "ErrorSmtpSendToInvalidMail"),
                    Lang.Translate("V16", "SmtpSavingError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                textBoxSendTestEmailTo.Text = "";
                return;
            }

            SendTestEmail();
        }

        private void SendTestEmail()
        {
            try {
                string subject = Lang.Translate("V16", "MailSettingsValidationSubject").Replace("%PRODUCT%", Product.Name);
                // Format "U" renders the current time as a universal full date/time string, which
                // replaces the _DATE_ token in the body.
                string body = Lang.Translate("V16", "MailSettingsValidationBody").Replace("%PRODUCT%", Product.Name).Replace("_DATE_", DateTime.Now.ToString("U"));
                EmailUtils.SendMail(textBoxSendTestEmailTo.Text, subject, body, "", null);
                MessageBox.Show(
                    Lang.Translate("V16", "EmailCorrectlySent"),
                    Lang.Translate("V16", "SmtpSettingsTestResult"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk
                );
            } catch (Exception ex) {
                // The inner exception's message is preferred when one exists, because it is shown
                // to the user as the reason. Otherwise the outer message is used.
                var inner = ex.InnerException;
                string exceptionMessage = inner != null ? inner.Message : ex.Message;
                MessageBox.Show(
                    Lang.Translate("V16", "EmailNotCorrectlySent") + "\n" + Lang.Translate("V16", "TheReasonIs")+ " " + exceptionMessage,
                    Lang.Translate("V16", "SmtpSettingsTestResult"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Each connection field below gets the same handler. The test recipient box has no
        /// handler, so changing only the recipient keeps testing enabled.
        /// </summary>
        private void textBoxSmtpHostname_TextChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        private void textBoxSmtpPort_TextChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        private void checkBoxSmtpUseSsl_CheckedChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        private void textBoxSmtpUsername_TextChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        private void textBoxSmtpPassword_TextChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        /// <summary>
        /// The sender address counts as a connection setting, so changing it also requires another
        /// Apply before testing.
        /// </summary>
        private void textBoxSendFrom_TextChanged(object sender, EventArgs e)
        {
            buttonTestEmailSending.Enabled = false;
        }

        private static readonly ILog log = LogManager.GetLogger("SmtpSettingsControl");
    }
}
