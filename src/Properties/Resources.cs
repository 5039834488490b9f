using System.Drawing;

namespace ImportObjectsAndLinksFromSpreadsheetAddIn.Properties
{
    /// <summary>
    /// The add-in's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The image shown beside the add-in's name: a blank placeholder, Properties/Icon.png.
        /// </summary>
        internal static Image Icon
        {
            get { return Image.FromStream(typeof(Resources).Assembly.GetManifestResourceStream("ImportObjectsAndLinksFromSpreadsheetAddIn.Properties.Icon.png")); }
        }
    }
}
