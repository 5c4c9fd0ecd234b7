namespace OutlookAddIn
{
    /// <summary>
    /// What is saved as PDF; the values follow the order of the input drop-down's items.
    /// </summary>
    public enum SaveInput
    {
        SelectedEmails = 0,
        SelectedText = 1
    }
}
