/*
 * Builds the preference editor grid for the panel's settings node. Each visible child node becomes
 * a row with an indented, translated label in column 0 and, in column 1, an editor chosen by the
 * node's value type. Gray header rows above these rows name the path segments the nodes sit under.
 * Every editor is bound two-way to its node's Value with PropertyChanged updates, so edits reach
 * the settings as they are made. The grid is cleared and rebuilt whenever the node changes, and
 * the combo boxes for the "language" and "font-size" nodes are kept in fields so one selection
 * handler can tell them apart.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Controls;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for UIFlagsOptions.xaml
    /// </summary>
    public partial class UIFlagsOptions : PreferencesPanelBase
    {
        /// <summary>
        /// Set during a grid build to the editor for the "language" child, and on the next line for
        /// the "font-size" child. Each stays null until such a node has been built.
        /// </summary>
        private ComboBox m_LanguageBox;
        private ComboBox m_FontSizeBox;

        /// <summary>
        /// DO NOT USE!
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public UIFlagsOptions()
            : this(null)
        {
        }

        public UIFlagsOptions(UserProfileManager profileManager)
            : base(profileManager)
        {
            this.InitializeComponent();
            
        }

        public override void Destroy()
        {
        }

        /// <summary>
        /// Starting Text turns a null Value into an empty box; the binding then drives Text. Each
        /// keystroke is written to the node. Password nodes also get this plain text box.
        /// </summary>
        private UIElement CreateTextProperty(IConfigNode node)
        {
            TextBox TB = new TextBox() { Text = (node.Value == null ? "" : node.Value.ToString()) };
            Binding B = new Binding("Value");
            B.Source = node;
            B.Mode = BindingMode.TwoWay;
            B.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            TB.SetBinding(TextBox.TextProperty, B);
            TB.Style = (Style)this.FindResource("PreferencesTextBox");
            TB.Margin = new Thickness(0, 3, 3, 0);
            TB.MaxWidth = 340;
            return TB;
        }

        /// <summary>
        /// Fixed 50 wide and left-aligned, with SelectedColor bound two-way to the node's Value.
        /// </summary>
        private UIElement CreateColorProperty(IConfigNode node)
        {
            ColorSelectorControl csc = new ColorSelectorControl() { Style = (Style)this.FindResource("ColorSelector"), Width = 50, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            Binding B = new Binding("Value");
            B.Source = node;
            B.Mode = BindingMode.TwoWay;
            B.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            csc.SetBinding(ColorSelectorControl.SelectedColorProperty, B);
            csc.Margin = new Thickness(0, 3, 3, 0);

            return csc;
        }

        /// <summary>
        /// Two items tagged with the strings "True" and "False" in that order, and
        /// SelectedValuePath = "Tag" makes SelectedValue the chosen item's tag. node.Value must
        /// hold a bool: the cast that picks the starting index (0 for true, 1 for false) throws for
        /// null or any other type.
        /// </summary>
        private UIElement CreateBooleanProperty(IConfigNode node)
        {
            ComboBox CB = new ComboBox();
            CB.SelectedValuePath = "Tag";

            ComboBoxItem CBI = new ComboBoxItem();
            CBI.Content = I18n.tr("") ?? "ON"; //Do NOT translate!!
            CBI.Tag = "True";
            // Non-focusable items keep keyboard focus on the combo box itself.
            CBI.Focusable = false;
            CB.Items.Add(CBI);

            CBI = new ComboBoxItem();
            CBI.Content = I18n.tr("") ?? "OFF"; //Do NOT translate!!
            CBI.Tag = "False";
            CBI.Focusable = false;

            CB.Items.Add(CBI);

            if ((bool)node.Value)
            {
                CB.SelectedIndex = 0;
            }
            else
            {
                CB.SelectedIndex = 1;
            }

            Binding B = new Binding("Value");
            B.Source = node;
            B.Mode = BindingMode.TwoWay;
            B.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            CB.SetBinding(ComboBox.SelectedValueProperty, B);
            CB.Style = (Style)this.TryFindResource("ComboBox");
            CB.Margin = new Thickness(0, 3, 3, 0);
            CB.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(combobox_GotKeyboardFocus);

            return CB;
        }

        private UIElement CreateNumberProperty(IConfigNode node)
        {
            // Limits are ±999999. node.Value must hold an int, or the cast below throws; the
            // number is assigned after the binding is in place.
            NumberPicker NP = new NumberPicker() { Max = 999999, Min = -999999 };
            Binding B = new Binding("Value");
            B.Source = node;
            B.Mode = BindingMode.TwoWay;
            B.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            NP.SetBinding(NumberPicker.NumberProperty, B);
            NP.Number = (int)node.Value;
            NP.Margin = new Thickness(0, 3, 3, 0);
            return NP;
        }

        /// <summary>
        /// Adds one item per choice in choice order, each tagged with the raw choice. A choice
        /// "Large" on node path P is labelled with the translation of preferenceRersourcesBase + P
        /// + ".large", or shows "I18N:Large" when none is found. Value must be a string or null.
        /// The starting selection is the choice equal to Value ignoring case; with no match nothing
        /// is selected, and with several the last one wins.
        /// </summary>
        private UIElement CreateEnumeratedProperty(IConfigNode node)
        {
            ComboBox CB = new ComboBox();
            CB.SelectedValuePath = "Tag";

            for (int i = 0; i < node.ChoicesCount; i++)
            {
                ComboBoxItem CBI = new ComboBoxItem();
                string choice = node.GetChoice(i);
                string t = I18n.tr(preferenceRersourcesBase + node.GetNodePath() + "." + choice.ToLower());
                CBI.Content = t ?? "I18N:" + choice;
                CBI.Tag = choice;
                CBI.Focusable = false;
                CB.Items.Add(CBI);

                if (String.Compare((string)node.Value, choice, true) == 0)
                {
                    CB.SelectedIndex = i;
                }
            }

            Binding B = new Binding("Value");
            B.Source = node;
            B.Mode = BindingMode.TwoWay;
            B.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            CB.SetBinding(ComboBox.SelectedValueProperty, B);
            CB.Style = (Style)this.TryFindResource("ComboBox");
            CB.Margin = new Thickness(0, 3, 3, 0);
            CB.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(combobox_GotKeyboardFocus);

            return CB;
        }

        /// <summary>
        /// Only the last part of each node path is editable. Every segment before it, except the
        /// first, may add a header row.
        /// </summary>
        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.Node == null)
            {
                return;
            }

            // Clearing both children and row definitions makes a rebuild start again at row 0
            // instead of appending to the old layout.
            this.theTopLevelGrid.Children.Clear();
            this.theTopLevelGrid.RowDefinitions.Clear();

            IConfigNode[] allChildNodes = this.Node.GetNodes();

            // Last header segment emitted. A header is added only when the segment at hand differs
            // from it, ignoring case, so "ui.general.x" followed by "ui.general.y" gets one
            // "general" header.
            string prevRoot = string.Empty;

            if (allChildNodes != null && allChildNodes.Count() > 0)
            {
                foreach (IConfigNode childNode in allChildNodes)
                {
                    if (!childNode.Visible)
                    {
                        continue;
                    }

                    string nodePath = childNode.GetNodePath();

                    // Trace for "ui.general.language": segment 0 never gets a row. At i = 1,
                    // "general" is not last, so a header keyed preferenceRersourcesBase +
                    // "ui.general" is added unless prevRoot is already "general". At i = 2, the
                    // last segment adds the label and editor row keyed by the full path, indented
                    // by i - 1 = 1 two-space step. A path with no dot adds no row.
                    string[] t = nodePath.Split(new char[] { '.' });

                    for (int i = 1; i < t.Length; i++)
                    {
                        if (t.Length - i > 1)
                        {
                            if (String.Compare(prevRoot, t[i], true) != 0)
                            {
                                RowDefinition RD = new RowDefinition();
                                RD.Height = GridLength.Auto;
                                theTopLevelGrid.RowDefinitions.Add(RD);

                                Label EO = new Label();

                                for (int j = 1; j < i; j++)
                                {
                                    EO.Content = EO.Content?.ToString() + "  ";
                                }

                                // Header text is the translation of the path up to and including
                                // this segment, after the indent.
                                EO.Content = EO.Content?.ToString() + I18n.tr(preferenceRersourcesBase + String.Join(".", t, 0, i + 1));
                                EO.Background = Brushes.Gray;
                                EO.Foreground = Brushes.White;
                                EO.Margin = new Thickness(0, 3, 3, 0);
                                // Headers span both columns; Auto rows take their content's
                                // height.
                                EO.SetValue(Grid.ColumnSpanProperty, 2);
                                EO.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                                EO.SetValue(Grid.ColumnProperty, 0);
                                theTopLevelGrid.Children.Add(EO);

                                prevRoot = t[i];
                            }
                        }
                        else
                        {
                            RowDefinition RD = new RowDefinition();
                            RD.Height = GridLength.Auto;
                            theTopLevelGrid.RowDefinitions.Add(RD);

                            Label EO = new Label();

                            for (int j = 1; j < i; j++)
                            {
                                EO.Content = EO.Content?.ToString() + "  ";
                            }

                            // The leaf label sits in column 0 and is translated from the full node
                            // path.
                            EO.Content = EO.Content?.ToString() + I18n.tr(preferenceRersourcesBase + nodePath);
                            EO.Margin = new Thickness(0, 3, 3, 0);
                            EO.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                            EO.SetValue(Grid.ColumnProperty, 0);
                            theTopLevelGrid.Children.Add(EO);

                            UIElement ctrl = null;
                            // String and Password share the text editor.
                            if (childNode.Type == ConfigNodeValueType.String || childNode.Type == ConfigNodeValueType.Password)
                            {
                                ctrl = CreateTextProperty(childNode);
                            }
                            else if (childNode.Type == ConfigNodeValueType.Boolean)
                            {
                                ctrl = CreateBooleanProperty(childNode);
                            }
                            else if (childNode.Type == ConfigNodeValueType.Number)
                            {
                                ctrl = CreateNumberProperty(childNode);
                            }
                            else if (childNode.Type == ConfigNodeValueType.Color)
                            {
                                ctrl = CreateColorProperty(childNode);
                            }
                            else if (childNode.Type == ConfigNodeValueType.Enum)
                            {
                                ctrl = CreateEnumeratedProperty(childNode);
                                // Only these two nodes get the selection handler. It is attached
                                // after CreateEnumeratedProperty has set the starting selection,
                                // so building the grid does not fire it.
                                if (childNode.Name == "language")
                                {
                                    m_LanguageBox = (ComboBox)ctrl;
                                    m_LanguageBox.SelectionChanged += combobox_SelectionChanged;
                                }
                                else if (childNode.Name == "font-size")
                                {
                                    m_FontSizeBox = (ComboBox)ctrl;
                                    m_FontSizeBox.SelectionChanged += combobox_SelectionChanged;
                                }
                            }

                            ctrl.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                            ctrl.SetValue(Grid.ColumnProperty, 1);
                            theTopLevelGrid.Children.Add(ctrl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a switch from one item to another, with exactly one added and one removed
        /// item. A language change only shows a restart notice, since the new value reaches the
        /// node through the SelectedValue binding. A font size change passes the new item's tag,
        /// the raw choice, to Global.ChangeFontSize straight away.
        /// </summary>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_LanguageBox != null && sender == m_LanguageBox)
            {
                if (e.AddedItems != null && e.AddedItems.Count == 1 && e.RemovedItems != null && e.RemovedItems.Count == 1)
                {
                    var res = NavigationManager.ShowNotificationDialog(I18n.tr("cpsproi18n_uiflagsopt__need_to_restart_language"), true, false);
                    // CloseOnAccept is set only when a dialog object comes back.
                    if (res != null)
                    {
                        res.CloseOnAccept = true;
                    }
                }
            }
            else if (m_FontSizeBox != null && sender == m_FontSizeBox)
            {
                if (e.AddedItems != null && e.AddedItems.Count == 1 && e.RemovedItems != null && e.RemovedItems.Count == 1)
                {
                    // Any exception here is caught and dropped, so the selection change itself
                    // stands.
                    try
                    {
                        if (e.AddedItems[0] is ComboBoxItem)
                        {
                            string size = (e.AddedItems[0] as ComboBoxItem).Tag as string;
                            if (size != null)
                            {
                                Global.ChangeFontSize(size);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every boolean and enumerated combo box built in this panel.
        /// </summary>
        private void combobox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
