namespace OutlookAddIn
{
    /// <summary>
    /// The kinds of navigation items written to the content file
    /// </summary>
    public enum NavigationItemType
    {
        Bookmark,
        CrossReferenceLink,
        CrossDocumentLink,
        InternetLink
    }
}
