// Stand-in for the telemetry service (api.telemetry.example) that UEHandling.Telemetry calls:
// PUT /events stores the posted event batch, GET /<app>/release answers the release version set
// for that app. It listens on 127.0.0.1 only; point Telemetry.BaseAddress at BaseAddress.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TelemetryServer {
    public class TelemetryServer : IDisposable {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Event batches received, in order.</summary>
        public BlockingCollection<string> ReceivedEvents { get; } = new BlockingCollection<string>();

        /// <summary>Latest release version per application name.</summary>
        public ConcurrentDictionary<string, string> Releases { get; } = new ConcurrentDictionary<string, string>();

        public string BaseAddress { get; }

        /// <summary>Starts on the given port, or on a free one when port is 0.</summary>
        public TelemetryServer(int port = 0) {
            if (port == 0) {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseAddress + "/");
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar) {
            HttpListenerContext ctx;
            try {
                ctx = _listener.EndGetContext(ar);
                _listener.BeginGetContext(OnRequest, null);
            } catch (Exception) {
                return; // stopped
            }
            string[] parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            string answer = null;
            if (ctx.Request.HttpMethod == "PUT" && parts.Length == 1 && parts[0] == "events") {
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    ReceivedEvents.Add(reader.ReadToEnd());
                answer = "{}";
            } else if (ctx.Request.HttpMethod == "GET" && parts.Length == 2 && parts[1] == "release"
                       && Releases.TryGetValue(parts[0], out string version)) {
                answer = "{\"app\":\"" + parts[0] + "\",\"version\":\"" + version + "\"}";
            }
            ctx.Response.StatusCode = answer == null ? 404 : 200;
            if (answer != null) {
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            ctx.Response.Close();
        }

        public void Dispose() {
            _listener.Close();
        }
    }
}
