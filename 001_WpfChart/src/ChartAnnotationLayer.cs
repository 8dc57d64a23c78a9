/*
 * Draws a chart overlay on a WPF DrawingVisual: question labels with scores, answer marks, marker
 * labels, a popup for one question and annotation boxes, all placed along a horizontally scaled
 * and scrolled virtual area. Callers supply the question and annotation sources and push viewport
 * geometry (size, offset, divider, scale, points limit) through the update methods. Most of those
 * setters and updates call InvalidateVisual, which reopens the visual and rebuilds the whole
 * drawing through OnRender: questions first, then annotations. Each x position is the virtual
 * offset plus a data position times the scale. While the viewport manager reports the printing
 * state, black pens replace the gray ones and the popup is not drawn.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace WpfChart {
    public class ChartAnnotationLayer : DrawingVisual, IVirtualViewport, IDisplayQuestions, IDisplayAnnotations {

        // all location and size values are assumed to be relative to top,left of window = 0,0
        // locations below top should have a positive y value
        // virtual moves left and right around window, and dividerLocation and virtualSize are not virtual


        RectangleGeometry _clipGeometry = new RectangleGeometry();
        /// <summary>
        /// Kept in step with the virtual size and divider by UpdateVirtualSize and
        /// UpdateDividerLocation; the render methods build their own clip geometries each pass.
        /// </summary>
        Rect _clipRectangle = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Starts at 0x0, so the clip set up in the constructor is empty until UpdateVirtualSize
        /// supplies a real size.
        /// </summary>
        Size _virtualSize = new Size(0.0, 0.0); // total width and height of the screen output area measured at scale=1. 

        Point _dividerLocation = new Point(0, 0); // left border of output area of the virtual data being drawn (as opposed to the left pane area of the screen)


        Pen _thickPen;
        Pen _selectedThickPen;
        Pen _selectedDrawingPen;

        /// <summary>
        /// Multiplies every data position along x; UpdateScale also uses it to choose the answer
        /// glyph font size.
        /// </summary>
        double _scaleX = 1.0;

        FormattedText _ftAnswerPositive;
        FormattedText _ftAnswerNegative;
        FormattedText _ftAnswerSilent;

        /// <summary>
        /// Data position past which nothing is drawn; cutoff = offset.X + pointsLimit * scale, then
        /// capped at the virtual width. int.MaxValue leaves the width as the only limit.
        /// </summary>
        int pointsLimit = int.MaxValue;

        bool _expandAnnotations = false;

        Pen _theDrawingPen;
        Pen _printingDrawingPen;

        Pen _theAnswerPen;
        Pen _printingAnswerPen;

        Brush _printingQuestionShadingBrush;
        Brush _questionHatchBrush;


        IQuestionSource _questionSource;

        IVirtualViewportManager _viewportManager;

        /// <summary>
        /// Added to scaled data x positions, so negative values scroll content left; e.g. onset
        /// 400, scale 0.5, offset.X -100 gives screen x 100. The y part is the base that annotation
        /// heights are subtracted from.
        /// </summary>
        Point _virtualOffset = new Point(0.0, 0.0);


        ChartPrintOptions _printOptions;

        IAnnotationSource _annotationsSource;

        ChartSelection _selection;
        bool _averageMultipleScores;

        public ChartAnnotationLayer() {
            IsVisible = true;
            _selectedDrawingPen = new Pen(Brushes.Black, 1);
            _selectedDrawingPen.Freeze();

            _thickPen = new Pen(Brushes.Black, 8);
            _thickPen.Freeze();
            _selectedThickPen = new Pen(Brushes.Black, 8.5);
            _selectedThickPen.Freeze();

            // Because _scaleX is still 1.0 here, the 18-point branch is the one taken; UpdateScale
            // picks the size again whenever the scale changes.
            if (_scaleX < 0.2) {
                _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
                _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
                _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
            } else if (_scaleX < 0.4) {
                _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
                _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
                _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
            } else {
                _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
            }

            _clipRectangle.Width = _virtualSize.Width;
            _clipRectangle.Height = _virtualSize.Height;
            _clipGeometry.Rect = _clipRectangle;
        }

        /// <summary>
        /// Both pens are created once and frozen, so they are read-only and can be reused across
        /// redraws; the printing pen (black, 2 wide) is returned while the manager reports
        /// ChartState.Printing, otherwise the dim gray 1-wide pen.
        /// </summary>
        Pen GetDrawingPen() {

            if (_theDrawingPen == null) {
                _theDrawingPen = new Pen(Brushes.DimGray, 1);
                _theDrawingPen.Freeze();
            }

            if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
                if (_printingDrawingPen == null) {
                    _printingDrawingPen = new Pen(Brushes.Black, 2d);
                    _printingDrawingPen.Freeze();
                }
                return _printingDrawingPen;
            }
            else {
                return _theDrawingPen;
            }

        }

        /// <summary>
        /// Same lazy, frozen pen pair as GetDrawingPen, kept as separate fields.
        /// </summary>
        Pen GetAnswerPen() {

            if (_theAnswerPen == null) {
                _theAnswerPen = new Pen(Brushes.DimGray, 1);
                _theAnswerPen.Freeze();
            }

            if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
                if (_printingAnswerPen == null) {
                    _printingAnswerPen = new Pen(Brushes.Black, 2d);
                    _printingAnswerPen.Freeze();
                }
                return _printingAnswerPen;
            }
            else {
                return _theAnswerPen;
            }

        }



        /// <summary>
        /// When printing, an opaque light gray brush is returned whatever the question carries; on
        /// screen, the question's own brush is used if set, else a shared gray brush at 0.3
        /// opacity, frozen after the opacity is set.
        /// </summary>
        Brush GetQuestionShadingBrush(QuestionVisual qv) {
            if (ViewportManager != null && ViewportManager.ChartState == ChartState.Printing) {
                if (_printingQuestionShadingBrush == null) {
                    _printingQuestionShadingBrush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
                    _printingQuestionShadingBrush.Freeze();
                }
                return _printingQuestionShadingBrush;
            }
            else {
                if (qv.QuestionShadingBrush != null) {
                    return qv.QuestionShadingBrush;
                }
                else {
                    if (_questionHatchBrush == null) {
                        _questionHatchBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
                        _questionHatchBrush.Opacity = 0.3;
                        _questionHatchBrush.Freeze();
                    }
                    return _questionHatchBrush;
                }
            }
        }



        /// <summary>
        /// Returning early when hidden leaves the opened context empty, so InvalidateVisual clears
        /// what was drawn. Any exception from either pass is drawn as red text at (10,10) instead
        /// of propagating, wrapped to the virtual width when that is positive.
        /// </summary>
        protected virtual void OnRender(DrawingContext ctx) {
            if (!IsVisible) return;
            try {
                OnRenderQuestions(ctx);

                OnRenderAnnotations(ctx);


            }
            catch (Exception e) {
                FormattedText errorText = new FormattedText(e.Message, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Red);
                if (this._virtualSize.Width > 0) errorText.MaxTextWidth = this._virtualSize.Width;
                ctx.DrawText(errorText, new Point(10, 10));
            }
        }

        /// <summary>
        /// Uses the same visibility test and baseline as the answer marks: drawn only if within 10
        /// units of the area between the divider and the cutoff, with its bottom 22 units (16 below
        /// scale 0.2) under the virtual height.
        /// </summary>
        void DrawMarkerLabel(DrawingContext ctx, FormattedText labelText, double markerOffset, double cutoff) {
            if (labelText == null) {
                return;
            }
            double markerX = _virtualOffset.X + markerOffset * _scaleX;
            if (markerX + 10 > _dividerLocation.X && markerX - 10 < cutoff) {
                ctx.DrawText(labelText, new Point(markerX, _virtualSize.Height - labelText.Height + (_scaleX < 0.2 ? 16 : 22)));
            }
        }



        /// <summary>
        /// Skips everything when no source is set or the area is under 8 units tall. Example
        /// cutoff: offset.X -200, pointsLimit 1000, scale 0.5 gives 300, kept because it is below a
        /// width of 800.
        /// </summary>
        protected void OnRenderQuestions(DrawingContext ctx) {
            if (_questionSource == null) return;
            if (_virtualSize.Height < 8) return;
            double cutoff = _virtualOffset.X + pointsLimit * _scaleX;
            cutoff = Math.Min(_virtualSize.Width, cutoff);

            Pen drawingPen = GetDrawingPen();
            Pen answerPen = GetAnswerPen();

            // The clip starts at the divider and reaches 40 units below the virtual height,
            // because labels and answer marks are placed below that height.
            ctx.PushClip(new RectangleGeometry(new Rect(_dividerLocation.X, 0, Math.Max(_virtualSize.Width - _dividerLocation.X, 0), _virtualSize.Height + 40)));
            QuestionVisual popupVisible = null;
            for (int qi = 0; qi < _questionSource.QuestionsCount; qi++) {
                QuestionVisual qv = _questionSource.GetQuestion(qi);

                // Any question may set this, and a later question overwrites an earlier one, so
                // only the last flagged question in source order gets a popup.
                if (qv.PopupVisible) {
                    popupVisible = qv;
                }


                double qvx = _virtualOffset.X + (qv.Onset * _scaleX);
                // Only questions with a normal question marker get labels, answer marks or window
                // markers.
                if (qv.MarkerType == QuestionVisual.MarkerTypes.NormalQuestionMarker) {

                    // The label box begins 12 units left of the onset, so the test allows 20 units
                    // of slack on the divider side.
                    if (qvx + 20 > _dividerLocation.X && qvx - 10 < cutoff) {
                        double lbly = _virtualSize.Height - qv.QuestionLabelFormattedText.Height + (_scaleX < 0.2 ? 16 : 22);
                        if (qv.IsMouseOver) {
                            // White box behind the label; mouse-over adds a 1-wide black border.
                            // The score or the "~~" placeholder for a question still scoring sits
                            // one label height lower, 10 units right of the onset.
                            ctx.DrawRectangle(Brushes.White, _selectedDrawingPen, new Rect(qvx - 12, lbly - 1, qv.QuestionLabelFormattedText.Width + 4, qv.QuestionLabelFormattedText.Height + 1));
                        } else {
                            ctx.DrawRectangle(Brushes.White, null, new Rect(qvx - 12, lbly - 1, qv.QuestionLabelFormattedText.Width + 4, qv.QuestionLabelFormattedText.Height + 1));
                        }

                        ctx.DrawText(qv.QuestionLabelFormattedText, new Point(qvx - 10, lbly));
                        if (qv.IsScoring) {
                            ctx.DrawText(Util.CreateChartLabel("~~", GetDrawingPen().Brush), new Point(qvx + 10, lbly + qv.QuestionLabelFormattedText.Height));
                        } else {
                            ctx.DrawText(GetNumericalScore(qi, qv), new Point(qvx + 10, lbly + qv.QuestionLabelFormattedText.Height));
                        }
                    }

                    if (qv.HasAnswer) {
                        double avx = _virtualOffset.X + qv.Answer * _scaleX;
                        if (avx + 10 > _dividerLocation.X && avx - 10 < cutoff) {
                            // AnswerType 1 draws "+", 3 draws "S", and every other value draws
                            // "-".
                            if (qv.AnswerType == 1) {
                                ctx.DrawText(_ftAnswerPositive, new Point(avx, _virtualSize.Height - _ftAnswerPositive.Height + (_scaleX < 0.2 ? 16 : 22)));
                            } else if (qv.AnswerType == 3) {
                                ctx.DrawText(_ftAnswerSilent, new Point(avx, _virtualSize.Height - _ftAnswerSilent.Height + (_scaleX < 0.2 ? 16 : 22)));
                            } else {
                                ctx.DrawText(_ftAnswerNegative, new Point(avx, _virtualSize.Height - _ftAnswerNegative.Height + (_scaleX < 0.2 ? 16 : 22)));
                            }
                        }
                    }

                    if (qv.HasScoreWindowMarker) {
                        DrawMarkerLabel(ctx, qv.ScoreWindowMarkerLabelFormattedText, qv.ScoreWindowMarkerOffset, cutoff);
                    }
                    if (qv.HasEdaOffsetMarker) {
                        DrawMarkerLabel(ctx, qv.EdaOffsetMarkerLabelFormattedText, qv.EdaOffsetMarkerOffset, cutoff);
                    }


                }
            }

            // Pops the clip before the popup, so the popup is not clipped at the divider.
            ctx.Pop();


            // This is quite inefficient as every tick has to search the questions for one that's popped up rather than remember the last popped up
            if (popupVisible != null) {
                // No popup without a viewport manager or while printing.
                if (ViewportManager != null && ViewportManager.ChartState != ChartState.Printing) {
                    double questionx = _virtualOffset.X + popupVisible.Onset * _scaleX - 16;
                    // AnswerType 0 reads NO, 1 YES, 3 SILENT, anything else NO ANSWER.
                    string answer = "Answer: " + (popupVisible.AnswerType == 0 ? "NO" : popupVisible.AnswerType == 1 ? "YES" : popupVisible.AnswerType == 3 ? "SILENT" : "NO ANSWER");
                    string popupString = popupVisible.QuestionLabel + ": " + popupVisible.QuestionText + "\r\n" + answer;
                    FormattedText popupText = new FormattedText(popupString, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.DimGray);
                    popupText.MaxTextWidth = _virtualSize.Width;
                    popupText.SetFontWeight(System.Windows.FontWeights.Bold);
                    // The answer line is the tail of popupString. It is set to 10 pt, and its
                    // first 7 characters ("Answer:") are set back to normal weight after the whole
                    // text was made bold.
                    popupText.SetFontSize(10, popupString.Length - answer.Length, answer.Length);
                    // Example: for "Q1: text\r\nAnswer: YES", answer has 11 characters, so sizing
                    // starts at Length - 11 and the normal weight covers only "Answer:".
                    popupText.SetFontWeight(System.Windows.FontWeights.Normal, popupString.Length - answer.Length, 7);


                    // The box is placed left of the onset by 16 units and slid left so its right
                    // edge stays within the virtual width; a box wider than the area ends at a
                    // negative x.
                    double boxTop = _virtualSize.Height + 25 - popupText.Height - 16;
                    double boxWidth = popupText.Width + 24;
                    if (questionx + boxWidth > _virtualSize.Width) {
                        questionx = _virtualSize.Width - boxWidth;
                    }

                    var emphasizedPen = new Pen(Brushes.DimGray, 2.0);
                    ctx.DrawRectangle(Brushes.Snow, emphasizedPen, new Rect(questionx, boxTop, boxWidth, popupText.Height + 16));

                    // A small swatch of the question's shading brush is drawn to the left of the
                    // text when the question has one.
                    if (popupVisible.QuestionShadingBrush != null) {
                        ctx.DrawRectangle(popupVisible.QuestionShadingBrush, drawingPen, new Rect(questionx + 6, boxTop + 10, 6, 10));
                    }
                    ctx.DrawText(popupText, new Point(questionx + 16, boxTop + 8));
                }
            }
        }


        /// <summary>
        /// With an active channel, scores come from each selected channel's score window at this
        /// question index, and -99 marks "no score". Example scores 5, -99, 3: averaged gives "4"
        /// (two valid values); unaveraged gives "5/ /3". Channels[0] is read without a count check,
        /// so the list must be non-empty whenever Channel is set. With no selection or channel, the
        /// question's composite score is used unless it is -99, else an empty label.
        /// </summary>
        FormattedText GetNumericalScore(int index, QuestionVisual qvFallback) {
            Brush scoreBrush = GetDrawingPen().Brush;
            string scoreText = string.Empty;
            if (ActiveSelection != null && ActiveSelection.Channel != null) {
                // The score text takes the active channel's stroke colour instead of the pen's.
                scoreBrush = ActiveSelection.Channel.Stroke;
                if (AverageMultipleScores) {
                    int count = 0;
                    double sum = 0;
                    for (int ch = 0; ch < ActiveSelection.Channels.Count; ch++) {
                        ScoreWindowVisualBase sw = ActiveSelection.Channels[ch].GetScoreWindow(index);
                        if (sw != null && sw.Score != -99) {
                            sum += sw.Score;
                            count++;
                        }
                    }
                    if (count > 0) {
                        scoreText = (sum / count).ToString("0");
                    }
                } else {
                    ScoreWindowVisualBase sw = ActiveSelection.Channels[0].GetScoreWindow(index);
                    if (sw == null || sw.Score == -99) {
                        scoreText = string.Empty;
                    } else {
                        scoreText = sw.Score.ToString("0");
                    }

                    for (int ch = 1; ch < ActiveSelection.Channels.Count; ch++) {
                        sw = ActiveSelection.Channels[ch].GetScoreWindow(index);
                        if (sw == null || sw.Score == -99) {
                            scoreText += "/ ";
                        } else {
                            scoreText += "/" + sw.Score.ToString("0");
                        }
                    }
                }
            }
            else if (qvFallback.CompositeScore != -99) {
                scoreText = qvFallback.CompositeScore.ToString("0");
            }
            return Util.CreateChartLabel(scoreText, scoreBrush);
        }

        /// <summary>
        /// Clipped to the virtual height only, unlike questions, so boxes do not draw into the
        /// label strip below.
        /// </summary>
        protected void OnRenderAnnotations(DrawingContext ctx) {
            if (AnnotationSource == null) return;
            if (_virtualSize.Height < 8) return;
            double cutoff = _virtualOffset.X + pointsLimit * _scaleX;
            cutoff = Math.Min(_virtualSize.Width, cutoff);

            ctx.PushClip(new RectangleGeometry(new Rect(_dividerLocation.X, 0, Math.Max(_virtualSize.Width - _dividerLocation.X, 0), _virtualSize.Height)));


            Pen drawingPen = GetDrawingPen();
            for (int ai = 0; ai < AnnotationSource.AnnotationsCount; ai++) {
                AnnotationVisual av = AnnotationSource.GetAnnotation(ai);


                // For a visible target, the height is recomputed from the target's offset plus the
                // annotation's own offset and written back only when it differs, so an unchanged
                // annotation is not reassigned each pass.
                if (av.AnnotationTarget != null && av.AnnotationTarget.IsVisible) {
                    double yOffset = av.AnnotationTarget.GetRelativeVerticalOffset() + av.AnnotationTargetOffset;
                    if (Math.Abs(yOffset - av.Location.Y) > double.Epsilon) {
                        av.Location = new Point(av.Location.X, yOffset);
                    }
                }

                Point avi = av.Location;
                avi.X = _virtualOffset.X + av.Location.X * _scaleX;
                // Heights count upward: offset.Y 300 and Location.Y 120 put the box top at y 180.
                avi.Y = _virtualOffset.Y - av.Location.Y;

                // Below scale 0.1 the padding shrinks (4 wide, 2 tall, text inset 1.5,1 instead of
                // 6, 4 and 3,2).
                double lblWidth = _scaleX < 0.1 ? av.AnnotationFormattedText.Width + 4 : av.AnnotationFormattedText.Width + 6;
                double noteWidth = 0;
                if (av.NoteFormattedText != null) noteWidth += av.NoteFormattedText.Width;
                // The left bound subtracts the label and note widths so a box starting left of the
                // divider but reaching past it is still drawn.
                if (avi.X > _dividerLocation.X - lblWidth - noteWidth && avi.X < cutoff) {

                    double lblHeight = _scaleX < 0.1 ? av.AnnotationFormattedText.Height + 2 : av.AnnotationFormattedText.Height + 4;
                    double lblX = _scaleX < 0.1 ? avi.X + 1.5 : avi.X + 3;
                    double lblY = _scaleX < 0.1 ? avi.Y + 1 : avi.Y + 2;



                    // A selected box is 10 units wider to hold a filled down-pointing triangle, 6
                    // wide and 5 tall, starting 1 unit past the label width near mid-height.
                    if (av.IsSelected) {
                        ctx.DrawRectangle(Brushes.LightBlue, drawingPen,
                                          new Rect(avi.X, avi.Y, lblWidth + 10, lblHeight));

                        PathFigure pathFigureObject = new PathFigure();
                        System.Windows.Media.PathSegmentCollection pathsegmentcollection = new System.Windows.Media.PathSegmentCollection();
                        LineSegment pathlinesegment = null;

                        double startY = avi.Y + (lblHeight / 2) - 2;
                        double startX = avi.X + lblWidth + 1;
                        double barWidth = 6;
                        double barHeight = 5;

                        pathFigureObject.StartPoint = new Point(startX, startY);

                        pathlinesegment = new LineSegment(new Point(startX + barWidth, startY), true);
                        pathsegmentcollection.Add(pathlinesegment);
                        pathlinesegment = new LineSegment(new Point(startX + barWidth / 2, startY + barHeight), true);
                        pathsegmentcollection.Add(pathlinesegment);
                        pathlinesegment = new LineSegment(new Point(startX, startY), true);
                        pathsegmentcollection.Add(pathlinesegment);
                        //set's the figure's property
                        pathFigureObject.Segments = pathsegmentcollection;

                        //creates the figure collection
                        PathFigureCollection pathFigureCollection = new PathFigureCollection();

                        //assign the figure to the collection
                        pathFigureCollection.Add(pathFigureObject);

                        //creates the geometry
                        PathGeometry PG = new PathGeometry();

                        //assign the figure to it
                        PG.Figures = pathFigureCollection;

                        // fills the marker
                        ctx.DrawGeometry(Brushes.Black, null, PG);



                        // Keeps av.Size equal to the box that was drawn.
                        if (av.Size.Width != lblWidth + 10 || av.Size.Height != lblHeight) av.Size = new Size(lblWidth + 10, lblHeight);
                    } else {
                        ctx.DrawRectangle(Brushes.AliceBlue, drawingPen,
                                          new Rect(avi.X, avi.Y, lblWidth, lblHeight));

                        if (av.Size.Width != lblWidth + 10 || av.Size.Height != lblHeight) av.Size = new Size(lblWidth, lblHeight);

                    }


                    if (av.AnnotationFormattedText != null) {
                        ctx.DrawText(av.AnnotationFormattedText, new Point(lblX, lblY));
                        // Moves down past the annotation text so the note, drawn only when
                        // ExpandAnnotations is on, appears under it, indented 3 units.
                        lblY += av.AnnotationFormattedText.Height;
                    }

                    if (av.NoteFormattedText != null && ExpandAnnotations) {
                        ctx.DrawText(av.NoteFormattedText, new Point(lblX + 3, lblY + 3));
                    }


                }



            }


            ctx.Pop();
        }



        /// <summary>
        /// RenderOpen replaces the whole previous drawing of this visual; disposing the context
        /// commits the new one, so every call redraws all questions and annotations.
        /// </summary>
        public void InvalidateVisual() {
            using (DrawingContext ctx = RenderOpen()) {
                OnRender(ctx);
            }
        }

        protected void InvalidateQuestionsVisual() {
            InvalidateVisual();
        }

        protected void InvalidateAnnotationsVisual() {
            InvalidateVisual();
        }



        /// <summary>
        /// Changing it always triggers a full redraw, even when the value is the same.
        /// </summary>
        public bool ExpandAnnotations {
            get {
                return _expandAnnotations;
            }
            set {
                _expandAnnotations = value;
                InvalidateVisual();
            }
        }



        #region IDisplayQuestions Members

        public IQuestionSource QuestionSource {
            get {
                return _questionSource;

            }
        }

        /// <summary>
        /// Does not redraw; callers follow with QuestionsUpdated or another invalidating call.
        /// </summary>
        public void SetQuestionSource(IQuestionSource source) {
            _questionSource = source;
        }

        public void QuestionsUpdated() {
            InvalidateVisual();
        }

        #endregion


        #region IVirtualViewport Members

        public IVirtualViewportManager ViewportManager {
            get {
                return _viewportManager;
            }
            // Reads ScaleX from the new value at once, so assigning null throws; the scale is
            // copied here, and later changes arrive through UpdateScale.
            set {
                _viewportManager = value;
                _scaleX = _viewportManager.ScaleX;
                InvalidateVisual();
            }

        }

        /// <summary>
        /// Redraws only when the size actually differs; the clip width never goes below zero when
        /// the divider lies past the width.
        /// </summary>
        public void UpdateVirtualSize(Size newSize) {
            if (newSize != _virtualSize) {
                _virtualSize = newSize;
                _clipRectangle.X = _dividerLocation.X;
                _clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
                _clipRectangle.Height = _virtualSize.Height;
                _clipGeometry.Rect = _clipRectangle;
                InvalidateVisual();
            }
        }

        public void UpdateVirtualOffset(Point newOffset) {
            // Compares integer-truncated values, so moving from 10.3 to 10.9 neither stores the
            // new offset nor redraws.
            if ((int)newOffset.X != (int)_virtualOffset.X || (int)newOffset.Y != (int)_virtualOffset.Y) {
                _virtualOffset = newOffset;
                InvalidateVisual();
            }
        }

        public void UpdateDividerLocation(Point newLocation) {
            if (_dividerLocation != newLocation) {
                _dividerLocation = newLocation;
                _clipRectangle.X = _dividerLocation.X;
                _clipRectangle.Width = Math.Max(_virtualSize.Width - _dividerLocation.X, 0);
                _clipRectangle.Height = _virtualSize.Height;
                _clipGeometry.Rect = _clipRectangle;
                InvalidateVisual();
            }

        }

        /// <summary>
        /// Under 0.1 the glyphs use 14 points, under 0.2 16, else 18; e.g. 0.15 gives 16.
        /// </summary>
        public void UpdateScale(double newScaleX) {
            if (_scaleX != newScaleX) {
                _scaleX = newScaleX;

                if (_scaleX < 0.1) {
                    _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
                    _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
                    _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);
                } else if (_scaleX < 0.2) {
                    _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
                    _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
                    _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 16, Brushes.Black);
                } else {
                    _ftAnswerPositive = new FormattedText("+", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                    _ftAnswerNegative = new FormattedText("-", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                    _ftAnswerSilent = new FormattedText("S", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, Brushes.Black);
                }

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Stored without redrawing; the new cutoff applies at the next InvalidateVisual.
        /// </summary>
        public void UpdatePointsLimit(int newPointsLimit) {
            pointsLimit = newPointsLimit;
        }

        #endregion

        #region IVirtualViewport Members


        /// <summary>
        /// The old options object is unsubscribed before the new one is subscribed, so replacing
        /// options does not leave a handler on the old one. Pen and popup choices follow the
        /// viewport manager's ChartState, not these options.
        /// </summary>
        public void EnterPrintingMode(ChartPrintOptions cpo) {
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

        void PrintOptionsChanged(object sender, PropertyChangedEventArgs e) {

        }

        #endregion

        #region IDisplayAnnotations Members

        public IAnnotationSource AnnotationSource {
            get {
                return _annotationsSource;
            }
        }

        /// <summary>
        /// Like SetQuestionSource, this does not redraw; UpdateAnnotationsDisplay does.
        /// </summary>
        public void SetAnnotationSource(IAnnotationSource source) {
            _annotationsSource = source;

        }

        public void UpdateAnnotationsDisplay() {
            InvalidateVisual();
        }

        #endregion

        /// <summary>
        /// Setting it always redraws, because the scores below question labels depend on the
        /// selection.
        /// </summary>
        public ChartSelection ActiveSelection {
            get {
                return _selection;
            }
            set {
                _selection = value;
                InvalidateVisual();
            }
        }

        public bool AverageMultipleScores {
            get {
                return _averageMultipleScores;
            }
            // Redraws only on an actual change, switching score labels between one averaged value
            // and slash-separated per-channel values.
            internal set {
                if(_averageMultipleScores != value) {
                    _averageMultipleScores = value;
                    InvalidateVisual();
                }
            }
        }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Renders into a context the caller owns and does not replace this visual's own drawing.
        /// </summary>
        public void TakeSnapshot(DrawingContext ctx) {
            OnRender(ctx);
        }
    }

}
