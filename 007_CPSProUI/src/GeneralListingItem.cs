/*
 * A tree view node whose header is a check box, with check state that can spread up to a parent
 * node and down to child nodes. SetChecked is the one place the state changes: the IsChecked
 * setter and the check box's Checked and Unchecked handlers all go through it. The item the change
 * started on raises the bubbling CheckedChanged event. The Label text is shown as the check box
 * content. Contents holds any object, and the type tests, checked-item queries and subtree
 * expand/collapse helpers work on it and on the Items tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using static CPSProUI.EventHandlerDelegates;

namespace CPSProUI
{
    public class GeneralListingItem : TreeViewItem
    {
        //====================================
        #region Delegate & Event Declarations
        public event RoutedOldNewEventHandler CheckedChanged
        {
            // Handlers are stored with the routed event system rather than a delegate field, so a
            // handler added on an ancestor also receives CheckedChanged as it bubbles up from
            // nested items.
            add { AddHandler(CheckedChangedEvent, value); }
            remove { RemoveHandler(CheckedChangedEvent, value); }
        }
        //====================================
        #endregion
        //====================================

        /// <summary>
        /// Holds a generic object instance for main value of the item.
        /// </summary>
        public static DependencyProperty ContentsProperty = DependencyProperty.Register
        (
            "Contents",
            typeof(Object),
            typeof(GeneralListingItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                                      new PropertyChangedCallback(OnContentsChanged)
                                     )
        );

        /// <summary>
        /// Holds a string instance for the label of the item.
        /// </summary>
        public static DependencyProperty LabelProperty = DependencyProperty.Register
        (
            "Label",
            typeof(string),
            typeof(GeneralListingItem),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None,
                                      new PropertyChangedCallback(OnLabelChanged)
                                     )
        );

        /// <summary>
        /// Defaults to false. When true, SetChecked pushes a check up to a parent
        /// GeneralListingItem, and pushes an uncheck up only once that parent has no checked
        /// children left.
        /// </summary>
        public static DependencyProperty EnableParentCheckingProperty = DependencyProperty.Register
        (
            "EnableParentChecking",
            typeof(bool),
            typeof(GeneralListingItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                                      new PropertyChangedCallback(OnEnableParentCheckingChanged)
                                     )
        );

        /// <summary>
        /// Defaults to true, so checking or unchecking a node also sets every child to the same
        /// state unless this is turned off.
        /// </summary>
        public static DependencyProperty EnableChildCheckingProperty = DependencyProperty.Register
        (
            "EnableChildChecking",
            typeof(bool),
            typeof(GeneralListingItem),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                                      new PropertyChangedCallback(OnEnableChildCheckingChanged)
                                     )
        );

        //====================================
        #region Members
        private CheckBox m_CheckBox = null;
        private string m_Path;
        private string m_ContainingFolderPath;
        private string m_FileName;
        /// <summary>
        /// The check state that SetChecked and GetCheckedItems rely on, kept in step with the check
        /// box. It starts true, so a new item appears checked.
        /// </summary>
        private bool m_IsChecked = true;
        /// <summary>
        /// Registered with bubble routing, so an ancestor element can listen once for changes from
        /// any item beneath it.
        /// </summary>
        public static readonly RoutedEvent CheckedChangedEvent = EventManager.RegisterRoutedEvent("CheckedChanged", RoutingStrategy.Bubble, typeof(RoutedOldNewEventHandler), typeof(GeneralListingItem));
        //====================================
        #endregion
        //====================================

        #region Constructors
        //====================================
        public GeneralListingItem() : base()
        {
            // The check box must exist before any property callback runs, because OnLabelChanged
            // writes into it.
            InitCheckbox();
        }
        //====================================
        public GeneralListingItem(object content, string label)
        {
            InitCheckbox();
            // Contents and Label are set after InitCheckbox on purpose. If Label were set first,
            // OnLabelChanged would find no check box, and InitCheckbox does not copy the label, so
            // the header would stay blank.
            Contents = content;
            Label = label;
        }
        public GeneralListingItem(object content, string label, string filepath)
        {
            InitCheckbox();
            Contents = content;
            Label = label;
            // This only stores the path; FileName and ContainingFolderPath are not derived from
            // it.
            FilePath = filepath;
        }
        //====================================
        private void InitCheckbox()
        {
            // Clearing the header and unhooking any earlier box keeps a second call from leaving a
            // stale check box wired to SetChecked.
            Header = null;
            if (m_CheckBox != null)
            {
                m_CheckBox.Checked -= new RoutedEventHandler(m_CheckBox_Checked);
                m_CheckBox.Unchecked -= new RoutedEventHandler(m_CheckBox_Unchecked);
                m_CheckBox = null;
            }
            
            m_CheckBox = new CheckBox();
            m_CheckBox.Checked += new RoutedEventHandler(m_CheckBox_Checked);
            m_CheckBox.Unchecked += new RoutedEventHandler(m_CheckBox_Unchecked);
            m_CheckBox.Margin = new Thickness(3);
            // Handlers are attached before this assignment, so it fires Checked. SetChecked then
            // sees the box and m_IsChecked already agree and returns early, so creating an item
            // raises no CheckedChanged.
            m_CheckBox.IsChecked = IsChecked;
            Header = m_CheckBox;
        }
        //====================================
        #endregion
        //====================================

        #region Public Properties
        //====================================
        public Object Contents
        {
            get { return GetValue(ContentsProperty); }
            set { SetValue(ContentsProperty, value); }
        }
        //====================================
        private static void OnContentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeneralListingItem theItem = (GeneralListingItem)d;
        }
        //====================================
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        //====================================
        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeneralListingItem theItem = (GeneralListingItem)d;
            // Copies the new label into the check box. If the box does not exist yet, the change
            // is dropped here.
            if (theItem.m_CheckBox != null)
            {
                string n = (string)e.NewValue;
                theItem.m_CheckBox.Content = n;
            }
        }
        //====================================
        public bool IsActive
        {
            // A plain flag with no behaviour attached in this class.
            get;set;
        }
        //====================================
        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
        //====================================
        public string FilePath
        {
            get { return m_Path; }
            set { m_Path = value; }
        }
        //====================================
        public string ContainingFolderPath
        {
            get { return m_ContainingFolderPath; }
            set { m_ContainingFolderPath = value; }
        }
        //====================================
        public bool EnableParentChecking
        {
            get { return (bool)GetValue(EnableParentCheckingProperty); }
            set { SetValue(EnableParentCheckingProperty, value); }
        }
        //====================================
        private static void OnEnableParentCheckingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeneralListingItem theItem = (GeneralListingItem)d;
        }
        //====================================
        public bool EnableChildChecking
        {
            get { return (bool)GetValue(EnableChildCheckingProperty); }
            set { SetValue(EnableChildCheckingProperty, value); }
        }
        //====================================
        private static void OnEnableChildCheckingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeneralListingItem theItem = (GeneralListingItem)d;
        }
        //====================================
        public bool IsChecked
        {
            get { return m_IsChecked; }
            // The item passes itself as callingItem, so a programmatic change raises
            // CheckedChanged from this item, just as a click on the box does.
            set { SetChecked(value, this); }
        }
        //====================================
        #endregion
        //====================================

        #region Public Methods
        //====================================
        private void SetChecked(bool value, GeneralListingItem callingItem)
        {
            // This early exit ends re-entrant calls. Setting m_CheckBox.IsChecked below fires
            // Checked or Unchecked, which calls SetChecked again; that call finds both values
            // already equal and returns before spreading the change or raising the event a second
            // time.
            if (m_CheckBox != null && m_CheckBox.IsChecked == value && m_IsChecked == value)
            {
                return;
            }

            // The field is updated before the check box so the re-entrant call from the box's
            // event sees both values matching.
            if (m_IsChecked != value)
            {
                m_IsChecked = value;
            }
            if (m_CheckBox != null && m_CheckBox.IsChecked != value)
            {
                m_CheckBox.IsChecked = value;
            }

            //If we are allowing checking on parent nodes, then set the parent to the same value that this item is being set to
            if (EnableParentChecking && Parent != null && Parent.GetType() == typeof(GeneralListingItem)
                && (value || ((GeneralListingItem)Parent).GetCheckedItems().Count == 0))
            {
                ((GeneralListingItem)Parent).SetChecked(value, callingItem);
            }

            //If we have child items and we allow checking on child nodes, then set each of the children to the  value that this item is being set to.
            if (Items != null && Items.Count > 0 && EnableChildChecking)
            {
                // The foreach casts every entry in Items to GeneralListingItem, so the tree must
                // hold only these items.
                foreach (GeneralListingItem temp in Items)
                {
                    // Children receive the original callingItem, so they do not raise their own
                    // events. A child that spreads the change back up reaches this item, which
                    // already holds the value, and the early exit stops the loop.
                    temp.SetChecked(value, callingItem);
                }
            }

            if (callingItem == this)
            {
                // The old value is taken as the opposite of the new one, so checking raises
                // (false, true) and unchecking raises (true, false).
                RaiseCheckedChangedEvent(!value, value);
            }
        }
        //====================================
        public List<GeneralListingItem> GetCheckedItems(bool recursive)
        {
            // The recursion only descends into children that are checked themselves. With A
            // unchecked and its child B checked, B is not returned.
            List<GeneralListingItem> toReturn = new List<GeneralListingItem>();
            if (Items != null && Items.Count > 0)
            {
                foreach (GeneralListingItem temp in Items)
                {
                    if (temp.IsChecked)
                    {
                        toReturn.Add(temp);
                        if (recursive)
                        {
                            toReturn.AddRange(temp.GetCheckedItems(true));
                        }
                    }
                }
            }

            return toReturn;
        }
        //====================================
        public List<GeneralListingItem> GetCheckedItems()
        {
            // Looks at direct children only. SetChecked calls this on the parent to decide whether
            // an uncheck may spread upward.
            List<GeneralListingItem> toReturn = new List<GeneralListingItem>();
            if (Items != null && Items.Count > 0)
            {
                foreach (GeneralListingItem temp in Items)
                {
                    if (temp.IsChecked)
                    {
                        toReturn.Add(temp);
                    }
                }
            }

            return toReturn;
        }
        //====================================
        public bool ContentIsEmpty()
        {
            if (Contents == null)
            {
                return true;
            }

            return false;
        }
        //====================================
        public bool ContentIsString()
        {
            // An exact type match is required, so an instance of a derived type returns false.
            // ContentIsChart and ContentIsSubject test their types the same way.
            if (Contents != null && Contents.GetType() == typeof(string))
            {
                return true;
            }

            return false;
        }
        //====================================
        public bool ContentIsChart()
        {
            if (Contents != null && Contents.GetType() == typeof(Chart))
            {
                return true;
            }

            return false;
        }
        //====================================
        public bool ContentIsSubject()
        {
            if (Contents != null && Contents.GetType() == typeof(Subject))
            {
                return true;
            }

            return false;
        }
        //====================================
        public void ExpandDownward()
        {
            // Sets the whole subtree expanded, depth first. Every child must be a
            // GeneralListingItem.
            IsExpanded = true;
            if (Items != null && Items.Count > 0)
            {
                foreach (GeneralListingItem temp in Items)
                {
                    temp.ExpandDownward();
                }
            }
        }
        //====================================
        public void CollapseDownward()
        {
            // Mirrors ExpandDownward and collapses every node beneath this one.
            IsExpanded = false;
            if (Items != null && Items.Count > 0)
            {
                foreach (GeneralListingItem temp in Items)
                {
                    temp.CollapseDownward();
                }
            }
        }
        //====================================
        #endregion
        //====================================

        #region Private Methods
        //====================================
        void m_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // A click on the box enters SetChecked with this item as caller, so the event is
            // raised here.
            SetChecked(false, this);
        }
        //====================================
        void m_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetChecked(true, this);
        }
        //====================================
        private void RaiseCheckedChangedEvent(bool oldval, bool newval)
        {
            // The event is raised on this item and bubbles through its ancestors. Handlers receive
            // the old and new values in OldNewEventArgs.
            OldNewEventArgs e = new OldNewEventArgs(CheckedChangedEvent, oldval, newval);
            RaiseEvent(e);
        }
        //====================================
        #endregion
        //====================================
    }
}
