/*
 * Displays an image, supplied as a Base64 string, in a window that opens on a secondary screen
 * when one exists. ChangeMedia decodes the string into a System.Drawing bitmap, converts it to a
 * WPF BitmapSource and sets the bindable Source property, whose change notification updates the
 * view because the window is its own DataContext. With more than one screen the window maximizes
 * on load and after each left-button drag, while a single screen keeps it at normal size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;
using IWin32Window = System.Windows.Forms.IWin32Window;
using PixelFormat = System.Windows.Media.PixelFormat;
using Image = System.Windows.Controls.Image;
using PixelFormats = System.Windows.Media.PixelFormats;
using Size = System.Windows.Size;
using System.Windows.Media.Imaging;

namespace CPSProUI
{
    public partial class QuestionListMediaWindow : Window, INotifyPropertyChanged
    {
        #region Private Data Members (7)

        /// <summary>
        /// True when exactly one screen is attached; this turns off automatic maximizing.
        /// </summary>
        private bool m_oneMonitor;
        private ImageSource m_source;

        #endregion Private Data Members

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the QuestionListMediaWindow class.
        /// </summary>
        public QuestionListMediaWindow()
        {
            {
                this.InitializeComponent();
                this.DataContext = this;

                m_oneMonitor = (Screen.AllScreens.Count() == 1);

                Screen primaryDisplay = Screen.AllScreens.ElementAtOrDefault(0);
                // Uses the first screen that is not AllScreens[0]; with a single screen it falls
                // back to that screen. The window's top-left corner is placed at that screen's
                // working area.
                Screen display = Screen.AllScreens.FirstOrDefault(s => s != primaryDisplay) ?? primaryDisplay;

                this.Left = display.WorkingArea.Left;
                this.Top = display.WorkingArea.Top;
            }
        }

        #endregion Constructors

        #region Public Properties (1)

        public ImageSource Source
        {
            get
            {
                return m_source;
            }
            // The setter is private, so the image changes only through ChangeMedia and ClearMedia.
            private set
            {
                m_source = value;
                NotifyPropertyChanged("Source");
            }
        }

        #endregion Public Properties

        #region Public Methods (2)

        public void ClearMedia()
        {
            this.Source = null;
        }

        /// <summary>
        /// The string is decoded as Base64 image data, not opened as a file. An empty string
        /// changes nothing, and a decode or bitmap-read failure leaves Source as it was.
        /// </summary>
        public void ChangeMedia(string path)
        {
            try
            {
                if (path != string.Empty)
                {
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(path)))
                    {

                        Bitmap bOutput = new Bitmap(ms);
                        try
                        {

                            var imSource = ConvertBitMapToSource(bOutput);

                            this.Source = imSource;
                        }
                        catch (Exception ae)
                        {
                            Log.LogError("Error making bmp from memory stream", ae);
                            this.Source = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public BitmapSource ConvertBitMapToSource(Bitmap bitmap)
        {
            // Stride counts padded row bytes. For example, a 100-pixel-wide 24bpp image has a
            // stride of 300, so 50 rows give a 15000-byte buffer. Fixed 96 DPI makes one pixel
            // equal one device-independent unit.
            // Formats without a direct WPF match are read back as 32bpp ARGB.
            System.Drawing.Imaging.PixelFormat lockFormat = bitmap.PixelFormat;
            if (lockFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb &&
                lockFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb &&
                lockFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb)
            {
                lockFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }

            // LockBits with a format other than the bitmap's own converts the pixels into that
            // format while reading, so the buffer always matches one of the three cases handled by
            // ConvertPixelFormat.
            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                lockFormat);

            var format = bitmapData.PixelFormat;

            // BitmapSource.Create copies the pixel buffer, so the bitmap can be unlocked right
            // after the call.
            BitmapSource result = BitmapSource.Create(
                bitmapData.Width,
                bitmapData.Height,
                96,
                96,
                ConvertPixelFormat(format),
                null,
                bitmapData.Scan0,
                bitmapData.Stride * bitmapData.Height,
                bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);
            return result;
        }

        /// <summary>
        /// Maps the three formats that ConvertBitMapToSource locks with; any other format returns a
        /// default PixelFormat.
        /// </summary>
        private System.Windows.Media.PixelFormat ConvertPixelFormat(System.Drawing.Imaging.PixelFormat sourceFormat)
        {
            switch (sourceFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return PixelFormats.Bgr24;

                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return PixelFormats.Bgra32;

                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return PixelFormats.Bgr32;
            }

            return new System.Windows.Media.PixelFormat();
        }
        #endregion Public Methods

        #region INotifyPropertyChanged Members (1)

        /// <summary>
        /// Occurs when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region Private Methods (4)

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Handlers are invoked only when at least one is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The window is restored before dragging because a maximized window cannot be
                // moved; DragMove returns once the button is released.
                this.WindowState = WindowState.Normal;
                this.DragMove();
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Maximizing after a drag fills whichever screen the window was dropped on.
            if (e.ChangedButton == MouseButton.Left && !m_oneMonitor)
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void QuestionListMediaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_oneMonitor)
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        #endregion Private Methods


    }
}
