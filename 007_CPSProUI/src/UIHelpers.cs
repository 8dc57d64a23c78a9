using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CPSProUI
{
    /// <summary>
    /// Utility Extensions for finding UI Elements
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// Walks upwards and returns the nearest ancestor of type T. The child itself is never
        /// tested. Returns null when the root is reached without a match.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child)
          where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }

        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;


            DependencyObject parent = null;
            // Content elements such as Run or Paragraph are not Visuals, so
            // VisualTreeHelper.GetParent cannot be used on them. They have to be walked through
            // the content and logical parents instead.
            ContentElement ce = child as ContentElement;

            if (ce != null)
            {
                // The content parent is tried first. The logical Parent of a
                // FrameworkContentElement is used only when there is no content parent.
                parent = ContentOperations.GetParent(ce);
                if (parent != null)
                    return parent;

                FrameworkContentElement fce = ce as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            // Every other element is walked up the visual tree, so template parts lead to their
            // templated host.
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Update (at minimum) these Targets/Values in the binding source
        /// Manually updates a bound value in a container/collection of other controls
        /// </summary>
        public static void UpdateBindingSources(DependencyObject obj, params DependencyProperty[] properties)
        {
            foreach (var prop in properties)
            {
                var binding = BindingOperations.GetBindingExpression(obj, prop);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
            // Recurses into every visual descendant, so bindings anywhere below obj on the given
            // properties are pushed to their sources, not only those on obj.
            var children = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < children; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                UpdateBindingSources(child, properties);
            }
        }

        /// <summary>
        /// Finds a control type at control coordinates.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point)
          where T : DependencyObject
        {
            // The point is in the coordinates of reference. The element that is hit counts as a
            // match itself before any ancestors are searched.
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null) return null;
            else if (element is T) return (T)element;
            else return TryFindParent<T>(element);
        }

        /// <summary>
        /// Resize the text to fit within the width given...
        /// </summary>
        /// <param name="parentContainer"></param>
        /// <param name="objectToAdjust"></param>
        /// <returns></returns>
        public static bool ShrinkFontSizeToFit(Panel parentContainer, TextBlock objectToAdjust)
        {
            double maxWidth = parentContainer.Width;
            // A Width or Height left unset is NaN. In that case the laid-out ActualWidth or
            // ActualHeight is used, which is 0 before layout.
            if (double.IsNaN(maxWidth)) maxWidth = parentContainer.ActualWidth;
            double maxHeight = parentContainer.Height;
            if (double.IsNaN(maxHeight)) maxHeight = parentContainer.ActualHeight;
            return ShrinkFontSizeToFit(new Size(maxWidth, maxHeight), objectToAdjust);
        }

        /// <summary>
        /// Resize the text to fit within the width given...
        /// </summary>
        /// <param name="availableSize"></param>
        /// <param name="objectToAdjust"></param>
        /// <returns></returns>
        public static bool ShrinkFontSizeToFit(Size availableSize, TextBlock objectToAdjust)
        {
            bool resized = false;
            Thickness margin = objectToAdjust.Margin;
            Thickness padding = objectToAdjust.Padding;

            // set up a shadow object to help calculate the required size
            var dummyTB = new TextBlock()
            {
                Margin = margin,
                Padding = padding,
                FontSize = objectToAdjust.FontSize,
                FontFamily = objectToAdjust.FontFamily,
                Text = objectToAdjust.Text
            };
            // The measuring TextBlock is never added to the tree. It copies the margin, padding,
            // font and text, so its desired width includes the margin and padding and can be
            // compared with the available width. Measuring is not limited in size.
            dummyTB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size desiredSize = dummyTB.DesiredSize;
            double width = desiredSize.Width;
            if (width > availableSize.Width)
            {
                //reduce the fonts size

                TransformGroup transformGroup = new TransformGroup();
                // Scales only horizontally. For example, text measured at 240 wide in a 180 wide
                // space gets a factor of 0.75, so the glyphs are squeezed sideways while the line
                // height stays the same.
                var xpct = availableSize.Width / width;
                transformGroup.Children.Add(new ScaleTransform(xpct, 1));
                // This replaces any LayoutTransform already on the element rather than adding to
                // it.
                objectToAdjust.LayoutTransform = transformGroup;

                // Each call where the text is too wide also lowers the font size by one point, on
                // top of the scale transform. Repeated calls keep making the text smaller.
                objectToAdjust.FontSize = objectToAdjust.FontSize - 1;

                resized = true;
            }

            return resized;
        }
        /// <summary>
        /// Depth-first, pre-order traversal of the logical tree. Non-DependencyObject children,
        /// such as plain strings, are skipped along with anything below them. A null root yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (var child in LogicalTreeHelper.GetChildren(depObj))
                {
                    var childDepObj = child as DependencyObject;
                    if (childDepObj != null)
                    {
                        if (childDepObj is T)
                        {
                            yield return (T)childDepObj;
                        }
                        foreach (T childOfChild in FindLogicalChildren<T>(childDepObj))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first match in logical-tree pre-order, or null.
        /// </summary>
        public static T FindLogicalChild<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            // Because the enumeration is lazy, any exception during the walk happens inside the
            // loop and is swallowed here, and the result is null.
            try
            {
                IEnumerable<T> items = FindLogicalChildren<T>(depObj);
                if (items != null)
                {
                    foreach (T child in items)
                    {
                        return child;
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Search for a child element in a DependencyObject (DataBindings, For Each, List Detail, etc...)
        /// </summary> 
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj != null)
            {
                // The visual tree only holds template children after the template has been
                // applied. Before the element is loaded this may find nothing.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is DependencyObject)
                    {
                        var childDepObj = child as DependencyObject;
                        if (childDepObj is T)
                        {
                            yield return (T)childDepObj;
                        }
                        foreach (T childOfChildIsT in FindVisualChildren<T>(child))
                        {
                            yield return childOfChildIsT;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search for first occurence of a visual child by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            try
            {
                IEnumerable<T> items = FindVisualChildren<T>(depObj);
                if (items != null)
                {
                    foreach (T child in items)
                    {
                        if (child != null)
                            return child;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Clears all children of a particular visual element
        /// useful for list detail/item select type container elements
        /// </summary>
        /// <param name="containerElementToClear"></param>
        public static void ClearChildrenOfContainerElement(object containerElementToClear)
        {
            if (containerElementToClear is Panel panel)
            {
                panel.Children?.Clear();
            }
        }

        /// <summary>
        /// When this method is applied to a control, it will look for any vertical/horizontal scrollbar in the
        /// control (eg., listview, datagrid, or explicity asked for a ScrollViewer) and then bind the vertical and horizontal scrollbars to
        /// use that controls specified 'resource template' values, which must have been setup in the current window for this to work.
        /// 
        /// This is a sort of 'global' way to set the style of the scrollbars, particularly useful in datagrids in side of
        /// various extended controls...
        /// </summary>
        /// <param name="theControl"></param>
        /// <param name="context"></param>
        public static void ApplyScrollbarStyle(Control theControl, Control context)
        {
            try
            {
                ScrollViewer sv = null;
                // The types are compared exactly, so subclasses of ScrollViewer, ScrollBar,
                // TreeView, ListView or ListBox fall through to the DataGrid branch.
                if (theControl.GetType() == typeof(ScrollViewer))
                {//ScrollViewer object..
                    sv = (ScrollViewer)theControl;
                }
                else if (theControl.GetType() == typeof(System.Windows.Controls.Primitives.ScrollBar))
                {
                    ScrollBar rs = theControl as ScrollBar;
                    if (rs.Orientation == Orientation.Horizontal)
                        rs.Template = (ControlTemplate)context.FindResource("HorizontalScrollBar");
                    else if (rs.Orientation == Orientation.Vertical)
                        rs.Template = (ControlTemplate)context.FindResource("VerticalScrollBar");
                }
                else if (theControl.GetType() == typeof(TreeView))
                {
                    // These names have to match the part names in the application's own control
                    // templates. If a name is not found, sv stays null and nothing is styled.
                    sv = theControl.Template.FindName("_tv_scrollviewer_", theControl) as ScrollViewer;
                }
                else if (theControl.GetType() == typeof(ListView))
                {
                    sv = theControl.Template.FindName("_lv_scrollviewer_", theControl) as ScrollViewer;
                }
                else if (theControl.GetType() == typeof(ListBox))
                {
                    // A ListBox has no named part. Its first ScrollViewer is found by walking the
                    // tree, which applies templates along the way.
                    sv = (GetDescendantByType(theControl, typeof(ScrollViewer))) as ScrollViewer;
                }
                else
                { //assume DataGrid or DataGridPaged....
                    sv = theControl.Template.FindName("DG_ScrollViewer", theControl) as ScrollViewer;
                }
                if (sv != null)
                {
                    // Before loading, the ScrollViewer template has not been applied, so its PART_
                    // scroll bars cannot be found yet. Styling is deferred to the Loaded handler.
                    if (!sv.IsLoaded)
                    {
                        sv.Loaded += scrollviewer_Loaded;
                    }
                    else
                    {
                        ScrollBar vsb = (ScrollBar)sv.Template.FindName("PART_VerticalScrollBar", sv);
                        ScrollBar hsb = (ScrollBar)sv.Template.FindName("PART_HorizontalScrollBar", sv);
                        if (vsb != null)
                        {
                            vsb.Template = (ControlTemplate)context.FindResource("VerticalScrollBar");
                        }
                        if (hsb != null)
                        {
                            hsb.Template = (ControlTemplate)context.FindResource("HorizontalScrollBar");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. A missing "VerticalScrollBar" or
                // "HorizontalScrollBar" resource makes FindResource throw, and that ends up here.
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Companion Method for ApplyScrollbarStyle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void scrollviewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(ScrollViewer))
            {
                ScrollViewer sv = (ScrollViewer)sender;
                // Unsubscribes first so the templates are applied only once, even though Loaded
                // can fire again when the element is re-attached.
                sv.Loaded -= scrollviewer_Loaded;
                ScrollBar vsb = (ScrollBar)sv.Template.FindName("PART_VerticalScrollBar", sv);
                ScrollBar hsb = (ScrollBar)sv.Template.FindName("PART_HorizontalScrollBar", sv);
                if (vsb != null)
                {
                    // Resources are looked up from the ScrollViewer, not from the context control
                    // passed to ApplyScrollbarStyle, so the templates must be reachable from sv.
                    vsb.Template = (ControlTemplate)sv.FindResource("VerticalScrollBar");
                }
                if (hsb != null)
                {
                    hsb.Template = (ControlTemplate)sv.FindResource("HorizontalScrollBar");
                }
            }
        }

        /// <summary>
        /// Recursive method that takes a visual element as an argument and tries to
        /// find the element by type.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            // Matches the exact type only, not derived types. The element itself is checked before
            // its children.
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }
            return foundElement;
        }

        public static string GetComboBoxSelectedValue(ComboBox thebox)
        {
            if (thebox == null || thebox.SelectedItem == null) return null;
            if (thebox.SelectedItem is Providers.ITypeProviderItem)
            {
                // Items that expose a provider get their string form through the provider's
                // ConvertBack, not through ToString.
                return (thebox.SelectedItem as Providers.ITypeProviderItem).Provider.ConvertBack(thebox.SelectedItem, typeof(string), null, null) as string;
            }
            else if (thebox.SelectedItem is ComboBoxItem)
            {
                // For a ComboBoxItem this gives null when the Content is not a string.
                return (thebox.SelectedItem as ComboBoxItem).Content as string;
            }
            else
            {
                return thebox.SelectedItem.ToString();
            }
        }

        public static bool IsComboBoxSelectedValueNull(ComboBox thebox)
        {
            if (thebox == null || thebox.SelectedItem == null) return true;
            // A ComboBoxItem is tested by its Content. Any other kind of item is tested itself.
            object content = thebox.SelectedItem is ComboBoxItem ? ((ComboBoxItem)thebox.SelectedItem).Content : thebox.SelectedItem;
            if (content == null) return true;
            string theval = content.ToString();
            if (theval == null || theval == "") return true;
            return false;
        }

        /// <summary>
        /// If enabled, will drop down the attached combo box to display its options. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool AttemptComboBoxAutoDrop(object sender, KeyboardFocusChangedEventArgs e)
        {
            //drop down the combo box on focus event
            if (sender != null && sender.GetType() == typeof(ComboBox))
            {
                ComboBox thebox = sender as ComboBox;
                // Opens the list only when the box itself is the event source, so focus arriving
                // from a child inside the box does not reopen it. Already-open lists are left
                // alone.
                if (thebox.IsEnabled && thebox.Visibility == Visibility.Visible && !thebox.IsDropDownOpen &&
                    e.Source != null && e.Source == thebox && ParentTreeIsEnabled(thebox)
                    )
                {
                    thebox.IsDropDownOpen = true;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same checks as the keyboard-focus overload, for routed events such as GotFocus.
        /// </summary>
        public static bool AttemptComboBoxAutoDrop(object sender, RoutedEventArgs e)
        {
            //drop down the combo box on focus event
            if (sender != null && sender.GetType() == typeof(ComboBox))
            {
                ComboBox thebox = sender as ComboBox;
                if (thebox.IsEnabled && thebox.Visibility == Visibility.Visible && !thebox.IsDropDownOpen &&
                    e.Source != null && e.Source == thebox && ParentTreeIsEnabled(thebox)
                    )
                {
                    thebox.IsDropDownOpen = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the logical Parent only. Elements without a logical parent, or whose parent is
        /// not a FrameworkElement, count as enabled.
        /// </summary>
        private static bool ParentTreeIsEnabled(FrameworkElement curElement)
        {
            if (curElement != null && curElement.Parent != null && curElement.Parent is FrameworkElement)
            {
                FrameworkElement given = (FrameworkElement)curElement.Parent;
                // The result depends only on the immediate parent being visible and enabled.
                if (given.Visibility == Visibility.Visible &&
                    given.IsEnabled
                    )
                {
                    ParentTreeIsEnabled(given);
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
