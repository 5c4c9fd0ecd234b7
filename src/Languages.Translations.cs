/*
 * Builds the text table of one language from the parsed translation file. Each section other than
 * LanguageInfo is matched by the culture that its LanguageInfo LCID names, and the keys of every
 * matching section are copied into one table keyed by text id.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CryptUtil;
using ServiceClient;

namespace OutlookAddIn
{
    public partial class Languages
    {
        /// <summary>
        /// The id -> text table of the translation file's section whose LanguageInfo LCID gives
        /// these two letters, cut from the culture name as LoadTranslations cuts them ("en", "de",
        /// "DE" for de-DE); empty when no section does.
        /// </summary>
        private Hashtable GetTranslationsForLanguage(string language)
        {
            Hashtable translations = new Hashtable();
            try
            {
                foreach (IniParser.SectionPair item in uniqSections)
                {
                    if (item.Section == "LanguageInfo")
                        continue;
                    string name = new CultureInfo(Convert.ToInt32(parser.GetSetting("LanguageInfo", item.Section + "LanguageId"))).Name;
                    // The comparison uses the name's last two letters and is case-sensitive: LCID
                    // 1033 gives "en-US" and so "US", which does not match a caller passing "en".
                    if (name.Substring(name.Length - 2, 2) != language)
                        continue;
                    // keyPairs holds the keys of all sections, so the whole table is scanned once
                    // per matching section; when two sections match, the later one overwrites
                    // shared ids.
                    foreach (DictionaryEntry entry in parser.keyPairs)
                        if (((IniParser.SectionPair)entry.Key).Section == item.Section)
                            translations[((IniParser.SectionPair)entry.Key).Key] = entry.Value;
                }
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetTranslationsForLanguage: " + translations.Count + " texts for " + language);
            }
            catch (Exception ex)
            {
                // A failure, such as an LCID that CultureInfo rejects, ends the scan, and the
                // texts gathered so far are still returned.
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetTranslationsForLanguage: error - " + ex.Message);
            }
            return translations;
        }
    }
}
