// Stand-in for the office suite's CLI-UNO binding types (uno.Any, uno.util.Bootstrap and the
// unoidl.com.sun.star.* interfaces) that the report code calls; only the members it calls.
// The office program behind them is stood in by OfficeDocument.cs in this folder.
using System;

namespace uno {
    public struct Any {
        public Any(object value) { Type = value?.GetType(); Value = value; }
        public Any(Type type, object value) { Type = type; Value = value; }
        public Type Type { get; }
        public object Value { get; }
    }
}

namespace uno.util {
    public static class Bootstrap {
        /// <summary>Starts the (in-process) office and returns its component context.</summary>
        public static unoidl.com.sun.star.uno.XComponentContext bootstrap() { return new global::uno.standin.Office(); }
    }
}

namespace unoidl.com.sun.star.uno {
    public interface XComponentContext { lang.XMultiComponentFactory getServiceManager(); }
}

namespace unoidl.com.sun.star.lang {
    public interface XMultiComponentFactory { object createInstanceWithContext(string serviceName, uno.XComponentContext context); }
    public interface XMultiServiceFactory { object createInstance(string serviceName); }
    public interface XSingleServiceFactory { object createInstance(); }
    public interface XServiceInfo { bool supportsService(string serviceName); }
    public interface XComponent { void dispose(); }
}

namespace unoidl.com.sun.star.beans {
    /// <summary>
    /// The real PropertyValue also carries Handle and State; only Name and Value exist here.
    /// </summary>
    public class PropertyValue { public string Name; public global::uno.Any Value; }
    public class Property { public string Name; public Type Type; }
    public interface XPropertySetInfo { Property[] getProperties(); }
    public interface XPropertySet {
        global::uno.Any getPropertyValue(string name);
        void setPropertyValue(string name, global::uno.Any value);
        XPropertySetInfo getPropertySetInfo();
    }
}

namespace unoidl.com.sun.star.awt {
    public struct Size { public Size(int width, int height) { Width = width; Height = height; } public int Width; public int Height; }
    public interface XWindow : lang.XComponent { }
    public interface XToolkit { }
}

namespace unoidl.com.sun.star.frame {
    public interface XDesktop { bool terminate(); }
    public interface XComponentLoader { lang.XComponent loadComponentFromURL(string url, string targetFrameName, int searchFlags, beans.PropertyValue[] arguments); }
    public interface XModel { XController getCurrentController(); }
    public interface XController { XFrame getFrame(); }
    public interface XFrame { awt.XWindow getContainerWindow(); }
    public interface XStorable { void storeToURL(string url, beans.PropertyValue[] arguments); }
}

namespace unoidl.com.sun.star.container {
    public interface XIndexAccess { int getCount(); global::uno.Any getByIndex(int index); }
    public interface XEnumeration { bool hasMoreElements(); global::uno.Any nextElement(); }
    public interface XEnumerationAccess { XEnumeration createEnumeration(); }
}

namespace unoidl.com.sun.star.style {
    public enum ParagraphAdjust { LEFT, RIGHT, BLOCK, CENTER, STRETCH }
}

namespace unoidl.com.sun.star.table {
    public struct TableColumnSeparator { public short Position; public bool IsVisible; }
    public interface XCell { }
    public interface XCellRange { XCellRange getCellRangeByPosition(int left, int top, int right, int bottom); }
    public interface XTableRows : container.XIndexAccess { void insertByIndex(int index, int count); void removeByIndex(int index, int count); }
}

namespace unoidl.com.sun.star.text {
    public interface XTextRange {
        XText getText();
        XTextRange getStart();
        XTextRange getEnd();
        string getString();
        void setString(string text);
    }
    public interface XSimpleText : XTextRange {
        XTextCursor createTextCursor();
        void insertString(XTextRange range, string text, bool absorb);
        void insertControlCharacter(XTextRange range, short controlCharacter, bool absorb);
    }
    public interface XText : XSimpleText { void insertTextContent(XTextRange range, XTextContent content, bool absorb); }
    public interface XTextCursor : XTextRange { void gotoRange(XTextRange range, bool expand); }
    public interface XParagraphCursor : XTextCursor {
        bool isStartOfParagraph();
        bool gotoEndOfParagraph(bool expand);
        bool gotoPreviousParagraph(bool expand);
    }
    public interface XTextContent : lang.XComponent { XTextRange getAnchor(); }
    public interface XTextField : XTextContent { }
    public interface XTextFieldsSupplier { container.XEnumerationAccess getTextFields(); }
    public interface XTextDocument : frame.XModel, lang.XComponent { XText getText(); }
    public interface XTextTableCursor {
        bool goLeft(short count, bool expand);
        bool goRight(short count, bool expand);
        bool goUp(short count, bool expand);
        bool goDown(short count, bool expand);
        bool mergeRange();
    }
    public interface XTextTable : XTextContent {
        void initialize(int rows, int columns);
        table.XTableRows getRows();
        table.XCell getCellByName(string cellName);
        XTextTableCursor createCursorByCellName(string cellName);
    }
    public static class ControlCharacter {
        public const short PARAGRAPH_BREAK = 0, LINE_BREAK = 1, HARD_HYPHEN = 2, SOFT_HYPHEN = 3, HARD_SPACE = 4, APPEND_PARAGRAPH = 5;
    }
    public static class HoriOrientation { public const short NONE = 0, RIGHT = 1, CENTER = 2, LEFT = 3, FULL = 6; }
}

namespace unoidl.com.sun.star.document {
    public interface XDocumentProperties {
        string Title { get; set; }
        string Subject { get; set; }
        string Generator { get; set; }
        string Description { get; set; }
        string Author { get; set; }
        string[] Keywords { get; set; }
    }
    public interface XDocumentPropertiesSupplier { XDocumentProperties getDocumentProperties(); }
    public interface XDocumentInsertable { void insertDocumentFromURL(string url, beans.PropertyValue[] options); }
}

namespace unoidl.com.sun.star.drawing {
    public interface XShape { void setSize(awt.Size size); }
}

namespace unoidl.com.sun.star.graphic {
    public interface XGraphic { }
    public interface XGraphicProvider { XGraphic queryGraphic(beans.PropertyValue[] mediaProperties); }
}

namespace unoidl.com.sun.star.io {
    public interface XOutputStream { void writeBytes(byte[] data); void flush(); void closeOutput(); }
    public interface XStream { XOutputStream getOutputStream(); }
    public interface XActiveDataSource { void setOutputStream(XOutputStream stream); }
    public interface XTextOutputStream : XOutputStream { void writeString(string text); }
}

namespace unoidl.com.sun.star.embed {
    public static class ElementModes { public const int READ = 1, SEEKABLE = 2, WRITE = 4, READWRITE = 7; }
    public interface XStorage { io.XStream openStreamElement(string name, int mode); }
}
