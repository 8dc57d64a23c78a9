/*
 * A TreeView whose top-level entries are GeneralListingItem objects, with bulk check, uncheck,
 * expand and collapse helpers and a way to scroll to a given item. Only the top-level Items are
 * walked; ExpandDownward and CollapseDownward on each item carry the change further down.
 * Scrolling goes through a ScrollViewer found lazily in the control's visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CPSProUI
{
    public class GeneralListing : TreeView
    {
        public GeneralListing()
        {
        }

        #region Private Helper Methods
        private ScrollViewer m_scrollViewer;
        /// <summary>
        /// The viewer is looked up only once the control is loaded, as the first child of the first
        /// visual child, and is then cached. Before that, or if the lookup throws, the property
        /// returns null and callers skip scrolling.
        /// </summary>
        private ScrollViewer ScrollViewer
        {
            get
            {
                try
                {
                    if (m_scrollViewer == null && IsLoaded)
                    {
                        DependencyObject dep = VisualTreeHelper.GetChild(this, 0);
                        if (dep != null)
                            m_scrollViewer = VisualTreeHelper.GetChild(dep, 0) as ScrollViewer;
                    }
                }
                catch (System.Exception ) { }
                return m_scrollViewer;
            }
        }

        /// <summary>
        /// location is added to the current VerticalOffset and clamped to the range 0 to
        /// ScrollableHeight, and a location of exactly 0 scrolls nowhere. For example, with an
        /// offset of 100, a location of 50 and a ScrollableHeight of 120, the view scrolls to 120.
        /// </summary>
        private void ScrollToLocation(double location)
        {
            if ((ScrollViewer != null) && (Items != null) && Items.Count > 0)
            {

                double loc = 0;
                loc = location;

                if (loc != 0)
                {
                    loc += ScrollViewer.VerticalOffset;

                    if (loc < 0)
                        loc = 0;
                    else if (loc > ScrollViewer.ScrollableHeight)
                        loc = ScrollViewer.ScrollableHeight;

                    ScrollViewer.ScrollToVerticalOffset(loc);
                }
            }
        }
        #endregion

        #region Public Methods
        public void SelectAll()
        {
            foreach (var item in Items)
            {
                // The exact type match skips subclasses of GeneralListingItem as well as any other
                // item type.
                if (item.GetType() == typeof(GeneralListingItem))
                {
                    ((GeneralListingItem)item).IsChecked = true;
                }
            }
        }

        public void UnselectAll()
        {
            foreach (var item in Items)
            {
                if (item.GetType() == typeof(GeneralListingItem))
                {
                    ((GeneralListingItem)item).IsChecked = false;
                }
            }
        }

        public void ExpandAll()
        {
            foreach (var item in Items)
            {
                if (item.GetType() == typeof(GeneralListingItem))
                {
                    ((GeneralListingItem)item).ExpandDownward();
                }
            }
        }

        public void CollapseAll()
        {
            foreach (var item in Items)
            {
                if (item.GetType() == typeof(GeneralListingItem))
                {
                    ((GeneralListingItem)item).CollapseDownward();
                }
            }
        }

        /// <summary>
        /// Sums the ActualHeight of the visible items before theItem and scrolls by that amount;
        /// collapsed or hidden items add nothing. A null item, or one not in Items, causes no
        /// scroll.
        /// </summary>
        public void ScrollToItem(GeneralListingItem theItem)
        {
            if (theItem != null)
            {
                int i = 0;
                double top = 0.0;
                foreach (var item in Items)
                {
                    if (item == theItem)
                    {
                        ScrollToLocation(top);
                        break;
                    }
                    if (((GeneralListingItem)item).Visibility == Visibility.Visible)
                    {
                        top += ((GeneralListingItem)item).ActualHeight;
                    }
                    i++;
                }
            }
        }

        public System.Collections.Generic.List<GeneralListingItem> GetSelectedItems()
        {
            System.Collections.Generic.List<GeneralListingItem> theList = new List<GeneralListingItem>();
            // Every entry in Items must be a GeneralListingItem here, because each one is cast
            // without a type check. The returned list keeps the order of Items.
            foreach(var item in Items) {
                if(((GeneralListingItem)item).IsChecked) {
                    theList.Add((GeneralListingItem)item);
                }
            }
            return theList;
        }
        #endregion
    }
}
