/*
 * A two-pane control: PanelA is shown in a left presenter whose width can be dragged with a
 * divider, and PanelB fills a second presenter. An expander button toggles IsExpanded. Collapsing
 * remembers the current width in mPanelWidth, hides and empties the left presenter and shrinks it,
 * and expanding restores both the width and the content. Both the width and the expanded state are
 * copied into UIContext.CurrentContext every time they change. A drag runs from the divider's
 * mouse-down, through mouse moves on the root, to mouse-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for CollapsablePanel.xaml
	/// </summary>
	public partial class CollapsablePanel : UserControl
	{
		public static DependencyProperty PanelAProperty = DependencyProperty.Register("PanelA", typeof(UIElement), typeof(CollapsablePanel), new PropertyMetadata(null, OnPanelAPropertyChanged));
		/// <summary>
		/// The default width is 200; every change, including the shrink on collapse, is written to
		/// LastNumericalScorePanelWidth.
		/// </summary>
		public static DependencyProperty PanelAWidthProperty = DependencyProperty.Register("PanelAWidth", typeof(double), typeof(CollapsablePanel), new PropertyMetadata(200.0, OnPanelAWidthChanged));
		public static DependencyProperty PanelBProperty = DependencyProperty.Register("PanelB", typeof(UIElement), typeof(CollapsablePanel), new PropertyMetadata(null, OnPanelBPropertyChanged));
		static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CollapsablePanel), new PropertyMetadata(string.Empty, OnTitleChanged));

		private static DependencyProperty ExpanderButtonPressedProperty = DependencyProperty.Register("ExpanderButtonPressed", typeof(bool), typeof(CollapsablePanel), new PropertyMetadata(false));
		private static DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CollapsablePanel), new PropertyMetadata(true, OnIsExpandedChanged));

		/// <summary>
		/// Cursor saved on divider enter, so that leaving the divider or finishing a drag can put
		/// it back.
		/// </summary>
		private Cursor mCursor;
		private bool mResizingPanels;
		/// <summary>
		/// Smallest width a drag can produce.
		/// </summary>
		private double mMinWidth;
		/// <summary>
		/// Width left over when collapsed; it is 0 here, so a collapsed panel ends up with zero
		/// width.
		/// </summary>
		private double mTabHeight;
		/// <summary>
		/// Width from before the last collapse, restored on expand.
		/// </summary>
		private double mPanelWidth;
		
		public CollapsablePanel()
		{
			InitializeComponent();
			mMinWidth = 30;
			mTabHeight = 0;
			Unloaded += CollapsablePanel_Unloaded;
		}

		private void CollapsablePanel_Unloaded(object sender, RoutedEventArgs e)
		{
			System.Console.WriteLine("Collapsible Pannel - Unloaded!");
		}

		public UIElement PanelA
		{
			get { return (UIElement) GetValue(PanelAProperty); }
			set { SetValue(PanelAProperty, value); }
		}

		private static void OnPanelAPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CollapsablePanel panel = o as CollapsablePanel;

			// While collapsed the presenter stays empty; the new PanelA is picked up from the
			// property when the panel is next expanded.
			if (panel.IsExpanded)
			{
				panel.panelAPresenter.Content = e.NewValue;
			}
		}

		public double PanelAWidth
		{
			get { return (double) GetValue(PanelAWidthProperty); }
			set { SetValue(PanelAWidthProperty, value); }
		}

		private static void OnPanelAWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			UIContext.CurrentContext.LastNumericalScorePanelWidth = (double)e.NewValue;
		}

		public UIElement PanelB
		{
			get { return (UIElement) GetValue(PanelBProperty); }
			set { SetValue(PanelBProperty, value); }
		}

		private static void OnPanelBPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CollapsablePanel collapsablePanel = o as CollapsablePanel;
			collapsablePanel.panelBPresenter.Content = e.NewValue;
		}

		public string Title
		{
			get { return (string) GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		private static void OnTitleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
		}

		public bool ExpanderButtonPressed
		{
			get { return (bool) GetValue(ExpanderButtonPressedProperty); }
			set { SetValue(ExpanderButtonPressedProperty, value); }
		}

		public bool IsExpanded
		{
			get { return (bool) GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}

		private static void OnIsExpandedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var collapsablePanel = o as CollapsablePanel;
			if (collapsablePanel == null)
				return;

			UIContext.CurrentContext.IsNumericalScorePanelExpanded = (bool)e.NewValue;

			// Example: at width 250, collapsing stores 250 in mPanelWidth and sets PanelAWidth to
			// Max(0, 0) = 0; expanding sets it back to 250 and refills the presenter.
			if ((bool)e.NewValue)
			{
				//Expanding
				collapsablePanel.PanelAWidth = collapsablePanel.mPanelWidth;
				collapsablePanel.panelAPresenter.Content = collapsablePanel.PanelA;
				collapsablePanel.panelAPresenter.Visibility = Visibility.Visible;
				// The grip glyph points left when expanded and right when collapsed, using
				// geometries looked up from resources.
				collapsablePanel.btnExpanderPath.Data = (Geometry)collapsablePanel.FindResource("DividerGripLeftGeometry");
				return;
			}

			//Collapsing
			collapsablePanel.panelAPresenter.Visibility = Visibility.Hidden;
			collapsablePanel.panelAPresenter.Content = null;

			double minWidth = 0;
			collapsablePanel.mPanelWidth = collapsablePanel.PanelAWidth;
			collapsablePanel.PanelAWidth = Math.Max(minWidth, collapsablePanel.mTabHeight);
			collapsablePanel.btnExpanderPath.Data = (Geometry)collapsablePanel.FindResource("DividerGripRightGeometry");

		}

		public void EnsureNumericalScorePanelCleared()
		{
			// Only acts when the left pane holds a NumericalScorePanel; any other content, or
			// none, is left alone.
			var panel = PanelA as NumericalScorePanel;
			if (panel == null)
				return;

			panel.EnsureClean();
		}

		private void theDivider_MouseEnter(object sender, MouseEventArgs e)
		{
			// The resize cursor appears only while expanded, because a collapsed panel cannot be
			// dragged.
			if (IsExpanded)
			{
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
			if (IsExpanded)
			{
				mResizingPanels = true;
				// Capturing on the whole control, not just the divider, keeps MouseMove and
				// MouseUp arriving at the root even when the pointer moves past the divider.
				CaptureMouse();
			}
		}

		private void root_MouseMove(object sender, MouseEventArgs e)
		{
			if (!mResizingPanels)
				return;

			Cursor = Cursors.SizeWE;
			var p = e.GetPosition(this);
			// The pointer's X relative to this control becomes the new width, floored at
			// mMinWidth: X = 12 gives 30, and X = 300 gives 300.
			PanelAWidth = Math.Max(p.X, mMinWidth);
		}

		private void root_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The drag flag is cleared on every button release, whether or not the panel is
			// expanded.
			mResizingPanels = false;

			if (IsExpanded)
			{
				Cursor = mCursor;
				ReleaseMouseCapture();
			}
		}

		private void btnExpander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Press and release form a click: the toggle happens only when the press began on the
			// button.
			ExpanderButtonPressed = true;
		}

		private void btnExpander_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (ExpanderButtonPressed)
			{
				IsExpanded = !IsExpanded;
			}

			ExpanderButtonPressed = false;
		}

		private void btnExpander_MouseLeave(object sender, MouseEventArgs e)
		{
			// Leaving the button while it is pressed cancels the pending toggle.
			ExpanderButtonPressed = false;
		}
	}
}
