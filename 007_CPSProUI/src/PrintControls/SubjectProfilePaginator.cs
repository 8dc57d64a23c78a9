/*
 * Turns a list of subjects into a printable FlowDocument. Every table, row, header and section
 * break is cloned from a keyed template in a XAML resource dictionary. GetResource round-trips a
 * template through XAML text and fills numbered placeholders with escaped arguments, while
 * GetRtfResource clones a template and loads RTF into its rich text box. GenerateReport stacks a
 * header, then for each subject a biography table and one summary table per non-empty data
 * section, with a section break after each.
 */
namespace CPSProUI.PrintControls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing.Printing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Markup;
	using System.Windows.Media;
	using CPSProUI.Providers;
	using CPSProUI.i18n;

	public class SubjectProfilePaginator
	{
		private IEnumerable<SubjectProvider> m_Subjects;
		protected Thickness m_Margins = new Thickness(0);
		protected FrameworkContentElement _resources;
		protected Size m_PrintableArea;
		/// <summary>
		/// Counter appended to rich text box names so each cloned box gets a distinct name. It
		/// grows with every GetRtfResource call on this instance.
		/// </summary>
		protected int rtfnameindex;
		public SubjectProfilePaginator(IEnumerable<SubjectProvider> subjects, Size printableArea, Thickness
			 margins)
		{
			m_Subjects = subjects;
			m_Margins = margins;
			this.m_PrintableArea = printableArea;
			_resources = new FrameworkContentElement();
			Uri source = new Uri("PrintControls\\SubjectProfilePrintStyles.xaml",
				 UriKind.Relative);
			_resources.Resources.Source = source;
		}

		/// <summary>
		/// Serialising and reloading the template yields a fresh element on every call. This lets
		/// one template be added to the document many times, since a flow element can have only one
		/// parent.
		/// </summary>
		protected FrameworkContentElement GetResource(string key,
			 params object[] p)
		{
			FrameworkContentElement curContent = (FrameworkContentElement)_resources.FindResource(key);
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				XamlWriter.Save(curContent, ms);
				ms.Flush();
				// GetBuffer can return more bytes than were written, so the length is trimmed to
				// the position and passed explicitly when decoding.
				ms.SetLength(ms.Position);
				ms.Seek(0,
					 System.IO.SeekOrigin.Begin);
				String xaml = Encoding.UTF8.GetString(ms.GetBuffer(),
					 0, (int)ms.Length);
				// replace format items with arguments
				if (p != null || p.Length != 0)
				{
					// A placeholder written as an XML comment is replaced whole, comment markers
					// included, so the argument ends up as text where the comment stood. Bare %N%
					// forms are handled afterwards. For p = {"Age", "A&B"}, <!-- %1% --> becomes
					// A&amp;B.
					Regex r = new Regex(@"<!-- %(\d+)% -->",
						 RegexOptions.Compiled);
					xaml = r.Replace(xaml,
						(Match match) =>
						{
							int index = 0;
							if (int.TryParse(match.Groups[1].Value,
								out index))
							{
								// An index beyond p or a null argument becomes empty text. Digits
								// too long for an int fail TryParse and also give empty text.
								if (index >= p.Length || p[index] ==
									null)
									return string.Empty;
								// SecurityElement.Escape turns <, >, &, quotes and apostrophes
								// into XML entities, so argument text cannot break the markup.
								return System.Security.SecurityElement.Escape(p[index].ToString());
							}
							else
								return string.Empty;
						});
					Regex r2 = new Regex(@"%(\d+)%",
						 RegexOptions.Compiled);
					xaml = r2.Replace(xaml,
						(Match match) =>
						{
							int index = 0;
							if (int.TryParse(match.Groups[1].Value,
								out index))
							{
								if (index >= p.Length || p[index] == null)
									return string.Empty;
								return System.Security.SecurityElement.Escape(p[index].ToString());
							}
							else
								return string.Empty;
						});
				}
				ms.Seek(0,
					 System.IO.SeekOrigin.Begin);
				using (System.IO.StreamWriter sw = new
					 System.IO.StreamWriter(ms, Encoding.UTF8))
				{
					sw.Write(xaml);
					sw.Flush();
					// The edited XAML is written over the same stream from the start, and
					// SetLength cuts off the old bytes when the new text is shorter.
					ms.SetLength(ms.Position);
					ms.Seek(0,
						 System.IO.SeekOrigin.Begin);
					// Loading must happen inside the writer's using block, because disposing the
					// StreamWriter also closes the stream.
					curContent = (FrameworkContentElement)XamlReader.Load(ms);
				}
			}
			return curContent;
		}

		protected FrameworkContentElement GetRtfResource(string key,
			 string rtfvalue)
		{
			MemoryStream ms = new MemoryStream();
			XamlWriter.Save((FrameworkContentElement)_resources.FindResource(key), ms);
			ms.Flush();
			ms.SetLength(ms.Position);
			ms.Seek(0,
				 SeekOrigin.Begin);
			String xaml = Encoding.UTF8.GetString(ms.GetBuffer(),
				 0, (int)ms.Length);
			byte[] xaml_b = Encoding.UTF8.GetBytes(xaml);
			ms.Write(xaml_b,
				 0, xaml_b.Length);
			ms.Flush();
			ms.SetLength(ms.Position);
			ms.Seek(0,
				 SeekOrigin.Begin);
			FrameworkContentElement curContent = (FrameworkContentElement)XamlReader.Load(ms);

			BindableRichTextBox btn = curContent.FindName("theRichTextBox")
				 as BindableRichTextBox;
			if (btn != null)
			{
				btn.Rtf = rtfvalue;
			}
			// Appends the running counter, so the first box becomes theRichTextBox0 and the next
			// theRichTextBox1.
			String name = String.Format("{0}{1}",
				 btn.Name, rtfnameindex++);
			btn.Name = name;
			// White backgrounds and zero padding, margins and borders let the RTF print flush with
			// the table around it.
			btn.Document.Background = Brushes.White;
			btn.Document.IsEnabled = true;
			btn.Document.PagePadding = new Thickness(0);
			btn.BorderThickness = new Thickness(0);
			btn.Background = Brushes.White;
			btn.Padding = new Thickness(0);
			btn.Margin = new Thickness(0);
			btn.Document.OverridesDefaultStyle = true;
			ms.Close();
			ms.Dispose();
			return curContent;
		}

		private Table GetSubjectBioTable(SubjectProvider curSubject)
		{
			// A null subject yields the bare template table with no rows. Otherwise each
			// biographical pair becomes one row, with its key and value filling placeholders 0 and
			// 1.
			Table table = (Table)GetResource("spXSubjectBioTable");
			if (curSubject != null)
			{
				List<string[]> bios =
					curSubject.GetBiographicalKeyValuePairs();
				if (bios != null)
				{
					foreach (string[] bio in bios)
					{
						table.RowGroups[0].Rows.Add((TableRow)GetResource("spXSubjectBioTableRow",
							 new object[] { bio[0], bio[1] }));
					}
				}
			}
			return table;
		}

		private Table GetSubjectAdditionalBioTable(SubjectProvider
			 curSubject)

		{
			Table table = (Table)GetResource("spXSubjectAdditionalBioTable");
			if (curSubject != null)
			{
				List<string[]> bios =
					curSubject.GetAdditionalBiographicalKeyValuePairs();
				if (bios != null && bios.Count > 0)
				{
					foreach (string[] bio in bios)
					{
						table.RowGroups[0].Rows.Add((TableRow)GetResource("spXSubjectAdditionalBioTableRow",
							 new object[] { bio[0], bio[1] }));
					}
				}
				else
				{
					// With no additional pairs there is no table at all, and the container then
					// leaves out the second cell. A null subject still gets the empty template.
					return null;
				}
			}
			return table;
		}

		private Table GetSubjectBioContainerTable(SubjectProvider curSubject)
		{
			Table bio = GetSubjectBioTable(curSubject);
			Table additionalinfo = GetSubjectAdditionalBioTable(curSubject);
			Table table = (Table)GetResource("spXSubjectBioContainerTable");
			TableRow curRow = (TableRow)GetResource("spXSubjectBioContainerTableRow");
			// The biography table and the optional additional table sit side by side as cells of a
			// single row.
			TableCell bioTableCell = new TableCell(bio);
			curRow.Cells.Add(bioTableCell);
			if (additionalinfo != null)
			{
				TableCell additionalinfoTableCell =
					new TableCell(additionalinfo);
				curRow.Cells.Add(additionalinfoTableCell);
			}
			table.RowGroups[0].Rows.Add(curRow);
			return table;
		}

		private Table GetSubjectSummaryTable(SubjectDataSectionProvider curDataSection)
		{
			Table table = (Table)GetResource("spXSubjectSummaryTable",
				 new object[] { curDataSection.TranslatedTitle });
			// add in the special 'keyvaluepairs' manually
			if (curDataSection != null &&
				 curDataSection.GetDataItemKeyValuePairs() != null && curDataSection.GetDataItemKeyValuePairs().Count > 0)
			{
				// Each key/value pair adds two rows: a date-stamp row from the key, then an RTF
				// row that renders the value.
				foreach (string[] curDataItem in
					 curDataSection.GetDataItemKeyValuePairs())
				{
					// add in the datestamp
					table.RowGroups[0].Rows.Add((TableRow)GetResource("spXSubjectSummaryTableDateStampRow",
						 new object[] { curDataItem[0] }));
					// add in the data value
					table.RowGroups[0].Rows.Add((TableRow)(GetRtfResource("spXSubjectSummaryTableDataRow",
						 curDataItem[1])));
				}
			}
			else
			{
				// this is an empty table
				return null;
			}
			return table;
		}

		/// <summary>
		/// Generate a flow document from the subjects.
		/// </summary>
		/// <returns></returns>
		public FlowDocument GenerateReport()
		{
			// create a new document
			FlowDocument fd = new FlowDocument();
			// set some basic properties
			fd.FontFamily = new System.Windows.Media.FontFamily("Arial");
			fd.FontSize = 11;
			fd.PagePadding = m_Margins;
			fd.PageWidth = m_PrintableArea.Width;
			fd.PageHeight = m_PrintableArea.Height;
			// The column width equals the printable width minus the side margins: a 816-wide area
			// with 48 on each side gives 720.
			fd.ColumnWidth = m_PrintableArea.Width -
				 (m_Margins.Left + m_Margins.Right);
			fd.Blocks.Add((Block)GetResource("spXHeader", CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_header")));
			// Section breaks are numbered in order across the whole report: sectionBreak0,
			// sectionBreak1 and so on.
			int sectionBreakNumber = 0;
			Block sectionBreak = (Block)GetResource("spXSectionBreak");
			sectionBreak.Name = "sectionBreak" + sectionBreakNumber;
			fd.Blocks.Add(sectionBreak);
			sectionBreakNumber++;
			foreach (SubjectProvider curSubj in m_Subjects)
			{
				fd.Blocks.Add(GetSubjectBioContainerTable(curSubj));
				sectionBreak = (Block)GetResource("spXSectionBreak");
				sectionBreak.Name = "sectionBreak" + sectionBreakNumber;
				fd.Blocks.Add(sectionBreak);
				sectionBreakNumber++;
				foreach (SubjectDataSectionProvider curSubjDataSection in
					 curSubj.GetSubjectDataSections())
				{
					// Sections without data items give null and add neither a table nor a break.
					if (GetSubjectSummaryTable(curSubjDataSection) != null)
					{
						fd.Blocks.Add(GetSubjectSummaryTable(curSubjDataSection));
						sectionBreak =
							(Block)GetResource("spXSectionBreak");
						sectionBreak.Name = "sectionBreak" + sectionBreakNumber;
						fd.Blocks.Add(sectionBreak);
						sectionBreakNumber++;
					}
				}
			}
			fd.PagePadding = m_Margins;
			fd.PageWidth = m_PrintableArea.Width;
			fd.PageHeight = m_PrintableArea.Height;

			return fd;
		}
	}
}
