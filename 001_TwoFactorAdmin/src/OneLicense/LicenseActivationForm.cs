/*
 * Shows the license server's activation or rehost page in an embedded browser and saves the
 * license it returns to a temporary file. The constructor builds the page URL from a template
 * chosen by FormAction, filling in hardware id, computer name and, for rehosting invalid hardware,
 * the computer id and current inventory id. When a loaded page carries the license as Base64 in a
 * known element, DocumentCompleted decodes it, writes LicenseFilePath, and starts watching clicks
 * for the finish button. On closing, the dialog result is OK only if a license was written,
 * otherwise Abort.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace OneLicense
{
    internal class LicenseActivationForm : Form
    {
        private const string LicenseDivId = "licensecontent";
        private const string FinishButtonId = "licensefinish";
        /// <summary>
        /// Set once the license file has been written; it stops later page loads from rewriting it
        /// and decides the dialog result.
        /// </summary>
        private bool isSuccess = false;

        private IContainer components;
        private Label labelLine;
        private WebBrowser webBrowser;

        /// <summary>
        /// A new temporary path is taken when the form is built, before the constructor body runs.
        /// </summary>
        internal string LicenseFilePath { get; private set; } = LicenseUtils.GetTemporaryLicenseFile();

        internal LicenseActivationForm(FormAction action, LicenseActivationTranslations translations)
        {
            if (translations == null)
            {
                translations = new LicenseActivationTranslations();
            }

            try
            {
                // Writes a zone map entry for the license server's https scheme so the embedded
                // browser can load it; the write needs rights to the local machine hive.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\EscDomains\licenseapi.vendor.example", "https", 2);
            }
            catch (UnauthorizedAccessException)
            {
                // if it fails, it will show normal error messages in webbrowser component.
            }

            // Must run before the browser is used below, because webBrowser and the event wiring
            // are created there.
            InitializeComponent();
            string hardwareid = Inventory.Current.HardwareId;
            // The inventory hardware id is the default; when the registry passes its integrity
            // check, the stored id is read, with the inventory id passed as the fallback value.
            if (RegistryIntegrity.IsValid())
            {
                hardwareid = (string)LicenseUtils.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\License", "HardwareId", Inventory.Current.HardwareId);
            }
            string url = "";
            switch (action)
            {
                case FormAction.Activate:
                    url = LicenseApi.ActivationUrlTemplate.Replace("{{HARDWAREID}}", hardwareid).Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
                case FormAction.Rehost:
                    url = LicenseApi.RehostUrlTemplate.Replace("{{HARDWAREID}}", hardwareid).Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
                // For rehosting from invalid hardware, the URL carries both the stored id and the
                // machine's current inventory id, plus the computer id from the current license.
                case FormAction.RehostInvalidHardware:
                    url = LicenseApi.RehostInvalidHardwareUrlTemplate.
                        Replace("{{COMPUTERID}}", UnifiedLicense.Current.ComputerId).
                        Replace("{{HARDWAREID}}", hardwareid).
                        Replace("{{CURRENTHARDWAREID}}", Inventory.Current.HardwareId).
                        Replace("{{COMPUTERNAME}}", Environment.MachineName);
                    break;
            }

            Text = translations.Title;
            // The embedded query flag is appended to every template.
            webBrowser.Url = new Uri(url + "?embedded=1");
        }

        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (isSuccess)
            {
                return;
            }

            // Pages without the license element, or with it empty, are ignored, so the form keeps
            // waiting through further navigations.
            HtmlElement licenseHtml = webBrowser.Document.GetElementById(LicenseDivId);
            if (licenseHtml == null || string.IsNullOrEmpty(licenseHtml.InnerText))
            {
                return;
            }
            // The element text is Base64 of the UTF-8 license file, which is decoded and written
            // back as UTF-8.
            byte[] data = Convert.FromBase64String(licenseHtml.InnerText);
            string license = Encoding.UTF8.GetString(data);
            File.WriteAllText(LicenseFilePath, license, Encoding.UTF8);
            isSuccess = true;

            // The click hook is added only after success, so the finish button closes the form
            // only once a license exists.
            webBrowser.Document.Click += WebBrowser_Click;
        }

        private void WebBrowser_Click(object sender, HtmlElementEventArgs e)
        {
            // Clicks are resolved to the element under the mouse; only an element whose id is
            // exactly "licensefinish" closes the form.
            var element = webBrowser.Document?.GetElementFromPoint(e.ClientMousePosition);
            if (element == null || string.IsNullOrEmpty(element.Id) || !element.Id.Equals(FinishButtonId))
            {
                return;
            }
            Close();
        }

        private void LicenseActivationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close without a written license, including the window close box, returns Abort,
            // so the caller can tell success from cancellation.
            DialogResult = isSuccess ? DialogResult.OK : DialogResult.Abort;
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
        /// Also wires DocumentCompleted and FormClosing and suppresses script error dialogs in the
        /// browser.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseActivationForm));
            this.labelLine = new Label();
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // labelLine
            // 
            this.labelLine.BackColor = Color.FromArgb(64, 64, 64);
            this.labelLine.Dock = DockStyle.Top;
            this.labelLine.Location = new Point(0, 0);
            this.labelLine.Margin = new Padding(0);
            this.labelLine.Name = "labelLine";
            this.labelLine.Size = new Size(806, 4);
            this.labelLine.TabIndex = 1;
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 4);
            this.webBrowser.Margin = new Padding(10);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(806, 635);
            this.webBrowser.TabIndex = 2;
            this.webBrowser.TabStop = false;
            this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.WebBrowser_DocumentCompleted);
            // 
            // LicenseActivationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(806, 639);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.labelLine);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "LicenseActivationForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "License Activation";
            this.FormClosing += new FormClosingEventHandler(this.LicenseActivationForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
