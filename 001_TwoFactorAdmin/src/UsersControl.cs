/*
 * Manages the 2FA member list. Rows come from TwoFactorMember.GetAll, and each row's Tag holds its
 * member, so the handlers act on those objects rather than on the shown text. Every action calls
 * the members' own methods and then RefreshList, which reloads all rows from storage and
 * re-evaluates the toolbar. Edit and reset filter the selection down to users again before acting,
 * so groups are never passed to them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TwoFactor.Admin.Forms;
using TwoFactor.Admin.Properties;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
    /// <summary>
    /// Lists the 2FA members (enabled users and groups, and users holding a secret) and adds, edits,
    /// removes and resets them. Groups have no edit dialog and no secret: they can only be removed.
    /// </summary>
    internal class UsersControl : AbstractControl
    {
        private TableLayoutPanel tableLayoutPanelMain;
        private FlowLayoutPanel flowLayoutPanelMenu;
        private Button buttonAdd;
        private Button buttonEdit;
        private Button buttonRemove;
        private Button buttonReset;
        private ListView listViewMembers;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderType;
        private ColumnHeader columnHeaderActivated;
        private ColumnHeader columnHeaderReceiveBy;
        private ColumnHeader columnHeaderPhoneNumber;
        private ColumnHeader columnHeaderEmail;

        /// <summary>
        /// RefreshList ends with RefreshButtonsStates, so with nothing selected the screen opens
        /// with Edit, Remove and Reset disabled.
        /// </summary>
        internal UsersControl()
        {
            InitializeComponent();
            Translate();
            RefreshList();
        }

        private void Translate()
        {
            this.buttonAdd.Text = Lang.Translate("twofactor", "adduser");
            this.buttonEdit.Text = Lang.Translate("twofactor", "edituser");
            this.buttonRemove.Text = Lang.Translate("lockout", "remove");
            this.buttonReset.Text = Lang.Translate("twofactor", "reset");
            this.columnHeaderName.Text = Lang.Translate("lockout", "name");
            this.columnHeaderType.Text = Lang.Translate("twofactor", "type");
            this.columnHeaderActivated.Text = Lang.Translate("twofactor", "activated");
            this.columnHeaderReceiveBy.Text = Lang.Translate("V16", "TwoFaHowToReceiveVerificationCode");
            this.columnHeaderPhoneNumber.Text = Lang.Translate("twofactor", "smsphonenumber");
            this.columnHeaderEmail.Text = Lang.Translate("V16", "Email");
        }

        /// <summary>
        /// The receive method as UserForm shows it.
        /// </summary>
        private static string TranslateReceiveBy(string receiveBy)
        {
            // Any other value, null included, is shown as letting the user choose.
            switch (receiveBy)
            {
                case ReceiveMethod.App:
                    return Lang.Translate("V16", "AuthenticationApp");
                case ReceiveMethod.SMS:
                    return Lang.Translate("V16", "Sms");
                case ReceiveMethod.Email:
                    return Lang.Translate("V16", "Email");
                default:
                    return Lang.Translate("V16", "LetTheUserChoose");
            }
        }

        private void RefreshList()
        {
            // BeginUpdate and EndUpdate hold redrawing until every row is added.
            listViewMembers.BeginUpdate();
            // Clearing also drops the selection, which is why the buttons are refreshed at the
            // end.
            listViewMembers.Items.Clear();
            foreach (TwoFactorMember member in TwoFactorMember.GetAll())
            {
                // Ascending sorting orders rows by this first column, the domain name; the Tag
                // carries the member back to the handlers.
                ListViewItem item = new ListViewItem(member.DomainName) { Name = member.DomainName, Tag = member };
                item.SubItems.Add(Lang.Translate("twofactor", member.Type));
                item.SubItems.Add(Lang.Translate("SettingsDefs", member.IsActivated ? "yes" : "no"));
                // Groups get a blank receive cell, and a null phone number or e-mail also shows as
                // blank.
                item.SubItems.Add(member.IsUser ? TranslateReceiveBy(member.ReceiveBy) : "");
                item.SubItems.Add(member.PhoneNumber ?? "");
                item.SubItems.Add(member.Email ?? "");
                listViewMembers.Items.Add(item);
            }
            listViewMembers.EndUpdate();
            RefreshButtonsStates();
        }

        private List<TwoFactorMember> GetSelectedMembers()
        {
            return listViewMembers.SelectedItems.Cast<ListViewItem>().Select(item => (TwoFactorMember)item.Tag).ToList();
        }

        /// <summary>
        /// Edit and reset take users only; remove takes any selection.
        /// </summary>
        private void RefreshButtonsStates()
        {
            List<TwoFactorMember> selected = GetSelectedMembers();
            // Example: one user and one group selected gives Count 2 but not all users, so Edit
            // and Reset are off while Remove stays on.
            this.buttonEdit.Enabled = this.buttonReset.Enabled = selected.Count > 0 && selected.All(member => member.IsUser);
            this.buttonRemove.Enabled = selected.Count > 0;
        }

        private void ListViewMembers_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshButtonsStates();
        }

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            using (UserAddEditForm form = new UserAddEditForm())
            {
                // A cancelled dialog or an empty name adds nothing.
                if (form.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(form.DomainName))
                {
                    TwoFactorMember member = new TwoFactorMember(form.DomainName, MemberType.User);
                    member.Enable();
                    // Without a phone number the new user is only enabled and nothing else is
                    // written.
                    if (!string.IsNullOrEmpty(form.MobilePhone))
                    {
                        // The stored member keeps the receive method it may already have.
                        TwoFactorMember stored = TwoFactorMember.GetAll().First(m => m.DomainName == member.DomainName);
                        // Only the phone number changes; the stored e-mail is passed back as it
                        // was.
                        stored.SetChannel(stored.ReceiveBy, form.MobilePhone, stored.Email);
                    }
                    RefreshList();
                }
            }
        }

        private void ButtonEdit_Click(object sender, EventArgs e)
        {
            List<TwoFactorMember> users = GetSelectedMembers().Where(member => member.IsUser).ToList();
            // Groups are dropped from the selection; with no user left nothing happens.
            if (users.Count == 0)
            {
                return;
            }

            bool isBulkEdit = users.Count > 1;
            // The first selected user's receive method, phone number and e-mail fill the dialog in
            // both modes; with three users selected, the dialog shows the first one's values and
            // isBulkEdit is true.
            using (UserForm form = new UserForm(users[0].ReceiveBy, users[0].PhoneNumber, isBulkEdit, users[0].Email))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // A bulk edit sets the receive method only; each user keeps its own phone number
                    // and e-mail.
                    foreach (TwoFactorMember user in users)
                    {
                        user.SetChannel(form.ReceiveBy, isBulkEdit ? user.PhoneNumber : form.PhoneNumber, isBulkEdit ? user.Email : form.Email);
                    }
                    RefreshList();
                }
            }
        }

        private void ButtonRemove_Click(object sender, EventArgs e)
        {
            foreach (TwoFactorMember member in GetSelectedMembers())
            {
                // Every selected member leaves 2FA; only users also have their secret deleted.
                member.Remove();
                if (member.IsUser)
                {
                    member.RemoveSecret();
                }
            }
            RefreshList();
        }

        private void ButtonReset_Click(object sender, EventArgs e)
        {
            // Groups in the selection are skipped; each user's secret is reset in turn.
            foreach (TwoFactorMember user in GetSelectedMembers().Where(member => member.IsUser))
            {
                user.ResetSecret();
            }
            RefreshList();
        }

        private static Button CreateMenuButton(string name, Image image, EventHandler click)
        {
            // Each button takes 125 + 3 + 3 = 131 px across, so the four fit in the 800 px
            // toolbar, and 45 + 3 + 3 = 51 px matches the toolbar's height inside its 57 px row.
            return MainForm.CreateButton(name, image, new Size(125, 45), new Padding(3), click);
        }

        /// <summary>
        /// The 10 px middle row is an empty gap between toolbar and list; the column widths add up
        /// to 200 + 60 + 70 + 140 + 120 + 160 = 750 px, inside the list's 766 px width between its
        /// 20 px side margins.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.flowLayoutPanelMenu = new FlowLayoutPanel();
            this.buttonAdd = CreateMenuButton("buttonAdd", Resources.add, this.ButtonAdd_Click);
            this.buttonEdit = CreateMenuButton("buttonEdit", Resources.edit, this.ButtonEdit_Click);
            this.buttonRemove = CreateMenuButton("buttonRemove", Resources.remove, this.ButtonRemove_Click);
            this.buttonReset = CreateMenuButton("buttonReset", Resources.reset, this.ButtonReset_Click);
            this.listViewMembers = new ListView();
            this.columnHeaderName = new ColumnHeader();
            this.columnHeaderType = new ColumnHeader();
            this.columnHeaderActivated = new ColumnHeader();
            this.columnHeaderReceiveBy = new ColumnHeader();
            this.columnHeaderPhoneNumber = new ColumnHeader();
            this.columnHeaderEmail = new ColumnHeader();
            this.tableLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.flowLayoutPanelMenu, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.listViewMembers, 0, 2);
            this.tableLayoutPanelMain.Dock = DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 57F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Size = new Size(806, 554);
            this.tableLayoutPanelMain.TabIndex = 1;
            // 
            // flowLayoutPanelMenu
            // 
            this.flowLayoutPanelMenu.Controls.Add(this.buttonAdd);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonEdit);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonRemove);
            this.flowLayoutPanelMenu.Controls.Add(this.buttonReset);
            this.flowLayoutPanelMenu.Dock = DockStyle.Fill;
            this.flowLayoutPanelMenu.Location = new Point(3, 3);
            this.flowLayoutPanelMenu.Name = "flowLayoutPanelMenu";
            this.flowLayoutPanelMenu.Size = new Size(800, 51);
            this.flowLayoutPanelMenu.TabIndex = 1;
            // 
            // listViewMembers
            // 
            this.listViewMembers.BackColor = Color.WhiteSmoke;
            this.listViewMembers.BorderStyle = BorderStyle.None;
            this.listViewMembers.Columns.AddRange(new ColumnHeader[] {
                this.columnHeaderName,
                this.columnHeaderType,
                this.columnHeaderActivated,
                this.columnHeaderReceiveBy,
                this.columnHeaderPhoneNumber,
                this.columnHeaderEmail});
            this.listViewMembers.Dock = DockStyle.Fill;
            this.listViewMembers.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.listViewMembers.FullRowSelect = true;
            this.listViewMembers.HideSelection = false;
            this.listViewMembers.Location = new Point(20, 72);
            this.listViewMembers.Margin = new Padding(20, 5, 20, 5);
            this.listViewMembers.Name = "listViewMembers";
            this.listViewMembers.Size = new Size(766, 477);
            this.listViewMembers.Sorting = SortOrder.Ascending;
            this.listViewMembers.TabIndex = 7;
            this.listViewMembers.UseCompatibleStateImageBehavior = false;
            this.listViewMembers.View = View.Details;
            this.listViewMembers.SelectedIndexChanged += new EventHandler(this.ListViewMembers_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 200;
            // 
            // columnHeaderType
            // 
            this.columnHeaderType.Text = "Type";
            this.columnHeaderType.Width = 60;
            // 
            // columnHeaderActivated
            // 
            this.columnHeaderActivated.Text = "Activated";
            this.columnHeaderActivated.Width = 70;
            // 
            // columnHeaderReceiveBy
            // 
            this.columnHeaderReceiveBy.Text = "Receive code by";
            this.columnHeaderReceiveBy.Width = 140;
            // 
            // columnHeaderPhoneNumber
            // 
            this.columnHeaderPhoneNumber.Text = "Phone number";
            this.columnHeaderPhoneNumber.Width = 120;
            // 
            // columnHeaderEmail
            // 
            this.columnHeaderEmail.Text = "E-mail";
            this.columnHeaderEmail.Width = 160;
            // 
            // UsersControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Location = new Point(0, 0);
            this.Name = "UsersControl";
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
