using System.Drawing;
using System.Windows.Forms;

namespace TwoFactor.Admin.Controls
{
    internal partial class SmtpSettingsControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.labelTitle = new Label();
            this.labelDescription = new Label();
            this.tableLayoutPanelSettings = new TableLayoutPanel();
            this.labelSmtpSendFrom = new Label();
            this.textBoxSendFrom = new TextBox();
            this.textBoxSmtpPassword = new TextBox();
            this.textBoxSmtpUsername = new TextBox();
            this.textBoxSmtpPort = new TextBox();
            this.labelSmtpPassword = new Label();
            this.labelSmtpUsername = new Label();
            this.labelSmtpPort = new Label();
            this.labelSmtpHostname = new Label();
            this.textBoxSmtpHostname = new TextBox();
            this.labelSmtpUseSsl = new Label();
            this.checkBoxSmtpUseSsl = new CheckBox();
            this.labelSmtpSendTestEmailTo = new Label();
            this.textBoxSendTestEmailTo = new TextBox();
            this.buttonApply = new Button();
            this.buttonTestEmailSending = new Button();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelSettings.SuspendLayout();
            this.SuspendLayout();
            //
            // tableLayoutPanelMain
            //
            this.tableLayoutPanelMain.ColumnCount = 3;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelMain.Controls.Add(this.labelTitle, 1, 1);
            this.tableLayoutPanelMain.Controls.Add(this.labelDescription, 1, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSettings, 1, 3);
            this.tableLayoutPanelMain.Dock = DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 5;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanelMain.Size = new Size(806, 554);
            this.tableLayoutPanelMain.TabIndex = 4;
            //
            // labelTitle
            //
            this.labelTitle.AutoSize = true;
            this.labelTitle.Dock = DockStyle.Fill;
            this.labelTitle.Font = new Font("Segoe UI", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = Color.Black;
            this.labelTitle.Location = new Point(23, 10);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(760, 30);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Emails Settings";
            this.labelTitle.TextAlign = ContentAlignment.MiddleLeft;
            //
            // labelDescription
            //
            this.labelDescription.AutoSize = true;
            this.labelDescription.Dock = DockStyle.Fill;
            this.labelDescription.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new Point(23, 40);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new Size(760, 50);
            this.labelDescription.TabIndex = 1;
            this.labelDescription.Text = "SMTP configuration allows Remote Access to send confirmation codes by email, for enabling 2FA";
            this.labelDescription.TextAlign = ContentAlignment.MiddleLeft;
            //
            // tableLayoutPanelSettings
            //
            this.tableLayoutPanelSettings.ColumnCount = 2;
            this.tableLayoutPanelSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 29.73684F));
            this.tableLayoutPanelSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70.26316F));
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpSendFrom, 0, 5);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSendFrom, 1, 5);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSmtpPassword, 1, 4);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSmtpUsername, 1, 3);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSmtpPort, 1, 1);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpPassword, 0, 4);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpUsername, 0, 3);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpPort, 0, 1);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpHostname, 0, 0);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSmtpHostname, 1, 0);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpUseSsl, 0, 2);
            this.tableLayoutPanelSettings.Controls.Add(this.checkBoxSmtpUseSsl, 1, 2);
            this.tableLayoutPanelSettings.Controls.Add(this.labelSmtpSendTestEmailTo, 0, 7);
            this.tableLayoutPanelSettings.Controls.Add(this.textBoxSendTestEmailTo, 1, 7);
            this.tableLayoutPanelSettings.Controls.Add(this.buttonApply, 1, 6);
            this.tableLayoutPanelSettings.Controls.Add(this.buttonTestEmailSending, 1, 8);
            this.tableLayoutPanelSettings.Dock = DockStyle.Fill;
            this.tableLayoutPanelSettings.Location = new Point(23, 93);
            this.tableLayoutPanelSettings.Name = "tableLayoutPanelSettings";
            this.tableLayoutPanelSettings.RowCount = 10;
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 14.28571F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Absolute, 41F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelSettings.Size = new Size(760, 426);
            this.tableLayoutPanelSettings.TabIndex = 9;
            //
            // labelSmtpSendFrom
            //
            this.labelSmtpSendFrom.AutoSize = true;
            this.labelSmtpSendFrom.Dock = DockStyle.Fill;
            this.labelSmtpSendFrom.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpSendFrom.Location = new Point(3, 235);
            this.labelSmtpSendFrom.Name = "labelSmtpSendFrom";
            this.labelSmtpSendFrom.Size = new Size(219, 47);
            this.labelSmtpSendFrom.TabIndex = 12;
            this.labelSmtpSendFrom.Text = "Send Email From";
            this.labelSmtpSendFrom.TextAlign = ContentAlignment.MiddleRight;
            //
            // textBoxSendFrom
            //
            this.textBoxSendFrom.Anchor = AnchorStyles.Left;
            this.textBoxSendFrom.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSendFrom.Location = new Point(235, 247);
            this.textBoxSendFrom.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSendFrom.Name = "textBoxSendFrom";
            this.textBoxSendFrom.Size = new Size(514, 22);
            this.textBoxSendFrom.TabIndex = 13;
            this.textBoxSendFrom.TextChanged += new System.EventHandler(this.textBoxSendFrom_TextChanged);
            //
            // textBoxSmtpPassword
            //
            this.textBoxSmtpPassword.Anchor = AnchorStyles.Left;
            this.textBoxSmtpPassword.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSmtpPassword.Location = new Point(235, 200);
            this.textBoxSmtpPassword.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSmtpPassword.Name = "textBoxSmtpPassword";
            this.textBoxSmtpPassword.PasswordChar = '*';
            this.textBoxSmtpPassword.Size = new Size(514, 22);
            this.textBoxSmtpPassword.TabIndex = 11;
            this.textBoxSmtpPassword.TextChanged += new System.EventHandler(this.textBoxSmtpPassword_TextChanged);
            //
            // textBoxSmtpUsername
            //
            this.textBoxSmtpUsername.Anchor = AnchorStyles.Left;
            this.textBoxSmtpUsername.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSmtpUsername.Location = new Point(235, 153);
            this.textBoxSmtpUsername.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSmtpUsername.Name = "textBoxSmtpUsername";
            this.textBoxSmtpUsername.Size = new Size(514, 22);
            this.textBoxSmtpUsername.TabIndex = 9;
            this.textBoxSmtpUsername.TextChanged += new System.EventHandler(this.textBoxSmtpUsername_TextChanged);
            //
            // textBoxSmtpPort
            //
            this.textBoxSmtpPort.Anchor = AnchorStyles.Left;
            this.textBoxSmtpPort.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSmtpPort.Location = new Point(235, 59);
            this.textBoxSmtpPort.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSmtpPort.Name = "textBoxSmtpPort";
            this.textBoxSmtpPort.Size = new Size(514, 22);
            this.textBoxSmtpPort.TabIndex = 5;
            this.textBoxSmtpPort.TextChanged += new System.EventHandler(this.textBoxSmtpPort_TextChanged);
            //
            // labelSmtpPassword
            //
            this.labelSmtpPassword.AutoSize = true;
            this.labelSmtpPassword.Dock = DockStyle.Fill;
            this.labelSmtpPassword.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpPassword.Location = new Point(3, 188);
            this.labelSmtpPassword.Name = "labelSmtpPassword";
            this.labelSmtpPassword.Size = new Size(219, 47);
            this.labelSmtpPassword.TabIndex = 10;
            this.labelSmtpPassword.Text = "SMTP Password";
            this.labelSmtpPassword.TextAlign = ContentAlignment.MiddleRight;
            //
            // labelSmtpUsername
            //
            this.labelSmtpUsername.AutoSize = true;
            this.labelSmtpUsername.Dock = DockStyle.Fill;
            this.labelSmtpUsername.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpUsername.Location = new Point(3, 141);
            this.labelSmtpUsername.Name = "labelSmtpUsername";
            this.labelSmtpUsername.Size = new Size(219, 47);
            this.labelSmtpUsername.TabIndex = 8;
            this.labelSmtpUsername.Text = "SMTP Username";
            this.labelSmtpUsername.TextAlign = ContentAlignment.MiddleRight;
            //
            // labelSmtpPort
            //
            this.labelSmtpPort.AutoSize = true;
            this.labelSmtpPort.Dock = DockStyle.Fill;
            this.labelSmtpPort.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpPort.Location = new Point(3, 47);
            this.labelSmtpPort.Name = "labelSmtpPort";
            this.labelSmtpPort.Size = new Size(219, 47);
            this.labelSmtpPort.TabIndex = 4;
            this.labelSmtpPort.Text = "SMTP Port";
            this.labelSmtpPort.TextAlign = ContentAlignment.MiddleRight;
            //
            // labelSmtpHostname
            //
            this.labelSmtpHostname.AutoSize = true;
            this.labelSmtpHostname.Dock = DockStyle.Fill;
            this.labelSmtpHostname.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpHostname.Location = new Point(3, 0);
            this.labelSmtpHostname.Name = "labelSmtpHostname";
            this.labelSmtpHostname.Size = new Size(219, 47);
            this.labelSmtpHostname.TabIndex = 2;
            this.labelSmtpHostname.Text = "SMTP Hostname";
            this.labelSmtpHostname.TextAlign = ContentAlignment.MiddleRight;
            //
            // textBoxSmtpHostname
            //
            this.textBoxSmtpHostname.Anchor = AnchorStyles.Left;
            this.textBoxSmtpHostname.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSmtpHostname.Location = new Point(235, 12);
            this.textBoxSmtpHostname.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSmtpHostname.Name = "textBoxSmtpHostname";
            this.textBoxSmtpHostname.Size = new Size(514, 22);
            this.textBoxSmtpHostname.TabIndex = 3;
            this.textBoxSmtpHostname.TextChanged += new System.EventHandler(this.textBoxSmtpHostname_TextChanged);
            //
            // labelSmtpUseSsl
            //
            this.labelSmtpUseSsl.AutoSize = true;
            this.labelSmtpUseSsl.Dock = DockStyle.Fill;
            this.labelSmtpUseSsl.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpUseSsl.Location = new Point(3, 94);
            this.labelSmtpUseSsl.Name = "labelSmtpUseSsl";
            this.labelSmtpUseSsl.Size = new Size(219, 47);
            this.labelSmtpUseSsl.TabIndex = 6;
            this.labelSmtpUseSsl.Text = "Use SSL";
            this.labelSmtpUseSsl.TextAlign = ContentAlignment.MiddleRight;
            //
            // checkBoxSmtpUseSsl
            //
            this.checkBoxSmtpUseSsl.Anchor = AnchorStyles.Left;
            this.checkBoxSmtpUseSsl.AutoSize = true;
            this.checkBoxSmtpUseSsl.Location = new Point(235, 110);
            this.checkBoxSmtpUseSsl.Margin = new Padding(10, 3, 10, 3);
            this.checkBoxSmtpUseSsl.Name = "checkBoxSmtpUseSsl";
            this.checkBoxSmtpUseSsl.Size = new Size(15, 14);
            this.checkBoxSmtpUseSsl.TabIndex = 7;
            this.checkBoxSmtpUseSsl.UseVisualStyleBackColor = true;
            this.checkBoxSmtpUseSsl.CheckedChanged += new System.EventHandler(this.checkBoxSmtpUseSsl_CheckedChanged);
            //
            // labelSmtpSendTestEmailTo
            //
            this.labelSmtpSendTestEmailTo.AutoSize = true;
            this.labelSmtpSendTestEmailTo.Dock = DockStyle.Fill;
            this.labelSmtpSendTestEmailTo.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelSmtpSendTestEmailTo.Location = new Point(3, 329);
            this.labelSmtpSendTestEmailTo.Name = "labelSmtpSendTestEmailTo";
            this.labelSmtpSendTestEmailTo.Size = new Size(219, 33);
            this.labelSmtpSendTestEmailTo.TabIndex = 14;
            this.labelSmtpSendTestEmailTo.Text = "Send test Email To";
            this.labelSmtpSendTestEmailTo.TextAlign = ContentAlignment.MiddleRight;
            //
            // textBoxSendTestEmailTo
            //
            this.textBoxSendTestEmailTo.Anchor = AnchorStyles.Left;
            this.textBoxSendTestEmailTo.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSendTestEmailTo.Location = new Point(235, 334);
            this.textBoxSendTestEmailTo.Margin = new Padding(10, 3, 10, 3);
            this.textBoxSendTestEmailTo.Name = "textBoxSendTestEmailTo";
            this.textBoxSendTestEmailTo.Size = new Size(514, 22);
            this.textBoxSendTestEmailTo.TabIndex = 15;
            //
            // buttonApply
            //
            this.buttonApply.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonApply.Location = new Point(235, 285);
            this.buttonApply.Margin = new Padding(10, 3, 10, 3);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new Size(515, 26);
            this.buttonApply.TabIndex = 16;
            this.buttonApply.Text = "Apply now";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            //
            // buttonTestEmailSending
            //
            this.buttonTestEmailSending.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonTestEmailSending.Location = new Point(235, 365);
            this.buttonTestEmailSending.Margin = new Padding(10, 3, 10, 3);
            this.buttonTestEmailSending.Name = "buttonTestEmailSending";
            this.buttonTestEmailSending.Size = new Size(515, 26);
            this.buttonTestEmailSending.TabIndex = 17;
            this.buttonTestEmailSending.Text = "Test now";
            this.buttonTestEmailSending.UseVisualStyleBackColor = true;
            this.buttonTestEmailSending.Click += new System.EventHandler(this.buttonTestEmailSending_Click);
            //
            // SmtpSettingsControl
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Location = new Point(0, 0);
            this.Name = "SmtpSettingsControl";
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.tableLayoutPanelSettings.ResumeLayout(false);
            this.tableLayoutPanelSettings.PerformLayout();
            this.ResumeLayout(false);
        }

        private TableLayoutPanel tableLayoutPanelMain;
        private Button buttonApply;
        private Label labelTitle;
        private Label labelDescription;
        private TableLayoutPanel tableLayoutPanelSettings;
        private Label labelSmtpSendFrom;
        private TextBox textBoxSendFrom;
        private TextBox textBoxSendTestEmailTo;
        private TextBox textBoxSmtpPassword;
        private TextBox textBoxSmtpUsername;
        private TextBox textBoxSmtpPort;
        private Label labelSmtpSendTestEmailTo;
        private Label labelSmtpPassword;
        private Label labelSmtpUsername;
        private Label labelSmtpPort;
        private Label labelSmtpHostname;
        private TextBox textBoxSmtpHostname;
        private Label labelSmtpUseSsl;
        private CheckBox checkBoxSmtpUseSsl;
        private Button buttonTestEmailSending;
    }
}
