using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using CpsCore = CPSCore.CPS;
using CpsChartWpf = WpfChart;
using System.Drawing;
using System.Windows.Media;
using Prinonia.Core;
using CPSCore;
using WpfChart;
using CPSCore.CPS;

namespace CPSProUI.ChartController.Wpf
{
	/// <summary>
	/// Pairs a channel canvas with its stored channel: it feeds the samples with gain and offset,
	/// flags flat signals, maps edits for display and copies user gain and offset back to the
	/// channel.
	/// </summary>
	internal class ViewChannelImpl : IViewChannel, IViewElement<ChannelCanvas, CPSCore.CPS.Channel>
	{
		private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

		private CpsChartWpf.ChannelCanvas m_visual;
		private CpsCore.Channel m_source;

		private bool _isDisposed;

		public event EventHandler ModelDataChanged;

		internal ViewChannelImpl(CpsChartWpf.ChannelCanvas visual, CpsCore.Channel source)
		{
			m_visual = visual;
			m_source = source;

			m_visual.IsVisibleChanged += m_visual_IsVisibleChanged;
			m_visual.PropertyChanged += m_visual_PropertyChanged;
		}
		private void m_source_EditCollectionChanged(object sender, EditCollectionChangedEventArgs e)
		{
			m_visual.SetChannelEdits(GetVisualEdits());
		}

		/// <summary>
		/// Converts the channel's stored edits into millisecond ranges for the canvas; edit types
		/// other than Move, Interpolate and Ignore are left out.
		/// </summary>
		private List<ChannelEdit> GetVisualEdits()
		{
			List<ChannelEdit> edits = new List<ChannelEdit>();
			if (m_source == null)
			{
				return edits;
			}

			foreach (Edit edit in Model.GetEditsEnumerable())
			{
				ChannelEditType type = ChannelEditType.Move;
				
				bool include = false;
				
				int onset = edit.Onset;
				int offset = edit.Offset;
				
				if (edit.Type == EditType.Move)
				{
					type = ChannelEditType.Move;
					include = true;
				}
				else if (edit.Type == EditType.Interpolate)
				{
					type = ChannelEditType.Interpolate;
					include = true;
				}
				else if (edit.Type == EditType.Ignore)
				{
					type = ChannelEditType.Ignore;
					
					// An Ignore edit of 0;0 covers the whole recording, for example 30000 samples
					// at 100 Hz give an offset of 300000 ms; with a zero frequency it is left out.
					if (onset == 0 && offset == 0 && m_source.Frequency != 0)
					{
						offset = (int)((m_source.Data.Count / m_source.Frequency) * 1000);
						include = true;
					}
					else
					{
						try
						{
							// Here onset holds a question index, not a time; the span runs from
							// that question's onset to the next question's onset, or to the end of
							// the data after the last question, and the signs of the stored values
							// are kept.
							Question question = m_source.Chart.Questions[Math.Abs(onset)]; // Exchart+ ignore edits look like this: -10; 0
							int nextQuestionIndex = Math.Abs(onset) + 1;
							if (nextQuestionIndex < m_source.Chart.Questions.Count)
							{
								offset = (int)m_source.Chart.Questions[nextQuestionIndex].TimeOnset.TotalMilliseconds * Math.Sign(offset);
							}
							else
								offset = (int)((m_source.Data.Count / m_source.Frequency) * 1000) * Math.Sign(offset);

							onset = (int)question.TimeOnset.TotalMilliseconds * Math.Sign(onset);
							include = true;
						}
						catch (Exception ex)
						{
							// A bad question index throws here; that edit is logged and skipped
							// while the other edits are still mapped.
							Log.LogError("Error during application of ignore edit.", ex);
						}
					}
				}
				
				if (include)
					edits.Add(new ChannelEdit(onset, offset, type, edit.Enabled));
			}
			return edits;
		}

		private void m_visual_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_source == null)
				return;

			switch (e.PropertyName)
			{
				case "SignalOffset":
					// User changes on the canvas are written to the channel so they are kept with
					// the stored data; other property names are ignored.
					m_source.UserOffset = m_visual.SignalOffset;
					break;

				case "SignalVisualGain":
					m_source.UserGain = m_visual.SignalVisualGain;
					break;

				default:
					// Unhandled Visual Property
					return;
			}
		}
		private void m_visual_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (m_source != null)
			{
				m_source.IsVisible = this.m_visual.Visibility == Visibility.Visible;
			}
		}

		private void m_source_DataChanged(object sender, EventArgs e)
		{
			CpsCore.Channel channel = sender as CpsCore.Channel;
			if (channel == null)
				return;

			if (Visual == null)
				return;

			// The same quarter second of padding as InitializeSourceData is prepended, so sample
			// positions stay consistent between the first load and later reloads.
			int prefillBySamples = (int)(0.25 * channel.Frequency);
			double[] data = new double[channel.Data.Count + prefillBySamples];
			channel.Data.CopyTo(data, 0, channel.Data.Count, prefillBySamples);
			for (int i = 0; i < prefillBySamples && channel.Data.Count > 0; i++)
			{
				// The padding repeats the first real sample so the trace starts level instead of
				// jumping from zero.
				data[i] = data[prefillBySamples];
			}

			int timeRegionStart = 0;
			if (!ActiveTimeRegion.Start.IsUnspecified)
			{
				// A FromEnd time is counted back from the end of the padded array and clamped to
				// [0, data.Length]; for example 500 samples with 2 s at 100 Hz give 300.
				if (ActiveTimeRegion.Start.RelativeTo == TimeOffsetKind.End)
					timeRegionStart = Math.Max(Math.Min(data.Length - (int)(Model.Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), data.Length), 0);
				else
					timeRegionStart = Math.Min(Math.Max((int)(Model.Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), 0), data.Length);
			}

			int timeRegionEnd = 0;
			if (!ActiveTimeRegion.End.IsUnspecified)
			{
				if (ActiveTimeRegion.End.RelativeTo == TimeOffsetKind.End)
					timeRegionEnd = Math.Max(Math.Min(data.Length - (int)(Model.Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), data.Length), 0);
				else
					timeRegionEnd = Math.Min(Math.Max((int)(Model.Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), 0), data.Length);
			}

			// If the end is unspecified or not after the start, metrics run from the start to the
			// end of the data.
			ChannelMetrics metrics = ChannelMetrics.FromChannelData(
				data,
				timeRegionStart,
				timeRegionEnd > timeRegionStart ? timeRegionEnd - timeRegionStart : data.Length - timeRegionStart);

			double gain = GetGain(metrics);
			double offset = GetOffset(metrics, gain);
			Visual.IsFlatline = CheckFlatline(metrics);

			// An existing default data provider is reused so the canvas keeps its provider, and
			// the data is replaced rather than appended.
			var dp = Visual.GetDataProvider() as DefaultChannelDataProvider;
			if (dp == null)
			{
				dp = new DefaultChannelDataProvider();
				Visual.SetDataProvider(dp);
			}

			// The stored metrics are shifted so the offset sits at zero, and the last value is
			// where the offset lies within the range as a fraction; a zero range gives a
			// non-finite fraction.
			Visual.Metrics = new ChannelMetrics(
				(metrics.Min - metrics.Offset),
				(metrics.Max - metrics.Offset),
				(metrics.Offset - metrics.Min) / metrics.Range);

			if (Visual.IsFlatline)
			{
				// A flat signal is drawn at a tenth of its gain and offset, matching the first
				// load.
				gain = gain * 0.1;
				offset = offset * 0.1;
			}

			// Replace the channel data with the new gain and offset correction values
			dp.ReplaceDataRange(data, 0, data.Length, (int)channel.Frequency, gain, offset);

			// Update the view with any edits
			m_visual.SetChannelEdits(GetVisualEdits());

			if (ModelDataChanged != null)
			{
				ModelDataChanged(this, EventArgs.Empty);
			}
		}

		#region IViewChannel Members

		public System.Collections.Generic.IList<System.Windows.Point> Points
		{
			get { return m_visual.Points; }
		}

		public double SignalOffset
		{
			get
			{
				return m_visual.SignalOffset;
			}
			set
			{
				// The previous value is read but not used; only the visual property changes.
				double offset = m_visual.SignalOffset;
				m_visual.SignalOffset = value;
			}
		}

		public double UserOffset
		{
			get
			{
				return m_visual.ChannelVerticalOffset;
			}
		}

		public double SignalGain
		{
			get
			{
				return m_visual.SignalVisualGain;
			}
			set
			{
				m_visual.SignalVisualGain = value;
			}
		}

		public int Index
		{
			get { return m_visual.ChannelIndex; }
		}

		public string Moniker
		{
			get { return m_visual.ChannelMoniker; }
			set { m_visual.ChannelMoniker = value; }
		}

		public string SignalDescriptor
		{
			get { return m_visual.SignalDescriptor; }
		}

		public List<string> MultiplexedSignalDescriptors
		{
			get { return m_visual.MultiplexedSignalDescriptors; }
		}

		public bool IsVisible
		{
			get
			{
				var converter = new BooleanToVisibilityConverter();
				return (bool)converter.ConvertBack(m_visual.Visibility, null, null, System.Globalization.CultureInfo.CurrentCulture);
			}
			set
			{
				var converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_visual.Visibility = (Visibility)converter.Convert(value, null, null, System.Globalization.CultureInfo.CurrentCulture);
			}
		}

		public bool IsSelected
		{
			get { return m_visual.IsSelected; }
			set { m_visual.IsSelected = value; }
		}

		public void Select(bool append)
		{
			m_visual.Select(append);
		}

		public bool IsDigital
		{
			get { return m_visual.IsDigital; }
			set { m_visual.IsDigital = value; }
		}

		public string OptimizationMode
		{
			get
			{
				string optimizationMode = "balanced";
				switch (m_visual.OptimizationMode)
				{
					case CpsChartWpf.OptimizationMode.None:
						optimizationMode = "none";
						break;

					case CpsChartWpf.OptimizationMode.RecordingOnly:
						optimizationMode = "recording-only";
						break;

					case CpsChartWpf.OptimizationMode.Balanced:
						optimizationMode = "balanced";
						break;

					case CpsChartWpf.OptimizationMode.Maximum:
						optimizationMode = "maximum";
						break;
				}

				return optimizationMode;
			}
			set
			{
				CpsChartWpf.OptimizationMode mode = CpsChartWpf.OptimizationMode.Maximum;
				if (string.Compare(value, "none", true) == 0)
					mode = CpsChartWpf.OptimizationMode.None;
				else if (string.Compare(value, "recording-only", true) == 0)
					mode = CpsChartWpf.OptimizationMode.RecordingOnly;
				else if (string.Compare(value, "balanced", true) == 0)
					mode = CpsChartWpf.OptimizationMode.Balanced;
				else
					mode = CpsChartWpf.OptimizationMode.Maximum;

				if (m_visual.OptimizationMode != mode)
				{
					m_visual.OptimizationMode = mode;
				}
			}
		}

		public bool ShowBaselineWithScoreWindows
		{
			get { return m_visual.ShowBaselineWithScoreWindows; }
			set { m_visual.ShowBaselineWithScoreWindows = value; }
		}

		public bool ToggleBaselineDisplayMode
		{
			get { return m_visual.ToggleBaselineDisplayMode; }
			set { m_visual.ToggleBaselineDisplayMode = value; }
		}

		public bool DetrendOnSave { get; set; }

		public bool ActiveFormattingOnSave { get; set; }

		public TimeRange ActiveTimeRegion
		{
			get { return Model == null ? TimeRange.Whole : Model.ActiveTimeRegion; }
			set { if (Model != null) Model.ActiveTimeRegion = value; }
		}

		#endregion

		#region IViewElement<ChannelCanvas,Channel> Members

		public CpsChartWpf.ChannelCanvas Visual
		{
			get { return m_visual; }
			set { throw new NotSupportedException(); }
		}

		public CpsCore.Channel Model
		{
			get { return m_source; }
			set { throw new NotSupportedException(); }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing && !this._isDisposed)
			{
				m_visual = null;
				m_source = null;
			}

			_isDisposed = true;
		}
		#endregion

		#region IViewElement<ChannelCanvas,Channel> Members

		public IViewElement<CpsChartWpf.ChannelCanvas, CpsCore.Channel> AsIViewElement()
		{
			return this;
		}

		#endregion

		#region Static

		/// <summary>
		/// Loads the channel data into a new provider and subscribes to data and edit changes;
		/// calling it again without Uninitialize adds a second pair of handlers.
		/// </summary>
		public void InitializeSourceData()
		{
			if (Model != null)
			{
				// NOTE: this used to be a fixed value of 100 points; this is bad for CTM channels with a sampling
				// frequency of 10000.  So, a better *quick* solution is to prefix it with 1/4 of a second of data.
				int prefillBySamples = (int)(0.25 * Model.Frequency);
				// A quarter second of padding at the front; for example 10000 Hz gives 2500
				// samples and 100 Hz gives 25.
				double[] data = new double[Model.Data.Count + prefillBySamples];
				Model.Data.CopyTo(data, 0, Model.Data.Count, prefillBySamples);
				for (int i = 0; i < prefillBySamples && Model.Data.Count > 0; i++)
				{
					data[i] = data[prefillBySamples];
				}

				int timeRegionStart = 0;
				if (!ActiveTimeRegion.Start.IsUnspecified)
				{
					if (ActiveTimeRegion.Start.RelativeTo == TimeOffsetKind.End)
						timeRegionStart = Math.Max(Math.Min(data.Length - (int)(Model.Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), data.Length), 0);
					else
						timeRegionStart = Math.Min(Math.Max((int)(Model.Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), 0), data.Length);
				}

				int timeRegionEnd = 0;
				if (!ActiveTimeRegion.End.IsUnspecified)
				{
					if (ActiveTimeRegion.End.RelativeTo == TimeOffsetKind.End)
						timeRegionEnd = Math.Max(Math.Min(data.Length - (int)(Model.Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), data.Length), 0);
					else
						timeRegionEnd = Math.Min(Math.Max((int)(Model.Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), 0), data.Length);
				}

				ChannelMetrics metrics = ChannelMetrics.FromChannelData(
					data,
					timeRegionStart,
					timeRegionEnd > timeRegionStart ? timeRegionEnd - timeRegionStart : data.Length - timeRegionStart);

				// Initialize the signal gain and offset
				double gain = 1;
				double offset = 0;
				
				// In a functionality check, pressure and PPG channels and EDA channels use fixed
				// metrics, gain and offset whatever the recorded values, and the flatline flag is
				// not set.
				if (UIContext.CurrentContext.IsFunctionaliltyCheck)
				{
					gain = GetGain(metrics);
					offset = GetOffset(metrics, gain);
					if (Model.SignalDescriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Cardiovascular && Model.SignalDescriptor.Method == CpsCore.SignalDescriptor.DescriptorMethod.Pneumatic)
					{
						metrics = new ChannelMetrics(-10, 21600, 0.5);
						gain = 1;
						offset = -10000;
					}
					else if (Model.SignalDescriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Cardiovascular)
					{
						if (Model.SignalDescriptor.Method == CpsCore.SignalDescriptor.DescriptorMethod.Photoplethysmography)
						{
							metrics = new ChannelMetrics(0, 16, 0.5);
							gain = 1;
							offset = -8;
						}
						else
						{
							metrics = new ChannelMetrics(-2000, 0, 0.5);
							gain = 1;
							offset = 500;
						}
					}
					else if (Model.SignalDescriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Electrodermal)
					{
						metrics = new ChannelMetrics(-307, 60, 0.5); // offset from ec 500 value is 60
						gain = 1;
						offset = 0;
					}
				}
				else
				{
					// Apply gain and offset rules on all other charts
					gain = GetGain(metrics);
					offset = GetOffset(metrics, gain);
					Visual.IsFlatline = CheckFlatline(metrics);

					if (Visual.IsFlatline)
					{
						gain = gain * 0.1;
						offset = offset * 0.1;
					}
				}

				var dp = new DefaultChannelDataProvider();
				Visual.SetDataProvider(dp);

				// Pass the channel data to the channel with the gain and offset correction values
				dp.InsertDataRange(data, 0, data.Length, (int)Model.Frequency, gain, offset);

				// Update the view with any edits
				m_visual.SetChannelEdits(GetVisualEdits());
				// Handlers are attached only after the first load, so the initial insert never
				// triggers a reload.
				Model.DataChanged += new EventHandler<ChannelDataChangeEventArgs>(m_source_DataChanged); // attach data changed
				Model.EditCollectionChanged += new EditCollectionChangedHandler(m_source_EditCollectionChanged); // attach edit changed
			}
		}

		public void Uninitialize()
		{
			if (m_source != null)
			{
				// Handlers are removed before the source is cleared, because m_source_DataChanged
				// would otherwise reload data into a visual being released.
				m_source.DataChanged -= new EventHandler<ChannelDataChangeEventArgs>(m_source_DataChanged); // remove data changed handler (otherwise, we re-init the data below)
				m_source.EditCollectionChanged -= new EditCollectionChangedHandler(m_source_EditCollectionChanged); // remove the edit changed
				m_source = null;
			}

			if (m_visual != null)
			{
				m_visual.IsVisibleChanged -= m_visual_IsVisibleChanged;
				m_visual.PropertyChanged -= m_visual_PropertyChanged;
				m_visual = null;
			}

			if (ModelDataChanged != null)
			{
				// Removes every subscriber so listeners are not kept alive by this wrapper.
				foreach (var handler in ModelDataChanged.GetInvocationList())
				{
					if (handler is EventHandler)
					{
						ModelDataChanged -= (EventHandler)handler;
					}
				}
			}
		}

		/// <summary>
		/// The offset cancels the signal's own offset at the chosen gain; for example a metrics
		/// offset of 40 with gain 2 gives -80.
		/// </summary>
		private double GetOffset(ChannelMetrics metrics, double gain)
		{
			return -metrics.Offset * gain;
		}

		/// <summary>
		/// Only GSR channels get a gain other than 1, and it depends on the chart version: at 6.0
		/// and above it becomes Gain * 800 only when Gain is below 1, below 5.0 it is Gain * 10, at
		/// exactly 5.0 it is Gain * 0.5, and otherwise it is Gain.
		/// </summary>
		private double GetGain(ChannelMetrics metrics)
		{
			// Initialize the signal gain
			CpsCore.SignalDescriptor signalDescriptor = CpsCore.SignalDescriptor.FromString(this.SignalDescriptor);
			double gain = 1;
			if (signalDescriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Electrodermal)
			{
				if (Model.Chart.Version >= 6.0m)
				{
					if(Model.Gain < 1.0)
						gain = Model.Gain * 800;
				}
				else if (Model.Chart.Version < 5.0m)
				{
					gain = Model.Gain * 10;
				}
				else if (Model.Chart.Version == 5.0m)
				{
					gain = Model.Gain * 0.5;
				}
				else
				{
					gain = Model.Gain;
				}
			}
			return gain;
		}
		
		/* 
		 * Function to determine whether or not the channel should be considered a flatline and therefore black and too small to be seen,
		 * so that it should be adjusted from being black (~same color as text) and given a faint blue color to make it visible. 
		 * Values come from either technical specification or examinations of test data to provide the most overall accurate result for individual sensors.
		 */
		private bool CheckFlatline(ChannelMetrics metrics)
		{
			CpsCore.SignalDescriptor descriptor = CPSCore.CPS.SignalDescriptor.FromString(SignalDescriptor);


			/*
			 * Any channel with range less than 5 typically means that it's too small to be shown by the rest of the
			 * rest of the channels and may look like a flatline, but if it's additionally beyond a certain gain 
			 * it should also be considered a flatline
			 */
			double channelRangeFLThreshold = 5;

			/*
			 * Check based on descriptors which each have a ratio between a certain data point range to a certain set of values to determine their given gain.
			 * FLThreshold refers to a flatline threshold.
			 * If the range falls less within a certain threshold, then it should be considered a flatline and thus the flatline coloring should be applied.
			 */
			if (descriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Cardiovascular && descriptor.Method == CpsCore.SignalDescriptor.DescriptorMethod.Photoplethysmography && Model.Chart.Version >= 6.0m)
			{
				channelRangeFLThreshold = 0.05;
			}
			else if (descriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Cardiovascular && descriptor.Method == CpsCore.SignalDescriptor.DescriptorMethod.Photoplethysmography && Model.Chart.Version >= 6.0m)
			{
				channelRangeFLThreshold = 1;
			}
			else if (descriptor.Type.ToString() == "Pressure" && descriptor.Method.ToString() == "Touchscreen")
			{
				channelRangeFLThreshold = 20;
			}
			else if (descriptor.Type == CpsCore.SignalDescriptor.DescriptorType.Electrodermal && Model.Chart.Version >= 6.0m)
			{
				if (Model.Chart.Instrument == InstrumentType.CPSElite)
				{
					/* For Cobalt, due to it having a technical specification of 0.05μS~200μS (in 800μS gain),
					 * and considering the most common stable-area gains (5/10/20/75/100μS), we come up with certain ranges of 
					 * flatline based on that knowledge.
					 * Said gain ranges are a result of data from Exchart+'s normally observed EDA channel signal ranges. 
					 */

					if (Model.Gain > 100) // Gain = 800 under normal circumstances
					{
						channelRangeFLThreshold = 1000;
					}
					else if (Model.Gain > 20) // Gain = 100 under normal circumstances
					{
						channelRangeFLThreshold = 100; // Derived from visual from server file MANUAL_SCREEN_COBALT_GAIN_TEST chart 7
					}
					else if (Model.Gain > 10) // Gain = 75 under normal circumstances
					{
						channelRangeFLThreshold = 75; // Derived from visual from server file MANUAL_SCREEN_COBALT_GAIN_TEST chart 13
					}
					else if (Model.Gain > 5) // Gain = 40 under normal circumstances
					{
						channelRangeFLThreshold = 40; // Derived from visual from server file MANUAL_SCREEN_COBALT_GAIN_TEST chart 19
					}
					else if (Model.Gain > 2) // Gain = 20 under normal circumstances
					{
						channelRangeFLThreshold = 20; // Derived from visual from server file QC_DATA_COBALT_SENSORS chart 7
					}
				}
				else
				{
					// Preliminary value used for non-Cobalt EDA gain flatlines, assuming a closer to standard amplifier (MARK 3 for example)
					if (Model.Gain > 5) // Gain = 10 under normal circumstances
					{
						channelRangeFLThreshold = 1000;
					}
					else if (Model.Gain > 2) // Gain = 5 under normal circumstances (default gain for MARK 3s and 4s)
					{
						channelRangeFLThreshold = 200;
					}
				}
			}
			else
			{
				// any signal range that is less than 5 should be a flatline
				channelRangeFLThreshold = 5;
			}

			/* If the current channel range is less than the current FL threshold, return that it is a flatline, and vice-versa for false.
			 * This should be followed by reducing the ec_500 by 90% so it becomes barely visible vs black before its typical gain was applied, and then
			 * in the channel canvas vertical offset adjustment (follow ChannelCanvas.FlatlineVerticalOffsetAdjustment) it should adjust
			 * accordingly in order to display properly, while also darkening the faint blue color to the originally prescribed color.
			 */
			if(metrics.Range < channelRangeFLThreshold)
			{
				logger.Info("{0} Model Gain: {1}; Range: {2} < Threshold {3} ==> FLAT LINE", descriptor, Model.Gain, metrics.Range, channelRangeFLThreshold);
				return true;
			}
			else
			{
				logger.Info("{0} Model Gain: {1}; Range: {2} > Threshold {3} ==> OK", descriptor, Model.Gain, metrics.Range, channelRangeFLThreshold);
				return false;
			}
		}

		public void Reset()
		{
			Visual.ResetGainAndOffset();
		}

		#endregion
	}
}
