/*
 * Holds watermark settings as dependency properties and lazily builds their drawing resources: a
 * text layout and an image brush, both frozen and cached. Every property change runs one shared
 * callback that drops both caches and raises OptionsChanged, so the next read of either cached
 * property rebuilds it from current values. WatermarkTypeConverter turns WatermarkType values into
 * their names and names back into values for bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace WpfChart
{
    public class WatermarkOptions : DependencyObject
    {
        /// <summary>
        /// Built on first read and cleared by OnPropertyChanged. Null means rebuild on next access.
        /// </summary>
        FormattedText _cachedFormattedText = null;
        ImageBrush _cachedImageBrush = null;

        /// <summary>
        /// Raised once per property change, after the caches are cleared.
        /// </summary>
        public event EventHandler OptionsChanged;

        /// <summary>
        /// Registers each property with AffectsRender and the same change callback. Defaults: type
        /// None, opacity 0.5, text WATERMARK, size 72, black text, no image path or source,
        /// Stretch.None, and simulation text SIMULATION.
        /// </summary>
        static WatermarkOptions() 
        { 
            WatermarkTypeProperty = DependencyProperty.Register("WatermarkType", typeof(WatermarkType), 
                typeof(WatermarkOptions), new FrameworkPropertyMetadata(WatermarkType.None, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), 
				typeof(WatermarkOptions), new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            TextProperty = DependencyProperty.Register("Text", typeof(string), 
				typeof(WatermarkOptions), new FrameworkPropertyMetadata("WATERMARK", FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

			TextSizeProperty = DependencyProperty.Register("TextSize", typeof(double), 
				typeof(WatermarkOptions), new FrameworkPropertyMetadata(72.0, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            TextColorProperty = DependencyProperty.Register("TextColor", typeof(Color),
                typeof(WatermarkOptions), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            ImagePathProperty = DependencyProperty.Register("ImagePath", typeof(string),
                typeof(WatermarkOptions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource),
                typeof(WatermarkOptions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            ImageScalingProperty = DependencyProperty.Register("ImageScaling", typeof(Stretch),
                typeof(WatermarkOptions), new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

            // Neither cached property reads SimulationText, yet changing it still clears both
            // caches and raises OptionsChanged.
            SimulationTextProperty = DependencyProperty.Register("SimulationText", typeof(string),
                typeof(WatermarkOptions), new FrameworkPropertyMetadata("SIMULATION", FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));
        }

        /// <summary>
        /// Caches are cleared before OptionsChanged is raised, so a handler that reads them gets
        /// values built from the new settings.
        /// </summary>
        static void OnPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is WatermarkOptions opts)
            {
                opts._cachedFormattedText = null;
                opts._cachedImageBrush = null;
                // An exception from a handler is swallowed, so the property change still
                // completes. Handlers after the one that threw are not called.
                try
                {
                    // Notify app we need refresh associated visual element
                    if (opts.OptionsChanged != null) opts.OptionsChanged(opts, EventArgs.Empty);
                }
                catch 
                { 
                    // Errors here are because we are running on separate thread, so just ignore
                }
            }
        }

        public FormattedText CachedFormattedText
        {   
            get
            {
                // Null Text becomes an empty string. The text brush carries Opacity, so the whole
                // text is drawn at that opacity.
                if (_cachedFormattedText == null)
                {
                    // First time, create it
                    var brush = new SolidColorBrush(TextColor);
                    brush.Opacity = this.Opacity;
                    // Freezing makes the brush read-only, which lets it be used from threads other
                    // than the one that created it.
                    brush.Freeze();
                    _cachedFormattedText = new FormattedText(this.Text ?? string.Empty, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), this.TextSize, brush);
                    // Bold weight covers the whole text because no range is given.
                    _cachedFormattedText.SetFontWeight(FontWeights.ExtraBold);
                }

                return _cachedFormattedText;
            }
        }

        public ImageBrush CachedImageBrush
        {
            get
            {
                // Image placement: drawn once, centred, sized by ImageScaling and faded by
                // Opacity.
                if( _cachedImageBrush == null)
                {
                    // First time, create it
                    ImageBrush brush = new ImageBrush();
                    brush.TileMode = TileMode.None;
                    brush.Opacity = this.Opacity;
                    brush.AlignmentX = AlignmentX.Center;
                    brush.AlignmentY = AlignmentY.Center;
                    brush.Stretch = this.ImageScaling;

                    try
                    {
                        // ImagePath is used only while ImageSource is null and the file exists. A
                        // relative path is resolved against the process's current directory.
                        if (ImageSource == null && ImagePath != null && System.IO.File.Exists(ImagePath))
                        {
                            var bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(System.IO.Path.GetFullPath(ImagePath), UriKind.Absolute);
                            // OnLoad reads the whole image during EndInit, so the file is not held
                            // open afterwards.
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            // The loaded bitmap goes only into the brush, so a later ImagePath
                            // change loads the new file.
                            brush.ImageSource = bmp;
                        }

                        // An explicit ImageSource is used as is. The file branch above runs only
                        // when ImageSource is null.
                        if (ImageSource != null)
                        {
                            brush.ImageSource = ImageSource;
                        }
                    }
                    catch
                    {
                        // Fail gracefully if image loading fails
                    }

                    // The brush is frozen and cached even when loading failed or no image was
                    // found. It stays imageless until a property change clears the cache.
                    brush.Freeze();
                    _cachedImageBrush = brush;
                }

                return _cachedImageBrush;
            }
        }

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue, so change logic lives in
        /// OnPropertyChanged, not here. Bindings and styles set values without passing through
        /// these setters.
        /// </summary>
        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Stretch ImageScaling
        {
            get { return (Stretch)GetValue(ImageScalingProperty); }
            set { SetValue(ImageScalingProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        public WatermarkType WatermarkType
        {   
            get { return (WatermarkType)GetValue(WatermarkTypeProperty); }
            set { SetValue(WatermarkTypeProperty, value);}
        }

        public string SimulationText
        {
            get { return (string)GetValue(SimulationTextProperty); }
            set { SetValue(SimulationTextProperty, value); }
        }

        /// <summary>
        /// Assigned in the static constructor above, which runs before any instance is created.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty TextSizeProperty;
        public static readonly DependencyProperty TextColorProperty;
        public static readonly DependencyProperty ImageScalingProperty;
        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty ImagePathProperty;
        public static readonly DependencyProperty WatermarkTypeProperty;
        public static readonly DependencyProperty SimulationTextProperty;
    }

    /// <summary>
    /// Convert and ConvertBack behave the same way. A WatermarkType becomes its name, a string is
    /// parsed case-insensitively into a WatermarkType, and anything else yields UnsetValue.
    /// </summary>
    [ValueConversion(typeof(WatermarkType), typeof(String))]
    public class WatermarkTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is WatermarkType)
            {
                return value.ToString();
            }
            else 
            if (value is string)
            {
                // For example, "text" gives WatermarkType.Text. A name that matches no member
                // makes Enum.Parse throw ArgumentException.
                return Enum.Parse(typeof(WatermarkType), (string)value, true);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Identical to Convert, so the binding direction does not change the result.
            if (value is WatermarkType)
            {
                return value.ToString();
            }
            else 
            if (value is string)
            {
                return Enum.Parse(typeof(WatermarkType), (string)value, true);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
