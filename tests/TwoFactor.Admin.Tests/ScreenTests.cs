/*
 * Drives the admin screens without showing them. Each test builds a control or form, fills its
 * private fields through AdminTest's reflection helpers, calls its private handlers, and checks
 * both what the screen shows and what lands in the settings. The constructor, run before every
 * test, deletes the 2FA settings, secrets and controllers files, so each test starts from none.
 * WithDialogs answers modal forms and collects message boxes. SMTP is served by the nested
 * SmtpListener, and the authentication server by AuthServer.Start on a loopback port picked just
 * before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OneLicense;
using TwoFactor.Admin.Controls;
using TwoFactor.Common;
using TwoFactor.Common.Settings;
using Xunit;

namespace TwoFactor.Admin.Tests
{
    /// <summary>
    /// Each screen of the main window, constructed as MainForm does, and its save or action path.
    /// </summary>
    public class ScreenTests : AdminTest
    {
        public ScreenTests()
        {
            ClearSettings();
        }

        [Fact]
        public void MainFormOpensOnLicenseWithTheOtherEntriesDisabled()
        {
            using (MainForm form = new MainForm())
            {
                // The form opens on the licence screen, and of the seven menu entries only
                // buttonLicense is enabled.
                Assert.IsType<LicenseControl>(Field<AbstractControl>(form, "currentControl"));
                FlowLayoutPanel menu = Field<FlowLayoutPanel>(form, "flowLayoutPanelMenu");
                Assert.Equal(7, menu.Controls.Count);
                Assert.Equal(new[] { "buttonLicense" }, menu.Controls.Cast<Control>().Where(c => c.Enabled).Select(c => c.Name));
            }
        }

        [Fact]
        public void AdvancedSettingIsSavedThroughSettingForm()
        {
            // Created gives the list view its window, without which setting Selected below would
            // not take.
            AdvancedControl control = Created(new AdvancedControl());
            ListView settings = Field<ListView>(control, "listViewSettings");
            // The issuer row is found by its translated label, so the lookup follows the install's
            // language.
            settings.Items.Cast<ListViewItem>().Single(item => item.Text == Lang.Translate("twofactor", "issuer")).Selected = true;

            // The mouse-click handler opens the setting form modally. WithDialogs' timer hands
            // that form to the answer, which fills textBoxValue and saves, while the modal loop
            // runs.
            WithDialogs(() => Click(control, "ListViewSettings_MouseClick"), form =>
            {
                Field<TextBox>(form, "textBoxValue").Text = "Issuer of the tests";
                Click(form, "ButtonSave_Click");
            });

            // The value is checked both in the stored settings, read afresh, and in the list's
            // second column, which is expected to be refreshed after the form closes.
            Assert.Equal("Issuer of the tests", new TwoFactorSettings().GetIssuer());
            Assert.Contains(settings.Items.Cast<ListViewItem>(), item => item.SubItems[1].Text == "Issuer of the tests");
        }

        [Fact]
        public void SettingFormRefusesAnInvalidValueAndStaysOpen()
        {
            // Zero is not a positive integer, so the form is expected to show invalidvalue, keep
            // DialogResult None so it stays open, and leave the value at 6.
            PositiveIntegerAdvancedSetting setting = new PositiveIntegerAdvancedSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.Digits, "Digits", "", "6");
            using (SettingForm form = new SettingForm(setting))
            {
                Field<TextBox>(form, "textBoxValue").Text = "0";
                List<string> messages = WithDialogs(() => Click(form, "ButtonSave_Click"));

                Assert.Equal(new[] { Lang.Translate("twofactor", "invalidvalue") }, messages);
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.Equal("6", setting.Value);
            }
        }

        [Fact]
        public void SettingFormOffersTheTranslatedChoices()
        {
            ChoiceSetting setting = new ChoiceSetting(AdvancedSettingCategory.Product, AdvancedSettingKey.DisplayDomainApp, "Display domain", "", "yes");
            using (SettingForm form = new SettingForm(setting))
            {
                ComboBox choices = Field<ComboBox>(form, "comboBoxValue");
                // The stored yes and no are shown translated, in that order, with yes preselected
                // at index 0. Picking index 1 stores the untranslated no.
                Assert.Equal(new[] { Lang.Translate("SettingsDefs", "yes"), Lang.Translate("SettingsDefs", "no") }, choices.Items.Cast<string>());
                Assert.Equal(0, choices.SelectedIndex);

                choices.SelectedIndex = 1;
                Click(form, "ButtonSave_Click");

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("no", setting.Value);
            }
        }

        [Fact]
        public void SmtpSettingsAreSavedAndATestMailIsSent()
        {
            // The listener takes one connection on a free loopback port.
            using (SmtpListener listener = new SmtpListener())
            {
                SmtpSettingsControl control = new SmtpSettingsControl();
                Field<TextBox>(control, "textBoxSmtpHostname").Text = "127.0.0.1";
                Field<TextBox>(control, "textBoxSmtpPort").Text = listener.Port.ToString();
                Field<TextBox>(control, "textBoxSmtpUsername").Text = "";
                Field<TextBox>(control, "textBoxSendFrom").Text = "admin@example.com";
                Field<TextBox>(control, "textBoxSendTestEmailTo").Text = "alice@example.com";

                Click(control, "buttonApply_Click");
                SmtpConfig saved = SmtpConfig.FromFile("");
                Assert.Equal(("127.0.0.1", listener.Port, "admin@example.com"), (saved.SmtpHost, saved.SmtpPort, saved.EmailSender));

                List<string> messages = WithDialogs(() => Click(control, "buttonTestEmailSending_Click"));
                Assert.Equal(new[] { Lang.Translate("V16", "EmailCorrectlySent") }, messages);
                // Lines records the client's commands, so the recipient appears in its RCPT TO
                // line.
                Assert.Contains("RCPT TO:<alice@example.com>", listener.Lines);
            }
        }

        [Fact]
        public void SmtpSettingsWithAPortThatIsNoNumberAreNotSaved()
        {
            SmtpSettingsControl control = new SmtpSettingsControl();
            // The file, or its absence, is captured beforehand so the test can show that a bad
            // port changes neither.
            string before = File.Exists(SmtpConfig.DefaultFilePath) ? File.ReadAllText(SmtpConfig.DefaultFilePath) : null;
            Field<TextBox>(control, "textBoxSmtpHostname").Text = "mail.example.com";
            Field<TextBox>(control, "textBoxSmtpPort").Text = "twenty-five";
            Field<TextBox>(control, "textBoxSendFrom").Text = "admin@example.com";

            List<string> messages = WithDialogs(() => Click(control, "buttonApply_Click"));

            Assert.Equal(new[] { Lang.Translate("V16", "ErrorSmtpPortNoInteger") }, messages);
            // A port that is not a number is cleared from the box as well as refused.
            Assert.Equal("", Field<TextBox>(control, "textBoxSmtpPort").Text);
            Assert.Equal(before, File.Exists(SmtpConfig.DefaultFilePath) ? File.ReadAllText(SmtpConfig.DefaultFilePath) : null);
        }

        [Fact]
        public void SmsConfigurationIsSaved()
        {
            ConfigureTalteriaSMSControl control = new ConfigureTalteriaSMSControl();
            // Tile_Click on the enable tile switches SMS on, as the reopened control's smsenabled
            // title later confirms.
            Click(Field<Tile>(control, "tileEnableSMS"), "Tile_Click");
            Field<TextBox>(control, "textBoxSenderId").Text = "MelvoVo";

            List<string> messages = WithDialogs(() => Click(control, "ButtonSave_Click"));

            Assert.Equal(new[] { Lang.Translate("twofactor", "smsconfigurationsaved") }, messages);
            // A newly built control is expected to show the saved sender id and the enabled state,
            // so the save outlives the control that made it.
            ConfigureTalteriaSMSControl reopened = new ConfigureTalteriaSMSControl();
            Assert.Equal("MelvoVo", Field<TextBox>(reopened, "textBoxSenderId").Text);
            Assert.Equal(Lang.Translate("twofactor", "smsenabled"), Field<Tile>(reopened, "tileEnableSMS").Title);
        }

        [Fact]
        public void EnabledSmsWithoutSenderIdIsNotSaved()
        {
            ConfigureTalteriaSMSControl control = new ConfigureTalteriaSMSControl();
            Click(Field<Tile>(control, "tileEnableSMS"), "Tile_Click");

            List<string> messages = WithDialogs(() => Click(control, "ButtonSave_Click"));

            Assert.Equal(new[] { Lang.Translate("V16", "SenderIdIsInvalid") }, messages);
            // With SMS on and no sender id, the save is refused and twofactorauth.ini is never
            // written.
            Assert.False(File.Exists(Path.Combine(SettingsFolder, "twofactorauth.ini")));
        }

        [Fact]
        public void SmsRequestsShowWhoIsBlockedAndResetOne()
        {
            TwoFaRequest blocked = new TwoFaRequest(@"DOM\blocked", Product.TwoFaRequestPath);
            // The loop runs DefaultThreashold + 1 times, one past the threshold; with a threshold
            // of 3 it would increment four times. The single increment below leaves the other user
            // unblocked.
            for (int i = 0; i <= TwoFaRequestSettings.DefaultThreashold; i++)
            {
                blocked.Increment();
            }
            new TwoFaRequest(@"DOM\once", Product.TwoFaRequestPath).Increment();

            SmsRequestsControl control = Created(new SmsRequestsControl());
            ListView list = Field<ListView>(control, "listViewSmsRequests");
            Assert.Equal(Lang.Translate("SettingsDefs", "yes"), list.Items[@"DOM\blocked"].SubItems[1].Text);
            Assert.Equal(Lang.Translate("SettingsDefs", "no"), list.Items[@"DOM\once"].SubItems[1].Text);

            list.Items[@"DOM\blocked"].Selected = true;
            // Resetting the selected blocked user removes it from the list and from the stored
            // requests, leaving only the other.
            Click(control, "ButtonReset_Click");

            Assert.False(list.Items.ContainsKey(@"DOM\blocked"));
            Assert.Equal(new[] { @"DOM\once" }, TwoFaRequest.Get(Product.TwoFaRequestPath).Select(r => r.DomainName));
            // The remaining request is reset, so it is not left in the request store for later
            // tests.
            new TwoFaRequest(@"DOM\once", Product.TwoFaRequestPath).Reset();
        }

        [Fact]
        public void AuthenticationServerIsSavedOnceTheServerAnswers()
        {
            (SetAuthenticationServerUrlForm form, string url) = SaveAgainstServer("12.0");

            // Yes marks a saved server. The controller is stored with the http scheme added, and
            // 2FA is switched on.
            Assert.Equal(DialogResult.Yes, form.DialogResult);
            Assert.Equal(url, new ControllersSettings().GetController());
            Assert.True(new TwoFactorSettings().IsEnabled());
        }

        [Fact]
        public void AuthenticationServerOlderThanTwelveIsRefused()
        {
            (SetAuthenticationServerUrlForm form, _) = SaveAgainstServer("11.9");

            Assert.Equal(DialogResult.Abort, form.DialogResult);
            // The message ends with errorversion followed by the version the server reported.
            Assert.EndsWith(Lang.Translate("twofactor", "errorversion") + " 11.9", Field<Label>(form, "labelMessage").Text);
            Assert.Equal("", new ControllersSettings().GetController());
        }

        [Fact]
        public void AuthenticationServerOnLocalhostIsRefused()
        {
            SetAuthenticationServerUrlForm form = new SetAuthenticationServerUrlForm();
            // An address on localhost is refused with the controller error, which is why
            // SaveAgainstServer uses 127.0.0.2.
            Field<TextBox>(form, "textBoxControllerUrl").Text = "localhost:8080";
            Click(form, "ButtonSave_Click");

            Assert.Equal(DialogResult.Abort, form.DialogResult);
            Assert.EndsWith(Lang.Translate("twofactor", "authservererrorcontroller"), Field<Label>(form, "labelMessage").Text);
            Assert.Equal("", new ControllersSettings().GetController());
        }

        [Fact]
        public void LicenseScreenShowsTheStatusAndRefusesAnActivation()
        {
            LicenseControl control = new LicenseControl();
            // With no valid licence, the status shows FailureReadingFile and the computer id shows
            // UNREGISTERED.
            Assert.Equal(Lang.Translate("V14", "FailureReadingFile"), Field<Label>(control, "labelStatus").Text);
            Assert.Equal("UNREGISTERED", Field<TextBox>(control, "textBoxComputerId").Text);

            string licenseFile = Path.Combine(InstallPath, "offered.lic");
            // An unsigned licence file: activating it should fail with FailureInvalidSignature and
            // leave the licence invalid.
            File.WriteAllText(licenseFile, "not signed");
            List<string> messages = WithDialogs(() => Click(control, "TileActivate_TileClick"), form =>
            {
                // The offline activation form, once the user has picked the licence file.
                Assert.Equal("LicenseOfflineActivationForm", form.Name);
                // LicenseFilePath is a non-public instance property, so reflection sets it as
                // picking a file would, and OK then closes the form.
                form.GetType().GetProperty("LicenseFilePath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, licenseFile);
                form.DialogResult = DialogResult.OK;
            });

            Assert.Equal(new[] { Lang.Translate("V14", "FailureInvalidSignature") }, messages);
            Assert.False(UnifiedLicense.Current.GetLicenseIsCurrentlyValid());
        }

        /// <summary>
        /// Saves the address, without its scheme, of the authentication server stand-in answering
        /// with the version, on a loopback address the form accepts.
        /// </summary>
        private static (SetAuthenticationServerUrlForm, string) SaveAgainstServer(string version)
        {
            TcpListener free = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            free.Start();
            string address = "127.0.0.2:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener server = AuthServer.AuthServer.Start("http://" + address + "/", version);
            try
            {
                SetAuthenticationServerUrlForm form = new SetAuthenticationServerUrlForm();
                Field<TextBox>(form, "textBoxControllerUrl").Text = address;
                Click(form, "ButtonSave_Click");
                return (form, "http://" + address);
            }
            finally
            {
                // The server is stopped in finally, after ButtonSave_Click has contacted it,
                // whether the save returned or threw.
                server.Stop();
            }
        }

        /// <summary>
        /// Takes one mail over SMTP on this machine and keeps the lines the client sent.
        /// </summary>
        private sealed class SmtpListener : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system assign a free port, which Port reads back once Start has run.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            internal List<string> Lines { get; } = new List<string>();
            internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            internal SmtpListener()
            {
                listener.Start();
                // A background thread, so a client that never connects does not keep the test
                // process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // The 220 greeting comes first, since an SMTP client waits for it before
                    // sending its first command.
                    writer.WriteLine("220 test");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines is shared with the test thread, which reads it after the mail is
                        // sent.
                        lock (Lines) Lines.Add(line);
                        // After DATA, the body is read up to the lone '.' line and dropped, so
                        // only commands land in Lines. The 250 below then acknowledges the
                        // message.
                        if (line == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != null && line != ".")
                            {
                            }
                        }
                        // Every other command gets 250. QUIT gets 221 and ends the session, which
                        // closes the connection.
                        writer.WriteLine(line == "QUIT" ? "221 bye" : "250 OK");
                        if (line == "QUIT")
                        {
                            return;
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Stops listening; a connection already accepted runs on until its client quits.
                listener.Stop();
            }
        }
    }
}
