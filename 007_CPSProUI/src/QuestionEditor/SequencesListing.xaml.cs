/*
 * Lets the user pick and drag-reorder a horizontal or vertical strip of sequences, where each
 * item's container is a Sequence control bound to this list's Model. A left press records a point,
 * and moving more than 7 pixels starts a drag that swaps the live items for bitmap snapshots on a
 * popup canvas. The dragged snapshot follows the pointer while the others slide aside with short
 * animations. On release or mouse leave, the proxy's final slot among the snapshots decides the
 * MoveItem call. Selection, delete requests and the inner SelectedSequenceItem flow through each
 * container's events and the shared Model.
 */
using CPSProUI.i18n;
using CPSProUI.QuestionEditor.AutomationPeers;
using CPSProUI.QuestionEditor.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CPSProUI.QuestionEditor
{
    public partial class SequencesListing : ListBox
    {
        /// <summary>
        /// Named parts of the control template, looked up once in the constructor; they stay null
        /// in design mode because the constructor returns before the lookup.
        /// </summary>
        ItemsPresenter itemsControl = null;
        ScrollViewer scrollViewer = null;
        Canvas popupCanvas = null;
        SolidColorBrush popupCanvasBackgroundBrush = null;

        /// <summary>
        /// State for one drag: the hidden source container, its snapshot proxy, its slot before and
        /// after, the leftmost and rightmost edges of all items, and the pointer's X offset inside
        /// the grabbed item.
        /// </summary>
        private class DragItem
        {
            public UIElement originalSource;
            public Rectangle proxyElement;

            public Vector offset;
            public int startIndex;
            public int endIndex;
            public double start;
            public double end;

            public double dx;
        }

        /// <summary>
        /// Set by StartDraggingItem and cleared by StopDraggingItem; while non-null, mouse moves
        /// reposition its proxy.
        /// </summary>
        DragItem _draggingItem = null;
        bool _mouseDown = false;
        Point _mouseDownLocation;
        bool _isDragging = false;

        public SequencesListing()
        {
            InitializeComponent();

            //Fix for WPF Designer issue
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // The template must be applied before Template.FindName can return the named parts
            // below.
            this.ApplyTemplate();

            //Find template items
            itemsControl = this.Template.FindName("itemsControl", this) as ItemsPresenter;
            scrollViewer= this.Template.FindName("scrollViewer", this) as ScrollViewer;
            popupCanvas = this.Template.FindName("popupCanvas", this) as Canvas;
            popupCanvasBackgroundBrush= this.Template.FindName("popupCanvasBackgroundBrush", this) as SolidColorBrush;

            //Register Scroll viewer
            ScrollViewer.SetHorizontalScrollBarVisibility(scrollViewer, ScrollBarVisibility.Auto);
            // Matches the default Horizontal orientation, because the property-changed callback
            // only runs when the value changes.
            ScrollViewer.SetVerticalScrollBarVisibility(scrollViewer, ScrollBarVisibility.Hidden);

            //Register special events
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(this._OnMouseLeftButtonDown), true);
            // Registered with handledEventsToo set to true, so the press and release still reach
            // this control when a child has already marked them handled.
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(this._OnMouseLeftButtonUp), true);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies a fixed automation name for the list in place of the default ListBox peer.
            return new ListAutomationPeer(this, "List of Sequences");
        }
        
        #region Properties

        public Orientation Orientation
        {
            get
            {
                return (Orientation)this.GetValue(OrientationProperty);
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SequencesListing),
                new UIPropertyMetadata(Orientation.Horizontal, new PropertyChangedCallback(OnOrientationPropertyChanged)));
        /// <summary>
        /// Shows a scrollbar only along the layout direction and hides the other; any other
        /// orientation value leaves the scrollbars unchanged.
        /// </summary>
        private static void OnOrientationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SequencesListing obj = sender as SequencesListing;
            if (obj == null)
                return;
            switch (obj.Orientation)
            {
                case Orientation.Horizontal:
                    ScrollViewer.SetHorizontalScrollBarVisibility(obj.scrollViewer, ScrollBarVisibility.Auto);
                    ScrollViewer.SetVerticalScrollBarVisibility(obj.scrollViewer, ScrollBarVisibility.Hidden);
                    break;
                case Orientation.Vertical:
                    ScrollViewer.SetHorizontalScrollBarVisibility(obj.scrollViewer, ScrollBarVisibility.Hidden);
                    ScrollViewer.SetVerticalScrollBarVisibility(obj.scrollViewer, ScrollBarVisibility.Auto);
                    break;
                default:
                    break;
            }
        }

        public string Header
        {
            get
            {
                return (string)this.GetValue(HeaderProperty);
            }
            set
            {
                this.SetValue(HeaderProperty, value);
            }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SequencesListing), new UIPropertyMetadata("<Header>"));

        public QuestionListProvider Model
        {
            get
            {

                return (QuestionListProvider)this.GetValue(ModelProperty);
            }
            set
            {
                this.SetValue(ModelProperty, value);
            }
        }

        /// <summary>
        /// Passed to every Sequence container through the binding made in
        /// GetContainerForItemOverride.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
    DependencyProperty.Register("Model", typeof(QuestionListProvider), typeof(SequencesListing),
    new UIPropertyMetadata(null));


        #endregion

        #region dependency properties

        public static readonly DependencyProperty SelectedSequenceItemProperty =
        DependencyProperty.Register("SelectedSequenceItem", typeof(object), typeof(SequencesListing),
        new PropertyMetadata(null, OnSelectedSequenceItemChanged));
        
        public object SelectedSequenceItem
        {
            get { return (GetValue(SelectedSequenceItemProperty)); }
            set { SetValue(SelectedSequenceItemProperty, value); }
        }

        /// <summary>
        /// Pushes the new value down into the Sequence container of the currently selected item;
        /// nothing happens when no item is selected or its container isn't generated as a Sequence.
        /// </summary>
        private static void OnSelectedSequenceItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SequencesListing obj= sender as SequencesListing;
            if (obj == null)
                return;
            if (obj.SelectedItem != null)
            {
                Sequence s = (obj.ItemContainerGenerator.ContainerFromItem(obj.SelectedItem) as Sequence);
                if (s != null)
                    s.SelectedItem = e.NewValue;
            }
        }
        #endregion

        #region Elements dragging

        /// <summary>
        /// Any exception raised while dragging is caught and ignored here, so a failed drag step
        /// leaves the list in its current state.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);

                if (!_mouseDown)
                    return;

                // The threshold is a Manhattan distance: moving 4 pixels right and 4 down gives 8,
                // which starts the drag, while 3 and 4 gives 7, which doesn't.
                if ((System.Math.Abs(_mouseDownLocation.X - e.GetPosition(this).X) + System.Math.Abs(_mouseDownLocation.Y - e.GetPosition(this).Y)) > 7 && !_isDragging)
                {
                    _isDragging = true;
                    this.FindItemAndStartDragging(e);
                    _OnMouseMove(e.GetPosition(this.popupCanvas));
                }
                else if (_isDragging)
                {
                    // Called on every move while dragging; it starts a new drag only for a
                    // container under the pointer that doesn't report IsDraggingItem.
                    this.FindItemAndStartDragging(e);                
                    _OnMouseMove(e.GetPosition(this.popupCanvas));
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the proxy to follow the pointer and slides each other snapshot that the proxy's
        /// edges overlap out of the way.
        /// </summary>
        private void _OnMouseMove(Point location)
        {
            try
            {
                if (_draggingItem != null)
                {
                    // Subtracting dx keeps the grab point under the pointer: an item grabbed 30
                    // pixels in, with the pointer at 200, gets a proxy left edge of 170.
                    double left = location.X - _draggingItem.dx;
                    double right = left + _draggingItem.proxyElement.Width;

                    // Clamped between 0 and end minus the proxy width; with end 600 and width 100,
                    // a left of 550 becomes 500 and a negative left becomes 0.
                    Canvas.SetLeft(_draggingItem.proxyElement, System.Math.Min(System.Math.Max(0, left), _draggingItem.end - _draggingItem.proxyElement.Width));

                    // Starts at Count - 2 because the proxy is always the last child added, so
                    // only the other snapshots are tested.
                    for (int j = popupCanvas.Children.Count - 2; j >= 0; j--)
                    {
                        Rectangle child = popupCanvas.Children[j] as Rectangle;

                        double left2 = Canvas.GetLeft(child);
                        double width2 = child.Width;
                        double right2 = left2 + width2;

                        double mid2 = left2 + width2 / 2;

                        // The proxy's left edge is inside this snapshot's left half, so the
                        // snapshot slides right by the proxy's width.
                        if (left >= left2 && left <= mid2)
                        {
                            // Tag holds the running animation and marks the snapshot busy, so
                            // repeated mouse moves don't restart it.
                            if (child.Tag == null)
                            {
                                double newX = left2 + _draggingItem.proxyElement.Width;
                                DoubleAnimation animation = new DoubleAnimation(newX, TimeSpan.FromMilliseconds(150));
                                // With FillBehavior.Stop, the animated value is dropped when the
                                // animation ends, so the Completed handler must set the final
                                // Canvas.Left values itself.
                                animation.FillBehavior = FillBehavior.Stop;
                                animation.Completed += (object sender, EventArgs ea) =>
                                {
                                    try
                                    {
                                        double tempX = _draggingItem.end;
                                        // Packs this snapshot and all later ones right-aligned
                                        // against end: with widths of 100, end 400 and this child
                                        // at index 1 of 0..2, index 2 goes to 300 and index 1 to
                                        // 200.
                                        for (int i = popupCanvas.Children.Count - 2, first = popupCanvas.Children.IndexOf(child), temp = 0; i >= first; i--)
                                        {
                                            var snapshot = popupCanvas.Children[i] as Rectangle;
                                            Canvas.SetLeft(snapshot, tempX - snapshot.Width - temp);
                                            tempX -= snapshot.Width;
                                        }
                                        child.Tag = null;
                                    }
                                    catch
                                    { }
                                };
                                child.Tag = animation;
                                child.BeginAnimation(Canvas.LeftProperty, animation, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                        else if (right >= mid2 && right <= right2)
                        {
                            if (child.Tag == null)
                            {
                                double newX = left2 - _draggingItem.proxyElement.Width;
                                DoubleAnimation animation = new DoubleAnimation(newX, TimeSpan.FromMilliseconds(150));
                                animation.FillBehavior = FillBehavior.Stop;
                                animation.Completed += (object sender, EventArgs ea) =>
                                {
                                    try
                                    {
                                        double tempX = _draggingItem.start;
                                        double temp = 0;
                                        // Packs every snapshot before this one left-aligned from
                                        // start, then places this one at its animated target: with
                                        // widths of 100 and start 0, indexes 0 and 1 go to 0 and
                                        // 100.
                                        for (int i = 0; i < popupCanvas.Children.IndexOf(child); i++)
                                        {
                                            var snapshot = popupCanvas.Children[i] as Rectangle;
                                            Canvas.SetLeft(snapshot, tempX + temp);
                                            tempX += snapshot.Width;
                                        }
                                        Canvas.SetLeft(child, newX);
                                        child.Tag = null;
                                    }
                                    catch
                                    { }
                                };
                                child.Tag = animation;
                                child.BeginAnimation(Canvas.LeftProperty, animation, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        

        /// <summary>
        /// Leaving the control ends any drag in progress exactly as a button release would.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            
            _mouseDown = false;
            this.StopDraggingItem();
        }

        private void _OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            _mouseDown = true;
            _mouseDownLocation = e.GetPosition(this);
        }

        protected void _OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            _mouseDown = false;
            this.StopDraggingItem();
        }

        /// <summary>
        /// Starts a drag on the first container the pointer is over and records where inside that
        /// container it was grabbed.
        /// </summary>
        private void FindItemAndStartDragging(MouseEventArgs e)
        {
            foreach (var item in this.Items)
            {
                Sequence obj = (this.ItemContainerGenerator.ContainerFromItem(item) as Sequence);
                if (obj.IsMouseOver)
                {
                    if (obj.IsDraggingItem)
                        break;

                    this.StartDraggingItem(obj);

                    if (_draggingItem == null)
                        break;

                    _draggingItem.dx = e.GetPosition(obj).X;
                    break;
                }
            }
        }

        /// <summary>
        /// Captures the mouse so moves and the release keep arriving here while the pointer is
        /// outside items.
        /// </summary>
        private void StartDraggingItem(UIElement item)
        {
            this.CaptureMouse();

            _draggingItem = new DragItem();
            _draggingItem.originalSource = item;
            _draggingItem.proxyElement = null;
            // Infinite seeds let the loop below shrink start to the leftmost item edge and grow
            // end to the rightmost one.
            _draggingItem.start = Double.PositiveInfinity;
            _draggingItem.end = Double.NegativeInfinity;
            
            // Every snapshot is rebuilt from the current layout each time a drag starts.
            this.popupCanvas.Children.Clear();
            
            foreach (var i in this.Items)
            {
                UIElement itemObj = (this.ItemContainerGenerator.ContainerFromItem(i) as UIElement);

                Rectangle rect = new Rectangle();
                rect.Width = itemObj.RenderSize.Width;
                rect.Height = itemObj.RenderSize.Height;

                rect.Fill = new ImageBrush(BitmapFrame.Create(RenderBitmap(itemObj)));
                

                
                Vector offset = VisualTreeHelper.GetOffset(itemObj);

                if (_draggingItem.start > offset.X)
                    _draggingItem.start = offset.X;
                if (_draggingItem.end < offset.X + rect.Width)
                    _draggingItem.end = offset.X + rect.Width;

                // The grabbed item becomes the proxy and is held back so it can be added last,
                // above the others and at the index the move code skips.
                if (itemObj == _draggingItem.originalSource)
                {
                    _draggingItem.proxyElement = rect;
                }
                else
                {
                    this.popupCanvas.Children.Add(rect);
                    Canvas.SetLeft(rect, offset.X);
                    Canvas.SetTop(rect, offset.Y);
                }
            }
            
            if (_draggingItem.proxyElement != null)
            {
                _draggingItem.offset = VisualTreeHelper.GetOffset(item);

                this.popupCanvas.Children.Add(_draggingItem.proxyElement);
                Canvas.SetLeft(_draggingItem.proxyElement, _draggingItem.offset.X);
                Canvas.SetTop(_draggingItem.proxyElement, _draggingItem.offset.Y);

                //save original index
                _draggingItem.startIndex = 0;
                // Counts the snapshots whose left edge lies left of the grabbed item; that count
                // is its original index in the list.
                while (_draggingItem.offset.X > Canvas.GetLeft(this.popupCanvas.Children[_draggingItem.startIndex]) && _draggingItem.startIndex < this.popupCanvas.Children.Count)
                    _draggingItem.startIndex++;
            }
            
            
            
            
            // The live items are hidden behind the canvas, so only the snapshots are seen moving
            // during the drag.
            _draggingItem.originalSource.Visibility = Visibility.Hidden;
            this.popupCanvas.Visibility = System.Windows.Visibility.Visible;
            this.itemsControl.Visibility = System.Windows.Visibility.Hidden;

            // Fades the canvas background to a half-transparent grey over 250 ms.
            ColorAnimation animation = new ColorAnimation(Color.FromArgb(127, 127, 127, 127), TimeSpan.FromMilliseconds(250));
            this.popupCanvasBackgroundBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        /// <summary>
        /// Ends a drag: restores the live items and, if the proxy landed in a different slot, moves
        /// the underlying item there.
        /// </summary>
        private void StopDraggingItem()
        {
            
            this.ReleaseMouseCapture();
            _isDragging = false;

            if (_draggingItem != null && _draggingItem.proxyElement != null)
            {
                if (_draggingItem.originalSource != null)
                    _draggingItem.originalSource.Visibility = Visibility.Visible;

                _draggingItem.endIndex = 0;
                // Counted the same way as startIndex, but from the proxy's final left edge, so
                // both indexes use the same scale.
                while (Canvas.GetLeft(_draggingItem.proxyElement) > Canvas.GetLeft(this.popupCanvas.Children[_draggingItem.endIndex]) && _draggingItem.endIndex < this.popupCanvas.Children.Count)
                    _draggingItem.endIndex++;

                if (_draggingItem.startIndex != _draggingItem.endIndex)
                    this.MoveItem(_draggingItem.startIndex, _draggingItem.endIndex);
            }

            _draggingItem = null;

            this.popupCanvas.Visibility = System.Windows.Visibility.Hidden;
            this.itemsControl.Visibility = System.Windows.Visibility.Visible;
            // Clears the snapshots so the next drag starts from an empty canvas.
            this.popupCanvas.Children.Clear();
        }

        /// <summary>
        /// Moves one item from oldIndex to newIndex; does nothing on an empty list and throws
        /// ArgumentOutOfRangeException when either index is out of range.
        /// </summary>
        public void MoveItem(int oldIndex, int newIndex)
        {
            if (!this.HasItems)
                return;

            if (oldIndex < 0 || oldIndex >= this.Items.Count || newIndex < 0 || newIndex >= this.Items.Count)
                throw new ArgumentOutOfRangeException();

            // An ObservableCollection source is moved in place, raising one Move change instead of
            // a remove and an add.
            if (this.ItemsSource is ObservableCollection<Model.Sequence>)
            {
                (this.ItemsSource as ObservableCollection<Model.Sequence>).Move(oldIndex, newIndex);
            }
            else
            {
                int absDiff = oldIndex - newIndex;
                int delta = System.Math.Abs(absDiff);

                double diffNormal = absDiff / delta;
                

                // This fallback edits Items directly, which WPF permits only when no ItemsSource
                // is in use.
                object removedItem = this.Items[oldIndex];
                this.Items.RemoveAt(oldIndex);
                this.Items.Insert(newIndex, removedItem);
            }
        }

        /// <summary>
        /// Snapshots an element at its current render size, truncated to whole pixels, at 96 DPI.
        /// </summary>
        private RenderTargetBitmap RenderBitmap(UIElement element)
        {
            double x = 0;
            double y = 0;
            int width = (int)element.RenderSize.Width;
            int height = (int)element.RenderSize.Height;
            double dpiX = 96; // this is the magic number
            double dpiY = 96; // this is the other magic number
            PixelFormat pixelFormat = PixelFormats.Default; // this is the required pixel format, because we'll use the context

            // Drawing through a VisualBrush at 0,0 puts the element's own top-left at the bitmap's
            // origin, whatever its position inside its parent.
            VisualBrush sourceBrush = new VisualBrush(element);

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            drawingContext.DrawRectangle(sourceBrush, null, new Rect(x, y, width, height));
            drawingContext.Close();

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, dpiX, dpiY, pixelFormat);
            bmp.Render(drawingVisual);

            return bmp;
        }

        #endregion

        #region Selection

        /// <summary>
        /// Picks the selected item by testing the press point against each container's bounds, not
        /// by relying on the pressed container.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            Point p = e.GetPosition(this);
            // Adding the horizontal scroll offset turns the point into the panel coordinates that
            // GetOffset reports for each container.
            p.X += scrollViewer.HorizontalOffset; // We ignore vertical scrollbar

            foreach (var item in this.Items)
            {
                FrameworkElement obj = (this.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement);

                Vector offset = VisualTreeHelper.GetOffset(obj);

                // The first container whose rectangle contains the point wins, and the loop stops
                // there.
                if (p.X >= offset.X && p.X <= offset.X + obj.ActualWidth && p.Y >= offset.Y && p.Y <= offset.Y + obj.ActualHeight)
                {
                    this.SelectedItem = item;
                    break;
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Every container is a Sequence whose Model follows this list's Model, with its delete and
        /// selection events routed back to this list.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var obj = new Sequence();
            obj.SetBinding(Sequence.ModelProperty, new Binding("Model") { Source = this} );

            obj.DeleteRequested += sequence_DeleteRequested;
            obj.DeleteQuestionRequested += sequence_DeleteQuestionRequested;
            obj.SelectionChanged += sequence_SelectionChanged;
            return obj;
        }


        /// <summary>
        /// Publishes the inner selection of whichever Sequence changed through this list's
        /// SelectedSequenceItem.
        /// </summary>
        private void sequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedSequenceItem = (sender as Sequence).SelectedItem;
            
        }
        
        /// <summary>
        /// Acts only when the request came from a SequenceItem, and deletes that question by ID
        /// from the shared Model after the user confirms.
        /// </summary>
        private void sequence_DeleteQuestionRequested(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is SequenceItem SeqItem)
            {
                if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_questioneditor__delete_question_message"), I18n.tr("cpsproi18n_questioneditor_delete_question_title")) == MessageBoxResult.Yes)
                {
                    String idToDelete = SeqItem.ID;
                    this.Model.DeleteQuestionById(idToDelete);
                }
            }
        }


        /// <summary>
        /// Deletes the sequence whose container raised the request, after confirmation; the last
        /// remaining sequence is refused with a message.
        /// </summary>
        private void sequence_DeleteRequested(object sender, RoutedEventArgs e)
        {   
            var sequence = sender as Sequence;
            
            if (sequence != null)
            {
                var item = this.ItemContainerGenerator.ItemFromContainer(sequence);
                if (item != null)
                {
                    if (sequence.Model.Sequences.Count == 1)
                    {
                        MessageBox.Show(I18n.tr("cpsproi18n_sequenceslisting__error_only_one_sequence"));
                        return;
                    }
                    if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_questioneditor__delete_sequence_message"), I18n.tr("cpsproi18n_questioneditor__delete_sequence_title")) == MessageBoxResult.Yes)
                    {
                        this.Model.DeleteSequence(item as Model.Sequence);
                        try
                        {
                            // Re-selects the Model's active sequence after deletion; any exception
                            // from that assignment is ignored.
                            this.SelectedItem = this.Model.ActiveSequence;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion

    }
}
