using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CPSProUI.Controls
{
    /// <summary>
    /// wrapper class for the items in the attachments listing control
    /// </summary>
    public class AttachmentsListingItem
    {
        /// <summary>
        /// The parameterless constructor leaves every property null; openItem ignores items with a
        /// null FullPath.
        /// </summary>
        public AttachmentsListingItem()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentsListingItem"/> class
        /// </summary>
        /// <param name="imageSource">the thumbnail image</param>
        /// <param name="name">the name of this item</param>
        /// <param name="fullpath">the full path of the file this item represents</param>
        public AttachmentsListingItem(ImageSource imageSource, string name, string fullpath = null)
        {
            // The image is stored as given, and a null thumbnail just shows an empty image slot.
            Source = imageSource;
            Name = name;
            FullPath = fullpath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentsListingItem"/> class
        /// </summary>
        /// <param name="imageSource">the string that represents the thumbnail image</param>
        /// <param name="name">the name of this item</param>
        /// <param name="fullpath">the full path of the file this item represents</param>
        public AttachmentsListingItem(string imageSource, string name, string fullpath = null)
        {
            // Thumbnail returns the image's embedded thumbnail, which can be null for formats that
            // have none. The URI must be absolute, or the Uri constructor throws.
            Source = BitmapDecoder.Create(new Uri(imageSource), BitmapCreateOptions.None, BitmapCacheOption.Default).Thumbnail;
            Name = name;
            FullPath = fullpath;
        }

        /// <summary>
        /// Gets or sets the thumbnail image
        /// </summary>
        public ImageSource Source { get; set; }

        /// <summary>
        /// Gets or sets the name 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the full path name of the file this item represents
        /// </summary>
        public string FullPath { get; set; }
    }
}
