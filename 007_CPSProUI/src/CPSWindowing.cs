using System;
using System.Collections.Generic;
using System.Linq;

// these namespaces do not exist in CPSProUI, but provide support to manipulate different window related things
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Threading;
using CPSProUI.Providers;

using CPSProUI.DialogControls;
using Prinonia.Core;

namespace CPSProUI {
	/// <summary>
	/// Provides access to operations on windows that are not natively a supported feature
	/// </summary>
	class CPSWindowing {
		#region system menu definitions
		//
		// Menu item Command ID (SC_*) definitions
		//
		public const int _SettingsSysMenuID = 1000;
		public const int _AboutSysMenuID = 1001;
		#endregion // system menu definitions

		#region win32 api definitions

		private const int WM_GETMINMAXINFO = 0x0024;

		private const int WM_SYSCOMMAND = 0x112;

		//menu flag constants
		private const int MF_SEPARATOR = 0x00000800;
		private const int MF_BYPOSITION = 0x00000400;
		private const int MF_STRING = 0x00000000;

		// define system command id's
		private const int SC_KEYMENU = 0xF100;

		// keep track of native windows mapped to WPF/.Net windows;Native Handle, WPFWindow
		private static Dictionary<IntPtr, Window> mWindows = new Dictionary<IntPtr, Window>();

		#endregion

		#region win32 structures
		//
		// Point structure
		//
		[StructLayout(LayoutKind.Sequential)]
		private struct POINT {
            public int x;
            public int y;

            public POINT(int x, int y) {
                this.x = x;
                this.y = y;
            }
        }

		// min/max window info structure
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class MONITORINFO {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags = 0;
        }

		[StructLayout(LayoutKind.Sequential)]
        private struct RECT {
            public int left, top, right, bottom;

            public static readonly RECT Empty;

            public int Width {
                get { return Math.Abs(right - left); }
            }
            public int Height {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom) {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc) {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            public bool IsEmpty {
                get  {
                    return left >= right || top >= bottom;
                }
            }
            public override string ToString() {
                if (this == Empty) {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj) {
                if (!(obj is RECT))
                    return false;
                return (this == (RECT)obj);
            }

            /// <summary>Return the HashCode for this struct (not garanteed to be unique)</summary>
            public override int GetHashCode() {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }


            /// <summary> Determine if 2 RECT are equal (deep compare)</summary>
            public static bool operator ==(RECT rect1, RECT rect2) {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            /// <summary> Determine if 2 RECT are different(deep compare)</summary>
            public static bool operator !=(RECT rect1, RECT rect2) {
                return !(rect1 == rect2);
            }
        }


		//structure for working with window min/max information from WmGetMinMaxInfo
		[StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };


		#endregion // win32 structures

		#region win32 api functions

		/// <summary>
		/// Sends the specified message to a window or windows. The SendMessage function calls the window procedure for the specified window and does not return until the window procedure has processed the message.
		/// </summary>
		/// <param name="hWnd">Handle to the window whose window procedure will receive the message. If this parameter is HWND_BROADCAST, the message is sent to all top-level windows in the system, including disabled or invisible unowned windows, overlapped windows, and pop-up windows; but the message is not sent to child windows. </param>
		/// <param name="Msg">Specifies the message to be sent.</param>
		/// <param name="wParam">Specifies additional message-specific information.</param>
		/// <param name="lParam">Specifies additional message-specific information.</param>
		/// <returns></returns>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);


		/// <summary>
		/// Gets the system menu for the specified window.
		/// </summary>
		/// <param name="hWnd">Window we want the menu for.</param>
		/// <param name="bRevert">False to get a copy of the menu.</param>
		/// <returns></returns>
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		/// <summary>
		/// Inserts a new menu item at the specified position in a menu.
		/// </summary>
		/// <param name="hMenu">Menu we are inserting into.</param>
		/// <param name="wPosition">Position to insert item.</param>
		/// <param name="wFlags">Control flags for the new item.</param>
		/// <param name="wIDNewItem">Command ID for the new item.</param>
		/// <param name="lpNewItem">Display text for the new item.</param>
		/// <returns></returns>
		[DllImport("user32.dll")]
		private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);

		// find out what monitor the window is mostly on
		[DllImport("user32")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

		// obtain the monitor information with the best fit
		[DllImport("User32")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

		#endregion

		
		#region utility functions

		/// <summary>
		/// This function is deprecated, use the window centering from WPF instead
		/// Used to position a window to be partially on-screen,.
		/// Overload to do blindly position the whole window on-screen, regardless of whatever existing window it might be positioned over
		/// </summary>
		/// <param name="window">WPF/.Net window object to position</param>
		public static void PositionWindow(Window window) {
			// protect against invalid Window object being passed in
			if (window == null) {
				throw new ArgumentNullException("window");
			}

			// when did the config setting come into play, I don't know, but it was failing and so catch this error, resulting in the default behavior
			string configSetting = "maximized";
			try {
				configSetting = (string)ActiveConfigProvider.Instance.GetValue("ui-flags.initial-window-size");
			} catch {
				// do nothing
			}

			// only change the window if in the CPS ui requests it, as opposed to the version of PositionWindow where a window parent is known
			if (string.Compare(configSetting, "system", true) != 0) {
				double widthFullScreenFactory = 0.90d;
				if (string.Compare(configSetting, "large", true) == 0) {
					widthFullScreenFactory = 0.93d;
				} else if (string.Compare(configSetting, "medium", true) == 0) {
					widthFullScreenFactory = 0.85d;
				} else if (string.Compare(configSetting, "small", true) == 0) {
					widthFullScreenFactory = 0.75d;
				}

				window.WindowStartupLocation = WindowStartupLocation.Manual;
				window.Width = (GetMinScreenWidth() * widthFullScreenFactory);
				window.Height = (GetMinScreenHeight() * widthFullScreenFactory);
				window.Top = (GetMinScreenHeight() - window.Height) / 2;
				window.Left = (GetMinScreenWidth() - window.Width) / 2;
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				if (string.Compare(configSetting, "maximized", true) == 0) {
					window.WindowState = WindowState.Maximized;
				}
			} // if doing normal window behavior....
		}

		/// <summary>
		/// This function is deprecated, use the window centering from WPF instead
		/// Overloaded to ensure the new popup window will be positioned within the boundary of screens
		/// </summary>
		/// <param name="window">Window to position on screen</param>
		/// <param name="context">Parent window used to locate the mouse and the screen</param>
		public static void PositionWindow(Window window, Window context) {
			PositionWindow(window, context, Double.NaN, Double.NaN, Double.NaN, Double.NaN);
		}
		/// <summary>
		/// This function is not longer used due to WPF changes
		/// Using to position a window to be partially on-screen.
		/// The window will be positioned at the (left, top) provided and it will be partial on screen if {left is greater than the rightmost corner of screens} OR {top is greater than the bottom of screens}
		/// </summary>
		/// <param name="window"></param>
		/// <param name="left"></param>
		/// <param name="top"></param>
		public static void PositionWindow(Window window, double left, double top) {
			double conversionFactor = 96.0 / ((double)Win32.DPI);
			Point mouseWPFPosition = new Point(left * conversionFactor, top * conversionFactor);
			// prevent this flash
			window.Left = Int32.MinValue;
			window.Top = Int32.MinValue;
			window.Show();
			double windowHeight = window.Height;
			double windowWidth = window.Width;
			Screen foundScreen = null;
			foreach (Screen screen in Screen.AllScreens) {
				if (left >= screen.WorkingArea.Left * conversionFactor) {
					if (left <= (screen.WorkingArea.Left + screen.WorkingArea.Width) * conversionFactor) {
						foundScreen = screen;
						break;
					}
				}
			}
			if (foundScreen == null) {
				foundScreen = Screen.PrimaryScreen;
			}
			double screenTop = foundScreen.WorkingArea.Top * conversionFactor;
			double screenHeight = foundScreen.WorkingArea.Height * conversionFactor;
			double screenLeft = foundScreen.WorkingArea.Left * conversionFactor;
			double screenWidth = foundScreen.WorkingArea.Width * conversionFactor;
			if ((mouseWPFPosition.Y + windowHeight) > (screenTop + screenHeight)) {
				window.Top = screenTop + screenHeight - windowHeight;
			} else {
				window.Top = mouseWPFPosition.Y;
			}
			if (((mouseWPFPosition.X) + (windowWidth)) > (screenLeft + screenWidth)) {
				window.Left = screenLeft + screenWidth - windowWidth;
			} else {
				window.Left = mouseWPFPosition.X;
			}
		}
		/// <summary>
		/// This function is not longer used due to WPF changes
		/// Using to position a popup with the given position and it will be partial on screen if left is greater than the bottom corner screen OR top is greater than the rightmost corner of a screen
		/// </summary>
		/// <param name="popup"></param>
		/// <param name="left"></param>
		/// <param name="top"></param>
		public static void PositionPopup(Popup popup, double left, double top) {
			double conversionFactor = 96.0 / ((double)Win32.DPI);
			Point mouseWPFPosition = new Point(left * conversionFactor, top * conversionFactor);
			double windowHeight = popup.Height;
			double windowWidth = popup.Width;
			Screen foundScreen = null;
			foreach (Screen screen in Screen.AllScreens) {
				if (left >= screen.WorkingArea.Left) {
					if (left <= screen.WorkingArea.Left + screen.WorkingArea.Width) {
						foundScreen = screen;
						break;
					}
				}
			}
			if (foundScreen == null) {
				foundScreen = Screen.PrimaryScreen;
			}
			double screenTop = foundScreen.WorkingArea.Top * conversionFactor;
			double screenHeight = foundScreen.WorkingArea.Height * conversionFactor;
			double screenLeft = foundScreen.WorkingArea.Left * conversionFactor;
			double screenWidth = foundScreen.WorkingArea.Width * conversionFactor;
			if ((mouseWPFPosition.Y + windowHeight) > (screenTop + screenHeight)) {
				popup.VerticalOffset = screenTop + screenHeight - windowHeight;
			} else {
				popup.VerticalOffset = mouseWPFPosition.Y;
			}
			if (((mouseWPFPosition.X) + (windowWidth)) > (screenLeft + screenWidth)) {
				popup.HorizontalOffset = screenLeft + screenWidth - windowWidth;
			} else {
				popup.HorizontalOffset = mouseWPFPosition.X;
			}
		}
		/// <summary>
		/// This function is deprecated, use the window centering from WPF instead
		/// Using to position a window to be partially on-screen.
		/// The window will be positioned at the (left, top) provided and it will be partial on screen if {left is greater than the rightmost corner of screens} OR {top is greater than the bottom of screens}
		/// Overload to do some additional calculation to use the parent information to determine how and where the window should be drawn
		/// </summary>
		/// <param name="window">WPF/.Net window object to position</param>
		public static void PositionWindow(Window window, Window context, double topMargin, double bottomMargin, double leftMargin, double rightMargin) {
			double conversionFactor = 96.0 / (double)(Win32.DPI);
			topMargin *= conversionFactor;
			bottomMargin *= conversionFactor;
			leftMargin *= conversionFactor;
			rightMargin *= conversionFactor;
			Point mouseWPFPosition = Mouse.GetPosition(context);
			mouseWPFPosition = context.PointToScreen(mouseWPFPosition);
			mouseWPFPosition = new Point(mouseWPFPosition.X * conversionFactor, mouseWPFPosition.Y * conversionFactor);
			// prevent this flash
			window.Left = Int32.MinValue;
			window.Top = Int32.MinValue;
			window.Show();
			double windowHeight = window.Height;
			double windowWidth = window.Width;
			Screen foundScreen = Screen.FromHandle(new Win32Window(context).Handle);
			double screenTop = foundScreen.WorkingArea.Top * conversionFactor;
			double screenHeight = foundScreen.WorkingArea.Height * conversionFactor;
			double screenLeft = foundScreen.WorkingArea.Left * conversionFactor;
			double screenWidth = foundScreen.WorkingArea.Width * conversionFactor;
			if ((mouseWPFPosition.Y + windowHeight) > (screenTop + screenHeight)) {
				if (Double.IsNaN(topMargin)) {
					// pull to screen edge
					window.Top = screenTop + screenHeight - windowHeight;
				} else {
					// attach bottomed window to top of parent
					window.Top = context.PointToScreen(new Point(0, topMargin - windowHeight)).Y;
				}
			} else {
				if (Double.IsNaN(bottomMargin)) {
					// place where user clicked
					window.Top = mouseWPFPosition.Y;
				} else {
					// attach to parent bottom (no space between)
					window.Top = context.PointToScreen(new Point(0, bottomMargin)).Y;
				}
			}
			if (((mouseWPFPosition.X) + (windowWidth)) > (screenLeft + screenWidth)) {
				if (Double.IsNaN(leftMargin)) {
					// pull to screen edge
					window.Left = screenLeft + screenWidth - windowWidth;
				} else {
					// attach right-side window to left of parent
					window.Left = context.PointToScreen(new Point(leftMargin, 0)).X;
				}
			} else {
				if (Double.IsNaN(rightMargin)) {
					// place where user clicked
					window.Left = mouseWPFPosition.X;
				} else {
					// attach to parent right (no space between)
					window.Left = context.PointToScreen(new Point(rightMargin, 0)).X;
				}
			}
		}


		/// <summary>
		/// This function is deprecated, use the window centering from WPF instead
		/// Determines the shortest viewable screen height
		/// </summary>
		/// <returns>integer with pixel length of shortest screen viewable area</returns>
		public static int GetMinScreenHeight() {
			double conversionFactor = 96.0 / ((double)Win32.DPI);
			int minHeight = (int)(SystemInformation.VirtualScreen.Height * conversionFactor);
			foreach (Screen oneScreen in Screen.AllScreens) {
				int thisScreenHeight = (int)(oneScreen.WorkingArea.Height * conversionFactor);
				if (thisScreenHeight < minHeight) {
					minHeight = thisScreenHeight;
				}
			}
			return minHeight;
		}

		/// <summary>
		/// This function is deprecated, use the window centering from WPF instead
		/// Determines the shortest viewable screen width
		/// </summary>
		/// <returns>integer with pixel length of thinnest screen viewable area</returns>
		public static int GetMinScreenWidth() {
			double conversionFactor = 96.0 / ((double)Win32.DPI);
			int minWidth = (int)(SystemInformation.VirtualScreen.Width * conversionFactor);
			foreach (Screen oneScreen in Screen.AllScreens) {
				int thisScreenWidth = (int)(oneScreen.WorkingArea.Width * conversionFactor);
				if (thisScreenWidth < minWidth) {
					minWidth = thisScreenWidth;
				}
			}
			return minWidth;
		}

		/// <summary>
		/// Makes a window taskbar aware; i.e. the window is repositioned and resized when the taskbar changes (e.g. when the taskbar changes from horizontal to vertical, or shows/disappears)
		/// </summary>
		/// <param name="window">the window to be made taskbar aware</param>
		public static void MakeTaskbarAware(Window window) {
			if (window == null) {
				throw new ArgumentNullException("window");
			}

			// get the window handle
			IntPtr hWnd = new Win32Window(window).Handle;
			if (hWnd == System.IntPtr.Zero) {
				window.SourceInitialized += delegate(object sender, EventArgs e) {
					CPSWindowing.MakeTaskbarAware(window);
				};
				return;
			}

			// add the window to our outstanding list
			mWindows.Add(hWnd, window);

			// add our window proc hook
			HwndSource hwndSrc = HwndSource.FromHwnd(hWnd);
			hwndSrc.AddHook(new HwndSourceHook(WindowProc));
		}


		#endregion // utility functions

		#region menu decoration

		/// <summary>
		/// Add Preferences, About menu items to the end of the system menu.
		/// </summary>
		/// <param name="window">The window to add menu items to.</param>
		public static void DecorateSystemMenu(Window window) {
			if (window == null) {
				throw new ArgumentNullException("window");
			}

			// create a window handle from the window
			IntPtr hWnd = new Win32Window(window).Handle;
			if (hWnd == IntPtr.Zero) {
				window.SourceInitialized += delegate(object sender, EventArgs e) {
					CPSWindowing.DecorateSystemMenu(window);
				};
				return;
			}

			// retrieve the system menu for this window
			IntPtr systemMenu = CPSWindowing.GetSystemMenu(hWnd, false);

			// add a divider first
			InsertMenu(systemMenu, 5, (MF_SEPARATOR | MF_BYPOSITION), 0, string.Empty); // 5 = before

			// add the preferences menu
			InsertMenu(systemMenu, 6, (MF_BYPOSITION | MF_STRING), _SettingsSysMenuID, CPSProUI.i18n.I18n.tr("ui-menu.559"));

			// add the about menu
			InsertMenu(systemMenu, 7, (MF_BYPOSITION | MF_STRING), _AboutSysMenuID, CPSProUI.i18n.I18n.tr("A_ABOUTCMD"));
		}


		/// <summary>
		/// Display the system menu for the specified window.
		/// </summary>
		/// <param name="window">The window whos system menu will be displayed.</param>
		public static void ShowSystemMenu(Window window) {
			if (window == null) {
				throw new ArgumentNullException("window");
			}

			// create a window handle from the window
			IntPtr hWnd = new Win32Window(window).Handle;
			ThreadPool.QueueUserWorkItem(new WaitCallback((object arg) => {
				// bah, kludgy, but we need to give enough time for the task to look at the status of mouse buttons
				// the correct interaction for WM_SYSCOMMAND is button release, but we don't have that available
				// either drop the mouse being over the button or wait a while in another thread to allow for the mouse button press released, but before processing the next message
				Thread.Sleep(250);
				SendMessage(hWnd, WM_SYSCOMMAND, SC_KEYMENU, 32);
			}));
		}

		/// <summary>
		/// Handle the Complete event of the prefs dialog.  Unhook the event handlers.
		/// </summary>
		/// <param name="sender">a reference to the Preferences dialog</param>
		/// <param name="e">not used</param>
		private static void thePrefDialog_Complete(object sender, RoutedEventArgs e) {
			// protect against erroneous senders or arguments
			if (sender == null || sender.GetType() != typeof(PreferencesDialog)) {
				return;
			}

			// just unhook the events as they have already occurred at this point
			PreferencesDialog theLocalPrefDialog = (PreferencesDialog)sender;
			if (theLocalPrefDialog != null) {
				theLocalPrefDialog.CompleteAccept -= new RoutedEventHandler(thePrefDialog_Complete);
				theLocalPrefDialog.CompleteCancel -= new RoutedEventHandler(thePrefDialog_Complete);
			}
		}

		#endregion // menu decoration

		#region process messages

		private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
			switch (msg) {

				case WM_GETMINMAXINFO://0x0024:
					WmGetMinMaxInfo(hwnd, lParam);
					handled = true;
				break;

				case WM_SYSCOMMAND://0x0112: // listen...
                    // the different popups have different behavior
					switch(wParam.ToInt32()) {
					    case _SettingsSysMenuID:
							// display the settings
							PreferencesDialog thePrefDialog = NavigationManager.ShowPreferencesDialog();
							if (thePrefDialog != null) {
								thePrefDialog.CompleteAccept += new RoutedEventHandler(thePrefDialog_Complete);
								thePrefDialog.CompleteCancel += new RoutedEventHandler(thePrefDialog_Complete);
							}
							handled = true;
						break;

					    case _AboutSysMenuID:
							// display the about box
							NavigationManager.ShowAboutBox();
							handled = true;
						break;

						default:
						break;
					}
				break;

			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Handle the WM_GETMINMAXINFO message.
		/// </summary>
		/// <param name="hwnd">Window handle used to find its monitor.</param>
		/// <param name="lParam">Pointer to the MINMAXINFO struct to populate.</param>
		private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam) {
			// interpret the unmanaged pointer as the memory representation of MINMAXINFO
			MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
			// get the monitor corresponding to the window
			int MONITOR_DEFAULTTONEAREST = 2;
			IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

			if (monitor != System.IntPtr.Zero) {
				// create a default monitor info
				MONITORINFO monitorInfo = new MONITORINFO();
				// populate the structure with the monitor information for the specified monitor
				GetMonitorInfo(monitor, monitorInfo);

				// get useful rectangles out of the structure we filled
				RECT rcWorkArea = monitorInfo.rcWork;
				RECT rcMonitorArea = monitorInfo.rcMonitor;

				// fill in values that maximize to the working area
				// - ptMaxPosition is NOT the top left of the visible working area
				//   of the monitor, but rather the delta from the top left corner
				//   of the monetor.
				// - Ditto for ptMaxSize.
				// .cx is width
				// .cy is height
				mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
				mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
				mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
				// have to subtract 1 to sat ptMaxSize below the taskbar, either by
				// itself or with the property below calculated
				mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top) - 1;

				// set the minimum value we want to support on the main window
				mmi.ptMinTrackSize.x = 800;
				mmi.ptMinTrackSize.y = 600;
			}

            // push the modified structure back to the unmanaged data
			Marshal.StructureToPtr(mmi, lParam, true);
		}

		#endregion // process messages
	}
}
