/*
 * Builds the "Bio" report section, which lets the user pick which of the active subject's
 * biographical items go into the report and then writes them as a two-column label/value table.
 * The static ItemProxies map is shared by three parts: the constructor uses it to pick items from
 * the subject, GenerateContent uses it to find each label's translation key and the
 * SubjectProvider property that supplies the value, and BioItemNameTranslator uses it to show
 * translated item names in the UI. The selection checkboxes and the allow-none checkbox call
 * DetermineValidity, which sets the warning panel and IsValid.
 */
using CPSCore.CPS;
using CPSProUI.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CPSProUI.i18n;

namespace CPSProUI.ReportControls.SubjectInfo
{
	[ReportSection(
		"SubjectInfo",
		"Bio",
		IconSource = "SubjectInformation",
		OrderIndex = 3)]
	public sealed partial class BioSectionPlugin : ReportSectionPluginBase
	{
		/// <summary>
		/// Pairs a translation key for a row label with the SubjectProvider property that
		/// GenerateContent reads by reflection to get the row value.
		/// </summary>
		public class ItemProxy
		{
			public ItemProxy(string i18nKey, string providerPropertyName)
			{
				I18nKey = i18nKey;
				// GetProperty returns null when SubjectProvider has no public property with this
				// name, so each provider name in the static constructor must match an existing
				// property.
				PropertyInfo = typeof(SubjectProvider).GetProperty(providerPropertyName);
			}

			public string I18nKey { get; private set; }
			public PropertyInfo PropertyInfo { get; private set; }
		}

		/// <summary>
		/// Keys must match SubjectInformationItem.Name values, ignoring case, because GenerateContent
		/// indexes this dictionary with the item name and throws KeyNotFoundException on any other
		/// name.
		/// </summary>
		public static Dictionary<String, ItemProxy> ItemProxies;

		static BioSectionPlugin()
		{
			// The case-insensitive comparer lets a lookup with "dateofbirth" find the
			// "DateOfBirth" entry.
			ItemProxies = new Dictionary<String, ItemProxy>(StringComparer.CurrentCultureIgnoreCase);
			ItemProxies.Add("FirstName", new ItemProxy("cpsproi18n_biosection__firstname",   "FirstName"));
			ItemProxies.Add("MiddleName", new ItemProxy("cpsproi18n_biosection__middlename", "MiddleName"));
			ItemProxies.Add("LastName", new ItemProxy("cpsproi18n_biosection__lastname",     "LastName"));
			ItemProxies.Add("SSN", new ItemProxy("cpsproi18n_biosection__ssn",               "SSN"));
			ItemProxies.Add("DateOfBirth", new ItemProxy("cpsproi18n_biosection__dob",       "DateOfBirth"));
			ItemProxies.Add("Age", new ItemProxy("cpsproi18n_biosection__age",               "Age"));
			ItemProxies.Add("MaritalStatus", new ItemProxy("cpsproi18n_biosection__maritalstatus", "MaritalStatus"));
			ItemProxies.Add("Sex", new ItemProxy("cpsproi18n_biosection__sex",               "Sex"));

			// The list-valued items below map to provider properties that give only the first
			// entry, so each of them fills one table row.
			ItemProxies.Add("Street-Addresses",	new ItemProxy("cpsproi18n_biosection__address",     "FirstAddressString"));
			ItemProxies.Add("PhoneNumbers",	new ItemProxy("cpsproi18n_biosection__phone",			    "FirstPhoneNumber"));
			ItemProxies.Add("Emails",	new ItemProxy("cpsproi18n_biosection__email",				    "FirstEmail"));
			ItemProxies.Add("Ethnicities",	new ItemProxy("cpsproi18n_biosection__ethnicity",		    "FirstEthnicity"));
			ItemProxies.Add("Educations",	new ItemProxy("cpsproi18n_biosection__education",		    "FirstEducation"));
			ItemProxies.Add("Citizenships",	new ItemProxy("cpsproi18n_biosection__citizenship",		    "FirstCitizenship"));
		}
        
        private SexTypesProvider _sexTypesProvider;
        private MaritalTypesProvider _maritalTypesProvider;

		private ObservableCollection<SelectableItem<SubjectInformationItem>> _items = new ObservableCollection<SelectableItem<SubjectInformationItem>>();
        
		public BioSectionPlugin()
		{
            // Both type providers are filled here because GenerateContent later uses them to
            // translate the stored marital status and sex values.
            _sexTypesProvider = new SexTypesProvider(this.InfoTypes);
            _sexTypesProvider.FillTypes();

            _maritalTypesProvider = new MaritalTypesProvider(this.InfoTypes);
            _maritalTypesProvider.FillTypes();

			InitializeComponent();
			SetTitle("Subject Biographical Information");
			SetShortTitle("Subject Bio");

			Subject theSubject			 = SubjectProvider.ActiveSubject.Subject;
			// The options panel is enabled only when the subject has at least one information
			// item.
			HasOptions					 = theSubject.InformationItemsCount > 0;

			Items.Clear();
			// Each key adds at most one item, because the inner loops stop at the first subject
			// item whose name matches without regard to case.
			foreach (string itemName in ItemProxies.Keys)
			{
				ItemProxy proxy = ItemProxies[itemName];
				// The subject does not store Age as an item, so a root "Age" item is created and
				// added only when the subject has a DateOfBirth item.
				if (itemName == "Age")
				{
					foreach (SubjectInformationItem item in theSubject.InformationItems)
						if (String.Compare(item.Name, "DateOfBirth", true) == 0)
						{
							Items.Add(new SelectableItem<SubjectInformationItem>(SubjectInformationItem.CreateRoot(InfoTypes, "Age", "string", "0", true) as SubjectInformationItem));
							break;
						}
				}
				else
				{
					foreach (SubjectInformationItem item in theSubject.InformationItems)
						if (String.Compare(item.Name, itemName, true) == 0)
						{
							Items.Add(new SelectableItem<SubjectInformationItem>(item));
							break;
						}
				}
			}

			// Sets the warning panel and IsValid for the items just loaded.
			DetermineValidity();
		}

		/// <summary>
		/// Counts the selected items, shows the warning panel when the count is zero, and sets
		/// IsValid to true when at least one item is selected or the allow-none checkbox is
		/// checked.
		/// </summary>
		private void DetermineValidity()
		{
			List<SelectableItem<SubjectInformationItem>> itemList = new List<SelectableItem<SubjectInformationItem>>();
			foreach (SelectableItem<SubjectInformationItem> item in Items)
				if (item.IsSelected) itemList.Add(item);

			if (itemList.Count == 0) warningPanel.Visibility   = System.Windows.Visibility.Visible;
			else warningPanel.Visibility					   = System.Windows.Visibility.Hidden;
			IsValid											   = (itemList.Count > 0) || chkAllowNoItemsSelected.IsChecked.Value;
		}

		private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
		{
			DetermineValidity();
		}

		public ObservableCollection<SelectableItem<SubjectInformationItem>> Items
		{
			get { return _items; }
		}

		public override object GenerateContent(Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
		{
			if (field == null || ooContext == null) return null;

			List<SelectableItem<SubjectInformationItem>> itemList = new List<SelectableItem<SubjectInformationItem>>();
			foreach (SelectableItem<SubjectInformationItem> item in Items)
				if (item.IsSelected) itemList.Add(item);

			// One extra row holds the header, so 3 selected items give a 4-row table with the
			// header in row 1 and the items in rows 2 to 4.
			int numRows						   = itemList.Count + 1;
			Reporting.OpenOfficeTable theTable = new Reporting.OpenOfficeTable(ooContext, numRows, 2);
			theTable.AllowSplit				   = false;

			// The table is inserted at the field's anchor, and passing true as the last argument
			// replaces the anchor's content.
			field.getAnchor().getText().insertTextContent(field.getAnchor(), theTable.XTable, true);
            theTable.SetColumnPercentage(1,0.33).MergeCells(1, 1, 0, 1);
			theTable.SetBackgroundColor(System.Windows.Media.Color.FromRgb(234, 234, 234));
			theTable.SetMargins(1000, 1000);
			
            // The first row is shaded darker than the light gray table background so that it
            // stands out as a header.
            object row1 = (theTable.XTable.getRows() as unoidl.com.sun.star.container.XIndexAccess).getByIndex(0).Value;
            (row1 as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xB0B0B0));

			// The header text is written in Arial 14 into row 1, and the item rows start at row 2.
			int currentRow								 = 1;
			unoidl.com.sun.star.text.XTextCursor cursor  = theTable.GetCellTextCursor(1, currentRow);
			Reporting.OpenOfficeContext.ModifyTextCursor(cursor, fontname: "Arial", fontHeight: 14);
			Reporting.OpenOfficeContext.ModifyTextCursor(cursor, System.Windows.Media.Colors.Black, true, true);
			Reporting.OpenOfficeContext.ModifyTextCursorAlignment(cursor, unoidl.com.sun.star.style.ParagraphAdjust.LEFT);
			cursor.setString("Biographical Information");
			currentRow++;

			var activeSubject = SubjectProvider.ActiveSubject;
			foreach (SelectableItem<SubjectInformationItem> item in itemList)
			{
				// An item name that is not a key in ItemProxies throws KeyNotFoundException here.
				ItemProxy proxy = ItemProxies[item.Item.Name];
				string label    = i18n.I18n.tr(proxy.I18nKey);
				// The value is read by reflection from the active subject through the property
				// named in the item's proxy.
				string value    = proxy.PropertyInfo.GetValue(activeSubject, null).ToString();
				
                // Marital status and sex are stored as type values, so they are translated before
                // they are shown.
                if (proxy.I18nKey == "cpsproi18n_biosection__maritalstatus")
                    value = _maritalTypesProvider.GetI18n(value);
                else if (proxy.I18nKey == "cpsproi18n_biosection__sex")
                    value = _sexTypesProvider.GetI18n(value);

				PopulateNameValuePair(theTable, currentRow, label, value);
				currentRow++;
			}

			return null;
		}
		
		private void btnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < Items.Count; i++)
				Items[i].IsSelected = true;
		}

		private void btnSelectNone_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < Items.Count; i++)
				Items[i].IsSelected = false;
		}

		private void PopulateNameValuePair(Reporting.OpenOfficeTable table, int row, string name, string value)
		{
			table.SetCellText(1, row, name);
			table.SetCellText(2, row, value);
		}

		/// <summary>
		/// Clears the selection of the listed items, matching names with exact case, and leaves the
		/// other items, such as Age, MaritalStatus and Sex, as they are.
		/// </summary>
		private void btnUnselectPersonalInfo_Click(object sender, RoutedEventArgs e)
		{
			foreach (SelectableItem<SubjectInformationItem> subItem in Items)
			{
				switch (subItem.Item.Name)
				{
					case "FirstName":
					case "MiddleName":
					case "LastName":
					case "DateOfBirth":
					case "SSN":
					case "PhoneNumbers":
					case "Emails":
					case "Street-Addresses":
                        subItem.IsSelected = false;
						break;
				}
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
    
	/// <summary>
	/// Gives the translated display name for an item name: it tries a direct dictionary lookup
	/// first, then compares the name with each key without regard to case, and returns "Unknown
	/// Item" when neither matches.
	/// </summary>
	public class BioItemNameTranslator : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (BioSectionPlugin.ItemProxies.ContainsKey((string)value))
				return i18n.I18n.tr(BioSectionPlugin.ItemProxies[((string)value)].I18nKey);

			foreach (String key in BioSectionPlugin.ItemProxies.Keys)
				if (string.Compare(key, (string)value, true) == 0) return i18n.I18n.tr(BioSectionPlugin.ItemProxies[key].I18nKey);

			return "Unknown Item";
		}

		/// <summary>
		/// The binding is one-way only, so converting back always throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
