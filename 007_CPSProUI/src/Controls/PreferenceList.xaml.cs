/*
 * Builds a two-column preferences editor from a tree of config nodes: setting the inherited Node
 * property triggers OnNodeChanged, which clears the grid and walks the tree with
 * LoadConfigurationNode. Each visible leaf gets a row with a translated label and an editor picked
 * by the node's value type. Each visible branch gets a full-width header row and is then walked
 * one level deeper. Most editors use a two-way binding to the node's Value, updated on every
 * change. Password and font editors instead write Value from event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Controls;
using Prinonia.Core.Config;
using MediaColor = System.Windows.Media.Color;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for PreferenceList.xaml
    /// </summary>
    public partial class PreferenceList : PreferencesPanelBase, IDisposable
    {
        [System.Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public PreferenceList()
            : this(null)
        {
        }


        /// <summary>
        /// Outside design mode a null manager makes the base constructor throw
        /// ArgumentNullException.
        /// </summary>
        public PreferenceList(Prinonia.Core.UserProfileManager profileManager)
            : base(profileManager)
        {
            this.InitializeComponent();
            // Nothing in this class reads the list.
            this.m_ExcludedPreferences = new List<string>();
        }

        /// <summary>
        /// Focus is moved to this control before the node is detached. Setting Node to null goes
        /// through OnNodeChanged, which skips rebuilding for a null node, so the existing rows stay
        /// in the grid.
        /// </summary>
        public override void Destroy()
        {
            Focus();
            this.Node = null;
        }


        /// <summary>
        /// Turns a node path into a translation key by adding the panel's resource prefix in front.
        /// A null or empty title gives an empty label without asking I18n.
        /// </summary>
        private string formatTitle(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                return I18n.tr(preferenceRersourcesBase + title);
            }

            return "";
        }

        /// <summary>
        /// Plain string editor. Text typed into the box reaches node.Value on every keystroke
        /// through the PropertyChanged update trigger.
        /// </summary>
        private UIElement CreateTextProperty(IConfigNode node)
        {
            var textbox = new TextBox
            {
                Text = node.Value == null ? "" : node.Value.ToString(),
            };

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            textbox.SetBinding(TextBox.TextProperty, b);

            textbox.Style = (Style)FindResource("PreferencesTextBox");
            textbox.Margin = new Thickness(0, 3, 3, 0);
            textbox.MaxWidth = 340;
            return textbox;
        }

        /// <summary>
        /// Folder editor: the text box fills the star column and the ".." button takes the
        /// auto-sized column beside it.
        /// </summary>
        private UIElement CreatePathProperty(IConfigNode node)
        {
            var grid = new Grid() { MaxWidth = 340, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };

            grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = GridLength.Auto;

            var textbox = new TextBox();

            textbox.Text = node.Value == null ? "" : node.Value.ToString();

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            textbox.SetBinding(TextBox.TextProperty, b);

            textbox.Style = (Style)FindResource("PreferencesTextBox");
            textbox.Margin = new Thickness(0, 3, 3, 0);

            var button = new Button();
            button.Content = "..";
            button.Width = 18;
            button.Style = (Style)FindResource("StatusBarButton");

            grid.Children.Add(textbox);
            textbox.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(button);
            button.SetValue(Grid.ColumnProperty, 1);

            // The chosen folder is written to the text box rather than to the node, and the text
            // box's two-way binding carries it into node.Value. Cancel leaves both unchanged.
            button.Click += (o, e) =>
                {
                    var folderdialog = new System.Windows.Forms.FolderBrowserDialog();
                    folderdialog.ShowNewFolderButton = true;
                    folderdialog.SelectedPath = node.Value.ToString();
                    if (folderdialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        textbox.Text = folderdialog.SelectedPath;
                    }
                };

            return grid;
        }

        /// <summary>
        /// File editor used for the "default-acqt-template" node. Any part of the path that matches
        /// the profile's templates folder is shown as %TEMPLATES% and stored that way. The dialog
        /// gets the real path back.
        /// </summary>
        private UIElement CreateFilePathProperty(IConfigNode node)
        {
            string templatesPath = UserProfileManager.CurrentProfile.Config.GetString("folders.templates");
            var grid = new Grid() { MaxWidth = 260, Width = 260, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };

            grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = GridLength.Auto;

            var textbox = new TextBox();

            string val = (node.Value ?? "").ToString();
            // Matching ignores case. Example: with templates folder C:\Tpl and value
            // c:\tpl\a.ques, pindex is 0, and the result is %TEMPLATES% followed by \a.ques.
            int pindex = val.IndexOf(templatesPath, StringComparison.CurrentCultureIgnoreCase);
            if (pindex != -1)
            {
                val = val.Substring(0, pindex) + "%TEMPLATES%"  + val.Substring(pindex + templatesPath.Length);
            }

            textbox.Text = val;

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            textbox.SetBinding(TextBox.TextProperty, b);

            textbox.Style = (Style)FindResource("PreferencesTextBox");
            textbox.Margin = new Thickness(0, 3, 3, 0);

            var button = new Button();
            button.Content = "..";
            button.Width = 18;
            button.Style = (Style)FindResource("StatusBarButton");

            grid.Children.Add(textbox);
            textbox.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(button);
            button.SetValue(Grid.ColumnProperty, 1);

            button.Click += (o, e) =>
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Multiselect = false;
                dialog.Filter = "Question List Templates (*.ques)|*.ques";
                // The placeholder is expanded again so the dialog opens at the real file. A null
                // Value leaves FileName null.
                dialog.FileName = node.Value?.ToString().Replace("%TEMPLATES%", templatesPath);
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                {
                    string path = dialog.FileName;
                    // The selected path is shortened in the same way before it is stored, so the
                    // node keeps a path relative to the placeholder whenever the file is under the
                    // templates folder.
                    pindex = path.IndexOf(templatesPath, StringComparison.CurrentCultureIgnoreCase);
                    if (pindex != -1)
                    {
                        path = path.Substring(0, pindex) + "%TEMPLATES%" + path.Substring(pindex + templatesPath.Length);
                    }

                    textbox.Text = path;
                }
            };

            return grid;
        }

        /// <summary>
        /// Two-item on/off picker. SelectedValuePath is "Tag", so the value exchanged with
        /// node.Value through the binding is the string "True" or "False", never a bool.
        /// </summary>
        private UIElement CreateBooleanProperty(IConfigNode node)
        {
            var combobox = new ComboBox();
            combobox.SelectedValuePath = "Tag";

            var item = new ComboBoxItem();
            item.Content = I18n.tr("") ?? "ON";
            item.Tag = "True";
            item.Focusable = false;
            combobox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = I18n.tr("") ?? "OFF";
            item.Tag = "False";
            item.Focusable = false;
            combobox.Items.Add(item);

            // This assumes Value currently holds a boxed bool. True selects the first item, false
            // the second.
            if ((bool)node.Value)
            {
                combobox.SelectedIndex = 0;
            }
            else
            {
                combobox.SelectedIndex = 1;
            }

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            combobox.SetBinding(ComboBox.SelectedValueProperty, b);

            combobox.Style = (Style)FindResource("ComboBox");
            combobox.Margin = new Thickness(0, 3, 3, 0);

            // The keyboard-focus handler lets the shared helper try to open the drop-down on
            // focus.
            combobox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(combobox_GotKeyboardFocus);
            return combobox;
        }

        /// <summary>
        /// The number picker is limited to -999999..999999.
        /// </summary>
        private UIElement CreateNumberProperty(IConfigNode node)
        {
            var numberpicker = new Prinonia.Controls.NumberPicker
            {
                Max = 999999,
                Min = -999999,
            };

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            numberpicker.SetBinding(Prinonia.Controls.NumberPicker.NumberProperty, b);
            // The current value is also assigned directly after binding. This requires Value to
            // hold a boxed int.
            numberpicker.Number = (int)node.Value;
            numberpicker.Margin = new Thickness(0, 3, 3, 0);
            return numberpicker;
        }

        private UIElement CreateColorProperty(IConfigNode node)
        {
            var retval = new ColorSelectorControl();
            retval.Style = (Style)FindResource("ColorSelector");
            retval.Width = 42;
            retval.Margin = new Thickness(0, 1, 1, 0);
            retval.Height = 18;
            retval.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            retval.SetBinding(ColorSelectorControl.SelectedColorProperty, b);

            // Only colours whose grandparent node is named "channels" (any case) get the extra
            // one-way binding. It feeds the chart background brush from the active config provider
            // into the selector's opposite-colour constraint.
            if (node.Parent != null && node.Parent.Parent != null && string.Compare(node.Parent.Parent.Name, "channels", true) == 0)
            {
                retval.SetBinding(ColorSelectorControl.OppositeColorConstraintProperty,
                    new Binding("styling_chartbackgroundbrush") { Mode = System.Windows.Data.BindingMode.OneWay, Source = ActiveConfigProvider.Instance }
                    );
            }
            return retval;
        }

        /// <summary>
        /// Builds one item per choice, in the node's choice order. Each item's Tag keeps the
        /// choice's original casing, and that Tag is the value written back to node.Value.
        /// </summary>
        private UIElement CreateEnumeratedProperty(IConfigNode node)
        {

            var combobox = new ComboBox();

            combobox.SelectedValuePath = "Tag";

            for (int i = 0; i < node.ChoicesCount; i++)
            {
                string choice = node.GetChoice(i);

                var item = new ComboBoxItem();
                // Key example: the prefix, then node path display.units, then choice Metric gives
                // the key ending "display.units.metric". If I18n returns null, the raw choice is
                // shown.
                string trChoice = I18n.tr($"{preferenceRersourcesBase}{node.GetNodePath()}.{choice.ToLower()}");
                item.Content = trChoice ?? choice;
                item.Tag = choice;
                item.Focusable = false;

                combobox.Items.Add(item);

                // Matching ignores case. If no choice matches, SelectedIndex stays -1 and nothing
                // is selected.
                if (string.Compare((string)node.Value, choice, true) == 0)
                {
                    combobox.SelectedIndex = i;
                }
            }

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            combobox.SetBinding(ComboBox.SelectedValueProperty, b);

            combobox.Style = (Style)FindResource("ComboBox");
            combobox.Margin = new Thickness(0, 3, 3, 0);

            combobox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(combobox_GotKeyboardFocus);
            return combobox;
        }

        private UIElement CreatePasswordProperty(IConfigNode node)
        {
            // Tag carries the node so the shared PasswordChanged handler can find which node to
            // update.
            var textbox = new PasswordBox
            {
                Password = node.Value == null ? "" : node.Value.ToString(),
                PasswordChar = '*',
                Tag = node,
            };

            // May seem funky given it's a PasswordBox but Password it's not bindable.
            textbox.PasswordChanged += textbox_PasswordChanged;

            textbox.Style = (Style)FindResource("PreferencesPasswordBox");
            textbox.Margin = new Thickness(0, 3, 3, 0);
            return textbox;
        }

        /// <summary>
        /// The button's content is bound to the node's font string. Clicking it opens a font dialog
        /// that starts from that string.
        /// </summary>
        private UIElement CreateFontProperty(IConfigNode node)
        {
            var button = new Button();

            var b = new Binding("Value")
            {
                Source = node,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            };
            button.SetBinding(ContentProperty, b);

            button.Margin = new Thickness(0, 3, 3, 0);

            button.Click += (object sender, RoutedEventArgs e) =>
                {
                    using (var dialog = new System.Windows.Forms.FontDialog())
                    {
                        // The stored string is parsed with the System.Drawing font type converter,
                        // so Value must be in the converter's string form.
                        dialog.Font = (System.Drawing.Font)TypeDescriptor.GetConverter(typeof(System.Drawing.Font)).
                            ConvertFromString(node.Value.ToString());
                        dialog.FontMustExist = true;
                        dialog.ShowColor = false;
                        dialog.ShowHelp = false;
                        dialog.ShowEffects = false;

                        // The dialog gets an owner built from this control.
                        var result = dialog.ShowDialog(new Win32Window(this));
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Writing node.Value directly skips the binding's target side.
                            // UpdateTarget is then called to refresh the button text with the new
                            // font string.
                            node.Value = TypeDescriptor.GetConverter(typeof(System.Drawing.Font)).ConvertToString(dialog.Font);

                            BindingExpression be = BindingOperations.GetBindingExpression(button,
                                ContentProperty);
                            be.UpdateTarget();
                        }
                    }
                };

            return button;
        }
        /// <summary>
        /// Adds rows to theTopLevelGrid in two passes over the children. Visible leaves come first,
        /// then visible branches, so a level's own settings always appear above its subgroups.
        /// Hidden nodes and all their descendants are skipped.
        /// </summary>
        private void LoadConfigurationNode(IConfigNode node, int depth)
        {
            foreach (var child in node.Children)
            {
                if (child.Children.Length == 0 && child.Visible)
                {
                    var rowDefinition = new RowDefinition();
                    rowDefinition.Height = GridLength.Auto;
                    // The row is added before its controls, so Count - 1 is the new row's index
                    // for both the label and the editor.
                    this.theTopLevelGrid.RowDefinitions.Add(rowDefinition);

                    var label = new Label();
                    label.Content = formatTitle(child.GetNodePath());
                    label.Margin = new Thickness(0, 3, 3, 0);
                    label.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                    label.SetValue(Grid.ColumnProperty, 0);
                    label.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);

                    this.theTopLevelGrid.Children.Add(label);

                    UIElement element = null;

                    if (child.Type == ConfigNodeValueType.String)
                    {
                        // This node name is the one String node that gets the templates-aware file
                        // picker.
                        if (child.Name == "default-acqt-template")
                        {
                            element = CreateFilePathProperty(child);
                        }
                        else
                        {
                            element = CreateTextProperty(child);
                        }
                    }
                    else if (child.Type == ConfigNodeValueType.Path)
                    {
                        element = CreatePathProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Boolean)
                    {
                        element = CreateBooleanProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Number)
                    {
                        element = CreateNumberProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Color)
                    {
                        element = CreateColorProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Enum)
                    {
                        element = CreateEnumeratedProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Password)
                    {
                        element = CreatePasswordProperty(child);
                    }
                    else if (child.Type == ConfigNodeValueType.Font)
                    {
                        element = CreateFontProperty(child);
                    }

                    // Types with no matching branch leave element null, so the row shows only its
                    // label.
                    if (element != null)
                    {
                        element.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                        element.SetValue(Grid.ColumnProperty, 1);

                        this.theTopLevelGrid.Children.Add(element);

                    }
                }
            }

            foreach (IConfigNode child in node.Children)
            {
                if (child.Children.Length != 0 && child.Visible)
                {
                    var rowDefinition = new RowDefinition();
                    rowDefinition.Height = GridLength.Auto;
                    this.theTopLevelGrid.RowDefinitions.Add(rowDefinition);

                    var label = new Label();
                    // Headers are indented by three spaces per depth level: top-level groups by
                    // none, their subgroups by three.
                    label.Content = new string(' ', depth * 3) + formatTitle(child.GetNodePath());
                    label.Background = (Brush)TryFindResource("PreferencesHeaderBackgroundBrush");
                    label.Foreground = (Brush)TryFindResource("PreferencesHeaderTextBrush");
                    label.Margin = new Thickness(0, 3, 3, 0);
                    // Headers span both columns and use resource brushes. TryFindResource returns
                    // null when a brush is missing, so no exception is thrown.
                    label.SetValue(Grid.ColumnSpanProperty, 2);
                    label.SetValue(Grid.RowProperty, theTopLevelGrid.RowDefinitions.Count - 1);
                    label.SetValue(Grid.ColumnProperty, 0);
                    this.theTopLevelGrid.Children.Add(label);

                    // Recursion appends the subtree's rows right after this header, before the
                    // next sibling branch.
                    LoadConfigurationNode(child, depth + 1);
                }
            }
        }

        /// <summary>
        /// Rebuilds from scratch on every change, including the reset path in the base class, which
        /// passes empty event args. Only this.Node is read. Both the children and the row
        /// definitions are cleared so row indices restart at 0.
        /// </summary>
        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.Node != null)
            {
                theTopLevelGrid.Children.Clear();
                theTopLevelGrid.RowDefinitions.Clear();

                LoadConfigurationNode(this.Node, 0);
            }
        }




        private void combobox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        /// <summary>
        /// Copies the password into the node on each change. It does nothing if the sender isn't a
        /// PasswordBox or its Tag isn't a config node.
        /// </summary>
        private void textbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            var node = passwordBox.Tag as IConfigNode;
            if (node == null)
            {
                return;
            }

            node.Value = passwordBox.Password;
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Dispose only runs Destroy, which detaches the node.
        /// </summary>
        public void Dispose()
        {
            this.Destroy();
        }

        private List<string> m_ExcludedPreferences = null;
    }
}
