/*
 * Holds the display state of one question marker on a chart and reports most changes through
 * INotifyPropertyChanged so bindings or a renderer can redraw. The state covers timing values, a
 * question label, two optional labelled vertical markers, and hover, selection and popup flags.
 * Label text is kept as prebuilt FormattedText that is rebuilt whenever the text, size or brush it
 * depends on changes, so readers get a ready object or null. Hovering drives two dispatcher
 * timers: one makes the popup visible after a delay, and a second hides it once the mouse has
 * left. A value converter in the same namespace maps OptimizationMode to lowercase strings and
 * back for bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

namespace WpfChart {
    /// <summary>
    /// Setters compare against the stored value before raising PropertyChanged, except the two
    /// marker offset setters, which act on every assignment, and MarkerType, CompositeScore and
    /// IsScoring, which raise nothing.
    /// </summary>
    public class QuestionVisual : INotifyPropertyChanged {
        public enum MarkerTypes { NormalQuestionMarker, StartOfChartMarker, EndOfChartMarker }
        /// <summary>
        /// Defaults to 2, which the AnswerType summary lists as TIME.
        /// </summary>
        private int _answerType=2;
        /// <summary>
        /// These two flags turn true on the first real change of Offset or Answer and are never
        /// cleared. Assigning 0.0 to a new instance leaves them false, because the value equals the
        /// default and the setter skips the update.
        /// </summary>
        private bool _hasOffset = false;
        private bool _hasAnswer = false;
        private bool _isMouseOver = false;
        private bool _popupVisible = false;
        private double _compositeScore=0.0;
        private bool _isSelected=false;
        private bool _isScoring=false;

        private double _offset=0.0;
        private double _onset=0.0;
        private double _answer=0.0;

        private double _scoreWindowMarkerOffset = 0.0;
        private bool _hasScoreWindowMarker = false;
        private string _scoreWindowMarkerLabel = "SW";
        /// <summary>
        /// GetAsFrozen returns a frozen copy, which cannot be modified and may be read from any
        /// thread.
        /// </summary>
        private Brush _scoreWindowMarkerBrush = Brushes.DimGray.GetAsFrozen() as Brush;
        private bool _scoreWindowMarkerIsDashed = true;
        /// <summary>
        /// Stays null until the marker offset, label or brush is assigned, or while the label is
        /// null or empty.
        /// </summary>
        private FormattedText _cachedFormattedScoreWindowMarkerLabel = null;

        private double _edaOffsetMarkerOffset = 0.0;
        private bool _hasEdaOffsetMarker = false;
        private string _edaOffsetMarkerLabel = "EO";
        private Brush _edaOffsetMarkerBrush = Brushes.Green.GetAsFrozen() as Brush;
        private bool _edaOffsetMarkerIsDashed = true;
        private FormattedText _cachedFormattedEdaOffsetMarkerLabel = null;

        private MarkerTypes _markerType;
        private string _questionLabel;
        private FormattedText _cachedFormattedQuestionLabel=null;
        private string _questionText;
        private double _textSize = 12.0;
        private Brush _textBrush = Brushes.Black.GetAsFrozen() as Brush;

        /// <summary>
        /// dtShowPopup runs only while the mouse is over the marker and is waiting to open the
        /// popup. dtVerifyPopupStatus runs only while the popup is visible.
        /// </summary>
        private DispatcherTimer dtShowPopup = null;
        private DispatcherTimer dtVerifyPopupStatus = null;

        /// <summary>
        /// Brushes may be null; the two-argument overload passes null for both.
        /// </summary>
        public QuestionVisual(Brush shadingBrush, Brush barBrush, MarkerTypes markerType, double compositeScore) {
            QuestionShadingBrush = shadingBrush;
            QuestionBarBrush = barBrush;
            MarkerType = markerType;
            this._compositeScore = compositeScore;
        }
        /// <summary>
        /// Chains to the main constructor with a normal marker type.
        /// </summary>
        public QuestionVisual(Brush shadingBrush, Brush barBrush, object modelObject, double compositeScore) : this(shadingBrush, barBrush, QuestionVisual.MarkerTypes.NormalQuestionMarker, compositeScore) { }

        public QuestionVisual(object modelObject, double compositeScore) : this(null, null, QuestionVisual.MarkerTypes.NormalQuestionMarker, compositeScore) { }

        public double Offset {
            get { return _offset; }
            set {
                // HasOffset is set only here, so it reports whether Offset was ever changed, not
                // whether it differs from 0.
                if(_offset != value) {
                    _offset = value;
                    _hasOffset = true;
                    SafeRaiseEvent("Offset");
                }
            }
        }
        public double Onset {
            get { return _onset; }
            set {
                if(_onset != value) {
                    _onset = value;
                    SafeRaiseEvent("Onset");
                }
            }
        }
        public double Answer {
            get { return _answer; }
            set {
                if(_answer != value) {
                    _answer = value;
                    _hasAnswer = true;
                    SafeRaiseEvent("Answer");
                }
            }
        }
        /// <summary>Model answer type:
        /// 1 = AUTO
        /// 2 = TIME -- QuestionBar marks indicates onset (user press key) time
        /// 3 = CODING -- QuestionBar marks indicates coded events
        /// 4 = TIME+STIMULUSLATENCY -- QuestionBar marks indicates onset (including latency) time</summary>
        public int AnswerType {
            get { return _answerType; }
            set {
                if(_answerType != value) {
                    _answerType = value;
                    SafeRaiseEvent("AnswerType");
                }
            }
        }

        /// <summary>
        /// There is no equality check here, so every assignment, even of the same value, marks the
        /// marker present, rebuilds its label and raises the event. Assigning the offset is the
        /// only way to make HasScoreWindowMarker true.
        /// </summary>
        public double ScoreWindowMarkerOffset {
            get { return _scoreWindowMarkerOffset; }
            set {
                _scoreWindowMarkerOffset = value;
                _hasScoreWindowMarker = true;
                RebuildScoreWindowMarkerLabel();
                SafeRaiseEvent("ScoreWindowMarkerOffset");
            }
        }
        public bool HasScoreWindowMarker { get { return _hasScoreWindowMarker; } }
        /// <summary>
        /// Only the presence flag and the cached text are dropped. The offset, label string and
        /// brush are kept, so a later offset assignment restores the marker with its old styling.
        /// The event is raised under the offset's name so that listeners watching the offset also
        /// see the removal.
        /// </summary>
        public void ClearScoreWindowMarker() {
            _hasScoreWindowMarker = false;
            _cachedFormattedScoreWindowMarkerLabel = null;
            SafeRaiseEvent("ScoreWindowMarkerOffset");
        }
        public string ScoreWindowMarkerLabel {
            get { return _scoreWindowMarkerLabel; }
            set {
                // The cached text is rebuilt whether or not the marker is currently present.
                if (_scoreWindowMarkerLabel != value) {
                    _scoreWindowMarkerLabel = value;
                    RebuildScoreWindowMarkerLabel();
                    SafeRaiseEvent("ScoreWindowMarkerLabel");
                }
            }
        }
        public Brush ScoreWindowMarkerBrush {
            get { return _scoreWindowMarkerBrush; }
            set {
                if (_scoreWindowMarkerBrush != value) {
                    _scoreWindowMarkerBrush = value;
                    RebuildScoreWindowMarkerLabel();
                    SafeRaiseEvent("ScoreWindowMarkerBrush");
                }
            }
        }
        public bool ScoreWindowMarkerIsDashed {
            get { return _scoreWindowMarkerIsDashed; }
            set {
                if (_scoreWindowMarkerIsDashed != value) {
                    _scoreWindowMarkerIsDashed = value;
                    SafeRaiseEvent("ScoreWindowMarkerIsDashed");
                }
            }
        }
        /// <summary>
        /// Returns null when the label is null or empty, so callers must check before drawing.
        /// </summary>
        public FormattedText ScoreWindowMarkerLabelFormattedText { get { return _cachedFormattedScoreWindowMarkerLabel; } }
        /// <summary>
        /// Uses the marker's own brush and falls back to TextBrush when that brush is null. The
        /// font is Arial at the shared TextSize.
        /// </summary>
        private void RebuildScoreWindowMarkerLabel() {
            if (String.IsNullOrEmpty(_scoreWindowMarkerLabel)) {
                _cachedFormattedScoreWindowMarkerLabel = null;
                return;
            }
            _cachedFormattedScoreWindowMarkerLabel = new FormattedText(_scoreWindowMarkerLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), _textSize, _scoreWindowMarkerBrush ?? _textBrush);
        }

        /// <summary>
        /// Same pattern as the score window marker: every assignment marks the marker present,
        /// rebuilds its label and raises the event.
        /// </summary>
        public double EdaOffsetMarkerOffset {
            get { return _edaOffsetMarkerOffset; }
            set {
                _edaOffsetMarkerOffset = value;
                _hasEdaOffsetMarker = true;
                RebuildEdaOffsetMarkerLabel();
                SafeRaiseEvent("EdaOffsetMarkerOffset");
            }
        }
        public bool HasEdaOffsetMarker { get { return _hasEdaOffsetMarker; } }
        /// <summary>
        /// Keeps the offset, label and brush so a later offset assignment brings the marker back
        /// unchanged.
        /// </summary>
        public void ClearEdaOffsetMarker() {
            _hasEdaOffsetMarker = false;
            _cachedFormattedEdaOffsetMarkerLabel = null;
            SafeRaiseEvent("EdaOffsetMarkerOffset");
        }
        public string EdaOffsetMarkerLabel {
            get { return _edaOffsetMarkerLabel; }
            set {
                if (_edaOffsetMarkerLabel != value) {
                    _edaOffsetMarkerLabel = value;
                    RebuildEdaOffsetMarkerLabel();
                    SafeRaiseEvent("EdaOffsetMarkerLabel");
                }
            }
        }
        public Brush EdaOffsetMarkerBrush {
            get { return _edaOffsetMarkerBrush; }
            set {
                if (_edaOffsetMarkerBrush != value) {
                    _edaOffsetMarkerBrush = value;
                    RebuildEdaOffsetMarkerLabel();
                    SafeRaiseEvent("EdaOffsetMarkerBrush");
                }
            }
        }
        public bool EdaOffsetMarkerIsDashed {
            get { return _edaOffsetMarkerIsDashed; }
            set {
                if (_edaOffsetMarkerIsDashed != value) {
                    _edaOffsetMarkerIsDashed = value;
                    SafeRaiseEvent("EdaOffsetMarkerIsDashed");
                }
            }
        }
        public FormattedText EdaOffsetMarkerLabelFormattedText { get { return _cachedFormattedEdaOffsetMarkerLabel; } }
        /// <summary>
        /// Same fallback as the score window label: a null brush means TextBrush, and a null or
        /// empty label means no cached text.
        /// </summary>
        private void RebuildEdaOffsetMarkerLabel() {
            if (String.IsNullOrEmpty(_edaOffsetMarkerLabel)) {
                _cachedFormattedEdaOffsetMarkerLabel = null;
                return;
            }
            _cachedFormattedEdaOffsetMarkerLabel = new FormattedText(_edaOffsetMarkerLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), _textSize, _edaOffsetMarkerBrush ?? _textBrush);
        }

        /// <summary>
        /// Raises no change notification, so bound views do not update when this changes.
        /// </summary>
        public MarkerTypes MarkerType {
            get { return _markerType; }
            set { _markerType = value; }
        }
        /// <summary>
        /// Set only by the constructor; null when the two-argument constructor was used.
        /// </summary>
        public Brush QuestionShadingBrush {
            get; private set;
        }
        public Brush QuestionBarBrush {
            get; private set;
        }
        public string QuestionLabel {
            get { return _questionLabel; }
            set {
                // Assigning null to a new instance changes nothing, so the cached text stays null.
                // Going from text to null builds an empty FormattedText, so the cached text is
                // never null again after the first real label.
                if(_questionLabel != value) {
                    _questionLabel = value;
                    _cachedFormattedQuestionLabel = new FormattedText(_questionLabel ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), _textSize, _textBrush);
                    SafeRaiseEvent("QuestionLabel");
                }
            }
        }
        public string QuestionText {
            get { return _questionText; }
            set {
                if (_questionText != value) {
                    _questionText = value;
                    SafeRaiseEvent("QuestionText");
                }
            }
        }
        public double TextSize {
            get { return _textSize; }
            set {
                // Rebuilds every cached label that currently exists. Listeners see the change only
                // as a QuestionLabel event, and only when a label is set; no TextSize event is
                // raised.
                if (_textSize != value) {
                    _textSize = value;
                    if (_questionLabel != null) {
                        _cachedFormattedQuestionLabel = new FormattedText(_questionLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), _textSize, _textBrush);
                        SafeRaiseEvent("QuestionLabel");
                    }
                    if (_hasScoreWindowMarker) { RebuildScoreWindowMarkerLabel(); }
                    if (_hasEdaOffsetMarker) { RebuildEdaOffsetMarkerLabel(); }
                }
            }
        }
        public Brush TextBrush {
            get { return _textBrush; }
            set {
                // Marker labels pick up the new brush only when their own brush is null, but they
                // are rebuilt either way so their size stays in step.
                if (_textBrush != value) {
                    _textBrush = value;
                    if (_questionLabel != null) {
                        _cachedFormattedQuestionLabel = new FormattedText(_questionLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), _textSize, _textBrush);
                        SafeRaiseEvent("QuestionLabel");
                    }

                    if (_hasScoreWindowMarker) { RebuildScoreWindowMarkerLabel(); }
                    if (_hasEdaOffsetMarker) { RebuildEdaOffsetMarkerLabel(); }
                }
            }
        }
        public FormattedText QuestionLabelFormattedText { get { return _cachedFormattedQuestionLabel; } }
        public bool HasOffset { get { return _hasOffset; } }
        public bool HasAnswer { get { return _hasAnswer; } }
        /// <summary>
        /// Read-only for callers; it is set only by the popup timers below.
        /// </summary>
        public bool PopupVisible { get { return _popupVisible; } }

        public bool IsMouseOver {
            get { return _isMouseOver; }
            set {
                if(_isMouseOver != value) {
                    _isMouseOver = value;
                    // The label is bold while the marker is hovered or selected, so both setters
                    // apply the same test and clearing one state keeps bold if the other is still
                    // set. The cached label exists only after QuestionLabel has been assigned; a
                    // marker without one has no label to restyle.
                    if(_isSelected || _isMouseOver)
                        _cachedFormattedQuestionLabel?.SetFontWeight(FontWeights.Bold);
                    else
                        _cachedFormattedQuestionLabel?.SetFontWeight(FontWeights.Normal);
                    // This DispatcherTimer constructor starts the timer immediately on the current
                    // thread's dispatcher, so the setter must run on the UI thread for the tick to
                    // arrive there. If the mouse leaves before 1500 ms, the timer is stopped and
                    // dropped, and the popup never opens.
                    if(_isMouseOver) {
                        if(this.dtShowPopup == null)
                            this.dtShowPopup = new DispatcherTimer(TimeSpan.FromMilliseconds(1500), DispatcherPriority.Normal, this.ShowPopup, Dispatcher.CurrentDispatcher);
                    }
                    else {
                        if(this.dtShowPopup != null)
                            this.dtShowPopup.Stop();
                        // Leaving does not hide an already visible popup. dtVerifyPopupStatus does
                        // that on its next tick.
                        this.dtShowPopup = null;
                    }
                    SafeRaiseEvent("IsMouseOver");
                }
            }
        }
        public bool IsSelected {
            get { return _isSelected; }
            set {
                if(_isSelected != value) {
                    _isSelected = value;
                    // Same bold test as in IsMouseOver, so deselecting a hovered marker keeps the
                    // label bold.
                    if(_isSelected || _isMouseOver)
                        _cachedFormattedQuestionLabel?.SetFontWeight(FontWeights.Bold);
                    else
                        _cachedFormattedQuestionLabel?.SetFontWeight(FontWeights.Normal);
                    SafeRaiseEvent("IsSelected");
                }
            }
        }
        /// <summary>
        /// Set by the constructor. Neither this nor IsScoring raises PropertyChanged.
        /// </summary>
        public double CompositeScore {
            get { return _compositeScore; }
            set { _compositeScore = value; }
        }
        public bool IsScoring {
            get { return _isScoring; }
            set { _isScoring = value; }
        }
        /// <summary>
        /// Stops and drops the show timer so it acts as a one-shot, then starts a repeating 500 ms
        /// check. Example: the mouse enters at 0 s, the popup opens at 1.5 s, and the mouse leaves
        /// at 2.2 s. The check at 2.0 s sees the mouse still over the marker, and the check at 2.5
        /// s hides the popup.
        /// </summary>
        void ShowPopup(Object o, EventArgs e) {
            if(this.dtShowPopup != null) this.dtShowPopup.Stop();
            this.dtShowPopup = null;
            if(!_popupVisible) {
                _popupVisible = true;
                // The null check keeps a second verify timer from starting while one is still
                // running.
                if(this.dtVerifyPopupStatus == null)
                    this.dtVerifyPopupStatus = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, this.VerifyPopupStatus, Dispatcher.CurrentDispatcher);
                SafeRaiseEvent("PopupVisible");
            }
        }
        /// <summary>
        /// Keeps ticking every 500 ms while the mouse stays over the marker. It stops itself only
        /// once the mouse has left and the popup is hidden.
        /// </summary>
        void VerifyPopupStatus(Object o, EventArgs e) {
            if(!_isMouseOver && _popupVisible) {
                _popupVisible = false;
                this.dtVerifyPopupStatus.Stop();
                this.dtVerifyPopupStatus = null;
                SafeRaiseEvent("PopupVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every property event goes through here.
        /// </summary>
        private void SafeRaiseEvent(string propertyName) {
            try {
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch(System.NullReferenceException exNullRef) {
                //
                //  A NullReferenceException may be raised here many times in a row while the application exits,
                //  when bindings detach from the data source. Only that case is swallowed.
                //
                if(exNullRef.TargetSite != MethodBase.GetCurrentMethod())
                    throw;
            }
        }
    }
    /// <summary>Type converter for EDA optimization presentation property</summary>
    [ValueConversion(typeof(OptimizationMode), typeof(string))]
    public class OptimizationModeConverter : IValueConverter {
        /// <summary>
        /// Used when the input has an unexpected type. _defaultString is also the fallback for enum
        /// values with no case below.
        /// </summary>
        private OptimizationMode _default;
        private string _defaultString;
        /// <summary>Default ctor</summary>
        public OptimizationModeConverter() {
            _default = OptimizationMode.Balanced;
            _defaultString = "balanced";
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A string-to-enum request is passed to ConvertBack, which sees a matching target
            // type, so the two methods cannot call each other endlessly. Any other non-string
            // target gets UnsetValue, which tells WPF the binding produced no value.
            if(targetType != typeof(string)) {
                if(value is string && targetType == typeof(OptimizationMode))
                    return this.ConvertBack(value, targetType, parameter, culture);
                return DependencyProperty.UnsetValue;
            }
            // Strings pass through unchanged, without being checked against the known names.
            if(value is string)
                return value;
            if(value is OptimizationMode) {
                string rs = _defaultString;
                // Maps each enum value to the lowercase name that ConvertBack accepts, so
                // converting a value to text and back returns the same value.
                switch((OptimizationMode)value) {
                    case OptimizationMode.None:
                        rs = "none";
                        break;
                    case OptimizationMode.RecordingOnly:
                        rs = "recording-only";
                        break;
                    case OptimizationMode.Balanced:
                        rs = "balanced";
                        break;
                    case OptimizationMode.Maximum:
                        rs = "maximum";
                        break;
                    default:
                        rs = _defaultString;
                        break;
                }
                return rs;
            }
            return _default;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Mirrors Convert: an enum-to-string request is sent back to Convert, and other
            // mismatched targets get UnsetValue.
            if(targetType != typeof(OptimizationMode)) {
                if(value is OptimizationMode && targetType == typeof(string))
                    return this.Convert(value, targetType, parameter, culture);
                return DependencyProperty.UnsetValue;
            }
            if(value is OptimizationMode)
                return value;
            // Matching ignores case, so "Recording-Only" becomes RecordingOnly.
            if(value is string) {
                OptimizationMode rs = _default;
                if(String.Compare((string)value, "none", true) == 0)
                    rs = OptimizationMode.None;
                else if(String.Compare((string)value, "recording-only", true) == 0)
                    rs = OptimizationMode.RecordingOnly;
                else if(String.Compare((string)value, "balanced", true) == 0)
                    rs = OptimizationMode.Balanced;
                else
                    rs = OptimizationMode.Maximum;
                return rs;
            }
            return _default;
        }
    }
}
