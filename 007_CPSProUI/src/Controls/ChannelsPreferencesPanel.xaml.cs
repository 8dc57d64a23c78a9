/*
 * Builds the channel preferences panel by filling named combo boxes from nodes of the active
 * config provider and binding each one two-way to its node's Value. The constructor looks up one
 * node per control and passes it to one of three helpers: a True/False builder for boolean nodes,
 * a builder that lists a node's choices with translated labels, and a variant for activity hub
 * sensitivities that shows numeric choices as levels 1 to 11. Every item keeps the raw value in
 * its Tag, so SelectedValue carries what is written back to the node. While loaded, the panel
 * listens to the provider and keeps activity-monitor2's collect flag equal to the OR of the six
 * activity hub collect flags. The Unloaded handler drops that listener, and Destroy, also reached
 * through Dispose, clears the inherited Node.
 */
namespace CPSProUI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;

    using CPSProUI.Providers;
    using CPSProUI.i18n;

    using Prinonia.Core;
    using Prinonia.Core.Config;
    using Prinonia.Polygraph;


    using Prinonia.Polygraph.Analysis;

    /// <summary>
    /// Interaction logic for ChannelsPreferencesPanel.xaml
    /// </summary>
    public partial class ChannelsPreferencesPanel : PreferencesPanelBase, IDisposable
    {
        // i18n keys of the boolean choices
        private readonly Dictionary<string, string> translationPath = new Dictionary<string, string>
        {
            { "True", "cpsproi18n_chanoptrow__true" },
            { "False", "cpsproi18n_chanoptrow__false" }
        };

        #region Dependency Properties

        /// <summary>
        /// Registers a list of the two boolean choices, true then false. The default list in the
        /// metadata is one object shared by every panel that does not set its own, so replace it
        /// with a new list rather than editing it in place.
        /// </summary>
        public static DependencyProperty UseAutomarkAnswersChoicesProperty = DependencyProperty.Register
        (
            "UseAutomarkAnswersChoices",
            typeof(List<bool>),
            typeof(ChannelsPreferencesPanel),
            new FrameworkPropertyMetadata(new List<bool>(new bool[] { true, false }))
        );
        public List<bool> UseAutomarkAnswersChoices
        {
            get
            {
                return (List<bool>)GetValue(UseAutomarkAnswersChoicesProperty);
            }
            set
            {
                SetValue(UseAutomarkAnswersChoicesProperty, value);
            }
        }

        /// <summary>
        /// The same sharing rule applies to this default list of four sensitivity labels, kept in
        /// the order Low, Medium, High, Extra High.
        /// </summary>
        public static DependencyProperty AutomarkSensitivityChoicesProperty = DependencyProperty.Register
        (
            "AutomarkSensitivityChoices",
            typeof(List<string>),
            typeof(ChannelsPreferencesPanel),
            new FrameworkPropertyMetadata(new List<string>( new string[] { "Low", "Medium", "High", "Extra High" }))
        );

        public List<string> AutomarkSensitivityChoices
        {
            get
            {
                return (List<string>)GetValue(AutomarkSensitivityChoicesProperty);
            }
            set
            {
                SetValue(AutomarkSensitivityChoicesProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// This constructor is needed only for XAML WPF designer to work properly, it must never be used in
        /// actual executable code. It will throw an exception if ever called.
        /// </summary>
        [System.Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public ChannelsPreferencesPanel() : this((UserProfileManager)null) {}

        #region CTOR
        /// <summary>
        /// Builds every control from its config node. Each helper reads its node at once, so a
        /// lookup that returns null makes construction fail at that helper.
        /// </summary>
        public ChannelsPreferencesPanel(UserProfileManager profileManager)
            : base(profileManager)
        {
            // Must run first, because it creates the named combo boxes that the helpers below fill
            // in.
            InitializeComponent();

            // Setup UIs for property types.
            IConfigNode node = ActiveConfigProvider.Instance.GetNode("channels.filter-electrodermal");
            // Boolean nodes get a two-item True/False list. A node whose value is not a bool
            // leaves its combo box empty.
            CreateBooleanProperty(blnFilterEda, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.Optimization-Level");
            // Enumerated nodes list every choice the node offers, in the node's own order.
            CreateEnumeratedProperty(cbxOptimizationLevel, node);


            // TR
            node = ActiveConfigProvider.Instance.GetNode("channels.thoracic-respiration.source");
            CreateEnumeratedProperty(cbxTRSource, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.thoracic-respiration.collect");
            CreateBooleanProperty(cbxTRCollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.thoracic-respiration.autocenter");
            CreateBooleanProperty(cbxTRAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.thoracic-respiration.detrend-on-save");
            CreateBooleanProperty(cbxTRDetrend, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.thoracic-respiration.activeformatting-on-save");
            CreateBooleanProperty(cbxTRActiveFormatting, node);


            // AR
            node = ActiveConfigProvider.Instance.GetNode("channels.abdominal-respiration.source");
            CreateEnumeratedProperty(cbxARSource, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.abdominal-respiration.collect");
            CreateBooleanProperty(cbxARCollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.abdominal-respiration.autocenter");
            CreateBooleanProperty(cbxARAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.abdominal-respiration.detrend-on-save");
            CreateBooleanProperty(cbxARDetrend, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.abdominal-respiration.activeformatting-on-save");
            CreateBooleanProperty(cbxARActiveFormatting, node);


            // EDA
            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.source");
            CreateEnumeratedProperty(cbxEDASource, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.sensitivity");
            CreateEnumeratedProperty(cbxEDASensitivity, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.collect");
            CreateBooleanProperty(cbxEDACollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.autocenter");
            CreateBooleanProperty(cbxEDAAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.detrend-on-save");
            CreateBooleanProperty(cbxEDADetrend, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.electrodermal.activeformatting-on-save");
            CreateBooleanProperty(cbxEDAActiveFormatting, node);


            // CP
            node = ActiveConfigProvider.Instance.GetNode("channels.cuff-pressure.source");
            CreateEnumeratedProperty(cbxCuffSource, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.cuff-pressure.collect");
            CreateBooleanProperty(cbxCuffCollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.cuff-pressure.autocenter");
            CreateBooleanProperty(cbxCuffAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.cuff-pressure.detrend-on-save");
            CreateBooleanProperty(cbxCuffDetrend, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.cuff-pressure.activeformatting-on-save");
            CreateBooleanProperty(cbxCuffActiveFormatting, node);


            // PLE
            node = ActiveConfigProvider.Instance.GetNode("channels.plethysmograph.collect");
            CreateBooleanProperty(cbxPLECollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.plethysmograph.autocenter");
            CreateBooleanProperty(cbxPLEAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.plethysmograph.activeformatting-on-save");
            CreateBooleanProperty(cbxPLEActiveFormatting, node);


            // AM1
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor.area");
            CreateEnumeratedProperty(cbxAM1Area, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor.collect");
            CreateBooleanProperty(cbxAM1Collect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor.autocenter");
            CreateBooleanProperty(cbxAM1AutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor.activeformatting-on-save");
            CreateBooleanProperty(cbxAM1ActiveFormatting, node);


            // AM2
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor2.automark");
            CreateEnumeratedProperty(cbxAM2AutoMark, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor2.autocenter");
            CreateBooleanProperty(cbxAM2AutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.activity-monitor2.activeformatting-on-save");
            CreateBooleanProperty(cbxAM2ActiveFormatting, node);


            // AUX
            node = ActiveConfigProvider.Instance.GetNode("channels.aux.source");
            CreateEnumeratedProperty(cbxAuxSource, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.aux.collect");
            CreateBooleanProperty(cbxAuxCollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.aux.autocenter");
            CreateBooleanProperty(cbxAuxAutoCenter, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.aux.detrend-on-save");
            CreateBooleanProperty(cbxAuxDetrend, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.aux.activeformatting-on-save");
            CreateBooleanProperty(cbxAuxActiveFormatting, node);


            // VOICE
            node = ActiveConfigProvider.Instance.GetNode("channels.voice.collect");
            CreateBooleanProperty(cbxVoiceCollect, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.voice.response-automark.use-response-automark");
            // The automark on/off setting uses the boolean builder, while its sensitivity below
            // uses the enumerated one, so the sensitivity labels come from the node's choices and
            // translations.
            CreateBooleanProperty(cboUseAutomarkAnswers, node);

            node = ActiveConfigProvider.Instance.GetNode("channels.voice.response-automark.automark-sensitivity");
            CreateEnumeratedProperty(cboAutomarkSensitivity, node);


            // AM Hub properties
            // Left Arm
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.left-arm.sensitivity");
            // Hub sensitivities use their own builder, which shows numeric choices such as 0.5 or
            // 9.0 as levels 1 to 11 instead of the raw numbers.
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubLeftArmSensitivity, node);

            // Right Arm
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.right-arm.sensitivity");
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubRightArmSensitivity, node);

            // Left Foot
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.left-foot.sensitivity");
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubLeftFootSensitivity, node);

            // Right Foot
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.right-foot.sensitivity");
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubRightFootSensitivity, node);

            // Headset
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.headset.sensitivity");
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubHeadsetSensitivity, node);

            // Seat
            node = ActiveConfigProvider.Instance.GetNode("channels.activity-hub.seat.sensitivity");
            CreateHubSensitivityEnumeratedProperty(cbxActivityHubSeatSensitivity, node);

            // Subscribed only after every control is bound. The provider is a shared instance, so
            // while this handler is attached the provider holds a reference to the panel. The
            // handler must be removed again before the panel can be released.
            ActiveConfigProvider.Instance.PropertyChanged += HandleNodePropertyChanged;

            // Add handler for the unloaded event to stop listening for config changes.
            Unloaded += HandleChannelsPreferencesPanelUnloaded;
        }

        /// <summary>
        /// Keeps the activity-monitor2 collect flag in step with the activity hub. It is set to
        /// true when at least one of the six hub parts collects, and to false when none do.
        /// </summary>
        private void HandleNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ActiveConfigProvider provider = ActiveConfigProvider.Instance;
            // If any of the biochannel collect node's (named "channels_activity-hub_X_Y_collect") values are changed.
            if (e.PropertyName.EndsWith("_collect") && e.PropertyName.StartsWith("channels_activity-hub_"))
            {
                // The || chain stops at the first true flag. If left-foot collects, the other five
                // nodes are not read and hubCollect is true. If all six are false, hubCollect is
                // false.
                bool hubCollect = provider.GetNode("channels.activity-hub.left-foot").GetBoolean("collect") ||
                                  provider.GetNode("channels.activity-hub.right-foot").GetBoolean("collect") ||
                                  provider.GetNode("channels.activity-hub.left-arm").GetBoolean("collect") ||
                                  provider.GetNode("channels.activity-hub.right-arm").GetBoolean("collect") ||
                                  provider.GetNode("channels.activity-hub.headset").GetBoolean("collect") ||
                                  provider.GetNode("channels.activity-hub.seat").GetBoolean("collect");

                // Written each time a hub collect flag changes, even when the result is the same
                // as before. The node written lies outside channels.activity-hub, so a change
                // reported for it under the same naming would fail the prefix test above and would
                // not re-enter this branch.
                ActiveConfigProvider.Instance.GetNode("channels.activity-monitor2").SetBoolean("collect", hubCollect);
            }
        }

        private void HandleChannelsPreferencesPanelUnloaded(object sender, RoutedEventArgs e)
        {
            // This is the only place where the provider subscription made in the constructor is
            // removed.
            ActiveConfigProvider.Instance.PropertyChanged -= HandleNodePropertyChanged;
        }
        #endregion


        #region Private Helpers

        /// <summary>
        /// Fills the combo box with translated True and False items whose Tags are the strings True
        /// and False. It selects the item that matches the node's current bool and binds the
        /// selection two-way to node.Value. node.Value must be non-null, because its type is read
        /// first.
        /// </summary>
        private UIElement CreateBooleanProperty(ComboBox combobox, IConfigNode node)
        {
            // Return empty UIElement if type is not boolean.
            if (node.Value.GetType() != typeof(bool)) return new UIElement();

            combobox.SelectedValuePath = "Tag";
            combobox.Items.Add(new ComboBoxItem { Content = I18n.tr(translationPath["True"]), Tag = "True", Focusable = false });
            combobox.Items.Add(new ComboBoxItem { Content = I18n.tr(translationPath["False"]), Tag = "False", Focusable = false });
            // The initial selection comes straight from the node: true selects index 0 (True), and
            // false selects index 1 (False).
            combobox.SelectedIndex = ((bool)node.Value) ? 0 : 1;
            // Two-way binding with a PropertyChanged trigger: each new selection writes the
            // selected item's Tag to node.Value at once, not when focus leaves.
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding("Value") { Source = node, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // FindResource throws if no resource keyed ComboBox is reachable from this panel, so
            // the style must exist in its resource scope.
            combobox.Style = (Style)FindResource("ComboBox");
            combobox.Margin = new Thickness(0, 3, 3, 0);
            // Each builder attaches this same focus handler, so every combo box on the panel gets
            // the same keyboard focus behaviour.
            combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;

            return combobox;
        }

        /// <summary>
        /// Works like CreateEnumeratedProperty, except that a choice found in bubbleLevel is shown
        /// as its level number rather than as text. node.Value must be a string or null, because it
        /// is cast to string when choices are matched.
        /// </summary>
        private UIElement CreateHubSensitivityEnumeratedProperty(ComboBox combobox, IConfigNode node)
        {
            combobox.SelectedValuePath = "Tag";

            // Maps choice strings, by exact text, to displayed levels: 0.5 shows 1, 1.0 shows 3,
            // and 9.0 shows 11. A choice written differently, such as 1 instead of 1.0, has no
            // entry and falls back to its translation or its raw text.
            Dictionary<string, string> bubbleLevel = new Dictionary<string, string>
            {
                { "0.5", "1" },
                { "0.75", "2" },
                { "1.0", "3" },
                { "2.0", "4" },
                { "3.0", "5" },
                { "4.0", "6" },
                { "5.0", "7" },
                { "6.0", "8" },
                { "7.0", "9" },
                { "8.0", "10" },
                { "9.0", "11" },
            };
            
            // For each choice in order, builds an item whose Tag is the raw choice, so the value
            // bound to the node is never the displayed level or translation. Here the label falls
            // back to the raw choice only when the translation lookup returns null.
            for (int i = 0; i < node.ChoicesCount; i++)
            {
                string choice = node.GetChoice(i);
                ComboBoxItem item = new ComboBoxItem();

                // Set the content of the ComboBoxItem.
                string translation = I18n.tr(preferenceRersourcesBase + node.GetNodePath() + "." + choice.ToLower());
                // We don't want to display the "blank space" next to the choice if the resource is not found.
                item.Content = bubbleLevel.ContainsKey(choice) ? bubbleLevel[choice] : translation ?? choice;

                item.Tag = choice;
                item.Focusable = false;
                combobox.Items.Add(item);
                // Matches the node's value without regard to case. If several choices match, the
                // last one wins; if none match, no index is set here. A null value matches no
                // choice.
                if (string.Compare((string)node.Value, choice, true) == 0)
                {
                    combobox.SelectedIndex = i;
                }
            }

            // Bound only after the items exist and the initial index is set, so the starting
            // selection reflects the value stored in the node.
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding("Value") { Source = node, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            combobox.Style = (Style)FindResource("ComboBox");
            combobox.Margin = new Thickness(0, 3, 3, 0);
            combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;
            
            return combobox;
        }

        /// <summary>
        /// Lists each of the node's choices with a translated label and binds the selection two-way
        /// to node.Value through the Tag, which holds the raw choice.
        /// </summary>
        private UIElement CreateEnumeratedProperty(ComboBox combobox, IConfigNode node)
        {
            combobox.SelectedValuePath = "Tag";

            for (int i = 0; i < node.ChoicesCount; i++)
            {
                string choice = node.GetChoice(i);
                ComboBoxItem item = new ComboBoxItem();

                // Show the translated text, or the raw choice when no translation is found.
                string resourceKey = preferenceRersourcesBase + node.GetNodePath() + "." + choice.ToLower();
                // The key is preferenceRersourcesBase, then the node path, a dot and the
                // lower-cased choice. A choice High on node path P is looked up as
                // preferenceRersourcesBase + P + .high.
                string translation = I18n.tr(resourceKey);
                // A null result, or one equal to the key itself, counts as untranslated, and then
                // the raw choice text is shown.
                item.Content = (translation != null && translation != resourceKey) ? translation : choice;

                item.Tag = choice;
                item.Focusable = false;
                combobox.Items.Add(item);
                // Same matching rule as in the hub builder: case is ignored, the last match wins,
                // and no match leaves the index unset.
                if (string.Compare((string)node.Value, choice, true) == 0)
                {
                    combobox.SelectedIndex = i;
                }
            }

            combobox.SetBinding(Selector.SelectedValueProperty, new Binding("Value") { Source = node, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            combobox.Style = (Style)FindResource("ComboBox");
            combobox.Margin = new Thickness(0, 3, 3, 0);
            combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;

            return combobox;
        }
        #endregion


        #region Interface Implementation
        /// <summary>
        /// Reached directly or through Dispose. The provider subscription is not touched here; it
        /// is removed only by the Unloaded handler.
        /// </summary>
        public override void Destroy()
        {
            // Remove focus.
            this.Focus();

            // Clear the current node.
            Node = null;
        }
        #endregion



        /// <summary>
        /// Makes the auto drop down of combo boxes work when you have keyboard focus and are trying to tab to new ones.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Every combo box built by the three helpers sends its keyboard focus event here, and
            // sender and event args are passed on unchanged.
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        public void Dispose()
        {
            // Dispose does nothing beyond Destroy, so a second call repeats the focus request and
            // sets Node to null again.
            Destroy();
        }
    }
}
