// Stand-in for Word's object model (host): plain, doing the work from its input. A document is one
// main text story ('\r' ends a paragraph) with a paragraph style for each character and marks kept
// at character positions: bookmarks, hyperlinks, REF cross-reference fields and shapes. A fixed page
// layout of its own places the text: lines of at most CharsPerLine characters wrapped after a space,
// LinesPerPage lines a page, LineHeight points a line and CharWidth points a character from the top
// and left margins. Documents are saved and opened in a text format of its own; the clipboard is
// shared by every instance. Only the members the add-in calls, in the form it calls them, and the few
// a test builds a document with (AddParagraph, AddBookmark, AddHyperlink, AddCrossReference, AddShape).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public enum WdInformation { wdActiveEndPageNumber = 3, wdNumberOfPagesInDocument = 4, wdHorizontalPositionRelativeToPage = 5, wdVerticalPositionRelativeToPage = 6 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdStoryType { wdMainTextStory = 1, wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8, wdPrimaryFooterStory = 9, wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11 }
    public enum WdGoToItem { wdGoToLine = 3 }
    public enum WdUnits { wdCharacter = 1 }
    public enum WdBookmarkSortBy { wdSortByLocation = 1 }
    public enum WdRelativeHorizontalPosition { wdRelativeHorizontalPositionPage = 1, wdRelativeHorizontalPositionCharacter = 3 }
    public enum WdRelativeVerticalPosition { wdRelativeVerticalPositionPage = 1, wdRelativeVerticalPositionLine = 3 }
    public enum WdUnderline { wdUnderlineNone = 0 }
    public enum WdColor { wdColorBlack = 0 }
    public enum WdLineSpacing { wdLineSpaceSingle = 0 }
    public enum WdBuiltinStyle { wdStyleNormal = -1 }
    public enum WdAlertLevel { wdAlertsNone = 0 }
    public enum WdFieldType { wdFieldRef = 3, wdFieldPageRef = 37 }
    public enum WdOutlineLevel { wdOutlineLevel1 = 1, wdOutlineLevel2, wdOutlineLevel3, wdOutlineLevel4, wdOutlineLevel5, wdOutlineLevel6, wdOutlineLevel7, wdOutlineLevel8, wdOutlineLevel9, wdOutlineLevelBodyText }

    /// <summary>Declares Application.Application, which a class cannot declare under its own name</summary>
    public abstract class _Application
    {
        public Application Application => (Application)this;
    }

    /// <summary>
    /// One Word instance: its documents, the selection of the document last added, opened or
    /// selected in, and its options
    /// </summary>
    public class Application : _Application
    {
        public Application() { Documents = new Documents(this); }
        public Documents Documents { get; }
        public Selection Selection { get; internal set; }
        public Options Options { get; } = new Options();
        public string Version => "16.0";
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool ShowWindowsInTaskbar { get; set; } = true;
        public WdAlertLevel DisplayAlerts { get; set; }

        /// <summary>
        /// Closes every open document, saving to its file those that have one when SaveChanges is true
        /// </summary>
        public void Quit(object SaveChanges)
        {
            object missing = Type.Missing;
            foreach (Document document in Documents.open.ToList())
                document.Close(ref SaveChanges, ref missing, ref missing);
        }
    }

    public class Options
    {
        public bool PrintReverse { get; set; }
        public bool MapPaperSize { get; set; } = true;
    }

    public class Documents
    {
        private readonly Application application;
        internal readonly List<Document> open = new List<Document>();
        internal Documents(Application application) { this.application = application; }

        /// <summary>A new, empty document, which takes the selection</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            return Activate(new Document(application));
        }

        /// <summary>Reads a document saved by SaveAs2; it takes the selection</summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null, object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null, object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null, object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            return Activate(Document.Load(application, Convert.ToString(FileName)));
        }

        private Document Activate(Document document)
        {
            open.Add(document);
            application.Selection = new Selection(document, 0, 0);
            return document;
        }
    }

    /// <summary>
    /// A bookmark, hyperlink, cross-reference field or shape at positions S..E of the text. A
    /// shape sits at its anchor position (S = E), has a page position and size, and has an address
    /// when it carries a hyperlink; an inline shape sits in its line.
    /// </summary>
    internal class Mark
    {
        public char Kind; // 'B' bookmark, 'H' hyperlink, 'F' REF field naming bookmark Name, 'S' shape
        public int S, E;
        public string Name = "", Address = "", SubAddress = "";
        public float Top, Left, Width, Height;
        public bool Inline;
        public Mark Clone() { return (Mark)MemberwiseClone(); }
    }

    public class Document
    {
        // The page layout, in points (1/72 inch): a Letter page with one-inch margins.
        public const int TopMargin = 72, LeftMargin = 72, LineHeight = 15, CharWidth = 6, CharsPerLine = 78, LinesPerPage = 43;

        internal readonly StringBuilder text = new StringBuilder();
        internal readonly List<string> styles = new List<string>();
        internal readonly List<Mark> marks = new List<Mark>();
        private string fullName;

        internal Document(Application application) { Application = application; }

        public Application Application { get; }
        public Range Content => new Range(this, 0, text.Length);
        public Bookmarks Bookmarks => new Bookmarks(this);
        public Fields Fields => new Fields(this);
        public StoryRanges StoryRanges => new StoryRanges(this);
        public Styles Styles => new Styles(this);

        public Range Range(ref object Start, ref object End)
        {
            return new Range(this, Convert.ToInt32(Start), Convert.ToInt32(End));
        }

        public void Select() { Content.Select(); }

        /// <summary>There is no printer here: printing puts nothing out</summary>
        public void PrintOutOld() { }

        public void SaveAs2(object FileName, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null, object EmbedTrueTypeFonts = null, object SaveNativePictureFormat = null, object SaveFormsData = null, object SaveAsAOCELetter = null, object Encoding = null, object InsertLineBreaks = null, object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null, object CompatibilityMode = null)
        {
            fullName = Convert.ToString(FileName);
            Save();
        }

        public void Close()
        {
            object missing = Type.Missing;
            Close(ref missing, ref missing, ref missing);
        }

        /// <summary>Saves first only when SaveChanges is true and the document has a file</summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (SaveChanges is bool save && save && fullName != null)
                Save();
            Application.Documents.open.Remove(this);
        }

        #region building a document (stand-in only)

        /// <summary>Appends a paragraph in the style named and returns its text, without the paragraph mark</summary>
        public Range AddParagraph(string text, string style = "Normal")
        {
            int start = this.text.Length;
            this.text.Append(text + "\r");
            styles.AddRange(Enumerable.Repeat(style, text.Length + 1));
            return new Range(this, start, start + text.Length);
        }

        public void AddBookmark(string name, int start, int end) { marks.Add(new Mark { Kind = 'B', Name = name, S = start, E = end }); }

        /// <summary>A hyperlink on text: an address (web or file) and/or a sub-address (a bookmark name)</summary>
        public void AddHyperlink(int start, int end, string address, string subAddress = "") { marks.Add(new Mark { Kind = 'H', S = start, E = end, Address = address ?? "", SubAddress = subAddress ?? "" }); }

        /// <summary>A cross-reference: a REF field whose result is the text start..end, naming a bookmark</summary>
        public void AddCrossReference(int start, int end, string bookmarkName) { marks.Add(new Mark { Kind = 'F', S = start, E = end, Name = bookmarkName }); }

        /// <summary>
        /// A shape anchored in the paragraph holding position anchor, at top/left on that paragraph's
        /// page; an inline one cannot be placed on the page. An address or sub-address makes it a hyperlink.
        /// </summary>
        public Shape AddShape(int anchor, float top, float left, float width, float height, bool inline = false, string address = "", string subAddress = "")
        {
            Mark mark = new Mark { Kind = 'S', S = anchor, E = anchor, Top = top, Left = left, Width = width, Height = height, Inline = inline, Address = address ?? "", SubAddress = subAddress ?? "" };
            marks.Add(mark);
            return new Shape(this, mark);
        }

        #endregion

        internal static Document FromText(Application application, string text, string style)
        {
            Document document = new Document(application);
            document.text.Append(text);
            document.styles.AddRange(Enumerable.Repeat(style, text.Length));
            return document;
        }

        internal string StyleAt(int position)
        {
            return styles.Count == 0 ? "Normal" : styles[Math.Min(position, styles.Count - 1)];
        }

        /// <summary>The style named, or Normal for the built-in style asked by number; throws when the document has no such style</summary>
        internal string StyleName(object style)
        {
            string name = style is WdBuiltinStyle ? "Normal" : Convert.ToString(style);
            if (!Styles.Any(s => s.NameLocal == name))
                throw new COMException("The requested member of the collection does not exist: style " + name);
            return name;
        }

        /// <summary>Start and end (after its mark) of the paragraph holding position</summary>
        internal void Paragraph(int position, out int start, out int end)
        {
            string t = text.ToString();
            start = position == 0 ? 0 : t.LastIndexOf('\r', Math.Min(position, t.Length) - 1) + 1;
            end = position >= t.Length ? -1 : t.IndexOf('\r', position);
            end = end < 0 ? t.Length : end + 1;
        }

        /// <summary>The first character of each line: a paragraph's line holds at most CharsPerLine characters
        /// before its mark and breaks after the last space that fits, or at CharsPerLine when there is none</summary>
        internal List<int> LineStarts()
        {
            string t = text.ToString();
            List<int> starts = new List<int> { 0 };
            for (int s = 0; s < t.Length;)
            {
                int mark = t.IndexOf('\r', s);
                if (mark < 0)
                    mark = t.Length;
                int next;
                if (mark - s <= CharsPerLine)
                    next = mark + 1;
                else
                {
                    int space = t.LastIndexOf(' ', s + CharsPerLine, CharsPerLine);
                    next = space > s ? space + 1 : s + CharsPerLine;
                }
                if (next < t.Length)
                    starts.Add(next);
                s = next;
            }
            return starts;
        }

        internal static int LineOf(int position, List<int> starts)
        {
            int i = starts.BinarySearch(position);
            return i >= 0 ? i : ~i - 1;
        }

        /// <summary>Page numbers and positions from the layout: the page of the range's end (its active end),
        /// the page count, and the top of the line and the left of the character at the range's start</summary>
        internal int Information(int start, int end, WdInformation type)
        {
            List<int> starts = LineStarts();
            int line = LineOf(type == WdInformation.wdActiveEndPageNumber ? end : start, starts);
            switch (type)
            {
                case WdInformation.wdActiveEndPageNumber: return line / LinesPerPage + 1;
                case WdInformation.wdNumberOfPagesInDocument: return (starts.Count - 1) / LinesPerPage + 1;
                case WdInformation.wdVerticalPositionRelativeToPage: return TopMargin + line % LinesPerPage * LineHeight;
                default: return LeftMargin + (start - starts[line]) * CharWidth;
            }
        }

        /// <summary>The text start..end with its styles and the marks that lie within it, as a document of its own</summary>
        internal Document Extract(int start, int end)
        {
            Document part = FromText(Application, text.ToString(start, end - start), "Normal");
            for (int i = start; i < end; i++)
                part.styles[i - start] = styles[i];
            foreach (Mark mark in marks.Where(m => m.S >= start && m.E <= end))
            {
                Mark copy = mark.Clone();
                copy.S -= start;
                copy.E -= start;
                part.marks.Add(copy);
            }
            return part;
        }

        /// <summary>Replaces start..end with part (its text, styles and marks); marks after it move along. Returns the end of the inserted text.</summary>
        internal int Replace(int start, int end, Document part)
        {
            text.Remove(start, end - start);
            styles.RemoveRange(start, end - start);
            int n = part.text.Length;
            foreach (Mark mark in marks)
            {
                mark.S = mark.S <= start ? mark.S : mark.S <= end ? start : mark.S - (end - start);
                mark.E = mark.E <= start ? mark.E : mark.E <= end ? start : mark.E - (end - start);
                bool moved = mark.S >= start;
                if (moved)
                    mark.S += n;
                if (mark.E > start || mark.E == start && moved)
                    mark.E += n;
            }
            text.Insert(start, part.text.ToString());
            styles.InsertRange(start, part.styles);
            foreach (Mark mark in part.marks)
            {
                Mark copy = mark.Clone();
                copy.S += start;
                copy.E += start;
                marks.Add(copy);
            }
            return start + n;
        }

        // The file: a header line, the text, the style runs (name, count), then one line a mark.
        private void Save()
        {
            List<string> lines = new List<string> { "WordStandIn 1", Escape(text.ToString()) };
            List<string> runs = new List<string>();
            for (int i = 0, j; i < styles.Count; i = j)
            {
                for (j = i; j < styles.Count && styles[j] == styles[i]; j++) { }
                runs.Add(Escape(styles[i]) + "\t" + (j - i));
            }
            lines.Add(string.Join("\t", runs));
            foreach (Mark m in marks)
                lines.Add(string.Join("\t", m.Kind, m.S, m.E, Escape(m.Name), Escape(m.Address), Escape(m.SubAddress), F(m.Top), F(m.Left), F(m.Width), F(m.Height), m.Inline));
            File.WriteAllLines(fullName, lines);
        }

        internal static Document Load(Application application, string path)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length < 3 || lines[0] != "WordStandIn 1")
                throw new COMException("The file is not a document: " + path);
            Document document = FromText(application, Unescape(lines[1]), "Normal");
            document.fullName = path;
            document.styles.Clear();
            string[] runs = lines[2].Split('\t');
            for (int i = 0; i + 1 < runs.Length; i += 2)
                document.styles.AddRange(Enumerable.Repeat(Unescape(runs[i]), int.Parse(runs[i + 1])));
            foreach (string line in lines.Skip(3))
            {
                string[] f = line.Split('\t');
                document.marks.Add(new Mark { Kind = f[0][0], S = int.Parse(f[1]), E = int.Parse(f[2]), Name = Unescape(f[3]), Address = Unescape(f[4]), SubAddress = Unescape(f[5]), Top = P(f[6]), Left = P(f[7]), Width = P(f[8]), Height = P(f[9]), Inline = bool.Parse(f[10]) });
            }
            return document;
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n"); }
        private static string Unescape(string s) { return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value); }
        private static string F(float value) { return value.ToString("R", CultureInfo.InvariantCulture); }
        private static float P(string value) { return float.Parse(value, CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Positions Start..End of a document's text. Setting End before Start moves Start along, and
    /// setting Start after End moves End along.
    /// </summary>
    public class Range
    {
        internal readonly Document doc;
        internal int start, end;

        internal Range(Document doc, int start, int end)
        {
            this.doc = doc;
            this.start = Clamp(start);
            this.end = Math.Max(this.start, Clamp(end));
        }

        private int Clamp(int position) { return Math.Max(0, Math.Min(position, doc.text.Length)); }

        public int Start { get => start; set { start = Clamp(value); end = Math.Max(start, end); } }
        public int End { get => end; set { end = Clamp(value); start = Math.Min(start, end); } }
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        public Range Duplicate => new Range(doc, start, end);
        public Characters Characters => new Characters(this);
        public Find Find => new Find(this);
        public Hyperlinks Hyperlinks => new Hyperlinks(this);
        public RangeInformation Information => new RangeInformation(this);
        public ListFormat ListFormat { get; } = new ListFormat();

        // Character formatting and paragraph spacing are taken but do not change the fixed layout.
        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public WdUnderline Underline { get; set; }
        public int Bold { get; set; }

        /// <summary>Paragraph marks may be written "\r", "\r\n" or "\n"; the new text takes the style
        /// of the paragraph it is put in, and the range then spans it</summary>
        public string Text
        {
            get => doc.text.ToString(start, end - start);
            set
            {
                string t = value.Replace("\r\n", "\r").Replace('\n', '\r');
                end = doc.Replace(start, end, Document.FromText(doc.Application, t, doc.StyleAt(start)));
            }
        }

        /// <summary>Gives the paragraphs the range touches the style</summary>
        public void set_Style(ref object Style)
        {
            string name = doc.StyleName(Style);
            doc.Paragraph(start, out int first, out int unused);
            doc.Paragraph(Math.Max(start, end - 1), out unused, out int last);
            for (int i = first; i < last; i++)
                doc.styles[i] = name;
        }

        public void Collapse(ref object Direction)
        {
            if (Direction is WdCollapseDirection direction && direction == WdCollapseDirection.wdCollapseEnd)
                start = end;
            else
                end = start;
        }

        public void Select() { doc.Application.Selection = new Selection(doc, start, end); }

        /// <summary>The start of the line after the one holding Start; Start again on the last line</summary>
        public Range GoToNext(WdGoToItem What)
        {
            List<int> starts = doc.LineStarts();
            int line = Document.LineOf(start, starts);
            int position = line + 1 < starts.Count ? starts[line + 1] : start;
            return new Range(doc, position, position);
        }

        /// <summary>The start of the line before the one holding Start; Start again on the first line</summary>
        public Range GoToPrevious(WdGoToItem What)
        {
            List<int> starts = doc.LineStarts();
            int line = Document.LineOf(start, starts);
            int position = line > 0 ? starts[line - 1] : start;
            return new Range(doc, position, position);
        }

        /// <summary>Moves End by Count characters; returns how far it moved</summary>
        public int MoveEnd(object Unit, object Count)
        {
            int old = end;
            End = end + Convert.ToInt32(Count);
            return end - old;
        }

        public int MoveEnd(ref object Unit, ref object Count) { return MoveEnd(Unit, Count); }

        /// <summary>The Count-th character after the range, or null past the end of the story</summary>
        public Range Next(object Unit, object Count)
        {
            int position = end + Convert.ToInt32(Count) - 1;
            return position < doc.text.Length ? new Range(doc, position, position + 1) : null;
        }

        /// <summary>Replaces the range with what Selection.Copy put on the clipboard</summary>
        public void Paste()
        {
            if (Selection.clipboard == null)
                throw new COMException("The clipboard is empty.");
            end = doc.Replace(start, end, Selection.clipboard);
        }
    }

    /// <summary>The selection of an application: a range that Copy puts on the clipboard shared by every instance</summary>
    public class Selection : Range
    {
        internal static Document clipboard;
        internal Selection(Document doc, int start, int end) : base(doc, start, end) { }
        public Range Range => new Range(doc, start, end);
        public void Copy() { clipboard = doc.Extract(start, end); }
    }

    public class RangeInformation
    {
        private readonly Range range;
        internal RangeInformation(Range range) { this.range = range; }
        public int this[WdInformation Type] => range.doc.Information(range.start, range.end, Type);
    }

    public class Characters
    {
        private readonly Range range;
        internal Characters(Range range) { this.range = range; }
        public Range First => new Range(range.doc, range.start, range.start + 1);
        public Range Last => range.end > range.start ? new Range(range.doc, range.end - 1, range.end) : First;
    }

    /// <summary>Finds by paragraph style: from the range's start, the next paragraph in the style (its rest, when
    /// the range starts inside it); the range becomes the paragraph found, mark included</summary>
    public class Find
    {
        private readonly Range range;
        private string style;
        internal Find(Range range) { this.range = range; }

        public bool Forward { get; set; } = true;

        public void set_Style(ref object Style) { style = range.doc.StyleName(Style); }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards, ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format, ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics, ref object MatchAlefHamza, ref object MatchControl)
        {
            List<string> styles = range.doc.styles;
            int i = range.start;
            while (i < styles.Count && styles[i] != style)
                i++;
            if (style == null || i >= styles.Count)
                return false;
            range.doc.Paragraph(i, out int unused, out int end);
            range.start = i;
            range.end = end;
            return true;
        }
    }

    public class Font
    {
        public float Size { get; set; } = 11;
        public string Name { get; set; } = "Calibri";
        public WdColor Color { get; set; }
    }

    public class ParagraphFormat
    {
        public float SpaceAfter { get; set; }
        public float SpaceBefore { get; set; }
        public WdLineSpacing LineSpacingRule { get; set; }
        public WdOutlineLevel OutlineLevel { get; set; } = WdOutlineLevel.wdOutlineLevelBodyText;
    }

    /// <summary>The stand-in numbers no lists</summary>
    public class ListFormat
    {
        public string ListString => "";
    }

    /// <summary>The built-in styles Normal and Heading 1..9 (outline levels 1..9), then the other styles the text uses</summary>
    public class Styles : IEnumerable<Style>
    {
        private readonly List<Style> list = new List<Style>();

        internal Styles(Document doc)
        {
            list.Add(new Style("Normal", true, WdOutlineLevel.wdOutlineLevelBodyText));
            for (int level = 1; level <= 9; level++)
                list.Add(new Style("Heading " + level, true, (WdOutlineLevel)level));
            foreach (string name in doc.styles.Distinct().Where(n => !list.Any(s => s.NameLocal == n)).ToList())
                list.Add(new Style(name, false, WdOutlineLevel.wdOutlineLevelBodyText));
        }

        public IEnumerator<Style> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Style
    {
        internal Style(string name, bool builtIn, WdOutlineLevel level)
        {
            NameLocal = name;
            BuiltIn = builtIn;
            ParagraphFormat = new ParagraphFormat { OutlineLevel = level };
        }

        public string NameLocal { get; }
        public bool BuiltIn { get; }
        public ParagraphFormat ParagraphFormat { get; }
    }

    /// <summary>The document's bookmarks; names starting with '_' are hidden unless ShowHidden is set.
    /// Enumerated by name unless sorted by location.</summary>
    public class Bookmarks : IEnumerable<Bookmark>
    {
        private readonly Document doc;
        internal Bookmarks(Document doc) { this.doc = doc; }

        public bool ShowHidden { get; set; }
        public WdBookmarkSortBy DefaultSorting { get; set; }
        public int Count => Items().Count();

        public bool Exists(string Name) { return Find(Name) != null; }

        public Bookmark Item(ref object Index)
        {
            Mark mark = Find(Convert.ToString(Index));
            if (mark == null)
                throw new COMException("The requested member of the collection does not exist.");
            return new Bookmark(doc, mark);
        }

        private Mark Find(string name) { return doc.marks.FirstOrDefault(m => m.Kind == 'B' && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }

        private IEnumerable<Bookmark> Items()
        {
            IEnumerable<Mark> items = doc.marks.Where(m => m.Kind == 'B' && (ShowHidden || !m.Name.StartsWith("_")));
            items = DefaultSorting == WdBookmarkSortBy.wdSortByLocation ? items.OrderBy(m => m.S).ThenBy(m => m.E) : items.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase);
            return items.Select(m => new Bookmark(doc, m)).ToList();
        }

        public IEnumerator<Bookmark> GetEnumerator() { return Items().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Bookmark
    {
        private readonly Document doc;
        private readonly Mark mark;
        internal Bookmark(Document doc, Mark mark) { this.doc = doc; this.mark = mark; }
        public string Name => mark.Name;
        public Range Range => new Range(doc, mark.S, mark.E);
    }

    /// <summary>The hyperlinks on text and on shapes anchored within a range, in document order</summary>
    public class Hyperlinks : IEnumerable<Hyperlink>
    {
        private readonly List<Hyperlink> list;

        internal Hyperlinks(Range range)
        {
            list = range.doc.marks.Where(m => (m.Kind == 'H' || m.Kind == 'S' && (m.Address != "" || m.SubAddress != "")) && m.S >= range.start && m.E <= range.end)
                .OrderBy(m => m.S).Select(m => new Hyperlink(range.doc, m)).ToList();
        }

        public int Count => list.Count;
        public IEnumerator<Hyperlink> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Hyperlink
    {
        private readonly Document doc;
        private readonly Mark mark;
        internal Hyperlink(Document doc, Mark mark) { this.doc = doc; this.mark = mark; }

        public string Address => mark.Address;
        public string SubAddress => mark.SubAddress;
        public Range Range => mark.Kind == 'S' ? Shape.Anchor : new Range(doc, mark.S, mark.E);

        /// <summary>The shape the hyperlink is on; like Word, reading it on a hyperlink on text throws</summary>
        public Shape Shape
        {
            get
            {
                if (mark.Kind != 'S')
                    throw new COMException("This member is not available because the hyperlink is on text.");
                return new Shape(doc, mark);
            }
        }
    }

    /// <summary>The REF cross-reference fields, in document order</summary>
    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> list;
        internal Fields(Document doc) { list = doc.marks.Where(m => m.Kind == 'F').OrderBy(m => m.S).Select(m => new Field(doc, m)).ToList(); }
        public int Count => list.Count;
        public IEnumerator<Field> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Field
    {
        private readonly Document doc;
        private readonly Mark mark;
        internal Field(Document doc, Mark mark) { this.doc = doc; this.mark = mark; }

        public WdFieldType Type => WdFieldType.wdFieldRef;
        /// <summary>The field code, " REF name \h "</summary>
        public Range Code => Document.FromText(doc.Application, " REF " + mark.Name + " \\h ", "Normal").Content;
        public Range Result => new Range(doc, mark.S, mark.E);
    }

    public class StoryRanges : IEnumerable<Range>
    {
        private readonly Document doc;
        internal StoryRanges(Document doc) { this.doc = doc; }
        /// <summary>The stand-in's documents have the main text story only</summary>
        public IEnumerator<Range> GetEnumerator() { yield return doc.Content; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A shape: page position, size and anchor. A floating shape's position
    /// is kept relative to its page and an inline shape's to its line, so setting either relation changes nothing.</summary>
    public class Shape
    {
        private readonly Document doc;
        private readonly Mark mark;
        internal Shape(Document doc, Mark mark) { this.doc = doc; this.mark = mark; }

        public float Top => mark.Top;
        public float Left => mark.Left;
        public float Width => mark.Width;
        public float Height => mark.Height;

        /// <summary>The first character of the paragraph the shape is anchored in</summary>
        public Range Anchor
        {
            get
            {
                doc.Paragraph(mark.S, out int start, out int end);
                return new Range(doc, start, start + 1);
            }
        }

        public WdRelativeHorizontalPosition RelativeHorizontalPosition
        {
            get => mark.Inline ? WdRelativeHorizontalPosition.wdRelativeHorizontalPositionCharacter : WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage;
            set { }
        }

        public WdRelativeVerticalPosition RelativeVerticalPosition
        {
            get => mark.Inline ? WdRelativeVerticalPosition.wdRelativeVerticalPositionLine : WdRelativeVerticalPosition.wdRelativeVerticalPositionPage;
            set { }
        }
    }
}
