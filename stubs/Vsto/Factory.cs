// Stand-in for the VSTO runtime's Outlook add-in factory (Microsoft.Office.Tools.Outlook, host):
// the object the host hands to the add-in, from which the ribbon takes its factory.
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }
}
