/*
 * Holds a weak reference to an event subscriber plus four flags that record which monitor events
 * it wants; FileSystemMonitor sets and clears these flags and removes an entry once none are set.
 */
using System;
using System.Text;
using DNQ.Events;

namespace Prinonia.Core.IO
{
    internal class FileSystemMonitorTargetWeakReference : WeakReference
    {
        public FileSystemMonitorTargetWeakReference(IWeakEventTarget target) : base(target)
        {
        }

        /// <summary>
        /// Hides the base Target with a typed cast, so code that holds the object as a
        /// WeakReference still gets object.
        /// </summary>
        public new IWeakEventTarget Target => (IWeakEventTarget)base.Target;

        public bool FileChangeEvents { get; set; }

        public bool FileDeleteEvents { get; set; }

        public bool FileCreateEvents { get; set; }

        public bool FileRenameEvents { get; set; }
        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append(FileChangeEvents ? "Chg | " : "");
            b.Append(FileCreateEvents ? "New | " : "");
            b.Append(FileDeleteEvents ? "Del | " : "");
            b.Append(FileRenameEvents ? "Ren | " : "");

            var e = b.ToString();
            // Trims the trailing " | ", so Change and Delete give "Chg | Del"; with no flags set
            // the text stays empty.
            if (e.Length > 3)
            {
                e = e.Substring(0, e.Length - 3);
            }

            return $"{Target?.TargetFriendlyID}: {e}";
        }
    }
}
