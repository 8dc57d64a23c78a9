using CPSProUI.EventArguments;
using NAudio.Wave;
using NAudio.WindowsMediaFormat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Prinonia.AudioRecording
{
    /// <summary>
    /// This view model provides basic audio recording functionality.
    /// </summary>
    /// <remarks>
    /// An application that uses this view model should define events when recording begins and ends. The app should disable
    /// the log playback functionality when the recording subsystem is receiving audio input because
    /// the audio playback device will otherwise pick up the audio being played back. The view model disables its
    /// own playback functionality because we don't want the operator to hear anything during the recording process.
    /// </remarks>
    public class AudioRecorderViewModel : DependencyObject
    {                
        #region Dependency properties

        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(AudioRecordingDeviceInfo), typeof(AudioRecorderViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedCodecProperty = DependencyProperty.Register("SelectedCodec", typeof(AudioRecordingCodecInfo), typeof(AudioRecorderViewModel), new PropertyMetadata(null));
        
        private static readonly DependencyPropertyKey AverageLevelPropertyKey = DependencyProperty.RegisterReadOnly("AverageLevel", typeof(double), typeof(AudioRecorderViewModel), new PropertyMetadata(0d));
        public static readonly DependencyProperty AverageLevelProperty = AverageLevelPropertyKey.DependencyProperty;
        
        private static readonly DependencyPropertyKey PeakLevelPropertyKey = DependencyProperty.RegisterReadOnly("PeakLevel", typeof(double), typeof(AudioRecorderViewModel), new PropertyMetadata(0d));
        public static readonly DependencyProperty PeakLevelProperty = PeakLevelPropertyKey.DependencyProperty;
        
        public static readonly DependencyProperty RecordingGainProperty = DependencyProperty.Register("RecordingGain", typeof(double), typeof(AudioRecorderViewModel), new PropertyMetadata(1d));
        
        private static readonly DependencyPropertyKey IsClippingDetectedPropertyKey = DependencyProperty.RegisterReadOnly("IsClippingDetected", typeof(bool), typeof(AudioRecorderViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsClippingDetectedProperty = IsClippingDetectedPropertyKey.DependencyProperty;
        
        private static readonly DependencyPropertyKey IsRecordingPropertyKey = DependencyProperty.RegisterReadOnly("IsRecording", typeof(bool), typeof(AudioRecorderViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsRecordingProperty = IsRecordingPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsReadyPropertyKey = DependencyProperty.RegisterReadOnly("IsReady", typeof(bool), typeof(AudioRecorderViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsReadyProperty = IsReadyPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey StartTimePropertyKey = DependencyProperty.RegisterReadOnly("StartTime", typeof(DateTime), typeof(AudioRecorderViewModel), new PropertyMetadata(DateTime.MinValue));
        public static readonly DependencyProperty StartTimeProperty = StartTimePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey DurationPropertyKey = DependencyProperty.RegisterReadOnly("Duration", typeof(TimeSpan), typeof(AudioRecorderViewModel), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty DurationProperty = DurationPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey EstimatedFileSizePropertyKey = DependencyProperty.RegisterReadOnly("EstimatedFileSize", typeof(int), typeof(AudioRecorderViewModel), new PropertyMetadata(0));
        public static readonly DependencyProperty EstimatedFileSizeProperty = EstimatedFileSizePropertyKey.DependencyProperty;
        #endregion Dependency properties

        #region Collections
        /// <summary>
        /// A collection of available audio recording devices
        /// </summary>
        public ObservableCollection<AudioRecordingDeviceInfo> AvailableDevices { get; private set; }
        #endregion Collections

        #region Public properties
        /// <summary>
        /// The selected audio recording device
        /// </summary>
        public AudioRecordingDeviceInfo SelectedDevice
        {
            get { return (AudioRecordingDeviceInfo)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        /// <summary>
        /// The selected audio recording codec
        /// </summary>
        public AudioRecordingCodecInfo SelectedCodec
        {
            get { return (AudioRecordingCodecInfo)GetValue(SelectedCodecProperty); }
            set { SetValue(SelectedCodecProperty, value); }
        }

        /// <summary>
        /// Square-root of the average level of audio streaming through the device
        /// </summary>
        public double AverageLevel
        {
            get { return (double)GetValue(AverageLevelProperty); }
            private set { SetValue(AverageLevelPropertyKey, value); }
        }

        /// <summary>
        /// Square-root of the peak level of the audio streaming through the device
        /// </summary>
        public double PeakLevel
        {
            get { return (double)GetValue(PeakLevelProperty); }
            private set { SetValue(PeakLevelPropertyKey, value); }
        }

        /// <summary>
        /// Gain to be applied to the recording
        /// </summary>
        public double RecordingGain
        {
            get { return (double)GetValue(RecordingGainProperty); }
            set { SetValue(RecordingGainProperty, value); }
        }

        /// <summary>
        /// Indicates whether or not audio is currently clipping in the device
        /// </summary>
        /// <remarks>
        /// Audio clipping occurs if the wave signal from the device exceeds the tolerable/measureable 
        /// amplification range of the microphone. Clipping is indicated as a non-rounded shape in the 
        /// wave - rather than the audio wave being rounded like a sine wave, it would be jagged like a sawtooth. 
        /// Clipping will result in background noise to be picked-up in the recording along with the "hiss"
        /// heard in the audio while the audio is clipping.
        /// </remarks>
        public bool IsClippingDetected
        {
            get { return (bool)GetValue(IsClippingDetectedProperty); }
            private set { SetValue(IsClippingDetectedPropertyKey, value); }
        }

        /// <summary>
        /// Indicates whether or not the device is currently capturing audio
        /// </summary>
        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            private set { SetValue(IsRecordingPropertyKey, value); }
        }

        /// <summary>
        /// Indicates whether the audio recording module is ready to capture audio
        /// </summary>
        public bool IsReady
        {
            get { return (bool)GetValue(IsReadyProperty); }
            private set { SetValue(IsReadyPropertyKey, value); }
        }

        /// <summary>
        /// The file name to which audio will be saved
        /// </summary>
        private string _fileName;
        /// <summary>
        /// The file name to which audio will be saved
        /// </summary>
        /// <remarks>
        /// Cannot set this property while a recording is in progress
        /// </remarks>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (this.IsRecording)
                {
                    throw new InvalidOperationException("Cannot set the FileName while recording is in progress");
                }
                _fileName = value;
                // The start command's CanExecute depends on the file name, so bound buttons are
                // asked to re-query.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Recording info to be saved to the recording
        /// </summary>
        private AudioRecordingInfo _recordingInfo;
        /// <summary>
        /// Recording info to be saved to the recording
        /// </summary>
        /// <remarks>
        /// Cannot set this property while a recording is in progress
        /// </remarks>
        public AudioRecordingInfo RecordingInfo
        {
            get { return _recordingInfo; }
            set
            {
                if (this.IsRecording)
                {
                    throw new InvalidOperationException("Cannot set the RecordingInfo while recording is in progress");
                }
                _recordingInfo = value;
            }
        }

        /// <summary>
        /// Date/time at which the recording started
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimePropertyKey, value); }
        }

        /// <summary>
        /// The length of the recording
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            private set { SetValue(DurationPropertyKey, value); }
        }

        /// <summary>
        /// Estimated size (in bytes) of the audio file
        /// </summary>
        public int EstimatedFileSize
        {
            get { return (int)GetValue(EstimatedFileSizeProperty); }
            private set { SetValue(EstimatedFileSizePropertyKey, value); }
        }

        /// <summary>
        /// Indicates whether or not to simultaneously play back the audio being recorded
        /// </summary>
        /// <remarks>
        /// Playback of the audio may lead to feedback and echoing of the audio, so this 
        /// feature defaults to false
        /// </remarks>
        public bool EnableAudioPlayback { get; set; } = false;

        #endregion Public properties

        #region Commands
        /// <summary>
        /// Command to stop the recording
        /// </summary>
        private AudioRecorderCommand _stopRecordingCommand;
        /// <summary>
        /// Command to stop the recording
        /// </summary>
        public AudioRecorderCommand StopRecordingCommand
        {
            get
            {
                if (_stopRecordingCommand == null)
                {
                    _stopRecordingCommand = new AudioRecorderCommand(StopRecording, CanStopRecording);
                }

                return _stopRecordingCommand;
            }
        }

        /// <summary>
        /// Indicates whether the StopRecordingCommand can be executed
        /// </summary>
        /// <returns></returns>
        private bool CanStopRecording()
        {
            if (!this.IsRecording)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Command to start recording
        /// </summary>
        private AudioRecorderCommand _startRecordingCommand;
        /// <summary>
        /// Command to start recording
        /// </summary>
        public AudioRecorderCommand StartRecordingCommand
        {
            get
            {
                if (_startRecordingCommand == null)
                {
                    _startRecordingCommand = new AudioRecorderCommand(StartRecording, CanStartRecording);
                }

                return _startRecordingCommand;
            }
        }

        /// <summary>
        /// Indicates whether the StartRecordingCommand can be executed
        /// </summary>
        /// <returns></returns>
        private bool CanStartRecording()
        {
            if (this._fileName == null || this.IsRecording)
            {
                return false;
            }

            // make sure the parent directory exists
            string fldr = System.IO.Path.GetDirectoryName(this._fileName);
            // A bare file name has no directory part and is allowed; it is created relative to the
            // current directory.
            if (fldr == null || fldr == string.Empty || Directory.Exists(fldr))
            {
                return true;
            }

            // directory doesn't exist, so we can't save there
            return false;
        }
        #endregion Commands

        #region Events

        /// <summary>
        /// Raised before recording starts
        /// </summary>
        public event EventHandler<EventArgs> BeforeRecordingStarted;
        /// <summary>
        /// Raised when recording has started
        /// </summary>
        public event EventHandler<EventArgs> RecordingStarted;
        /// <summary>
        /// Raised before recording is stopped
        /// </summary>
        public event EventHandler<EventArgs> BeforeRecordingStopped;
        /// <summary>
        /// Raised when recording has stopped
        /// </summary>
        public event EventHandler<EventArgs> RecordingStopped;
        /// <summary>
        /// Raised when the audio recording hardware encountered an error
        /// </summary>
        public event EventHandler<ExceptionEventArgs> RecordingError;
        #endregion Events

        #region Event raisers
        /// <summary>
        /// Raises the BeforeRecordingStarted event
        /// </summary>
        public virtual void OnBeforeRecordingStarted()
        {
            if (this.BeforeRecordingStarted != null)
            {
                BeforeRecordingStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the RecordingStarted event
        /// </summary>
        public virtual void OnRecordingStarted()
        {
            if (this.RecordingStarted != null)
            {
                RecordingStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the BeforeRecordingStopped event
        /// </summary>
        public virtual void OnBeforeRecordingStopped()
        {
            if (this.BeforeRecordingStopped != null)
            {
                BeforeRecordingStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the RecordingStopped event
        /// </summary>
        public virtual void OnRecordingStopped()
        {
            if (this.RecordingStopped != null)
            {
                RecordingStopped(this, EventArgs.Empty);
            }
        }        
        #endregion Event raisers

        /// <summary>
        /// Default constructor; initializes the list of available devices
        /// and sets Is Ready status
        /// </summary>
        public AudioRecorderViewModel()
        {
            // populate the list of devices
            this.AvailableDevices = new ObservableCollection<AudioRecordingDeviceInfo>();

            // add the default device first
            AudioRecordingDeviceInfo defaultRecorder = new AudioRecordingDeviceInfo("<DEFAULT>", 2, true);
            // The placeholder entry goes first so it is index 0 and the default selection;
            // StartRecording recognises it by this exact name.
            this.AvailableDevices.Add(defaultRecorder);

            int deviceCount = WaveIn.DeviceCount;
            for (int i = 0; i < deviceCount; i++)
            {
                // Device numbers are the WaveIn indices, so list position i+1 matches device i
                // only while the device set stays unchanged.
                WaveInCapabilities capabilities = WaveIn.GetCapabilities(i);
                this.AvailableDevices.Add(new AudioRecordingDeviceInfo(capabilities.ProductName, capabilities.Channels, false));
            }

            // select the default device
            this.SelectedDevice = defaultRecorder;
            this.IsReady = true;
        }

        #region Recording
        /// <summary>
        /// The buffered provider that feeds the audio playback
        /// </summary>
        private BufferedWaveProvider bwp;
        /// <summary>
        /// The instance of the audio capturing interface
        /// </summary>
        private WaveIn waveIn;
        /// <summary>
        /// The target file stream that will hold the recording in WMA format
        /// </summary>
        private FileStream _targetFileStream;
        /// <summary>
        /// The instance of our WMA recorder
        /// </summary>
        private WmaWriter _wmaWriter;
        /// <summary>
        /// The wave out instance for audio playback
        /// </summary>
        private WaveOut waveOut;

        /// <summary>
        /// Start recording
        /// </summary>
        public void StartRecording()
        {
            if (!this.IsRecording)
            {
                OnBeforeRecordingStarted();
                try
                {
                    // set the start time and reset the duration
                    this.StartTime = DateTime.Now;
                    this.Duration = TimeSpan.Zero;

                    // make sure the codec has been set
                    if (this.SelectedCodec == null)
                    {
                        throw new InvalidOperationException("Cannot start recording - audio codec not selected!");
                    }

                    // start with the recording instance
                    this.waveIn = new WaveIn();
                    // The device is matched by product name, case-insensitively; if none matches,
                    // DeviceNumber keeps the WaveIn default.
                    if (this.SelectedDevice != null && this.SelectedDevice.DeviceName != "<DEFAULT>")
                    {
                        // look it up
                        for (int n = 0; n < WaveIn.DeviceCount; n++)
                        {
                            WaveInCapabilities caps = WaveIn.GetCapabilities(n);
                            if (string.Compare(this.SelectedDevice.DeviceName, caps.ProductName, true) == 0)
                            {
                                waveIn.DeviceNumber = n;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // -1 asks WaveIn to use the system's mapped default input device.
                        waveIn.DeviceNumber = -1;
                    }

                    // Checked after device lookup but before any file is created, so no empty file
                    // is left behind when there are no devices.
                    if (WaveIn.DeviceCount <= 0)
                    {
                        throw new InvalidOperationException("Cannot start recording - no audio recording device detected!");
                    }

                    waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    waveIn.RecordingStopped += new EventHandler<StoppedEventArgs>(waveIn_RecordingStopped);
                    // The capture format follows the codec's nominal kHz, always 16-bit mono; 11
                    // and 22 map to 11025 and 22050 Hz, and any other value falls through to the
                    // last branch.
                    if (this.SelectedCodec.KHz == 8)
                    { 
                        this.waveIn.WaveFormat = new WaveFormat(8000, 16, 1);
                    }
                    else if (this.SelectedCodec.KHz == 11)
                    { 
                        this.waveIn.WaveFormat = new WaveFormat(11025, 16, 1);
                    }
                    else if (this.SelectedCodec.KHz == 16)
                    {
                        this.waveIn.WaveFormat = new WaveFormat(16000, 16, 1);
                    }
                    else if (this.SelectedCodec.KHz == 22)
                    { 
                        this.waveIn.WaveFormat = new WaveFormat(22050, 16, 1);
                    }
                    else
                    {
                        this.waveIn.WaveFormat = new WaveFormat(44100, 16, 1);
                    }

                    // create the target file
                    _targetFileStream = File.Create(this.FileName);

                    // create the WMA writer
                    IWMProfile profile = this.SelectedCodec.GetCodecFormatObject().GetProfile();
                    // A default info object is created so the metadata below and the Duration
                    // written on stop always have a target.
                    if (this.RecordingInfo == null)
                    {
                        this.RecordingInfo = new AudioRecordingInfo();
                    }
                    // add the file attributes
                    List<WM_Attr> attributes = new List<WM_Attr>();
                    attributes.Add(new WM_Attr("DateEncoded", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, DateTimeOffset.Now.ToString()));
                    this.RecordingInfo.DateEncoded = DateTimeOffset.Now;
                    if (!string.IsNullOrWhiteSpace(this.RecordingInfo.Title))
                    {
                        attributes.Add(new WM_Attr("Title", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.Title));
                    }
                    if (!string.IsNullOrWhiteSpace(this.RecordingInfo.SubTitle))
                    {
                        attributes.Add(new WM_Attr("SubTitle", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.SubTitle));
                    }
                    if (!string.IsNullOrWhiteSpace(this.RecordingInfo.Author))
                    {
                        attributes.Add(new WM_Attr("Author", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.Author));
                    }
                    if (!string.IsNullOrWhiteSpace(this.RecordingInfo.Comment))
                    {
                        attributes.Add(new WM_Attr("Comment", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.Comment));
                    }
                    if (!string.IsNullOrWhiteSpace(this.RecordingInfo.Album))
                    {
                        attributes.Add(new WM_Attr("Album", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.Album));
                    }
                    string encodedBy = "";
                    // Failing to read the product name or version only leaves EncodedBy shorter;
                    // it never stops the recording.
                    try
                    {
                        Assembly asm = typeof(CPSProUI.App).Assembly;
                        object[] attr = asm.GetCustomAttributes(true);
                        foreach (var attribute in attr)
                        {
                            if (attribute is AssemblyProductAttribute)
                            {
                                encodedBy = ((AssemblyProductAttribute)attribute).Product;
                                break;
                            }
                        }
                        encodedBy = encodedBy + " v" + asm.GetName().Version?.ToString();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        this.RecordingInfo.EncodedBy = encodedBy;
                    }
                    attributes.Add(new WM_Attr("EncodedBy", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.RecordingInfo.EncodedBy));
                    // The writer uses the same format given to WaveIn, so captured bytes can be
                    // written directly without conversion.
                    this._wmaWriter = new WmaWriter(this._targetFileStream, this.waveIn.WaveFormat, profile, attributes.ToArray());

                    // set up the WaveOut instance for audio playback
                    this.waveOut = new WaveOut();
                    this.waveOut.DesiredLatency = 200;

                    this.bwp = new BufferedWaveProvider(this.waveIn.WaveFormat);
                    // With overflow discarded, a stalled playback device drops audio instead of
                    // throwing during capture.
                    this.bwp.DiscardOnBufferOverflow = true;

                    VolumeWaveProvider16 volumeWaveProvider16 = new VolumeWaveProvider16(this.bwp);
                    volumeWaveProvider16.Volume = 1.0f;

                    this.waveOut.Init(volumeWaveProvider16);

                    // start recording
                    this.waveIn.StartRecording();
                    this.IsRecording = true;
                    this.waveOut.Play();
                }
                catch (Exception ex)
                {
                    // Any failure in setup is reported through RecordingError and not rethrown;
                    // IsRecording then stays false.
                    if (this.RecordingError != null)
                    {
                        this.RecordingError(this, new ExceptionEventArgs(ex));
                    }
                }
                finally
                {
                    CommandManager.InvalidateRequerySuggested();
                    // Raised even when setup failed, so listeners must check IsRecording rather
                    // than assume recording began.
                    OnRecordingStarted();
                }
            }
        }

        /// <summary>
        /// Stop recording, if being performed
        /// </summary>
        public void StopRecording()
        {
            if (this.IsRecording)
            {
                OnBeforeRecordingStopped();
                // Stopping is asynchronous; cleanup and the RecordingStopped event happen in
                // waveIn_RecordingStopped.
                this.waveIn.StopRecording();
                this.waveOut.Stop();
            }
        }

        /// <summary>
        /// Raised when recording is stopped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void waveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            // Runs when WaveIn reports it has stopped, either from StopRecording or after a write
            // error.
            try
            {
                AverageLevel = 0;
                PeakLevel = 0;
                IsClippingDetected = false;
                this.RecordingInfo.Duration = this.Duration;
                if (this._targetFileStream != null)
                {
                    this._targetFileStream.Flush();
                }
                if (this._wmaWriter != null)
                {
                    // Disposing the writer finishes the WMA file; the stream reference is then
                    // dropped so the next recording creates a new one.
                    this._wmaWriter.Dispose();
                    this._wmaWriter = null;
                }
                this._targetFileStream = null;
                if (this.waveOut != null)
                {
                    this.waveOut.Dispose();
                    this.waveOut = null;
                }
                if (this.waveIn != null)
                {
                    this.waveIn.Dispose();
                    this.waveIn = null;
                }
            }
            catch (Exception ex)
            {
                if (RecordingError != null)
                {
                    RecordingError.Invoke(this, new ExceptionEventArgs(ex));
                }
            }
            finally
            {
                // Cleared in finally so the recorder can start again even if finalising the file
                // failed.
                this.IsRecording = false;
                CommandManager.InvalidateRequerySuggested();
                OnRecordingStopped();
            }
        }

        /// <summary>
        /// Called when waveIn has collected a block of audio data to be processed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            int max = int.MinValue;
            int count = 0;
            double sum = 0;
            // Samples are 16-bit little-endian; stopping at BytesRecorded - 1 skips a trailing odd
            // byte.
            for (int index = 0; index < e.BytesRecorded - 1; index += 2)
            {
                short vol = (short)((e.Buffer[index + 1] << 8) | e.Buffer[index + 0]);
                double normVol = vol / ((double)Int16.MaxValue);
                // apply recording gain - ensuring we don't overflow the short value
                normVol = Math.Max(-1d, Math.Min(1d, normVol * this.RecordingGain));
                vol = (short)(normVol * Int16.MaxValue);
                // Gain is written back into the buffer, so playback and the WMA file both get the
                // gained audio.
                e.Buffer[index + 1] = (byte)((vol & 0xFF00) >> 8);
                e.Buffer[index + 0] = (byte)(vol & 0x00FF);

                sum += Math.Abs(normVol);
                count++;
                // Levels are percentages: a normalised 0.42 gives 42, and clipping is flagged
                // above 95.
                int level = (int)Math.Abs(normVol * 100);
                if (max < level)
                {
                    max = level;
                }
            }
            // If the buffer holds no full sample, count is 0 and the double division gives NaN or
            // infinity before the int cast.
            int avg = (int)(sum * 100 / count);

            // This handler runs on the capture thread, so dependency properties are updated
            // through the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // flag clipping if level is maxing-out
                if (max > 95)
                {
                    this.IsClippingDetected = true;
                }
                else if (this.IsClippingDetected)
                {
                    this.IsClippingDetected = false;
                }

                // report the new average and peak values
                this.AverageLevel = Math.Min(avg, 100);
                this.PeakLevel = Math.Min(max, 100);

                // increment the Duration
                this.Duration = TimeSpan.FromSeconds((int)(DateTime.Now - this.StartTime).TotalSeconds);
                // update the estimated file size
                this.EstimatedFileSize = (int)(((double)this.SelectedCodec.KBps * this.Duration.TotalSeconds * 1024) / 8.0);
            })
            );

            // write to the buffered wave provider
            try
            {
                if (this.bwp != null && this.EnableAudioPlayback)
                {
                    this.bwp.AddSamples(e.Buffer, 0, e.BytesRecorded);
                }
            }
            catch
            {
                // do nothing
            }

            // save raw stream data to WMA writer if not null
            try
            {
                if (this._wmaWriter != null)
                {
                    this._wmaWriter.Write(e.Buffer, 0, e.BytesRecorded);
                }
            }
            catch (Exception ex)
            {
                // make sure we are no longer recording
                this.waveIn.StopRecording();

                if (this.RecordingError != null)
                {
                    this.RecordingError(this, new ExceptionEventArgs(ex));
                }
            }
        }
        #endregion Recording
    }
}
