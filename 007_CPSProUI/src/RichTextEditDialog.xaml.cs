/*
 * Rich-text editor dialog that edits inside txtText, placed on a draggable canvas. Loading sizes
 * and places the canvas, links the toolbar, applies the initial font, and focuses the editor with
 * the caret at the end. Accept saves the selection's font family, brush and size to the shared
 * Global fields, copies the editor content into Rtf and Text, and raises CompleteAccept. Cancel
 * saves the same font state but leaves Rtf and Text unchanged before raising CompleteCancel. While
 * the editor has focus, Global.FocusedElement points at it, and the accept button is enabled only
 * while the plain text is non-null.
 */
namespace CPSProUI
{
    using System.Windows;
    using System.Windows.Controls;

    using CPSProUI.DialogControls;
    /// <summary>
    /// Interaction logic for RichTextEditDialog.xaml
    /// </summary>
    public partial class RichTextEditDialog : UserControl, INavigationDialog
    {
        #region Dependency Properties 
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(RichTextEditDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));

        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        /// <summary>
        /// Defaults to null and is written only by the accept handler, so CompleteAccept listeners
        /// read the edited RTF here.
        /// </summary>
        public static DependencyProperty RtfProperty =
            DependencyProperty.Register("Rtf", typeof(string), typeof(RichTextEditDialog),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnRtfChanged));

        public string Rtf
        {
            get
            {
                return (string)GetValue(RtfProperty);
            }
            set
            {
                SetValue(RtfProperty, value);
            }
        }

        private static void OnRtfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextEditDialog control = (RichTextEditDialog)d;
        }

        /// <summary>
        /// The plain-text counterpart of Rtf. It is also set only on accept and defaults to null.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RichTextEditDialog),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnTextChanged));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextEditDialog control = (RichTextEditDialog)d;
        }
        #endregion

        #region Routed Events
        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(RichTextEditDialog));

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Not public, so CompleteAccept is raised only by the accept button.
        /// </summary>
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #region Routed Events
        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(RichTextEditDialog));

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Not public, so CompleteCancel is raised only by the cancel button.
        /// </summary>
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Constructors
        public RichTextEditDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs after layout, so root.ActualWidth and ActualHeight hold real sizes. Setting
        /// DragHandle lets the user drag the dialog by its border.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            theDragCanvas.DragHandle = theDialogBorder;

            theDragCanvasContainer.Width = root.ActualWidth;
            theDragCanvasContainer.Height = root.ActualHeight;

            theDragCanvas.Width = root.ActualWidth;
            theDragCanvas.Height = root.ActualHeight;

            // Places the dialog at one third of the height and one seventh of the width. Example:
            // for a 700x600 root, Top is 200 and Left is 100.
            theDragCanvas.SetValue(Canvas.TopProperty, root.ActualHeight / 3.0);
            theDragCanvas.SetValue(Canvas.LeftProperty, root.ActualWidth / 7.0);

            #region Toolbar Setup
            DisableAllToolbarButtons();
            HideAllToolbarButtons();
            #endregion

            // The toolbar is linked before the initial font is applied, and the caret is moved
            // before focus, so typing starts at the end of any existing text.
            txtText.ToolbarReference = theRichTextToolbar;

            txtText.SetInitialFontProperties();
            txtText.MoveCaretToEnd();
            txtText.Focus();
        }
        #endregion

        #region Button Events
        /// <summary>
        /// Rtf and Text are written before the event is raised, so handlers see the new content.
        /// The font state is saved first on every accept.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            Global.LastFontFamily = txtText.SelectionFontFamily;
            Global.LastFontColor = txtText.SelectionBrush;
            Global.LastFontSize = txtText.SelectionFontSize;
            Rtf = txtText.Rtf;
            Text = txtText.PlainText;
            RaiseCompleteAcceptEvent();
        }

        /// <summary>
        /// Saves the font state just as accept does, but Rtf and Text keep their earlier values.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.LastFontFamily = txtText.SelectionFontFamily;
            Global.LastFontColor = txtText.SelectionBrush;
            Global.LastFontSize = txtText.SelectionFontSize;
            RaiseCompleteCancelEvent();
        }
        #endregion

        #region Methods
        public void DisableAllToolbarButtons()
        {
        }

        public void HideAllToolbarButtons()
        {
        }

        public void SetToolbarForRichText()
        {
        }
        #endregion

        #region INavigationDialog Members
        public void Destroy()
        {

        }
        #endregion

        private void txtText_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cast assumes sender is a UIElement, which holds for the txtText editor this
            // handler serves.
            Global.FocusedElement = (UIElement)sender;
        }

        private void txtText_LostFocus(object sender, RoutedEventArgs e)
        {
            Global.FocusedElement = null;
        }

        private void txtText_TextChanged(object sender, RoutedEventArgs e)
        {
            // btnAccept can still be null if text changes before the named button is connected, so
            // the check avoids a null access.
            if (btnAccept != null)
            {
                string txt = txtText.PlainText;
                // An empty string still enables accept; only a null PlainText disables it.
                if (txt == null)
                {
                    btnAccept.IsEnabled = false;
                }
                else
                {
                    btnAccept.IsEnabled = true;
                }
            }
        }
    }
}
