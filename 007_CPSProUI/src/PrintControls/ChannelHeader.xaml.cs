/*
 * Header control for a channel, exposing Label, Unit, Min and Max as string dependency properties.
 * Only a change to Unit has an effect in code: grdProperties becomes visible when the unit is
 * non-empty and hidden otherwise.
 */
namespace CPSProUI.PrintControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ChannelHeader.xaml
    /// </summary>
    public partial class ChannelHeader : UserControl
    {
        #region Constructors
        public ChannelHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent runs before Label is
        /// set.
        /// </summary>
        public ChannelHeader(string label)
            : this()
        {
            Label = label;
        }
        #endregion

        #region Members
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private static void OnLabelPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        private static void OnUnitPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ChannelHeader;
            if (control == null) return;
            var newStr = e.NewValue as string;
            if (newStr == null || newStr == string.Empty)
            {
                // Hidden keeps the grid's space reserved, so the header keeps the same layout
                // whether or not a unit is shown.
                control.grdProperties.Visibility = Visibility.Hidden;
            }
            else
            {
                control.grdProperties.Visibility = Visibility.Visible;
            }
        }

        public string Min
        {
            get { return (string)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        private static void OnMinPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        public string Max
        {
            get { return (string)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        private static void OnMaxPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Label defaults to "--" and the others to empty strings; the change callback does not run
        /// for the default, so grdProperties keeps its XAML visibility until Unit is actually set.
        /// </summary>
        public static DependencyProperty LabelProperty = DependencyProperty.RegisterAttached("Label", typeof(string), typeof(ChannelHeader), new PropertyMetadata("--", OnLabelPropertyChanged));

        public static DependencyProperty UnitProperty = DependencyProperty.RegisterAttached("Unit", typeof(string), typeof(ChannelHeader), new PropertyMetadata("", OnUnitPropertyChanged));

        public static DependencyProperty MinProperty = DependencyProperty.RegisterAttached("Min", typeof(string), typeof(ChannelHeader), new PropertyMetadata("", OnMinPropertyChanged));

        public static DependencyProperty MaxProperty = DependencyProperty.RegisterAttached("Max", typeof(string), typeof(ChannelHeader), new PropertyMetadata("", OnMaxPropertyChanged));
        #endregion

    }// class

}// namespace
