using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TwoFactor.Admin
{
    partial class AdvancedControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedControl));
            this.tableLayoutPanelAdvancedSettings = new System.Windows.Forms.TableLayoutPanel();
            this.listViewCategories = new System.Windows.Forms.ListView();
            this.imageListCategories = new System.Windows.Forms.ImageList(this.components);
            this.listViewSettings = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanelAdvancedSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelAdvancedSettings
            // 
            this.tableLayoutPanelAdvancedSettings.ColumnCount = 2;
            this.tableLayoutPanelAdvancedSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 175F));
            this.tableLayoutPanelAdvancedSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAdvancedSettings.Controls.Add(this.listViewCategories, 0, 0);
            this.tableLayoutPanelAdvancedSettings.Controls.Add(this.listViewSettings, 1, 0);
            this.tableLayoutPanelAdvancedSettings.Location = new System.Drawing.Point(40, 29);
            this.tableLayoutPanelAdvancedSettings.Name = "tableLayoutPanelAdvancedSettings";
            this.tableLayoutPanelAdvancedSettings.RowCount = 1;
            this.tableLayoutPanelAdvancedSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAdvancedSettings.Size = new System.Drawing.Size(726, 487);
            this.tableLayoutPanelAdvancedSettings.TabIndex = 1;
            // 
            // listViewCategories
            // 
            this.listViewCategories.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewCategories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewCategories.HideSelection = false;
            this.listViewCategories.Location = new System.Drawing.Point(9, 3);
            this.listViewCategories.Margin = new System.Windows.Forms.Padding(9, 3, 10, 3);
            this.listViewCategories.MultiSelect = false;
            this.listViewCategories.Name = "listViewCategories";
            this.listViewCategories.Size = new System.Drawing.Size(156, 481);
            this.listViewCategories.SmallImageList = this.imageListCategories;
            this.listViewCategories.TabIndex = 0;
            this.listViewCategories.UseCompatibleStateImageBehavior = false;
            this.listViewCategories.View = System.Windows.Forms.View.SmallIcon;
            this.listViewCategories.SelectedIndexChanged += new System.EventHandler(this.ListViewCategories_SelectedIndexChanged);
            // 
            // imageListCategories
            // 
            this.imageListCategories.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCategories.ImageStream")));
            this.imageListCategories.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListCategories.Images.SetKeyName(0, "product");
            this.imageListCategories.Images.SetKeyName(1, "security");
            // 
            // listViewSettings
            // 
            this.listViewSettings.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderValue});
            this.listViewSettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.listViewSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewSettings.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listViewSettings.FullRowSelect = true;
            this.listViewSettings.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewSettings.HideSelection = false;
            this.listViewSettings.Location = new System.Drawing.Point(178, 3);
            this.listViewSettings.MultiSelect = false;
            this.listViewSettings.Name = "listViewSettings";
            this.listViewSettings.Size = new System.Drawing.Size(545, 481);
            this.listViewSettings.TabIndex = 1;
            this.listViewSettings.UseCompatibleStateImageBehavior = false;
            this.listViewSettings.View = System.Windows.Forms.View.Details;
            this.listViewSettings.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListViewSettings_MouseClick);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 335;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Value";
            this.columnHeaderValue.Width = 170;
            // 
            // UserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelAdvancedSettings);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "AdvancedControl";
            this.tableLayoutPanelAdvancedSettings.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        #endregion

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanelAdvancedSettings;
        private ListView listViewCategories;
        private ListView listViewSettings;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderValue;
        private ImageList imageListCategories;
    }
}
