/*
 * Edits a single string. The user types into a text box, and Accept copies the box's content into
 * Text before raising a bubbling CompleteAccept event. Cancel only raises CompleteCancel and does
 * not write Text. Accept is enabled only while the box holds text; this is checked when the dialog
 * loads and on every edit. While the box has focus, it is recorded in a global focused-element
 * slot, which is cleared when focus leaves.
 */
using CPSProUI.DialogControls;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for TextEditDialog.xaml
    /// </summary>
    public partial class TextEditDialog : UserControl, INavigationDialog
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(TextEditDialog), new FrameworkPropertyMetadata(""));

        public static DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(TextEditDialog), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, OnTextChanged));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextEditDialog conf = (TextEditDialog)d;
        }

        public TextEditDialog()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            theDragCanvas.DragHandle = theDialogBorder;

            // Center the dialog
            theDragCanvasContainer.Width = root.ActualWidth;
            theDragCanvasContainer.Height = root.ActualHeight;
            theDragCanvas.Width = root.ActualWidth;
            theDragCanvas.Height = root.ActualHeight;
            // The canvas top is placed at a third of the root height.
            theDragCanvas.SetValue(Canvas.TopProperty, root.ActualHeight / 3);
            // The canvas left is placed at a seventh of the root width; for example, a root 700
            // wide gives a left of 100.
            theDragCanvas.SetValue(Canvas.LeftProperty, root.ActualWidth / 7);

            DisableAllToolbarButtons();
            HideAllToolbarButtons();
            // An empty start raises no TextChanged, so Accept is set from the text here too.
            btnAccept.IsEnabled = !string.IsNullOrEmpty(txtText.Text);

            // Focus is set last so the user can type right away. Setting focus also fires
            // GotFocus, which records the box in Global.FocusedElement.
            this.txtText.Focus();
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #region | Routed Events |
        //Routed event used to let everyone know the Accept button was clicked
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
    "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextEditDialog));
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TextEditDialog.CompleteAcceptEvent);
            RaiseEvent(args);
        }

        //Routed event used to let everyone know the Cancel button was clicked
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextEditDialog));
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TextEditDialog.CompleteCancelEvent);
            RaiseEvent(args);
        }
        #endregion

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Update the text
            Text = txtText.Text;

            // Text is assigned before the event is raised, so CompleteAccept handlers read the
            // edited value from Text.
            RaiseCompleteAcceptEvent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        public void Destroy()
        {
        }

        public void DisableAllToolbarButtons()
        {
        }

        public void HideAllToolbarButtons()
        {
        }

        private void txtText_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender is the text box that raised the event. It stays recorded until LostFocus
            // sets the slot back to null.
            CPSProUI.Global.FocusedElement = (UIElement)sender;
        }

        private void txtText_LostFocus(object sender, RoutedEventArgs e)
        {
            CPSProUI.Global.FocusedElement = null;
        }

        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // btnAccept can still be null if TextChanged fires while InitializeComponent is
            // building the tree. The check skips that case, and Loaded sets the button's state
            // afterwards.
            if (btnAccept != null)
            {
                // Only allow Accept button to be enabled when there is a text value
                if (string.IsNullOrEmpty(txtText.Text))
                {
                    // For example, deleting the last character leaves "", which disables Accept;
                    // typing "a" enables it again.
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
