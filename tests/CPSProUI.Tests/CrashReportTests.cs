using System;
using System.IO;
using UEHandling;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// A crash report, as FailWithException hands it to its DefaultHandler once the program logs, lands in
    /// a file the log viewer lists (its crash notice is WPF and shows on Windows only).
    /// </summary>
    public class CrashReportTests
    {
        [Fact]
        public void CrashReportIsListedByTheLogViewer()
        {
            string cause = "recording lost " + Guid.NewGuid().ToString("N");
            Log.LogMessage("APPLICATION STARTED");

            FailWithException.Fail(new InvalidOperationException(cause), null);

            Assert.Contains(Log.GetLogFiles(false), file => File.ReadAllText(file).Contains(cause));
        }
    }
}
