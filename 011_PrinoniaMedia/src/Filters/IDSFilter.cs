using System;

namespace Prinonia.Media.Filters {
    /// <summary>
    /// Represents the base interface for all DirectShow filters created by FENBETO.
    /// </summary>
    public interface IDSFilter : IDisposable {
        /// <summary>
        /// Describes the filter this instance was created from.
        /// </summary>
        IDSFilterInfo Info { get; }
    }
}
