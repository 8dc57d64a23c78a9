/*
 * Wraps an office text table and addresses cells by 1-based column and row, turning them into
 * names like B3 through a shared, locked builder. Some methods work on the table's property set:
 * split, background, margins and column widths. The others go through its rows, cells and cell
 * cursors, and the builder-style ones return the same wrapper. A table built from a context is
 * created and sized but not placed in the document.
 */
using System.Text;
using uno;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.style;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.text;
using unoidl.com.sun.star.uno;

namespace CPSProUI.Reporting {
    public class OpenOfficeTable {
        private XTextTable _xtable;
        static readonly string[] _colNames;
        static readonly StringBuilder _colNameBuilder;

        static OpenOfficeTable() {
            _colNames = new string[26];
            for (int i = 0; i < 26; i++) {
                _colNames[i] = ((char)('A' + i)).ToString();
            }
            _colNameBuilder = new StringBuilder();
        }

        public OpenOfficeTable(XTextTable table) {
            _xtable = table;
        }

        /// <summary>
        /// The context's document must be set and must act as a service factory. initialize sizes
        /// the table while it is not yet part of any text.
        /// </summary>
        public OpenOfficeTable(OpenOfficeContext context, int rows, int columns) {
            _xtable = (XTextTable)(context.Document as XMultiServiceFactory).createInstance("com.sun.star.text.TextTable");
            _xtable.initialize(rows, columns);
        }

        public XTextTable XTable {
            get { return _xtable; }
        }

        public bool AllowSplit {
            get { return (bool)((_xtable as XPropertySet).getPropertyValue("Split").Value); }
            set { (_xtable as XPropertySet).setPropertyValue("Split", new Any(value)); }
        }

        public void InsertRows(int index, int count) {
            _xtable.getRows().insertByIndex(index, count);
        }

        /// <summary>
        /// Inserts one row at the index of the current last row, count - 1.
        /// </summary>
        public void AppendRow() {
            _xtable.getRows().insertByIndex(_xtable.getRows().getCount() - 1, 1);
        }

        public void RemoveRows(int index, int count) {
            _xtable.getRows().removeByIndex(index, count);
        }

        /// <summary>
        /// Callers pass the column first, but GetCellName takes the row first, so the order is
        /// swapped here.
        /// </summary>
        public XCell GetCell(int col, int row) {
            return _xtable.getCellByName(GetCellName(row, col));
        }

        public XTextCursor GetCellTextCursor(int col, int row) {
            XText textCell = GetCell(col, row) as XText;
            XTextCursor myTextCursor = null;
            if (textCell != null) {
                myTextCursor = textCell.createTextCursor();
            }            
            return myTextCursor;
        }

        public string GetCellText(int col, int row) {
            XText textCell = _xtable.getCellByName(GetCellName(row, col)) as XText;
            return textCell.getString();
        }

        /// <summary>
        /// Null or empty text leaves the cell as it was, so this overload cannot clear a cell, and
        /// a failed lookup is swallowed.
        /// </summary>
        public void SetCellText(int col, int row, string text) {
            if (!string.IsNullOrEmpty(text)) {
                XText textCell = null;
                try {
                    textCell = _xtable.getCellByName(GetCellName(row, col)) as XText;
                } catch {
                    // ignore
                }
                if (textCell != null) {
                    textCell.setString(text);
                }
            }
        }

        /// <summary>
        /// The alignment is set through a fresh cursor in the cell before the text is written.
        /// Unlike the other overload, empty text is written, and a failed lookup is not caught.
        /// </summary>
        public void SetCellText(int col, int row, string text, ParagraphAdjust alignment) {
            XText textCell = _xtable.getCellByName(GetCellName(row, col)) as XText;
            OpenOfficeContext.ModifyTextCursorAlignment(textCell.createTextCursor(), alignment);
            textCell.setString(text);
        }

        /// <summary>
        /// Extends the selection from the start cell by cols columns and rows rows, moving left or
        /// up when negative, then merges it. For example, row 2, col 1, rows 0, cols 2 selects A2
        /// to C2 and merges three cells, while zero for both does nothing.
        /// </summary>
        public OpenOfficeTable MergeCells(int startRow, int startCol, int rows, int cols) {
            if (rows != 0 || cols != 0) {
                var xRowCursor = _xtable.createCursorByCellName(GetCellName(startRow, startCol));
                if (cols > 0) {
                    xRowCursor.goRight((short)cols, true);
                }
                else if (cols < 0) {
                    xRowCursor.goLeft((short)-cols, true);
                }
                if (rows > 0) {
                    xRowCursor.goDown((short)rows, true);
                }
                else if (rows < 0) {
                    xRowCursor.goUp((short)-rows, true);
                }
                xRowCursor.mergeRange();
            }
            return this;
        }

        public OpenOfficeTable SetBackgroundColor(System.Windows.Media.Color color) {
            var tbl = (_xtable as XPropertySet);
            // Transparency is switched off first, otherwise the color would not show.
            tbl.setPropertyValue("BackTransparent", new Any(false));
            tbl.setPropertyValue("BackColor", new Any(OpenOfficeContext.ColorToInt(color)));
            return this;
        }

        public OpenOfficeTable SetBackgroundTransparent() {
            var tbl = (_xtable as XPropertySet);
            tbl.setPropertyValue("BackTransparent", new Any(true));
            return this;
        }

        /// <summary>
        /// Sets the left and right margins; a negative value leaves that margin unchanged. Useful for nested tables
        /// </summary>
        public OpenOfficeTable SetMargins(int marginLeft, int marginRight) {
            var tbl = (_xtable as XPropertySet);
            // Orientation NONE lets explicit margins apply instead of an automatic alignment, and
            // it is set only when at least one margin is given.
            if (marginLeft >= 0 || marginRight >= 0) {
                tbl.setPropertyValue("HoriOrient", new Any((short)HoriOrientation.NONE));
            }
            if (marginLeft >= 0) {
                tbl.setPropertyValue("LeftMargin", new Any(marginLeft));
            }
            if (marginRight >= 0) {
                tbl.setPropertyValue("RightMargin", new Any(marginRight));
            }
            return this;
        }

        /// <summary>
        /// col is 1-based and colPercentage is a fraction, not 0 to 100. Separator col - 1 is
        /// column col's right edge on the relative scale. For example, with sum 10000, col 2, the
        /// first separator at 3000 and 0.25, the result is 3000 + 2500 = 5500. The last column has
        /// no separator, so it fails the length check, is left unchanged and keeps what remains.
        /// </summary>
        public OpenOfficeTable SetColumnPercentage(int col, double colPercentage) {
            XPropertySet table = _xtable as XPropertySet;
            int tableWidth = (int)(table.getPropertyValue("Width").Value);
            short relativeSum = (short)(table.getPropertyValue("TableColumnRelativeSum").Value);
            Any separatorsValue = table.getPropertyValue("TableColumnSeparators");            
            if (separatorsValue.Value != null) {
                TableColumnSeparator[] cols = (separatorsValue.Value as TableColumnSeparator[]);
                if (cols.Length >= col) {
                    short oldPos = 0;
                    if (col - 1 > 0) {
                        oldPos = cols[col - 2].Position;
                    }
                    cols[col - 1].Position = (short)(oldPos + System.Math.Ceiling(relativeSum * colPercentage)); //integer only
                    // The edited array is inside separatorsValue, so writing separatorsValue back applies the
                    // change.
                    table.setPropertyValue("TableColumnSeparators", separatorsValue);
                }
            }
            return this;
        }

        /// <summary>
        /// Maps columns 1 to 26 onto A to Z and appends the row, so (3, 2) gives B3, and any other
        /// column throws. The lock guards the static builder against concurrent callers.
        /// </summary>
        static string GetCellName(int row, int col) {
            string retVal = null;
            // Because we share a StringBuilder, we need to lock it.
            lock (_colNameBuilder) {
                _colNameBuilder.Clear();                
                _colNameBuilder.Append(_colNames[col - 1]);
                _colNameBuilder.Append(row);
                retVal = _colNameBuilder.ToString();
            }            
            return retVal;
        }
    }
}
