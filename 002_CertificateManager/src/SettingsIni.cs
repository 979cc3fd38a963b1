/*
 * Loads an INI file into Data on construction, tries UTF-16 first and rereads as UTF-8 when no
 * sections come out, and Write saves Data back as UTF-16. A missing or blank file gives empty data
 * rather than an error. If loading fails, the constructor logs the error, shows a translated
 * dialog, queues application exit and rethrows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using IniParser.Parser;
using System.Security.Principal;
using log4net;

namespace CertificateManager {
    public class SettingsIni {
        private static readonly ILog log = LogManager.GetLogger("SettingsIni");
        private FileIniDataParser parser;
        /// <summary>
        /// Callers change this tree directly and then call Write to save it.
        /// </summary>
        public IniData Data;
        private string path;

        public SettingsIni(string filePath, bool allowBadlyFormatedFile = false) {
            this.path = filePath;

            try {
                IniDataParser iniParser = new IniDataParser();
                // Lenient mode joins the values of a repeated key with a newline and accepts
                // repeated sections instead of failing on them.
                if (allowBadlyFormatedFile) {
                    log.Info("Badly formated file allowed");
                    iniParser = new ConcatenateDuplicatedKeysIniDataParser();
                    ((ConcatenateDuplicatedKeysIniDataParser)iniParser).Configuration.ConcatenateSeparator = "\n";
                    iniParser.Configuration.AllowDuplicateSections = true;
                }
                iniParser.Configuration.SkipInvalidLines = true;
                // Saved lines take the form key=value, with no spaces around the equals sign.
                iniParser.Configuration.AssigmentSpacer = "";
                this.parser = new FileIniDataParser(iniParser);
                Encoding encoding = Encoding.Unicode;
                // Only spaces and the platform newline are stripped for this test, so a file
                // holding just tabs still goes to the parser.
                if (!File.Exists(filePath) || String.IsNullOrEmpty(File.ReadAllText(filePath).Replace(" ", "").Replace(Environment.NewLine, ""))) {
                    log.Info("File is empty or does not exist");
                    this.Data = new IniData();
                } else {
                    this.Data = this.parser.ReadFile(this.path, encoding);

                    // A read with no sections is taken as the wrong encoding and repeated as
                    // UTF-8; still having no sections after both reads counts as a failure.
                    if (this.Data.Sections.Count <= 0) {
                        encoding = Encoding.UTF8;
                        this.Data = this.parser.ReadFile(this.path, encoding);

                        // Error if still fails
                        if (this.Data.Sections.Count <= 0)
                            throw new System.Exception("Failed to parse '" + this.path + "' file");
                    }
                }

            } catch (Exception e) {
                log.Error(e);
                // The content is logged only when the file can be read at all.
                try {
                    log.Error("File content : '" + File.ReadAllText(this.path) + "'");
                } catch (Exception) {
                }
                // Placeholders are filled in after translation; a missing entry shows as its
                // upper-cased section and key.
                MessageBox.Show(Lang.Translate("V15", "ErrorLoadingConfigurationContactSupport").Replace("%PRODUCT%", Product.DisplayName).Replace("%FILE%", this.path),
                                Lang.Translate("V15", "ErrorLoadingConfiguration"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Exit only queues shutdown, so the constructor fails too rather than return without
                // data.
                Application.Exit();
                throw;
            }
        }

        public void Write(string filePath = "") {

            // A given path replaces the stored one, so later writes made without an argument also
            // go there.
            if (!String.IsNullOrEmpty(filePath))
                this.path = filePath;

            DialogResult dialogValue = DialogResult.Retry;
            // Retry repeats the write and Cancel leaves the file unsaved; only IOException is
            // caught, so other errors reach the caller.
            while (dialogValue == DialogResult.Retry) {
                try {
                    this.parser.WriteFile(this.path, this.Data, Encoding.Unicode);
                    dialogValue = DialogResult.OK;
                } catch (IOException e) {
                    dialogValue = MessageBox.Show(e.Message,
                                                  Lang.Translate("V15", "ErrorSavingConfiguration"),
                                                  MessageBoxButtons.RetryCancel,
                                                  MessageBoxIcon.Warning);

                }
            }

        }
    }
}
