using System;
using System.IO;
using System.Threading;

namespace Prinonia.IO
{
    /// <summary>Kinds of notification the video process sends its parent; the parent shows all but System as toasts.</summary>
    public enum NotificationType { Information, Warning, Error, System }

    /// <summary>Exam details the parent sends, shown in the video overlay.</summary>
    public class ExamInformation
    {
        public string SessionID { get; set; }
        public string Subject { get; set; }
        public string Examiner { get; set; }
    }

    public interface IVideoIOClient
    {
        bool HasHost { get; }
        ExamInformation ExamInfo { get; }
        void Notify(NotificationType type, string text);
    }

    /// <summary>
    /// The video process' end of the protocol (see <see cref="VideoIOProtocol"/>): reads the parent's commands from
    /// stdin on a background thread and writes its reports to stdout.
    /// </summary>
    public class VideoIOClient : IVideoIOClient
    {
        private readonly TextReader input;
        private readonly TextWriter output;

        /// <summary>Raised on the reading thread with the command and its fields; "exit" also when stdin ends.</summary>
        public event Action<string, string[]> CommandReceived;

        public VideoIOClient() : this(Console.In, Console.Out) { }

        public VideoIOClient(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        /// <summary>True when a parent process started this one (it sets PARENT_PID).</summary>
        public bool HasHost => Environment.GetEnvironmentVariable("PARENT_PID") != null;

        public ExamInformation ExamInfo { get; } = new ExamInformation();

        /// <summary>Starts reading commands. Exam details are stored here before CommandReceived is raised.</summary>
        public void Start()
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    int colon = line.IndexOf(':');
                    string command = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                    string[] fields = colon < 0 ? new string[0] : line.Substring(colon + 1).Split('|');
                    string first = fields.Length > 0 ? fields[0] : string.Empty;
                    if (command == VideoIOProtocol.Examiner) ExamInfo.Examiner = first;
                    else if (command == VideoIOProtocol.Subject) ExamInfo.Subject = first;
                    else if (command == VideoIOProtocol.Session) ExamInfo.SessionID = first;
                    if (command.Length > 0) CommandReceived?.Invoke(command, fields);
                }
                CommandReceived?.Invoke(VideoIOProtocol.Exit, new string[0]);
            }) { IsBackground = true, Name = "VideoIOClient" }.Start();
        }

        public void Running() => Send(VideoIOProtocol.Running);

        public void Status(string captureState, double captureSeconds) =>
            Send(VideoIOProtocol.Status + captureState + "|" + captureSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));

        public void SnapshotSaved(string path) => Send(VideoIOProtocol.Snapshot + path);

        public void Notify(NotificationType type, string text)
        {
            string kind = type == NotificationType.Error ? "err" : type == NotificationType.Warning ? "warn" : type == NotificationType.System ? "sys" : "info";
            Send(VideoIOProtocol.Notify + kind + "|" + text);
        }

        private void Send(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }
    }
}
