/*
 * Turns an Outlook mail's Word body, or only the text selected in it, into a temporary .doc file
 * in the temp folder. It reopens that file in a separate hidden Word instance, optionally writes a
 * header of mail fields at its top, and then measures page positions for headings, bookmarks,
 * hyperlinks and cross-reference fields, storing them per page in a DocInfo along with mail
 * properties and saved attachment paths. The Word instance, the open document and the temp path
 * are static, so the newest ContentManager replaces them for every instance. The constructor must
 * run first, then InitPages to size docProp.Pages, before any collector that adds to a page;
 * DeleteTempFiles removes the temp file afterwards. Position work funnels through
 * GetNavigationItemsByLine, which measures with GetRangeCoordinates, splits ranges into lines, and
 * builds items with CreateNavigationItem; most methods catch and log their own exceptions instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Outlook;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;//required for sleep
using ServiceClient;//loggers
using Exception = System.Exception;

namespace OutlookAddIn
{      
    public class ContentManager
    {
        /// <summary>
        /// Created once when the type is initialized, so the file name and line number passed to
        /// every log call are those of this initializer, not of the logging method.
        /// </summary>
        private static System.Diagnostics.StackFrame StackFrame = new System.Diagnostics.StackFrame(true);

        /// <summary>
        /// Built at the end of the constructor and filled by the collectors; if the constructor
        /// fails before that point it stays null, and the collectors then throw and log.
        /// </summary>
        public DocInfo docProp;
        /// <summary>
        /// Static, so it is shared by all instances and replaced by each new constructor and by
        /// AddHeader's reopen. It is opened in wordApp, so selections made for measuring happen in
        /// the hidden instance.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Document document;
        /// <summary>
        /// Set only after the header step in the constructor; GetDocumentProperties reads the mail
        /// properties from it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem currentEmail;
        /// <summary>
        /// Static hidden Word instance; if creating it fails, it keeps the value left by an earlier
        /// constructor, or null.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Application wordApp;

        /// <summary>
        /// File name only, without folder, ending in ".doc"; chosen by SetDocName or the "Email"
        /// fallback.
        /// </summary>
        public string DocName;
        /// <summary>
        /// Full path of the working copy; static, so DeleteTempFiles removes only the file of the
        /// most recent constructor.
        /// </summary>
        private static string TempDocName;

        /// <summary>
        /// Creates the hidden Word instance, saves either the selection or the whole doc to the
        /// temp path, reopens that file, optionally prepends the mail header, and prepares docProp.
        /// index is only used for the fallback name. No exception leaves the constructor; failures
        /// are logged and leave fields partly set.
        /// </summary>
        public ContentManager(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Outlook.MailItem mail, bool addEmailHeader, SaveInput input, int index)
        {
            try
            {
                try
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: try initializing word app");
                    // The class id is resolved to a COM type and instantiated, and the result is
                    // cast to Word's Application interface; keeping it invisible and not redrawing
                    // lets later selects and layout queries run out of sight.
                    wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
                    wordApp.Visible = false;
                    wordApp.ScreenUpdating = false;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "ContentManager: error initializing word app " + ex.Message);                
                }

                // SetDocName also moves past names already taken in the temp folder; it leaves
                // DocName empty when the mail has no subject.
                SetDocName(mail, doc);
                // Fallback for a mail without subject: with index 3 the name is "Email3.doc". This
                // name is not checked against existing files.
                if(string.IsNullOrEmpty(DocName))
                    DocName = "Email" + index + ".doc";

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: doc name is: " + DocName);

                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // valid path such as the temp folder plus "Budget.doc".
                TempDocName = Path.GetTempPath() + DocName;

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: temp doc name is: " + TempDocName);

                // SelectedText saves only the selection of the source document; any other input
                // value saves the whole document.
                if (input == SaveInput.SelectedText)
                {
                    bool copiedSuccessfully = false;
                    // The counter starts at -1 and the guard is tries < 10, so there are at most
                    // 11 attempts. With a 500 ms pause after each COM failure, the worst case
                    // waits about 5.5 seconds. If every attempt fails, the last failure reaches
                    // the outer catch, so nothing is opened from TempDocName.
                    int tries = -1;
                    while (!copiedSuccessfully && tries < 10)
                    {
                        tries++;
                        try
                        {
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: printing selected text");
                            // Copies through the clipboard of the source document's Word
                            // application; the paste below into the hidden instance depends on
                            // this copy coming first, and it replaces whatever the clipboard held.
                            doc.Application.Selection.Copy();
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: after creating a copy of the selected text");

                            // A blank document in the hidden instance receives the copy; pasting
                            // into the empty range at position 0 places it at the start.
                            Microsoft.Office.Interop.Word.Document d = wordApp.Documents.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                            object startPos = 0;
                            object endPos = 0;
                            d.Range(ref startPos, ref endPos).Paste();
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: after paste of the selected text into a new document");

                            // Only the file name is set; every other argument is Type.Missing, so
                            // Word's defaults apply whatever slot each variable fills.
                            object saveLocation = TempDocName;
                            object dummyValue = System.Type.Missing;
                            object saveAsFormat = System.Type.Missing;
                            object addToRecentFiles = System.Type.Missing;
                            object embedFonts = System.Type.Missing;
                            object allowSubstitutions = System.Type.Missing;
                            object lockComments = System.Type.Missing;
                            object password = System.Type.Missing;
                            object addToMru = System.Type.Missing;
                            object writePassword = System.Type.Missing;
                            object readOnlyRecommended = System.Type.Missing;
                            object embedLinguisticData = System.Type.Missing;
                            object format = System.Type.Missing;
                            object encoding = System.Type.Missing;
                            object insertLineBreaks = System.Type.Missing;
                            object allowSpaceCjkLatin = System.Type.Missing;
                            // Writes the pasted copy to TempDocName; a COM failure here or in the
                            // copy or paste is retried by the catch below.
                            d.SaveAs2(saveLocation, addToRecentFiles, dummyValue, addToRecentFiles, embedFonts, allowSubstitutions, lockComments, password, addToMru, writePassword, readOnlyRecommended, allowSpaceCjkLatin, saveAsFormat, insertLineBreaks, encoding, embedLinguisticData, format);
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: after save new doc as " + TempDocName);

                            // Ends the retry loop after a complete copy, paste and save.
                            copiedSuccessfully = true;
                        }
                        catch (COMException) when (tries < 10)
                        {
                            // Blocks the calling thread for half a second before the next attempt.
                            Thread.Sleep(500);
                            copiedSuccessfully = false;
                        }
                    }
                }
                else
                {
                    // Whole-document path: the caller's own document is saved under TempDocName,
                    // using the same 11-attempt, 500 ms retry scheme as the selection path.
                    bool savedSuccessfully = false;
                    int tries = -1;
                    while (!savedSuccessfully && tries < 10)
                    {
                        tries++;
                        try
                        {
                            object saveLocation = TempDocName;
                            object dummyValue = System.Type.Missing;
                            object saveAsFormat = System.Type.Missing;
                            object addToRecentFiles = System.Type.Missing;
                            object embedFonts = System.Type.Missing;
                            object allowSubstitutions = System.Type.Missing;
                            object lockComments = System.Type.Missing;
                            object password = System.Type.Missing;
                            object addToMru = System.Type.Missing;
                            object writePassword = System.Type.Missing;
                            object readOnlyRecommended = System.Type.Missing;
                            object embedLinguisticData = System.Type.Missing;
                            object format = System.Type.Missing;
                            object encoding = System.Type.Missing;
                            object insertLineBreaks = System.Type.Missing;
                            object allowSpaceCjkLatin = System.Type.Missing;
                            // As with the selection, only the file name is set; Word then ties the
                            // caller's document to the temp file name.
                            doc.SaveAs2(saveLocation, addToRecentFiles, dummyValue, addToRecentFiles, embedFonts, allowSubstitutions, lockComments, password, addToMru, writePassword, readOnlyRecommended, allowSpaceCjkLatin, saveAsFormat, insertLineBreaks, encoding, embedLinguisticData, format);
                            Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: will print the selected email, saved in " + TempDocName);

                            savedSuccessfully = true;
                        }
                        catch (COMException) when (tries < 10)
                        {
                            Thread.Sleep(500);
                            savedSuccessfully = false;
                        }
                    }
                }

                // The temp file is reopened in the hidden instance so that all later layout
                // queries run there, away from the user's window. If this fails, document is null,
                // never left over from an earlier instance.
                document = null;
                try
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "ContentManager: try opening doc " + TempDocName);
                    object fileName = TempDocName;
                    object confirmConversions = System.Type.Missing;
                    object readOnly = System.Type.Missing;
                    object addToRecentFiles = System.Type.Missing;
                    object passwordDocument = System.Type.Missing;
                    object passwordTemplate = System.Type.Missing;
                    object revert = System.Type.Missing;
                    object writePasswordDocument = System.Type.Missing;
                    object writePasswordTemplate = System.Type.Missing;
                    object format = System.Type.Missing;
                    object encoding = System.Type.Missing;
                    // Opening with visible false keeps the reopened copy hidden like the instance
                    // itself.
                    object visible = false;
                    object openAndRepair = System.Type.Missing;
                    object documentDirection = System.Type.Missing;
                    object noEncodingDialog = System.Type.Missing;
                    object xmlTransform = System.Type.Missing;
                    // The sixteen arguments follow the order of Documents.Open; only the file name
                    // and visibility are set.
                    document = wordApp.Documents.Open(fileName, confirmConversions, readOnly, addToRecentFiles, passwordDocument, passwordTemplate, revert, writePasswordDocument, writePasswordTemplate, format, encoding, visible, openAndRepair, documentDirection, noEncodingDialog, xmlTransform);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "ContentManager:error opening doc " + TempDocName + ". Error :" + ex.Message);
                }

                // The header is written into the reopened copy, so the caller's document is not
                // changed by it.
                if (addEmailHeader)
                    AddHeader(mail);
                currentEmail = mail;

                // Created last, so any failure that reached the outer catch leaves docProp null.
                docProp = new DocInfo();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "ContentManager: general error - " + ex.Message);                
            }
        }

        /// <summary>
        /// Writes the mail fields at the very start of the document, then saves, closes and reopens
        /// the temp file. Each part is inserted at position 0, so parts added later end up higher:
        /// the final top-down order is From, Sent, To, CC, BCC, Subject, the blank line, then the
        /// body.
        /// </summary>
        private void AddHeader(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddHeader: adding header ");

                object startPos = 0;
                object endPos = 0;
                // Inserted before any header line, so after the insertions below it becomes the
                // break between the header block and the original body.
                document.Range(ref startPos, ref endPos).Text = Environment.NewLine;

                // Empty fields are left out entirely rather than written with an empty value.
                if (string.IsNullOrEmpty(mail.Subject) == false)
                    AddHeaderComponent("Subject:  ", mail.Subject);
                if (string.IsNullOrEmpty(mail.BCC) == false)
                    AddHeaderComponent("BCC:  ", mail.BCC);
                if (string.IsNullOrEmpty(mail.CC) == false)
                    AddHeaderComponent("CC:  ", mail.CC);
                if (string.IsNullOrEmpty(mail.To) == false)
                    AddHeaderComponent("To:  ", mail.To);
                // Only mails marked as sent get a date, written with the "f" pattern: long date
                // followed by short time in the current culture.
                if (mail.Sent == true)
                    AddHeaderComponent("Sent:  ", mail.SentOn.ToString("f"));

                // The sender shown prefers the name a mail was sent on behalf of, then the
                // sender's display name.
                string MailFrom = string.Empty;
                if (string.IsNullOrEmpty(mail.SentOnBehalfOfName) == false)
                    MailFrom = mail.SentOnBehalfOfName;
                else
                    if (string.IsNullOrEmpty(mail.SenderName) == false)
                    MailFrom = mail.SenderName;

                // The address is appended in angle brackets unless it is already the whole text:
                // name "Ann" and address "ann@host" give "Ann <ann@host>".
                if (string.IsNullOrEmpty(mail.SenderEmailAddress) == false && MailFrom != mail.SenderEmailAddress)
                    MailFrom += " <" + mail.SenderEmailAddress + ">";

                // With neither name nor address, the SMTP address of the sending account is used,
                // if the mail has one.
                if (string.IsNullOrEmpty(MailFrom) && mail.SendUsingAccount != null)
                        MailFrom = mail.SendUsingAccount.SmtpAddress;

                if (string.IsNullOrEmpty(MailFrom) == false)
                    AddHeaderComponent("From:  ", MailFrom);

                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddHeader: before saving into doc " + TempDocName);       
                // The header changes are written back to the same temp file, so a reader of
                // TempDocName sees the header.
                object saveLocation = TempDocName;
                object dummyValue = System.Type.Missing;
                object saveAsFormat = System.Type.Missing;
                object addToRecentFiles = System.Type.Missing;
                object embedFonts = System.Type.Missing;
                object allowSubstitutions = System.Type.Missing;
                object lockComments = System.Type.Missing;
                object password = System.Type.Missing;
                object addToMru = System.Type.Missing;
                object writePassword = System.Type.Missing;
                object readOnlyRecommended = System.Type.Missing;
                object embedLinguisticData = System.Type.Missing;
                object format = System.Type.Missing;
                object encoding = System.Type.Missing;
                object insertLineBreaks = System.Type.Missing;
                object allowSpaceCjkLatin = System.Type.Missing;
                document.SaveAs2(saveLocation, addToRecentFiles, dummyValue, addToRecentFiles, embedFonts, allowSubstitutions, lockComments, password, addToMru, writePassword, readOnlyRecommended, allowSpaceCjkLatin, saveAsFormat, insertLineBreaks, encoding, embedLinguisticData, format);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddHeader: after saving into doc " + TempDocName);

                object saveChanges = System.Type.Missing;
                object dummyToken = System.Type.Missing;
                object endSessionNow = System.Type.Missing;
                // Close without arguments keeps Word's default handling of unsaved changes; the
                // file was saved just above.
                document.Close(ref saveChanges, ref dummyToken, ref endSessionNow);
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddHeader: after closing doc " + TempDocName); 
          
                object fileName = TempDocName;
                object confirmConversions = System.Type.Missing;
                object readOnly = System.Type.Missing;
                object openAddToRecentFiles = System.Type.Missing;
                object passwordDocument = System.Type.Missing;
                object passwordTemplate = System.Type.Missing;
                object revert = System.Type.Missing;
                object writePasswordDocument = System.Type.Missing;
                object writePasswordTemplate = System.Type.Missing;
                object openFormat = System.Type.Missing;
                object openEncoding = System.Type.Missing;
                object visible = false;
                object openAndRepair = System.Type.Missing;
                object documentDirection = System.Type.Missing;
                object noEncodingDialog = System.Type.Missing;
                object xmlTransform = System.Type.Missing;
                // document now refers to the freshly opened copy in the hidden instance, and later
                // methods work on that object.
                document = wordApp.Documents.Open(fileName, confirmConversions, readOnly, openAddToRecentFiles, passwordDocument, passwordTemplate, revert, writePasswordDocument, writePasswordTemplate, openFormat, openEncoding, visible, openAndRepair, documentDirection, noEncodingDialog, xmlTransform);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "AddHeader: error adding header: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts one line "label text" at position 0 and formats it: the whole line in 10 pt
        /// Segoe UI, black, not underlined or bold, in the Normal style with no spacing around it;
        /// then the label alone is made 12 pt bold.
        /// </summary>
        private void AddHeaderComponent(string field, string text)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "AddHeaderComponent: adding header comp");

                object startPos = 0;
                object endPos = 0;
                // A collapsed range at the start, so the new line goes above everything already in
                // the document, including earlier header lines.
                Microsoft.Office.Interop.Word.Range headerRange = document.Range(ref startPos, ref endPos);
                headerRange.Text = field + text + Environment.NewLine;
                headerRange.Underline = WdUnderline.wdUnderlineNone;
                headerRange.Font.Size = 10;
                headerRange.Font.Name = "Segoe UI";
                headerRange.Font.Color = WdColor.wdColorBlack;
                headerRange.Bold = 0;
                // Style, font and spacing are set on every line so header lines do not inherit
                // formatting from the body text they are inserted before.
                object docStyle = Microsoft.Office.Interop.Word.WdBuiltinStyle.wdStyleNormal;
                headerRange.set_Style(ref docStyle);
                headerRange.ParagraphFormat.SpaceAfter = 0.0f;
                headerRange.ParagraphFormat.SpaceBefore = 0.0f;
                headerRange.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;

                // Only the label is reformatted: for "To:  " the length is 5, so characters 0 to
                // 5, the label with its colon and two spaces, become bold 12 pt.
                object fieldStart = 0;
                object fieldEnd = field.Length;
                headerRange = document.Range(ref fieldStart, ref fieldEnd);
                headerRange.Underline = WdUnderline.wdUnderlineNone;
                headerRange.Font.Size = 12;
                headerRange.Font.Name = "Segoe UI";
                headerRange.Font.Color = WdColor.wdColorBlack;
                headerRange.Bold = 1;
                headerRange.set_Style(ref docStyle);
                headerRange.ParagraphFormat.SpaceAfter = 0.0f;
                headerRange.ParagraphFormat.SpaceBefore = 0.0f;
                headerRange.ParagraphFormat.LineSpacingRule = Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceSingle;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "AddHeaderComponent: error adding header comp: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies subject, author and categories from the mail into docProp; needs a fully built
        /// constructor, since docProp and currentEmail are set only at its end.
        /// </summary>
        public void GetDocumentProperties()
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentProperties: starting");

                // A null subject is stored as an empty string, so docProp.Subject is never null
                // after this line.
                docProp.Subject = !string.IsNullOrEmpty(currentEmail.Subject) ? currentEmail.Subject : string.Empty;
                docProp.Author = !string.IsNullOrEmpty(currentEmail.SenderName) ? currentEmail.SenderName : string.Empty;                
                // Author falls back to the sender's address when the display name is empty.
                if (string.IsNullOrEmpty(docProp.Author))
                    docProp.Author = !string.IsNullOrEmpty(currentEmail.SenderEmailAddress) ? currentEmail.SenderEmailAddress : string.Empty;                
                docProp.Category = !string.IsNullOrEmpty(currentEmail.Categories) ? currentEmail.Categories : string.Empty;                
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentProperties: general error - " + ex.Message);
            }
        }

        /// <summary>
        /// Finds every paragraph in each selected style and stores it as a bookmark at that style's
        /// heading level on the page where it starts. Hits are gathered by document position first
        /// and only then added to the pages, so each page lists headings in reading order whatever
        /// the order of productStyles.
        /// </summary>
        internal void GetDocumentHeadings(List<StyleData> productStyles, bool canceled)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentHeadings: starting collecting headings");

                // Keyed by the hit's start position, which orders headings by place in the
                // document. Add throws on a second heading at the same start, and the catch below
                // then drops every heading collected.
                SortedDictionary<float, Bookmark> sortedHeadings = new SortedDictionary<float, Bookmark>();
                try
                {
                    int counter = 0;
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentHeadings: found headings : " + productStyles.Count.ToString());

                    foreach (StyleData styleData in productStyles)
                    {
                        // Checked once per style and in the search loop; the flag is a value
                        // parameter, so the value it had on entry is the one seen.
                        if (canceled)
                            break;

                        if (styleData.IsSelected)
                        {
                            // A duplicate of the whole content collapsed to its start, so every
                            // style search begins at the top of the document and leaves
                            // document.Content itself untouched.
                            Range range = document.Content.Duplicate;
                            object collapseStart = WdCollapseDirection.wdCollapseStart;
                            range.Collapse(ref collapseStart);

                            Find find = range.Find;
                            try
                            {
                                object styleName = styleData.Name;
                                // A style name the document does not know throws here; that style
                                // is then skipped instead of ending the whole collection.
                                find.set_Style(ref styleName);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            find.Forward = true;

                            // lastStart and previousStart hold the start positions of the two most
                            // recent hits. They let the loop detect when the search stops
                            // advancing or wraps back.
                            long lastStart = 0;
                            long previousStart = 0;
                            object missing = System.Type.Missing;
                            // On a hit, Execute moves range onto the found text; range.Start is
                            // then the heading's position.
                            bool retVal = find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing,
                                                       ref missing, ref missing, ref missing, ref missing, ref missing,
                                                       ref missing, ref missing, ref missing, ref missing, ref missing);
                            lastStart = range.Start;

                            // Stops when a search fails, when positions stop advancing, or on
                            // cancel. With hits at 120 and 480 followed by a return to 120, the
                            // pair goes 0/120, then 120/480, then 480/120, which fails
                            // previousStart < lastStart; lastStart == 0 lets a first hit at the
                            // very start through.
                            while (retVal && (previousStart < lastStart || lastStart == 0) && !canceled)
                            {
                                bool isValidContent = false;
                                string rangeText = range.Text;
                                if (!string.IsNullOrEmpty(rangeText))
                                {
                                    // A hit holding only control characters, such as a lone
                                    // paragraph mark "\r", yields no heading.
                                    for (int i = 0; i < rangeText.Length; i++)
                                    {
                                        if (Char.IsControl(rangeText[i]) == false)
                                        {
                                            isValidContent = true;
                                            break;
                                        }
                                    }

                                    if (isValidContent)
                                    {
                                        // With the Bookmark type the range is never split into
                                        // lines, so at most one item comes back per hit.
                                        List<NavigationItem> navigationItems = GetNavigationItemsByLine(range, NavigationItemType.Bookmark, false);
                                        if (navigationItems != null && navigationItems.Count > 0)
                                        {
                                            foreach(Bookmark bookmark in navigationItems)
                                            {
                                                bookmark.Level = styleData.HeadingLevel;
                                                // Keyed by the hit's start, not the bookmark's
                                                // measured position, so order follows the text even
                                                // across columns.
                                                sortedHeadings.Add(range.Start, bookmark);
                                            }
                                        }
                                    }

                                    // Collapsing to the end makes the next Execute search after
                                    // this hit instead of finding it again.
                                    object collapseEnd = WdCollapseDirection.wdCollapseEnd;
                                    range.Collapse(ref collapseEnd);
                                    retVal = find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing,
                                                          ref missing, ref missing, ref missing, ref missing, ref missing,
                                                          ref missing, ref missing, ref missing, ref missing, ref missing);

                                    // No movement after a search means the same hit came back;
                                    // breaking here prevents an endless loop on it.
                                    if (range.Start == lastStart)
                                        break;
                                    previousStart = lastStart;
                                    lastStart = range.Start;
                                }
                            }
                        }
                        counter++;
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentHeadings: error collecting headings - " + ex.Message);
                    // Any failure during collection discards every partial result, so no heading
                    // list is half-filled.
                    sortedHeadings.Clear();
                }

                foreach (var heading in sortedHeadings)
                {
                    // Page numbers are 1-based and Pages is 0-based; a page number outside the
                    // list initialized by InitPages throws, and the outer catch logs it and stops
                    // adding the rest.
                    docProp.Pages[heading.Value.PageNumber - 1].Bookmarks.Add(heading.Value);
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentHeadings: general error - " + ex.Message);
            }
        }

        /// <summary>
        /// Adds every bookmark of the document body, hidden ones included, as a level-0 bookmark
        /// item on its page, in document order.
        /// </summary>
        internal void GetDocumentBookmarks(bool cancelled)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentBookmarks: starting collecting bookmarks");

                Bookmarks bookmarks = document.Bookmarks;
                if (bookmarks != null)
                {
                    Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentBookmarks: found bookmarks: " + bookmarks.Count.ToString());

                    // Hidden bookmarks are listed as well, and sorting by location makes the loop
                    // run in document order.
                    bookmarks.ShowHidden = true;
                    bookmarks.DefaultSorting = WdBookmarkSortBy.wdSortByLocation;
                    int counter = 0;

                    foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in bookmarks)
                    {
                        if (cancelled)
                            break;

                        if (bookmark != null)
                        {
                            Microsoft.Office.Interop.Word.Range bookmarkRange = bookmark.Range;
                            if (bookmarkRange != null)
                            {
                                // Bookmarks in page headers and footers are skipped; continue here
                                // moves on to the next bookmark of the foreach, not just out of
                                // the switch.
                                switch (bookmarkRange.StoryType)
                                {
                                    case WdStoryType.wdPrimaryHeaderStory:
                                        continue;
                                    case WdStoryType.wdPrimaryFooterStory:
                                        continue;
                                    case WdStoryType.wdFirstPageHeaderStory:
                                        continue;
                                    case WdStoryType.wdFirstPageFooterStory:
                                        continue;
                                    case WdStoryType.wdEvenPagesHeaderStory:
                                        continue;
                                    case WdStoryType.wdEvenPagesFooterStory:
                                        continue;
                                    default:
                                        break;
                                }

                                // A bookmark range is measured at its first character only, giving
                                // at most one item.
                                List<NavigationItem> navigationItems = GetNavigationItemsByLine(bookmarkRange, NavigationItemType.Bookmark, false);
                                if (navigationItems != null && navigationItems.Count > 0)
                                {
                                    foreach(Bookmark navigationItem in navigationItems)
                                    {
                                        // Measurement gives only text and position, so the Word
                                        // bookmark's name and level 0 are added here.
                                        navigationItem.Name = bookmark.Name;
                                        navigationItem.Level = 0;
                                        docProp.Pages[navigationItem.PageNumber - 1].Bookmarks.Add(navigationItem);
                                    }
                                }
                            }
                        }
                        counter++;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentBookmarks: error collecting bookmarks - " + ex.Message);
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance; File.Delete on a path that no longer
        /// exists does nothing, while a null path throws and is logged.
        /// </summary>
        internal static void DeleteTempFiles()
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "DeleteTempFiles: try deleting temp file - " + TempDocName);
                System.IO.File.Delete(TempDocName);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "DeleteTempFiles: error deleting temp file " + TempDocName + ". Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Measures a range and returns navigation items of the given type with page and position.
        /// A single-line range or any bookmark gives one item for the whole text; a range spanning
        /// lines gives one item per line, each measured on its own. A null range or any failure
        /// returns the items made so far, possibly none, never null.
        /// </summary>
        private List<NavigationItem> GetNavigationItemsByLine(Range contentRange, NavigationItemType itemType, bool considerShapes)
        {
            List<NavigationItem> navigationItems = new List<NavigationItem>();
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetNavigationItemsByLine: start for item type " + itemType.ToString());

                if (contentRange != null)
                {
                    NavigationItem navigationItem = null;
                    int pageNumber = 0;
                    float top = 0;
                    float left = 0;
                    float bottom = 0;
                    float right = 0;
                    bool isMultilined = false;
                    // Bookmarks only need the top-left point of their first character, so they are
                    // measured and returned as a single item.
                    bool isBookmark = (itemType == NavigationItemType.Bookmark);

                    GetRangeCoordinates(contentRange, isBookmark, considerShapes, ref isMultilined, ref pageNumber, ref top,ref left, ref bottom, ref right);
                    if (isBookmark)
                        isMultilined = false;

                    if (isMultilined == false)
                    {
                        // Empty text, as for a shape anchor or an empty field result, produces no
                        // item.
                        string sText = GetHeadingText(contentRange);
                        if (string.IsNullOrEmpty(sText) == false)
                        {
                            navigationItem = CreateNavigationItem(itemType, sText, pageNumber, top, left, bottom, right);
                            navigationItems.Add(navigationItem);
                        }
                    }
                    else
                    {
                        float nextTop = 0;
                        float nextLeft = 0;
                        float nextBottom = 0;
                        float nextRight = 0;
                        // Every line range is clamped to this end, so the last line never reaches
                        // past the original range.
                        int contentRangeEndChar = contentRange.End;
                        // The first line runs from the range's start to the end of the line it
                        // starts on.
                        Range nextItemRange = GetNextLineRange(contentRange, true, contentRangeEndChar);

                        GetRangeCoordinates(nextItemRange, isBookmark, considerShapes, ref isMultilined, ref pageNumber, ref nextTop, ref nextLeft, ref nextBottom, ref nextRight);
                        // Lines are added while they end above the range's last line. A link over
                        // three lines with bottoms 100, 200 and 300 adds the first two here; the
                        // third, with bottom 300, stops the loop and is added below.
                        while(nextBottom < bottom  && nextItemRange.Text != null)
                        { 
                            string sText = GetHeadingText(nextItemRange);
                            if (string.IsNullOrEmpty(sText) == false)
                            {
                                navigationItem = CreateNavigationItem(itemType, sText, pageNumber, nextTop, nextLeft, nextBottom, nextRight);
                                navigationItems.Add(navigationItem);
                            }

                            nextItemRange = GetNextLineRange(nextItemRange, false, contentRangeEndChar);
                            // Each line's page number is refreshed here, so a range that crosses a
                            // page break puts each line on its own page.
                            GetRangeCoordinates(nextItemRange, isBookmark, considerShapes, ref isMultilined, ref pageNumber, ref nextTop, ref nextLeft, ref nextBottom, ref nextRight);
                        }

                        // The range left when the loop stops is the last line; it is measured by
                        // the final call above and added here.
                        string lastLineText = GetHeadingText(nextItemRange);
                        if (string.IsNullOrEmpty(lastLineText) == false)
                        {
                            navigationItem = CreateNavigationItem(itemType, lastLineText, pageNumber, nextTop, nextLeft, nextBottom, nextRight);
                            navigationItems.Add(navigationItem);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetNavigationItemsByLine: error - " + ex.Message);
            }
            return navigationItems;
        }

        /// <summary>
        /// Gets the page of the range's start and its outer bounds in points: top and left from its
        /// first character, bottom and right from the end of its last character, so bottom is the
        /// vertical position of the line the range ends on. A bookmark needs only its top-left
        /// corner and is never split into lines, so for it bottom and right keep what the caller
        /// passed in and isMultilined is false. Otherwise isMultilined tells whether the range ends
        /// on another line than it starts; the bounds then reach left to the start of its last line,
        /// which begins at the margin. The measurement does not depend on considerShapes, which the
        /// callers measuring links and shape anchors pass as true.
        /// </summary>
        private void GetRangeCoordinates(Microsoft.Office.Interop.Word.Range contentRange, bool isBookmark, bool considerShapes, ref bool isMultilined, ref Int32 pageNumber, ref float top, ref float left, ref float bottom, ref float right)
        {
            try
            {
                // Reset before any work, so a null range or a failure reports a single line.
                isMultilined = false;
                if (contentRange != null)
                {
                    // Page of the range's start, not of its end.
                    pageNumber = GetRangePageNumber(contentRange);
                    GetRawRangeCoordinates(contentRange, isBookmark, ref top, ref left, ref bottom, ref right);

                    // Vertical positions are those of the lines, so an end on another line than the
                    // start reads a different one.
                    if (isBookmark == false && bottom != top)
                    {
                        isMultilined = true;
                        float lastLineTop = 0;
                        // lastLineLeft starts at left, so if measuring the last line fails the
                        // minimum below leaves left unchanged.
                        float lastLineLeft = left;
                        float lastLineBottom = 0;
                        float lastLineRight = 0;
                        // Only the last line's start is measured, because its left edge is all
                        // that is needed to widen the bounds.
                        GetRawRangeCoordinates(GetLastLineRange(contentRange), true, ref lastLineTop, ref lastLineLeft, ref lastLineBottom, ref lastLineRight);
                        if (lastLineLeft < left)
                            left = lastLineLeft;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetRangeCoordinates: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads page-relative positions of the range's first and, unless only the top-left corner
        /// is wanted, last character. Values are written only when the reads succeed; on failure
        /// the ref arguments keep what the caller passed.
        /// </summary>
        private void GetRawRangeCoordinates(Microsoft.Office.Interop.Word.Range contentRange, bool returnOnlyTopLeft, ref float top, ref float left, ref float bottom, ref float right)
        {
            try
            {
                if (contentRange != null)
                {
                    // Both points are taken from the character collection: the start of the first
                    // character and the end of the last one.
                    Microsoft.Office.Interop.Word.Characters chars = contentRange.Characters;
                    Microsoft.Office.Interop.Word.Range firstCharRange = chars.First;
                    Microsoft.Office.Interop.Word.Range lastCharRange = null;

                    // The collapse shrinks firstCharRange to its starting point. The same
                    // applies to lastCharRange below.
                    object oCollapseStart = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart;
                    firstCharRange.Collapse(ref oCollapseStart);
                    if (returnOnlyTopLeft == false)
                    {
                        lastCharRange = chars.Last;
                        object oCollapseEnd = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseEnd;
                        lastCharRange.Collapse(ref oCollapseEnd);
                    }

                    // Body text is measured through the selection of the document's Word
                    // application; other stories, such as headers or text boxes, are queried on
                    // the range directly.
                    if (contentRange.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory)
                    {
                        Microsoft.Office.Interop.Word.Selection selection = null;

                        // Selecting moves the selection in the hidden instance that owns document,
                        // so no method here may rely on the selection staying where it was.
                        firstCharRange.Select();
                        selection = document.Application.Selection;
                        top = selection.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];
                        left = selection.Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToPage];
                        // Moves the selection's end back to 0 once the values are read.
                        selection.End = 0;

                        if (returnOnlyTopLeft == false)
                        {
                            lastCharRange.Select();
                            selection = document.Application.Selection;
                            bottom = selection.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];
                            right = selection.Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToPage];
                            selection.End = 0;
                        }
                    }
                    else
                    {
                        // Other stories are read without selecting, so the selection is left where
                        // it was.
                        top = firstCharRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];
                        left = firstCharRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToPage];

                        if (returnOnlyTopLeft == false)
                        {
                            bottom = lastCharRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];
                            right = lastCharRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToPage];
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetRawRangeCoordinates: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a range from the start of the line holding the end of contentRange to
        /// contentRange's end. Null input gives null; on failure the value reached so far, possibly
        /// null, is returned.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range GetLastLineRange(Microsoft.Office.Interop.Word.Range contentRange)
        {
            Microsoft.Office.Interop.Word.Range lastLineRange = null;
            try
            {
                if (contentRange == null)
                    return null;

                if (contentRange.StoryType == WdStoryType.wdMainTextStory)
                {
                    Microsoft.Office.Interop.Word.Range lastChar = contentRange.Characters.Last;
                    object oCollapseEnd = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseEnd;
                    lastChar.Collapse(ref oCollapseEnd);
                    // From the end point, moving to the previous line and then to the next line
                    // lands on the start of the line that holds that point.
                    lastLineRange = lastChar.GoToPrevious(Microsoft.Office.Interop.Word.WdGoToItem.wdGoToLine).GoToNext(Microsoft.Office.Interop.Word.WdGoToItem.wdGoToLine);
                }
                else
                {
                    // Outside the body, lines are found by walking one line at a time until one
                    // reaches the range's end.
                    int contentRangeEndPos = contentRange.End;
                    lastLineRange = GetNextLineRange(contentRange, true, contentRangeEndPos);
                    while(lastLineRange.End < contentRangeEndPos)
                        lastLineRange = GetNextLineRange(lastLineRange, false, contentRangeEndPos);
                }
                // Trims the last line to the original end, so text after the range on the same
                // line is left out.
                lastLineRange.End = contentRange.End;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetLastLineRange: error - " + ex.Message);
            }
            return lastLineRange;
        }

        /// <summary>
        /// Returns the next line of a range being split. For the first line it starts at the
        /// range's start; otherwise it starts one character past the end of the previous line
        /// range. The result ends before the next line's start or at originalRangeEndCharPosition,
        /// whichever comes first.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range GetNextLineRange(Microsoft.Office.Interop.Word.Range contentRange, bool isFirstLine, int originalRangeEndCharPosition)
        {
            Microsoft.Office.Interop.Word.Range nextLineRange = null;
            try
            {
                if (contentRange == null)
                    return null;

                Microsoft.Office.Interop.Word.Range contentRangeDup = contentRange.Duplicate;
                // The first line begins exactly at the range's own start.
                if (isFirstLine)
                {
                    object oCollapseStart = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart;
                    contentRangeDup.Collapse(ref oCollapseStart);
                }
                else
                {
                    // The previous line range was cut one character short, so moving its end by
                    // one and collapsing lands on the first character of the following line.
                    object wdCharacter = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                    object oOne = (long)1;
                    contentRangeDup.MoveEnd(ref wdCharacter, ref oOne);
                    object oCollapseEnd = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseEnd;
                    contentRangeDup.Collapse(ref oCollapseEnd);
                }

                if (contentRangeDup.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory)
                {
                    // Body text: a link over 100 to 160 with lines starting at 130 and 180 gives
                    // 100 to 129 first; the next call starts at 130, gets 180, and builds 130 to
                    // 179, which the clamp below cuts to 160.
                    int originalLineFirstCharPosition = contentRangeDup.Start;
                    nextLineRange = contentRangeDup.GoToNext(WdGoToItem.wdGoToLine);
                    // A next-line start different from the current point means there is a
                    // following line, so the range runs up to one character before it.
                    if (nextLineRange.Start != originalLineFirstCharPosition)
                    {
                        nextLineRange.Start = originalLineFirstCharPosition;
                        nextLineRange.End = nextLineRange.End - 1;
                    }
                    else
                    {
                        // No line after this point: the range runs to the original end.
                        nextLineRange.End = originalRangeEndCharPosition;
                    }
                }
                else
                {
                    // Outside the body, line breaks are found by measuring characters: the range
                    // grows one character at a time while each next character still has the same
                    // top as the line's start.
                    float nextTop = 0;
                    float nextLeft = 0;
                    float nextBottom = 0;
                    float nextRight = 0;

                    float top = 0;

                    nextLineRange = contentRangeDup;
                    GetRawRangeCoordinates(nextLineRange, true, ref nextTop, ref nextLeft, ref nextBottom, ref nextRight);
                    top = nextTop;

                    Microsoft.Office.Interop.Word.Range nextCharacterRange = nextLineRange.Next(Unit : WdUnits.wdCharacter, Count : 1);
                    GetRawRangeCoordinates(nextCharacterRange, true, ref nextTop, ref nextLeft, ref nextBottom, ref nextRight);
                    while (top == nextTop)
                    {
                        nextLineRange.MoveEnd(WdUnits.wdCharacter, 1);
                        nextCharacterRange = nextCharacterRange.Next(WdUnits.wdCharacter, 1);
                        // Next returns null at the end of the story, which ends the line there.
                        if (nextCharacterRange == null)
                            break;

                        GetRawRangeCoordinates(nextCharacterRange, true, ref nextTop, ref nextLeft, ref nextBottom, ref nextRight);
                    }
                }

                // The clamp keeps the last line inside the original range.
                if(nextLineRange.End > originalRangeEndCharPosition)
                    nextLineRange.End = originalRangeEndCharPosition;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetNextLineRange: error - " + ex.Message);
            }
            return nextLineRange;
        }

        /// <summary>
        /// Page of the range's start; 1 when the range is null or the query fails.
        /// </summary>
        private Int32 GetRangePageNumber(Microsoft.Office.Interop.Word.Range contentRange)
        {
            Int32 pageNumber = 1;
            try
            {
                if(contentRange != null)
                {
                    // Collapsing to the start makes the active end the start point, so the page
                    // reported is where the range begins, not where it ends.
                    Microsoft.Office.Interop.Word.Range contentRangeDup = contentRange.Duplicate;
                    object oCollapseStart = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart;
                    contentRangeDup.Collapse(ref oCollapseStart);
                    pageNumber = contentRangeDup.Information[Microsoft.Office.Interop.Word.WdInformation.wdActiveEndPageNumber];
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetRangePageNumber: error - " + ex.Message);
            }
            return pageNumber;
        }

        /// <summary>
        /// Returns the range text, preceded by its list number when it is in a numbered list: list
        /// string "2.1" and text "Scope" give "2.1 Scope". Returns null when there is neither list
        /// string nor text, or on failure.
        /// </summary>
        private string GetHeadingText(Microsoft.Office.Interop.Word.Range contentRange)
        {
            string text = null;

            try
            {
                if ((contentRange.ListFormat != null) && !string.IsNullOrEmpty(contentRange.ListFormat.ListString))
                {
                    text = contentRange.ListFormat.ListString;
                    if (!string.IsNullOrEmpty(contentRange.Text))
                        text = text + " " + contentRange.Text;
                }
                else if (!string.IsNullOrEmpty(contentRange.Text))
                    text = text + contentRange.Text;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetHeadingText: error - " + ex.Message);
            }

            return text;
        }

        /// <summary>
        /// Builds an item of the requested type with trimmed text and negative coordinates clamped
        /// to 0: a top of -1 becomes 0. An unknown type, or a failure, returns null.
        /// </summary>
        private NavigationItem CreateNavigationItem(NavigationItemType navigationItemType, string text, int pageNumber, float top, float left, float bottom, float right)
        {
            NavigationItem navigationItem = null;
            try
            {
                switch (navigationItemType)
                {
                    case NavigationItemType.Bookmark:
                        {
                            // Bookmarks store only their top-left point; bottom and right are not
                            // kept.
                            navigationItem = new Bookmark
                            {
                                Left = left > 0 ? left : 0.0f,
                                Top = top > 0 ? top : 0.0f,
                                Text = string.IsNullOrEmpty(text) ? string.Empty : text.Trim(),
                                PageNumber = pageNumber,
                                Name = string.Empty,
                                Level = 0
                            };
                            break;
                        }
                    case NavigationItemType.CrossReferenceLink:
                        {
                            // Destination fields start at zero; SetSpecificLinkInfo or
                            // CreateCrossReferenceLinks fill them once the target is known.
                            navigationItem = new CrossReferenceLink
                            {
                                Text = string.IsNullOrEmpty(text) ? string.Empty : text.Trim(),
                                PageNumber = pageNumber,
                                Left = left > 0 ? left : 0.0f,
                                Right = right > 0 ? right : 0.0f,
                                Top = top > 0 ? top : 0.0f,
                                Bottom = bottom > 0 ? bottom : 0.0f,
                                DestinationLeft = 0.0f,
                                DestinationPageNumber = 0,
                                DestinationTop = 0.0f
                            };
                            break;
                        }
                    case NavigationItemType.CrossDocumentLink:
                        {
                            // FilePath starts empty and is set from the analyzed address by
                            // SetSpecificLinkInfo.
                            navigationItem = new CrossDocumentLink
                            {
                                Text = string.IsNullOrEmpty(text) ? string.Empty : text.Trim(),
                                PageNumber = pageNumber,
                                Left = left > 0 ? left : 0.0f,
                                Right = right > 0 ? right : 0.0f,
                                Top = top > 0 ? top : 0.0f,
                                Bottom = bottom > 0 ? bottom : 0.0f,
                                FilePath = string.Empty
                            };
                            break;
                        }
                    case NavigationItemType.InternetLink:
                        {
                            // URI starts empty and is set from the analyzed address by
                            // SetSpecificLinkInfo.
                            navigationItem = new InternetLink
                            {
                                Text = string.IsNullOrEmpty(text) ? string.Empty : text.Trim(),
                                PageNumber = pageNumber,
                                Left = left > 0 ? left : 0.0f,
                                Right = right > 0 ? right : 0.0f,
                                Top = top > 0 ? top : 0.0f,
                                Bottom = bottom > 0 ? bottom : 0.0f,
                                URI = string.Empty
                            };
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "CreateNavigationItem: error - " + ex.Message);
            }
            return navigationItem;
        }

        /// <summary>
        /// Adds every hyperlink of every story type the conversion flags allow as links on their
        /// pages, handling each story type once. A document without hyperlinks returns right after
        /// the count.
        /// </summary>
        public void GetDocumentHyperlinks(bool convertCrossReferenceLinks, bool convertCrossDocumentLinks, bool convertInternetLinks, bool changeFileExtensionToPDF, bool openNewTab, bool cancelled)
        {
            try
            {
                // Counting first lets a document without hyperlinks return before any story is
                // walked; the total is otherwise only logged.
                int allStoryRangeHyperlinkCount = GetHyperlinkCount();
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentHyperlinks: collect hyperlinks - " + allStoryRangeHyperlinkCount.ToString());

                if (allStoryRangeHyperlinkCount == 0)
                    return;

                StoryRanges stories = document.StoryRanges;
                // Tracks story types already handled, so each type's hyperlinks are added once.
                SortedSet<WdStoryType> processedStories = new SortedSet<WdStoryType>();

                foreach (Microsoft.Office.Interop.Word.Range storyRange in stories)
                {
                    // Null stories are skipped; cancelling ends the walk.
                    if (storyRange != null && cancelled == false)
                    {
                        if (processedStories.Contains(storyRange.StoryType) == false)
                        { 
                            GetStoryRangeHyperlinks(storyRange, allStoryRangeHyperlinkCount, convertCrossReferenceLinks, convertCrossDocumentLinks, convertInternetLinks, changeFileExtensionToPDF, openNewTab, cancelled);
                            processedStories.Add(storyRange.StoryType);
                        }
                    }
                    else
                    {
                        if (cancelled)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentHyperlinks: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Sums Hyperlinks.Count over the story ranges, counting each story type once; on failure
        /// the total counted so far is returned.
        /// </summary>
        private int GetHyperlinkCount()
        {
            Int32 allStoryRangeHyperlinkCount = 0;
            try
            {
                StoryRanges storyRanges = document.StoryRanges;
                SortedSet<WdStoryType> processedStories = new SortedSet<WdStoryType>();

                foreach (Microsoft.Office.Interop.Word.Range storyRange in storyRanges)
                {
                    if (storyRange != null && processedStories.Contains(storyRange.StoryType) == false)
                    {
                        allStoryRangeHyperlinkCount += storyRange.Hyperlinks.Count;
                        processedStories.Add(storyRange.StoryType);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetHyperlinkCount: error - " + ex.Message);
            }
            return allStoryRangeHyperlinkCount;
        }

        /// <summary>
        /// Passes a story's hyperlinks on only when it has at least one.
        /// </summary>
        private void GetStoryRangeHyperlinks(Microsoft.Office.Interop.Word.Range storyRange, int allStoryRangeHyperlinkCount, bool convertCrossReferenceLinks, bool convertCrossDocumentLinks, bool convertInternetLinks, bool changeFileExtensionToPDF, bool openNewTab, bool cancelled)
        {
            try
            {
                Microsoft.Office.Interop.Word.Hyperlinks hyperlinks = storyRange.Hyperlinks;
                if (hyperlinks != null && hyperlinks.Count > 0)
                {
                    GetHyperlinks(hyperlinks, storyRange.StoryType, allStoryRangeHyperlinkCount, convertCrossReferenceLinks, convertCrossDocumentLinks, convertInternetLinks, changeFileExtensionToPDF, openNewTab, cancelled);
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetStoryRangeHyperlinks: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the hyperlinks of one story as links to the pages they appear on. Each is classified
        /// by AnalyzeHyperlinkAddress, and those of a kind not converted are skipped. A hyperlink on
        /// text gives one link per line, a hyperlink on a shape one link over the shape. A
        /// cross-reference points to the first line of the bookmark its sub-address names, or to page
        /// 0 at 0,0 when the document has no such bookmark. InitPages must have run first.
        /// </summary>
        private void GetHyperlinks(Microsoft.Office.Interop.Word.Hyperlinks hyperlinks, WdStoryType storyType, int allStoryRangeHyperlinkCount, bool convertCrossReferenceLinks, bool convertCrossDocumentLinks, bool convertInternetLinks, bool changeFileExtensionToPDF, bool openNewTab, bool cancelled)
        {
            try
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetHyperlinks: story " + storyType.ToString() + " holds " + hyperlinks.Count.ToString() + " of " + allStoryRangeHyperlinkCount.ToString() + " hyperlinks");

                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in hyperlinks)
                {
                    if (cancelled)
                        break;

                    string address = string.Empty;
                    NavigationItemType navigationItemType = NavigationItemType.InternetLink;
                    bool skipHyperlink = false;
                    // Classifies the address and builds the target string; skipHyperlink comes
                    // back true when the flags exclude this kind.
                    AnalyzeHyperlinkAddress(hyperlink.Address, hyperlink.SubAddress, convertCrossReferenceLinks, convertCrossDocumentLinks, convertInternetLinks, changeFileExtensionToPDF, openNewTab, ref address, ref navigationItemType, ref skipHyperlink);
                    if (skipHyperlink)
                        continue;

                    // Reading the shape of a hyperlink on text throws, which leaves shape null.
                    Microsoft.Office.Interop.Word.Shape shape = null;
                    try
                    {
                        shape = hyperlink.Shape;
                    }
                    catch (Exception)
                    {
                    }

                    List<NavigationItem> links;
                    if (shape != null)
                        links = new List<NavigationItem> { CreateNavigationItemFromShape(shape, navigationItemType) };
                    else
                        links = GetNavigationItemsByLine(hyperlink.Range, navigationItemType, true);

                    // The destination defaults to page 0 at 0,0 and is computed once per
                    // hyperlink, then shared by all the lines it covers.
                    Int32 destinationPageNumber = 0;
                    float destinationTop = 0;
                    float destinationLeft = 0;
                    // For cross-references address holds the sub-address, the bookmark name;
                    // Exists checks the document before the bookmark is fetched.
                    if (navigationItemType == NavigationItemType.CrossReferenceLink && document.Bookmarks.Exists(address))
                    {
                        object bookmarkName = address;
                        // Only the destination bookmark's first line is used as the target point.
                        List<NavigationItem> destinationBookmark = GetNavigationItemsByLine(document.Bookmarks.Item(ref bookmarkName).Range, NavigationItemType.Bookmark, true);
                        if (destinationBookmark.Count > 0)
                        {
                            destinationPageNumber = destinationBookmark[0].PageNumber;
                            destinationTop = destinationBookmark[0].Top;
                            destinationLeft = destinationBookmark[0].Left;
                        }
                    }

                    foreach (NavigationItem navigationItem in links)
                    {
                        // A shape whose item could not be made gives null here.
                        Link link = navigationItem as Link;
                        if (link == null)
                            continue;

                        SetSpecificLinkInfo(link, navigationItemType, destinationPageNumber, destinationTop, destinationLeft, address);
                        // Each link goes to the page of its own line, using a 1-based page number
                        // against the 0-based Pages list.
                        docProp.Pages[link.PageNumber - 1].Links.Add(link);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetHyperlinks: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Decides the link kind and final target from Word's address and sub-address, or marks the
        /// hyperlink to be skipped. An empty address is a link inside the document; an address
        /// beginning "http", "www" or "mailto" is an internet link; anything else is a link to a
        /// file. The prefix test is case-sensitive.
        /// </summary>
        private void AnalyzeHyperlinkAddress(string address, string subAddress, bool convertCrossReferenceLinks, bool convertCrossDocumentLinks, bool convertInternetLinks, bool changeFileExtensionToPDF, bool openNewTab, ref string strUpdatedAddress, ref NavigationItemType navigationItemType, ref bool skipHyperlink)
        {
            try
            {
                skipHyperlink = false;

                // No address means a jump within the document, which is kept only when
                // cross-references are converted.
                if (string.IsNullOrEmpty(address))
                {
                    if (convertCrossReferenceLinks == false)
                    {
                        skipHyperlink = true;
                        return;
                    }

                    // The sub-address is the bookmark name; when it is empty the caller's address
                    // value is left as passed.
                    if (string.IsNullOrEmpty(subAddress) == false)
                        strUpdatedAddress = subAddress;
                    navigationItemType = NavigationItemType.CrossReferenceLink;
                }
                else
                {
                    // The sub-address becomes an anchor: address "Docs\Plan.docx" with sub-address
                    // "Intro" gives "Docs\Plan.docx#Intro".
                    strUpdatedAddress = address;
                    if (string.IsNullOrEmpty(subAddress) == false)
                        strUpdatedAddress += "#" + subAddress;

                    if (strUpdatedAddress.StartsWith("http") || strUpdatedAddress.StartsWith("www") || strUpdatedAddress.StartsWith("mailto"))
                    {
                        if (convertInternetLinks == false)
                        {
                            skipHyperlink = true;
                            return;
                        }

                        // A bare "www" address gets a scheme so it can be opened as a web address.
                        if (strUpdatedAddress.StartsWith("www"))
                            strUpdatedAddress = "http://" + strUpdatedAddress;

                        navigationItemType = NavigationItemType.InternetLink;
                    }
                    else
                    {
                        if (convertCrossDocumentLinks == false)
                        {
                            skipHyperlink = true;
                            return;
                        }

                        // The extension is changed on the address alone, so the anchor is kept.
                        if (changeFileExtensionToPDF)
                        {
                            // Continuing the example, "Docs\Plan.docx" becomes "Docs\Plan.pdf" and
                            // then "Docs\Plan.pdf#Intro".
                            strUpdatedAddress = address;
                            ChangeFileExtensionToPDF(ref strUpdatedAddress);
                            if (string.IsNullOrEmpty(subAddress) == false)
                                strUpdatedAddress += "#" + subAddress;
                        }

                        // With openNewTab, a file link is stored as an internet link with a file
                        // URI instead of as a document link.
                        if (openNewTab)
                        {
                            navigationItemType = NavigationItemType.InternetLink;

                            if (strUpdatedAddress.StartsWith("file://") == false)
                                strUpdatedAddress = "file://" + strUpdatedAddress;
                            strUpdatedAddress = strUpdatedAddress.Replace("\\", "/");
                        }
                        else
                        {
                            navigationItemType = NavigationItemType.CrossDocumentLink;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "AnalyzeHyperlinkAddress: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces everything from the last dot with ".pdf": "Plan.v2.docx" gives "Plan.v2.pdf",
        /// and a path without a dot simply gets ".pdf" appended.
        /// </summary>
        private void ChangeFileExtensionToPDF(ref string linkedFilePath)
        {
            try
            {
                int dotPartBeginning = linkedFilePath.LastIndexOf('.');
                if(dotPartBeginning > -1)
                    linkedFilePath = linkedFilePath.Substring(0, dotPartBeginning);

                linkedFilePath = linkedFilePath + ".pdf";
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "ChangeFileExtensionToPDF: general error - " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one link item covering a shape's box on the page of its anchor, with empty text;
        /// null when the shape is null or the work fails.
        /// </summary>
        private NavigationItem CreateNavigationItemFromShape(Microsoft.Office.Interop.Word.Shape shape, NavigationItemType navigationItemType)
        {
            NavigationItem navigationItem = null;
            try
            {
                if(shape != null)
                {
                    Int32 pageNumber = 0;
                    float top = 0;
                    float left = 0;
                    float bottom = 0;
                    float right = 0;

                    // Sets the shape in the temp copy to measure from the page edge, so its Top
                    // and Left can be read as page positions.
                    shape.RelativeHorizontalPosition = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage;
                    shape.RelativeVerticalPosition = WdRelativeVerticalPosition.wdRelativeVerticalPositionPage;
                    // If the change did not take, the anchor's text position is measured instead.
                    if (shape.RelativeHorizontalPosition == WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage && shape.RelativeVerticalPosition == WdRelativeVerticalPosition.wdRelativeVerticalPositionPage)
                    {
                        top = shape.Top;
                        left = shape.Left;
                        // Bounds are derived from size: top 100, left 50, height 40 and width 200
                        // give bottom 140 and right 250.
                        bottom = top + shape.Height;
                        right = left + shape.Width;

                        // The page is the one holding the anchor paragraph.
                        pageNumber = GetRangePageNumber(shape.Anchor);
                    }
                    else
                    {
                        bool isMultilined = false;
                        GetRangeCoordinates(shape.Anchor, false, true, ref isMultilined, ref pageNumber, ref top, ref left, ref bottom, ref right);
                    }

                    // The empty text skips the trimming in CreateNavigationItem and still yields
                    // an item, unlike GetNavigationItemsByLine, which drops items without text.
                    navigationItem = CreateNavigationItem(navigationItemType, "", pageNumber, top, left, bottom, right);
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "CreateNavigationItemFromShape: error - " + ex.Message);
            }
            return navigationItem;
        }

        /// <summary>
        /// Stores the analyzed target on the link by kind: URI for internet links, page and point
        /// for cross-references, path for document links. The link must be of the matching class,
        /// or the cast throws and is logged.
        /// </summary>
        private void SetSpecificLinkInfo(Link link, NavigationItemType navigationItemType, Int32 destinationPageNumber, float destinationTop, float destinationLeft, string address)
        {
            try
            {
                switch (navigationItemType)
                {
                    case NavigationItemType.InternetLink:
                        {
                            ((InternetLink)link).URI = address;
                            break;
                        }
                    case NavigationItemType.CrossReferenceLink:
                        {
                            CrossReferenceLink crossReferenceLink = (CrossReferenceLink)link;
                            crossReferenceLink.DestinationPageNumber = destinationPageNumber;
                            crossReferenceLink.DestinationTop = destinationTop;
                            crossReferenceLink.DestinationLeft = destinationLeft;
                            break;
                        }
                    case NavigationItemType.CrossDocumentLink:
                        {
                            ((CrossDocumentLink)link).FilePath = address;
                            break;
                        }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "SetSpecificLinkInfo: general error - " + ex.Message);
            }            
        }

        /// <summary>
        /// Adds the document's cross-reference fields (REF and PAGEREF) as cross-reference links:
        /// each field's result is the source, and the bookmark its code names, as in
        /// " REF _Ref123 \h ", is the destination. A field naming no bookmark of the document is
        /// skipped. InitPages must have run first.
        /// </summary>
        internal void GetDocumentCrossReferences(bool cancelled)
        {
            try
            {
                Microsoft.Office.Interop.Word.Fields fields = document.Fields;
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "TRACE", "GetDocumentCrossReferences: found fields: " + fields.Count.ToString());

                foreach (Microsoft.Office.Interop.Word.Field field in fields)
                {
                    if (cancelled)
                        break;

                    // Only REF and PAGEREF fields are handled; other field types are passed over.
                    if (field.Type != WdFieldType.wdFieldRef && field.Type != WdFieldType.wdFieldPageRef)
                        continue;

                    // The code's first word is the field's name and its second the bookmark's.
                    string[] codeParts = field.Code.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Splitting on spaces with empty entries removed turns " REF _Ref123 \h " into
                    // "REF", "_Ref123" and "\h".
                    if (codeParts.Length < 2 || document.Bookmarks.Exists(codeParts[1]) == false)
                        continue;

                    object bookmarkName = codeParts[1];
                    // field.Result is the range showing the field's displayed text, so the links
                    // cover what the reader sees.
                    CreateCrossReferenceLinks(field.Result, document.Bookmarks.Item(ref bookmarkName).Range, cancelled);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetDocumentCrossReferences: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Makes one cross-reference link per line of sourceRange, all pointing to the first line
        /// of destinationRange, and adds them to their pages. Null ranges return at once; with no
        /// destination item the links point to page 0 at 0,0.
        /// </summary>
        internal void CreateCrossReferenceLinks(Microsoft.Office.Interop.Word.Range sourceRange, Microsoft.Office.Interop.Word.Range destinationRange, bool cancelled)
        {
            try
            {
                if (sourceRange == null || destinationRange == null)
                    return;

                // Measured line by line like hyperlinks, so a reference wrapping over two lines
                // gives two links.
                List<NavigationItem> crossReferenceLinks = GetNavigationItemsByLine(sourceRange, NavigationItemType.CrossReferenceLink, considerShapes : true);
                if (crossReferenceLinks != null && crossReferenceLinks.Count > 0 && cancelled == false)
                {
                    Int32 destinationPageNumber = 0;
                    float destinationTop = 0;
                    float destinationLeft = 0;

                    // Only the destination's first measured item is used, for its page, top and
                    // left.
                    List<NavigationItem> destinationBookmark = GetNavigationItemsByLine(destinationRange, NavigationItemType.Bookmark, considerShapes:true);
                    try 
	                {
                        if (destinationBookmark != null && destinationBookmark.Count > 0)
                        {
                            NavigationItem item = destinationBookmark[0];
                            destinationPageNumber = item.PageNumber;
                            destinationTop = item.Top;
                            destinationLeft = item.Left;
                        }
                        // The list is needed only for those three values, so it is cleared whether
                        // or not reading them succeeded.
                        destinationBookmark.Clear();
	                }
	                catch
	                {
                        destinationBookmark.Clear();
	                }

                    for (int i = 0; i < crossReferenceLinks.Count; i++)
                    {
                        if (cancelled)
                            break;

                        // The items were built with the CrossReferenceLink type, so this cast
                        // yields the link that the destination is written to.
                        CrossReferenceLink link = crossReferenceLinks[i] as CrossReferenceLink;

                        link.DestinationPageNumber = destinationPageNumber;
                        link.DestinationTop = destinationTop;
                        link.DestinationLeft = destinationLeft;

                        Int32 pageNumber = link.PageNumber;
                        // A 1-based page number indexes the 0-based Pages list set up by
                        // InitPages.
                        docProp.Pages[pageNumber - 1].Links.Add(link);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "CreateCrossReferenceLinks: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a file name from the mail subject and leaves DocName unchanged when the mail or
        /// subject is null or empty. "RE: Budget (draft) v1.2" becomes "Budget _draft_ v1_2.doc",
        /// or "Budget _draft_ v1_2 (1).doc", then "(2)" and so on while the name already exists in
        /// the temp folder.
        /// </summary>
        internal void SetDocName(MailItem currentEmail, Microsoft.Office.Interop.Word.Document doc)
        {
            try
            {
                if (currentEmail != null)
                {
                    DocName = currentEmail.Subject;
                    if (!string.IsNullOrEmpty(DocName))
                    {
                        // The subject is cut to 77 characters before prefixes are removed and
                        // ".doc" or a counter is added.
                        if (DocName.Length > 77)
                            DocName = DocName.Substring(0, 77);

                        // The prefix test is case-sensitive, and each call removes one occurrence.
                        DocName = RemoveStringPrefix(DocName, "RE:");
                        DocName = RemoveStringPrefix(DocName, "FW:");

                        // Parentheses become underscores, so the " (n)" counter added below is the
                        // only parenthesized part of the name.
                        DocName = DocName.Replace('(', '_');
                        DocName = DocName.Replace(')', '_');

                        // These characters are not allowed in Windows file names; the dot is
                        // replaced too, so the only dot left is that of ".doc".
                        List<char> forbiddenChars = new List<char>(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '.' });
                        foreach (char item in forbiddenChars)
                            DocName = DocName.Replace(item, '_');

                        // The counter starts at 1 and grows until a name is free in the temp
                        // folder.
                        int count = 1;
                        string newDocName = DocName + ".doc";
                        while (File.Exists(Path.GetTempPath() + newDocName))
                        {
                            newDocName = DocName + " (" + count + ")" + ".doc";
                            count++;
                        }

                        DocName = newDocName;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "SetDocName: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Cuts everything up to and including the first occurrence of text, wherever it is, and
        /// trims spaces: "Notes RE: plan" with "RE:" gives "plan". Without an occurrence the name
        /// is returned unchanged.
        /// </summary>
        private string RemoveStringPrefix(string docName, string text)
        {
            try
            {
                int index = docName.IndexOf(text);
                if (index >= 0)
                    return docName.Substring(index + text.Length).Trim();
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "RemoveStringPrefix: general error - " + ex.Message);
            }
            return docName;
        }

        /// <summary>
        /// Saves each attachment of the mail into saveToDir and records the saved paths in
        /// docProp.Attachments, replacing earlier entries. saveToDir is joined by plain
        /// concatenation, so it must end with a directory separator.
        /// </summary>
        internal void GetAttachments(Microsoft.Office.Interop.Outlook.MailItem mail, string saveToDir, bool cancelled)
        {
            try
            {                
                string path = string.Empty;

                // The list is created when missing and emptied otherwise, so it holds only this
                // call's attachments.
                if (docProp.Attachments == null)
                    docProp.Attachments = new List<string>();
                else
                    if (docProp.Attachments.Count > 0)
                        docProp.Attachments.Clear();

                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mail.Attachments)
                {
                    if (cancelled)
                        break;

                    // The attachment's name is cleaned of characters invalid in file names before
                    // joining it to the folder.
                    path = saveToDir + GetAttachmentFileName(attachment.FileName);
                    attachment.SaveAsFile(path);

                    docProp.Attachments.Add(path);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "GetAttachments: error - " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces each character not allowed in a file name with '_'; null or empty input is
        /// returned as is.
        /// </summary>
        private static string GetAttachmentFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] nameChars = fileName.ToCharArray();
            for (int i = 0; i < nameChars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, nameChars[i]) >= 0)
                    nameChars[i] = '_';
            }
            return new string(nameChars);
        }

        /// <summary>
        /// Selects the whole document in the hidden instance, reads its page count and sizes
        /// docProp.Pages to match. The collectors index Pages by page number, so this must run
        /// after the constructor and before them.
        /// </summary>
        public void InitPages()
        {
            try
            {
                // Selecting the document makes the selection's range span all of it, and the page
                // count is read from that range.
                document.Select();
                Microsoft.Office.Interop.Word.Range wholedoc = document.Application.Selection.Range;
                // Word's count of pages in the document, which becomes the number of entries in
                // docProp.Pages.
                Int32 pagesCount = wholedoc.Information[Microsoft.Office.Interop.Word.WdInformation.wdNumberOfPagesInDocument];
                docProp.InitPages(pagesCount);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(StackFrame.GetFileName()), StackFrame.GetFileLineNumber(), "ERROR", "InitPages: error init pages: " + ex.Message);
            }
        }        
    }
}
