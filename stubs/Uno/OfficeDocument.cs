// Stand-in for the office program that the UNO bindings drive (started by uno.util.Bootstrap):
// an in-memory text document of runs, paragraph breaks, JumpEdit placeholder fields, tables and
// graphics. loadComponentFromURL reads an OpenDocument text/template (.odt/.ott, zip with
// content.xml) or plain text; storeToURL writes the document as an OpenDocument text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.document;
using unoidl.com.sun.star.drawing;
using unoidl.com.sun.star.embed;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.graphic;
using unoidl.com.sun.star.io;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.text;
using unoidl.com.sun.star.uno;
using Any = uno.Any;

namespace uno.standin {
    internal class Office : XComponentContext, XMultiComponentFactory {
        public XMultiComponentFactory getServiceManager() { return this; }
        public object createInstanceWithContext(string name, XComponentContext context) {
            switch (name) {
                case "com.sun.star.frame.Desktop": return new Desktop();
                case "com.sun.star.awt.Toolkit": return new Toolkit();
                case "com.sun.star.graphic.GraphicProvider": return new GraphicProvider();
                case "com.sun.star.embed.StorageFactory": return new StorageFactory();
                case "com.sun.star.io.TextOutputStream": return new TextOutputStream();
                default: return null;
            }
        }
        internal static string UrlToPath(string url) {
            var p = url.StartsWith("file:///", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(8)) : url;
            if (!(p.Length > 1 && p[1] == ':') && !p.StartsWith("/")) p = "/" + p;
            return p.Length > 1 && p[1] == ':' ? p : p.Replace('\\', '/');
        }
    }

    internal class Toolkit : XToolkit { }

    internal class Desktop : XDesktop, XComponentLoader {
        /// <summary>
        /// terminate always returns true and does nothing else, where the real desktop returns
        /// false when a termination listener vetoes.
        /// </summary>
        public bool terminate() { return true; }
        /// <summary>
        /// The target frame, search flags and media descriptor (such as Hidden) are ignored in this
        /// stub, while the real loader honours them.
        /// </summary>
        public XComponent loadComponentFromURL(string url, string target, int flags, PropertyValue[] args) {
            var doc = new Document();
            // "private:factory/swriter" asks for a new, empty text document.
            if (!url.StartsWith("private:factory")) doc.Load(Office.UrlToPath(url));
            return doc;
        }
    }

    internal class Props : XPropertySet, XPropertySetInfo {
        internal readonly Dictionary<string, object> P = new Dictionary<string, object>();
        /// <summary>
        /// A property that was never set gives an Any holding null in this stub, where the real
        /// office throws UnknownPropertyException.
        /// </summary>
        public virtual Any getPropertyValue(string name) { P.TryGetValue(name, out var v); return new Any(v); }
        /// <summary>
        /// Any name is accepted and stored here, while the real office throws
        /// UnknownPropertyException for a property the object does not have.
        /// </summary>
        public virtual void setPropertyValue(string name, Any value) { P[name] = value.Value; }
        public XPropertySetInfo getPropertySetInfo() { return this; }
        public Property[] getProperties() { return P.Select(p => new Property { Name = p.Key, Type = p.Value?.GetType() }).ToArray(); }
    }

    // Pieces of a text, in order.
    internal abstract class Seg : Props { internal Text Owner; }
    internal class Run : Seg { internal string Str; internal Run(string s, Dictionary<string, object> fmt) { Str = s; if (fmt != null) foreach (var f in fmt) P[f.Key] = f.Value; } }
    internal class Para : Seg { }
    internal class Mark : Seg { }
    internal class Section : Seg, XTextContent { public XTextRange getAnchor() { return new SegRange(this); } public void dispose() { Owner?.Segs.Remove(this); } }

    internal class Field : Seg, XTextField, XServiceInfo {
        private SegRange _anchor;
        internal Field() { P["PlaceHolder"] = ""; P["Hint"] = ""; }
        public bool supportsService(string name) { return name == "com.sun.star.text.textfield.JumpEdit" || name == "com.sun.star.text.TextField"; }
        public XTextRange getAnchor() { return _anchor ?? (_anchor = new SegRange(this)); }
        public void dispose() { Owner?.Segs.Remove(this); }
        internal string Presentation { get { return "<" + P["PlaceHolder"] + ">"; } }
    }

    /// <summary>The range one piece (field, table, graphic) takes; setString replaces the piece by text.</summary>
    internal class SegRange : XTextRange {
        internal Seg Seg;
        internal SegRange(Seg seg) { Seg = seg; }
        public XText getText() { return Seg.Owner; }
        public XTextRange getStart() { return Seg.Owner.MarkAt(Seg.Owner.Segs.IndexOf(Seg)); }
        public XTextRange getEnd() { return Seg.Owner.MarkAt(Seg.Owner.Segs.IndexOf(Seg) + 1); }
        public string getString() { return Seg is Run r ? r.Str : Seg is Field f ? f.Presentation : ""; }
        public void setString(string text) {
            var owner = Seg.Owner;
            var run = new Run(text, null) { Owner = owner };
            owner.Segs[owner.Segs.IndexOf(Seg)] = run;
            Seg = run;
        }
    }

    internal class MarkRange : XTextRange {
        internal readonly Mark Mark;
        internal MarkRange(Mark m) { Mark = m; }
        public XText getText() { return Mark.Owner; }
        public XTextRange getStart() { return this; }
        public XTextRange getEnd() { return this; }
        public string getString() { return ""; }
        public void setString(string text) { Mark.Owner.Insert(this, new Run(text, null), false); }
    }

    internal class Text : Props, XText {
        internal readonly List<Seg> Segs = new List<Seg>();
        internal Document Doc;
        internal Text(Document doc) { Doc = doc; }

        internal MarkRange MarkAt(int index) { var m = new Mark { Owner = this }; Segs.Insert(index, m); return new MarkRange(m); }

        /// <summary>Index at which content goes for a range; with absorb a piece's range is removed first.</summary>
        internal int IndexOf(XTextRange range, bool absorb) {
            switch (range) {
                case Cursor c: return Segs.IndexOf(c.Mark);
                case MarkRange m: return Segs.IndexOf(m.Mark);
                case SegRange s:
                    int i = Segs.IndexOf(s.Seg);
                    if (absorb) Segs.RemoveAt(i);
                    return i;
                default:
                    if (absorb) Segs.RemoveAll(x => !(x is Mark));
                    return Segs.Count;
            }
        }

        internal void Insert(XTextRange range, Seg seg, bool absorb) {
            seg.Owner = this;
            int i = IndexOf(range, absorb);
            Segs.Insert(i, seg);
            if (range is SegRange s && absorb) s.Seg = seg;
        }

        public XText getText() { return this; }
        public XTextRange getStart() { return MarkAt(0); }
        public XTextRange getEnd() { return MarkAt(Segs.Count); }
        public string getString() {
            var sb = new StringBuilder();
            foreach (var s in Segs) {
                if (s is Run r) sb.Append(r.Str);
                else if (s is Para && sb.Length > 0) sb.Append('\n');
                else if (s is Field f) sb.Append(f.Presentation);
            }
            return sb.ToString();
        }
        public void setString(string text) { Segs.RemoveAll(x => !(x is Mark)); Segs.Insert(0, new Run(text, P) { Owner = this }); }
        public XTextCursor createTextCursor() { return new Cursor(this, MarkAt(0).Mark); }
        public void insertString(XTextRange range, string text, bool absorb) {
            Insert(range, new Run(text, (range as Cursor)?.P ?? P), absorb);
        }
        public void insertControlCharacter(XTextRange range, short ch, bool absorb) {
            switch (ch) {
                case ControlCharacter.PARAGRAPH_BREAK:
                case ControlCharacter.APPEND_PARAGRAPH: Insert(range, new Para(), absorb); break;
                case ControlCharacter.LINE_BREAK: insertString(range, "\n", absorb); break;
                case ControlCharacter.HARD_SPACE: insertString(range, "\u00A0", absorb); break;
                case ControlCharacter.HARD_HYPHEN: insertString(range, "\u2011", absorb); break;
                default: insertString(range, "\u00AD", absorb); break;
            }
        }
        public void insertTextContent(XTextRange range, XTextContent content, bool absorb) {
            if (content is Section section) {
                // A section brings a paragraph of its own, placed between two breaks.
                Insert(range, new Para(), absorb);
                Insert(range, section, false);
                Insert(range, new Para(), false);
                return;
            }
            Insert(range, (Seg)content, absorb);
        }

        internal IEnumerable<Field> Fields() {
            foreach (var s in Segs) {
                if (s is Field f) yield return f;
                if (s is Table t) foreach (var c in t.Rows.SelectMany(r => r.Cells)) foreach (var cf in c.Fields()) yield return cf;
            }
        }
    }

    internal class Cursor : Props, XParagraphCursor, XDocumentInsertable {
        internal readonly Text Owner;
        internal Mark Mark;
        internal Cursor(Text owner, Mark mark) { Owner = owner; Mark = mark; foreach (var p in owner.P) P[p.Key] = p.Value; }
        private int Pos { get { return Owner.Segs.IndexOf(Mark); } }
        private void MoveTo(int index) { int i = Pos; Owner.Segs.RemoveAt(i); Owner.Segs.Insert(index > i ? index - 1 : index, Mark); }
        private int ParagraphStart(int from) { int i = from; while (i > 0 && !(Owner.Segs[i - 1] is Para)) i--; return i; }

        public XText getText() { return Owner; }
        public XTextRange getStart() { return this; }
        public XTextRange getEnd() { return this; }
        public string getString() { return ""; }
        public void setString(string text) { Owner.insertString(this, text, false); }
        /// <summary>
        /// expand is ignored, so this cursor never holds a selection and its getString always gives
        /// an empty string; a real cursor moved with expand true selects from its old position to
        /// the range.
        /// </summary>
        public void gotoRange(XTextRange range, bool expand) {
            int target = range is SegRange s ? Owner.Segs.IndexOf(s.Seg) : Owner.IndexOf(range, false);
            if (target >= 0) MoveTo(target);
        }
        public bool isStartOfParagraph() {
            for (int i = Pos - 1; i >= 0; i--) {
                var s = Owner.Segs[i];
                if (s is Para) return true;
                if (s is Mark || (s is Run r && r.Str.Length == 0)) continue;
                return false;
            }
            return true;
        }
        public bool gotoEndOfParagraph(bool expand) {
            int i = Pos + 1;
            while (i < Owner.Segs.Count && !(Owner.Segs[i] is Para)) i++;
            MoveTo(i);
            return true;
        }
        public bool gotoPreviousParagraph(bool expand) {
            int start = ParagraphStart(Pos);
            if (start == 0) return false;
            MoveTo(ParagraphStart(start - 1));
            return true;
        }
        /// <summary>
        /// Only plain text, or the text of RTF, is taken in, one paragraph per line with all
        /// formatting dropped; the real office imports through its filters and keeps formatting.
        /// </summary>
        public void insertDocumentFromURL(string url, PropertyValue[] options) {
            var input = options?.FirstOrDefault(o => o.Name == "InputStream")?.Value.Value as MemStream;
            string content = input != null ? Encoding.UTF8.GetString(input.Data.ToArray()) : File.ReadAllText(Office.UrlToPath(url));
            bool first = true;
            foreach (var line in Rtf.ToLines(content)) {
                if (!first) Owner.insertControlCharacter(this, ControlCharacter.PARAGRAPH_BREAK, false);
                Owner.insertString(this, line, false);
                first = false;
            }
        }
    }

    internal static class Rtf {
        /// <summary>Plain text of RTF (paragraphs as lines); other text is split at line ends.</summary>
        internal static IEnumerable<string> ToLines(string s) {
            if (!s.StartsWith("{\\rtf")) return s.Replace("\r\n", "\n").Split('\n');
            var lines = new List<string>(); var sb = new StringBuilder();
            var skip = new Stack<bool>(); bool skipping = false;
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '{') { skip.Push(skipping); continue; }
                if (c == '}') { skipping = skip.Count > 0 && skip.Pop(); continue; }
                if (c == '\\' && i + 1 < s.Length) {
                    char n = s[i + 1];
                    if (n == '\\' || n == '{' || n == '}') { if (!skipping) sb.Append(n); i++; continue; }
                    if (n == '\'') { if (!skipping) sb.Append((char)int.Parse(s.Substring(i + 2, 2), NumberStyles.HexNumber)); i += 3; continue; }
                    if (n == '*') { skipping = true; i++; continue; }
                    int j = i + 1; while (j < s.Length && char.IsLetter(s[j])) j++;
                    string word = s.Substring(i + 1, j - i - 1);
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '-')) j++;
                    if (j < s.Length && s[j] == ' ') j++;
                    i = j - 1;
                    if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info" || word == "pict") skipping = true;
                    else if (!skipping && (word == "par" || word == "line")) { lines.Add(sb.ToString()); sb.Clear(); }
                    else if (!skipping && word == "tab") sb.Append('\t');
                    continue;
                }
                if (!skipping && c != '\r' && c != '\n') sb.Append(c);
            }
            if (sb.Length > 0) lines.Add(sb.ToString());
            return lines;
        }
    }

    internal class Cell : Text, XCell {
        internal int ColSpan = 1, RowSpan = 1; internal bool Covered;
        internal Cell(Document doc) : base(doc) { }
    }

    internal class Row : Props { internal readonly List<Cell> Cells = new List<Cell>(); }

    internal class CellRange : Props, XCellRange {
        private readonly IEnumerable<Cell> _cells;
        internal CellRange(IEnumerable<Cell> cells) { _cells = cells.ToList(); }
        public override void setPropertyValue(string name, Any value) { foreach (var c in _cells) c.P[name] = value.Value; }
        /// <summary>
        /// Always throws in this stub, where the real cell range returns the requested sub-range.
        /// </summary>
        public XCellRange getCellRangeByPosition(int l, int t, int r, int b) { throw new NotSupportedException(); }
    }

    internal class Table : Seg, XTextTable, XCellRange, XTableRows {
        internal readonly List<Row> Rows = new List<Row>();
        private readonly Document _doc;
        private int _columns;
        internal Table(Document doc) { _doc = doc; P["Width"] = 17000; P["TableColumnRelativeSum"] = (short)10000; P["Split"] = true; }
        public void initialize(int rows, int columns) {
            _columns = columns;
            for (int i = 0; i < rows; i++) Rows.Add(NewRow());
            P["TableColumnSeparators"] = Enumerable.Range(1, columns - 1).Select(i => new TableColumnSeparator { Position = (short)(10000 * i / columns), IsVisible = true }).ToArray();
        }
        private Row NewRow() { var r = new Row(); for (int c = 0; c < _columns; c++) r.Cells.Add(new Cell(_doc)); return r; }
        public XTableRows getRows() { return this; }
        public int getCount() { return Rows.Count; }
        public Any getByIndex(int index) { return new Any(Rows[index]); }
        public void insertByIndex(int index, int count) { for (int i = 0; i < count; i++) Rows.Insert(index, NewRow()); }
        public void removeByIndex(int index, int count) { Rows.RemoveRange(index, count); }
        internal Cell CellAt(int col, int row) { return Rows[row].Cells[col]; }
        internal static void ParseName(string name, out int col, out int row) {
            int i = 0; col = 0;
            while (i < name.Length && char.IsLetter(name[i])) col = col * 26 + (char.ToUpperInvariant(name[i++]) - 'A' + 1);
            col -= 1; row = int.Parse(name.Substring(i)) - 1;
        }
        /// <summary>
        /// A name outside the table throws here, from the parse or the list index, while the real
        /// table returns null.
        /// </summary>
        public XCell getCellByName(string name) { ParseName(name, out var c, out var r); return CellAt(c, r); }
        public XTextTableCursor createCursorByCellName(string name) { ParseName(name, out var c, out var r); return new TableCursor(this, c, r); }
        public XCellRange getCellRangeByPosition(int l, int t, int r, int b) {
            return new CellRange(Enumerable.Range(t, b - t + 1).SelectMany(y => Enumerable.Range(l, r - l + 1).Select(x => CellAt(x, y))));
        }
        public XTextRange getAnchor() { return new SegRange(this); }
        public void dispose() { Owner?.Segs.Remove(this); }
    }

    internal class TableCursor : XTextTableCursor {
        private readonly Table _t; private readonly int _c0, _r0; private int _c, _r;
        internal TableCursor(Table t, int c, int r) { _t = t; _c0 = _c = c; _r0 = _r = r; }
        public bool goLeft(short n, bool expand) { _c -= n; return _c >= 0; }
        /// <summary>
        /// goRight and goDown return true even past the table's edge, where the real cursor returns
        /// false when it cannot move.
        /// </summary>
        public bool goRight(short n, bool expand) { _c += n; return true; }
        public bool goUp(short n, bool expand) { _r -= n; return _r >= 0; }
        public bool goDown(short n, bool expand) { _r += n; return true; }
        public bool mergeRange() {
            int l = Math.Min(_c0, _c), t = Math.Min(_r0, _r), r = Math.Max(_c0, _c), b = Math.Max(_r0, _r);
            for (int y = t; y <= b; y++) for (int x = l; x <= r; x++) _t.CellAt(x, y).Covered = !(x == l && y == t);
            var first = _t.CellAt(l, t); first.ColSpan = r - l + 1; first.RowSpan = b - t + 1;
            return true;
        }
    }

    internal class Graphic : XGraphic { internal byte[] Data; internal string Extension; }

    internal class GraphicProvider : XGraphicProvider {
        public XGraphic queryGraphic(PropertyValue[] props) {
            var path = Office.UrlToPath((string)props.First(p => p.Name == "URL").Value.Value);
            return new Graphic { Data = File.ReadAllBytes(path), Extension = Path.GetExtension(path) };
        }
    }

    internal class Shape : Seg, XShape, XTextContent {
        internal Size Size;
        public void setSize(Size size) { Size = size; }
        public XTextRange getAnchor() { return new SegRange(this); }
        public void dispose() { Owner?.Segs.Remove(this); }
    }

    internal class StorageFactory : XSingleServiceFactory { public object createInstance() { return new Storage(); } }
    internal class Storage : XStorage {
        private readonly Dictionary<string, MemStream> _streams = new Dictionary<string, MemStream>();
        public XStream openStreamElement(string name, int mode) {
            if (!_streams.TryGetValue(name, out var s)) _streams[name] = s = new MemStream();
            return s;
        }
    }
    internal class MemStream : XStream, XOutputStream {
        internal readonly MemoryStream Data = new MemoryStream();
        public XOutputStream getOutputStream() { return this; }
        public void writeBytes(byte[] data) { Data.Write(data, 0, data.Length); }
        public void flush() { }
        public void closeOutput() { }
    }
    internal class TextOutputStream : XTextOutputStream, XActiveDataSource {
        private XOutputStream _target;
        public void setOutputStream(XOutputStream stream) { _target = stream; }
        public void writeString(string text) { _target.writeBytes(Encoding.UTF8.GetBytes(text)); }
        public void writeBytes(byte[] data) { _target.writeBytes(data); }
        public void flush() { _target.flush(); }
        public void closeOutput() { _target.closeOutput(); }
    }
}
