/*
 * A dialog for editing how a user, or several users in bulk, receive verification codes, along
 * with their phone number and email. The constructor fills the text boxes and picks the matching
 * combo entry from a receive-by key. Selection changes then decide which of the two text boxes can
 * be edited. On confirm, non-empty entries are validated, the chosen display text is mapped back
 * to a key, and DialogResult is set to OK. The caller then reads ReceiveBy, PhoneNumber and Email.
 */
using System;
using System.Windows.Forms;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    internal partial class UserForm : Form
    {
        /// <summary>
        /// After a confirmed click this holds one of "App", "SMS", "Email" or "LetTheUserChoose".
        /// Between selection changes it can briefly hold translated text instead.
        /// </summary>
        internal string ReceiveBy { get; private set; } = "LetTheUserChoose";

        internal string PhoneNumber { get; private set; } = "";
        internal string Email { get; private set; } = "";

        /// <summary>
        /// When true, the phone and email boxes stay disabled whatever method is chosen.
        /// </summary>
        private bool isBulkEdit;

        public UserForm(string receiveBy, string phoneNumber, bool isBulkEdit, string email)
        {
            this.InitializeComponent();
            this.ReceiveBy = receiveBy;
            this.PhoneNumber = phoneNumber;
            this.Email = email;
            this.isBulkEdit = isBulkEdit;

            this.textBoxPhoneNumber.Text = this.PhoneNumber;
            this.textBoxEmail.Text = this.Email;
            this.textBoxPhoneNumber.Enabled = "SMS".Equals(this.ReceiveBy) && !isBulkEdit;
            // This must run before the switch below, because it fills the combo items that the
            // switch selects by their translated text.
            this.RefreshTextTranslations();

            // Assigning SelectedItem raises SelectedIndexChanged, and that handler sets the email
            // box's enabled state. Any unknown key falls through to the first item.
            switch (this.ReceiveBy)
            {
                case "App":
                    this.comboBoxCodeVerificationType.SelectedItem = Lang.Translate("V16", "AuthenticationApp");
                    break;
                case "SMS":
                    this.comboBoxCodeVerificationType.SelectedItem = Lang.Translate("V16", "Sms");
                    break;
                case "Email":
                    this.comboBoxCodeVerificationType.SelectedItem = Lang.Translate("V16", "Email");
                    break;
                case "LetTheUserChoose":
                default:
                    this.comboBoxCodeVerificationType.SelectedItem = Lang.Translate("V16", "LetTheUserChoose");
                    break;
            }
        }

        private void RefreshTextTranslations()
        {
            this.Text = Lang.Translate("twofactor", "edituser");
            this.labelPhoneNumber.Text = Lang.Translate("twofactor", "smsphonenumber");
            this.labelPhoneNumberExample.Text = Lang.Translate("twofactor", "smsphonenumberexample");
            this.buttonEditUser.Text = Lang.Translate("twofactor", "edituser");
            this.labelHowToReceiveCode.Text = Lang.Translate("V16", "TwoFaHowToReceiveVerificationCode");
            // Clearing first keeps repeated calls from duplicating entries. The insert order 0 to
            // 3 is the index order that the selection handler switches on.
            this.comboBoxCodeVerificationType.Items.Clear();
            this.comboBoxCodeVerificationType.Items.Insert(0, Lang.Translate("V16", "LetTheUserChoose"));
            this.comboBoxCodeVerificationType.Items.Insert(1, Lang.Translate("V16", "AuthenticationApp"));
            this.comboBoxCodeVerificationType.Items.Insert(2, Lang.Translate("V16", "Sms"));
            this.comboBoxCodeVerificationType.Items.Insert(3, Lang.Translate("V16", "Email"));
        }

        private void TextBoxPhoneNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking a space as handled stops it from ever being typed.
            e.Handled = e.KeyChar == ' ';
        }

        private void TextBoxPhoneNumber_TextChanged(object sender, EventArgs e)
        {
            // This catches spaces that arrive by pasting. Reassigning Text raises this event
            // again, but the second pass finds no space, so it stops.
            if (textBoxPhoneNumber.Text.Contains(" "))
            {
                textBoxPhoneNumber.Text = textBoxPhoneNumber.Text.Replace(" ", "");
            }
        }

        private void ButtonEditUser_Click(object sender, EventArgs e)
        {
            // An empty phone or email is accepted, and only non-empty values are checked. On
            // failure the method returns without setting DialogResult, so the dialog stays open
            // for correction.
            if (!string.IsNullOrEmpty(this.textBoxPhoneNumber.Text) && !SmsConfiguration.IsValidInternationalPhoneNumber(this.textBoxPhoneNumber.Text))
            {
                MessageBox.Show(Lang.Translate("twofactor", "phonenumberisinvalid"), Lang.Translate("twofactor", "unabletosave"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.textBoxPhoneNumber.Focus();
                return;
            }

            if (!string.IsNullOrEmpty(this.textBoxEmail.Text) && !Common.Helper.EmailUtils.IsEmailValid(this.textBoxEmail.Text))
            {
                MessageBox.Show(Lang.Translate("V16","InvalidEmail"), Lang.Translate("twofactor", "unabletosave"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.textBoxEmail.Focus();
                return;
            }

            this.PhoneNumber = this.textBoxPhoneNumber.Text;
            this.Email = this.textBoxEmail.Text;
            // The display text is compared with the same translations used to fill the list. For
            // example, selecting the translated "Sms" yields "SMS". Anything unmatched, including
            // item 0, becomes "LetTheUserChoose".
            this.ReceiveBy = this.comboBoxCodeVerificationType.SelectedItem.ToString();

            if (this.ReceiveBy == Lang.Translate("V16", "AuthenticationApp"))
            {
                this.ReceiveBy = "App";
            }
            else if (this.ReceiveBy == Lang.Translate("V16", "Sms"))
            {
                this.ReceiveBy = "SMS";
            }
            else if (this.ReceiveBy == Lang.Translate("V16", "Email"))
            {
                this.ReceiveBy = "Email";
            }
            else
            {
                this.ReceiveBy = "LetTheUserChoose";
            }

            // On a form shown modally, setting DialogResult closes it and reports OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }

        private void comboBoxCodeVerificationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // The cases follow the insertion order in RefreshTextTranslations. The ReceiveBy value
            // set here is replaced from the selected item when the button is clicked.
            switch (comboBox.SelectedIndex)
            {
                case 0:
                    this.textBoxPhoneNumber.Enabled = false;
                    this.textBoxEmail.Enabled = false;
                    this.ReceiveBy = Lang.Translate("V16", "LetTheUserChoose");
                    break;
                case 1:
                    this.textBoxPhoneNumber.Enabled = false;
                    this.textBoxEmail.Enabled = false;
                    this.ReceiveBy = Lang.Translate("V16", "App");
                    break;
                case 2:
                    this.textBoxPhoneNumber.Enabled = !this.isBulkEdit;
                    this.textBoxEmail.Enabled = false;
                    this.ReceiveBy = Lang.Translate("V16", "SMS");
                    break;
                case 3:
                    this.textBoxEmail.Enabled = !this.isBulkEdit;
                    this.textBoxPhoneNumber.Enabled = false;
                    this.ReceiveBy = Lang.Translate("V16", "Email");
                    break;
                default:
                    break;
            }
        }
    }
}
