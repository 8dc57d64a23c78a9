/*
 * Runs the video process as a StdIOHost child, turning its stdout reports into state and events
 * and sending it one protocol command per call. StdIOHost passes each stdout line to OnLine on its
 * output-reading thread, before the line callback; status lines set the recording flag and
 * snapshot lines raise SnapshotSaved. Send drops any command issued before Start or after the
 * child has exited.
 */
using System;
using System.Threading;

namespace Prinonia.IO
{
    /// <summary>
    /// Carries the text after the snapshot prefix, which VideoIOClient.SnapshotSaved sends as the
    /// saved path.
    /// </summary>
    public class SnapshotSavedEventArgs : EventArgs
    {
        public SnapshotSavedEventArgs(string snapshotPath) { SnapshotPath = snapshotPath; }
        public string SnapshotPath { get; }
    }

    /// <summary>The parent's end of the video process protocol (see <see cref="VideoIOProtocol"/>).</summary>
    public class VideoIOHost : StdIOHost
    {
        /// <summary>
        /// 1 when the last status line named the capturing state, else 0; it is written on the
        /// output-reading thread, so both the writer and IsRecording go through Volatile.
        /// </summary>
        private int recording;

        public VideoIOHost(string programPath, string logPath, string profilePath, RuntimeMode mode, string languageCode)
            : base(programPath, logPath, profilePath, mode, languageCode) { }

        /// <summary>Raised when the child reports a saved snapshot.</summary>
        public event EventHandler<SnapshotSavedEventArgs> SnapshotSaved;

        /// <summary>As last reported by the child's status lines.</summary>
        public bool IsRecording => Volatile.Read(ref recording) != 0;

        protected override void OnLine(string line)
        {
            // A status line is the prefix, then the state, "|" and the seconds, as
            // VideoIOClient.Status writes it; only the state is compared, so any state other than
            // CapturingState clears the flag.
            if (line.StartsWith(VideoIOProtocol.Status))
                Volatile.Write(ref recording, line.Substring(VideoIOProtocol.Status.Length).Split('|')[0] == VideoIOProtocol.CapturingState ? 1 : 0);
            else if (line.StartsWith(VideoIOProtocol.Snapshot))
                SnapshotSaved?.Invoke(this, new SnapshotSavedEventArgs(line.Substring(VideoIOProtocol.Snapshot.Length)));
        }

        /// <summary>The type is sent by its text (e.g. "Relevant").</summary>
        public void AskQuestion(object questionType, string label, string text) => Send(VideoIOProtocol.Question, questionType?.ToString(), label, text);
        public void EndQuestion() => Send(VideoIOProtocol.EndQuestion);
        public void ClearQuestion() => Send(VideoIOProtocol.ClearQuestion);
        public void SetChart(string chartLabel, string stage) => Send(VideoIOProtocol.Chart, chartLabel, stage);
        public void ClearChart() => Send(VideoIOProtocol.ClearChart);
        public void SetExaminer(string examiner) => Send(VideoIOProtocol.Examiner, examiner);
        public void SetSubject(string subject) => Send(VideoIOProtocol.Subject, subject);
        public void SetSessionID(string sessionID) => Send(VideoIOProtocol.Session, sessionID);
        /// <summary>A folder (the file is named by date and time) or a full .mp4 path.</summary>
        public void SetVideoPath(string path) => Send(VideoIOProtocol.VideoPath, path);
        public void SetSnapShotPath(string folder) => Send(VideoIOProtocol.SnapshotPath, folder);
        public void StartRecording() => Send(VideoIOProtocol.StartRecording);
        public void StopRecording() => Send(VideoIOProtocol.StopRecording);
        public void EnterDirectSnapshotMode() => Send(VideoIOProtocol.DirectSnapshotMode);
        public void Focus() => Send(VideoIOProtocol.Focus);
    }
}
