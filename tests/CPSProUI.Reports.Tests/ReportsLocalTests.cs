/*
 * Builds a Writer template holding one placeholder as a zip, loads it through UNO, and replaces
 * the placeholder with an OpenOfficeTable. It then stores the document in the writer8 format and
 * checks the stored content.xml. That stored XML is what proves the table, its cell texts and its
 * column widths reached the document.
 */
using System;
using System.IO;
using System.IO.Compression;
using CPSProUI.Reporting;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.text;
using Xunit;

namespace CPSProUI.Reports.Tests {
    /// <summary>The local report's table path: template placeholder -> OpenOfficeTable -> stored document (office stand-in).</summary>
    public class ReportsLocalTests {
        /// <summary>
        /// The .ott holds only content.xml; the placeholder text is the XML-escaped,
        /// angle-bracketed key.
        /// </summary>
        private static string Template(string dir) {
            var path = Path.Combine(dir, "Standard.ott");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("content.xml").Open()))
                w.Write("<office:document-content xmlns:office='urn:oasis:names:tc:opendocument:xmlns:office:1.0' xmlns:text='urn:oasis:names:tc:opendocument:xmlns:text:1.0'>" +
                        "<office:body><office:text><text:p>Scores: <text:placeholder text:placeholder-type='text' text:description='totals'>&lt;Analysis.OSS2.1&gt;</text:placeholder></text:p></office:text></office:body></office:document-content>");
            return path;
        }

        [Fact]
        public void LocalReport_TableReplacesPlaceholderInStoredDocument() {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // Bootstraps the office; its factory and component context create the desktop that
            // loads the template.
            var context = new OpenOfficeContext(uno.util.Bootstrap.bootstrap());
            context.Desktop = (XDesktop)context.Factory.createInstanceWithContext("com.sun.star.frame.Desktop", context.Context);
            context.Document = (XTextDocument)((XComponentLoader)context.Desktop).loadComponentFromURL("file:///" + Template(dir), "odk_officedev_desk", 4, new PropertyValue[0]);

            var fields = ((XTextFieldsSupplier)context.Document).getTextFields().createEnumeration();
            var field = (XTextField)fields.nextElement().Value;
            // The office reports the placeholder key without the angle brackets written in the
            // template.
            Assert.Equal("Analysis.OSS2.1", ((XPropertySet)field).getPropertyValue("PlaceHolder").Value);

            var table = new OpenOfficeTable(context, 2, 2);
            // Passing true absorbs the anchor, so the table takes the place of the placeholder
            // field.
            field.getAnchor().getText().insertTextContent(field.getAnchor(), table.XTable, true);
            table.SetCellText(1, 1, "Question");
            table.SetCellText(2, 2, "+3");
            table.SetCellText(1, 2, "");          // empty text leaves the cell as it is
            table.SetColumnPercentage(1, 0.25);   // first separator at a quarter of the relative sum
            // The text just written reads back unchanged from the same cell.
            Assert.Equal("Question", table.GetCellText(1, 1));

            var output = Path.Combine(dir, "report.odt");
            ((XStorable)context.Document).storeToURL("file:///" + output, new[] { new PropertyValue { Name = "FilterName", Value = new uno.Any("writer8") } });
            // Closed only after storing, since every later assertion reads the stored file.
            context.Close();

            using var zip = ZipFile.OpenRead(output);
            var content = new StreamReader(zip.GetEntry("content.xml").Open()).ReadToEnd();
            // Once the field has been absorbed, no placeholder markup remains.
            Assert.DoesNotContain("placeholder", content);
            Assert.Contains("<text:p>Question</text:p>", content);
            Assert.Contains("<text:p>+3</text:p>", content);
            // A quarter of the relative sum of 10000 gives 2500 for the first column, leaving 7500
            // for the second.
            Assert.Contains("style:rel-width=\"2500*\"", content);
            Assert.Contains("style:rel-width=\"7500*\"", content);
        }
    }
}
