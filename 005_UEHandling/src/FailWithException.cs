/*
 * Catches unhandled exceptions from the AppDomain and, after AttachTo, from a WPF Application's
 * dispatcher, and turns each one into a plain-text crash report. Per-type ExceptionHandler
 * delegates get the first chance, and one that returns true stops processing. Otherwise Fail
 * gathers product, machine, process, assembly and runtime information plus the formatted exception
 * chain, and DispatchFail hands the report to every registered IFailHandler; the
 * unhandled-exception paths then exit with code 1. The handler tables and SupportEmail are static
 * and shared by all callers, and the static constructor registers DefaultHandler and hooks the
 * AppDomain event on first use of the class.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Mail;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace UEHandling {
    public class FailWithException {

        /// <summary>
        /// Handlers keyed by the exact exception type they were registered for; each list keeps
        /// registration order, which is the order they are tried in.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<ExceptionHandler>> m_handlers = new Dictionary<Type, List<ExceptionHandler>>();
        /// <summary>
        /// Report sinks, called in order by DispatchFail; the static constructor adds
        /// DefaultHandler first.
        /// </summary>
        private static System.Collections.Generic.List<IFailHandler> m_failHandlers = new List<IFailHandler>();
        /// <summary>
        /// Passed to every fail handler; it stays null until AttachTo sets it.
        /// </summary>
        public static string SupportEmail { get; private set; }

        /// <summary>
        /// Mirrors the native MINIDUMP_EXCEPTION_INFORMATION layout for the dbghelp
        /// MiniDumpWriteDump import; Pack = 4 sets the field alignment the marshaller uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_EXCEPTION_INFORMATION {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            public int ClientPointers;
        }

        /// <summary>
        /// Runs once, before the first use of any static member (AttachTo, for example), so the
        /// AppDomain hook and the default sink exist before any report can be produced.
        /// </summary>
        static FailWithException() {
            ApplicationRunningInformation.Instance.Init();
            AddFailHandler(new DefaultHandler());
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Only a System.Windows.Application gets a dispatcher hook; for any other object only the
        /// support email is stored, and the AppDomain-level handling still applies.
        /// </summary>
        public static void AttachTo(Object application, string supportEmail) {
            SupportEmail = supportEmail;
            if (application is System.Windows.Application) {
                var wpfApp = application as System.Windows.Application;
                wpfApp.DispatcherUnhandledException += app_DispatcherUnhandledException;
            }
        }

        /// <summary>
        /// Adding the same delegate twice for one type is ignored. Matching differs by source: the
        /// dispatcher path looks only at the exception's exact type, while the AppDomain path also
        /// tries handlers registered for its base types.
        /// </summary>
        public static void AddExceptionHandler(Type exceptionType, ExceptionHandler handler) {
            List<ExceptionHandler> handlers;
            if (!m_handlers.ContainsKey(exceptionType)) {
                handlers = new List<ExceptionHandler>();
                m_handlers.Add(exceptionType, handlers);
            } else
                handlers = m_handlers[exceptionType];

            if (!handlers.Contains(handler))
                handlers.Add(handler);
        }

        /// <summary>
        /// Duplicates are ignored, so a sink is called at most once per report.
        /// </summary>
        public static void AddFailHandler(IFailHandler handler) {
            if (!m_failHandlers.Contains(handler)) {
                m_failHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Removing a handler that is not registered does nothing; removing DefaultHandler leaves
        /// only the sinks the caller added.
        /// </summary>
        public static void RemoveFailHandler(IFailHandler handler) {
            if (m_failHandlers.Contains(handler)) {
                m_failHandlers.Remove(handler);
            }
        }

        private static void DispatchFail(string title, string message, Exception e, object customerInfo) {
            // A sink that throws is skipped silently, so the remaining sinks still receive the
            // report.
            foreach (var handler in m_failHandlers) {
                try {
                    handler.Fail(title, message, SupportEmail, e, customerInfo);
                } catch { }
            }
        }

        /// <summary>
        /// Only handlers registered for the exception's exact runtime type are consulted, so a
        /// subclass of a registered type falls through to the report. If no handler returns true,
        /// the report is dispatched and the process ends.
        /// </summary>
        private static void app_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            if (m_handlers.ContainsKey(e.Exception.GetType())) {
                foreach (var handler in m_handlers[e.Exception.GetType()]) {
                    if (handler(e.Exception)) {
                        e.Handled = true;
                        return;
                    }
                }
            }

            Fail(e.Exception, CreateDump());
            e.Handled = true;
            Environment.Exit(1);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 text as 64 uppercase hex characters, or the text
        /// unchanged if hashing throws.
        /// </summary>
        private static string GetHashedValue(string text) {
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
            } catch {
                return text;
            }
        }


        /// <summary>
        /// Builds the report top to bottom: product, ids, OS and process statistics, assemblies
        /// from the entry assembly's folder, runtime information pairs, then the exception chain.
        /// When e is null only the environment sections are written, and the title falls back to
        /// the assembly title. dumpfilepath only adds its file name to the header.
        /// </summary>
        public static void Fail(Exception e, string dumpfilepath) {

            var sb = new StringBuilder();
            // Receives a MailAddress for a valid Examiner Email or the raw string for Customer
            // Info; the last matching pair wins. It is passed to the sinks as customerInfo.
            object customerEmail = null;
            var currentAssembly = Assembly.GetEntryAssembly();
            string productName = "";
            string title = "";
            // Product and title stay empty if the entry assembly lacks the matching attribute.
            foreach (Object attrib in currentAssembly.GetCustomAttributes(false)) {
                if (attrib is AssemblyProductAttribute) {
                    productName = ((AssemblyProductAttribute)attrib).Product;
                }
                else if (attrib is AssemblyTitleAttribute) {
                    title = ((AssemblyTitleAttribute)attrib).Title;
                }
            }

            sb.AppendLine(string.Format("PRODUCT:\t{0}", productName));
            // If the domain lookup or the id generation throws, the whole MID/UPID block,
            // including the dump file name, is left out and the report continues.
            try {
                string header = "MID:\t\t{0}" + Environment.NewLine + "UPID:\t\t{1}{2}" + Environment.NewLine;
                string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                // UPID hashes the domain name joined with the user name, so the report holds a
                // 64-character hash rather than the names themselves.
                sb.Append(string.Format(header, Telemetry.GetMachineId(), GetHashedValue(domainName + System.Environment.UserName), dumpfilepath != null ? (Environment.NewLine + "Dumpfile: " +  Path.GetFileName(dumpfilepath)) : string.Empty));
            } catch { }
            sb.Append("OS Version:\t\t");
            sb.Append(Environment.OSVersion);
            sb.Append(Environment.Is64BitOperatingSystem ? " 64bit" : "");
            sb.AppendLine();
            sb.Append("Number Of Processors:\t");
            sb.Append(Environment.ProcessorCount);
            sb.AppendLine();
            sb.Append("Total Memory Working Set:\t");
            // Converts bytes to megabytes rounded to two decimals; for example, a working set of
            // 157286400 bytes gives 150.
            double roundedMemory = Math.Round(((Environment.WorkingSet / 1024.0) / 1024.0), 2);
            sb.Append(roundedMemory);
            sb.Append(" MB");
            sb.AppendLine();
            Process currentProcess = Process.GetCurrentProcess();
            long procMem = currentProcess.VirtualMemorySize64;
            int numThreads = currentProcess.Threads.Count;
            var runningTime = DateTime.Now - currentProcess.StartTime;
            sb.Append("Total Virtual Memory:\t");
            roundedMemory = Math.Round(((procMem / 1024.0) / 1024.0), 2);
            sb.Append(roundedMemory);
            sb.Append(" MB");
            sb.AppendLine();
            sb.Append("Process Run Time:\t\t");
            sb.Append(runningTime);
            sb.Append(" (");
            // CPU time over wall time, rounded to four decimals before scaling; for example, 3 s
            // of CPU in 60 s gives 0.05 and prints 5. CPU time is summed over all threads, so work
            // spread over several cores can exceed 100.
            sb.Append(100 * Math.Round((currentProcess.TotalProcessorTime.TotalMilliseconds / runningTime.TotalMilliseconds), 4));
            sb.Append(" % processor utilization)");
            sb.AppendLine();
            sb.Append("Managed Memory Allocated:\t");
            // Passing false reads the current managed heap size without forcing a collection.
            roundedMemory = Math.Round(((System.GC.GetTotalMemory(false) / 1024.0) / 1024.0), 2);
            sb.Append(roundedMemory);
            sb.Append(" MB");
            sb.AppendLine();
            sb.Append(numThreads);
            sb.Append(" threads and ");
            sb.Append(currentProcess.HandleCount);
            sb.Append(" handles in memory at this time");
            sb.AppendLine();
            sb.Append("Current UI Culture: ");
            sb.Append(System.Globalization.CultureInfo.CurrentUICulture.EnglishName);
            sb.AppendLine();
            sb.AppendLine();

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            sb.AppendLine("Assemblies:");
            foreach (var a in assemblies) {
                try {
                    // Lists only non-dynamic assemblies loaded from the entry assembly's folder
                    // (the path match ignores case); an assembly whose location or file header
                    // cannot be read is dropped by the catch.
                    if (!a.IsDynamic && string.Compare(Path.GetDirectoryName(a.Location), Path.GetDirectoryName(currentAssembly.Location), true) == 0) {
                        sb.Append(GetFormattedAssemblyVersion(a));
                    }
                } catch { }
            }
            sb.AppendLine();

            // Pairs supplied by ApplicationRunningInformation, which the static constructor
            // initialized; the whole section is omitted when there are none.
            var examinerInfo = ApplicationRunningInformation.Instance.GetInfoPairs();
            if (examinerInfo != null && examinerInfo.Count > 0) {
                sb.AppendLine(" *** [Application Runtime Information] ****************************************************");
                foreach (var pair in examinerInfo) {
                    sb.Append("\t* ");
                    sb.Append(pair.Key);
                    sb.Append(": ");
                    sb.Append(pair.Value);

                    // The value is read as a UTC time and its age in minutes is appended; a time
                    // 90 seconds old adds "(1.5 minutes ago)". A value that does not parse is
                    // printed without it.
                    if (string.Compare(pair.Key, "Last Stat Collection Time", true) == 0) {
                        DateTime collectionTime = DateTime.UtcNow;
                        if (DateTime.TryParse(pair.Value, out collectionTime)) {
                            sb.Append(string.Format(" UTC ({0} minutes ago)", Math.Round((DateTime.UtcNow - collectionTime).TotalMinutes, 2)));
                        }
                    }
                    else if (string.Compare(pair.Key, "Examiner Email", true) == 0) {
                        customerEmail = null;
                        if (pair.Value != null) {
                            try {
                                // An address that MailAddress rejects leaves customerEmail null
                                // instead of failing the report.
                                customerEmail = new MailAddress(pair.Value);
                            } catch {
                                customerEmail = null;
                            }
                        }
                    }
                    else if (string.Compare(pair.Key, "Customer Info", true) == 0) {
                        customerEmail = pair.Value;
                    }
                    sb.AppendLine();
                }
                sb.AppendLine(" *** [End of Application Runtime Information] ********************************************");
                sb.AppendLine();
            }

            sb.Append("Exception Time: ");
            sb.Append(DateTime.UtcNow.ToString());
            sb.AppendLine(" UTC");
            // Inner exceptions are written recursively after the outer one.
            WriteFormattedException(sb, e, true);

            string report = sb.ToString();
            string exceptionDescription = "";
            // The sink title is a one-line summary: exception type, error code, source location
            // and a major.minor.build version.
            if (e != null)
                exceptionDescription = GetExceptionDescription(e, "{0}.{1}.{2}");
            else
                exceptionDescription = string.Format("{0} Issue Report", title);

            DispatchFail(exceptionDescription, report, e, customerEmail);

        }


        /// <summary>
        /// Writes the type, message, throwing method, source, stack trace and Exception.Data
        /// entries, then a separator. Each recursive call passes true again, so the whole chain
        /// down to the innermost exception is written, each under an INNER EXCEPTION heading.
        /// </summary>
        private static void WriteFormattedException(StringBuilder sb, Exception exc, bool includeInner) {
            if (exc != null) {
                sb.Append("Exception Type:\t\t\t");
                sb.Append(exc.GetType().ToString());
                sb.AppendLine();
                sb.Append("Exception Message:\t");
                sb.Append(exc.Message);
                sb.AppendLine();
                sb.Append("Method Information:\t");
                sb.Append(exc.TargetSite != null ? exc.TargetSite.ToString() : "N/A");
                sb.AppendLine();
                sb.Append("Exception Source:\t");
                sb.Append(exc.Source);
                sb.AppendLine();

                sb.AppendLine("Stack Trace");
                if (exc.StackTrace != null)
                    sb.Append(exc.StackTrace.ToString());
                else
                    sb.Append(" -- stack trace not available --");
                sb.AppendLine();

                if (exc.Data != null) {
                    sb.AppendLine(" *** [Custom Exception Data] *************************** ");
                    foreach (object key in exc.Data.Keys) {
                        sb.Append(key);
                        sb.Append(": ");
                        sb.Append(exc.Data[key]);
                        sb.AppendLine();
                    }
                    sb.AppendLine(" *** [End of Custom Data] ****************************** ");
                }
                sb.AppendLine();
                sb.AppendLine("\t------------------------------------------------------------------------------------------------------ ");
                sb.AppendLine();

                if (includeInner && exc.InnerException != null) {
                    sb.AppendLine("INNER EXCEPTION");
                    WriteFormattedException(sb, exc.InnerException, true);
                    sb.AppendLine();
                }
            }
        }

        private static string GetFormattedAssemblyVersion(Assembly asm) {
            return string.Format("   {0} v{1}, Built: {2}" + Environment.NewLine,
                asm.GetName().Name,
                asm.GetName().Version,
                RetrieveLinkerTimestamp(asm));
        }

        /// <summary>
        /// Reads the build time from the PE header: bytes 60 to 63 of the DOS header hold the PE
        /// header offset, and the COFF TimeDateStamp sits 8 bytes past it, after the signature,
        /// Machine and NumberOfSections. The value counts seconds since the Unix epoch and is
        /// shifted by the local UTC offset hours. I/O errors, and a header offset beyond the 2048
        /// bytes read, throw to the caller.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp(Assembly asm) {
            string filePath = asm.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            } finally {
                if (s != null) {
                    s.Close();
                }
            }

            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        public static string GetExceptionDescription(Exception ex, string versionFormat) {

            if (ex == null)
                throw new ArgumentNullException("ex");
            if (versionFormat == null || versionFormat.Length == 0)
                throw new ArgumentNullException("versionFormat");

            StringBuilder sb = new StringBuilder();

            // Get exception type name without the namespaces.
            sb.Append(ex.GetType().Name);

            // Framework exceptions typically have an ErrorCode or HResult property of interest.
            Regex errorCodeRegex = new Regex("^(ErrorCode|HResult)$", RegexOptions.IgnoreCase);
            // Checks every public property; properties with index parameters are skipped because
            // GetValue is called without index arguments.
            foreach (PropertyInfo property in ex.GetType().GetProperties()) {
                if (errorCodeRegex.Match(property.Name).Success && property.CanRead && property.GetIndexParameters().Length == 0) {
                    object value = property.GetValue(ex, new object[0]);
                    if (value != null) {
                        string errorCode = value.ToString();
                        if (errorCode != (value.GetType().FullName)) {// Enum types do not have specific value names
                            sb.AppendFormat(" {0}={1}", property.Name, errorCode);
                        }
                    }
                }
            }

            // Find the first class and method name from the entry assembly in the stack trace and add it to the description.
            Regex classMethodRegex = new Regex(@"at\s+.+\.(?<methodname>[^)]+)\(.*\)\s+in\s+.+\\(?<filename>[^:\\]+):line\s+(?<linenumber>[0-9]+)", RegexOptions.IgnoreCase);
            // Set once a frame has been appended, so the fallback search below runs only when no
            // frame carried file and line information.
            bool foundInEntryAssembly = false;
            if (ex.StackTrace != null) {
                // Splitting on both CR and LF leaves empty entries between lines; they simply fail
                // to match.
                foreach (string s in ex.StackTrace.Split(new char[] { '\n', '\r' })) {
                    Match m = classMethodRegex.Match(s);
                    if (m.Success) {
                        // methodname is the text after the last dot before the parameter list, and
                        // filename is the part of the path after the last backslash.
                        sb.AppendFormat(" ({0} {1}(): {2})", m.Groups["filename"].Value, m.Groups["methodname"].Value, m.Groups["linenumber"].Value);
                        foundInEntryAssembly = true;
                        break;
                    }
                }
            }

            if (!foundInEntryAssembly) {
                // Fallback: takes the first frame whose full method name does not start with
                // System. or Microsoft. (ignoring case) and appends it as "
                // (Namespace.Type.Method)".
                Regex methodRegex = new Regex(@"at\s+(?<methodname>[^(]+)\(.*\)", RegexOptions.IgnoreCase);
                if (ex.StackTrace != null)
                    foreach (string s in ex.StackTrace.Split(new char[] { '\n', '\r' })) {
                        Match m = methodRegex.Match(s);
                        if (m.Success) {
                            string methodName = m.Groups["methodname"].Value;
                            if (!methodName.ToUpper().StartsWith("System.".ToUpper()) && !methodName.ToUpper().StartsWith("Microsoft.".ToUpper())) {
                                sb.AppendFormat(" ({0})", methodName);
                                foundInEntryAssembly = true;
                                break;
                            }
                        }
                    }
            }

            // Finally, append the version of the entry assembly, if available.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Without an entry assembly or a version, no V suffix is added. versionFormat receives
            // major, minor, build and revision as arguments 0 to 3.
            if (entryAssembly != null) {
                AssemblyName entryAssemblyName = entryAssembly.GetName();
                if (entryAssemblyName != null && entryAssemblyName.Version != null) {
                    string version = string.Format(versionFormat, entryAssemblyName.Version.Major, entryAssemblyName.Version.Minor, entryAssemblyName.Version.Build, entryAssemblyName.Version.Revision);
                    sb.AppendFormat(" V{0}", version);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Unlike the dispatcher path, this tries handlers for the exception type and then for each
        /// base type up to, but not including, object. The first handler that returns true ends
        /// processing without a report.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {

            Type handlerType = e.ExceptionObject.GetType();
            Exception exc = (Exception)e.ExceptionObject;
            while (handlerType != null && handlerType != typeof(object)) {
                if (m_handlers.ContainsKey(handlerType)) {
                    foreach (var handler in m_handlers[handlerType])
                        if (handler(exc))
                            return;
                }
                handlerType = handlerType.BaseType;
            }

            Fail(exc, CreateDump());
            Environment.Exit(1);
        }

        public static readonly int MiniDumpWithFullMemory = 2;

        [DllImport("dbghelp.dll")]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint ProcessId, IntPtr hFile, int DumpType, ref MINIDUMP_EXCEPTION_INFORMATION ExceptionParam, IntPtr UserStreamParam, IntPtr CallbackParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        public static string CreateDump() {
            return null;
        }
    }
}
