/*
 * Builds one ribbon tab per product and turns button clicks into prints of the open or selected
 * e-mails. Each tab keeps its 1-based product number in OfficeId and in control names. Handlers
 * parse that number back to reach ThisAddIn.mngmt.Products and, through GetControlByName, the
 * matching control. Option handlers store a clicked state into the product; called with a null
 * sender, they copy the product value back into the control. Print clicks start one STA thread per
 * e-mail, and PrintEmail runs them one at a time under printLock while they share the content,
 * file and event fields.
 */
using OutlookAddIn.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using ServiceClient;
using Microsoft.Win32;
using System.Linq;
using System.Runtime.InteropServices;
using MessageBox = System.Windows.MessageBox;

namespace OutlookAddIn
{
    [ComVisible(true)]
    public partial class novaPDFRibbon : RibbonBase
    {
        #region Fields

        // The positions of the groups in a product's tab, in the order addTab adds them
        private const int PRINTERS_GROUP_INDEX = 0;
        private const int LINKS_GROUP_INDEX = 1;
        private const int STYLES_GROUP_INDEX = 2;
        /// <summary>
        /// The fifth group, for settings, sits at position 4 and has no constant.
        /// settingsButton_Click gets that position from Groups.IndexOf when the group's dialog
        /// launcher is clicked.
        /// </summary>
        private const int DOC_GROUP_INDEX = 3;

        /// <summary>
        /// Scratch references that addTab overwrites for each control it builds. After it returns
        /// they hold only the last tab's last controls, and no other method reads them.
        /// </summary>
        private RibbonTab ribbonTab;
        private RibbonGroup tabGroup;
        private RibbonButton tabButton;
        private RibbonToggleButton linksToggleButton;
        private RibbonCheckBox ribbonCheckBox;
        private RibbonDropDown dropDown;
        private RibbonDropDownItem item;
        private RibbonDialogLauncher dialogLauncher;
        /// <summary>
        /// The settings dialog opened by settingsButton_Click. A new instance is created for each
        /// opening and disposed after it closes.
        /// </summary>
        private SettingsWindow settings;

        /// <summary>
        /// Taken from the add-in in the ribbon Load handler. Its ActiveWindow tells the print and
        /// settings handlers whether an e-mail window or the main explorer is in front.
        /// </summary>
        private Outlook.Application application;
        /// <summary>
        /// Shared by GetOutlookStyles, which may set it from the active window, and by
        /// PrinterButton_Click, which sets it for each e-mail. LoadStyles(false) relies on the
        /// value left here by the caller.
        /// </summary>
        private Outlook.Inspector inspector;
        private Outlook.Explorer explorer;
        /// <summary>
        /// The mail item being queued. In the explorer branch PrinterButton_Click overwrites it for
        /// every selected e-mail, so each thread gets its mail through a per-iteration local
        /// instead of this field.
        /// </summary>
        private Outlook.MailItem currentItem;

        /// <summary>
        /// The 1-based product number shared by the handlers. Click paths set it from the tab's
        /// OfficeId. Null-sender paths read it to find the tab (productIndex - 1) and the product,
        /// so it must be set before they are called that way.
        /// </summary>
        private int productIndex;
        /// <summary>
        /// Which content to save, cast from a selected drop-down position. PrintEmail reads it when
        /// its thread runs and passes it to ContentManager.
        /// </summary>
        private SaveInput PDFInput;
        /// <summary>
        /// Styles of the current e-mail's Word editor. Each GetOutlookStyles call rebuilds the
        /// list, and LoadStyles hands it to every product.
        /// </summary>
        private List<StyleData> availableStyles;
        /// <summary>
        /// Word's version string from the last successful GetOutlookStyles call, null until one
        /// succeeds. It is passed to GetProductStyles and to SaveProductData.
        /// </summary>
        private string version;

        /// <summary>
        /// A single progress window shared by all threads of one print click; ShowProgressWindow
        /// reuses it while it is visible.
        /// </summary>
        private ProgressWindow progressWindow;
        /// <summary>
        /// Counts the e-mails PrintEmail has started in the current click. It is reset to 0 on each
        /// click and shown as the current document number.
        /// </summary>
        private int progressIndex;
        /// <summary>
        /// Threads started by the current click, in start order. Each click replaces the list, and
        /// ReleaseUsedObjects reads it to abort threads.
        /// </summary>
        private List<Thread> progressThreads;
        /// <summary>
        /// Serialises PrintEmail, so only one thread at a time uses contentManager, saveFile,
        /// progressIndex, the event handles and the shared Word instance.
        /// </summary>
        private readonly object printLock = new object();
        private ContentManager contentManager;
        /// <summary>
        /// The output path without extension for the e-mail being printed. The .nvi and .nva files
        /// are named from it, and ReleaseUsedObjects deletes the .nvi through it.
        /// </summary>
        private string saveFile;

        /// <summary>
        /// Handles of the three named events for the current print. CreatePrintEvent opens them,
        /// PrintEmail waits on them and then closes them.
        /// </summary>
        private IntPtr printEvent;
        private IntPtr filePrintCancelEvent;
        private IntPtr filePrintErrorEvent;

        /// <summary>
        /// Given a name, Win32 CreateEvent returns an existing event of that name if there is one,
        /// otherwise creates it. CreatePrintEvent relies on this to share events with whatever
        /// signals them.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool ResetEvent(IntPtr hEvent);
        /// <summary>
        /// With bWaitAll false, this returns as soon as one handle is signalled or when the timeout
        /// in milliseconds runs out.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// Gives the session of a process. CreatePrintEvent appends that id to the event names, so
        /// each user session gets its own events.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        #endregion Fields

        #region Methods

        /// <summary>
        /// Adds a ribbon tab for a certain product 
        /// </summary>
        /// <param name="tabIndex">the index number of the tab</param>
        /// <param name="productData">the product data of the product that has been loaded</param>
        public void addTab(string tabIndex, ProductData productData)
        {
            // Every step runs inside one try. If any call throws, the error is logged and the tab
            // is never added to Tabs, because that happens last.
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: start for product " + productData.ProductName + " and tabIndex " + tabIndex);

                #region printersTab

                // The first group created here becomes the printers group at PRINTERS_GROUP_INDEX;
                // tabGroup is reassigned for each later group.
                ribbonTab = Factory.CreateRibbonTab();
                tabGroup = Factory.CreateRibbonGroup();

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after creating ribbon tab and group tab");

                // OfficeId carries the 1-based tab number from LoadData, for example "2" for the
                // second product. Every handler parses it with Convert.ToInt32 and subtracts one
                // to index ThisAddIn.mngmt.Products.
                ribbonTab.ControlId.ControlIdType = RibbonControlIdType.Custom;
                ribbonTab.ControlId.OfficeId = tabIndex;
                ribbonTab.Groups.Add(tabGroup);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding group tab and ribbon tab");

                // The major version is appended only for the two products whose names equal the
                // ProductsMngmt constants compared here; other tabs show the bare name.
                ribbonTab.Label = productData.ProductName + ((productData.ProductName == ProductsMngmt.NOVAPDF || productData.ProductName == ProductsMngmt.DOPDF) ? " " + ThisAddIn.MajorVersion : string.Empty);
                // Control names end in tabIndex so they stay unique across tabs. GetControlByName
                // can then find, say, "webLinksCheck2" in the second tab.
                ribbonTab.Name = "tab" + tabIndex;

                // Labels and tips come from the product's language table by numeric key; the keys
                // are passed through as they stand.
                tabGroup.Label = productData.Languages.GetTranslation("555");
                tabGroup.Name = "printersGroup" + tabIndex;

                //show a single save as PDF button
                if (!productData.ShowPrintersButtons)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: not showing printers as buttons");

                    // This button carries no printer. PrinterButton_Click recognises it by the
                    // "SaveAsPDFButton" name and keeps the SelectedPrinter chosen in the
                    // drop-down.
                    tabButton = Factory.CreateRibbonButton();
                    tabButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeLarge;
                    tabButton.Image = Resources.saveas_pdf_32x32;
                    tabButton.Label = productData.Languages.GetTranslation("301");
                    tabButton.ScreenTip = productData.Languages.GetTranslation("301");
                    tabButton.SuperTip = productData.Languages.GetTranslation("556");
                    tabButton.Name = "SaveAsPDFButton" + tabIndex;
                    tabButton.ShowImage = true;
                    // Routed through saveAsPDFButton_click, which forwards the sender to
                    // PrinterButton_Click.
                    tabButton.Click += new RibbonControlEventHandler(saveAsPDFButton_click);

                    tabGroup.Items.Add(tabButton);

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding and setting Save As PDF button");
                }

                //show printers as individual buttons
                if (productData.ShowPrintersButtons)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: showing printers as buttons");

                    //add printers as buttons
                    foreach (PrinterData printer in productData.Printers)
                    {
                        // Hidden printers get no button. Each visible printer becomes a large
                        // button labelled with its name, and PrinterButton_Click copies that label
                        // into SelectedPrinter.
                        if (printer.IsVisible)
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: printer " + printer.Name + " is visible");

                            tabButton = Factory.CreateRibbonButton();
                            tabButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeLarge;
                            tabButton.Image = Resources.saveas_pdf_32x32;
                            tabButton.Label = printer.Name;
                            tabButton.ScreenTip = printer.Name;
                            tabButton.SuperTip = productData.Languages.GetTranslation("541", new List<string>() { printer.Name });
                            // Printer buttons are named from the product name and printer index
                            // rather than tabIndex. They never match "SaveAsPDFButton" + tab
                            // number, so a click always selects their own printer.
                            tabButton.Name = productData.ProductName + "Printer" + printer.Index.ToString();
                            tabButton.ShowImage = true;
                            tabButton.Click += new RibbonControlEventHandler(PrinterButton_Click);

                            tabGroup.Items.Add(tabButton);

                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding and setting button for printer " + printer.Name);
                        }
                    }
                }
                else
                {
                    //add the drop down for the printers list
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab:before creating drop down for all printers");

                    // Drop-down mode: one printer list plus a Preferences button replace the
                    // per-printer buttons.
                    dropDown = Factory.CreateRibbonDropDown();
                    dropDown.Name = "printersDropDown" + tabIndex;
                    dropDown.SuperTip = productData.Languages.GetTranslation("557");
                    // SizeString only sets the control's width to fit twenty characters; the text
                    // itself is never shown.
                    dropDown.SizeString = "xxxxxxxxxxxxxxxxxxxx";

                    // A null printer list skips filling and leaves the drop-down without items.
                    if (productData.Printers != null)
                    {
                        foreach (PrinterData printer in productData.Printers)
                        {
                            if (printer.IsVisible)
                            {
                                item = Factory.CreateRibbonDropDownItem();
                                item.OfficeImageId = "FilePrint";
                                item.Label = printer.Name;
                                dropDown.Items.Add(item);

                                // The item whose label equals the stored SelectedPrinter is
                                // preselected; Equals compares the names case-sensitively.
                                if (printer.Name.Equals(productData.SelectedPrinter))
                                    dropDown.SelectedItem = item;
                            }
                        }
                    }

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding all printers to drop down ");

                    // The shown selection is written back, so the product's SelectedPrinter names
                    // the entry the drop-down displays.
                    productData.SelectedPrinter = dropDown.SelectedItem.Label;
                    // Later user choices reach PrintersDropDown_SelectionChanged, which stores
                    // them into the product of this tab.
                    dropDown.SelectionChanged += new RibbonControlEventHandler(PrintersDropDown_SelectionChanged);
                    tabGroup.Items.Add(dropDown);

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding all printers drop down to ribbon");

                    //add the Preferences button
                    tabButton = Factory.CreateRibbonButton();
                    // Preferences opens the printer preferences of the product's SelectedPrinter
                    // through preferencesButton_Click.
                    tabButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeRegular;
                    tabButton.OfficeImageId = "PrintOptionsMenuWord";
                    tabButton.Label = productData.Languages.GetTranslation("558");
                    tabButton.SuperTip = productData.Languages.GetTranslation("559");
                    tabButton.ScreenTip = productData.Languages.GetTranslation("558");
                    tabButton.Name = "PreferencesButton" + tabIndex;
                    tabButton.ShowImage = true;
                    tabButton.Click += new RibbonControlEventHandler(preferencesButton_Click);
                    tabGroup.Items.Add(tabButton);

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding Preferences button to ribbon");
                }

                #endregion

                #region decide input tab

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: before adding selection drop down to ribbon");

                //add the drop down for the input selection
                dropDown = Factory.CreateRibbonDropDown();
                // The input drop-down is added to the printers group, which tabGroup still refers
                // to here. That is why PrinterButton_Click looks it up with PRINTERS_GROUP_INDEX.
                dropDown.Name = "emailDropDown" + tabIndex;
                dropDown.SizeString = "xxxxxxxxxxxxxxxxxxxx";
                dropDown.SuperTip = productData.Languages.GetTranslation("4107");

                //currently opened email
                item = Factory.CreateRibbonDropDownItem();
                // Item order matters: PrinterButton_Click and InputDropDown_SelectionChanged cast
                // the selected position straight to SaveInput, so these two items must follow the
                // enum's order.
                item.OfficeImageId = "FilePrint";
                item.Label = productData.Languages.GetTranslation("4103");
                dropDown.Items.Add(item);

                //selected emails
                item = Factory.CreateRibbonDropDownItem();
                item.OfficeImageId = "FilePrint";
                item.Label = productData.Languages.GetTranslation("4104");            
                dropDown.Items.Add(item);

                // A change here only updates the shared PDFInput field; a print click reads this
                // tab's drop-down again anyway.
                dropDown.SelectionChanged += new RibbonControlEventHandler(InputDropDown_SelectionChanged);
                tabGroup.Items.Add(dropDown);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding and setting selection drop down to ribbon");

                #endregion

                #region settings tab

                // Every group gets a dialog launcher wired to settingsButton_Click. That handler
                // treats any sender that is not a button as the group, and the group's position in
                // the tab selects the settings page.
                dialogLauncher = Factory.CreateRibbonDialogLauncher();
                dialogLauncher.SuperTip = productData.Languages.GetTranslation("560");

                tabGroup.DialogLauncher = dialogLauncher;
                tabGroup.DialogLauncherClick += new RibbonControlEventHandler(settingsButton_Click);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding dialog launcher to printers group");

                #endregion

                #region links tab

                // Second group, at LINKS_GROUP_INDEX. Reassigning tabGroup leaves the finished
                // printers group untouched.
                tabGroup = Factory.CreateRibbonGroup();
                tabGroup.Label = productData.Languages.GetTranslation("561");
                tabGroup.Name = "linksGroup" + tabIndex;

                ribbonTab.Groups.Add(tabGroup);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding links group to the ribbon");

                // The toggle's Checked state mirrors productData.ConvertLinks and also decides
                // whether the three link check boxes below are enabled.
                linksToggleButton = Factory.CreateRibbonToggleButton();
                linksToggleButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeLarge;
                linksToggleButton.Image = Resources.convert_links_32x32;
                linksToggleButton.Label = productData.Languages.GetTranslation("562");
                linksToggleButton.ScreenTip = productData.Languages.GetTranslation("562");
                linksToggleButton.SuperTip = productData.Languages.GetTranslation("563");
                linksToggleButton.Name = "ConvertLinksButton" + tabIndex;
                linksToggleButton.ShowImage = true;
                linksToggleButton.Click += new RibbonControlEventHandler(ConvertLinksButton_Click);
                linksToggleButton.Checked = productData.ConvertLinks;

                tabGroup.Items.Add(linksToggleButton);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding convert links button");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("564");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("564");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("565");
                ribbonCheckBox.Name = "webLinksCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.WebLinks;
                // Disabled while link conversion is off. ConvertLinksButton_Click re-evaluates
                // Enabled for all three boxes whenever the toggle changes.
                ribbonCheckBox.Enabled = productData.ConvertLinks;
                ribbonCheckBox.Click += new RibbonControlEventHandler(WebLinksCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding web links check box");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("566");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("566");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("567");
                ribbonCheckBox.Name = "crossRefLinksCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.CrossRefLinks;
                ribbonCheckBox.Enabled = productData.ConvertLinks;
                ribbonCheckBox.Click += new RibbonControlEventHandler(CrossRefCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding cross references links check box");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("568");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("568");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("569");
                ribbonCheckBox.Name = "crossDocLinksCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.CrossDocLinks;
                ribbonCheckBox.Enabled = productData.ConvertLinks;
                ribbonCheckBox.Click += new RibbonControlEventHandler(CrossDocCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding doc links check box");

                dialogLauncher = Factory.CreateRibbonDialogLauncher();
                dialogLauncher.SuperTip = productData.Languages.GetTranslation("570");

                tabGroup.DialogLauncher = dialogLauncher;
                tabGroup.DialogLauncherClick += new RibbonControlEventHandler(settingsButton_Click);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding dialog launcher to links group");

                #endregion

                #region styles tab

                // Third group, at STYLES_GROUP_INDEX, for the bookmark and style options.
                tabGroup = Factory.CreateRibbonGroup();
                tabGroup.Label = productData.Languages.GetTranslation("571");
                tabGroup.Name = "stylesGroup" + tabIndex;

                ribbonTab.Groups.Add(tabGroup);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding stypes group to ribbon");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("576");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("576");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("577");
                ribbonCheckBox.Name = "convertBookmarksCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.ConvertBookmarks;
                ribbonCheckBox.Click += new RibbonControlEventHandler(ConvertBookmarksCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding convert bookmarks check box");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("578");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("578");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("581");
                ribbonCheckBox.Name = "convertStylesCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.ConvertStyles;
                ribbonCheckBox.Click += new RibbonControlEventHandler(ConvertStylesCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding convert styles check box");

                // This button's name does not start with "SettingsButton", so settingsButton_Click
                // opens the dialog on the styles page for it.
                tabButton = Factory.CreateRibbonButton();
                tabButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeRegular;
                tabButton.OfficeImageId = "QuickStylesSets";
                tabButton.Label = productData.Languages.GetTranslation("580");
                tabButton.ScreenTip = productData.Languages.GetTranslation("580");
                tabButton.SuperTip = productData.Languages.GetTranslation("581");
                tabButton.Name = "ConfigureStylesButton" + tabIndex;
                tabButton.ShowImage = true;
                tabButton.Click += new RibbonControlEventHandler(settingsButton_Click);

                tabGroup.Items.Add(tabButton);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding convert styles button");

                dialogLauncher = Factory.CreateRibbonDialogLauncher();
                dialogLauncher.SuperTip = productData.Languages.GetTranslation("582");

                tabGroup.DialogLauncher = dialogLauncher;
                tabGroup.DialogLauncherClick += new RibbonControlEventHandler(settingsButton_Click);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding dialog launcher to bookmarks group");

                #endregion

                #region document tab

                // Fourth group, at DOC_GROUP_INDEX, for the document info, e-mail header and
                // attachment options.
                tabGroup = Factory.CreateRibbonGroup();
                tabGroup.Label = productData.Languages.GetTranslation("583");
                tabGroup.Name = "docGroup" + tabIndex;

                ribbonTab.Groups.Add(tabGroup);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding document group to ribbon");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("586");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("586");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("587");
                ribbonCheckBox.Name = "addDocInfoCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.AddDocInfo;
                ribbonCheckBox.Click += new RibbonControlEventHandler(AddDocInfoCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding document info check box");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("4105");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("4105");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("4108");
                ribbonCheckBox.Name = "addEmailHeaderCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.AddEmailHeader;
                ribbonCheckBox.Click += new RibbonControlEventHandler(AddEmailHeaderCheckBox_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding email header check box");

                ribbonCheckBox = Factory.CreateRibbonCheckBox();
                ribbonCheckBox.Label = productData.Languages.GetTranslation("4106");
                ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("4106");
                ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("4109");
                ribbonCheckBox.Name = "embedAttachmentsCheck" + tabIndex;
                ribbonCheckBox.Checked = productData.EmbedAttachments;
                ribbonCheckBox.Click += new RibbonControlEventHandler(EmbedAttachments_Click);

                tabGroup.Items.Add(ribbonCheckBox);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding embedd attachments check box");

                dialogLauncher = Factory.CreateRibbonDialogLauncher();
                dialogLauncher.SuperTip = productData.Languages.GetTranslation("592");

                tabGroup.DialogLauncher = dialogLauncher;
                tabGroup.DialogLauncherClick += new RibbonControlEventHandler(settingsButton_Click);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding dialog launcher to document group");

                #endregion

                #region options tab

                // Fifth group, at position 4. Its dialog launcher makes settingsButton_Click pass
                // 4 as the page.
                tabGroup = Factory.CreateRibbonGroup();
                tabGroup.Label = productData.Languages.GetTranslation("303");
                tabGroup.Name = "settingsGroup" + tabIndex;

                ribbonTab.Groups.Add(tabGroup);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding settings group to ribbon");

                tabButton = Factory.CreateRibbonButton();
                tabButton.ControlSize = Office.RibbonControlSize.RibbonControlSizeLarge;

                // Icon choice: two name prefixes, compared in lower case, get built-in images. Any
                // other product uses its own Icon, and a product without one gets the add-in's
                // default image.
                if (productData.ProductName.ToLower().StartsWith("novapdf"))
                    tabButton.Image = Resources.driver_settings_32x32;
                else if (productData.ProductName.ToLower().StartsWith("dopdf"))
                    tabButton.Image = Resources.dopdf_driver_settings_32x32;
                else if (productData.Icon != null)
                    tabButton.Image = productData.Icon;
                else
                    tabButton.Image = Resources.addin_settings_32x32;

                tabButton.Label = productData.Languages.GetTranslation("593");
                tabButton.ScreenTip = productData.Languages.GetTranslation("593");
                tabButton.SuperTip = productData.Languages.GetTranslation("542");
                tabButton.Name = "SettingsButton" + tabIndex;
                tabButton.ShowImage = true;
                // Named "SettingsButton" + tabIndex, so settingsButton_Click opens the dialog at
                // the printers page.
                tabButton.Click += new RibbonControlEventHandler(settingsButton_Click);

                tabGroup.Items.Add(tabButton);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding options button to settings group");

                dialogLauncher = Factory.CreateRibbonDialogLauncher();
                dialogLauncher.SuperTip = productData.Languages.GetTranslation("542");

                tabGroup.DialogLauncher = dialogLauncher;
                tabGroup.DialogLauncherClick += new RibbonControlEventHandler(settingsButton_Click);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding dialog launcher to settings group");

                #endregion

                // Added last, so a tab appears only when all its groups were built. Tab positions
                // follow the LoadData loop, and GetControlByName depends on that when it uses
                // productIndex - 1 as a tab position.
                this.Tabs.Add(ribbonTab);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "addTab: after adding product tab to ribbon");
            }
            catch (Exception ex)
            {
                // A failure is only logged. The product then has no tab, and later control lookups
                // for it return null.
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "addTab: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Same two modes as the other option handlers. With a sender, it stores the check box
        /// state into the product of the clicked tab. With a null sender, it copies the product
        /// value of productIndex into that tab's control. Its click path keeps the index in a local
        /// and leaves productIndex as it was.
        /// </summary>
        private void EmbedAttachments_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "EmbedAttachments_Click: embed attachments clicked");

                if (sender != null)
                {
                    // Check box, then group, then tab: the tab's OfficeId is the 1-based product
                    // number, so "3" addresses Products[2].
                    int index = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[index - 1].EmbedAttachments = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it
                    RibbonControl control = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "embedAttachmentsCheck" + productIndex.ToString());
                    // A missing control, such as when that product has no tab, is skipped without
                    // error.
                    if (control != null)
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].EmbedAttachments;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "EmbedAttachments_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Button_Click event that handles printing and saving functionality
        /// </summary>
        /// <param name="sender">the sender object that triggered the event</param>
        /// <param name="arg">the event arguments</param>
        private void PrinterButton_Click(object sender, RibbonControlEventArgs arg)
        {
            // Picks what to print from the active window. An e-mail window prints its one message;
            // the main window prints every selected mail item. Each e-mail gets its own thread
            // running PrintEmail, tracked in progressThreads, and the threads then queue on
            // printLock.
            ProductData productData;

            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: start");
                
                // Cancelled is static and read by every thread. Clearing it here lets a new run
                // start after an earlier cancel.
                ProgressWindow.Cancelled = false;
                progressIndex = 0;

                //First let's see to which product this printer belongs to.

                int index = (Convert.ToInt32((((sender as RibbonButton).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId));
                // Reads the input choice from this tab's own drop-down, found by name in the
                // printers group, instead of the shared PDFInput field, which another tab may have
                // changed.
                PDFInput = (SaveInput)(GetControlByName(index - 1, PRINTERS_GROUP_INDEX, "emailDropDown" + index.ToString()) as RibbonDropDown).SelectedItemIndex;

                productData = ThisAddIn.mngmt.Products[index - 1];

                //Assign the selected printer

                object activeObj = application.ActiveWindow();

                //if it's not a save as pdf button, then set the selected printer
                if (!(sender as RibbonButton).Name.Equals("SaveAsPDFButton" + index.ToString()))
                    productData.SelectedPrinter = (sender as RibbonButton).Label;

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: selected printer is " + productData.SelectedPrinter);
                
                // A new list on each click, so cancellation and ReleaseUsedObjects only see
                // threads of this click.
                progressThreads = new List<Thread>();

                //if the explorer window is an inspector then only print the selected item
                if (activeObj is Outlook.Inspector)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: window is inspector");

                    // Inspector branch: the window's Word editor holds the message and, for
                    // SaveInput.SelectedText, the user's marked text. A selection counts only when
                    // its End lies beyond its Start, meaning at least one character is marked.
                    inspector = activeObj as Outlook.Inspector;
                    //check for selected text
                    if (PDFInput != SaveInput.SelectedText || ((inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection != null && (inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection.End > (inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection.Start))
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: before loading styles");

                        // true lets GetOutlookStyles take the inspector from the active window
                        // again. A false result means no Word editor was found, and nothing is
                        // printed without any message.
                        bool stylesLoaded = LoadStyles(true); //load word styles/outlook also

                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: after loading styles");

                        if (stylesLoaded) //if everything went well then I will be able to print
                        {
                            // The as cast gives null here when the window shows an item that is
                            // not a mail.
                            currentItem = inspector.CurrentItem as Outlook.MailItem;

                            //call the print operation on a separate thread
                            try
                            {
                                //Start a separate thread that will show progress
                                ShowProgressWindow(productData, 1);

                                // The total is 1, so PrintEmail sets the bar to 100 after this
                                // single e-mail.
                                Thread thread = new Thread(() => {
                                    PrintEmail(productData, inspector.WordEditor, currentItem, 1, 1);
                                });

                                //add the thread to the array so it can be terminated if a cancel event happens
                                progressThreads.Add(thread);

                                // Word and Outlook COM objects are used inside, so the thread runs
                                // in a single-threaded apartment; SetApartmentState has to come
                                // before Start.
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrinterButton_Click: error printing email thread - " + ex.Message);
                            }                            
                        }
                    }
                    else
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: nothing selected to be printed");
                        // Reached when SelectedText was chosen but the editor has no marked text.
                        MessageBox.Show(productData.Languages.GetTranslation("4121"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    //otherwise, check to see if it's multiple selection, and if so print all the selected emails          
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterButton_Click: window is explorer");
                    // Explorer branch: every selected item is visited, but only mail items are
                    // queued.
                    explorer = activeObj as Outlook.Explorer;

                    try
                    {
                        Outlook.Selection selection = explorer.Selection;

                        //check that only emails have been selected
                        if (selection.Count > 0)
                        {
                            int countSelected = 0;
                            // Outlook's Selection is 1-based, so ind runs from 1 up to Count
                            // inclusive.
                            for (int ind = 1; ind <= selection.Count; ind++)                            
                            {
                                //add only mail items to the selection
                                if (selection[ind] is Outlook.MailItem)
                                {
                                    currentItem = selection[ind] as Outlook.MailItem;
                                    // GetInspector supplies the Word editor of a mail selected in
                                    // the list, so its content can be read like an open message.
                                    inspector = currentItem.GetInspector;
                                    Microsoft.Office.Interop.Word.Document doc = inspector.WordEditor;
                                    // doc, mail and selectionIndex are fresh locals for each
                                    // iteration. Each thread's lambda therefore keeps the values
                                    // of its own e-mail while the loop keeps overwriting
                                    // currentItem and inspector.
                                    Outlook.MailItem mail = currentItem;
                                    var selectionIndex = ind;

                                    // For SelectedText, the marked text must also occur in this
                                    // mail's body once CR/LF, CR and spaces are removed from both.
                                    // For example, a marked "Hello world\r\n" matches a body
                                    // containing "Hello world", since both become "Helloworld".
                                    // This ties Word's single selection to one particular e-mail.
                                    if (PDFInput != SaveInput.SelectedText || ((inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection != null && (inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection.End > (inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection.Start && currentItem.Body.Replace("\r\n", "").Replace("\r", "").Replace(" ", "").Contains((inspector.WordEditor as Microsoft.Office.Interop.Word.Document).Application.Selection.Text.Replace("\r\n", "").Replace("\r", "").Replace(" ", ""))))
                                    {
                                        // false keeps the inspector just taken from this mail
                                        // instead of re-reading the active window.
                                        if (LoadStyles(false)) //don't load styles in other thread
                                        {
                                            //according to what the user has specified in the preferences
                                            try
                                            {
                                                //Start a separate thread that will show progress
                                                ShowProgressWindow(productData, selection.Count);

                                                // The total passed is selection.Count, which also
                                                // counts non-mail items. The window is created only
                                                // on the first call while it stays visible.
                                                Thread thread = new Thread(() => {
                                                    PrintEmail(productData, doc, mail, selectionIndex, selection.Count);
                                                });

                                                progressThreads.Add(thread);

                                                thread.SetApartmentState(ApartmentState.STA);
                                                thread.Start();
                                            }
                                            catch (Exception ex)
                                            {
                                                MessageBox.Show(ex.Message);
                                            }

                                            // Counted only when styles loaded. A selection whose
                                            // mails all fail the checks therefore ends in the
                                            // message below.
                                            countSelected++;
                                        }
                                    }
                                }
                            }
                            //check if no email was selected
                            if (countSelected == 0)
                            {
                                MessageBox.Show(productData.Languages.GetTranslation("4121"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while walking the selection ends the loop; threads already
                        // started keep running.
                        string exMsg = ex.Message;
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrinterButton_Click: error printing selection " + exMsg);
                        MessageBox.Show(productData.Languages.GetTranslation("4122"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch(Exception e)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrinterButton_Click: error - " + e.Message);
            }
        }
        
        /// <summary>
        /// Starts printing thread
        /// </summary>
        /// <param name="productData"></param>
        /// <param name="doc"></param>
        /// <param name="mail"></param>
        private void PrintEmail(ProductData productData, Microsoft.Office.Interop.Word.Document doc, Outlook.MailItem mail, int index, int totalCount)
        {
            try
            {
                // All print threads of a click queue here, so only one e-mail at a time builds its
                // content and prints. The order in which waiting threads get the lock is not
                // fixed.
                lock (printLock)
                {
                    // If a cancel happened while this thread waited for the lock, it does nothing
                    // at all, including the default-printer restore further down.
                    if (!ProgressWindow.Cancelled)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: start for email/selection index " + index.ToString());

                        //save file to local path
                        try
                        {
                            // progressIndex counts e-mails in the order they actually run, unlike
                            // index, which is the position in the selection.
                            progressIndex++;
                            progressWindow.CurrentDocIndex = progressIndex;
                            progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4112");

                            //init content manager
                            contentManager = new ContentManager(doc, mail, productData.AddEmailHeader, PDFInput, index);
                            // PDFInput is read from the field at this moment, and index tells
                            // ContentManager which e-mail of the selection this is. InitPages runs
                            // before any of the getters below.
                            contentManager.InitPages();

                            //get document properties?
                            if (productData.AddDocInfo && !ProgressWindow.Cancelled)
                            {
                                // Each optional step checks Cancelled again and receives its
                                // current value as a copied bool. A cancel during a step is
                                // therefore only noticed at the next check.
                                contentManager.GetDocumentProperties();
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after getting document properties");
                            }

                            //get document styles/headings?
                            if (!ProgressWindow.Cancelled && productData.ConvertStyles)
                            {
                                progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4113");
                                // With no configured styles the user gets a message and headings
                                // are skipped, but the print itself continues.
                                if (productData.Styles.Count == 0)
                                    MessageBox.Show(productData.Languages.GetTranslation("509"), productData.Languages.GetTranslation("501"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                else
                                    contentManager.GetDocumentHeadings(productData.Styles, ProgressWindow.Cancelled);

                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after getting document headings");
                            }

                            //get bookmarks?
                            if (!ProgressWindow.Cancelled && productData.ConvertBookmarks)
                            {
                                progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4114");
                                contentManager.GetDocumentBookmarks(ProgressWindow.Cancelled);
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after getting document bookmarks");
                            }

                            //get links?
                            if (!ProgressWindow.Cancelled && productData.ConvertLinks)
                            {
                                // Hyperlinks are read when at least one link kind is on;
                                // cross-document references additionally need CrossDocLinks.
                                if (productData.CrossRefLinks || productData.CrossDocLinks || productData.WebLinks)
                                {
                                    progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4115");
                                    contentManager.GetDocumentHyperlinks(productData.CrossRefLinks, productData.CrossDocLinks, productData.WebLinks, productData.ChangeFileExt, productData.OpenInNewTab, ProgressWindow.Cancelled);
                                }

                                if (productData.CrossDocLinks)
                                {
                                    progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4116");
                                    contentManager.GetDocumentCrossReferences(ProgressWindow.Cancelled);
                                }

                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after getting document links");
                            }

                            //create local folder to store the generated content
                            string novaPDFLocalFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF\\OfficeAddins\\Outlook\\";

                            //add attachments?
                            if (!ProgressWindow.Cancelled)
                            {
                                // The folder is created only when the run has not been cancelled
                                // by this point.
                                if (!Directory.Exists(novaPDFLocalFolder))
                                    Directory.CreateDirectory(novaPDFLocalFolder);                                

                                //get attachments?
                                if (productData.EmbedAttachments)
                                {
                                    progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4117");
                                    //save attachments to temp folder 
                                    contentManager.GetAttachments(mail, novaPDFLocalFolder, ProgressWindow.Cancelled);

                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after getting document attachments");
                                }
                            }

                            //perform save and print
                            saveFile = contentManager.DocName;

                            // An empty DocName skips writing and printing, but the default-printer
                            // restore below still runs.
                            if (saveFile.Length > 0)
                            {
                                if (!ProgressWindow.Cancelled)
                                {
                                    //cut the file extension (if any) as it won't be needed
                                    int dotIndex = saveFile.IndexOf('.');
                                    // Cut at the first dot: "Report.v2.msg" becomes "Report". A
                                    // name that starts with a dot (dotIndex 0) is kept whole.
                                    if (dotIndex > 0)
                                        saveFile = saveFile.Substring(0, dotIndex);

                                    //append the full path
                                    saveFile = novaPDFLocalFolder + saveFile;

                                    //save content to nvi file
                                    ContentWriter writer = new ContentWriter();
                                    // The .nvi file receives the gathered document properties.
                                    // Bookmarks and styles share one flag, so either option writes
                                    // that outline data.
                                    writer.SaveContent(saveFile + ".nvi", contentManager.docProp, productData.ConvertLinks, productData.ConvertBookmarks || productData.ConvertStyles, productData.AddDocInfo);

                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after saving content to nvi file - " + saveFile);

                                    //save attachments to nva file
                                    if (productData.EmbedAttachments)
                                    {
                                        // The .nva file holds the attachments gathered by
                                        // GetAttachments; PrintFile registers this path as well.
                                        writer.SaveAttachments(saveFile + ".nva", contentManager.docProp.Attachments);
                                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after saving document attachments");
                                    }
                                }

                                //start the printing

                                if (!ProgressWindow.Cancelled)
                                {
                                    //set default printer if needed
                                    if (!ThisAddIn.IsDefaultPrinter && ThisAddIn.DefaultPrinter != productData.SelectedPrinter)
                                    {
                                        // IsDefaultPrinter records that the system default has
                                        // already been switched, so later e-mails skip the switch
                                        // until the restore below clears the flag.
                                        NovaPDFUtils.NovaUtil.PrinterUtils.SetDefaultPrinter(productData.SelectedPrinter);
                                        ThisAddIn.IsDefaultPrinter = true;
                                    }

                                    //initialize print event
                                    CreatePrintEvent(productData);
                                    // The bar moves in integer steps of 50 / totalCount, once
                                    // before and once after each print. With 3 e-mails run in
                                    // selection order, each step is 16, so from the starting 3 it
                                    // reads 19, 35, 51, 67, 83. The e-mail whose index equals
                                    // totalCount then sets it to 100.
                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after creating print events");

                                    //increase the progress window by 50/totalCount, so to show that the file has been generated and we are now in print 
                                    progressWindow.ProgressValue += 50 / totalCount;

                                    //Due to a bug in unmanaged code, when the print operation is done on the same thread as the main application or the database saving thread
                                    //the multiple instaces of the print operations would stall, waiting for data to return from the unmanaged code
                                    //The solution was found to be in creating and allocating a different thread for each print operation
                                    progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4124");

                                    // saveFile is passed without extension; PrintFile appends .nvi
                                    // and .nva for the registry values and prints ContentManager's
                                    // static document through Word.
                                    PrintFile(productData, saveFile, ContentManager.document);
                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after printing file");
                                    
                                    //set waiting interval of 60 secs
                                    WaitForMultipleObjects(3, new IntPtr[] { printEvent, filePrintCancelEvent, filePrintErrorEvent }, false, 60000);

                                    //after printing, assign to the progress bar what remains from the current 50 (the other 50 that have been reserved for PDF file generation)
                                    if (index == totalCount)
                                        progressWindow.ProgressValue = 100;
                                    else
                                        progressWindow.ProgressValue += 50 / totalCount;

                                    //close print event                                
                                    CloseHandle(printEvent);
                                    // The handles are closed after the wait ends, whether one
                                    // event fired or the 60 seconds ran out; the wait's return
                                    // value is not read.
                                    CloseHandle(filePrintCancelEvent);
                                    CloseHandle(filePrintErrorEvent);

                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after closing print events");
                                }

                                //pause current thread for 1 sec so that printing can finish before deleting file
                                if (productData.SelectedPrinter.StartsWith("\\"))
                                    Thread.Sleep(1000);

                                // Word is hidden and its alerts silenced before Quit, so no dialog
                                // blocks this background thread. Any error is ignored so the temp
                                // files are still deleted.
                                try
                                {
                                    ContentManager.wordApp.Visible = false;
                                    ContentManager.wordApp.ScreenUpdating = false;
                                    ContentManager.wordApp.ShowWindowsInTaskbar = false;
                                    ContentManager.wordApp.Application.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;
                                    ContentManager.wordApp.Quit(true);

                                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after quiting word app");
                                }
                                catch (Exception)
                                {
                                }

                                // ContentManager's temporary files are deleted once per e-mail,
                                // after Word has quit.
                                ContentManager.DeleteTempFiles();
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after deleting temp files");
                            }

                            //after each e-mail (the threads run in no set order and the last selected item need not be an e-mail), if file printed to non default printer, then set back default printer to user initial default
                            if (ThisAddIn.DefaultPrinter != productData.SelectedPrinter)
                            {
                                // Runs after every e-mail, not only the last. IsDefaultPrinter is
                                // cleared so the next e-mail switches again if needed.
                                NovaPDFUtils.NovaUtil.PrinterUtils.SetDefaultPrinter(ThisAddIn.DefaultPrinter);
                                ThisAddIn.IsDefaultPrinter = false;
                                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrintEmail: after setting back default printer to " + ThisAddIn.DefaultPrinter);
                            }
                        }
                        catch (Exception)
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrintEmail: error - before releasing used objects");
                            // When any step fails, the cleanup receives the position of this
                            // e-mail's thread in progressThreads: index is 1-based.
                            ReleaseUsedObjects(index - 1);
                        }
                    }
              }
            }
            catch (Exception ex)
            {
                // Errors outside the inner try are only logged; no cleanup runs for them.
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrintEmail: error - " + ex.Message);
            }            
        }

        /// <summary>
        /// Opens the three named events that end PrintEmail's wait: saved, cancelled and error.
        /// Each name combines the selected printer, a fixed middle part and the session id. Printer
        /// "PDF" in session 2 gives "PDF_..._2", so two sessions never share an event.
        /// </summary>
        private void CreatePrintEvent(ProductData productData)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreatePrintEvent: start");

                //initialize print event
                uint sessionId;
                // The session is looked up for the current process id, cast to uint as the Win32
                // call expects.
                ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out sessionId);
                string eventName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_SAVED_" + sessionId.ToString();
                string eventFileCancelName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_CANCELED_" + sessionId.ToString();
                string eventFileErrorName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_ERROR_" + sessionId.ToString();
                // bManualReset false makes them auto-reset events, so a successful wait consumes
                // the signal. bInitialState false means a newly created event starts unsignalled.
                printEvent = CreateEvent(IntPtr.Zero, false, false, eventName);
                filePrintCancelEvent = CreateEvent(IntPtr.Zero, false, false, eventFileCancelName);
                filePrintErrorEvent = CreateEvent(IntPtr.Zero, false, false, eventFileErrorName);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreatePrintEvent: after creating events");

                // If an event of that name already existed, CreateEvent returns it in whatever
                // state it had. Resetting clears a signal left from an earlier print, so the wait
                // does not return at once.
                ResetEvent(printEvent);
                ResetEvent(filePrintCancelEvent);
                ResetEvent(filePrintErrorEvent);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreatePrintEvent: after reseting events");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "CreatePrintEvent: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Initializes the progressWindow, sets its properties and shows it
        /// </summary>
        private void ShowProgressWindow(ProductData productData, int docsCount)
        {
            try
            {
                // A visible window is reused as is: a multi-e-mail click creates it once and
                // ignores the docsCount of later calls. A closed or hidden window is replaced by a
                // new one.
                if (progressWindow == null || !progressWindow.IsVisible)
                {
                    progressWindow = new ProgressWindow();
                    progressWindow.CancelButton.Content = productData.Languages.GetTranslation("901");
                    progressWindow.Title = productData.Languages.GetTranslation("4100");
                    progressWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Closing the window triggers ProgressWindow_Closed, which aborts the threads
                    // when Cancelled is set.
                    progressWindow.Closed += new EventHandler(ProgressWindow_Closed);
                    progressWindow.DescriptionLabel = productData.Languages.GetTranslation("4112");
                    progressWindow.InfoLabel = productData.Languages.GetTranslation("4125");
                    progressWindow.DocsCount = docsCount;
                    // Starts at 3; PrintEmail adds its steps on top of this value.
                    progressWindow.ProgressValue = 3;
                    // Show is modeless, so the click handler returns to its loop and starts the
                    // print threads.
                    progressWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ShowProgressWindow: error - " + ex.Message);
            }
        }
        
        /// <summary>
        /// ProgressWindow_Closed event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event's arguments</param>
        private void ProgressWindow_Closed(object sender, EventArgs e)
        {
            // Cleanup depends on the static Cancelled flag at close time. When it is false the
            // window simply goes away and queued threads keep running.
            try
            {
                //release resources in case it didn't reach the EndOperation method
                if (ProgressWindow.Cancelled)
                {
                    ReleaseUsedObjects(-1); //close all threads
                }                
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ProgressWindow_Closed: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Releases used objects in case an exception is raised
        /// </summary>
        /// <param name="progressThreadIndex">the index of the thread in the progress threads array. If -1 all threads will be aborted</param>
        private void ReleaseUsedObjects(int progressThreadIndex)
        {
            // Each step has its own try, so a failed delete or abort does not stop the rest. The
            // order is: .nvi file, temp files, thread abort, then quitting Word.
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: start");
            
            try
            {
                //delete .nvi file                
                if (File.Exists(saveFile + ".nvi"))
                {
                    File.Delete(saveFile + ".nvi");
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: after deleting save file : " + saveFile);
                }
            }                
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: error deleting save file : " + ex.Message);
            }

            try
            {
                ContentManager.DeleteTempFiles();
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: after deleting temp file");
            }
            catch (Exception)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: error deleting temp file");
            }

            //abort thread if neccesary
            if (progressThreadIndex > -1)
            {
                try
                {
                    // A single index aborts just that thread of the current click's list.
                    progressThreads[progressThreadIndex].Abort();
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: after aborting thread with index " + progressThreadIndex.ToString());
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: error aborting thread with index " + progressThreadIndex.ToString() + " - " + ex.Message);
                }
            }
            else if (progressThreads != null && progressThreads.Count > 0)//else a cancel has been triggered so abort everything
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: trying to abort all threads ");
                // The parameter is reused as loop counter. Every thread in the list is aborted in
                // turn; an error on one is logged and the loop moves on.
                for (progressThreadIndex = 0; progressThreadIndex < progressThreads.Count; progressThreadIndex++)
                {
                    try
                    {
                        progressThreads[progressThreadIndex].Abort();
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: after aborting thread with index " + progressThreadIndex.ToString());
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: error aborting thread with index " + progressThreadIndex.ToString() + " - " + ex.Message);
                    }
                }
            }

            try
            {
                // Quit(false) closes the shared Word instance without saving changes.
                ContentManager.wordApp.Quit(false);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: error quitting word - " + ex.Message);
            }

            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReleaseUsedObjects: end");
        }

        /// <summary>
        /// Settings tab opening events
        /// </summary>
        /// <param name="sender">the object type</param>
        /// <param name="e">the ribbon event args</param>
        private void settingsButton_Click(object sender, RibbonControlEventArgs e)
        {
            // Opens the settings dialog for the product of the clicked tab, on the page given by
            // groupIndex. On OK it pushes the edited values into every control of that tab.
            int groupIndex;

            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: start");

                if (sender is RibbonButton)
                {
                    // Button sender: control, then group, then tab. It also stores productIndex,
                    // which the null-sender refresh calls below depend on.
                    productIndex = Convert.ToInt32((((sender as RibbonButton).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: product index - " + productIndex.ToString());
                    // A ribbon button opens the settings at the printers group, unless it is the styles
                    // button, which opens on the styles page. The decision rests on the
                    // "SettingsButton" name prefix that addTab assigns.
                    groupIndex = (sender as RibbonButton).Name.StartsWith("SettingsButton") ? PRINTERS_GROUP_INDEX : STYLES_GROUP_INDEX;
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: group index - " + groupIndex.ToString());
                }
                else
                {
                    // Any other sender is taken as the group whose dialog launcher was clicked.
                    // Its position in the tab, 0 to 4, becomes the page, so the fifth group opens
                    // page 4.
                    productIndex = (Convert.ToInt32(((sender as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId));
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: product index - " + productIndex.ToString());
                    groupIndex = ((sender as RibbonGroup).Parent as RibbonTab).Groups.IndexOf(sender as RibbonGroup);
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: group index - " + groupIndex.ToString());
                }

                // Styles are reloaded first so the dialog sees the current e-mail's Word styles.
                // Without an e-mail editor, LoadStyles returns false and no dialog opens.
                if (LoadStyles(true)) //load word styles/outlook also if everything went well
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: after loading styles");

                    // A copy taken before the dialog, because SettingsWindow receives the live
                    // product object. It is the rollback used when the dialog closes without OK.
                    ProductData productData = new ProductData();
                    productData.CopyFrom(ThisAddIn.mngmt.Products[productIndex - 1]);

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: before opening Options window");

                    settings = new SettingsWindow(ThisAddIn.mngmt.Products[productIndex - 1], groupIndex);
                    settings.ShowDialog();

                    // On OK the product already holds the new values, so only the ribbon controls
                    // need updating.
                    if (settings.DialogResult == DialogResult.OK)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: before call click events for all options");

                        //call all the check box clicks to update everything based on the parent check states                        
                        ConvertLinksButton_Click(null, null);
                        CrossDocCheckBox_Click(null, null);
                        CrossRefCheckBox_Click(null, null);
                        WebLinksCheckBox_Click(null, null);
                        ConvertBookmarksCheckBox_Click(null, null);
                        ConvertStylesCheckBox_Click(null, null);
                        AddDocInfoCheckBox_Click(null, null);
                        AddEmailHeaderCheckBox_Click(null, null);
                        EmbedAttachments_Click(null, null);

                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "settingsButton_Click: after call click events for all options");
                    }
                    else
                    {
                        // Copies back every value the dialog may have changed.
                        ThisAddIn.mngmt.Products[productIndex - 1].CopyFrom(productData);
                    }

                    // Reached only when styles loaded, the one case in which a window was created.
                    settings.Dispose();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "settingsButton_Click: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Add email header click event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        private void AddEmailHeaderCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "AddEmailHeaderCheckBox_Click: start");

                // The click path records productIndex and stores the new state. The null-sender
                // path finds "addEmailHeaderCheck" + productIndex in the document group and copies
                // the stored value into it.
                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    // PrintEmail later hands AddEmailHeader to ContentManager when building the
                    // content.
                    ThisAddIn.mngmt.Products[productIndex - 1].AddEmailHeader = (sender as RibbonCheckBox).Checked;
                }
                else 
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "addEmailHeaderCheck" + productIndex.ToString());
                    if (control != null)
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].AddEmailHeader;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "AddEmailHeaderCheckBox_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Add document info click event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        private void AddDocInfoCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "AddDocInfoCheckBox_Click: start");

                // Same pattern for the document-info option; PrintEmail checks this flag before
                // calling GetDocumentProperties.
                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].AddDocInfo = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "addDocInfoCheck" + productIndex.ToString());
                    if (control != null)
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].AddDocInfo;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "AddDocInfoCheckBox_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Convert styles click event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        private void ConvertStylesCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "ConvertStylesCheckBox_Click: start");

                // The stored ConvertStyles flag decides in PrintEmail whether headings are
                // collected from the configured styles. The control lives in the styles group.
                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].ConvertStyles = (sender as RibbonCheckBox).Checked;
                }
                else 
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, STYLES_GROUP_INDEX, "convertStylesCheck" + productIndex.ToString());
                    if (control != null)
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertStyles;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "ConvertStylesCheckBox_Click: error " + ex.Message);
            }
        }
        
        /// <summary>
        /// Convert bookmarks click event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        private void ConvertBookmarksCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "ConvertBookmarksCheckBox_Click: start");

                // ConvertBookmarks drives GetDocumentBookmarks in PrintEmail and, together with
                // ConvertStyles, the outline part of the .nvi file.
                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].ConvertBookmarks = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, STYLES_GROUP_INDEX, "convertBookmarksCheck" + productIndex.ToString());
                    if (control != null)
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertBookmarks;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "ConvertBookmarksCheckBox_Click: error " + ex.Message);
            }
        }
        
        /// <summary>
        /// Cross document links check box click
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event data</param>
        private void CrossDocCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "CrossDocCheckBox_Click: start");

                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].CrossDocLinks = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "crossDocLinksCheck" + productIndex.ToString());
                    // The null-sender path also sets Enabled from ConvertLinks; this is how the
                    // toggle switches its dependent check boxes on and off.
                    if (control != null)
                    {
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].CrossDocLinks;
                        (control as RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "CrossDocCheckBox_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Cross reference links check box click
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event data</param>
        private void CrossRefCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "CrossRefCheckBox_Click: start");

                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].CrossRefLinks = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "crossRefLinksCheck" + productIndex.ToString());
                    // Checked shows the stored value even while the box is disabled, so turning
                    // links back on brings back the earlier choice.
                    if (control != null)
                    {
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].CrossRefLinks;
                        (control as RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "CrossRefCheckBox_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Web links check box click
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event data</param>
        private void WebLinksCheckBox_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "WebLinksCheckBox_Click: start");

                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonCheckBox).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].WebLinks = (sender as RibbonCheckBox).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "webLinksCheck" + productIndex.ToString());
                    // Called this way by ConvertLinksButton_Click, settingsButton_Click and
                    // SelectedProduct_Refresh, each with productIndex already set.
                    if (control != null)
                    {
                        (control as RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].WebLinks;
                        (control as RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "WebLinksCheckBox_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Convert links toggle button click
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event data</param>
        private void ConvertLinksButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "ConvertLinksButton_Click: start");

                // The click path stores the toggle state; the null-sender path sets the toggle
                // from the product.
                if (sender != null)
                {
                    productIndex = Convert.ToInt32((((sender as RibbonToggleButton).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks = (sender as RibbonToggleButton).Checked;
                }
                else
                {
                    //find control and set it                    
                    RibbonControl control = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "ConvertLinksButton" + productIndex.ToString());
                    if (control != null)
                        (control as RibbonToggleButton).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                }

                //activate or deactivate the doc links buttons

                CrossDocCheckBox_Click(null, null);
                CrossRefCheckBox_Click(null, null);
                WebLinksCheckBox_Click(null, null);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "ConvertLinksButton_Click: error " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the word application and its styles into outlook and all products
        /// </summary>
        private bool LoadStyles(bool setInspector)
        {
            // Returns false only when GetOutlookStyles finds no Word editor or fails, and then no
            // product styles change. An exception while giving styles to the products is logged,
            // and true is still returned.
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "LoadStyles: start loading styles ");

            try
            {
                // setInspector is passed on unchanged: true re-reads the active window, false uses
                // the inspector field as the caller left it.
                if (GetOutlookStyles(setInspector))
                {
                    //get word styles
                    for (int index = 0; index < ThisAddIn.mngmt.Products.Count; index++)
                    {
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "LoadStyles: before loading styles for product " + ThisAddIn.mngmt.Products[index].ProductName);

                        // Every product receives the same style list and Word version, not only
                        // the product of the clicked tab.
                        ThisAddIn.mngmt.Products[index].GetProductStyles(availableStyles, version);

                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "LoadStyles: after loading styles for product " + ThisAddIn.mngmt.Products[index].ProductName);
                    }
                }
                else
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "LoadStyles: didn't load word styles");

                    return false;
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "LoadStyles: error loading styles - " + e.Message);
            }

            return true;
        }

        /// <summary>
        /// Reads the Word styles of the e-mail editor into availableStyles (type 0 built-in, 1
        /// custom; styles with an outline level 1..9 are headings of that level and selected) and
        /// Word's version into version. With setInspector the inspector is taken from the active
        /// window first: the inspector itself, or from an explorer the first selected e-mail's.
        /// Returns false when no e-mail editor can be had.
        /// </summary>
        private bool GetOutlookStyles(bool setInspector)
        {
            try
            {
                if (setInspector)
                {
                    object activeObj = application.ActiveWindow();
                    // as gives null for an explorer window, so the loop below searches its
                    // selection; for an e-mail window the loop is skipped.
                    inspector = activeObj as Outlook.Inspector;
                    if (activeObj is Outlook.Explorer)
                    {
                        explorer = activeObj as Outlook.Explorer;
                        // The loop stops at the first selected mail item because its condition
                        // tests inspector == null.
                        for (int ind = 1; inspector == null && ind <= explorer.Selection.Count; ind++)
                        {
                            if (explorer.Selection[ind] is Outlook.MailItem)
                                inspector = (explorer.Selection[ind] as Outlook.MailItem).GetInspector;
                        }
                    }
                }

                // Without setInspector this uses whatever the field held, possibly null. An editor
                // that is not a Word document also gives null through the as cast; both end in
                // false.
                Microsoft.Office.Interop.Word.Document doc = (inspector == null) ? null : inspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                if (doc == null)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOutlookStyles: no e-mail editor");
                    return false;
                }

                availableStyles = new List<StyleData>();
                foreach (Microsoft.Office.Interop.Word.Style style in doc.Styles)
                {
                    // Body text (outline level 10) is no heading; it gets level 1 should it be selected.
                    uint level = (uint)style.ParagraphFormat.OutlineLevel;
                    availableStyles.Add(new StyleData { Name = style.NameLocal, Type = style.BuiltIn ? 0 : 1, HeadingLevel = (level <= 9) ? level : 1, IsSelected = (level <= 9) });
                }
                // Stored for GetProductStyles and for SaveProductData when the ribbon closes.
                version = doc.Application.Version;
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetOutlookStyles: error - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the print preferences for a printer
        /// </summary>
        /// <param name="sender">the button that raised the event</param>
        /// <param name="e">the ribbon event arguments</param>
        private void preferencesButton_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "preferencesButton_Click: didn't load word styles");
                // Only Preferences buttons call this, and they exist only in drop-down mode, so
                // the product's SelectedPrinter is the drop-down's current printer.
                productIndex = Convert.ToInt32((((sender as RibbonButton).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);

                try
                {
                    // A failure here, for example when that printer is not installed, is caught
                    // separately and reported in a message box, apart from the outer catch.
                    NovaPDFUtils.NovaUtil.PrinterUtils.StartPreferences(IntPtr.Zero, ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "preferencesButton_Click: error printer not available - " + ex.Message);
                    MessageBox.Show(ThisAddIn.mngmt.Products[productIndex - 1].Languages.GetTranslation("503"), ThisAddIn.mngmt.Products[productIndex - 1].Languages.GetTranslation("500"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "preferencesButton_Click: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Printers drop down selection box
        /// </summary>
        /// <param name="sender">the new selected value</param>
        /// <param name="e">the ribbon event args</param>
        private void PrintersDropDown_SelectionChanged(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    //update corespondent product data
                    productIndex = Convert.ToInt32((((sender as RibbonDropDown).Parent as RibbonGroup).Parent as RibbonTab).ControlId.OfficeId);
                    // The chosen label becomes the product's SelectedPrinter, which later prints
                    // and the Preferences button use.
                    ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter = (sender as RibbonDropDown).SelectedItem.Label;
                }
                else
                {
                    //find control and set it
                    RibbonControl control = GetControlByName(productIndex - 1, PRINTERS_GROUP_INDEX, "printersDropDown" + productIndex.ToString());                    
                    if(control != null)
                    {
                        // Null-sender path: selects the item whose label equals SelectedPrinter.
                        // If no item matches, the selection stays as it was.
                        foreach (RibbonDropDownItem item in (control as RibbonDropDown).Items)
                        {
                            if (item.Label == ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter)
                            {
                                (control as RibbonDropDown).SelectedItem = item;
                                break;
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "PrintersDropDown_SelectionChanged: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Input decide drop down selection box
        /// </summary>
        /// <param name="sender">the new selected value</param>
        /// <param name="e">the ribbon event args</param>
        private void InputDropDown_SelectionChanged(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // PDFInput is one field for all tabs. PrinterButton_Click re-reads the clicked
                // tab's drop-down, so this value only matters until then.
                if (sender != null)
                {
                    //set the selection for the save and 
                    PDFInput = (SaveInput)(sender as RibbonDropDown).SelectedItemIndex;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "InputDropDown_SelectionChanged: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Save as PDF button click event
        /// </summary>
        /// <param name="sender">the button event sender</param>
        /// <param name="e">the ribbon event arguments</param>
        private void saveAsPDFButton_click(object sender, RibbonControlEventArgs e)
        {
            // Passes the original sender so PrinterButton_Click can read the tab and recognise
            // this button by name; that method does not use the event arguments.
            PrinterButton_Click(sender, null);
        }

        /// <summary>
        /// Retrieves the control by its name
        /// </summary>
        /// <param name="tabIndex">the tab index</param>
        /// <param name="groupIndex">the group index</param>
        /// <param name="itemName">the name by which to search the item</param>
        /// <returns></returns>
        private RibbonControl GetControlByName(int tabIndex, int groupIndex, string itemName)
        {
            try
            {
                // Checks that the tab and group positions lie within the collections. tabIndex is
                // productIndex - 1, so tab positions must follow product order.
                if(this.Tabs.Count > 0 && tabIndex <= this.Tabs.Count - 1 && this.Tabs[tabIndex].Groups != null && this.Tabs[tabIndex].Groups.Count > 0 && groupIndex <= this.Tabs[tabIndex].Groups.Count - 1 )
                {
                    foreach(RibbonControl control in this.Tabs[tabIndex].Groups[groupIndex].Items)
                    {
                        // Names are compared case-insensitively, and only the group's direct items
                        // are searched.
                        if (control.Name.ToLower().Equals(itemName.ToLower()))
                            return control;
                    }
                }
                return null;
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "GetControlByName: error for " + itemName + " - " + ex.Message);
                // A negative position passes the upper-bound checks and throws on access. It lands
                // here and also yields null.
                return null;
            }
        }

        /// <summary>
        /// Triggered when the outlook application quits
        /// </summary>
        private void ThisAddIn_Quit()
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "ThisAddIn_Quit: start");
                
                // Saved prevents a second save: it is set after the first one and cleared by
                // LoadData when the products are first created.
                if (!ThisAddIn.Saved)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "ThisAddIn_Quit: save before closing");
                    // Calls the close handler directly; it does not use its sender or arguments.
                    NovaPDFRibbon_Close(null, null);
                    ThisAddIn.Saved = true;
                }
                
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ThisAddIn_Quit: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Ribbon close event
        /// </summary>
        /// <param name="sender">the object triggering the event</param>
        /// <param name="e">the event arguments</param>
        private void NovaPDFRibbon_Close(object sender, EventArgs e)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "NovaPDFRibbon_Close: start saving for all products");

                //save prod data on close for each product
                for (var index = 0; index < ThisAddIn.mngmt.Products.Count; index++)
                {
                    // version is the Word version from the last style load, or null if none has
                    // succeeded yet.
                    ThisAddIn.mngmt.Products[index].SaveProductData(version);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "NovaPDFRibbon_Close: error - " + ex.Message);
            }
        }
        
        /// <summary>
        /// Prints the produced PDF file
        /// </summary>
        /// <param name="productData">the product data</param>
        /// <param name="docName">the document name</param>
        /// <param name="document">word document</param>
        private void PrintFile(ProductData productData, string docName, Microsoft.Office.Interop.Word.Document document)
        {
            try
            {
                // docName is the output path without extension; the .nvi and .nva suffixes are
                // added below.
                if (!string.IsNullOrEmpty(docName))
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "TRACE", "PrintFile: start printing for docName: " + docName);

                // The Options object comes from the shared Word instance. Reverse printing and
                // paper-size mapping are switched off for this print and set back afterwards.
                Microsoft.Office.Interop.Word.Options oldOptions = ContentManager.wordApp.Options;
                bool oldPrintReverse = oldOptions.PrintReverse, oldMapPaperSize = oldOptions.MapPaperSize;
                oldOptions.PrintReverse = false;
                oldOptions.MapPaperSize = false;
                //write to registry the document name so the virtual printer driver can pick it up when printing
                string regKey = "SOFTWARE\\Prilaria\\novaPDF\\Printers\\" + productData.SelectedPrinter + "\\"; //selected printer is always the product printer
                // Opened writable under the current user, creating the key if needed; the key path
                // contains the selected printer's name.
                RegistryKey rKeyPrinter = Registry.CurrentUser.CreateSubKey(regKey, true);
                if (rKeyPrinter != null)
                {
                    // Overwritten on every print, so the value always names the current e-mail's
                    // file.
                    rKeyPrinter.SetValue("OfficeAddinFile", docName + ".nvi");

                    //set outlook attachments file
                    if (productData.EmbedAttachments)
                        rKeyPrinter.SetValue("OutlookAttachmentsFile", docName + ".nva");

                    // Word errors while printing or closing are swallowed, so the key is still
                    // closed and the options still restored.
                    try
                    {
                        ContentManager.wordApp.Visible = false;
                        document.Application.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;
                        // PrintOutOld is called without arguments, so Word prints with its current
                        // printer and settings.
                        document.PrintOutOld();
                        document.Close();
                        ContentManager.wordApp.Visible = false;
                    }
                    catch { };
                }
                rKeyPrinter.Close();
                // Each option is written back only when it differs from the saved value.
                if (oldOptions.PrintReverse != oldPrintReverse)
                    oldOptions.PrintReverse = oldPrintReverse;
                if (oldOptions.MapPaperSize != oldMapPaperSize)
                    oldOptions.MapPaperSize = oldMapPaperSize;
            }
            catch (Exception e)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "PrintFile: error - " + e.Message);
            }
        }

        #region events/handlers

        /// <summary>
        /// Selection has changed on  a product
        /// </summary>
        /// <param name="sender">the product that triggered the event</param>
        /// <param name="info">the type of the selection: web links, convert links, cross doc ....</param>
        private void SelectedProduct_Refresh(Object sender, string info)
        {
            try
            {
                // The product raises Refresh with the name of the property that changed. Its
                // ProductIndex is used like a tab number, since the handlers index
                // Products[productIndex - 1] and the matching tab.
                productIndex = (sender as ProductData).ProductIndex;

                // Each known property name re-syncs one control through its null-sender path;
                // unknown names are ignored.
                switch (info)
                {
                    case "WebLinks":
                        {
                            WebLinksCheckBox_Click(null, null);
                            break;
                        }
                    case "SelectedPrinter":
                        {
                            PrintersDropDown_SelectionChanged(null, null);
                            break;
                        }
                    case "ConvertLinks":
                        {
                            // ConvertLinks also refreshes the three link check boxes through
                            // ConvertLinksButton_Click.
                            ConvertLinksButton_Click(null, null);
                            break;
                        }
                    case "CrossRefLinks":
                        {
                            CrossRefCheckBox_Click(null, null);
                            break;
                        }
                    case "CrossDocLinks":
                        {
                            CrossDocCheckBox_Click(null, null);
                            break;
                        }
                    case "ConvertStyles":
                        {
                            ConvertStylesCheckBox_Click(null, null);
                            break;
                        }
                    case "ConvertBookmarks":
                        {
                            ConvertBookmarksCheckBox_Click(null, null);
                            break;
                        }
                    case "AddDocInfo":
                        {
                            AddDocInfoCheckBox_Click(null, null);
                            break;
                        }
                    case "AddEmailHeader":
                        {
                            AddEmailHeaderCheckBox_Click(null, null);
                            break;
                        }
                    case "EmbedAttachments":
                        {
                            EmbedAttachments_Click(null, null);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame().GetFileName()), new StackFrame().GetFileLineNumber(), "ERROR", "SelectedProduct_Refresh: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Ribbon load event: takes Outlook's application, saves the settings when it quits and
        /// builds the products' tabs
        /// </summary>
        /// <param name="sender">the ribbon</param>
        /// <param name="e">the event arguments</param>
        private void novaPDFRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            try
            {
                // Quit is reached through the ApplicationEvents_11_Event interface because
                // Application also has a Quit method of the same name.
                application = Globals.ThisAddIn.Application;
                ((Outlook.ApplicationEvents_11_Event)application).Quit += new Outlook.ApplicationEvents_11_QuitEventHandler(ThisAddIn_Quit);
                // Tabs are built on every ribbon load; product data is created only on the first
                // one.
                LoadData();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "novaPDFRibbon_Load: error - " + ex.Message);
            }
        }

        #endregion events/handlers

        /// <summary>
        /// Read data and then populates the ribbon with tabes
        /// </summary>      
        private void LoadData()
        {
            // Created first, so every WriteLog call below reads a fresh monitor.
            ThisAddIn.LogMonitor = new LogRegistryMonitor();
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: start loading data ");

                // managerExisted ends up false only when the manager was created in this call. Only in
                // that case are registry data read and Refresh handlers attached, so a later
                // ribbon load adds tabs without attaching handlers twice.
                bool managerExisted = true;
                //load products only the first time add ins is loaded
                if (ThisAddIn.mngmt == null)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: first load - ProductManagement is null ");

                    // Created once per add-in session; later ribbon loads reuse it and only
                    // rebuild tabs.
                    ThisAddIn.mngmt = new ProductsMngmt();

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: before GetPrintersByProduct ");

                    ThisAddIn.mngmt.GetPrintersByProduct();

                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: after GetPrintersByProduct ");

                    ThisAddIn.loadedProductsRegistryData = false;
                    // Saved false makes ThisAddIn_Quit write the product data on exit.
                    ThisAddIn.Saved = false; //we need to save registry data since there is new data

                    managerExisted = false;
                }

                // With zero products no tab is built, and only the log records it.
                if (ThisAddIn.mngmt != null && ThisAddIn.mngmt.Products != null && ThisAddIn.mngmt.Products.Count > 0)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: found " + ThisAddIn.mngmt.Products.Count + " products");

                    for (int index = 0; index < ThisAddIn.mngmt.Products.Count; index++)
                    {
                        if (!managerExisted) //if it was null before, data has already been loaded
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: first run so read data from registry");

                            //this will populate each product with data read from the registry
                            if (!ThisAddIn.loadedProductsRegistryData)
                                ThisAddIn.mngmt.Products[index].GetProductData();

                            //add event to product
                            ThisAddIn.mngmt.Products[index].Refresh += new ProductData.RefreshHandler(SelectedProduct_Refresh);
                        }

                        // Tab numbers are index + 1: the first product's tab gets OfficeId "1" and
                        // maps back to Products[0].
                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: before adding tab for product " + ThisAddIn.mngmt.Products[index].ProductName);

                        //will populate all the ribbon groups corespondent to the product
                        addTab((index + 1).ToString(), ThisAddIn.mngmt.Products[index]);

                        Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: after adding tab for product " + ThisAddIn.mngmt.Products[index].ProductName);
                    }

                    // Marks the registry data as read once the first pass over all products is
                    // done.
                    if (!ThisAddIn.loadedProductsRegistryData)
                        ThisAddIn.loadedProductsRegistryData = true;
                }
                else
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadData: no product could be found/read");
                }
            }            
            catch (Exception e)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadData: error - " + e.Message);
            }
        }

        #endregion Methods

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is the designer container. It is disposed only on an explicit Dispose
            // call, while base.Dispose runs in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): start");

                this.SuspendLayout();

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after SuspendLayout");

                // 
                // novaPDFRibbon
                //
                this.Name = "novaPDFRibbon";
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after setting name");

                this.RibbonType = "Microsoft.Outlook.Explorer, Microsoft.Outlook.Mail.Compose, Microsoft.Outlook.Mail.Read";
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after setting ribbontype");

                this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.novaPDFRibbon_Load);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after setting Load event");

                this.Close += new EventHandler(NovaPDFRibbon_Close);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after setting close event");

                this.ResumeLayout(false);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "InitializeComponent(): after resume layout");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "InitializeComponent(): error - " + ex.Message);
            }
        }

        #endregion
    }    
}
