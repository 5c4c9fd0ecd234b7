// Stand-in for Office's shared object model (Microsoft.Office.Core, host): only what the add-in
// uses, the size of a ribbon control.
namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }
}
