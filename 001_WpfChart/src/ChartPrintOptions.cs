using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace WpfChart {
  /// <summary>
  /// Maintains relevant printing information about a chart such as paging and print settings
  /// </summary>
  public class ChartPrintOptions:INotifyPropertyChanged {
    #region Private fields

    private QuestionShading _questionShading = QuestionShading.Medium;
    private bool _isContinuous;
    private Size _pageSize;
    private Thickness _pageMargins = new Thickness(0);
    private bool _isBlackAndWhite;
    private QuestionBarMode _questionBarMode;
    private bool _isGridColorComputed;
    private Color _actualGridColor;
    private Color _computedGridColor;
    private GridStyle _gridStyle = GridStyle.Dashed;
    private bool _printWatermark;
    private bool _printPageNumbers;
    private Pen _gridPen;

    #endregion

    #region Static Fields

    public static readonly PropertyChangedEventArgs IsContinuousChangedEventArgs = new PropertyChangedEventArgs("IsContinuous");
    public static readonly PropertyChangedEventArgs IsBlackAndWhiteChangedEventArgs = new PropertyChangedEventArgs("IsBlackAndWhite");
    public static readonly PropertyChangedEventArgs QuestionShadingChangedEventArgs = new PropertyChangedEventArgs("QuestionShading");
    public static readonly PropertyChangedEventArgs QuestionBarModeChangedEventArgs = new PropertyChangedEventArgs("QuestionBarMode");
    public static readonly PropertyChangedEventArgs GridColorChangedEventArgs = new PropertyChangedEventArgs("GridColor");
    public static readonly PropertyChangedEventArgs GridStyleChangedEventArgs = new PropertyChangedEventArgs("GridStyle");
    public static readonly PropertyChangedEventArgs PrintWatermarkChangedEventArgs = new PropertyChangedEventArgs("PrintWatermark");
    public static readonly PropertyChangedEventArgs PrintPageNumbersChangedEventArgs = new PropertyChangedEventArgs("PrintPageNumbers");

    #endregion

    #region Class Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartPrintOptions"/> class.
    /// </summary>
    public ChartPrintOptions() {
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets a value indicating whether to print the chart as continuous pages or as a single whole chart
    /// with pagination based upon being greater than the available page size.
    /// </summary>
    /// <value><c>true</c> if this instance is continuous; otherwise, <c>false</c>.</value>
    public bool IsContinuous {
      get {
        return _isContinuous;
      }
      set {
        if(_isContinuous != value) {
          _isContinuous = value;
          NotifyPropertyChanged(IsContinuousChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [is black and white].
    /// </summary>
    /// <value><c>true</c> if [is black and white]; otherwise, <c>false</c>.</value>
    public bool IsBlackAndWhite {
      get {
        return _isBlackAndWhite;
      }
      set {
        if(_isBlackAndWhite != value) {
          _isBlackAndWhite = value;
          // The grid colour depends on this flag, so the cached colour and pen are dropped.
          _isGridColorComputed = false;
          _gridPen = null;
          NotifyPropertyChanged(IsBlackAndWhiteChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the question shading.
    /// </summary>
    /// <value>The question shading.</value>
    public QuestionShading QuestionShading {
      get {
        return _questionShading;
      }
      set {
        if(_questionShading != value) {
          _questionShading = value;
          NotifyPropertyChanged(QuestionShadingChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the question bar mode.
    /// </summary>
    /// <value>The question bar mode.</value>
    public QuestionBarMode QuestionBarMode {
      get {
        return _questionBarMode;
      }
      set {
        if(_questionBarMode != value) {
          _questionBarMode = value;
          NotifyPropertyChanged(QuestionBarModeChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the color of the grid.
    /// </summary>
    /// <value>The color of the grid.</value>
    public Color GridColor {
      get {
        // Cached; black and white prints force a black grid and keep the set colour for when the
        // flag is cleared.
        if(!_isGridColorComputed) {
          if(IsBlackAndWhite) {
            _computedGridColor = Colors.Black;
          }
          else {
            _computedGridColor = _actualGridColor;
          }
          _isGridColorComputed = true;
        }
        return _computedGridColor;
      }
      set {
        if(_actualGridColor != value) {
          _actualGridColor = value;
          _isGridColorComputed = false;
          _gridPen = null;
          NotifyPropertyChanged(GridColorChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the style of the grid.
    /// </summary>
    /// <value>The style of the grid.</value>
    public GridStyle GridStyle {
      get {
        return _gridStyle;
      }
      set {
        if(_gridStyle != value) {
          _gridStyle = value;
          _gridPen = null;
          NotifyPropertyChanged(GridStyleChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [print watermark].
    /// </summary>
    /// <value><c>true</c> if [print watermark]; otherwise, <c>false</c>.</value>
    public bool PrintWatermark {
      get {
        return _printWatermark;
      }
      set {
        if(_printWatermark != value) {
          _printWatermark = value;
          NotifyPropertyChanged(PrintWatermarkChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [print page numbers].
    /// </summary>
    /// <value><c>true</c> if [print page numbers]; otherwise, <c>false</c>.</value>
    public bool PrintPageNumbers {
      get {
        return _printPageNumbers;
      }
      set {
        if(_printPageNumbers != value) {
          _printPageNumbers = value;
          NotifyPropertyChanged(PrintPageNumbersChangedEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the size of the page.
    /// </summary>
    /// <value>The size of the page.</value>
    public Size PageSize {
      get {
        return _pageSize;
      }
      set {
        // PrintableArea is kept derived from page size and margins and never below zero. Example:
        // 816 wide with 48 margins on each side gives 720.
        _pageSize = value;
        // Invalidates the computed printable area.
        PrintableArea = new Size(Math.Max(_pageSize.Width - PageMargins.Left - PageMargins.Right, 0),
                                 Math.Max(_pageSize.Height - PageMargins.Top - PageMargins.Bottom, 0));
      }
    }

    /// <summary>
    /// Gets or sets the page margins.
    /// </summary>
    /// <value>The page margins.</value>
    public Thickness PageMargins {
      get {
        return _pageMargins;
      }
      set {
        _pageMargins = value;
        // Invalidates the computed printable area.
        PrintableArea = new Size(Math.Max(_pageSize.Width - PageMargins.Left - PageMargins.Right, 0),
                                 Math.Max(_pageSize.Height - PageMargins.Top - PageMargins.Bottom, 0));
      }
    }

    /// <summary>
    /// Gets the printable area.
    /// </summary>
    /// <value>The printable area.</value>
    public Size PrintableArea {
      get;
      private set;
    }

    /// <summary>
    /// Gets or sets the type of the chart print.
    /// </summary>
    /// <value>The type of the chart print.</value>
    public ChartPrintType ChartPrintType {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the whole chart scale mode.
    /// </summary>
    /// <value>The whole chart scale mode.</value>
    public WholeChartScaleMode WholeChartScaleMode {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the whole chart scale.
    /// </summary>
    /// <value>The whole chart scale.</value>
    public double WholeChartScale {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [enable debug info].
    /// </summary>
    /// <value><c>true</c> if [enable debug info]; otherwise, <c>false</c>.</value>
    public bool EnableDebugInfo {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the vertical offset percentage.
    /// </summary>
    /// <value>The vertical offset percentage.</value>
    public double VerticalOffsetPercentage {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the total number of pages.
    /// </summary>
    /// <value>The total number of pages.</value>
    public int TotalNumberOfPages {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the first page number.
    /// </summary>
    /// <value>The first page number.</value>
    public int FirstPageNumber {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the title of the document.
    /// </summary>
    /// <value>The title of the document.</value>
    public string DocumentTitle {
      get;
      set;
    }

    /// <summary>
    /// Gets the pen to use for drawing grids
    /// </summary>
    public Pen GridPen {
      get {
        // If they haven't specified to draw a grid, just return a NULL reference...
        if(_gridStyle == GridStyle.None) {
          return null;
        }
        // Otherwise see if we've already created it...
        if(_gridPen == null) {
          var gridBrush = new SolidColorBrush(GridColor);
          // The brush and pen are frozen so they can be shared and cached until a style, colour or
          // black and white change clears them.
          gridBrush.Freeze();
          _gridPen = new Pen(gridBrush, 1);
          if(_gridStyle == GridStyle.Dotted) {
            _gridPen.DashStyle = DashStyles.Dot;
          }
          else if(_gridStyle == GridStyle.Solid) {
            _gridPen.DashStyle = DashStyles.Solid;
          }
          else {
            _gridPen.DashStyle = DashStyles.Dash;
          }
          _gridPen.Freeze();
        }
        return _gridPen;
      }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Notifies the property changed.
    /// </summary>
    /// <param name="ea">The ea.</param>
    private void NotifyPropertyChanged(PropertyChangedEventArgs ea) {
      if(PropertyChanged != null) {
        PropertyChanged(this, ea);
      }
    }

    #endregion
    #region INotifyPropertyChanged Members

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

  }
}
