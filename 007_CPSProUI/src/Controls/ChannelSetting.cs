/*
 * Adapts config channel nodes into bindable objects for the capture options list. ChannelSetting
 * binds its label and collect flag to ActiveConfigProvider properties named after the node path.
 * It offers the choices of one child node as Items and writes the chosen item back through
 * SetValue whenever SelectedIndex changes. MultiSelectItem binds the collect flag of one option
 * node and tells its MultiSelectChannelSetting container to recompute whenever that flag changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;

using Prinonia.Core.Config;

using CPSProUI.Providers;

namespace CPSProUI.Controls
{
  public class ChannelSetting : FrameworkElement
  {
    public static readonly DependencyProperty CollectProperty = DependencyProperty.Register("Collect", typeof(bool), typeof(ChannelSetting), new PropertyMetadata(false));
    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ChannelSetting), new PropertyMetadata(0, SelectedIndexPropertyChanged));
    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(List<string>), typeof(ChannelSetting), new PropertyMetadata());
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ChannelSetting), new PropertyMetadata(string.Empty));

    private string _channelConfigPropertyName = "";
    private string _sourcesPropertyName = "source";

    public ChannelSetting(IConfigNode node, string sourcesPropertyName)
    {
      // Provider property names use underscores where the node path has dots, so a path "x.y"
      // yields "x_y" and the bindings below read "x_y_display-name" and "x_y_collect".
      _channelConfigPropertyName = node.GetNodePath().Replace('.', '_');
      _sourcesPropertyName = sourcesPropertyName;

      Binding labelBinding = new Binding($"{_channelConfigPropertyName}_display-name");
      labelBinding.Source = ActiveConfigProvider.Instance;
      labelBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding(this, LabelProperty, labelBinding);

      Binding toggleBinding = new Binding($"{_channelConfigPropertyName}_collect");
      toggleBinding.Source = ActiveConfigProvider.Instance;
      toggleBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding(this, CollectProperty, toggleBinding);

      IConfigNode optionsNode = node.GetNode(_sourcesPropertyName);

      // This placeholder is kept when the node has no child of that name, giving a single item at
      // index 0.
      IEnumerable<string> options = new[] { "<Default>" };

      if (optionsNode != null)
      {
        int i = 0;
        options = optionsNode.Choices;
        // If no choice matches the current value, SelectedIndex keeps its default of 0. Items is
        // still null at this point, so the change callback returns early and setting the initial
        // index does not write back to the configuration.
        foreach (string option in optionsNode.Choices)
        {
          if (string.Compare(option, (string)optionsNode.Value, true) == 0)
          {
            this.SelectedIndex = i;
            break;
          }

          i++;
        }
      }
      else
      {
        this.SelectedIndex = 0;
      }

      // Items is assigned after SelectedIndex, so only later selection changes reach the provider.
      Items = new List<string>(options);
    }

    public bool Collect
    {
      get { return (bool)GetValue(CollectProperty); }
      set { SetValue(CollectProperty, value); }
    }

    public int SelectedIndex
    {
      get { return (int)GetValue(SelectedIndexProperty); }
      set { SetValue(SelectedIndexProperty, value); }
    }

    private static void SelectedIndexPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      ChannelSetting setting = o as ChannelSetting;

      if (setting == null || setting.Items == null)
      {
        return;
      }

      // The key joins the channel name and the child node name, so "x_y" with "area" gives
      // "x_y_area", and the text of the selected item becomes its value.
      string newValue = setting.Items[(int)e.NewValue];
      string key = $"{setting._channelConfigPropertyName}_{setting._sourcesPropertyName}";
      ActiveConfigProvider.Instance.SetValue(key, newValue);
    }

    public List<string> Items
    {
      get { return (List<string>)GetValue(ItemsProperty); }
      set { SetValue(ItemsProperty, value); }
    }

    public string Label
    {
      get { return (string)GetValue(LabelProperty); }
      set { SetValue(LabelProperty, value); }
    }
  }

  public class MultiSelectItem : DependencyObject
  {
    public static readonly DependencyProperty CollectProperty = DependencyProperty.Register("Collect", typeof(bool), typeof(MultiSelectItem), new PropertyMetadata(false, HandleCollectPropertyChanged));

    public MultiSelectItem(MultiSelectChannelSetting container, IConfigNode option)
    {
      this.Node = option;

      // Container is set before the binding below, because applying the bound value can raise the
      // collect change callback, which uses Container.
      this.Container = container;

      string name = Node.GetNodePath().Replace('.', '_');

      Binding toggleBinding = new Binding($"{name}_collect");
      toggleBinding.Source = ActiveConfigProvider.Instance;
      toggleBinding.Mode = BindingMode.TwoWay;
      BindingOperations.SetBinding(this, CollectProperty, toggleBinding);
    }

    public MultiSelectChannelSetting Container
    {
      get;
      private set;
    }

    public IConfigNode Node
    {
      get;
      private set;
    }

    public string Name
    {
      get;
      set;
    }

    public bool Collect
    {
      get { return (bool)GetValue(CollectProperty); }
      set { SetValue(CollectProperty, value); }
    }

    /// <summary>
    /// Each toggle of a single option asks the container to recompute its collect state.
    /// </summary>
    private static void HandleCollectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((MultiSelectItem)d).Container.RecomputeCollectProperty();
    }
  }
}
