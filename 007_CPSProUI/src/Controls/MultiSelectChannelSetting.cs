/*
 * Groups several configuration nodes for one channel behind a single collect switch. The
 * constructor binds Label two-way to a setting on ActiveConfigProvider and wraps each option node
 * in a MultiSelectItem with a translated name. Turning Collect off writes collect false to every
 * node. Turning it on writes true to all nodes only when no item is collecting yet.
 * RecomputeCollectProperty sets Collect from the items, so the switch follows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Core.Config;
using static CPSProUI.i18n.I18n;

namespace CPSProUI.Controls
{
    public class MultiSelectChannelSetting : FrameworkElement
    {
        public MultiSelectChannelSetting(IEnumerable<IConfigNode> options)
        {
            // Placeholder text shown for the group; the dependency property's own default is
            // empty.
            SelectedValue = "<Multiple Sources>";

            //setup the binding between the this.Label and the activecofigprovider
            Binding b = new Binding("channels_activity-monitor2_display-name");
            // Two-way mode writes label edits back to the provider property named by the path.
            b.Source = ActiveConfigProvider.Instance;
            b.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, LabelProperty, b);


            //build the menu items
            Items = new List<MultiSelectItem>();
            foreach (var node in options)
            {
                // Display names come from the suffix of the node name; for example, a node whose
                // name ends in "right-arm" gets the translated right-arm text.
                string name = GetSourceDisplayName(node);
                Items.Add(new MultiSelectItem(this, node) { Name = name });
            }
        }

        private string GetSourceDisplayName(IConfigNode node)
        {
            // Returned when the node name ends with none of the listed suffixes.
            string name = "<unknown>";
            if (node.Name.EndsWith("left-foot"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.left-foot");
            }
            else if(node.Name.EndsWith("right-foot"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.right-foot");
            }
            else if (node.Name.EndsWith("left-arm"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.left-arm");
            }
            else if (node.Name.EndsWith("right-arm"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.right-arm");
            }
            else if (node.Name.EndsWith("headset"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.headset");
            }
            else if (node.Name.EndsWith("seat"))
            {
                name = tr("cpsproi18n_pref--channels.activity-hub.seat");
            }

            return name;
        }

        public bool Collect
        {
            get { return (bool)GetValue(CollectProperty); }
            set { SetValue(CollectProperty, value); }
        }

        public static readonly DependencyProperty CollectProperty = DependencyProperty.Register("Collect", typeof(bool), typeof(MultiSelectChannelSetting), new PropertyMetadata(false, HandleMultiSelectCollectOptionChanged));
        /// <summary>
        /// Runs only when Collect actually changes value, so setting it to its current value writes
        /// nothing to the nodes.
        /// </summary>
        private static void HandleMultiSelectCollectOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var setting = (MultiSelectChannelSetting)d;
            //if the value is false, uncheck all the menuitems and uncollect them
            if (!(bool)e.NewValue)
            {
                //uncheck all items and uncollect 
                setting.Items.ForEach(item =>
                {
                    item.Node.SetBoolean("collect", false);
                });
                return;
            }

            if ((bool)e.NewValue)
            {
                //first do a pass on the items to see if any are checked
                //if none are checked, check all items
                if (setting.Items.All(item => !item.Collect))  
                {
                    setting.Items.ForEach(item =>
                    {
                        item.Node.SetBoolean("collect", true);
                    });
                }
            }
        }

        public void RecomputeCollectProperty()
        {
            // With at least one collecting item this gives true; if the group was already on, no
            // change fires and the node selection is left alone. If none collect and Collect was
            // true, it turns false and the callback writes false to every node.
            Collect = Items.Any(item => item.Collect);
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(MultiSelectChannelSetting), new PropertyMetadata(string.Empty));


        public List<MultiSelectItem> Items
        {
            get { return (List<MultiSelectItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(List<MultiSelectItem>), typeof(MultiSelectChannelSetting));


        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(string), typeof(MultiSelectChannelSetting), new PropertyMetadata(string.Empty));

    }
}
