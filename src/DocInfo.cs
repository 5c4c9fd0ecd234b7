using System;
using System.Collections.Generic;

namespace OutlookAddIn
{
    public class DocInfo
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string LastAuthor { get; set; }
        public string Company { get; set; }
        public string Category { get; set; }
        public string Keywords { get; set; }
        public string Comments { get; set; }
        public List<PageInfo> Pages { get; set; }
        public List<string> Attachments { get; set; }
        public DocInfo()
        {
            Title = string.Empty;
            Subject = string.Empty;
            Author = string.Empty;
            LastAuthor = string.Empty;
            Company = string.Empty;
            Category = string.Empty;
            Keywords = string.Empty;
            Comments = string.Empty;

            Attachments = new List<string>();
        }
        internal void InitPages(int pagesCount)
        {
            try
            {
                Pages = new List<PageInfo>();
                
                if (pagesCount > 0)
                {
                    for (int i = 0; i < pagesCount; i++)
                    {
                        this.Pages.Add(new PageInfo {
                            Bookmarks = new List<Bookmark>(),
                            Links = new List<Link>()
                        });
                    }
                }
            }
            catch(Exception e) // just handling unexpected exceptions
            {
                ServiceClient.Utils.WriteLog(ThisAddIn.LogMonitor.LogModules, ThisAddIn.LogMonitor.ModuleID, ThisAddIn.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame().GetFileName()),
                        new System.Diagnostics.StackFrame().GetFileLineNumber(),
                        "ERROR", $"InitPages: general error - {e.Message}");
#if DEBUG
                throw;
#endif
            }
        }
        public UInt32 GetPropertiesSize()
        {
            return (uint)((Title.Length + Subject.Length + Author.Length + LastAuthor.Length + Company.Length + Category.Length + Keywords.Length + Comments.Length) * 2 + 32);
        }
    }
}
