/*
 * Shows a header and a text value as a WPF user control configured through dependency properties.
 * Double-clicking the header or text label calls EditText when CanDoubleClickEdit is true, and the
 * edit button calls it regardless of that flag. Among the property-change callbacks, only
 * IsHeaderBold's changes the visual tree, switching lblHeader's font weight. A bubbling
 * TextChanged routed event is declared with old and new string values for ancestors to handle.
 */
using Prinonia.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prinonia.Media;
using CPSProUI.i18n;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectInfo_HorizontalString.xaml
    /// </summary>
    public partial class SubjectInfo_HorizontalString : UserControl
    {
        /// <summary>
        /// Defaults to true, so double-click editing is on unless turned off.
        /// lblHeader_PreviewMouseDoubleClick and lblText_PreviewMouseDoubleClick check it on each
        /// double-click.
        /// </summary>
        public static DependencyProperty CanDoubleClickEditProperty = DependencyProperty.Register("CanDoubleClickEdit", typeof(Boolean), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCanDoubleClickEditChanged)));


        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static DependencyProperty ShowEditButtonProperty = DependencyProperty.Register("ShowEditButton", typeof(Boolean), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowEditButtonChanged)));


        /// <summary>
        /// Defaults to false. WPF does not run the change callback for a default value, so
        /// lblHeader keeps its XAML font weight until this is set to true.
        /// </summary>
        public static DependencyProperty IsHeaderBoldProperty = DependencyProperty.Register("IsHeaderBold", typeof(Boolean), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIsHeaderBoldChanged)));

        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnTitleChanged)));

        public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnHeaderChanged)));

        /// <summary>
        /// The default is written as 400.0 because DependencyProperty.Register requires the default
        /// to match the registered type double, and an int literal would fail at registration.
        /// </summary>
        public static DependencyProperty MaxTextWidthProperty = DependencyProperty.Register("MaxTextWidth", typeof(double), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata(400.0,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMaxTextWidthChanged)));

        /// <summary>
        /// The Journal flag asks WPF's journaling to save and restore this value during page
        /// navigation. Unlike the other properties here, it uses that flag instead of None.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(SubjectInfo_HorizontalString), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// An old and new value.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(EventHandlerDelegates.RoutedOldNewEventHandler), typeof(SubjectInfo_HorizontalString));

        public SubjectInfo_HorizontalString()
        {
            this.InitializeComponent();
        }

        #region Dependency Properties

        public bool CanDoubleClickEdit
        {
            get { return (bool)GetValue(CanDoubleClickEditProperty); }
            set { SetValue(CanDoubleClickEditProperty, value); }
        }

        public bool ShowEditButton
        {
            get { return (bool)GetValue(ShowEditButtonProperty); }
            set { SetValue(ShowEditButtonProperty, value); }
        }

        public bool IsHeaderBold
        {
            get { return (bool)GetValue(IsHeaderBoldProperty); }
            set { SetValue(IsHeaderBoldProperty, value); }
        }

        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Double MaxTextWidth
        {
            get { return (Double)GetValue(MaxTextWidthProperty); }
            set { SetValue(MaxTextWidthProperty, value); }
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion


        #region Event Handlers

        private static void OnCanDoubleClickEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }
        private static void OnShowEditButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }

        /// <summary>
        /// e.NewValue holds the boxed bool being set, which is then mapped to Bold or Normal.
        /// </summary>
        private static void OnIsHeaderBoldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
            if ((bool)e.NewValue)
                item.lblHeader.FontWeight = FontWeights.Bold;
            else
                item.lblHeader.FontWeight = FontWeights.Normal;

        }
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }

        private static void OnMaxTextWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_HorizontalString item = (SubjectInfo_HorizontalString)d;
        }

        /// <summary>
        /// When CanDoubleClickEdit is false, the event is left unhandled and continues to other
        /// handlers along its route.
        /// </summary>
        private void lblHeader_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CanDoubleClickEdit == true)
            {
                e.Handled = true; // Make sure the edit textbox doesn't fire for no reason if we've disabled it
                EditText();
            }
        }

        private void lblText_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CanDoubleClickEdit == true)
            {
                e.Handled = true; // Make sure the edit textbox doesn't fire for no reason if we've disabled it
                EditText();
            }
        }

        /// <summary>
        /// Returns at once if lblText is missing, which guards calls made before the template parts
        /// exist.
        /// </summary>
        private void EditText()
        {
            if (lblText == null)
                return;

            
            throw new NotImplementedException("This edit functionality was disabled when the BioEditorDialog was replaced with the BioEditorWindow - if this error occurs, revisit this code location!");
        }

        #endregion

        #region Events

        /// <summary>
        /// Provides the value of the key before and after the current edit.
        /// </summary>
        public event EventHandlerDelegates.RoutedOldNewEventHandler TextChanged
        {
            // As in the other controls, AddHandler and RemoveHandler keep subscriptions in the
            // routed-event store, not in a delegate field.
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        private void RaiseTextChangedEvent(string oldval, string newval)
        {
            // The args tie the old and new values to TextChangedEvent, so RaiseEvent bubbles them
            // from this control to its ancestors.
            OldNewEventArgs args = new OldNewEventArgs(TextChangedEvent, oldval, newval);
            RaiseEvent(args);
        }

        #endregion
        
        /// <summary>
        /// Unlike the double-click handlers, this does not check CanDoubleClickEdit, so the button
        /// edits even when double-click editing is off.
        /// </summary>
        private void editbutton_Click(object sender, RoutedEventArgs e)
        {
            EditText();
        }
    }
}
