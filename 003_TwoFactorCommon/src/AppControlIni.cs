/*
 * Loads the AppControl.ini settings into Data as soon as an instance is built. It reads the file
 * as UTF-16 first and, if that gives no sections, reads it again as UTF-8; when both reads give
 * zero sections the constructor throws.
 */
using System;
using System.Text;
using Config = IniParser;
using Model = IniParser.Model;

namespace TwoFactor.Common
{
    class AppControlIni
    {
        private Config.FileIniDataParser parser;
        internal Model.IniData Data;
        internal AppControlIni()
        {
            IniParser.Parser.IniDataParser iniParser = new IniParser.Parser.IniDataParser();
            iniParser.Configuration.SkipInvalidLines = true;
            iniParser.Configuration.AssigmentSpacer = "";
            parser = new Config.FileIniDataParser(iniParser);
            Encoding encoding = Encoding.Unicode;
            Data = parser.ReadFile(Product.AppControlIniFilePath, encoding);
            // A section count of zero is the only test for a wrong encoding here; errors thrown by
            // the parser itself are not caught and reach the caller.
            if (Data.Sections.Count <= 0)
            {
                encoding = Encoding.UTF8;
                Data = parser.ReadFile(Product.AppControlIniFilePath, encoding);
                if (Data.Sections.Count <= 0)
                {
                    throw new Exception("Failed to parse 'AppControl.ini' file");
                }
            }
        }
    }
}
