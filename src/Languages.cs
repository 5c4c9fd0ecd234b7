/*
 * Chooses the add-in's interface language and looks up translated strings, falling back to
 * English. The constructor runs three steps in a fixed order. GetRegistryLanguage picks languageID
 * from per-user registry values or the Windows UI language. ReadLanguages parses the allowed codes
 * and loads the translation file into LanguagesList, and LoadTranslations checks languageID
 * against that list, falling back to 9, before filling the English and current tables.
 * GetTranslation reads only those two tables, and since every step logs and swallows its errors, a
 * failed step leaves later state null or at its default.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CryptUtil;
using Microsoft.Win32;
namespace OutlookAddIn
{
    public partial class Languages
    {
        /// <summary>
        /// Captured once when the type initializes; every log call that passes it reports the file
        /// and line of this declaration.
        /// </summary>
        private static readonly StackFrame StackFrame = new StackFrame(true);
        private string oemID;
        /// <summary>
        /// Win32 call returning the LANGID of the current user's UI language; PrimaryLangID keeps
        /// only its primary-language bits.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetUserDefaultUILanguage();
        /// <summary>
        /// Starts at 9, the value LoadTranslations also reverts to and logs as English; it stays 9
        /// when the registry key or its values are missing.
        /// </summary>
        int languageID = 9;
        /// <summary>
        /// Created by ReadLanguageTranslations; ReadLanguages loads the file only while this is
        /// still null.
        /// </summary>
        private IniParser parser;
        /// <summary>
        /// Ids from the translation file that pass the allowed-code filter; null until
        /// ReadLanguageTranslations reaches its assignment.
        /// </summary>
        private List<int> LanguagesList;

        private string version;

        /// <summary>
        /// Two-letter code taken from the end of the chosen culture's name, such as "en" for id 9.
        /// </summary>
        private string language;
        /// <summary>
        /// Filled by LoadTranslations; for English the current table is the same object as the
        /// English one.
        /// </summary>
        private Hashtable currentLngTranslations;
        private Hashtable englishTranslations;
        /// <summary>
        /// Comma-separated numeric language codes; null, empty or "&lt;all&gt;" allows every
        /// language in the file.
        /// </summary>
        private string languageFeature;
        /// <summary>
        /// Set true by the constructor and cleared by ReadLanguages only when languageFeature lists
        /// specific codes.
        /// </summary>
        private bool allLng;
        /// <summary>
        /// One SectionPair per section of the translation file, the first pair seen for each.
        /// </summary>
        private List<IniParser.SectionPair> uniqSections;
        /// <summary>
        /// Set when the registry asks for regional settings or holds a Language value that does not
        /// parse; the Windows UI language then decides.
        /// </summary>
        private bool useRegionalSettings;

        /// <summary>
        /// The order matters: allLng must be true before ReadLanguages, ReadLanguageTranslations
        /// builds the parser's culture from languageID, and LoadTranslations needs LanguagesList.
        /// </summary>
        public Languages(string oemID, string version, string languageFeature)
        {
            this.oemID = oemID;
            this.version = version;
            this.languageFeature = languageFeature;
            allLng = true;
            GetRegistryLanguage();
            this.ReadLanguages();
            this.LoadTranslations();
        }

        /// <summary>
        /// Opens an HKCU key built from the product constant, version and oemID.
        /// RegionalSettingLanguage equal to 1 selects the UI language; otherwise a Language value
        /// is parsed into languageID. A missing key or missing values leave languageID at 9.
        /// </summary>
        void GetRegistryLanguage()
        {
            ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "GetRegistryLanguage: starting");
            try
            {
                string keyStr = "SOFTWARE\\Prilaria\\" + ProductsMngmt.NOVAPDF + " " + this.version + "\\" + this.oemID;

                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyStr);
                if (key != null)
                {
                    object val = key.GetValue("RegionalSettingLanguage");
                    // A non-numeric RegionalSettingLanguage makes Convert.ToInt32 throw into the
                    // catch below, leaving languageID unchanged.
                    if (val != null && Convert.ToInt32(val.ToString()) == 1)
                    {
                        useRegionalSettings = true;
                    }
                    if (!useRegionalSettings)
                    {
                        val = key.GetValue("Language");
                        // TryParse writes 0 into languageID on failure, but the regional branch
                        // below then overwrites it.
                        if (val != null && !Int32.TryParse(val.ToString(), out languageID))
                        {
                            useRegionalSettings = true;
                        }
                    }                    
                    key.Close();
                }
                if (useRegionalSettings)
                {
                    // Example: a UI language of 0x0407 gives primary id 7, and 0x0409 gives 9.
                    languageID = PrimaryLangID(GetUserDefaultUILanguage());
                        ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                   System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "GetRegistryLanguage: GetUserDefaultUILanguage : " + languageID.ToString());
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "ERROR",
                                                    "GetRegistryLanguage: error adding header: " + ex.Message);
            }
            
        }

        void LoadTranslations()
        {
            try
            {
                // An id that the file does not offer, or that the allowed codes filtered out,
                // drops back to 9. If LanguagesList is null this throws, the catch logs it, and
                // both tables stay null, so GetTranslation returns empty strings.
                if (!LanguagesList.Contains(languageID))
                {
                    ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "LoadTranslations: LanguagesList does not contain " + languageID.ToString());
                    languageID = 9;
                    ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "LoadTranslations: revert to english");
                }
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "LoadTranslations: found language id: " + languageID.ToString());
                // For id 7, CultureInfo gives the neutral name "de", whose last two characters
                // become language.
                CultureInfo ci = new CultureInfo(languageID);
                language = ci.Name.Substring(ci.Name.Length - 2, 2);
                englishTranslations = GetTranslationsForLanguage("en");
                // English is always loaded as GetTranslation's fallback; a second table is read
                // only for another language, compared case-insensitively.
                currentLngTranslations = language.ToLower() != "en" ? GetTranslationsForLanguage(language) : englishTranslations;
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "GetRegistryLanguage: found language name " + language);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "LoadTranslations: error - " + ex.Message);
            }
           
        }

        /// <summary>
        /// Keeps the low 10 bits of a LANGID, the primary-language part, and drops the sublanguage
        /// bits above them: 0x0809 &amp; 0x3ff = 0x009 = 9.
        /// </summary>
        private int PrimaryLangID(ushort lcid)
        {
            ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "PrimaryLangID: lcid" + lcid.ToString());
            return lcid & 0x3ff;
        }


        /// <summary>
        /// Builds the allowed-code list, then loads the translation file if no parser exists yet.
        /// With languageFeature "7, 12" the codes are [7, 12] and allLng becomes false; with null,
        /// empty or "&lt;all&gt;" the list stays empty and allLng stays true.
        /// </summary>
        void ReadLanguages()
        {
            try
            {
                List<int> allowedLangCodes = new List<int>();
                if (languageFeature != null && !languageFeature.Equals(string.Empty) && !languageFeature.Equals("<all>"))
                {
                    ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguages: in lic we have a list of allowed languages" );

                    allLng = false;
                    foreach (string l in languageFeature.Split(','))
                    {
                        // A non-numeric entry throws into the outer catch after allLng is already
                        // false, so ReadLanguageTranslations is skipped and LanguagesList stays
                        // null.
                        allowedLangCodes.Add(Convert.ToInt32(l.Trim()));
                        ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguages: allowed language : " + l);
                    }
                }
                if (parser == null)
                {
                    try
                    {
                        ReadLanguageTranslations(allLng, allowedLangCodes);
                    }
                    catch (Exception ex)
                    {
                        ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "ERROR",
                                                    "ReadLanguages: error: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadLanguages: error - " + ex.Message);
            }
           
        }

        /// <summary>
        /// Opens the .lng file under Program Files for this version and takes one entry per
        /// section. Each section other than LanguageInfo is turned into a language id listed under
        /// LanguageInfo, and ids that pass the filter go into LanguagesList in file order.
        /// </summary>
        void ReadLanguageTranslations(bool allLng, List<int> codes)
        {
            try
            {
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Prilaria\\Office Add-In "+version+"\\novaPDFOfficeAddinAll.lng";
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguageTranslations: translations file is : " + fileName);
                CultureInfo ci = new CultureInfo(languageID);
                parser = new IniParser(fileName,ci.Name.Substring(ci.Name.Length - 2, 2));
                LanguagesList = new List<int>();
                // keyPairs is keyed by SectionPair; grouping by Section and taking the first pair
                // reduces it to one entry per section name.
                var pairs = parser.keyPairs.Keys.Cast<IniParser.SectionPair>().ToList();
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguageTranslations: section pairs count : " + pairs.Count.ToString());
                this.uniqSections = pairs
                    .GroupBy(x => x.Section)
                    .Select(g => g.First())
                    .ToList();
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguageTranslations: unique sections : " + uniqSections.Count.ToString());
                foreach (var item in uniqSections)
                {
                    if (item.Section != "LanguageInfo")
                    {
                        // The id is read from LanguageInfo under the section name plus
                        // "LanguageId", so section X uses key "XLanguageId". This conversion sits
                        // outside the inner try, so a non-numeric value ends the whole loop
                        // through the outer catch, keeping the ids already added.
                        int langID = Convert.ToInt32(parser.GetSetting("LanguageInfo", item.Section + "LanguageId"));
                        try
                        {
                            // An id that is not a valid culture throws here, and only that section
                            // is skipped.
                            CultureInfo languageCulture = new CultureInfo(langID);
                            ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguageTranslations: search translations for language: " + langID.ToString());
                            // A section passes if all languages are allowed or if its culture or
                            // that culture's parent is listed: id 1031 (de-DE) passes for codes
                            // [7] because its parent is the neutral "de" with LCID 7.
                            if (allLng || codes.Contains(languageCulture.LCID) || codes.Contains(languageCulture.Parent.LCID))
                            {
                                LanguagesList.Add(langID);
                                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "TRACE",
                                                    "ReadLanguageTranslations: found translations for language: " + langID.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "ERROR",
                                                    "ReadLanguageTranslations: error 1: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules,
                                                    ThisAddIn.LogMonitor.ModuleID,
                                                    ThisAddIn.LogMonitor.IsEnabled,
                                                    ServiceClient.Utils.LogClient,
                                                    System.IO.Path.GetFileName((StackFrame).GetFileName()),
                                                    (StackFrame).GetFileLineNumber(),
                                                    "ERROR",
                                                    "ReadLanguageTranslations: error 2: " + ex.Message);
                
            }
        }

        /// <summary>
        /// Looks the id up in the current table, then in the English one if missing or empty. It
        /// then changes every '&amp;' to '_', fills placeholders and trims the result; an id found
        /// in neither table yields an empty string.
        /// </summary>
        public string GetTranslation(string stringID, List<string> parameters = null)
        {
            string translatedString = string.Empty;
            try
            {
                // A missing key gives null from the Hashtable, so ToString throws and the empty
                // catch leaves the string empty; a null table ends the same way.
                translatedString = currentLngTranslations[stringID].ToString();
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(translatedString))
            {
                try
                {
                    translatedString = englishTranslations[stringID].ToString();
                }
                catch (Exception)
                {
                }
            }
            if (!string.IsNullOrEmpty(translatedString))
            {
                if (translatedString.Contains('&'))
                {
                    translatedString = translatedString.Replace('&', '_');
                }
                try
                {
                    int first_s = -1;
                    int first_d = -1;
                    if (parameters !=null && parameters.Count > 0)
                    {
                        // Each parameter replaces the earliest remaining "%s" or "%d", in order:
                        // "Page %d of %s" with ["2", "5"] becomes "Page 2 of %s", then "Page 2 of
                        // 5". Parameters left over once no placeholder remains are ignored, and
                        // placeholders left over once the parameters run out stay as written.
                        for (int i = 0; i < parameters.Count; i++)
                        {
                            int pos;
                            // The search restarts at index 0 for every parameter, so a "%s" or
                            // "%d" inside an inserted value is itself replaced by the next
                            // parameter.
                            first_s = translatedString.IndexOf("%s");
                            first_d = translatedString.IndexOf("%d");
                            if (first_s > -1 && first_d > -1)
                            {
                                pos = Math.Min(first_s, first_d);
                            }
                            else if (first_s == -1 && first_d > -1)
                            {
                                pos = first_d;
                            }
                            else if (first_d == -1 && first_s >-1)
                            {
                                pos = first_s;
                            }
                            else
                            {
                                break;
                            }
                            // Keeps the text before the placeholder, inserts the parameter, and
                            // keeps everything after the two placeholder characters.
                            translatedString = translatedString.Substring(0, pos) + parameters[i] + translatedString.Substring(pos + 2, translatedString.Length - pos - 2);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Trim also removes whitespace that the translation or an inserted parameter left at
            // either end.
            return translatedString.Trim();
        }
    }
}
