using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Base class for the AttachmentListing control
    /// </summary>
    public class AttachmentsListingBase : ItemsControl
    {
        #region Routed Events

        // Using a RoutedEvent as the backing store for ItemRemovedEvent.  This enables animation, styling, binding, etc...
        public static readonly RoutedEvent ItemRemovedEvent = EventManager.RegisterRoutedEvent("ItemRemoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AttachmentsListingBase));

        #endregion

        #region DependencyProperties
        // Using a DependencyProperty as the backing store for CornerRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AttachmentsListingBase), new UIPropertyMetadata(new CornerRadius(0)));
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the CornerRadius of the border control that surrounds the control
        /// </summary>
        public CornerRadius CornerRadius
        {
            // CornerRadius is bound in the control template to round the outer border.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Handler for when an attachment has been removed
        /// </summary>
        public event RoutedEventHandler ItemRemoved
        {
            // ItemRemoved bubbles, so an ancestor can handle it and stop the file from being
            // deleted.
            add { AddHandler(ItemRemovedEvent, value); }
            remove { RemoveHandler(ItemRemovedEvent, value); }
        }

        #endregion Properties
    }
}
