using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Accepts multiple signal inputs and combines them into a single output. 
	/// 
	/// I.E.: If 3 inputs get updated with values and this entity reports the event at 20Hz 
	/// then the mixMethod will be called with an array/list of 3 values in order they are 
	/// expected.
	/// </summary>
	public class SignalMultiplexer : InputSource, IValueProvider
	{
		private MultiplexerInputSource[] _sources;
		private string[] _sourceKeys;
		private double?[] _accumulator;
		private int _numValuesAccumulated;
		private Func<IEnumerable<double?>, double> _mixFunction;

		/// <summary>
		/// Each input gets a slot at the position it is enumerated from the dictionary, and the mix
		/// function receives the values in that slot order.
		/// </summary>
		public SignalMultiplexer(IDictionary<string, InputSource> inputSources, Func<IEnumerable<double?>, double> mixFunction):base(null)
		{
			_sources = new MultiplexerInputSource[inputSources.Count];
			_sourceKeys = new string[inputSources.Count];
			_accumulator = new double?[inputSources.Count];
			_mixFunction = mixFunction;
			_numValuesAccumulated = 0;

			int sourceIndex = 0;
			foreach (var sourceKey in inputSources)
			{
				_sources[sourceIndex] = new MultiplexerInputSource(sourceKey.Value, this, sourceIndex, sourceKey.Key);
				_accumulator[sourceIndex++] = null;
			}
		}

		public ICollection<IMultiplexerInputSource> Sources
		{
			get
			{
				return _sources;
			}
		}

		/// <summary>
		/// Called when the main source puts out a value our way.
		/// </summary>
		protected override double AddDataPoint(double originalData)
		{
			Value = originalData;

			return originalData;
		}

		/// <summary>
		/// Called when one of the input sources puts something out for us, so
		/// we can accumulate it.
		/// </summary>
		/// <param name="data">The data point to remember.</param>
		/// <param name="sourceIndex">The source for this data point.</param>
		private void Accumulate(double data, int sourceIndex)
		{
			// A slot counts toward completion only the first time it fills; a repeat from the same
			// source before the round completes overwrites its value without advancing the count.
			if (!_accumulator[sourceIndex].HasValue)
				_numValuesAccumulated++;

			_accumulator[sourceIndex] = data;

			// We can now output a value
			if (_numValuesAccumulated >= _accumulator.Length)
			{
				// The mix function always receives a full array here, so none of its entries is
				// null when it is called.
				AddDataPointInternal(_mixFunction(_accumulator));

				// empty the accumulator
				for (int i = 0; i < _accumulator.Length; i++)
					_accumulator[i] = null;

				_numValuesAccumulated = 0;
			}
		}

		protected override void OnReset()
		{
			for (int i = 0; i < _accumulator.Length; i++)
				_accumulator[i] = null;

			_numValuesAccumulated = 0;

			Value = 0;
		}


		public double Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Input source for the multiplexer
		/// </summary>
		private class MultiplexerInputSource : InputSource, IMultiplexerInputSource
		{
			private SignalMultiplexer multiplexer;

			public MultiplexerInputSource(InputSource source, SignalMultiplexer multiplexer, int sourceIndex, string description) : base(source)
			{
				Index = sourceIndex;
				Description = description;
				this.multiplexer = multiplexer;
			}

			public int Index
			{
				get;
				private set;
			}
			public string Description
			{
				get;
				private set;
			}

			/// <summary>
			/// Every data point from a wrapped source goes to its slot in the owning multiplexer.
			/// </summary>
			protected override double AddDataPoint(double originalData)
			{
				multiplexer.Accumulate(originalData, Index);

				// Since only the multiplexer use this information and there is
				// no reason to send it to any downstream handlers we will return
				// the data received just in case.
				return originalData;
			}


			protected override void OnReset()
			{
			}
		}



		/// <summary>
		/// Max, Min and Average skip nulls; if every entry were null the result would be 0 through
		/// GetValueOrDefault.
		/// </summary>
		public static Func<IEnumerable<double?>, double> Maximum = (doubles) => doubles.Max().GetValueOrDefault();
		public static Func<IEnumerable<double?>, double> Minimum = (doubles) => doubles.Min().GetValueOrDefault();
		public static Func<IEnumerable<double?>, double> Average = (doubles) => doubles.Average().GetValueOrDefault();

		public interface IMultiplexerInputSource
		{
			InputSource GetRootSource();
			int Index { get; }
			string Description { get; }
		}
	}
}
