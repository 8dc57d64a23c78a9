namespace CPSProUI.i18n {
    internal partial class strings {

        internal static string cpsproi18n_biosection__phone {
            get {
                return ResourceManager.GetString("cpsproi18n_biosection__phone", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_biosection__sex {
            get {
                return ResourceManager.GetString("cpsproi18n_biosection__sex", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_biosection__ssn {
            get {
                return ResourceManager.GetString("cpsproi18n_biosection__ssn", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_bpsinnercontent__rate {
            get {
                return ResourceManager.GetString("cpsproi18n_bpsinnercontent__rate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_bpspinnercontent__0 {
            get {
                return ResourceManager.GetString("cpsproi18n_bpspinnercontent__0", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_bpspinnercontent__01 {
            get {
                return ResourceManager.GetString("cpsproi18n_bpspinnercontent__01", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_bpspinnercontent__mmhg {
            get {
                return ResourceManager.GetString("cpsproi18n_bpspinnercontent__mmhg", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__burn_cd {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__burn_cd", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__burn_progress {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__burn_progress", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__cd_size {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__cd_size", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__close_media {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__close_media", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__device {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__eject_when_finished {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__eject_when_finished", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__select_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__unselect_all {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__unselect_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd__volume_label {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd__volume_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd_adding_file_to_image {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd_adding_file_to_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncd_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_burncd_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__0mb {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__0mb", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__burning_disc {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__burning_disc", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__cd_device_error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__cd_device_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__completed {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__completed", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__could_not_detect {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__could_not_detect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__create_filesystem_error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__create_filesystem_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__creating_file_system {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__creating_file_system", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__detect_media_error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__detect_media_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__disc_format_write_failed {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__disc_format_write_failed", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__error_burning_disc {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__error_burning_disc", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__finalizing_writing {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__finalizing_writing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__finished_burning_dis {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__finished_burning_dis", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__format_error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__format_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__formatting_media {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__formatting_media", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__initializing_hardwar {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__initializing_hardwar", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__initializing_recorde {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__initializing_recorde", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__install_imapi {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__install_imapi", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__optimizing_laser_int {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__optimizing_laser_int", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__please_wait_detecting_media_devices {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__please_wait_detecting_media_devices", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__progress {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__progress", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__progress_0 {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__progress_0", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__recorder_not_supported {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__recorder_not_supported", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__title {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__validating_media {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__validating_media", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__verifying {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__verifying", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_burncddia__write_error {
            get {
                return ResourceManager.GetString("cpsproi18n_burncddia__write_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__ {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__camera_device {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__camera_device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__camera_window {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__camera_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__capture {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__capture", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__check_configuration {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__check_configuration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__error_initializing_camera {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__error_initializing_camera", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__initializing_camera {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__initializing_camera", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__message {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__no_audio_device_det {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__no_audio_device_det", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__no_camera_device_det {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__no_camera_device_det", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__select_audio_device {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__select_audio_device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__select_camera_device {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__select_camera_device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__set_as_subject_picture {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__set_as_subject_picture", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera__start_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_camera__start_recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera_flip {
            get {
                return ResourceManager.GetString("cpsproi18n_camera_flip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camera_flip_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_camera_flip_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camerawin__close {
            get {
                return ResourceManager.GetString("cpsproi18n_camerawin__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camerawin__minimize {
            get {
                return ResourceManager.GetString("cpsproi18n_camerawin__minimize", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camerawin__start_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_camerawin__start_recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_camerawin__stop_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_camerawin__stop_recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_abdominal_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_abdominal_respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_activitymonitor {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_activitymonitor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_activitymonitor_area_arm {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_activitymonitor_area_arm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_activitymonitor_area_foot {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_activitymonitor_area_foot", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_activitymonitor_area_seat {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_activitymonitor_area_seat", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_activitymonitor_source_movementsensor {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_activitymonitor_source_movementsensor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio_blood_pressure {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio_blood_pressure", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio_blood_pressure_source_arm {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio_blood_pressure_source_arm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio_blood_pressure_source_finger {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio_blood_pressure_source_finger", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio_plethysmograph {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio_plethysmograph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_cardio_plethysmograph_source_finger {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_cardio_plethysmograph_source_finger", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_eda {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_eda", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_eda_source_conductance {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_eda_source_conductance", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_eda_source_potential {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_eda_source_potential", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_eda_source_resistance {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_eda_source_resistance", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_respiration_source_piezo {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_respiration_source_piezo", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_respiration_source_pneumo {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_respiration_source_pneumo", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_source {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_thoracic_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_thoracic_respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_voice {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_voice", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_voice_source_examiner {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_voice_source_examiner", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chaninfo_voice_source_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_chaninfo_voice_source_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__are_you_sure_delete {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__are_you_sure_delete", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__delete_edit {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__delete_edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__edit_clip {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__edit_clip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__edit_ignore {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__edit_ignore", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__edit_interpolate {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__edit_interpolate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_channelproperties__edit_move {
            get {
                return ResourceManager.GetString("cpsproi18n_channelproperties__edit_move", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__false {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__false", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__false1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__false1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__false2 {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__false2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__right_click_to_set_c {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__right_click_to_set_c", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__true {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__true", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__true1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__true1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanoptrow__true2 {
            get {
                return ResourceManager.GetString("cpsproi18n_chanoptrow__true2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__abdominal_respiratio {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__abdominal_respiratio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__activity_monitor {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__activity_monitor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__auto_center {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__auto_center", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__aux {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__aux", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__channel_name {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__channel_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__collect {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__collect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__cuff_pressure {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__cuff_pressure", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__dispaly_name {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__dispaly_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__display {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__electrodermal {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__electrodermal", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__line_color {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__line_color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__line_thickness {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__line_thickness", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__plethysmograph {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__plethysmograph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__source {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__thoracic_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__thoracic_respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanopts__voice {
            get {
                return ResourceManager.GetString("cpsproi18n_chanopts__voice", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__activeformatting {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__activeformatting", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__activeformatting_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__activeformatting_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__channel_properties {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__channel_properties", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__close {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__color {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__detrend {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__detrend", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__detrend_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__detrend_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__edits {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__edits", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__edits_delete_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__edits_delete_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__filter {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__filter", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__filter_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__filter_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__groupbox1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__groupbox1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__label {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__max {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__max", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__min {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__min", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops__settings {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops__settings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops_togglebaseline {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops_togglebaseline", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops_togglebaseline_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops_togglebaseline_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chanprops_toggletrendline {
            get {
                return ResourceManager.GetString("cpsproi18n_chanprops_toggletrendline", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chart_control_stimulus_presentation_via_tts {
            get {
                return ResourceManager.GetString("cpsproi18n_chart_control_stimulus_presentation_via_tts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chart_control_stimulus_will_be_read_Using_via_tts {
            get {
                return ResourceManager.GetString("cpsproi18n_chart_control_stimulus_will_be_read_Using_via_tts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chart_replay_button_state_begin {
            get {
                return ResourceManager.GetString("cpsproi18n_chart_replay_button_state_begin", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartcontrol__delete_the_annotation {
            get {
                return ResourceManager.GetString("cpsproi18n_chartcontrol__delete_the_annotation", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_address_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_address_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_duration {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_duration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_frequency {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_frequency", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_info_unavailable {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_info_unavailable", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_information_title {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_information_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_recording_software {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_recording_software", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_scale {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_scale", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_stimulus_presentation {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_stimulus_presentation", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_stimulus_presentation_manual {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_stimulus_presentation_manual", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_stimulus_presentation_tts {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_stimulus_presentation_tts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_version {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_version", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_chart_version_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_chart_version_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_dateofbirth_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_dateofbirth_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_daterecorded_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_daterecorded_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_edits_applied {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_edits_applied", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_edits_not_applied {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_edits_not_applied", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_email_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_email_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_endtime_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_endtime_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_examinername_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_examinername_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_instrument_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_instrument_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_marital_status_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_marital_status_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_maritalstatus_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_maritalstatus_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_name_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_name_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_phone_number_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_phone_number_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_print_date {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_print_date", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_print_info {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_print_info", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_print_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_print_mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_printed_by {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_printed_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_printed_with {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_printed_with", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_chartelement_sex_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_sex_label", resourceCulture);
            }
        }
    }
}
