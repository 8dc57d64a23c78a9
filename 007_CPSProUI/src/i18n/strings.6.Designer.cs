namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_main__toolbar_ascending_descending {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_ascending_descending", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_bold {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_bold", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_clip {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_clip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_edit {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_email {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_email", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_filter_by {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_filter_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_filter_list_by {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_filter_list_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_font_color {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_font_color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_font_size {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_font_size", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_font_size_decr {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_font_size_decr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_font_size_incr {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_font_size_incr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_ignore {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_ignore", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_interpolate {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_interpolate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_italic {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_italic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_jump_left {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_jump_left", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_jump_right {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_jump_right", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_move {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_move", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_new_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_new_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_pan_left {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_pan_left", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_pan_right {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_pan_right", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_print {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_print", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_question_editor {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_question_editor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_reset_zoom_levels_gains_offsets {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_reset_zoom_levels_gains_offsets", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_run_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_run_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_show_measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_show_measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_show_measurements_window {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_show_measurements_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_show_numerical_scoring_window {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_show_numerical_scoring_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by_created_date {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by_created_date", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by_first_name {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by_first_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by_id {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by_last_name {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by_last_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_by_modified_date {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_by_modified_date", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_sort_the_list_by {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_sort_the_list_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_subject_profile {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_subject_profile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_subjects_list {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_subjects_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_toggleGridlines {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_toggleGridlines", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_underline {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_underline", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_zoom_in {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_zoom_in", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toolbar_zoom_out {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toolbar_zoom_out", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__tools {
            get {
                return ResourceManager.GetString("cpsproi18n_main__tools", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__toomanycharts {
            get {
                return ResourceManager.GetString("cpsproi18n_main__toomanycharts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__update_firmware {
            get {
                return ResourceManager.GetString("cpsproi18n_main__update_firmware", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__user_measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_main__user_measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__user_measurements_delete {
            get {
                return ResourceManager.GetString("cpsproi18n_main__user_measurements_delete", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__user_measurements_view {
            get {
                return ResourceManager.GetString("cpsproi18n_main__user_measurements_view", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__user_settings {
            get {
                return ResourceManager.GetString("cpsproi18n_main__user_settings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__view {
            get {
                return ResourceManager.GetString("cpsproi18n_main__view", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main__view_the_contents_in {
            get {
                return ResourceManager.GetString("cpsproi18n_main__view_the_contents_in", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main_menu_generate_report {
            get {
                return ResourceManager.GetString("cpsproi18n_main_menu_generate_report", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main_toolbar_tooltip_camera {
            get {
                return ResourceManager.GetString("cpsproi18n_main_toolbar_tooltip_camera", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_main_toolbar_tooltip_create_report {
            get {
                return ResourceManager.GetString("cpsproi18n_main_toolbar_tooltip_create_report", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_maintooltip__open_chart_in_window {
            get {
                return ResourceManager.GetString("cpsproi18n_maintooltip__open_chart_in_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_maintooltip__replay_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_maintooltip__replay_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_maintooltip__show_ratios {
            get {
                return ResourceManager.GetString("cpsproi18n_maintooltip__show_ratios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_mainwindow__save_changes {
            get {
                return ResourceManager.GetString("cpsproi18n_mainwindow__save_changes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_mainwindow__save_changes_title {
            get {
                return ResourceManager.GetString("cpsproi18n_mainwindow__save_changes_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_active_profile_changed_message {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_active_profile_changed_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_cannot_create_profile_message {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_cannot_create_profile_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_cannot_delete_profile_message {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_cannot_delete_profile_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_dialog_delete_profile_button_text {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_dialog_delete_profile_button_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_dialog_new_profile_button_text {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_dialog_new_profile_button_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_manage_profiles_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_manage_profiles_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_mismatched_email_auth {
            get {
                return ResourceManager.GetString("cpsproi18n_mismatched_email_auth", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_msg_cannot_record_readonly_workspace {
            get {
                return ResourceManager.GetString("cpsproi18n_msg_cannot_record_readonly_workspace", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_msg_fnchk_not_supported {
            get {
                return ResourceManager.GetString("cpsproi18n_msg_fnchk_not_supported", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_msg_fnchk_not_supported_title {
            get {
                return ResourceManager.GetString("cpsproi18n_msg_fnchk_not_supported_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_navman__choose_charts_and_qu {
            get {
                return ResourceManager.GetString("cpsproi18n_navman__choose_charts_and_qu", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_new_user_profile_from_bad_config_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_new_user_profile_from_bad_config_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_new_user_profile_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_new_user_profile_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_chart_may_not_be_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_chart_may_not_be_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_first_run_message {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_first_run_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_first_run_message_activityhub {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_first_run_message_activityhub", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_first_run_title {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_first_run_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_low_disk_space {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_low_disk_space", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_snapshot_may_not_be_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_snapshot_may_not_be_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_subject_file_may_not_be_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_subject_file_may_not_be_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_tts_enable_for_use {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_tts_enable_for_use", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_tts_enable_for_use_title {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_tts_enable_for_use_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_notification_video_may_not_be_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_notification_video_may_not_be_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_report_dialog_choose_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_report_dialog_choose_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_score_grid_title {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_score_grid_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_confirm_existing_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_confirm_existing_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_ratios_legend {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_ratios_legend", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_ratios_legend_comparison_dominates {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_ratios_legend_comparison_dominates", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_ratios_legend_reactions_too_small {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_ratios_legend_reactions_too_small", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_ratios_legend_relevant_dominates {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_ratios_legend_relevant_dominates", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numerical_scoring_ratios_legend_relevant_equals_comparison {
            get {
                return ResourceManager.GetString("cpsproi18n_numerical_scoring_ratios_legend_relevant_equals_comparison", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__c1 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__c1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__c2 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__c2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__c3 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__c3", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__cm {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__cm", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__di {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__di", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__final_call {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__final_call", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__inconclusive {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__inconclusive", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__ndi {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__ndi", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__no_opinion {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__no_opinion", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__not_scored {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__not_scored", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__nsr {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__nsr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__numerical_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__numerical_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r1 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r11 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r11", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r2 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r21 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r21", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r3 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r3", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r31 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r31", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r4 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r4", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r5 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r5", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__r6 {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__r6", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__ratios {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__ratios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__sr {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__sr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__total {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__total", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscorepanel__totals {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscorepanel__totals", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring__select_in_scoring_directory {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring__select_in_scoring_directory", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_chart_nbr {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_chart_nbr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_chart_nbr_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_chart_nbr_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_charts_nbr {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_charts_nbr", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_charts_notscored {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_charts_notscored", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_newscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_newscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_openscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_openscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_printscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_printscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_scoresheet_details {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_scoresheet_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_select_question {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_select_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_selectquestions {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_selectquestions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoring_sheetname {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoring_sheetname", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numericalscoringwin__close {
            get {
                return ResourceManager.GetString("cpsproi18n_numericalscoringwin__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel__comments {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel__comments", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel__question_dash {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel__question_dash", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel__ratios {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel__ratios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel__total {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel__total", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel_chartnotselectedtext {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel_chartnotselectedtext", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel_enablechartlink {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel_enablechartlink", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel_noquestionsselected {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel_noquestionsselected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscorepanel_selectquestionslink {
            get {
                return ResourceManager.GetString("cpsproi18n_numscorepanel_selectquestionslink", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscoringwin__numerical_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_numscoringwin__numerical_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscrwin__channel {
            get {
                return ResourceManager.GetString("cpsproi18n_numscrwin__channel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscrwin__comments {
            get {
                return ResourceManager.GetString("cpsproi18n_numscrwin__comments", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_numscrwin__numerical_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_numscrwin__numerical_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_button_cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_button_cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_button_new {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_button_new", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_button_open {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_button_open", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_template_title {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_template_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_open_report_title {
            get {
                return ResourceManager.GetString("cpsproi18n_open_report_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_openreport_delete_template {
            get {
                return ResourceManager.GetString("cpsproi18n_openreport_delete_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_openreport_open_template {
            get {
                return ResourceManager.GetString("cpsproi18n_openreport_open_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_oss_report_dialog_choose_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_oss_report_dialog_choose_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_oss_scoring_confirm_existing_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_oss_scoring_confirm_existing_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_oss_scoring_save_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_oss_scoring_save_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossdia__decision {
            get {
                return ResourceManager.GetString("cpsproi18n_ossdia__decision", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossdia__error_saving_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_ossdia__error_saving_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossdia__number_of_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_ossdia__number_of_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossdia__objective_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_ossdia__objective_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossdia__total_score {
            get {
                return ResourceManager.GetString("cpsproi18n_ossdia__total_score", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ossreport_style_meas_header_measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_ossreport_style_meas_header_measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_overwrite_existing_scoresheet_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_margins {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_margins", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_margins_bottom {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_margins_bottom", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_margins_left {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_margins_left", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_margins_right {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_margins_right", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_margins_top {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_margins_top", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_orientation {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_orientation", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_orientation_landscape {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_orientation_landscape", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_orientation_portrait {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_orientation_portrait", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pagesetup_preview {
            get {
                return ResourceManager.GetString("cpsproi18n_pagesetup_preview", resourceCulture);
            }
        }
    }
}
