/*
 * Defines the contract between chart control code and a WPF chart view. IViewChart holds lists of
 * view questions, channels and annotations. Its Add methods take model objects and return their
 * view counterparts. It also drives recording, playback, zoom, pan and selection, and raises
 * events when the selection or the highlighted channel changes. IChartRecordingProvider is the
 * callback side: it receives calibration, device, recording and live reading notifications. The
 * enums report channel setup errors and name collection channel types as bit flags that can be
 * combined.
 */
namespace CPSProUI.ChartController
{
    using CPSCore.CPS;
    using Prinonia.Core;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using WpfChart;

    /// <summary>
    /// Reported through IChartRecordingProvider.OnChannelConfigurationError together with the
    /// channel name.
    /// </summary>
    public enum ChannelConfigError
    {
        NoAreaEnabled,
    }

    /// <summary>
    /// Each member except None is a distinct power of two, so a set of channels is their bitwise
    /// OR. For example, SubjectVoice | ExaminerVoice is 3, and None (0) means no channel is set.
    /// </summary>
    [Flags]
    public enum CollectChannelTypes
    {
        None = 0,
        SubjectVoice = 1,
        ExaminerVoice = 2,
        AbdominalRespirationPneumatic = 4,
        AbdominalRespirationPiezo = 8,
        ThoracicRespirationPneumatic = 16,
        ThoracicRespirationPiezo = 32,
        Aux1 = 64,
        Aux2_Undefined = 128,
        ActivityMonitor = 256,
        SkinResistance = 512,
        Plethysmograph = 1024,
        SkinConductance = 2048,
        FingerCuff = 4096,
        BloodPressure = 8192,
        Aux2_SeatMotionSensor = 16384,
        Aux2_FootMotionSensor = 32768,
        Aux2_ArmMotionSensor = 65536,
        Aux2_ActivityHub = 131072,
    }

    /// <summary>
    /// Callbacks fall into four groups: calibration start and end, device connect and disconnect,
    /// recording start, stop and channel added, and live pressure, pulse and EDA readings. The last
    /// two methods report channel setup problems.
    /// </summary>
    public interface IChartRecordingProvider
    {
        void OnCalibrationStarted();

        void OnCalibrationEnded(CalibrationData data);

        void OnDeviceConnected();

        void OnDeviceDisconnected();

        void OnRecordingStarted();

        void OnRecordingStopped(bool aborted);

        void OnChannelAdded(IViewChannel channel);

        void OnPressureUpdate(double pressure);

        void OnPulseRateUpdate(double pulse);

        void OnEDAUpdateResistance(double resistanceValue);

        void OnEDAUpdateConductance(double conductanceValue);

        /// <summary>
        /// Passes both area sets so the receiver can compare what was selected against what the
        /// channel allows.
        /// </summary>
        void OnIncompatibleChannelAreas(string channel, ISet<string> areasSelected, ISet<string> areasAllowed);

        void OnChannelConfigurationError(string channel, ChannelConfigError configError);
    }

    public interface IViewAnnotation
    {
        Point Location { get; set; }

        string Annotation { get; set; }

        IAnnotationTarget AnnotationTarget { get; set; }
    }

    public interface IViewChannel
    {
        IList<Point> Points { get; }

        /// <summary>
        /// Offset and gain are read and written per channel.
        /// IViewChart.ResetAllChannelsGainsAndOffsets and ForceRecenterAllChannels act on all
        /// channels at once.
        /// </summary>
        double SignalOffset { get; set; }

        double SignalGain { get; set; }

        int Index { get; }

        string Moniker { get; set; }

        string SignalDescriptor { get; }

        string OptimizationMode { get; set; }

        bool ShowBaselineWithScoreWindows { get; set; }

        bool ToggleBaselineDisplayMode { get; set; }

        bool IsVisible { get; set; }

        bool IsSelected { get; set; }

        /// <summary>
        /// The append flag allows adding to an existing selection instead of replacing it.
        /// </summary>
        void Select(bool append);

        bool IsDigital { get; set; }

        void InitializeSourceData();

        void Reset();

        bool DetrendOnSave { get; set; }

        bool ActiveFormattingOnSave { get; set; }

        TimeRange ActiveTimeRegion { get; set; }

        void Uninitialize();
    }

    /// <summary>
    /// The view side of a chart. Selection holds the current channel and range, SetSelection
    /// changes it, and the four events report selection and highlight changes to listeners.
    /// </summary>
    public interface IViewChart
    {
        IList<IViewQuestion> Questions { get; }

        IList<IViewChannel> Channels { get; }

        IList<IViewAnnotation> Annotations { get; }

        IViewQuestion ActiveQuestion { get; }

        IViewChannel HighlightedChannel { get; set; }

        IViewSelection Selection { get; }

        void SetSelection(IViewChannel channel);

        //Set the selection of the chart. start and end are in interation units
        void SetSelection(IViewChannel channel, int selectionStart, int selectionEnd);

        //Set whether the chart is a simultion or not.
        bool IsSimulation { get; set; }

        bool IsGridVisible { get; set; }

        //Indicates that Optimization has been implemented on certain channels
        bool OptimizationEnabled { get; }

        void ClearQuestions();

        IViewQuestion AddQuestion(Question question);

        void ClearAnnotations();

        /// <summary>
        /// computeYOffset lets the caller choose whether the annotation's vertical position is
        /// computed when it is added.
        /// </summary>
        IViewAnnotation AddAnnotation(Annotation annotation, bool computeYOffset);

        void ClearChannels();

        IViewChannel AddChannel(Channel channel);

        double Frequency { get; set; }

        void StartRecording();

        void StopRecording();

        void SetStartOfChartRecording(double timeOffset);

        void StartPlaying();

        void StopPlaying();

        int PlayPosition { get; set; }

        void UpdatePressure(double pressure);

        void UpdatePulseRate(double rate);

        void UpdateEDAResistance(double edaResistanceValue);

        void UpdateEDAConductance(double edaConductanceValue);

        void ZoomIn();

        void ZoomOut();

        void ZoomReset();

        double ZoomLevel { get; set; }

        void Pan(int delta);

        void ForceRecenterAllChannels(); // Move all channels to middle of screen.

        void ResetAllChannelsGainsAndOffsets();

        void Reset();

        void SetOffset(double offset);

        void RequestScrollIntoView(Point point);

        IViewChannel GetChannel(int index);

        /// <summary>
        /// Converts a point in screen coordinates into chart data coordinates.
        /// </summary>
        Point ScreenPointToDataPoint(Point point);

        void ShowSpinners(bool show);

        bool ShowUserMeasurements { get; set; }

        bool ShowScoreWindows { get; set; }

        // Configures whether this is a chart db format
        bool IsFnCheckChart { get; set; }

        // Will only save usersetting and not any analysis data
        void SaveModel();

        event EventHandler SelectionChanged;

        event EventHandler SelectionStarted;

        event EventHandler SelectionEnded;

        event EventHandler ChannelHighlightChanged;
    }

    /// <summary>
    /// Pairs a rendered visual with the model object it shows. The pair is disposable, so its owner
    /// must dispose it when the element is removed.
    /// </summary>
    public interface IViewElement<TVisual, TModel> : IDisposable
    {
        TVisual Visual { get; }

        TModel Model { get; }
    }

    public interface IViewQuestion
    {
        double TimeOnset { get; set; }

        double TimeOffset { get; set; }

        double TimeAnswer { get; set; }

        int Answer { get; set; }

        bool HasAnswer { get; set; }

        MarkerProperties ScoreWindowMarker { get; set; }

        bool HasScoreWindowMarker { get; }

        MarkerProperties EdaOffsetMarker { get; set; }

        bool HasEdaOffsetMarker { get; }

        string Label { get; set; }

        string Text { get; set; }
    }

    /// <summary>
    /// Each end of the window is exposed both as a time and as a sample index. Min and Max are the
    /// only settable members.
    /// </summary>
    public interface IViewScoreWindow
    {
        int StartTime { get; }

        int StartIndex { get; }

        int EndTime { get; }

        int EndIndex { get; }

        double Min { get; set; }

        double Max { get; set; }
    }

    /// <summary>
    /// Read-only snapshot of what SetSelection set: one channel plus start and end positions.
    /// </summary>
    public interface IViewSelection
    {
        IViewChannel Channel { get; }

        int Start { get; }

        int End { get; }
    }
}
