/*
 * Builds the "CustomSection" report section, which lists the subject's custom data sections for
 * selection and writes each selected section into the document. The constructor loads the sections
 * from SubjectInfo, and the checkbox handlers call DetermineValidity to update the warning panel
 * and IsValid. GenerateContent clears the field text and then, for each selected section, inserts
 * a text section with a bold title and each data item's text, imported through the RTF filter from
 * an in-memory stream.
 */
using CPSCore.CPS;
using CPSProUI.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace CPSProUI.ReportControls.SubjectInfo
{
	[ReportSection(
		"SubjectInfo",
		"CustomSection",
		IconSource = "SubjectInformation",
		OrderIndex = 5)]
	public sealed partial class CustomSectionPlugin : ReportSectionPluginBase
	{
		private ObservableCollection<SelectableItem<SubjectDataSectionProvider>> _customItems = new ObservableCollection<SelectableItem<SubjectDataSectionProvider>>();

		public CustomSectionPlugin() : base()
		{
			InitializeComponent();

			bool hasItems = false;
			// When SubjectInfo or its section list is null, no items are loaded and HasOptions
			// stays false.
			if (SubjectInfo != null)
			{
				var providers = SubjectInfo.GetSubjectDataSections();
				if (providers != null)
				{
					foreach (SubjectDataSectionProvider provider in providers)
                        CustomItems.Add(new SelectableItem<SubjectDataSectionProvider>(provider));
				}

				hasItems = CustomItems.Count > 0;
            }

            HasOptions = hasItems;

            SetTitle("Subject Custom Section");
            SetShortTitle("Subject Custom Section");

			DetermineValidity();
		}

		/// <summary>
		/// IsValid is true when at least one section is selected or the allow-none checkbox is
		/// checked, and the warning panel is shown only when nothing is selected.
		/// </summary>
		private void DetermineValidity()
		{
            List<SelectableItem<SubjectDataSectionProvider>> itemList = new List<SelectableItem<SubjectDataSectionProvider>>();
            foreach (SelectableItem<SubjectDataSectionProvider> item in CustomItems)
                if (item.IsSelected) itemList.Add(item);

            if (itemList.Count == 0) warningPanel.Visibility   = System.Windows.Visibility.Visible;
            else warningPanel.Visibility					   = System.Windows.Visibility.Hidden;
            IsValid											   = (itemList.Count > 0) || chkAllowNoItemsSelected.IsChecked.Value;
		}

		private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
        {
			DetermineValidity();
        }
        

		public override object GenerateContent(Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
		{
			// Returns without changing the document only when no sections were loaded; when
			// sections exist but none is selected, the field text is still cleared below.
			if (CustomItems.Count == 0) return null;

            List<SubjectDataSectionProvider> m_dataSectionsToPrint = new List<SubjectDataSectionProvider>();

            foreach (SelectableItem<SubjectDataSectionProvider> item in CustomItems)
                if (item.IsSelected) m_dataSectionsToPrint.Add(item.Item);

			// The storage factory supplies the temporary storage that holds each RTF stream before
			// it is imported.
			var storageFactory					    = (ooContext.Factory.createInstanceWithContext("com.sun.star.embed.StorageFactory", ooContext.Context)) as
													   unoidl.com.sun.star.lang.XSingleServiceFactory;
			var sFactory						    = ooContext.Document as unoidl.com.sun.star.lang.XMultiServiceFactory;

			var textFieldRange					    = field.getAnchor();

			textFieldRange.getText().createTextCursor();
			unoidl.com.sun.star.text.XTextCursor textCursor = textFieldRange.getText().createTextCursor();
			// The cursor is moved to the end of the field's range before the range is cleared, so
			// the sections are inserted where the field was.
			textCursor.gotoRange(textFieldRange.getEnd(), false);
			textFieldRange.setString("");

			foreach (SubjectDataSectionProvider dataSection in m_dataSectionsToPrint)
			{
				// Each selected section gets its own document text section, which is inserted at
				// the cursor.
				var docSection = (sFactory.createInstance("com.sun.star.text.TextSection")) as unoidl.com.sun.star.text.XTextContent;
				textCursor.getText().insertTextContent(textCursor, docSection, false);

                unoidl.com.sun.star.text.XParagraphCursor paragraphCursor = textCursor as unoidl.com.sun.star.text.XParagraphCursor;
				// The cursor steps back one paragraph so that the title can be written before the
				// content that follows.
				paragraphCursor.gotoPreviousParagraph(false);
                var paragraphCursorProps = paragraphCursor as unoidl.com.sun.star.beans.XPropertySet;
				// A CharWeight of 150 is bold in the UNO font weight scale, and 100 resets the
				// text to normal weight after the title.
				paragraphCursorProps.setPropertyValue("CharWeight", new uno.Any(150f));
				paragraphCursor.getText().insertString(paragraphCursor, dataSection.TranslatedTitle, false);
				paragraphCursor.getText().insertControlCharacter(paragraphCursor, unoidl.com.sun.star.text.ControlCharacter.PARAGRAPH_BREAK, false);
				paragraphCursor.gotoEndOfParagraph(false);
				paragraphCursorProps.setPropertyValue("CharWeight", new uno.Any(100f));

				foreach (SubjectDataItem summaryItem in dataSection.DataSection.Items)
				{
					string outputText = string.Empty;

					if (summaryItem != null && summaryItem.TextItemsCount > 0)
					{
						// The loop stops at the first text that starts with an RTF header or has
						// the RTF content type; if there is none, the last text item is used.
						foreach (SubjectDataItem.Text t in summaryItem.TextItems)
						{
							outputText = t.Value;
							if (outputText.StartsWith("{\\rtf")) break;
							if (t.ContentType == "application/rtf") break;
						}

                        unoidl.com.sun.star.document.XDocumentInsertable docInsert = textCursor as unoidl.com.sun.star.document.XDocumentInsertable;
                        // Each item gets a fresh storage and stream, which is filled with the text
                        // and closed so it can be read back as input.
                        var someStream = (storageFactory.createInstance() as unoidl.com.sun.star.embed.XStorage).openStreamElement("rtfstream", (int)unoidl.com.sun.star.embed.ElementModes.READWRITE);
                        var txtStream = ooContext.Factory.createInstanceWithContext("com.sun.star.io.TextOutputStream", ooContext.Context) as unoidl.com.sun.star.io.XTextOutputStream;
						
                        (txtStream as unoidl.com.sun.star.io.XActiveDataSource).setOutputStream(someStream as unoidl.com.sun.star.io.XOutputStream);
                        txtStream.writeString(outputText);
                        ((unoidl.com.sun.star.io.XOutputStream)txtStream).flush();
                        ((unoidl.com.sun.star.io.XOutputStream)txtStream).closeOutput();
						
                        
                        // These properties make insertDocumentFromURL read from the stream through
                        // the Writer RTF filter, without showing a window.
                        unoidl.com.sun.star.beans.PropertyValue[] props = new unoidl.com.sun.star.beans.PropertyValue[3];
						props[0]							   = new unoidl.com.sun.star.beans.PropertyValue();
						props[0].Name						   = "FilterName";
						props[0].Value						   = new uno.Any("writer_Rich_Text_Format");
						props[1]							   = new unoidl.com.sun.star.beans.PropertyValue();
						props[1].Name						   = "InputStream";
						props[1].Value						   = new uno.Any(typeof(unoidl.com.sun.star.io.XStream), someStream);
						props[2]							   = new unoidl.com.sun.star.beans.PropertyValue();
						props[2].Name						   = "Hidden";
						props[2].Value						   = new uno.Any(true);
						docInsert.insertDocumentFromURL("private:stream", props);
						paragraphCursor.gotoEndOfParagraph(false);
					}
				}

				// A paragraph break after each section keeps the next section's title on a
				// separate line.
				textCursor.getText().insertControlCharacter(textCursor, unoidl.com.sun.star.text.ControlCharacter.PARAGRAPH_BREAK, false);
			}
			
			return null;
		}

        public ObservableCollection<SelectableItem<SubjectDataSectionProvider>> CustomItems
		{
			get { return _customItems; }
		}

		private void btnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < _customItems.Count; i++)
				_customItems[i].IsSelected = true;
		}

		private void btnSelectNone_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < _customItems.Count; i++)
				_customItems[i].IsSelected = false;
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
