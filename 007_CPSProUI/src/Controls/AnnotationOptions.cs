/*
 * Edits the list of annotation entries under the panel's config node, where each entry is a child
 * named annotation-N holding label, note, toolbar, shortcut and type values. Adding first drops
 * entries with a blank label and then inserts a fresh entry with defaults. Destroy repeats that
 * cleanup. Deleting and shortcut capture both work from the AnnotationCommand bound to the element
 * that raised the event.
 */
using CPSProUI.Providers;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CPSProUI.Controls
{
       /// <summary>
       /// Interaction logic for AnnotationOptions.xaml
       /// </summary>
    public partial class AnnotationOptions : PreferencesPanelBase
    {     
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public AnnotationOptions() : this(null) { }

        public AnnotationOptions(Prinonia.Core.UserProfileManager profileManager) : base(profileManager)
        {
            InitializeComponent();
        }

        #region Public Methods
    
        /// <summary>
        /// Exceptions from the cleanup are logged at debug level with their message and stack trace
        /// and do not reach the caller.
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
        #endregion
        #region Private Methods


        private void root_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clearing blank-labelled entries first means an entry the user left empty is discarded
        /// rather than kept next to the new one. The returned node is not used here.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            CleanBlankNodes();

            // Immediately add a new one.
            IConfigNode cn = AddNode();
        }

        /// <summary>
        /// An entry counts as blank when its label is null, empty or only whitespace. Nothing
        /// happens when the config node is missing or has no children.
        /// </summary>
        private void CleanBlankNodes()
        {
            if(Node != null && Node.Children != null && Node.Children.Any())
            {
                foreach(IConfigNode node in Node.Children)
                {
                    if(string.IsNullOrWhiteSpace(node.GetString("label")))
                        Node.RemoveNode(node);
                }
            }
        }

        private IConfigNode AddNode()
        {
            if (Node == null)
                return null;

            // Get highest annotation number - We'll just add one onto that.
            int nextId = Node.Children.Length;
            // The id starts at the child count and is raised to the largest numeric suffix found.
            // For children annotation-1 and annotation-5 it becomes 5 and the new key is
            // annotation-6, while annotation-1 and annotation-2 give annotation-3.
            foreach(IConfigNode node in Node.Children)
            {
                if(node.Name.StartsWith("annotation-"))
                {
                    int id = 0;
                    // Substring(11) skips the eleven characters of the annotation- prefix, and
                    // names whose remainder is not an integer are ignored.
                    if(int.TryParse(node.Name.Substring(11), out id) && nextId < id)
                        nextId = id;
                }
            }
    
            // Add a new annotation entry.
            string nextKey = string.Format("annotation-{0}", nextId + 1);


            // The new entry starts with an empty label, so CleanBlankNodes removes it again unless
            // a label is entered before the next add or Destroy.
            IConfigNode newNode = Node.InsertNode(nextKey);

            IConfigNode labelNode = newNode.InsertNode("label");
            labelNode.Type = ConfigNodeValueType.String;
            labelNode.Value = "";

            IConfigNode noteNode = newNode.InsertNode("note");
            noteNode.Type = ConfigNodeValueType.String;
            noteNode.Value = "";

            IConfigNode toolbarNode = newNode.InsertNode("toolbar");
            toolbarNode.Type = ConfigNodeValueType.Boolean;
            toolbarNode.Value = true;

            IConfigNode shortcutNode = newNode.InsertNode("shortcut");
            shortcutNode.Type = ConfigNodeValueType.String;
            shortcutNode.Value = "";

            IConfigNode typeNode = newNode.InsertNode("type");
            typeNode.Type = ConfigNodeValueType.Enum;
            typeNode.SetChoices(new List<string>() { "text/plain", "application/rtf" });
            typeNode.Value = "text/plain";

            theAnnotationsList.ScrollToBottom();

            return newNode;
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// The entry is looked up in the active config's annotations node, not through the panel's
        /// own node, and matched by label against the command's Name.
        /// </summary>
        private void btnDeleteAnnotation_Click(object sender, RoutedEventArgs e)
        {
            AnnotationCommand ac = (e.OriginalSource as FrameworkElement).DataContext as AnnotationCommand;

            if (ac != null)
            {
                IConfigNode annotations = ActiveConfigProvider.Instance.GetNode("annotations");

                if (annotations.Children != null)
                {
                    // Find the annotation whose label corresponds.
                    IConfigNode node = null;
                    foreach(IConfigNode n in annotations.Children)
                    {
                        // Children whose label cannot be read throw here and are skipped, and the
                        // first case-sensitive label match wins.
                        try
                        {
                            IConfigNode labelNode = n.GetNode("label");
                            IConfigNode noteNode = n.GetNode("note");
                            
                            if(string.Compare(labelNode.Value.ToString(), ac.Name) == 0)
                            {
                                node = n;
                                break;
                            }
                        }
                        catch
                        {

                        }
                    }

                    if(node != null)
                    {
                        try
                        {
                            annotations.RemoveNode(node);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        private void txtShortcut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            AnnotationCommand ac = (e.OriginalSource as FrameworkElement).DataContext as AnnotationCommand;

            // These keys return before Handled is set, so Tab and Enter keep their usual
            // behaviour. Escape and Delete also reset the command's shortcut to a gesture with no
            // key.
            if (e.Key == Key.None || e.Key == Key.Tab || e.SystemKey == Key.Tab || e.Key == Key.Escape || e.SystemKey == Key.Escape || e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Delete)
            {
                if((e.Key == Key.Escape || e.Key == Key.Delete) && ac != null)
                {
                    ac.Shortcut = new KeyGesture(Key.None);
                }

                return;
            }


            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            Key currentKey = (e.Key == Key.System ? e.SystemKey : e.Key);
            switch (currentKey)
            {
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftShift:
                case Key.RightShift:
                    e.Handled = true;
                    return;  // Only key pressed is a modifier, return without changing the keygesture.
            }


            if (ac != null)
            {
                KeyGesture kg = null;
                try
                {
                    // KeyGesture throws for combinations it does not support, such as a letter
                    // with no modifier, and the catch then leaves the shortcut as it was.
                    kg = new KeyGesture(currentKey, e.KeyboardDevice.Modifiers);

                    // Check to see if another one has this shortcut already, if so, beep and leave the existing one alone.
                    bool bDupe = false;
                    // The current event is tested against every command's gesture, including the
                    // one being edited, so pressing its present shortcut again also beeps and
                    // changes nothing.
                    foreach(AnnotationCommand existing in AnnotationCommandsProvider.Instance.AnnotationCommands)
                    {
                        if(existing.Shortcut != null && existing.Shortcut.Matches(sender, e))
                        {
                            bDupe = true;
                            System.Media.SystemSounds.Exclamation.Play();
                            break;
                        }
                    }

                    if (!bDupe)
                        ac.Shortcut = kg;
                }
                catch
                {
                    // We don't care.
                }
            }

            // Don't let the event go further.
            e.Handled = true;                    

        }
        #endregion

    }
}
