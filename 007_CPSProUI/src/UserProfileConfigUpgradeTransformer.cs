/*
 * Upgrades a user profile configuration tree in place to the current layout. It adds missing
 * settings with default values, removes deprecated nodes or replaces them with new ones, and
 * rewrites some choice lists and stored values. ApplyUpgrade runs a fixed sequence of independent
 * steps. Each step has its own try/catch that wraps any failure in an Exception carrying a step
 * message and adds it to the returned list, so later steps still run. Most steps insert a node
 * only when GetNode returns null, which keeps values the user already set, while a few rewrite
 * values or choices on every call. Some steps depend on earlier steps in the same call: the
 * ActivityMonitor2 channel is created before its display name is renamed, and the scoring-window
 * group is created before its use-on-questions child is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prinonia.Core.Config;
using System.IO;
using Prinonia.Polygraph;
using System.Windows.Media;
using Prinonia.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Applies updates to user profiles as they migrate between versions
    /// </summary>
    public class UserProfileConfigUpgradeTransformer : IConfigUpgradeTransformer
    {
        /// <summary>
        /// Create a new instance of the transformer.
        /// </summary>
        public UserProfileConfigUpgradeTransformer()
        {
            // Hard coding this is OK because CPSpro updates always produce a new user profile format.
            MostRecentVersion = new Version(1, 21);
        }

        /// <summary>
        /// The most recently supported file version.
        /// </summary>
        public Version MostRecentVersion { get; }

        /// <summary>
        /// Applies updates to the user profile
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public ICollection<Exception> ApplyUpgrade(IConfig config)
        {
            // Collects one wrapped exception per failed step, and one per failed path in the
            // display-settings removal loop. The caller receives this list at the end, and an
            // empty list means no step threw. Failures never abort the upgrade, so the config can
            // come back partly upgraded, with the list recording which steps did not complete.
            List<Exception> exceptions = new List<Exception>();

            //-- Transition for shortcut and toolbar annotation options added in 3.2 release
            try
            {
                // Each child of the annotations node is treated as one annotation definition. The
                // loop below gives every qualifying annotation the shortcut and toolbar fields and
                // records whether the memo annotation is already present.
                IConfigNode annotations = config.GetNode("annotations");

                // Set only when a child named annotation-memo also passes the label/note check
                // below. It decides whether a default memo annotation is created after the loop.
                bool memoExists = false;

                // Skips the per-annotation pass when the group or its child collection is absent,
                // leaving memoExists false.
                if (annotations != null && annotations.Children != null)
                {
                    foreach (IConfigNode ann in annotations.Children)
                    {
                        // Only children that have both a label and a note node are treated as
                        // annotations and upgraded. Other children are left untouched and cannot
                        // count as the memo.
                        IConfigNode label = ann.GetNode("label");
                        IConfigNode note = ann.GetNode("note");

                        if (label != null && note != null)
                        {
                            // The shortcut is added as an empty string node, so existing
                            // annotations start with no shortcut assigned.
                            if (ann.GetNode("shortcut") == null)
                                ann.InsertNode("shortcut", ConfigNodeValueType.String);

                            // Existing annotations default to showing on the toolbar. A value the
                            // user already saved is kept because the insert happens only when the
                            // node is missing.
                            if (ann.GetNode("toolbar") == null)
                                ann.InsertNode("toolbar", ConfigNodeValueType.Boolean).Value = true;

                            // The match is an exact, case-sensitive name comparison, so a child
                            // named differently in case is not counted as the memo.
                            if (ann.Name == "annotation-memo")
                                memoExists = true;
                        }
                    }
                }

                // Builds a complete memo annotation with the same fields the loop guarantees
                // (label, note, shortcut, toolbar) plus a type selector. The label is MEMO and the
                // note is empty.
                if(!memoExists)
                {
                    IConfigNode createdMemo = annotations.InsertNode("annotation-memo", ConfigNodeValueType.List);

                    createdMemo.InsertNode("label", ConfigNodeValueType.String).Value = "MEMO";
                    createdMemo.InsertNode("note", ConfigNodeValueType.String);
                    createdMemo.InsertNode("shortcut", ConfigNodeValueType.String);
                    createdMemo.InsertNode("toolbar", ConfigNodeValueType.Boolean).Value = true;

                    // The type is an enum with two MIME-style choices. SetChoices runs before
                    // Value is assigned, so the default "text/plain" is one of the allowed choices
                    // when it is set.
                    IConfigNode type = createdMemo.InsertNode("type", ConfigNodeValueType.Enum);
                    List<string> enumerations = new List<string>();

                    enumerations.Add("text/plain");
                    enumerations.Add("application/rtf");

                    type.SetChoices(enumerations);
                    type.Value = "text/plain";
                }
            }
            catch (Exception e)
            {
                // The whole annotation step shares one catch, so a failure on any single
                // annotation stops the remaining annotations and the memo creation from being
                // processed.
                exceptions.Add(new Exception("Failed to update annotation nodes (add shortcut/toolbar information).", e));
            }
            //------

            //-- UI-Flags
            try
            {
                // Adds a toolbar-visibility flag that defaults to true and is marked not visible,
                // so it exists in the profile but is not shown as an editable setting.
                if (config.GetNode("ui-flags.display-annotation-toolbar") == null)
                {
                    var displayannotationNode = config.InsertNode("ui-flags.display-annotation-toolbar", ConfigNodeValueType.Boolean);
                    displayannotationNode.Value = true;
                    displayannotationNode.Visible = false;
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update ui-flags to add option to toggle annotation toolbar visibility.", e));
            }

            try
            {
                // The hardware acceleration flag defaults to on and, unlike the neighbouring
                // flags, keeps its default visibility.
                if (config.GetNode("ui-flags.use-hardware-acceleration") == null)
                {
                    var hardware = config.InsertNode("ui-flags.use-hardware-acceleration", ConfigNodeValueType.Boolean);
                    hardware.Value = true;
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update ui-flags to add option to toggle using hardware acceleration.", e));
            }

			try
			{
				// Raw data recording is added switched off and marked not visible. The flag is
				// only created when absent, so an existing true value is preserved.
				if (config.GetNode("ui-flags.allow-raw-data-recording") == null)
				{
					var canSaveRaw = config.InsertNode("ui-flags.allow-raw-data-recording", ConfigNodeValueType.Boolean);
					canSaveRaw.Visible = false;
					canSaveRaw.Value = false;
				}
			}
			catch (Exception e)
			{
				exceptions.Add(new Exception("Failed to update ui-flags to add option to toggle ability to record raw data.", e));
			}

			//Add new Language options
			try
            {

                // The language node is rebuilt on every call: its type is forced to Enum and its
                // choices are replaced with exactly these two names.
                string[] announcement = { "English", "Spanish" };
                var languageNode = config.GetNode("ui-flags.language");

                languageNode.Type = ConfigNodeValueType.Enum;
                languageNode.ClearChoices();
                foreach (String language in announcement)
                {
                    languageNode.AddChoice(language);
                }
                // A null value becomes "" through the null-coalescing operator and fails the
                // Contains check. Example: a stored "French" or a null value is reset to
                // "English", while a stored "Spanish" is kept.
                if (!announcement.Contains(languageNode.Value?.ToString() ?? ""))
                    languageNode.Value = "English";

            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add aditional supported languages to the ui-flags.language node.", e));
            }

            //-- Audio-Video
            try
            {
                // The old replay flag is read before it is deleted further down, so its value can
                // seed the new three-way replay mode.
                var replayWithChart = config.GetNode("audio-video.replay-with-chart");

                var chartSynchronizedReplayMode = config.GetNode("audio-video.chart-synchronized-replay-mode");
                // The mode is derived only when it does not exist yet. On a profile that already
                // has it, the old flag is just removed and its value ignored.
                if (chartSynchronizedReplayMode == null)
                {
                    chartSynchronizedReplayMode = config.InsertNode("audio-video.chart-synchronized-replay-mode", ConfigNodeValueType.Enum);
                    chartSynchronizedReplayMode.SetChoices(new string[] { "disabled", "audio", "video" });

                    // A true boolean maps to "video". False or a missing flag maps to "disabled",
                    // and "audio" is never chosen automatically.
                    if (replayWithChart != null && replayWithChart != null && (bool)replayWithChart.Value)
                        chartSynchronizedReplayMode.Value = "video";
                    else
                        chartSynchronizedReplayMode.Value = "disabled";
                }

                // Removal happens through the node's parent, and it runs whether or not the new
                // mode was created in this call.
                if (replayWithChart != null)
                    replayWithChart.Parent.RemoveNode(replayWithChart);
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to add option to select video recording program.", e));
            }

            try
            {
                // Same migration pattern as the replay flag: read the old recording setting,
                // derive the new automatic-recording mode from it, then delete the old node.
                var recordingNode = config.GetNode("audio-video.recording");

                var automaticRecordingMode = config.GetNode("audio-video.automatic-recording-mode");
                if(automaticRecordingMode == null)
                {
                    automaticRecordingMode = config.InsertNode("audio-video.automatic-recording-mode", ConfigNodeValueType.Enum);
                    automaticRecordingMode.SetChoices(new string[] { "disabled", "audio", "video" });

                    // The comparison ignores case. Example: "Automatic" or "automatic" yields
                    // "video", while any other text such as "manual" yields "disabled".
                    if (recordingNode != null && recordingNode != null && string.Compare(recordingNode.Value.ToString(), "automatic", true) == 0)
                        automaticRecordingMode.Value = "video";
                    else
                        automaticRecordingMode.Value = "disabled";
                }

                if (recordingNode != null)
                    recordingNode.Parent.RemoveNode(recordingNode);
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to add option to select video recording program.", e));
            }

            try
            {
                // Deletes the older program-selection node whenever it is present. No value is
                // carried over from it.
                var videoRecordingMode = config.GetNode("audio-video.video-recording-mode");
                if (videoRecordingMode != null)
                    videoRecordingMode.Parent.RemoveNode(videoRecordingMode);
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to remove deprecated audio-video option that selected the video recording program.", e));
            }

            try
            {
                // The recording device starts as an empty string node, meaning no device is
                // preselected.
                if (config.GetNode("audio-video.audio-recording-device") == null)
                    config.InsertNode("audio-video.audio-recording-device", ConfigNodeValueType.String);
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to add audio recording device option.", e));
            }

            try
            {
                // The codec is stored as a descriptive text value and is set only when the node is
                // created, so a codec the user already chose is kept.
                if (config.GetNode("audio-video.audio-recording-codec") == null)
                    config.InsertNode("audio-video.audio-recording-codec", ConfigNodeValueType.String).Value = "Windows Media Audio Voice 9: 10 kbps, 11.025 kHz, mono";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to add audio recording codec option.", e));
            }

            try
            {
                // Video quality is a three-level enum that defaults to the lowest setting on
                // creation.
                var videoRecordingQuality = config.GetNode("audio-video.video-recording-quality");
                if (videoRecordingQuality == null)
                {
                    videoRecordingQuality = config.InsertNode("audio-video.video-recording-quality", ConfigNodeValueType.Enum);
                    videoRecordingQuality.SetChoices(new string[] { "low", "medium", "high" });
                    videoRecordingQuality.Value = "low";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to add option to select video recording quality.", e));
            }

            //this property is no longer supported
            try
            {
                // Deletes the flip option whenever it is found. Any stored value is discarded.
                var videoRecordingFlipped = config.GetNode("audio-video.video-recording-flipped");
                if (videoRecordingFlipped != null)
                    videoRecordingFlipped.Parent.RemoveNode(videoRecordingFlipped);
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update audio-video options to remove option to toggle video flip mode.", e));
            }
            //-- END Audio-Video

            //-- Questions-Sequences Tab
            try
            {
                // The editor font is stored as a Font-typed node whose value is a "family, size"
                // string.
                if (config.GetNode("questions-sequences.default-editor-font") == null)
                    config.InsertNode("questions-sequences.default-editor-font", ConfigNodeValueType.Font).Value = "Segoe UI, 12pt";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to reset the default editor font to \"Segoe UI\"", e));
            }

            try
            {
                // The question editor toolbar popup defaults to showing automatically.
                if (config.GetNode("questions-sequences.auto-show-question-editor-toolbar-popup") == null)
                    config.InsertNode("questions-sequences.auto-show-question-editor-toolbar-popup", ConfigNodeValueType.Boolean).Value = true;
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to reset the default editor font to \"Segoe UI\"", e));
            }

            try
            {
                // The default template is derived from disk only when the node is first created.
                // Later calls keep whatever value the user set.
                var defaultACQTTemplate = config.GetNode("questions-sequences.default-acqt-template");
                if (defaultACQTTemplate == null)
                {
                    defaultACQTTemplate = config.InsertNode("questions-sequences.default-acqt-template", ConfigNodeValueType.String);

                    // The templates folder path comes from the config itself, and the ACQT
                    // subfolder beneath it is searched for *.ques files.
                    var acqtFolder = Path.Combine(config.GetPath("folders.templates"), "ACQT");

                    if (Directory.Exists(acqtFolder))
                    {
                        // Takes the first file the enumeration yields. It is stored with a
                        // %TEMPLATES% prefix rather than the absolute path. Example: a folder
                        // holding X.ques produces "%TEMPLATES%\ACQT\X.ques". A missing folder or
                        // no matching file leaves the node without a value.
                        var firstACQT = Directory.EnumerateFiles(acqtFolder, "*.ques").FirstOrDefault();
                        if (firstACQT != null)
                            defaultACQTTemplate.Value = "%TEMPLATES%\\ACQT\\" + Path.GetFileName(firstACQT);
                    }
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to reset the default editor font to \"Segoe UI\"", e));
            }

            try
            {
                // The tts group is created visible first, and its four settings are then added
                // individually, so a partly populated group is completed without touching settings
                // that already exist.
                if (config.GetNode("questions-sequences.tts") == null)
                    config.CreateNode("questions-sequences.tts").Visible = true;


                if (config.GetNode("questions-sequences.tts.use-tts-for-questions") == null)
                    config.SetValueCreate("questions-sequences.tts.use-tts-for-questions", false, ConfigNodeValueType.Boolean);

                if (config.GetNode("questions-sequences.tts.voice-name") == null)
                    config.SetValueCreate("questions-sequences.tts.voice-name", "", ConfigNodeValueType.String);

                // Voice rate starts at 0 and voice volume at 90. Both are hidden right after
                // creation by looking the new node up again through GetNode.
                if (config.GetNode("questions-sequences.tts.voice-rate") == null)
                {
                    config.SetValueCreate("questions-sequences.tts.voice-rate", 0, ConfigNodeValueType.Number);
                    config.GetNode("questions-sequences.tts.voice-rate").Visible = false;
                }

                if (config.GetNode("questions-sequences.tts.voice-volume") == null)
                {
                    config.SetValueCreate("questions-sequences.tts.voice-volume", 90, ConfigNodeValueType.Number);
                    config.GetNode("questions-sequences.tts.voice-volume").Visible = false;
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add TTS settings to config profile", e));
            }

            try
            {
                // The same variable is reused for three different nodes: the response-automark
                // group, its enable flag, and its sensitivity.
                var voicerecording = config.GetNode("channels.voice.response-automark");
                if (voicerecording == null)
                {
                    voicerecording = config.CreateNode("channels.voice.response-automark");
                    voicerecording.Visible = true;
                }

                voicerecording = config.GetNode("channels.voice.response-automark.use-response-automark");
                // Automark starts disabled, so existing profiles gain the feature switched off.
                if (voicerecording == null)
                    config.SetValueCreate("channels.voice.response-automark.use-response-automark", false, ConfigNodeValueType.Boolean);

                voicerecording = config.GetNode("channels.voice.response-automark.automark-sensitivity");
                if (voicerecording == null)
                {
                    // Sensitivity is a four-level enum defaulting to "High". The choices are set
                    // only on creation, so an existing node keeps its own choice list.
                    voicerecording = config.InsertNode("channels.voice.response-automark.automark-sensitivity", ConfigNodeValueType.Enum);
                    voicerecording.SetChoices(new string[] { "Low", "Medium", "High", "Extra High" });
                    voicerecording.Value = "High";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add Response Automark settings to config profile", e));
            }

            try
            {
                // The whole confirmation-dialogs group is built only when the group is absent. A
                // profile that already has the group gets no missing children added here.
                if (config.GetNode("confirmation-dialogs") == null)
                {
                    var confirmationDiagsGroup = config.InsertNode("confirmation-dialogs", ConfigNodeValueType.List);

                    // Of the four dialog entries, only reset-preference-panel receives child flags
                    // (dont-show-again false, default true). The other three are created as empty
                    // list nodes.
                    var closeApp = confirmationDiagsGroup.InsertNode("close-application", ConfigNodeValueType.List);
                    var closeAppRecording = confirmationDiagsGroup.InsertNode("close-application-rc", ConfigNodeValueType.List);
                    var resetPref = confirmationDiagsGroup.InsertNode("reset-preference-panel", ConfigNodeValueType.List);
                    resetPref.InsertNode("dont-show-again", ConfigNodeValueType.Boolean).Value = false;
                    resetPref.InsertNode("default", ConfigNodeValueType.Boolean).Value = true;
                    var resetAllPref = confirmationDiagsGroup.InsertNode("reset-all-preferences", ConfigNodeValueType.List);

                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add confirmation dialogs flags to the confirmation-dialogs node.", e));
            }

            try
            {
                // The grid brush is inserted only together with the background brush. A profile
                // that already has a background brush therefore gets no grid brush from this step,
                // even if it lacks one.
                if (config.GetNode("styling.chartbackgroundbrush") == null)
                {
                    config.InsertNode("styling.chartbackgroundbrush", ConfigNodeValueType.Color).Value = "#FFFFFFFF";
                    config.InsertNode("styling.chartgridbrush", ConfigNodeValueType.Color).Value = "#FF000000";
                }

                if (config.GetNode("styling.charteventsbrush") == null)
                    config.InsertNode("styling.charteventsbrush", ConfigNodeValueType.Color).Value = "#FF333333";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add additional styling options to the styling node.", e));
            }

            try
            {
                // These three brushes are created when missing. When they exist, they are
                // overwritten only for profiles whose file version is below 1.4. Example: a 1.3
                // profile has its toolbar colour reset to #FF525896, while a 1.4 or later profile
                // keeps the user's colour.
                var toolbarNode = config.GetNode("styling.toolbarbackgroundbrush");
                if (toolbarNode == null)
                {
                    config.InsertNode("styling.toolbarbackgroundbrush", ConfigNodeValueType.Color).Value = "#FF525896";
                }
                else if (config.FileVersion < new Version(1, 4))
                    toolbarNode.Value = "#FF525896";


                var contentNode = config.GetNode("styling.contentbackgroundbrush");
                if (contentNode == null)
                {
                    config.InsertNode("styling.contentbackgroundbrush", ConfigNodeValueType.Color).Value = "#FFEDF0F3";
                }
                else if (config.FileVersion < new Version(1, 4))
                    contentNode.Value = "#FFEDF0F3";


                var contentSelectNode = config.GetNode("styling.contentselectionbrush");
                if (contentSelectNode == null)
                {
                    config.InsertNode("styling.contentselectionbrush", ConfigNodeValueType.Color).Value = "#FF2C7EDA";
                }
                else if (config.FileVersion < new Version(1, 4))
                    contentSelectNode.Value = "#FF2C7EDA"; // change from grey to bright blue

            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to set UI styling options for the toolbar, content and selection brushes.", e));
            }

            // adding  Divorced, Separated, CivilUnion, CommonLaw choices to marital status
            try
            {
                // The marital status enumeration is one comma-separated string and is overwritten
                // on every call, replacing any customised list with these eight values.
                config.GetNode("infotypes.maritalstatusType.enumeration").Value = "Married,Single,Widowed,Divorced,Separated,CivilUnion,CommonLaw,Other";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update the martial status infotype.", e));
            }

            try
            {
                // The SSN pattern is overwritten on every run, allowing no SSN or letters, digits,
                // whitespace and hyphens; the error message is shared with the marital status
                // step.
                config.GetNode("infotypes.ssnType.pattern").Value = "^$|[a-zA-Z0-9\\s-]+"; // change alpha and numeric characters allowed
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update the martial status infotype.", e));
            }

            // adding  examiner settings to the account
            try
            {
                // The account group is created if absent. Each examiner field is then inserted
                // through accountNode, so the fields land in the group whether it was just created
                // or already existed.
                var accountNode = config.GetNode("account");
                if (accountNode == null)
                {
                    accountNode = config.InsertNode("account", ConfigNodeValueType.List);
                }

                if (config.GetNode("account.examiner-name") == null)
                {
                    accountNode.InsertNode("examiner-name", ConfigNodeValueType.String);
                }

                if (config.GetNode("account.examiner-email") == null)
                {
                    accountNode.InsertNode("examiner-email", ConfigNodeValueType.String);
                }

                if (config.GetNode("account.examiner-phone") == null)
                {
                    accountNode.InsertNode("examiner-phone", ConfigNodeValueType.String);
                }

                if (config.GetNode("account.examiner-organization") == null)
                {
                    accountNode.InsertNode("examiner-organization", ConfigNodeValueType.String);
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add account examiner information nodes.", e));
            }

            // adding Activity Hub settings for new channel
            try
            {
                // Builds the activity-hub channel as five sensor groups, each with a collect flag
                // and a sensitivity enum. Every level is checked separately, so a partly present
                // hub is completed without overwriting existing values.
                var nodeActivityHub = config.GetNode("channels.activity-hub");

                if (nodeActivityHub == null)
                    config.InsertNode("channels.activity-hub");                                               //activity-hub group

                if (config.GetNode("channels.activity-hub.left-foot") == null)
                    config.InsertNode("channels.activity-hub.left-foot");                                     //left-foot group

                if (config.GetNode("channels.activity-hub.left-foot.collect") == null)
                    config.InsertNode("channels.activity-hub.left-foot.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.left-foot.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.left-foot.sensitivity", ConfigNodeValueType.Enum);
                    // All sensitivity enums share the same eleven choices, from "0.5" to "9.0".
                    // The four body sensors default to "4.0", and the seat sensor defaults to
                    // "0.5".
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    node.Value = "4.0";
                }

                if (config.GetNode("channels.activity-hub.right-foot") == null)
                    config.InsertNode("channels.activity-hub.right-foot");                                     //right-foot group

                if (config.GetNode("channels.activity-hub.right-foot.collect") == null)
                    config.InsertNode("channels.activity-hub.right-foot.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.right-foot.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.right-foot.sensitivity", ConfigNodeValueType.Enum);
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    node.Value = "4.0";
                }

                if (config.GetNode("channels.activity-hub.right-arm") == null)
                    config.InsertNode("channels.activity-hub.right-arm");                                      //right-arm group

                if (config.GetNode("channels.activity-hub.right-arm.collect") == null)
                    config.InsertNode("channels.activity-hub.right-arm.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.right-arm.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.right-arm.sensitivity", ConfigNodeValueType.Enum);
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    node.Value = "4.0";
                }

                if (config.GetNode("channels.activity-hub.left-arm") == null)
                    config.InsertNode("channels.activity-hub.left-arm");                                       //left-arm group

                if (config.GetNode("channels.activity-hub.left-arm.collect") == null)
                    config.InsertNode("channels.activity-hub.left-arm.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.left-arm.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.left-arm.sensitivity", ConfigNodeValueType.Enum);
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    node.Value = "4.0";
                }

                if (config.GetNode("channels.activity-hub.headset") == null)
                    config.InsertNode("channels.activity-hub.headset");                                        //headset group

                if (config.GetNode("channels.activity-hub.headset.collect") == null)
                    config.InsertNode("channels.activity-hub.headset.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.headset.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.headset.sensitivity", ConfigNodeValueType.Enum);
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    node.Value = "4.0";
                }

                if (config.GetNode("channels.activity-hub.seat") == null)
                    config.InsertNode("channels.activity-hub.seat");                                           //seat group

                if (config.GetNode("channels.activity-hub.seat.collect") == null)
                    config.InsertNode("channels.activity-hub.seat.collect", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-hub.seat.sensitivity") == null)
                {
                    var node = config.InsertNode("channels.activity-hub.seat.sensitivity", ConfigNodeValueType.Enum);
                    node.SetChoices(new string[] { "0.5", "0.75", "1.0", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0" });
                    // The seat is the one sensor whose default is the lowest choice instead of
                    // "4.0".
                    node.Value = "0.5";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add Activity Hub channel settings", e));
            }

            // adding ActivityMonitor2 channel
            try
            {
                var nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2");

                // Creates the ActivityMonitor2 channel group and then moves it so that it sits
                // directly before the aux channel in the channels list.
                if (nodeActivityMonitor2 == null)
                {
                    config.InsertNode("channels.activity-monitor2");

                    //move the new channel in front of the aux channel
                    var channelsNode = config.GetNode("channels");
                    // The scan compares child names with aux, ignoring case, and stops at the
                    // first match. When no aux channel exists, the new channel stays where
                    // InsertNode put it.
                    for (int iNode = 0; iNode < channelsNode.Children.Length; ++iNode)
                    {
                        if (string.Compare(channelsNode.Children[iNode].Name, "aux", true) == 0)
                        {
                            // The last child index is used as the source, treating the newly
                            // inserted channel as the last child. Example: with aux at index 5 and
                            // the new channel at index 8, MoveNode(8, 5) places the new channel at
                            // 5 and pushes aux to 6.
                            channelsNode.MoveNode(channelsNode.Children.Length - 1, iNode);
                            break;
                        }
                    }
                }
                
                // The area enum is created with a default of "Hub". On an existing node that lacks
                // the "Hub" choice, the choices are replaced with the four-entry list while the
                // stored value is left as it was.
                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.area");
                if (nodeActivityMonitor2 == null)
                {
                    nodeActivityMonitor2 = config.InsertNode("channels.activity-monitor2.area", ConfigNodeValueType.Enum);
                    nodeActivityMonitor2.SetChoices(new string[] { "Arm", "Foot", "Seat", "Hub" });
                    nodeActivityMonitor2.Value = "Hub";
                }
                else if (!nodeActivityMonitor2.Choices.Contains("Hub"))
                    nodeActivityMonitor2.SetChoices(new string[] { "Arm", "Foot", "Seat", "Hub" });

                // The remaining channel settings are each added only if missing. Their defaults
                // are: collect off, automark "Low", autocenter off, black line colour, thickness
                // 2, display name "AM2", shares 3, and active formatting off.
                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.collect");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.collect", ConfigNodeValueType.Boolean).Value = false;

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.automark");
                if (nodeActivityMonitor2 == null)
                {
                    nodeActivityMonitor2 = config.InsertNode("channels.activity-monitor2.automark", ConfigNodeValueType.Enum);
                    nodeActivityMonitor2.SetChoices(new string[] { "Disabled", "Low", "Medium", "High" });
                    nodeActivityMonitor2.Value = "Low";
                }

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.autocenter");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.autocenter", ConfigNodeValueType.Boolean).Value = false;

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.color");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.color", ConfigNodeValueType.Color).Value = "#FF000000";

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.line-thickness");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.line-thickness", ConfigNodeValueType.Number).Value = 2;

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.display-name");
                // A freshly inserted "AM2" display name is renamed to "HUB" a few steps later in
                // this same call, so new channels end up named "HUB".
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.display-name", ConfigNodeValueType.String).Value = "AM2";

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.shares");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.shares", ConfigNodeValueType.Number).Value = 3;

                nodeActivityMonitor2 = config.GetNode("channels.activity-monitor2.activeformatting-on-save");
                if (nodeActivityMonitor2 == null)
                    config.InsertNode("channels.activity-monitor2.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;
                
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add ActivityMonitor2 channel to channels.", e));
            }

            // adding area to ActivityMonitor channel
            try
            {
                // Adds an area enum to the first activity monitor channel with three choices (no
                // "Hub") and a default of "Seat".
                var nodeActivityMonitorArea = config.GetNode("channels.activity-monitor.area");
                if (nodeActivityMonitorArea == null)
                {
                    nodeActivityMonitorArea = config.InsertNode("channels.activity-monitor.area", ConfigNodeValueType.Enum);
                    nodeActivityMonitorArea.SetChoices(new string[] { "Arm", "Foot", "Seat" });
                    nodeActivityMonitorArea.Value = "Seat";

                    //move to the first of the list
                    var node = config.GetNode("channels.activity-monitor");
                    // Moves the last child to index 0, treating the just-inserted area node as the
                    // last child, so area becomes the first setting of the channel. The move
                    // happens only when area was newly created.
                    node.MoveNode(node.Children.Length - 1, 0);
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add area attribute to ActivityMonitor channel", e));
            }

            //change the display name of the ActivityMonitor channel to AM1
            try
            {
                var nodeActivityMonitorDispName = config.GetNode("channels.activity-monitor.display-name");
                // The display name is cast to string and compared case-sensitively, so only an
                // exact "AM" is renamed to "AM1". Any name the user chose is left alone.
                if (nodeActivityMonitorDispName != null && string.Compare((string)nodeActivityMonitorDispName.Value, "AM") == 0)
                    nodeActivityMonitorDispName.Value = "AM1";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to change the display name of ActivityMonitor channel to AM1", e));
            }

            //change the display name of the ActivityMonitor2 channel to HUB
            try
            {
                var nodeActivityMonitorDispName = config.GetNode("channels.activity-monitor2.display-name");
                // The rename applies only when the name is exactly "AM2". That covers both older
                // profiles and the node created earlier in this call.
                if (nodeActivityMonitorDispName != null && string.Compare((string)nodeActivityMonitorDispName.Value, "AM2") == 0)
                    nodeActivityMonitorDispName.Value = "HUB";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to change the display name of ActivityMonitor2 channel to HUB", e));
            }

            //change the display name of the Voice channel to MIC
            try
            {
                var vcDispName = config.GetNode("channels.voice.display-name");
                // The voice channel is renamed only when it still holds the exact old default
                // "Vc".
                if (vcDispName != null && string.Compare((string)vcDispName.Value, "Vc") == 0)
                    vcDispName.Value = "MIC";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to change the display name of Voice channel to MIC", e));
            }

            //change the channel color of the Voice channel from yellow to #FFFFAB00(orange/amber)
            try
            {
                var vcChColor = config.GetNode("channels.voice.color");
                // The colour is replaced only when it exactly matches the old yellow string
                // "#FFFFFF00". Other colours and other spellings of the same colour are kept.
                if (vcChColor != null && string.Compare((string)vcChColor.Value, "#FFFFFF00") == 0)
                    vcChColor.Value = "#FFFFAB00";
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to change the channel color of Voice channel to #FFFFAB00(orange/amber)", e));
            }

            //add detrend-on-save settings to channels
            try
            {
                // Each respiration, electrodermal, cuff-pressure and aux channel gets a
                // detrend-on-save flag, defaulting to off, when it is missing.
                if (config.GetNode("channels.thoracic-respiration.detrend-on-save") == null)
                    config.InsertNode("channels.thoracic-respiration.detrend-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.abdominal-respiration.detrend-on-save") == null)
                    config.InsertNode("channels.abdominal-respiration.detrend-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.electrodermal.detrend-on-save") == null)
                    config.InsertNode("channels.electrodermal.detrend-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.cuff-pressure.detrend-on-save") == null)
                    config.InsertNode("channels.cuff-pressure.detrend-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.aux.detrend-on-save") == null)
                    config.InsertNode("channels.aux.detrend-on-save", ConfigNodeValueType.Boolean).Value = false;
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add detrend-on-save options to channels.", e));
            }

            //Adding support for AUX1
            //  - Accelerometer channel uses aux1. 
            //  - We need to ensure that settings exist in the user profile to edit aux1 properties
            try
            {
                // On every call where the aux source exists, its choice list is reduced to the
                // single entry "aux1" and its value is forced to "aux1". Any previously selected
                // source is replaced.
                var chAuxConfig = config.GetNode("channels.aux.source");
                if (chAuxConfig != null)
                {
                    chAuxConfig.ClearChoices();
                    chAuxConfig.SetChoices(new string[] { "aux1" });
                    chAuxConfig.Value = "aux1";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add remove AUX2 source from AUX channel.", e));
            }

            //add activeformatting-on-save settings to channels
            try
            {
                // Adds an active-formatting-on-save flag, defaulting to off, to seven channels.
                // The ActivityMonitor2 channel receives its own flag earlier, in its creation
                // step.
                if (config.GetNode("channels.thoracic-respiration.activeformatting-on-save") == null)
                    config.InsertNode("channels.thoracic-respiration.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.abdominal-respiration.activeformatting-on-save") == null)
                    config.InsertNode("channels.abdominal-respiration.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.electrodermal.activeformatting-on-save") == null)
                    config.InsertNode("channels.electrodermal.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.cuff-pressure.activeformatting-on-save") == null)
                    config.InsertNode("channels.cuff-pressure.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.aux.activeformatting-on-save") == null)
                    config.InsertNode("channels.aux.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.plethysmograph.activeformatting-on-save") == null)
                    config.InsertNode("channels.plethysmograph.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;

                if (config.GetNode("channels.activity-monitor.activeformatting-on-save") == null)
                    config.InsertNode("channels.activity-monitor.activeformatting-on-save", ConfigNodeValueType.Boolean).Value = false;
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add activeformatting-on-save options to channels.", e));
            }

            //  - EDA did not have .5 microsiemen sensitivity prior to CPSproUI version 3.4.282
            //  - This sensitivity is desired for 2d mode
            try
            {
                // A missing EDA sensitivity is created with eleven choices and a default of "1.0".
                // An existing node always has its choices replaced with the same list, and its
                // value is checked against that list.
                IConfigNode edaSensitivityConfig = config.GetNode("channels.electrodermal.sensitivity");
                if (edaSensitivityConfig == null)
                {
                    edaSensitivityConfig = config.InsertNode("channels.electrodermal.sensitivity", ConfigNodeValueType.Enum);
                    edaSensitivityConfig.SetChoices(new string[] { "0.5", "0.75", "1.0", "1.5", "2.0", "2.5", "3.0", "4.0", "5.0", "7.5", "10" });
                    edaSensitivityConfig.Value = "1.0";
                }else
                {//see if we need to change the sensitivity selected as it was removed
                    string[] edaSesitivityChoices = { "0.5", "0.75", "1.0", "1.5", "2.0", "2.5", "3.0", "4.0", "5.0", "7.5", "10" };
                    //list all the possible choices
                    edaSensitivityConfig.SetChoices(edaSesitivityChoices);
                    bool bFoundChange = false;
                    foreach (string strVal in edaSesitivityChoices)
                    {
                        // The stored value is compared case-insensitively against each allowed
                        // choice. Example: a stored "0.5" is found and kept, while a stored "1.25"
                        // matches nothing and is reset to "1.0" below.
                        if (string.Compare(edaSensitivityConfig.Value.ToString(), strVal, true) == 0)
                        {
                            bFoundChange = true;
                            break;
                        }
                    }
                    //if not found set to 1.0
                    if (!bFoundChange)
                    {
                        edaSensitivityConfig.Value = "1.0";
                    }
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to reconfigure the EDA channel sensitivity choices.", e));
            }

            //-- Removing Channel.*.Display
            var deprecatedDisplaySettings = new List<string>(new string[] {
                "channels.thoracic-respiration.display",
                "channels.abdominal-respiration.display",
                "channels.electrodermal.display",
                "channels.cuff-pressure.display",
                "channels.plethysmograph.display",
                "channels.activity-monitor.display",
                "channels.activity-monitor2.display",
                "channels.aux.display",
                "channels.voice.display"
            });
            // Each deprecated display path is removed in its own try block. A failure records the
            // exact path and does not stop the other removals. A path that is absent is simply
            // skipped.
            foreach (var setting in deprecatedDisplaySettings)
            {
                try
                {
                    var node = config.GetNode(setting);

                    if (node != null)
                        node.Parent.RemoveNode(node);

                }
                catch (Exception e)
                {
                    exceptions.Add(new Exception("Failed to remove the following node: " + setting, e));
                }
            }
            //-- END Removing Channel.*.Display


            // remove legacy "simulator" node and replace with "devices/recording-device" selection
            try
            {
                // The existing devices node is read first so that the recording device and the
                // simulator source survive the rebuild. The whole node is then removed and
                // recreated below with the current layout.
                IConfigNode simulatorNode = config.GetNode("devices");

                string defaultSimulationSource = string.Empty;
                // These defaults apply when no devices node exists: the first of the two known
                // recording device names and an empty simulator source.
                string recordingDevice = "CPSElite";

                if (simulatorNode != null)
                {
                    recordingDevice = config.GetString("devices.recording-device");
                    // Any stored recording device other than the two known names is mapped back to
                    // the default device name.
                    if (recordingDevice != "CPSElite" && recordingDevice != "CPSproSimulator")
                        recordingDevice = "CPSElite";

                    defaultSimulationSource = config.GetString("devices.device-list.CPSproSimulator.source");

                    // Setting the local variable to null after removal is what makes the rebuild
                    // block below run. That block always executes in practice, because the node is
                    // either removed here or was never present.
                    config.RemoveNode(simulatorNode);
                    simulatorNode = null;
                }

                #region create reference to simulator source
                // The simulator's sources are queried only when no source string was carried over
                // from the old devices node.
                if (defaultSimulationSource == string.Empty)
                {
                    try
                    {
                        var sources = PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSproSimulator, Log.GetPolygraphLogger());
                        // The source whose display name is "All Sensors" is preferred, and
                        // otherwise the first source is used. With no sources at all, the
                        // null-conditional operator leaves the location null.
                        var deviceSource = sources.Where<IPolygraphDeviceSource>(i => i.DisplayName == "All Sensors").FirstOrDefault() ?? sources.FirstOrDefault();
                        defaultSimulationSource = deviceSource?.Location;
                    }
                    catch (Exception f)
                    {
                        // An enumeration failure is logged rather than added to the returned list,
                        // and the source falls back to empty so the rest of the devices rebuild
                        // continues.
                        Log.LogError("An error occurred while assigning a source for the simulator. Source will be blank", f);
                        defaultSimulationSource = String.Empty;
                    }
                }
                #endregion

                // we removed this node when checking the recording-device, so now we need to restore it
                if (simulatorNode == null)
                {
                    // The recreated devices node is then repositioned to sit right after the
                    // confirmation-dialogs group among the top-level children.
                    simulatorNode = config.InsertNode("devices", ConfigNodeValueType.List);

                    try
                    {
                        // A single pass finds both the new node's index and the target position,
                        // which is one past confirmation-dialogs (compared ignoring case). The
                        // pass breaks as soon as both are known.
                        int index = -1;  // 0-based index into config.Children
                        int devicesChildIndex = -1;
                        // identify index of simulatorNode and moving to place after CONFIRMATION DIALOG settings
                        for (int i = 0; i < config.Children.Length; i++)
                        {
                            if (config.Children[i] == simulatorNode)
                            {
                                index = i;
                                if (devicesChildIndex != -1)
                                    break;
                            }

                            if (String.Compare(config.Children[i].Name, "confirmation-dialogs", true) == 0)
                            {
                                devicesChildIndex = i+1;
                                if (index != -1)
                                    break;
                            }
                        }
                        // The move happens only when both indices were found. Example: with
                        // confirmation-dialogs at 3 and devices at 9, MoveNode(9, 4) places
                        // devices right after it. Otherwise devices keeps its inserted position,
                        // and any exception from the move is swallowed.
                        if (index != -1 && devicesChildIndex != -1)
                            simulatorNode = config.MoveNode(index, devicesChildIndex);
                    }
                    catch { 
                        // ignore failure if we didn't move the location in the tree
                    }
                }

                // set the recording device to the value determined in the logic above
                if (simulatorNode.GetNode("recording-device") == null)
                    simulatorNode.InsertNode("recording-device", ConfigNodeValueType.String).Value = recordingDevice;

                // create the device list and include it in the config if it doesn't already exist
                var devices = simulatorNode.GetNode("device-list");
                // The device list is created when missing and is marked hidden on every call, so
                // per-device settings are never shown as user preferences.
                if (devices == null)
                    devices = simulatorNode.InsertNode("device-list", ConfigNodeValueType.List);

                devices.Visible = false; // hidden from the user

                // add the CPSElite device entry
                if (devices.GetNode("CPSElite") == null)
                {
                    // The first device entry is single-source with an empty source string.
                    var device = devices.InsertNode("CPSElite", ConfigNodeValueType.List);
                    device.InsertNode("multisource", ConfigNodeValueType.Boolean).Value = false;
                    device.InsertNode("source", ConfigNodeValueType.String).Value = "";
                }

                // add the CPSproSimulator device entry
                if (devices.GetNode("CPSproSimulator") == null)
                {
                    // The simulator entry is multi-source and takes the source that was carried
                    // over or discovered above. Its values are set only when the entry is newly
                    // created.
                    var device = devices.InsertNode("CPSproSimulator", ConfigNodeValueType.List);
                    device.InsertNode("multisource", ConfigNodeValueType.Boolean).Value = true;
                    device.InsertNode("source", ConfigNodeValueType.String).Value = defaultSimulationSource;
                }

                //Remove deprecated nodes if they exist when we updated the profile.
                var oldNode = devices.GetNode("CPSproDevice");
                // An obsolete device entry is deleted from the list if present.
                if (oldNode != null)
                    devices.RemoveNode(oldNode);

            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to upgrade the devices configuration node.", e));
            }

            //Remove "Gmail" from email client options
            try
            {
                // The stored value is compared with exact case, while the choice check below
                // ignores case. A selected "gmail" value is first switched to the default mail
                // client, and the "gmail" choice is then removed.
                var emailType = config.GetNode("email.email-type");
                var hasGmail = (string)emailType.Value == "gmail";
                var hasGmailSelection = emailType.Choices.Any(choice => choice.ToLowerInvariant() == "gmail");

                if (hasGmail)
                    emailType.Value = "default-mail-client";

                if (hasGmailSelection)
                    emailType.RemoveChoice("gmail");

            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update the email type choices.", e));
            }

            //Update chart watermark text from CPSpro to CPS Fusion to reflect current software name branding change
            try
            {
                // The watermark text is replaced only when it still equals the old default text
                // exactly, so any custom watermark a user entered is kept.
                if ("CPSpro" == config.GetString("styling.chart-watermark.text.content"))
                {
                    config.SetString("styling.chart-watermark.text.content", "CPS Fusion");
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add additional styling options to the styling node.", e));
            }
            //-------------------------------------------------------------

            //-- SETUP USER PROFILE QUESTIONEDITOR CONFIG SECTION
            try
            {
                // Each question-editor action enum is created when missing, then fetched again
                // through GetNode and filled with its choices through AddChoice. The first choice
                // added becomes the default value.
                IConfigNode questionEditor = config.GetNode("questioneditor");
                if (questionEditor == null)
                {
                    questionEditor = config.InsertNode("questioneditor", ConfigNodeValueType.List);
                }
                if (questionEditor != null)
                {
                    IConfigNode questionEditor_newQuestionAction = questionEditor.GetNode("newquestionaction");
                    if (questionEditor_newQuestionAction == null)
                    {
                        // Four choices are offered for what happens to a new question, with the
                        // active sequence as the default.
                        questionEditor.InsertNode("newquestionaction", ConfigNodeValueType.Enum);
                        questionEditor_newQuestionAction = questionEditor.GetNode("newquestionaction");
                        if (questionEditor_newQuestionAction != null)
                        {
                            questionEditor_newQuestionAction.AddChoice("toActiveSequence");
                            questionEditor_newQuestionAction.AddChoice("toAllSequences");
                            questionEditor_newQuestionAction.AddChoice("noSequence");
                            questionEditor_newQuestionAction.AddChoice("currentToActiveSequence");
                            questionEditor_newQuestionAction.Value = "toActiveSequence";
                        }
                    }

                    IConfigNode questionEditor_newSequenceAction = questionEditor.GetNode("newsequenceaction");
                    if (questionEditor_newSequenceAction == null)
                    {
                        // A new sequence is built either from the active list or empty, with the
                        // active list as the default.
                        questionEditor.InsertNode("newsequenceaction", ConfigNodeValueType.Enum);
                        questionEditor_newSequenceAction = questionEditor.GetNode("newsequenceaction");
                        if (questionEditor_newSequenceAction != null)
                        {
                            questionEditor_newSequenceAction.AddChoice("fromActiveList");
                            questionEditor_newSequenceAction.AddChoice("empty");
                            questionEditor_newSequenceAction.Value = "fromActiveList";
                        }
                    }

                    IConfigNode questionEditor_newQuestionListAction = questionEditor.GetNode("newquestionlistaction");
                    if (questionEditor_newQuestionListAction == null)
                    {
                        // A new question list comes either from a template, from the current
                        // subject, from another subject, or starts empty. Loading from a template
                        // is the default.
                        questionEditor.InsertNode("newquestionlistaction", ConfigNodeValueType.Enum);
                        questionEditor_newQuestionListAction = questionEditor.GetNode("newquestionlistaction");
                        if (questionEditor_newQuestionListAction != null)
                        {
                            questionEditor_newQuestionListAction.AddChoice("fromTemplate");
                            questionEditor_newQuestionListAction.AddChoice("fromCurrentSubject");
                            questionEditor_newQuestionListAction.AddChoice("fromAnotherSubject");
                            questionEditor_newQuestionListAction.AddChoice("loadEmpty");
                            questionEditor_newQuestionListAction.Value = "fromTemplate";
                        }
                    }

                    IConfigNode questionEditor_saveQuestionListAction = questionEditor.GetNode("saveactivelistaction");
                    if (questionEditor_saveQuestionListAction == null)
                    {
                        // The active list can be saved to the current subject, to another subject,
                        // or as a new template. Saving to the current subject is the default.
                        questionEditor.InsertNode("saveactivelistaction", ConfigNodeValueType.Enum);
                        questionEditor_saveQuestionListAction = questionEditor.GetNode("saveactivelistaction");
                        if (questionEditor_saveQuestionListAction != null)
                        {
                            questionEditor_saveQuestionListAction.AddChoice("toCurrentSubject");
                            questionEditor_saveQuestionListAction.AddChoice("toAnotherSubject");
                            questionEditor_saveQuestionListAction.AddChoice("toNewTemplate");
                            questionEditor_saveQuestionListAction.Value = "toCurrentSubject";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to update QuestionEditor choices.", e));
            }
            //-- END SETUP USER PROFILE QUESTIONEDITOR CONFIG SECTION

            //-- SETUP USER PROFILE SCORING > SCORINGWINDOW SECTION
            // To the existing scoring config section, add the options for the scoring window.
            // New settings include: Enabled, Offset seconds, Label, Line Style and Line Color
            try
            {
                // check if the parent node exists and the child node does NOT
                if (config.GetNode("scoring") != null && config.GetNode("scoring.scoring-window") == null)
                {
                    // The first dotted insert also brings scoring.scoring-window into existence.
                    // Defaults: enabled, a 5 second offset, label "SW", a dotted line style and a
                    // dark blue colour.
                    config.InsertNode("scoring.scoring-window.enabled", ConfigNodeValueType.Boolean).Value = true;
                    config.InsertNode("scoring.scoring-window.offset-seconds", ConfigNodeValueType.Number).Value = 5;
                    config.InsertNode("scoring.scoring-window.label", ConfigNodeValueType.String).Value = "SW";
                    IConfigNode lineStyle = config.InsertNode("scoring.scoring-window.line-style", ConfigNodeValueType.Enum);
                    lineStyle.SetChoices(new string[] { "Dotted", "Solid" });
                    lineStyle.Value = "Dotted";
                    config.InsertNode("scoring.scoring-window.line-color", ConfigNodeValueType.Color).Value = "#FF003366";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add scoring-window configuration nodes.", e));
            }

            // This step runs after the block above, so a scoring window created in the same call
            // also receives use-on-questions, with "Scorable" as the default.
            try
            {
                // check if the parent node exists and the child node does NOT
                if (config.GetNode("scoring.scoring-window") != null && config.GetNode("scoring.scoring-window.use-on-questions") == null)
                {
                    IConfigNode useOnQuestions = config.InsertNode("scoring.scoring-window.use-on-questions", ConfigNodeValueType.Enum);
                    useOnQuestions.SetChoices(new string[] { "All", "Scorable" });
                    useOnQuestions.Value = "Scorable";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add scoring-window use-on-questions configuration node.", e));
            }
            //------------------------------------------

            //-- SETUP USER PROFILE SCORING > EDAOFFSET SECTION
            // To the existing scoring config section, add the options for the eda offset.
            // New settings include: Enabled, Use on Questions, Offset seconds, Label, Line Style and Line Color
            try
            {
                // check if the parent node exists and the child node does NOT
                if (config.GetNode("scoring") != null && config.GetNode("scoring.eda-offset") == null)
                {
                    // The eda-offset group is built under an existing scoring node only. It is
                    // enabled, applies to scorable questions by default, uses label "EO", a dotted
                    // line style and a green colour.
                    config.InsertNode("scoring.eda-offset.enabled", ConfigNodeValueType.Boolean).Value = true;

                    IConfigNode useOnQuestions = config.InsertNode("scoring.eda-offset.use-on-questions", ConfigNodeValueType.Enum);
                    useOnQuestions.SetChoices(new string[] { "All", "Scorable" });
                    useOnQuestions.Value = "Scorable";

                    IConfigNode edaOffset = config.InsertNode("scoring.eda-offset.offset-seconds", ConfigNodeValueType.Number);
                    // The offset is 0.5 seconds unless an existing skin-conductance window begin
                    // offset, stored in milliseconds, is found and converts to a number.
                    double dOffset = 0.5;
                    //convert value from 'milliseconds' to 'seconds'
                    try
                    {
                        IConfigNode edaBaselineOffsetMilliSec = config.GetNode("user-measurements.skin-conductance.window.begin.offset");
                        if (edaBaselineOffsetMilliSec != null && edaBaselineOffsetMilliSec.Value != null)
                        {
                            // The milliseconds are divided by 1000 and rounded to one decimal,
                            // using Math.Round's default round-half-to-even. Example: 1250 ms
                            // gives 1.25, which rounds to 1.2 seconds. A conversion failure is
                            // ignored and keeps the 0.5 default.
                            dOffset = Math.Round(Convert.ToDouble(edaBaselineOffsetMilliSec.Value) / 1000, 1);
                        }
                    }
                    catch { }   //ignore value conversion error
                    
                    edaOffset.Value = dOffset;

                    config.InsertNode("scoring.eda-offset.label", ConfigNodeValueType.String).Value = "EO";

                    IConfigNode lineStyle = config.InsertNode("scoring.eda-offset.line-style", ConfigNodeValueType.Enum);
                    lineStyle.SetChoices(new string[] { "Dotted", "Solid" });
                    lineStyle.Value = "Dotted";

                    config.InsertNode("scoring.eda-offset.line-color", ConfigNodeValueType.Color).Value = "#FF008000";
                }
            }
            catch (Exception e)
            {
                exceptions.Add(new Exception("Failed to add eda-offset configuration section.", e));
            }

            // Returns every step failure collected above. An empty list means all steps completed
            // without throwing.
            return exceptions;
        }
    }
}
