namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_pref__styling_chartbackgroundbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.chartbackgroundbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_charteventsbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.charteventsbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_chartgridbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.chartgridbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_contentbackgroundbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.contentbackgroundbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_contentselectionbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.contentselectionbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_desktop_mat_size {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.desktop-mat-size", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_desktop_mat_size_large {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.desktop-mat-size.large", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_desktop_mat_size_none {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.desktop-mat-size.none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_desktop_mat_size_small {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.desktop-mat-size.small", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_expand_annotations {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.expand-annotations", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__styling_toolbarbackgroundbrush {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--styling.toolbarbackgroundbrush", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__subject_information {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--subject-information", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__type {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--type", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_display_annotation_toolbar {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.display-annotation-toolbar", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_dont_show_run_chart_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.dont-show-run-chart-instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_font_size {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.font-size", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_font_size_large {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.font-size.large", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_font_size_medium {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.font-size.medium", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_font_size_small {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.font-size.small", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size_large {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size.large", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size_maximized {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size.maximized", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size_medium {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size.medium", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size_small {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size.small", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_initial_window_size_system {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.initial-window-size.system", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_english {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.english", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_french {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.french", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_hebrew {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.hebrew", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_korean {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.korean", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_russian {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.russian", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_spanish {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.spanish", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_language_thai {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.language.thai", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_subjectlist_display {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.subjectlist-display", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_subjectlist_display_id {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.subjectlist-display.id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_subjectlist_display_name {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.subjectlist-display.name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__ui_flags_use_hardware_acceleration {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--ui-flags.use-hardware-acceleration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__user_measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--user-measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__user_measurements_respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--user-measurements.respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__video_heading {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--video-heading", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref__window {
            get {
                return ResourceManager.GetString("cpsproi18n_pref--window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_close_application_dont_show_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.close-application.dont-show-message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_close_application_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.close-application.message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_close_application_rc_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.close-application-rc.message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_close_application_rc_title {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.close-application-rc.title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_close_application_title {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.close-application.title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_reset_all_preferences_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.reset-all-preferences.message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_reset_all_preferences_title {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.reset-all-preferences.title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_reset_preference_panel_dont_show_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.reset-preference-panel.dont-show-message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_reset_preference_panel_message {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.reset-preference-panel.message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_confirmation_dialogs_reset_preference_panel_title {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_confirmation-dialogs.reset-preference-panel.title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_dialog_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_dialog_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_pref_manage_profiles_button_text {
            get {
                return ResourceManager.GetString("cpsproi18n_pref_manage_profiles_button_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_preferences_saved_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_preferences_saved_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_preferencesdia__preferences_and_sett {
            get {
                return ResourceManager.GetString("cpsproi18n_preferencesdia__preferences_and_sett", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_chart_preferences_button {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_chart_preferences_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_error_creating_printer_preferences {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_error_creating_printer_preferences", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_group_copies {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_group_copies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_group_printer {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_group_printer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_label_comment {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_label_comment", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_label_location {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_label_location", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_label_status {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_label_status", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_option_collate {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_option_collate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_option_number_of_copies {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_option_number_of_copies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_option_print_what {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_option_print_what", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_preferences_button {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_preferences_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_printer_name_label {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_printer_name_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_dialog_subject_label {
            get {
                return ResourceManager.GetString("cpsproi18n_print_dialog_subject_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_multichart_dialog_error_printing {
            get {
                return ResourceManager.GetString("cpsproi18n_print_multichart_dialog_error_printing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_numerical_scoresheet_no_numerical_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_print_numerical_scoresheet_no_numerical_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_oss_scoresheet_no_objective_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_print_oss_scoresheet_no_objective_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_prob_scoresheet_no_prob_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_print_prob_scoresheet_no_prob_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_question_list_no_question_lists {
            get {
                return ResourceManager.GetString("cpsproi18n_print_question_list_no_question_lists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_question_list_print_all {
            get {
                return ResourceManager.GetString("cpsproi18n_print_question_list_print_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_respmags_plugin_no_response_magnitudes {
            get {
                return ResourceManager.GetString("cpsproi18n_print_respmags_plugin_no_response_magnitudes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_respmags_plugin_print_bar_graphs {
            get {
                return ResourceManager.GetString("cpsproi18n_print_respmags_plugin_print_bar_graphs", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_respmags_plugin_print_both {
            get {
                return ResourceManager.GetString("cpsproi18n_print_respmags_plugin_print_both", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_respmags_plugin_print_text {
            get {
                return ResourceManager.GetString("cpsproi18n_print_respmags_plugin_print_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_usermeas_label_no_user_measurement {
            get {
                return ResourceManager.GetString("cpsproi18n_print_usermeas_label_no_user_measurement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_usermeas_plugin_header {
            get {
                return ResourceManager.GetString("cpsproi18n_print_usermeas_plugin_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_print_usermeas_plugin_header_interstitial {
            get {
                return ResourceManager.GetString("cpsproi18n_print_usermeas_plugin_header_interstitial", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_group_copies {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_group_copies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_label_comment {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_label_comment", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_label_location {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_label_location", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_label_status {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_label_status", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_collate {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_collate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_current_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_current_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_current_view {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_current_view", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_fit_to_one_page {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_fit_to_one_page", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_number_of_copies {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_number_of_copies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_print_what {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_print_what", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_option_unmodified {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_option_unmodified", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_dialog_scale_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_dialog_scale_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_plugin_option_current_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_plugin_option_current_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_plugin_option_current_view {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_plugin_option_current_view", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_plugin_option_fit_to_one_page {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_plugin_option_fit_to_one_page", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_plugin_option_unmodified {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_plugin_option_unmodified", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchart_plugin_scale_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printchart_plugin_scale_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printchartdlg_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printchartdlg_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing__print_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_printing__print_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing__print_chart_with_name {
            get {
                return ResourceManager.GetString("cpsproi18n_printing__print_chart_with_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing__printing_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_printing__printing_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing__printing_questions {
            get {
                return ResourceManager.GetString("cpsproi18n_printing__printing_questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_color {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_color", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_style {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_style", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_style_dashed {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_style_dashed", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_style_dotted {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_style_dotted", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_style_none {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_style_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_grid_style_solid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_grid_style_solid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_mode {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_mode", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_mode_bottom {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_mode_bottom", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_mode_top {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_mode_top", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_shading {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_shading", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_shading_dark {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_shading_dark", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_shading_light {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_shading_light", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_shading_medium {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_shading_medium", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_charts_questionbar_shading_none {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_charts_questionbar_shading_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_header_labels_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_header_labels_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__chartprintsettings {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__chartprintsettings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__collate {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__collate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__comment {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__comment", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__copies {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__copies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__errorprintingdocument {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__errorprintingdocument", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__generalprintsettings {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__generalprintsettings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__location {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__location", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__name {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__numberofcopies {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__numberofcopies", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__preferences {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__preferences", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__printer {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__printer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__printingpage {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__printingpage", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__printwhattabheader {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__printwhattabheader", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__status {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__status", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintdialog__subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintdialog__subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__generalprintoptions {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__generalprintoptions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printcharts {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printcharts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printempiricalscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printempiricalscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printgeneralprintoptions {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printgeneralprintoptions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingempiricalscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingempiricalscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingnumericalscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingnumericalscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingobjectivescoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingobjectivescoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingobjects {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingobjects", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingprobabilities {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingprobabilities", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingresponsemagnitudes {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingresponsemagnitudes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printingsubjectprofiles {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printingsubjectprofiles", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printnumerical {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printnumerical", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printnumericalscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printnumericalscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printobjective {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printobjective", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printobjectivescoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printobjectivescoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printprobabilities {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printprobabilities", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printquestionlists {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printquestionlists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printrespmags {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printrespmags", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printresponsemagnitudes {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printresponsemagnitudes", resourceCulture);
            }
        }
    }
}
