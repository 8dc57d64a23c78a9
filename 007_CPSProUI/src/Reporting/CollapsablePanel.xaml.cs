using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CPSProUI.Reporting
{
    /// <summary>
    /// Interaction logic for CollapsablePanel.xaml
    /// </summary>
    public partial class CollapsablePanel : System.Windows.Controls.UserControl
    {
        #region Constructor
        /// <summary>
        /// Public Constructor
        /// </summary>
        public CollapsablePanel()
        {
            InitializeComponent();
            // Smallest width in device-independent units that a divider drag can give the left
            // column.
            mMinWidth = 100;

            // Measuring with unbounded space gives the label its natural size before any layout
            // pass, so DesiredSize is usable inside the constructor.
            collapsedTitle.Measure(new Size(double.MaxValue, double.MaxValue));

            // Collapsed width is the rotated title tab's height plus its vertical margins, because
            // the 90-degree LayoutTransform turns the tab's height into horizontal width. It is
            // computed once here, so a Title set later does not resize the collapsed column.
            PanelACollapsedWidth = collapsedTitle.DesiredSize.Height + collapsedTitle.Margin.Top + collapsedTitle.Margin.Bottom;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Backing store for the PanelA property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty PanelAProperty =
            DependencyProperty.Register("PanelA", typeof(UIElement), typeof(CollapsablePanel), null);

        /// <summary>
        /// Gets or sets the PanelA
        /// </summary>
        /// <returns>The UIElement that specifies the PanelA.</returns>
        public UIElement PanelA
        {
            get
            {
                return (UIElement)GetValue(PanelAProperty);
            }

            set
            {
                SetValue(PanelAProperty, value);
            }
        }

        /// <summary>
        /// Backing store for the PanelAWidth property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty PanelAWidthProperty =
            DependencyProperty.Register("PanelAWidth", typeof(double), typeof(CollapsablePanel), new PropertyMetadata(200.0, OnPanelAWidthChanged));

        /// <summary>
        /// Gets or sets the PanelAWidth
        /// </summary>
        /// <returns>The double that specifies the PanelAWidth.</returns>
        public double PanelAWidth
        {
            get
            {
                return (double)GetValue(PanelAWidthProperty);
            }

            set
            {
                SetValue(PanelAWidthProperty, value);
            }
        }

        /// <summary>
        /// Static Method to handle the change event for PanelAWidth
        /// </summary>
        /// <param name="sender">DependnecyObject that sent the event</param>
        /// <param name="e">DependencyProperty Change Arguments</param>
        private static void OnPanelAWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            double width = (double)e.NewValue;
            Console.WriteLine("PanelAWidth changed: " + width.ToString());
        }

        /// <summary>
        /// Backing store for the PanelAExpanedWidth property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty PanelAExpandedWidthProperty =
            DependencyProperty.Register("PanelAExpandedWidth", typeof(double), typeof(CollapsablePanel), new PropertyMetadata(200.0));

        /// <summary>
        /// Gets or sets the PanelAExpandedWidth
        /// </summary>
        /// <returns>The double that specifies the PanelAExpandedWidth.</returns>
        public double PanelAExpandedWidth
        {
            get
            {
                return (double)GetValue(PanelAExpandedWidthProperty);
            }

            set
            {
                SetValue(PanelAExpandedWidthProperty, value);
            }
        }

        /// <summary>
        /// Backing store for the PanelACollapsedWidth property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty PanelACollapsedWidthProperty =
            DependencyProperty.Register("PanelACollapsedWidth", typeof(double), typeof(CollapsablePanel), new PropertyMetadata(0.0));

        /// <summary>
        /// Gets or sets the PanelACollapsedWidth
        /// </summary>
        /// <returns>The double that specifies the PanelACollapsedWidth.</returns>
        public double PanelACollapsedWidth
        {
            get
            {
                return (double)GetValue(PanelACollapsedWidthProperty);
            }

            set
            {
                SetValue(PanelACollapsedWidthProperty, value);
            }
        }

        /// <summary>
        /// Backing store for the PanelB property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty PanelBProperty =
            DependencyProperty.Register("PanelB", typeof(UIElement), typeof(CollapsablePanel), null);

        /// <summary>
        /// Gets or sets the PanelB
        /// </summary>
        /// <returns>The UIElement that specifies the PanelB.</returns>
        public UIElement PanelB
        {
            get
            {
                return (UIElement)GetValue(PanelBProperty);
            }

            set
            {
                SetValue(PanelBProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        /// <remarks>
        /// Registers the "Title" dependency property with the specified property name, property type, owner type, and property metadata.
        /// The dependency property supports string values and provides change notification through the OnTitleChanged callback method.
        /// </remarks>
        private static DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(CollapsablePanel), new PropertyMetadata(string.Empty, OnTitleChanged));

        /// <summary>
        /// Gets or sets the Title
        /// </summary>
        /// <returns>The string that specifies the Title.</returns>
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Static Method to handle the change event for title
        /// </summary>
        /// <param name="o">DependnecyObject that sent the event</param>
        /// <param name="e">DependencyProperty Change Arguments</param>
        private static void OnTitleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Both events bubble, so a parent element can handle them without subscribing to this
        /// control directly.
        /// </summary>
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent(
        "Expanded",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(CollapsablePanel));

        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent(
        "Collapsed",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(CollapsablePanel));

        /// <summary>
        /// Occurs when the CollapsablePanel is expanded.
        /// </summary>
        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        /// <summary>
        /// Method to raise the ExpandedEvent.
        /// </summary>
        private void RaiseExpandedEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(ExpandedEvent);
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Occurs when the CollapsablePanel is collpased.
        /// </summary>
        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        /// <summary>
        /// Method to raise the CollpasedEvent.
        /// </summary>
        private void RaiseCollapsedEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(CollapsedEvent);
            RaiseEvent(eventArgs);
        }

        #endregion

        #region IsExpanded

        /// <summary>
        /// Backing store for the IsExpanded property
        /// </summary>
        /// <remarks>Register a dependency property with the specified property name, property type, owner type, and property metadata.</remarks>
        public static DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CollapsablePanel), new PropertyMetadata(true, OnIsExpandedChanged));

        /// <summary>
        /// Gets or sets the IsExpanded
        /// </summary>
        /// <returns>The bool that specifies the IsExpanded.</returns>
        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }

            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Static Method to handle the change event for IsExpanded
        /// </summary>
        /// <param name="o">DependnecyObject that sent the event</param>
        /// <param name="e">DependencyProperty Change Arguments</param>
        private static void OnIsExpandedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CollapsablePanel cp = o as CollapsablePanel;
            // The callback is registered only for CollapsablePanel, but the cast is still checked
            // before use.
            if (null == cp)
            {
                return;
            }

            // Expanding only raises the event; the column width comes back through the style
            // binding to PanelAWidth, not through this callback.
            if ((bool)e.NewValue)
            {
                cp.RaiseExpandedEvent();
            }
            else
            {
                // PanelAWidth is copied into PanelAExpandedWidth just as the panel collapses. The
                // column then takes PanelACollapsedWidth from the style trigger, and PanelAWidth
                // keeps its value, so on expand the column binds back to the same width.
                cp.PanelAExpandedWidth = cp.PanelAWidth;
                cp.RaiseCollapsedEvent();
            }
        }

        #endregion

        #region Resizing

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void theDivider_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsExpanded)
            {
                // The current cursor is saved so that MouseLeave and MouseUp can put it back.
                mCursor = Cursor;

                Cursor = Cursors.SizeWE;
            }
        }

        private void theDivider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsExpanded)
            {
                Cursor = mCursor;
                mCursor = null;
            }
        }

        private void theDivider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resizing starts only when expanded; the collapsed column has a fixed width and must
            // not be dragged.
            if (IsExpanded)
            {
                mResizingPanels = true;
                // Mouse capture keeps MouseMove and MouseUp coming to this control while the
                // pointer is outside it, so a fast drag does not lose the divider.
                CaptureMouse();
            }
        }

        private void root_MouseMove(object sender, MouseEventArgs e)
        {
            if (!mResizingPanels)
            {
                return;
            }

            // The cursor is forced again on every move because capture lets the pointer leave the
            // divider, and MouseLeave would otherwise restore the old cursor during a drag.
            Cursor = Cursors.SizeWE;

            // The position is relative to this control, so its X is the new left column width,
            // measured from the control's left edge rather than from the divider.
            Point pos = e.GetPosition(this);

            // The width is clamped below at mMinWidth but has no upper bound; a drag to X = 40
            // gives 100, while a drag past the right edge can leave no room for the right column.
            double value = Math.Max(pos.X, mMinWidth);

            this.PanelAWidth = value;

            Console.WriteLine("PanelAWidth: " + this.PanelAWidth.ToString() + ", value: " + value.ToString());
        }

        private void root_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is cleared on any button release, even when no drag was active or the panel
            // has since collapsed.
            mResizingPanels = false;

            // Capture and the saved cursor are restored only while expanded, matching the places
            // where MouseLeftButtonDown and MouseEnter set them.
            if (IsExpanded)
            {
                Cursor = mCursor;
                ReleaseMouseCapture();
            }
        }

        private void btnExpander_Click(object sender, RoutedEventArgs e)
        {
            // Toggling goes through the dependency property, so the triggers, the width save and
            // the events all follow from OnIsExpandedChanged.
            IsExpanded = !IsExpanded;
        }
        #endregion

        #region Data
        private Cursor mCursor;
        bool mResizingPanels;
        double mMinWidth;
        #endregion
    }
}
