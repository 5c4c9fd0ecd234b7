using System;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using OutlookAddIn;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Example
{
    /// <summary>
    /// Does Outlook's part: creates the add-in as the host does, creates its ribbon, raises Load,
    /// prints the tabs and groups the add-in built, then closes Outlook.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            Outlook.Application outlook = new Outlook.Application();
            ThisAddIn addIn = new ThisAddIn(new Factory(), outlook);
            Console.WriteLine("add-in created, major version " + ThisAddIn.MajorVersion);
            try
            {
                foreach (RibbonBase ribbon in addIn.CreateRibbonObjects())
                {
                    ribbon.PerformLoad();
                    Console.WriteLine("ribbon loaded: " + ribbon.Tabs.Count + " tab(s)");
                    foreach (RibbonTab tab in ribbon.Tabs)
                    {
                        Console.WriteLine("tab " + tab.ControlId.OfficeId + ": " + tab.Label);
                        foreach (RibbonGroup group in tab.Groups)
                            Console.WriteLine("  group " + group.Name + ": " + group.Label + " (" + group.Items.Count + " controls)");
                    }
                }
                outlook.Quit();
                Console.WriteLine("Outlook quit, settings saved");
                return 0;
            }
            catch (TypeLoadException ex)
            {
                // Mono has no WPF: the ribbon class, which holds the WPF progress window, does not load.
                Console.WriteLine("the ribbon cannot load here: " + ex.Message);
                return 1;
            }
        }
    }
}
