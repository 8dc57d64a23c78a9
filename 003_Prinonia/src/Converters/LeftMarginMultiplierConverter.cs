/*
 * Indents a TreeViewItem by its nesting depth: the Length setting is multiplied by the depth that
 * GetDepth counts, and the product is returned as a left-only Thickness.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Prinonia.Converters
{
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as TreeViewItem;

            if (item == null)
                return new Thickness(0);

            // With Length 19, an item nested inside two ancestor TreeViewItems gets a left margin
            // of 38; any value that is not a TreeViewItem gets zero.
            return new Thickness(Length * TreeViewItemExtensions.GetDepth(item), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public double Length { get; set; }
    }

    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem item)
        {
            // Walks up the logical Parent chain to the nearest TreeViewItem ancestor, then
            // recurses from it and adds one, so a top-level item returns 0.
            FrameworkElement parent = item;
            while (parent.Parent != null)
            {
                var tvItem = parent.Parent as TreeViewItem;
                if (tvItem != null)
                {
                    return GetDepth(tvItem) + 1;
                }
                parent = parent.Parent as FrameworkElement;
            }

            return 0;
        }
    }
}
