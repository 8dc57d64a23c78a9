/*
 * Builds the "FullName" report section, which has no options and replaces the field's anchor text
 * with the subject's full name.
 */
using CPSProUI.Providers;
using System;
using System.Windows.Controls;
using unoidl.com.sun.star.beans;

namespace CPSProUI.ReportControls.SubjectInfo
{
	[ReportSection(
		"SubjectInfo",
		"FullName",
		IconSource = "SubjectInformation",
		OrderIndex = 1)]
	public sealed partial class FullNameSectionPlugin : ReportSectionPluginBase
	{
		/// <summary>
		/// Writes a console message when the type is first used.
		/// </summary>
		static FullNameSectionPlugin()
		{
			Console.WriteLine("FullNameSectionPlugin.StaticConstructor Invoked");
		}

		public FullNameSectionPlugin()
			: base()
		{
			InitializeComponent();

			HasOptions = false;
			
			SetTitle("Subject Name");
			SetShortTitle("Subject Name");
		}

		/// <summary>
		/// Returns null without writing when the field or context is null, and writes nothing when
		/// the field has no anchor.
		/// </summary>
		public override object GenerateContent(Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
		{
            if (field == null || ooContext == null) return null;

            var textFieldRange						= field.getAnchor();
			if (textFieldRange != null)
				textFieldRange.setString(SubjectInfo.FullName);
            
			return null;
		}
	}
}
