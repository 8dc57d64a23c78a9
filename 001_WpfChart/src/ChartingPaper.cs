/*
 * Draws the background layer of a chart into a DrawingVisual: a filled rectangle, a border line on
 * each side, a simulation box or a watermark, a vertical divider line and a recording or playing
 * marker in the top left corner. Every redraw goes through InvalidateVisual, which reopens the
 * visual's content and calls OnRender, or through TakeSnapshot, which renders into a context
 * supplied by the caller. Pens and brushes are created lazily and frozen, and most pen getters
 * return a separate printing variant while the viewport manager reports ChartState.Printing. A
 * viewport manager pushes size and divider changes through the IVirtualViewport methods, which
 * keep a clip rectangle covering only the area to the right of the divider. Print options attached
 * by EnterPrintingMode only choose between the black-and-white watermark branch and the normal
 * one.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Windows.Documents;

namespace WpfChart {
	/// <summary>
	/// Implements IVirtualViewport so a viewport manager can push offset, size, divider, scale and
	/// points-limit changes; the same manager is read back through ViewportManager for chart state,
	/// frequency and the simulation flag.
	/// </summary>
	public class ChartingPaper : DrawingVisual, IVirtualViewport {

		/// <summary>
		/// Holds the integer-truncated coordinates written by UpdateVirtualOffset.
		/// </summary>
		private Point _virtualOffset;

		/// <summary>
		/// Only X is used; it is truncated to a whole number and marks both the left edge of the
		/// clip and the position of the divider line.
		/// </summary>
		private Point _dividerLocation = new Point(0, 0);
		/// <summary>
		/// Starts at zero size, so drawing and clipping cover nothing until UpdateVirtualSize is
		/// called.
		/// </summary>
		private Size _virtualSize;
		/// <summary>
		/// Assigned once as this.Clip in the constructor; later updates change its Rect in place
		/// instead of replacing Clip.
		/// </summary>
		private RectangleGeometry _clipGeometry = new RectangleGeometry();
		/// <summary>
		/// Rect is a struct, so edits to this field have no effect until it is copied back into
		/// _clipGeometry.Rect.
		/// </summary>
		private Rect _clipRectangle = new Rect(0, 0, 0, 0);
		private Brush RecordingIndicatorBrush;

		private Brush PlayingIndicatorBrush;
		private Brush SimulationIndicatorBrush;
		private Brush SimulationIndicatorPrintingBrush;

		private Geometry PlayingIndicatorGeometry;
		private Geometry SimulationIndicatorGeometry;

		private FormattedText ftVersion;
		private FormattedText ftScale;
		private FormattedText ftFreq;
		private FormattedText ftSimulation;
		/// <summary>
		/// Last frequency rendered into ftFreq; OnRender rebuilds that text only when the manager's
		/// Frequency differs from it.
		/// </summary>
		private int _freq = 0;

		#region Colors

		private Pen _gridPen;
		private Pen _printingGridPen;
		private Brush _debugTextBrush;

		private Pen _borderPenLeft;
		private Pen _printingBorderPenLeft;
		private Pen _borderPenRight;
		private Pen _printingBorderPenRight;
		private Pen _borderPenTop;
		private Pen _printingBorderPenTop;
		private Pen _borderPenBottom;
		private Pen _printingBorderPenBottom;
		private Pen _whitePen;

		private Pen _dividerPen;
		private Pen _printingDividerPen;

		private Brush _backgroundBrush;

		#endregion

		private IVirtualViewportManager _viewportManager;
		private ChartPrintOptions _printOptions;
		/// <summary>
		/// Each side's width becomes the thickness of that side's border pen, and a side with zero
		/// width is not drawn.
		/// </summary>
		private Thickness _borderThickness = new Thickness(1, 1, 1, 1);


		public ChartingPaper() {

			string versionString = "WpfChart " + Assembly.GetAssembly(this.GetType()).GetName().Version.ToString() + " Experimental";

			// Indicators

			RecordingIndicatorBrush = new SolidColorBrush(Colors.Red);
			RecordingIndicatorBrush.Opacity = 0.25;

			PathFigure fig = new PathFigure();
			fig.IsClosed = true;
			fig.IsFilled = true;
			// The three points form a right-pointing triangle centered vertically at y 22, the
			// same center as the recording circle drawn at (15, 22).
			fig.StartPoint = new Point(10, 16);
			fig.Segments.Add(new LineSegment(new Point(22, 22), true));
			fig.Segments.Add(new LineSegment(new Point(10, 28), true));
			fig.Freeze();

			PlayingIndicatorGeometry = new PathGeometry();
			((PathGeometry)PlayingIndicatorGeometry).Figures.Add(fig);
			PlayingIndicatorGeometry.Freeze();

			PlayingIndicatorBrush = new SolidColorBrush(Colors.LimeGreen);
			PlayingIndicatorBrush.Opacity = 0.3;

			Brush simulationBrush = new SolidColorBrush(Colors.Orange);
			simulationBrush.Opacity = 0.3;
			simulationBrush.Freeze();
			// _watermarkOptions is set by its field initializer before this body runs, so reading
			// SimulationText here works; UpdateSimulationIndicatorGeometry rebuilds this text on
			// each size change.
			ftSimulation = new FormattedText(
					_watermarkOptions.SimulationText,
					System.Globalization.CultureInfo.CurrentUICulture,
					System.Windows.FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					72,
					simulationBrush);

			ftSimulation.SetFontWeight(FontWeights.Bold);

			SimulationIndicatorBrush = new SolidColorBrush(Colors.Orange);
			SimulationIndicatorBrush.Opacity = 0.45;

			SimulationIndicatorPrintingBrush = new SolidColorBrush(Colors.LightGray);
			SimulationIndicatorPrintingBrush.Opacity = 0.45;

			// Animations
			DoubleAnimation opacityAnimation;

			// Opacity runs from 0 to 0.3 in half a second and back, a one-second blink that
			// repeats forever and replaces the 0.25 set above; the brush stays unfrozen because an
			// animated brush cannot be frozen.
			opacityAnimation = new DoubleAnimation(0, 0.3, new Duration(TimeSpan.FromSeconds(0.5)));
            opacityAnimation.AutoReverse = true;
			opacityAnimation.RepeatBehavior = RepeatBehavior.Forever;

			RecordingIndicatorBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);

			Brush debugBrush = GetDebugTextBrush();
			
			ftVersion = new FormattedText(
					versionString,
					CultureInfo.CurrentUICulture,
					FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					18,
					debugBrush);

			ftScale = new FormattedText(
					"",
					CultureInfo.CurrentUICulture,
					FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					18,
					debugBrush);
                    
			ftFreq = new FormattedText(
					"0 Hz",
					CultureInfo.CurrentUICulture,
					FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					18,
					debugBrush);

			// With _virtualSize still zero the clip is an empty rectangle, so the visual shows
			// nothing until a size arrives.
			_clipRectangle.Width = _virtualSize.Width;
			_clipRectangle.Height = _virtualSize.Height;

			_clipGeometry.Rect = _clipRectangle;
			this.Clip = _clipGeometry;
			// InvalidateVisual draws only while this is true; setting it here enables redraws but
			// draws nothing yet.
			IsVisible = true;
		}

		// Encapsulated to be reusable.
		// Calculate the position of the simulation text and updates
		// the geometry. Freezes the result.
		private void UpdateSimulationIndicatorGeometry() {
			Brush simulationBrush = new SolidColorBrush(Colors.Orange);
			simulationBrush.Opacity = 0.3;
			simulationBrush.Freeze();
			ftSimulation = new FormattedText(
					_watermarkOptions.SimulationText,
					System.Globalization.CultureInfo.CurrentUICulture,
					System.Windows.FlowDirection.LeftToRight,
					new Typeface("Verdana"),
					72,
					simulationBrush);

			ftSimulation.SetFontWeight(FontWeights.Bold);
                    
			// Example: a width of 800 and text 400 wide gives x = 200; text wider than the paper
			// is pinned to x = 0, while y is not clamped and can go negative on a short paper.
			double x = Math.Max((_virtualSize.Width - ftSimulation.Width) / 2, 0);
			double y = (_virtualSize.Height - ftSimulation.Height) / 2;

			Geometry textGeometry = ftSimulation.BuildGeometry(
					new Point(x,y));
			textGeometry.Freeze();
			Rect rect = textGeometry.GetRenderBounds(null);
			// The box extends 8 units beyond the text's bounds on every side.
			rect.Inflate(8, 8);
			RectangleGeometry background = new RectangleGeometry(rect);

			// A GeometryGroup fills with the EvenOdd rule by default, so where the text overlaps
			// the box it stays unfilled and the letters show as cut-outs in one filled shape.
			GeometryGroup simulationGeometry = new GeometryGroup();
			simulationGeometry.Children.Add(background);
			simulationGeometry.Children.Add(textGeometry);
			SimulationIndicatorGeometry = simulationGeometry;
			SimulationIndicatorGeometry.Freeze();
		}

		#region Getters
		private Pen GetGridPen() {
			if (_gridPen == null) {
				// Alpha 128 makes the gray grid lines half transparent.
				Brush br = new SolidColorBrush(Color.FromArgb(128, 168, 168, 168));
				br.Freeze();

				_gridPen = new Pen(br, 1);
				_gridPen.Freeze();
			}

			// The screen pen is always created first, even when only the printing pen is returned.
			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingGridPen == null) {
					_printingGridPen = new Pen(Brushes.Black, 1);
					_printingGridPen.DashStyle = DashStyles.Dash;
					_printingGridPen.Freeze();
				}
				return _printingGridPen;
			}

			return _gridPen;
		}

		private Brush GetDebugTextBrush() {
			if (_debugTextBrush == null) {
				_debugTextBrush = new SolidColorBrush(Colors.Red);
				_debugTextBrush.Opacity = 0.2;
				_debugTextBrush.Freeze();
			}

			return _debugTextBrush;
		}
		
		private Pen GetBorderPenLeft() {
			if (_borderPenLeft == null) {
				// The thickness is read once when the pen is built; the BorderThickness setter
				// clears these caches so the next call picks up the new width.
				_borderPenLeft = new Pen(Brushes.Black, BorderThickness.Left);
				_borderPenLeft.Freeze();
			}

			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingBorderPenLeft == null) {
					// The printing pen is built exactly like the screen pen, so border lines look
					// the same in both states.
					_printingBorderPenLeft = new Pen(Brushes.Black, BorderThickness.Left);
					_printingBorderPenLeft.Freeze();
				}
				return _printingBorderPenLeft;
			}

			return _borderPenLeft;
		}

		private Pen GetBorderPenRight() {
			if (_borderPenRight == null) {
				_borderPenRight = new Pen(Brushes.Black, BorderThickness.Right);
				_borderPenRight.Freeze();
			}

			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingBorderPenRight == null) {
					_printingBorderPenRight = new Pen(Brushes.Black, BorderThickness.Right);
					_printingBorderPenRight.Freeze();
				}
				return _printingBorderPenRight;
			}

			return _borderPenRight;
		}

		private Pen GetBorderPenTop() {
			if (_borderPenTop == null) {
				_borderPenTop = new Pen(Brushes.Black, BorderThickness.Top);
				_borderPenTop.Freeze();
			}

			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingBorderPenTop == null) {
					_printingBorderPenTop = new Pen(Brushes.Black, BorderThickness.Top);
					_printingBorderPenTop.Freeze();
				}
				return _printingBorderPenTop;
			}

			return _borderPenTop;
		}

		private Pen GetBorderPenBottom() {
			if (_borderPenBottom == null) {
				_borderPenBottom = new Pen(Brushes.Black, BorderThickness.Bottom);
				_borderPenBottom.Freeze();
			}

			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingBorderPenBottom == null) {
					_printingBorderPenBottom = new Pen(Brushes.Black, BorderThickness.Bottom);
					_printingBorderPenBottom.Freeze();
				}
				return _printingBorderPenBottom;
			}

			return _borderPenBottom;
		}

		private Pen GetWhitePen() {
			if (_whitePen == null) {
				_whitePen = new Pen(Brushes.White, 1);
				_whitePen.Freeze();
			}
			return _whitePen;
		}

		private Pen GetDividerPen() {
			if (_dividerPen == null) {
				_dividerPen = new Pen(Brushes.Red, 2);
				_dividerPen.Freeze();
			}

			if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
				if (_printingDividerPen == null) {
					_printingDividerPen = new Pen(Brushes.Black, 1);
					_printingDividerPen.DashStyle = DashStyles.Dash;	
					_printingDividerPen.Freeze();
				}
				return _printingDividerPen;
			}

			return _dividerPen;
		}

		private Brush GetBackgroundBrush() {
			if (_backgroundBrush == null) {
				_backgroundBrush = new SolidColorBrush(Colors.White);
				_backgroundBrush.Freeze();
			}
			return _backgroundBrush;
		}


		#endregion

		/// <summary>
		/// Freeze throws if the brush cannot be frozen, and a null brush fails on the Freeze call;
		/// the new brush shows only at the next redraw because no InvalidateVisual is issued here.
		/// </summary>
		internal void SetBackgroundBrush(Brush brush) {
			_backgroundBrush = brush;
			_backgroundBrush.Freeze();
		}

		// The important event
		protected virtual void OnRender(System.Windows.Media.DrawingContext drawingContext) {

			// Only the frequency text is refreshed here, and only when the value has changed, so
			// an unchanged frequency reuses the existing FormattedText.
			if (ViewportManager != null && _freq != ViewportManager.Frequency) {
				_freq = ViewportManager.Frequency;
				ftFreq = new FormattedText(
						string.Format("{0} Hz", _freq),
						CultureInfo.CurrentUICulture,
						FlowDirection.LeftToRight,
						new Typeface("Verdana"),
						18,
						GetDebugTextBrush());
			}

            Brush blankBrush = GetBackgroundBrush();

			Rect background = new Rect(0, 0, _virtualSize.Width, _virtualSize.Height);
			// The full rectangle is drawn from x 0, but the clip hides everything left of the
			// divider.
			drawingContext.DrawRectangle(blankBrush, GetWhitePen(), background);

			// Each border line runs along an edge of the virtual size; a pen is centered on its
			// line, so half its width falls outside the rectangle and is cut off by the clip.
			if (BorderThickness.Top > 0) {
				drawingContext.DrawLine(
					GetBorderPenTop(),
					new Point(0, 0),
					new Point(_virtualSize.Width, 0));
			}

			if (BorderThickness.Bottom > 0) {
				drawingContext.DrawLine(
					GetBorderPenBottom(),
					new Point(0, _virtualSize.Height),
					new Point(_virtualSize.Width, _virtualSize.Height));
			}

			if (BorderThickness.Left > 0) {
				drawingContext.DrawLine(
					GetBorderPenLeft(),
					new Point(0, 0),
					new Point(0, _virtualSize.Height));
			}

			if (BorderThickness.Right > 0) {
				drawingContext.DrawLine(
					GetBorderPenRight(),
					new Point(_virtualSize.Width, 0),
					new Point(_virtualSize.Width, _virtualSize.Height));
			}
			
			// Watermark

			if (_printOptions != null && _printOptions.IsBlackAndWhite) {
				if (ViewportManager != null && ViewportManager.IsSimulation) {
					drawingContext.DrawGeometry(
							SimulationIndicatorPrintingBrush,
							null,
							SimulationIndicatorGeometry);
				}
				else if (_printOptions.PrintWatermark) {
					if(_watermarkOptions.WatermarkType == WatermarkType.Text) { 
						SolidColorBrush frozenBrush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));

						// A null text is replaced in the shared options object itself, because
						// FormattedText rejects a null string.
						if(_watermarkOptions.Text == null) {
							_watermarkOptions.Text = string.Empty;
						}

						FormattedText watermarkText = new FormattedText(
							_watermarkOptions.Text,
							System.Globalization.CultureInfo.CurrentUICulture,
							System.Windows.FlowDirection.LeftToRight,
							new Typeface("Arial"),
							_watermarkOptions.TextSize,
							frozenBrush
						);
						
						watermarkText.SetFontWeight(FontWeights.ExtraBold);
						
						// Centered like the simulation text: a paper 600 wide and text 200 wide
						// gives x1 = 200, and text wider than the paper starts at 0.
						double x1 = Math.Max((_virtualSize.Width - watermarkText.Width) / 2, 0);
									
						drawingContext.DrawText(
							watermarkText,
							new Point(x1, (_virtualSize.Height - watermarkText.Height) / 2)
						);
					} else if(_watermarkOptions.WatermarkType == WatermarkType.Image) {
						// The image brush fills the whole background rectangle, not just a
						// centered area.
						drawingContext.DrawRectangle(
							_watermarkOptions.CachedImageBrush,
							null,
							background
						);
					}
				}
			}
			else {
				// Draw watermarks
				if (ViewportManager != null && ViewportManager.IsSimulation) {
					drawingContext.DrawGeometry(
							SimulationIndicatorBrush,
							null,
							SimulationIndicatorGeometry);
				} 
				else if(_watermarkOptions.WatermarkType == WatermarkType.Text) {
					// The normal path reuses the cached text from the options instead of building
					// a gray copy on each render.
					FormattedText watermarkText = _watermarkOptions.CachedFormattedText;
								
					drawingContext.DrawText(
						watermarkText,
						new Point(
							Math.Max((_virtualSize.Width - watermarkText.Width) / 2, 0), 
							(_virtualSize.Height - watermarkText.Height) / 2)
					);
				} else if(_watermarkOptions.WatermarkType == WatermarkType.Image) {
					drawingContext.DrawRectangle(
						_watermarkOptions.CachedImageBrush,
						null,
						background
					);
				}
			}

			if (ViewportManager != null) {
				// The divider is left out of printed output.
				if (ViewportManager.ChartState != ChartState.Printing) {
					drawingContext.DrawLine(
							GetDividerPen(),
							new Point(_dividerLocation.X, 0),
							new Point(_dividerLocation.X, _virtualSize.Height));
				}

				// At most one of the two markers appears, chosen by the current ChartState.
				if (ViewportManager.ChartState == ChartState.Recording) {
					drawingContext.DrawEllipse(
							RecordingIndicatorBrush,
							null,
							new Point(15, 22), 7, 7);
				}
				else if (ViewportManager.ChartState == ChartState.Playing) {
					drawingContext.DrawGeometry(
							PlayingIndicatorBrush,
							null,
							PlayingIndicatorGeometry);
				}
			}
		}

		// Call this after you have updated your drawing object
		public void InvalidateVisual() {
            // While IsVisible is false the previous content stays as it was; RenderOpen discards
            // the old content and disposing the context commits the new drawing.
            if (IsVisible) {
                using (DrawingContext drawingContext = RenderOpen()) {
                    OnRender(drawingContext);
                }
            }
		}

        public bool IsVisible { get; set; }

		// Getters/Setters for chart properties
		public Thickness BorderThickness {
			get {
				return _borderThickness;
			}
			set {
				// Assigning an equal thickness does nothing; any change clears all eight border
				// pens, screen and printing, and redraws.
				if (_borderThickness != value) {
					_borderThickness = value;

					_borderPenLeft = null;
					_printingBorderPenLeft = null;
					_borderPenBottom = null;
					_printingBorderPenBottom = null;
					_borderPenRight = null;
					_printingBorderPenRight = null;
					_borderPenTop = null;
					_printingBorderPenTop = null;

					this.InvalidateVisual();
				}
			}
		}
		
		private WatermarkOptions _watermarkOptions = new WatermarkOptions();
		
		public WatermarkOptions WatermarkOptions {
			get { return _watermarkOptions; }
			set { 
				// Assigning the same instance is ignored; a new one moves the OptionsChanged
				// handler from the old object to the new one, so later changes to it trigger a
				// redraw. The swap itself does not redraw, and a null value fails on subscription.
				if(!ReferenceEquals(_watermarkOptions, value)) {
					// The WatermarkOptions class exposes an OptionsChanged event
					// that we need to monitor for changes.
					
					_watermarkOptions.OptionsChanged -= _watermarkOptions_OptionsChanged;
					_watermarkOptions = value;
					_watermarkOptions.OptionsChanged += _watermarkOptions_OptionsChanged;
				}
			}

		}

		private void _watermarkOptions_OptionsChanged(object sender, EventArgs e) {
			InvalidateVisual();
		}

		#region IVirtualViewport Members
		public void UpdateVirtualOffset(Point newOffset) {
			// Both checks compare truncated values, so moving from (10.2, 5.9) to (10.8, 5.1)
			// changes nothing; a whole-number change on either axis stores both truncated
			// coordinates, and no redraw follows.
			if ((int)newOffset.Y > (int)_virtualOffset.Y || (int)newOffset.Y < (int)_virtualOffset.Y) {
				_virtualOffset.X = (int)newOffset.X;
				_virtualOffset.Y = (int)newOffset.Y;
			}
			else if ((int)newOffset.X > (int)_virtualOffset.X || (int)newOffset.X < (int)_virtualOffset.X) {
				_virtualOffset.X = (int)newOffset.X;
				_virtualOffset.Y = (int)newOffset.Y;
			}
		}
		
		public void UpdateVirtualSize(Size newSize) {
			if (newSize != _virtualSize) {
				_virtualSize = newSize;

				_clipRectangle.X = _dividerLocation.X;
				// Example: width 500 with the divider at 120 gives a clip starting at x 120 that
				// is 380 wide; a divider past the right edge gives width 0.
				_clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
				_clipRectangle.Height = _virtualSize.Height;

				_clipGeometry.Rect = _clipRectangle;
				// Runs on every size change so the simulation box stays centered on the new size.
				UpdateSimulationIndicatorGeometry();

				InvalidateVisual();
			}
		}

		public void UpdateDividerLocation(Point newLocation) {
			// Moves smaller than one unit are ignored because both sides are truncated before
			// comparing.
			if ((int)_dividerLocation.X != (int)newLocation.X) {
				_dividerLocation.X = (int)newLocation.X;

				_clipRectangle.X = _dividerLocation.X;
												
				_clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
				_clipRectangle.Height = Math.Max(_virtualSize.Height, 0);

				_clipGeometry.Rect = _clipRectangle;

				InvalidateVisual();
			}
		}

		/// <summary>
		/// The scale value is not stored; the call only forces a redraw.
		/// </summary>
		public void UpdateScale(double newScaleX) {
			InvalidateVisual();
		}

		public void UpdatePointsLimit(int newPointsLimit) {
		}
		#endregion

		public IVirtualViewportManager ViewportManager { 
			get { return _viewportManager; }
			set {
				// Each assignment redraws, including null; with no manager the divider, markers
				// and simulation box are skipped and the screen pens are used.
				_viewportManager = value;
				InvalidateVisual();
			}
		}

		#region Printing
		/// <summary>
		/// Switches the paper into printing mode using options defined
		/// in <see cref="ChartPrintOptions"/>.
		/// </summary>
		/// <param name="cpo"></param>
		public void EnterPrintingMode(ChartPrintOptions cpo) {
			// Only the watermark branch in OnRender depends on these options, while the printing
			// pens follow ViewportManager.ChartState; passing null works like ExitPrintingMode.
			if (_printOptions != null) {
				_printOptions.PropertyChanged -= PrintOptionsChanged;
			}

			_printOptions = cpo;
			if (_printOptions != null) {
				_printOptions.PropertyChanged += PrintOptionsChanged;
			}

			InvalidateVisual();
		}

		public void ExitPrintingMode() {
			if (_printOptions != null) {
				_printOptions.PropertyChanged -= PrintOptionsChanged;
			}

			_printOptions = null;
			InvalidateVisual();
		}

		private void PrintOptionsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		}
		#endregion

		#region Snapshotting
		/// <summary>
		/// Directly renders the chart graphics into the provided drawingcontext without invoking the
		/// paint cycle.
		/// </summary>
		/// <param name="ctx"></param>
		public void TakeSnapshot(DrawingContext ctx) {
			// Renders whether or not IsVisible is set and leaves the visual's own content
			// unchanged; the caller owns the context and must close it.
			OnRender(ctx);
		}
		#endregion
	}
}
