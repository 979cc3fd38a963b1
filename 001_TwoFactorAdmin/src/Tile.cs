/*
 * Makes the whole tile one click target: the tile, its icon and its label share the same click and
 * hover handlers, so TileClick fires whichever part is clicked. Hover swaps the back colour to
 * Gainsboro and keeps the old one in backColorBeforeHover, and the enter and leave handlers
 * restore it as a pair.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TwoFactor.Admin
{
    /// <summary>
    /// A clickable tile showing an icon and a title; a click anywhere on it raises TileClick.
    /// </summary>
    internal class Tile : UserControl
    {
        private PictureBox pictureBoxIcon;
        private Label labelTitle;
        private Color backColorBeforeHover;

        internal event EventHandler TileClick;

        internal string Title
        {
            get { return this.labelTitle.Text; }
            set { this.labelTitle.Text = value; }
        }

        internal Image Icon
        {
            get { return this.pictureBoxIcon.Image; }
            set { this.pictureBoxIcon.Image = value; }
        }

        /// <summary>
        /// Darkens the tile while the mouse is over it.
        /// </summary>
        internal bool HasHoverEffect { get; set; }

        internal Tile()
        {
            this.InitializeComponent();
        }

        private void Tile_Click(object sender, EventArgs e)
        {
            // The sender passed on is always the tile, even when the icon or the label was
            // clicked.
            this.TileClick?.Invoke(this, e);
        }

        private void Tile_MouseEnter(object sender, EventArgs e)
        {
            // The colour check stops a second enter, such as moving from the tile onto its label,
            // from saving Gainsboro as the colour to restore; a tile already Gainsboro shows no
            // change.
            if (this.HasHoverEffect && this.BackColor != Color.Gainsboro)
            {
                this.backColorBeforeHover = this.BackColor;
                this.BackColor = Color.Gainsboro;
            }
        }

        private void Tile_MouseLeave(object sender, EventArgs e)
        {
            // Moving onto the icon or the title leaves the tile itself; only leaving its bounds ends
            // the hover.
            if (this.HasHoverEffect && this.BackColor == Color.Gainsboro && !this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)))
            {
                this.BackColor = this.backColorBeforeHover;
            }
        }

        private void InitializeComponent()
        {
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.labelTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBoxIcon.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxIcon.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(40, 37);
            this.pictureBoxIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxIcon.TabIndex = 0;
            this.pictureBoxIcon.TabStop = false;
            this.pictureBoxIcon.Click += new System.EventHandler(this.Tile_Click);
            this.pictureBoxIcon.MouseEnter += new System.EventHandler(this.Tile_MouseEnter);
            this.pictureBoxIcon.MouseLeave += new System.EventHandler(this.Tile_MouseLeave);
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Location = new System.Drawing.Point(40, 0);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(686, 37);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelTitle.Click += new System.EventHandler(this.Tile_Click);
            this.labelTitle.MouseEnter += new System.EventHandler(this.Tile_MouseEnter);
            this.labelTitle.MouseLeave += new System.EventHandler(this.Tile_MouseLeave);
            // 
            // Tile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.pictureBoxIcon);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Tile";
            this.Size = new System.Drawing.Size(726, 37);
            this.Click += new System.EventHandler(this.Tile_Click);
            this.MouseEnter += new System.EventHandler(this.Tile_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.Tile_MouseLeave);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
