using CPSCore.CPS;
using CPSProUI.i18n;
using System.Windows.Controls;
using System.Windows;

namespace CPSProUI
{
    /// <summary>
    /// A class to adapt an audio attachment to a ListingItem. This class
    /// is specifically used in exports to allow the user to select individual
    /// audio attachments for inclusion in the export.
    /// </summary>
    public class AudioListingItem : ListingItem
    {
        /// <summary>
        /// AudioListingItem constructor.
        /// </summary>
        public AudioListingItem(string theName, string thePath)
        {
            // Contents holds only the display name; the file to export is identified by FilePath,
            // so two recordings with the same name stay distinct.
            Contents = theName;
            FilePath = thePath;
        }
    }
}
