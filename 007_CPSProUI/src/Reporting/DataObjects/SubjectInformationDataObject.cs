/*
 * Exposes one piece of a subject's record, chosen by an argument string, as report content. The
 * argument is resolved in a fixed order: first a public property of Subject found by reflection,
 * then an information item, then a data section, and last the special name "Table". "Table" builds
 * a composite table from nested objects over a fixed list of fields, and "Thumbnail" is
 * intercepted before all of these to deliver the profile image. HasData checks the property, item
 * and section cases in the same order, so callers can skip empty fields before asking for data.
 * List items render as nested tables, and RTF text in data sections is parsed into WPF blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;

namespace CPSProUI.Reporting.DataObjects
{
    public class SubjectInformationDataObject : BaseDataObject
    {
        /// <summary>
        /// The subject is read afresh on every HasData and data request; nothing from it is cached
        /// here.
        /// </summary>
        private Subject mSubject;

        /// <summary>
        /// Selects what is exposed. The special names "Thumbnail" and "Table" are matched ignoring
        /// case, while the property lookup uses the name exactly as given.
        /// </summary>
        private string mArg;

        public SubjectInformationDataObject(Subject subject, string arg)
        {
            mSubject = subject;
            mArg = arg;
        }

        /// <summary>
        /// A thumbnail is only offered as RTF, so every other format reports no data for it; all
        /// other arguments defer to the base class.
        /// </summary>
        public override bool GetDataPresent(string format, bool autoConvert)
        {
            if (String.Compare(mArg, "Thumbnail", true) == 0)
            {
                return String.Compare(format, DataFormats.Rtf, true) == 0;
            }
            return base.GetDataPresent(format, autoConvert);
        }

        public override bool HasData
        {
            get
            {
                // Properties win over items and sections. A property whose value is null or prints
                // as an empty string counts as empty.
                PropertyInfo pInfo = typeof(Subject).GetProperty(mArg);
                if (pInfo != null)
                {
                    object o = pInfo.GetValue(mSubject, null);
                    return o != null && o.ToString() != String.Empty;
                }
                else
                {
                    bool hasData = false;
                    SubjectInformationItem item = mSubject.GetInformationItem(mArg);
                    if (item != null)
                    {
                        hasData = item.Value != null && item.Value != String.Empty;
                        if (item.Type == "list" && item.InformationItemsCount > 0)
                        {
                            SubjectInformationItem item2 = item.InformationItems.First();
                            if (item.InformationItemsCount == 1 && item2.Type != "list")
                            {
                                hasData = !String.IsNullOrWhiteSpace(item2.Value);
                            }
                            else
                            {
                                hasData = true;
                            }
                        }
                    }
                    else
                    {
                        hasData = false;
                        // Without a matching item, a data section counts as data only if it has at
                        // least one entry; otherwise the result stays false.
                        SubjectDataSection section = mSubject.GetDataSection(mArg);
                        if (section != null && section.ItemsCount > 0)
                        {
                            hasData = true;
                        }
                        else
                        {
                            if (String.Compare(mArg, "Table", true) == 0)
                            {
                                hasData = false;
                            }
        
                        }
                    }
                    return hasData;
                }
            }
        }

        /// <summary>
        /// Recursively renders a list item. A list whose only child has children of its own
        /// collapses to that child's table.
        /// </summary>
        private Table getItemsTable(SubjectInformationItem item)
        {
            // Collapse example: a list whose only child is itself a list of three fields renders
            // those three fields directly, without a wrapper table around them.
            if (item.InformationItemsCount == 1 && item.InformationItems.First().InformationItems != null && item.InformationItems.First().InformationItemsCount > 0)
            {
                return getItemsTable(item.InformationItems.First());
            }

            Table table = new Table();
            TableColumn column = new TableColumn();
            // The first column holds the "Name : " label at 60 units. The value column is added
            // lazily at the first leaf child, so a table made only of nested children keeps one
            // column.
            column.Width = new GridLength(60);
            table.Columns.Add(column);
            TableRowGroup group = new TableRowGroup();
            foreach (SubjectInformationItem item2 in item.InformationItems)
            {
                TableRow row = new TableRow();
                if (item2.InformationItems != null && item2.InformationItemsCount > 0)
                {
                    // A child with its own children is rendered recursively, and the whole
                    // sub-table goes into a single cell of this row.
                    Table table2 = getItemsTable(item2);
                    TableCell cell = new TableCell();
                    cell.Blocks.Add(table2);
                    row.Cells.Add(cell);
                }
                else
                {
                    // The value column takes the rest of a 720-unit width, 720 - 60 = 660. It is
                    // added only once, because the column count is two afterwards.
                    if (table.Columns.Count == 1)
                    {
                        double width = 0;
                        foreach (TableColumn c in table.Columns)
                        {
                            width += c.Width.Value;
                        }
                        column = new TableColumn();
                        column.Width = new GridLength(720 - width);
                        table.Columns.Add(column);
                    }
                    TableCell cell = new TableCell();
                    Paragraph p = new Paragraph(new Run(string.Format("{0} : ", item2.Name)));
                    cell.Blocks.Add(p);
                    row.Cells.Add(cell);

                    cell = new TableCell();
                    p = new Paragraph(new Run(item2.Value));
                    cell.Blocks.Add(p);
                    row.Cells.Add(cell);
                }
                group.Rows.Add(row);
            }
            table.RowGroups.Add(group);
            return table;        
        }

        /// <summary>
        /// Dispatches in the same order as HasData. When nothing matches and the argument is not
        /// "Table", the empty string set below is returned.
        /// </summary>
        protected override object _getData(string format)
        {
            if (String.Compare(mArg, "Thumbnail", true) == 0)
            {
                return getThumbnail(format);
            }

            object data = String.Empty;
            PropertyInfo pInfo = typeof(Subject).GetProperty(mArg);
            if (pInfo != null)
            {
                object o = pInfo.GetValue(mSubject, null);
                // The property value is turned into text with ToString and wrapped by getDocument
                // in the requested format.
                data = getDocument(format, new Run(o.ToString()));
            }
            else
            {
                SubjectInformationItem item = mSubject.GetInformationItem(mArg);
                if (item != null)
                {
                    // The item's own value is the default and is replaced for lists: a single
                    // non-list child shows just its value, and anything else becomes a nested
                    // table.
                    data = getDocument(format, new Run(item.Value));
                    if (item.Type == "list" && item.InformationItems != null && item.InformationItemsCount > 0)
                    {
                        SubjectInformationItem item2 = item.InformationItems.First();
                        if (item.InformationItemsCount == 1 && item2.Type != "list")
                        {
                            data = getDocument(format, new Run(item2.Value));
                        }
                        else
                        {
                            Table table = getItemsTable(item);
                            data = getDocument(format, table);
                        }
                    }
                }
                else
                {
                    SubjectDataSection section = mSubject.GetDataSection(mArg);
                    if (section != null)
                    {
                        // A data section renders as a one-column table 720 units wide, with one
                        // row per entry that has text. Only each entry's first text item is shown,
                        // and entries without text add no row.
                        Table table = new Table();
                        TableColumn column = new TableColumn();
                        column.Width = new GridLength(720);
                        table.Columns.Add(column);
                        TableRowGroup group = new TableRowGroup();
                        TableRow row = new TableRow();
                        TableCell cell = new TableCell();
                        foreach (SubjectDataItem item2 in section.Items)
                        {
                            row = new TableRow();
                            cell = new TableCell();
                            if (item2.TextItems != null && item2.TextItemsCount > 0)
                            {
                                string s = item2.TextItems.First().Value;
                                // Text that begins with the RTF header is parsed into a temporary
                                // document, and all its blocks are moved into the cell.
                                if (s.StartsWith(@"{\rtf"))
                                {
                                    FlowDocument document = getDocument();
                                    document.EndInit();
                                    TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                                    // The string is encoded as UTF-8 bytes so TextRange.Load can
                                    // read the RTF markup from a stream.
                                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(s));
                                    range.Load(ms, DataFormats.Rtf);
                                    ms.Dispose();
                                    // Blocks are copied to a list first, because each one leaves
                                    // document.Blocks when it is added to the cell; iterating the
                                    // live collection would mean enumerating one that is changing.
                                    foreach (Block b in new List<Block>(document.Blocks))
                                    {
                                        cell.Blocks.Add(b);
                                    }
                                    row.Cells.Add(cell);
                                }
                                else
                                {
                                    cell.Blocks.Add(new Paragraph(new Run(s)));
                                    row.Cells.Add(cell);
                                }
                                group.Rows.Add(row);
                            }

                        }
                        table.RowGroups.Add(group);
                        data = getDocument(format, table);
                    }
                    else
                    {
                        if (String.Compare(mArg, "Table", true) == 0)
                        {
                            // Rows of the composite table, in display order. Each name goes
                            // through a nested object's full lookup, so it may resolve to a
                            // property, an item or a data section. "Table" is not in the list, so
                            // building the table never recurses into itself.
                            string[] args = new string[] {  "Thumbnail", 
                                                        "Id", 
                                                        "FirstName", 
                                                        "MiddleName", 
                                                        "LastName", 
                                                        "SSN", 
                                                        "DateOfBirth", 
                                                        "Age",
                                                        "MaritalStatus",
                                                        "Sex",
                                                        "Street-Addresses",
                                                        "PhoneNumbers",
                                                        "Emails",
                                                        "Ethnicities",
                                                        "Educations",
                                                        "Citizenships" };
                            Table table = new Table();
                            TableColumn column = new TableColumn();
                            // A single star-width column fills whatever width the document gives
                            // the table.
                            column.Width = new GridLength(1, GridUnitType.Star);
                            table.Columns.Add(column);
                            TableRowGroup group = new TableRowGroup();
                            foreach (string s in args)
                            {
                                SubjectInformationDataObject do2 = new SubjectInformationDataObject(mSubject, s);
                                // Fields without data get no row, and a field whose RTF does not
                                // come back as a string is skipped as well.
                                if (do2.HasData)
                                {
                                    TableRow row = new TableRow();
                                    TableCell cell = new TableCell();
                                    string s2 = do2.GetData(DataFormats.Rtf) as string;
                                    if (s2 != null)
                                    {
                                        // The nested object's RTF string is parsed back into
                                        // blocks so they can be moved into this table's cell.
                                        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(s2));
                                        FlowDocument doc = new FlowDocument();
                                        TextRange range2 = new TextRange(doc.ContentStart, doc.ContentEnd);
                                        range2.Load(stream, DataFormats.Rtf);
                                        foreach (Block b in new List<Block>(doc.Blocks))    
                                        {
                                            cell.Blocks.Add(b);
                                        }
                                        row.Cells.Add(cell);
                                        group.Rows.Add(row);
                                    }
                                }
                            }
                            table.RowGroups.Add(group);
                            return getDocument(format, table);
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Reads the ThumbNail item as a key into ProfileImages.&lt;key&gt;.Data or
        /// ProfileImages.&lt;key&gt;.Path and returns the image as a paragraph saved in the
        /// requested format. It returns null when the item is missing or when any step throws.
        /// </summary>
        private object getThumbnail(string format)
        {
            SubjectInformationItem item = mSubject.GetInformationItem("ThumbNail");
            try
            {
                if (item != null)
                {
                    string s = item.Value;
                    ImageSource source = null;
                    // Embedded base64 data is used in preference to a file path when both exist.
                    SubjectInformationItem item2 = mSubject.GetInformationItem("ProfileImages." + s + ".Data");
                    if (item2 != null)
                    {
                        byte[] bytes = Convert.FromBase64String(item2.Value);
                        MemoryStream imageStream = new MemoryStream(bytes);
                        BitmapDecoder decoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                        BitmapFrame frame = decoder.Frames[0];
                        // The first frame's pixels are copied into a buffer whose stride is width
                        // × bytes per pixel; for example, 32 bpp at 200 pixels wide gives 4 × 200
                        // = 800 bytes per row. A new bitmap is then built from the buffer with the
                        // frame's size, DPI, format and palette.
                        bytes = new byte[frame.PixelWidth * frame.PixelHeight * (frame.Format.BitsPerPixel / 8)];
                        frame.CopyPixels(bytes, frame.PixelWidth * (frame.Format.BitsPerPixel / 8), 0);
                        source = BitmapSource.Create(frame.PixelWidth, frame.PixelHeight, frame.DpiX, frame.DpiY, frame.Format, frame.Palette, bytes, frame.PixelWidth * (frame.Format.BitsPerPixel / 8));
                    }
                    else
                    {
                        string path = null;
                        SubjectInformationItem item3 = mSubject.GetInformationItem("ProfileImages." + s + ".Path");
                        if (item3 != null)
                        {
                            path = item3.Value;
                            // A rooted path is used as it stands, and a relative one is resolved
                            // against the subject's directory; in both cases a missing file leaves
                            // path null.
                            if (Path.IsPathRooted(path))
                            {
                                if (!File.Exists(path))
                                {
                                    path = null;
                                }
                            }
                            else
                            {
                                path = Path.Combine(mSubject.GetSubjectDirectory(), path);
                                if (!File.Exists(path))
                                {
                                    path = null;
                                }
                            }
                        }
                        // With no embedded data and no existing file, source stays null and the
                        // paragraph holds an image with no source.
                        if (path != null)
                        {
                            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                            image.BeginInit();
                            // OnLoad reads the whole file during EndInit, so the image no longer
                            // needs the file afterwards.
                            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            image.UriSource = new Uri(path);
                            image.EndInit();
                            source = image;
                        }
                    }
                    FlowDocument document = getDocument();

                    Paragraph p = new Paragraph();
                    System.Windows.Controls.Image g = new System.Windows.Controls.Image();
                    g.Source = source;
                    p.Inlines.Add(g);
                    document.Blocks.Add(p);
                    document.EndInit();

                    // Only the paragraph's range is saved, not the whole document. The buffer is
                    // decoded up to Position because GetBuffer can return spare capacity beyond
                    // the written bytes.
                    TextRange range = new TextRange(p.ContentStart, p.ContentEnd);
                    MemoryStream ms = new MemoryStream();
                    range.Save(ms, format);
                    string snippet = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Position);
                    ms.Dispose();
                    return snippet;
                }
            }
            catch
            {
                // ignore potential errors when getting the thumbnail, as it might not be accessible anymore (main reason, that is)
            }
            return null;
        }
    }
}
