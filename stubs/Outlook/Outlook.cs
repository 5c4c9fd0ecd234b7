// Stand-in for Outlook's object model (host): plain, doing the work from its input. A mail item is
// shown in an inspector whose WordEditor is the Word document holding its body; it keeps its header
// fields and its attachments, which are written out by SaveAsFile. The application's active window
// is the inspector or explorer the host last set (SetActiveWindow), and Quit raises the Quit event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_QuitEventHandler();

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public class Application : ApplicationEvents_11_Event
    {
        private object activeWindow;
        private ApplicationEvents_11_QuitEventHandler quit;

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { quit += value; }
            remove { quit -= value; }
        }

        /// <summary>The Inspector or Explorer in front, as the host set it</summary>
        public object ActiveWindow() { return activeWindow; }

        public void SetActiveWindow(object window) { activeWindow = window; }

        /// <summary>The host quits: the Quit event is raised</summary>
        public void Quit() { quit?.Invoke(); }
    }

    /// <summary>The window of one item, with the Word document that edits it</summary>
    public class Inspector
    {
        public Inspector(Word.Document wordEditor, object currentItem)
        {
            WordEditor = wordEditor;
            CurrentItem = currentItem;
        }

        public Word.Document WordEditor { get; }
        public object CurrentItem { get; }
    }

    /// <summary>The folder window, with the items selected in it</summary>
    public class Explorer
    {
        public Explorer(params object[] selectedItems) { Selection = new Selection(selectedItems); }
        public Selection Selection { get; }
    }

    public class Selection
    {
        private readonly object[] items;
        internal Selection(object[] items) { this.items = items; }
        public int Count => items.Length;
        /// <summary>1-based, like Outlook's collections</summary>
        public object this[int Index] => items[Index - 1];
    }

    /// <summary>An e-mail whose body is the Word document its inspector edits</summary>
    public class MailItem
    {
        public MailItem(Word.Document body) { GetInspector = new Inspector(body, this); }

        public Inspector GetInspector { get; }
        /// <summary>The body's plain text, lines ending in "\r\n"</summary>
        public string Body => GetInspector.WordEditor.Content.Text.Replace("\r", "\r\n");
        public string Subject { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public Account SendUsingAccount { get; set; }
        public string Categories { get; set; }
        public Attachments Attachments { get; } = new Attachments();
    }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }

    public class Attachments : IEnumerable<Attachment>
    {
        private readonly List<Attachment> list = new List<Attachment>();

        /// <summary>Attaches a file with the name and content given (stand-in only)</summary>
        public Attachment Add(string fileName, byte[] content)
        {
            Attachment attachment = new Attachment(fileName, content);
            list.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Attachment
    {
        private readonly byte[] content;
        internal Attachment(string fileName, byte[] content)
        {
            FileName = fileName;
            this.content = content;
        }

        public string FileName { get; }

        /// <summary>Writes the attachment's content to the file</summary>
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, content); }
    }
}
