/*
 * Edits one option entry held in an IConfigNode tree. Setting Node binds the node's "title" child
 * to txtTitle and its "items" child's Choices list to cmbChoices. The Add and Remove buttons
 * change that list in place and then reset ItemsSource so the ComboBox shows the change. Destroy
 * clears Node.
 */
using CPSProUI.i18n;
using Prinonia.Core;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectAdditionalOptionRow.xaml
    /// </summary>
    public partial class SubjectAdditionalOptionRow : UserControl
    {

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(SubjectAdditionalOptionRow), new FrameworkPropertyMetadata("",
               FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnHeaderChanged)));


        /// <summary>
        /// Defaults to null. Each new value runs OnNodeChanged, which rebinds the row's controls to
        /// that node's children.
        /// </summary>
        public static DependencyProperty NodeProperty = DependencyProperty.Register("Node", typeof(IConfigNode), typeof(SubjectAdditionalOptionRow), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnNodeChanged)));


        public SubjectAdditionalOptionRow()
        {            
            this.InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Setting Node to null runs OnNodeChanged, whose null check means it binds nothing. Any
        /// exception is logged at debug level and swallowed, so callers never see it.
        /// </summary>
        public void Destroy()
        {
            try
            {
                Node = null;
            }
            catch(Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        #region Dependency Properties

        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public IConfigNode Node
        {
            get { return (IConfigNode)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }

        #endregion


        #region Event Handlers

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Children are matched only by Name, and any other child is ignored. If two children share
        /// a name, the later SetBinding replaces the earlier one on the same control property.
        /// </summary>
        private static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectAdditionalOptionRow theRow = (SubjectAdditionalOptionRow)d;

            if (theRow.Node != null && theRow.Node.Children != null && theRow.Node.Children.Any())
            {
                foreach(IConfigNode n in theRow.Node.Children)
                {
                    if(n.Name == "title")
                    {
                        // The binding is TwoWay, so text typed into txtTitle is written back to
                        // the title node's Value.
                        Binding b = new Binding("Value");
                        b.Source = n;
                        b.Mode = BindingMode.TwoWay;
                        theRow.txtTitle.SetBinding(TextBox.TextProperty, b);
                    }
                    else if (n.Name == "items")
                    {                        
                        Binding b = new Binding("Choices");
                        b.Source = n;
                        b.Mode = BindingMode.TwoWay;
                        theRow.cmbChoices.SetBinding(ComboBox.ItemsSourceProperty, b);                        
                    }
                }                
            }
        }

        /// <summary>
        /// Returns the text as shown, which may differ from the node's Value until the binding
        /// pushes the edit to the source.
        /// </summary>
        public string GetTextLabel()
        {
            return txtTitle.Text;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null entry is skipped. Duplicates are not checked, so adding "A" twice
            // gives two "A" entries.
            if(txtNewItem.Text != null && txtNewItem.Text != "")
            {
                // The cast requires ItemsSource to be a List<string>. List<string> sends no change
                // notifications, so ItemsSource is set to null and then back to the same list to
                // make the ComboBox rebuild its items.
                List<string> items = (List<string>)cmbChoices.ItemsSource;
                items.Add(txtNewItem.Text);
                cmbChoices.ItemsSource = null;
                cmbChoices.ItemsSource = items;
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if(cmbChoices.SelectedItem != null)
            {
                List<string> items = (List<string>)cmbChoices.ItemsSource;
                // List.Remove drops only the first equal string, so removing "A" from ["A","A"]
                // leaves ["A"].
                items.Remove(cmbChoices.SelectedItem.ToString());
                cmbChoices.ItemsSource = null;
                cmbChoices.ItemsSource = items;
            }
        }

        #endregion

    }
}
