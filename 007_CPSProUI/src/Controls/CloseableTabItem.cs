/*
 * A tab item whose template may contain a button named "btnClose"; once the item is loaded, a
 * click on that button is turned into a bubbling ClosePressed routed event that an ancestor such
 * as the owning tab host can handle. Unloading calls Destroy, which detaches the load and unload
 * handlers and the button handler and clears the chart references, so an item that is loaded again
 * after that no longer wires up its close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using WpfChart;

namespace CPSProUI.Controls
{
	public class CloseableTabItem : TabItem
	{
		/// <summary>
		/// Template part found in OnLoaded; it stays null when the template has no "btnClose"
		/// button, and then clicks are never forwarded.
		/// </summary>
		private Button m_CloseButton;

		public bool ShowCloseButton
		{
			get { return (bool) GetValue(ShowCloseButtonProperty); }
			set { SetValue(ShowCloseButtonProperty, value); }
		}

		public static DependencyProperty ShowCloseButtonProperty =
			DependencyProperty.Register(
				"ShowCloseButton",
				typeof(bool),
				typeof(CloseableTabItem),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnShowCloseButtonChanged));

		public CloseableTabItem() : base()
		{
			// Required to accomodate for the TemplateParent not being available during the constructor creation stage.
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (Template != null)
			{
				try
				{
					// FindName resolves the name inside this item's applied template, with this
					// item as the templated parent.
					m_CloseButton = Template.FindName("btnClose", this) as Button;
					if (m_CloseButton != null)
					{
						m_CloseButton.Click += CloseButton_Click;
					}
					else
					{
						Log.Debug("Controls", $"ClosableTabItem close button not found");
					}
				}
				catch (Exception ex)
				{
					Log.Debug("Exception", $"Error Occured: \n\n{ex.Message}\n\n{ex.StackTrace}");
				}
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Destroy();
		}

		/// <summary>
		/// Public so the owner can release the item before it unloads; it is also safe to call
		/// twice, because every step checks for null first.
		/// </summary>
		public void Destroy()
		{
			try
			{
				Loaded -= OnLoaded;
				Unloaded -= OnUnloaded;
				if(m_CloseButton != null)
				{
					m_CloseButton.Click -= CloseButton_Click;
					m_CloseButton = null;
				}
				if (ChartObject != null)
				{
					ChartObject = null;
				}
				if (Chart != null)
				{
					Chart = null;
				}
			}
			catch (Exception ex)
			{
				Log.Debug("Exception", $"Error Occured: \n\n{ex.Message}\n\n{ex.StackTrace}");
			}
		}

		public double ParentUsableWidth
		{
			get
			{
				// Reads the parent's ActualWidth through the dependency property system and
				// returns 0 when the item has no logical parent yet.
				if(Parent != null&&Parent.GetValue(ActualWidthProperty) !=null)
					return (double)Parent.GetValue(ActualWidthProperty);

				return 0;
			}
		}
		public double ParentUsableHeight
		{
			get
			{
				// Same rule as the width: 0 until the item has a parent.
				if(Parent!=null&&Parent.GetValue(ActualHeightProperty) !=null) 
					return (double)Parent.GetValue(ActualHeightProperty);
				return 0;
			}
		}

		public ChartCanvas Chart
		{
			get;
			set;
		}

		public Chart ChartObject
		{
			get;
			set;
		}

		private static void OnShowCloseButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var cti = (CloseableTabItem) d;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

		}

		#region CloseButtonEvent
		/// <summary>
		/// Bubbling strategy: the event starts at this item and travels up the element tree, so a
		/// handler on any ancestor receives it.
		/// </summary>
		public static readonly RoutedEvent ClosePressedEvent = EventManager.RegisterRoutedEvent(
			"ClosePressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

		public event RoutedEventHandler ClosePressed
		{
			add { AddHandler(ClosePressedEvent, value); }
			remove { RemoveHandler(ClosePressedEvent, value); }
		}

		void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// Marking Click handled stops the raw button click from bubbling further, so ancestors
			// see only ClosePressed.
			e.Handled = true;
			RaiseClosePressedEvent();
		}

		void RaiseClosePressedEvent()
		{
			// The event is raised from this item, so the sender seen by handlers is the tab, not
			// the button.
			RoutedEventArgs newEventArgs = new RoutedEventArgs(CloseableTabItem.ClosePressedEvent);
			RaiseEvent(newEventArgs);
		}
		#endregion
	}
}
