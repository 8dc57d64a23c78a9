/*
 * Chooses the data template for each channel settings entry. MultiSelectChannelSetting entries get
 * "MultiSelectChannelSettingsDataTemplate", and every other entry, null included, gets
 * "ChannelSettingsDataTemplate", both looked up from the owning control's resources.
 */
using CPSProUI.ChartController;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
  public class SettingsDataTemplateSelector : DataTemplateSelector
  {
    public UserControl Control { get; set; }

    public SettingsDataTemplateSelector(UserControl control)
    {
      Control = control;
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      if (item != null)
      {
        if (item is MultiSelectChannelSetting)
        {
          return Control.FindResource("MultiSelectChannelSettingsDataTemplate") as DataTemplate;
        }
      }

      return Control.FindResource("ChannelSettingsDataTemplate") as DataTemplate;
    }
  }
}
