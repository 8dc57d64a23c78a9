/*
 * Edits the child nodes of Node as rows of additional subject information. Each time Node changes,
 * the rows are rebuilt with blank entries hidden. Loading and Destroy both remove children whose
 * row label is empty. The Add button inserts a child with a string "title" and a list "items",
 * then rebuilds with blanks shown so the new row appears.
 */
using Prinonia.Core.Config;
using System;
using System.Linq;
using System.Windows;

namespace CPSProUI.Controls
{
    public partial class SubjectAdditionalOptions : PreferencesPanelBase
    {
        public SubjectAdditionalOptions(Prinonia.Core.UserProfileManager profileManager):base(profileManager)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean-up errors are logged through Log.Debug with message and stack trace and are not
        /// rethrown.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                CleanBlankNodes();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Blank rows are hidden here; only AddNode rebuilds with blanks visible.
            FillRows(showBlanks: false);
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            CleanBlankNodes();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e) { }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddNode();
        }

        private void FillRows(bool showBlanks)
        {
            if(theStack != null)
            {
                // Clearing first keeps repeated rebuilds from stacking duplicate rows.
                theStack.Children.Clear();

                if(Node != null && Node.Children != null && Node.Children.Any())
                {
                    foreach(var x in Node.Children)
                    {
                        // A row is built for each child to compute its label, even when the row is
                        // then left out of the stack.
                        SubjectAdditionalOptionRow r = new SubjectAdditionalOptionRow();
                        r.Node = x;

                        string textLabel = r.GetTextLabel();
                        
                        if(showBlanks || !string.IsNullOrEmpty(textLabel))
                        {
                            theStack.Children.Add(r);
                        }
                    }
                }
            }
        }

        private void CleanBlankNodes()
        {
            if(Node != null && Node.Children != null && Node.Children.Any())
            {
                foreach(var x in Node.Children)
                {
                    // This row is never shown; it exists only so its label can decide whether the
                    // child is removed.
                    var r = new SubjectAdditionalOptionRow();
                    r.Node = x;

                    if(string.IsNullOrEmpty(r.GetTextLabel()))
                    {
                        Node.RemoveNode(x);
                    }
                }
            }
        }

        private IConfigNode AddNode()
        {
            // With no Node there is nowhere to insert, so null is returned; btnAdd_Click ignores
            // the result.
            if(Node == null)
            {
                return null;
            }

            // The suffix starts at the current child count and moves past any name already
            // taken. With three children, the new node is "additionalsubjectinfo-3".
            int index = Node.Children.Count();
            while (Node.GetNode("additionalsubjectinfo-" + index.ToString()) != null)
                index++;
            var n = Node.InsertNode("additionalsubjectinfo-" + index.ToString());
            n.InsertNode("title").Type = ConfigNodeValueType.String;
            var items = n.InsertNode("items");
            items.Type = ConfigNodeValueType.List;
            items.ClearChoices();

            // Blanks are shown here so the new node's row stays visible while its label may still
            // be empty.
            FillRows(showBlanks: true);

            return n;
        }
    }
}
