using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using ServiceClient;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn
{
    /// <summary>
    /// The add-in class that Outlook's add-in runtime creates
    /// </summary>
    public partial class ThisAddIn
    {
        public static ProductsMngmt mngmt;
        public static LogRegistryMonitor LogMonitor = new LogRegistryMonitor();
        /// <summary>
        /// The add-in's major version, from the assembly version the build file sets
        /// </summary>
        public static string MajorVersion = typeof(ThisAddIn).Assembly.GetName().Version.Major.ToString();
        public static string DefaultPrinter;
        public static bool IsDefaultPrinter;
        public static bool Saved;
        public static bool loadedProductsRegistryData;

        /// <summary>
        /// The Outlook application that hosts the add-in
        /// </summary>
        public Outlook.Application Application;

        /// <summary>
        /// Called by the host with its factory and its application
        /// </summary>
        public ThisAddIn(Factory factory, Outlook.Application application)
        {
            Globals.Factory = factory;
            Application = application;
            Globals.ThisAddIn = this;
        }

        /// <summary>
        /// Creates the add-in's ribbon for the host
        /// </summary>
        /// <returns>the ribbons the host loads</returns>
        public RibbonBase[] CreateRibbonObjects()
        {
            return new RibbonBase[] { new novaPDFRibbon() };
        }
    }
}
