using System;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Custom EventArgs used for raising the old, new and extra RoutedEvents. This can
    /// easily be changed to be a standard EventArgs to work with other .NET controls 
    /// that adhere to the EventHandler delegate signature but want an old and new value
    /// passed along.
    /// </summary>
    public class OldNewExtraEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// The old value to send along with the RoutedEvent.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// The new value to send along with the RoutedEvent.
        /// </summary>
        public object NewValue { get; private set; }

        /// <summary>
        /// An extra param to send along
        /// </summary>
        public object AdditionalParam { get; private set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the OldNewExtraEventArgs class.
        /// </summary>
        /// <param name="routedEvent">The event to raise.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="additionalparam">The extra value.</param>
        public OldNewExtraEventArgs(RoutedEvent routedEvent, object oldValue, object newValue, object additionalparam)
            : base(routedEvent)
        {
            // All three values are stored as given, and any of them may be null.
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.AdditionalParam = additionalparam;
        }

        #endregion // Constructor
    }
}
