/*
 * Shows a tool popup for one chart channel and closes it on most interactions. ShowPopup walks up
 * from the channel to its ChartControl, constructs the popup, positions it and opens it. The
 * static m_instance keeps only the newest popup open: constructing one closes the previous.
 * OnOpened subscribes Close to the owner's visibility change, the channel's selection change, the
 * window's deactivation and every button click, and OnClosed removes all of these except the
 * button clicks. Entering the popup with the mouse turns on the channel's highlight.
 */
using System;
using CPSProUI.ChartController.Wpf;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CPSProUI
{
    public partial class ChannelHighlightToolsPopup : Popup
    {
        #region Fields
        private ChartControl m_owner;
        private double m_xOffset = 10;
        private double m_yOffset = 0;
        private WpfChart.ChannelCanvas m_channelCanvas;
        /// <summary>
        /// The most recently constructed popup, shared by all instances.
        /// </summary>
        static ChannelHighlightToolsPopup m_instance;
        #endregion

        #region Public Methods

        public ChannelHighlightToolsPopup(WpfChart.ChannelCanvas canvas, ChartControl owner)
        {
            InitializeComponent();

            this.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
            m_owner = owner;
            this.ChannelCanvas = canvas;

            // Closes the popup left open by an earlier call before this one takes its place.
            if (m_instance != null)
            {
                m_instance.IsOpen = false;
                m_instance = null;
            }

            m_instance = this;
        }

        /// <summary>
        /// Closes both the shared instance and this one, so it works whether or not this popup is
        /// the current one; setting IsOpen to false leads to OnClosed.
        /// </summary>
        public void Close()
        {
            if (m_instance != null)
            {
                m_instance.IsOpen = false;
                m_instance = null;
            }
            this.IsOpen = false;
        }

        private void b_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ChannelHighlightToolsPopup_Deactivated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion // Public Methods

        #region Protected Methods

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            m_owner.IsVisibleChanged += new DependencyPropertyChangedEventHandler(m_owner_IsVisibleChanged);
            if (m_channelCanvas != null)
            {
                // Removing before adding keeps a single subscription, since the ChannelCanvas
                // setter has already added the same handler and delegates to the same method and
                // target compare equal.
                m_channelCanvas.ChannelSelectionChanged -= new EventHandler(m_channelCanvas_ChannelSelectionChanged);
                m_channelCanvas.ChannelSelectionChanged += new EventHandler(m_channelCanvas_ChannelSelectionChanged);
            }

            Window window = Window.GetWindow(m_owner);
            // If the owning window loses activation, the popup closes.
            window.Deactivated += new EventHandler(ChannelHighlightToolsPopup_Deactivated);

            // Each Button and ToggleButton found inside gets b_Click, so using any tool closes the
            // popup.
            foreach (Button b in CPSProUI.UIHelpers.FindVisualChildren<Button>(this))
            {
                b.Click += new RoutedEventHandler(b_Click);
            }
            foreach (ToggleButton t in CPSProUI.UIHelpers.FindVisualChildren<ToggleButton>(this))
            {
                t.Click += new RoutedEventHandler(b_Click);
            }
            this.CaptureMouse();
            // With StaysOpen false, a click outside the popup also closes it.
            base.StaysOpen = false;
        }

        void m_owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // A new delegate to the same method and target removes the one added in OnOpened.
            m_owner.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(m_owner_IsVisibleChanged);
            if (m_channelCanvas != null)
                m_channelCanvas.ChannelSelectionChanged -= new EventHandler(m_channelCanvas_ChannelSelectionChanged);

            Window window = Window.GetWindow(m_owner);
            // The owner may no longer be in a window by the time the popup closes.
            if (window != null)
                window.Deactivated -= new EventHandler(ChannelHighlightToolsPopup_Deactivated);
        }

        #endregion // Protected Methods

        #region Properties

        public WpfChart.ChannelCanvas ChannelCanvas
        {
            get { return m_channelCanvas; }
            set
            {
                if (m_channelCanvas != value)
                {
                    // Unsubscribes from the old canvas before switching; a new value that differs
                    // must be non-null, because it is subscribed to at once.
                    if (m_channelCanvas != null) m_channelCanvas.ChannelSelectionChanged -= new EventHandler(m_channelCanvas_ChannelSelectionChanged);
                    m_channelCanvas = value;
                    m_channelCanvas.ChannelSelectionChanged += new EventHandler(m_channelCanvas_ChannelSelectionChanged);
                }
            }
        }
        
        #endregion // Properties

        #region Non-public Methods

        void m_channelCanvas_ChannelSelectionChanged(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Only entering the popup changes the highlight; OnMouseLeave runs only the base
            // handler.
            this.ChannelCanvas.IsHighlight = true;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        #endregion //Non-public Methods
        public static void ShowPopup(Point location, WpfChart.ChannelCanvas channel)
        {
            DependencyObject parentObject = channel.Parent;
            Control window = Window.GetWindow(channel);

            // Follows the logical Parent chain upward, and the first ChartControl found replaces
            // the window as the owner.
            while (parentObject != null)
            {
                if (parentObject is CPSProUI.ChartController.Wpf.ChartControl)
                {
                    window = parentObject as CPSProUI.ChartController.Wpf.ChartControl;
                    break;
                }

                parentObject = ((FrameworkElement)parentObject).Parent;
            }

            // Returns with no popup only when there is neither a ChartControl ancestor nor a
            // window.
            if (window == null)
                return;

            ChannelHighlightToolsPopup popup = new ChannelHighlightToolsPopup(channel, (ChartControl)window);
            CPSWindowing.PositionPopup(popup, location.X, location.Y);
            // Opening the popup runs OnOpened, which wires up its closing events.
            popup.IsOpen = true;
        }
    }
}
