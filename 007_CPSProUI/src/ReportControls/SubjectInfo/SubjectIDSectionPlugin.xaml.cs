/*
 * Builds the "SubjectID" report section, which has no options and replaces the field's anchor text
 * with the subject's ID.
 */
using CPSProUI.Providers;

namespace CPSProUI.ReportControls.SubjectInfo
{
	[ReportSection(
		"SubjectInfo",
		"SubjectID",
		IconSource = "SubjectInformation",
		OrderIndex = 2)]
	public sealed partial class SubjectIDSectionPlugin : ReportSectionPluginBase
	{
		public SubjectIDSectionPlugin()
			: base()
		{
			InitializeComponent();

			HasOptions = false;
			
			SetTitle("Subject ID");
			SetShortTitle("Subject ID");
		}

		/// <summary>
		/// Returns null without writing when the field or context is null; otherwise the text at
		/// the field's anchor is replaced with SubjectInfo.ID.
		/// </summary>
		public override object GenerateContent(Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
		{
            if (field == null || ooContext == null) return null;

            var textFieldRange						= field.getAnchor();
			var test = textFieldRange.getString();
            if (textFieldRange != null)
				textFieldRange.setString(SubjectInfo.ID);
            var test2 = textFieldRange.getString();
            return null;
		}
	}
}
