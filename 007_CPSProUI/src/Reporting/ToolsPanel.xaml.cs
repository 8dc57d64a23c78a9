/*
 * Builds the palette of report sections that can be inserted into a template and reports the
 * user's choice as a bubbling Insert routed event. At construction it walks section types in the
 * order ReportSectionFactory gives, keeps those marked with ReportSectionAttribute, groups them by
 * the attribute's Category, and turns each into a ReportingItem with a localized header and an
 * icon looked up from resources. Each category becomes an expanded Expander holding an
 * ItemsControl over its items. A button click carrying a ReportingItem in its Tag raises Insert
 * with that item as Source, which TemplateEditor.ToolsPanel_Insert reads back.
 */
using CPSProUI.ReportControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Reflection;

namespace CPSProUI.Reporting
{
    /// <summary>
    /// Interaction logic for ToolsPanel.xaml
    /// </summary>
    public partial class ToolsPanel : UserControl
    {
        public ToolsPanel()
        {
            this.InitializeComponent();

            // Enumerate the report sections and add them to the UI, grouped by category.
            Dictionary<string, List<ReportingItem>> categories = new Dictionary<string, List<ReportingItem>>();
            foreach (Type t in ReportSectionFactory.GetRegisteredSectionPluginTypesOrdered())
            {
                // inherit is true, so subclasses of a marked type are listed too; types without
                // the attribute are skipped, and only the first attribute found is used.
                object[] attribs = t.GetCustomAttributes(typeof(ReportSectionAttribute), true);
                if (attribs.Length == 0)
                {
                    continue;
                }

                ReportSectionAttribute rsa = attribs[0] as ReportSectionAttribute;
                if (!categories.ContainsKey(rsa.Category))
                {
                    categories.Add(rsa.Category, new List<ReportingItem>());
                }

                // Get the friendly name first...
                ReportingItem i = new ReportingItem(rsa.FullName);
                // The lookup key uses FullName, but the fallback used when no translation is found
                // uses Name, prefixed with i18n:.
                string friendlyName = CPSProUI.i18n.I18n.tr("cpsproi18n_reporting_section_" + rsa.FullName);
                if (friendlyName == null)
                {
                    friendlyName = "i18n:" + rsa.Name;
                }


                i.Header = friendlyName;
                // TryFindResource returns null for a missing key, and a resource that is not an
                // ImageSource also becomes null, leaving the item without an icon.
                object icon = this.TryFindResource(rsa.IconSource);
                
                i.IconSource = icon as ImageSource;
                // Items keep the factory's order within their category.
                categories[rsa.Category].Add(i);
            }

            foreach (var key in categories.Keys)
            {
                Expander e = new Expander();
                // Category headers use the same localization prefix and fallback as items, keyed
                // by the raw category name.
                string cat = CPSProUI.i18n.I18n.tr("cpsproi18n_reporting_section_" + key);
                if (cat == null)
                {
                    cat = "i18n:" + key;
                }
                e.Header = cat;
                e.IsExpanded = true;
                ItemsControl itemsControl = new ItemsControl();
                itemsControl.ItemsSource = categories[key];
                e.Content = itemsControl;
                this.theCategories.Children.Add(e);
            }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            CPSProUI.UIHelpers.ApplyScrollbarStyle(theScrollViewer, theScrollViewer);
        }

        public event RoutedEventHandler Insert
        {
            add { AddHandler(InsertEvent, value); }
            remove { RemoveHandler(InsertEvent, value); }
        }
        public static readonly RoutedEvent InsertEvent = EventManager.RegisterRoutedEvent("Insert", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToolsPanel));
        /// <summary>
        /// With Source set before raising, OriginalSource carries the same item, so handlers can
        /// read either.
        /// </summary>
        void RaiseInsertEvent(ReportingItem reportingItem)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ToolsPanel.InsertEvent);
            newEventArgs.Source = reportingItem;
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// Expects the clicked Button's Tag to hold the ReportingItem; any other sender or Tag is
        /// ignored.
        /// </summary>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null)
            {
                return;
            }

            ReportingItem i = b.Tag as ReportingItem;
            if (i == null)
            {
                return;
            }

            RaiseInsertEvent(i);
        }



    }
}
