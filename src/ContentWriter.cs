/*
 * Writes a document's navigation data into one binary file: its properties, each page's bookmarks
 * and links, and three option flags. SaveContent opens the file and writes a header and an offset
 * table, computed up front from the size methods of DocInfo and PageInfo. It then walks the pages
 * through SerializePage, which calls down to the bookmark, navigation-item, link and string
 * writers. Those private writers share the stream and writer fields set by SaveContent, so two
 * overlapping saves on one instance would overwrite each other's fields. Most writers log their
 * own failure and rethrow, so one error can be logged several times on its way up. SaveAttachments
 * separately writes a list of names as lines of text.
 */
namespace OutlookAddIn{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Linq;

    public class ContentWriter
    {
        /// <summary>
        /// Set afresh by every SaveContent call and closed at its end; the Serialize methods write
        /// through writer, so they only work between its creation and that close.
        /// </summary>
        private FileStream stream;
        private BinaryWriter writer;
        /// <summary>
        /// Errors are logged, and the first one is thrown to the caller once the file is closed,
        /// so a partially written file is never taken for a finished one.
        /// </summary>
        public void SaveContent(string fileName, DocInfo docInfo, bool convertLinks, bool convertBookmarks, bool addDocInfo)
        {
            // Holds the failure from the writing block so it can be rethrown after the file is
            // closed.
            Exception error = null;
            try
            {
                // FileMode.Create replaces any existing file of that name, so a failed save leaves
                // a partial file in its place.
                stream = new FileStream(fileName, FileMode.Create);
                writer = new BinaryWriter(stream);
                uint curOffset = 0;
                if (docInfo.Pages != null)
                {
                    // Header: int page count, uint offset of the properties block, then one uint
                    // offset per page; the properties start right after it, at (Count + 2) * 4.
                    // With 2 pages that is 16 bytes.
                    writer.Write(docInfo.Pages.Count);
                    curOffset = (uint)((docInfo.Pages.Count + 2) * 4);
                    writer.Write(curOffset);
                }
                else
                {
                    // Without a page list both header words are 0 and no offset table follows, so
                    // the properties start at byte 8.
                    writer.Write(0);
                    writer.Write(0);
                }
                // The offsets come from GetPropertiesSize and GetSize before anything is written,
                // so they are right only while those sizes equal what WriteDocProperties and
                // SerializePage emit. Example: 100 bytes of properties after a 16-byte header put
                // page 1 at 116, and page 2 at 116 plus page 1's size.
                curOffset += docInfo.GetPropertiesSize();
                if (docInfo.Pages != null)
                {
                    foreach (PageInfo item in docInfo.Pages)
                    {
                        writer.Write(curOffset);
                        curOffset += item.GetSize();
                    }
                }
                WriteDocProperties(docInfo);
                if (docInfo.Pages != null)
                {
                    for (int i = 0; i < docInfo.Pages.Count; i++)
                    {
                        // Pages are numbered from 1 in the file, in the same order as the offset
                        // table.
                        SerializePage(docInfo.Pages[i], i + 1);
                    }
                }
                // The trailer follows the last page and has no offset entry: three uint flags (1
                // or 0), a marker string that BinaryWriter prefixes with its own length in UTF-8,
                // and a zero byte.
                writer.Write(convertLinks ? (uint)1 : (uint)0);
                writer.Write(convertBookmarks ? (uint)1 : (uint)0);
                writer.Write(addDocInfo? (uint)1 : (uint)0);
                writer.Write("nvad01");
                writer.Write(false);

            }
            catch (Exception ex)
            {
                // The failure is only recorded here; the flush and close below still run before it
                // is rethrown.
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveContent: error - " + ex.Message);
                error = ex;
            }
            // Runs even after a failed write so the file handle is released, also when the flush
            // fails; if the stream could not be opened, writer is null and this is only logged.
            try
            {
                try
                {
                    writer.Flush();
                }
                finally
                {
                    writer.Close();
                    stream.Close();
                }
            }catch(Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveContent: error - " + ex.Message);
            }
            // A write error takes precedence; a close error alone is logged but not thrown.
            if (error != null)
                throw error;
        }

        /// <summary>
        /// The eight strings are written in a fixed order that a reader must follow; each carries
        /// its own length, so no separators are needed.
        /// </summary>
        private void WriteDocProperties(DocInfo docInfo)
        {
            SerializeString(docInfo.Title);
            SerializeString(docInfo.Subject);
            SerializeString(docInfo.Author);
            SerializeString(docInfo.LastAuthor);
            SerializeString(docInfo.Company);
            SerializeString(docInfo.Category);
            SerializeString(docInfo.Keywords);
            SerializeString(docInfo.Comments);
            
        }

        /// <summary>
        /// Layout: uint character count, then UTF-16LE bytes each replaced by 255 minus the byte;
        /// "AB" gives 2, then 190 255 189 255. A null string is written as an empty one, as the
        /// size calculations count it.
        /// </summary>
        private void SerializeString(string text)
        {
            try
            {
                text = text ?? string.Empty;
                writer.Write((uint)text.Length);
                if (text.Length > 0)
                {
                    // Encoding.Unicode gives two bytes per char, so a reader takes the prefix
                    // times 2 bytes.
                    byte[] textByte = Encoding.Unicode.GetBytes(text);
                    for (int i = 0; i < textByte.Length; i++)
                    {
                        // Inverts each byte of the fresh array; applying 255 minus the byte again
                        // restores it.
                        textByte[i] = (byte)(255-textByte[i]);
                    }
                    writer.Write(textByte);
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializeString: error - " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Layout: uint page index, a false byte, uint bookmark count and the bookmarks, then uint
        /// link count and, for each link, its uint type followed by SerializeLink's fields. A null
        /// Bookmarks or Links list throws, is logged here and reaches SaveContent.
        /// </summary>
        private void SerializePage(PageInfo page, int indexPage)
        {
            try{
                writer.Write((uint)indexPage);
                bool crc = false;
                writer.Write(crc);
                writer.Write((uint)page.Bookmarks.Count);
                foreach (Bookmark item in page.Bookmarks)
                {
                    SerializeBookmark(item);
                }
                writer.Write((uint)page.Links.Count);
                foreach (Link item in page.Links)
                {
                    // The type comes before the link body so a reader knows which type-specific
                    // tail follows.
                    writer.Write((uint)item.GetLinkType());
                    SerializeLink(item);
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializePage: error - " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Bookmark layout: the shared navigation fields, the name string, then Level in the width
        /// of its declared type.
        /// </summary>
        private void SerializeBookmark(Bookmark bookmark)
        {
            try
            {
                SerializeNavigationItem(bookmark);
                SerializeString(bookmark.Name);
                writer.Write(bookmark.Level);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializeBookmark: error - " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Common head of bookmarks and links: text string, uint page number, then Top and Left in
        /// their declared types.
        /// </summary>
        private void SerializeNavigationItem(NavigationItem item)
        {
            try
            {
                SerializeString(item.Text);
                writer.Write((uint)item.PageNumber);
                writer.Write(item.Top);
                writer.Write(item.Left);
            }
            catch(Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializeNavigationItem: error - " + ex.Message);
                throw;
            }
        }

        private void SerializeLink(Link link)
        {
            try
            {
                // Bottom and Right follow the head's Top and Left, then a tail chosen by type; a
                // type not listed in the switch writes no tail.
                SerializeNavigationItem(link);
                writer.Write(link.Bottom);
                writer.Write(link.Right);
                switch (link.GetLinkType())
                {
                    case NavigationItemType.CrossReferenceLink:
                        SerializeCrossRefLink((link as CrossReferenceLink));
                        break;
                    case NavigationItemType.CrossDocumentLink:
                        SerializeCrossDocumentLink((link as CrossDocumentLink));
                        break;
                    case NavigationItemType.InternetLink:
                        SerializeInternetLink((link as InternetLink));
                        break;
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializeLink: error - " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Cross-reference tail: uint destination page, then destination top and left.
        /// </summary>
        private void SerializeCrossRefLink(CrossReferenceLink link)
        {
            try
            {
                writer.Write((uint)link.DestinationPageNumber);
                writer.Write(link.DestinationTop);
                writer.Write(link.DestinationLeft);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SerializeCrossRefLink: error - " + ex.Message);
                throw;
            }
        }

        private void SerializeCrossDocumentLink(CrossDocumentLink link)
        {
            SerializeString(link.FilePath);
        }

        private void SerializeInternetLink(InternetLink link)
        {
            SerializeString(link.URI);
        }

        /// <summary>
        /// Creates or overwrites a UTF-16 text file with one entry per line; the using blocks close
        /// it even when a write fails, and the error is logged and rethrown. An empty list gives a
        /// file with no lines, and a null list throws after the file is created.
        /// </summary>
        internal void SaveAttachments(string filePath, List<string> attachments)
        {
            try
            {
                using (var file = System.IO.File.Create(filePath))
                using (var sw = new System.IO.StreamWriter(file, Encoding.Unicode))
                {
                    foreach (var item in attachments)
                    {
                        sw.WriteLine(item);
                    }
                }
            }catch(Exception ex)
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveAttachments: error - " + ex.Message);
                throw;
            }
        }


    }
}
