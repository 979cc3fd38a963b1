/*
 * Edits the custom SMS provider configuration, which holds an enabled flag and a sender id, and
 * stores it through TwoFactorSettings. The constructor loads the stored configuration, draws the
 * screen, then starts a background check of the provider endpoint. Until that check finishes,
 * isEndpointAvailable stays true and the controls stay usable. If the endpoint cannot be reached,
 * the controls are locked, the error is shown, and an enabled configuration is saved back as
 * disabled. The tile only flips the flag in memory, and the Save button stores it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TwoFactor.Common;
using TwoFactor.Common.SmsProvider;

namespace TwoFactor.Admin
{
    internal partial class ConfigureTalteriaSMSControl : AbstractControl
    {
        private const string Password = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Replaced in the constructor by the stored configuration.
        /// </summary>
        private TwoFactor.Common.TalteriaSmsConfiguration smsConfig = new TalteriaSmsConfiguration();
        private bool isEndpointAvailable = true;

        internal ConfigureTalteriaSMSControl()
        {
            this.InitializeComponent();

            this.RefreshTextTranslations();

            TwoFactorSettings settings = new TwoFactorSettings();
            // The cast throws if the stored provider configuration is not a
            // TalteriaSmsConfiguration.
            this.smsConfig = (TwoFactor.Common.TalteriaSmsConfiguration)settings.GetCustomSmsProviderConfiguration(Password);
            this.textBoxSenderId.Text = smsConfig.SenderId;
            this.RefreshDisplay();

            // Started last, so the screen is drawn before the check runs.
            this.backgroundWorkerCheckConnectivity.RunWorkerAsync();
        }

        private void RefreshTextTranslations()
        {
            this.groupBoxConfigure.Text = Lang.Translate("twofactor", "smsconfigure");
            this.labelSenderId.Text = Lang.Translate("V16", "SenderId");
            this.buttonSave.Text = Lang.Translate("twofactor", "save");
        }

        private void RefreshDisplay()
        {
            // The tile, the text box and the Save button all follow endpoint availability.
            this.tileEnableSMS.Enabled = this.isEndpointAvailable;
            this.textBoxSenderId.ReadOnly = !this.isEndpointAvailable;
            this.buttonSave.Enabled = this.isEndpointAvailable;

            // "Enabled" is shown only when the configuration is enabled and the endpoint is
            // reachable.
            if (this.smsConfig.IsEnabled && this.isEndpointAvailable)
            {
                this.tileEnableSMS.Title = Lang.Translate("twofactor", "smsenabled");
                this.tileEnableSMS.Icon = Properties.Resources.status_ok;
            }
            else
            {
                this.tileEnableSMS.Title = Lang.Translate("twofactor", "smsdisabled");
                this.tileEnableSMS.Icon = Properties.Resources.status_ko;
            }
        }

        private void TileEnableSMS_TileClick(object sender, EventArgs e)
        {
            // Not stored until Save is clicked.
            this.smsConfig.IsEnabled = !this.smsConfig.IsEnabled;
            if (this.smsConfig.IsEnabled)
            {
                this.tileEnableSMS.Title = Lang.Translate("twofactor", "smsenabled");
                this.tileEnableSMS.Icon = Properties.Resources.status_ok;
            }
            else
            {
                this.tileEnableSMS.Title = Lang.Translate("twofactor", "smsdisabled");
                this.tileEnableSMS.Icon = Properties.Resources.status_ko;
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            this.smsConfig.SenderId = this.textBoxSenderId.Text;
            // A disabled configuration always saves. An enabled one saves only when
            // IsValidSenderId accepts the sender id just copied from the text box.
            if ((this.smsConfig.IsEnabled && ValidateCustomSmsProviderSenderId(smsConfig.IsValidSenderId)) || (this.smsConfig.IsEnabled == false))
            {
                TwoFactorSettings.SetCustomSmsProviderConfiguration(this.smsConfig, Password);
                this.RefreshDisplay();
                MessageBox.Show(Lang.Translate("twofactor", "smsconfigurationsaved"), Lang.Translate("twofactor", "smsconfigure"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Echoes its argument. On false it also warns and puts focus on the sender id box.
        /// </summary>
        private bool ValidateCustomSmsProviderSenderId(bool isValidSenderId)
        {
            if (!isValidSenderId)
            {
                MessageBox.Show(Lang.Translate("V16", "SenderIdIsInvalid"), Lang.Translate("twofactor", "unabletosave"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.textBoxSenderId.Focus();
                return false;
            }

            return true;
        }

        private void BackgroundWorkerCheckConnectivity_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string error;
            // Runs on the worker thread. The error text goes through e.Result to the completion
            // handler, which runs on the UI thread.
            this.isEndpointAvailable = Common.SmsProvider.CustomSmsProviderMessage.IsEndpointAvailable(out error);
            e.Result = error;
        }

        private void BackgroundWorkerCheckConnectivity_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A reachable endpoint needs no action, because the display already assumed
            // availability.
            if (!this.isEndpointAvailable)
            {
                this.RefreshDisplay();
                // The translated text carries %LINE% and %ERROR% markers, filled with a newline
                // and the error.
                MessageBox.Show(Lang.Translate("V16", "ErrorContactingSmsProviderEndpoint").Replace("%LINE%", Environment.NewLine).Replace("%ERROR%", (string)e.Result), Lang.Translate("twofactor", "smsconfigure"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Stores the configuration as disabled so that an unreachable provider is not left
                // enabled.
                if (this.smsConfig.IsEnabled)
                {
                    this.smsConfig.IsEnabled = false;
                    TwoFactorSettings.SetCustomSmsProviderConfiguration(smsConfig, Password);
                }
            }            
        }
    }
}
