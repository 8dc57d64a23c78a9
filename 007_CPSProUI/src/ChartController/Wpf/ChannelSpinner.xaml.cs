/*
 * A small per-channel control, drawn at 85% scale, that shows a channel's moniker, its offset and
 * gain, an optional hosted element and a red border when the channel is flatlined. The control
 * does not act on clicks itself; it forwards them to ActionsDelegate: the label toggle opens the
 * delegate's options popup, a plain click selects the channel, and the recenter button recenters
 * it. A press followed by a vertical move of more than 3 pixels becomes a drag, which moves the
 * control by rewriting Canvas.Top on its parent canvas. At most one popup is tracked in _popup,
 * and ClearPopup detaches and closes it on every exit path.
 */
namespace CPSProUI.ChartController.Wpf
{
    using Newtonsoft.Json;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ChannelSpinner.xaml.
    /// </summary>
    public partial class ChannelSpinner : UserControl
    {
        /// <summary>
        /// "--" is displayed until a moniker is assigned.
        /// </summary>
        public static DependencyProperty MonikerProperty = DependencyProperty.Register(
            "Moniker",
            typeof(string),
            typeof(ChannelSpinner),
            new FrameworkPropertyMetadata("--", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The change callback restyles the border whenever the flatline state flips.
        /// </summary>
        public static DependencyProperty IsFlatlineProperty = DependencyProperty.Register(
            "IsFlatline",
            typeof(bool),
            typeof(ChannelSpinner),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ChannelSpinner.OnIsFlatlineChanged)));

        public static DependencyProperty SignalOffsetProperty = DependencyProperty.Register(
            "SignalOffset",
            typeof(Double),
            typeof(ChannelSpinner),
            new PropertyMetadata(0.0));

        public static DependencyProperty GainProperty = DependencyProperty.Register(
            "Gain",
            typeof(Double),
            typeof(ChannelSpinner),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Defaults to the None instance rather than null. The change callback resets the delegate
        /// being replaced.
        /// </summary>
        public static DependencyProperty ActionsDelegateProperty = DependencyProperty.Register(
            "ActionsDelegate",
            typeof(ChannelSpinnerActionsDelegate),
            typeof(ChannelSpinner),
            new FrameworkPropertyMetadata(ChannelSpinnerActionsDelegate.None, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(ChannelSpinner.OnActionsDelegateChanged)));

        /// <summary>
        /// The change callback moves the new element into the _Content_ panel.
        /// </summary>
        public static DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content",
            typeof(UIElement),
            typeof(ChannelSpinner),
            new PropertyMetadata(null, new PropertyChangedCallback(ChannelSpinner.OnContentChanged)));

        public static readonly DependencyProperty IsCollapsedProperty =
             DependencyProperty.Register("IsCollapsed",
             typeof(bool),
             typeof(ChannelSpinner),
             new PropertyMetadata(false));

        public static readonly DependencyProperty ShowRecenteringButtonProperty =
             DependencyProperty.Register("ShowRecenteringButton",
             typeof(bool),
             typeof(ChannelSpinner),
             new PropertyMetadata(false));

        /// <summary>
        /// The popup currently opened from the delegate, or null when none is open.
        /// </summary>
        private Popup _popup;
        /// <summary>
        /// Becomes true only once a press has moved past the drag threshold, and is cleared on
        /// mouse up or when no button is held.
        /// </summary>
        private bool _isSpinnerMoving;
        /// <summary>
        /// Press position relative to the parent element. Drag distance is measured from this
        /// point.
        /// </summary>
        private Point _originalMouseDown;
        /// <summary>
        /// Canvas.Top at the moment of the press. A drag sets Top to this value plus the distance
        /// moved.
        /// </summary>
        private double _originalTop;

        public ChannelSpinner()
        {
            // RenderTransform scales only the drawing, so layout still reserves the unscaled size.
            this.InitializeComponent();

            // Make button smaller.
            this.RenderTransform = new ScaleTransform(0.85, 0.85);
        }

        public string Moniker
        {
            get { return (string)this.GetValue(MonikerProperty); }
            set { this.SetValue(MonikerProperty, value); }
        }

        public bool IsFlatline
        {
            get { return (bool)this.GetValue(IsFlatlineProperty); }
            set { this.SetValue(IsFlatlineProperty, value); }
        }

        /// <summary>
        /// Flatlined shows a red 2-pixel border, and normal shows a black 1-pixel border.
        /// </summary>
        private static void OnIsFlatlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spinner = d as ChannelSpinner;
            if (spinner != null)
            {
                if ((bool)e.NewValue)
                {
                    spinner.theBorder.BorderBrush = Brushes.Red;
                    spinner.theBorder.BorderThickness = new Thickness(2);
                }
                else
                {
                    spinner.theBorder.BorderBrush = Brushes.Black;
                    spinner.theBorder.BorderThickness = new Thickness(1);
                }
            }
        }

        public double SignalOffset
        {
            get { return (double)this.GetValue(SignalOffsetProperty); }
            set { this.SetValue(SignalOffsetProperty, value); }
        }

        public double Gain
        {
            get { return (double)this.GetValue(GainProperty); }
            set { this.SetValue(GainProperty, value); }
        }

        public ChannelSpinnerActionsDelegate ActionsDelegate
        {
            get { return (ChannelSpinnerActionsDelegate)this.GetValue(ActionsDelegateProperty); }
            set
            {
                // Assigning null through this property stores the None instance instead.
                this.SetValue(ActionsDelegateProperty, value ?? ChannelSpinnerActionsDelegate.None);
            }
        }

        /// <summary>
        /// Only a replaced ChannelSpinnerActionsDelegate is reset. The first assignment replaces
        /// the default None instance, so None gets reset.
        /// </summary>
        private static void OnActionsDelegateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ChannelSpinnerActionsDelegate)
            {
                ((ChannelSpinnerActionsDelegate)e.OldValue).Reset();
            }
        }

        public UIElement Content
        {
            get { return (UIElement)this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelSpinner spinner = d as ChannelSpinner;
            if (spinner == null)
            {
                return;
            }
            // The panel is cleared first so that it hosts at most one element. Hidden, not
            // Collapsed, keeps the panel's layout space when there is no content.
            spinner._Content_.Children.Clear();
            if (e.NewValue is UIElement)
            {
                spinner._Content_.Visibility = System.Windows.Visibility.Visible;
                spinner._Content_.Children.Add((UIElement)e.NewValue);
            }
            else
            {
                spinner._Content_.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public bool IsCollapsed
        {
            get { return (bool)this.GetValue(IsCollapsedProperty); }
            set { this.SetValue(IsCollapsedProperty, value); }
        }

        public bool ShowRecenteringButton
        {
            get { return (bool)GetValue(ShowRecenteringButtonProperty); }
            set { SetValue(ShowRecenteringButtonProperty, value); }
        }

        /// <summary>
        /// Acts only when the toggle turns on. Any earlier popup is closed before asking the
        /// delegate for a new one. If the delegate returns null, nothing opens and the toggle stays
        /// checked. The Closed and Unloaded handlers route the popup back through ClearPopup.
        /// </summary>
        private void btnLabel_Click(object sender, RoutedEventArgs e)
        {
            if (btnLabel.IsChecked == true)
            {
                ClearPopup(_popup);
                _popup = this.ActionsDelegate?.GetOptionsPopup(this);
                if (_popup != null)
                {
                    _popup.PlacementTarget = this;
                    _popup.Placement = PlacementMode.Bottom;
                    _popup.Closed += this.HandlePopupClosed;
                    _popup.Unloaded += this.HandlePopupUnloaded;
                    _popup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Handlers are removed before IsOpen is set to false, so the Closed event raised by
        /// closing does not re-enter HandlePopupClosed. The field is cleared only when the given
        /// popup is the current one, so clearing a stale popup leaves a newer one tracked.
        /// </summary>
        private void ClearPopup(Popup popup)
        {
            if (popup != null)
            {
                popup.Closed -= this.HandlePopupClosed;
                popup.Unloaded -= this.HandlePopupUnloaded;
                popup.IsOpen = false;
            }
            if (popup == _popup)
            {
                _popup = null;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Records the press point and the current Canvas.Top, which preview mouse move and
            // mouse up use later.
            _originalMouseDown = e.MouseDevice.GetPosition(VisualTreeHelper.GetParent(this) as IInputElement);
            _originalTop = (double)this.GetValue(Canvas.TopProperty);
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // A drag ends here: capture is released and the event is marked handled, so the drag
            // is not also treated as a click that selects the channel.
            if (_isSpinnerMoving)
            {
                _isSpinnerMoving = false;
                this.ReleaseMouseCapture();
                e.Handled = true;
            }
            else
            {
                this.ActionsDelegate?.SelectChannel(this);
                base.OnMouseUp(e);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Either mouse button can drag. Example: a press at Y=100 then a move to Y=102 gives
            // dY=2, so nothing happens; a move to Y=104 gives dY=4 > 3, so capture starts and Top
            // becomes the original top plus 4.
            if (e.LeftButton == MouseButtonState.Pressed
                || e.RightButton == MouseButtonState.Pressed)
            {
                // Remove the top level panel as the reference frame for position, because we are setting the top
                // position on it which will invalidate the reference frame.
                var dY = e.MouseDevice.GetPosition(VisualTreeHelper.GetParent(this) as IInputElement).Y - _originalMouseDown.Y;
                if (!_isSpinnerMoving)
                {
                    if (Math.Abs(dY) > 3)
                    {
                        _isSpinnerMoving = true;
                        this.CaptureMouse();
                    }
                }

                if (_isSpinnerMoving)
                {
                    this.SetValue(Canvas.TopProperty, _originalTop + dY);
                }
            }
            else
            {
                // With no button held, a drag still in progress ends and mouse capture is
                // released.
                if (_isSpinnerMoving)
                {
                    _isSpinnerMoving = false;
                    this.ReleaseMouseCapture();
                }
            }

            base.OnMouseMove(e);
        }

        private void HandlePopupClosed(object source, EventArgs e)
        {
            this.ClearPopup(source as Popup);
            // Unchecks the label toggle so the next click opens a fresh popup.
            btnLabel.IsChecked = false;
        }

        private void HandlePopupUnloaded(object source, EventArgs e)
        {
            // Unlike Closed, unloading leaves the toggle state unchanged.
            this.ClearPopup(source as Popup);
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // The moniker is copied once, on load. Later changes to Moniker do not update the Tag
            // in this code.
            this.pckNumber.Tag = this.Moniker;
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            // The popup is always closed on unload. The delegate and content are dropped only when
            // the control has no visual parent left. Resetting the delegate to None also resets
            // the old delegate through the change callback.
            this.ClearPopup(_popup);
            if (VisualTreeHelper.GetParent(this) == null)
            {
                // Reset the model
                this.ActionsDelegate = ChannelSpinnerActionsDelegate.None;
                this.Content = null;
            }
        }

        private void btnRecenter_Click(object sender, RoutedEventArgs e)
        {
            // The delegate does the recentering, and the control only forwards itself.
            this.ActionsDelegate?.RecenterChannel(this);

            // Programmatically move the focus off this button, since it is no longer useful and will
            // cause visual clutter
            var focusManager = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) as FrameworkElement;
            focusManager?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
    }
}
