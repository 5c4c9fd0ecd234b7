/*
 * Gives each ribbon image as a new Bitmap decoded from a PNG embedded in the assembly, named
 * "OutlookAddIn.Properties." plus the property's name plus ".png".
 */
using System.Drawing;

namespace OutlookAddIn.Properties
{
    /// <summary>
    /// The ribbon's images, embedded from the PNG files beside this one (blank 32x32 placeholders)
    /// </summary>
    internal class Resources
    {
        internal static Bitmap saveas_pdf_32x32 { get { return GetBitmap("saveas_pdf_32x32"); } }

        internal static Bitmap convert_links_32x32 { get { return GetBitmap("convert_links_32x32"); } }

        internal static Bitmap driver_settings_32x32 { get { return GetBitmap("driver_settings_32x32"); } }

        internal static Bitmap dopdf_driver_settings_32x32 { get { return GetBitmap("dopdf_driver_settings_32x32"); } }

        internal static Bitmap addin_settings_32x32 { get { return GetBitmap("addin_settings_32x32"); } }

        private static Bitmap GetBitmap(string name)
        {
            // Every get decodes a fresh Bitmap. A name with no matching resource gives a null
            // stream, and the Bitmap constructor throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("OutlookAddIn.Properties." + name + ".png"));
        }
    }
}
