/*
 * Shows one image attachment: its data lives in the Media property as a base64 JPEG string, and
 * its decoded picture lives in Source. The add button loads a chosen file into Source and
 * re-encodes it as JPEG into Media. The load handler goes the other way, decoding Media through
 * System.Drawing into a WPF BitmapSource, and the delete button clears both. Hovering shows a
 * larger copy of Source in a popup, and leaving closes it. The control is its own DataContext, so
 * its XAML binds to Source and ShowButtons, which announce changes through INotifyPropertyChanged
 * rather than as dependency properties.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;

//
// The Media property holds the attachment as a base64 encoded JPEG, the class is expected
// to be used with a binding:
//
//    <stqe:EditorAttachmentThumbnail Height="92" Width="92"
//        Media="{Binding Path=Medias}"/>
//
// The Source property is the decoded image used to display the attachment.
// 
namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Interaction logic for EditorAttachmentThumbnail.xaml. Displays an image
    /// attachment whose data is held in the Media dependency property and lets
    /// the user add or delete it; hovering over the control shows a larger preview.
    /// </summary>
    public partial class EditorAttachmentThumbnail : UserControl, IComponentConnector, INotifyPropertyChanged {
        /// <summary>
        /// Bubbling routed event, so any ancestor element can handle it; RaiseSaveToLibraryEvent
        /// raises it with this control as the source.
        /// </summary>
        public static readonly RoutedEvent SaveToLibraryEvent =
            EventManager.RegisterRoutedEvent("SaveToLibrary", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorAttachmentThumbnail)
                                             );

        /// <summary>
        /// The dependency property used to hold the converted Source's media
        /// </summary>
        public static System.Windows.DependencyProperty MediaPathProperty = System.Windows.DependencyProperty.Register("Media", 
            typeof(string), typeof(EditorAttachmentThumbnail),  new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new System.Windows.PropertyChangedCallback(OnMediaPathPropertyChanged)));

        /// <summary>
        /// Created on the first hover over a loaded image and reused on later hovers.
        /// </summary>
        private Popup _toolbarPopup;

        /// <summary>
        /// Default constructor. Intializes the visual display
        /// </summary>
        public EditorAttachmentThumbnail()
        {
            InitializeComponent();
            // Pointing DataContext at the control itself makes the bindings inside its own XAML
            // resolve against Source and ShowButtons here.
            this.DataContext = this;
        }

        private ImageSource m_source;
        /// <summary>
        /// A plain CLR property with a private setter, so only this class assigns it (add, load and
        /// delete handlers); bindings learn of changes only through the PropertyChanged event
        /// raised in the setter.
        /// </summary>
        public ImageSource Source
        {
            get { return m_source; }
            private set
            {
                m_source = value;
                NotifyPropertyChanged("Source");
            }
        }

        /// <summary>
        /// Same notification pattern as Source; the backing field m_showButtons is declared further
        /// down.
        /// </summary>
        public bool ShowButtons
        {
            get { return m_showButtons; }
            set
            {
                m_showButtons = value;
                NotifyPropertyChanged("ShowButtons");
            }
        }

        public event RoutedEventHandler SaveToLibrary
        {
            add { AddHandler(SaveToLibraryEvent, value); }
            remove { RemoveHandler(SaveToLibraryEvent, value); }
        }

        void RaiseSaveToLibraryEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EditorAttachmentThumbnail.SaveToLibraryEvent,
                                                               this);
            RaiseEvent(newEventArgs);
        }

        private void btnAddAttachment_Click(object sender, RoutedEventArgs e)
        {
            // A null result means no file was picked, and then Media and Source are left as they
            // were.
            string fileName = NavigationManager.ShowOpenFileDialog(string.Empty, "Select Attachments", "Media Files|*.jpg;*.bmp;*.png;");
            if ( fileName != null )
            {
                // The picked file (JPEG, BMP or PNG by the filter) is shown directly; the encoder
                // below turns it into JPEG at quality 90, so Media holds JPEG bytes even when a
                // PNG or BMP was chosen.
                BitmapImage bmp = new BitmapImage(new Uri(fileName));
                Source = bmp;

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 90;
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    byte[] data = ms.ToArray();
                    // Goes through the Media setter, which trims and writes the dependency
                    // property only when the value differs; because the property binds two-way by
                    // default, the new string flows back to the bound source.
                    this.Media = System.Convert.ToBase64String(data);
                }

            }


        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler =  PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Image MouseOverImage;
        private bool m_showButtons;


        /// <summary>
        /// Does nothing while no image is loaded, so an empty thumbnail shows no preview.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (Source != null)
            {
                if (_toolbarPopup == null)
                    _toolbarPopup = new Popup();
                // The same 300 caps both height and width of the preview and also sets how far
                // left of the pointer it is placed.
                double maxWidth = 300;
                if (MouseOverImage == null)
                {
                    MouseOverImage = new Image();
                }
                MouseOverImage.Source = Source;
                _toolbarPopup.Child = MouseOverImage;
                _toolbarPopup.MaxHeight = maxWidth;
                _toolbarPopup.MaxWidth = maxWidth;

                // The pointer position is taken in main-window coordinates; for a pointer at
                // X=500, Y=120 the offsets become 200 and 120, so the preview sits to the left of
                // the pointer.
                Point position = Mouse.GetPosition(Application.Current.MainWindow);

                _toolbarPopup.HorizontalOffset = position.X - maxWidth;
                _toolbarPopup.VerticalOffset = position.Y;
                _toolbarPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Detaches the preview image and closes the popup; the next hover sets the child again
        /// before opening.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_toolbarPopup != null)
            {
                if (_toolbarPopup.Child != null)
                    _toolbarPopup.Child = null;
                _toolbarPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// This method is used to commit any changes between the view and model
        /// </summary>
        public void CommitChanges()
        {
        }

        /// <summary>
        /// Media convenience property
        /// </summary>
        public string Media
        {
            // Null is mapped to empty and whitespace is trimmed, so callers get a string and never
            // null.
            get
            {
                /// Trim on get to prevent extraneous whitespace from COM access
                string value = ((string)GetValue(MediaPathProperty) ?? string.Empty).Trim();

                return value;
            }
            set
            {
                // The stored and incoming values are both trimmed before comparing, so " abc " and
                // "abc" count as equal and SetValue is skipped, which avoids a change notification
                // and a binding write-back.
                String sRes = ((string)GetValue(MediaPathProperty) ?? string.Empty).Trim();

                /// Trim on set to facillitate future comparisons, otherwise an equality
                /// comparison for a path would need to be trimmed anyway
                string newVal = (value ?? string.Empty).Trim();

                if (!string.Equals(sRes, newVal))
                    SetValue(MediaPathProperty, newVal);
            }
        }

        /// <summary>
        /// Registered as the change callback for Media but has no body, so a new Media value does
        /// not by itself refresh Source; Source is set only by the add, load and delete handlers.
        /// </summary>
        private static void OnMediaPathPropertyChanged(System.Windows.DependencyObject sender, 
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Locks the whole bitmap for reading and builds a 96 DPI BitmapSource from its raw pixel
        /// buffer, sized as stride times height; for example, a 92x92 24-bit image has a stride of
        /// 276, giving 25392 bytes.
        /// </summary>
        public BitmapSource ConvertBitMapToSource(System.Drawing.Bitmap bitmap)
        {
            System.Drawing.Imaging.BitmapData bitmapdata = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
            BitmapSource bitmapSource = BitmapSource.Create(bitmapdata.Width, bitmapdata.Height, 96.0, 96.0, ConvertPixelFormat(bitmapdata.PixelFormat), null, bitmapdata.Scan0, bitmapdata.Stride * bitmapdata.Height, bitmapdata.Stride);
            bitmap.UnlockBits(bitmapdata);
            return bitmapSource;
        }

        /// <summary>
        /// GDI+ stores pixels in memory as blue-green-red, so its Rgb formats map to WPF's Bgr and
        /// Bgra formats; any other format yields a default PixelFormat value.
        /// </summary>
        private System.Windows.Media.PixelFormat ConvertPixelFormat(System.Drawing.Imaging.PixelFormat sourceFormat)
        {
            switch (sourceFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr24;

                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return System.Windows.Media.PixelFormats.Bgra32;

                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr32;
                default:
                    return new System.Windows.Media.PixelFormat();
            }
        }

        void EditorAttachmentThumbnail_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no stored attachment there is nothing to decode, and Source keeps its current
            // value.
            if( Media == null || Media == String.Empty ){
                return;
            }

            // The base64 decode and the Bitmap construction run outside the try, so bad base64 or
            // unreadable image bytes throw out of this handler; only a failure in the conversion
            // is caught, logged, and leaves Source null.
            using (MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(Media)))
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ms);
                try
                {
                    Source = ConvertBitMapToSource(bitmap);
                }
                catch (Exception ex)
                {
                    Log.LogError("Error making bmp from memory stream", ex);
                    Source = null;
                }
            }


        }

        /// <summary>
        /// This event hanlder will remove the image from the model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteAttachment_Click(object sender, RoutedEventArgs e)
        {
            // Empty Media goes back through the two-way binding to clear the attachment in the
            // bound source, and a null Source clears the displayed image.
            Media = string.Empty;
            Source = null;

        }
    }
}
