/*
 * Builds an editable score table from a NumericalScoreChartProvider: a header row of column
 * labels, a header column of row labels, and one NumericalPicker per row and column bound two-way
 * to that cell's score Value with a range of -3 to 3. Focusing a picker sets ActivePicker, whose
 * change callback turns the picker's grid position into zero-based cell indexes, stores them in a
 * shared _GridSelection, switches the matching header highlights and raises bubbling selection
 * events. In the other direction, changing Selection's Row or Column finds the picker by name,
 * focuses it and sets ActivePicker, so both paths end in the same state. The header and picker
 * names are the lookup keys for this round trip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Prinonia.Controls;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for NumericalScoreGrid.xaml
    /// </summary>
    public partial class NumericalScoreGrid : UserControl
    {
        #region Routed Events
        //Routed evt declarations  
        public static RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericalScoreGrid));

        /// <summary>
        /// Row and column events are raised only on the first selection or when the selected
        /// picker's row or column differs from the previous one, while SelectionChangedEvent is
        /// raised on every ActivePicker change.
        /// </summary>
        public static RoutedEvent SelectionRowChangedEvent = EventManager.RegisterRoutedEvent("SelectionRowChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericalScoreGrid));
        public static RoutedEvent SelectionColumnChangedEvent = EventManager.RegisterRoutedEvent("SelectionColumnChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericalScoreGrid));

        //CLR event handlers to allow simple registration of the control's routed events  
        public event RoutedEventHandler SelectionChanged
        {
            // The accessors forward to AddHandler and RemoveHandler, so a handler attached here is
            // the same as one attached to the routed event directly.
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event RoutedEventHandler SelectionRowChanged
        {
            add { AddHandler(SelectionRowChangedEvent, value); }
            remove { RemoveHandler(SelectionRowChangedEvent, value); }
        }

        public event RoutedEventHandler SelectionColumnChanged
        {
            add { AddHandler(SelectionColumnChangedEvent, value); }
            remove { RemoveHandler(SelectionColumnChangedEvent, value); }
        }
        #endregion

        /// <summary>
        /// Source of the columns, rows and score objects, read in the constructor to build the
        /// grid.
        /// </summary>
        private Prinonia.Polygraph.Analysis.NumericalScoreChartProvider mProvider;
        /// <summary>
        /// Created lazily by SetSelection, so its GridSelectionChanged subscription is made only
        /// once. It holds zero-based cell indexes, not grid positions.
        /// </summary>
        private _GridSelection mSelection;

        public NumericalScoreGrid(Prinonia.Polygraph.Analysis.NumericalScoreChartProvider provider)
            : base()
        {
            // InitializeComponent must run first so theGrid exists before PopulateTheGrid fills
            // it.
            InitializeComponent();
            mProvider = provider;
            PopulateTheGrid();
        }

        /// <summary>
        /// The picker treated as selected. It is set by picker focus and by selection changes, and
        /// is null until the first of those.
        /// </summary>
        public NumericalPicker ActivePicker
        {
            get { return (NumericalPicker)GetValue(ActivePickerProperty); }
            set { SetValue(ActivePickerProperty, value); }
        }

        public static DependencyProperty ActivePickerProperty =
           DependencyProperty.Register("ActivePicker", typeof(NumericalPicker), typeof(NumericalScoreGrid), new PropertyMetadata(null, new PropertyChangedCallback(
                   OnActivePickerChanged)));

        /// <summary>
        /// WPF runs this only when ActivePicker takes a different value. Grid positions are one
        /// past the cell indexes because row 0 and column 0 hold headers, so a picker at grid row
        /// 2, column 1 becomes selection (1, 0). SetSelection stores it through _setSelection,
        /// which raises no GridSelectionChanged, so this does not loop back into focusing the
        /// picker.
        /// </summary>
        private static void OnActivePickerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NumericalScoreGrid nsg = o as NumericalScoreGrid;


            
            // column and row labels
            NumericalPicker oldPick = e.OldValue as NumericalPicker;
            NumericalPicker newPick= e.NewValue as NumericalPicker;
            if (newPick != null)
                nsg.SetSelection(((int)newPick.GetValue(Grid.RowProperty)) - 1, ((int)newPick.GetValue(Grid.ColumnProperty)) - 1);
            // SelectionChanged is raised even when ActivePicker is cleared to null. The row and
            // column steps below need a picker.
            nsg.RaiseEvent(new RoutedEventArgs(NumericalScoreGrid.SelectionChangedEvent, nsg));
            if (newPick == null) return;
            // With no previous picker nothing is highlighted yet, so both headers are switched on
            // and both the row and column events are raised.
            if (oldPick == null)
            {
                // initial selection event
                HighlightableLabel hl;
                // Header labels are named by grid position, so the picker's Grid.Column and
                // Grid.Row find them directly, without the minus one.
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_colhead_{0}", newPick.GetValue(Grid.ColumnProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = true;
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_rowhead_{0}", newPick.GetValue(Grid.RowProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = true;
                nsg.SetSelection(((int)newPick.GetValue(Grid.RowProperty)) - 1, ((int)newPick.GetValue(Grid.ColumnProperty)) - 1);

                nsg.RaiseEvent(new RoutedEventArgs(NumericalScoreGrid.SelectionRowChangedEvent, nsg));
                nsg.RaiseEvent(new RoutedEventArgs(NumericalScoreGrid.SelectionColumnChangedEvent, nsg));

                return;
            }

            // On a move to another row, the old row header is switched off before the new one is
            // switched on. A move within the same row leaves the row headers and the row event
            // untouched.
            if ((int)oldPick.GetValue(Grid.RowProperty) != (int)newPick.GetValue(Grid.RowProperty))
            {
                HighlightableLabel hl;
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_rowhead_{0}", oldPick.GetValue(Grid.RowProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = false;
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_rowhead_{0}", newPick.GetValue(Grid.RowProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = true;
                nsg.SetSelection(((int)newPick.GetValue(Grid.RowProperty)) - 1, ((int)newPick.GetValue(Grid.ColumnProperty)) - 1);

                nsg.RaiseEvent(new RoutedEventArgs(NumericalScoreGrid.SelectionRowChangedEvent, nsg));
            }
            // This is checked independently of the row, so a diagonal move raises both events, the
            // row event first.
            if ((int)oldPick.GetValue(Grid.ColumnProperty) != (int)newPick.GetValue(Grid.ColumnProperty))
            {
                HighlightableLabel hl;
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_colhead_{0}", oldPick.GetValue(Grid.ColumnProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = false;
                hl = LogicalTreeHelper.FindLogicalNode(nsg, string.Format("_colhead_{0}", newPick.GetValue(Grid.ColumnProperty))) as HighlightableLabel;
                if (hl != null) hl.IsHighlighted = true;
                nsg.SetSelection(((int)newPick.GetValue(Grid.RowProperty)) - 1, ((int)newPick.GetValue(Grid.ColumnProperty)) - 1);

                nsg.RaiseEvent(new RoutedEventArgs(NumericalScoreGrid.SelectionColumnChangedEvent, nsg));
            }
        }

        /// <summary>
        /// Builds the layout from the provider. The header row is added only when there are
        /// columns, and the header column only when RowCount is positive. rowIndex and colIndex
        /// then carry an offset of 1, or 0 without that header, into every later position.
        /// </summary>
        private void PopulateTheGrid()
        {
            theGrid.Children.Clear();
            int colIndex = 0;
            int rowIndex = 0;

            if (mProvider.Columns.Count > 0)
            { 
                theGrid.RowDefinitions.Add(new RowDefinition());
                rowIndex = 1;
            }
            if (mProvider.RowCount > 0)
            { 
                theGrid.ColumnDefinitions.Add(new ColumnDefinition());
                colIndex = 1;
            }

            // Column headers, column definition
            for(int i = 0; i < mProvider.Columns.Count; i++)
            { 
                string key = mProvider.Columns[i].Label;
                theGrid.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)});
                HighlightableLabel lbl = new HighlightableLabel();
                lbl.Margin = new Thickness(2, 2, 1, 2);
                lbl.Padding = new Thickness(5, 1, 1, 1);
                // The name encodes the grid column, for example _colhead_1 for the first data
                // column when a header column exists.
                lbl.Name = string.Format("_colhead_{0}", i + colIndex);
                // FindResource throws if no resource with this key can be reached from the
                // control.
                lbl.Style = (Style)FindResource("HighlightableLabel");
                lbl.Content = key;
                lbl.SetValue(Grid.RowProperty, 0);
                lbl.SetValue(Grid.ColumnProperty, i + colIndex);
                theGrid.Children.Add(lbl);
            }

            // row headers, row definition
            int rowCounter = 0;
            // Rows are counted as they are enumerated because headers and pickers are placed by
            // order, not by anything in RowDescriptor.
            foreach(NumericalScoreChartProvider.RowDescriptor desc in mProvider.Rows)
            {
                theGrid.RowDefinitions.Add(new RowDefinition());

                HighlightableLabel lbl = new HighlightableLabel();
                lbl.Margin = new Thickness(3, 2, 2, 2);
                lbl.Padding = new Thickness(5, 1, 1, 1);
                lbl.Name = string.Format("_rowhead_{0}", rowCounter + rowIndex);
                lbl.Style = (Style)FindResource("HighlightableLabel");
                lbl.Content = desc.Label;
                lbl.SetValue(Grid.RowProperty, rowCounter + rowIndex);
                lbl.SetValue(Grid.ColumnProperty, 0);
                theGrid.Children.Add(lbl);

                rowCounter++;
            }

            // pickers
            rowCounter = 0;
            // This is a second pass over the same rows. Each row's Scores is indexed by column
            // position, so it must hold at least Columns.Count entries.
            foreach(NumericalScoreChartProvider.RowDescriptor desc in mProvider.Rows)
            {
                for(int i = 0; i < mProvider.Columns.Count; i++)
                {
                    NumericalPicker np = new NumericalPicker();
                    np.ClipNumberToMinMax = true;
                    // TwoWay with the PropertyChanged trigger writes each change back to the
                    // score's Value at once, not only when focus is lost.
                    np.SetBinding(NumericalPicker.NumberProperty, new Binding("Value") { Source=desc.Scores[i], Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    // Unlike the headers, picker names use zero-based cell indexes, matching what
                    // SetSelection stores. mSelection_GridSelectionChanged rebuilds this name from
                    // Selection.Row and Selection.Column.
                    np.Name = string.Format("_picker_{0}_{1}", rowCounter, i);
                    np.HorizontalAlignment = HorizontalAlignment.Stretch;
                    np.VerticalAlignment = VerticalAlignment.Center;
                    np.SetValue(Grid.RowProperty, rowCounter + rowIndex);
                    np.SetValue(Grid.ColumnProperty, i + colIndex);
                    // Focus is the only way user interaction changes ActivePicker.
                    np.GotFocus += new RoutedEventHandler(picker_GotFocus);
                    np.Min = -3;
                    np.Max = 3;

                    theGrid.Children.Add(np);
           
                }

                rowCounter++;
            }

        }

        /// <summary>
        /// Handle incidental selection through keyboard, mouse, etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void picker_GotFocus(object sender, RoutedEventArgs e)
        {
            // Setting the picker that is already active does not rerun OnActivePickerChanged, so
            // focusing the current cell again raises no events.
            ActivePicker = sender as NumericalPicker;
        }

        /// <summary>
        /// Set the current selection for keyboard navigation purposes
        /// </summary>
        /// <param name="row">The selected row</param>
        /// <param name="column">The selected column</param>
        private void SetSelection(int row, int column)
        {
            // The first call creates the selection object and subscribes to it. Later calls update
            // it silently through _setSelection, so indexes set from here never trigger
            // GridSelectionChanged.
            if (mSelection == null)
            {
                mSelection = new _GridSelection(row, column);
                mSelection.GridSelectionChanged += new EventHandler(mSelection_GridSelectionChanged);
            }
            else
                mSelection._setSelection(row, column);
        }

        /// <summary>
        /// Reacts to outside changes made through Selection.Row, Selection.Column or
        /// Selection.SetSelection. Focusing the picker raises GotFocus, which sets ActivePicker,
        /// and the assignment that follows also sets it when Focus raises no GotFocus. Setting the
        /// same picker twice is ignored.
        /// </summary>
        void mSelection_GridSelectionChanged(object sender, EventArgs e)
        {

            if (Selection == null) return;
            string s = string.Format("_picker_{0}_{1}", Selection.Row, Selection.Column);
            // An index with no picker, such as row -1 or a column past the end, finds nothing, so
            // the change is ignored while Selection keeps the out-of-range values.
            NumericalPicker pick = LogicalTreeHelper.FindLogicalNode(theGrid, s) as NumericalPicker;
            if (pick == null) return;
            pick.Focus();
            ActivePicker = pick;
        }

        /// <summary>
        /// Never returns null. The first access creates a selection at row -1, column 0, which
        /// matches no picker, so reading Selection focuses nothing.
        /// </summary>
        public GridSelection Selection 
        { 
            get 
            {
                if (mSelection == null) SetSelection(-1, 0);
                return mSelection;
            } 
        }

        /// <summary>
        /// Public view of the selection. Callers move it through Row, Column or SetSelection, all
        /// using zero-based cell indexes.
        /// </summary>
        public abstract class GridSelection
        {
            public abstract void SetSelection(int row, int col);
            public virtual int Row { get; set; }
            public virtual int Column { get; set; }
        }
        private class _GridSelection : GridSelection
        {
            private int mRow;
            private int mColumn;
            public event EventHandler GridSelectionChanged;

            public _GridSelection(int row, int col)
            {
                mRow = row;
                mColumn = col;
            }

            /// <summary>
            /// Setting Row alone raises GridSelectionChanged at once with the current Column, so
            /// setting Row and then Column focuses an in-between cell first. SetSelection changes
            /// both with one event.
            /// </summary>
            public override int Row
            {
                get { return mRow; }
                set 
                {
                    if (mRow != value)
                    {
                        mRow = value;
                        if (GridSelectionChanged != null) GridSelectionChanged(this, EventArgs.Empty);
                    }
                }
            }
            public override int Column
            {
                get { return mColumn; }
                set
                {
                    if (mColumn != value)
                    {
                        mColumn = value;
                        if (GridSelectionChanged != null) GridSelectionChanged(this, EventArgs.Empty);
                    }
                }
            }
            /// <summary>
            /// Raises at most one GridSelectionChanged, and none when both values are unchanged.
            /// </summary>
            public override void SetSelection(int row, int col)
            {
                bool bChanged = ((mRow != row) || (mColumn != col));
                this._setSelection(row, col);
                if (bChanged)
                {
                    if (GridSelectionChanged != null) GridSelectionChanged(this, EventArgs.Empty);
                }
            }
            /// <summary>
            /// Changes the fields without raising the event. The grid uses it when the selection
            /// follows ActivePicker rather than driving it.
            /// </summary>
            internal void _setSelection(int row, int col)
            {
                mRow = row;
                mColumn = col;
            }
        }
    }

    /// <summary>
    /// A Label with a bool IsHighlighted property, false by default, which OnActivePickerChanged
    /// switches on the headers of the selected row and column.
    /// </summary>
    public class HighlightableLabel : Label
    {
        public static DependencyProperty IsHighlightedProperty
            = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(HighlightableLabel));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
    }
}
