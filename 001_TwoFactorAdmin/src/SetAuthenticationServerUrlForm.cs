/*
 * Dialog that asks for the authentication server URL, checks it, and saves it. On Save the input
 * is rejected if it is empty or points at the local machine. Otherwise it is lowercased and given
 * an http scheme if it has none, then parsed and probed with a version request to the server. Only
 * after every check passes does it write the settings and close with DialogResult.Yes. Each
 * failure shows a red field, an error icon and a translated message, and leaves the dialog open.
 */
using Tulpep.ActiveDirectoryObjectPicker;
using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using TwoFactor.Admin.Helpers;
using TwoFactor.Common;

namespace TwoFactor.Admin
{
	internal class SetAuthenticationServerUrlForm : System.Windows.Forms.Form
	{
		private static readonly ILog log = log4net.LogManager.GetLogger("TwilioMessage");
		
				private System.ComponentModel.IContainer components;
				private System.Windows.Forms.Label labelLineLeft;
				private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Panel panelControllerUrl;
                private System.Windows.Forms.TextBox textBoxControllerUrl;
                private System.Windows.Forms.Label labelControllerUrl;
		private System.Windows.Forms.Panel panelError;
				private System.Windows.Forms.Label labelMessage;    
				private System.Windows.Forms.PictureBox pictureBoxMessage;
		
		/// <summary>
		/// DialogResult starts as Abort, so closing the window without a successful save reports
		/// Abort to the caller. A previously saved URL, if any, is prefilled. Translate runs after
		/// InitializeComponent so it replaces the designer's placeholder texts.
		/// </summary>
		internal SetAuthenticationServerUrlForm()
		{
			 InitializeComponent();
			 this.DialogResult = System.Windows.Forms.DialogResult.Abort;
			
			 string? controller = new ControllersSettings().GetController();
			 if (!string.IsNullOrEmpty(controller))
			 {
			 	textBoxControllerUrl.Text = controller;
			 }
			
			 this.Translate();
		}

    private void Translate()
        {
            this.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservertitle");
            this.labelControllerUrl.Text = TwoFactor.Common.Lang.Translate("twofactor", "authserverinput");
            this.buttonSave.Text = TwoFactor.Common.Lang.Translate("twofactor", "save");
            this.labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservertip");
        }
		
				/// <summary>
				/// The checks run in a fixed order and each failure returns early. Any exception
				/// that is not handled inside, such as an unparsable version reply from
				/// TryValidateServerVersion, lands in the general catch, which shows its message.
				/// </summary>
				private void ButtonSave_Click(object sender, System.EventArgs e)
		{
			string controllerUrl = this.textBoxControllerUrl.Text;
			
			try {
				// Check if URL is not empty
				if (string.IsNullOrEmpty(controllerUrl))
				{
					this.textBoxControllerUrl.ForeColor = Color.Firebrick;
                    pictureBoxMessage.Image = TwoFactor.Admin.Properties.Resources.status_ko;
                    labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservererror") + " " + TwoFactor.Common.Lang.Translate("twofactor", "authservererrorurl");
					return;
				}	
				
				// Check if URL is not from localhost
				if (controllerUrl.Contains("127.0.0.1") || controllerUrl.ToLowerInvariant().Contains("localhost"))
				{
					this.textBoxControllerUrl.ForeColor = Color.Firebrick;
                    pictureBoxMessage.Image = TwoFactor.Admin.Properties.Resources.status_ko;
                    labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservererror") + " " + TwoFactor.Common.Lang.Translate("twofactor", "authservererrorcontroller");
					return;
				}
				
				// If protocol is not found then add HTTP protocol
				controllerUrl = controllerUrl.ToLowerInvariant();
				if (!controllerUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
				{
                    controllerUrl = @"http://" + controllerUrl;
				}
				
                if (controllerUrl.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Enable TLS 1.2 support
                    try
                    {
                        // The protocol flags are OR-ed into the process-wide setting, so TLS 1.2
                        // is added to the enabled protocols for every later request in the
                        // application.
                        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    }
                    catch (NotSupportedException exception)
                    {
                        log.Error("An error occured while enabling TLS 1.2 support", exception);
                    }
                }
                Uri? uri;
                if (!Uri.TryCreate(controllerUrl, UriKind.Absolute, out uri))
                {
                    this.textBoxControllerUrl.ForeColor = Color.Firebrick;
                    pictureBoxMessage.Image = TwoFactor.Admin.Properties.Resources.status_ko;
                    labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservererror") + " " + TwoFactor.Common.Lang.Translate("twofactor", "authservererrorurl");
                    return;
                }

                // Check if we have access to the controller ie errors 404, 401 Or 403 Or timeout.
                string? message;
                // The probe must succeed before anything is saved. On failure, message carries
                // either the WebException text or the translated version error.
                if (!TryValidateServerVersion(uri, out message))
                {
                    this.textBoxControllerUrl.ForeColor = Color.Firebrick;
                    pictureBoxMessage.Image = TwoFactor.Admin.Properties.Resources.status_ko;
                    labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservererror") + " " + message;
                    return;
                }
			} catch (Exception exception) {
                this.textBoxControllerUrl.ForeColor = Color.Firebrick;
                pictureBoxMessage.Image = TwoFactor.Admin.Properties.Resources.status_ko;
                labelMessage.Text = TwoFactor.Common.Lang.Translate("twofactor", "authservererror") + " " + exception.Message;
				return;
			}
			
			this.textBoxControllerUrl.ForeColor = Color.Black;
			this.panelError.Visible = false;
			
			// The settings are written only after every check has passed, and the saved value is
			// the normalized URL, not the raw text box contents.
			TwoFactorSettings.Enable();
			ControllersSettings.SetRole("Application");
			ControllersSettings.SetController(controllerUrl);
			
			this.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.Close();
		}		
		
        /// <summary>
        /// Validate server version
        /// </summary>
        /// <param name="uri">URI of the server</param>
        /// <param name="errorMessage">.</param>
        /// <returns>True if connection works correctly</returns>
        private bool TryValidateServerVersion(Uri uri, out string errorMessage)
        {
            byte[] rawData = System.Text.Encoding.UTF8.GetBytes("action=version");
            errorMessage = "";
			
			// Build API url
            uri = new Uri(uri, "/cgi-bin/hb.exe");

            try
            {
                // Prepare HTTP request
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
                // Redirects are followed. Expect100Continue is off so the body is sent without
                // waiting for a 100 reply, and the 5000 ms timeout bounds the request.
                request.Method = "POST";
                request.AllowAutoRedirect = true;
                request.ServicePoint.Expect100Continue = false;
                request.ContentLength = rawData.Length;
                request.Timeout = 5000;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(rawData, 0, rawData.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // Get the server version response
                        string msg = reader.ReadToEnd();
                        // The reply must be a dotted version such as "12.1"; a single number like
                        // "12" or any other text makes the Version constructor throw.
                        Version actualVersion = new Version(msg);
                        
                        // Check version
                        if (actualVersion.Major < 12)
                        {
                            // A major version below 12 fails, so "11.5" is rejected while "12.0"
                            // passes; on success errorMessage holds the raw version text.
                            errorMessage = TwoFactor.Common.Lang.Translate("twofactor", "errorversion") + " " + actualVersion?.ToString();
                            return false;
                        }
                        
                        errorMessage = msg;
                        return true;
                    }
                }
            }
            catch (WebException wex)
            {
                errorMessage = wex.Message;
                return false;
            }
        }
		
		protected override void Dispose(bool disposing)
        {
        	if (disposing && (this.components != null))
        	{
        		this.components.Dispose();
        	}
        	base.Dispose(disposing);
        }
		
		/// <summary>
		/// Builds and lays out the controls and wires buttonSave to ButtonSave_Click. The texts set
		/// here are placeholders that Translate overwrites in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetAuthenticationServerUrlForm));
            this.labelLineLeft = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.panelControllerUrl = new System.Windows.Forms.Panel();
            this.textBoxControllerUrl = new System.Windows.Forms.TextBox();
            this.labelControllerUrl = new System.Windows.Forms.Label();
            this.panelError = new System.Windows.Forms.Panel();
            this.pictureBoxMessage = new System.Windows.Forms.PictureBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.panelControllerUrl.SuspendLayout();
            this.panelError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMessage)).BeginInit();
            this.SuspendLayout();
            //
            // labelLineLeft
            //
            this.labelLineLeft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(146)))), ((int)(((byte)(4)))));
            this.labelLineLeft.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelLineLeft.Location = new System.Drawing.Point(0, 0);
            this.labelLineLeft.Margin = new System.Windows.Forms.Padding(0);
            this.labelLineLeft.Name = "labelLineLeft";
            this.labelLineLeft.Size = new System.Drawing.Size(800, 4);
            this.labelLineLeft.TabIndex = 1;
            //
            // buttonSave
            //
            this.buttonSave.BackColor = System.Drawing.Color.White;
            this.buttonSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonSave.FlatAppearance.BorderSize = 0;
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSave.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSave.Image = global::TwoFactor.Admin.Properties.Resources.edit;
            this.buttonSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonSave.Location = new System.Drawing.Point(657, 29);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(108, 37);
            this.buttonSave.TabIndex = 31;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            //
            // panelControllerUrl
            //
            this.panelControllerUrl.BackColor = System.Drawing.Color.White;
            this.panelControllerUrl.Controls.Add(this.textBoxControllerUrl);
            this.panelControllerUrl.Controls.Add(this.labelControllerUrl);
            this.panelControllerUrl.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelControllerUrl.Location = new System.Drawing.Point(40, 29);
            this.panelControllerUrl.Name = "panelControllerUrl";
            this.panelControllerUrl.Size = new System.Drawing.Size(611, 37);
            this.panelControllerUrl.TabIndex = 30;
            //
            // textBoxControllerUrl
            //
            this.textBoxControllerUrl.Location = new System.Drawing.Point(226, 9);
            this.textBoxControllerUrl.Name = "textBoxControllerUrl";
            this.textBoxControllerUrl.Size = new System.Drawing.Size(382, 20);
            this.textBoxControllerUrl.TabIndex = 16;
            //
            // labelControllerUrl
            //
            this.labelControllerUrl.AutoSize = true;
            this.labelControllerUrl.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControllerUrl.Location = new System.Drawing.Point(44, 12);
            this.labelControllerUrl.Name = "labelControllerUrl";
            this.labelControllerUrl.Size = new System.Drawing.Size(144, 13);
            this.labelControllerUrl.TabIndex = 15;
            this.labelControllerUrl.Text = "Authentication Server URL:";
            //
            // panelError
            //
            this.panelError.BackColor = System.Drawing.Color.White;
            this.panelError.Controls.Add(this.pictureBoxMessage);
            this.panelError.Controls.Add(this.labelMessage);
            this.panelError.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelError.Location = new System.Drawing.Point(40, 89);
            this.panelError.Name = "panelError";
            this.panelError.Size = new System.Drawing.Size(725, 46);
            this.panelError.TabIndex = 31;
            //
            // pictureBoxMessage
            //
            this.pictureBoxMessage.Image = global::TwoFactor.Admin.Properties.Resources.help;
            this.pictureBoxMessage.Location = new System.Drawing.Point(11, 11);
            this.pictureBoxMessage.Name = "pictureBoxMessage";
            this.pictureBoxMessage.Size = new System.Drawing.Size(25, 24);
            this.pictureBoxMessage.TabIndex = 16;
            this.pictureBoxMessage.TabStop = false;
            //
            // labelMessage
            //
            this.labelMessage.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMessage.ForeColor = System.Drawing.Color.Black;
            this.labelMessage.Location = new System.Drawing.Point(47, 6);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(658, 34);
            this.labelMessage.TabIndex = 15;
            this.labelMessage.Text = "Enter the URL of the logon Web page, e.g. https://app.mycompany.com";
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // SetAuthenticationServerUrlForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(800, 147);
            this.Controls.Add(this.panelError);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.panelControllerUrl);
            this.Controls.Add(this.labelLineLeft);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetAuthenticationServerUrlForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Authentication Server URL";
            this.TopMost = true;
            this.panelControllerUrl.ResumeLayout(false);
            this.panelControllerUrl.PerformLayout();
            this.panelError.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMessage)).EndInit();
            this.ResumeLayout(false);
		}
	}
}
