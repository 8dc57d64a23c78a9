/*
 * A WPF Selector that shows the questions of one sequence side by side and lets the user reorder
 * them by dragging, open per-item menus and raise delete requests. On a left press a SequenceItem
 * container is remembered; once the pointer moves more than 6 pixels, every container is rendered
 * to a bitmap on popupCanvas and the live items are hidden. While the pointer moves, the grabbed
 * snapshot follows it and the neighbouring snapshots slide aside. When the button is released or
 * the pointer leaves, the drop position becomes an index and MoveItem reorders the items. The
 * model, selection and menu handlers treat the items as question IDs and edit the shared
 * QuestionListProvider.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using CPSProUI.QuestionEditor.AutomationPeers;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Interaction logic for Sequence.xaml
    /// </summary>
    public partial class Sequence : Selector
    {
        /// <summary>
        /// Shown until SetSequence binds Header to the model sequence's Name.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(Sequence),
            new UIPropertyMetadata("--Header--"));

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(Model.QuestionListProvider), typeof(Sequence),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty EnableDraggingProperty =
            DependencyProperty.Register("EnableDragging", typeof(bool), typeof(Sequence),
            new UIPropertyMetadata(true));
        /// <summary>
        /// The callback runs only when the value changes, so at the default of true the template's
        /// own visibility for controlBox is left as it is.
        /// </summary>
        public static readonly DependencyProperty EnableDeletionProperty =
            DependencyProperty.Register("EnableDeletion", typeof(bool), typeof(Sequence),
            new UIPropertyMetadata(true, OnEnableDeletionChanged));
        /// <summary>
        /// Like EnableDeletion, the callback runs only on change, so the default false relies on
        /// the template's initial visibility for addQuestionBox.
        /// </summary>
        public static readonly DependencyProperty ShowAddQuestionItemProperty =
            DependencyProperty.Register("ShowAddQuestionItem", typeof(bool), typeof(Sequence),
            new UIPropertyMetadata(false, OnShowAddQuestionItemChanged));
        public static readonly DependencyProperty ShowAskedStatusProperty =
            DependencyProperty.Register("ShowAskedStatus", typeof(bool), typeof(Sequence),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Bubbling event for deleting the whole sequence, raised from the template's delete
        /// button.
        /// </summary>
        public readonly static RoutedEvent DeleteRequestedEvent =
            EventManager.RegisterRoutedEvent("DeleteRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Sequence));
        /// <summary>
        /// Bubbling event for deleting one question; its source is the SequenceItem container
        /// rather than this control.
        /// </summary>
        public readonly static RoutedEvent DeleteQuestionRequestedEvent =
            EventManager.RegisterRoutedEvent("DeleteQuestionRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Sequence));

        /// <summary>
        /// Template parts found in the constructor; they stay null in design mode, so the property
        /// callbacks check for null before using them.
        /// </summary>
        private Canvas popupCanvas = null;
        private ItemsPresenter itemsControl = null;
        private SolidColorBrush popupCanvasBackgroundBrush = null;

        private ContextMenu btnMenuSubMenu = null;
        private Border bdrRoot = null;

        private FrameworkElement controlBox = null;
        private FrameworkElement addQuestionBox = null;

        /// <summary>
        /// State of one drag; it exists only between StartDraggingItem and StopDraggingItem.
        /// </summary>
        class DragItem
        {
            /// <summary>
            /// The real item container, hidden while its snapshot is dragged.
            /// </summary>
            public UIElement originalSource;
            /// <summary>
            /// Snapshot rectangle that follows the pointer; it is added to popupCanvas last, so it
            /// is always the last child.
            /// </summary>
            public Rectangle proxyElement;
            /// <summary>
            /// Visual offset of the container, used as the proxy's start position and for finding
            /// startIndex.
            /// </summary>
            public Vector offset;
            /// <summary>
            /// Count of other snapshots left of the original position, which equals the item's
            /// index when items are laid out left to right.
            /// </summary>
            public int startIndex;
            public int endIndex;
            /// <summary>
            /// Horizontal grab point inside the item, so the proxy keeps the same spot under the
            /// pointer.
            /// </summary>
            public double dx;
            /// <summary>
            /// Sum of all snapshot widths including the proxy; it limits how far right the proxy
            /// may go.
            /// </summary>
            public double fullWidth;
        }
        private DragItem _draggingItem;
        /// <summary>
        /// Pointer position at mouse-down in popupCanvas coordinates; used for the drag threshold.
        /// </summary>
        private Point _mouseDownLocation;
        /// <summary>
        /// Container pressed with the left button; it becomes the drag source or, if no drag
        /// starts, the item selected on release.
        /// </summary>
        private UIElement _itemUnderMouse;

        public Sequence()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Forces the template to be built now so that FindName can return its parts here
            // rather than after the first layout.
            this.ApplyTemplate();

            popupCanvas = Template.FindName("popupCanvas", this) as Canvas;
            itemsControl = Template.FindName("itemsControl", this) as ItemsPresenter;
            popupCanvasBackgroundBrush = Template.FindName("popupCanvasBackgroundBrush", this) as SolidColorBrush;

            btnMenuSubMenu = Template.FindName("btnMenuSubMenu", this) as ContextMenu;
            bdrRoot = Template.FindName("bdrRoot", this) as Border;

            controlBox = Template.FindName("controlBox", this) as FrameworkElement;
            addQuestionBox = Template.FindName("addQuestionBox", this) as FrameworkElement;
        }

        /// <summary>
        /// Gives UI automation a peer built from this control with the fixed text "Question
        /// Sequence".
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ListAutomationPeer(this, "Question Sequence");
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public Model.QuestionListProvider Model
        {
            get { return (Model.QuestionListProvider)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        public bool EnableDragging
        {
            get { return (bool)GetValue(EnableDraggingProperty); }
            set { SetValue(EnableDraggingProperty, value); }
        }
        public bool EnableDeletion
        {
            get { return (bool)GetValue(EnableDeletionProperty); }
            set { SetValue(EnableDeletionProperty, value); }
        }

        /// <summary>
        /// Hidden keeps the control box's space in the layout, so the item row does not shift when
        /// deletion is toggled.
        /// </summary>
        static void OnEnableDeletionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Sequence sq = sender as Sequence;
            if (sq == null || sq.controlBox == null) return;

            if ((bool)e.NewValue)
                sq.controlBox.Visibility = Visibility.Visible;
            else
                sq.controlBox.Visibility = Visibility.Hidden;
        }
        public bool ShowAddQuestionItem
        {
            get { return (bool)GetValue(ShowAddQuestionItemProperty); }
            set { SetValue(ShowAddQuestionItemProperty, value); }
        }
        /// <summary>
        /// Collapsed, unlike EnableDeletion's Hidden, removes the add box from the layout entirely.
        /// </summary>
        static void OnShowAddQuestionItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Sequence sq = sender as Sequence;
            if (sq == null || sq.addQuestionBox == null) return;

            if ((bool)e.NewValue)
                sq.addQuestionBox.Visibility = Visibility.Visible;
            else
                sq.addQuestionBox.Visibility = Visibility.Collapsed;
        }
        public bool ShowAskedStatus
        {
            get { return (bool)GetValue(ShowAskedStatusProperty); }
            set { SetValue(ShowAskedStatusProperty, value); }
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        public bool IsDraggingItem
        {
            get { return _draggingItem != null; }
        }

        #region "Drag&Drop"
        /// <summary>
        /// A drag starts only when the left button is down, no drag is active and a press was
        /// recorded, and only after the Manhattan distance from the press exceeds 6; for example, a
        /// move of 4 across and 3 down gives 7 and starts a drag. Items whose IsAsked is true are
        /// never dragged.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                _draggingItem == null &&
                _itemUnderMouse != null)
            {
                Point point = e.GetPosition(popupCanvas);

                if (Math.Abs(point.X - _mouseDownLocation.X) +
                    Math.Abs(point.Y - _mouseDownLocation.Y) > 6)
                {
                    var si = _itemUnderMouse as SequenceItem;
                    if (si != null && !si.IsAsked)
                        StartDraggingItem(_itemUnderMouse);

                    // StartDraggingItem may return without starting when EnableDragging is false,
                    // so dx is set only if a drag really began.
                    if (_draggingItem != null)
                        _draggingItem.dx = e.GetPosition(_itemUnderMouse).X;
                }
            }

            // Every move is forwarded, and the event counts as handled only while a drag is
            // updating the proxy.
            e.Handled = _OnMouseMove(e.GetPosition(popupCanvas));
            base.OnMouseMove(e);
        }
        /// <summary>
        /// Moves the proxy to follow the pointer and animates the other snapshots out of its way;
        /// returns true while a drag is in progress, and returns false otherwise or after any
        /// exception.
        /// </summary>
        bool _OnMouseMove(Point location)
        {
            try
            {

                if (_draggingItem != null &&
                    _draggingItem.proxyElement != null)
                {
                    double proxyX = location.X - _draggingItem.dx;
                    double proxyX2 = proxyX + _draggingItem.proxyElement.Width;
                    // Clamps the proxy between 0 and fullWidth minus its width, but the overlap
                    // tests below use the unclamped proxyX.
                    Canvas.SetLeft(_draggingItem.proxyElement,
                        Math.Min(Math.Max(0.0, proxyX), (_draggingItem.fullWidth - _draggingItem.proxyElement.Width)));

                    // Starts at Count - 2 because the proxy is the last child, so only the other
                    // snapshots are tested, walking from right to left.
                    for (int i = popupCanvas.Children.Count - 2; i >= 0; i--)
                    {
                        Rectangle r = popupCanvas.Children[i] as Rectangle;

                        double x1 = Canvas.GetLeft(r);
                        double w1 = r.Width;
                        double x2 = x1 + w1;
                        double m1 = x1 + w1 / 2.0;

                        // If the proxy's left edge lies in r's left half, r slides right by the
                        // proxy width; for example, with r at 200, width 100 and a proxy 100 wide,
                        // a proxyX of 210 sends r to 300.
                        if (proxyX >= x1 && proxyX <= m1)
                        {
                            // The running animation is stored in Tag, so a rectangle is not given
                            // a new animation until Completed clears Tag.
                            if (r.Tag == null)
                            {
                                DoubleAnimation anim = new DoubleAnimation(x1 + _draggingItem.proxyElement.Width, TimeSpan.FromMilliseconds(150));
                                // With FillBehavior.Stop the animated value is removed at the end,
                                // so the Completed handler sets the base Left values that remain.
                                anim.FillBehavior = FillBehavior.Stop;
                                anim.Completed += (sender, ea) =>
                                {
                                    try
                                    {
                                        // Packs r and every snapshot after it against the right
                                        // end at fullWidth, working backwards from the last
                                        // non-proxy child.
                                        double cw = _draggingItem.fullWidth;
                                        int endIndex = popupCanvas.Children.Count - 2;
                                        int startIndex = popupCanvas.Children.IndexOf(r);
                                        for (int i1 = endIndex; i1 >= startIndex; i1--)
                                        {
                                            Rectangle r1 = popupCanvas.Children[i1] as Rectangle;
                                            Canvas.SetLeft(r1, cw - r1.Width);
                                            cw -= r1.Width;
                                        }
                                        r.Tag = null;
                                    }
                                    catch { }
                                };
                                r.Tag = anim;

                                r.BeginAnimation(Canvas.LeftProperty, anim, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                        else if (proxyX2 >= m1 && proxyX2 <= x2)
                        {
                            if (r.Tag == null)
                            {
                                double newX = x1 - _draggingItem.proxyElement.Width;
                                DoubleAnimation anim = new DoubleAnimation(newX, TimeSpan.FromMilliseconds(150));
                                anim.FillBehavior = FillBehavior.Stop;
                                anim.Completed += (sender, ea) =>
                                {
                                    try
                                    {
                                        // Packs the snapshots before r from 0 left to right, then
                                        // fixes r at the animation's target.
                                        double tw = 0;
                                        int endIndex = popupCanvas.Children.IndexOf(r);
                                        for (int j = 0; j < endIndex; j++)
                                        {
                                            Rectangle r1 = popupCanvas.Children[j] as Rectangle;
                                            Canvas.SetLeft(r1, tw);
                                            tw += r1.Width;
                                        }
                                        Canvas.SetLeft(r, newX);
                                        r.Tag = null;
                                    }
                                    catch { }
                                };
                                r.Tag = anim;

                                r.BeginAnimation(Canvas.LeftProperty, anim, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                    }
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Leaving the control ends any drag, which still commits a move if the proxy was left at a
        /// new position.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            StopDraggingItem();
        }

        /// <summary>
        /// Finds the container that holds mouse capture and records it with the press position.
        /// Containers also forward their left MouseDown here through sequenceItem_MouseDown.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = false;
            foreach (object item in Items)
            {
                UIElement container = ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                if (container.IsMouseCaptured)
                {
                    _itemUnderMouse = container;
                    _mouseDownLocation = e.GetPosition(popupCanvas);
                    e.Handled = true;
                    break;
                }
            }

            base.OnMouseLeftButtonDown(e);
        }
        /// <summary>
        /// A press and release with no drag selects the pressed item. Both the press state and any
        /// drag are cleared afterwards, and StopDraggingItem commits a drop.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (_draggingItem == null && _itemUnderMouse != null)
            {
                SelectedItem = ItemContainerGenerator.ItemFromContainer(_itemUnderMouse);
            }

            _mouseDownLocation = new Point();
            _itemUnderMouse = null;

            StopDraggingItem();
        }
        /// <summary>
        /// Selects the item under the pointer and opens the cmSequenceItemOptions menu placed on
        /// its container. Nothing opens if that resource is not found.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            ContextMenu cm = TryFindResource("cmSequenceItemOptions") as ContextMenu;
            if (cm != null)
            {
                Point p = e.GetPosition(popupCanvas);
                foreach (object item in Items)
                {
                    UIElement container = ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                    if (container.IsMouseOver)
                    {
                        SelectedItem = item;
                        cm.PlacementTarget = container;
                        cm.IsOpen = true;
                        break;
                    }
                }
            }

            base.OnMouseRightButtonDown(e);
        }


        /// <summary>
        /// Replaces the live items with bitmap snapshots on popupCanvas. The pointer is captured so
        /// moves outside the control still arrive.
        /// </summary>
        void StartDraggingItem(UIElement item)
        {
            if (!EnableDragging) return;

            _draggingItem = new DragItem();
            _draggingItem.originalSource = item;
            _draggingItem.proxyElement = null;
            _draggingItem.fullWidth = 0.0;

            CaptureMouse();

            // One rectangle is made per item in Items order; the dragged one becomes the proxy and
            // the others are placed at their container offsets.
            popupCanvas.Children.Clear();
            foreach (object it in Items)
            {
                UIElement container = ItemContainerGenerator.ContainerFromItem(it) as UIElement;
                Rectangle r = new Rectangle();
                r.Width = container.RenderSize.Width;
                r.Height = container.RenderSize.Height;
                _draggingItem.fullWidth += r.Width;
                r.Fill = new ImageBrush(BitmapFrame.Create(RenderBitmap(container)));

                if (container == _draggingItem.originalSource)
                {
                    _draggingItem.proxyElement = r;
                }
                else
                {
                    Vector offset = VisualTreeHelper.GetOffset(container);
                    popupCanvas.Children.Add(r);
                    Canvas.SetLeft(r, offset.X);
                    Canvas.SetTop(r, offset.Y);
                }
            }

            if (_draggingItem.proxyElement != null)
            {
                _draggingItem.offset = VisualTreeHelper.GetOffset(_draggingItem.originalSource);
                // The proxy is added after the others, so it draws on top and the Count - 2 loops
                // in _OnMouseMove skip it.
                popupCanvas.Children.Add(_draggingItem.proxyElement);
                Canvas.SetLeft(_draggingItem.proxyElement, _draggingItem.offset.X);
                Canvas.SetTop(_draggingItem.proxyElement, _draggingItem.offset.Y);

                _draggingItem.startIndex = 0;
                // Counts the non-proxy snapshots lying left of the original offset; for items A,
                // B, C and D each 100 wide with B dragged, only A at 0 is left of 100, so
                // startIndex is 1.
                while (_draggingItem.offset.X > Canvas.GetLeft(popupCanvas.Children[_draggingItem.startIndex]) &&
                    _draggingItem.startIndex < popupCanvas.Children.Count)
                {
                    _draggingItem.startIndex++;
                }
            }

            _draggingItem.originalSource.Visibility = Visibility.Hidden;
            popupCanvas.Visibility = Visibility.Visible;
            itemsControl.Visibility = Visibility.Hidden;

            // Fades the canvas background to a half-transparent grey over 250 ms to mark drag
            // mode.
            ColorAnimation anim = new ColorAnimation(Color.FromArgb(127, 127, 127, 127), TimeSpan.FromMilliseconds(250));
            popupCanvasBackgroundBrush.BeginAnimation(SolidColorBrush.ColorProperty, anim);
        }
        /// <summary>
        /// Releases capture, restores the original item and turns the proxy's final position into a
        /// move. It also runs when no drag is active, then only resetting visibility and clearing
        /// the canvas.
        /// </summary>
        void StopDraggingItem()
        {
            ReleaseMouseCapture();

            if (_draggingItem != null)
            {
                if (_draggingItem.originalSource != null)
                {
                    _draggingItem.originalSource.Visibility = Visibility.Visible;
                }

                _draggingItem.endIndex = 0;
                // endIndex counts the non-proxy snapshots left of the proxy; continuing the A to D
                // example, dropping B with its left at 250 passes A at 0 and C at 200 but not D at
                // 300, so endIndex is 2 and MoveItem(1, 2) gives A, C, B, D.
                while (Canvas.GetLeft(_draggingItem.proxyElement) > Canvas.GetLeft(popupCanvas.Children[_draggingItem.endIndex]) &&
                    _draggingItem.endIndex < popupCanvas.Children.Count)
                {
                    _draggingItem.endIndex++;
                }

                if (_draggingItem.startIndex != _draggingItem.endIndex) MoveItem(_draggingItem.startIndex, _draggingItem.endIndex);
            }

            _draggingItem = null;
            popupCanvas.Visibility = Visibility.Hidden;
            itemsControl.Visibility = Visibility.Visible;
            popupCanvas.Children.Clear();
        }
        /// <summary>
        /// Moves the item at oldIndex to newIndex. It returns at once when there are no items and
        /// throws ArgumentOutOfRangeException when either index is outside Items.
        /// </summary>
        public void MoveItem(int oldIndex, int newIndex)
        {
            if (!HasItems) return;

            if (oldIndex < 0 || oldIndex >= Items.Count ||
                newIndex < 0 || newIndex >= Items.Count)
                throw new ArgumentOutOfRangeException();

            // For a string ObservableCollection source, Move updates the bound collection
            // directly; any other source goes through the Items collection.
            if (ItemsSource is System.Collections.ObjectModel.ObservableCollection<string>)
            {
                (ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>).Move(oldIndex, newIndex);
            }
            else
            {
                object item = Items[oldIndex];
                Items.RemoveAt(oldIndex);
                Items.Insert(newIndex, item);
            }
        }

        /// <summary>
        /// Draws the element through a VisualBrush into a DrawingVisual and renders it at 96 dpi.
        /// The size is truncated to whole pixels, so a width of 120.7 gives a 120-pixel bitmap.
        /// </summary>
        RenderTargetBitmap RenderBitmap(UIElement element)
        {
            double x = 0;
            double y = 0;

            int renderWidth = (int)element.RenderSize.Width;
            int renderHeight = (int)element.RenderSize.Height;

            double dpiX = 96;
            double dpiY = 96;

            System.Windows.Media.PixelFormat pixelFormat = PixelFormats.Default;

            VisualBrush sourceBrush = new VisualBrush(element);

            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            dc.DrawRectangle(sourceBrush, null, new Rect(x, y, renderWidth, renderHeight));
            dc.Close();

            RenderTargetBitmap rtb = new RenderTargetBitmap(renderWidth, renderHeight, dpiX, dpiY, pixelFormat);
            rtb.Render(dv);

            return rtb;
        }
        #endregion

        public event RoutedEventHandler DeleteRequested
        {
            add { AddHandler(DeleteRequestedEvent, value); }
            remove { RemoveHandler(DeleteRequestedEvent, value); }
        }
        void RaiseDeleteRequestedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(DeleteRequestedEvent, this);
            RaiseEvent(args);
        }

        public event RoutedEventHandler DeleteQuestionRequested
        {
            add { AddHandler(DeleteQuestionRequestedEvent, value); }
            remove { RemoveHandler(DeleteQuestionRequestedEvent, value); }
        }
        /// <summary>
        /// The sender becomes the event source, so handlers can tell which question container the
        /// request is for.
        /// </summary>
        void RaiseDeleteQuestionRequestedEvent(object sender)
        {
            RoutedEventArgs args = new RoutedEventArgs(DeleteQuestionRequestedEvent, sender);
            RaiseEvent(args);
        }

        void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            RaiseDeleteRequestedEvent();
        }
        void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            btnMenuSubMenu.IsOpen = true;
        }

        /// <summary>
        /// Binds Header to the model sequence's Name and ItemsSource to its Order, so the items
        /// shown are the entries of Order.
        /// </summary>
        public void SetSequence(Model.Sequence sequence)
        {
            this.SetBinding(HeaderProperty, new Binding("Name") { Source = sequence });
            this.SetBinding(Sequence.ItemsSourceProperty, new Binding("Order") { Source = sequence });
        }

        /// <summary>
        /// A selected sequence gets a 3-pixel border, a white background and a 1-pixel margin. An
        /// unselected one gets a thin border, a Gainsboro background and extra top and bottom
        /// margin, and IsEnabled follows the selection.
        /// </summary>
        public void Select(bool selected)
        {
            if (bdrRoot != null)
            {
                if (selected)
                {
                    bdrRoot.BorderThickness = new Thickness(3);
                    bdrRoot.Background = System.Windows.Media.Brushes.White;
                    bdrRoot.Margin = new Thickness(1);
                }
                else
                {
                    bdrRoot.BorderThickness = new Thickness(1);
                    bdrRoot.Background = System.Windows.Media.Brushes.Gainsboro;
                    bdrRoot.Margin = new Thickness(1, 7, 1, 7);
                }
            }

            IsEnabled = selected;
        }

        /// <summary>
        /// Properties are matched by name; ItemForItemContainer is set when this control is itself
        /// the container for a Model.Sequence in a parent list, and that is when SetSequence is
        /// called.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "ItemForItemContainer")
            {
                Model.Sequence m = e.NewValue as Model.Sequence;
                if (m != null)
                    SetSequence(m);
            }
            else if (e.Property.Name == "IsSelected")
            {
                Select((bool)e.NewValue);
            }
        }
        /// <summary>
        /// Each SequenceItem container binds Model and ShowAskedStatus to this control. Its
        /// DeleteRequested is re-raised as DeleteQuestionRequested, and its MouseDown feeds the
        /// drag logic.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var msi = new SequenceItem();
            msi.SetBinding(SequenceItem.ModelProperty, new Binding("Model") { Source = this });
            msi.SetBinding(SequenceItem.ShowAskedStatusProperty, new Binding("ShowAskedStatus") { Source = this });
            msi.DeleteRequested += sequenceItem_DeleteRequested;
            msi.MouseDown += sequenceItem_MouseDown;
            return msi;
        }
        private void sequenceItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                OnMouseLeftButtonDown(e);
        }
        private void sequenceItem_DeleteRequested(object sender, RoutedEventArgs e)
        {
            RaiseDeleteQuestionRequestedEvent(sender);
        }

        /// <summary>
        /// Creates a question, adds it to the active sequence and selects it by ID, because the
        /// items here are question IDs.
        /// </summary>
        private void btnAddNewQuestion_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                var q = Model.AddNewQuestion();
                Model.AddQuestionToSequence(q, Model.ActiveSequenceIndex);
                this.SelectedItem = q.ID;
            }
        }

        /// <summary>
        /// Raises the request with the selected item's container as source, so handlers receive the
        /// same kind of source as when the item itself asks.
        /// </summary>
        private void mnuSequenceDeleteQuestion_Click(object sender, RoutedEventArgs e)
        {
            RaiseDeleteQuestionRequestedEvent(ItemContainerGenerator.ContainerFromItem(SelectedItem));
        }

        /// <summary>
        /// Finds the first question whose ID equals the selected item, duplicates it and adds the
        /// copy to the active sequence only. Nothing happens if no question matches.
        /// </summary>
        private void mnuSequenceDuplicateInSequence_Click(object sender, RoutedEventArgs e)
        {
            foreach(var q in Model.Questions)
            {
                if(q.ID.Equals(SelectedItem))
                {
                    var newq = Model.DuplicateQuestion(q);
                    Model.AddQuestionToSequence(newq, Model.ActiveSequenceIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// Same lookup as the previous handler, but the copy is added to every sequence through
        /// AddQuestionToAllSequences.
        /// </summary>
        private void mnuSequenceDuplicateInAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var q in Model.Questions)
            {
                if (q.ID.Equals(SelectedItem))
                {
                    var newq = Model.DuplicateQuestion(q);
                    Model.AddQuestionToAllSequences(newq);
                    return;
                }
            }
        }
    }
}
