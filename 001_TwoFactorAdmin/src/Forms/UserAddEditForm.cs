using Tulpep.ActiveDirectoryObjectPicker;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TwoFactor.Admin.Helpers;
using TwoFactor.Admin.Properties;
using TwoFactor.Common;
using System.Runtime.InteropServices;
using log4net;

namespace TwoFactor.Admin.Forms
{
    public class UserAddEditForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private Button btSaveUser;
        /// <summary>
        /// Custom tile control; its TileClick event opens the directory picker.
        /// </summary>
        private Tile btFindInAd;

        // ReSharper disable once InconsistentNaming
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("UserAddEditForm");
        private Label LabelHelpAddUser;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel;

        /// <summary>
        /// Reading this property also rewrites the text box. A name without a backslash gets the
        /// machine name as its prefix, so "Alice" on machine "srv1" becomes "SRV1\alice". Empty
        /// text is returned unchanged.
        /// </summary>
        public string DomainName
        {
            get
            {
                if (!string.IsNullOrEmpty(txtUserName.Text) && !txtUserName.Text.Contains(@"\"))
                {
                    txtUserName.Text = Environment.MachineName.ToUpperInvariant() + @"\" + txtUserName.Text.ToLowerInvariant();
                }
                return txtUserName.Text;
            }
        }

        /// <summary>
        /// Filled only from the picker's "mobile" attribute and left as the empty string when the
        /// name is typed by hand.
        /// </summary>
        public string MobilePhone { get; private set; } = "";

        public UserAddEditForm(string user = null)
        {
            InitializeComponent();

            // A supplied user means edit mode: prefill the name and show the edit icon instead of
            // the add icon.
            if (!string.IsNullOrEmpty(user))
            {
                txtUserName.Text = user;
                Icon = Resources.user_edition;
            }
            else
            {
                Icon = Resources.user_add;
            }

            // Refresh the translations on all controls on this form.
            RefreshTranslations();
        }

        /// <summary>
        /// Sets the default translated texts on the controls on this form.
        /// </summary>
        private void RefreshTranslations()
        {
            labelUserName.Text = Lang.Translate("RemoteWork", "Username");
            LabelHelpAddUser.Text = Lang.Translate("RemoteWork", "HelpAddUser");
            btSaveUser.Text = Lang.Translate("RemoteWork", "Save");
            btFindInAd.Title = Lang.Translate("RemoteWork", "FindInAD");
        }

        private void btSaveUser_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before closing lets the caller of ShowDialog see OK and then
            // read DomainName and MobilePhone.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btFindInAd_TileClick(object sender, EventArgs e)
        {
            // Searching defaults to the local computer unless the signed-in user's domain matches
            // the domain this computer is joined to.
            var defaultLocation = Locations.LocalComputer;

            if (Groups.TryGetComputerDomain(out var computerDomain) && Environment.UserDomainName.Equals(computerDomain, StringComparison.InvariantCultureIgnoreCase))
            {
                // Default to the joined domain when the user is authenticated on a server part of a domain.
                defaultLocation = Locations.JoinedDomain;
            }

            var picker = new DirectoryObjectPickerDialog
            {
                AllowedObjectTypes = ObjectTypes.Users,
                DefaultObjectTypes = ObjectTypes.Users,
                AllowedLocations = Locations.All,
                DefaultLocations = defaultLocation,
                MultiSelect = false,
                ShowAdvancedView = true,
                AttributesToFetch = { "sAMAccountName", "mobile", "objectSid" }
            };

            if (picker.ShowDialog() == DialogResult.OK)
            {
                // MultiSelect is off, so at most one object is expected. With several, the last
                // one would set the text box and phone.
                foreach (DirectoryObject user in picker.SelectedObjects)
                {
                    // A missing sAMAccountName is treated as a local machine account rather than a
                    // domain account.
                    bool isLocal = user.FetchedAttributes[0] == null;
                    var userDomainName = "";
                    if (isLocal)
                    {
                        // User from the computer
                        log.Debug("The selected user is from the local computer.");
                        try
                        {
                            // The builder capacities are passed by ref as buffer lengths, so
                            // LookupAccountSid can write the account and domain names into them.
                            var name = new StringBuilder(104);
                            var nameLength = name.Capacity;
                            var domain = new StringBuilder(15);
                            var domainLength = domain.Capacity;

                            // Resolves the binary objectSid (attribute 2) into its domain and
                            // account name.
                            if (Win32.LookupAccountSid(null, (byte[])user.FetchedAttributes[2], name, ref nameLength,
                                                      domain, ref domainLength, out _))
                            {
                                userDomainName = domain.ToString().ToUpperInvariant() + "\\" + name.ToString().ToLowerInvariant();
                            }
                            else
                            {
                                // On failure, the last Win32 error is logged and the name falls
                                // back to MACHINE\name built from the picker's display name.
                                var errorCode = Marshal.GetLastWin32Error();
                                log.Error(string.Format("An error occurred while retreiving user domain name: {0}", errorCode));
                                userDomainName = Environment.MachineName.ToUpperInvariant() + "\\" + user.Name.ToLowerInvariant();
                                log.Debug("Default User Domain Name: " + userDomainName);
                            }
                        }
                        catch (Exception exception)
                        {
                            log.Error("An error occurred while retreiving user domain name", exception);
                            userDomainName = Environment.MachineName.ToUpperInvariant() + "\\" + user.Name.ToLowerInvariant();
                            log.Debug("Default User Domain Name: " + userDomainName);
                        }
                    }
                    else
                    {
                        // User from the domain
                        log.Debug("The selected user is from the domain.");
                        log.Debug($"sAMAccountName: {user.FetchedAttributes[0]}");
                        if (!string.IsNullOrEmpty(user.Upn))
                        {
                            log.Debug("UPN: " + user.Upn);
                            // The UPN is converted first. The sAMAccountName is used as a fallback
                            // only when there is no UPN or the conversion returns empty.
                            userDomainName = Utils.ConvertUPNToLogin(user.Upn);
                        }
                        if (string.IsNullOrEmpty(userDomainName))
                        {
                            userDomainName = Environment.UserDomainName.ToUpperInvariant() + "\\" + ((string)user.FetchedAttributes[0]).ToLowerInvariant();
                            log.Debug("Default User Domain Name: " + userDomainName);
                        }
                        // Any result still in user@domain form is cut to the part before '@', so
                        // "jdoe@corp" becomes "jdoe".
                        if (userDomainName.Contains("@"))
                        {
                            log.Debug("User Domain Name contains an '@': " + userDomainName);
                            var split = userDomainName.Split('@');
                            userDomainName = string.IsNullOrEmpty(split[0]) ? "" : split[0];
                        }
                    }

                    log.Debug("Selected User Domain Name: " + userDomainName);
                    txtUserName.Text = userDomainName;
                    MobilePhone = (string)user.FetchedAttributes[1];
                }
            }
        }

        /// <summary>
        /// Undertake custom disposing of components.
        /// </summary>
        /// <param name="disposing">Whether or not this should happen.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on explicit disposal, not during
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        // ReSharper disable once InconsistentNaming
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserAddEditForm));
            this.labelUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.btSaveUser = new System.Windows.Forms.Button();
            this.btFindInAd = new Tile();
            this.LabelHelpAddUser = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelUserName.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUserName.Location = new System.Drawing.Point(8, 15);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(36, 28);
            this.labelUserName.TabIndex = 6;
            this.labelUserName.Text = "Name";
            this.labelUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtUserName
            // 
            this.txtUserName.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUserName.Location = new System.Drawing.Point(50, 18);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(218, 22);
            this.txtUserName.TabIndex = 8;
            // 
            // btSaveUser
            // 
            this.btSaveUser.BackColor = System.Drawing.Color.White;
            this.btSaveUser.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btSaveUser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btSaveUser.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btSaveUser.FlatAppearance.BorderSize = 0;
            this.btSaveUser.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSaveUser.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSaveUser.Location = new System.Drawing.Point(15, 189);
            this.btSaveUser.Margin = new System.Windows.Forms.Padding(15);
            this.btSaveUser.Name = "btSaveUser";
            this.btSaveUser.Size = new System.Drawing.Size(383, 39);
            this.btSaveUser.TabIndex = 13;
            this.btSaveUser.Text = "Save";
            this.btSaveUser.UseVisualStyleBackColor = false;
            this.btSaveUser.Click += new System.EventHandler(this.btSaveUser_Click);
            // 
            // btFindInAd
            // 
            this.btFindInAd.BackColor = System.Drawing.Color.White;
            this.btFindInAd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btFindInAd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btFindInAd.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btFindInAd.HasHoverEffect = true;
            this.btFindInAd.Icon = TwoFactor.Admin.Properties.Resources.systemtools_usersandgroups;
            this.btFindInAd.Location = new System.Drawing.Point(15, 15);
            this.btFindInAd.Margin = new System.Windows.Forms.Padding(15);
            this.btFindInAd.Name = "btFindInAd";
            this.btFindInAd.Size = new System.Drawing.Size(383, 38);
            this.btFindInAd.TabIndex = 12;
            this.btFindInAd.Title = "Find in local users or Active Directory";
            this.btFindInAd.TileClick += new System.EventHandler(this.btFindInAd_TileClick);
            // 
            // LabelHelpAddUser
            // 
            this.LabelHelpAddUser.AutoSize = true;
            this.LabelHelpAddUser.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic);
            this.LabelHelpAddUser.Location = new System.Drawing.Point(5, 43);
            this.LabelHelpAddUser.Margin = new System.Windows.Forms.Padding(0);
            this.LabelHelpAddUser.Name = "LabelHelpAddUser";
            this.LabelHelpAddUser.Size = new System.Drawing.Size(366, 13);
            this.LabelHelpAddUser.TabIndex = 14;
            this.LabelHelpAddUser.Text = "Enter a username (for example : domain\\john) or click to add a user from AD";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btFindInAd, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btSaveUser, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(413, 243);
            this.tableLayoutPanel1.TabIndex = 16;
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.labelUserName);
            this.flowLayoutPanel.Controls.Add(this.txtUserName);
            this.flowLayoutPanel.Controls.Add(this.LabelHelpAddUser);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.Location = new System.Drawing.Point(3, 71);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Padding = new System.Windows.Forms.Padding(5, 15, 5, 5);
            this.flowLayoutPanel.Size = new System.Drawing.Size(407, 100);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // UserAddEditForm
            // 
            this.AcceptButton = this.btSaveUser;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 243);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UserAddEditForm";
            this.ShowInTaskbar = false;
            this.Text = "Add User";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
