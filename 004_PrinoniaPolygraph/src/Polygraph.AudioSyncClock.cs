/*
 * Turns live stereo audio capture into a reference clock, so elapsed time comes from the count of
 * captured sample frames and not from a system timer. The constructor starts recording on the
 * input device only if one exists. Each DataAvailable callback adds frames to a shared counter,
 * which the time properties divide by 44100. Dispose stops recording, and the RecordingStopped
 * handler then detaches the handlers and disposes the capture.
 */
using NAudio.Wave;
using NLog;
using System;
using System.Threading;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph
{
	public class AudioRefClock : IRefClock, IDisposable
	{
		private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
		private readonly WaveInEvent _sourceStream;
		private long _totalSamples;
		private readonly string _name;

		public AudioRefClock()
		{
			// The name should be unique, as an instance may be shared across multiple VPS instances (in case of multiple replays)
			_name = "AUDIO-TIMER-" + GetHashCode().ToString("X8").Substring(4, 4);
			
			// We need an audio source that we can use as a clock
			if(WaveIn.DeviceCount > 0)
			{
				_sourceStream = new WaveInEvent();
				_sourceStream.BufferMilliseconds = 100;
				_sourceStream.NumberOfBuffers = 2;
				_sourceStream.WaveFormat = new WaveFormat(44100, 2);

				_sourceStream.DataAvailable += waveSource_DataAvailable;
				_sourceStream.RecordingStopped += waveSource_RecordingStopped;
				
				// Start recording
				_sourceStream.StartRecording();

				logger.Info("Wave format: {0} bits/sample ({1} samples / second) => {2} bytes/sec", _sourceStream.WaveFormat.BitsPerSample, _sourceStream.WaveFormat.SampleRate, _sourceStream.WaveFormat.AverageBytesPerSecond);
			}
            else
			{
				logger.Error("No audio input device available to use as a reference clock!");
			}
		}

		private void Init()
		{

		}

		public TimeSpan ElapsedTime
		{
			get 
			{ 
				// With no input device the counter stays at zero, so the time stays zero; 88200
				// frames give 2 seconds.
				return TimeSpan.FromSeconds(_totalSamples / 44100.0);
			}
		}

		public long ElapsedMilliseconds
		{
			get
			{
				return (long)TimeSpan.FromSeconds(_totalSamples / 44100.0).TotalMilliseconds;
			}
		}
		
		public string Name
		{
			get { return _name; }
		}

		private void waveSource_DataAvailable(object sender, WaveInEventArgs e)
		{
			// A 16-bit stereo frame is 4 bytes, so a 100 ms buffer of 17640 bytes adds 4410
			// frames; Interlocked guards the capture-thread update.
			Interlocked.Add(ref _totalSamples, e.BytesRecorded / 4);
		}

		private void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
		{
			if (_sourceStream != null)
			{
				_sourceStream.DataAvailable -= waveSource_DataAvailable;
				_sourceStream.RecordingStopped -= waveSource_RecordingStopped;
				_sourceStream.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Stopping raises RecordingStopped, and that handler disposes the stream.
				if (_sourceStream != null)
					_sourceStream.StopRecording();
			}
		}

		public override string ToString()
		{
			return _name;
		}
	}
}
