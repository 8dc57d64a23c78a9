using System;
using System.Windows;
using System.Windows.Documents;

namespace WpfChart {
  /// <summary>
  /// Handles the pagination of a chart for printing
  /// </summary>
  public class ChartPaginator : DocumentPaginator {
    #region Private Fields

    /// <summary>
    /// A reference to the chart on which the printing functions will operate.
    /// </summary>
    /// <value>The chart canvas.</value>
    private ChartCanvas _chartCanvas;

    /// <summary>
    /// Contains the snapshot elements in this printing job, empty if there are none.
    /// </summary>
    /// <value>The metadata elements.</value>
    private ISnapshotElement[] _metadataElements;

    private bool _isPageCountValid;
    private int _pageCount;
    private ChartPrintOptions _printOptions;

    #endregion

    #region Class constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartPaginator" /> class.
    /// </summary>
    /// <param name="chart">The chart canvas on which the paginating functions will operate.</param>
    /// <param name="metadataElements">Metadata snapshot elements.</param>
    /// <param name="printOptions">Chart print options on which the paginating process with operate.</param>
    public ChartPaginator(ChartCanvas chart, ISnapshotElement[] metadataElements, ChartPrintOptions printOptions) {
      _chartCanvas = chart;
      // The array is cloned so later changes to the caller's array do not change pages; the
      // elements themselves are shared.
      _metadataElements = (ISnapshotElement[])metadataElements.Clone();
      // Setting PrintOptions computes the page count, so the canvas and metadata must be set
      // before this.
      PrintOptions = printOptions;
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets a value indicating whether to use infinite pages or a single page for the chart.
    /// </summary>
    /// <value><c>true</c> if [use infinite pages]; otherwise, <c>false</c>.</value>
    public bool UseInfinitePages {
      get {
        return _useInfinitePages;
      }
      set {
        if(_useInfinitePages != value) {
          _useInfinitePages = value;
          _isPageCountValid = false;
          // The page count depends on this setting, so it is recomputed.
          ComputePageCount();
        }
      }
    }
    private bool _useInfinitePages;
    #endregion

    #region Public Methods

    /// <summary>
    /// When overridden in a derived class, returns the element to be paginated.
    /// </summary>
    /// <returns>The element that contains the content of the <see cref="T:System.Windows.Documents.DocumentPaginator"/>.</returns>
    public override DocumentPage GetPage(int pageNumber) {
      // Each page builds its own element and redoes the metadata arrangement, so page layout
      // depends only on the options and the chart.
      var page = new ChartPageElement(_chartCanvas, _metadataElements, PrintOptions, pageNumber, PageCount);
      page.Width = PrintOptions.PageSize.Width;
      page.Height = PrintOptions.PageSize.Height;
      if(PrintOptions.IsContinuous) {
        double left = 0.0d;
        double right = 0.0d;
        // Continuous mode keeps the left margin only on the first page and the right only on the
        // last, so pages join edge to edge.
        if(pageNumber == 0) {
          left = PrintOptions.PageMargins.Left;
        }
        if(pageNumber == PageCount - 1) {
          right = PrintOptions.PageMargins.Right;
        }
        page.Margin = new Thickness(left, PrintOptions.PageMargins.Top, right, PrintOptions.PageMargins.Bottom);
        if(pageNumber == PageCount - 1) {
          // Infinite pages need to span the full width of the entire chart...
          if(UseInfinitePages) {
            // One page wide enough for the whole chart plus 75 and both margins.
            page.Width = _chartCanvas.ScaleX * _chartCanvas.MaxPoints + 75 + PrintOptions.PageMargins.Left + PrintOptions.PageMargins.Right;
          }
          else {
            page.Width = page.ComputeRequiredSize().Width;
          }
        }
      }
      else {
        page.Margin = PrintOptions.PageMargins;
      }
      page.Measure(new Size(page.Width, page.Height));
      page.Arrange(new Rect(0, 0, page.Width, page.Height));
      return new DocumentPage(page);
    }

    /// <summary>
    /// Gets a value indicating whether [is page count valid].
    /// </summary>
    /// <value><c>true</c> if [is page count valid]; otherwise, <c>false</c>.</value>
    public override bool IsPageCountValid {
      get {
        return _isPageCountValid;
      }
    }

    /// <summary>
    /// Computes the page count.
    /// </summary>
    public override void ComputePageCount() {
      // This will compute the appropriate page count...
      var page = new ChartPageElement(_chartCanvas, _metadataElements, PrintOptions, 0, 1);

      if(PrintOptions.ChartPrintType == ChartPrintType.WholeChart) {
        #region ScalingMode

        if(PrintOptions.WholeChartScaleMode == WholeChartScaleMode.FitToPage) {
          double printableWidth = PrintOptions.PrintableArea.Width - page.GetFirstChartPageOffset();
          if(printableWidth > 0) {
            // Fit to page: points spread over the width left after the offset. Example: 700 of
            // width over 3500 points gives 0.2.
            double optScale = (printableWidth) / _chartCanvas.MaxPoints;
            _chartCanvas.SetScale(optScale, false);
          }
        }
        else if(PrintOptions.WholeChartScaleMode == WholeChartScaleMode.Scaled) {
          double optScale = 1.0;
          if(PrintOptions.WholeChartScale != 0 && _chartCanvas.Frequency != 0) {
            // Example: a WholeChartScale of 25 at 500 Hz gives 96/12500 = 0.00768 device units per
            // point; either value at zero leaves the scale at 1.
            optScale = 96 / (PrintOptions.WholeChartScale * (double)_chartCanvas.Frequency);
          }
          _chartCanvas.SetScale(optScale, false);
        }
        #endregion
        double overallChartWidth = page.GetFirstChartPageOffset() + _chartCanvas.MaxPoints * _chartCanvas.ScaleX;
        if(PrintOptions.IsContinuous) {
          if(UseInfinitePages) {
            _pageCount = 1;
          }
          else {
            // Pages in continuous mode are counted over full page widths plus both outer margins,
            // as only the outer pages carry margins.
            _pageCount = (int)Math.Ceiling((overallChartWidth + PrintOptions.PageMargins.Left + PrintOptions.PageMargins.Right) / (PrintOptions.PageSize.Width));
          }
        }
        else {
          _pageCount = (int)Math.Ceiling(overallChartWidth / PrintOptions.PrintableArea.Width);
        }

      }
      else {
        _pageCount = 1;
        double desiredChartWidth = PrintOptions.PrintableArea.Width - page.GetFirstChartPageOffset();

        if(desiredChartWidth > 0) {
          // Keeps the same first visible point: its index is read at the old scale and panned to
          // again at the new one.
          int position = (int)(_chartCanvas.VirtualOffset.X / _chartCanvas.ScaleX);
          double scale = desiredChartWidth / _chartCanvas.VisiblePoints;
          _chartCanvas.SetScale(scale, false);
          _chartCanvas.PanTo(position * scale, false);
        }
      }
      // Metadata-only pages come before the chart pages and are counted in.
      _pageCount += page.GetPreChartNumberOfPages();
      _isPageCountValid = true;
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>The count.</value>
    public override int PageCount {
      get {
        return _pageCount;
      }
    }

    /// <summary>
    /// Gets or sets the size of the page to be printed.
    /// </summary>
    /// <value>The size of the page.</value>
    public override Size PageSize {
      get {
        return PrintOptions.PageSize;
      }
      set {
        if(PrintOptions.PageSize != value) {
          PrintOptions.PageSize = value;
          _isPageCountValid = false;
          // A page size change recomputes the page count, which also rescales the chart canvas.
          ComputePageCount();
        }
      }
    }

    /// <summary>
    /// Gets or sets the print options.
    /// </summary>
    /// <value>The print options.</value>
    public ChartPrintOptions PrintOptions {
      get {
        return _printOptions;
      }
      private set {
        _printOptions = value;
        _isPageCountValid = false;
        // Setting options always recomputes the page count, which can rescale and pan the shared
        // chart canvas.
        ComputePageCount();
      }
    }

    /// <summary>
    /// Gets the source.
    /// </summary>
    /// <value>The source.</value>
    public override IDocumentPaginatorSource Source {
      get {
        return null;
      }
    }

    #endregion
  }
}
