/*
 * Builds a printable block of chart, subject and print metadata and draws it into a WPF
 * DrawingContext. Each data property setter stores its value, rebuilds the matching FormattedText
 * with the current TextSize and TextBrush, and raises PropertyChanged, which first drops every
 * cached measurement. GetRequiredSize and TakeSnapshot read those texts through per-section
 * getters. The getters create the static labels once and cache column widths and heights behind
 * validity flags. Rendering stacks a title, a subtitle and up to three sections, each a heading, a
 * rule line and label/value rows. Brushes and TextSize should be set before data, because texts
 * keep the settings they were built with.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WpfChart;

namespace CPSProUI.PrintControls
{ 
    /// <summary>
    /// Class which generates snapshot visuals suitable for printing assorted chart metadata.
    /// </summary>
    public class ChartMetadataSnapshotElement : ISnapshotElement, INotifyPropertyChanged
    {
        #region Cached Constants

        // cached per-property PropertyChangedEventArgs
        private static readonly PropertyChangedEventArgs ChartIndexPropertyChanged = new PropertyChangedEventArgs("ChartIndex");
        /// <summary>
        /// Each name string must equal the property it reports, because binding listeners match on
        /// PropertyName. Keeping one instance per property means a change notification never
        /// allocates new event args.
        /// </summary>
        private static readonly PropertyChangedEventArgs ChartNamePropertyChanged = new PropertyChangedEventArgs("ChartName");
        private static readonly PropertyChangedEventArgs ChartUniqueIDPropertyChanged = new PropertyChangedEventArgs("ChartUniqueID");
        private static readonly PropertyChangedEventArgs EditsAppliedPropertyChanged = new PropertyChangedEventArgs("EditsApplied");
        private static readonly PropertyChangedEventArgs RecordingStartDatePropertyChanged = new PropertyChangedEventArgs("RecordingStartDate");
        private static readonly PropertyChangedEventArgs RecordingEndDatePropertyChanged = new PropertyChangedEventArgs("RecordingEndDate");
        private static readonly PropertyChangedEventArgs RecordingExaminerPropertyChanged = new PropertyChangedEventArgs("RecordingExaminer");
        private static readonly PropertyChangedEventArgs RecordingInstrumentPropertyChanged = new PropertyChangedEventArgs("RecordingInstrument");
        private static readonly PropertyChangedEventArgs RecordingSoftwarePropertyChanged = new PropertyChangedEventArgs("RecordingSoftware");
        private static readonly PropertyChangedEventArgs RecordedChartVersionPropertyChanged = new PropertyChangedEventArgs("RecordedChartVersion");
        private static readonly PropertyChangedEventArgs StimulusPresentationModePropertyChanged = new PropertyChangedEventArgs("StimulusPresentationMode");
        private static readonly PropertyChangedEventArgs PrintingExaminerPropertyChanged = new PropertyChangedEventArgs("PrintingExaminer");
        private static readonly PropertyChangedEventArgs SoftwareVersionPropertyChanged = new PropertyChangedEventArgs("SoftwareVersion");
        private static readonly PropertyChangedEventArgs PrintModePropertyChanged = new PropertyChangedEventArgs("PrintMode");
        private static readonly PropertyChangedEventArgs PrintChartFrequencyPropertyChanged = new PropertyChangedEventArgs("PrintChartFrequency");
        private static readonly PropertyChangedEventArgs PrintChartScalePropertyChanged = new PropertyChangedEventArgs("PrintChartScale");
        private static readonly PropertyChangedEventArgs SubjectNamePropertyChanged = new PropertyChangedEventArgs("SubjectName");
        private static readonly PropertyChangedEventArgs SubjectAddressLine1PropertyChanged = new PropertyChangedEventArgs("SubjectAddressLine1");
        private static readonly PropertyChangedEventArgs SubjectAddressLine2PropertyChanged = new PropertyChangedEventArgs("SubjectAddressLine2");
        private static readonly PropertyChangedEventArgs SubjectAddressLine3PropertyChanged = new PropertyChangedEventArgs("SubjectAddressLine3");
        private static readonly PropertyChangedEventArgs SubjectPhonenumberPropertyChanged = new PropertyChangedEventArgs("SubjectPhonenumber");
        private static readonly PropertyChangedEventArgs SubjectDOBPropertyChanged = new PropertyChangedEventArgs("SubjectDOB");
        private static readonly PropertyChangedEventArgs SubjectSSNPropertyChanged = new PropertyChangedEventArgs("SubjectSSN");
        private static readonly PropertyChangedEventArgs SubjectEmailPropertyChanged = new PropertyChangedEventArgs("SubjectEmail");
        private static readonly PropertyChangedEventArgs SubjectSexPropertyChanged = new PropertyChangedEventArgs("SubjectSex");
        private static readonly PropertyChangedEventArgs SubjectMarritalStatusPropertyChanged = new PropertyChangedEventArgs("SubjectMarritalStatus");
        private static readonly PropertyChangedEventArgs SubjectIDPropertyChanged = new PropertyChangedEventArgs("SubjectID");

        #endregion

        #region Private Fields

        /// <summary>
        /// Heading drawn above all sections, built at 16pt DemiBold from SubjectName or, when that
        /// is blank, from SubjectID. It stays null until one of them yields non-blank text, and
        /// while null it takes no space in layout or drawing.
        /// </summary>
        private FormattedText lblDocumentTitle;
        /// <summary>
        /// Rebuilt at 14pt from the localized chart string and the one-based ChartIndex whenever
        /// ChartIndex changes. Until then it is null, and GetRequiredSize and TakeSnapshot both
        /// skip it.
        /// </summary>
        private FormattedText lblDocumentSubtitle;

        // snapshot configuration
        private Thickness _margin = new Thickness(5, 3, 15, 3);
        /// <summary>
        /// Point size for labels and values. Changing it marks measurements stale but does not
        /// resize text objects already created, so it only reaches texts made afterwards.
        /// </summary>
        private double _textSize = 11;

        // document-level configuration
        private bool _printSubjectBio;

        // SUBJECT section
        private bool _printSubjectName;
        /// <summary>
        /// Raw values behind the public data properties. Each value has a paired txt FormattedText
        /// that its setter rebuilds. A null or whitespace value leaves that text null, so its row
        /// prints the "--" placeholder instead.
        /// </summary>
        private string _chartName;
        private string _chartUniqueId;
        private bool _editsApplied;
        private DateTime? _recordingStartDate;
        private DateTime? _recordingEndDate;
        private string _recordingExaminer;
        private string _recordingInstrument;
        private string _recordingSoftware;
        private decimal? _recordedChartVersion;
        private string _stimulusPresentationMode;
        private string _printingExaminer;
        private string _softwareVersion;
        private string _printMode;
        private string _printChartFrequency;
        private string _printChartScale;
        private string _subjectName;
        private string _subjectAddressLine1;
        private string _subjectAddressLine2;
        private string _subjectAddressLine3;
        private string _subjectPhonenumber;
        private DateTime? _subjectDOB;
        private string _subjectSSN;
        private string _subjectEmail;
        private string _subjectSex;
        private string _subjectMarritalStatus;
        private string _subjectID;
        /// <summary>
        /// The lbl fields are static labels created once by GenerateSubjectSectionStaticLabels. The
        /// txt fields are per-value texts replaced by the property setters.
        /// </summary>
        private FormattedText lblSubjectSectionTitle;
        private FormattedText lblSubjectName;
        private FormattedText lblSubjectDOB;
        private FormattedText lblSubjectSSN;
        private FormattedText lblSubjectEmail;
        private FormattedText lblSubjectPhone;
        private FormattedText lblSubjectAddress;
        private FormattedText lblSubjectSex;
        private FormattedText lblSubjectMaritalStatus;
        private FormattedText txtSubjectName;
        private FormattedText txtSubjectDOB;
        private FormattedText txtSubjectSSN;
        private FormattedText txtSubjectEmail;
        private FormattedText txtSubjectPhone;
        private FormattedText txtSubjectAddress;
        private FormattedText txtSubjectSex;
        private FormattedText txtSubjectMaritalStatus;
        /// <summary>
        /// Cached subject measurements. Each is trusted only while its matching IsValid flag is
        /// true, and InvalidatedSubjectSectionMeasurements clears all four flags together.
        /// </summary>
        private double _cachedSubjectSectionLeftColumnWidth;
        private double _cachedSubjectSectionRightColumnWidth;
        private double _cachedSubjectSectionWidth;
        private double _cachedSubjectSectionHeight;
        /// <summary>
        /// Set once the labels exist. Nothing here resets it, so the subject labels keep the
        /// TextSize, HeadingBrush and LabelBrush that were current at first generation.
        /// </summary>
        private bool _subjectSectionStaticLabelsAreGenerated;
        private bool _subjectSectionHeightIsValid;
        private bool _subjectSectionWidthIsValid;
        private bool _subjectSectionLeftColumnWidthIsValid;
        private bool _subjectSectionRightColumnWidthIsValid;

        // CHART
        private int _chartIndex = -1;
        private FormattedText lblChartSectionTitle;
        private FormattedText lblChartNumber;
        private FormattedText lblChartExaminer;
        private FormattedText lblChartRecordedWhen;
        private FormattedText lblChartStartTime;
        private FormattedText lblChartEndTime;
        private FormattedText lblChartDuration;
        private FormattedText lblChartInstrument;
        private FormattedText lblChartVersion;
        private FormattedText lblChartRecordingSoftware;
        private FormattedText lblChartStimulusPresentationMode;
        private FormattedText txtChartNumber;
        private FormattedText txtChartExaminer;
        private FormattedText txtChartRecordedWhen;
        private FormattedText txtChartStartTime;
        private FormattedText txtChartEndTime;
        private FormattedText txtChartDuration;
        private FormattedText txtChartStimulusPresentationMode;
        private FormattedText txtChartInstrument;
        private FormattedText txtChartRecordingSoftware;
        private FormattedText txtChartVersion;
        /// <summary>
        /// Stays null until EditsApplied is first assigned. Once set, it adds a bold status line
        /// under the chart rows, and its height and width enter the chart section measurements.
        /// </summary>
        private FormattedText txtChartEdits;
        private double _cachedChartSectionLeftColumnWidth;
        private double _cachedChartSectionHeight;
        private double _cachedChartSectionRightColumnWidth;
        private double _cachedChartSectionWidth;
        private bool _chartSectionStaticLabelsAreGenerated;
        private bool _chartSectionHeightIsValid;
        private bool _chartSectionWidthIsValid;
        private bool _chartSectionLeftColumnWidthIsValid;
        private bool _chartSectionRightColumnWidthIsValid;
        
        // PRINT
        private FormattedText lblPrintSectionTitle;
        private FormattedText lblPrintedWith;
        private FormattedText lblPrintDate;
        private FormattedText lblPrintExaminer;
        private FormattedText lblPrintMode;
        private FormattedText lblPrintChartFrequency;
        private FormattedText lblPrintChartScale;
        /// <summary>
        /// Unlike the other print values, this text is drawn on its own line after the rows, beside
        /// lblPrintedWith. That line appears only when SoftwareVersion is non-blank.
        /// </summary>
        private FormattedText txtPrintSoftwareVersion;
        /// <summary>
        /// Carries the chart library's assembly version, formatted into a localized string one
        /// point below TextSize.
        /// </summary>
        private FormattedText lblPrintChartVersion;
        /// <summary>
        /// Holds the local time captured when the print labels are first generated, not the time a
        /// snapshot is drawn. The format is 12-hour with the culture's AM/PM designator.
        /// </summary>
        private FormattedText txtPrintDate;
        private FormattedText txtPrintExaminer;
        private FormattedText txtPrintMode;
        private FormattedText txtPrintChartFrequency;
        private FormattedText txtPrintChartScale;
        private double _cachedPrintSectionLeftColumnWidth;
        private double _cachedPrintSectionRightColumnWidth;
        private double _cachedPrintSectionWidth;
        private double _cachedPrintSectionHeight;
        private bool _printSectionStaticLabelsAreGenerated;
        private bool _printSectionHeightIsValid;
        private bool _printSectionWidthIsValid;
        private bool _printSectionLeftColumnWidthIsValid;
        private bool _printSectionRightColumnWidthIsValid;

        // cached size measurement
        private Size _cachedRequiredSize;
        /// <summary>
        /// Guards _cachedRequiredSize. InvalidateMeasures clears it, and that runs on every
        /// data-property change and on every Margin or TextSize assignment.
        /// </summary>
        private bool _measuresAreValid;

        // cached UI elements
        private Pen _pen;
        /// <summary>
        /// Shared "--" placeholder drawn in place of any missing value; GetNAText creates it on
        /// first use.
        /// </summary>
        private FormattedText _naTxt;

        #endregion

        /// <summary>
        /// Reads two boolean settings from the current user profile; the casts throw if a stored
        /// value is missing or is not a boolean. All three brushes default to black, so text built
        /// before callers assign their own brushes still renders.
        /// </summary>
        public ChartMetadataSnapshotElement()
        {
            // set initial brushes
            this.TextBrush = Brushes.Black;
            this.LabelBrush = Brushes.Black;
            this.HeadingBrush = Brushes.Black;

            // load configuration
            var config = Global.UserProfileManager.CurrentProfile.Config;
            // When this is false, GetRequiredSize measures the subject section as zero size and
            // TakeSnapshot skips drawing it.
            _printSubjectBio = (bool)config.GetValue("printing.charts.print-bio");
            // The non-short-circuit & still reads the second key. The name prints only when both
            // bio and name printing are on; for example, bio false with name true gives false.
            _printSubjectName = _printSubjectBio & (bool)config.GetValue("printing.charts.print-subject-name");
        }

        #region Snapshot Configuration Elements

        /// <summary>
        /// Gets or sets the <see cref="T:System.Windows.Thickness"/> values for padding content.
        /// </summary>
        /// <value>
        /// A <see cref="T:System.Windows.Thickness"/> where the
        /// <see cref="P:System.Windows.Thickness.Top"/> value represents padding
        /// at the top of the printable area,
        /// <see cref="P:System.Windows.Thickness.Left"/> represents padding
        /// on the left side of the printable area,
        /// <see cref="P:System.Windows.Thickness.Bottom"/> represents padding
        /// at the bottom of the printable area, and 
        /// <see cref="P:System.Windows.Thickness.Right"/> represents padding
        /// on the right side of the printable area.
        /// </value>
        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                // Invalidation runs on every assignment, even when the same thickness is assigned
                // again. Configuration changes raise no PropertyChanged.
                InvalidateMeasures();
            }
        }

        /// <summary>
        /// Gets or sets the default text size that gets used for content, in points (1/72 inch).
        /// </summary>
        /// <value>
        /// The default text size, in points (1/72 inch).
        /// </value>
        public double TextSize
        {
            get { return _textSize; }
            set
            {
                _textSize = value;
                // Only measurements are invalidated. Labels and values already built keep their
                // old emSize until something recreates them, so set this before assigning data.
                InvalidateMeasures();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> to use for dynamic text content.
        /// </summary>
        /// <value>
        /// The <see cref="Brush"/> instance that should be used for the text elements.
        /// </value>
        /// <remarks>
        /// <para>
        /// This value cannot be null.
        /// </para>
        /// </remarks>
        public Brush TextBrush { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> to use for static label content.
        /// </summary>
        /// <value>
        /// The <see cref="Brush"/> instance that should be used for the text elements.
        /// </value>
        /// <remarks>
        /// <para>
        /// This value cannot be null.
        /// </para>
        /// </remarks>
        public Brush LabelBrush { get; set; }
        
        /// <summary>
        /// Gets or sets the <see cref="Brush"/> to use for secondary heading elements.
        /// </summary>
        /// <value>
        /// The <see cref="Brush"/> instance that should be used for the text elements.
        /// </value>
        /// <remarks>
        /// <para>
        /// This value cannot be null.
        /// </para>
        /// </remarks>
        public Brush HeadingBrush { get; set; }

        #endregion
        
        #region Chart Data Properties

        /// <summary>
        /// The index is shown one-based: index 2 with ChartName "A" gives the row "3 (A)" and a
        /// subtitle built with 3. The default -1 is never shown. Assigning -1 fails the change
        /// test, so the chart row keeps the placeholder and no subtitle is built.
        /// </summary>
        public int ChartIndex
        {
            get { return _chartIndex; }
            set
            {
                if (_chartIndex != value)
                {
                    _chartIndex = value;
                    
                    // update chart text
                    string chartNumberLabel = (_chartIndex+1).ToString() + (this.ChartName != null ? " (" + _chartName + ")" : "");
                    // The chart row combines index and name, so both setters rebuild it. Whichever
                    // setter runs last sees the other's current value, so the two can be assigned
                    // in either order.
                    this.txtChartNumber = MakeText(chartNumberLabel, TextSize, TextBrush);
                    if (this.txtChartNumber != null)
                        this.txtChartNumber.SetFontWeight(FontWeights.Bold);

                    // update document text
                    string documentSubtitleText = string.Format(i18n.I18n.tr("cpsproi18n_universal__chart_space"), (_chartIndex + 1).ToString());
                    // The localized string is used as a composite format with the one-based index
                    // as its only argument. The subtitle uses a fixed 14pt with HeadingBrush,
                    // independent of TextSize.
                    this.lblDocumentSubtitle = MakeText(documentSubtitleText, 14, HeadingBrush);

                    // notify subscribers
                    NotifyPropertyChanged(ChartIndexPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Only a null name omits the parentheses; an empty name still produces "3 ()". If
        /// ChartIndex is still -1 when the name is set, the number part shows as 0.
        /// </summary>
        public string ChartName
        {
            get { return _chartName; }
            set
            {
                if (_chartName != value)
                {
                    _chartName = value;

                    // update chart text
                    string chartNumberLabel = (this.ChartIndex + 1).ToString() + (_chartName != null ? " (" + _chartName + ")" : "");
                    this.txtChartNumber = MakeText(chartNumberLabel, TextSize, TextBrush);
                    if (this.txtChartNumber != null)
                        this.txtChartNumber.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(ChartNamePropertyChanged);
                }
            }
        }
        /// <summary>
        /// Stored and announced only; it feeds no text and is never drawn. A change still
        /// invalidates every measurement through NotifyPropertyChanged.
        /// </summary>
        public string ChartUniqueID
        {
            get { return _chartUniqueId; }
            set
            {
                if (_chartUniqueId != value)
                {
                    _chartUniqueId = value;

                    // notify subscribers
                    NotifyPropertyChanged(ChartUniqueIDPropertyChanged);
                }
            }
        }
        /// <summary>
        /// The status text is rebuilt on every assignment, even when the value is unchanged, so the
        /// first assignment of either true or false creates txtChartEdits. The event and
        /// invalidation happen only on a real change.
        /// </summary>
        public bool EditsApplied
        {
            get { return _editsApplied; }
            set
            {
                if (_editsApplied != value)
                {
                    _editsApplied = value;

                    // notify subscribers
                    NotifyPropertyChanged(EditsAppliedPropertyChanged);
                }

                // show or hide currently-displayed edits status
                if (_editsApplied == true)
                {
                    this.txtChartEdits = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_edits_applied"), TextSize, TextBrush);
                }
                else
                {
                    this.txtChartEdits = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_edits_not_applied"), TextSize, TextBrush);
                }
                // Bold marks the status as a value rather than a label. It is drawn without a
                // label of its own, below the chart rows.
                this.txtChartEdits.SetFontWeight(FontWeights.Bold);
            }
        }
        /// <summary>
        /// One value drives three texts: the bold date as "MMM dd, yyyy", the start time as 24-hour
        /// "HH:mm:ss", and the duration, which also needs RecordingEndDate. Setting null clears the
        /// date and time texts, so those rows show the placeholder.
        /// </summary>
        public DateTime? RecordingStartDate
        {
            get { return _recordingStartDate; }
            set
            {
                if (_recordingStartDate != value)
                {
                    _recordingStartDate = value;

                    // update chart text
                    this.txtChartRecordedWhen = MakeText(_recordingStartDate.HasValue ? _recordingStartDate.Value.ToString("MMM dd, yyyy") : null, TextSize, TextBrush);
                    if (this.txtChartRecordedWhen != null)
                        this.txtChartRecordedWhen.SetFontWeight(FontWeights.Bold);
                    this.txtChartStartTime = MakeText(_recordingStartDate.HasValue ? _recordingStartDate.Value.ToString("HH:mm:ss") : null, TextSize, TextBrush);

                    // update chart duration text
                    string durationText = null;
                    // The duration appears only when both ends exist; for example, start 09:15:00
                    // and end 10:45:30 give 01:30:30. The format has no day part, so only the
                    // TimeSpan Hours component (0 to 23) is shown.
                    if (this.RecordingEndDate != null && _recordingStartDate.HasValue)
                        durationText = (this.RecordingEndDate.Value - _recordingStartDate.Value).ToString(@"hh\:mm\:ss");
                    this.txtChartDuration = MakeText(durationText, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(RecordingStartDatePropertyChanged);
                }
            }
        }
        /// <summary>
        /// Mirrors RecordingStartDate by rebuilding the end time and recomputing the duration. The
        /// two dates may be set in either order, and whichever is set last produces the duration
        /// text.
        /// </summary>
        public DateTime? RecordingEndDate
        {
            get { return _recordingEndDate; }
            set
            {
                if (_recordingEndDate != value)
                {
                    _recordingEndDate = value;

                    // update chart text
                    this.txtChartEndTime = MakeText(_recordingEndDate.HasValue ? _recordingEndDate.Value.ToString("HH:mm:ss") : null, TextSize, TextBrush);
                    
                    // update chart duration text
                    string durationText = null;
                    if (_recordingEndDate.HasValue && this.RecordingStartDate != null)
                        durationText = (_recordingEndDate.Value - this.RecordingStartDate.Value).ToString(@"hh\:mm\:ss");
                    this.txtChartDuration = MakeText(durationText, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(RecordingEndDatePropertyChanged);
                }
            }
        }
        /// <summary>
        /// The value text is bold. A blank name leaves the text null, so the examiner row shows the
        /// placeholder.
        /// </summary>
        public string RecordingExaminer
        {
            get { return _recordingExaminer; }
            set
            {
                if (_recordingExaminer != value)
                {
                    _recordingExaminer = value;

                    // update chart text
                    this.txtChartExaminer = MakeText(_recordingExaminer, TextSize, TextBrush);
                    if (this.txtChartExaminer != null)
                        this.txtChartExaminer.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(RecordingExaminerPropertyChanged);
                }
            }
        }
        /// <summary>
        /// A plain-weight value. Blank input leaves the instrument row showing the placeholder.
        /// </summary>
        public string RecordingInstrument
        {
            get { return _recordingInstrument; }
            set
            {
                if (_recordingInstrument != value)
                {
                    _recordingInstrument = value;

                    // update chart text
                    this.txtChartInstrument = MakeText(_recordingInstrument, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(RecordingInstrumentPropertyChanged);
                }
            }
        }
        public string RecordingSoftware
        {
            get { return _recordingSoftware; }
            set
            {
                if (_recordingSoftware != value)
                {
                    _recordingSoftware = value;

                    // update chart text
                    this.txtChartRecordingSoftware = MakeText(_recordingSoftware, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(RecordingSoftwarePropertyChanged);
                }
            }
        }
        /// <summary>
        /// decimal.ToString uses the current culture, so the version can print with a comma decimal
        /// separator in cultures that use one. A null value leaves the row showing the placeholder.
        /// </summary>
        public decimal? RecordedChartVersion
        {
            get { return _recordedChartVersion; }
            set
            {
                if (_recordedChartVersion != value)
                {
                    _recordedChartVersion = value;

                    // update chart text
                    this.txtChartVersion = MakeText(_recordedChartVersion.HasValue ? _recordedChartVersion.Value.ToString() : null, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(RecordedChartVersionPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Shown as entered in the row after the duration row.
        /// </summary>
        public string StimulusPresentationMode
        {
            get { return _stimulusPresentationMode; }
            set
            {
                if (_stimulusPresentationMode != value)
                {
                    _stimulusPresentationMode = value;

                    // update chart text
                    this.txtChartStimulusPresentationMode = MakeText(_stimulusPresentationMode, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(StimulusPresentationModePropertyChanged);
                }
            }
        }

        #endregion

        #region Print Data Properties

        /// <summary>
        /// Feeds the second row of the print section, after the print date.
        /// </summary>
        public string PrintingExaminer
        {
            get { return _printingExaminer; }
            set
            {
                if (_printingExaminer != value)
                {
                    _printingExaminer = value;

                    // update chart text
                    this.txtPrintExaminer = MakeText(_printingExaminer, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(PrintingExaminerPropertyChanged);
                }
            }
        }
        /// <summary>
        /// The bold text is drawn on its own line after a 10-unit gap below the print rows. While
        /// it is null, that line is left out of drawing and out of the print section's width and
        /// height.
        /// </summary>
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;

                    // update chart text
                    this.txtPrintSoftwareVersion = MakeText(_softwareVersion, TextSize, TextBrush);
                    if (this.txtPrintSoftwareVersion != null)
                        this.txtPrintSoftwareVersion.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(SoftwareVersionPropertyChanged);
                }
            }
        }
        /// <summary>
        /// PrintMode, PrintChartFrequency and PrintChartScale are free-form strings shown as plain
        /// values. They fill the third, fourth and fifth print rows.
        /// </summary>
        public string PrintMode
        {
            get { return _printMode; }
            set
            {
                if (_printMode != value)
                {
                    _printMode = value;

                    // update chart text
                    this.txtPrintMode = MakeText(_printMode, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(PrintModePropertyChanged);
                }
            }
        }
        public string PrintChartFrequency
        {
            get { return _printChartFrequency; }
            set
            {
                if (_printChartFrequency != value)
                {
                    _printChartFrequency = value;

                    // update chart text
                    this.txtPrintChartFrequency = MakeText(_printChartFrequency, TextSize, TextBrush);
                    
                    // notify subscribers
                    NotifyPropertyChanged(PrintChartFrequencyPropertyChanged);
                }
            }
        }
        public string PrintChartScale
        {
            get { return _printChartScale; }
            set
            {
                if (_printChartScale != value)
                {
                    _printChartScale = value;

                    // update chart text
                    this.txtPrintChartScale = MakeText(_printChartScale, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(PrintChartScalePropertyChanged);
                }
            }
        }

        #endregion

        #region Subject Data Properties

        /// <summary>
        /// When subject-name printing is off, the stored value is always null, so the name row
        /// shows the placeholder and the title falls back to SubjectID. The change test compares
        /// the incoming value with the stored one, so with printing off every non-null assignment
        /// reruns the body.
        /// </summary>
        public string SubjectName
        {
            get { return _subjectName; }
            set
            {
                // only set if printing subject name is enabled
                if (_subjectName != value)
                {
                    _subjectName = _printSubjectName ? value : null;

                    // update subject text
                    this.txtSubjectName = MakeText(_subjectName, TextSize, TextBrush);
                    if (this.txtSubjectName != null)
                        this.txtSubjectName.SetFontWeight(FontWeights.Bold);

                    // update title text (often the same value as the subject name)
                    string title = _subjectName;
                    // The title prefers the stored name and falls back to SubjectID. When both are
                    // blank, the earlier title object is kept rather than cleared.
                    if (string.IsNullOrWhiteSpace(title))
                        title = this.SubjectID;
                    if(!string.IsNullOrWhiteSpace(title))
                    {
                        // The title uses a fixed 16pt with HeadingBrush, independent of TextSize.
                        this.lblDocumentTitle = MakeText(title, 16, HeadingBrush);
                        this.lblDocumentTitle.SetFontWeight(FontWeights.DemiBold);
                    }

                    // notify subscribers
                    NotifyPropertyChanged(SubjectNamePropertyChanged);
                }
            }
        }
        /// <summary>
        /// The three address setters share one rule. Non-blank lines are joined with CR LF in the
        /// order 1, 2, 3, and blank lines are skipped. For example, "A", blank and "C" give A and C
        /// on two lines. The joined text is multi-line, and its full height advances the address
        /// row.
        /// </summary>
        public string SubjectAddressLine1
        {
            get { return _subjectAddressLine1; }
            set
            {
                if (_subjectAddressLine1 != value)
                {
                    _subjectAddressLine1 = value;

                    // update subject text
                    string joinedStr = null;
                    // If all three lines are blank, the joined string stays null and the address
                    // row prints the placeholder.
                    if (!string.IsNullOrWhiteSpace(_subjectAddressLine1))
                        joinedStr = _subjectAddressLine1;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine2))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + this.SubjectAddressLine2 : this.SubjectAddressLine2;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine3))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + this.SubjectAddressLine3 : this.SubjectAddressLine3;
                    this.txtSubjectAddress = MakeText(joinedStr, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectAddressLine1PropertyChanged);
                }
            }
        }
        public string SubjectAddressLine2
        {
            get { return _subjectAddressLine2; }
            set
            {
                if (_subjectAddressLine2 != value)
                {
                    _subjectAddressLine2 = value;

                    // update subject text
                    string joinedStr = null;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine1))
                        joinedStr = this.SubjectAddressLine1;
                    if (!string.IsNullOrWhiteSpace(_subjectAddressLine2))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + _subjectAddressLine2 : _subjectAddressLine2;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine3))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + this.SubjectAddressLine3 : this.SubjectAddressLine3;
                    this.txtSubjectAddress = MakeText(joinedStr, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectAddressLine2PropertyChanged);
                }
            }
        }
        public string SubjectAddressLine3
        {
            get { return _subjectAddressLine3; }
            set
            {
                if (_subjectAddressLine3 != value)
                {
                    _subjectAddressLine3 = value;

                    // update subject text
                    string joinedStr = null;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine1))
                        joinedStr = this.SubjectAddressLine1;
                    if (!string.IsNullOrWhiteSpace(this.SubjectAddressLine2))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + this.SubjectAddressLine2 : this.SubjectAddressLine2;
                    if (!string.IsNullOrWhiteSpace(_subjectAddressLine3))
                        joinedStr = joinedStr != null ? joinedStr + "\r\n" + _subjectAddressLine3 : _subjectAddressLine3;
                    this.txtSubjectAddress = MakeText(joinedStr, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectAddressLine3PropertyChanged);
                }
            }
        }
        /// <summary>
        /// Phone, email and marital status are drawn in plain weight, while name, date of birth,
        /// SSN and sex are bold.
        /// </summary>
        public string SubjectPhonenumber
        {
            get { return _subjectPhonenumber; }
            set
            {
                if (_subjectPhonenumber != value)
                {
                    _subjectPhonenumber = value;

                    // update chart text
                    this.txtSubjectPhone = MakeText(_subjectPhonenumber, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectPhonenumberPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Formatted as "MMM dd, yyyy" with the current culture's abbreviated month names. Null
        /// clears the text so the row shows the placeholder.
        /// </summary>
        public DateTime? SubjectDOB
        {
            get { return _subjectDOB; }
            set
            {
                if (_subjectDOB != value)
                {
                    _subjectDOB = value;

                    // update chart text
                    this.txtSubjectDOB = MakeText(_subjectDOB.HasValue ? _subjectDOB.Value.ToString("MMM dd, yyyy") : null, TextSize, TextBrush);
                    if (this.txtSubjectDOB != null)
                        this.txtSubjectDOB.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectDOBPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Shown as entered, in bold, in the second subject row.
        /// </summary>
        public string SubjectSSN
        {
            get { return _subjectSSN; }
            set
            {
                if (_subjectSSN != value)
                {
                    _subjectSSN = value;

                    // update chart text
                    this.txtSubjectSSN = MakeText(_subjectSSN, TextSize, TextBrush);
                    if (this.txtSubjectSSN != null)
                        this.txtSubjectSSN.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectSSNPropertyChanged);
                }
            }
        }
        public string SubjectEmail
        {
            get { return _subjectEmail; }
            set
            {
                if (_subjectEmail != value)
                {
                    _subjectEmail = value;

                    // update chart text
                    this.txtSubjectEmail = MakeText(_subjectEmail, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectEmailPropertyChanged);
                }
            }
        }
        public string SubjectSex
        {
            get { return _subjectSex; }
            set
            {
                if (_subjectSex != value)
                {
                    _subjectSex = value;

                    // update chart text
                    this.txtSubjectSex = MakeText(_subjectSex, TextSize, TextBrush);
                    if (this.txtSubjectSex != null)
                        this.txtSubjectSex.SetFontWeight(FontWeights.Bold);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectSexPropertyChanged);
                }
            }
        }
        public string SubjectMarritalStatus
        {
            get { return _subjectMarritalStatus; }
            set
            {
                if (_subjectMarritalStatus != value)
                {
                    _subjectMarritalStatus = value;

                    // update chart text
                    this.txtSubjectMaritalStatus = MakeText(_subjectMarritalStatus, TextSize, TextBrush);

                    // notify subscribers
                    NotifyPropertyChanged(SubjectMarritalStatusPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Not drawn as a row of its own. It only supplies the document title when the stored
        /// SubjectName is blank, including whenever name printing is turned off.
        /// </summary>
        public string SubjectID
        {
            get { return _subjectID; }
            set
            {
                if (_subjectID != value)
                {
                    _subjectID = value;

                    // update title text (often the same value as the subject name)
                    string title = this.SubjectName;
                    if (string.IsNullOrWhiteSpace(title))
                        title = _subjectID;
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        this.lblDocumentTitle = MakeText(title, 16, HeadingBrush);
                        this.lblDocumentTitle.SetFontWeight(FontWeights.DemiBold);
                    }

                    // notify subscribers
                    NotifyPropertyChanged(SubjectIDPropertyChanged);
                }
            }
        }

        #endregion

        #region Subject-section Layout Helpers

        /// <summary>
        /// Builds the heading and the eight left-column labels once. It uses TextSize, HeadingBrush
        /// and LabelBrush as they are at that moment, and later changes to those properties do not
        /// rebuild them.
        /// </summary>
        private void GenerateSubjectSectionStaticLabels()
        {
            if (_subjectSectionStaticLabelsAreGenerated == false)
            {
                // generate section title label
                lblSubjectSectionTitle = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_subject_information_title"), TextSize, HeadingBrush);
                lblSubjectSectionTitle.SetFontWeight(FontWeights.Bold);

                // generate left-column labels
                var basicLabelSize = this.TextSize;
                var basicLabelForeground = this.LabelBrush;
                var basicLabelFontWeight = FontWeights.Normal;
                lblSubjectName = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_name_label"), basicLabelSize, basicLabelForeground);
                lblSubjectName.SetFontWeight(basicLabelFontWeight);
                lblSubjectDOB = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_dateofbirth_label"), basicLabelSize, basicLabelForeground);
                lblSubjectDOB.SetFontWeight(basicLabelFontWeight);
                lblSubjectSSN = MakeText(i18n.I18n.tr(""), basicLabelSize, basicLabelForeground);
                lblSubjectSSN.SetFontWeight(basicLabelFontWeight);
                lblSubjectEmail = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_email_label"), basicLabelSize, basicLabelForeground);
                lblSubjectEmail.SetFontWeight(basicLabelFontWeight);
                lblSubjectPhone = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_phone_number_label"), basicLabelSize, basicLabelForeground);
                lblSubjectPhone.SetFontWeight(basicLabelFontWeight);
                lblSubjectAddress = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_address_label"), basicLabelSize, basicLabelForeground);
                lblSubjectAddress.SetFontWeight(basicLabelFontWeight);
                lblSubjectSex = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_sex_label"), basicLabelSize, basicLabelForeground);
                lblSubjectSex.SetFontWeight(basicLabelFontWeight);
                lblSubjectMaritalStatus = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_marital_status_label"), basicLabelSize, basicLabelForeground);
                lblSubjectMaritalStatus.SetFontWeight(basicLabelFontWeight);

                // all cached and completed
                _subjectSectionStaticLabelsAreGenerated = true;
            }
        }
        /// <summary>
        /// The left column is as wide as the widest label, so all values line up in one column;
        /// labels 40, 62 and 55 wide give 62. It generates the labels first because a fresh
        /// instance has none yet.
        /// </summary>
        private double GetSubjectSectionLeftColumnWidth()
        {
            if (_subjectSectionLeftColumnWidthIsValid == false)
            {
                // Reset before taking the maximum, so a wider earlier result cannot survive
                // invalidation.
                _cachedSubjectSectionLeftColumnWidth = 0;
                this.GenerateSubjectSectionStaticLabels();
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectName.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectDOB.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectSSN.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectEmail.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectPhone.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectAddress.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectSex.Width);
                _cachedSubjectSectionLeftColumnWidth = Math.Max(_cachedSubjectSectionLeftColumnWidth, lblSubjectMaritalStatus.Width);
                _subjectSectionLeftColumnWidthIsValid = true;
            }
            return _cachedSubjectSectionLeftColumnWidth;
        }
        /// <summary>
        /// Takes the widest non-null value text; missing values add nothing here. A multi-line
        /// address contributes its longest line, because FormattedText.Width measures the widest
        /// line.
        /// </summary>
        private double GetSubjectSectionRightColumnWidth()
        {
            if (_subjectSectionRightColumnWidthIsValid == false)
            {
                _cachedSubjectSectionRightColumnWidth = 0;
                if (txtSubjectName != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectName.Width);
                if (txtSubjectSSN != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectSSN.Width);
                if (txtSubjectDOB != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectDOB.Width);
                if (txtSubjectSex != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectSex.Width);
                if (txtSubjectMaritalStatus != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectMaritalStatus.Width);
                if (txtSubjectPhone != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectPhone.Width);
                if (txtSubjectEmail != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectEmail.Width);
                if (txtSubjectAddress != null)
                    _cachedSubjectSectionRightColumnWidth = Math.Max(_cachedSubjectSectionRightColumnWidth, txtSubjectAddress.Width);
                _subjectSectionRightColumnWidthIsValid = true;
            }
            return _cachedSubjectSectionRightColumnWidth;
        }
        /// <summary>
        /// Width is a 10-unit indent, plus the left column, plus a 5-unit gap, plus the right
        /// column, or the heading width if that is wider; for example, 10 + 62 + 5 + 90 = 167. The
        /// indent and gap match the offsets used when rows are drawn.
        /// </summary>
        private double GetSubjectSectionWidth()
        {
            if (_subjectSectionWidthIsValid == false)
            {
                double spacer = 10;
                double columnSpacer = 5;

                // The left-column getter generates the labels, so lblSubjectSectionTitle exists by
                // the time the next statement reads its width.
                _cachedSubjectSectionWidth = spacer + this.GetSubjectSectionLeftColumnWidth() + columnSpacer + this.GetSubjectSectionRightColumnWidth();

                // account for section title
                _cachedSubjectSectionWidth = Math.Max(_cachedSubjectSectionWidth, lblSubjectSectionTitle.Width);

                _subjectSectionWidthIsValid = true;
            }
            return _cachedSubjectSectionWidth;
        }
        /// <summary>
        /// Height is the heading plus the larger of two sums: the summed label heights and the
        /// summed present-value heights.
        /// </summary>
        private double GetSubjectSectionHeight()
        {
            if (_subjectSectionHeightIsValid == false)
            {
                double leftColumnHeight = 0;
                double rightColumnHeight = 0;

                // generate missing static label content if necessary
                this.GenerateSubjectSectionStaticLabels();

                // add section title label height
                double titleLabelHeight = lblSubjectSectionTitle.Height;

                // grab left-column values
                leftColumnHeight += lblSubjectName.Height;
                leftColumnHeight += lblSubjectSSN.Height;
                leftColumnHeight += lblSubjectDOB.Height;
                leftColumnHeight += lblSubjectEmail.Height;
                leftColumnHeight += lblSubjectPhone.Height;
                leftColumnHeight += lblSubjectAddress.Height;
                leftColumnHeight += lblSubjectSex.Height;
                leftColumnHeight += lblSubjectMaritalStatus.Height;

                // grab right-column values
                if (txtSubjectName != null)
                    rightColumnHeight += txtSubjectName.Height;
                if (txtSubjectSSN != null)
                    rightColumnHeight += txtSubjectSSN.Height;
                if (txtSubjectDOB != null)
                    rightColumnHeight += txtSubjectDOB.Height;
                if (txtSubjectSex != null)
                    rightColumnHeight += txtSubjectSex.Height;
                if (txtSubjectMaritalStatus != null)
                    rightColumnHeight += txtSubjectMaritalStatus.Height;
                if (txtSubjectPhone != null)
                    rightColumnHeight += txtSubjectPhone.Height;
                if (txtSubjectEmail != null)
                    rightColumnHeight += txtSubjectEmail.Height;
                if (txtSubjectAddress != null)
                    rightColumnHeight += txtSubjectAddress.Height;

                // Example: eight 13-unit labels sum to 104. Seven 13-unit values plus a 26-unit
                // two-line address sum to 117. With a 14-unit heading the result is 117 + 14 =
                // 131.
                _cachedSubjectSectionHeight = Math.Max(leftColumnHeight, rightColumnHeight) + titleLabelHeight;
                _subjectSectionHeightIsValid = true;
            }
            return _cachedSubjectSectionHeight;
        }
        /// <summary>
        /// Pushes the current TextSize and TextBrush into each existing subject value text in
        /// place, which keeps any bold weight set earlier, and skips null values. It clears no
        /// flags, so cached sizes stay as they were until something calls InvalidateMeasures.
        /// </summary>
        private void RegenerateSubjectSectionDynamicText()
        {
            if (txtSubjectName != null)
            {
                txtSubjectName.SetFontSize(TextSize);
                txtSubjectName.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectDOB != null)
            {
                txtSubjectDOB.SetFontSize(TextSize);
                txtSubjectDOB.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectSSN != null)
            {
                txtSubjectSSN.SetFontSize(TextSize);
                txtSubjectSSN.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectEmail != null)
            {
                txtSubjectEmail.SetFontSize(TextSize);
                txtSubjectEmail.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectPhone != null)
            {
                txtSubjectPhone.SetFontSize(TextSize);
                txtSubjectPhone.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectAddress != null)
            {
                txtSubjectAddress.SetFontSize(TextSize);
                txtSubjectAddress.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectSex != null)
            {
                txtSubjectSex.SetFontSize(TextSize);
                txtSubjectSex.SetForegroundBrush(TextBrush);
            }
            if (txtSubjectMaritalStatus != null)
            {
                txtSubjectMaritalStatus.SetFontSize(TextSize);
                txtSubjectMaritalStatus.SetForegroundBrush(TextBrush);
            }
        }

        /// <summary>
        /// Draws the heading at the top-left of bounds, then a 1-unit rule across the full bounds
        /// width just below it, then the eight rows indented 10 units. RenderTwoColumnText moves
        /// both X and Y by reference, so X is reset before every row while Y keeps accumulating.
        /// </summary>
        private void GenerateSubjectInfoSection(DrawingContext context, Rect bounds)
        {
            double left = bounds.Left;
            double spacer = 10;

            // generate all static elements
            GenerateSubjectSectionStaticLabels();

            // draw title and section line
            var currentLocation = new Point(left, bounds.Top);
            var sectionTitle = lblSubjectSectionTitle;
            var linePen = GetPen();
            context.DrawText(sectionTitle, currentLocation);
            currentLocation.Y += sectionTitle.Height;
            context.DrawLine(linePen, new Point(bounds.Left, currentLocation.Y), new Point(bounds.Right, currentLocation.Y));

            // draw all paired elements
            double columnWidth = GetSubjectSectionLeftColumnWidth();
            
            // subject name
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectName, txtSubjectName, context, ref currentLocation, columnWidth);

            // subject ssn
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectSSN, txtSubjectSSN, context, ref currentLocation, columnWidth);

            // subject dob
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectDOB, txtSubjectDOB, context, ref currentLocation, columnWidth);

            // subject sex
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectSex, txtSubjectSex, context, ref currentLocation, columnWidth);

            // subject mairtal status
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectMaritalStatus, txtSubjectMaritalStatus, context, ref currentLocation, columnWidth);

            // subject phone
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectPhone, txtSubjectPhone, context, ref currentLocation, columnWidth);

            // subject email
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblSubjectEmail, txtSubjectEmail, context, ref currentLocation, columnWidth);

            // address
            currentLocation.X = left + spacer;
            // Address is the last row, so the extra lines of a multi-line address extend the
            // bottom of the section.
            RenderTwoColumnText(lblSubjectAddress, txtSubjectAddress, context, ref currentLocation, columnWidth);
        }
        
        /// <summary>
        /// Clears only the measurement flags. Labels and value texts are kept, and
        /// InvalidateMeasures handles the required-size cache.
        /// </summary>
        private void InvalidatedSubjectSectionMeasurements()
        {
            _subjectSectionHeightIsValid = false;
            _subjectSectionLeftColumnWidthIsValid = false;
            _subjectSectionRightColumnWidthIsValid = false;
            _subjectSectionWidthIsValid = false;
        }

        #endregion

        #region Chart-section Layout Helpers
        
        /// <summary>
        /// Follows the same pattern as the subject labels, with ten rows. The heading and labels
        /// are built once from the TextSize, HeadingBrush and LabelBrush current at first use.
        /// </summary>
        private void GenerateChartSectionStaticLabels()
        {
            if (_chartSectionStaticLabelsAreGenerated == false)
            {
                // generate section title label
                lblChartSectionTitle = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_information_title"), TextSize, HeadingBrush);
                lblChartSectionTitle.SetFontWeight(FontWeights.Bold);

                // generate left-column labels
                var basicLabelSize = this.TextSize;
                var basicLabelForeground = this.LabelBrush;
                var basicLabelFontWeight = FontWeights.Normal;
                lblChartNumber = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_label"), basicLabelSize, basicLabelForeground);
                lblChartNumber.SetFontWeight(basicLabelFontWeight);
                lblChartExaminer = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_examinername_label"), basicLabelSize, basicLabelForeground);
                lblChartExaminer.SetFontWeight(basicLabelFontWeight);
                lblChartRecordedWhen = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_daterecorded_label"), basicLabelSize, basicLabelForeground);
                lblChartRecordedWhen.SetFontWeight(basicLabelFontWeight);
                lblChartStartTime = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_start_time_label"), basicLabelSize, basicLabelForeground);
                lblChartStartTime.SetFontWeight(basicLabelFontWeight);
                lblChartEndTime = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_endtime_label"), basicLabelSize, basicLabelForeground);
                lblChartEndTime.SetFontWeight(basicLabelFontWeight);
                lblChartDuration = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_duration"), basicLabelSize, basicLabelForeground);
                lblChartDuration.SetFontWeight(basicLabelFontWeight);
                lblChartInstrument = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_instrument_label"), basicLabelSize, basicLabelForeground);
                lblChartInstrument.SetFontWeight(basicLabelFontWeight);
                lblChartVersion = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_version_label"), basicLabelSize, basicLabelForeground);
                lblChartVersion.SetFontWeight(basicLabelFontWeight);
                lblChartRecordingSoftware = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_recording_software"), basicLabelSize, basicLabelForeground);
                lblChartRecordingSoftware.SetFontWeight(basicLabelFontWeight);
                lblChartStimulusPresentationMode = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_stimulus_presentation"), basicLabelSize, basicLabelForeground);
                lblChartStimulusPresentationMode.SetFontWeight(basicLabelFontWeight);

                // all cached and completed
                _chartSectionStaticLabelsAreGenerated = true;
            }
        }
        /// <summary>
        /// Takes the widest of the ten chart labels, generating them first if needed, and caches it
        /// until the flag is cleared.
        /// </summary>
        private double GetChartSectionLeftColumnWidth()
        {
            if (_chartSectionLeftColumnWidthIsValid == false)
            {
                // generate missing static label content if necessary
                this.GenerateChartSectionStaticLabels();

                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartNumber.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartExaminer.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartRecordedWhen.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartStartTime.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartEndTime.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartDuration.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartStimulusPresentationMode.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartInstrument.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartVersion.Width);
                _cachedChartSectionLeftColumnWidth = Math.Max(_cachedChartSectionLeftColumnWidth, lblChartRecordingSoftware.Width);
                _chartSectionLeftColumnWidthIsValid = true;
            }
            return _cachedChartSectionLeftColumnWidth;
        }
        /// <summary>
        /// Height is the heading plus the larger of the label-height sum and the value-height sum.
        /// </summary>
        private double GetChartSectionHeight()
        {
            if (_chartSectionHeightIsValid == false)
            {
                double leftColumnHeight = 0;
                double rightColumnHeight = 0;

                // generate missing static label content if necessary
                this.GenerateChartSectionStaticLabels();

                // add section title label height
                double titleLabelHeight = lblChartSectionTitle.Height;
                // The edits status line is drawn below the rows, so its height is counted in the
                // fixed part along with the heading.
                if (txtChartEdits != null)
                    titleLabelHeight += txtChartEdits.Height;

                // grab left-column values
                leftColumnHeight += lblChartNumber.Height;
                leftColumnHeight += lblChartExaminer.Height;
                leftColumnHeight += lblChartRecordedWhen.Height;
                leftColumnHeight += lblChartStartTime.Height;
                leftColumnHeight += lblChartEndTime.Height;
                leftColumnHeight += lblChartDuration.Height;
                leftColumnHeight += lblChartStimulusPresentationMode.Height;
                leftColumnHeight += lblChartInstrument.Height;
                leftColumnHeight += lblChartVersion.Height;
                leftColumnHeight += lblChartRecordingSoftware.Height;

                // grab right-column values
                if (txtChartNumber != null)
                    rightColumnHeight += txtChartNumber.Height;
                if (txtChartExaminer != null)
                    rightColumnHeight += txtChartExaminer.Height;
                if (txtChartRecordedWhen != null)
                    rightColumnHeight += txtChartRecordedWhen.Height;
                if (txtChartStartTime != null)
                    rightColumnHeight += txtChartStartTime.Height;
                if (txtChartEndTime != null)
                    rightColumnHeight += txtChartEndTime.Height;
                if (txtChartDuration != null)
                    rightColumnHeight += txtChartDuration.Height;
                if (txtChartStimulusPresentationMode != null)
                    rightColumnHeight += txtChartStimulusPresentationMode.Height;
                if (txtChartInstrument != null)
                    rightColumnHeight += txtChartInstrument.Height;
                if (txtChartVersion != null)
                    rightColumnHeight += txtChartVersion.Height;
                if (txtChartRecordingSoftware != null)
                    rightColumnHeight += txtChartRecordingSoftware.Height;

                _cachedChartSectionHeight = Math.Max(leftColumnHeight, rightColumnHeight) + titleLabelHeight;
                _chartSectionHeightIsValid = true;
            }
            return _cachedChartSectionHeight;
        }
        /// <summary>
        /// Takes the widest chart value text, including the bold chart number, which grows when a
        /// chart name is appended.
        /// </summary>
        private double GetChartSectionRightColumnWidth()
        {
            if (_chartSectionRightColumnWidthIsValid == false)
            {
                double maxWidth = 0;
                if (txtChartNumber != null)
                    maxWidth = Math.Max(maxWidth, txtChartNumber.Width);
                if (txtChartExaminer != null)
                    maxWidth = Math.Max(maxWidth, txtChartExaminer.Width);
                if (txtChartRecordedWhen != null)
                    maxWidth = Math.Max(maxWidth, txtChartRecordedWhen.Width);
                if (txtChartStartTime != null)
                    maxWidth = Math.Max(maxWidth, txtChartStartTime.Width);
                if (txtChartEndTime != null)
                    maxWidth = Math.Max(maxWidth, txtChartEndTime.Width);
                if (txtChartDuration != null)
                    maxWidth = Math.Max(maxWidth, txtChartDuration.Width);
                if (txtChartStimulusPresentationMode != null)
                    maxWidth = Math.Max(maxWidth, txtChartStimulusPresentationMode.Width);
                if (txtChartInstrument != null)
                    maxWidth = Math.Max(maxWidth, txtChartInstrument.Width);
                if (txtChartVersion != null)
                    maxWidth = Math.Max(maxWidth, txtChartVersion.Width);
                if (txtChartRecordingSoftware != null)
                    maxWidth = Math.Max(maxWidth, txtChartRecordingSoftware.Width);
                _cachedChartSectionRightColumnWidth = maxWidth;
                _chartSectionRightColumnWidthIsValid = true;
            }
            return _cachedChartSectionRightColumnWidth;
        }
        /// <summary>
        /// Width is 10 + left column + 5 + right column, widened for the heading and for the edits
        /// status line.
        /// </summary>
        private double GetChartSectionWidth()
        {
            if (_chartSectionWidthIsValid == false)
            {
                double spacer = 10;
                double columnSpacer = 5;

                _cachedChartSectionWidth = spacer + this.GetChartSectionLeftColumnWidth() + columnSpacer + this.GetChartSectionRightColumnWidth();

                // account for section title
                _cachedChartSectionWidth = Math.Max(_cachedChartSectionWidth, lblChartSectionTitle.Width);

                // account for edits display, if visible
                if (this.txtChartEdits != null)
                {
                    // The status line is drawn at the same 10-unit indent as the rows, so a
                    // 180-unit status needs at least 190.
                    double editsIndicatorWidth = spacer + txtChartEdits.Width;
                    _cachedChartSectionWidth = Math.Max(_cachedChartSectionWidth, editsIndicatorWidth);
                }

                _chartSectionWidthIsValid = true;
            }
            return _cachedChartSectionWidth;
        }
        /// <summary>
        /// Applies the same in-place update as the subject version and also covers the edits status
        /// text. Bold weights set earlier are kept.
        /// </summary>
        private void RegenerateChartInfoDynamicText()
        {
            if (txtChartNumber != null)
            {
                txtChartNumber.SetFontSize(TextSize);
                txtChartNumber.SetForegroundBrush(TextBrush);
            }
            if (txtChartExaminer != null)
            {
                txtChartExaminer.SetFontSize(TextSize);
                txtChartExaminer.SetForegroundBrush(TextBrush);
            }
            if (txtChartRecordedWhen != null)
            {
                txtChartRecordedWhen.SetFontSize(TextSize);
                txtChartRecordedWhen.SetForegroundBrush(TextBrush);
            }
            if (txtChartStartTime != null)
            {
                txtChartStartTime.SetFontSize(TextSize);
                txtChartStartTime.SetForegroundBrush(TextBrush);
            }
            if (txtChartEndTime != null)
            {
                txtChartEndTime.SetFontSize(TextSize);
                txtChartEndTime.SetForegroundBrush(TextBrush);
            }
            if (txtChartDuration != null)
            {
                txtChartDuration.SetFontSize(TextSize);
                txtChartDuration.SetForegroundBrush(TextBrush);
            }
            if (txtChartStimulusPresentationMode != null)
            {
                txtChartStimulusPresentationMode.SetFontSize(TextSize);
                txtChartStimulusPresentationMode.SetForegroundBrush(TextBrush);
            }
            if (txtChartInstrument != null)
            {
                txtChartInstrument.SetFontSize(TextSize);
                txtChartInstrument.SetForegroundBrush(TextBrush);
            }
            if (txtChartVersion != null)
            {
                txtChartVersion.SetFontSize(TextSize);
                txtChartVersion.SetForegroundBrush(TextBrush);
            }
            if (txtChartRecordingSoftware != null)
            {
                txtChartRecordingSoftware.SetFontSize(TextSize);
                txtChartRecordingSoftware.SetForegroundBrush(TextBrush);
            }
            if (txtChartEdits != null)
            {
                txtChartEdits.SetFontSize(TextSize);
                txtChartEdits.SetForegroundBrush(TextBrush);
            }
        }

        /// <summary>
        /// Draws the chart heading, the rule and ten rows. The rows run: number, examiner, date,
        /// start, end, duration, stimulus mode, software, instrument, version. The edits line
        /// follows when it exists.
        /// </summary>
        private void GenerateChartInfoSection(DrawingContext context, Rect bounds)
        {
            double left = bounds.Left;
            double spacer = 10;

            // generate all static elements
            GenerateChartSectionStaticLabels();

            // draw title and section line
            var currentLocation = new Point(left, bounds.Top);
            var sectionTitle = lblChartSectionTitle;
            var linePen = GetPen();
            context.DrawText(sectionTitle, currentLocation);
            currentLocation.Y += sectionTitle.Height;
            context.DrawLine(linePen, new Point(bounds.Left, currentLocation.Y), new Point(bounds.Right, currentLocation.Y));

            // draw all paired elements
            double columnWidth = GetChartSectionLeftColumnWidth();

            // chart number
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartNumber, txtChartNumber, context, ref currentLocation, columnWidth);

            // recording examiner
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartExaminer, txtChartExaminer, context, ref currentLocation, columnWidth);

            // start date
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartRecordedWhen, txtChartRecordedWhen, context, ref currentLocation, columnWidth);

            // start time
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartStartTime, txtChartStartTime, context, ref currentLocation, columnWidth);

            // end time
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartEndTime, txtChartEndTime, context, ref currentLocation, columnWidth);

            // chart duration
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartDuration, txtChartDuration, context, ref currentLocation, columnWidth);

            // stimulus presentation mode
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartStimulusPresentationMode, txtChartStimulusPresentationMode, context, ref currentLocation, columnWidth);

            // software
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartRecordingSoftware, txtChartRecordingSoftware, context, ref currentLocation, columnWidth);

            // instrument
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartInstrument, txtChartInstrument, context, ref currentLocation, columnWidth);

            // chart version
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblChartVersion, txtChartVersion, context, ref currentLocation, columnWidth);


            // display edits-applied status
            currentLocation.X = left + spacer;
            // The edits line is drawn at the row indent, without a label, after all rows.
            if (txtChartEdits != null)
            {
                context.DrawText(txtChartEdits, currentLocation);
                currentLocation.Y += sectionTitle.Height;
            }
        }

        /// <summary>
        /// Marks the chart section's four cached measurements stale; label and value texts are
        /// kept.
        /// </summary>
        private void InvalidatedChartSectionMeasurements()
        {
            _chartSectionHeightIsValid = false;
            _chartSectionWidthIsValid = false;
            _chartSectionLeftColumnWidthIsValid = false;
            _chartSectionRightColumnWidthIsValid = false;
        }

        #endregion

        #region Print-section Layout Helpers
        
        /// <summary>
        /// Builds the print heading, labels and date once. Unlike the other sections, these labels
        /// use TextBrush rather than LabelBrush.
        /// </summary>
        private void GeneratePrintSectionStaticLabels()
        {
            if (_printSectionStaticLabelsAreGenerated == false)
            {
                // generate section title label
                lblPrintSectionTitle = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_print_info"), TextSize, HeadingBrush);
                lblPrintSectionTitle.SetFontWeight(FontWeights.Bold);

                // generate left-column labels
                lblPrintedWith = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_printed_with"), TextSize, TextBrush);
                lblPrintedWith.SetFontWeight(FontWeights.Normal);
                // The version comes from the assembly that defines ChartCanvas, so it reports that
                // chart library rather than the assembly containing this class.
                string chartVersion = typeof(ChartCanvas).Assembly.GetName().Version.ToString();
                // Built one point below TextSize (10pt by default) and with no explicit weight.
                // The version string is the format argument of the localized text.
                lblPrintChartVersion = MakeText(string.Format(i18n.I18n.tr("cpsproi18n_chartelement_chart_version"), chartVersion), TextSize - 1, TextBrush);
                lblPrintDate = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_print_date"), TextSize, TextBrush);
                lblPrintDate.SetFontWeight(FontWeights.Normal);
                lblPrintExaminer = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_printed_by"), TextSize, TextBrush);
                lblPrintExaminer.SetFontWeight(FontWeights.Normal);
                lblPrintMode = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_print_mode"), TextSize, TextBrush);
                lblPrintMode.SetFontWeight(FontWeights.Normal);
                lblPrintChartFrequency = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_frequency"), TextSize, TextBrush);
                lblPrintChartFrequency.SetFontWeight(FontWeights.Normal);
                lblPrintChartScale = MakeText(i18n.I18n.tr("cpsproi18n_chartelement_chart_scale"), TextSize, TextBrush);
                lblPrintChartScale.SetFontWeight(FontWeights.Normal);

                // generate constant right-column labels
                txtPrintDate = MakeText(DateTime.Now.ToString("MMM dd, yyyy hh:mm tt"), TextSize - 1, TextBrush);

                // all cached and completed
                _printSectionStaticLabelsAreGenerated = true;
            }
        }
        /// <summary>
        /// Takes the widest of the five row labels. lblPrintedWith is left out because it sits on
        /// its own line, which GetPrintSectionWidth accounts for.
        /// </summary>
        private double GetPrintSectionLeftColumnWidth()
        {
            if (_printSectionLeftColumnWidthIsValid == false)
            {
                _cachedPrintSectionLeftColumnWidth = 0;

                // generate missing static label content if necessary
                this.GeneratePrintSectionStaticLabels();

                _cachedPrintSectionLeftColumnWidth = Math.Max(_cachedPrintSectionLeftColumnWidth, lblPrintDate.Width);
                _cachedPrintSectionLeftColumnWidth = Math.Max(_cachedPrintSectionLeftColumnWidth, lblPrintExaminer.Width);
                _cachedPrintSectionLeftColumnWidth = Math.Max(_cachedPrintSectionLeftColumnWidth, lblPrintMode.Width);
                _cachedPrintSectionLeftColumnWidth = Math.Max(_cachedPrintSectionLeftColumnWidth, lblPrintChartFrequency.Width);
                _cachedPrintSectionLeftColumnWidth = Math.Max(_cachedPrintSectionLeftColumnWidth, lblPrintChartScale.Width);
                _printSectionLeftColumnWidthIsValid = true;
            }
            return _cachedPrintSectionLeftColumnWidth;
        }
        /// <summary>
        /// Takes the widest of the five row values. txtPrintDate exists only after label
        /// generation, which GetPrintSectionWidth triggers by calling the left-column getter before
        /// this one.
        /// </summary>
        private double GetPrintSectionRightColumnWidth()
        {
            if (_printSectionRightColumnWidthIsValid == false)
            {
                _cachedPrintSectionRightColumnWidth = 0;

                if (txtPrintDate != null)
                    _cachedPrintSectionRightColumnWidth = Math.Max(_cachedPrintSectionRightColumnWidth, txtPrintDate.Width);
                if (txtPrintExaminer != null)
                    _cachedPrintSectionRightColumnWidth = Math.Max(_cachedPrintSectionRightColumnWidth, txtPrintExaminer.Width);
                if (txtPrintMode != null)
                    _cachedPrintSectionRightColumnWidth = Math.Max(_cachedPrintSectionRightColumnWidth, txtPrintMode.Width);
                if (txtPrintChartFrequency != null)
                    _cachedPrintSectionRightColumnWidth = Math.Max(_cachedPrintSectionRightColumnWidth, txtPrintChartFrequency.Width);
                if (txtPrintChartScale != null)
                    _cachedPrintSectionRightColumnWidth = Math.Max(_cachedPrintSectionRightColumnWidth, txtPrintChartScale.Width);
                _printSectionRightColumnWidthIsValid = true;
            }
            return _cachedPrintSectionRightColumnWidth;
        }
        /// <summary>
        /// Width is 10 + left column + 5 + right column, widened for the heading, the printed-with
        /// line (label + 5 + version) and the chart-version line. For example, 10 + 70 + 5 + 120 =
        /// 205 against a printed-with line of 60 + 5 + 150 = 215 gives 215.
        /// </summary>
        private double GetPrintSectionWidth()
        {
            if (_printSectionWidthIsValid == false)
            {
                double spacer = 10;
                double columnSpacer = 5;

                _cachedPrintSectionWidth = spacer + this.GetPrintSectionLeftColumnWidth() + columnSpacer + this.GetPrintSectionRightColumnWidth();

                // account for section title
                _cachedPrintSectionWidth = Math.Max(_cachedPrintSectionWidth, lblPrintSectionTitle.Width);

                // account for printed by indicator
                if (txtPrintSoftwareVersion != null)
                    _cachedPrintSectionWidth = Math.Max(_cachedPrintSectionWidth, (lblPrintedWith.Width + columnSpacer + txtPrintSoftwareVersion.Width));

                // account for print version indicator
                _cachedPrintSectionWidth = Math.Max(_cachedPrintSectionWidth, lblPrintChartVersion.Width);

                _printSectionWidthIsValid = true;
            }
            return _cachedPrintSectionWidth;
        }
        /// <summary>
        /// Besides the heading, the fixed part holds three items that GeneratePrintInfoSection
        /// draws after the rows: the chart-version line, the optional software-version line and the
        /// 10-unit gap before them.
        /// </summary>
        private double GetPrintSectionHeight()
        {
            if (_printSectionHeightIsValid == false)
            {
                double leftColumnHeight = 0;
                double rightColumnHeight = 0;

                // generate missing static label content if necessary
                this.GeneratePrintSectionStaticLabels();

                // add section title label height
                double titleLabelHeight = lblSubjectSectionTitle.Height;
                // These additions keep the measured height in step with what
                // GeneratePrintInfoSection draws below the five rows.
                titleLabelHeight += lblPrintChartVersion.Height;
                if (txtPrintSoftwareVersion != null)
                    titleLabelHeight += txtPrintSoftwareVersion.Height;
                titleLabelHeight += 10; // hard-coded spacer between print indicator and location indicator

                // grab left-column values
                leftColumnHeight += lblPrintDate.Height;
                leftColumnHeight += lblPrintExaminer.Height;
                leftColumnHeight += lblPrintMode.Height;
                leftColumnHeight += lblPrintChartFrequency.Height;
                leftColumnHeight += lblPrintChartScale.Height;

                // grab right-column values
                if (txtPrintDate != null)
                    rightColumnHeight += txtPrintDate.Height;
                if (txtPrintExaminer != null)
                    rightColumnHeight += txtPrintExaminer.Height;
                if (txtPrintMode != null)
                    rightColumnHeight += txtPrintMode.Height;
                if (txtPrintChartFrequency != null)
                    rightColumnHeight += txtPrintChartFrequency.Height;
                if (txtPrintChartScale != null)
                    rightColumnHeight += txtPrintChartScale.Height;

                _cachedPrintSectionHeight = Math.Max(leftColumnHeight, rightColumnHeight) + titleLabelHeight;
                _printSectionHeightIsValid = true;
            }
            return _cachedPrintSectionHeight;
        }
        /// <summary>
        /// Updates the size and brush of the five row values in place. The software-version text is
        /// not among them and keeps its original settings.
        /// </summary>
        private void RegeneratePrintSectionDynamicText()
        {
            if (txtPrintDate != null)
            {
                txtPrintDate.SetFontSize(TextSize);
                txtPrintDate.SetForegroundBrush(TextBrush);
            }
            if (txtPrintExaminer != null)
            {
                txtPrintExaminer.SetFontSize(TextSize);
                txtPrintExaminer.SetForegroundBrush(TextBrush);
            }
            if (txtPrintMode != null)
            {
                txtPrintMode.SetFontSize(TextSize);
                txtPrintMode.SetForegroundBrush(TextBrush);
            }
            if (txtPrintChartFrequency != null)
            {
                txtPrintChartFrequency.SetFontSize(TextSize);
                txtPrintChartFrequency.SetForegroundBrush(TextBrush);
            }
            if (txtPrintChartScale != null)
            {
                txtPrintChartScale.SetFontSize(TextSize);
                txtPrintChartScale.SetForegroundBrush(TextBrush);
            }
        }

        /// <summary>
        /// Draws the heading, the rule and five rows. Then come a 10-unit gap, the printed-with
        /// line when SoftwareVersion is set, and the chart-version line.
        /// </summary>
        private void GeneratePrintInfoSection(DrawingContext context, Rect bounds)
        {
            double left = bounds.Left;
            double spacer = 10;

            // generate all static elements
            GeneratePrintSectionStaticLabels();

            // draw title and section line
            var currentLocation = new Point(left, bounds.Top);
            var sectionTitle = lblPrintSectionTitle;
            var linePen = GetPen();
            context.DrawText(sectionTitle, currentLocation);
            currentLocation.Y += sectionTitle.Height;
            context.DrawLine(linePen, new Point(bounds.Left, currentLocation.Y), new Point(bounds.Right, currentLocation.Y));

            // draw all paired elements
            double columnWidth = GetPrintSectionLeftColumnWidth();

            // print date
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblPrintDate, txtPrintDate, context, ref currentLocation, columnWidth);

            // print examiner
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblPrintExaminer, txtPrintExaminer, context, ref currentLocation, columnWidth);

            // print mode
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblPrintMode, txtPrintMode, context, ref currentLocation, columnWidth);

            // chart frequency
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblPrintChartFrequency, txtPrintChartFrequency, context, ref currentLocation, columnWidth);

            // chart scale
            currentLocation.X = left + spacer;
            RenderTwoColumnText(lblPrintChartScale, txtPrintChartScale, context, ref currentLocation, columnWidth);

            // hard-coded spacer to push other elements down
            currentLocation.Y += 10;

            // print source
            if (txtPrintSoftwareVersion != null)
            {
                currentLocation.X = left + spacer;
                context.DrawText(lblPrintedWith, currentLocation);
                // The version text starts 5 units after the label, the same gap used between row
                // columns.
                currentLocation.X += lblPrintedWith.Width + 5;
                context.DrawText(txtPrintSoftwareVersion, currentLocation);
                currentLocation.Y += txtPrintSoftwareVersion.Height;
            }
            
            // draw chart version indicator
            currentLocation.X = left + spacer;
            // Draws the version line at the row indent, below the printed-with line or directly
            // after the gap.
            if (lblPrintChartVersion != null)
            {
                context.DrawText(lblPrintChartVersion, currentLocation);
                currentLocation.Y += lblPrintChartVersion.Height;
            }
        }

        /// <summary>
        /// Marks the print section's four cached measurements stale; labels, the print date and
        /// values are kept.
        /// </summary>
        private void InvalidatedPrintSectionMeasurements()
        {
            _printSectionHeightIsValid = false;
            _printSectionWidthIsValid = false;
            _printSectionLeftColumnWidthIsValid = false;
            _printSectionRightColumnWidthIsValid = false;
        }

        #endregion

        #region ISnapsnotElement

        /// <summary>
        /// Calculates the amount of space taken up by this element for printing.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Windows.Size"/> indicating the printing space
        /// required by the methods within this class.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This is the maximum calculated width and maximum calculated height
        /// for this print element (including all padding).
        /// </para>
        /// </remarks>
        public Size GetRequiredSize()
        {
            // generate measurements if required
            if (_measuresAreValid == false)
            {
                // calculate heights
                double subjectHeight = this.GetSubjectSectionHeight();
                // The subject section is measured even when the bio is off, which also creates the
                // subject labels. Its results are then zeroed so the hidden section adds nothing.
                double subjectWidth = this.GetSubjectSectionWidth();

                // hide this section if configured to do so
                if (_printSubjectBio == false)
                {
                    subjectHeight = 0;
                    subjectWidth = 0;
                }

                // The chart and print sections are measured and drawn unconditionally.
                double chartHeight = this.GetChartSectionHeight();
                double chartWidth = this.GetChartSectionWidth();
                double printHeight = this.GetPrintSectionHeight();
                double printWidth = this.GetPrintSectionWidth();

                // determine maximum width
                double requiredWidth = Math.Max(0, subjectWidth);
                // Width is the widest section, not the sum of the widths, because the sections are
                // stacked vertically.
                requiredWidth = Math.Max(requiredWidth, chartWidth);
                requiredWidth = Math.Max(requiredWidth, printWidth);

                // determine total height
                double requiredHeight = subjectHeight;
                // Heights add up. For example, sections of 131, 190 and 120 plus a 20-unit title
                // and an 18-unit subtitle give 479 before spacers and margins.
                requiredHeight += chartHeight;
                requiredHeight += printHeight;

                // account for document title and subtitile
                if (lblDocumentTitle != null)
                {
                    // The title and subtitle count only when they were built, and they can widen
                    // the block if they are longer than any section.
                    requiredHeight += lblDocumentTitle.Height;
                    requiredWidth = Math.Max(requiredWidth, lblDocumentTitle.Width);
                }
                if (lblDocumentSubtitle != null)
                {
                    requiredHeight += lblDocumentSubtitle.Height;
                    requiredWidth = Math.Max(requiredWidth, lblDocumentSubtitle.Width);
                }

                // account for hard-coded spacers
                requiredHeight += 80;

                // require margin measures
                requiredHeight += (Margin.Top + Margin.Bottom);
                // The default margin adds 20 to the width (5 left, 15 right) and 6 to the height.
                // Continuing the example, 479 + 80 + 6 = 565.
                requiredWidth += (Margin.Left + Margin.Right);

                // cache results
                _cachedRequiredSize = new Size(requiredWidth, requiredHeight);
                // The result stays cached until the next InvalidateMeasures, so repeated size
                // queries reuse it.
                _measuresAreValid = true;
            }
            return _cachedRequiredSize;
        }
        /// <summary>
        /// Takes a static snapshot of this element for printing.
        /// </summary>
        /// <param name="context">
        /// The <see cref="T:System.Windows.Media.DrawingContext"/> instance to
        /// use to generate content.
        /// </param>
        /// <param name="bounds">
        /// A <see cref="T:System.Windows.Rect"/> indicating the absolute space
        /// within <paramref name="context"/> that this element should use for
        /// generating output.
        /// </param>
        public void TakeSnapshot(DrawingContext context, Rect bounds)
        {
            // calculate core drawing measures
            double left = bounds.Left + Margin.Left;
            // cX is the width left after both side margins, clamped at zero, because a Rect with
            // negative width throws.
            double top = bounds.Top + Margin.Top;
            double cX = Math.Max(bounds.Width - Margin.Left - Margin.Right, 0);

            // keep track as content is rendered
            Point currentLocation = new Point(left, top);
            // The title and subtitle are drawn only when they exist, each advancing Y by its own
            // height.
            if (lblDocumentTitle != null)
            {
                context.DrawText(lblDocumentTitle, currentLocation);
                currentLocation.Y += lblDocumentTitle.Height;
            }
            if (lblDocumentSubtitle != null)
            {
                context.DrawText(lblDocumentSubtitle, currentLocation);
                currentLocation.Y += lblDocumentSubtitle.Height;
            }

            // generate content
            currentLocation.Y += 20; // hardcoding reduces issues generated by printing a particularly tall chart, which can sometimes spill onto a second page
            // Each section gets a rect that spans the full content width at its measured height,
            // and the rule under each heading spans that width. Nothing is clipped to bounds, so
            // content taller than bounds is still drawn.
            if (_printSubjectBio == true)
            {
                // section height is equal to cached content since these labels (and therefore trimmed text) are static
                double sectionHeight = this.GetSubjectSectionHeight();

                // generate content rect which spans the content-width and will make either one or two columns (for each title / key-value)
                var sectionBounds = new Rect(left, currentLocation.Y, cX, sectionHeight);
                GenerateSubjectInfoSection(context, sectionBounds);
                // A 20-unit gap separates sections, the same gap used above the first section.
                currentLocation.Y += sectionHeight + 20;
            }

            // section height is equal to cached content since these labels (and therefore trimmed text) are static
            double chartSectionHeight = this.GetChartSectionHeight();

            // generate content rect which spans the content-width and will make either one or two columns (for each title / key-value)
            var chartSectionBounds = new Rect(left, currentLocation.Y, cX, chartSectionHeight);
            GenerateChartInfoSection(context, chartSectionBounds);
            // Chart section height comes from the same cached measurement GetRequiredSize used, so
            // the print section starts exactly below the measured chart block.
            currentLocation.Y += chartSectionHeight + 20;

            // section height is equal to cached content since these labels (and therefore trimmed text) are static
            double printSectionHeight = this.GetPrintSectionHeight();

            // generate content rect which spans the content-width and will make either one or two columns (for each title / key-value)
            var printSectionBounds = new Rect(left, currentLocation.Y, cX, printSectionHeight);
            GeneratePrintInfoSection(context, printSectionBounds);

            currentLocation.Y += printSectionHeight;
        }

        #endregion

        /// <summary>
        /// Raised after every real data change with one of the cached argument objects. All
        /// measurements are invalidated before handlers run.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Helper Methods

        /// <summary>
        /// Clears every section's measurement flags and the total-size cache, so the next
        /// GetRequiredSize remeasures everything. Labels and values themselves are not rebuilt.
        /// </summary>
        private void InvalidateMeasures()
        {
            InvalidatedSubjectSectionMeasurements();
            InvalidatedChartSectionMeasurements();
            InvalidatedPrintSectionMeasurements();
            _measuresAreValid = false;
        }
        /// <summary>
        /// Invalidation comes first, so a handler that calls GetRequiredSize sees fresh sizes. The
        /// handler is copied to a local, so an unsubscribe between the null test and the call
        /// cannot lead to a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(PropertyChangedEventArgs pcea)
        {
            InvalidateMeasures();
            var evt = this.PropertyChanged;
            if (evt != null)
                evt.Invoke(this, pcea);
        }
        /// <summary>
        /// Draws one row. The label goes at location and the value at location.X + first column
        /// width + 5, or the placeholder if the value is null; Y then drops by the taller of the
        /// two. X is left at the value column, so callers reset it. For example, X 10 and column
        /// width 62 put the value at 77.
        /// </summary>
        private void RenderTwoColumnText(FormattedText label, FormattedText text, DrawingContext dc, ref Point location, double firstColumnWidth)
        {
            double currentLineHeight = 0;

            // draw label in left column
            dc.DrawText(label, location);
            
            // use an "N/A" label if required
            location.X += (firstColumnWidth + 5);
            // The placeholder is a non-blank string, so GetNAText returns a text and the row
            // always shows something in the value column.
            if (text == null)
                text = this.GetNAText();

            // draw text
            if (text != null)
            {
                dc.DrawText(text, location);
                currentLineHeight = text.Height;
            }

            // use the more tall of these two elements
            location.Y += Math.Max(label.Height, currentLineHeight);
        }

        #endregion

        #region Helper UI Members

        /// <summary>
        /// Creates one black 1-unit pen on first use and freezes it. A frozen pen cannot be
        /// modified, so every rule line shares it.
        /// </summary>
        private Pen GetPen()
        {
            if (_pen == null)
            {
                _pen = new Pen(Brushes.Black, 1d);
                _pen.Freeze();
            }
            return _pen;
        }
        /// <summary>
        /// The placeholder is fixed at 11pt, black and italic, regardless of TextSize or TextBrush.
        /// </summary>
        private FormattedText GetNAText()
        {
            if (_naTxt == null)
            {
                _naTxt = MakeText("--", 11);
                _naTxt.SetFontStyle(FontStyles.Italic);
            }
            return _naTxt;
        }

        #endregion

        #region Static Utility Methods

        /// <summary>
        /// Central text factory. Null, empty or whitespace input returns null, which is how every
        /// optional value becomes a missing row. Output uses Tahoma, the current UI culture and
        /// left-to-right flow, so callers that style the result check for null first.
        /// </summary>
        private static FormattedText MakeText(string text, double emSize, Brush brush)
        {
            // autotrim whitespace... simplifies measurement
            if (string.IsNullOrWhiteSpace(text))
                return null;

            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, brush);
        }
        /// <summary>
        /// Black-brush overload, used for the placeholder text.
        /// </summary>
        private static FormattedText MakeText(string text, double emSize)
        {
            return MakeText(text, emSize, Brushes.Black);
        }
        /// <summary>
        /// Wraps the color in a new SolidColorBrush and freezes it before delegating to the brush
        /// overload.
        /// </summary>
        private static FormattedText MakeText(string text, double emSize, Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return MakeText(text, emSize, brush);
        }

        #endregion
    }
}
