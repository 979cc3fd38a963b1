/*
 * Fills whichever value control suits the setting, hides the other, and on Save reads back the one
 * in use, checks it with the setting's IsValidValue and only then writes Setting.Value, which the
 * caller reads after the dialog returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    /// <summary>
    /// Edits the value of one advanced setting: a text box for text and number settings, a drop-down
    /// for a choice setting. OK stores the value in Setting.Value and closes only for a valid value.
    /// </summary>
    internal class SettingForm : Form
    {
        private Label labelTitle;
        private Label labelDescription;
        private TextBox textBoxValue;
        private ComboBox comboBoxValue;
        private Button buttonSave;

        internal AdvancedSetting Setting { get; private set; }

        internal SettingForm(AdvancedSetting setting)
        {
            this.InitializeComponent();
            this.Setting = setting;

            this.Text = setting.Title;
            this.labelTitle.Text = setting.Title;
            this.labelDescription.Text = setting.Description;
            this.buttonSave.Text = Lang.Translate("twofactor", "save");

            if (setting is ChoiceSetting choiceSetting)
            {
                // Items are shown translated; their index maps back to AvailableChoices.
                this.comboBoxValue.Items.AddRange(choiceSetting.AvailableChoices.Select(choiceSetting.TranslateAvailableChoice).ToArray());
                // A stored value missing from AvailableChoices gives index -1, which leaves the
                // drop-down with no selection.
                this.comboBoxValue.SelectedIndex = Array.IndexOf(choiceSetting.AvailableChoices, setting.Value);
                this.textBoxValue.Visible = false;
            }
            else
            {
                this.textBoxValue.Text = setting.Value;
                this.comboBoxValue.Visible = false;
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            string value = this.textBoxValue.Text;
            if (this.Setting is ChoiceSetting choiceSetting)
            {
                // With nothing selected the value checked is null, so IsValidValue decides whether
                // an empty choice is accepted.
                value = this.comboBoxValue.SelectedIndex < 0 ? null : choiceSetting.AvailableChoices[this.comboBoxValue.SelectedIndex];
            }

            if (!this.Setting.IsValidValue(value))
            {
                MessageBox.Show(Lang.Translate("twofactor", "invalidvalue"), Lang.Translate("twofactor", "unabletosave"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // On an invalid value the dialog stays open with the input kept for correction.
                return;
            }

            this.Setting.Value = value;
            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Text box and drop-down share the spot at (20, 120), which works because the constructor
        /// hides one of them; AcceptButton makes Enter run the same check as clicking Save.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxValue = new System.Windows.Forms.TextBox();
            this.comboBoxValue = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(20, 15);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(446, 30);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new System.Drawing.Point(20, 50);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(446, 60);
            this.labelDescription.TabIndex = 1;
            // 
            // textBoxValue
            // 
            this.textBoxValue.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxValue.Location = new System.Drawing.Point(20, 120);
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.Size = new System.Drawing.Size(446, 22);
            this.textBoxValue.TabIndex = 2;
            // 
            // comboBoxValue
            // 
            this.comboBoxValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxValue.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxValue.Location = new System.Drawing.Point(20, 120);
            this.comboBoxValue.Name = "comboBoxValue";
            this.comboBoxValue.Size = new System.Drawing.Size(226, 21);
            this.comboBoxValue.TabIndex = 3;
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = System.Drawing.Color.White;
            this.buttonSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonSave.FlatAppearance.BorderSize = 0;
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSave.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSave.Image = global::TwoFactor.Admin.Properties.Resources.save;
            this.buttonSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonSave.Location = new System.Drawing.Point(306, 160);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(160, 40);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // SettingForm
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(486, 220);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.comboBoxValue);
            this.Controls.Add(this.textBoxValue);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
