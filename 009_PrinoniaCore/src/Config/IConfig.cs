using System;
using System.Collections.Generic;

namespace Prinonia.Core.Config
{
    /// <summary>
    /// Writable view of a configuration profile; readers that must not mutate should take
    /// IReadOnlyConfig instead.
    /// </summary>
    public interface IConfig : IReadOnlyConfig
    {
        /// <summary>
        /// Errors collected while upgrade transformers ran; a load can finish with a non-empty
        /// collection instead of throwing.
        /// </summary>
        ICollection<Exception> UpgradeExceptions { get; }

        IConfigNode CreateNode(string path);
        void Save();
        void SetProfileName(string newProfileName);
        /// <summary>
        /// Reports unsaved changes since the last Save, so callers can decide whether Save is
        /// needed.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Resets only the subtree at the given path, taking values from the supplied default
        /// profile.
        /// </summary>
        void RestoreFromDefault(string path, IConfig defaultConfig);

        /// <summary>
        /// Replaces the contents (values, nodes, config information, etc) of the current config with the
        /// contents from another config.
        ///
        /// Should be used when a config is assigned to a DUT; that config should be replaced with a pristine
        /// config for the device family.
        ///
        /// If a client currently holds a reference to the nodes in this config (for example, by being a subscriber
        /// to a particular node being modified), they do not need to be notified about any values changing.
        ///
        /// No ProfileChangedHandler events should be dispatched.
        /// </summary>
        /// <param name="otherConfig"></param>
        void CopyFrom(IReadOnlyConfig otherConfig);
    }
}
