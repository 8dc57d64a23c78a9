/*
 * Holds one channel's source choice for a function check. The constructor fills Items according to
 * the channel name and selects the first entry, and SelectedSource and ToString read the chosen
 * item through SelectedIndex. Items, SelectedIndex and Label are dependency properties, so the UI
 * can bind to them.
 */
using System.Collections.Generic;
using System.Windows;

namespace CPSProUI.Controls
{
    public class FnCheckChannelSetting : FrameworkElement
    {
        public FnCheckChannelSetting(string name)
        {
            Name = name;
            Label = name;

            // Names other than these channels leave Items null, and SelectedSource needs Items set
            // and SelectedIndex within its range.
            if ((name == "Respiration") || (name == "Respi­ration"))
            {  // Respi­ration fixes the spelling of Respiration through CAT tool
                Items = new List<string> { "Pneumatic", "Piezo" };
            }
            else if (name == "Electrodermal")
            {
                Items = new List<string> { "Conductance", "Resistance" };
            }
            else if (name == "Blood Pressure")
            {
                Items = new List<string> { "Arm" };
            }

            // Index 0 is the first listed source, such as Pneumatic for respiration.
            SelectedIndex = 0;
        }

        public string Name { get; private set; }

        public string SelectedSource
        {
            get { return Items[SelectedIndex]; }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(FnCheckChannelSetting));

        public List<string> Items
        {
            get { return (List<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(List<string>), typeof(FnCheckChannelSetting));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(FnCheckChannelSetting));

        public override string ToString()
        {
            // For example, "Electrodermal" with index 1 gives "Electrodermal-Resistance".
            return Name + "-" + SelectedSource;
        }
    }
}
