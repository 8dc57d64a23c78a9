/*
 * Shows a header above a rich-text block that the user can edit in a separate dialog.
 * Double-clicking the text block or the header, or clicking the edit button, calls
 * EditRtfTextBlock. That method opens a RichTextEditDialog through NavigationManager and
 * subscribes to its accept and cancel events. On accept, the new RTF is copied into theTextblock
 * and TextChanged bubbles up with the old and new values, but only when they differ. Both outcomes
 * detach the handlers and call NavigationManager.Navigate.
 */
using CPSProUI.i18n;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectInfoItem.xaml
    /// </summary>
    public partial class SubjectInfoItem : UserControl
    {
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static DependencyProperty ShowSeparatorProperty = DependencyProperty.Register("ShowSeparator", typeof(Boolean), typeof(SubjectInfoItem), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowSeparatorChanged)));


        public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(SubjectInfoItem), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnHeaderChanged)));

        public static DependencyProperty RtfProperty = DependencyProperty.Register("Rtf", typeof(String), typeof(SubjectInfoItem), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnRtfChanged)));

        /// <summary>
        /// Defaults to null, like Header and Rtf.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(SubjectInfoItem), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// An old and new value.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(EventHandlerDelegates.RoutedOldNewEventHandler), typeof(SubjectInfoItem));
        
        public SubjectInfoItem()
        {
            this.InitializeComponent();
        }

        #region Dependency Properties
        
        public bool ShowSeparator
        {
            get { return (bool)GetValue(ShowSeparatorProperty); }
            set { SetValue(ShowSeparatorProperty, value); }
        }

        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public String Rtf
        {
            get { return (String)GetValue(RtfProperty); }
            set { SetValue(RtfProperty, value); }
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion


        #region Event Handlers

        private static void OnShowSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfoItem item = (SubjectInfoItem)d;
        }
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfoItem item = (SubjectInfoItem)d;
        }

        private static void OnRtfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfoItem item = (SubjectInfoItem)d;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfoItem item = (SubjectInfoItem)d;
        }

        /// <summary>
        /// Does nothing without theTextblock. The dialog starts from the block's current RTF, and
        /// its title is the localized edit string formatted with Header. A null dialog result means
        /// no handlers are attached.
        /// </summary>
        private void EditRtfTextBlock()
        {
            if (theTextblock == null)
                return;

            RichTextEditDialog rted = NavigationManager.ShowEditRichText(theTextblock.Rtf, I18n.tr("cpsproi18n_subjectinfoitem__edit", Header));
            if(rted != null)
            {
                // A subscription is added on every call, so both completion handlers remove both
                // handlers to leave the dialog holding no reference to this control.
                rted.CompleteAccept += texteditor_CompleteAccept;
                rted.CompleteCancel += texteditor_CompleteCancel;
            }
                
        }

        private void theTextblock_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditRtfTextBlock();
        }

        private void editbutton_Click(object sender, RoutedEventArgs e)
        {
            EditRtfTextBlock();
        }

        /// <summary>
        /// The preview (tunnelling) event reaches this handler before the label's own bubbling
        /// double-click.
        /// </summary>
        private void lblHeader_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditRtfTextBlock();
        }

        private void texteditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            // The type check is exact, so a subclass of RichTextEditDialog would not match and its
            // handlers would stay attached.
            if (sender != null && sender.GetType() == typeof(RichTextEditDialog))
            {
                RichTextEditDialog rted = (RichTextEditDialog)sender;
                rted.CompleteAccept -= texteditor_CompleteAccept;
                rted.CompleteCancel -= texteditor_CompleteCancel;

                // Both start as "", so if theTextblock is null they stay equal and no TextChanged
                // is raised.
                string oldRtf = "";
                string newRtf = "";
                if (theTextblock != null)
                {
                    oldRtf = theTextblock.Rtf;
                    newRtf = rted.Rtf;
                    theTextblock.Rtf = rted.Rtf;
                }

                // Navigation happens before the event is raised, so TextChanged listeners run
                // after it.
                NavigationManager.Navigate();

                // Strings are compared by value. Accepting the dialog without edits leaves old and
                // new equal, and nothing is raised.
                if (oldRtf != newRtf)
                {
                    RaiseTextChangedEvent(oldRtf, newRtf);
                }
            }
        }

        /// <summary>
        /// Cancel leaves the RTF untouched and raises no event. It only detaches both handlers and
        /// navigates.
        /// </summary>
        private void texteditor_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(RichTextEditDialog))
            {
                RichTextEditDialog rted = (RichTextEditDialog)sender;
                rted.CompleteAccept -= texteditor_CompleteAccept;
                rted.CompleteCancel -= texteditor_CompleteCancel;

                NavigationManager.Navigate();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Provides the value of the key before and after the current edit.
        /// </summary>
        public event EventHandlerDelegates.RoutedOldNewEventHandler TextChanged
        {
            // The handlers go into the element's routed-event store, so ancestors listening for
            // TextChangedEvent receive the same bubbling event.
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// The args carry TextChangedEvent as their routed event, so RaiseEvent routes them upward
        /// from this control with the old and new RTF.
        /// </summary>
        private void RaiseTextChangedEvent(string oldval, string newval)
        {
            OldNewEventArgs args = new OldNewEventArgs(TextChangedEvent, oldval, newval);
            RaiseEvent(args);
        }

        #endregion
    }
}
