using ServiceClient;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace OutlookAddIn
{
    /// <summary>
    /// Settings dialog of one product. Its controls write straight into the ProductData it is
    /// given; the caller keeps a copy and restores it unless the result is OK. Pages follow the
    /// ribbon's group order: printers, links, bookmarks and styles, document.
    /// </summary>
    public class SettingsWindow : Form
    {
        private readonly ProductData product;
        private readonly CheckedListBox printersList = new CheckedListBox { Width = 300, Height = 130, CheckOnClick = true };
        private readonly DataGridView stylesGrid = new DataGridView { Width = 460, Height = 170, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };

        /// <summary>
        /// Builds the pages from the product's settings and opens on page pageIndex (the first
        /// page when the index is past the last one).
        /// </summary>
        public SettingsWindow(ProductData productData, int pageIndex)
        {
            product = productData;
            try
            {
                Text = GetText(TranslationConstants.SETTINGS_WINDOW_TITLE);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = MinimizeBox = ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                ClientSize = new System.Drawing.Size(500, 440);

                TabControl tabs = new TabControl { Dock = DockStyle.Fill };

                // printers
                FlowLayoutPanel page = Page(tabs, TranslationConstants.PRINTERS_TAB_HEADER);
                RadioButton saveAsPdfRadio = new RadioButton { Text = GetMnemonicText(TranslationConstants.SHOW_SAVE_AS_PDF), Checked = !product.ShowPrintersButtons, AutoSize = true };
                RadioButton printersRadio = new RadioButton { Text = GetMnemonicText(TranslationConstants.SHOW_PRINTERS_BUTTONS), Checked = product.ShowPrintersButtons, AutoSize = true };
                printersRadio.CheckedChanged += (s, e) => product.ShowPrintersButtons = printersRadio.Checked;
                page.Controls.AddRange(new Control[] { saveAsPdfRadio, printersRadio });
                FillPrinters(0);
                printersList.ItemCheck += (s, e) => product.Printers[e.Index].IsVisible = (e.NewValue == CheckState.Checked);
                FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true };
                FlowLayoutPanel moveButtons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown };
                AddButton(moveButtons, TranslationConstants.UP, DialogResult.None, (s, e) => MovePrinter(-1));
                AddButton(moveButtons, TranslationConstants.DOWN, DialogResult.None, (s, e) => MovePrinter(1));
                row.Controls.AddRange(new Control[] { printersList, moveButtons });
                page.Controls.Add(row);
                AddButton(page, TranslationConstants.PREFERENCES_WITH_SHORTCUT, DialogResult.None, PreferencesButton_Click);

                // links
                page = Page(tabs, TranslationConstants.LINKS_TAB_HEADER);
                CheckBox convertLinks = Check(page, TranslationConstants.CONVERT_LINKS_SHORTCUT, product.ConvertLinks, v => product.ConvertLinks = v);
                CheckBox webLinks = Check(page, TranslationConstants.WEB_LINKS_SHORTCUT, product.WebLinks, v => product.WebLinks = v);
                CheckBox crossRefLinks = Check(page, TranslationConstants.CROSS_REF_LINKS_SHORTCUT, product.CrossRefLinks, v => product.CrossRefLinks = v);
                CheckBox crossDocLinks = Check(page, TranslationConstants.CROSS_DOC_LINKS_SHORTCUT, product.CrossDocLinks, v => product.CrossDocLinks = v);
                Check(page, TranslationConstants.CHANGE_FILE_EXTENSION, product.ChangeFileExt, v => product.ChangeFileExt = v);
                Check(page, TranslationConstants.OPEN_IN_NEW_TAB, product.OpenInNewTab, v => product.OpenInNewTab = v);
                // As on the ribbon, the three link types are enabled only while links are converted.
                EventHandler linkTypes = (s, e) => webLinks.Enabled = crossRefLinks.Enabled = crossDocLinks.Enabled = convertLinks.Checked;
                convertLinks.CheckedChanged += linkTypes;
                linkTypes(null, null);

                // bookmarks and styles
                page = Page(tabs, TranslationConstants.BOOKMARKS_TAB_HEADER);
                Check(page, TranslationConstants.CONVERT_BOOKMARKS_TO_PDF_BOOKMARKS, product.ConvertBookmarks, v => product.ConvertBookmarks = v);
                Check(page, TranslationConstants.CONVERT_STYLES_TO_PDF_BOOKMARKS, product.ConvertStyles, v => product.ConvertStyles = v);
                DataGridViewComboBoxColumn levelColumn = new DataGridViewComboBoxColumn { HeaderText = GetText(TranslationConstants.HEADING_LEVEL), DataPropertyName = "HeadingLevel", ValueType = typeof(uint) };
                for (uint level = 1; level <= 9; level++)
                    levelColumn.Items.Add(level);
                stylesGrid.Columns.AddRange(new DataGridViewColumn[] {
                    new DataGridViewCheckBoxColumn { HeaderText = GetText(TranslationConstants.HEADING), DataPropertyName = "IsSelected", Width = 60 },
                    new DataGridViewTextBoxColumn { HeaderText = GetText(TranslationConstants.NAME), DataPropertyName = "Name", ReadOnly = true, Width = 180 },
                    new DataGridViewTextBoxColumn { HeaderText = GetText(TranslationConstants.TYPE), DataPropertyName = "Type", ReadOnly = true, Width = 100 },
                    levelColumn });
                // Type is shown as STANDARD for a built-in style (0) and CUSTOM otherwise.
                stylesGrid.CellFormatting += (s, e) => { if (e.ColumnIndex == 2 && e.Value is int) { e.Value = GetText((int)e.Value == 0 ? TranslationConstants.STANDARD : TranslationConstants.CUSTOM); e.FormattingApplied = true; } };
                stylesGrid.CurrentCellDirtyStateChanged += (s, e) => stylesGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                stylesGrid.DataSource = product.Styles;
                page.Controls.Add(stylesGrid);
                row = new FlowLayoutPanel { AutoSize = true };
                AddButton(row, TranslationConstants.SELECT_ALL, DialogResult.None, (s, e) => SelectStyles(true));
                AddButton(row, TranslationConstants.CLEAR_ALL, DialogResult.None, (s, e) => SelectStyles(false));
                page.Controls.Add(row);

                // document
                page = Page(tabs, TranslationConstants.DOCUMENT_TAB_HEADER);
                Check(page, TranslationConstants.ADD_DOC_INFO_SHORTCUT, product.AddDocInfo, v => product.AddDocInfo = v);
                Check(page, TranslationConstants.ADD_EMAIL_HEADER_SHORTCUT, product.AddEmailHeader, v => product.AddEmailHeader = v);
                Check(page, TranslationConstants.EMBED_ATTACHMENTS_SHORTCUT, product.EmbedAttachments, v => product.EmbedAttachments = v);

                // header: the product's image and the warning of the page shown
                string[] warnings = { TranslationConstants.PRINTERS_WARNING, TranslationConstants.LINKS_WARNING, TranslationConstants.STYLES_WARNING, TranslationConstants.DOC_WARNING };
                DescriptionHeader header = new DescriptionHeader { ImageSource = product.HeaderImage };
                tabs.SelectedIndexChanged += (s, e) => header.WarningText = GetText(warnings[tabs.SelectedIndex]);
                tabs.SelectedIndex = (pageIndex >= 0 && pageIndex < tabs.TabCount) ? pageIndex : 0;
                header.WarningText = GetText(warnings[tabs.SelectedIndex]);

                FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                CancelButton = AddButton(bottom, TranslationConstants.CANCEL, DialogResult.Cancel, null);
                AcceptButton = AddButton(bottom, TranslationConstants.OK, DialogResult.OK, null);

                // Docked in reverse order of adding: bottom buttons, header on top, pages fill the rest.
                Controls.Add(tabs);
                Controls.Add(new ElementHost { Dock = DockStyle.Top, Height = 70, Child = header });
                Controls.Add(bottom);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SettingsWindow: error - " + ex.Message);
            }
        }

        /// <summary>
        /// A text of the product's language.
        /// </summary>
        private string GetText(string id)
        {
            return product.Languages.GetTranslation(id);
        }

        /// <summary>
        /// A text for a control with a mnemonic: GetTranslation turns '&amp;' into WPF's '_',
        /// which Windows Forms writes as '&amp;'.
        /// </summary>
        private string GetMnemonicText(string id)
        {
            return GetText(id).Replace('_', '&');
        }

        /// <summary>
        /// Adds a page titled with text id and returns the panel its controls go into.
        /// </summary>
        private FlowLayoutPanel Page(TabControl tabs, string id)
        {
            TabPage tabPage = new TabPage(GetText(id));
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(8) };
            tabPage.Controls.Add(panel);
            tabs.TabPages.Add(tabPage);
            return panel;
        }

        /// <summary>
        /// Adds a check box showing value; each change is written through set.
        /// </summary>
        private CheckBox Check(Control parent, string id, bool value, Action<bool> set)
        {
            CheckBox checkBox = new CheckBox { Text = GetMnemonicText(id), Checked = value, AutoSize = true };
            checkBox.CheckedChanged += (s, e) => set(checkBox.Checked);
            parent.Controls.Add(checkBox);
            return checkBox;
        }

        /// <summary>
        /// Adds a button with text id, the dialog result it closes with (None: stays open) and a
        /// click handler.
        /// </summary>
        private Button AddButton(Control parent, string id, DialogResult result, EventHandler click)
        {
            Button button = new Button { Text = GetMnemonicText(id), AutoSize = true, DialogResult = result };
            if (click != null)
                button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Lists the product's printers in their order, each checked when visible, and selects one.
        /// </summary>
        private void FillPrinters(int selected)
        {
            try
            {
                printersList.Items.Clear();
                foreach (PrinterData printer in product.Printers)
                    printersList.Items.Add(printer.Name, printer.IsVisible);
                if (selected < printersList.Items.Count)
                    printersList.SelectedIndex = selected;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "FillPrinters: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Moves the selected printer one place up (-1) or down (1) and renumbers Index 1..n in
        /// the new order, as SaveProductData stores it.
        /// </summary>
        private void MovePrinter(int step)
        {
            try
            {
                int from = printersList.SelectedIndex, to = from + step;
                if (from < 0 || to < 0 || to >= product.Printers.Count)
                    return;
                PrinterData printer = product.Printers[from];
                product.Printers.RemoveAt(from);
                product.Printers.Insert(to, printer);
                for (int i = 0; i < product.Printers.Count; i++)
                    product.Printers[i].Index = i + 1;
                FillPrinters(to);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "MovePrinter: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the preferences of the printer selected in the list (the product's selected
        /// printer when none is).
        /// </summary>
        private void PreferencesButton_Click(object sender, EventArgs e)
        {
            try
            {
                string printerName = printersList.SelectedIndex >= 0 ? product.Printers[printersList.SelectedIndex].Name : product.SelectedPrinter;
                NovaPDFUtils.NovaUtil.PrinterUtils.StartPreferences(Handle, printerName);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PreferencesButton_Click: error printer not available - " + ex.Message);
                MessageBox.Show(this, GetText(TranslationConstants.PRINTER_NOT_AVAILABLE), GetText(TranslationConstants.ERROR), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Selects or clears every style (SELECT_ALL / CLEAR_ALL).
        /// </summary>
        private void SelectStyles(bool selected)
        {
            try
            {
                stylesGrid.EndEdit();
                foreach (StyleData style in product.Styles)
                    style.IsSelected = selected;
                stylesGrid.Refresh();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SelectStyles: error - " + ex.Message);
            }
        }
    }
}
