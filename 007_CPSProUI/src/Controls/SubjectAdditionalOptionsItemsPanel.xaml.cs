/*
 * Edits a list of groups held as child nodes of the panel's config Node, each with a "title"
 * string and an "items" list of choices. Selecting a group in lstItems shows its title and loads
 * its choices into lstSubItems, where they can be edited in place. Adding, deleting and typing
 * push commands onto a shared undo/redo stack, and moves write straight to the lists and nodes.
 * Two private wrapper types mirror a group node and a single choice, and write edits back to the
 * node when their properties change. Flag fields stop programmatic text changes from being
 * recorded again as new undo steps.
 */
using CPSProUI.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Prinonia.Core;
using Prinonia.Core.Config;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
    public partial class SubjectAdditionalOptionsItemsPanel : PreferencesPanelBase
    {
        /// <summary>
        /// Designer-only constructor that chains to the main constructor with a null profile
        /// manager.
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public SubjectAdditionalOptionsItemsPanel() : this(null) { }

        //This is used for undo/redo
        private UndoRedoCommandStack _commandStack = new UndoRedoCommandStack();

        public SubjectAdditionalOptionsItemsPanel(UserProfileManager profileManager) : base(profileManager)
        {
            // The named controls exist only after InitializeComponent, so it must run before any
            // handler here can touch lstItems or the buttons.
            InitializeComponent();

            _commandStack.UndoRedoChanged += _commandStack_UndoRedoChanged;
        }

        /// <summary>
        /// Re-raises the stack's event with this panel as sender, so a host can refresh its
        /// undo/redo state from CanUndo and CanRedo.
        /// </summary>
        private void _commandStack_UndoRedoChanged(object sender, EventArgs e)
        {
            //Forward event from command stack
            UndoRedoChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Hooked to the group collection in OnNodeChanged; after an add, remove or move, delete
        /// stays enabled only while the list has items and one is selected.
        /// </summary>
        private void items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            btnDeleteItem.IsEnabled = lstItems.HasItems && lstItems.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Raised while Title is set in code or while a text box undo/redo runs, so
        /// txtTitle_TextChanged returns early instead of pushing another command.
        /// </summary>
        private bool _disableTxtTitleTextChanged;
        /// <summary>
        /// Same guard for the in-place editors of choices, read by TextBox_TextChanged.
        /// </summary>
        private bool _disableTxtSubItemTextChanged;

        private void lstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used, so with a single-selection list this is the newly
            // selected group.
            btnDeleteItem.IsEnabled = e.AddedItems.Count > 0;

            if (e.AddedItems.Count > 0)
            {
                var additionalSubjectItem = e.AddedItems[0] as SubjectAdditionalOptionsItemsPanelItem;
                // Goes through SetTitleQuietly so loading a group's title does not become an undo
                // step.
                SetTitleQuietly(additionalSubjectItem.Title);

                // The choice list is bound to the group's own SubItems collection, so moves in
                // lstSubItems reach that group's collection change handler.
                lstSubItems.ItemsSource = additionalSubjectItem.SubItems;

                // Every choice of the newly selected group starts collapsed, closing any editor
                // left open from an earlier visit.
                foreach (var item in additionalSubjectItem.SubItems)
                {
                    item.EditBoxVisi = Visibility.Collapsed;
                }

                // No choice is selected yet after switching groups, so only adding a choice and
                // moving the group are allowed.
                btnDeleteSubItem.IsEnabled = false;
                btnAddSubItem.IsEnabled = true;
                btnMoveDownItem.IsEnabled = true;
                btnMoveUpItem.IsEnabled = true;
            }
            else
            {
                // With nothing selected the title is cleared quietly and the choice list is
                // unbound, disabling all choice and move buttons.
                SetTitleQuietly(string.Empty);
                lstSubItems.ItemsSource = null;
                btnAddSubItem.IsEnabled = false;
                btnDeleteSubItem.IsEnabled = false;
                btnMoveDownItem.IsEnabled = false;
                btnMoveUpItem.IsEnabled = false;
            }
        }

        private void lstSubItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the selection moves, any choice whose editor is open is committed: its text
            // box value is pushed to the source and the editor is collapsed.
            foreach (SubjectAdditionalOptionsItemsPanelSubItem item in lstSubItems.Items)
            {
                var item_dp = lstSubItems.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                var cp_item = UIHelpers.FindVisualChild<ContentPresenter>(item_dp);

                // Items without a generated container or content presenter are skipped.
                if(cp_item != null)
                {
                    var textEdit = cp_item.ContentTemplate.FindName("txtEditor", cp_item) as TextBox;
                    if(textEdit != null && item.EditBoxVisi == Visibility.Visible)
                    {
                        textEdit.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        item.EditBoxVisi = Visibility.Collapsed;
                    }
                }
            }

            // The choice buttons follow whether a choice was just selected; moving past either end
            // is blocked in the move handlers, not here.
            btnDeleteSubItem.IsEnabled = (e.AddedItems.Count > 0);
            if (e.AddedItems.Count > 0)
            {
                var additionalSubjectItemsPanelSubItem = e.AddedItems[0] as SubjectAdditionalOptionsItemsPanelSubItem;
                btnMoveUpSubItem.IsEnabled = true;
                btnMoveDownSubItem.IsEnabled = true;
            }
            else
            {
                btnMoveUpSubItem.IsEnabled = false;
                btnMoveDownSubItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Title of the selected group as shown for editing; changes flow to the selected group
        /// through OnTitlePropertyChanged.
        /// </summary>
        protected string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SubjectAdditionalOptionsItemsPanel), new UIPropertyMetadata(string.Empty, OnTitlePropertyChanged));

        /// <summary>
        /// Copies a new panel title onto the selected group's Title, whose own callback then writes
        /// it to that group's "title" node; with no group selected the value goes nowhere.
        /// </summary>
        private static void OnTitlePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanel panel = sender as SubjectAdditionalOptionsItemsPanel;
            if (panel == null) return;

            SubjectAdditionalOptionsItemsPanelItem item = panel.lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            if (item == null) return;

            item.Title = (string)e.NewValue;
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Plain dependency property with no change callback; the lists here take their data from
        /// Node in OnNodeChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(SubjectAdditionalOptionsItemsPanel), new UIPropertyMetadata(null));

        public event EventHandler UndoRedoChanged;

        public bool CanUndo
        {
            get
            {
                return _commandStack.CanUndo;
            }
        }

        public bool CanRedo
        {
            get
            {
                return _commandStack.CanRedo;
            }
        }

        public void Undo()
        {
            _commandStack.Undo();
        }

        public void Redo()
        {
            _commandStack.Redo();
        }

        /// <summary>
        /// Deletes the selected group as an undoable command; the first lambda runs now, the second
        /// on undo and the third on redo.
        /// </summary>
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelItem item = lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            if (item == null) return;
            // The position is captured once so undo can put the group back where it was, for
            // example at index 1 of three groups.
            int index = lstItems.Items.IndexOf(item);

            _commandStack.Execute(new UndoRedoCommand(
                null,
                (p) =>
                {
                    ObservableCollection<SubjectAdditionalOptionsItemsPanelItem> list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
                    // The group is removed from both the bound list and the config node so the two
                    // stay in the same order.
                    list.Remove(item);
                    Node.RemoveNode(item.Node);
                },
                (p) =>
                {
                    ObservableCollection<SubjectAdditionalOptionsItemsPanelItem> list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
                    list.Insert(index, item);
                    // Undo reinserts the same wrapper and node object at the captured index in
                    // both places and reselects it.
                    Node.InsertNode(index, item.Node);
                    lstItems.SelectedItem = item;
                },
                (p) =>
                {
                    ObservableCollection<SubjectAdditionalOptionsItemsPanelItem> list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
                    list.Remove(item);
                    Node.RemoveNode(item.Node);
                })
            );
        }

        /// <summary>
        /// Adds a new group with a default translated title and an empty "items" list, undoable
        /// through the command stack.
        /// </summary>
        private void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<SubjectAdditionalOptionsItemsPanelItem> list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
            int itemsCount = list.Count;

            // The node is created and filled before the command runs, so the first execute only
            // adds the item to the list; undo removes the node and redo adds it back at the end.
            // The key is built from the current count, moved past any key already taken, so with
            // 3 groups the new one is "additionalsubjectinfo-3".
            while (Node.GetNode("additionalsubjectinfo-" + itemsCount) != null)
                itemsCount++;
            // The new node is a list holding a "title" string and an "items" enum whose choices
            // become the group's sub-items.
            IConfigNode itemNode = Node.InsertNode("additionalsubjectinfo-" + itemsCount, ConfigNodeValueType.List);
            itemNode.InsertNode("title", ConfigNodeValueType.String).Value = I18n.tr("cpsproi18n_pref--subject-information");
            itemNode.InsertNode("items", ConfigNodeValueType.Enum);

            // The wrapper reads title and choices from the node just built, so it starts with no
            // sub-items.
            var item = new SubjectAdditionalOptionsItemsPanelItem(itemNode);

            _commandStack.Execute(new UndoRedoCommand(
                    null,
                    (p) =>
                    {
                        // The node is already in the tree, so the first execute only shows the
                        // wrapper and selects it.
                        list.Add(item);
                        lstItems.SelectedItem = item;
                    },
                    (p) =>
                    {
                        list.Remove(item);
                        Node.RemoveNode(itemNode);
                    },
                    (p) =>
                    {
                        list.Add(item);
                        // Redo puts the node back at the end, matching where the wrapper is
                        // appended in the list.
                        Node.AddNode(itemNode);
                        lstItems.SelectedItem = item;
                    }
                )
            );
        }

        /// <summary>
        /// Deletes the selected choice of the selected group as an undoable command, removing it
        /// from both the list and the "items" node.
        /// </summary>
        private void btnDeleteSubItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelSubItem subItem = lstSubItems.SelectedItem as SubjectAdditionalOptionsItemsPanelSubItem;
            if (subItem == null) return;

            SubjectAdditionalOptionsItemsPanelItem item = lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            var choicesNode = item.Node.GetNode("items");

            ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem> list = lstSubItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem>;
            // Index is captured for undo, which reinserts the choice text and wrapper at that same
            // position.
            int index = lstSubItems.Items.IndexOf(subItem);

            if (list == null) return;
            _commandStack.Execute(new UndoRedoCommand(
                null,
                (p) =>
                {
                    list.Remove(subItem);
                    // The choice is removed from the node by its current text, not by position.
                    choicesNode.RemoveChoice(subItem.Text);
                },
                (p) =>
                {
                    list.Insert(index, subItem);
                    choicesNode.InsertChoice(index, subItem.Text);
                    lstSubItems.SelectedItem = subItem;
                },
                (p) =>
                {
                    list.Remove(subItem);
                    choicesNode.RemoveChoice(subItem.Text);
                })
            );
        }

        /// <summary>
        /// Adds a choice named from the current title plus its 1-based position, undoable through
        /// the command stack.
        /// </summary>
        private void btnAddSubItem_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem> list = lstSubItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem>;
            if (list == null) return;

            var item = lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            var choicesNode = item.Node.GetNode("items");

            int itemsCount = list.Count;
            // For example, with Title "Size" and two existing choices the new choice is "Size 3".
            string choice = Title + " " + (itemsCount+1).ToString();
            choicesNode.AddChoice(choice);
            // The choice is added to the node before the command runs, and the wrapper is bound to
            // index itemsCount, so it reads its text from the slot just after the existing
            // choices.
            var subItem = new SubjectAdditionalOptionsItemsPanelSubItem(choicesNode, itemsCount);

            _commandStack.Execute(new UndoRedoCommand(
                    null,
                    (p) =>
                    {
                        // First execute only shows and selects the wrapper, since the node already
                        // holds the choice.
                        list.Add(subItem);
                        lstSubItems.SelectedItem = subItem;
                    },
                    (p) =>
                    {
                        list.Remove(subItem);
                        choicesNode.RemoveChoice(subItem.Text);
                    },
                    (p) =>
                    {
                        list.Add(subItem);
                        // Redo appends the same text again, so the choice returns at the end of
                        // the list and the node.
                        choicesNode.AddChoice(choice);
                        lstSubItems.SelectedItem = subItem;
                    }
                )
            );
        }

        /// <summary>
        /// Each change of the title box becomes one undo step; the sender is stored as the command
        /// parameter so undo and redo can reach the same box.
        /// </summary>
        private void txtTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_disableTxtTitleTextChanged) return;
            // Execute is empty because the new text has already reached the group through Title.
            _commandStack.Execute(new UndoRedoCommand(
                    sender,
                    (p) =>
                    {
                        //Execute performed in binding
                    },
                    (p) =>
                    {
                        TextBox box = p as TextBox;
                        if (box == null) return;
                        // The flag is held around the box's own Undo so the TextChanged it raises
                        // is not pushed as a new command.
                        _disableTxtTitleTextChanged = true;
                        if (box.CanUndo) box.Undo();
                        _disableTxtTitleTextChanged = false;
                    },
                    (p) =>
                    {
                        TextBox box = p as TextBox;
                        if (box == null) return;
                        _disableTxtTitleTextChanged = true;
                        if (box.CanRedo) box.Redo();
                        _disableTxtTitleTextChanged = false;
                    }
                )
            );
        }

        /// <summary>
        /// Same pattern as the title box, for the in-place editors of choices, using the separate
        /// sub-item flag.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_disableTxtSubItemTextChanged) return;
            _commandStack.Execute(new UndoRedoCommand(
                    sender,
                    (p) =>
                    {
                        //Execute performed in binding
                    },
                    (p) =>
                    {
                        TextBox box = p as TextBox;
                        if (box == null) return;
                        _disableTxtSubItemTextChanged = true;
                        if (box.CanUndo) box.Undo();
                        _disableTxtSubItemTextChanged = false;
                    },
                    (p) =>
                    {
                        TextBox box = p as TextBox;
                        if (box == null) return;
                        _disableTxtSubItemTextChanged = true;
                        if (box.CanRedo) box.Redo();
                        _disableTxtSubItemTextChanged = false;
                    }
                )
            );
        }

        /// <summary>
        /// Sets Title without recording an undo step, by holding the title flag for the duration of
        /// the assignment.
        /// </summary>
        private void SetTitleQuietly(string text)
        {
            _disableTxtTitleTextChanged = true;
            this.Title = text;
            _disableTxtTitleTextChanged = false;
        }

        /// <summary>
        /// Moves the selected choice one place up and keeps it selected; index 0 returns without a
        /// change.
        /// </summary>
        private void btnMoveUpSubItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelSubItem item = lstSubItems.SelectedItem as SubjectAdditionalOptionsItemsPanelSubItem;
            if (item == null) return;

            int index = lstSubItems.Items.IndexOf(item);
            if (index == 0) return;

            var list = lstSubItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem>;
            // The Move action on a group's SubItems triggers its collection handler, which
            // rewrites the node's choices in the new order, for example moving index 2 to 1.
            list.Move(index, index - 1);
            lstSubItems.SelectedIndex = index - 1;
        }

        /// <summary>
        /// Moves the selected choice one place down; the last item returns without a change.
        /// </summary>
        private void btnMoveDownSubItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelSubItem item = lstSubItems.SelectedItem as SubjectAdditionalOptionsItemsPanelSubItem;
            if (item == null) return;

            int index = lstSubItems.Items.IndexOf(item);
            if (index == lstSubItems.Items.Count - 1) return;

            var list = lstSubItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem>;
            list.Move(index, index + 1);
            lstSubItems.SelectedIndex = index + 1;
        }

        /// <summary>
        /// Moves the selected group up one place and keeps it selected; the move is applied
        /// directly and not pushed on the command stack.
        /// </summary>
        private void btnMoveUpItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelItem item = lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            if (item == null) return;

            int index = lstItems.Items.IndexOf(item);
            if (index == 0) return;

            var list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
            list.Move(index, index - 1);
            // The config children are moved with the list so OnNodeChanged, which builds the list
            // from Node.Children in order, rebuilds the same order.
            Node.MoveNode(index, index - 1);
            lstItems.SelectedIndex = index - 1;
        }

        /// <summary>
        /// Mirror of moving up; the last group returns without a change.
        /// </summary>
        private void btnMoveDownItem_Click(object sender, RoutedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelItem item = lstItems.SelectedItem as SubjectAdditionalOptionsItemsPanelItem;
            if (item == null) return;

            int index = lstItems.Items.IndexOf(item);
            if (index == lstItems.Items.Count - 1) return;

            var list = lstItems.ItemsSource as ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>;
            list.Move(index, index + 1);
            Node.MoveNode(index, index + 1);
            lstItems.SelectedIndex = index + 1;
        }

        /// <summary>
        /// Rebuilds the group list from scratch whenever the panel's Node is replaced, one wrapper
        /// per child node in order.
        /// </summary>
        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnNodeChanged(e);

            ObservableCollection<SubjectAdditionalOptionsItemsPanelItem> items = new ObservableCollection<SubjectAdditionalOptionsItemsPanelItem>();
            
            foreach (var child in Node.Children)
            {
                items.Add(new SubjectAdditionalOptionsItemsPanelItem(child));
            }
            // The handler is attached after filling, so it runs for later edits but not for these
            // initial adds.
            items.CollectionChanged += new NotifyCollectionChangedEventHandler(items_CollectionChanged);
            lstItems.ItemsSource = items;
        }

        /// <summary>
        /// Routes the Undo and Redo routed commands to the stack, matching their names
        /// case-insensitively; other commands are ignored.
        /// </summary>
        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var command = e.Command as RoutedUICommand;
            if (command == null) return;

            if (string.Compare(command.Name, "Undo", true) == 0)
            {
                _commandStack.Undo();
            }
            else if (string.Compare(command.Name, "Redo", true) == 0)
            {
                _commandStack.Redo();
            }
        }

        /// <summary>
        /// Opens the in-place editor of the choice held in the clicked button's Tag, then focuses
        /// it with the caret at the end, for example at position 3 for "Red".
        /// </summary>
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;

            var subItem = btn.Tag as SubjectAdditionalOptionsItemsPanelSubItem;
            if (subItem == null) return;
            subItem.EditBoxVisi = Visibility.Visible;

            var item = lstSubItems.ItemContainerGenerator.ContainerFromItem(subItem) as ListBoxItem;
            var cpItem = UIHelpers.FindVisualChild<ContentPresenter>(item);
            // Without a generated container or a templated txtEditor, the editor is made visible
            // but not focused.
            if (cpItem == null) return;
            var editContent = cpItem.ContentTemplate.FindName("txtEditor", cpItem) as TextBox;
            if (editContent == null) return;
            editContent.Focus();
            editContent.Select(editContent.Text.Length,editContent.Text.Length);
        }

        /// <summary>
        /// Enter commits the editor text to the choice; Escape reloads the text from the choice,
        /// dropping what was typed; both close the editor.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;

            var subItem = tb.Tag as SubjectAdditionalOptionsItemsPanelSubItem;
            if (subItem == null) return;

            switch (e.Key)
            {
                case Key.Enter:
                    tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    subItem.EditBoxVisi = Visibility.Collapsed;
                    break;
                case Key.Escape:
                    tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    subItem.EditBoxVisi = Visibility.Collapsed;
                    break;
            }
        }
    }

    /// <summary>
    /// Wraps one group node, keeping Title and the "title" string in step and listing the group's
    /// choices as sub-item wrappers.
    /// </summary>
    class SubjectAdditionalOptionsItemsPanelItem : DependencyObject
    {
        private IConfigNode _node;
        /// <summary>
        /// Set while the constructor fills SubItems so the collection handler does not rewrite
        /// choices during loading.
        /// </summary>
        private bool _ignoreSubItemsChangedEvent;

        public IConfigNode Node
        {
            get { return _node; }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SubjectAdditionalOptionsItemsPanelItem), new UIPropertyMetadata(string.Empty, OnTitlePropertyChanged));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Filled once in the constructor; later adds and removes come from the panel, which also
        /// updates the "items" node itself.
        /// </summary>
        private ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem> _subItems = new ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem>();
        public ObservableCollection<SubjectAdditionalOptionsItemsPanelSubItem> SubItems
        {
            get { return _subItems; }
        }

        /// <summary>
        /// Writes every title change to the node's "title" string; a wrapper without a node keeps
        /// the value only in memory.
        /// </summary>
        private static void OnTitlePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelItem item = sender as SubjectAdditionalOptionsItemsPanelItem;
            if (item == null) return;

            if (item._node != null)
            {
                item._node.SetString("title", e.NewValue.ToString());
            }
        }

        /// <summary>
        /// Only Move is handled: the node's choices are replaced by the wrappers' texts in their
        /// new list order; adds and removes are written to the node by the panel.
        /// </summary>
        private void SubItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_ignoreSubItemsChangedEvent == true) return;

            var node = this.Node.GetNode("items");

            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                var items = new System.Collections.Generic.List<string>();
                foreach(var item in this.SubItems)
                {
                    items.Add(item.Text);
                }

                node.SetChoices(items);
            }
        }

        /// <summary>
        /// Shared by the public constructor so the collection handler is attached before any
        /// sub-item is added.
        /// </summary>
        private SubjectAdditionalOptionsItemsPanelItem()
        {
            this.SubItems.CollectionChanged += SubItems_CollectionChanged;
        }

        public SubjectAdditionalOptionsItemsPanelItem(IConfigNode node) : this()
        {
            // The node is set before Title, so reading a non-empty title back triggers the change
            // callback and writes the same value to the node.
            _node = node;
            this.Title = node.GetString("title");

            _ignoreSubItemsChangedEvent = true;
            var items = node.GetNode("items");

            // Each wrapper is bound to its choice by position, 0 for the first choice, 1 for the
            // next and so on.
            int i = 0;
            foreach (var choice in items.Choices)
            {
                var subItem = new SubjectAdditionalOptionsItemsPanelSubItem(items, i);
                this.SubItems.Add(subItem);

                i++;
            }
            _ignoreSubItemsChangedEvent = false;
        }
    }

    /// <summary>
    /// Wraps one choice of an "items" node, identified by its index at creation; Text changes are
    /// written to that index.
    /// </summary>
    class SubjectAdditionalOptionsItemsPanelSubItem : DependencyObject
    {
        private IConfigNode _node;
        /// <summary>
        /// Fixed at construction and not updated when choices are moved or removed.
        /// </summary>
        private int _choiceIndex;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SubjectAdditionalOptionsItemsPanelSubItem), new UIPropertyMetadata(string.Empty, OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Controls whether the choice's in-place editor is shown; starts collapsed and is toggled
        /// by the panel's edit, key and selection handlers.
        /// </summary>
        public static readonly DependencyProperty EditBoxVisiProperty =
            DependencyProperty.Register("EditBoxVisi", typeof(Visibility), typeof(SubjectAdditionalOptionsItemsPanelSubItem), new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility EditBoxVisi
        {
            get { return (Visibility)GetValue(EditBoxVisiProperty); }
            set { SetValue(EditBoxVisiProperty, value); }
        }

        /// <summary>
        /// Writes each new text to the node at this wrapper's stored index; without a node the
        /// value is kept only in memory.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SubjectAdditionalOptionsItemsPanelSubItem subItem = sender as SubjectAdditionalOptionsItemsPanelSubItem;
            if (subItem == null) return;

            if (subItem._node != null)
            {
                subItem._node.SetChoice(subItem._choiceIndex, e.NewValue.ToString());
            }
        }

        public SubjectAdditionalOptionsItemsPanelSubItem(IConfigNode node, int choiceIndex)
        {
            _node = node;
            _choiceIndex = choiceIndex;
            // The node and index are set first, so loading a non-empty choice triggers the
            // callback and writes the same text back to that index.
            this.Text = node.GetChoice(choiceIndex);
        }
    }
}
