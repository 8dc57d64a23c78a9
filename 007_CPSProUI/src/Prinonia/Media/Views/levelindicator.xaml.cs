using System;
using System.Windows;
using System.Windows.Controls;

namespace Prinonia.Media.Views
{
    /// <summary>
    /// Interaction logic for LevelIndicator.xaml
    /// </summary>
    public partial class LevelIndicator : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Dependency property AverageLevelPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey AverageLevelPropertyKey = DependencyProperty.RegisterReadOnly("AverageLevel", typeof(double), typeof(LevelIndicator), new PropertyMetadata(0d));

        /// <summary>
        /// Dependency property AverageLevelProperty
        /// </summary>
        public static readonly DependencyProperty AverageLevelProperty = AverageLevelPropertyKey.DependencyProperty;

        /// <summary>
        /// Dependency property PeakLevelPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey PeakLevelPropertyKey = DependencyProperty.RegisterReadOnly("PeakLevel", typeof(double), typeof(LevelIndicator), new PropertyMetadata(0d));

        /// <summary>
        /// Dependency property PeakLevelProperty
        /// </summary>
        public static readonly DependencyProperty PeakLevelProperty = PeakLevelPropertyKey.DependencyProperty;

        /// <summary>
        /// Dependency property IsClippingDetectedPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey IsClippingDetectedPropertyKey = DependencyProperty.RegisterReadOnly("IsClippingDetected", typeof(bool), typeof(LevelIndicator), new PropertyMetadata(false));

        /// <summary>
        /// Dependency property IsClippingDetectedProperty
        /// </summary>
        public static readonly DependencyProperty IsClippingDetectedProperty = IsClippingDetectedPropertyKey.DependencyProperty;
        

        /// <summary>
        /// Dependency property IsRecordingPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey IsRecordingPropertyKey = DependencyProperty.RegisterReadOnly("IsRecording", typeof(bool), typeof(LevelIndicator), new PropertyMetadata(false));

        /// <summary>
        /// Dependency property IsRecordingProperty
        /// </summary>
        public static readonly DependencyProperty IsRecordingProperty = IsRecordingPropertyKey.DependencyProperty;

        #endregion Dependency Properties

        /// <summary>
        /// Default constructor
        /// </summary>
        public LevelIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Square-root of the average level of the signal from 0 to 100
        /// </summary>
        public double AverageLevel
        {
            // Read-only dependency property: outside code can bind to it but only UpdateStatus can
            // change it, through the private key.
            get { return (double)GetValue(AverageLevelProperty); }
            private set { SetValue(AverageLevelPropertyKey, value); }
        }

        /// <summary>
        /// Square-root of the peak level of the signal from 0 to 100
        /// </summary>
        public double PeakLevel
        {
            get { return (double)GetValue(PeakLevelProperty); }
            private set { SetValue(PeakLevelPropertyKey, value); }
        }

        /// <summary>
        /// Indicates whether or not the signal is clipping
        /// </summary>
        public bool IsClippingDetected
        {
            get { return (bool)GetValue(IsClippingDetectedProperty); }
            private set { SetValue(IsClippingDetectedPropertyKey, value); }
        }

        /// <summary>
        /// Indicates whether or not the level indicator is actively receiving input
        /// </summary>
        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            private set { SetValue(IsRecordingPropertyKey, value); }
        }

        /// <summary>
        /// Updates the status of the level indicator
        /// </summary>
        /// <param name="isRecording">Indicates whether the audio subsystem is recording data</param>
        /// <param name="avgLevel">Average level measured by the audio subsystem</param>
        /// <param name="pkLevel">Peak level measured by the audio subsystem</param>
        /// <param name="clippingDetected">Indicates whether or not clipping has been detected</param>
        public void UpdateStatus(bool isRecording, double avgLevel, double pkLevel, bool clippingDetected)
        {
            // The audio subsystem may call this from a capture thread; dependency properties can
            // only be set on the owning dispatcher thread, so such calls are re-posted there and
            // return at once.
            if (!this.Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the update without blocking the caller, so a busy UI thread
                // never stalls audio capture; updates arrive in the order they were posted.
                this.Dispatcher.BeginInvoke(new Action<bool, double, double, bool>(UpdateStatus), isRecording, avgLevel, pkLevel, clippingDetected);
                return;
            }

            // Values are stored as given with no clamping, so callers are expected to pass levels
            // already limited to 0 to 100.
            this.IsRecording = isRecording;
            this.AverageLevel = avgLevel;
            this.PeakLevel = pkLevel;
            this.IsClippingDetected = clippingDetected;
        }
    }
}
