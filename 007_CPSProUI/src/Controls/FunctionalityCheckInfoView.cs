/*
 * Builds the functionality check status panel in code. Its DataContext is
 * FunctionalityCheckProvider.Instance. Bindings on CheckExists show the "not performed" note when
 * it is false and the detail lines when it is true. Each detail line is a localized label followed
 * by a run bound one-way to a provider property. The button calls NavigationManager.ShowRunChart
 * to start a new check.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CPSProUI.Controls
{
    /// <summary>
    /// The functionality check subject's profile panel: when the instrument was last checked, by
    /// whom and with which sensors (from FunctionalityCheckProvider), and a button that records a
    /// new check.
    /// </summary>
    public class FunctionalityCheckInfoView : UserControl
    {
        public FunctionalityCheckInfoView()
        {
            var provider = FunctionalityCheckProvider.Instance;
            // The bindings below carry no Source, so they resolve against this DataContext, which
            // the child elements inherit.
            DataContext = provider;
            var visibleIfChecked = new BooleanToVisibilityConverter();

            var notPerformed = new TextBlock { Text = I18n.tr("cpsproi18n_fncheck_has_not_been_performed") + " " + I18n.tr("cpsproi18n_fncheck_click_check_now_button"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
            // The inverse converter collapses the note for true and shows it for false or any
            // non-bool value, the opposite of the details panel.
            notPerformed.SetBinding(VisibilityProperty, new Binding(nameof(FunctionalityCheckProvider.CheckExists)) { Converter = new InverseVisibilityConverter() });

            var details = new StackPanel { Margin = new Thickness(4) };
            // The standard converter shows the details only for true.
            details.SetBinding(VisibilityProperty, new Binding(nameof(FunctionalityCheckProvider.CheckExists)) { Converter = visibleIfChecked });
            details.Children.Add(Line("cpsproi18n_fncheck_last_checked_on", nameof(FunctionalityCheckProvider.LastCheckDate)));
            details.Children.Add(Line("cpsproi18n_fncheck_checked_by", nameof(FunctionalityCheckProvider.LastCheckExaminer)));
            details.Children.Add(Line("cpsproi18n_fncheck_channels", nameof(FunctionalityCheckProvider.LastCheckSensorInfo)));

            var checkNow = new Button { Content = I18n.tr("cpsproi18n_fncheck_check_now"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            // Only navigates from here; the provider's properties are not changed by this panel.
            checkNow.Click += (s, e) => NavigationManager.ShowRunChart();

            var root = new StackPanel();
            root.Children.Add(new TextBlock { Text = I18n.tr("cpsproi18n_fncheck_header"), FontWeight = FontWeights.Bold, Margin = new Thickness(4) });
            root.Children.Add(notPerformed);
            root.Children.Add(details);
            root.Children.Add(checkNow);
            Content = root;
        }

        /// <summary>
        /// Returns a wrapping TextBlock of two runs: the fixed localized label plus a space, then a
        /// run whose Text is bound one-way to path. The value follows the provider but is never
        /// written back.
        /// </summary>
        private static UIElement Line(string labelKey, string path)
        {
            var line = new TextBlock { TextWrapping = TextWrapping.Wrap };
            line.Inlines.Add(new System.Windows.Documents.Run(I18n.tr(labelKey) + " "));
            var value = new System.Windows.Documents.Run();
            value.SetBinding(System.Windows.Documents.Run.TextProperty, new Binding(path) { Mode = BindingMode.OneWay });
            line.Inlines.Add(value);
            return line;
        }

        private class InverseVisibilityConverter : IValueConverter
        {
            /// <summary>
            /// Only a boxed true hides the element; false, null or any other value shows it.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => throw new System.NotSupportedException();
        }
    }
}
