/*
 * Runs the video process as a child through VideoProcess and talks to it over stdin and stdout
 * through its Host. The tests send subject, question and recording commands, then wait on lines
 * the process writes or logs. While the toolkit's licence is locked, each unlock or recording
 * attempt adds one more licence-error notification, and WaitFor's count tells these apart. Two
 * tests instead compile a small C# program with mcs against the built Prinonia.Video.exe and run
 * it with mono inside xvfb-run. They then check its output and the settings file it writes.
 */
using Xunit;

namespace Prinonia.Video.Tests;

/// <summary>The video process driven over stdin/stdout as 007's MediaHelper drives it. One class: runs one at a time.</summary>
public class VideoProcessTests
{
    [Fact]
    public void StartsRunningAndShowsExamInformationAndQuestion()
    {
        using var video = new VideoProcess();

        // These three values are expected back in one log line of the form [session] - subject -
        // examiner.
        video.Host.SetSubject("John Doe");
        video.Host.SetExaminer("Examiner X");
        video.Host.SetSessionID("S-1");
        video.Host.AskQuestion("Relevant", "R1", "Did you take it?");

        // Waiting for the question's log line first gives the earlier biometrics line time to be
        // written before Log is checked.
        video.WaitForLog("Question Tag and/or Text Updated to: R1: Did you take it?");
        Assert.Contains("Video biometrics updated to: [S-1] - John Doe - Examiner X", video.Log);
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error"); // the toolkit's licence stays locked
    }

    [Fact]
    public void RecordingIsRefusedByTheLockedToolkitAndTheProcessGoesOn()
    {
        using var video = new VideoProcess();
        // The test never creates this folder, and Directory.GetFiles below throws if it is
        // missing, so the process must have made it.
        string folder = Path.Combine(video.Dir, "videos");
        video.Host.SetVideoPath(folder);
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error"); // the refused unlock at setup

        video.Host.StartRecording();

        // Count 2 means the one from setup plus a second one for the refused recording.
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error", count: 2); // capture into a file stays locked
        Assert.Empty(Directory.GetFiles(folder));
        // After the refusal the process must still handle commands, which the question log shows.
        video.Host.AskQuestion("Control", "C1", "Is today Sunday?");
        video.WaitForLog("Question Tag and/or Text Updated to: C1: Is today Sunday?");
        video.Host.Dispose(); // sends exit
        // The process must exit within 10 s with exit code 0.
        Assert.True(video.Exited.Wait(10000) && video.Exited.Result == 0);
    }

    [Fact]
    public void RecordingAgainIntoTheSameFileMovesOnToANewName()
    {
        using var video = new VideoProcess();
        string file = Path.Combine(video.Dir, "take.mp4");
        video.Host.SetVideoPath(file);
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error"); // the refused unlock at setup
        video.Host.StartRecording();
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error", count: 2);
        // With take.mp4 now present, the next StartRecording must choose take(1).mp4 instead.
        File.WriteAllText(file, "first recording"); // as the toolkit would have written it

        video.Host.StartRecording();

        // The third notification belongs to the second recording attempt.
        video.WaitFor(">notify:err|i18n:prinonia_video_process_license_error", count: 3);
        video.WaitForLog("Filepath set to " + Path.Combine(video.Dir, "take(1).mp4"), 10);
    }

    [Fact]
    public void RecordingIntoAFolderThatCannotBeWrittenNotifiesTheParent()
    {
        using var video = new VideoProcess();
        string plainFile = Path.Combine(video.Dir, "plain-file");
        File.WriteAllText(plainFile, "");
        // No folder can be made under a plain file, so the process cannot create this path.
        video.Host.SetVideoPath(Path.Combine(plainFile, "videos")); // a folder under a file: not even root can make it

        video.Host.StartRecording();

        video.WaitFor(">notify:err|i18n:prinonia_video_process_cannot_record_dir_error");
        // After the refusal, the Host is expected to report that nothing is recording.
        Assert.False(video.Host.IsRecording);
    }

    /// <summary>A small Mono program sets the wrapper up on the default camera and microphone, updates the preview
    /// twice, as choosing a device does, and counts the labels on the camera's stream.</summary>
    [Fact]
    public void UpdatingThePreviewKeepsOneLabelOnTheCameraStream()
    {
        string dir = Directory.CreateTempSubdirectory("prinonia-preview-").FullName;
        File.WriteAllText(Path.Combine(dir, "preview.cs"), """
            using System; using System.IO; using System.Windows.Forms; using Leadtools.Multimedia; using LMMixCapSrcLib; using Prinonia.Video;
            static class Preview
            {
                [STAThread] static void Main(string[] args)
                {
                    Environment.SetEnvironmentVariable("PARENT_PID", "1"); // the licence error is notified, not shown in a box
                    var config = new ConfigurationWrapper(args[0]);
                    config.Load();
                    var form = new Form(); var ctrl = new CaptureCtrl(); form.Controls.Add(ctrl);
                    form.Shown += (s, e) =>
                    {
                        var wrapper = new CaptureCtrlWrapper(ctrl, new Prinonia.IO.VideoIOClient(TextReader.Null, TextWriter.Null), config);
                        wrapper.VideoSetupCompleted += (s2, e2) =>
                        {
                            wrapper.UpdateVideoPreview();
                            wrapper.UpdateVideoPreview();
                            var mixer = (ILMMixCapSrc)ctrl.GetSubObject(CaptureObject.MixedSource);
                            Console.WriteLine("labels:" + mixer.GetStream(config.Camera1StreamIndex).Labels.Count);
                            form.Close();
                        };
                    };
                    Application.Run(form);
                }
            }
            """);
        string bin = VideoProcess.BinDir;
        // The program is compiled against the built executable and its libraries in BinDir, and
        // the build output is shown if compiling fails.
        var build = VideoProcess.Run("mcs", $"-out:{dir}/preview.exe -r:System.Windows.Forms -r:\"{bin}/Prinonia.Video.exe\" -r:\"{bin}/Leadtools.Multimedia.dll\" -r:\"{bin}/Prinonia.IO.dll\" {dir}/preview.cs");
        Assert.True(build.ExitCode == 0, build.Output);

        // xvfb-run -a gives the WinForms program a free virtual display, and monoPath lets mono
        // find the assemblies in BinDir.
        var run = VideoProcess.Run("xvfb-run", $"-a mono {dir}/preview.exe {dir}/VideoCaptureSettings.config", monoPath: bin);

        Assert.True(run.ExitCode == 0, run.Output);
        // After two preview updates, the camera stream must still carry exactly one label.
        Assert.Contains("labels:1", run.Output);
        Directory.Delete(dir, true);
    }

    /// <summary>A small Mono program opens the options dialog on a settings file, changes it, confirms, then saves
    /// and reads the settings back, as MainForm does with the dialog.</summary>
    [Fact]
    public void OptionsDialogSettingsAreSavedAndReadBack()
    {
        string dir = Directory.CreateTempSubdirectory("prinonia-options-").FullName;
        File.WriteAllText(Path.Combine(dir, "options.cs"), """
            using System; using System.Reflection; using System.Windows.Forms; using Prinonia.Video;
            static class Options
            {
                static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
                [STAThread] static void Main(string[] args)
                {
                    var config = new ConfigurationWrapper(args[0]);
                    config.Load();
                    var dialog = new OptionsDialog(config);
                    dialog.Shown += (s, e) =>
                    {
                        Field<ComboBox>(dialog, "comboBoxQuality").SelectedIndex = 2;
                        Field<CheckBox>(dialog, "checkBoxDateStamp").Checked = false;
                        Field<ComboBox>(dialog, "comboBoxBookmarkHotkey").SelectedIndex = 3;
                        Field<TextBox>(dialog, "textBoxCam1Name").Text = "Front";
                        Field<Button>(dialog, "buttonConfirm").PerformClick();
                    };
                    dialog.ShowDialog();
                    if (dialog.UserConfirmed) config.Save();
                    var read = new ConfigurationWrapper(args[0]);
                    read.Load();
                    Console.WriteLine(string.Join("|", read.VideoQuality, read.ShowDate, read.ShowTime, read.BookmarkHotkey, read.TextCam1Label));
                }
            }
            """);
        string exe = Path.Combine(VideoProcess.BinDir, "Prinonia.Video.exe");
        // This program needs only the built executable and the two WinForms assemblies.
        var build = VideoProcess.Run("mcs", $"-out:{dir}/options.exe -r:System.Windows.Forms -r:System.Drawing -r:\"{exe}\" {dir}/options.cs");
        Assert.True(build.ExitCode == 0, build.Output);

        var run = VideoProcess.Run("xvfb-run", $"-a mono {dir}/options.exe {dir}/VideoCaptureSettings.config", monoPath: VideoProcess.BinDir);

        Assert.True(run.ExitCode == 0, run.Output);
        // Index 2 gives quality 2, the unchecked box gives ShowDate False, ShowTime keeps True,
        // index 3 gives F5, and the label text gives Front.
        Assert.Contains("2|False|True|F5|Front", run.Output);
        // The quality must also reach the settings file on disk, not only the values read back.
        Assert.Contains("key=\"VideoQuality\" value=\"2\"", File.ReadAllText(Path.Combine(dir, "VideoCaptureSettings.config")));
        Directory.Delete(dir, true);
    }
}
