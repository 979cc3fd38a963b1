/*
 * Loads the INI configuration file at Product.AppControlIniFilePath into Data and writes it back
 * as UTF-16. The constructor reads the file as Unicode and retries as UTF-8 when no sections
 * parse; any load failure shows a translated error, asks the application to exit and rethrows.
 * Write keeps retrying on IOException while the user picks Retry. Clean backs the file up once,
 * renumbers its App sections into one consecutive sequence, reloads it in tolerant mode and drops
 * App sections (up to App1000) from the first gap or blank appname onward.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IniParser;
using IniParser.Model;
using IniParser.Parser;

namespace CertificateManager
{
    internal class AppControlIni
    {
        private FileIniDataParser parser;

        internal IniData Data;

        /// <summary>
        /// Tolerant mode joins duplicated keys with a newline and accepts repeated sections instead
        /// of failing; Clean loads the file this way.
        /// </summary>
        internal AppControlIni(bool allowBadlyFormatedFile = false)
        {
            try
            {
                IniDataParser iniDataParser = new IniDataParser();
                if (allowBadlyFormatedFile)
                {
                    iniDataParser = new ConcatenateDuplicatedKeysIniDataParser
                    {
                        Configuration = 
                        {
                            ConcatenateSeparator = "\n"
                        }
                    };
                    iniDataParser.Configuration.AllowDuplicateSections = true;
                }
                iniDataParser.Configuration.SkipInvalidLines = true;
                // An empty spacer writes entries as key=value with no spaces around the equals
                // sign.
                iniDataParser.Configuration.AssigmentSpacer = "";
                parser = new FileIniDataParser(iniDataParser);
                Encoding fileEncoding = Encoding.Unicode;
                // Text read with the wrong encoding yields no sections, so an empty result leads
                // to one more attempt as UTF-8.
                Data = parser.ReadFile(Product.AppControlIniFilePath, fileEncoding);
                //this is a trick to check encoding
                if (Data.Sections.Count <= 0)
                {
                    fileEncoding = Encoding.UTF8;
                    Data = parser.ReadFile(Product.AppControlIniFilePath, fileEncoding);
                    if (Data.Sections.Count <= 0)
                    {
                        // The catch below handles this, so any load failure ends in the error
                        // message, Application.Exit and a failed constructor.
                        throw new Exception("Failed to parse 'AppControl.ini' file");
                    }
                }
            }
            catch
            {
                MessageBox.Show(Lang.Translate("V15", "ErrorLoadingConfigurationContactSupport").Replace("%PRODUCT%", Product.DisplayName).Replace("%FILE%", Product.AppControlIniFilePath), Lang.Translate("V15", "ErrorLoadingConfiguration"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
                // Application.Exit does not stop the running code, so rethrowing is what keeps
                // callers from getting an object with no Data.
                throw;
            }
        }

        internal void Write()
        {
            // Starting at Retry forces the first attempt. The loop ends on success or on Cancel,
            // and Cancel leaves the file unsaved. Exceptions other than IOException propagate.
            DialogResult writeConfigResult = DialogResult.Retry;
            while (writeConfigResult == DialogResult.Retry)
            {
                try
                {
                    parser.WriteFile(Product.AppControlIniFilePath, Data, Encoding.Unicode);
                    writeConfigResult = DialogResult.OK;
                }
                catch (IOException ex)
                {
                    writeConfigResult = MessageBox.Show(ex.Message, Lang.Translate("V15", "ErrorSavingConfiguration"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);
                }
            }
        }

        internal static void Clean()
        {
            try
            {
                // The backup is made only when none exists, so later runs keep the first copy.
                string backFile = Product.AppControlIniFilePath + ".v11.backup";
                if (!File.Exists(backFile))
                {
                    File.Copy(Product.AppControlIniFilePath, backFile);
                }

                string str = "";
                using (StreamReader sr = new StreamReader(Product.AppControlIniFilePath))
                {
                    string line;
                    int appNumberCounter = 1;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Each header line is replaced in order, so [App3], [App7], [App3] become
                        // [App1], [App2], [App3]. Any other text after "[App" on that line is
                        // lost.
                        if (line.StartsWith("[App"))
                        {
                            line = "[App" + appNumberCounter + "]";
                            appNumberCounter++;
                        }
                        str += line + "\r\n";
                    }
                }
                File.WriteAllText(Product.AppControlIniFilePath, str, Encoding.Unicode);

                //Remove removed sections
                AppControlIni cacheAppControlIni = new AppControlIni(allowBadlyFormatedFile: true);
                bool modified = false;
                bool notFoundMoreApps = false;
                // Once a missing section or a blank appname is found, notFoundMoreApps stays true.
                // For example, if App4 has an empty appname, App4 and every later section up to
                // App1000 are removed.
                for (int appNum = 1; appNum <= 1000; appNum++)
                {
                    if (!cacheAppControlIni.Data.Sections.ContainsSection("App" + appNum) || //Could be removed sections
                        (!cacheAppControlIni.Data["App" + appNum].ContainsKey("appname") || string.IsNullOrEmpty(cacheAppControlIni.Data["App" + appNum]["appname"].Trim()))) //App name null/empty
                    {
                        notFoundMoreApps = true;
                    }
                    if (notFoundMoreApps && cacheAppControlIni.Data.Sections.ContainsSection("App" + appNum))
                    {
                        cacheAppControlIni.Data.Sections.RemoveSection("App" + appNum);
                        modified = true;
                    }
                }

                if (modified)
                {
                    // The file is rewritten only when a section was removed. The empty catch below
                    // hides any failure in Clean from its caller.
                    cacheAppControlIni.Write();
                }
            }
            catch
            {
            }
        }
    }
}
