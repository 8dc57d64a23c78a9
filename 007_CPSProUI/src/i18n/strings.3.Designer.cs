namespace CPSProUI.i18n
{
    internal partial class strings {

        internal static string cpsproi18n_chartelement_ssn_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_ssn_label", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartelement_start_time_label {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_start_time_label", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartelement_subject_information_title {
            get {
                return ResourceManager.GetString("cpsproi18n_chartelement_subject_information_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartloading_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_chartloading_error_dialog_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartmoviecoord__searching_for_video {
            get {
                return ResourceManager.GetString("cpsproi18n_chartmoviecoord__searching_for_video", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__ {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__0 {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__0", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__01 {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__01", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__1", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__2 {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__2", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__next_question {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__next_question", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__play_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__play_chart", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartplayercontrols__previous_question {
            get {
                return ResourceManager.GetString("cpsproi18n_chartplayercontrols__previous_question", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_answered {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_answered", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_answered_no {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_answered_no", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_answered_with_details {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_answered_with_details", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_answered_yes {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_answered_yes", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_no_answer {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_no_answer", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_presentation {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_presentation", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_presentation_manual {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_presentation_manual", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_presentation_tts {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_presentation_tts", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartquestionlistsnapshot_title {
            get {
                return ResourceManager.GetString("cpsproi18n_chartquestionlistsnapshot_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartsview__addanotherchart {
            get {
                return ResourceManager.GetString("cpsproi18n_chartsview__addanotherchart", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermark_imagesize {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermark_imagesize", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarkimagescaling_none {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarkimagescaling_none", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarkimagescaling_stretch {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarkimagescaling_stretch", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarkimagescaling_zoom {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarkimagescaling_zoom", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarktypes_image {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarktypes_image", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarktypes_none {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarktypes_none", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwatermarktypes_text {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwatermarktypes_text", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow___ {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow___", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__chart_window {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__chart_window", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__clip {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__clip", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__ignore {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__ignore", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__interpolate {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__interpolate", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__max {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__max", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__move {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__move", resourceCulture);
            }
        }

        internal static string cpsproi18n_chartwindow__reset {
            get {
                return ResourceManager.GetString("cpsproi18n_chartwindow__reset", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__clip {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__clip", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__clip1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__clip1", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__ignore {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__ignore", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__ignore1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__ignore1", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__interpolate {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__interpolate", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__interpolate1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__interpolate1", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__move {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__move", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__move1 {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__move1", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__show_measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__show_measurements", resourceCulture);
            }
        }

        internal static string cpsproi18n_chtp__show_measurements_wi {
            get {
                return ResourceManager.GetString("cpsproi18n_chtp__show_measurements_wi", resourceCulture);
            }
        }

        internal static string cpsproi18n_click_to_restore_link {
            get {
                return ResourceManager.GetString("cpsproi18n_click_to_restore_link", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdanalysis__delete_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdanalysis__delete_scoresheet", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdanalysis__new_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdanalysis__new_scoresheet", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdanalysis__open_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdanalysis__open_scoresheet", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdanalysis__score_a_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdanalysis__score_a_chart", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdchart__clipnotallowed {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdchart__clipnotallowed", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdchart__editerror {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdchart__editerror", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdimport__cpspro_2010_import {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdimport__cpspro_2010_import", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdimport__select_the_cps_4_sub {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdimport__select_the_cps_4_sub", resourceCulture);
            }
        }

        internal static string cpsproi18n_cmdsubject__select_a_directory_f {
            get {
                return ResourceManager.GetString("cpsproi18n_cmdsubject__select_a_directory_f", resourceCulture);
            }
        }

        internal static string cpsproi18n_confirm_close_recording_message {
            get {
                return ResourceManager.GetString("cpsproi18n_confirm_close_recording_message", resourceCulture);
            }
        }

        internal static string cpsproi18n_confirm_close_title {
            get {
                return ResourceManager.GetString("cpsproi18n_confirm_close_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__apply_edits {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__apply_edits", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__control {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__control", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__neutral {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__neutral", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__no_subject_select {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__no_subject_select", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__options {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__options", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__other {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__other", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__relevant {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__relevant", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__select_all", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__select_subject_view_scoresheets {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__select_subject_view_scoresheets", resourceCulture);
            }
        }

        internal static string cpsproi18n_cqsdia__sort {
            get {
                return ResourceManager.GetString("cpsproi18n_cqsdia__sort", resourceCulture);
            }
        }

        internal static string cpsproi18n_customtabcontrol__loading {
            get {
                return ResourceManager.GetString("cpsproi18n_customtabcontrol__loading", resourceCulture);
            }
        }

        internal static string cpsproi18n_customtabcontrol__subject_has_no_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_customtabcontrol__subject_has_no_chart", resourceCulture);
            }
        }

        internal static string cpsproi18n_delete_ess_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_delete_ess_scoresheets_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_delete_oss_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_delete_oss_scoresheets_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_delete_prob_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_delete_prob_scoresheets_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_delete_respmags_scoresheets_title {
            get {
                return ResourceManager.GetString("cpsproi18n_delete_respmags_scoresheets_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_delete_stored_auth {
            get {
                return ResourceManager.GetString("cpsproi18n_delete_stored_auth", resourceCulture);
            }
        }

        internal static string cpsproi18n_devices_fixpowermanagementsettings {
            get {
                return ResourceManager.GetString("cpsproi18n_devices_fixpowermanagementsettings", resourceCulture);
            }
        }

        internal static string cpsproi18n_devices_fixpowermanagementsettings_epmnotfound {
            get {
                return ResourceManager.GetString("cpsproi18n_devices_fixpowermanagementsettings_epmnotfound", resourceCulture);
            }
        }

        internal static string cpsproi18n_devices_fixpowermanagementsettings_notification_errorsmessage {
            get {
                return ResourceManager.GetString("cpsproi18n_devices_fixpowermanagementsettings_notification_errorsmessage", resourceCulture);
            }
        }

        internal static string cpsproi18n_devices_fixpowermanagementsettings_notification_successmessage {
            get {
                return ResourceManager.GetString("cpsproi18n_devices_fixpowermanagementsettings_notification_successmessage", resourceCulture);
            }
        }

        internal static string cpsproi18n_devices_fixpowermanagementsettings_notification_title {
            get {
                return ResourceManager.GetString("cpsproi18n_devices_fixpowermanagementsettings_notification_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_edaspinnercontent__0 {
            get {
                return ResourceManager.GetString("cpsproi18n_edaspinnercontent__0", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__an_error_occured_whi {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__an_error_occured_whi", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__cc {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__cc", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__could_not_login_to_mapi {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__could_not_login_to_mapi", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__could_not_send_email_through_mapi {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__could_not_send_email_through_mapi", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__creating_email_attachment {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__creating_email_attachment", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__email_error {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__email_error", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__error_occured_sending {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__error_occured_sending", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__incomplete_email {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__incomplete_email", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__message_sent_success {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__message_sent_success", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__must_enter_address {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__must_enter_address", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__must_enter_valid_address {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__must_enter_valid_address", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__must_select_items {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__must_select_items", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__select_all", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__send_message_error {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__send_message_error", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__sending_email {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__sending_email", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__status {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__status", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__status_size_warning {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__status_size_warning", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__subject {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__subject", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__to {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__to", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__unselect_all {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__unselect_all", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia__you_must_select_items_to_email {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia__you_must_select_items_to_email", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia_archive_updated {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia_archive_updated", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia_archiving_0 {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia_archiving_0", resourceCulture);
            }
        }

        internal static string cpsproi18n_emaildia_title {
            get {
                return ResourceManager.GetString("cpsproi18n_emaildia_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_err_cannot_change_subject_while_video_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_err_cannot_change_subject_while_video_recording", resourceCulture);
            }
        }

        internal static string cpsproi18n_err_cannot_update_firmware_instrument_disconnected {
            get {
                return ResourceManager.GetString("cpsproi18n_err_cannot_update_firmware_instrument_disconnected", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_chart_requires_newer_software_cannot_import {
            get {
                return ResourceManager.GetString("cpsproi18n_error_chart_requires_newer_software_cannot_import", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_deleting_template {
            get {
                return ResourceManager.GetString("cpsproi18n_error_deleting_template", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_desktop_composition_visual_effects {
            get {
                return ResourceManager.GetString("cpsproi18n_error_desktop_composition_visual_effects", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_determining_filetype_import {
            get {
                return ResourceManager.GetString("cpsproi18n_error_determining_filetype_import", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_filetype_import_notsupported {
            get {
                return ResourceManager.GetString("cpsproi18n_error_filetype_import_notsupported", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_getting_auth_token {
            get {
                return ResourceManager.GetString("cpsproi18n_error_getting_auth_token", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_loading_activesubject_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_error_loading_activesubject_question_list", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_loading_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_error_loading_charts", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_locating_scoresheet_with_name {
            get {
                return ResourceManager.GetString("cpsproi18n_error_locating_scoresheet_with_name", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_probabilities_no_comparison {
            get {
                return ResourceManager.GetString("cpsproi18n_error_probabilities_no_comparison", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_removing_last_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_error_removing_last_sequence", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_saving_chart_message {
            get {
                return ResourceManager.GetString("cpsproi18n_error_saving_chart_message", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_saving_chart_requires_newer_software {
            get {
                return ResourceManager.GetString("cpsproi18n_error_saving_chart_requires_newer_software", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_saving_chart_title {
            get {
                return ResourceManager.GetString("cpsproi18n_error_saving_chart_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_saving_subject_requires_newer_software {
            get {
                return ResourceManager.GetString("cpsproi18n_error_saving_subject_requires_newer_software", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_starting_default_mail_client {
            get {
                return ResourceManager.GetString("cpsproi18n_error_starting_default_mail_client", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_starting_default_mail_client_title {
            get {
                return ResourceManager.GetString("cpsproi18n_error_starting_default_mail_client_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_starting_prinonia_video_process {
            get {
                return ResourceManager.GetString("cpsproi18n_error_starting_prinonia_video_process", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_subject_requires_newer_software_cannot_be_renamed {
            get {
                return ResourceManager.GetString("cpsproi18n_error_subject_requires_newer_software_cannot_be_renamed", resourceCulture);
            }
        }

        internal static string cpsproi18n_error_usermeasurements_import_notsupported {
            get {
                return ResourceManager.GetString("cpsproi18n_error_usermeasurements_import_notsupported", resourceCulture);
            }
        }

        internal static string cpsproi18n_ess_lowerCutOff {
            get {
                return ResourceManager.GetString("cpsproi18n_ess_lowerCutOff", resourceCulture);
            }
        }

        internal static string cpsproi18n_ess_scoring_save_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_ess_scoring_save_dialog_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_ess_upperCutOff {
            get {
                return ResourceManager.GetString("cpsproi18n_ess_upperCutOff", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_and_delete {
            get {
                return ResourceManager.GetString("cpsproi18n_export_and_delete", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_archive_and_delete_warning {
            get {
                return ResourceManager.GetString("cpsproi18n_export_archive_and_delete_warning", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_archive_and_delete_warning_header {
            get {
                return ResourceManager.GetString("cpsproi18n_export_archive_and_delete_warning_header", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_cannot_determine_disk_space_available {
            get {
                return ResourceManager.GetString("cpsproi18n_export_cannot_determine_disk_space_available", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_create_one_archive_per_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_export_create_one_archive_per_subject", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_disk_space_warning {
            get {
                return ResourceManager.GetString("cpsproi18n_export_disk_space_warning", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_fnchk_choose_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_export_fnchk_choose_charts", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_fnchk_exported_successfully {
            get {
                return ResourceManager.GetString("cpsproi18n_export_fnchk_exported_successfully", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_fnchk_num_errors_during_export {
            get {
                return ResourceManager.GetString("cpsproi18n_export_fnchk_num_errors_during_export", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_fnchk_one_file_per_check {
            get {
                return ResourceManager.GetString("cpsproi18n_export_fnchk_one_file_per_check", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_fnchk_title {
            get {
                return ResourceManager.GetString("cpsproi18n_export_fnchk_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_nbr_subjects_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_export_nbr_subjects_selected", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_no_subjects_error_body {
            get {
                return ResourceManager.GetString("cpsproi18n_export_no_subjects_error_body", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_no_subjects_error_header {
            get {
                return ResourceManager.GetString("cpsproi18n_export_no_subjects_error_header", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_not_enough_disk_space_available {
            get {
                return ResourceManager.GetString("cpsproi18n_export_not_enough_disk_space_available", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_toast_nbr_archives_failed {
            get {
                return ResourceManager.GetString("cpsproi18n_export_toast_nbr_archives_failed", resourceCulture);
            }
        }

        internal static string cpsproi18n_export_toast_nbr_archives_successful {
            get {
                return ResourceManager.GetString("cpsproi18n_export_toast_nbr_archives_successful", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportchatgpt__applyedits {
            get {
                return ResourceManager.GetString("cpsproi18n_exportchatgpt__applyedits", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportchatgpt__createarchive {
            get {
                return ResourceManager.GetString("cpsproi18n_exportchatgpt__createarchive", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportchatgpt__error_creating_directory {
            get {
                return ResourceManager.GetString("cpsproi18n_exportchatgpt__error_creating_directory", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportchatgpt__error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_exportchatgpt__error_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdaca__error_creating_directory {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdaca__error_creating_directory", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdaca__error_exporting_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdaca__error_exporting_charts", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdaca__error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdaca__error_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdacadialog__applyedits {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdacadialog__applyedits", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdia__browse {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdia__browse", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdia__export_cpspro_2010_a {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdia__export_cpspro_2010_a", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdia__file_path {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdia__file_path", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdia__select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdia__select_all", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportdia__unselect_all {
            get {
                return ResourceManager.GetString("cpsproi18n_exportdia__unselect_all", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportfncheckdlg_infotext {
            get {
                return ResourceManager.GetString("cpsproi18n_exportfncheckdlg_infotext", resourceCulture);
            }
        }

        internal static string cpsproi18n_exportfncheckdlg_title {
            get {
                return ResourceManager.GetString("cpsproi18n_exportfncheckdlg_title", resourceCulture);
            }
        }

        internal static string cpsproi18n_first_run_update_profiles_message {
            get {
                return ResourceManager.GetString("cpsproi18n_first_run_update_profiles_message", resourceCulture);
            }
        }

        internal static string cpsproi18n_fncheck_archive_message_clickhere {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_archive_message_clickhere", resourceCulture);
            }
        }

        internal static string cpsproi18n_fncheck_archive_message_line1 {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_archive_message_line1", resourceCulture);
            }
        }
    }
}
