/*
 * Holds the UNO component context and service manager for an office session, along with the
 * desktop, window, frame and text document that callers assign, and releases them in Close. Its
 * static helpers turn WPF colors into the office's integer form. They also set character and
 * paragraph properties through a cursor's property set and return the same cursor so calls can be
 * chained.
 */
using System.Windows.Media;
using uno;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.style;
using unoidl.com.sun.star.text;
using unoidl.com.sun.star.uno;

namespace CPSProUI.Reporting {
    public class OpenOfficeContext {
        private XFrame _frame;
        private XWindow _window;
        private XTextDocument _doc;
        private XDesktop _desktop;
        private XMultiComponentFactory _fac;
        private XComponentContext _ctx;

        /// <summary>
        /// The service manager is fetched once here and kept for the object's lifetime, so ctx must
        /// not be null.
        /// </summary>
        public OpenOfficeContext(XComponentContext ctx) {
            _ctx = ctx;
            _fac = _ctx.getServiceManager();
        }

        public XComponentContext Context { get { return _ctx; } }
        public XMultiComponentFactory Factory { get { return _fac; } }
        public XWindow Window { get { return _window; } set { _window = value; } }
        public XFrame Frame {  get { return _frame; } set { _frame = value; } }
        public XDesktop Desktop { get { return _desktop; } set { _desktop = value; } }
        public XTextDocument Document { get { return _doc; } set { _doc = value; } }

        /// <summary>
        /// Disposes the document, then the window, then terminates the desktop. Each step has its
        /// own try block, so a failure in one does not skip the rest. A field is cleared only when
        /// its step did not throw, and the frame is left untouched.
        /// </summary>
        public void Close() {
            try {
                if (_doc != null) {
                    _doc.dispose();
                }
                _doc = null;
            }
            catch {
            }
            try {
                if (_window != null) {
                    _window.dispose();
                }
                _window = null;
            }
            catch {
            }
            try {
                if (_desktop != null) {
                    _desktop.terminate();
                }
                _desktop = null;
            }
            catch {
            }
        }

        /// <summary>
        /// The top byte holds transparency rather than opacity, so WPF alpha is inverted. For
        /// example, opaque red (A 255, R 255) gives 0x00FF0000 = 16711680, while A 128 puts 127 in
        /// the top byte.
        /// </summary>
        public static int ColorToInt(Color color) {
            int alpha = (255 - color.A) << 24;
            int red = color.R << 16;
            int green = color.G << 8;
            int blue = color.B;
            return alpha + red + green + blue;
        }

        /// <summary>
        /// Takes the four bytes from high to low and uses them directly as alpha, red, green and
        /// blue.
        /// </summary>
        public static Color IntToColor(int intColor) {
            byte alpha = (byte)((intColor & 0xFF000000) >> 24);
            byte red = (byte)((intColor & 0x00FF0000) >> 16);
            byte green = (byte)((intColor & 0x0000FF00) >> 8);
            byte blue = (byte)((intColor & 0x000000FF) >> 0);
            return Color.FromArgb(alpha, red, green, blue);
        }

        public static XTextCursor ModifyTextCursor(XTextCursor txtCursor, Color textColor, bool boldText, bool italicText = false) {
            return ModifyTextCursor(txtCursor, ColorToInt(textColor), boldText, italicText);
        }

        /// <summary>
        /// A cursor that is not a property set is returned unchanged. Posture 2 and 0 are the
        /// italic and none font slants, and weight 150 and 100 are bold and normal.
        /// </summary>
        public static XTextCursor ModifyTextCursor(XTextCursor txtCursor, int textColor, bool bold, bool italic) {
            XPropertySet cursor = txtCursor as XPropertySet;
            if (cursor != null) {
                if (italic) {
                    cursor.setPropertyValue("CharPosture", new Any((short)2));
                }
                else {
                    cursor.setPropertyValue("CharPosture", new Any((short)0));
                }
                float value = bold ? 150 : 100;
                cursor.setPropertyValue("CharWeight", new Any(value));
                cursor.setPropertyValue("CharColor", new Any(textColor));
            }
            return txtCursor;
        }

        public static XTextCursor ModifyTextCursor(XTextCursor txtCursor, string fontname, int fontHeight) {
            XPropertySet cursor = txtCursor as XPropertySet;
            if (cursor != null) {
                cursor.setPropertyValue("CharFontName", new Any(fontname));
                cursor.setPropertyValue("CharHeight", new Any(fontHeight));
            }
            return txtCursor;
        }

        /// <summary>
        /// ParaAdjust is a paragraph property, so it applies to the whole paragraphs the cursor
        /// touches.
        /// </summary>
        public static XTextCursor ModifyTextCursorAlignment(XTextCursor txtCursor, ParagraphAdjust alignment) {
            XPropertySet cursor = txtCursor as XPropertySet;
            if (cursor != null) {
                cursor.setPropertyValue("ParaAdjust", new Any((short)alignment));
            }
            return txtCursor;
        }

    }
}
