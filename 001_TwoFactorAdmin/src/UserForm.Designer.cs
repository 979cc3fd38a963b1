namespace TwoFactor.Admin
{
    partial class UserForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserForm));
            this.buttonEditUser = new System.Windows.Forms.Button();
            this.textBoxPhoneNumber = new System.Windows.Forms.TextBox();
            this.labelPhoneNumber = new System.Windows.Forms.Label();
            this.labelPhoneNumberExample = new System.Windows.Forms.Label();
            this.labelHowToReceiveCode = new System.Windows.Forms.Label();
            this.comboBoxCodeVerificationType = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxTalteriaSenderId = new System.Windows.Forms.TextBox();
            this.labelTalteriaSenderId = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelEmail = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonEditUser
            // 
            this.buttonEditUser.BackColor = System.Drawing.Color.White;
            this.buttonEditUser.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonEditUser.FlatAppearance.BorderSize = 0;
            this.buttonEditUser.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonEditUser.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonEditUser.Image = global::TwoFactor.Admin.Properties.Resources.edit;
            this.buttonEditUser.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonEditUser.Location = new System.Drawing.Point(315, 234);
            this.buttonEditUser.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
            this.buttonEditUser.Name = "buttonEditUser";
            this.buttonEditUser.Size = new System.Drawing.Size(160, 40);
            this.buttonEditUser.TabIndex = 2;
            this.buttonEditUser.Text = "Edit User";
            this.buttonEditUser.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonEditUser.UseVisualStyleBackColor = false;
            this.buttonEditUser.Click += new System.EventHandler(this.ButtonEditUser_Click);
            // 
            // textBoxPhoneNumber
            // 
            this.textBoxPhoneNumber.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxPhoneNumber.Location = new System.Drawing.Point(3, 3);
            this.textBoxPhoneNumber.MaxLength = 15;
            this.textBoxPhoneNumber.Name = "textBoxPhoneNumber";
            this.textBoxPhoneNumber.Size = new System.Drawing.Size(225, 22);
            this.textBoxPhoneNumber.TabIndex = 5;
            this.textBoxPhoneNumber.TextChanged += new System.EventHandler(this.TextBoxPhoneNumber_TextChanged);
            this.textBoxPhoneNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxPhoneNumber_KeyPress);
            // 
            // labelPhoneNumber
            // 
            this.labelPhoneNumber.AutoSize = true;
            this.labelPhoneNumber.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPhoneNumber.Location = new System.Drawing.Point(3, 39);
            this.labelPhoneNumber.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.labelPhoneNumber.MinimumSize = new System.Drawing.Size(110, 0);
            this.labelPhoneNumber.Name = "labelPhoneNumber";
            this.labelPhoneNumber.Size = new System.Drawing.Size(110, 13);
            this.labelPhoneNumber.TabIndex = 6;
            this.labelPhoneNumber.Text = "Phone Number:";
            this.labelPhoneNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelPhoneNumberExample
            // 
            this.labelPhoneNumberExample.AutoSize = true;
            this.labelPhoneNumberExample.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPhoneNumberExample.Location = new System.Drawing.Point(3, 25);
            this.labelPhoneNumberExample.Name = "labelPhoneNumberExample";
            this.labelPhoneNumberExample.Size = new System.Drawing.Size(103, 13);
            this.labelPhoneNumberExample.TabIndex = 7;
            this.labelPhoneNumberExample.Text = "e.g. +14155552671";
            // 
            // labelHowToReceiveCode
            // 
            this.labelHowToReceiveCode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelHowToReceiveCode.AutoSize = true;
            this.labelHowToReceiveCode.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelHowToReceiveCode.Location = new System.Drawing.Point(3, 10);
            this.labelHowToReceiveCode.Name = "labelHowToReceiveCode";
            this.labelHowToReceiveCode.Size = new System.Drawing.Size(179, 13);
            this.labelHowToReceiveCode.TabIndex = 8;
            this.labelHowToReceiveCode.Text = "How to receive verification codes:";
            // 
            // comboBoxCodeVerificationType
            // 
            this.comboBoxCodeVerificationType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxCodeVerificationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCodeVerificationType.FormattingEnabled = true;
            this.comboBoxCodeVerificationType.Location = new System.Drawing.Point(234, 6);
            this.comboBoxCodeVerificationType.Name = "comboBoxCodeVerificationType";
            this.comboBoxCodeVerificationType.Size = new System.Drawing.Size(226, 21);
            this.comboBoxCodeVerificationType.TabIndex = 9;
            this.comboBoxCodeVerificationType.SelectedIndexChanged += new System.EventHandler(this.comboBoxCodeVerificationType_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.textBoxTalteriaSenderId, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelTalteriaSenderId, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelHowToReceiveCode, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxCodeVerificationType, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelPhoneNumber, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelEmail, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxEmail, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 32.93413F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 67.06586F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 46F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(463, 208);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // textBoxTalteriaSenderId
            // 
            this.textBoxTalteriaSenderId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTalteriaSenderId.Location = new System.Drawing.Point(234, 150);
            this.textBoxTalteriaSenderId.Name = "textBoxTalteriaSenderId";
            this.textBoxTalteriaSenderId.Size = new System.Drawing.Size(226, 20);
            this.textBoxTalteriaSenderId.TabIndex = 14;
            this.textBoxTalteriaSenderId.Visible = false;
            // 
            // labelTalteriaSenderId
            // 
            this.labelTalteriaSenderId.AutoSize = true;
            this.labelTalteriaSenderId.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelTalteriaSenderId.Location = new System.Drawing.Point(3, 153);
            this.labelTalteriaSenderId.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.labelTalteriaSenderId.Name = "labelTalteriaSenderId";
            this.labelTalteriaSenderId.Size = new System.Drawing.Size(56, 13);
            this.labelTalteriaSenderId.TabIndex = 13;
            this.labelTalteriaSenderId.Text = "Sender Id";
            this.labelTalteriaSenderId.Visible = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.textBoxPhoneNumber, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelPhoneNumberExample, 0, 1);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(231, 33);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 37.17949F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 62.82051F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(231, 68);
            this.tableLayoutPanel2.TabIndex = 10;
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.labelEmail.Location = new System.Drawing.Point(3, 107);
            this.labelEmail.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(38, 13);
            this.labelEmail.TabIndex = 11;
            this.labelEmail.Text = "E-mail";
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEmail.Location = new System.Drawing.Point(234, 104);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(226, 20);
            this.textBoxEmail.TabIndex = 12;
            // 
            // UserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ClientSize = new System.Drawing.Size(486, 283);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.buttonEditUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit User";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button buttonEditUser;
        private System.Windows.Forms.TextBox textBoxPhoneNumber;
        private System.Windows.Forms.Label labelPhoneNumber;
        private System.Windows.Forms.Label labelPhoneNumberExample;
        private System.Windows.Forms.Label labelHowToReceiveCode;
        private System.Windows.Forms.ComboBox comboBoxCodeVerificationType;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.TextBox textBoxTalteriaSenderId;
        private System.Windows.Forms.Label labelTalteriaSenderId;
    }
}
