// Stand-in for the maker's CryptUtil library (its reader of the INI translation file): a small
// working replacement. The ini-parser package parses [section] and key=value lines; this keeps
// the LanguageInfo section and each section whose LCID there (<section>LanguageId) gives English
// or the language asked for.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using IniFile = IniParser.FileIniDataParser;
using IniData = IniParser.Model.IniData;

namespace CryptUtil
{
    public class IniParser
    {
        public struct SectionPair
        {
            public string Section;
            public string Key;
        }

        public Hashtable keyPairs { get; } = new Hashtable();

        /// <summary>
        /// Reads the file (UTF-8 or a byte-order-marked encoding). languageCode is the last two
        /// letters of a culture name ("en", "de", "DE" for de-DE), as Languages cuts them.
        /// </summary>
        public IniParser(string iniPath, string languageCode)
        {
            IniData data = new IniFile().ReadFile(iniPath, Encoding.UTF8);
            foreach (var section in data.Sections)
            {
                string code = Code(data["LanguageInfo"][section.SectionName + "LanguageId"]);
                if (section.SectionName == "LanguageInfo" || code == "en" || code == languageCode)
                    foreach (var key in section.Keys)
                        keyPairs[new SectionPair { Section = section.SectionName, Key = key.KeyName }] = key.Value;
            }
        }

        /// <summary>
        /// The value of key in section, or null.
        /// </summary>
        public string GetSetting(string section, string key)
        {
            return (string)keyPairs[new SectionPair { Section = section, Key = key }];
        }

        /// <summary>
        /// The last two letters of the name of the culture with this LCID, or null.
        /// </summary>
        private static string Code(string lcid)
        {
            try
            {
                string name = new CultureInfo(int.Parse(lcid)).Name;
                return name.Substring(name.Length - 2, 2);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
