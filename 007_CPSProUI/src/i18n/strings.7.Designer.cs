namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_pcchanhead__max {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchanhead__max", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchanhead__min {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchanhead__min", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__ar {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__ar", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__bp {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__bp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__chart {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__date {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__date", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__duration {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__duration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__eda {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__eda", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__end_time {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__end_time", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__examiner {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__examiner", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__name {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__pl {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__pl", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__start_time {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__start_time", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__subject_id {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__subject_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__the_chart_canvas_goe {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__the_chart_canvas_goe", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pcchartvisual__tr {
            get {
                return ResourceManager.GetString("cpsproi18n_pcchartvisual__tr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_examiner_email {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account.examiner-email", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_examiner_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account.examiner-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_examiner_organization {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account.examiner-organization", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_examiner_phone {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account.examiner-phone", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_exminer_heading {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account_exminer_heading", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_profile_heading {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account_profile_heading", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_profile_id {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account_profile_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_profile_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account_profile_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__account_profile_unnamed {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--account_profile_unnamed", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_clear_throat {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-clear-throat", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_cough {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-cough", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_deep_breath {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-deep-breath", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_examiner_error {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-examiner-error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_inside_noise {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-inside-noise", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_instruction {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-instruction", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_laugh {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-laugh", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_movement {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-movement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_no_to_yes {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-no-to-yes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_outside_noise {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-outside-noise", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_sigh {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-sigh", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_sneeze {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-sneeze", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_sniff {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-sniff", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_swallow {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-swallow", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_talk {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-talk", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotation_yes_to_no {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotation-yes-to-no", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__annotations {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--annotations", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__apply_edits {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--apply-edits", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_heading {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-heading", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_audio_recording_codec {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.audio-recording-codec", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_audio_recording_device {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video_audio-recording-device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_automatic_recording_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.automatic-recording-mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_automatic_recording_mode_audio {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.automatic-recording-mode.audio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_automatic_recording_mode_disabled {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.automatic-recording-mode.disabled", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_automatic_recording_mode_video {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.automatic-recording-mode.video", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_chart_synchronized_replay_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.chart-synchronized-replay-mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_chart_synchronized_replay_mode_audio {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.chart-synchronized-replay-mode.audio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_chart_synchronized_replay_mode_disabled {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.chart-synchronized-replay-mode.disabled", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_chart_synchronized_replay_mode_video {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.chart-synchronized-replay-mode.video", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_recording_automatic {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.recording.automatic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_recording_manual {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.recording.manual", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_replay_with_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.replay-with-chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_video_recording_flipped {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.video-recording-flipped", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__audio_video_video_recording_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--audio-video.video-recording-mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__base {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--base", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__begin {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--begin", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__binary {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--binary", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__boolean_false {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--boolean_false", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__boolean_true {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--boolean_true", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__cardiograph {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--cardiograph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channel_shares_label {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channel_shares_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_detrend_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.detrend-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_source {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_source_piezo {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.source.piezo", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_abdominal_respiration_source_pneumatic {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.abdominal-respiration.source.pneumatic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_headset {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.headset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_left_arm {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.left-arm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_left_foot {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.left-foot", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_right_arm {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.right-arm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_right_foot {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.right-foot", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_seat {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.seat", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_hub_sensitivity {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-hub.sensitivity", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_area {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.area", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2 {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_area {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.area", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_automark {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.automark", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_activity_monitor2_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.activity-monitor2.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_detrend_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.detrend-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_source {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_source_aux1 {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.source.aux1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_aux_source_aux2 {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.aux.source.aux2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_detrend_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.detrend-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_source {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_source_arm {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.source.arm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_cuff_pressure_source_finger {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.cuff-pressure.source.finger", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_activeformatting_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.activeformatting-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_autocenter {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.autocenter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_collect {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_color {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_detrend_on_save {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.detrend-on-save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.display-name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.line-thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_sensitivity {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.sensitivity", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_shares {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.shares", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_source {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_source_conductance {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.source.conductance", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_electrodermal_source_resistance {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.electrodermal.source.resistance", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_filter_electrodermal {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.filter-electrodermal", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_manual_recenter_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.manual-recenter-mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_optimization_level {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.optimization-level", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_optimization_level_balanced {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.optimization-level.balanced", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_optimization_level_maximum {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.optimization-level.maximum", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__channels_optimization_level_none {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--channels.optimization-level.none", resourceCulture);
            }
        }
    }
}
