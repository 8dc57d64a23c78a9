/*
 * Collects usage events in memory, publishes them as a hand-built JSON batch to a telemetry
 * service over HTTP, and asks the service for an application's latest released version. Each Event
 * carries a per-process session id, a hashed machine id and an OS description; the machine id and
 * OS string are computed once and cached in static fields. Record queues events on a Telemetry
 * instance, and Publish sends the whole queue with retries, putting unsent events back at the
 * front. The organization id set by SetOrgId is static and is read when events are serialized, not
 * when they are recorded.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Management;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;


namespace UEHandling {
    public class Telemetry {
        /// <summary>
        /// Pending events for this instance, oldest first; Publish empties it while sending.
        /// </summary>
        private List<Event> _events = new List<Event>();

        public class Event {
            /// <summary>
            /// Generated once per process when Event is first used, so all events of a run share
            /// one session id.
            /// </summary>
            public static string _SessionId = Guid.NewGuid().ToString();

            public string SessionId = _SessionId;
            public string Name;
            public string MId;
            public string AppId;
            public string Os;
            public int NumProc;
            public string AppVer;
            public Dictionary<string, string> Params = new Dictionary<string, string>();

            /// <summary>
            /// MId and NumProc are left unset here; FromApp fills them in.
            /// </summary>
            public Event(string eventName, string appId, string os, string appVer) {
                Name = eventName;
                AppId = appId;
                Os = os;
                AppVer = appVer;
            }

            /// <summary>
            /// Writes JSON by hand; the param names and values, which callers fill, are escaped
            /// for quotes and backslashes.
            /// </summary>
            public void ToJson(StringBuilder sb) {
                sb.AppendLine("{");
                sb.Append("  \"eventName\":\"");
                sb.Append(Name);
                sb.AppendLine("\",");

                sb.Append("  \"appId\":\"");
                sb.Append(AppId);
                sb.AppendLine("\",");

                sb.Append("  \"sessionId\":\"");
                sb.Append(SessionId);
                sb.AppendLine("\",");

                sb.Append("  \"os\":\"");
                sb.Append(Os);
                sb.AppendLine("\",");

                // numProc is omitted when it is zero, so events built with the constructor alone
                // send no processor count.
                if (NumProc != 0) {
                    sb.Append("  \"numProc\":");
                    sb.Append(NumProc);
                    sb.AppendLine(",");
                }

                sb.Append("  \"appVer\":\"");
                sb.Append(AppVer);
                sb.AppendLine("\",");

                sb.Append("  \"machineId\":\"");
                sb.Append(MId);
                sb.AppendLine("\",");
                // Read from the static Telemetry.OrgId at serialization time, so it also applies
                // to events recorded before SetOrgId; an empty value omits the key.
                if (!string.IsNullOrEmpty(OrgId)) {
                    sb.Append("  \"orgId\":\"");
                    sb.Append(OrgId);
                    sb.AppendLine("\",");
                }

                sb.Append("  \"params\": {");
                if (Params.Count > 0) {
                    int n = 0;
                    foreach (string k in Params.Keys) {
                        string v = Params[k];
                        // A separator goes before every pair except the first, so there is no
                        // trailing comma; two params give "a": "1",\n "b": "2".
                        if (n > 0) {
                            sb.Append(",\n");
                        }
                        sb.Append("    \"");
                        sb.Append(JsonEscape(k));
                        sb.Append("\": \"");
                        sb.Append(JsonEscape(v));
                        sb.Append("\"");
                        n++;
                    }
                }
                sb.AppendLine("  }");

                sb.Append("}");
            }

            private static string JsonEscape(string s) {
                // Null becomes an empty string. Backslashes are doubled before quotes are escaped,
                // so the backslash added for a quote is not doubled again.
                return s == null ? "" : s.Replace("\\", "\\\\").Replace("\"", "\\\"");
            }

            public string ToJson() {
                StringBuilder sb = new StringBuilder();
                ToJson(sb);
                return sb.ToString();
            }

            /// <summary>
            /// AppId joins the entry assembly name with the process bitness, e.g. "MyApp 64bit",
            /// and AppVer is the full four-part assembly version. Requires an entry assembly.
            /// </summary>
            public static Event FromApp(string eventId) {
                AssemblyName name = Assembly.GetEntryAssembly().GetName();
                return new Event(eventId, name.Name + " " + (Environment.Is64BitProcess ? "64bit" : "32bit"), GetOSNameAndVersion(), name.Version.ToString()) {
                    MId = GetMachineId(),
                    NumProc = Environment.ProcessorCount
                };
            }
        }

        /// <summary>
        /// One client serves all requests. The 5-second timeout bounds each attempt, and a timeout
        /// surfaces as an exception that the retry loops catch.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = CreateHttpClient();

        private static string OrgId = "";

        /// <summary>
        /// Address of the telemetry service; the environment variable points a run or test at another
        /// (e.g. local) server.
        /// </summary>
        public static string BaseAddress = Environment.GetEnvironmentVariable("PRINONIA_TELEMETRY_URL") ?? "https://api.telemetry.example";

        private static HttpClient CreateHttpClient() {
            return new HttpClient() {
                Timeout = TimeSpan.FromSeconds(5)
            };
        }

        public static void SetOrgId(string orgId) {
            OrgId = orgId;
        }

        /// <summary>
        /// Returns this so calls can be chained, e.g. t.Record(a).Record(b).Publish().
        /// </summary>
        public Telemetry Record(Event e) {
            _events.Add(e);
            return this;
        }

        /// <summary>
        /// Up to 4 attempts with delays of 0.5, 1, 1.5 and 2 s. Events are taken from the queue
        /// while sending and put back after the last failure, so they stay queued for the next Publish.
        /// </summary>
        public async void Publish() {
            // The queue is copied and cleared before the first await, so events recorded during
            // sending wait for the next Publish and end up after the re-inserted batch.
            if (_events.Count > 0) {
                List<Event> batch = new List<Event>(_events);
                _events.Clear();
                for (int attemptNumber = 1; attemptNumber <= 4; attemptNumber++) {
                    try {
                        StringContent content = new StringContent(SerializeToJson(batch), Encoding.UTF8, "application/json");
                        using (HttpResponseMessage r = await SharedHttpClient.PutAsync(BaseAddress + "/events", content)) {
                            r.EnsureSuccessStatusCode();
                        }
                        // Clearing the batch makes the InsertRange below add nothing after a
                        // success.
                        batch.Clear();
                        break;
                    }
                    catch (Exception e) {
                        // Any failure, including a non-success status from EnsureSuccessStatusCode
                        // or a timeout, is printed to the console and retried.
                        Console.WriteLine(e.ToString());
                        await Task.Delay(TimeSpan.FromSeconds(attemptNumber * 0.5));
                    }
                }
                _events.InsertRange(0, batch);
            }
        }

        /// <summary>
        /// Sends a GET to {BaseAddress}/{appName}/release and takes the first
        /// "version":"x.y[.z[.w]]" value, filling missing parts with 0, so "2.5" becomes 2.5.0.0. A
        /// response without that field returns null at once without retrying; exceptions are
        /// retried up to four times before null is returned.
        /// </summary>
        public async Task<Version> GetLatestVersion(string appName) {
            for (int attemptNumber = 1; attemptNumber <= 4; attemptNumber++) {
                try {
                    Match m = Regex.Match(await SharedHttpClient.GetStringAsync(BaseAddress + "/" + appName + "/release"), @"""version""\s*:\s*""(\d+\.\d+[\.\d]*)""");
                    if (m.Success) {
                        Version v = new Version(m.Groups[1].Value);
                        if (v.Build == -1) {
                            v = new Version(v.Major, v.Minor, 0, 0);
                        }
                        if (v.Revision == -1) {
                            v = new Version(v.Major, v.Minor, v.Build, 0);
                        }
                        return v;
                    }
                    break;
                }
                catch (Exception e) {
                    Console.WriteLine(e.ToString());
                    await Task.Delay(TimeSpan.FromSeconds(attemptNumber * 0.5));
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps the events as {"events": [ ... ]} with ",\n" between objects; an empty list gives
        /// {"events": []}.
        /// </summary>
        private static string SerializeToJson(List<Event> events) {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"events\": [");
            for (int i = 0; i < events.Count; i++) {
                events[i].ToJson(sb);
                if (i < events.Count - 1) {
                    sb.Append(",\n");
                }
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// Prefers the MachineGuid value from the 64-bit registry view of HKLM. A missing key, a
        /// missing value or an access error leaves id empty and falls through to the fallback.
        /// </summary>
        private static string GetMachineGuid() {
            string id = "";

            try {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)) {
                    using (RegistryKey registryKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")) {
                        if (registryKey != null) {
                            id = registryKey.GetValue("MachineGuid").ToString();
                        }
                    }
                }
            }
            catch {
            }

            if (string.IsNullOrEmpty(id)) {
                // In the cloud there is not WMI available, never mind registry values available.
                // Instead we'll make a fake GUID. This is used by web apps to maintain some data
                try {
                    // The fallback id lives in a .machineid file under the common application data
                    // folder, so later runs reuse it.
                    var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinonia", ".machineid");
                    try {
                        id = File.ReadAllText(file);
                    }
                    catch {
                    }
                    // When the file is missing or empty, a new GUID is generated and written. If
                    // writing fails, that GUID is still returned, so the next run gets a different
                    // one. Any other failure leaves id empty.
                    if (string.IsNullOrEmpty(id)) {
                        id = Guid.NewGuid().ToString();
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, id);
                    }
                }
                catch { }
            }


            return id;
        }

        /// <summary>
        /// Cached after the first call. Dashes are removed and the text is lowercased before
        /// hashing, so a registry GUID and a file GUID both end up as 64 uppercase hex characters.
        /// </summary>
        public static string GetMachineId() {
            if (MachineId == null) {
                MachineId = GetHashedValue((GetMachineGuid() ?? "").Replace("-", "").ToLower());
            }
            return MachineId;
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 uppercase hex characters, or the input
        /// unchanged if hashing throws.
        /// </summary>
        public static string GetHashedValue(string text) {
            try {
                var hashProvider = SHA256.Create();
                hashProvider.Initialize();
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                hashProvider.TransformFinalBlock(bytes, 0, bytes.Length);
                var sb = new StringBuilder();
                foreach (var b in hashProvider.Hash) {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
            catch {
                return text;
            }

        }

        /// <summary>
        /// Both caches are filled on first use and never refreshed within a process.
        /// </summary>
        private static string OsNameAndVersion = null;
        private static string MachineId = null;

        /// <summary>
        /// Starts from Environment.OSVersion. When the WMI query succeeds, it uses the
        /// Win32_OperatingSystem caption plus service pack, bitness and version instead, e.g.
        /// "Microsoft Windows … Pro" becomes "Windows … Pro x64 (&lt;Version&gt;)". A failure after
        /// the caption is read keeps the partial text, and the result is cached.
        /// </summary>
        public static string GetOSNameAndVersion() {
            if (OsNameAndVersion == null) {
                OsNameAndVersion = Environment.OSVersion.ToString();

                try {
                    ManagementObjectSearcher win32os = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"); // could throw
                    ManagementObject obj = win32os.Get().Cast<ManagementObject>().First();
                    OsNameAndVersion = (obj["Caption"] as string).Trim();
                    string servicePackMajor = obj["ServicePackMajorVersion"].ToString();
                    string servicePackMinor = obj["ServicePackMinorVersion"].ToString();
                    string versionString = obj["Version"].ToString();

                    // A service pack is added only when a part is nonzero: major 1 with minor 0
                    // gives " SP 1", and major 1 with minor 2 gives " SP 1.2".
                    if ((servicePackMajor != "" && servicePackMajor != "0") || (servicePackMinor != "" && servicePackMinor != "0")) {
                        OsNameAndVersion = OsNameAndVersion + " SP " + servicePackMajor;
                        if (servicePackMinor != "" && servicePackMinor != "0") {
                            OsNameAndVersion = OsNameAndVersion + "." + servicePackMinor;
                        }
                    }

                    OsNameAndVersion += Environment.Is64BitOperatingSystem ? " x64" : " x86";
                    OsNameAndVersion = OsNameAndVersion + " (" + versionString + ")";
                }
                catch {
                }

                // strip microsoft off the front of windows server os names
                if (OsNameAndVersion.StartsWith("Microsoft"))
                    OsNameAndVersion = OsNameAndVersion.Substring("Microsoft".Length + 1);
            }

            return OsNameAndVersion;
        }


    }
}
