/*
 * Edits one channel's options by wiring this row's controls to the child nodes of an IConfigNode.
 * Assigning Node runs OnNodeChanged, which walks the node's children. For each recognised child
 * name, it binds the matching control's value property two-way to that child's Value, so edits in
 * the UI write straight back into the config node. Header is a plain string property with no
 * change behaviour. Destroy clears Node, but OnNodeChanged does nothing when Node is null, so the
 * bindings set up earlier stay on the controls.
 */
using Prinonia.Converters;
using Prinonia.Core.Config;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ChannelOptionRow.xaml
    /// This control enables visual setup of the options of a given channel.
    /// </summary>
    public partial class ChannelOptionRow : UserControl
    {
        public ChannelOptionRow()
        {
            InitializeComponent();
        }

        public void Destroy()
        {
            try
            {
                // Setting Node to null still fires OnNodeChanged. Any exception from that is
                // logged through Log.Debug with its message and stack trace and is not rethrown.
                Node = null;
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }
        #region Dependency Properties

        #region Header Property

        /// <summary>
        /// Defaults to an empty string. OnHeaderChanged is registered but has an empty body, so a
        /// new Header reaches the UI only through whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ChannelOptionRow),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHeaderChanged)));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Node Property
        public static DependencyProperty NodeProperty =
            DependencyProperty.Register("Node", typeof(IConfigNode), typeof(ChannelOptionRow),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnNodeChanged)));

        public IConfigNode Node
        {
            get { return (IConfigNode)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }
        /// <summary>
        /// Runs whenever Node changes. A null node, null Children or an empty Children sequence
        /// leaves every control untouched. Child names are matched exactly and case-sensitively,
        /// and a child whose name matches none of the branches is skipped. If two children share a
        /// name, the later child's binding replaces the earlier one's.
        /// </summary>
        private static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelOptionRow theChannelOptionRow = (ChannelOptionRow)d;
            if (theChannelOptionRow.Node != null)
            {
                if ((theChannelOptionRow.Node.Children != null) && (theChannelOptionRow.Node.Children.Any<IConfigNode>()))
                {
                    foreach (IConfigNode theChild in theChannelOptionRow.Node.Children)
                    {
                        #region Found source attribute
                        // The binding is attached before the items are filled. Items are rebuilt
                        // from the child's choices, and the entry whose text equals Value ignoring
                        // case is selected: a Value of "B" with choices "a","b" selects index 1.
                        // If no choice matches, SelectedIndex keeps whatever it had.
                        if (theChild.Name == "source")
                        {
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            theChannelOptionRow.cmbSource.SetBinding(ComboBox.TextProperty, theBinding);
                            theChannelOptionRow.cmbSource.Visibility = Visibility.Visible;
                            theChannelOptionRow.cmbSource.Items.Clear();
                            for (int i = 0; i < theChild.ChoicesCount; i++)
                            {
                                string theChoice = theChild.GetChoice(i);
                                theChannelOptionRow.cmbSource.Items.Add(theChoice);
                                if (String.Compare((string)theChild.Value, theChoice, true) == 0)
                                {
                                    theChannelOptionRow.cmbSource.SelectedIndex = i;
                                }
                            }
                        }
                        #endregion

                        #region Found collect attribute
                        else if (theChild.Name == "collect")
                        {
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            theChannelOptionRow.cmbCollect.SetBinding(ComboBox.TextProperty, theBinding);

                            // Value must be a boxed bool here, because the cast throws otherwise.
                            // True selects index 0 and false selects index 1, so the combo box's
                            // first two entries stand for true and false in that order. The
                            // display and autocenter branches below follow the same pattern.
                            if ((bool)theChild.Value == true)
                            {
                                theChannelOptionRow.cmbCollect.SelectedIndex = 0;
                            }
                            else
                            {
                                theChannelOptionRow.cmbCollect.SelectedIndex = 1;
                            }
                        }
                        #endregion

                        #region Found display attribute
                        else if (theChild.Name == "display")
                        {
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            theChannelOptionRow.cmbDisplay.SetBinding(ComboBox.TextProperty, theBinding);


                            if ((bool)theChild.Value == true)
                            {
                                theChannelOptionRow.cmbDisplay.SelectedIndex = 0;
                            }
                            else
                            {
                                theChannelOptionRow.cmbDisplay.SelectedIndex = 1;
                            }
                        }
                        #endregion

                        #region Found autocenter attribute
                        else if (theChild.Name == "autocenter")
                        {

                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            theChannelOptionRow.cmbAutoCenter.SetBinding(ComboBox.TextProperty, theBinding);

                            if ((bool)theChild.Value == true)
                            {
                                theChannelOptionRow.cmbAutoCenter.SelectedIndex = 0;
                            }
                            else
                            {
                                theChannelOptionRow.cmbAutoCenter.SelectedIndex = 1;
                            }
                        }
                        #endregion

                        #region Found color attribute
                        else if (theChild.Name == "color")
                        {
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            // Unlike the other branches, Value is handed to SelectedColorProperty
                            // with no converter, and no initial selection is made by hand.
                            theChannelOptionRow.cpColor.SetBinding(Prinonia.Controls.ColorSelectorControl.SelectedColorProperty, theBinding);
                        }
                        #endregion

                        #region Found line-thickness attribute
                        else if (theChild.Name == "line-thickness")
                        {
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            // StringToDoubleConverter sits between Value and NumberProperty in
                            // both directions. The truncating cast below turns a Value of 2.7 into
                            // a Number of 2.
                            theBinding.Converter = new StringToDoubleConverter();
                            theChannelOptionRow.npThickness.SetBinding(Prinonia.Controls.NumberPicker.NumberProperty, theBinding);
                            // Value may be an int, or whatever the converter wrote back. The
                            // assigned number is then pushed back through the two-way binding.
                            theChannelOptionRow.npThickness.Number = (int)Convert.ToDouble(theChild.Value);
                        }
                        #endregion

                        #region Found display name
                        else if (theChild.Name == "display-name")
                        {
                            // Text is filled from Value first, with null shown as an empty string,
                            // before the two-way binding is attached.
                            theChannelOptionRow.txtDisplayName.Text = theChild.Value != null ? theChild.Value.ToString() : "";
                            Binding theBinding = new Binding("Value");
                            theBinding.Source = theChild;
                            theBinding.Mode = BindingMode.TwoWay;
                            theChannelOptionRow.txtDisplayName.SetBinding(TextBox.TextProperty, theBinding);
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion

        #endregion



        #region WPF User Control Events
        /// <summary>
        /// Loaded and Unloaded do nothing; all setup happens through the Node property.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
