/*
 * A WPF toolbar control that mirrors the formatting of the selection in whichever RichTextBox or
 * Editor holds focus in its window, and applies font family, font size, text color and zoom
 * changes back to a focused RichTextBox. Dependency properties expose the background brushes and
 * show flags, and changing ShowToolbarOverflow reruns UpdateOverflow. Each edit handler finds the
 * focused RichTextBox through FocusManager, calls a static Editor helper, returns focus to the
 * box, stores the value in Global and calls UpdateFormatToolbar to resync the buttons. Loading,
 * and every bound command before it runs, also trigger a refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using CPSProUI.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for RichTextStylingToolbar.xaml
    /// </summary>
    public partial class RichTextStylingToolbar : System.Windows.Controls.UserControl, IDisposable
    {
        public RichTextStylingToolbar()  
        {
            // InitializeComponent creates the named XAML elements such as fontFaceComboBox and
            // toggleBoldButton, so it must run before any method here touches them.
            InitializeComponent();
        }

        public void Destroy()
        {
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Overflow handling runs on Loaded because RecursiveResize needs a Parent and nonzero
            // ActualWidth values, which exist only once the control is in the visual tree.
            UpdateOverflow();
            UpdateFormatToolbar();
        }
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void Dispose()
        {
            Destroy();
        }

        public Brush ToolbarTrayBackgroundColor
        {
            get { return (Brush)GetValue(ToolbarTrayBackgroundColorProperty); }
            set { SetValue(ToolbarTrayBackgroundColorProperty, value); }
        }
        /// <summary>
        /// Both background brushes default to Brushes.Transparent when not set.
        /// </summary>
        public static readonly DependencyProperty ToolbarTrayBackgroundColorProperty =
            DependencyProperty.Register("ToolbarTrayBackgroundColor", typeof(Brush), typeof(RichTextStylingToolbar), new UIPropertyMetadata(Brushes.Transparent));

        public Brush ToolbarBackgroundColor
        {
            get { return (Brush)GetValue(ToolbarBackgroundColorProperty); }
            set { SetValue(ToolbarBackgroundColorProperty, value); }
        }
        public static readonly DependencyProperty ToolbarBackgroundColorProperty =
            DependencyProperty.Register("ToolbarBackgroundColor", typeof(Brush), typeof(RichTextStylingToolbar), new UIPropertyMetadata(Brushes.Transparent));

        public bool ShowToolbarOverflow
        {
            get { return (bool)GetValue(ShowToolbarOverflowProperty); }
            set { SetValue(ShowToolbarOverflowProperty, value); }
        }
        /// <summary>
        /// Defaults to true, and the callback reruns UpdateOverflow on every change, so toggling
        /// the flag at runtime shows or hides the overflow button immediately.
        /// </summary>
        public static readonly DependencyProperty ShowToolbarOverflowProperty =
            DependencyProperty.Register("ShowToolbarOverflow", typeof(bool), typeof(RichTextStylingToolbar), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowToolbarOverflowChanged)));
        
        /// <summary>
        /// d is the toolbar instance whose value changed, so the cast goes back to that instance.
        /// </summary>
        private static void OnShowToolbarOverflowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RichTextStylingToolbar)d).UpdateOverflow();
        }

        public bool ToolbarIsLocked
        {
            get { return (bool)GetValue(ToolbarIsLockedProperty); }
            set { SetValue(ToolbarIsLockedProperty, value); }
        }
        public static readonly DependencyProperty ToolbarIsLockedProperty =
            DependencyProperty.Register("ToolbarIsLocked", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        /// <summary>
        /// Each Show* flag below is a plain bool dependency property that defaults to true.
        /// </summary>
        public bool ShowBold
        {
            get { return (bool)GetValue(ShowBoldProperty); }
            set { SetValue(ShowBoldProperty, value); }
        }
        public static readonly DependencyProperty ShowBoldProperty =
            DependencyProperty.Register("ShowBold", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowItalic
        {
            get { return (bool)GetValue(ShowItalicProperty); }
            set { SetValue(ShowItalicProperty, value); }
        }
        public static readonly DependencyProperty ShowItalicProperty =
            DependencyProperty.Register("ShowItalic", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowUnderline
        {
            get { return (bool)GetValue(ShowUnderlineProperty); }
            set { SetValue(ShowUnderlineProperty, value); }
        }
        public static readonly DependencyProperty ShowUnderlineProperty =
            DependencyProperty.Register("ShowUnderline", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowFontSize
        {
            get { return (bool)GetValue(ShowFontSizeProperty); }
            set { SetValue(ShowFontSizeProperty, value); }
        }
        public static readonly DependencyProperty ShowFontSizeProperty =
            DependencyProperty.Register("ShowFontSize", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowFontFamily
        {
            get { return (bool)GetValue(ShowFontFamilyProperty); }
            set { SetValue(ShowFontFamilyProperty, value); }
        }
        public static readonly DependencyProperty ShowFontFamilyProperty =
            DependencyProperty.Register("ShowFontFamily", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowAlignments
        {
            get { return (bool)GetValue(ShowAlignmentsProperty); }
            set { SetValue(ShowAlignmentsProperty, value); }
        }
        public static readonly DependencyProperty ShowAlignmentsProperty =
            DependencyProperty.Register("ShowAlignments", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowBullets
        {
            get { return (bool)GetValue(ShowBulletsProperty); }
            set { SetValue(ShowBulletsProperty, value); }
        }
        public static readonly DependencyProperty ShowBulletsProperty =
            DependencyProperty.Register("ShowBullets", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowFontColor
        {
            get { return (bool)GetValue(ShowFontColorProperty); }
            set { SetValue(ShowFontColorProperty, value); }
        }
        public static readonly DependencyProperty ShowFontColorProperty =
            DependencyProperty.Register("ShowFontColor", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        public bool ShowViewScale
        {
            get { return (bool)GetValue(ShowViewScaleProperty); }
            set { SetValue(ShowViewScaleProperty, value); }
        }
        public static readonly DependencyProperty ShowViewScaleProperty =
            DependencyProperty.Register("ShowViewScale", typeof(bool), typeof(RichTextStylingToolbar), new UIPropertyMetadata(true));

        /// <summary>
        /// Reads the window's focused element and picks an overload by type, testing RichTextBox
        /// before Editor. When nothing is focused or focus sits on some other element, such as this
        /// toolbar's own combo box, it returns and the buttons keep their previous state.
        /// </summary>
        public void UpdateFormatToolbar()
        {
            var f = FocusManager.GetFocusedElement(Window.GetWindow(this));
            if (f == null)
            {
                return;
            }
            if (f is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox f2 = f as System.Windows.Controls.RichTextBox;
                UpdateFormatToolbar(f2);                
                return;
            }
            if (f is Editor)
            {
                Editor f2 = f as Editor;
                UpdateFormatToolbar(f2);
                return;
            }
        }
        /// <summary>
        /// Reads each selection property through the static Editor helpers and copies it onto the
        /// matching control. The four alignment buttons are set independently from four separate
        /// queries.
        /// </summary>
        public void UpdateFormatToolbar(System.Windows.Controls.RichTextBox theRichTextBox)
        {
            if (theRichTextBox == null)
            {
                return;
            }
            // The font family is assigned directly. The size is truncated to an integer string, so
            // 12.75 becomes "12", and Text is written only when that string differs from the
            // current text, which keeps the size combo's SelectionChanged handler from firing
            // again. A size of 0 clears the box.
            fontFaceComboBox.SelectedValue = Editor.GetSelectionFontFamily(theRichTextBox);
            // Avoid infinite loop of updates with WPF control...
            if (((int)Editor.GetSelectionFontSize(theRichTextBox)).ToString() != fontSizeComboBox.Text)
                fontSizeComboBox.Text = Editor.GetSelectionFontSize(theRichTextBox) != default(double) ? ((int)Editor.GetSelectionFontSize(theRichTextBox)).ToString() : "";
            toggleBoldButton.IsChecked = Editor.GetSelectionIsBold(theRichTextBox);
            toggleItalicButton.IsChecked = Editor.GetSelectionIsItalic(theRichTextBox);
            toggleUnderlineButton.IsChecked = Editor.GetSelectionIsUnderline(theRichTextBox);
            alignLeftButton.IsChecked = Editor.GetSelectionIsLeftAligned(theRichTextBox);
            alignCenterButton.IsChecked = Editor.GetSelectionIsCenterAligned(theRichTextBox);
            alignRightButton.IsChecked = Editor.GetSelectionIsRightAligned(theRichTextBox);
            alignJustifyButton.IsChecked = Editor.GetSelectionIsJustifyAligned(theRichTextBox);
            toggleBulletsButton.IsChecked = Editor.GetSelectionIsBulleted(theRichTextBox);           
        }
        /// <summary>
        /// Same mapping as the RichTextBox overload, but it reads the Editor's own Selection*
        /// properties.
        /// </summary>
        public void UpdateFormatToolbar(Editor theEditor)
        {
            if (theEditor == null)
            {
                return;
            }
            // The same truncate-and-compare rule applies to the size here, and a size of 0 again
            // leaves the text empty.
            fontFaceComboBox.SelectedValue = theEditor.SelectionFontFamily;
            // Avoid infinite loop of updates with WPF control...
            if (((int)theEditor.SelectionFontSize).ToString() != fontSizeComboBox.Text)
                fontSizeComboBox.Text = theEditor.SelectionFontSize != default(double) ? ((int)theEditor.SelectionFontSize).ToString() : "";
            toggleBoldButton.IsChecked = theEditor.SelectionIsBold;
            toggleItalicButton.IsChecked = theEditor.SelectionIsItalic;
            toggleUnderlineButton.IsChecked = theEditor.SelectionIsUnderline;
            alignLeftButton.IsChecked = theEditor.SelectionIsLeftAligned;
            alignCenterButton.IsChecked = theEditor.SelectionIsCenterAligned;
            alignRightButton.IsChecked = theEditor.SelectionIsRightAligned;
            alignJustifyButton.IsChecked = theEditor.SelectionIsJustifyAligned;
            toggleBulletsButton.IsChecked = theEditor.SelectionIsBulleted;           
        }

        /// <summary>
        /// Update a stackpanel so that it hides any unused buttons that don't fit in the panel        
        /// </summary>
        private void UpdateOverflow()
        {
            // Any exception raised during the lookup or layout is caught and ignored, so the
            // overflow button keeps whatever visibility it had before.
            try
            {
                // With overflow turned off, the ToggleButton returned by
                // UIHelpers.GetDescendantByType is collapsed without any measuring.
                if (!ShowToolbarOverflow)
                {
                    // Hide the toggle button
                    var x = UIHelpers.GetDescendantByType(this, typeof(ToggleButton));
                    if (x != null)
                    {
                        ((ToggleButton)x).Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // The toggle is made visible before measuring so its width counts in the
                    // layout. It stays visible only if RecursiveResize reports that the toolbar
                    // had to shrink to fit its parent.
                    var x = UIHelpers.GetDescendantByType(this, typeof(ToggleButton));
                    if (x != null)
                    {
                        ((ToggleButton)x).Visibility = Visibility.Visible;
                        if (!RecursiveResize())
                        {
                            ((ToggleButton)x).Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Measures the parent and this control against an effectively unbounded 9999 x 9999 size,
        /// so DesiredSize reflects the full content width. While the parent's actual width is below
        /// its desired width, the toolbar's Width is cut 10 pixels below its current ActualWidth
        /// and the check repeats. For example, with the parent at 500 actual and 530 desired and
        /// the toolbar at 520, Width becomes 510, then 500 and so on.
        /// </summary>
        private bool RecursiveResize()
        {
            if (this.Parent != null)
            {
                var p = (System.Windows.FrameworkElement)this.Parent;
                // UpdateLayout runs first so that ActualWidth reflects the Width set by the
                // previous recursion before the comparison.
                p.UpdateLayout();
                p.Measure(new System.Windows.Size(9999, 9999));
                Measure(new System.Windows.Size(9999, 9999));
                
                // Zero widths mean the control or its parent has not been laid out yet, so no
                // shrinking is attempted.
                if (ActualWidth > 0 && p.ActualWidth > 0)
                {                    
                    if (p.DesiredSize.Width > 0)
                    {
                        // The parent overflows, so the toolbar shrinks by 10 pixels and the method
                        // recurses until the parent fits.
                        if (p.ActualWidth < p.DesiredSize.Width)
                        {
                            // Got to fiddle the margins by a small amount to make room for the window edges
                            Width = ActualWidth - 10;
                            RecursiveResize();
                            
                            // Returns true once at least one shrink happened, whatever the deeper
                            // calls return.
                            return true;
                        }
                    }
                }
            }
            // False means there is no parent, a width is still zero, or the parent already fits,
            // and UpdateOverflow then collapses the toggle.
            return false;
        }

        
        /// <summary>
        /// Marks Enter and Escape as handled so the key press stops routing to ancestor elements.
        /// </summary>
        private void fontFaceComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return ||   // Enter key
                e.Key == Key.Escape)     // Escape key
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Acts only when an item was added and casts it to FontFamily, so the combo's items must
        /// be FontFamily objects. The family is remembered in Global.LastFontFamily and applied
        /// only when a RichTextBox holds focus, but the toolbar refresh runs in every case.
        /// </summary>
        private void fontFaceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                System.Windows.Controls.RichTextBox theRichTextBox = null;
                var theWindow = Window.GetWindow(this);
                if (theWindow != null)
                {
                    var f = FocusManager.GetFocusedElement(theWindow);
                    if (f != null && f is System.Windows.Controls.RichTextBox)
                    {
                        theRichTextBox = f as System.Windows.Controls.RichTextBox;
                    }
                    if (theRichTextBox != null)
                    {
                        Global.LastFontFamily = (FontFamily)e.AddedItems[0];
                        Editor.SetSelectionFontFamily(theRichTextBox, (FontFamily)e.AddedItems[0]);
                        // Handing focus back to the box lets the following UpdateFormatToolbar
                        // find it as the focused element and lets typing continue there.
                        theRichTextBox.Focus();
                    }
                }
                UpdateFormatToolbar();
            }
        }

        /// <summary>
        /// Same key rule as the font face combo: Enter and Escape stop here.
        /// </summary>
        private void fontSizeComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return ||   // Enter key
                e.Key == Key.Escape)     // Escape key
            {
                e.Handled = true;
            }
        }
        private void fontSizeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skips items whose text already equals the combo's Text, which is the case after
            // UpdateFormatToolbar writes the size. The item is unboxed as double, so the size
            // items must be doubles.
            if (e.AddedItems.Count > 0 && e.AddedItems[0].ToString() != ((System.Windows.Controls.ComboBox)sender).Text)
            {
                System.Windows.Controls.RichTextBox theRichTextBox = null;
                var theWindow = Window.GetWindow(this);
                if (theWindow != null)
                {
                    var f = FocusManager.GetFocusedElement(theWindow);
                    if (f != null && f is System.Windows.Controls.RichTextBox)
                    {
                        theRichTextBox = f as System.Windows.Controls.RichTextBox;
                    }
                    if (theRichTextBox != null)
                    {
                        // Handled is set only when a RichTextBox takes the new size.
                        e.Handled = true;
                        Editor.SetSelectionFontSize(theRichTextBox, (double)e.AddedItems[0]);
                        theRichTextBox.Focus();
                        Global.LastFontSize = (double)e.AddedItems[0];
                        // Unlike the font face handler, the refresh runs only after a size was
                        // applied.
                        UpdateFormatToolbar();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the focused RichTextBox through the ancestor Window and opens a Windows Forms
        /// ColorDialog owned by this control's window. The owner is wrapped from its handle with
        /// NativeWindow.FromHandle, so the dialog stays modal to the WPF window.
        /// </summary>
        private void forecolorButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RichTextBox theRichTextBox = null;
            var f = FocusManager.GetFocusedElement(UIHelpers.TryFindParent<Window>(this));
            if (f != null && f is System.Windows.Controls.RichTextBox)
            {
                theRichTextBox = FocusManager.GetFocusedElement(UIHelpers.TryFindParent<Window>(this)) as System.Windows.Controls.RichTextBox;
            }
            if (theRichTextBox != null)
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                System.Windows.Interop.WindowInteropHelper owin = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this));
                System.Windows.Forms.IWin32Window iwin = System.Windows.Forms.NativeWindow.FromHandle(owin.Handle);

                if (colorDlg.ShowDialog(iwin) == System.Windows.Forms.DialogResult.OK)
                {
                    var drawColor = colorDlg.Color;
                    // The drawing color is copied channel by channel into a WPF color, so opaque
                    // red (A 255, R 255, G 0, B 0) stays the same. Separate brushes are built for
                    // Global.LastFontColor and for the selection.
                    Global.LastFontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(drawColor.A, drawColor.R, drawColor.G, drawColor.B));
                    Editor.SetSelectionBrush(theRichTextBox, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(drawColor.A, drawColor.R, drawColor.G, drawColor.B)));
                }
            }
        }

        /// <summary>
        /// Expects the selected item to be a string ending in one suffix character. For example,
        /// "150%" is cut to "150", parsed, and divided by 100 to give a zoom of 1.5.
        /// </summary>
        private void viewScale_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {            
            var zoomText = (sender as System.Windows.Controls.ComboBox).SelectedItem as string;
            double zoomLevel = double.Parse(zoomText.Substring(0, zoomText.Length - 1));
            zoomLevel /= 100;
            System.Windows.Controls.RichTextBox theRichTextBox = null;
            var theWindow = Window.GetWindow(this);
            if (theWindow != null)
            {
                var f = FocusManager.GetFocusedElement(theWindow);
                if (f != null && f is System.Windows.Controls.RichTextBox)
                {
                    theRichTextBox = f as System.Windows.Controls.RichTextBox;
                }
                if (theRichTextBox != null)
                {
                    // The zoom is applied only when a RichTextBox has focus, and the refresh runs
                    // whenever the control has a window.
                    CPSProUI.Controls.Editor.SetViewZoomLevel(theRichTextBox, zoomLevel);
                    theRichTextBox.Focus();
                }
                UpdateFormatToolbar();
            }
        }
        /// <summary>
        /// Runs before each bound editing command executes and queues a refresh, so the buttons
        /// reflect the selection as it is after the command.
        /// </summary>
        private void command_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Force the format toolbar to update so that any indicator light buttons
            // get updated when toolbar commands are executed, i.e., Bold button will light up when
            // you highlight some text then make it bold
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => UpdateFormatToolbar()));
        }
    }
}
