/*
 * Provides helpers for building WPF report tables: signed number text; header, footer and content
 * cells that differ only in border and alignment; and tables or grids whose columns all share one
 * width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CPSProUI.Reporting.DataObjects
{
    public abstract class TabledDataObject : BaseDataObject
    {
        /// <summary>
        /// Positive values get an explicit plus, e.g. 3 becomes "+3"; zero and negatives use
        /// ToString, giving "0" and "-2".
        /// </summary>
        protected string GetNumericString(int value)
        {
            if (value > 0)
            {
                return string.Format("+{0}", value);
            }
            return value.ToString();
        }

        protected TabledDataObject() { }

        /// <summary>
        /// Text is centered. Null or empty content gives a cell with no paragraph that still keeps
        /// its bottom rule and padding.
        /// </summary>
        protected TableCell GetHeaderCell(string content)
        {
            TableCell cell = new TableCell();
            if (content != null && content != String.Empty)
            {
                Paragraph p = new Paragraph();
                p.TextAlignment = TextAlignment.Center;
                p.Inlines.Add(new Run(content));
                cell.Blocks.Add(p);
            }
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            cell.BorderThickness = new Thickness(0,0,0,1);
            cell.Padding = new Thickness(5,2,5,2);
            return cell;
        }

        /// <summary>
        /// Mirrors the header cell but draws a one-unit top border and lets the caller choose the
        /// alignment.
        /// </summary>
        protected TableCell GetFooterCell(string content, TextAlignment alignment)
        {
            TableCell cell = new TableCell();
            if (content != null && content != String.Empty)
            {
                Paragraph p = new Paragraph();
                p.TextAlignment = alignment;
                p.Inlines.Add(new Run(content));
                cell.Blocks.Add(p);
            }
            cell.BorderBrush = System.Windows.Media.Brushes.Black;
            cell.BorderThickness = new Thickness(0,1,0,0);
            cell.Padding = new Thickness(5,2,5,2);
            return cell;
        }

        /// <summary>
        /// Unlike header and footer cells, this one has no border, only the shared 5,2,5,2 padding.
        /// </summary>
        protected TableCell GetContentCell(string content, TextAlignment alignment)
        {
            TableCell cell = new TableCell();
            if (content != null && content != String.Empty)
            {
                Paragraph p = new Paragraph();
                p.TextAlignment = alignment;
                p.Inlines.Add(new Run(content));
                cell.Blocks.Add(p);
            }
            cell.Padding = new Thickness(5,2,5,2);
            return cell;
        }

        /// <summary>
        /// The int width becomes a fixed GridLength in device-independent pixels, and a numColumns
        /// of zero or less yields a table with no columns.
        /// </summary>
        protected Table GetColumnedTable(int numColumns, int width)
        {
            Table table = new Table();
            for (int i = 0; i < numColumns; i++)
            {
                TableColumn tc = new TableColumn();
                tc.Width = new GridLength(width);
                table.Columns.Add(tc);
            }
            return table;
        }

        /// <summary>
        /// Every column gets the same GridLength; with 1 star each, N columns split the available
        /// width evenly.
        /// </summary>
        protected Table GetColumnedTable(int numColumns, GridLength width)
        {
            Table table = new Table();
            for (int i = 0; i < numColumns; i++)
            {
                TableColumn tc = new TableColumn();
                tc.Width = width;
                table.Columns.Add(tc);
            }
            return table;
        }

        /// <summary>
        /// Builds a layout Grid with one column definition per column and no rows, stretched to
        /// fill its container horizontally.
        /// </summary>
        protected Grid GetGrid(int numColumns, GridLength width)
        {
            Grid table = new Grid();
            for (int i = 0; i < numColumns; i++)
            {
                ColumnDefinition tc = new ColumnDefinition();
                tc.Width = width;
                table.ColumnDefinitions.Add(tc);
            }
            table.HorizontalAlignment = HorizontalAlignment.Stretch;
            return table;
        }
    }
}
