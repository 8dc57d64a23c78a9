/*
 * Base form that replaces the native window frame with a drawn title bar and clips the window to a
 * rounded rectangle. A subclass sets ShowMinimizeButton, ShowMaximizeButton and its Text, then
 * calls SetupCustomTitleBar. That call builds the bar panel, label and buttons, applies the
 * rounded region, and only then removes the native border. The region is rebuilt from the current
 * size on every resize and after each maximize toggle, and it is dropped while the form is
 * maximized. Dragging hands the mouse press to Windows as a caption click through user32, and a
 * shadowed LogicalToDeviceUnits keeps DPI scaling working under Mono.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace Prinonia.Video
{
    public class CustomTitleBarForm : Form
    {
        #region Constants
        protected static readonly Color TitleBarColor = ColorTranslator.FromHtml("#FF525896");
        /// <summary>
        /// Used as the width and height of each corner arc's bounding square, so the visible
        /// curve's radius is half this value. It is scaled for DPI before use.
        /// </summary>
        protected const int CornerRadius = 15;
        #endregion

        #region Controls
        protected Label TitleLabelText;
        protected Panel TitleBarPanel;
        #endregion

        #region Properties
        /// <summary>
        /// Both flags are read only when InitializeCustomTitleBar runs, so they must be set before
        /// SetupCustomTitleBar. ShowMaximizeButton is also checked on every title bar double-click.
        /// </summary>
        protected bool ShowMinimizeButton { get; set; } = true;
        protected bool ShowMaximizeButton { get; set; } = true;
        #endregion

        /// <summary>
        /// No title bar exists after construction. A subclass has to call SetupCustomTitleBar
        /// itself.
        /// </summary>
        public CustomTitleBarForm()
        {
            // Reduce flickering in resizing
            DoubleBuffered = true;
        }

        /// <summary>
        /// The label copies Text only once at this point, so set Text first, or call
        /// UpdateTitleLabelText afterwards.
        /// </summary>
        protected void SetupCustomTitleBar()
        {
            InitializeCustomTitleBar();
            UpdateFormRegion();
            FormBorderStyle = FormBorderStyle.None;
        }

        protected virtual void UpdateFormRegion()
        {
            if (WindowState == FormWindowState.Maximized)
            {
                Region = null; // Remove rounded corners when maximized
                return;
            }

            // Scale corner radius dynamically
            int scaledCornerRadius = LogicalToDeviceUnits(CornerRadius);

            using (GraphicsPath form = new GraphicsPath())
            {
                form.StartFigure();
                // The path traces the corners clockwise from the top-left, starting at 180° and
                // sweeping 90° each time, and joins them with straight edges. At 200% scaling, 15
                // becomes 30, so on a 400-pixel-wide form the top edge runs from x=30 to x=370.
                form.AddArc(new Rectangle(0, 0, scaledCornerRadius, scaledCornerRadius), 180, 90);
                form.AddLine(scaledCornerRadius, 0, Width - scaledCornerRadius, 0);
                form.AddArc(new Rectangle(Width - scaledCornerRadius, 0, scaledCornerRadius, scaledCornerRadius), -90, 90);
                form.AddLine(Width, scaledCornerRadius, Width, Height - scaledCornerRadius);
                form.AddArc(new Rectangle(Width - scaledCornerRadius, Height - scaledCornerRadius, scaledCornerRadius, scaledCornerRadius), 0, 90);
                form.AddLine(Width - scaledCornerRadius, Height, scaledCornerRadius, Height);
                form.AddArc(new Rectangle(0, Height - scaledCornerRadius, scaledCornerRadius, scaledCornerRadius), 90, 90);
                form.CloseFigure();

                Region = new Region(form);
            }
        }
        protected virtual void InitializeCustomTitleBar()
        {
            // Apply DPI-aware scaling
            int buttonHeight = LogicalToDeviceUnits(24);
            int buttonWidth = LogicalToDeviceUnits(24);

            // Create custom title bar panel
            TitleBarPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = buttonHeight,
                BackColor = TitleBarColor
            };
            Controls.Add(TitleBarPanel);

            // Title text
            TitleLabelText = new Label
            {
                Text = this.Text,
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Left,
                Padding = new Padding(LogicalToDeviceUnits(2), LogicalToDeviceUnits(4), 0, LogicalToDeviceUnits(4)),
                AutoSize = true,
                Height = buttonHeight
            };
            TitleBarPanel.Controls.Add(TitleLabelText);

            // Minimize button
            if (ShowMinimizeButton)
            {
                // Controls docked Right are laid out starting from the last one added. The close
                // button, added last, therefore ends up at the far right, with maximize and
                // minimize to its left.
                Button minimizeButton = new Button
                {
                    Text = "__",
                    ForeColor = Color.White,
                    BackColor = TitleBarColor,
                    Dock = DockStyle.Right,
                    Width = buttonWidth,
                    Height = buttonHeight,
                    FlatStyle = FlatStyle.Flat,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point)
                };
                minimizeButton.FlatAppearance.BorderSize = 0;
                minimizeButton.Click += (s, e) => WindowState = FormWindowState.Minimized;
                TitleBarPanel.Controls.Add(minimizeButton);
            }

            // Maximize button
            if (ShowMaximizeButton)
            {
                Button maximizeButton = new Button
                {
                    Text = "□",
                    ForeColor = Color.White,
                    BackColor = TitleBarColor,
                    Dock = DockStyle.Right,
                    Width = buttonWidth,
                    Height = buttonHeight,
                    FlatStyle = FlatStyle.Flat,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Point) 
                };
                maximizeButton.FlatAppearance.BorderSize = 0;
                maximizeButton.Click += (s, e) =>
                {
                    WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                    // The glyph changes with the new state, showing the restore symbol while
                    // maximized and the square while normal.
                    maximizeButton.Text = WindowState == FormWindowState.Maximized ? "❐" : "□";
                    UpdateFormRegion();
                };
                TitleBarPanel.Controls.Add(maximizeButton);
            }

            // Close button
            Button closeButton = new Button
            {
                Text = "x",
                ForeColor = Color.White,
                BackColor = TitleBarColor,
                Dock = DockStyle.Right,
                Width = buttonWidth,
                Height = buttonHeight,
                FlatStyle = FlatStyle.Flat,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 14, FontStyle.Regular, GraphicsUnit.Point)
            };
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.Click += (s, e) => Close();
            TitleBarPanel.Controls.Add(closeButton);

            // Add drag functionality
            TitleBarPanel.MouseDown += TitleBar_MouseDown;
            // The label covers part of the panel, so it gets the same handlers; otherwise presses
            // on the text would not drag or toggle the window.
            TitleBarPanel.DoubleClick += TitleBar_DoubleClick;
            TitleLabelText.MouseDown += TitleBar_MouseDown;
            TitleLabelText.DoubleClick += TitleBar_DoubleClick;
        }

        /// <summary>
        /// Does nothing before SetupCustomTitleBar has run, because the label is still null then.
        /// </summary>
        protected void UpdateTitleLabelText()
        {
            if (this.TitleLabelText != null)
            {
                this.TitleLabelText.Text = this.Text;
            }
        }

        protected virtual void TitleBar_MouseDown(object sender, MouseEventArgs e)
        {
            // Mono has no user32, so there the title bar does not drag the window.
            if (e.Button == MouseButtons.Left && !IsMono) // Left mouse button press
            {
                ReleaseCapture();
                // ReleaseCapture frees the mouse from the panel. The press is then reported as a
                // non-client button-down on the caption, so Windows runs its own window-move loop.
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }
        protected virtual void TitleBar_DoubleClick(object sender, EventArgs e)
        {
            // Double-click toggles maximize only when the maximize button is enabled. It does not
            // change that button's glyph.
            if (ShowMaximizeButton)
            {
                WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                UpdateFormRegion();
            }
        }

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Win32 message for a left button press in the non-client area, and the hit-test code that
        /// marks the press as being on the caption.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        // Mono's WinForms lacks Control.LogicalToDeviceUnits; there the form keeps its 96-DPI sizes.
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// Declared with new, so only calls made through this class's type use the Mono-aware
        /// version. Calls through a Control reference reach the base method directly.
        /// </summary>
        protected new int LogicalToDeviceUnits(int value) => IsMono ? value : FrameworkLogicalToDeviceUnits(value);
        /// <summary>
        /// Keeping the base call in its own non-inlined method means the reference to
        /// Control.LogicalToDeviceUnits is compiled only when this method is called, and under Mono
        /// it never is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int FrameworkLogicalToDeviceUnits(int value) => base.LogicalToDeviceUnits(value);

        /// <summary>
        /// The base handler runs first so SizeChanged subscribers see the event, and then the
        /// region is rebuilt from the new Width and Height.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateFormRegion(); // Adjust corner rounding when the form size changes
        }
    }
}
