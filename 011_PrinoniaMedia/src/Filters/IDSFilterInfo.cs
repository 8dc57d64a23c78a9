using System;

namespace Prinonia.Media.Filters {
	/// <summary>
	/// Represents information about a DirectShow filter.
	/// </summary>
	public interface IDSFilterInfo {
		/// <summary>
		/// Gets the GUID associated with this filter.
		/// </summary>
		/// <value>The GUID.</value>
		Guid GUID { get; }
		/// <summary>
		/// Gets the current file path of this filter.
		/// </summary>
		/// <value>The file path.</value>
		String FilePath { get; }
		/// <summary>
		/// Gets the friendly name associated with this filter.
		/// </summary>
		/// <value>The name of the friendly.</value>
		String FriendlyName { get; }
		/// <summary>
		/// Gets the type of this filter.
		/// </summary>
		/// <value>The type of the filter.</value>
		DSFilterType FilterType { get; }
	}
}
