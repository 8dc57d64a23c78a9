// Stand-in for the online report service (polygraphreports) that CPSProUI.PolygraphReports.ApiClient
// calls under /api/v1: login (with optional MFA), register, profile, login-link, report-templates,
// reports/create (spends a credit), reports/{id}/upload-documents (hands out upload URLs on this
// server), PUT upload/{id}/{doc}, start-processing, status, delete and download/pdf (a PDF listing
// the report and its uploaded documents). Listens on 127.0.0.1 only; set PRINONIA_POLYGRAPHREPORTS_URL
// to BaseAddress.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PolygraphReportsServer {
    public class Account {
        public string Name, Email, Password, MfaCode;
        public int Credits;
    }

    public class ReportTemplate {
        public int Id; public string Name;
        /// <summary>Documents a report of this template asks for: (name, general file type, required).</summary>
        public List<(string Name, string Type, bool Required)> Documents = new List<(string, string, bool)>();
    }

    public class StoredReport {
        public int Id; public string Name; public int TemplateId; public string Owner;
        public string Status = "draft", StatusMessage = "Waiting for documents";
        public List<JObject> Documents = new List<JObject>();
        public ConcurrentDictionary<int, (string FileName, byte[] Data)> Uploads = new ConcurrentDictionary<int, (string, byte[])>();
    }

    public class PolygraphReportsServer : IDisposable {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Account> _tokens = new ConcurrentDictionary<string, Account>();
        private int _nextReport = 1;

        public string Secret { get; }
        public List<Account> Accounts { get; } = new List<Account>();
        public List<ReportTemplate> Templates { get; } = new List<ReportTemplate>();
        public ConcurrentDictionary<int, StoredReport> Reports { get; } = new ConcurrentDictionary<int, StoredReport>();
        /// <summary>Seconds a login token stays valid.</summary>
        public int TokenLifetime { get; set; } = 7 * 24 * 3600;
        public string BaseAddress { get; }

        public PolygraphReportsServer(string secret) {
            Secret = secret;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult ar) {
            HttpListenerContext ctx;
            try { ctx = _listener.EndGetContext(ar); } catch { return; }
            _listener.BeginGetContext(OnContext, null);
            try { Handle(ctx); }
            catch (Exception ex) { Reply(ctx, 500, Error("Server Error", ex.Message)); }
        }

        private static JObject Data(object data, string message = "OK") { return new JObject { ["Data"] = data == null ? null : JToken.FromObject(data), ["Message"] = message }; }
        private static JObject Error(string error, string message) { return new JObject { ["Error"] = error, ["Message"] = message }; }

        private static void Reply(HttpListenerContext ctx, int status, JObject body) {
            Reply(ctx, status, Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), "application/json");
        }

        private static void Reply(HttpListenerContext ctx, int status, byte[] body, string contentType) {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private void Handle(HttpListenerContext ctx) {
            var req = ctx.Request;
            byte[] raw;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); raw = ms.ToArray(); }
            var path = req.Url.AbsolutePath.TrimEnd('/');
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (req.HttpMethod == "PUT" && parts.Length == 3 && parts[0] == "upload") {
                var upReport = Reports[int.Parse(parts[1])];
                int docId = int.Parse(parts[2]);
                var doc = upReport.Documents.First(d => (int)d["Id"] == docId);
                upReport.Uploads[docId] = ((string)doc["FileName"], raw);
                Reply(ctx, 200, new byte[0], "text/plain");
                return;
            }
            if (parts.Length < 3 || parts[0] != "api" || parts[1] != "v1") { Reply(ctx, 404, Error("Not Found", path)); return; }
            var body = raw.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(raw)) : new JObject();
            string route = string.Join("/", parts.Skip(2));

            if (route == "login" && req.HttpMethod == "POST") {
                if ((string)body["Secret"] != Secret) { Reply(ctx, 401, Error("Unauthorized", "Invalid client secret")); return; }
                var acc = Accounts.FirstOrDefault(a => a.Email == (string)body["Email"] && a.Password == (string)body["Password"]);
                if (acc == null) { Reply(ctx, 401, Error("Unauthorized", "Invalid credentials")); return; }
                if (acc.MfaCode != null && (string)body["MfaCode"] != acc.MfaCode) { Reply(ctx, 401, Error("Unauthorized", "Invalid MFA code")); return; }
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = acc;
                Reply(ctx, 200, Data(new { AccessToken = token, ExpiresIn = TokenLifetime, User = new { acc.Name, acc.Email } }));
                return;
            }
            if (route == "register" && req.HttpMethod == "POST") {
                if ((string)body["Secret"] != Secret) { Reply(ctx, 401, Error("Unauthorized", "Invalid client secret")); return; }
                if (string.IsNullOrEmpty((string)body["Email"]) || Accounts.Any(a => a.Email == (string)body["Email"])) { Reply(ctx, 422, Error("Validation Error", "The email is invalid or already taken")); return; }
                var acc = new Account { Name = (string)body["Name"], Email = (string)body["Email"], Password = (string)body["Password"] };
                lock (Accounts) Accounts.Add(acc);
                Reply(ctx, 201, JObject.FromObject(new { Message = "Registered", User = new { acc.Name, acc.Email } }));
                return;
            }

            var auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ") || !_tokens.TryGetValue(auth.Substring(7), out var user)) {
                Reply(ctx, 401, Error("Unauthorized", "Missing or invalid token"));
                return;
            }

            if (route == "profile") { Reply(ctx, 200, Data(new { User = new { user.Name, user.Email }, user.Credits })); return; }
            if (route == "login-link") { Reply(ctx, 200, Data(new { Url = BaseAddress + "dashboard?token=" + auth.Substring(7), ExpiresAt = DateTime.UtcNow.AddMinutes(5) })); return; }
            if (route == "report-templates") { Reply(ctx, 200, Data(new { ReportTemplates = Templates.Select(t => new { t.Id, t.Name }) })); return; }
            if (route == "reports/create" && req.HttpMethod == "POST") {
                var template = Templates.FirstOrDefault(t => t.Id == (int)body["ReportTemplateId"]);
                if (template == null) { Reply(ctx, 422, Error("Validation Error", "Unknown report template")); return; }
                lock (user) {
                    if (user.Credits < 1) { Reply(ctx, 402, Error("Insufficient Credits", "No credits left on this account")); return; }
                    user.Credits--;
                }
                var report = new StoredReport { Id = System.Threading.Interlocked.Increment(ref _nextReport) - 1, Name = (string)body["Name"], TemplateId = template.Id, Owner = user.Email };
                int docId = 1;
                foreach (var d in template.Documents)
                    report.Documents.Add(new JObject { ["Id"] = report.Id * 100 + docId++, ["Name"] = d.Name, ["GeneralFileType"] = d.Type, ["IsRequired"] = d.Required });
                Reports[report.Id] = report;
                Reply(ctx, 201, Data(ReportJson(report)));
                return;
            }
            if (parts.Length >= 5 && parts[2] == "reports" && int.TryParse(parts[3], out var id)) {
                if (!Reports.TryGetValue(id, out var report) || report.Owner != user.Email) { Reply(ctx, 404, Error("Not Found", "No such report")); return; }
                switch (parts[4]) {
                    case "status":
                        // A started report is done by the time it is asked about again.
                        if (report.Status == "processing") { report.Status = "completed"; report.StatusMessage = "Report is ready"; }
                        Reply(ctx, 200, Data(ReportJson(report)));
                        return;
                    case "delete":
                        Reports.TryRemove(id, out _);
                        Reply(ctx, 200, Data(null, "Report deleted"));
                        return;
                    case "upload-documents":
                        var urls = new JArray();
                        foreach (JObject d in body["Documents"]) {
                            var doc = report.Documents.FirstOrDefault(x => (int)x["Id"] == (int)d["DocumentId"]);
                            if (doc == null) { Reply(ctx, 422, Error("Validation Error", "Unknown document " + d["DocumentId"])); return; }
                            doc["FileName"] = d["Filename"]; doc["ContentType"] = d["ContentType"];
                            urls.Add(new JObject { ["SourceDocumentId"] = doc["Id"], ["UploadUrl"] = $"{BaseAddress}upload/{report.Id}/{doc["Id"]}" });
                        }
                        report.Status = "uploading"; report.StatusMessage = "Waiting for uploads";
                        Reply(ctx, 200, Data(new JObject { ["ReportStatus"] = report.Status, ["ReportStatusMessage"] = report.StatusMessage, ["PresignedUrls"] = urls }));
                        return;
                    case "start-processing":
                        var missing = report.Documents.Where(d => (bool)d["IsRequired"] && !report.Uploads.ContainsKey((int)d["Id"])).Select(d => (string)d["Name"]).ToList();
                        if (missing.Count > 0) { report.Status = "failed"; report.StatusMessage = "Missing documents: " + string.Join(", ", missing); }
                        else { report.Status = "processing"; report.StatusMessage = "Processing " + report.Uploads.Count + " document(s)"; }
                        Reply(ctx, 200, Data(ReportJson(report)));
                        return;
                    case "download":
                        if (report.Status != "completed") { Reply(ctx, 409, Error("Conflict", "Report is not ready")); return; }
                        if (parts.Length < 6 || parts[5] != "pdf") { Reply(ctx, 415, Error("Unsupported", "Only pdf is produced here")); return; }
                        Reply(ctx, 200, Pdf(report), "application/pdf");
                        return;
                }
            }
            Reply(ctx, 404, Error("Not Found", path));
        }

        private static JObject ReportJson(StoredReport r) {
            return new JObject {
                ["Id"] = r.Id, ["Name"] = r.Name, ["Status"] = r.Status, ["StatusMessage"] = r.StatusMessage,
                ["Documents"] = new JArray(r.Documents.Select(d => new JObject { ["Id"] = d["Id"], ["Name"] = d["Name"], ["GeneralFileType"] = d["GeneralFileType"], ["IsRequired"] = d["IsRequired"] }))
            };
        }

        /// <summary>A one-page PDF naming the report and each uploaded document with its size.</summary>
        private static byte[] Pdf(StoredReport r) {
            var lines = new List<string> { "Report: " + r.Name };
            lines.AddRange(r.Uploads.OrderBy(u => u.Key).Select(u => $"{u.Value.FileName}: {u.Value.Data.Length} bytes"));
            var text = new StringBuilder("BT /F1 12 Tf 50 780 Td 16 TL");
            foreach (var l in lines) text.Append(" (" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
            text.Append(" ET");
            var objects = new[] {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++) { offsets.Add(pdf.Length); pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public void Dispose() { try { _listener.Stop(); _listener.Close(); } catch { } }
    }
}
