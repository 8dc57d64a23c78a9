/*
 * A tree view node whose header is a check box with a label built from its Contents and a text
 * block bound to the total size of checked items. Each node keeps a checked count and a byte total
 * covering itself and its descendants. Any change to its own check state, file path or child list
 * recomputes those totals and pushes the change up through every ListingItem ancestor. SetChecked
 * spreads a check upward to ancestors and downward to descendants, and the node where the change
 * started raises a bubbling CheckedChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CPSCore.CPS;
using CPSProUI.Providers;
using Prinonia;

namespace CPSProUI
{
    public class ListingItem : TreeViewItem
    {
        #region DependencyProperties

        /// <summary>
        /// Setting Contents calls OnContentsChanged, which rebuilds the whole header, check box
        /// included.
        /// </summary>
        public static DependencyProperty ContentsProperty = DependencyProperty.Register(
            "Contents", typeof(object), typeof(ListingItem), new PropertyMetadata(null, OnContentsChanged));

        protected static DependencyPropertyKey FileSizePropertyKey =
            DependencyProperty.RegisterReadOnly("FileSize", typeof(long), typeof(ListingItem),
                new PropertyMetadata(0L));
        public static DependencyProperty FileSizeProperty = FileSizePropertyKey.DependencyProperty;

        private static DependencyPropertyKey NumberOfSelectedItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("NumberOfSelectedItems", typeof(int), typeof(ListingItem),
                new PropertyMetadata(0));
        public static DependencyProperty NumberOfSelectedItemsProperty = NumberOfSelectedItemsPropertyKey.DependencyProperty;

        private static DependencyPropertyKey SizeOfSelectedItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("SizeOfSelectedItems", typeof(long), typeof(ListingItem),
                    new PropertyMetadata(0L));
        public static DependencyProperty SizeOfSelectedItemsProperty = SizeOfSelectedItemsPropertyKey.DependencyProperty;

        public static DependencyProperty HasErrorsProperty = DependencyProperty.Register(
            "HasErrors", typeof(bool), typeof(ListingItem), new PropertyMetadata(false));

        /// <summary>
        /// Both propagation switches default to true, so a check moves up to ancestors and down to
        /// descendants unless a node turns them off.
        /// </summary>
        public static DependencyProperty EnableParentCheckingProperty = DependencyProperty.Register(
            "EnableParentChecking", typeof(bool), typeof(ListingItem), new PropertyMetadata(true));

        public static DependencyProperty EnableChildCheckingProperty = DependencyProperty.Register(
            "EnableChildChecking", typeof(bool), typeof(ListingItem), new PropertyMetadata(true));
        #endregion

        /// <summary>
        /// Bubbles, so one handler on an ancestor or on the tree hears changes from every node
        /// below it.
        /// </summary>
        public static readonly RoutedEvent CheckedChangedEvent =
            EventManager.RegisterRoutedEvent("CheckedChanged", RoutingStrategy.Bubble, typeof(EventHandlerDelegates.RoutedOldNewEventHandler), typeof(ListingItem));

        private System.Windows.Controls.StackPanel m_stackPanel;
        private System.Windows.Controls.TextBlock m_numberSelected;
        private System.Windows.Controls.CheckBox m_CheckBox;

        private string _filePath = null;
        private bool _isChecked = true;

        /// <summary>
        /// With the defaults (_isChecked true, FileSize 0), a new item starts with
        /// NumberOfSelectedItems 1 and SizeOfSelectedItems 0.
        /// </summary>
        public ListingItem()
        {
            UpdateItemStats();
        }

        /// <summary>
        /// The item counts itself only while checked and adds its children's already summed totals,
        /// then asks its parent to do the same. For example, a checked item of 100 bytes with two
        /// children reporting 1 item and 50 bytes each gets 3 items and 200 bytes. Each child in
        /// Items is cast to ListingItem.
        /// </summary>
        private void UpdateItemStats()
        {
            int count = _isChecked ? 1 : 0;
            long fileSize = _isChecked ? FileSize : 0;
            foreach (ListingItem item in this.Items)
            {
                count += item.NumberOfSelectedItems;
                fileSize += item.SizeOfSelectedItems;
            }
            NumberOfSelectedItems = count;
            SizeOfSelectedItems = fileSize;
            if(this.Parent is ListingItem)
            {
                ((ListingItem)this.Parent).UpdateItemStats();
            }
        }

        public object Contents
        {
            get
            {
                return this.GetValue(ContentsProperty);
            }
            set
            {
                this.SetValue(ContentsProperty, value);
            }
        }

        private static void OnContentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListingItem item = (ListingItem)d;
            // Clears Header so the old check box and panel are detached before new ones are built.
            item.Header = null;

            if(item.m_CheckBox != null)
            {
                // Unhooks the old check box so it can no longer call SetChecked for this item.
                item.m_CheckBox.Checked -= item.m_CheckBox_Checked;
                item.m_CheckBox.Unchecked -= item.m_CheckBox_Unchecked;
                item.m_CheckBox = null;
            }

            item.m_stackPanel = new StackPanel();
            item.m_stackPanel.Orientation = Orientation.Horizontal;

            item.m_numberSelected = new TextBlock();
            item.m_numberSelected.Foreground = Brushes.DimGray;
            item.m_numberSelected.Margin = new Thickness(20, 0, 0, 0);
            item.m_numberSelected.VerticalAlignment = VerticalAlignment.Center;
            // The font size is read only once, here, so later FontSize changes do not resize this
            // text block.
            item.m_numberSelected.FontSize = item.FontSize * 0.9;

            Binding b = new Binding("SizeOfSelectedItems");
            b.Source = item;
            // The text comes from the converter applied to SizeOfSelectedItems, with its
            // ZeroSizePlaceholder set to an empty string.
            b.Converter = new Prinonia.Converters.FileSizeConverter() { ZeroSizePlaceholder = String.Empty };
            b.Mode = BindingMode.OneWay;
            item.m_numberSelected.SetBinding(TextBlock.TextProperty, b);

            item.m_CheckBox = new CheckBox();
            item.m_CheckBox.Checked += item.m_CheckBox_Checked;
            item.m_CheckBox.Unchecked += item.m_CheckBox_Unchecked;
            item.m_CheckBox.Margin = new Thickness(3);
            // The handlers are already attached when this line runs. A resulting Checked event
            // reaches SetChecked, and its early-return guard stops it there because the box and
            // _isChecked already agree.
            item.m_CheckBox.IsChecked = item.IsChecked;

            item.m_stackPanel.Children.Add(item.m_CheckBox);
            item.m_stackPanel.Children.Add(item.m_numberSelected);
            item.Header = item.m_stackPanel;

            // Contents of any other type, null included, leaves the check box with no label.
            if(e.NewValue is string)
            {
                item.m_CheckBox.Content = (string)e.NewValue;
            }
            else if (e.NewValue is Subject)
            {
                SubjectProvider subInfo = SubjectProvider.Create((Subject)e.NewValue);

                item.m_CheckBox.Content = subInfo.FullNameOrIDBasedOnConfig;
            }
            else if (e.NewValue is CPSProUI.Providers.SubjectProvider)
            {
                item.m_CheckBox.Content = ((Providers.SubjectProvider)e.NewValue).FullNameOrIDBasedOnConfig;
            }
            else if (e.NewValue is Chart)
            {
                Chart chart = (Chart)e.NewValue;
                // "F" is the culture's full date and time pattern.
                item.m_CheckBox.Content = chart.ExamStart.ToString("F");
            }
        }

        /// <summary>
        /// Size in bytes of the file, if it exists.
        /// </summary>
        public long FileSize
        {
            get
            {
                return (long)GetValue(FileSizeProperty);
            }
            // Set only through FilePath, or by derived classes, because the public key is
            // read-only.
            protected set
            {
                SetValue(FileSizePropertyKey, value);
            }
        }

        /// <summary>
        /// Number of checked items under this item.
        /// </summary>
        public int NumberOfSelectedItems
        {
            get
            {
                return (int)GetValue(NumberOfSelectedItemsProperty);
            }
            private set
            {
                SetValue(NumberOfSelectedItemsPropertyKey, value);
            }
        }

        /// <summary>
        /// Size in bytes for all checked files or containing checked files.
        /// </summary>
        public long SizeOfSelectedItems
        {
            get
            {
                return (long)GetValue(SizeOfSelectedItemsProperty);
            }
            private set
            {
                SetValue(SizeOfSelectedItemsPropertyKey, value);
            }
        }

        /// <summary>
        /// Full path of the listing item. If the path is a valid file, the FileSize dependency property this item will also be updated to match the file size.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            protected set
            {
                _filePath = value;
                // The size is recomputed first because UpdateItemStats reads FileSize. The new
                // totals then run up through all ancestors.
                FileSize = ComputeFileSize();
                UpdateItemStats();
            }
        }

        /// <summary>
        /// Computes the file size based on the FilePath property. If the file doesn't exist, 0 is returned.
        /// </summary>
        /// <returns>Size in bytes of a file, if it exists. Otherwise zero.</returns>
        protected virtual long ComputeFileSize()
        {
            if(System.IO.File.Exists(_filePath))
            {
                try
                {
                    return (new System.IO.FileInfo(_filePath)).Length;
                }
                catch(Exception ex)
                {
                    Log.LogError("Error determining file size for listing item.", ex);
                }
            }
            return 0;
        }

        /// <summary>
        /// Full path of the folder containing this listing item. For folder listing items, this will be the same as FilePath.
        /// </summary>
        public string ContainingFolderPath { get; set; }

        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }

        public bool EnableParentChecking
        {
            get { return (bool)GetValue(EnableParentCheckingProperty); }
            set { SetValue(EnableParentCheckingProperty, value); }
        }

        public bool EnableChildChecking
        {
            get { return (bool)GetValue(EnableChildCheckingProperty); }
            set { SetValue(EnableChildCheckingProperty, value); }
        }

        /// <summary>
        /// Backed by the _isChecked field, not by a dependency property. Assigning it treats this
        /// item as the origin of the change.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetChecked(value, this); }
        }

        private void SetChecked(bool value, ListingItem callingItem)
        {
            // Returns early when _isChecked, and the check box if there is one, already hold the
            // value. The check box handlers call back into SetChecked, and without this guard that
            // round trip would propagate and raise the event again.
            if ((m_CheckBox == null || m_CheckBox.IsChecked == value) && _isChecked == value)
            {
                return;
            }
            // A disabled item refuses to become checked but can still be unchecked. The refusal
            // also stops the change from reaching its relatives.
            if(!this.IsEnabled && value)
            {
                return;
            }
            if(_isChecked != value)
            {
                _isChecked = value;
                UpdateItemStats();
            }
            if(m_CheckBox != null && !(m_CheckBox.IsChecked == value))
            {
                m_CheckBox.IsChecked = value;
            }
            if (EnableParentChecking && this.Parent is ListingItem)
            {
                // Only checking spreads upward. A checked descendant needs its ancestors checked,
                // but unchecking one child leaves the parent checked. The parent's own guard ends
                // the walk once it meets an ancestor that is already checked.
                if (value == true)
                {
                    ((ListingItem)this.Parent).SetChecked(value, callingItem);
                }
            }
            if (EnableChildChecking && this.Items != null)
            {
                // only do this if this item is callingItem or lies beneath it
                ListingItem check = this;
                // Walks up the logical tree until it reaches callingItem or runs out of
                // ListingItem parents. Ancestors reached through the upward spread never find
                // callingItem below them, so they do not push the value down to siblings.
                while (check != null && check != callingItem)
                {
                    check = LogicalTreeHelper.GetParent(check) as ListingItem;
                }
                if (check == callingItem)
                {
                    // For A > B > C, checking B checks and unchecks C as well. Checking C checks B
                    // and A, but never B's other children.
                    foreach (ListingItem childItem in this.Items)
                    {
                        childItem.SetChecked(value, callingItem);
                    }
                }
            }
            if(callingItem == this)
            {
                // Only the originating item raises the event, so one user action gives one
                // notification. The old value is passed as the inverse of the new one.
                RaiseCheckedChangedEvent(!value, value);
            }
        }

        /// <summary>
        /// Descends only into checked children, so checked items under an unchecked child are left
        /// out. Results come in depth-first order, each parent before its own descendants.
        /// </summary>
        public List<ListingItem> GetCheckedItems(bool recursive)
        {
            List<ListingItem> checkedItems = new List<ListingItem>();
            if (this.Items != null)
            {
                foreach (ListingItem item in this.Items)
                {
                    if (item.IsChecked)
                    {
                        checkedItems.Add(item);
                        if (recursive)
                        {
                            checkedItems.AddRange(item.GetCheckedItems(true));
                        }
                    }
                }
            }
            return checkedItems;
        }

        /// <summary>
        /// Same as GetCheckedItems(false): direct children only.
        /// </summary>
        public List<ListingItem> GetCheckedItems()
        {
            List<ListingItem> checkedItems = new List<ListingItem>();
            if(this.Items != null)
            {
                foreach(ListingItem item in this.Items) { if (item.IsChecked) { checkedItems.Add(item); } }
            }
            return checkedItems;
        }

        public bool ContentIsEmpty()
        {
            return (Contents == null);
        }

        public bool ContentIsString()
        {
            return (Contents is string);
        }

        public bool ContentIsChart()
        {
            return (Contents is Chart);
        }

        /// <summary>
        /// True only for a raw Subject. Contents holding a SubjectProvider returns false even
        /// though it gets a subject label.
        /// </summary>
        public bool ContentIsSubject()
        {
            return (Contents is Subject);
        }

        /// <summary>
        /// Sets IsExpanded on this item and every descendant, casting each child to ListingItem.
        /// </summary>
        public void ExpandDownward()
        {
            this.IsExpanded = true;
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    ((ListingItem)item).ExpandDownward();
                }
            }
        }

        public void CollapseDownward()
        {
            this.IsExpanded = false;
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    ((ListingItem)item).CollapseDownward();
                }
            }
        }

        /// <summary>
        /// Passes this item as the origin, so a click on the box propagates and raises
        /// CheckedChanged from here.
        /// </summary>
        private void m_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetChecked(false, this);
        }

        private void m_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetChecked(true, this);
        }

        /// <summary>
        /// Wraps the routed event, so handlers attached here also receive events bubbling up from
        /// descendants.
        /// </summary>
        public event EventHandlerDelegates.RoutedOldNewEventHandler CheckedChanged
        {
            add { this.AddHandler(CheckedChangedEvent, value); }
            remove { this.RemoveHandler(CheckedChangedEvent, value); }
        }

        void RaiseCheckedChangedEvent(bool oldval, bool newval)
        {
            OldNewEventArgs args = new OldNewEventArgs(ListingItem.CheckedChangedEvent, oldval, newval);
            RaiseEvent(args);
        }

        /// <summary>
        /// Adding or removing children changes the totals, so they are recomputed here and carried
        /// up to all ancestors.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateItemStats();
        }

    }
}
