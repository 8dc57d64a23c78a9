using System.Collections.Generic;
using DNQ.Events;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// Provides weak event brokering for file system change events.
    /// </summary>
    public interface IFileSystemMonitor : IWeakEventSource
    {
        /// <summary>
        /// Gets the events that have been cached in relation to <see cref="Cache"/> being enabled
        /// </summary>
        /// <returns>All of events that have occurred after Cache is called.</returns>
        object[] Purge();

        /// <summary>
        /// The file system whose changes this monitor reports.
        /// </summary>
        IFileSystem FileSystem { get; }

        /// <summary>
        /// Adds an event target to a particular event stream.
        /// </summary>
        /// <param name="eventNames">Name of the specific event.  I.e FileChanged, etc...</param>
        /// <param name="path">The path for which to monitor.  This can be wildcarded based on the provided filter.</param>
        /// <param name="filter">The filter for the wildcard.</param>
        /// <param name="target">The target events should be posted to.</param>
        void AttachEvent(IEnumerable<string> eventNames, string path, string filter, IWeakEventTarget target);

        /// <summary>
        /// Removes any and all events that the target may have attached.
        /// </summary>
        /// <param name="target"></param>
        void DetachAllEvents(IWeakEventTarget target);
    }
}
