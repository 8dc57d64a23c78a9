using System;
using System.Collections.Generic;

namespace Prinonia.Core.Config
{
    /// <summary>
    /// One step in upgrading an older profile to the current layout.
    /// </summary>
    public interface IConfigUpgradeTransformer
    {
        /// <summary>
        /// The lastest app version that this upgrade transformer handles
        /// </summary>
        Version MostRecentVersion { get; }

        /// <summary>
        /// Returns problems found while applying the step instead of stopping on the first one.
        /// </summary>
        ICollection<Exception> ApplyUpgrade(IConfig sourceConfig);
    }
}
