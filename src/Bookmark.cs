/*
 * Computes how many bytes each navigation item (a bookmark or a link kind) takes in a serialized
 * layout, counting each string as two bytes per character, and reports each link's kind through
 * GetLinkType.
 */
namespace OutlookAddIn
{
    public class NavigationItem
    {
        public float Top { get; set; } // Points
        public float Left { get; set; } // Points
        public int PageNumber { get; set; }
        public string Text { get; set; }
        internal virtual uint GetSize()
        {
            // Text must be set, since a null Text throws here; for Text "abc" the size is 3*2 + 12
            // + 4 = 22 bytes.
            int t = Text.Length * 2 + 3 * 4 + 4; // string length (unicode), string, left, top, page number  
            return (uint)(t);
        }
    }

    public class Bookmark : NavigationItem
    {
        public string Name { get; set; }
        public uint Level { get; set; }
        /// <summary>
        /// Declared with new, so it hides the base method: only calls made through a Bookmark-typed
        /// reference add the name and the two extra fields.
        /// </summary>
        internal new uint GetSize()
        {
            uint n = base.GetSize();
            // An empty or null Name adds nothing; with Name "ab" and Text "abc" the total is 22 +
            // 4 + 4 + 4 = 34.
            if (!string.IsNullOrEmpty(Name))
            {
                n = n + (uint)(Name.Length * 2);
            }
            n = n + 4; // size of level
            n = n + 4; // calcSize
            return n;
        }
    }

    public class Link : NavigationItem
    {
        public float Bottom { get; set; } // Points
        public float Right { get; set; } // Points
        internal override uint GetSize()
        {
            return base.GetSize() + 3 * 4;
        }
        public virtual NavigationItemType GetLinkType()
        {
            return NavigationItemType.InternetLink;
        }
    }
    public class CrossReferenceLink : Link
    {
        public float DestinationTop { get; set; } // Points
        public float DestinationLeft { get; set; } // Points
        public int DestinationPageNumber { get; set; }
        internal override uint GetSize()
        {
            return base.GetSize() + 3 * 4;
        }
        public override NavigationItemType GetLinkType()
        {
            return NavigationItemType.CrossReferenceLink;
        }
    }
    public class CrossDocumentLink : Link
    {
        public string FilePath { get; set; }
        internal override uint GetSize()
        {
            // For FilePath "a.doc" (5 characters) and Text "abc" this gives 22 + 12 + 10 + 4 = 48
            // bytes.
            return base.GetSize() + (uint)(FilePath.Length * 2) + 4;
        }
        public override NavigationItemType GetLinkType()
        {
            return NavigationItemType.CrossDocumentLink;
        }
    }
    public class InternetLink : Link
    {
        public string URI { get; set; }
        internal override uint GetSize()
        {
            return base.GetSize() + (uint)(URI.Length * 2) + 4;
        }
        public override NavigationItemType GetLinkType()
        {
            return NavigationItemType.InternetLink;
        }
    }
}
