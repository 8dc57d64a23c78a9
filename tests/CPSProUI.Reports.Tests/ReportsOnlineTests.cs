/*
 * Runs the online report client against a local report server created per test, with accounts and
 * one template seeded in the constructor. The server address reaches the client through an
 * environment variable, which is set before ApiClient is created. The first test walks through
 * login, profile, template lookup, report creation, presigned upload, processing and download. The
 * second covers failures at login and at report creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using Xunit;
using Server = PolygraphReportsServer.PolygraphReportsServer;

namespace CPSProUI.Reports.Tests {
    /// <summary>The online report client against the local report server (one server per test).</summary>
    public class ReportsOnlineTests : IDisposable {
        /// <summary>
        /// One server per test instance; Dispose stops it after the test.
        /// </summary>
        private readonly Server _server = new Server("YOUR_API_SECRET");
        private readonly ApiClient _client;

        public ReportsOnlineTests() {
            // The first account has one credit and no MFA; the second needs an MFA code and has no
            // credits.
            _server.Accounts.Add(new PolygraphReportsServer.Account { Name = "Ann Examiner", Email = "ann@example.org", Password = "pw", Credits = 1 });
            _server.Accounts.Add(new PolygraphReportsServer.Account { Name = "Mfa User", Email = "mfa@example.org", Password = "pw", MfaCode = "123456", Credits = 0 });
            var template = new PolygraphReportsServer.ReportTemplate { Id = 7, Name = "Specific Issue" };
            // The third element marks the document as required, which the created report exposes
            // as IsRequired.
            template.Documents.Add(("Exam audio", "audio", true));
            _server.Templates.Add(template);
            Environment.SetEnvironmentVariable("PRINONIA_POLYGRAPHREPORTS_URL", _server.BaseAddress);
            _client = new ApiClient();
        }

        /// <summary>
        /// The client is disposed before the server it talks to.
        /// </summary>
        public void Dispose() { _client.Dispose(); _server.Dispose(); }

        private async Task<AuthDetails> Login(string email, string mfa = null) {
            var login = await _client.LoginAsync(email, "pw", mfa);
            // Expiry is computed locally as the current time plus ExpiresIn seconds.
            return new AuthDetails { AccountName = login.User.Email, AccessToken = login.AccessToken, TokenExpiration = DateTime.Now.AddSeconds(login.ExpiresIn) };
        }

        [Fact(Timeout = 20000)]
        public async Task OnlineReport_LoginCreateUploadProcessDownload() {
            var auth = await Login("ann@example.org");
            Assert.Equal(1, (await _client.GetProfileAsync(auth)).Credits);
            var template = (await _client.GetTemplatesAsync(auth)).Single();

            var report = await _client.CreateReportAsync(auth, "Case 12 Report", template.Id, false);
            var doc = report.Documents.Single();
            Assert.True(doc.IsRequired);

            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // 10000 zero bytes; the last progress value reported during upload must equal this
            // size.
            File.WriteAllBytes(file, new byte[10000]);
            var urls = await _client.GetPresignedUrlsAsync(auth, report.Id, new List<SourceDocumentUploadInfo> {
                new SourceDocumentUploadInfo { DocumentId = doc.Id, Filename = "exam.wav", ContentType = "audio/wav" } });
            long lastProgress = 0;
            // Only the latest byte count reported is kept.
            await _client.UploadFileToS3Async(urls.Documents.Single().PresignedUrl, file, "audio/wav", (sent, total) => lastProgress = sent);
            File.Delete(file);
            Assert.Equal(10000, lastProgress);

            // The status is read straight after starting, and the server already reports
            // completed.
            Assert.Equal("processing", (await _client.StartProcessingReportAsync(auth, report.Id)).Status);
            Assert.Equal("completed", (await _client.GetReportStatusAsync(auth, report.Id)).Status);
            // Read as ASCII to check the PDF header and the upload size the report lists.
            var pdf = Encoding.ASCII.GetString(await _client.DownloadReport(auth, report.Id, "pdf"));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("exam.wav: 10000 bytes", pdf);
            // Processing the report used the account's only credit.
            Assert.Equal(0, (await _client.GetProfileAsync(auth)).Credits);
        }

        [Fact(Timeout = 20000)]
        public async Task Login_MfaWrongPasswordAndNoCredits() {
            // Without a code, the MFA account is refused with a dedicated exception.
            await Assert.ThrowsAsync<MFACodeRequiredException>(() => _client.LoginAsync("mfa@example.org", "pw"));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => _client.LoginAsync("ann@example.org", "wrong"));
            var auth = await Login("mfa@example.org", "123456");
            // This account has no credits, so creating a report fails.
            await Assert.ThrowsAsync<InsufficientCreditsException>(() => _client.CreateReportAsync(auth, "x", 7, false));
            // The format is case-sensitive: upper-case "PDF" is rejected.
            await Assert.ThrowsAsync<ArgumentException>(() => _client.DownloadReport(auth, 1, "PDF"));
        }
    }
}
