using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

//Outlook Object Model
using Microsoft.Office.Interop.Outlook;

//Word Object Model
using Word = Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using OutlookAddIn.Properties;
using NovaPDFUtils.NovaUtil;
using Microsoft.Win32;
using ServiceClient;
using System.Threading;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;

namespace OutlookAddIn
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public partial class novaPDFRibbon
    {
        /// <summary>
        /// Builds one ribbon tab for a product. tabIndex is the 1-based product position as a
        /// string; every handler reads it back from ControlId.OfficeId and subtracts 1 to index
        /// ThisAddIn.mngmt.Products, so it must stay numeric and match the product's position.
        /// </summary>
        public void addTab(string tabIndex, ProductData productData)
        {
            //add the tab
            ribbonTab = Factory.CreateRibbonTab();
            tabGroup = Factory.CreateRibbonGroup();

            // A custom control id is needed so the OfficeId can hold the product index rather than
            // a built-in Office id.
            ribbonTab.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Custom;
            //id use to store product index
            ribbonTab.ControlId.OfficeId = tabIndex;

            ribbonTab.Groups.Add(tabGroup);
            ribbonTab.Label = productData.ProductName;
            // Only these two products get the major version appended to the tab label; other
            // printer products show their bare name.
            if (productData.ProductName == ProductsMngmt.NOVAPDF || productData.ProductName == ProductsMngmt.DOPDF)
            {
                ribbonTab.Label += " " + ThisAddIn.MajorVersion;
            }
            // Control names end in tabIndex so names stay unique across tabs and GetControlByName
            // can find a control for a given product, e.g. "tab2" or "emailDropDown2".
            ribbonTab.Name = "tab" + tabIndex;
            tabGroup.Label = productData.Languages.GetTranslation("555");
            tabGroup.Name = "printersGroup" + tabIndex;


            // With printer buttons hidden, a single Save As PDF button prints to the printer
            // chosen in the drop-down below.
            if (productData.ShowPrintersButtons == false)
            {
                //SaveAs PDF
                tabButton = Factory.CreateRibbonButton();

                tabButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;

                tabButton.Image = Properties.Resources.saveas_pdf_32x32;
                tabButton.Label = productData.Languages.GetTranslation("301");
                tabButton.ScreenTip = productData.Languages.GetTranslation("301");
                tabButton.SuperTip = productData.Languages.GetTranslation("556");
                tabButton.Name = "SaveAsPDFButton" + tabIndex;
                tabButton.ShowImage = true;
                tabButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(saveAsPDFButton_click);
                tabGroup.Items.Add(tabButton);
            }

            // With printer buttons shown, each visible printer gets its own button and no printer
            // drop-down or preferences button is added.
            if (productData.ShowPrintersButtons == true)
            {
                //Printers
                foreach (var printer in productData.Printers)
                {
                    if (printer.IsVisible)
                    {
                        tabButton = Factory.CreateRibbonButton();

                        tabButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;

                        tabButton.Image = Properties.Resources.saveas_pdf_32x32;
                        tabButton.Label = printer.Name;
                        tabButton.ScreenTip = printer.Name;
                        tabButton.SuperTip = productData.Languages.GetTranslation("541", new List<string>() { printer.Name });
                        // This name does not start with "SaveAsPDFButton", so PrinterButton_Click
                        // takes the button label as the selected printer.
                        tabButton.Name = productData.ProductName + "Printer" + printer.Index;
                        tabButton.ShowImage = true;
                        tabButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(PrinterButton_Click);

                        tabGroup.Items.Add(tabButton);
                    }
                }
            }
            else
            {
                //Printers 
                dropDown = Factory.CreateRibbonDropDown();
                dropDown.Name = "printersDropDown" + tabIndex;
                dropDown.SuperTip = productData.Languages.GetTranslation("557");
                dropDown.SizeString = "xxxxxxxxxxxxxxxxxxxx";
                // SelectedItem is read after this block even when Printers is null, so the
                // drop-down is expected to end up with at least one item.
                if (productData.Printers != null)
                {
                    foreach (var printer in productData.Printers)
                    {
                        if (printer.IsVisible)
                        {
                            item = Factory.CreateRibbonDropDownItem();
                            item.OfficeImageId = "FilePrint";
                            item.Label = printer.Name;
                            dropDown.Items.Add(item);
                            // When no visible printer matches the stored name, the drop-down keeps
                            // its default selection and the next line overwrites SelectedPrinter
                            // with that item's label.
                            if (printer.Name.Equals(productData.SelectedPrinter))
                            {
                                dropDown.SelectedItem = item;
                            }
                        }
                    }
                }
                // Keeps the product's selected printer in sync with what the drop-down shows, so a
                // stale or hidden printer name is replaced.
                productData.SelectedPrinter = dropDown.SelectedItem.Label;
                dropDown.SelectionChanged += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(PrintersDropDown_SelectionChanged);
                tabGroup.Items.Add(dropDown);

                //Printer preferences 
                tabButton = Factory.CreateRibbonButton();

                tabButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeRegular;

                tabButton.OfficeImageId = "PrintOptionsMenuWord";
                tabButton.Label = productData.Languages.GetTranslation("558");
                tabButton.SuperTip = productData.Languages.GetTranslation("559");
                tabButton.ScreenTip = productData.Languages.GetTranslation("558");
                tabButton.Name = "PreferencesButton" + tabIndex;
                tabButton.ShowImage = true;
                tabButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(preferencesButton_Click);

                tabGroup.Items.Add(tabButton);
            }

            //add email version
            dropDown = Factory.CreateRibbonDropDown();
            dropDown.Name = "emailDropDown" + tabIndex;
            dropDown.SizeString = "xxxxxxxxxxxxxxxxxxxx";
            dropDown.SuperTip = productData.Languages.GetTranslation("4107");
            item = Factory.CreateRibbonDropDownItem();
            item.OfficeImageId = "FilePrint";
            item.Label = productData.Languages.GetTranslation("4103");
            dropDown.Items.Add(item);

            item = Factory.CreateRibbonDropDownItem();
            item.OfficeImageId = "FilePrint";
            item.Label = productData.Languages.GetTranslation("4104");
            dropDown.Items.Add(item);
            dropDown.SelectionChanged += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(InputDropDown_SelectionChanged);
            tabGroup.Items.Add(dropDown);

            // Every group's dialog launcher opens the settings window; settingsButton_Click uses
            // the group's position in the tab to pick the page to open.
            dialogLauncher = Factory.CreateRibbonDialogLauncher();
            dialogLauncher.SuperTip = productData.Languages.GetTranslation("560");
            tabGroup.DialogLauncher = dialogLauncher;
            tabGroup.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            //HYPERLINKS group
            tabGroup = Factory.CreateRibbonGroup();
            tabGroup.Label = productData.Languages.GetTranslation("561");
            tabGroup.Name = "linksGroup" + tabIndex;
            ribbonTab.Groups.Add(tabGroup);

            //Convert links
            linksToggleButton = Factory.CreateRibbonToggleButton();

            linksToggleButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;

            linksToggleButton.Image = Properties.Resources.convert_links_32x32;
            linksToggleButton.Label = productData.Languages.GetTranslation("562");
            linksToggleButton.ScreenTip = productData.Languages.GetTranslation("562");
            linksToggleButton.SuperTip = productData.Languages.GetTranslation("563");
            linksToggleButton.Name = "ConvertLinksButton" + tabIndex;
            linksToggleButton.ShowImage = true;
            linksToggleButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(ConvertLinksButton_Click);

            linksToggleButton.Checked = productData.ConvertLinks;
            tabGroup.Items.Add(linksToggleButton);

            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("564");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("564");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("565");
            ribbonCheckBox.Name = "webLinksCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.WebLinks;
            // The three link-kind check boxes are enabled only while Convert Links is on;
            // ConvertLinksButton_Click refreshes this state.
            ribbonCheckBox.Enabled = productData.ConvertLinks;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(WebLinksCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("566");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("566");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("567");
            ribbonCheckBox.Name = "crossRefLinksCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.CrossRefLinks;
            ribbonCheckBox.Enabled = productData.ConvertLinks;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(CrossRefCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("568");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("568");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("569");
            ribbonCheckBox.Name = "crossDocLinksCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.CrossDocLinks;
            ribbonCheckBox.Enabled = productData.ConvertLinks;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(CrossDocCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            dialogLauncher = Factory.CreateRibbonDialogLauncher();
            dialogLauncher.SuperTip = productData.Languages.GetTranslation("570");
            tabGroup.DialogLauncher = dialogLauncher;
            tabGroup.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            //STYLES group
            tabGroup = Factory.CreateRibbonGroup();
            tabGroup.Label = productData.Languages.GetTranslation("571");
            tabGroup.Name = "stylesGroup" + tabIndex;
            ribbonTab.Groups.Add(tabGroup);

            //Outlines
            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("576");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("576");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("577");
            ribbonCheckBox.Name = "convertBookmarksCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.ConvertBookmarks;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(ConvertBookmarksCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            //Styles
            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("578");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("578");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("581");
            ribbonCheckBox.Name = "convertStylesCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.ConvertStyles;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(ConvertStylesCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            tabButton = Factory.CreateRibbonButton();
            tabButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeRegular;
            tabButton.OfficeImageId = "QuickStylesSets";
            tabButton.Label = productData.Languages.GetTranslation("580");
            tabButton.ScreenTip = productData.Languages.GetTranslation("580");
            tabButton.SuperTip = productData.Languages.GetTranslation("581");
            tabButton.Name = "ConfigureStylesButton" + tabIndex;
            tabButton.ShowImage = true;
            // Unlike the other buttons, this one is not named "SettingsButton...", so
            // settingsButton_Click opens the settings window on the styles page.
            tabButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            tabGroup.Items.Add(tabButton);

            dialogLauncher = Factory.CreateRibbonDialogLauncher();
            dialogLauncher.SuperTip = productData.Languages.GetTranslation("582");
            tabGroup.DialogLauncher = dialogLauncher;
            tabGroup.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);


            //DOCUMENT PROPERTIES group 
            tabGroup = Factory.CreateRibbonGroup();
            tabGroup.Label = productData.Languages.GetTranslation("583");
            tabGroup.Name = "docGroup" + tabIndex;
            ribbonTab.Groups.Add(tabGroup);

            //add document properties
            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("586");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("586");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("587");
            ribbonCheckBox.Name = "addDocInfoCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.AddDocInfo;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(AddDocInfoCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            //add email header
            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("4105");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("4105");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("4108");
            ribbonCheckBox.Name = "addEmailHeaderCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.AddEmailHeader;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(AddEmailHeaderCheckBox_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            //embed attachments
            ribbonCheckBox = Factory.CreateRibbonCheckBox();
            ribbonCheckBox.Label = productData.Languages.GetTranslation("4106");
            ribbonCheckBox.ScreenTip = productData.Languages.GetTranslation("4106");
            ribbonCheckBox.SuperTip = productData.Languages.GetTranslation("4109");
            ribbonCheckBox.Name = "embedAttachmentsCheck" + tabIndex;
            ribbonCheckBox.Checked = productData.EmbedAttachments;
            ribbonCheckBox.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(EmbedAttachments_Click);
            tabGroup.Items.Add(ribbonCheckBox);

            dialogLauncher = Factory.CreateRibbonDialogLauncher();
            dialogLauncher.SuperTip = productData.Languages.GetTranslation("592");
            tabGroup.DialogLauncher = dialogLauncher;
            tabGroup.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            //ADD-IN SETTINGS group
            tabGroup = Factory.CreateRibbonGroup();
            tabGroup.Label = productData.Languages.GetTranslation("303");
            tabGroup.Name = "settingsGroup" + tabIndex;
            ribbonTab.Groups.Add(tabGroup);

            //settings
            tabButton = Factory.CreateRibbonButton();

            tabButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;

            // Icons are chosen by product name prefix, ignoring case; any other product uses its
            // own icon if it has one, else a generic one.
            if (productData.ProductName.ToLower().StartsWith("novapdf"))
            {
                tabButton.Image = Properties.Resources.driver_settings_32x32;
            }
            else if (productData.ProductName.ToLower().StartsWith("dopdf"))
            {
                tabButton.Image = Properties.Resources.dopdf_driver_settings_32x32;
            }
            else
            {
                if (productData.Icon != null)
                {
                    tabButton.Image = productData.Icon;
                }
                else
                {
                    tabButton.Image = Properties.Resources.addin_settings_32x32;
                }
            }
            tabButton.Label = productData.Languages.GetTranslation("593");
            tabButton.ScreenTip = productData.Languages.GetTranslation("593");
            tabButton.SuperTip = productData.Languages.GetTranslation("542");
            tabButton.Name = "SettingsButton" + tabIndex;
            tabButton.ShowImage = true;
            tabButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            tabGroup.Items.Add(tabButton);

            dialogLauncher = Factory.CreateRibbonDialogLauncher();
            dialogLauncher.SuperTip = productData.Languages.GetTranslation("542");
            tabGroup.DialogLauncher = dialogLauncher;
            tabGroup.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(settingsButton_Click);

            // The tab is added to the ribbon only after all groups are filled in.
            Tabs.Add(ribbonTab);
        }

        /// <summary>
        /// Called when Embed Attachments check box is clicked
        /// </summary>
        private void EmbedAttachments_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // A null sender means the call came from code, not from a click. The control is then
            // refreshed from the stored setting of the product in the shared productIndex field,
            // which the caller must set first.
            if (sender != null)
            {
                int productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].EmbedAttachments = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                // The field productIndex is used here; the local declared in the other branch does
                // not exist in this scope.
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "embedAttachmentsCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].EmbedAttachments;
                }
            }
        }

        /// <summary>
        /// Called when a print button is clicked
        /// </summary>
        private void PrinterButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Clears a cancel flag left over from an earlier job, since PrintEmail checks it
            // between every step.
            ProgressWindow.Cancelled = false;
            released = false;
            int productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
            // Reads the input kind (whole message or selected text) from this tab's email
            // drop-down so the choice that applies belongs to the clicked tab.
            PDFInput = (SaveInput)((GetControlByName(productIndex - 1, PRINTERS_GROUP_INDEX, "emailDropDown" + productIndex) as Microsoft.Office.Tools.Ribbon.RibbonDropDown).SelectedItemIndex);

            //Get current product data.
            ProductData productData = ThisAddIn.mngmt.Products[productIndex - 1];
            //Selecting current printer

            object selectedObj = application.ActiveWindow();

            // Only printer buttons carry a printer name as their label; the Save As PDF button
            // keeps the printer already selected in the drop-down.
            if ((sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Name.Equals("SaveAsPDFButton" + productIndex) == false)
            {
                productData.SelectedPrinter = (sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Label;
            }
            // Fresh lists per click; PrintEmail finds its progress window at position index - 1,
            // so windows and threads must be added in the same order as the job indexes.
            progressWindows = new List<ProgressWindow>();
            progressThreads = new List<Thread>();
            //Email print
            if (selectedObj is Inspector)
            {
                inspector = selectedObj as Inspector;
                // Selected-text mode needs a non-empty selection (End > Start); otherwise an error
                // is shown and nothing is printed.
                if (PDFInput == SaveInput.SelectedText && ((inspector.WordEditor as Word.Document).Application.Selection == null || (inspector.WordEditor as Word.Document).Application.Selection.End <= (inspector.WordEditor as Word.Document).Application.Selection.Start))
                {
                    MessageBox.Show(productData.Languages.GetTranslation("4121"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    //Load styles.
                    if (LoadStyles(true))
                    {
                        currentItem = (inspector.CurrentItem as MailItem);
                        try
                        {
                            // Word interop runs on its own STA thread. ShowProgressWindow blocks
                            // on ShowDialog, and PrintEmail takes the window from the list that
                            // ShowProgressWindow fills.
                            Thread t = new Thread(() => PrintEmail(productData, (inspector.WordEditor as Word.Document), currentItem, 1, 1));
                            progressThreads.Add(t);
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                            ShowProgressWindow(productData, currentItem.Subject);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            //Multiple emails print
            else
            {
                explorer = selectedObj as Explorer;
                try
                {
                    Selection selection = explorer.Selection;
                    // An empty selection does nothing and shows no message.
                    if (selection.Count > 0)
                    {
                        int newCount = 0;
                        for (int i = 1; i <= selection.Count; i++)
                        {
                            if (selection[i] is MailItem)
                            {
                                currentItem = (selection[i] as MailItem);
                                inspector = currentItem.GetInspector;
                                // Copies of the loop values are captured so each thread lambda
                                // keeps its own message, document and index instead of the values
                                // from the last pass.
                                int idx = i;
                                Word.Document doc = (inspector.WordEditor);
                                MailItem mail = currentItem;
                                // In selected-text mode a message is printed only if the current
                                // selection, with line breaks and spaces removed, appears in that
                                // message's body. This is how the selection is tied to one of
                                // several selected messages.
                                if (PDFInput != SaveInput.SelectedText || ((inspector.WordEditor as Word.Document).Application.Selection != null && (inspector.WordEditor as Word.Document).Application.Selection.End > (inspector.WordEditor as Word.Document).Application.Selection.Start && currentItem.Body.Replace("\r\n", "").Replace("\r", "").Replace(" ", "").Contains((inspector.WordEditor as Word.Document).Application.Selection.Text.Replace("\r\n", "").Replace("\r", "").Replace(" ", ""))))
                                {
                                    //Load styles.
                                    if (LoadStyles(false))
                                    {
                                        try
                                        {
                                            // totalIndex is selection.Count, which counts every
                                            // selected item including ones skipped here, so the
                                            // last-job check in PrintEmail may never match when
                                            // items are skipped.
                                            Thread t = new Thread(() => PrintEmail(productData, doc, mail, idx, selection.Count));
                                            progressThreads.Add(t);
                                            t.SetApartmentState(ApartmentState.STA);
                                            t.Start();
                                            ShowProgressWindow(productData, mail.Subject);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                        newCount++;
                                    }
                                }
                            }
                        }
                        // Shown when none of the selected items qualified, for example no mail
                        // items or no match for the selected text.
                        if (newCount == 0)
                        {
                            MessageBox.Show(productData.Languages.GetTranslation("4121"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The message is kept for the debugger only; the user always sees the same
                    // translated error.
                    string message = exc.Message;
                    MessageBox.Show(productData.Languages.GetTranslation("4122"), productData.Languages.GetTranslation("301") + " - " + productData.SelectedPrinter, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Runs one print job on a worker thread. index is the 1-based job number and is used both
        /// for the progress window and for the printer switch on the first and last job.
        /// </summary>
        private void PrintEmail(ProductData productData, Word.Document doc, MailItem mail, int index, int totalIndex)
        {
            // The lock makes jobs from several selected messages run one at a time, because they
            // share contentManager, saveFile, the print events and the Word instance.
            lock (printLock)
            {
                if (!ProgressWindow.Cancelled)
                {
                    try
                    {
                        progressWindows[index - 1].WindowVisibility = System.Windows.Visibility.Visible;
                        progressWindows[index - 1].DocSubject = mail.Subject;
                        progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4112");
                        // Progress values are not increasing: 3, 7, then 5 for styles, 40, 50, 80,
                        // 90 and 100.
                        progressWindows[index - 1].ProgressValue = 3;
                        contentManager = new ContentManager(doc, mail, productData.AddEmailHeader, PDFInput, index, progressWindows[index - 1]);
                        //Add document properties.
                        if (productData.AddDocInfo && !ProgressWindow.Cancelled)
                        {
                            contentManager.GetDocumentProperties();
                        }
                        progressWindows[index - 1].ProgressValue = 7;
                        if (!ProgressWindow.Cancelled)
                        {
                            if (productData.ConvertStyles)
                            {
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4113");
                                progressWindows[index - 1].ProgressValue = 5;
                                // Style conversion with no configured styles only shows a notice;
                                // printing still goes on without headings.
                                if (productData.Styles.Count == 0)
                                {
                                    System.Windows.MessageBox.Show(productData.Languages.GetTranslation("509"), productData.Languages.GetTranslation("501"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                }
                                else
                                {
                                    contentManager.GetDocumentHeadings(productData.Styles, ProgressWindow.Cancelled);
                                }
                            }
                        }
                        if (!ProgressWindow.Cancelled)
                        {
                            if (productData.ConvertBookmarks)
                            {
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4114");
                                progressWindows[index - 1].ProgressValue = 40;
                                contentManager.GetDocumentBookmarks(ProgressWindow.Cancelled);
                            }
                        }
                        if (!ProgressWindow.Cancelled)
                        {
                            //Add links.
                            if (productData.ConvertLinks && (productData.CrossRefLinks || productData.CrossDocLinks || productData.WebLinks))
                            {
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4115");
                                progressWindows[index - 1].ProgressValue = 50;
                                contentManager.GetDocumentHyperlinks(productData.CrossRefLinks, productData.CrossDocLinks, productData.WebLinks, productData.ChangeFileExt, productData.OpenInNewTab, ProgressWindow.Cancelled);
                            }
                            //Add cross-document links (for cross-reference fields).
                            if (productData.ConvertLinks && productData.CrossDocLinks)
                            {
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4116");
                                progressWindows[index - 1].ProgressValue = 80;
                                contentManager.GetDocumentCrossReferences(ProgressWindow.Cancelled);
                            }
                        }
                        //Save additional content.
                        string saveFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF\\OfficeAddins\\Outlook\\";
                        if (!ProgressWindow.Cancelled)
                        {
                            if (!Directory.Exists(saveFolder))
                            {
                                Directory.CreateDirectory(saveFolder);
                            }
                            if (productData.EmbedAttachments)
                            {
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("4117");
                                progressWindows[index - 1].ProgressValue = 90;
                                contentManager.GetAttachments(mail, saveFolder, ProgressWindow.Cancelled);
                            }
                        }

                        //Save interactive objects.
                        saveFile = contentManager.DocName;
                        // An empty document name skips writing and printing, but the printer reset
                        // below still runs.
                        if (saveFile.Length > 0)
                        {
                            if (!ProgressWindow.Cancelled)
                            {
                                // Drops everything from the first dot, e.g. "Report.v2.docx"
                                // becomes "Report", then the folder path is put in front; .nvi and
                                // .nva are appended later.
                                int p = saveFile.IndexOf('.');
                                if (p > 0)
                                {
                                    saveFile = saveFile.Substring(0, p);
                                }
                                saveFile = saveFolder + saveFile;
                                ContentWriter contentWriter = new ContentWriter();
                                // Bookmarks and styles both add outline entries, so either flag
                                // turns on the outline part of the file.
                                contentWriter.SaveContent(saveFile + ".nvi", contentManager.docProp, productData.ConvertLinks, productData.ConvertBookmarks || productData.ConvertStyles, productData.AddDocInfo);
                                if (productData.EmbedAttachments)
                                {
                                    contentWriter.SaveAttachments(saveFile + ".nva", contentManager.docProp.Attachments);
                                }
                                progressWindows[index - 1].DescriptionLabel = productData.Languages.GetTranslation("530");
                                progressWindows[index - 1].ProgressValue = 100;
                            }
                            if (!ProgressWindow.Cancelled)
                            {
                                //Set default printer.
                                if (index == 1 && ThisAddIn.DefaultPrinter != productData.SelectedPrinter)
                                {
                                    PrinterUtils.SetDefaultPrinter(productData.SelectedPrinter);
                                }
                                // The events must exist before printing starts so a signal sent
                                // while the file is saved is not missed.
                                CreatePrintEvent(productData);
                                PrintFile(productData, saveFile, ContentManager.document);

                                // Waits up to 60 seconds (60000 ms) for the printer to signal
                                // saved, cancelled or failed. A timeout goes on the same way as a
                                // signal.
                                WaitForMultipleObjects(3, new IntPtr[3] { printEvent, filePrintCancelEvent, filePrintErrorEvent }, false, 60000);
                                CloseHandle(printEvent);
                                CloseHandle(filePrintCancelEvent);
                                CloseHandle(filePrintErrorEvent);
                            }
                            // A name starting with a backslash is a network printer; the extra
                            // second leaves time for the job to finish before Word quits.
                            if (productData.SelectedPrinter.StartsWith("\\"))
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            try
                            {
                                ContentManager.wordApp.Visible = false;
                                ContentManager.wordApp.ScreenUpdating = false;
                                ContentManager.wordApp.ShowWindowsInTaskbar = false;
                                ContentManager.wordApp.Application.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
                                ContentManager.wordApp.Quit(true);
                            }
                            catch (Exception ex)
                            {
                                string m = ex.Message;
                            }

                            ContentManager.DeleteTempFiles();
                        }
                        //Reset default printer.
                        if (index == totalIndex && ThisAddIn.DefaultPrinter != productData.SelectedPrinter)
                        {
                            PrinterUtils.SetDefaultPrinter(ThisAddIn.DefaultPrinter);
                        }
                    }
                    catch (Exception ex)
                    {
                        string m = ex.Message;
                        // On any failure the temp files are removed, Word is closed and the thread
                        // at position index is aborted. index is 1-based, so this points at the
                        // thread of the next job, or past the end of the list for the last one.
                        ReleaseUsedObjects(index);
                    }
                }
            }
        }

        /// <summary>
        /// Creates print complete events.
        /// </summary>
        private void CreatePrintEvent(ProductData productData)
        {
            //Get current user session id.
            uint printSessionId = 0;
            // The session id is part of the event names so add-ins in different user sessions do
            // not share print events.
            Process printProcess = Process.GetCurrentProcess();
            ProcessIdToSessionId((uint)printProcess.Id, out printSessionId);
            // The printer signals events named "<printer>_NOVAPDF_EVENT_FILE_SAVED_<session>" and
            // the matching CANCELED and ERROR names, e.g. "novaPDF_NOVAPDF_EVENT_FILE_SAVED_1".
            string eventPrintName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_SAVED_" + printSessionId.ToString();
            string eventPrintCancelName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_CANCELED_" + printSessionId.ToString();
            string eventPrintErrorName = productData.SelectedPrinter + "_NOVAPDF_EVENT_FILE_ERROR_" + printSessionId.ToString();

            //Create global events to wait for printing to be completed.
            printEvent = CreateEvent(IntPtr.Zero, false, false, eventPrintName);
            filePrintCancelEvent = CreateEvent(IntPtr.Zero, false, false, eventPrintCancelName);
            filePrintErrorEvent = CreateEvent(IntPtr.Zero, false, false, eventPrintErrorName);
            ResetEvent(printEvent);
            ResetEvent(filePrintCancelEvent);
            ResetEvent(filePrintErrorEvent);
        }

        /// <summary>
        /// Show progress window.
        /// </summary>
        private void ShowProgressWindow(ProductData productData, string mailSubject)
        {
            // The window starts hidden; PrintEmail shows it when the job's turn comes under the
            // lock.
            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.CancelButton.Content = productData.Languages.GetTranslation("901");
            progressWindow.Title = productData.Languages.GetTranslation("4100");
            progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            progressWindow.Closed += ProgressWindow_Closed;
            progressWindow.DocSubject = mailSubject;
            progressWindow.WindowVisibility = System.Windows.Visibility.Hidden;
            progressWindows.Add(progressWindow);
            // ShowDialog blocks the ribbon handler until this window closes, so the next message's
            // job is only queued after the current window is closed.
            progressWindow.ShowDialog();
            progressWindow.WindowVisibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Hanlder for closing progress window event.
        /// </summary>
        private void ProgressWindow_Closed(object sender, EventArgs e)
        {
            // The released flag makes sure cleanup runs once per cancel, even though closing the
            // other windows raises this handler again for each one.
            if (ProgressWindow.Cancelled && !released)
            {
                released = true;
                // Cleanup gets a 0-based window position, while PrintEmail passes its 1-based
                // index to the same method.
                ReleaseUsedObjects(GetWindowIndex(sender as ProgressWindow));
                CloseOtherWindows(sender as ProgressWindow);
            }
        }

        /// <summary>
        /// Close progress windows which are opened.
        /// </summary>
        private void CloseOtherWindows(ProgressWindow progressWindow)
        {
            if (progressWindows != null && progressWindows.Count > 0)
            {
                for (int i = 0; i < progressWindows.Count; i++)
                {
                    if (progressWindow != progressWindows[i])
                    {
                        try
                        {
                            progressWindows[i].Close();
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the progress window index.
        /// </summary>
        private int GetWindowIndex(ProgressWindow currentWindow)
        {
            // Returns -1 when the window is not in the list; ReleaseUsedObjects then skips
            // aborting a thread.
            if (progressWindows != null && progressWindows.Count > 0)
            {
                for (int i = 0; i < progressWindows.Count; i++)
                {
                    if (progressWindows[i] == currentWindow)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        //Releasing used objects.
        private void ReleaseUsedObjects(int progressThreadIndex)
        {
            try
            {
                // Each step has its own try so one failure does not stop the remaining cleanup.
                if (File.Exists(saveFile))
                {
                    File.Delete(saveFile);
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
            try
            {
                ContentManager.DeleteTempFiles();
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
            if (progressThreadIndex > -1)
            {
                try
                {
                    progressThreads[progressThreadIndex].Abort();
                }
                catch (Exception ex)
                {
                    string m = ex.Message;
                }
            }
            try
            {
                // Quits Word without saving changes.
                ContentManager.wordApp.Quit(false);
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
        }

        ///<summary>
        /// Called when Settings button is pressed.
        /// </summary>
        private void settingsButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: start");
            int tabIndex;
            if (sender is Microsoft.Office.Tools.Ribbon.RibbonButton)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: product index - " + productIndex);
                // Buttons named "SettingsButton..." open the first page; every other button opens
                // the styles page.
                tabIndex = (sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Name.StartsWith("SettingsButton") ? 0 : STYLES_GROUP_INDEX;
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: group index - " + tabIndex);
            }
            else
            {
                // A non-button sender is the group whose dialog launcher was clicked; its position
                // in the tab selects the settings page.
                productIndex = Convert.ToInt32(((((sender as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: product index - " + productIndex);
                tabIndex = ((sender as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).Groups.IndexOf(sender as Microsoft.Office.Tools.Ribbon.RibbonGroup);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: group index - " + tabIndex);
            }
            if (LoadStyles(true))
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: after loading styles");
                // Keeps a copy of the settings so Cancel can undo changes the window makes
                // directly to the product object.
                ProductData productData = new ProductData();
                productData.CopyFrom(ThisAddIn.mngmt.Products[productIndex - 1]);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "settingsButton_Click: before opening Options window");
                settings = new SettingsWindow(ThisAddIn.mngmt.Products[productIndex - 1], tabIndex);
                settings.ShowDialog();
                if (settings.DialogResult == DialogResult.OK)
                {
                    // After OK, each handler is called with a null sender so the ribbon controls
                    // are refreshed from the saved settings of the product in productIndex.
                    ConvertLinksButton_Click(null, null);
                    CrossDocCheckBox_Click(null, null);
                    CrossRefCheckBox_Click(null, null);
                    WebLinksCheckBox_Click(null, null);
                    ConvertBookmarksCheckBox_Click(null, null);
                    ConvertStylesCheckBox_Click(null, null);
                    AddDocInfoCheckBox_Click(null, null);
                    AddEmailHeaderCheckBox_Click(null, null);
                    EmbedAttachments_Click(null, null);
                }
                else
                {
                    //Restore the product data
                    ThisAddIn.mngmt.Products[productIndex - 1].CopyFrom(productData);
                }
                settings.Dispose();
            }
        }

        /// <summary>
        /// Called when Add Email Header check box is clicked.
        /// </summary>
        private void AddEmailHeaderCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].AddEmailHeader = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "addEmailHeaderCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].AddEmailHeader;
                }
            }
        }

        /// <summary>
        /// Called when Add Document Properties check box is clicked.
        /// </summary>
        private void AddDocInfoCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].AddDocInfo = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, DOC_GROUP_INDEX, "addDocInfoCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].AddDocInfo;
                }
            }
        }

        /// <summary>
        /// Called when Convert Styles check box is clicked.
        /// </summary>
        private void ConvertStylesCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].ConvertStyles = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, STYLES_GROUP_INDEX, "convertStylesCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertStyles;
                }
            }
        }

        /// <summary>
        /// Called when Convert Bookmarks check box is clicked.
        /// </summary>
        private void ConvertBookmarksCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].ConvertBookmarks = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, STYLES_GROUP_INDEX, "convertBookmarksCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertBookmarks;
                }
            }
        }

        /// <summary>
        /// Called when Cross-Document links check box is clicked.
        /// </summary>
        private void CrossDocCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].CrossDocLinks = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "crossDocLinksCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].CrossDocLinks;
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                }
            }
        }

        /// <summary>
        /// Called when cross-reference links check box is clicked.
        /// </summary>
        private void CrossRefCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].CrossRefLinks = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "crossRefLinksCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].CrossRefLinks;
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                }
            }
        }

        /// <summary>
        /// Called when hyperlinks check box is clicked.
        /// </summary>
        private void WebLinksCheckBox_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].WebLinks = (sender as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "webLinksCheck" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Checked = ThisAddIn.mngmt.Products[productIndex - 1].WebLinks;
                    (item as Microsoft.Office.Tools.Ribbon.RibbonCheckBox).Enabled = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                }
            }
        }       

        /// <summary>
        /// Called when Convert Links button is clicked
        /// </summary>
        private void ConvertLinksButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Runs for clicks and for refresh calls; both end by updating the link check boxes so
            // their enabled state follows Convert Links.
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonToggleButton).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks = (sender as Microsoft.Office.Tools.Ribbon.RibbonToggleButton).Checked;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, LINKS_GROUP_INDEX, "ConvertLinksButton" + productIndex);
                if (item != null)
                {
                    (item as Microsoft.Office.Tools.Ribbon.RibbonToggleButton).Checked = ThisAddIn.mngmt.Products[productIndex - 1].ConvertLinks;
                }
            }
            CrossDocCheckBox_Click(null, null);
            CrossRefCheckBox_Click(null, null);
            WebLinksCheckBox_Click(null, null);
        }

        /// <summary>
        /// Load styles form current email or the active one.
        /// </summary>
        private bool LoadStyles(bool setInspector)
        {
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "LoadStyles: start loading styles ");
            try
            {
                // Styles are read once and passed to every product, not only the one on the
                // clicked tab.
                if (GetOutlookStyles(setInspector))
                {
                    for (int i = 0; i < ThisAddIn.mngmt.Products.Count; i++)
                    {
                        ThisAddIn.mngmt.Products[i].GetProductStyles(availableStyles, version);
                    }
                }
                else
                {
                    // False comes only from GetOutlookStyles; an exception while loading is logged
                    // and still returns true, so printing goes on.
                    return false;
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "LoadStyles: error loading styles - " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Called when Printer Preferences button is clicked.
        /// </summary>
        private void preferencesButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonButton).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
            try
            {
                PrinterUtils.StartPreferences(IntPtr.Zero, ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(ThisAddIn.mngmt.Products[productIndex - 1].Languages.GetTranslation("503"), ThisAddIn.mngmt.Products[productIndex - 1].Languages.GetTranslation("500"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called when printers drop-down menu selected item is changed.
        /// </summary>
        private void PrintersDropDown_SelectionChanged(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                productIndex = Convert.ToInt32((((((sender as Microsoft.Office.Tools.Ribbon.RibbonDropDown).Parent as Microsoft.Office.Tools.Ribbon.RibbonGroup).Parent as Microsoft.Office.Tools.Ribbon.RibbonTab).ControlId.OfficeId)));
                ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter = (sender as Microsoft.Office.Tools.Ribbon.RibbonDropDown).SelectedItem.Label;
            }
            else
            {
                Microsoft.Office.Tools.Ribbon.RibbonControl item = GetControlByName(productIndex - 1, PRINTERS_GROUP_INDEX, "printersDropDown" + productIndex);
                if (item != null)
                {
                    //loop through all ribbon dropdown items to identified the selected item.
                    foreach (Microsoft.Office.Tools.Ribbon.RibbonDropDownItem i in (item as Microsoft.Office.Tools.Ribbon.RibbonDropDown).Items)
                    {
                        // No matching label leaves the drop-down selection as it was.
                        if (i.Label == ThisAddIn.mngmt.Products[productIndex - 1].SelectedPrinter)
                        {
                            (item as Microsoft.Office.Tools.Ribbon.RibbonDropDown).SelectedItem = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when email input menu selected item is changed.
        /// </summary>
        private void InputDropDown_SelectionChanged(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (sender != null)
            {
                // The cast depends on the order of items in the email drop-down built in addTab.
                PDFInput = (SaveInput)(sender as Microsoft.Office.Tools.Ribbon.RibbonDropDown).SelectedItemIndex;
            }
        }

        /// <summary>
        /// Called when SaveAs PDF button is clicked
        /// </summary>
        private void saveAsPDFButton_click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // The null event args are not used by PrinterButton_Click; the button's name tells the
            // two cases apart.
            PrinterButton_Click(sender, null);
        }

        /// <summary>
        /// Search control by name.
        /// </summary>
        private Microsoft.Office.Tools.Ribbon.RibbonControl GetControlByName(int tabIndex, int groupIndex, string itemName)
        {
            try
            {
                //loop through all controls to identified the selected object.
                foreach (Microsoft.Office.Tools.Ribbon.RibbonControl c in this.Tabs[tabIndex].Groups[groupIndex].Items)
                {
                    if (c.Name.ToLower().Equals(itemName.ToLower()))
                    {
                        return c;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Save products settings when Office application is closing.
        /// </summary>
        private void ThisAddIn_Quit()
        {
            // The Saved flag keeps settings from being written twice when both quit and ribbon
            // close run.
            if (!ThisAddIn.Saved)
            {
                NovaPDFRibbon_Close(null, null);
                ThisAddIn.Saved = true;
            }
        }

        /// <summary>
        /// Save products settings.
        /// </summary>
        private void NovaPDFRibbon_Close(object sender, EventArgs e)
        {
            for (int i = 0; i < ThisAddIn.mngmt.Products.Count; i++)
            {
                ThisAddIn.mngmt.Products[i].SaveProductData(version);
            }
        }

        /// <summary>
        /// Send the print file to printer.
        /// </summary>
        private void PrintFile(ProductData productData, string docName, Word.Document document)
        {
            // Reverse order and paper size mapping are turned off for the print and then put back
            // to the user's values.
            Word.Options options = ContentManager.wordApp.Options;
            bool reverse = options.PrintReverse;
            bool mapSize = options.MapPaperSize;
            options.PrintReverse = false;
            options.MapPaperSize = false;
            //Pass the add-in file names to the printer through the registry.
            string prnKey = "SOFTWARE\\Prilaria\\novaPDF\\Printers\\" + productData.SelectedPrinter + "\\";
            // The printer reads the add-in file names from this per-user key named after the
            // printer, so it must be written before PrintOutOld is called.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(prnKey, true);
            if (rk != null)
            {
                rk.SetValue("OfficeAddinFile", docName + ".nvi");
                if (productData.EmbedAttachments)
                {
                    // Written only when attachments are embedded; a value from an earlier job is
                    // not removed here.
                    rk.SetValue("OutlookAttachmentsFile", docName + ".nva");
                }
                try
                {
                    ContentManager.wordApp.Visible = false;
                    document.Application.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
                    // Print errors are swallowed; PrintEmail then waits on the events until they
                    // signal or time out.
                    document.PrintOutOld();
                    document.Close();
                    ContentManager.wordApp.Visible = false;
                }
                catch
                {
                }
            }
            rk.Close();
            //Restore the Word print options.
            if (options.PrintReverse != reverse)
            {
                options.PrintReverse = reverse;
            }
            if (options.MapPaperSize != mapSize)
            {
                options.MapPaperSize = mapSize;
            }
        }

        /// <summary>
        /// Called when a setting of the selected product is changed to refresh user interface.
        /// </summary>
        private void SelectedProduct_Refresh(object sender, string info)
        {
            // Sets the shared productIndex before calling a handler with a null sender, since
            // those handlers refresh the controls of this product.
            productIndex = (sender as ProductData).ProductIndex;
            //refresh an user interface after committing the settings from options
            if (info == "WebLinks")
            {
                WebLinksCheckBox_Click(null, null);
            }
            else if (info == "SelectedPrinter")
            {
                PrintersDropDown_SelectionChanged(null, null);
            }
            else if (info == "ConvertLinks")
            {
                ConvertLinksButton_Click(null, null);
            }
            else if (info == "CrossRefLinks")
            {
                CrossRefCheckBox_Click(null, null);
            }
            else if (info == "CrossDocLinks")
            {
                CrossDocCheckBox_Click(null, null);
            }
            else if (info == "ConvertStyles")
            {
                ConvertStylesCheckBox_Click(null, null);
            }
            else if (info == "ConvertBookmarks")
            {
                ConvertBookmarksCheckBox_Click(null, null);
            }
            else if (info == "AddDocInfo")
            {
                AddDocInfoCheckBox_Click(null, null);
            }
            else if (info == "AddEmailHeader")
            {
                AddEmailHeaderCheckBox_Click(null, null);
            }
            else if (info == "EmbedAttachments")
            {
                EmbedAttachments_Click(null, null);
            }
        }

        /// <summary>
        /// Loads products settings data.
        /// </summary>
        private void LoadData()
        {
            ThisAddIn.LogMonitor = new LogRegistryMonitor();
            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadData: Addin Initialization");
            // Once mngmt already exists, this is a later ribbon instance: registry data is not
            // reloaded and refresh handlers are not added again, only tabs are built.
            bool isNewNovaProduct = true;
            if (ThisAddIn.mngmt == null)
            {
                //Get/create products.
                ThisAddIn.mngmt = new ProductsMngmt();
                ThisAddIn.mngmt.GetPrintersByProduct();
                ThisAddIn.loadedProductsRegistryData = false;
                ThisAddIn.Saved = false;
                isNewNovaProduct = false;
            }
            if (ThisAddIn.mngmt != null && ThisAddIn.mngmt.Products != null && ThisAddIn.mngmt.Products.Count > 0)
            {
                //Load products tab data.
                for (int i = 0; i < ThisAddIn.mngmt.Products.Count; i++)
                {
                    if (!isNewNovaProduct)
                    {
                        if (!ThisAddIn.loadedProductsRegistryData)
                        {
                            ThisAddIn.mngmt.Products[i].GetProductData();
                        }
                        ThisAddIn.mngmt.Products[i].Refresh += new ProductData.RefreshHandler(this.SelectedProduct_Refresh);
                    }
                    // Tab ids are 1-based; handlers subtract 1 to get back to the product.
                    addTab((i + 1).ToString(), ThisAddIn.mngmt.Products[i]);
                }
                // Registry data is read only once per process, for the first ribbon built.
                if (!ThisAddIn.loadedProductsRegistryData)
                {
                    ThisAddIn.loadedProductsRegistryData = true;
                }
            }
        }
    }
}
