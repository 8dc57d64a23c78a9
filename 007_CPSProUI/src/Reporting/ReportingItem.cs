/*
 * A bindable entry for the reporting UI holding an icon, header text and full name, stored as
 * dependency properties so views can bind to them.
 */
using System.Windows;
using System.Windows.Media;

namespace CPSProUI.Reporting {
    public class ReportingItem : DependencyObject {
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(ReportingItem), new UIPropertyMetadata());
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ReportingItem), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty FullNameProperty =
            DependencyProperty.Register("FullName", typeof(string), typeof(ReportingItem), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The full name comes from the plugin name passed in. Header starts as an empty string and
        /// IconSource as null until they are set.
        /// </summary>
        public ReportingItem(string sectionPluginName) {
            this.FullName = sectionPluginName;
        }

        public ImageSource IconSource {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string Header {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string FullName {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }
    }
}
