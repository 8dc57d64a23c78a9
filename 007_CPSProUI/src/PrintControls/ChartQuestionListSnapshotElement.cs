/*
 * Builds a printable list of chart questions, in which each added question becomes a nested item
 * that formats its number, label, text, onset, offset, duration and answer once, when it is
 * created. The outer element sizes itself in two steps: it first spreads the widest number, label,
 * onset, offset and duration widths to every item, then stacks the item heights under an
 * underlined title. TakeSnapshot draws the title and items at the same offsets that sizing used.
 * Items and their owner each keep a cached size, and setting a column width clears both. Columns
 * line up only after GetRequiredSize has run, because that pass gives every item the common
 * widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WpfChart;
using CPSProUI.i18n;

namespace CPSProUI.PrintControls
{
    public class ChartQuestionListSnapshotElement : ISnapshotElement
    {
        /// <summary>
        /// Items in the order they were added. Each item's number is its position here plus one,
        /// fixed when it is created.
        /// </summary>
        List<QuestionItem> questions = new List<QuestionItem>();
        /// <summary>
        /// Default title at 14 points. SetStimulusPresentationMode replaces it with a longer title.
        /// </summary>
        FormattedText _title = MakeText(I18n.tr("cpsproi18n_chartquestionlistsnapshot_title"), 14);

        /// <summary>
        /// Cache flag for GetRequiredSize. NotifyRequiredSizeChanged clears it whenever any item's
        /// column width is set.
        /// </summary>
        private bool _cachedSizeIsValid = false;
        private Size _cachedSize;

        /// <summary>
        /// Left and Right are added to the required width. Left and Top shift everything
        /// TakeSnapshot draws.
        /// </summary>
        public Thickness Margin
        {
            get;
            set;
        }

        /// <summary>
        /// Items call this from their width setters, so the next GetRequiredSize remeasures the
        /// whole list.
        /// </summary>
        private void NotifyRequiredSizeChanged()
        {
            _cachedSizeIsValid = false;
        }

        #region ISnapshotElement Members

        /// <summary>
        /// The item gets number Count + 1, so the third call yields "3. ". If the item constructor
        /// throws, the exception reaches the caller and nothing is added to the list.
        /// </summary>
        public void AddQuestionItme(QuestionVisual questionVisual, double frequency, bool withDetails)
        {
            QuestionItem item = new QuestionItem(questionVisual, questions.Count + 1, frequency, this, withDetails);
            questions.Add(item);
        }

        public void SetStimulusPresentationMode(string stimulusPresentationMode)
        {
            // The last translation key is built by appending the mode string to a fixed prefix, so
            // each mode value needs its own key.
            string titleText = I18n.tr("cpsproi18n_chartquestionlistsnapshot_title") + " (" + I18n.tr("cpsproi18n_chartquestionlistsnapshot_presentation") + " " + I18n.tr("cpsproi18n_chartquestionlistsnapshot_presentation_" + stimulusPresentationMode) + ")";
            _title = MakeText(titleText, 14);
        }

        public Size GetRequiredSize()
        {
            if (!_cachedSizeIsValid)
            {
                // The title sets the minimum width, plus 6 for its indent.
                double width = _title.Width + 6;
                double height = 0;
                double maxNumberWidth = 0;
                double maxOnsetWidth = 0;
                double maxOffsetWidth = 0;
                double maxDurationWidth = 0;
                double maxLabelWidth = 0;
                // First pass: each width setter keeps the larger of the given value and the item's
                // own width, so feeding in the running maximum and reading it back yields the
                // maximum over all items. For example, number widths 10, 14 and 12 give running
                // maxima 10, 14, 14. Earlier items only hold partial maxima after this loop.
                for (int i = 0; i < questions.Count; i++)
                {
					questions[i].NumberWidth = maxNumberWidth;
					maxNumberWidth = questions[i].NumberWidth;
                    questions[i].OnsetWidth = maxOnsetWidth;
                    maxOnsetWidth = questions[i].OnsetWidth;
                    questions[i].OffsetWidth = maxOffsetWidth;
                    maxOffsetWidth = questions[i].OffsetWidth;
                    questions[i].DurationWidth = maxDurationWidth;
                    maxDurationWidth = questions[i].DurationWidth;
                    questions[i].LabelWidth = maxLabelWidth;
                    maxLabelWidth = questions[i].LabelWidth;
                }
                // The second pass gives every item the final maxima so all rows share column
                // positions. The setters clear each item's cached size, so its GetRequiredSize
                // remeasures with the new columns. Each row adds 5 pixels of spacing, and 6 to the
                // width for the 3-pixel indent that TakeSnapshot uses.
                for (int i = 0; i < questions.Count; i++)
                {
					questions[i].NumberWidth = maxNumberWidth;
                    questions[i].LabelWidth = maxLabelWidth;
                    questions[i].OnsetWidth = maxOnsetWidth;
                    questions[i].OffsetWidth = maxOffsetWidth;
                    questions[i].DurationWidth = maxDurationWidth;
                    Size size = questions[i].GetRequiredSize();
                    height += size.Height + 5;
                    width = Math.Max(width, size.Width + 6);
                }
                // Header space is 3 above the title, the title height, and 10 below it, the same
                // offsets TakeSnapshot uses before the first item.
                height += 3 + _title.Height + 10;
                _cachedSize = new Size(width + Margin.Left + Margin.Right, height);
                // This must come after the loops, because the width setters above call
                // NotifyRequiredSizeChanged and clear the flag.
                _cachedSizeIsValid = true;
            }
            return _cachedSize;
        }

        /// <summary>
        /// Items are drawn at the sizes they report now, so GetRequiredSize must run first for the
        /// columns to align.
        /// </summary>
        public void TakeSnapshot(System.Windows.Media.DrawingContext context, System.Windows.Rect bounds)
        {
            double y = 3;

            // Draw the title.
            Point point = new Point(bounds.Left + Margin.Left + 3, bounds.Top + Margin.Top + y);
            context.DrawText(_title, point);

            // A 1.5-pixel black rule 2 pixels below the title, spanning the bounds between the
            // left and right margins.
            context.DrawRectangle(System.Windows.Media.Brushes.Black, null, new Rect(bounds.Left + Margin.Left, point.Y + _title.Height + 2,
                bounds.Width - Margin.Left - Margin.Right, 1.5));

            // Advances by the same 3 + title height + 10 that GetRequiredSize reserves.
            y += _title.Height;
            y += 10;
            for (int i = 0; i < questions.Count; i++)
            {
                QuestionItem item = questions[i];
                Size size = item.GetRequiredSize();
                item.TakeSnapshot(context, new Rect(bounds.Left + Margin.Left + 3,
                    bounds.Top + Margin.Top + y, size.Width, size.Height));
                // A 5-pixel gap between items, matching the sum in GetRequiredSize.
                y += size.Height + 5;
            }
        }

        #endregion

        /// <summary>
        /// All text here uses Tahoma in black, the current culture and left-to-right flow. Null or
        /// whitespace-only text becomes an empty string, so a missing label or question text gives
        /// an empty, zero-width run instead of reaching the FormattedText constructor as null.
        /// </summary>
        private static FormattedText MakeText(string text, double emSize)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return new FormattedText(String.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, System.Windows.Media.Brushes.Black);
            }
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, System.Windows.Media.Brushes.Black);
        }

        /// <summary>
        /// One question row. In detailed mode it shows onset, an arrow, offset, duration, a
        /// right-aligned bold label, a colon and bold question text, with the answer time and
        /// answer on a second line. In compact mode it shows number, label, colon and text, with
        /// the answer below.
        /// </summary>
        private class QuestionItem : ISnapshotElement
        {
            string _label;
            string _onset;
            string _offset;
            string _duration;
            int _number;

            FormattedText _numberText;
            FormattedText _labelText = null;
            FormattedText _onsetText;
            FormattedText _offsetText;
            FormattedText _durationText;

            FormattedText _text = null;
            /// <summary>
            /// Colon between the label and question text, at 12 points while the rest of the row
            /// uses 11.
            /// </summary>
            FormattedText _spacer = MakeText(":", 12);

            FormattedText _answerTimeText = null;
            FormattedText _answerText = null;
			/// <summary>
			/// True only when an answer exists and falls strictly after Offset. Otherwise the
			/// no-answer text is shown.
			/// </summary>
			bool _hasAnswer = false;
			FormattedText _noanswerText = null;

            bool _withDetails = true;

            /// <summary>
            /// Owner to notify when a column width changes. It may be null, and the setters allow
            /// that.
            /// </summary>
            ChartQuestionListSnapshotElement _owner;
                
            double _labelWidth = 0;
            /// <summary>
            /// Column width shared with the other items. The setter only grows it, since it keeps
            /// the larger of the old and new value, and it clears both this item's and the owner's
            /// cached size. NumberWidth, OnsetWidth, OffsetWidth and DurationWidth follow the same
            /// pattern.
            /// </summary>
            public double LabelWidth 
            {
                get
                {
                    return _labelWidth;
                }
                set
                {
                    _labelWidth = Math.Max(value, _labelWidth);
                    // This is the item's own cache flag, which hides the owner's field of the same
                    // name.
                    _cachedSizeIsValid = false;
                    if (_owner != null)
                    {
                        _owner.NotifyRequiredSizeChanged();
                    }
                }
            }

			public string Label
			{
				get
				{
					return _label;
				}
			}

            public int Number
            {
                get
                {
                    return _number;
                }
            }

            double _numberWidth = 0;
            public double NumberWidth
            {
                get
                {
                    return _numberWidth;
                }
                set
                {
                    _numberWidth = Math.Max(value, _numberWidth);
                    _cachedSizeIsValid = false;
                    if (_owner != null)
                    {
                        _owner.NotifyRequiredSizeChanged();
                    }
                }
            }




            public FormattedText Text
            {
                get
                {
                    return _text;
                }
            }

            public string Onset
            {
                get
                {
                    return _onset;
                }
            }

            double _onsetWidth = 0;
            public double OnsetWidth
            {
                get
                {
                    return _onsetWidth;
                }
                set
                {
                    _onsetWidth = Math.Max(value, _onsetWidth);
                    _cachedSizeIsValid = false;
                    if (_owner != null)
                    {
                        _owner.NotifyRequiredSizeChanged();
                    }
                }
            }

            public string Offset
            {
                get
                {
                    return _offset;
                }
            }

            double _offsetWidth = 0;
            public double OffsetWidth
            {
                get
                {
                    return _offsetWidth;
                }
                set
                {
                    _offsetWidth = Math.Max(value, _offsetWidth);
                    _cachedSizeIsValid = false;
                    if (_owner != null)
                    {
                        _owner.NotifyRequiredSizeChanged();
                    }
                }
            }

            public string Duration
            {
                get
                {
                    return _duration;
                }
            }

            double _durationWidth = 0;
            public double DurationWidth
            {
                get
                {
                    return _durationWidth;
                }
                set
                {
                    _durationWidth = Math.Max(value, _durationWidth);
                    _cachedSizeIsValid = false;
                    if (_owner != null)
                    {
                        _owner.NotifyRequiredSizeChanged();
                    }
                }
            }

            /// <summary>
            /// Per-item cache for GetRequiredSize, cleared by any width setter.
            /// </summary>
            private bool _cachedSizeIsValid = false;
            private Size _cachedSize;

            /// <summary>
            /// Number is the 1-based position, frequency divides the onset, offset and answer
            /// values into seconds, and withDetails picks the row layout. Each width setter called
            /// here starts from zero, so each column width begins as this item's own text width.
            /// </summary>
            internal QuestionItem(QuestionVisual questionVisual, int number, double frequency, ChartQuestionListSnapshotElement owner, bool withDetails)
            {
                try
                {
                    _owner = owner;
                    _withDetails = withDetails;
                    _number = number;
                    _numberText = MakeText(number.ToString() + ". ", 11);
                    NumberWidth = _numberText.Width;
                    _label = questionVisual.QuestionLabel;
                    _labelText = MakeText(_label, 11);
                    _labelText.SetFontWeight(FontWeights.Bold);
                    LabelWidth = _labelText.Width;
                    _text = MakeText(questionVisual.QuestionText, 11);
                    // Question text wraps at 400 pixels, so its Height can span several lines and
                    // exceed the first-row height.
                    _text.MaxTextWidth = 400;
                    _text.SetFontWeight(FontWeights.Bold);
                    // A frequency of zero makes these divisions infinite or NaN, which
                    // TimeSpan.FromSeconds rejects with an exception.
                    TimeSpan onset = TimeSpan.FromSeconds(questionVisual.Onset / frequency);
                    TimeSpan offset = TimeSpan.FromSeconds(questionVisual.Offset / frequency);
                    TimeSpan duration = new TimeSpan();
                    // The format is whole minutes, two-digit seconds and truncated tenths. For
                    // example, Onset 2261 at frequency 30 is 75.37 s, shown as "01:15.3". Minutes
                    // come from TotalMinutes, so times of an hour or more show 60 or above.
                    _onset = ((int)onset.TotalMinutes).ToString("00") + ":" + onset.Seconds.ToString("00") + "." + ((int)(onset.Milliseconds / 100)).ToString();
                    _offset = ((int)offset.TotalMinutes).ToString("00") + ":" + offset.Seconds.ToString("00") + "." + ((int)(offset.Milliseconds / 100)).ToString();
                    _onsetText = MakeText(_onset, 11);
                    // Measured before the offset branch because the onset string is already final.
                    // The offset width is measured only after the branch may replace that string
                    // with "---".
                    OnsetWidth = _onsetText.Width;
                    if (questionVisual.HasOffset)
                    {
                        // Duration is offset minus onset in seconds. Onset 30 and Offset 105 at
                        // frequency 30 give 2.5 s, shown as "(2.50 sec.)". A negative duration
                        // keeps "(n/a)" and replaces the offset with "---".
                        duration = TimeSpan.FromSeconds((questionVisual.Offset - questionVisual.Onset) / frequency);
                        _duration = "(n/a)";
                        if (duration.TotalSeconds < 0)
                        {
                            _offset = "---";
                        }
                        else
                        {
                            _duration = "(" + duration.TotalSeconds.ToString("0.00") + " sec.)";
                        }
                    }
                    else
                    {
                        // Without an offset, both fields show placeholders. TakeSnapshot centres
                        // the "---" in the offset column.
                        _duration = "(n/a)";
                        _offset = "---";
                    }
                    _offsetText = MakeText(_offset, 11);
                    OffsetWidth = _offsetText.Width;
                    _durationText = MakeText(_duration, 11);
                    DurationWidth = _durationText.Width;

                    // Built for every item because TakeSnapshot draws it when there is no answer,
                    // and GetRequiredSize uses its width in both answer cases.
                    _noanswerText = MakeText(I18n.tr("cpsproi18n_chartquestionlistsnapshot_no_answer"), 10);
                    _noanswerText.SetFontWeight(FontWeights.Bold);
                    _noanswerText.SetFontStyle(FontStyles.Italic);
                    if (questionVisual.HasAnswer)
                    {
                        TimeSpan answertime = TimeSpan.FromSeconds(questionVisual.Answer / frequency);
                        // Latency is measured from Offset, not Onset. An answer at or before
                        // Offset leaves _hasAnswer false, and the item is drawn as unanswered.
                        TimeSpan ansOffset = TimeSpan.FromSeconds((questionVisual.Answer - questionVisual.Offset) / frequency);
                        if (ansOffset.TotalSeconds > 0)
                        {
							_hasAnswer = true;
                            // Hours are not padded, so 3725 s becomes "1:02:05". Whole days are
                            // not part of this format.
                            _answerTimeText = MakeText(answertime.ToString("h\\:mm\\:ss"), 11);
                            // AnswerType 0 selects the "no" wording and any other value the "yes"
                            // wording. The detailed template also receives the latency with two
                            // decimals, such as "1.25".
                            string s = I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered", new string[] { (questionVisual.AnswerType == 0) ? I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered_no") : I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered_yes") });
                            if (_withDetails)
                            {
                                s = I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered_with_details", new string[] { (questionVisual.AnswerType == 0) ? 
I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered_no") : I18n.tr("cpsproi18n_chartquestionlistsnapshot_answered_yes"), ansOffset.TotalSeconds.ToString("0.00") });
                            }
                            _answerText = MakeText(s, 11);
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }



            #region ISnapshotElement Members

            /// <summary>
            /// Width and height follow the same offsets TakeSnapshot draws with, so the two methods
            /// must change together. Any exception yields a 5 by 5 size without marking the cache
            /// valid, so the next call tries again.
            /// </summary>
            public Size GetRequiredSize()
            {
                try
                {
                    if (!_cachedSizeIsValid)
                    {
                        double width = 0;
                        double height = 0;

                        // First-row base is the label column, 5, the question text, the colon and
                        // 5. A label column of 40, text of 200 and colon of 3 give 253.
                        width = LabelWidth + 5 + _text.Width + _spacer.Width + 5;
                        height = Math.Max(_labelText.Height, height);
                        height = Math.Max(_text.Height, height);
                        height = Math.Max(_spacer.Height, height);

                        if (_withDetails)
                        {
                            // Detailed rows add the onset column, the 14-pixel arrow, the offset
                            // column, 4, the duration column and 5 ahead of the label. Columns of
                            // 30, 30 and 50 add 133.
                            width = OnsetWidth + 14 + OffsetWidth + 4 + DurationWidth + 5 + width;
                            height = Math.Max(_onsetText.Height, height);
                            height = Math.Max(_offsetText.Height, height);
                            height = Math.Max(_durationText.Height, height);
                            // Three pixels between the first row and the answer line.
                            height += 3;

                            if (_hasAnswer)
                            {
                                height += Math.Max(_answerText.Height, _answerTimeText.Height);
                                width = Math.Max(OnsetWidth + 14 + OffsetWidth + 4 + DurationWidth + 5 + _noanswerText.Width, width);
                            }
                            else
                            {
                                height += _noanswerText.Height;
                                width = Math.Max(45 + _noanswerText.Width, width);
                            }
                        }
                        else
                        {
                            // Compact rows put the number column and 5 pixels in front of the
                            // label.
                            width += NumberWidth + 5;
                            height += 3;
                            if (_hasAnswer)
                            {
                                height += Math.Max(_answerText.Height, _answerTimeText.Height);
                                width = Math.Max(_noanswerText.Width, width);
                            }
                            else
                            {
                                height += _noanswerText.Height;
                                width = Math.Max(45 + _noanswerText.Width, width);
                            }
                        }

                        _cachedSize = new Size(width, height);
                        _cachedSizeIsValid = true;
                    }
                }
                catch
                {
                    _cachedSize = new Size(5, 5);
                }
                return _cachedSize;
            }

            /// <summary>
            /// Draws left to right with a running left edge. The column widths, not each text's own
            /// width, set every advance, so rows from different items align.
            /// </summary>
            public void TakeSnapshot(DrawingContext context, Rect bounds)
            {
                double top = 0;
                double left = bounds.Left;

                Pen pen = new Pen(Brushes.Black, 1);
                pen.Freeze();

                // First-row height comes from the single-line texts only. The question text can
                // wrap, so it is left out, and the short texts are centred against this height.
                double rowHeight = 0;
                rowHeight = Math.Max(rowHeight, _onsetText.Height);
                rowHeight = Math.Max(rowHeight, _offsetText.Height);
                rowHeight = Math.Max(rowHeight, _durationText.Height);
                rowHeight = Math.Max(rowHeight, _labelText.Height);
                rowHeight = Math.Max(rowHeight, _spacer.Height);

                // Onset is centred vertically in the row. In compact mode the number reuses this
                // point, so it is centred by the onset text's height.
                Point p = new Point(left, bounds.Top + (rowHeight - _onsetText.Height) / 2);

                if (_withDetails)
                {
                    context.DrawText(_onsetText, p);
                    left += OnsetWidth + 3;


                    // The arrow from onset to offset is a 4-pixel line at mid-row followed by a
                    // filled right-pointing triangle 4 wide and 4 tall. With 3 pixels before and 3
                    // after, it spans the 14 pixels GetRequiredSize reserves.
                    double y = bounds.Top + rowHeight / 2;
                    context.DrawLine(pen, new Point(left, y), new Point(left + 4, y));
                    left += 4;

                    Geometry g = MakeTriangle(new Point(left, y - 2), new Point(left + 4, y), new Point(left, y + 2));
                    context.DrawGeometry(Brushes.Black, null, g);
                    left += 7;

                    // The "---" placeholder is centred in the offset column, while real offsets
                    // are left-aligned.
                    if (_offset == "---")
                    {
                        p = new Point(left + (OffsetWidth - _offsetText.Width) / 2, bounds.Top + (rowHeight - _offsetText.Height) / 2);
                    }
                    else
                    {
                        p = new Point(left, bounds.Top + (rowHeight - _offsetText.Height) / 2);
                    }
                    context.DrawText(_offsetText, p);
                    left += OffsetWidth + 4;

                    p = new Point(left, bounds.Top + (rowHeight - _durationText.Height) / 2);
                    context.DrawText(_durationText, p);
                    left += DurationWidth + 5;

                    // In detailed mode the label is right-aligned inside the label column, so it
                    // sits against the colon.
                    p = new Point(left + LabelWidth - _labelText.Width, bounds.Top);
                }
                else
                {
                    context.DrawText(_numberText, p);
                    left += NumberWidth + 5;
                    p = new Point(left, bounds.Top);
                }
                // Label, colon and question text are drawn at the row top, not centred like the
                // time columns.
                context.DrawText(_labelText, p);
                left += LabelWidth + 5;
                p = new Point(left, bounds.Top);
                context.DrawText(_spacer, p);
                left += _spacer.Width + 5;
                p = new Point(left, bounds.Top);
                context.DrawText(_text, p);

				// The answer line starts 2 pixels below the taller of the first row and the
				// wrapped question text.
				top = bounds.Top + Math.Max(rowHeight, _text.Height) + 2;
                // The horizontal start is this item's own onset text width plus the 14-pixel arrow
                // gap, used in both layouts.
                left = bounds.Left + _onsetText.Width + 14;
				p = new Point(left, top);
				if (_hasAnswer)
				{
					if (_withDetails)
					{
						context.DrawText(this._answerTimeText, p);
						// The answer time sits where the offset column begins. The answer text
						// starts after the offset and duration columns plus their 4- and 5-pixel
						// gaps.
						p = new Point(left + OffsetWidth + 4 + DurationWidth + 5, top);
						context.DrawText(this._answerText, p);
					}
					else context.DrawText(this._answerText, p);
				}
				else
				{
					context.DrawText(this._noanswerText, p);
				}
            }

            #endregion

            /// <summary>
            /// Builds a closed three-point path that the brush passed to DrawGeometry fills.
            /// </summary>
            private Geometry MakeTriangle(Point vertex1, Point vertex2, Point vertex3)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = vertex1;
                figure.Segments.Add(new LineSegment(vertex2, true));
                figure.Segments.Add(new LineSegment(vertex3, true));
                figure.IsClosed = true;
                figure.IsFilled = true;

                return new PathGeometry()
                {
                    Figures = { figure }
                };
            }
        }
    }
}
