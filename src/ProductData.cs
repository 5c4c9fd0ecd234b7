/*
 * Holds one product's conversion settings and moves them between memory and a per-user registry
 * tree whose path is built from ThisAddIn.MajorVersion and ProductName. GetProductData and
 * GetProductStyles read that tree, and SaveProductData writes it back in the same string formats:
 * "1"/"0" flags, "selected|type|level" for styles and "visible;name" for printers. Most setters
 * raise Refresh with the property's name, and CopyFrom clones another instance through those
 * setters. Each public method catches and logs its own exceptions, so a failure part-way leaves
 * earlier assignments in place.
 */
using Microsoft.Win32;
using ServiceClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace OutlookAddIn
{


    /// <summary>
    /// Call order matters. GetProductData expects Printers to already list the printers to work
    /// with. GetProductStyles loads from the registry only while Styles is null, so a CopyFrom
    /// beforehand, which always sets Styles to a list, makes it skip the stored choices.
    /// </summary>
    public class ProductData
    {
        /// <summary>
        /// Listeners receive the sender and the changed property's name as a plain string such as
        /// "ConvertLinks"; handlers run synchronously inside the setter that changed the value.
        /// </summary>
        public delegate void RefreshHandler(object sender, String info);
        public event RefreshHandler Refresh;

        /// <summary>
        /// Public field that no method in this class reads or writes; CopyFrom leaves it as it was.
        /// </summary>
        public Languages Languages;

        /// <summary>
        /// Backing fields. The setters for ChangeFileExt, OpenInNewTab and ShowPrintersButtons
        /// store the value silently. Every other property backed here raises Refresh on each
        /// assignment, even when the value is unchanged.
        /// </summary>
        private string _selectedPrinter;
        private bool _convertLinks;
        private bool _webLinks;
        private bool _crossRefLinks;
        private bool _crossDocLinks;
        private bool _changeFileExt;
        private bool _openInNewTab;
        private bool _convertBookmarks;
        private bool _convertStyles;
        private bool _addDocInfo;
        private bool _addEmailHeader;
        private bool _showPrintersButtons;
        private bool _embedAttachments;

        public string ProductName
        { get; set; }
        /// <summary>
        /// Before GetProductData runs, this list must hold the printers to work with, because that
        /// method takes their names and then rebuilds the list from them. Afterwards Index runs
        /// 1..n, with visible printers first.
        /// </summary>
        public List<PrinterData> Printers
        { get; set; }
        public string SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                _selectedPrinter = value;
                OnRefresh("SelectedPrinter");
            }
        }
        public bool ConvertLinks
        {
            get { return _convertLinks; }
            set { _convertLinks = value; OnRefresh("ConvertLinks"); }
        }
        public bool WebLinks
        {
            get { return _webLinks; }
            set { _webLinks = value; OnRefresh("WebLinks"); }
        }
        public bool CrossRefLinks
        {
            get { return _crossRefLinks; }
            set { _crossRefLinks = value; OnRefresh("CrossRefLinks"); }
        }
        public bool CrossDocLinks
        {
            get { return _crossDocLinks; }
            set { _crossDocLinks = value; OnRefresh("CrossDocLinks"); }
        }
        public bool ChangeFileExt
        {
            get { return _changeFileExt; }
            set { _changeFileExt = value; }
        }
        public bool OpenInNewTab
        {
            get { return _openInNewTab; }
            set { _openInNewTab = value; }
        }
        public bool ConvertBookmarks
        {
            get { return _convertBookmarks; }
            set { _convertBookmarks = value; OnRefresh("ConvertBookmarks"); }
        }
        public bool ConvertStyles
        {
            get { return _convertStyles; }
            set { _convertStyles = value; OnRefresh("ConvertStyles"); }
        }
        /// <summary>
        /// Stays null until GetProductStyles or CopyFrom fills it; a null value is what makes
        /// GetProductStyles import stored choices from the registry.
        /// </summary>
        public List<StyleData> Styles
        { get; set; }
        public bool AddDocInfo
        {
            get { return _addDocInfo; }
            set { _addDocInfo = value; OnRefresh("AddDocInfo"); }
        }
        public bool AddEmailHeader
        {
            get { return _addEmailHeader; }
            set { _addEmailHeader = value; OnRefresh("AddEmailHeader"); }
        }
        public bool ShowPrintersButtons
        {
            get { return _showPrintersButtons; }
            set { _showPrintersButtons = value; }
        }
        public bool EmbedAttachments
        {
            get { return _embedAttachments; }
            set { _embedAttachments = value; OnRefresh("EmbedAttachments"); }
        }
        public System.Drawing.Bitmap Icon
        { get; set; }
        public System.Windows.Media.Imaging.BitmapFrame HeaderImage 
        { get; set; }
        /// <summary>
        /// Neither read from nor written to the registry by this class; only CopyFrom carries it
        /// over.
        /// </summary>
        public int ProductIndex
        { get; set; }

        /// <summary>
        /// Captured once when the object is built, so log lines using this field report the file
        /// and line of the construction site rather than of the failing call. The two lookup
        /// helpers below create a fresh frame inside their catch blocks instead.
        /// </summary>
        StackFrame StackFrame = new StackFrame(true);

        /// <summary>
        /// Raises Refresh only when at least one handler is attached.
        /// </summary>
        protected void OnRefresh(String info)
        {
            if (Refresh != null)
                Refresh(this, info);
        }

        /// <summary>
        /// Flags and SelectedPrinter go through the setters, so Refresh fires once for each
        /// notifying property. Styles and Printers get new lists of new element objects, so later
        /// edits do not touch copyFrom. ProductName, Languages, Icon and HeaderImage are not
        /// copied.
        /// </summary>
        public void CopyFrom(ProductData copyFrom)
        {
            try
            {
                ConvertLinks = copyFrom.ConvertLinks;
                ChangeFileExt = copyFrom.ChangeFileExt;
                CrossDocLinks = copyFrom.CrossDocLinks;
                CrossRefLinks = copyFrom.CrossRefLinks;
                WebLinks = copyFrom.WebLinks;
                OpenInNewTab = copyFrom.OpenInNewTab;
                ConvertBookmarks = copyFrom.ConvertBookmarks;
                ConvertStyles = copyFrom.ConvertStyles;
                AddDocInfo = copyFrom.AddDocInfo;
                AddEmailHeader = copyFrom.AddEmailHeader;
                SelectedPrinter = copyFrom.SelectedPrinter;
                ProductIndex = copyFrom.ProductIndex;
                EmbedAttachments = copyFrom.EmbedAttachments;
                ShowPrintersButtons = copyFrom.ShowPrintersButtons;

                //Styles
                Styles = new List<StyleData>();
                // A null source yields an empty list, never null, so a later GetProductStyles call
                // will not import from the registry.
                if (copyFrom.Styles != null)
                {
                    foreach (StyleData style in copyFrom.Styles)
                    {
                        Styles.Add(new StyleData { Name = style.Name, Type = style.Type, HeadingLevel = style.HeadingLevel, IsSelected = style.IsSelected });
                    }
                }
                //Printers
                Printers = new List<PrinterData>();
                // If copyFrom.Printers is null this loop throws, the catch logs it, and Printers
                // stays the empty list just created.
                foreach (PrinterData printer in copyFrom.Printers)
                {
                    Printers.Add(new PrinterData { Name = printer.Name, Index = printer.Index, IsVisible = printer.IsVisible });
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and only when logging is on for this module; the caller
                // is not told the copy is incomplete.
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                    "", StackFrame.GetFileLineNumber(), "ERROR", "CopyFrom: error - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Nothing is read unless the Outlook key exists, and each section whose subkey is missing
        /// keeps its current values. A missing value makes GetValue return null, the ToString call
        /// then throws, and the catch logs it and skips every later section.
        /// </summary>
        public void GetProductData()
        {
            try
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                    Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetProductData: reading settings from registry for " + ProductName);
                }

                // Example: with MajorVersion 10 and ProductName "P", the prefix ends in
                // "\OfficeAddIns\P\". GetProductStyles and SaveProductData build the same prefix,
                // so all three must change together.
                String settingsKeyPrefix = "SOFTWARE\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion + "\\OfficeAddIns\\" + ProductName + "\\";
                RegistryKey convertSettingsKey = Registry.CurrentUser.OpenSubKey(settingsKeyPrefix + "Outlook");
                if (convertSettingsKey != null)
                {
                    //links
                    convertSettingsKey = Registry.CurrentUser.OpenSubKey(settingsKeyPrefix + "Outlook\\Links");
                    if (convertSettingsKey != null)
                    {
                        // Flags are stored as strings, and only "1" means true, so "0", "true" or
                        // any other text reads as false.
                        ConvertLinks = (convertSettingsKey.GetValue("Generate PDF Links").ToString() == "1");
                        ChangeFileExt = (convertSettingsKey.GetValue("Change file extension to PDF").ToString() == "1");
                        CrossDocLinks = (convertSettingsKey.GetValue("Convert cross-document links").ToString() == "1");
                        CrossRefLinks = (convertSettingsKey.GetValue("Convert cross-reference links").ToString() == "1");
                        WebLinks = (convertSettingsKey.GetValue("Convert Internet links").ToString() == "1");
                        OpenInNewTab = (convertSettingsKey.GetValue("Open file in new tab").ToString() == "1");
                    }

                    // bookmarks
                    convertSettingsKey = Registry.CurrentUser.OpenSubKey(settingsKeyPrefix + "Outlook\\Bookmarks");
                    if (convertSettingsKey != null)
                    {
                        ConvertBookmarks = (convertSettingsKey.GetValue("Convert bookmarks").ToString() == "1");
                        ConvertStyles = (convertSettingsKey.GetValue("Convert styles").ToString() == "1");
                    }

                    // advanced
                    convertSettingsKey = Registry.CurrentUser.OpenSubKey(settingsKeyPrefix + "Outlook\\Advanced");
                    if (convertSettingsKey != null)
                    {
                        AddDocInfo = (convertSettingsKey.GetValue("Add document information").ToString() == "1");
                        AddEmailHeader = (convertSettingsKey.GetValue("Add email header").ToString() == "1");
                        EmbedAttachments = (convertSettingsKey.GetValue("Embed attachments").ToString() == "1");
                        ShowPrintersButtons = (convertSettingsKey.GetValue("Show Printer Buttons").ToString() == "1");
                        // Read as raw text. SaveProductData stores an empty string here whenever
                        // ShowPrintersButtons is true, so a save and reload then leaves
                        // SelectedPrinter empty.
                        SelectedPrinter = convertSettingsKey.GetValue("Use novaPDF printer").ToString();
                    }

                    // printers
                    convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Buttons");
                    // Treats the names now in Printers as the printers that exist. If Printers is
                    // null, this loop throws and the catch ends the method.
                    List<String> actPrinters = new List<String>();
                    foreach (PrinterData pd in Printers)
                    {
                        actPrinters.Add(pd.Name);
                    }

                    // Cleared before the stored entries are read, so only printers in actPrinters
                    // come back, with their stored visibility and position.
                    Printers.Clear();
                    if (convertSettingsKey != null)
                    {
                        foreach (String index in convertSettingsKey.GetValueNames())
                        {
                            // Each value is named by its index and holds "visible;name"; for
                            // example, "0;Printer A" gives IsVisible false. A value without ';'
                            // makes values[1] throw, and a non-numeric value name makes
                            // Convert.ToInt32 throw; both end the method in the catch.
                            String[] values = convertSettingsKey.GetValue(index).ToString().Split(new char[] { ';' });
                            if (GetPrinterByName(actPrinters, values[1]))
                            {
                                Printers.Add(new PrinterData
                                {
                                    Name = values[1],
                                    IsVisible = (values[0] == "1"),
                                    Index = Convert.ToInt32(index)
                                });
                            }
                        }
                        //verificam daca mai sunt printere? care nu au fost adaugate pana acuma
                        foreach (String printer in actPrinters)
                        {
                            // Printers that exist but are not stored yet are appended as visible,
                            // with Index one past the current count.
                            if (!GetPrinterByName(Printers, printer))
                            {
                                Printers.Add(new PrinterData
                                {
                                    Name = printer,
                                    IsVisible = true,
                                    Index = Printers.Count + 1
                                });
                            }
                        }
                        // Worked example: existing printers A, B and C, with stored values
                        // "1"="1;B", "2"="0;A" and "3"="1;X". X is dropped, leaving B(visible, 1)
                        // and A(hidden, 2), and C is appended as visible with Index 3. Ordering
                        // visible first and then by Index gives B, C, A, which the loop below
                        // renumbers 1, 2, 3.
                        Printers = Printers.OrderByDescending(p => p.IsVisible).ThenBy(p => p.Index).ToList();
                        // Renumbering keeps Index unique and 1-based. SaveProductData relies on
                        // this because it uses Index as the registry value name.
                        for (int i = 0; i < Printers.Count; i++)
                        {
                            Printers[i].Index = (i + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetProductData: error - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Fills Styles for the given version. When Styles is null, it is created and filled from
        /// the registry key for that version, keeping only stored styles whose names appear in
        /// availableStyles; if that key is absent, availableStyles is copied instead. In either
        /// case, any available style not yet in Styles is then appended with its own settings.
        /// </summary>
        public void GetProductStyles(List<StyleData> availableStyles, String version)
        {
            try
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                    Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetProductData: get styles for " + ProductName);
                }
                bool hasConfigurationStyles = false;

                if (Styles == null)
                {
                    Styles = new List<StyleData>();
                    // Set only when Styles was null, so stored choices are imported at most once
                    // per instance; a non-null Styles, even an empty one, is only topped up from
                    // availableStyles.
                    hasConfigurationStyles = true;
                }

                if (hasConfigurationStyles)
                {
                    String settingsKeyPrefix = "SOFTWARE\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion + "\\OfficeAddIns\\" + ProductName + "\\";
                    RegistryKey convertSettingsKey = Registry.CurrentUser.OpenSubKey(settingsKeyPrefix + "Outlook\\Bookmarks\\Styles\\" + version);
                    if (convertSettingsKey != null)
                    {
                        //pentru versiuni noi, import vechi configurari (adica actuale)                      
                        foreach (String styleName in convertSettingsKey.GetValueNames())
                        {
                            // Stored as "selected|type|headingLevel", the format SaveProductData
                            // writes; "1|2|3" gives IsSelected true, Type 2 and HeadingLevel 3.
                            // Fewer than three parts, a non-numeric type, or a negative or
                            // non-numeric level throws. That ends the method in the catch, keeping
                            // the styles read so far and skipping the merge below.
                            String[] existingStyleSettings = convertSettingsKey.GetValue(styleName).ToString().Split(new char[] { '|' });
                            // Stored styles no longer in availableStyles are dropped. If
                            // availableStyles is null, the lookup logs an error and returns null,
                            // so none are kept.
                            if (GetStyleBasedOnName(availableStyles, styleName) != null)
                            {
                                Styles.Add(new StyleData
                                {
                                    Name = styleName,
                                    IsSelected = (existingStyleSettings[0] == "1"),
                                    Type = Convert.ToInt32(existingStyleSettings[1]),
                                    HeadingLevel = Convert.ToUInt32(existingStyleSettings[2])
                                });
                            }
                        }
                    }
                    else
                    {
                        //primele import
                        foreach (StyleData styleData in availableStyles)
                        {
                            // Copies are new objects, so later edits to Styles leave
                            // availableStyles untouched. A null availableStyles throws here and
                            // the outer catch logs it.
                            Styles.Add(new StyleData { Name = styleData.Name, HeadingLevel = styleData.HeadingLevel, IsSelected = styleData.IsSelected, Type = styleData.Type });
                        }
                    }
                }

                // Example: with stored A and B and available B and C, A was dropped above, B keeps
                // its stored settings, and C is appended with its own settings, giving B, C.
                if (availableStyles != null)
                {
                    // pentru versiuni noi ^, completam cu cele noi(le luam din word)
                    foreach (StyleData styleData in availableStyles)
                    {
                        if (GetStyleBasedOnName(Styles, styleData.Name) == null)
                        {
                            Styles.Add(new StyleData { Name = styleData.Name, HeadingLevel = styleData.HeadingLevel, IsSelected = styleData.IsSelected, Type = styleData.Type });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetProductStyles: error - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name that returns the first match. It returns
        /// null when there is no match, when stylesList is null, or when an element's Name is null;
        /// the last two cases are logged.
        /// </summary>
        private StyleData GetStyleBasedOnName(List<StyleData> stylesList, String styleName)
        {
            try
            {
                foreach (StyleData foundStyle in stylesList)
                {
                    if (foundStyle.Name.Equals(styleName))
                    {
                        return foundStyle;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetStyleBasedOnName: error - " + ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes every setting for ProductName under the prefix GetProductData reads, creating
        /// keys as needed. The Styles subkey for this version and the Buttons key are deleted and
        /// rewritten in full, so entries removed from Styles or Printers are not kept. An exception
        /// in any step is logged and ends the method, leaving earlier sections written.
        /// </summary>
        public void SaveProductData(String version)
        {
            try
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                    Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "SaveProductData: saving settings to registry for " + ProductName);
                }

                String settingsKeyPrefix = "SOFTWARE\\Prilaria\\novaPDF " + ThisAddIn.MajorVersion + "\\OfficeAddIns\\" + ProductName + "\\";
                RegistryKey convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook");
                if (convertSettingsKey != null)
                {
                    //links
                    convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Links");
                    if (convertSettingsKey != null)
                    {
                        // Booleans are written as the strings "1" and "0", the only form
                        // GetProductData reads back as a flag.
                        convertSettingsKey.SetValue("Generate PDF Links", ConvertLinks ? "1" : "0");
                        convertSettingsKey.SetValue("Change file extension to PDF", ChangeFileExt ? "1" : "0");
                        convertSettingsKey.SetValue("Convert cross-document links", CrossDocLinks ? "1" : "0");
                        convertSettingsKey.SetValue("Convert cross-reference links", CrossRefLinks ? "1" : "0");
                        convertSettingsKey.SetValue("Convert Internet links", WebLinks ? "1" : "0");
                        convertSettingsKey.SetValue("Open file in new tab", OpenInNewTab ? "1" : "0");
                    }
                    // bookmarks
                    convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Bookmarks");
                    if (convertSettingsKey != null)
                    {
                        convertSettingsKey.SetValue("Convert bookmarks", ConvertBookmarks ? "1" : "0");
                        convertSettingsKey.SetValue("Convert styles", ConvertStyles ? "1" : "0");

                        try
                        {
                            // DeleteSubKey throws when the key is absent or still has subkeys;
                            // either exception is ignored and the write below proceeds.
                            Registry.CurrentUser.DeleteSubKey(settingsKeyPrefix + "Outlook\\Bookmarks\\Styles\\" + version);
                        }
                        catch
                        {
                        }

                        convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Bookmarks\\Styles\\" + version);
                        if (Styles != null)
                        {
                            foreach (StyleData style in Styles)
                            {
                                // The value name is the style name and the data is
                                // "selected|type|headingLevel", so a selected style of Type 2 at
                                // level 3 becomes "1|2|3". When two styles share a Name, only the
                                // last one written remains.
                                convertSettingsKey.SetValue(style.Name, (style.IsSelected ? "1|" : "0|") + style.Type.ToString() + "|" + style.HeadingLevel.ToString());
                            }
                        }
                    }
                    // advanced
                    convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Advanced");
                    if (convertSettingsKey != null)
                    {
                        convertSettingsKey.SetValue("Add document information", AddDocInfo ? "1" : "0");
                        convertSettingsKey.SetValue("Add email header", AddEmailHeader ? "1" : "0");
                        convertSettingsKey.SetValue("Embed attachments", EmbedAttachments ? "1" : "0");

                        convertSettingsKey.SetValue("Show Printer Buttons", ShowPrintersButtons ? "1" : "0");
                        // When printer buttons are shown, an empty string is stored instead of
                        // SelectedPrinter. If SelectedPrinter is null while buttons are hidden,
                        // SetValue throws and the Buttons section is not written.
                        convertSettingsKey.SetValue("Use novaPDF printer", (ShowPrintersButtons ? "" : SelectedPrinter));
                    }
                    // printers
                    try
                    {
                        // Same delete-then-recreate step as for styles; an exception from a
                        // missing key is ignored.
                        Registry.CurrentUser.DeleteSubKey(settingsKeyPrefix + "Outlook\\Buttons");
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                    convertSettingsKey = Registry.CurrentUser.CreateSubKey(settingsKeyPrefix + "Outlook\\Buttons");
                    foreach (PrinterData pd in Printers)
                    {
                        // The value name is Index and the data is "visible;name", so a hidden
                        // printer A at Index 3 gives "3" = "0;A". Printers sharing an Index
                        // overwrite each other; the renumbering in GetProductData prevents this
                        // for a loaded list.
                        convertSettingsKey.SetValue(pd.Index.ToString(), (pd.IsVisible ? "1;" : "0;") + pd.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "SaveProductData: error - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of printerName against a list of names. Unlike the overload
        /// below, it has no catch, so a null list throws to the caller's handler.
        /// </summary>
        private bool GetPrinterByName(List<String> printers, String printerName)
        {
            foreach (String printer in printers)
            {
                if (printer.Equals(printerName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same test against PrinterData names; a null list or a null Name is logged and reported
        /// as false.
        /// </summary>
        private bool GetPrinterByName(List<PrinterData> printers, String printerName)
        {
            try
            {
                foreach (PrinterData printer in printers)
                {
                    if (printer.Name.Equals(printerName))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ThisAddIn.LogMonitor.LogModules[ThisAddIn.LogMonitor.ModuleID] && ThisAddIn.LogMonitor.IsEnabled)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPrinterByName: error - " + ex.Message);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Plain holder for a product name, two images and IconString, with no logic of its own.
    /// </summary>
    public class CTMData
    {
        public string ProductName
        { get; set; }
        public System.Drawing.Bitmap Icon
        { get; set; }
        public System.Windows.Media.Imaging.BitmapFrame HeaderImage
        { get; set; }
        public String IconString
        { get; set; }
    }

    /// <summary>
    /// One printer entry. GetProductData and SaveProductData store IsVisible and Index for each
    /// printer, and Index doubles as the registry value name.
    /// </summary>
    public class PrinterData
    {
        public string Name
        { get; set; }
        public bool IsVisible
        { get; set; }
        public int Index
        { get; set; }
    }

    /// <summary>
    /// Adds PrinterName and OemID to the CTMData fields; nothing in this file reads them.
    /// </summary>
    public class CachePrinterData : CTMData
    {
        public String PrinterName
        { get; set; }
        public String OemID
        { get; set; }
    }


}
