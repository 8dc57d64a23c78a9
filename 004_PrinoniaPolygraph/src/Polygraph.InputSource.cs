using System;
using System.Collections.Generic;
using Prinonia.Polygraph.Inputs;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Represents a data channel being streamed from the polygraph hardware
	/// </summary>
    public class PolygraphChannel : InputSource
	{
		/// <summary>
		/// Only the first _count entries are valid; the rest of the array is spare capacity.
		/// </summary>
		protected double[] _dataPoints;
		protected int _count;
		
		private string _id;
		private PhysicalChannelType _physicalType;
		private bool _isVirtualChannel;
		private double _min;
		private double _max;
		private object _synchObj = new object();

		/// <summary>
		/// Create a new instance of the PolygraphChannel
		/// </summary>
		/// <param name="id">The unique ID for the channel</param>
		/// <param name="source">The data source</param>
		public PolygraphChannel(string id, InputSource source)
			: base(source)
		{
			_dataPoints = new double[1024];
			_count = 0;
			_id = id;
			_isVirtualChannel = true;
			// The extremes start at the opposite ends of the range, so the first sample sets both.
			// Until a sample arrives, Min reads double.MaxValue and Max reads double.MinValue.
			_min = double.MaxValue;
			_max = double.MinValue;
			
			//Find the bottom of the chain
			InputSource s = source;
			// The root of the source chain must be a PhysicalChannelSource; any other type makes
			// the cast below null and throws.
			while (s.PreviousSource != null) 
				s = s.PreviousSource;

			// Get the type of channel
			_physicalType = (s as PhysicalChannelSource).PhysicalType;
		}

		/// <summary>
		/// Grows so that index newSize fits. The size doubles up to 65536, then grows by 65536 at a
		/// time. Example: 1024 becomes 2048; 65536 becomes 131072.
		/// </summary>
		protected void EnsureSize(int newSize)
		{
			if (newSize < _dataPoints.Length)
				return;

			double[] oldArray = _dataPoints;
			if (_dataPoints.Length < 65536)
			{
				_dataPoints = new double[Math.Max(_dataPoints.Length * 2, newSize)];
			}
			else
			{
				_dataPoints = new double[Math.Max(_dataPoints.Length + 65536, newSize)];
			}
			oldArray.CopyTo(_dataPoints, 0);
		}

		protected override void OnReset()
		{
			lock (_synchObj)
			{
				// The buffer is kept and only the count is cleared, so the old values are
				// overwritten by new samples.
				_count = 0;
				_min = double.MaxValue;
				_max = double.MinValue;
			}
		}

		protected override double AddDataPoint(double originalData)
		{
			lock (_synchObj)
			{
				// Makes sure index _count is usable before the write.
				EnsureSize(_count);
				_dataPoints[_count] = originalData;

				if (originalData > _max)
					_max = originalData;
				if (originalData < _min)
					_min = originalData;

				_count++;
			}
			return originalData;
		}

		/// <summary>
		/// The unique ID for the channel
		/// </summary>
		public string Id { get { return _id; } }
		/// <summary>
		/// The number of data points available
		/// </summary>
		public int Count { get { lock (_synchObj) { return _count; } } }
		/// <summary>
		/// The minimum value received for this channel in the current session
		/// </summary>
		public double Min { get { return _min; } }
		/// <summary>
		/// The maximum value received for this channel in the current session
		/// </summary>
		public double Max { get { return _max; } }
		/// <summary>
		/// The last value received
		/// </summary>
		public double Last
		{
			get
			{
				lock (_synchObj)
				{
					return _count > 0 ? _dataPoints[_count - 1] : 0d;
				}
			}
		}

		/// <summary>
		/// Copy values to the given destination
		/// </summary>
		/// <param name="destinationBuffer">The destination array to copy the data to</param>
		/// <param name="destinationIndex">The starting index to begin writing to the destination array</param>
		/// <param name="sourceIndex">The starting index to begin reading from the source array</param>
		/// <param name="count">The number of data points to transfer</param>
		public void CopyToArray(double[] destinationBuffer, int destinationIndex, int sourceIndex, int count)
		{
			if (destinationBuffer.Length < count + destinationIndex)
				throw new OverflowException("The destination buffer is too small");

			lock (_synchObj)
			{
				// Checks only the upper bound; a negative index or count is left to Array.Copy to
				// reject.
				if (sourceIndex + count > _count)
					throw new IndexOutOfRangeException("There are not enough data points to copy");

				Array.Copy(_dataPoints, sourceIndex, destinationBuffer, destinationIndex, count);
			}
		}
		/// <summary>
		/// Append the given data to the channel
		/// </summary>
		/// <param name="sourceArray">The Source data to append</param>
		/// <param name="sourceIndex">The starting index of the source array</param>
		/// <param name="count">The number of data points to transfer</param>
		public void AppendFromArray(double[] sourceArray, int sourceIndex, int count)
		{
			lock (_synchObj)
			{
				EnsureSize(_count + count);
				// Min and Max are updated from the appended samples as well.
				Array.Copy(sourceArray, sourceIndex, _dataPoints, _count, count);
				for (int i = _count; i < _count + count; i++)
				{
					if (_dataPoints[i] > _max)
						_max = _dataPoints[i];
					if (_dataPoints[i] < _min)
						_min = _dataPoints[i];
				}
				_count += count;
			}
		}

		/// <summary>
		/// Access the given data at the specified index
		/// </summary>
		public double this[int index]
		{
			get
			{
				lock (_synchObj)
				{
					if (index < 0 || index >= _count)
						throw new IndexOutOfRangeException();

					return _dataPoints[index];
				}
			}
		}
		
		/// <summary>
		/// Block all changes to the data in this collection.
		/// 
		/// Call Lock before calling methods from LibraryServices to ensure the data stays unmodified while workers process the data. Make sure to call Unlock.
		/// </summary>
		public void Lock()
		{
			// Holds the same monitor as every reader and writer, so all access blocks until Unlock
			// is called on the same thread.
			System.Threading.Monitor.Enter(_synchObj);
		}
		/// <summary>
		/// Resume changing data
		/// 
		/// Call Lock before calling methods from LibraryServices to ensure the data stays unmodified while workers process the data. Make sure to call Unlock.
		/// </summary>
		public void Unlock()
		{
			try
			{
				// The exception from exiting a monitor that this thread does not hold is
				// swallowed, so an unmatched Unlock does nothing.
				System.Threading.Monitor.Exit(_synchObj);
			}
			catch { }
		}
		/// <summary>
		/// Gets the type of input source
		/// </summary>
		public PhysicalChannelType PhysicalType { get { return _physicalType; } }
		/// <summary>
		/// Return true for a virtual channel
		/// </summary>
		public bool IsVirutalChannel { get { return _isVirtualChannel; } }
		/// <summary>
		/// Get the Id of the channel
		/// </summary>
		public override string ToString()
		{
			return Id;
		}
    }
}
