/*
 * Lists the active subject's additional fields as selectable options. When the report is
 * generated, it writes the selected ones into a two-column table that replaces the field. The
 * constructor fills AdditionalItems from SubjectInfo. DetermineValidity reruns whenever the
 * allow-none box or an item check box changes, which keeps the warning panel and IsValid in step
 * with the selection. GenerateContent reads the selection back from theItemsList, not from
 * AdditionalItems.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CPSProUI.ReportControls.SubjectInfo
{
    /// <summary>
    /// A plugin for the report generation for the additional subject info.
    /// </summary>
    [ReportSection("SubjectInfo", "Additional", IconSource = "SubjectInformation", OrderIndex = 4)]
    public sealed partial class AdditionalSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Backing list for AdditionalItems; the select-all and select-none handlers change its
        /// items directly.
        /// </summary>
        private List<SelectableItem<AdditionalSubjectInfoProvider>> _additionalItems = new List<SelectableItem<AdditionalSubjectInfoProvider>>();

        /// <summary>
        /// Creates a new plugin instance.
        /// </summary>
        public AdditionalSectionPlugin()
        {
            InitializeComponent();

            bool areItemsAvailable = false;
            // With no SubjectInfo the list stays empty, so HasOptions ends up false and there is
            // nothing to choose.
            if (SubjectInfo != null)
            {
                AdditionalItems.Clear();
                var items = SubjectInfo.GetAdditionalFields();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        AdditionalItems.Add(new SelectableItem<AdditionalSubjectInfoProvider>(item));
                    }
                }
                areItemsAvailable = (AdditionalItems.Count > 0);
            }

            HasOptions = areItemsAvailable;
            SetTitle(I18n.tr("cpsproi18n_reporting_additional_section_title"));
            SetShortTitle(I18n.tr("cpsproi18n_reporting_additional_section_title_short"));
            // Runs once at construction so the warning panel and IsValid match the initial
            // selection before any check box event fires.
            DetermineValidity();
        }

        /// <summary>
        /// IsValid is true when at least one item is selected or the allow-none box is checked. The
        /// warning panel shows whenever nothing is selected, even when an empty selection is
        /// allowed.
        /// </summary>
        private void DetermineValidity()
        {
            List<SelectableItem<AdditionalSubjectInfoProvider>> selections = new List<SelectableItem<AdditionalSubjectInfoProvider>>();
            foreach (var item in AdditionalItems)
            {
                if (item.IsSelected)
                    selections.Add(item);
            }

            if (selections.Count == 0)
            {
                warningPanel.Visibility = Visibility.Visible;
            }
            else
            {
                warningPanel.Visibility = Visibility.Collapsed;
            }

            IsValid = ((selections.Count > 0) || (chkAllowNoItemsSelected.IsChecked.Value == true));
        }

        /// <summary>
        /// The options available.
        /// </summary>
        public List<SelectableItem<AdditionalSubjectInfoProvider>> AdditionalItems
        {
            get { return _additionalItems; }
        }

        /// <summary>
        /// Generates the content of the plugin into the specified context.
        /// </summary>
        /// <param name="ooContext"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            // Without an item list there is no selection to read, so the base class produces the
            // content instead.
            if (theItemsList.Items == null)
                return base.GenerateContent(ooContext, field);

            List<SelectableItem<AdditionalSubjectInfoProvider>> selections = new List<SelectableItem<AdditionalSubjectInfoProvider>>();
            foreach (var item in theItemsList.Items)
            {
                // Entries of any other type are skipped.
                var x = item as SelectableItem<AdditionalSubjectInfoProvider>;
                if ((x != null) && (x.IsSelected))
                    selections.Add(x);
            }

            // With no selection nothing is inserted, and the field is left as it is.
            if (selections.Count > 0)
            {
                int itemsCount = selections.Count;

                /* Create a 2 column table */
                OpenOfficeTable table = new OpenOfficeTable(ooContext, itemsCount + 1, 2);
                // Inserting with absorb set to true replaces the field's anchor range with the
                // table.
                field.getAnchor().getText().insertTextContent(field.getAnchor(), table.XTable, true);
                table.SetColumnPercentage(1, 0.33);
                table.SetMargins(1000, 1000);
                table.SetBackgroundColor(System.Windows.Media.Color.FromRgb(234, 234, 234));

                // Cells are addressed as (column, row) counting from 1, and row 1 is kept for the
                // heading. With 3 selections the table has 4 rows: items fill rows 2 to 4, with
                // the title in column 1 and the selected value in column 2.
                for (int i = 0; i < itemsCount; i++)
                {
                    table.SetCellText(1, i + 2, selections[i].Item.Title);
                    table.SetCellText(2, i + 2, selections[i].Item.SelectedItem); ;
                }

                // Row 1 is then styled as the heading: a darker gray back colour and black Arial
                // text of size 14, centered, holding the short section title.
                table.MergeCells(1, 1, 0, 1);

                ((table.XTable.getRows() as unoidl.com.sun.star.container.XIndexAccess).getByIndex(0).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
                unoidl.com.sun.star.text.XTextCursor textCursor = table.GetCellTextCursor(1, 1);
                OpenOfficeContext.ModifyTextCursor(textCursor, "Arial", 14);
                OpenOfficeContext.ModifyTextCursor(textCursor, System.Windows.Media.Colors.Black, true, true);
                OpenOfficeContext.ModifyTextCursorAlignment(textCursor, unoidl.com.sun.star.style.ParagraphAdjust.CENTER);
                textCursor.setString(I18n.tr("cpsproi18n_reporting_additional_section_title_short"));
            }

            return null;
        }

        private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }

        /// <summary>
        /// Only flips IsSelected; validity is recomputed by the check-box handlers, not here.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _additionalItems.Count; ++i)
            {
                _additionalItems[i].IsSelected = true;
            }
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _additionalItems.Count; ++i)
            {
                _additionalItems[i].IsSelected = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }
    }
}
