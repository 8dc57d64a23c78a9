/*
 * Stands in the section list to show an error text. SetErrorInformation fills both titles and the
 * message box. GenerateContent empties the report field's anchor so that nothing is written where
 * the field sat.
 */
using System.Windows.Controls;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.text;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using Prinonia.Core.Config;

namespace CPSProUI.ReportControls
{
	/// <summary>
	/// Interaction logic for ReportSectionPluginErrorWrapper.xaml
	/// </summary>
	public partial class ReportSectionPluginErrorWrapper : ReportSectionPluginBase
	{
		public ReportSectionPluginErrorWrapper()
		{
			InitializeComponent();

			HasOptions = true;
			SetUserDescription("");
		}
		public void SetErrorInformation(string title, string shortTitle, string errorInformation)
		{
			this.SetTitle(title);
			this.SetShortTitle(shortTitle);
			this.txtErrorDescription.Text = errorInformation;
		}

		public override object GenerateContent(CPSProUI.Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
		{
			// A missing field or context leaves the document untouched.
			if (field == null || ooContext == null)
				return null;
			
			// The UNO text field is also a text content, and setting its anchor range to an empty
			// string clears the field's place in the text.
			XTextRange anchor = ((XTextContent)field).getAnchor();
			anchor?.setString("");
				
			return null;
		}
	}
}
