/*
 * Checks that two listeners attached to the same created-file event, folder and *.cps filter on an
 * in-memory file system are both notified when one matching file is written.
 */
using System;
using System.Threading;
using DNQ.Events;
using Prinonia.Core.IO;
using Xunit;

namespace Prinonia.Core.Tests
{
    public class FileSystemMonitorTests
    {
        private sealed class Listener : IWeakEventTarget
        {
            public readonly ManualResetEventSlim Notified = new ManualResetEventSlim();
            public string Path;
            public IComparable TargetFriendlyID => "listener";

            public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
            {
                // RealSource carries the created file's path, kept so the test can check which
                // file raised the event.
                Path = (string)args.RealSource;
                Notified.Set();
            }
        }

        [Fact]
        public void EveryTargetOfASharedWatcherIsNotified()
        {
            var fs = new MemoryFileSystem();
            fs.CreateDirectory("/data");
            var first = new Listener();
            var second = new Listener();
            fs.FileSystemMonitor.AttachEvent(new[] { FileSystemMonitor.FileCreatedEvent }, "/data", "*.cps", first);
            // The second target is attached with event, folder and filter joined by '|' in one
            // string, naming the same watch as the first call.
            fs.FileSystemMonitor.AttachEvent(FileSystemMonitor.FileCreatedEvent + "|/data|*.cps", second);

            fs.SetFileContents("/data/s1.cps", new byte[] { 1 });

            // Wait allows up to five seconds, since the notification may arrive off the test
            // thread; a false result means the listener was never notified.
            Assert.True(first.Notified.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(second.Notified.Wait(TimeSpan.FromSeconds(5)));
            Assert.EndsWith("s1.cps", second.Path);
        }
    }
}
