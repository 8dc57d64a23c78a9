/*
 * Builds the list of per-channel capture settings shown before a chart capture begins, with one
 * entry for each list-type child of the "channels" config node, and lets
 * SettingsDataTemplateSelector pick a template for each entry. The two activity monitor channels
 * use their "area" choice node, while the other channels use "source". The activity hub's children
 * appear as one multi-select entry placed right after "activity-monitor2". While the control is
 * loaded, any change in the active configuration marks the current subject's calibration data as
 * not valid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Prinonia;
using Prinonia.Core.Config;

using CPSProUI.Controls;
using CPSProUI.ChartController;
using CPSProUI.Providers;


namespace CPSProUI.Controls
{
  /// <summary>
  /// Interaction logic for BeginChartCaptureOptions.xaml
  /// </summary>
  public partial class BeginChartCaptureOptions : UserControl
  {
    #region private dependency properties, fields

    public static readonly DependencyProperty ChannelSettingsProperty =
        DependencyProperty.Register("ChannelSettings", typeof(System.Collections.ObjectModel.ObservableCollection<object>), typeof(BeginChartCaptureOptions));

    private ChartRecorderOptions m_chartRecorderOptions;

    #endregion private dependency properties, fields

    #region constructor(s), destructor

    /// <summary>
    /// Construct a new <see cref="BeginChartCaptureOptions"/> instance.
    /// </summary>
    /// <param name="chartRecorderOptions">the options that are the default when record/run is started.</param>
    public BeginChartCaptureOptions(ChartRecorderOptions chartRecorderOptions)
    {
      InitializeComponent();

      // the selector is being assigned in code-behind (rather than in XAML) because we're building it from
      // the main UI and DataTemplates can't be modified at runtime (because they are immutable).
      this.Resources["settingsDataTemplateSelector"] = new SettingsDataTemplateSelector(this);

      ChannelSettings = new System.Collections.ObjectModel.ObservableCollection<object>();

      m_chartRecorderOptions = chartRecorderOptions;

      IConfigNode[] allNodes = ActiveConfigProvider.Instance.GetNode("channels").Children;

      // The hub is not listed as a channel itself; its children are shown only through the
      // multi-select entry added at the activity-monitor2 position.
      IConfigNode activityMonitorHub = allNodes.Where(node => node.Name == "activity-hub").FirstOrDefault();

      foreach (IConfigNode node in allNodes)
      {
        if (node.Type != ConfigNodeValueType.List)
        {
          continue;
        }

        if (node.Name == "activity-hub")
        {
          continue;
        }

        // Both additions for this node depend on the recorder options, so with neither option
        // supported this node adds nothing to the list.
        if (node.Name == "activity-monitor2")
        {
          if (m_chartRecorderOptions.SecondaryActivityMonitorSupported)
          {
            ChannelSettings.Add(new ChannelSetting(node, "area"));
          }

          if (m_chartRecorderOptions.ActivityHubSupported)
          {
            ChannelSettings.Add(new MultiSelectChannelSetting(activityMonitorHub.Children));
          }
          continue;
        }

        if (node.Name == "activity-monitor")
        {
          ChannelSettings.Add(new ChannelSetting(node, "area"));
          continue;
        }

        // Any other list node gets its choices from its "source" child.
        ChannelSettings.Add(new ChannelSetting(node, "source"));
      }

      // Subscribing on Loaded and removing on Unloaded keeps the static provider instance from
      // holding handlers of controls that are no longer shown.
      Loaded += ControlLoaded;
      Unloaded += ControlUnloaded;
    }

    private void ControlLoaded(object sender, RoutedEventArgs e)
    {
      ActiveConfigProvider.Instance.PropertyChanged += ActiveConfigurationChanged;
    }

    private void ControlUnloaded(object sender, RoutedEventArgs e)
    {
      ActiveConfigProvider.Instance.PropertyChanged -= ActiveConfigurationChanged;
    }

    private void ActiveConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Without a subject in the current context, there is no calibration data to invalidate.
      if (UIContext.CurrentContext.HasSubject)
      {
        SubjectProvider.ActiveSubject.CalibrationDataIsValid = false;
      }
    }

    public System.Collections.ObjectModel.ObservableCollection<object> ChannelSettings
    {
      get { return (System.Collections.ObjectModel.ObservableCollection<object>)GetValue(ChannelSettingsProperty); }
      set { SetValue(ChannelSettingsProperty, value); }
    }

    #endregion constructor(s), destructor
  }
}
