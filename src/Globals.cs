using Microsoft.Office.Tools.Outlook;

namespace OutlookAddIn
{
    /// <summary>
    /// The add-in's globals, as the add-in runtime's designer shapes them: set when the host
    /// constructs ThisAddIn
    /// </summary>
    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Factory Factory { get; set; }
    }
}
