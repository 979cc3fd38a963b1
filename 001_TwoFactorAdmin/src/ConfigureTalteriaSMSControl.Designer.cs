using System;
using System.Drawing;
using System.Windows.Forms;

namespace TwoFactor.Admin
{
    partial class ConfigureTalteriaSMSControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>

        #region overrides

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorkerCheckConnectivity = new System.ComponentModel.BackgroundWorker();
            this.groupBoxConfigure = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanelSenderId = new System.Windows.Forms.FlowLayoutPanel();
            this.labelSenderId = new System.Windows.Forms.Label();
            this.textBoxSenderId = new System.Windows.Forms.TextBox();
            this.tileEnableSMS = new Tile();
            this.buttonSave = new System.Windows.Forms.Button();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxConfigure.SuspendLayout();
            this.flowLayoutPanelSenderId.SuspendLayout();
            this.flowLayoutPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // backgroundWorkerCheckConnectivity
            // 
            this.backgroundWorkerCheckConnectivity.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerCheckConnectivity_DoWork);
            this.backgroundWorkerCheckConnectivity.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorkerCheckConnectivity_RunWorkerCompleted);
            // 
            // groupBoxConfigure
            // 
            this.groupBoxConfigure.Controls.Add(this.flowLayoutPanelSenderId);
            this.groupBoxConfigure.Controls.Add(this.tileEnableSMS);
            this.groupBoxConfigure.Controls.Add(this.buttonSave);
            this.groupBoxConfigure.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxConfigure.Location = new System.Drawing.Point(0, 0);
            this.groupBoxConfigure.Margin = new System.Windows.Forms.Padding(0);
            this.groupBoxConfigure.Name = "groupBoxConfigure";
            this.groupBoxConfigure.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBoxConfigure.Size = new System.Drawing.Size(1089, 295);
            this.groupBoxConfigure.TabIndex = 12;
            this.groupBoxConfigure.TabStop = false;
            this.groupBoxConfigure.Text = "Configure SMS";
            // 
            // flowLayoutPanelSenderId
            // 
            this.flowLayoutPanelSenderId.Controls.Add(this.labelSenderId);
            this.flowLayoutPanelSenderId.Controls.Add(this.textBoxSenderId);
            this.flowLayoutPanelSenderId.Location = new System.Drawing.Point(15, 115);
            this.flowLayoutPanelSenderId.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.flowLayoutPanelSenderId.Name = "flowLayoutPanelSenderId";
            this.flowLayoutPanelSenderId.Size = new System.Drawing.Size(1053, 66);
            this.flowLayoutPanelSenderId.TabIndex = 0;
            // 
            // labelSenderId
            // 
            this.labelSenderId.AutoSize = true;
            this.labelSenderId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSenderId.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSenderId.Location = new System.Drawing.Point(4, 0);
            this.labelSenderId.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelSenderId.MinimumSize = new System.Drawing.Size(165, 0);
            this.labelSenderId.Name = "labelSenderId";
            this.labelSenderId.Size = new System.Drawing.Size(165, 32);
            this.labelSenderId.TabIndex = 0;
            this.labelSenderId.Text = "Sender Id:";
            this.labelSenderId.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxSenderId
            // 
            this.textBoxSenderId.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSenderId.Location = new System.Drawing.Point(181, 5);
            this.textBoxSenderId.Margin = new System.Windows.Forms.Padding(8, 5, 4, 5);
            this.textBoxSenderId.MaxLength = 34;
            this.textBoxSenderId.Name = "textBoxSenderId";
            this.textBoxSenderId.Size = new System.Drawing.Size(379, 22);
            this.textBoxSenderId.TabIndex = 1;
            // 
            // tileEnableSMS
            // 
            this.tileEnableSMS.BackColor = System.Drawing.Color.White;
            this.tileEnableSMS.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tileEnableSMS.HasHoverEffect = true;
            this.tileEnableSMS.Icon = TwoFactor.Admin.Properties.Resources.status_ko;
            this.tileEnableSMS.Location = new System.Drawing.Point(15, 31);
            this.tileEnableSMS.Margin = new System.Windows.Forms.Padding(0, 23, 0, 0);
            this.tileEnableSMS.Name = "tileEnableSMS";
            this.tileEnableSMS.Size = new System.Drawing.Size(1062, 57);
            this.tileEnableSMS.TabIndex = 0;
            this.tileEnableSMS.Title = "SMS is disabled. Click here to allow users to receive their verification code via" +
    " SMS.";
            this.tileEnableSMS.TileClick += new System.EventHandler(this.TileEnableSMS_TileClick);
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
            this.buttonSave.Location = new System.Drawing.Point(880, 209);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(0, 23, 0, 0);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(188, 65);
            this.buttonSave.TabIndex = 11;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // flowLayoutPanelMain
            // 
            this.flowLayoutPanelMain.Controls.Add(this.groupBoxConfigure);
            this.flowLayoutPanelMain.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelMain.Location = new System.Drawing.Point(60, 48);
            this.flowLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            this.flowLayoutPanelMain.Size = new System.Drawing.Size(1089, 771);
            this.flowLayoutPanelMain.TabIndex = 8;
            // 
            // UserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanelMain);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ConfigureTalteriaSMSControl";
            this.groupBoxConfigure.ResumeLayout(false);
            this.flowLayoutPanelSenderId.ResumeLayout(false);
            this.flowLayoutPanelSenderId.PerformLayout();
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBoxConfigure;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSenderId;
        private System.Windows.Forms.Label labelSenderId;
        private System.Windows.Forms.TextBox textBoxSenderId;
        private Tile tileEnableSMS;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;
        private System.ComponentModel.BackgroundWorker backgroundWorkerCheckConnectivity;
    }
}
