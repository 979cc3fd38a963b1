/*
 * Admin control that lists per-name SMS authentication request counters, shows whether each name
 * is currently blocked and lets an admin reset one. The constructor loads the period and threshold
 * settings, translates the headers, then fills the list. Records are read once from
 * Product.TwoFaRequestPath and cached in smsRequests, so typing in the search box only refilters
 * that cache. Clicking a column sorts through ListViewComparer and marks the sorted column by
 * prefixing its header with "> " or "< ".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using TwoFactor.Common;
using TwoFactor.Admin.Model;
using TwoFactor.Admin.Properties;

namespace TwoFactor.Admin
{
    internal class SmsRequestsControl : AbstractControl
    {
        private static readonly ILog log = LogManager.GetLogger("SmsRequestsControl");
        /// <summary>
        /// Loaded on the first refresh and reused afterwards; it is not reread from disk when the
        /// filter changes.
        /// </summary>
        private List<TwoFaRequest> smsRequests;
        /// <summary>
        /// Column whose header currently carries the two-character sort prefix; null until the
        /// first column click.
        /// </summary>
        private ColumnHeader sortingColumn;
        private TwoFaRequestSettings settings;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanelMain;
        private ListView listViewSmsRequests;
        private ImageList imageListBlockedUsers;
        private FlowLayoutPanel flowLayoutPanelMenu;
        private ColumnHeader columnHeaderName;
        private Button buttonReset;
        private ColumnHeader columnHeaderBlocked;
        private ColumnHeader columnHeaderConsecutiveRequests;
        private ColumnHeader columnHeaderFirstRequest;
        private TextBox textBoxSearch;

        internal SmsRequestsControl()
        {
            InitializeComponent();
            settings = new TwoFaRequestSettings(Product.UserDesktopFilesPath);
            log.Debug("Reading SMS authentication requests settings");
            log.Debug("Period: " + settings.Period.ToString());
            log.Debug("Threashold: " + settings.Threashold.ToString());
            Translate();
            RefreshList();
        }

        private void Translate()
        {
            this.buttonReset.Text = Lang.Translate("lockout", "remove");
            this.columnHeaderName.Text = Lang.Translate("lockout", "name");
            this.columnHeaderBlocked.Text = Lang.Translate("V14", "Blocked");
            this.columnHeaderConsecutiveRequests.Text = Lang.Translate("V14", "ConsecutiveRequests");
            this.columnHeaderFirstRequest.Text = Lang.Translate("V14", "FirstRequest");
        }

        private void RefreshButtonsStates()
        {
            // Reset needs exactly one selected row.
            this.buttonReset.Enabled = listViewSmsRequests.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Rebuilds every row from the cache inside BeginUpdate/EndUpdate to avoid redrawing per
        /// item; searchText is matched against lowercased names, so callers pass it already
        /// lowercased.
        /// </summary>
        private void RefreshList(string searchText = "")
        {
            listViewSmsRequests.BeginUpdate();
            listViewSmsRequests.Items.Clear();
            if(smsRequests == null)
            {
                smsRequests = TwoFaRequest.Get(Product.TwoFaRequestPath);
            }
            foreach (TwoFaRequest smsRequest in smsRequests)
            {
                // Records with no requests or an unset first-request time are left out of the
                // list.
                if(smsRequest.Requests == 0 || smsRequest.Since == DateTime.MinValue)
                {
                    continue;
                }
                // An empty search shows all records; otherwise the lowercased domain name must
                // contain the text.
                if(!string.IsNullOrEmpty(searchText) && !smsRequest.DomainName.ToLowerInvariant().Contains(searchText))
                {
                    continue;
                }
                // Tag keeps the record so the reset button can reach it from the selected row.
                ListViewItem listViewItem = new ListViewItem(smsRequest.DomainName)
                {
                    Name = smsRequest.DomainName,
                    Tag = smsRequest,
                    ImageIndex = 0
                };
                listViewItem.SubItems.Add(this.IsBlocked(smsRequest) ? Lang.Translate("SettingsDefs", "yes") : Lang.Translate("SettingsDefs", "no"));
                listViewItem.SubItems.Add(smsRequest.Requests.ToString());
                // Shown as full month name, day, year and 24-hour time.
                listViewItem.SubItems.Add(smsRequest.Since.ToString("MMMM dd, yyyy HH:mm:ss"));
                listViewSmsRequests.Items.Add(listViewItem);
            }
            listViewSmsRequests.EndUpdate();
            RefreshButtonsStates();
        }

        private bool IsBlocked(TwoFaRequest requests)
        {
            // Blocked while the window since the first request is still open and the count exceeds
            // the threshold; e.g. Period 24 and Threashold 5 with 6 requests 10 hours ago gives
            // blocked, while 5 requests or 30 hours ago gives not blocked.
            return requests.Since.AddHours(settings.Period) > DateTime.UtcNow && requests.Requests > settings.Threashold;
        }

        private void ListViewSmsRequests_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshButtonsStates();
        }

        private void ButtonReset_Click(object sender, EventArgs e)
        {
            if(listViewSmsRequests.SelectedItems.Count != 1)
            {
                return;
            }
            if(listViewSmsRequests.SelectedItems[0].Tag is TwoFaRequest blockedUser)
            {
                // Only the record is reset and its row removed; the list is not rebuilt.
                blockedUser.Reset();
                listViewSmsRequests.Items.Remove(listViewSmsRequests.SelectedItems[0]);
            }
        }

        private void ListViewSmsRequests_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // First click on any column sorts ascending; clicking the same column flips "> " to
            // descending and "< " back to ascending; a different column starts ascending. E.g.
            // Name, Name, Name gives "> Name", "< Name", "> Name".
            var newSortingColumn = listViewSmsRequests.Columns[e.Column];
            
            SortOrder sortingOrder;
            if (sortingColumn == null)
            {
                sortingOrder = SortOrder.Ascending;
            } else
            {
                if (newSortingColumn == sortingColumn)
                {
                    if(sortingColumn.Text.StartsWith("> "))
                    {
                        sortingOrder = SortOrder.Descending;
                    }
                    else
                    {
                        sortingOrder = SortOrder.Ascending;
                    }
                }
                else
                {
                    sortingOrder = SortOrder.Ascending;
                }
                // Removes the old prefix before moving it; this works because every column stored
                // in sortingColumn has received a two-character prefix below.
                sortingColumn.Text = sortingColumn.Text.Substring(2);
            }
            sortingColumn = newSortingColumn;
            if(sortingOrder == SortOrder.Ascending)
            {
                sortingColumn.Text = "> " + sortingColumn.Text;
            } else
            {
                sortingColumn.Text = "< " + sortingColumn.Text;
            }
            // The comparer gets the clicked column index and the chosen order.
            listViewSmsRequests.ListViewItemSorter = new ListViewComparer(e.Column, sortingOrder);
            listViewSmsRequests.Sort();
        }

        private void TextBoxSearch_TextChanged(object sender, EventArgs e)
        {
            // Lowercased here so RefreshList can compare with lowercased names.
            var searchText = textBoxSearch.Text.ToLowerInvariant();
            RefreshList(searchText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The user icon loaded into the image list is the one every row uses as image 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ListViewGroup listViewGroupUsers = new ListViewGroup("Users", HorizontalAlignment.Left);
            ListViewGroup listViewGroupGroups = new ListViewGroup("Groups", HorizontalAlignment.Left);
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SmsRequestsControl));
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.flowLayoutPanelMenu = new FlowLayoutPanel();
            this.buttonReset = new Button();
            this.listViewSmsRequests = new ListView();
            this.columnHeaderName = new ColumnHeader();
            this.columnHeaderBlocked = new ColumnHeader();
            this.columnHeaderConsecutiveRequests = new ColumnHeader();
            this.columnHeaderFirstRequest = new ColumnHeader();
            this.imageListBlockedUsers = new ImageList(this.components);
            this.textBoxSearch = new TextBox();
            this.tableLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.flowLayoutPanelMenu, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.listViewSmsRequests, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.textBoxSearch, 0, 3);
            this.tableLayoutPanelMain.Dock = DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 4;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 57F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelMain.Size = new Size(806, 554);
            this.tableLayoutPanelMain.TabIndex = 1;
            // 
            // flowLayoutPanelMenu
            // 
            this.flowLayoutPanelMenu.Controls.Add(this.buttonReset);
            this.flowLayoutPanelMenu.Dock = DockStyle.Fill;
            this.flowLayoutPanelMenu.Location = new Point(3, 3);
            this.flowLayoutPanelMenu.Name = "flowLayoutPanelMenu";
            this.flowLayoutPanelMenu.Size = new Size(800, 51);
            this.flowLayoutPanelMenu.TabIndex = 1;
            // 
            // buttonReset
            // 
            this.buttonReset.BackColor = Color.White;
            this.buttonReset.Cursor = Cursors.Hand;
            this.buttonReset.FlatAppearance.BorderSize = 0;
            this.buttonReset.FlatStyle = FlatStyle.Flat;
            this.buttonReset.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.buttonReset.Image = Resources.reset;
            this.buttonReset.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonReset.Location = new Point(3, 3);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new Size(125, 45);
            this.buttonReset.TabIndex = 7;
            this.buttonReset.Text = "Reset";
            this.buttonReset.TextAlign = ContentAlignment.MiddleLeft;
            this.buttonReset.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonReset.UseVisualStyleBackColor = false;
            this.buttonReset.Click += new EventHandler(this.ButtonReset_Click);
            // 
            // listViewSmsRequests
            // 
            this.listViewSmsRequests.BackColor = Color.WhiteSmoke;
            this.listViewSmsRequests.BorderStyle = BorderStyle.None;
            this.listViewSmsRequests.Columns.AddRange(new ColumnHeader[] {
                this.columnHeaderName,
                this.columnHeaderBlocked,
                this.columnHeaderConsecutiveRequests,
                this.columnHeaderFirstRequest});
            this.listViewSmsRequests.Dock = DockStyle.Fill;
            this.listViewSmsRequests.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.listViewSmsRequests.FullRowSelect = true;
            listViewGroupUsers.Header = "Users";
            listViewGroupUsers.Name = "listViewGroupUsers";
            listViewGroupGroups.Header = "Groups";
            listViewGroupGroups.Name = "listViewGroupGroups";
            this.listViewSmsRequests.Groups.AddRange(new ListViewGroup[] {
                listViewGroupUsers,
                listViewGroupGroups});
            this.listViewSmsRequests.HideSelection = false;
            this.listViewSmsRequests.Location = new Point(20, 72);
            this.listViewSmsRequests.Margin = new Padding(20, 5, 20, 5);
            this.listViewSmsRequests.MultiSelect = false;
            this.listViewSmsRequests.Name = "listViewSmsRequests";
            this.listViewSmsRequests.ShowGroups = false;
            this.listViewSmsRequests.Size = new Size(766, 447);
            this.listViewSmsRequests.SmallImageList = this.imageListBlockedUsers;
            this.listViewSmsRequests.Sorting = SortOrder.Ascending;
            this.listViewSmsRequests.TabIndex = 7;
            this.listViewSmsRequests.UseCompatibleStateImageBehavior = false;
            this.listViewSmsRequests.View = View.Details;
            this.listViewSmsRequests.ColumnClick += new ColumnClickEventHandler(this.ListViewSmsRequests_ColumnClick);
            this.listViewSmsRequests.SelectedIndexChanged += new EventHandler(this.ListViewSmsRequests_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 250;
            // 
            // columnHeaderBlocked
            // 
            this.columnHeaderBlocked.Text = "Blocked";
            this.columnHeaderBlocked.Width = 80;
            // 
            // columnHeaderConsecutiveRequests
            // 
            this.columnHeaderConsecutiveRequests.Text = "Consecutive Requests";
            this.columnHeaderConsecutiveRequests.Width = 150;
            // 
            // columnHeaderFirstRequest
            // 
            this.columnHeaderFirstRequest.Text = "First Request";
            this.columnHeaderFirstRequest.Width = 250;
            // 
            // imageListBlockedUsers
            // 
            this.imageListBlockedUsers.ImageStream = (ImageListStreamer)resources.GetObject("imageListBlockedUsers.ImageStream");
            this.imageListBlockedUsers.TransparentColor = Color.Transparent;
            this.imageListBlockedUsers.Images.SetKeyName(0, "user.ico");
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new Point(20, 529);
            this.textBoxSearch.Margin = new Padding(20, 5, 20, 5);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new Size(766, 20);
            this.textBoxSearch.TabIndex = 8;
            this.textBoxSearch.TextChanged += new EventHandler(this.TextBoxSearch_TextChanged);
            // 
            // SmsRequestsControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Location = new Point(0, 0);
            this.Name = "SmsRequestsControl";
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
