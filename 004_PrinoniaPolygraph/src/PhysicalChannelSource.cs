using System;
using Prinonia.Polygraph.Inputs;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Physical Sensor Sources are configured to pass into specific physical inputs on the Polygraph Instrument
	/// </summary>
	public class PhysicalChannelSource : RootInputSource
	{
		/// <summary>
		/// Fixed at construction. No setter exists, so a source always feeds one physical channel.
		/// </summary>
		PhysicalChannelType _physicalType;

		public PhysicalChannelSource(PhysicalChannelType physicalType)
		{
			_physicalType = physicalType;
		}

		/// <summary>
		/// Physical Channel for data acquisition
		/// </summary>
		public PhysicalChannelType PhysicalType
		{
			get { return _physicalType; }
		}

		/// <summary>
		/// String representation of the physical channel source
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The output embeds the channel type's ToString, for example "PhysicalChannelSource
			// [X]".
			return String.Format("PhysicalChannelSource [{0}]", _physicalType);
		}
	}
}
