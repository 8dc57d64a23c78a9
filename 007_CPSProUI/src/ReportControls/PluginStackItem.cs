/*
 * Wraps one report-section plugin with a bindable IsSelected flag. PluginStack sets the flag on
 * the item that becomes current and clears it on the one it replaces, while the plugin reference
 * is fixed at construction.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
namespace CPSProUI.ReportControls
{
    public class PluginStackItem : DependencyObject
    {
        static PluginStackItem()
        {
            // Registered in the static constructor so the field is assigned before any instance
            // sets IsSelected.
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(PluginStackItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        }
        public PluginStackItem(ReportSectionPluginBase plugin)
        {
            Plugin = plugin;
            IsSelected = false;
        }
        public ReportSectionPluginBase Plugin { get; private set; }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty;
    }
}
