/*
 * A user control holding an Ignore value of type IgnoreEditType, which defaults to Segment,
 * together with one shared converter for binding that value to check states. The converter's
 * ConverterParameter names an enum member. Convert reports whether the current value is that
 * member, and ConvertBack writes the member back only when the bound control becomes true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CPSCore.CPS;
using System.Windows.Media.Animation;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for IgnoreEditOptions.xaml
    /// </summary>
    public partial class IgnoreEditOptions : UserControl
    {
        //======================================================================
        #region Members
        //======================================================================
        public static DependencyProperty IgnoreProperty = DependencyProperty.RegisterAttached("Ignore", typeof(IgnoreEditType), typeof(IgnoreEditOptions), new PropertyMetadata(IgnoreEditType.Segment));
        /// <summary>
        /// Created lazily on first read of Converter, then shared by every instance.
        /// </summary>
        private static IValueConverter _converter = null;
        //======================================================================
        #endregion
        //======================================================================

        #region Constructors
        //======================================================================
        public IgnoreEditOptions()
        {
            InitializeComponent();
        }
        //======================================================================
        public void Destroy()
        {

        }
        //======================================================================
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //======================================================================
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        //======================================================================
        #endregion
        //======================================================================

        #region Public Properties
        //======================================================================
        public IgnoreEditType Ignore
        {
            get { return (IgnoreEditType)GetValue(IgnoreProperty); }
            set { SetValue(IgnoreProperty, value); }
        }
        //======================================================================
        public static IValueConverter Converter
        {
            get
            {
                if (_converter == null)
                {
                    _converter = new EditTypeToCheckedConverter();
                }
                return _converter;
            }
        }
        //======================================================================
        #endregion
        //======================================================================

        private class EditTypeToCheckedConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Compares the enum name with the parameter, ignoring case. With value Segment,
                // parameter "segment" gives true, while any other member name gives false. The
                // parameter must be set, or ToString fails.
                return String.Compare(System.Enum.GetName(typeof(IgnoreEditType), value), parameter.ToString(), true) == 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Returning DoNothing on false leaves the source unchanged when a control is
                // cleared. Only the control that becomes true writes its member back.
                if (value is bool && !(bool)value)
                {
                    return Binding.DoNothing;
                }
                // Enum.Parse is called without the ignore-case flag here, so the parameter must
                // match the member name's case exactly, unlike in Convert.
                return (IgnoreEditType)System.Enum.Parse(typeof(IgnoreEditType), parameter.ToString());
            }
        }
    }
}
