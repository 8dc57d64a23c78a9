// Stand-in for the office program's text document (part of the UNO stand-in, see OfficeDocument.cs):
// reads OpenDocument text/templates and plain text, and stores the document as an OpenDocument
// text (.odt; a template when the target ends in .ott).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using XText = unoidl.com.sun.star.text.XText;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.document;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.text;

namespace uno.standin {
    internal class Document : Props, XTextDocument, XController, XFrame, XWindow, XStorable, XTextFieldsSupplier,
        XMultiServiceFactory, XDocumentPropertiesSupplier, XDocumentProperties {
        internal readonly Text Body;
        internal Document() { Body = new Text(this); }

        public XText getText() { return Body; }
        /// <summary>
        /// The document returns itself as its own controller, and getFrame and getContainerWindow
        /// below also return this, so one object serves as model, controller, frame and window; in
        /// LibreOffice these are separate objects.
        /// </summary>
        public XController getCurrentController() { return this; }
        public XFrame getFrame() { return this; }
        public XWindow getContainerWindow() { return this; }
        /// <summary>
        /// In this stub, dispose does nothing and the document stays usable; in LibreOffice,
        /// disposing the document model releases it and later calls on it fail.
        /// </summary>
        public void dispose() { }
        public XDocumentProperties getDocumentProperties() { return this; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Generator { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string[] Keywords { get; set; }

        public object createInstance(string name) {
            switch (name) {
                case "com.sun.star.text.TextTable": return new Table(this);
                case "com.sun.star.text.TextSection": return new Section();
                case "com.sun.star.drawing.GraphicObjectShape": return new Shape();
                case "com.sun.star.text.TextField.JumpEdit":
                case "com.sun.star.text.textfield.JumpEdit": return new Field();
                default: return null;
            }
        }

        public XEnumerationAccess getTextFields() { return new Fields(Body.Fields().ToList()); }

        private class Fields : XEnumerationAccess, XEnumeration {
            private readonly List<Field> _list; private int _next;
            internal Fields(List<Field> list) { _list = list; }
            public XEnumeration createEnumeration() { return new Fields(_list); }
            public bool hasMoreElements() { return _next < _list.Count; }
            public uno.Any nextElement() { return new uno.Any(_list[_next++]); }
        }

        static readonly XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        static readonly XNamespace text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        static readonly XNamespace table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        static readonly XNamespace style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
        static readonly XNamespace fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
        static readonly XNamespace draw = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";
        static readonly XNamespace svg = "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0";
        static readonly XNamespace xlink = "http://www.w3.org/1999/xlink";
        static readonly XNamespace meta = "urn:oasis:names:tc:opendocument:xmlns:meta:1.0";
        static readonly XNamespace dc = "http://purl.org/dc/elements/1.1/";
        static readonly XNamespace manifest = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0";

        #region Load
        internal void Load(string path) {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K') {
                using (var zip = new ZipArchive(new MemoryStream(bytes)))
                using (var s = zip.GetEntry("content.xml").Open()) {
                    var body = XDocument.Load(s).Root.Element(office + "body").Element(office + "text");
                    ReadBlocks(body, Body);
                }
            }
            else {
                bool first = true;
                foreach (var line in Rtf.ToLines(Encoding.UTF8.GetString(bytes))) {
                    if (!first) Body.Insert(null, new Para(), false);
                    Body.Insert(null, new Run(line, null), false);
                    first = false;
                }
            }
        }

        private void ReadBlocks(XElement parent, Text into) {
            foreach (var e in parent.Elements()) {
                if (e.Name == text + "p" || e.Name == text + "h") {
                    if (into.Segs.Count > 0) into.Insert(null, new Para(), false);
                    ReadInline(e, into);
                }
                else if (e.Name == table + "table") {
                    var rows = e.Descendants(table + "table-row").ToList();
                    int cols = rows.Count == 0 ? 0 : rows.Max(r => r.Elements().Count());
                    var t = new Table(this);
                    t.initialize(rows.Count, cols);
                    for (int y = 0; y < rows.Count; y++) {
                        var cells = rows[y].Elements().ToList();
                        for (int x = 0; x < cells.Count; x++) ReadBlocks(cells[x], t.CellAt(x, y));
                    }
                    into.Insert(null, t, false);
                }
                else if (e.Name.NamespaceName == text.NamespaceName) ReadBlocks(e, into);
            }
        }

        private void ReadInline(XElement parent, Text into) {
            foreach (var n in parent.Nodes()) {
                if (n is System.Xml.Linq.XText xt) into.Insert(null, new Run(xt.Value, null), false);
                else if (n is XElement e) {
                    if (e.Name == text + "placeholder") {
                        var f = new Field();
                        f.P["PlaceHolder"] = e.Value.Trim().TrimStart('<').TrimEnd('>');
                        f.P["Hint"] = (string)e.Attribute(text + "description") ?? "";
                        into.Insert(null, f, false);
                    }
                    else if (e.Name == text + "s") into.Insert(null, new Run(new string(' ', (int?)e.Attribute(text + "c") ?? 1), null), false);
                    else if (e.Name == text + "tab") into.Insert(null, new Run("\t", null), false);
                    else if (e.Name == text + "line-break") into.Insert(null, new Run("\n", null), false);
                    else ReadInline(e, into);
                }
            }
        }
        #endregion

        #region Store
        public void storeToURL(string url, PropertyValue[] args) {
            var filter = args?.FirstOrDefault(a => a.Name == "FilterName")?.Value.Value as string;
            // Only filter names starting with writer8 are accepted, and any other name throws an
            // IOException; LibreOffice's storeToURL also exports through other filters, such as
            // writer_pdf_Export.
            if (filter != null && !filter.StartsWith("writer8"))
                throw new IOException("filter not available: " + filter);
            var path = Office.UrlToPath(url);
            bool template = path.EndsWith(".ott", StringComparison.OrdinalIgnoreCase) || filter == "writer8_template";
            Write(path, template ? "application/vnd.oasis.opendocument.text-template" : "application/vnd.oasis.opendocument.text");
        }

        private readonly Dictionary<string, XElement> _styles = new Dictionary<string, XElement>();
        private readonly Dictionary<string, byte[]> _pictures = new Dictionary<string, byte[]>();

        private void Write(string path, string mime) {
            _styles.Clear(); _pictures.Clear();
            var officeText = new XElement(office + "text");
            WriteBlocks(Body, officeText);
            var content = new XDocument(new XElement(office + "document-content",
                new XAttribute(XNamespace.Xmlns + "office", office), new XAttribute(XNamespace.Xmlns + "text", text),
                new XAttribute(XNamespace.Xmlns + "table", table), new XAttribute(XNamespace.Xmlns + "style", style),
                new XAttribute(XNamespace.Xmlns + "fo", fo), new XAttribute(XNamespace.Xmlns + "draw", draw),
                new XAttribute(XNamespace.Xmlns + "svg", svg), new XAttribute(XNamespace.Xmlns + "xlink", xlink),
                new XAttribute(office + "version", "1.2"),
                new XElement(office + "automatic-styles", _styles.Values),
                new XElement(office + "body", officeText)));
            var metaDoc = new XDocument(new XElement(office + "document-meta",
                new XAttribute(XNamespace.Xmlns + "office", office), new XAttribute(XNamespace.Xmlns + "meta", meta),
                new XAttribute(XNamespace.Xmlns + "dc", dc), new XAttribute(office + "version", "1.2"),
                new XElement(office + "meta",
                    Title == null ? null : new XElement(dc + "title", Title),
                    Subject == null ? null : new XElement(dc + "subject", Subject),
                    Description == null ? null : new XElement(dc + "description", Description),
                    Author == null ? null : new XElement(meta + "initial-creator", Author),
                    Generator == null ? null : new XElement(meta + "generator", Generator),
                    (Keywords ?? new string[0]).Select(k => new XElement(meta + "keyword", k)))));
            var files = new Dictionary<string, string> { { "content.xml", "text/xml" }, { "meta.xml", "text/xml" } };
            foreach (var p in _pictures.Keys) files[p] = "image/png";
            var man = new XDocument(new XElement(manifest + "manifest", new XAttribute(XNamespace.Xmlns + "manifest", manifest),
                new XElement(manifest + "file-entry", new XAttribute(manifest + "full-path", "/"), new XAttribute(manifest + "media-type", mime)),
                files.Select(f => new XElement(manifest + "file-entry", new XAttribute(manifest + "full-path", f.Key), new XAttribute(manifest + "media-type", f.Value)))));

            // The package holds only mimetype, content.xml, meta.xml, the manifest and any
            // pictures, with all formatting kept as automatic styles in content.xml; documents
            // stored by LibreOffice also carry styles.xml and settings.xml.
            using (var fs = File.Create(path))
            using (var zip = new ZipArchive(fs, ZipArchiveMode.Create)) {
                using (var w = new StreamWriter(zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open())) w.Write(mime);
                Save(zip, "content.xml", content);
                Save(zip, "meta.xml", metaDoc);
                Save(zip, "META-INF/manifest.xml", man);
                foreach (var p in _pictures) using (var s = zip.CreateEntry(p.Key).Open()) s.Write(p.Value, 0, p.Value.Length);
            }
        }

        private static void Save(ZipArchive zip, string name, XDocument doc) {
            using (var s = zip.CreateEntry(name).Open()) doc.Save(s, SaveOptions.DisableFormatting);
        }

        private void WriteBlocks(Text from, XElement into) {
            var p = new XElement(text + "p");
            into.Add(p);
            foreach (var s in from.Segs) {
                switch (s) {
                    case Para _: p = new XElement(text + "p"); into.Add(p); break;
                    case Run r: p.Add(Style("text", TextProps(r.P)) is string st ? new XElement(text + "span", new XAttribute(text + "style-name", st), r.Str) : (object)r.Str); break;
                    case Field f:
                        p.Add(new XElement(text + "placeholder", new XAttribute(text + "placeholder-type", "text"),
                            new XAttribute(text + "description", f.P["Hint"] ?? ""), f.Presentation));
                        break;
                    case Table t: into.Add(TableElement(t)); p = new XElement(text + "p"); into.Add(p); break;
                    case Shape sh when sh.P.TryGetValue("Graphic", out var g) && g is Graphic gr:
                        var name = "Pictures/image" + (_pictures.Count + 1) + gr.Extension;
                        _pictures[name] = gr.Data;
                        p.Add(new XElement(draw + "frame", new XAttribute(text + "anchor-type", "as-char"),
                            new XAttribute(svg + "width", sh.Size.Width / 100.0 + "mm"), new XAttribute(svg + "height", sh.Size.Height / 100.0 + "mm"),
                            new XElement(draw + "image", new XAttribute(xlink + "href", name), new XAttribute(xlink + "type", "simple"))));
                        break;
                }
            }
        }

        private XElement TableElement(Table t) {
            var e = new XElement(table + "table");
            int cols = t.Rows.Count == 0 ? 0 : t.Rows[0].Cells.Count;
            var seps = t.P.TryGetValue("TableColumnSeparators", out var o) ? o as TableColumnSeparator[] : null;
            short sum = (short)t.P["TableColumnRelativeSum"];
            for (int c = 0; c < cols; c++) {
                int start = c == 0 ? 0 : seps[c - 1].Position, end = c == cols - 1 ? sum : seps[c].Position;
                e.Add(new XElement(table + "table-column", new XAttribute(table + "style-name",
                    Style("table-column", new XElement(style + "table-column-properties", new XAttribute(style + "rel-width", (end - start) + "*"))))));
            }
            foreach (var row in t.Rows) {
                var re = new XElement(table + "table-row");
                if (Style("table-row", Background("table-row", row.P)) is string rs) re.Add(new XAttribute(table + "style-name", rs));
                foreach (var cell in row.Cells) {
                    if (cell.Covered) { re.Add(new XElement(table + "covered-table-cell")); continue; }
                    var ce = new XElement(table + "table-cell", new XAttribute(office + "value-type", "string"));
                    if (cell.ColSpan > 1) ce.Add(new XAttribute(table + "number-columns-spanned", cell.ColSpan));
                    if (cell.RowSpan > 1) ce.Add(new XAttribute(table + "number-rows-spanned", cell.RowSpan));
                    if (Style("table-cell", Background("table-cell", cell.P)) is string cs) ce.Add(new XAttribute(table + "style-name", cs));
                    WriteBlocks(cell, ce);
                    re.Add(ce);
                }
                e.Add(re);
            }
            return e;
        }

        private static XElement Background(string family, Dictionary<string, object> p) {
            return p.TryGetValue("BackColor", out var c) && c is int color
                ? new XElement(style + (family + "-properties"), new XAttribute(fo + "background-color", "#" + (color & 0xFFFFFF).ToString("x6"))) : null;
        }

        private static XElement TextProps(Dictionary<string, object> p) {
            var e = new XElement(style + "text-properties");
            if (p.TryGetValue("CharWeight", out var w) && Convert.ToSingle(w) > 100) e.Add(new XAttribute(fo + "font-weight", "bold"));
            if (p.TryGetValue("CharPosture", out var i) && Convert.ToInt32(i) == 2) e.Add(new XAttribute(fo + "font-style", "italic"));
            if (p.TryGetValue("CharColor", out var c)) e.Add(new XAttribute(fo + "color", "#" + (Convert.ToInt32(c) & 0xFFFFFF).ToString("x6")));
            if (p.TryGetValue("CharFontName", out var f)) e.Add(new XAttribute(fo + "font-family", f));
            if (p.TryGetValue("CharHeight", out var h)) e.Add(new XAttribute(fo + "font-size", Convert.ToSingle(h).ToString(CultureInfo.InvariantCulture) + "pt"));
            return e.HasAttributes ? e : null;
        }

        /// <summary>Name of the automatic style with these properties (one per distinct set), or null.</summary>
        private string Style(string family, XElement props) {
            if (props == null) return null;
            var key = family + props;
            if (!_styles.TryGetValue(key, out var s)) {
                s = new XElement(style + "style", new XAttribute(style + "name", "S" + (_styles.Count + 1)), new XAttribute(style + "family", family), props);
                _styles[key] = s;
            }
            return (string)s.Attribute(style + "name");
        }
        #endregion
    }
}
