/*
 * Exposes an observable collection of channel settings as a dependency property, so XAML can bind
 * to it and see items as they are added.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using static CPSProUI.i18n.I18n;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for BeginFnCheckChartCaptureOptions.xaml
    /// </summary>
    public partial class BeginFnCheckChartCaptureOptions : UserControl
    {
        public BeginFnCheckChartCaptureOptions()
        {
            InitializeComponent();
            // The property is registered without a default, so each instance gets its own empty
            // collection here instead of null.
            this.ChannelSettings = new ObservableCollection<FnCheckChannelSetting>();
        }

        public static readonly DependencyProperty ChannelSettingsProperty = DependencyProperty.Register("ChannelSettings", typeof(ObservableCollection<FnCheckChannelSetting>), typeof(BeginFnCheckChartCaptureOptions));
        public ObservableCollection<FnCheckChannelSetting> ChannelSettings
        {
            get { return (ObservableCollection<FnCheckChannelSetting>)GetValue(ChannelSettingsProperty); }
            set { SetValue(ChannelSettingsProperty, value); }
        }


    }
}
