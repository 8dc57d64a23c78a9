using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Represent a collection of PolygraphChannel instances associated with a replay
	/// </summary>
	public class PolygraphChannels : IEnumerable<PolygraphChannel>
	{
		/// <summary>
		/// Keyed by channel Id, so each Id can appear only once.
		/// </summary>
		private Dictionary<string, PolygraphChannel> _channels;

		/// <summary>
		/// Create a new instance of the PolygraphChannels class
		/// </summary>
		public PolygraphChannels()
		{
			_channels = new Dictionary<string, PolygraphChannel>();
		}
		/// <summary>
		/// Add a new channel to the collection
		/// </summary>
		/// <param name="channel">The channel to add</param>
		public void AddChannel(PolygraphChannel channel)
		{
			if(channel == null) 
				throw new ArgumentNullException("channel", "A valid channel object is required");

			// A duplicate Id throws ArgumentException from Dictionary.Add.
			_channels.Add(channel.Id,channel);
		}
		/// <summary>
		/// Access the underlying channel object
		/// </summary>
		/// <param name="channelId">The channel id to return</param>
		public PolygraphChannel this[string channelId] { get { return _channels[channelId]; } }
		/// <summary>
		/// Get the number of channels in the collection
		/// </summary>
		public int Count { get { return _channels.Count; } }
		/// <summary>
		/// Get the channel Ids available in this collection
		/// </summary>
		public IEnumerable<string> ChannelIds { get { return _channels.Keys; } }
		/// <summary>
		/// Return an enumerator instance to iterate the channels available in this collection
		/// </summary>
		public IEnumerator<PolygraphChannel> GetEnumerator() { return _channels.Values.GetEnumerator(); }
		/// <summary>
		/// Return an enumerator instance to iterate the channels available in this collection
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _channels.Values.GetEnumerator(); }
	}
}
