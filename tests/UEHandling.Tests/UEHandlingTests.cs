/*
 * Tests the unhandled-exception machinery and the telemetry client. The first test registers a
 * handler for one exception type and a fail handler, calls the private AppDomain hook by
 * reflection, and then calls Fail directly. The telemetry tests point the static BaseAddress at an
 * in-process TelemetryServer. ReportFile, BaseAddress, the registered handlers and the running
 * information are all static, so they last beyond the test that sets them.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using UEHandling;
using Xunit;

namespace UEHandling.Tests {
    public class UEHandlingTests {
        /// <summary>
        /// Keeps only the customerInfo argument, so the test can check what Fail derived from the
        /// running information.
        /// </summary>
        private class CapturingHandler : IFailHandler {
            public object CustomerInfo;
            public void Fail(string title, string message, string supportEmail, Exception e, object customerInfo) { CustomerInfo = customerInfo; }
        }

        [Fact]
        public void UnhandledException_ReachesHandlerForItsType_OthersTheDefaultHandlerWithRunningInformation() {
            // The folder is not created here. The check at 124 shows that a handled exception
            // writes no report.
            string dir = Path.Combine(Path.GetTempPath(), "uehandling-" + Guid.NewGuid());
            DefaultHandler.ReportFile = Path.Combine(dir, "report.log");
            Exception handled = null;
            // The handler returns true, and the test expects this to stop any report from being
            // written.
            FailWithException.AddExceptionHandler(typeof(IOException), e => { handled = e; return true; });
            var capture = new CapturingHandler();
            FailWithException.AddFailHandler(capture);
            ApplicationRunningInformation.Instance.Set("Examiner Name", "Jane Doe");
            ApplicationRunningInformation.Instance.Set("Examiner Email", "jane@example.org");

            // The AppDomain hook walks base types: a FileNotFoundException reaches the IOException handler.
            var hook = typeof(FailWithException).GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static);
            var thrown = new FileNotFoundException("chart missing");
            // The false argument is the isTerminating flag of the event args.
            hook.Invoke(null, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(thrown, false) });
            Assert.Same(thrown, handled);
            Assert.False(Directory.Exists(dir));

            // Any other type is reported (what the hook does before Exit(1)).
            FailWithException.Fail(new InvalidOperationException("recording lost"), null);
            // Assert.Single requires exactly one file, which also shows that Fail created the
            // folder.
            string report = File.ReadAllText(Assert.Single(Directory.GetFiles(dir)));
            Assert.Contains("InvalidOperationException", report);
            Assert.Contains("recording lost", report);
            Assert.Contains("* Examiner Name: Jane Doe", report);
            // The fail handler receives the stored email turned into a MailAddress, which compares
            // by address.
            Assert.Equal(new MailAddress("jane@example.org"), capture.CustomerInfo);
            FailWithException.RemoveFailHandler(capture);
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task Telemetry_SendsEventAndReadsLatestVersion_FromLocalServer() {
            using var server = new TelemetryServer.TelemetryServer();
            server.Releases["cps-v3"] = "3.2.1";
            Telemetry.BaseAddress = server.BaseAddress;

            var start = Telemetry.Event.FromApp("App.Start");
            start.Params.Add("Language", "en");
            var telemetry = new Telemetry();
            telemetry.Record(start).Publish();

            // Waits up to 10 s for the posted request body.
            Assert.True(server.ReceivedEvents.TryTake(out string body, 10000));
            Assert.Contains("\"eventName\":\"App.Start\"", body);
            // The spacing differs from the eventName check, so the parameters must be serialised
            // with a space after the colon.
            Assert.Contains("\"Language\": \"en\"", body);
            // "3.2.1" must come back with revision 0. Version(3,2,1) has revision -1 and would not
            // be equal.
            Assert.Equal(new Version(3, 2, 1, 0), await telemetry.GetLatestVersion("cps-v3"));
        }

        [Fact]
        public async Task Telemetry_ReadsATwoPartLatestVersion() {
            using var server = new TelemetryServer.TelemetryServer();
            server.Releases["cps-v3"] = "3.2";
            Telemetry.BaseAddress = server.BaseAddress;
            // "3.2" is padded with zeros to four parts: 3.2.0.0.
            Assert.Equal(new Version(3, 2, 0, 0), await new Telemetry().GetLatestVersion("cps-v3"));
        }
    }
}
