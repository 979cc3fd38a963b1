using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using IniParser.Parser;
using System.IO;
using System.Globalization;
using System.Threading;

namespace CertificateManager {
    /// <summary>
    /// A language is identified by its IETF tag in Code and ordered by its native display Name.
    /// </summary>
    internal class Lang : IComparable {

        /// <summary>
        /// Built once on first access and never refreshed, so files added later are not seen until
        /// restart.
        /// </summary>
        private static Dictionary<string, Lang> _langs;
        private static IniData _defaultData = null;
        /// <summary>
        /// Cleared when Current is set so the next Translate reloads the file for the new language.
        /// </summary>
        private static IniData _langData = null;

        internal String Name;
        internal String Code;

        internal Lang(String name, String code) {
            this.Name = name;
            this.Code = code;
        }

        /// <summary> List all languages that are available (through the client installation.)</summary>
        internal static Dictionary<String, Lang> AvailableLangs {
            get {
                if (_langs == null) {
                    _langs = new Dictionary<string, Lang>();

                    // get list of files that look like lang.ini
                    string[] languageFiles = Directory.GetFiles(Product.UserDesktopFilesPath, "lang*.ini", SearchOption.TopDirectoryOnly);
                    foreach (string file in languageFiles) {
                        try {
                            // An unmatched name yields an empty short name, which the culture
                            // lookup rejects and the catch skips.
                            string fileShortname = new Regex("lang([a-zA-Z\\-]+)\\.ini").Match(file).Groups[1].Value;
                            string fileIetfLanguageTag = getIsoCodeFor(fileShortname); // convert langxx.ini for example to appropriate IetfLanguageTag

                            string nativeName = CultureInfo.GetCultureInfoByIetfLanguageTag(fileIetfLanguageTag).NativeName;
                            // Capitalises the first letter only, for example "français" becomes
                            // "Français"; an empty native name throws and is skipped.
                            nativeName = Char.ToUpper(nativeName[0]) + nativeName.Substring(1);

                            // A second file mapping to the same tag makes Add throw, so only the
                            // first file found is kept.
                            _langs.Add(fileIetfLanguageTag, new Lang(nativeName, fileIetfLanguageTag));
                        } catch {
                        }
                    }
                }

                return _langs;

            }
        }

        /// <summary> Get or set the currently active language code.</summary>
        internal static string Current {
            get {
                return _getCurrentLang();
            }
            set {

                AppControlIni settings = new AppControlIni(false);
                // The file name stores the product's own code, not the IETF tag, for example "de"
                // is written as "langgr.ini".
                settings.Data["localisation"]["lang"] = "lang" + getMelvoVoCodeFor(value) + ".ini";
                settings.Write();
                _langData = null;

                // Also on lang.ini to let install scripts works with other languages
                var file = Path.Combine(Product.WindowsDrive, "lang.ini");
                // Spacer "" keeps "key=value" with no spaces around the equals sign, matching what
                // the install scripts read.
                var parser = new FileIniDataParser(new IniDataParser() { Configuration = { SkipInvalidLines = true, AssigmentSpacer = "" } });
                // The root lang.ini must already exist; a missing file throws out of the setter
                // after AppControl.ini was already written.
                IniData data = parser.ReadFile(file, Encoding.UTF8);
                data["localisation"]["lang"] = "lang" + getMelvoVoCodeFor(value) + ".ini";
                parser.WriteFile(file, data, Encoding.UTF8);
            }
        }

        private static string _getCurrentLang() {
            string currentLang = null;

            // Load the current language from AppControl.ini
            // localisation lang=langXX.ini
            try {
                currentLang = new AppControlIni(false).Data["localisation"]["lang"];
                // Strips the file name down to the product code, for example "langgr.ini" gives
                // "gr" and then "de".
                currentLang = currentLang.Replace("lang", "").Replace(".ini", "");
                currentLang = Lang.getIsoCodeFor(currentLang); // convert langxx.ini for example to appropriate IetfLanguageTag
            } catch { }


            // If no language found in AppControl.ini, try to detect the system language
            if ((String.IsNullOrEmpty(currentLang)) || (!AvailableLangs.ContainsKey(currentLang))) {
                currentLang = Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLowerInvariant(); // Ex fr-fr, as the available tags are lower case

                // If the system language is not available, try parent version: fr
                if (!AvailableLangs.ContainsKey(currentLang) && Thread.CurrentThread.CurrentCulture.Parent != null)
                    currentLang = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag.ToLowerInvariant(); // Ex fr
            }

            // If none found, use default
            if (!AvailableLangs.ContainsKey(currentLang))
                currentLang = _getDefaultLang();

            return currentLang;

        }

        private static string _getDefaultLang() {
            return "en";
        }

        /// <summary>
        /// Must stay the exact inverse of getMelvoVoCodeFor; "uk" means English here and "kr" maps
        /// to the tag "uk", so the two codes are swapped between systems.
        /// </summary>
        private static string getIsoCodeFor(string melvovoCode) {
            switch (melvovoCode) {
                case "am":
                    return "hy";
                case "ch":
                    return "zh-cn";
                case "cz":
                    return "cs";
                case "du":
                    return "nl";
                case "gr":
                    return "de";
                case "jp":
                    return "ja";
                case "kr":
                    return "uk";
                case "po":
                    return "pt";
                case "pt":
                    return "pt-br";
                case "tw":
                    return "zh-tw";
                case "uk":
                    return "en";
                default:
                    return melvovoCode;
            }
        }

        private static string getMelvoVoCodeFor(string isoCode) {
            switch (isoCode) {
                case "hy":
                    return "am";
                case "zh-cn":
                    return "ch";
                case "cs":
                    return "cz";
                case "nl":
                    return "du";
                case "de":
                    return "gr";
                case "ja":
                    return "jp";
                case "uk":
                    return "kr";
                case "pt":
                    return "po";
                case "pt-br":
                    return "pt";
                case "zh-tw":
                    return "tw";
                case "en":
                    return "uk";
                default:
                    return isoCode;
            }
        }

        /// <summary>
        /// Falls back to English, then to empty data, so Translate never fails on a missing file.
        /// </summary>
        private static IniData _getData(string isoLanguageName) {
            string file = Path.Combine(Product.UserDesktopFilesPath, "lang" + getMelvoVoCodeFor(isoLanguageName) + ".ini");
            if (!System.IO.File.Exists(file)) {
                file = Path.Combine(Product.UserDesktopFilesPath, "languk.ini");
                if (!System.IO.File.Exists(file)) {
                    // return an empty array in case file does not exist
                    return new IniData();
                }
            }
            FileIniDataParser parser = new FileIniDataParser();
            // Language files are read as UTF-16, unlike the root lang.ini, which is read and
            // written as UTF-8.
            return parser.ReadFile(file, Encoding.Unicode);
        }

        internal static string Translate(string section, string name) {

            // load data for current and default language
            if (_defaultData == null)
                _defaultData = _getData(_getDefaultLang());
            if (_langData == null) {
                // English answers while the current language is read, since a failed read of
                // AppControl.ini translates its own error message.
                _langData = _defaultData;
                _langData = _getData(_getCurrentLang());
            }

            // A key found in neither file shows as "SECTION-NAME" in upper case, which makes gaps
            // visible in the UI.
            string translation = section.ToUpper() + "-" + name.ToUpper();
            if (_langData[section] != null && _langData[section][name] != null)
                translation = _langData[section][name];
            else if (_defaultData[section] != null && _defaultData[section][name] != null)
                translation = _defaultData[section][name];

            // Placeholders allow leading or trailing spaces and line breaks that the INI format
            // would otherwise lose.
            return translation.Replace("%SPACE%", " ").Replace("%NEWLINE%", "\r\n");
        }

        /// <summary> Returns its display name. </summary>
        override public string ToString() {
            return this.Name;
        }

        /// <summary> Compares this language with the one specified by display name.</summary>
        public int CompareTo(object obj) {
            // Only Lang values can be compared; anything else, including null, throws.
            if (!(obj is Lang))
                throw new ArgumentException();

            return this.Name.CompareTo(((Lang)obj).Name);
        }

    }

}
