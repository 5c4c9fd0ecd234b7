using ServiceClient;

namespace OutlookAddIn
{
    /// <summary>
    /// The add-in class that Outlook's add-in runtime creates
    /// </summary>
    public partial class ThisAddIn
    {
        public static ProductsMngmt mngmt;
        public static LogRegistryMonitor LogMonitor;
        /// <summary>
        /// The add-in's major version, from the assembly version the build file sets
        /// </summary>
        public static string MajorVersion = typeof(ThisAddIn).Assembly.GetName().Version.Major.ToString();
        public static string DefaultPrinter;
        public static bool IsDefaultPrinter;
        public static bool Saved;
        public static bool loadedProductsRegistryData;
    }
}
