// Saving as PDF: an e-mail taken through ContentManager in PrintEmail's order and written by
// ContentWriter; then the rules the job rests on. Expected positions come from the Word stand-in's
// fixed layout: margins 72, line height 15, char width 6, 43 lines a page, so a character on
// document line L (0-based) at column C sits at top 72 + (L % 43) * 15, left 72 + C * 6, page L / 43 + 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using OutlookAddIn;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>
/// Tests in one xUnit collection run one at a time, so the shared statics named here are never
/// touched by two tests at once.
/// </summary>
[Collection("AddIn statics")] // ThisAddIn.LogMonitor, ContentManager's static wordApp/document/temp name, the clipboard
public class ContentTests
{
    /// <summary>
    /// Invokes a member by name whatever its visibility; a Type target calls a static with a null
    /// instance. GetMethod takes the name alone, so an overloaded name throws
    /// AmbiguousMatchException. When an object[] is passed as args, it becomes the params array
    /// itself, so ref and out results are written back into it (used at 208).
    /// </summary>
    static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        MethodInfo method = type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        return method.Invoke(target is Type ? null : target, args);
    }

    /// <summary>
    /// wordApp is static, so each manager gets a fresh application here, and CleanUp quits it
    /// again.
    /// </summary>
    static ContentManager NewManager(Word.Document doc, Outlook.MailItem mail, bool header, SaveInput input, int index)
    {
        ContentManager.wordApp = new Word.Application();
        return new ContentManager(doc, mail, header, input, index);
    }

    /// <summary>
    /// Anything still needed from ContentManager.document must be read before this call closes it
    /// (see 181 and 254).
    /// </summary>
    static void CleanUp()
    {
        ContentManager.document.Close();
        ContentManager.wordApp.Quit(true);
        Call(typeof(ContentManager), "DeleteTempFiles");
    }

    static int At(Word.Range paragraph, string part) => paragraph.Start + paragraph.Text.IndexOf(part);

    // The .nvi as ContentWriter lays it out: strings are a uint char count then UTF-16LE bytes each stored as 255 - b.
    static string Str(BinaryReader r) => Encoding.Unicode.GetString(r.ReadBytes((int)r.ReadUInt32() * 2).Select(b => (byte)(255 - b)).ToArray());
    /// <summary>
    /// Reads the first occurrence of the text, the page and the position, formatted as, for
    /// example, "Plan overview|p1|162,72".
    /// </summary>
    static string Item(BinaryReader r) => $"{Str(r)}|p{r.ReadUInt32()}|{r.ReadSingle()},{r.ReadSingle()}"; // text, page, top, left

    [Fact]
    public void SaveAsPdf_EmailThroughContentManagerAndContentWriter()
    {
        // The trailing separator lets later lines build paths by plain concatenation, as in dir +
        // "budget.xlsx".
        string dir = Path.Combine(Path.GetTempPath(), "nvtest-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dir);
        try
        {
            var app = new Word.Application();
            Word.Document doc = app.Documents.Add();
            doc.AddParagraph("Hello team,");
            doc.AddParagraph("Plan overview", "Heading 1");
            Word.Range web = doc.AddParagraph("See www.example.com for details.");
            Word.Range file = doc.AddParagraph("The budget is in budget.xlsx today.");
            Word.Range xref = doc.AddParagraph("Details are in the Budget table below.");
            for (int i = 1; i <= 35; i++)
                doc.AddParagraph("Filler line " + i + ".");
            Word.Range target = doc.AddParagraph("Budget table", "Heading 2");
            doc.AddHyperlink(At(web, "www"), At(web, "www") + 15, "www.example.com");
            doc.AddHyperlink(At(file, "budget.xlsx"), At(file, "budget.xlsx") + 11, "C:\\Docs\\budget.xlsx");
            doc.AddCrossReference(At(xref, "Budget"), At(xref, "Budget") + 12, "Budget");
            // The cross-reference points at this bookmark, so its target is expected to resolve to
            // the heading on page 2 at 102,72.
            doc.AddBookmark("Budget", target.Start, target.End);
            var mail = new Outlook.MailItem(doc) { Subject = "RE: Quarterly plan (draft)", SenderName = "Ann Lee", SenderEmailAddress = "ann@example.com", To = "Bob Ray", CC = "Cy Dee", Categories = "Plans" };
            mail.Attachments.Add("budget.xlsx", new byte[] { 1, 2, 3 });
            // The slash in this attachment name comes back as an underscore in the saved file name
            // (see 129).
            mail.Attachments.Add("notes/v2.txt", new byte[] { 4 });
            var styles = new List<StyleData> { new StyleData { Name = "Heading 1", HeadingLevel = 1, IsSelected = true }, new StyleData { Name = "Heading 2", HeadingLevel = 2, IsSelected = true } };

            // PrintEmail's order, every option on but open-in-new-tab, so the file link stays a cross-document link with a path
            // (new-tab is in AnalyzeHyperlinkAddress's theory below)
            ContentManager cm = NewManager(doc, mail, true, SaveInput.SelectedEmails, 1);
            cm.InitPages();
            cm.GetDocumentProperties();
            Call(cm, "GetDocumentHeadings", styles, false);
            Call(cm, "GetDocumentBookmarks", false);
            cm.GetDocumentHyperlinks(true, true, true, true, false, false);
            Call(cm, "GetDocumentCrossReferences", false);
            Call(cm, "GetAttachments", mail, dir, false);
            // DocName contains no dot before ".doc", because SetDocName turns dots in the subject
            // into underscores, so the first '.' found is the one before the extension.
            string save = dir + cm.DocName.Substring(0, cm.DocName.IndexOf('.')); // PrintEmail cuts the extension
            var writer = new ContentWriter();
            writer.SaveContent(save + ".nvi", cm.docProp, true, true, true);
            Call(writer, "SaveAttachments", save + ".nva", cm.docProp.Attachments);
            // CleanUp comes after both files are written; from here on only cm's fields and the
            // files are checked.
            CleanUp();
            Assert.Equal("Quarterly plan _draft_.doc", cm.DocName);

            // Document lines: 0-4 header (From, To, CC, Subject, blank), 5 "Hello team,", 6 heading,
            // 7 web link (col 4..19), 8 file link (col 17..28), 9 cross-reference (col 19..31),
            // 10-44 filler, 45 "Budget table" (page 2, top 72 + 2 * 15 = 102): 46 lines, 2 pages.
            using (var r = new BinaryReader(File.OpenRead(save + ".nvi")))
            {
                Assert.Equal(2, r.ReadInt32());
                // The table holds one offset for the properties and one per page. Its size, after
                // the int count, gives (2 + 2) * 4 = 16, so offsets[0] points just past the table.
                uint[] offsets = { r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32() };
                Assert.Equal(16u, offsets[0]); // (2 pages + 2) * 4
                // The eight property strings come in a fixed order; only subject, sender name and
                // categories carry text in this mail.
                Assert.Equal(new[] { "", "RE: Quarterly plan (draft)", "Ann Lee", "", "", "Plans", "", "" }, Enumerable.Range(0, 8).Select(_ => Str(r)));
                var pages = new List<List<string>>();
                for (int p = 0; p < 2; p++)
                {
                    // Each page block must start exactly where its table entry says.
                    Assert.Equal(offsets[p + 1], (uint)r.BaseStream.Position);
                    Assert.Equal((uint)p + 1, r.ReadUInt32());
                    Assert.False(r.ReadBoolean());
                    var entries = new List<string>();
                    // Each bookmark is written as an item, then a name (empty for heading
                    // bookmarks), then a level.
                    for (uint n = r.ReadUInt32(); n > 0; n--)
                        entries.Add($"B {Item(r)} {Str(r)} L{r.ReadUInt32()}");
                    // Each link is written as a type, an item and an end position.
                    // Cross-references then carry a target page and position, and other links
                    // carry an address string.
                    for (uint n = r.ReadUInt32(); n > 0; n--)
                    {
                        var type = (NavigationItemType)r.ReadUInt32();
                        string link = $"{type} {Item(r)} {r.ReadSingle()},{r.ReadSingle()}";
                        entries.Add(link + " " + (type == NavigationItemType.CrossReferenceLink ? $"p{r.ReadUInt32()}|{r.ReadSingle()},{r.ReadSingle()}" : Str(r)));
                    }
                    pages.Add(entries);
                }
                Assert.Equal(new[] {
                    "B Plan overview|p1|162,72  L1",
                    "InternetLink www.example.com|p1|177,96 177,186 http://www.example.com",
                    "CrossDocumentLink budget.xlsx|p1|192,174 192,240 C:\\Docs\\budget.pdf",
                    "CrossReferenceLink Budget table|p1|207,186 207,258 p2|102,72" }, pages[0]);
                // The heading and the named bookmark both land at the same spot. The heading keeps
                // level 2, and the named one has level 0 and carries its name.
                Assert.Equal(new[] { "B Budget table|p2|102,72  L2", "B Budget table|p2|102,72 Budget L0" }, pages[1]);
                // These three values mirror the three booleans passed to SaveContent; the next
                // test passes false, true, false and reads 0, 1, 0.
                Assert.Equal(new uint[] { 1, 1, 1 }, new[] { r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32() });
                // This marker is read with BinaryReader.ReadString, a length-prefixed string, not
                // with the inverted format used by Str.
                Assert.Equal("nvad01", r.ReadString());
                Assert.False(r.ReadBoolean());
                Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
            }
            byte[] nva = File.ReadAllBytes(save + ".nva");
            // FF FE is the UTF-16LE byte order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, nva.Take(2));
            // The .nva holds one full path per saved attachment.
            Assert.Equal(new[] { dir + "budget.xlsx", dir + "notes_v2.txt" }, File.ReadAllLines(save + ".nva", Encoding.Unicode));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(dir + "budget.xlsx"));
        }
        finally
        {
            // The recursive delete also removes the .nvi, the .nva and the copied attachments.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void SaveContent_NullBookmarkNameWrittenEmpty_AndAFailedSaveReachesTheCaller()
    {
        // The bookmark has no Name, so the writer must still emit a string; it comes back empty.
        var page = new PageInfo { Bookmarks = new List<Bookmark> { new Bookmark { Text = "A", PageNumber = 1, Level = 2 } }, Links = new List<Link>() };
        var info = new DocInfo { Pages = new List<PageInfo> { page } };
        string file = Path.GetTempFileName();
        try
        {
            new ContentWriter().SaveContent(file, info, false, true, false);
            using (var r = new BinaryReader(File.OpenRead(file)))
            {
                // One page gives a 4 + 2 * 4 = 12 byte header, and each empty property is a zero
                // count of 4 bytes, so 12 + 8 * 4 = 44.
                r.BaseStream.Position = 44; // (1 page + 2) * 4, then eight empty properties
                // Page number 1, the page's boolean, and one bookmark.
                Assert.Equal((1u, false, 1u), (r.ReadUInt32(), r.ReadBoolean(), r.ReadUInt32()));
                // Unset positions read as 0,0. After the level comes the link count, which is 0.
                Assert.Equal("A|p1|0,0 |L2|0", $"{Item(r)} {Str(r)}|L{r.ReadUInt32()}|{r.ReadUInt32()}");
                Assert.Equal(new uint[] { 0, 1, 0 }, new[] { r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32() });
                Assert.Equal("nvad01", r.ReadString());
            }
        }
        finally
        {
            File.Delete(file);
        }
        // The directory does not exist, so the write must throw. DirectoryNotFoundException
        // derives from IOException, which ThrowsAny accepts.
        string missing = Path.Combine(Path.GetTempPath(), "nvtest-" + Guid.NewGuid().ToString("N"), "x.nvi");
        Assert.ThrowsAny<IOException>(() => new ContentWriter().SaveContent(missing, info, false, true, false));
    }

    [Fact]
    public void SelectedText_OnlyTheSelectionIsMeasured_AndUnnamedMailTakesIndex()
    {
        var app = new Word.Application();
        Word.Document doc = app.Documents.Add();
        Word.Range before = doc.AddParagraph("First line, not selected.");
        Word.Range selected = doc.AddParagraph("Selected part with www.example.com link.");
        doc.AddParagraph("Last line, not selected.");
        doc.AddBookmark("Outside", before.Start, before.End);
        doc.AddHyperlink(At(selected, "www"), At(selected, "www") + 15, "www.example.com");
        object s = selected.Start, e = selected.End;
        // Only the middle paragraph is selected; the bookmark sits on the first one.
        doc.Range(ref s, ref e).Select();

        // With no subject and header off, the name comes from index 3 and no header lines are
        // added.
        ContentManager cm = NewManager(doc, new Outlook.MailItem(doc), false, SaveInput.SelectedText, 3);
        cm.InitPages();
        Call(cm, "GetDocumentBookmarks", false);
        cm.GetDocumentHyperlinks(true, true, true, false, false, false);
        string text = ContentManager.document.Content.Text;
        CleanUp();

        Assert.Equal("Email3.doc", cm.DocName); // no subject: named by the mail's index
        Assert.Equal("Selected part with www.example.com link.", text);
        PageInfo page = Assert.Single(cm.docProp.Pages);
        // "Outside" lies in an unselected paragraph, so it is not kept.
        Assert.Empty(page.Bookmarks);
        Link link = Assert.Single(page.Links);
        // measured in the copy: line 0, column 19
        Assert.Equal((1, 72f, 186f), (link.PageNumber, link.Top, link.Left));
    }

    [Theory]
    [InlineData("", "_Ref1", false, true, true, false, false, true, null, null)]
    [InlineData("", "_Ref1", true, true, true, false, false, false, NavigationItemType.CrossReferenceLink, "_Ref1")]
    [InlineData("www.example.com", "", true, true, false, false, false, true, null, null)]
    [InlineData("www.example.com", "top", true, true, true, true, true, false, NavigationItemType.InternetLink, "http://www.example.com#top")]
    [InlineData("http://example.com/a.docx", "", true, true, true, true, true, false, NavigationItemType.InternetLink, "http://example.com/a.docx")]
    [InlineData("C:\\Docs\\plan.docx", "", true, false, true, true, false, true, null, null)]
    [InlineData("C:\\Docs\\plan.docx", "", true, true, true, true, false, false, NavigationItemType.CrossDocumentLink, "C:\\Docs\\plan.pdf")]
    [InlineData("C:\\Docs\\plan", "", true, true, true, true, false, false, NavigationItemType.CrossDocumentLink, "C:\\Docs\\plan.pdf")]
    [InlineData("C:\\Docs\\plan.docx", "", true, true, true, false, true, false, NavigationItemType.InternetLink, "file://C:/Docs/plan.docx")]
    [InlineData("file://server/plan.docx", "", true, true, true, true, true, false, NavigationItemType.InternetLink, "file://server/plan.pdf")]
    public void AnalyzeHyperlinkAddress_ClassifiesAndBuildsTarget(string address, string subAddress, bool xref, bool xdoc, bool web, bool changeExt, bool newTab, bool skip, NavigationItemType? type, string expected)
    {
        // Skips the constructor, so no Word application or document is needed for these calls.
        var cm = (ContentManager)FormatterServices.GetUninitializedObject(typeof(ContentManager));
        // Slots 7 to 9 receive the built target, the type and the skip flag; their starting values
        // are overwritten.
        object[] args = { address, subAddress, xref, xdoc, web, changeExt, newTab, "", NavigationItemType.Bookmark, false };
        Call(cm, "AnalyzeHyperlinkAddress", args);
        Assert.Equal(skip, (bool)args[9]);
        if (!skip)
            Assert.Equal((type, expected), ((NavigationItemType?)args[8], (string)args[7]));
    }

    /// <summary>
    /// One leading "RE: " and a following "FW: " are dropped. Lower-case "Re: " stays, with its
    /// colon replaced. Each of \ / : * ? " &lt; &gt; | and '.' becomes '_', and a null subject
    /// leaves DocName null.
    /// </summary>
    [Theory]
    [InlineData("RE: Plan (v2)", "Plan _v2_")]
    [InlineData("RE: FW: Budget", "Budget")]
    [InlineData("Re: x", "Re_ x")]
    [InlineData("a\\b/c:d*e?f\"g<h>i|j.k", "a_b_c_d_e_f_g_h_i_j_k")]
    [InlineData(null, null)]
    public void SetDocName_NamesTheTempDocFromTheSubject(string subject, string expected)
    {
        var cm = (ContentManager)FormatterServices.GetUninitializedObject(typeof(ContentManager));
        Call(cm, "SetDocName", new Outlook.MailItem(null) { Subject = subject }, null);
        Assert.Equal(expected == null ? null : expected + ".doc", cm.DocName);
    }

    [Fact]
    public void SetDocName_CutsAt77AndCountsTakenNames()
    {
        var cm = (ContentManager)FormatterServices.GetUninitializedObject(typeof(ContentManager));
        Call(cm, "SetDocName", new Outlook.MailItem(null) { Subject = new string('x', 70) + "RE: zq7defghij" }, null);
        Assert.Equal("zq7.doc", cm.DocName); // 77 characters keep "RE: zq7"; the prefix and all before it go

        // A GUID makes the name unique in the temp folder, so only the files created below can
        // collide with it.
        string name = "nvtest " + Guid.NewGuid().ToString("N");
        var taken = new[] { name + ".doc", name + " (1).doc" }.Select(n => Path.GetTempPath() + n).ToList();
        try
        {
            // Once name.doc exists, the next call appends " (1)"; once that also exists, the count
            // rises to " (2)".
            File.WriteAllText(taken[0], "");
            Call(cm, "SetDocName", new Outlook.MailItem(null) { Subject = name }, null);
            Assert.Equal(name + " (1).doc", cm.DocName);
            File.WriteAllText(taken[1], "");
            Call(cm, "SetDocName", new Outlook.MailItem(null) { Subject = name }, null);
            Assert.Equal(name + " (2).doc", cm.DocName);
        }
        finally
        {
            taken.ForEach(File.Delete);
        }
    }

    static string HeaderOf(Outlook.MailItem mail)
    {
        // Only the constructor runs, so the text read back is the header it builds plus the mail
        // body.
        NewManager(mail.GetInspector.WordEditor, mail, true, SaveInput.SelectedEmails, 1);
        string text = ContentManager.document.Content.Text;
        CleanUp();
        return text;
    }

    static Outlook.MailItem BodyMail()
    {
        Word.Document doc = new Word.Application().Documents.Add();
        doc.AddParagraph("Body text.");
        return new Outlook.MailItem(doc);
    }

    [Fact]
    public void Header_LinesFromSentToCcBccSubject_ThenBlankLine()
    {
        var sentOn = new DateTime(2024, 3, 5, 14, 30, 0);
        Outlook.MailItem mail = BodyMail();
        mail.Subject = "Hi"; mail.To = "Bob"; mail.CC = "Cy"; mail.BCC = "Di"; mail.Sent = true; mail.SentOn = sentOn;
        mail.SenderName = "Ann Lee"; mail.SenderEmailAddress = "ann@example.com";
        // Lines end with \r and labels are followed by two spaces. A blank line separates Subject
        // from the body. Using ToString("f") on both sides keeps the check independent of culture.
        Assert.Equal("From:  Ann Lee <ann@example.com>\rSent:  " + sentOn.ToString("f") + "\rTo:  Bob\rCC:  Cy\rBCC:  Di\rSubject:  Hi\r\rBody text.\r", HeaderOf(mail));
    }

    /// <summary>
    /// SentOnBehalfOfName comes first, with the sender address. A name equal to its address is
    /// shown once, an account SMTP address comes next, and with none of these there is no From
    /// line.
    /// </summary>
    [Theory]
    [InlineData("Boss", "Ann Lee", "ann@example.com", null, "From:  Boss <ann@example.com>\r")]
    [InlineData(null, "ann@example.com", "ann@example.com", null, "From:  ann@example.com\r")]
    [InlineData(null, null, null, "acct@example.com", "From:  acct@example.com\r")]
    [InlineData(null, null, null, null, "")]
    public void Header_FromLineSources(string onBehalf, string name, string address, string account, string fromLine)
    {
        Outlook.MailItem mail = BodyMail();
        mail.SentOnBehalfOfName = onBehalf; mail.SenderName = name; mail.SenderEmailAddress = address;
        mail.SendUsingAccount = account == null ? null : new Outlook.Account { SmtpAddress = account };
        Assert.Equal(fromLine + "\rBody text.\r", HeaderOf(mail)); // no subject: the mail is named Email1.doc
    }
}
