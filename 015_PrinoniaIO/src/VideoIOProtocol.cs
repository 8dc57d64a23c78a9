namespace Prinonia.IO
{
    /// <summary>
    /// The lines exchanged between the parent (VideoIOHost) and the video process (VideoIOClient).
    /// Parent to child, one line per call on the child's stdin: <c>command</c> or <c>command:field|field…</c>.
    /// Child to parent on stdout: <c>&gt;running</c>, <c>&gt;status:&lt;capture state&gt;|&lt;seconds&gt;</c>,
    /// <c>&gt;notify:&lt;err|warn|info|sys&gt;|&lt;text or i18n:key&gt;</c>, <c>&gt;snapshot:&lt;path&gt;</c>.
    /// The parent passes LOG_PATH, PARENT_PID, LANGUAGE_CODE, PROFILE_PATH and RUNTIME_MODE in the environment.
    /// </summary>
    public static class VideoIOProtocol
    {
        public const string Question = "question", EndQuestion = "endquestion", ClearQuestion = "clearquestion";
        public const string Chart = "chart", ClearChart = "clearchart";
        public const string Examiner = "examiner", Subject = "subject", Session = "session";
        public const string VideoPath = "videopath", SnapshotPath = "snapshotpath";
        public const string StartRecording = "record", StopRecording = "stop";
        public const string DirectSnapshotMode = "snapshotmode", Focus = "focus", Exit = "exit";

        public const string Running = ">running", Status = ">status:", Notify = ">notify:", Snapshot = ">snapshot:";
        public const string CapturingState = "Capturing";

        /// <summary>Joins a command and its fields into one line; line breaks and '|' inside a field become spaces.</summary>
        public static string Line(string command, params string[] fields)
        {
            if (fields.Length == 0) return command;
            for (int i = 0; i < fields.Length; i++)
                fields[i] = (fields[i] ?? string.Empty).Replace("\r", "").Replace('\n', ' ').Replace('|', ' ');
            return command + ":" + string.Join("|", fields);
        }
    }
}
