using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace Prinonia.Converters
{
    /// <summary>
    /// Returns a Brush for the specified string or a default color if none was provided.
    /// </summary> 
    public class BrushConverter : IValueConverter
    {
        #region Fields

        private Brush mDefault;
        private double mOpacity = 1.0;

        // The brushes returned by this converter are frozen and can be shared across all threads.
        // It is therefore safe to use a static cache to increase performance for large numbers of
        // converters or a large number of requests. Currently there doesn't seem to be a way to
        // serialize Brushes so it's correct to use a simple in-memory cache. In addition, since
        // Brushes are immutable and return the same color value for the same key (color+opacity),
        // we can cache all requests indefinitely.
        private static Dictionary<string, Brush> mBrushCache = new Dictionary<string, Brush>();

        #endregion

        #region Constructor

        public BrushConverter(System.Windows.Media.Color defaultColor)
        {
            // The default brush goes through the same shared cache as converted strings, so
            // converters with an equal colour and opacity share one brush.
            string key = CompileKey(defaultColor, mOpacity);
            // The cache is a plain static Dictionary with a check followed by an Add, so
            // concurrent use from several threads can collide.
            if (mBrushCache.ContainsKey(key))
            {
                mDefault = mBrushCache[key];
            }
            else
            {
                mDefault = new SolidColorBrush(defaultColor);
                mDefault.Freeze();
                mBrushCache.Add(key, mDefault);
            }
        }

        public BrushConverter(System.Windows.Media.Color defaultColor, double opacity)
        {
            mOpacity = opacity;
            string key = CompileKey(defaultColor, opacity);
            if (mBrushCache.ContainsKey(key))
            {
                mDefault = mBrushCache[key];
            }
            else
            {
                mDefault = new SolidColorBrush(defaultColor);
                mDefault.Opacity = opacity;
                mDefault.Freeze();
                mBrushCache.Add(key, mDefault);
            }
        }

        #endregion

        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            //Check to see if the value is a string
            string colorstring = value as string;
            if (colorstring != null)
            {
                // An unparseable colour string throws from ColorConverter.ConvertFromString. Only
                // non-string values, including null, fall back to the default.
                Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorstring);
                string key = CompileKey(color, mOpacity);
                if (mBrushCache.ContainsKey(key))
                {
                    return mBrushCache[key];
                }
                else
                {
                    SolidColorBrush brush = new SolidColorBrush(color);
                    brush.Opacity = mOpacity;
                    brush.Freeze();
                    mBrushCache.Add(key, brush);
                    return brush;
                }
            }
            else
            {
                return mDefault;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        private static string CompileKey(Color color, double opacity)
        {
            // The key is the colour's hex text plus the opacity's culture-dependent ToString.
            // Example: "#FFFF0000,0.5".
            return color.ToString() + "," + opacity.ToString();
        }
    }
}
