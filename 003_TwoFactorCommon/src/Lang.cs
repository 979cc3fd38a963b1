/*
 * Finds the language files in the user desktop files folder and translates UI strings from them.
 * File names use their own short codes (lang<code>.ini), and GetIsoCodeFor and GetMelvoVoCodeFor
 * convert between those codes and IETF tags. Translate chooses the language from AppControl.ini,
 * then from the thread culture or its parent, then "en". It loads that file and the default file
 * once, then looks a key up in the current file, then the default file, then falls back to the
 * upper-cased key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using IniParser.Model;
using IniParser;

namespace TwoFactor.Common
{
    class Lang : IComparable
    {
        /// <summary>
        /// Built on the first read of AvailableLangs and kept afterwards, so language files added
        /// later are not listed.
        /// </summary>
        private static Dictionary<string, Lang> _langs;
        /// <summary>
        /// Both tables are loaded on the first Translate call and kept for the process, so a later
        /// change of language does not reload them.
        /// </summary>
        private static IniData _defaultData;
        private static IniData _langData;
        internal string Name;
        internal string Code;

        internal Lang(string name, string code)
        {
            Name = name;
            Code = code;
        }

        internal static Dictionary<string, Lang> AvailableLangs
        {
            get
            {
                if (_langs == null)
                {
                    _langs = new Dictionary<string, Lang>();
                    foreach (string file in Directory.GetFiles(Product.UserDesktopFilesPath, "lang*.ini", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            // Group 1 takes the letters and hyphens between "lang" and ".ini", so
                            // a file named langgr.ini gives "gr", which is then mapped to "de".
                            Regex getLanguageCode = new Regex(@"lang([a-zA-Z\-]+)\.ini");
                            string code = getLanguageCode.Match(file).Groups[1].Value;
                            code = Lang.GetIsoCodeFor(code);

                            string name = "";
                            if ("zh-tw".Equals(code, StringComparison.CurrentCultureIgnoreCase))
                            {
                                name = "繁体中文";
                            }
                            else if ("zh-cn".Equals(code, StringComparison.CurrentCultureIgnoreCase))
                            {
                                name = "简体中文";
                            }
                            else
                            {
                                // Other display names come from the culture's native name with the
                                // first letter upper-cased; for example, "français" becomes
                                // "Français".
                                name = CultureInfo.GetCultureInfoByIetfLanguageTag(code).NativeName;
                                name = char.ToUpper(name[0]) + name.Substring(1);
                            }

                            // Dictionary.Add throws on a repeated code, so the catch keeps the
                            // first file found for that code. It also drops files whose code is
                            // not a known culture.
                            _langs.Add(code, new Lang(name, code));
                        }
                        catch
                        {
                            //Nothing to do
                        }
                    }
                }

                return _langs;
            }
        }

        internal static string Current
        {
            get
            {
                return _getCurrentLang();
            }
        }

        internal static string Translate(string section, string name)
        {
            if (_defaultData == null) _defaultData = _getData(_getDefaultLang());
            if (_langData == null) _langData = _getData(_getCurrentLang());

            // The default when no table has the key is the key upper-cased; for example, a missing
            // "ok" returns "OK".
            string value = name.ToUpper();

            if (_langData[section] != null && _langData[section][name] != null)
            {
                value = _langData[section][name];
            }
            else if (_defaultData[section] != null && _defaultData[section][name] != null)
            {
                value = _defaultData[section][name];
            }

            // Placeholders are expanded after the lookup: "Hello%SPACE%World" gives "Hello World",
            // and %NEWLINE% becomes CRLF.
            return value.Replace("%SPACE%", " ").Replace("%NEWLINE%", "\r\n");
        }

        private static string _getCurrentLang()
        {
            string lang = null;
            try
            {
                // Each call builds a new AppControlIni and so reads the file again. A missing
                // file, section or key makes this line or the next one throw, which leaves lang
                // null so the culture fallback runs.
                lang = new AppControlIni().Data["localisation"]["lang"];
                // Every "lang" and ".ini" is removed; for example, "langgr.ini" gives "gr", which
                // becomes "de".
                lang = lang.Replace("lang", "").Replace(".ini", "");
                lang = GetIsoCodeFor(lang);
            }
            catch
            {
                //Nothing to do
            }

            if (string.IsNullOrEmpty(lang) || !AvailableLangs.ContainsKey(lang))
            {
                lang = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                // For example, when the thread culture "de-AT" has no file, its parent "de" is
                // tried.
                if (!AvailableLangs.ContainsKey(lang) && Thread.CurrentThread.CurrentCulture.Parent != null)
                {
                    lang = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
                }
            }

            // "en" is returned even when no English file is listed; _getData then deals with a
            // missing file.
            if (!AvailableLangs.ContainsKey(lang))
            {
                lang = _getDefaultLang();
            }

            return lang;
        }

        private static string _getDefaultLang()
        {
            return "en";
        }
        
        /// <summary>
        /// Converts a file-name code to an IETF tag. Unknown codes pass through unchanged, so "fr"
        /// stays "fr", while "uk" becomes "en" and "pt" becomes "pt-br".
        /// </summary>
        private static string GetIsoCodeFor(string melvovoCode)
        {
            string isoCode;
            switch (melvovoCode)
            {
                case "am":
                    isoCode = "hy";
                    break;
                case "ch":
                    isoCode = "zh-cn";
                    break;
                case "cz":
                    isoCode = "cs";
                    break;
                case "du":
                    isoCode = "nl";
                    break;
                case "gr":
                    isoCode = "de";
                    break;
                case "jp":
                    isoCode = "ja";
                    break;
                case "kr":
                    isoCode = "uk";
                    break;
                case "po":
                    isoCode = "pt";
                    break;
                case "pt":
                    isoCode = "pt-br";
                    break;
                case "tw":
                    isoCode = "zh-tw";
                    break;
                case "uk":
                    isoCode = "en";
                    break;
                default:
                    isoCode = melvovoCode;
                    break;
            }

            return isoCode;
        }

        /// <summary>
        /// Reverses GetIsoCodeFor for the listed codes to build file names; for example, "en" gives
        /// "uk", so English is read from languk.ini.
        /// </summary>
        private static string GetMelvoVoCodeFor(string isoCode)
        {
            string melvovoCode;
            switch (isoCode)
            {
                case "hy":
                    melvovoCode = "am";
                    break;
                case "zh-cn":
                    melvovoCode = "ch";
                    break;
                case "cs":
                    melvovoCode = "cz";
                    break;
                case "nl":
                    melvovoCode = "du";
                    break;
                case "de":
                    melvovoCode = "gr";
                    break;
                case "ja":
                    melvovoCode = "jp";
                    break;
                case "uk":
                    melvovoCode = "kr";
                    break;
                case "pt":
                    melvovoCode = "po";
                    break;
                case "pt-br":
                    melvovoCode = "pt";
                    break;
                case "zh-tw":
                    melvovoCode = "tw";
                    break;
                case "en":
                    melvovoCode = "uk";
                    break;
                default:
                    melvovoCode = isoCode;
                    break;
            }

            return melvovoCode;
        }

        private static IniData _getData(string isoLanguageName)
        {
            // For example, "de" is read from langgr.ini in the user desktop files folder.
            string langFileName = Path.Combine(Product.UserDesktopFilesPath, "lang" +  GetMelvoVoCodeFor(isoLanguageName) + ".ini");
            if (!File.Exists(langFileName))
            {
                // When the chosen file is missing, languk.ini is used; when that is missing too,
                // an empty table is returned, and Translate falls back to the upper-cased key.
                langFileName = Path.Combine(Product.UserDesktopFilesPath, "languk" + ".ini");
                if (!File.Exists(langFileName))
                {
                    return new IniData();
                }
            }

            var parser = new FileIniDataParser();
            return parser.ReadFile(langFileName);
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            // Orders by display Name; comparing with anything that is not a Lang throws
            // ArgumentException.
            if (!(obj is Lang))
                throw new ArgumentException();
            else
                return this.Name.CompareTo(((Lang)obj).Name);
        }
    }
}
