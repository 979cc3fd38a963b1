using System.Drawing;
using System.Windows.Forms;

namespace TwoFactor.Admin
{
    /// <summary>
    /// Base for the admin screens; sets the shared back color, margin and default size before a
    /// derived constructor applies its own layout.
    /// </summary>
    internal class AbstractControl : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>

        #region Constructor 

        internal AbstractControl()
        {
            // This runs before any derived constructor body, so a derived InitializeComponent can
            // override the Location and Size set here.
            this.InitializeComponent();
        }

        #endregion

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
            this.SuspendLayout();
            // 
            // UserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Location = new System.Drawing.Point(200, 85);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "AbstractControl";
            this.Size = new System.Drawing.Size(806, 554);
            this.ResumeLayout(false);

        }
        
        #endregion

        private System.ComponentModel.IContainer components;
    }
}
