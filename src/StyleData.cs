namespace OutlookAddIn
{
    /// <summary>
    /// A Word style as the add-in offers it for PDF bookmarks; ProductData stores it as
    /// "selected|type|level".
    /// </summary>
    public class StyleData
    {
        public string Name { get; set; }
        /// <summary>0 for a built-in style, 1 for a custom one</summary>
        public int Type { get; set; }
        public uint HeadingLevel { get; set; }
        public bool IsSelected { get; set; }
    }
}
