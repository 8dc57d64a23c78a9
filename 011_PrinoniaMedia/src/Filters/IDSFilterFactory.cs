using System;

namespace Prinonia.Media.Filters {
    /// <summary>
    /// Controls a filter, allowing it to be created and for information
    /// about it to be retrieved
    /// </summary>
    public interface IDSFilterFactory : IDisposable {
        /// <summary>
        /// Gets Information about this IDSFilterFactory.
        /// </summary>
        /// <returns></returns>
        IDSFilterInfo GetFilterInfo();
        /// <summary>
        /// Create an instance of the filter, and return it.
        /// </summary>
        /// <returns></returns>
        IDSFilter CreateFilterInstance();
    }
}
