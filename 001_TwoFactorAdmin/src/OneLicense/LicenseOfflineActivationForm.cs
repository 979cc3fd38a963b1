/*
 * Shows a modal dialog for activating a license offline. The constructor fills a read-only text
 * box with an activation or rehost URL that carries this machine's hardware id and computer name,
 * and the user can copy it to the clipboard. The activate button shows help text and then asks for
 * a license file. When an existing file is picked, its path goes into LicenseFilePath and the
 * dialog result becomes OK, which closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OneLicense
{
    /// <summary>Launch this form and check the result of ShowDialog(): DialogResult.OK is success.</summary>
    internal class LicenseOfflineActivationForm : Form
    {
        private IContainer components;
        private Label labelLine;
        private Label labelTitle;
        private TextBox textBoxUrl;
        private Button buttonCopyUrl;
        private OpenFileDialog openFileDialog;
        private Button buttonActivate;

        /// <summary>
        /// Default translations, which are kept when the constructor receives null.
        /// </summary>
        private LicenseActivationTranslations translations = new LicenseActivationTranslations();

        /// <summary>
        /// Stays empty until a file is chosen, so callers should read it only after ShowDialog
        /// returns OK.
        /// </summary>
        internal string LicenseFilePath { get; private set; } = "";

        internal LicenseOfflineActivationForm(FormAction action, LicenseActivationTranslations translations)
        {
            if (translations != null) this.translations = translations;

            // Must run before the lines below, because it creates the controls they set.
            InitializeComponent();
            RefreshTranslatedText();

            // Load the activation button image
            buttonActivate.Image = TwoFactor.Admin.Properties.Resources.license;

            string hardwareId = Inventory.Current.HardwareId;

            // When the registry check passes, the stored hardware id replaces the live inventory
            // id, and the inventory id is passed as the third argument.
            if (RegistryIntegrity.IsValid()) hardwareId = (string)LicenseUtils.GetRegistryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Digital River\\License", "HardwareId", Inventory.Current.HardwareId);

            switch (action)
            {
                case FormAction.ActivateNewLicense:
                    textBoxUrl.Text = LicenseApi.ActivationUrlTemplate.Replace("{{HARDWAREID}}", hardwareId).Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
                case FormAction.ChangeLicensedComputer:
                    textBoxUrl.Text = LicenseApi.RehostUrlTemplate.Replace("{{HARDWAREID}}", hardwareId).Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
                // Sends both the stored id and the live inventory id, which differ only when the
                // registry value was used. An action not listed here leaves the URL box empty.
                case FormAction.RehostLicenseRequest:
                    textBoxUrl.Text = LicenseApi.RehostInvalidHardwareUrlTemplate.Replace("{{COMPUTERID}}", UnifiedLicense.Current.ComputerId).Replace("{{HARDWAREID}}", hardwareId).Replace("{{CURRENTHARDWAREID}}", Inventory.Current.HardwareId).Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
            }
        }

        private void RefreshTranslatedText()
        {
            Text = translations.Title;            
            labelTitle.Text = translations.Title;
            buttonCopyUrl.Text = translations.CopyUrl;
            // The leading spaces keep the text clear of the image, which is aligned to the left.
            buttonActivate.Text = "    " + translations.ActivateLicense;
        }

        private void ButtonCopyUrl_Click(object sender, EventArgs e)
        {
            // Selecting the text and focusing the box shows the user which text was copied.
            textBoxUrl.SelectAll();
            textBoxUrl.Focus();
            Clipboard.SetText(textBoxUrl.Text);           
        }

        private void ButtonActivate_TileClick(object sender, EventArgs e)
        {
            MessageBox.Show(translations.HelpOfflineActivation, translations.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            openFileDialog.Title = translations.LocateLicenseFile;
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // If the dialog is cancelled or the file does not exist, the form stays open and
            // LicenseFilePath keeps its old value.
            if (openFileDialog.ShowDialog() == DialogResult.OK && File.Exists(openFileDialog.FileName))
            {
                LicenseFilePath = openFileDialog.FileName;
                MessageBox.Show(translations.ActivationSuccess, translations.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Only a plain Escape is handled. Close leaves the result of a modal dialog as Cancel.
            if (ModifierKeys == Keys.None && keyData == Keys.Escape)
            {
                Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(LicenseOfflineActivationForm));
            this.labelLine = new Label();
            this.labelTitle = new Label();
            this.textBoxUrl = new TextBox();
            this.buttonCopyUrl = new Button();
            this.openFileDialog = new OpenFileDialog();
            this.buttonActivate = new Button();
            this.SuspendLayout();
            // 
            // labelLine
            // 
            this.labelLine.BackColor = Color.FromArgb(64, 64, 64);
            this.labelLine.Dock = DockStyle.Top;
            this.labelLine.Location = new Point(0, 0);
            this.labelLine.Margin = new Padding(0);
            this.labelLine.Name = "labelLine";
            this.labelLine.Size = new Size(790, 4);
            this.labelLine.TabIndex = 1;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Cursor = Cursors.Hand;
            this.labelTitle.Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelTitle.ForeColor = Color.DimGray;
            this.labelTitle.Location = new Point(40, 29);
            this.labelTitle.Margin = new Padding(0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(163, 25);
            this.labelTitle.TabIndex = 9;
            this.labelTitle.Text = "License Activation";
            this.labelTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBoxUrl
            // 
            this.textBoxUrl.BackColor = Color.White;
            this.textBoxUrl.Location = new Point(181, 91);
            this.textBoxUrl.Name = "textBoxUrl";
            this.textBoxUrl.ReadOnly = true;
            this.textBoxUrl.Size = new Size(595, 20);
            this.textBoxUrl.TabIndex = 15;
            // 
            // buttonCopyUrl
            // 
            this.buttonCopyUrl.BackColor = Color.White;
            this.buttonCopyUrl.Cursor = Cursors.Hand;
            this.buttonCopyUrl.FlatAppearance.BorderSize = 0;
            this.buttonCopyUrl.FlatStyle = FlatStyle.Flat;
            this.buttonCopyUrl.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.buttonCopyUrl.ImageAlign = ContentAlignment.MiddleRight;
            this.buttonCopyUrl.Location = new Point(45, 79);
            this.buttonCopyUrl.Name = "buttonCopyUrl";
            this.buttonCopyUrl.Size = new Size(125, 42);
            this.buttonCopyUrl.TabIndex = 17;
            this.buttonCopyUrl.Text = "Copy activation URL";
            this.buttonCopyUrl.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonCopyUrl.UseVisualStyleBackColor = false;
            this.buttonCopyUrl.Click += new EventHandler(this.ButtonCopyUrl_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "ini";
            // 
            // buttonActivate
            // 
            this.buttonActivate.BackColor = Color.White;
            this.buttonActivate.Cursor = Cursors.Hand;
            this.buttonActivate.FlatAppearance.BorderSize = 0;
            this.buttonActivate.FlatStyle = FlatStyle.Flat;
            this.buttonActivate.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.buttonActivate.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonActivate.Location = new Point(45, 137);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new Size(731, 42);
            this.buttonActivate.TabIndex = 18;
            this.buttonActivate.Text = "Activate your license";
            this.buttonActivate.TextAlign = ContentAlignment.MiddleLeft;
            this.buttonActivate.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonActivate.UseVisualStyleBackColor = false;
            this.buttonActivate.Click += new EventHandler(this.ButtonActivate_TileClick);
            // 
            // LicenseOfflineActivationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(790, 515);
            this.Controls.Add(this.buttonActivate);
            this.Controls.Add(this.buttonCopyUrl);
            this.Controls.Add(this.textBoxUrl);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelLine);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "LicenseOfflineActivationForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "License Activation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
