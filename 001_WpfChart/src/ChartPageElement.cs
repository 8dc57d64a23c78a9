using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfChart {
  /// <summary>
  /// The chart page element is a custom <see cref="UserControl"/> derived element 
  /// used to provide a chart snippet to the <see cref="ChartPaginator"/> class for
  /// print purposes.
  /// </summary>
  public class ChartPageElement : UserControl {
    #region Private Fields

    /// <summary>
    /// The chart element
    /// </summary>
    private ChartCanvas _chart;

    /// <summary>
    /// Array of metadata elements to be printed along side the chart.
    /// </summary>
    private ArrangedSnapshotElement[] _metadataElements;

    private ChannelSpinnersSnapshotElement _spinners;

    /// <summary>
    /// The print option references used by this element.
    /// </summary>
    private ChartPrintOptions _printOptions;
    #endregion

    #region Fields for ComputeRequiredSize

    private int _pgCount;
    private int _firstChartPage;
    private double _firstChartPageOffset;
    #endregion

    #region PropertyFields
    private int _pgNumber = 1;

    #endregion

    #region Class Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartPageElement"/> class.
    /// </summary>
    /// <param name="chart">The chart.</param>
    /// <param name="metadataElements">The metadata elements.</param>
    /// <param name="printOptions">The print options.</param>
    public ChartPageElement(ChartCanvas chart, ISnapshotElement[] metadataElements, ChartPrintOptions printOptions, int pgNumber, int pgCount) {
      _chart = chart;
      _printOptions = printOptions;
      // Metadata is arranged here, in the constructor, because the arrangement also sets
      // _firstChartPage and _firstChartPageOffset, which every later size and render call reads.
      _metadataElements = GetArrangedSnapshotElements(metadataElements, _printOptions.PageSize, _printOptions.PageMargins, _printOptions.IsContinuous).ToArray();
      _pgNumber = pgNumber;
      _pgCount = pgCount;
      _spinners = new ChannelSpinnersSnapshotElement(_chart);
      _spinners.BlackAndWhite = _printOptions.IsBlackAndWhite;
    }

    /// <summary>
    /// Width taken on the first chart page before the chart starts: the metadata that shares that
    /// page plus the spinner column. Example: 180 of metadata and 40 of spinners give 220.
    /// </summary>
    public double GetFirstChartPageOffset() {
      return _firstChartPageOffset + _spinners.GetRequiredSize().Width;
    }
    /// <summary>
    /// Number of pages given over wholly to metadata before the chart begins; the paginator adds
    /// this to its chart page count.
    /// </summary>
    public int GetPreChartNumberOfPages() {
      return _firstChartPage;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Computes the width of the required size. This method is typically used to provide input regarding the 
    /// components required minimum width. In our case, it's use is to identify how wide a particular page should 
    /// be when printing continuous paging.
    /// </summary>
    /// <returns></returns>
    public Size ComputeRequiredSize() {
      // Only the last page can be narrower than a full page; every other page keeps its set size.
      if(_pgNumber != _pgCount - 1) {
        return new Size(Width, Height);
      }
      var width = Width - Margin.Left - Margin.Right;
      var spinWidth = _spinners.GetRequiredSize().Width;

      // The chart slice on each later page is found by panning left by whole pages and adding back
      // this first-page offset, so this must match the value OnRender uses.
      var offsetWidth = _firstChartPageOffset + spinWidth;
      double remaining = 0.0;
      double pageXOffset = 0;
      double printChartWidth = 0;

      // We're on the first page which contains other elements/info - so let's process it.
      if(_pgNumber == _firstChartPage) {
        pageXOffset = 0;
        // Full chart width in device units, points times horizontal scale. Example: 5000 points at
        // 0.2 give 1000.
        remaining = _chart.MaxPoints * _chart.ScaleX;
        // The first chart page shows whatever is left of the page after metadata and spinners, but
        // never more than the whole chart.
        printChartWidth = (width - offsetWidth) > remaining ? remaining : width - offsetWidth;
        return new Size(_firstChartPageOffset + spinWidth + printChartWidth + Margin.Left + Margin.Right, Height);
      }
      if(_printOptions.IsContinuous) {
        // We're going to pad the chart with the page margins only if
        // it is the first chart page, not very intuitive, but works.
        if(_firstChartPage == 0) {
          // In continuous mode only page 0 carries a left margin, so when the chart starts on page
          // 0 that margin becomes part of the offset.
          offsetWidth += _printOptions.PageMargins.Left;
        }
        // Continuous pages advance by the full page width because inner pages carry no side
        // margins. Example: page 2 with the chart starting on 0, a 816 wide page and an offset of
        // 316 gives -816*2+316 = -1316.
        pageXOffset = -(_pgNumber - _firstChartPage) * _printOptions.PageSize.Width + offsetWidth;
      }
      else {
        pageXOffset = -(_pgNumber - _firstChartPage) * width + offsetWidth;
      }

      // Chart width still to print from this page on, clamped at zero so a page past the chart end
      // gets no width.
      remaining = Math.Max((_chart.MaxPoints * _chart.ScaleX) + pageXOffset, 0);


      // The last page is trimmed to the chart width left, plus its margins.
      var chartWidth = (width > remaining) ? remaining : width;
      return new Size(chartWidth + Margin.Left + Margin.Right, Height);
    }

    /// <summary>
    /// Arranges the snapshot elements based on their size and the available room per page 
    /// taking into account text wrapping, continuous paging, etc...
    /// </summary>
    /// <param name="snapshotElements">The elements to arrange</param>
    /// <param name="pageSize">Size of the page.</param>
    /// <param name="pageMargins">The page margins.</param>
    /// <param name="isContinuous">if set to <c>true</c> [is continuous].</param>
    /// <returns></returns>
    private List<ArrangedSnapshotElement> GetArrangedSnapshotElements(ISnapshotElement[] snapshotElements, Size pageSize, Thickness pageMargins, bool isContinuous) {
      var result = new List<ArrangedSnapshotElement>();
      // Placement runs left to right across pages; offset is the position on the current page and
      // pageCount the page index.
      double printWidth = pageSize.Width - pageMargins.Left - pageMargins.Right;
      // Used for horizontal offset placement
      double offset = 0;
      int pageCount = 0;

      if(isContinuous) {
        // In continuous mode only the first page has a left margin and no right margin is taken,
        // so the print width runs to the page edge.
        printWidth = pageSize.Width - pageMargins.Left;
      }

      if(snapshotElements != null) {
        for(var i = 0; i < snapshotElements.Length; i++) {
          if(snapshotElements[i] == null) {
            continue;
          }
          var elementWidth = snapshotElements[i].GetRequiredSize().Width;
          var translateOffset = 0.0;
          var arranging = true;

          // Loops until the element is placed; a wrapped element goes around again with its width
          // reduced by what was placed.
          while(arranging) {
            // The element fits in what is left of the current page.
            if((offset + elementWidth) <= printWidth) {
              result.Add(new ArrangedSnapshotElement(snapshotElements[i], pageCount, offset, translateOffset, elementWidth));
              offset = offset + elementWidth;
              arranging = false;
            }
            else {
              // We must either wordwrap the data or move it to a new page...
              var remainingPageSpace = printWidth - offset;
              // If we're continuous and on the 1st page - we want to slide over
              // to the "new" page width.
              if(isContinuous && pageCount == 0) {
                // Later continuous pages have no margins, so from the first overflow on the print
                // width is the whole page.
                printWidth = pageSize.Width;
              }
              // A narrower element moves whole onto a new page rather than being split.
              if(elementWidth < printWidth) {
                pageCount++;
                result.Add(new ArrangedSnapshotElement(snapshotElements[i], pageCount, 0, translateOffset, elementWidth));
                offset = elementWidth;
                arranging = false;
              }
              else {
                // We're going to have to word wrap it...
                result.Add(new ArrangedSnapshotElement(snapshotElements[i], pageCount, offset, translateOffset, remainingPageSpace));
                translateOffset += remainingPageSpace;
                elementWidth -= remainingPageSpace;
                pageCount++;
                offset = 0;
                arranging = true;
              }
            }
          }
        }
      }
      // When continuous, the print width runs to the page edge, so take
      // the right margin off again.
      if(isContinuous) {
        printWidth -= pageMargins.Right;
      }

      // Share of the last metadata page still free. Example: 100 free of 700 gives 0.14, below
      // 0.33, so the chart starts on a new page with no offset; otherwise it shares this page
      // starting at offset.
      var difference = printWidth - offset;
      var ratio = difference / printWidth;
      // Allow it to shrink to 67%, otherwise expand...
      if(ratio < .33) {
        _firstChartPageOffset = 0;
        pageCount++;
      }
      else {
        _firstChartPageOffset = offset;
      }
      _firstChartPage = pageCount;
      return result;
    }
    /// <summary>
    /// Called when the frame is rendered.
    /// </summary>
    /// <param name="dc">The drawing context.</param>
    /// <param name="bounds">The bounds.</param>
    protected virtual Rect OnRenderFrame(DrawingContext dc, Rect bounds) {
      var redBrush = Brushes.Red;
      var greenBrush = Brushes.Green;
      // The green square is drawn over the red one at the same spot, so only green shows.
      dc.DrawRectangle(redBrush, null, new Rect(bounds.Width - 3, bounds.Height - 6, 3, 3));
      dc.DrawRectangle(greenBrush, null, new Rect(bounds.Width - 3, bounds.Height - 6, 3, 3));

      var height = bounds.Height - Margin.Top - Margin.Bottom;
      var width = bounds.Width - Margin.Left - Margin.Right;
      var currentOffset = new Point(0, 0);


      var ft = MakeText(_printOptions.DocumentTitle, 12.0);
      currentOffset.X = 10;
      dc.DrawText(ft, currentOffset);

      // Right justified...
      if(_printOptions.PrintPageNumbers) {
        // _pgNumber is zero based; FirstPageNumber shifts it to the number printed.
        ft = MakeText("Page " + (_pgNumber + _printOptions.FirstPageNumber).ToString() + " of " + _printOptions.TotalNumberOfPages.ToString(), 12);
        currentOffset.X = width - ft.Width - 10;
        dc.DrawText(ft, currentOffset);
      }

      currentOffset.X = 0;
      // MakeText returns null for a blank string, so with no title and no page number the header
      // adds no height.
      if(ft != null) {
        currentOffset.Y += ft.Height;
      }

      // Sep Line
      dc.DrawRectangle(Brushes.Black, null, new Rect(currentOffset, new Size(width, 2)));
      currentOffset.Y += 10;

      // Footer
      ft = MakeText("Copyright (c) 2010 - Prinonia Co.", 10);
      dc.DrawText(ft, new Point(0, height - ft.Height - 2));
      // And...
      dc.DrawRectangle(Brushes.Black, null, new Rect(new Point(0, height - ft.Height - 6), new Size(width, 2)));
      // Returns the body area between the header rule and the footer rule, in which metadata and
      // chart are drawn.
      return new Rect(0, currentOffset.Y, width, height - ft.Height - 6 - currentOffset.Y);
    }

    #region Snapshot Events

    /// <summary>
    /// Called when [render].
    /// </summary>
    /// <param name="dc">The dc.</param>
    protected override void OnRender(DrawingContext dc) {
      var renderBounds = OnRenderFrame(dc, new Rect(0, 0, Width, Height));

      // Write out the meta-data that belongs to this page.
      for(var i = 0; i < _metadataElements.Length; i++) {
        if(_metadataElements[i] != null) {
          if(_metadataElements[i].PageNumber == _pgNumber) {
            // Clip to the allowed area
            var clipRect = new Rect(_metadataElements[i].DisplayOffset, renderBounds.Top, _metadataElements[i].ClipWidth, renderBounds.Height - _chart.BottomMargin);
            // Remember the hairball of moving the metatable over because of the last channel panels have a border which
            // covers up the metatable when the whole chart is being rendered left-to-right.
            var offsetRect = new Rect(_metadataElements[i].DisplayOffset - _metadataElements[i].TranslateOffset, renderBounds.Top, _metadataElements[i].GetRequiredSize().Width, renderBounds.Height - _chart.BottomMargin);
            dc.PushClip(new RectangleGeometry(clipRect));
            _metadataElements[i].TakeSnapshot(dc, offsetRect);
            dc.Pop();
          }
        }
      }
      // The spinners are technically printed at the same time as the chart, but are differentiated by
      // only occurring in the first chart page of the print (based on _firstChartPageOffset).

      if(_pgNumber >= _firstChartPage) {
        var spinWidth = _spinners.GetRequiredSize().Width;
        // Offsets are the non-chart width of the first page ex: metadata width and spinners at the time of rendering.
        // This will be added to the width of the page at the end of this to create the width of the printer to render the remaining chart data.
        // This total width becomes the left offset for rendering the 2nd page width of the chart in the next frame.
        var offsetWidth = _firstChartPageOffset + spinWidth;

        double remaining = 0.0;
        double pageXOffset = 0;
        double printChartWidth = 0;
        var left = renderBounds.Left;
        // We're on the first page which contains other elements/info - so let's process it.
        if(_pgNumber == _firstChartPage) {
          left += _firstChartPageOffset;
          pageXOffset = 0;
          remaining = _chart.MaxPoints * _chart.ScaleX;
          printChartWidth = (renderBounds.Width - offsetWidth) > remaining ? remaining : renderBounds.Width - offsetWidth;
          Size chartSize = new Size(printChartWidth, renderBounds.Height);
          // Spinners
          _chart.Measure(chartSize);
          _chart.Arrange(new Rect(new Point(0, 0), chartSize));
          Rect clipRect = new Rect(left, renderBounds.Top, spinWidth, renderBounds.Height - _chart.BottomMargin);
          dc.PushClip(new RectangleGeometry(clipRect));
          _spinners.TakeSnapshot(dc, clipRect);
          dc.Pop();
          left += spinWidth;
        }

        else {
          // We've already done some stuff prior to the first page (this is usually for metadata)
          // So we will process the "first" chart page as such.

          if(_printOptions.IsContinuous) {
            // We're going to pad the chart with the page margins only if
            // it is the first chart page, not very intuitive, but works.
            if(_firstChartPage == 0) {
              offsetWidth += _printOptions.PageMargins.Left;
            }
            // Must match the same calculation in ComputeRequiredSize, or the last page width will
            // not fit the chart slice drawn on it.
            pageXOffset = -(_pgNumber - _firstChartPage) * _printOptions.PageSize.Width + offsetWidth;
          }
          else {
            pageXOffset = -(_pgNumber - _firstChartPage) * renderBounds.Width + offsetWidth;
          }

          remaining = Math.Max((_chart.MaxPoints * _chart.ScaleX) + pageXOffset, 0);
          printChartWidth = (renderBounds.Width > remaining) ? remaining : renderBounds.Width;
        }

        // In case the user only wants a single chart separated by a 
        // defination line on the top and bottom, set it up...
        if(_printOptions.IsContinuous) {
          if(_pgNumber == _firstChartPage) {
            // In continuous mode the pages join into one strip, so the left border shows only on
            // the first chart page and the right only on the last.
            _chart.ChartBorderThickness = new Thickness(1, 1, 0, 1);
          }
          else if(_pgNumber == _pgCount - 1) {
            _chart.ChartBorderThickness = new Thickness(0, 1, 1, 1);
          }
          else {
            _chart.ChartBorderThickness = new Thickness(0, 1, 0, 1);
          }
        }

        var newSize = new Size(printChartWidth, renderBounds.Height);

        _chart.Measure(newSize);
        _chart.Arrange(new Rect(new Point(0, 0), newSize));
        // Paged prints pan to this page's slice; a whole-chart print keeps its position and only
        // sets the vertical offset.
        if(_printOptions.ChartPrintType != ChartPrintType.WholeChart) {
          _chart.PanTo(pageXOffset, false);
        }
        else if(_printOptions.ChartPrintType == ChartPrintType.WholeChart) {
          _chart.SetVerticalOffset(_chart.VirtualSize.Height * _printOptions.VerticalOffsetPercentage);
        }
        if(_printOptions.EnableDebugInfo) {
          var info = MakeText(string.Format("DBG | Frq {0}Hz, Scale {1:0.000}, Pts: {5}, Len: {6:0.00}, Pg {7}, Pan: {2:0.000} (VO {3:0.000} x {4:0.000})",
            _chart.Frequency, _chart.ScaleX, pageXOffset, _chart.VirtualOffset.X, _chart.VirtualOffset.Y, _chart.MaxPoints, _chart.MaxPoints * _chart.ScaleX, _pgNumber), 10);
          dc.DrawText(info, new Point(renderBounds.Right - info.Width - 5, renderBounds.Bottom - info.Height - 2));
        }
        // The chart is drawn in its own coordinates, so it is moved to the body's left offset and
        // top.
        dc.PushTransform(new TranslateTransform(left, renderBounds.Top));
        _chart.TakeSnapshot(dc, newSize);
        dc.Pop();
      }
    }
    #endregion

    #endregion

    #region Protected Methods&Events
    #endregion

    #region Private Methods
    /// <summary>
    /// Makes the text given a string and a size.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="emSize">Size of the em.</param>
    /// <returns></returns>
    private static FormattedText MakeText(string text, double emSize) {
      // Returns null for a blank string; callers must check before using the result.
      if(string.IsNullOrWhiteSpace(text)) {
        return null;
      }
      return new FormattedText(text, CultureInfo.CurrentCulture,
                       FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, Brushes.Black);
    }
    #endregion

    #region Private Classes

    /// <summary>
    /// Represents a <see cref="ISnapshotElement"/> that has been formatted to a "page" of a multi-page
    /// print job.
    /// </summary>
    private class ArrangedSnapshotElement : ISnapshotElement {
      /// <summary>
      /// The original element for which this element wraps.
      /// </summary>
      private ISnapshotElement _realElement;
      /// <summary>
      /// Initializes a new instance of the <see cref="ArrangedSnapshotElement"/> class.
      /// </summary>
      /// <param name="element">The element.</param>
      /// <param name="pageNumber">The page number.</param>
      /// <param name="displayOffset">The display offset.</param>
      /// <param name="translateOffset">The translate offset.</param>
      /// <param name="clipWidth">Width of the clip.</param>
      public ArrangedSnapshotElement(ISnapshotElement element, int pageNumber, double displayOffset, double translateOffset, double clipWidth) {
        _realElement = element;
        DisplayOffset = displayOffset;
        TranslateOffset = translateOffset;
        ClipWidth = clipWidth;
        PageNumber = pageNumber;
      }

      #region Public Properties

      /// <summary>
      /// Gets the display offset.
      /// </summary>
      /// <value>
      /// The display offset.
      /// </value>
      public double DisplayOffset { get; private set; }

      /// <summary>
      /// Gets the translate offset.
      /// </summary>
      /// <value>
      /// The translate offset.
      /// </value>
      public double TranslateOffset { get; private set; }

      /// <summary>
      /// Gets the width of the clip.
      /// </summary>
      /// <value>
      /// The width of the clip.
      /// </value>
      public double ClipWidth { get; private set; }

      /// <summary>
      /// Gets the page number.
      /// </summary>
      /// <value>
      /// The page number.
      /// </value>
      public int PageNumber { get; private set; }
      #endregion

      #region Public Methods

      /// <summary>
      /// Gets the required size.
      /// </summary>
      /// <returns></returns>
      public Size GetRequiredSize() {
        return _realElement.GetRequiredSize();
      }

      /// <summary>
      /// Takes the snapshot.
      /// </summary>
      /// <param name="context">The context.</param>
      /// <param name="bounds">The bounds.</param>
      public void TakeSnapshot(DrawingContext context, Rect bounds) {
        _realElement.TakeSnapshot(context, bounds);
      }
      #endregion
    }
    #endregion
  }
}
