/*
 * Attached properties that let markup act on windows. One forces a single re-measure after a
 * window first renders. Three others close, minimize or toggle the maximize state of the window
 * that contains the element they are set on. These window actions run inside the property-changed
 * callback, which WPF calls only when the value changes, so a binding must set the value back to
 * false before true can trigger the action again. Failures in the window actions are logged by
 * message and otherwise ignored.
 */
using System;
using System.Windows;
using NLog;


namespace CPSProUI
{
	public static class WindowBehavior
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		#region Properties

		#region AutoInvalidateOnFirstRenderProperty
		/// <summary>
		/// Takes effect only on a Window; set on any other element, the value is stored but nothing
		/// happens.
		/// </summary>
		public static readonly DependencyProperty AutoInvalidateOnFirstRenderProperty = DependencyProperty.RegisterAttached("AutoInvalidateOnFirstRender", // name of attached property
		typeof(bool), typeof(WindowBehavior),new UIPropertyMetadata(false, OnAutoInvalidateOnFirstRenderChanged));

		public static bool GetAutoInvalidateOnFirstRender(Window window)
		{
			return (bool)window.GetValue(AutoInvalidateOnFirstRenderProperty);
		}

		public static void SetAutoInvalidateOnFirstRender(Window window,bool value)
		{
			window.SetValue(AutoInvalidateOnFirstRenderProperty,value);
		}

		/// <summary>
		/// Subscribes only when the value becomes true. Setting it back to false leaves in place
		/// any subscription that has not fired yet.
		/// </summary>
		private static void OnAutoInvalidateOnFirstRenderChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is Window window)
            {
                if (e.NewValue is bool && (bool)e.NewValue)
                {
                    window.ContentRendered += HandleWindowContentRendered;
                }
            }
        }

        private static void HandleWindowContentRendered(object sender, EventArgs e)
        {
            if (sender is Window window)
            {
                // Window sometimes won't size correctly until it is forced to resize.
                // To work around this, we invalidate the measure to force a resize after the window renders the first time.
                window.InvalidateMeasure();

                // Detaching here makes the re-measure happen once per subscription rather than on
                // every later render.
                window.ContentRendered -= HandleWindowContentRendered;
            }
        }
        #endregion


        #region CloseParentWindowProperty

        /// <summary>
        /// Can be set on any element inside a window. Window.GetWindow finds the enclosing window,
        /// and the null-conditional skips elements not hosted in one.
        /// </summary>
        public static readonly DependencyProperty CloseParentWindowProperty = DependencyProperty.RegisterAttached("CloseParentWindow", typeof(bool), typeof(WindowBehavior),new UIPropertyMetadata(false, OnCloseParentWindowPropertyChanged));

        public static bool GetCloseParentWindow(DependencyObject target)
        {
            return (bool)target.GetValue(CloseParentWindowProperty);
        }

        public static void SetCloseParentWindow(DependencyObject target, bool value)
        {
            target.SetValue(CloseParentWindowProperty, value);
        }

        private static void OnCloseParentWindowPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool == true && (bool)e.NewValue)
            {
                try
                {
                    Window.GetWindow(o)?.Close();
                }
                catch (Exception exc)
                {
                    // Only the message is logged and nothing is rethrown, so a failed close leaves
                    // the window open and the property still true.
                    logger.Error("Error closing parent window for " + o + ": " + exc.Message);
                }
            }
        }

        #endregion

        #region MinimizeParentWindowProperty

        /// <summary>
        /// Minimizes the enclosing window when the value turns true; setting it to false does not
        /// restore the window.
        /// </summary>
        public static readonly DependencyProperty MinimizeParentWindowProperty = DependencyProperty.RegisterAttached("MinimizeParentWindow", typeof(bool), typeof(WindowBehavior), new UIPropertyMetadata(false, OnMinimizeParentWindowPropertyChanged));

        public static bool GetMinimizeParentWindow(DependencyObject target)
        {
            return (bool)target.GetValue(MinimizeParentWindowProperty);
        }

        public static void SetMinimizeParentWindow(DependencyObject target, bool value)
        {
            target.SetValue(MinimizeParentWindowProperty, value);
        }

        private static void OnMinimizeParentWindowPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool == true && (bool)e.NewValue)
            {
                try
                {
                    var window = Window.GetWindow(o);
                    if (window != null)
                    {
                        window.WindowState = WindowState.Minimized;
                    }
                }
                catch (Exception exc)
                {
                    logger.Error("Error minimizing parent window for " + o + ": " + exc.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Despite the name, each change to true toggles the state: a maximized window returns to
        /// Normal, and any other state, including Minimized, becomes Maximized.
        /// </summary>
        public static readonly DependencyProperty MaximizeParentWindowProperty = DependencyProperty.RegisterAttached("MaximizeParentWindow", typeof(bool),
                        typeof(WindowBehavior),
                        new UIPropertyMetadata(false, OnMaximizeParentWindowPropertyChanged));

        public static bool GetMaximizeParentWindow(DependencyObject target)
        {
            return (bool)target.GetValue(MaximizeParentWindowProperty);
        }

        public static void SetMaximizeParentWindow(DependencyObject target, bool value)
        {
            target.SetValue(MaximizeParentWindowProperty, value);
        }

        private static void OnMaximizeParentWindowPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool == true && (bool)e.NewValue)
            {
                try
                { 
                    var window = Window.GetWindow(o);
                    if (window != null)
                    {
                        if (window.WindowState == WindowState.Maximized)
                        {
                            window.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            window.WindowState = WindowState.Maximized;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // As with the other actions, only the message is logged and the window keeps
                    // its current state.
                    logger.Error("Error maximizing parent window for " + o + ": " + exc.Message);
                }
            }
        }

        #endregion    
    }
}
