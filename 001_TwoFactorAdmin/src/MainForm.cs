/*
 * Routes the admin window's navigation. Each menu button builds a new screen and hands it to
 * ShowControl, which disposes the previous screen and docks the new one into panelScreen.
 * UnifiedLicense's validity is read twice: by the constructor, to pick the first screen, and by
 * RefreshButtonsStates, to lock the menu. CreateButton also builds UsersControl's toolbar buttons,
 * so both share one flat style. The Authentication Server entry opens a modal dialog instead and
 * leaves the current screen as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OneLicense;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    /// <summary>
    /// The main window: an 85 px header, a 200 px menu on the left and one screen at a time in the
    /// 806 x 554 rest, where AbstractControl places the screens. While no licence is valid only the
    /// License entry is enabled and the window opens on it.
    /// </summary>
    internal class MainForm : Form
    {
        private Panel panelHeader;
        private PictureBox pictureBoxLogo;
        private Label labelTitle;
        private Label labelLine;
        private FlowLayoutPanel flowLayoutPanelMenu;
        private Button buttonUsers;
        private Button buttonSms;
        private Button buttonEmail;
        private Button buttonSmsRequests;
        private Button buttonAdvanced;
        private Button buttonLicense;
        private Button buttonAuthenticationServer;
        private Panel panelScreen;
        /// <summary>
        /// The screen now shown; null until the constructor's first ShowControl call.
        /// </summary>
        private AbstractControl currentControl;

        internal MainForm()
        {
            // The controls must exist before their texts and enabled states are set below.
            this.InitializeComponent();
            this.RefreshTextTranslations();
            this.RefreshButtonsStates();

            // The first screen follows the same licence check as the menu, so an unlicensed start
            // lands on the one entry left enabled.
            if (!UnifiedLicense.Current.GetLicenseIsCurrentlyValid())
            {
                this.ShowControl(new LicenseControl());
            }
            else
            {
                this.ShowControl(new UsersControl());
            }
        }

        private void RefreshTextTranslations()
        {
            this.Text = Product.Name + " - " + Lang.Translate("twofactor", "title");
            this.labelTitle.Text = Product.Name + " - " + Lang.Translate("twofactor", "title");
            this.buttonUsers.Text = Lang.Translate("twofactor", "users");
            this.buttonSms.Text = Lang.Translate("twofactor", "smsconfigure");
            this.buttonEmail.Text = Lang.Translate("V16", "EmailSettings");
            this.buttonSmsRequests.Text = Lang.Translate("V14", "SmsRequests");
            this.buttonAdvanced.Text = Lang.Translate("V12", "advanced");
            this.buttonLicense.Text = Lang.Translate("twofactor", "license");
            this.buttonAuthenticationServer.Text = Lang.Translate("twofactor", "authservertitle");
        }

        /// <summary>
        /// Enables every entry but License only while the licence is valid; LicenseControl calls this
        /// after a licence change.
        /// </summary>
        internal void RefreshButtonsStates()
        {
            bool isLicenseValid = UnifiedLicense.Current.GetLicenseIsCurrentlyValid();
            // All seven menu buttons are children of this panel, so the Authentication Server
            // entry is locked too while the licence is invalid.
            foreach (Control button in this.flowLayoutPanelMenu.Controls)
            {
                button.Enabled = isLicenseValid || button == this.buttonLicense;
            }
        }

        /// <summary>
        /// Replaces the screen shown with the given one.
        /// </summary>
        private void ShowControl(AbstractControl control)
        {
            // Disposing a WinForms control also removes it from its parent, so panelScreen holds
            // one screen at a time; the first call has nothing to dispose.
            this.currentControl?.Dispose();
            this.currentControl = control;
            // The screen fills the space left by the header and the menu, as both are scaled with
            // the window's font.
            control.Dock = DockStyle.Fill;
            this.panelScreen.Controls.Add(control);
        }

        private void ButtonUsers_Click(object sender, EventArgs e)
        {
            this.ShowControl(new UsersControl());
        }

        private void ButtonSms_Click(object sender, EventArgs e)
        {
            this.ShowControl(new ConfigureTalteriaSMSControl());
        }

        private void ButtonEmail_Click(object sender, EventArgs e)
        {
            this.ShowControl(new Controls.SmtpSettingsControl());
        }

        private void ButtonSmsRequests_Click(object sender, EventArgs e)
        {
            this.ShowControl(new SmsRequestsControl());
        }

        private void ButtonAdvanced_Click(object sender, EventArgs e)
        {
            this.ShowControl(new AdvancedControl());
        }

        private void ButtonLicense_Click(object sender, EventArgs e)
        {
            this.ShowControl(new LicenseControl());
        }

        private void ButtonAuthenticationServer_Click(object sender, EventArgs e)
        {
            // The dialog is owned by this window, and the using block disposes it once it closes.
            using (SetAuthenticationServerUrlForm form = new SetAuthenticationServerUrlForm())
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// A flat white button with its image before its text, as the screens' buttons are.
        /// </summary>
        internal static Button CreateButton(string name, Image image, Size size, Padding margin, EventHandler click)
        {
            // Callers pass size and margin, so the menu (200 x 45) and UsersControl's toolbar (125
            // x 45) share one look at different sizes.
            Button button = new Button();
            button.BackColor = System.Drawing.Color.White;
            button.Cursor = System.Windows.Forms.Cursors.Hand;
            button.FlatAppearance.BorderSize = 0;
            button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            button.Image = image;
            button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            button.Margin = margin;
            button.Name = name;
            button.Size = size;
            button.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            button.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            button.UseVisualStyleBackColor = false;
            button.Click += click;
            return button;
        }

        private static Button CreateMenuButton(string name, Image image, EventHandler click)
        {
            // The width matches the 200 px menu, and the 1 px bottom margin lets the menu's grey
            // show as a line between buttons; seven buttons take 7 x 46 = 322 of the menu's 554 px
            // height.
            return CreateButton(name, image, new System.Drawing.Size(200, 45), new System.Windows.Forms.Padding(0, 0, 0, 1), click);
        }

        /// <summary>
        /// The client size adds up the parts: 85 px header + 554 px below gives 639 high, and 200
        /// px menu + 806 px screen gives 1006 wide, kept fixed by the single border and the missing
        /// maximize box. Menu buttons appear top-down in the order they are added, and the 4 px
        /// coloured label at y 81 forms the header's bottom edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelHeader = new System.Windows.Forms.Panel();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelLine = new System.Windows.Forms.Label();
            this.flowLayoutPanelMenu = new System.Windows.Forms.FlowLayoutPanel();
            this.panelScreen = new System.Windows.Forms.Panel();
            this.buttonUsers = CreateMenuButton("buttonUsers", global::TwoFactor.Admin.Properties.Resources.home_users, this.ButtonUsers_Click);
            this.buttonSms = CreateMenuButton("buttonSms", global::TwoFactor.Admin.Properties.Resources.home_sms, this.ButtonSms_Click);
            this.buttonEmail = CreateMenuButton("buttonEmail", global::TwoFactor.Admin.Properties.Resources.email, this.ButtonEmail_Click);
            this.buttonSmsRequests = CreateMenuButton("buttonSmsRequests", global::TwoFactor.Admin.Properties.Resources.home_reset, this.ButtonSmsRequests_Click);
            this.buttonAdvanced = CreateMenuButton("buttonAdvanced", global::TwoFactor.Admin.Properties.Resources.home_advanced, this.ButtonAdvanced_Click);
            this.buttonLicense = CreateMenuButton("buttonLicense", global::TwoFactor.Admin.Properties.Resources.home_license, this.ButtonLicense_Click);
            this.buttonAuthenticationServer = CreateMenuButton("buttonAuthenticationServer", global::TwoFactor.Admin.Properties.Resources.home_home, this.ButtonAuthenticationServer_Click);
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.flowLayoutPanelMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.pictureBoxLogo);
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Controls.Add(this.labelLine);
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Margin = new System.Windows.Forms.Padding(0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(1006, 85);
            this.panelHeader.TabIndex = 0;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Image = global::TwoFactor.Admin.Properties.Resources.logo;
            this.pictureBoxLogo.Location = new System.Drawing.Point(20, 10);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(160, 61);
            this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxLogo.TabIndex = 0;
            this.pictureBoxLogo.TabStop = false;
            // 
            // labelTitle
            // 
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.DimGray;
            this.labelTitle.Location = new System.Drawing.Point(240, 10);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(726, 61);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelLine
            // 
            this.labelLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(146)))), ((int)(((byte)(4)))));
            this.labelLine.Location = new System.Drawing.Point(0, 81);
            this.labelLine.Margin = new System.Windows.Forms.Padding(0);
            this.labelLine.Name = "labelLine";
            this.labelLine.Size = new System.Drawing.Size(1006, 4);
            this.labelLine.TabIndex = 2;
            // 
            // flowLayoutPanelMenu
            // 
            this.flowLayoutPanelMenu.BackColor = System.Drawing.Color.Gainsboro;
            this.flowLayoutPanelMenu.Controls.Add(this.buttonUsers);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonSms);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonEmail);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonSmsRequests);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonAdvanced);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonLicense);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonAuthenticationServer);
            this.flowLayoutPanelMenu.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelMenu.Location = new System.Drawing.Point(0, 85);
            this.flowLayoutPanelMenu.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelMenu.Name = "flowLayoutPanelMenu";
            this.flowLayoutPanelMenu.Size = new System.Drawing.Size(200, 554);
            this.flowLayoutPanelMenu.TabIndex = 1;
            this.flowLayoutPanelMenu.WrapContents = false;
            // 
            // panelScreen
            // 
            this.panelScreen.Location = new System.Drawing.Point(200, 85);
            this.panelScreen.Margin = new System.Windows.Forms.Padding(0);
            this.panelScreen.Name = "panelScreen";
            this.panelScreen.Size = new System.Drawing.Size(806, 554);
            this.panelScreen.TabIndex = 2;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(1006, 639);
            this.Controls.Add(this.panelScreen);
            this.Controls.Add(this.flowLayoutPanelMenu);
            this.Controls.Add(this.panelHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.panelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.flowLayoutPanelMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
