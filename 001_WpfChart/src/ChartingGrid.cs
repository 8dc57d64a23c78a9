/*
 * Draws the time grid of a chart as a DrawingVisual: vertical major lines every five seconds of
 * samples, horizontal lines every 20 pixels, tick marks with mm:ss labels along the top, and
 * question markers, extents, answer lines and marker lines from an IQuestionSource. The viewport
 * updates (size, offset, divider, scale, points limit) each store new geometry and then call
 * ComputeGridTicks, which fills the cached tick arrays that OnRender reads. Most updates then
 * redraw through InvalidateVisual. Printing mode swaps in a ChartPrintOptions object whose
 * settings change pens, brushes and whether questions are drawn before or after the grid lines.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace WpfChart
{
  public class ChartingGrid : DrawingVisual, IVirtualViewport, IDisplayQuestions
  {


    #region Public Properties


    /// <summary>
    /// True to have normal gridlines visible
    /// </summary>
    public bool IsGridVisible { get; set; }

    /// <summary>
    /// True if the control rendering the grid is visible
    /// (false if a higher-level container is scrolled off-screen, for example)
    /// This causes the system to not bother rendering when the grid is not visible
    /// </summary>
    public bool IsVisible { get; set; }


    /// <summary>
    /// Sets the major interval to five seconds' worth of samples, split into five minor ticks.
    /// ComputeGridTicks sets the same values again from the manager's frequency.
    /// </summary>
    public IVirtualViewportManager ViewportManager
    {
      get { return _viewportManager; }
      set
      {
        _viewportManager = value;
        _scaleX = _viewportManager.ScaleX;

        _major = 5 * _viewportManager.Frequency;
        _minorDivider = 5;
        _freq = _viewportManager.Frequency;


        ComputeGridTicks();
        InvalidateVisual();
      }
    }


    /// <summary>
    /// The clip always starts at the divider's X, so nothing left of the divider is drawn. The
    /// width is clamped at zero because a Rect rejects a negative width.
    /// </summary>
    public void UpdateVirtualSize(Size newSize)
    {
      if (newSize != _virtualSize)
      {
        _virtualSize = newSize;
        _clipRectangle.X = _dividerLocation.X;
        _clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
        _clipRectangle.Height = _virtualSize.Height;
        _clipGeometry.Rect = _clipRectangle;

        ComputeGridTicks();
        InvalidateVisual();
      }
    }

    public void UpdateVirtualOffset(Point newOffset)
    {
      // Compares truncated integer coordinates, so a move from 10.2 to 10.8 neither recomputes nor
      // redraws.
      if ((int)newOffset.X != (int)_virtualOffset.X || (int)newOffset.Y != (int)_virtualOffset.Y)
      {
        _virtualOffset = newOffset;
        ComputeGridTicks();
        InvalidateVisual();
      }
    }

    /// <summary>
    /// Moving the divider shifts the clip's left edge, and OnRenderQuestions also uses it as the
    /// left bound for markers.
    /// </summary>
    public void UpdateDividerLocation(Point newLocation)
    {
      if (_dividerLocation != newLocation)
      {
        _dividerLocation = newLocation;

        _clipRectangle.X = _dividerLocation.X;
        _clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
        _clipRectangle.Height = _virtualSize.Height;
        _clipGeometry.Rect = _clipRectangle;

        ComputeGridTicks();
        InvalidateVisual();
      }
    }

    public void UpdateScale(double newScaleX)
    {
      _scaleX = newScaleX;
      ComputeGridTicks();
      InvalidateVisual();
    }

    /// <summary>
    /// The points limit only affects the question cutoff in OnRenderQuestions. It is stored here
    /// without a redraw, so it shows on the next redraw.
    /// </summary>
    public void UpdatePointsLimit(int newPointsLimit)
    {
      pointsLimit = newPointsLimit;
      ComputeGridTicks();
    }

    /// <summary>
    /// Detaches from the previous options before attaching to the new ones. Removal works because a
    /// delegate built from the same method and target compares equal.
    /// </summary>
    public void EnterPrintingMode(ChartPrintOptions cpo)
    {
      if (_printOptions != null)
      {
        _printOptions.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(PrintOptionsChanged);
      }
      _printOptions = cpo;
      if (_printOptions != null)
      {
        _printOptions.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PrintOptionsChanged);
      }
      InvalidateVisual();
    }
    public void ExitPrintingMode()
    {
      if (_printOptions != null)
      {
        _printOptions.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(PrintOptionsChanged);
      }

      _printOptions = null;
      InvalidateVisual();
    }

    /// <summary>
    /// Drops the cached black-and-white shading brush and event pen so the next render rebuilds
    /// them from the changed options.
    /// </summary>
    private void PrintOptionsChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      _printingQuestionShadingBrush = null;
      _printingChartEventsPen = null;
    }
    #endregion

    /// <summary>
    /// The clip geometry is assigned once as this visual's Clip. Later updates change its Rect in
    /// place, and it has zero size until UpdateVirtualSize is called.
    /// </summary>
    public ChartingGrid()
    {
      _clipRectangle.Width = _virtualSize.Width;
      _clipRectangle.Height = _virtualSize.Height;
      _clipGeometry.Rect = _clipRectangle;
      this.Clip = _clipGeometry;

      IsVisible = true;
      IsGridVisible = true;
    }


    /// <summary>
    /// In printing mode the print options' pen is used. Otherwise the first call builds the default
    /// black pens, which also fills drawingPen and the minute pen that OnRender uses for ticks.
    /// </summary>
    private Pen GetGridPen()
    {
      if (_printOptions != null)
      {
        return _printOptions.GridPen;
      }
      if (_gridPen == null)
      {
        SetGridPen(Brushes.Black); // default color
      }
      return _gridPen;
    }

    /// <summary>
    /// Clones the brush so that setting opacity leaves the caller's brush unchanged. The grid lines
    /// use it at 20% opacity, while the tick pens (1, 3 and 5 wide) keep full opacity. Freezing
    /// makes the pens immutable and shareable.
    /// </summary>
    internal void SetGridPen(Brush brush)
    {
      var b2 = brush.Clone();
      b2.Opacity = 0.2;
      b2.Freeze();
      this._gridPen = new Pen(b2, 1);
      _gridPen.Freeze();

      var b3 = brush.Clone();
      this.drawingPen = new Pen(b3, 1);
      this.drawingPen.Freeze();
      this._minutePen = new Pen(b3, 3);
      _minutePen.Freeze();
      this._thickPen = new Pen(b3, 5);
      _thickPen.Freeze();
    }
    private Pen drawingPen;
    private Pen _thickPen;
    private Pen _minutePen;
    private Pen _gridPen;
    private int minorTicksCount = 0;
    private int majorTicksCount = 0;

    // chart events
    private Pen _theChartEventsPen;
    private Pen _printingChartEventsPen;
    private Pen _theSelectedChartEventsPen;



    private Pen _theThickPen; // for question lines
    private Pen _theSelectedThickPen;// for selected question lines.

    private Pen _theAnswerPen; // for question answer lines (Normal)
    private Pen _printingAnswerPen; // for question answer lines (Printing)
    private Pen _theSelectedAnswerPen; // for question answer lines (Selected)

    private Pen _printingMarkerDashedPen; // for printing only the dashed type score window markers and dashed eda offset markers
    private Pen _printingMarkerSolidPen; // for printing only the solid type score window markers and solid eda offset markers

    private Brush _printingQuestionShadingBrush;
    private Brush _questionHatchBrush;

    private IVirtualViewportManager _viewportManager;
    private Point _virtualOffset;

    private ChartPrintOptions _printOptions;

    

    #region Grid Ticks

    /// <summary>
    /// Clip region, kept in step with the divider and the virtual size.
    /// </summary>
    private RectangleGeometry _clipGeometry = new RectangleGeometry();
    private Rect _clipRectangle = new Rect(0, 0, 0, 0);
    // Formatting helper
    private int _freq = 40; // 40 Hz sample frequency
    // Minor and major markers
    private double _minorDivider = 2;
    private double _major = 25;
    // Computed last layout
    private double[] minorTicks = new double[0];
    private double[] majorTicks = new double[0];


    // docking
    private Size _virtualSize = new Size(0, 0);
    private Point _dividerLocation = new Point(0, 0);
    private double _scaleX = 1.0;

    /// <summary>
    /// Fills minorTicks and majorTicks with x positions across the visible width, counting them in
    /// minorTicksCount and majorTicksCount. Example: 40 Hz with scale 1 gives minorGap 40 and
    /// majorGap 200. For width 1000 the arrays hold 26 and 6 entries.
    /// </summary>
    private void ComputeGridTicks()
    {
      if (_viewportManager != null) _freq = _viewportManager.Frequency;

      _major = 5 * _freq;
      _minorDivider = 5;


      // Compute the grid ticks
      var minorGap = _major / _minorDivider * _scaleX;
      var majorGap = _major * _scaleX;
      // A zero scale would divide by zero below, so the old ticks are kept.
      if (minorGap == 0 || majorGap == 0) return;

      this.minorTicksCount = (int)Math.Ceiling(_virtualSize.Width / minorGap) + 1;
      this.majorTicksCount = (int)Math.Ceiling(_virtualSize.Width / majorGap) + 1;

      // The arrays are reallocated only when the required size changes. The counts are then reset
      // to be reused as fill indexes.
      if (this.minorTicksCount != this.minorTicks.Length)
      {
        this.minorTicks = new double[this.minorTicksCount];
      }
      if (this.majorTicksCount != this.majorTicks.Length)
      {
        this.majorTicks = new double[this.majorTicksCount];
      }
      minorTicksCount = 0;
      majorTicksCount = 0;

      // Compute the location of the next minor/major tick.

      double currentMinor = _virtualOffset.X - minorGap * (int)(_virtualOffset.X / minorGap);
      // Finds the first tick position at or right of x = 0, in phase with the virtual offset,
      // which is where sample 0 sits. With offset 90 and minorGap 40, this is 10. A negative
      // offset such as -30 gives -30, which is shifted by one gap to 10.
      if (currentMinor < 0) currentMinor += minorGap;

      // With offset 90 and majorGap 200, the first major position is 90.
      double currentMajor = _virtualOffset.X - majorGap * (int)(_virtualOffset.X / majorGap);

      if (currentMajor < 0) currentMajor += majorGap;


      // Populate the initial (trimmed) grid set
      double startingPos = currentMinor > currentMajor ? currentMajor : currentMinor;
      // Tolerance so floating-point drift from repeated additions still lands on the major
      // position.
      const double precisionError = 0.00001;

      // Emits minor ticks until the first major position is reached. In the example that is minor
      // ticks at 10 and 50, then a major tick at 90. The position is not advanced past the major
      // tick.
      while (startingPos < _virtualSize.Width)
      {
        if (startingPos >= currentMajor - precisionError)
        {
          majorTicks[majorTicksCount++] = startingPos;
          currentMajor = 0;
          break;
        }

        minorTicks[minorTicksCount++] = startingPos;
        startingPos += minorGap;
      }

      // Now, just use the minor tick and loop until we pass the front of the print
      int minHit = 0;
      // From the first major tick on, every fifth step records a major tick without advancing. The
      // following pass records a minor tick at the same x. For example, 90 and 290 appear in both
      // arrays.
      while (startingPos < _virtualSize.Width)
      {
        if (minHit == _minorDivider)
        {
          majorTicks[majorTicksCount++] = startingPos;
          minHit = 0;
        }
        else
        {
          minorTicks[minorTicksCount++] = startingPos;
          startingPos += minorGap;
          minHit++;
        }
      }


    }

    /// <summary>
    /// Draws in a fixed order: the divider line at offset Y first, then the grid lines and
    /// questions in the order chosen by the print options, then the tick marks over everything.
    /// </summary>
    protected virtual void OnRender(DrawingContext ctx)
    {
      // Screen pixels per second. For example, 40 Hz at scale 0.5 gives 20.
      var pixelsPerSecond = _freq * _scaleX;

      var gridPen = GetGridPen();
      if (IsGridVisible && gridPen != null)
      {
        ctx.DrawLine(gridPen, new Point(0, _virtualOffset.Y), new Point(_virtualSize.Width, _virtualOffset.Y)); // divider line should come first
      }
      // With BehindGid, questions are painted first so the grid lines overlay their shading.
      // Otherwise the grid lines go under the questions.
      if (_printOptions != null && _printOptions.QuestionBarMode == QuestionBarMode.BehindGid)
      {
        this.OnRenderQuestions(ctx);

        if (IsGridVisible && gridPen != null)
        {
          for (int i = 0; i < majorTicksCount; i++)
          {
            ctx.DrawLine(gridPen, new Point(majorTicks[i], 0), new Point(majorTicks[i], _virtualSize.Height));
          }

          // Horizontal lines every 20 pixels, shifted by the vertical offset modulo 20 so they
          // scroll with the content.
          int numLines = (int)Math.Floor(_virtualSize.Height / 20);
          int yOffset = (int)_virtualOffset.Y % 20;
          for (int i = 0; i < numLines; i++)
          {
            ctx.DrawLine(gridPen, new Point(0, i * 20 + yOffset), new Point(_virtualSize.Width, i * 20 + yOffset));
          }
        }
      }

      else
      {
        if (IsGridVisible && gridPen != null)
        {
          for (int i = 0; i < majorTicksCount; i++)
          {
            ctx.DrawLine(gridPen, new Point(majorTicks[i], 0), new Point(majorTicks[i], _virtualSize.Height));
          }

          int numLines = (int)Math.Floor(_virtualSize.Height / 20);
          int yOffset = (int)_virtualOffset.Y % 20;
          for (int i = 0; i < numLines; i++)
          {
            ctx.DrawLine(gridPen, new Point(0, i * 20 + yOffset), new Point(_virtualSize.Width, i * 20 + yOffset));
          }
        }
        this.OnRenderQuestions(ctx);
      }

      // Draw the minor ticks
      for (int i = 0; i < minorTicksCount; i++)
      {
        // Minor ticks are 3-pixel stubs at the top edge.
        var h = minorTicks[i];
        ctx.DrawLine(drawingPen, new Point(h, 0), new Point(h, 3));
      }

      // And the major ticks
      for (int i = 0; i < majorTicksCount; i++)
      {
        var h = majorTicks[i];

        // Converts the tick's distance from sample 0 into whole seconds. For example, h = 290,
        // offset 90 and 40 px/s give 5.
        int pos = (int)Math.Round((h - _virtualOffset.X) / pixelsPerSecond);

        // Whole minutes get a thicker, longer tick and always get a label. Other ticks are labeled
        // only above 8 px/s, where there is room for the text.
        if (pos % 60 == 0)
        {
          ctx.DrawLine(this._minutePen, new Point(h, 0), new Point(h, 8));
          FormattedText flab = new FormattedText(FormatTick(pos), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 9, this.drawingPen.Brush);
          ctx.DrawText(flab, new Point(h - 5, 8));
        }
        else
        {
          ctx.DrawLine(this.drawingPen, new Point(h, 0), new Point(h, 6));
          if (pixelsPerSecond > 8)
          {
            FormattedText flab = new FormattedText(FormatTick(pos), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 9, this.drawingPen.Brush);
            ctx.DrawText(flab, new Point(h - 5, 6));
          }
        }
      }
    }

    private string FormatTick(int tick)
    {
      int minutes = tick / 60;
      // Seconds as mm:ss. For example, 125 gives "02:05".
      return minutes.ToString("00") + ":" + (tick % 60).ToString("00");
    }





    #endregion


    #region Questions
    /// <summary>
    /// Samples after this count are not drawn. The default int.MaxValue removes the limit.
    /// </summary>
    private int pointsLimit = int.MaxValue;




    /// <summary>
    /// Builds the normal and selected pens for event lines (1 px), question extents (8 and 8.5 px)
    /// and answer lines (2 px) from the two colors.
    /// </summary>
    internal void SetChartEventsColors(Color color, Color selectedColor)
    {
      var colorBrush = new SolidColorBrush(color);
      colorBrush.Freeze();
      var selectedColorBrush = new SolidColorBrush(selectedColor);
      colorBrush.Freeze();

      _theChartEventsPen = new Pen(colorBrush, 1.0);
      _theChartEventsPen.Freeze();
      _theSelectedChartEventsPen = new Pen(selectedColorBrush, 1.0);
      _theSelectedChartEventsPen.Freeze();

      _theThickPen = new Pen(colorBrush, 8);
      _theThickPen.Freeze();
      _theSelectedThickPen = new Pen(selectedColorBrush, 8.5);
      _theSelectedThickPen.Freeze();
      _theAnswerPen = new Pen(colorBrush, 2);
      _theAnswerPen.Freeze();
      _theSelectedAnswerPen = new Pen(selectedColorBrush, 2);
      _theSelectedAnswerPen.Freeze();
    }


    /// <summary>
    /// Uses a lazily built default pen. In black-and-white printing it returns a cached black 2-px
    /// pen instead, which PrintOptionsChanged clears.
    /// </summary>
    private Pen GetChartEventsPen()
    {
      if (_theChartEventsPen == null)
      {
        _theChartEventsPen = new Pen(Brushes.DimGray, 1);
        _theChartEventsPen.Freeze();
      }
      if (_printOptions != null && _printOptions.IsBlackAndWhite)
      {
        if (_printingChartEventsPen == null)
        {
          _printingChartEventsPen = new Pen(Brushes.Black, 2);
          _printingChartEventsPen.Freeze();
        }
        return _printingChartEventsPen;
      }
      return _theChartEventsPen;
    }

    private Pen GetSelectedChartEventsPen()
    {
      if (_theSelectedChartEventsPen == null)
      {
        _theSelectedChartEventsPen = new Pen(Brushes.Black, 1);
        _theSelectedChartEventsPen.Freeze();
      }
      return _theSelectedChartEventsPen;
    }


    private Pen GetThickPen()
    {
      if (_theThickPen == null)
      {
        _theThickPen = new Pen(Brushes.Black, 8);
        _theThickPen.Freeze();
      }
      return _theThickPen;
    }


    private Pen GetSelectedThickPen()
    {
      if (_theSelectedThickPen == null)
      {
        _theSelectedThickPen = new Pen(Brushes.Black, 8.5);
        _theSelectedThickPen.Freeze();
      }
      return _theSelectedThickPen;
    }

    private Pen GetAnswerPen()
    {
      if (_theAnswerPen == null)
      {
        _theAnswerPen = new Pen(Brushes.DimGray, 2);
        _theAnswerPen.Freeze();
      }
      if (_printOptions != null && _printOptions.IsBlackAndWhite)
      {
        if (_printingAnswerPen == null)
        {
          _printingAnswerPen = new Pen(Brushes.Black, 2);
          _printingAnswerPen.Freeze();
        }
        return _printingChartEventsPen;
      }

      return _theAnswerPen;
    }



    private Pen GetSelectedAnswerPen()
    {
      if (_theSelectedAnswerPen == null)
      {
        _theSelectedAnswerPen = new Pen(Brushes.Black, 2);
        _theSelectedAnswerPen.Freeze();
      }
      return _theSelectedAnswerPen;
    }

    // Security/EDA Offset markers, Dashed or Solid, Any color
    private Pen GetMarkerPen(Brush brush, bool isDashed)
    {
      // Black-and-white printing ignores the requested brush and uses one of two cached black 2-px
      // pens. Other modes build a new frozen 1-px pen on each call.
      if (_printOptions != null && _printOptions.IsBlackAndWhite)
      {
        if (isDashed)
        {
          if (_printingMarkerDashedPen == null)
          {
            var pen = new Pen(Brushes.Black, 2.0);
            pen.DashStyle = DashStyles.Dash;
            pen.Freeze();
            _printingMarkerDashedPen = pen;
          }
          return _printingMarkerDashedPen;
        }
        else
        {
          if (_printingMarkerSolidPen == null)
          {
            var pen = new Pen(Brushes.Black, 2.0);
            pen.Freeze();
            _printingMarkerSolidPen = pen;
          }
          return _printingMarkerSolidPen;
        }

      }
      var newPen = new Pen(brush, 1.0);
      if (isDashed) newPen.DashStyle = DashStyles.Dash;
      newPen.Freeze();
      return newPen;
    }
    private Pen GetScoreWindowMarkerPen(QuestionVisual qv)
    {
      // Score window markers fall back to DimGray and EDA offset markers to Green when the
      // question gives no brush.
      return GetMarkerPen(qv.ScoreWindowMarkerBrush ?? Brushes.DimGray, qv.ScoreWindowMarkerIsDashed);
    }
    private Pen GetEdaOffsetMarkerPen(QuestionVisual qv)
    {
      return GetMarkerPen(qv.EdaOffsetMarkerBrush ?? Brushes.Green, qv.EdaOffsetMarkerIsDashed);
    }

    /// <summary>
    /// Places a marker at sample offset markerOffset. It is drawn only strictly between the divider
    /// and the cutoff, stopping 8 px above the bottom so it clears the extent bar.
    /// </summary>
    void DrawMarkerLine(DrawingContext ctx, Pen pen, double markerOffset, double cutoff)
    {
      double here = this._virtualOffset.X + markerOffset * this._scaleX;
      if (here > _dividerLocation.X && here < cutoff)
      {
        ctx.DrawLine(pen, new Point(here, 0), new Point(here, _virtualSize.Height - 8));
      }
    }
    /// <summary>
    /// Returns null when print shading is None, which skips the shaded rectangle.
    /// </summary>
    private Brush GetQuestionShadingBrush(QuestionVisual qv)
    {
      // It's printing time !
      if (_printOptions != null)
      {
        if (_printOptions.QuestionShading == QuestionShading.None) return null;
        if (_printOptions.IsBlackAndWhite)
        {
          // Cached by level: Light, then Medium, and any other level gets the darkest gray.
          if (_printingQuestionShadingBrush == null)
          {
            if (_printOptions.QuestionShading == QuestionShading.Light)
            {
              _printingQuestionShadingBrush = new SolidColorBrush(Color.FromArgb(255, 208, 208, 208));
            }
            else if (_printOptions.QuestionShading == QuestionShading.Medium)
            {
              _printingQuestionShadingBrush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
            }
            else
            {
              _printingQuestionShadingBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }
            _printingQuestionShadingBrush.Freeze();
          }
          return _printingQuestionShadingBrush;
        }
        else
        {
          Brush brush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
          // Clones the question's brush so the printing opacity does not change the brush used on
          // screen.
          if (qv.QuestionShadingBrush != null) brush = qv.QuestionShadingBrush.Clone();
          if (_printOptions.QuestionShading == QuestionShading.Light) brush.Opacity = 0.15;
          else if (_printOptions.QuestionShading == QuestionShading.Dark) brush.Opacity = 0.45;
          else brush.Opacity = 0.3; // Medium
          return brush;
        }
      }

      // normal Chart:
      if (qv.QuestionShadingBrush != null) return qv.QuestionShadingBrush;
      // On screen, the question's own brush is used, otherwise a shared 30% gray.
      if (_questionHatchBrush == null)
      {
        _questionHatchBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
        _questionHatchBrush.Opacity = 0.3;
        _questionHatchBrush.Freeze();
      }
      return _questionHatchBrush;
    }
    /// <summary>
    /// Walks every question from QuestionSource and converts sample positions to x as offset X plus
    /// samples times scale.
    /// </summary>
    protected void OnRenderQuestions(DrawingContext ctx)
    {

      // Any exception stops the pass, and its message is drawn in red instead. The inner catch
      // swallows failures while drawing that message.
      try
      {
        if (QuestionSource == null) return;
        // Below 8 px there is no room for the bar at height minus 4 or the markers at height minus
        // 8.
        if (this._virtualSize.Height < 8) return; // not enough room for anything worthwhile.
        // Right edge for markers. For example, offset 100, limit 500 and scale 0.5 give 350, which
        // is then clamped to the visible width.
        var cutoff = _virtualOffset.X + pointsLimit * _scaleX;
        cutoff = Math.Min(_virtualSize.Width, cutoff); // ie, don't scootch WAY over to the right.
        var chartEvtPen = GetChartEventsPen();
        var selectQEvtPen = GetSelectedChartEventsPen();
        var questionLinePen = GetThickPen();
        var selectedQuestionLinePen = GetSelectedThickPen();
        for (int i = 0; i < QuestionSource.QuestionsCount; i++)
        {
          var question = QuestionSource.GetQuestion(i);

          var qStart = _virtualOffset.X + question.Onset * _scaleX;
          if (qStart > _dividerLocation.X && qStart < cutoff)
          {
            if (question.MarkerType == QuestionVisual.MarkerTypes.NormalQuestionMarker) // standard line style
            {
              ctx.DrawLine(question.IsMouseOver ? selectQEvtPen : chartEvtPen, new Point(qStart, 0), new Point(qStart, _virtualSize.Height));
            }
            else if (question.MarkerType == QuestionVisual.MarkerTypes.StartOfChartMarker)
            {
              ctx.DrawLine(chartEvtPen, new Point(qStart, 0), new Point(qStart, _virtualSize.Height));
              ctx.DrawLine(chartEvtPen, new Point(qStart + 3, 0), new Point(qStart + 3, _virtualSize.Height));
            }
            else // chart event/time interval/time lapse - single time marker
            {
              ctx.DrawLine(question.IsMouseOver ? selectQEvtPen : chartEvtPen, new Point(qStart, 0), new Point(qStart, _virtualSize.Height));
            }
          }
          // Draw the question extents box/Latency Offset/...
          if (question.MarkerType == QuestionVisual.MarkerTypes.NormalQuestionMarker)
          {
            // A question without an offset extends to the cutoff.
            double qEnd = 0.0;
            if (question.HasOffset)
            {
              qEnd = _virtualOffset.X + question.Offset * _scaleX;
            }
            else
            {
              qEnd = cutoff;
            }
            // The extent is drawn if either end is visible or it spans the visible area, then
            // clamped to the divider and the cutoff.
            if ((qStart > _dividerLocation.X && qStart < cutoff) || (qEnd > _dividerLocation.X && qEnd < cutoff) || (qStart <= _dividerLocation.X && qEnd >= cutoff))
            {
              // The extent is clamped into the visible range. An end before the start collapses it
              // to zero width.
              if (qStart < _dividerLocation.X) qStart = _dividerLocation.X; // ie, if the left extent is off-screen.
              if (qEnd > cutoff) qEnd = cutoff; // right extent off-screen
              if (qEnd < qStart) qEnd = qStart; // whacky offset
              var shading = GetQuestionShadingBrush(question);
              if (shading != null)
              {
                var sx1 = qStart;
                var sy1 = 1.0; // leave room for question line
                var swidth = qEnd - qStart;
                // The shaded rectangle runs from y = 1 to 4 px above the bottom, where the thick
                // extent line is drawn.
                var sheight = this._virtualSize.Height - 4 - sy1; // leave room for question right edge.
                ctx.DrawRectangle(shading, null, new Rect(sx1, sy1, swidth, sheight));
              }
              // draw horizontal Extents line
              ctx.DrawLine(question.IsMouseOver ? selectedQuestionLinePen : questionLinePen, new Point(qStart, _virtualSize.Height - 4), new Point(qEnd, _virtualSize.Height - 4));
            }

            // Answer Line
            if (question.HasAnswer)
            {
              // Answer lines are highlighted when the mouse is over the question.
              var ansOffset = this._virtualOffset.X + question.Answer * this._scaleX;
              if (ansOffset > _dividerLocation.X && ansOffset < cutoff)
              {
                ctx.DrawLine(question.IsMouseOver ? GetSelectedAnswerPen() : GetAnswerPen(),
                             new Point(ansOffset, 0), new Point(ansOffset, _virtualSize.Height - 8));
              }
            }

            // Security/Score window marker
            if (question.HasScoreWindowMarker)
            {
              DrawMarkerLine(ctx, GetScoreWindowMarkerPen(question), question.ScoreWindowMarkerOffset, cutoff);

            }
            // EDA Score  window marker
            if (question.HasEdaOffsetMarker)
            {
              DrawMarkerLine(ctx, GetEdaOffsetMarkerPen(question), question.EdaOffsetMarkerOffset, cutoff);
            }
          } // Line markers
        }
      }
      catch (Exception ex)
      {
        try
        {
          FormattedText flab = new FormattedText("Error Rendering Chart Grid: " + ex.Message, CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Red);
          ctx.DrawText(flab, new Point(10, 40));
        }
        catch { }
      }

    }
    #endregion

    #region Drawing

    /// <summary>
    /// Render the visual to this instance's internal drawing canvas. This occurs
    /// after a layout change or when the visual is made (in)visible.
    /// If the control is not visible, this method does nothing.
    /// </summary>
    public void InvalidateVisual()
    {

      // RenderOpen replaces the visual's previous content. When IsVisible is false, nothing is
      // redrawn and the old drawing stays.
      if (IsVisible)
      {
        using (DrawingContext ctx = this.RenderOpen())
        {
          OnRender(ctx);
        }
      }
    }


    #endregion


    #region Questions

    public IQuestionSource QuestionSource { get; private set; }

    /// <summary>
    /// Setting the source does not redraw. QuestionsUpdated does.
    /// </summary>
    public void SetQuestionSource(IQuestionSource source)
    {
      QuestionSource = source;
    }

    public void QuestionsUpdated()
    {

      InvalidateVisual();

    }

    /// <summary>
    /// Renders into a caller-supplied context, for example for printing, whatever the value of
    /// IsVisible.
    /// </summary>
    public void TakeSnapshot(DrawingContext ctx)
    {
      OnRender(ctx);
    }
    #endregion


  }
}
