namespace CPSProUI.i18n {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class strings {
        
        internal static string cpsproi18n_rptmainwindow__open_template {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__open_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__paragraph {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__paragraph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__paste {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__paste", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__picture {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__picture", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__print {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__print", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__print_preview {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__print_preview", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__redo {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__redo", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__reporting_items {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__reporting_items", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__save_as {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__save_as", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__save_document {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__save_document", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__save_template {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__save_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__tabs {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__tabs", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__underline {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__underline", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__undo {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__undo", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptmainwindow__view {
            get {
                return ResourceManager.GetString("cpsproi18n_rptmainwindow__view", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptselectsubject__cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_rptselectsubject__cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptselectsubject__ok {
            get {
                return ResourceManager.GetString("cpsproi18n_rptselectsubject__ok", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rptselectsubject__select_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_rptselectsubject__select_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__additional_subject_i {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__additional_subject_i", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__address {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__address", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__age {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__age", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__citizenship {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__citizenship", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__date_of_analysis {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__date_of_analysis", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__date_of_birth {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__date_of_birth", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__date_of_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__date_of_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__education {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__education", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__email {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__email", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__ethnicity {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__ethnicity", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__exam_information {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__exam_information", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__examiner_name {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__examiner_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__first_name {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__first_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__id {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__last_name {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__last_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__marital_status {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__marital_status", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__middle_name {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__middle_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__numerical_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__numerical_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__oss_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__oss_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__phone {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__phone", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__probability_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__probability_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__profile_image {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__profile_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__question_lists {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__question_lists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__reporting_items {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__reporting_items", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__response_magnitudes {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__response_magnitudes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__sex {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__sex", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__ssn {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__ssn", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__subject_information {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__subject_information", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__time_of_analysis {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__time_of_analysis", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rpttoolspanel__time_of_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_rpttoolspanel__time_of_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_run_chart_enable_question_edit {
            get {
                return ResourceManager.GetString("cpsproi18n_run_chart_enable_question_edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_run_chart_enable_question_edit_tooltip {
            get {
                return ResourceManager.GetString("cpsproi18n_run_chart_enable_question_edit_tooltip", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__answer {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__are_you_sure_exit {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__are_you_sure_exit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__begin {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__begin", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__beginning {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__beginning", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__click_to_continue_to {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__click_to_continue_to", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__click_to_override_an {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__click_to_override_an", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__click_to_override_an1 {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__click_to_override_an1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__click_to_override_wi {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__click_to_override_wi", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__display_off {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__display_off", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__display_on {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__display_on", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__end_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__end_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__end_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__end_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__exit_the_chart_recor {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__exit_the_chart_recor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__exitbutton {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__exitbutton", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__exiting_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__exiting_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__finished_all_chart_s {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__finished_all_chart_s", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__finished_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__finished_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__gridlines {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__gridlines", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__no {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__no", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__no_configed_channels {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__no_configed_channels", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__no_device_found {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__no_device_found", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__none {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__offset {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__offset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__onset {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__onset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__recalibrate {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__recalibrate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__recalibrate_tt {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__recalibrate_tt", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__reset {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__reset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__reset_tt {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__reset_tt", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__start_chart_generic_error {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__start_chart_generic_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__start_chart_no_source {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__start_chart_no_source", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__toggle_display_on_off {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__toggle_display_on_off", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__toggle_grid_lines_on {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__toggle_grid_lines_on", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__wait {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__wait", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__wait_calibrating_device {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__wait_calibrating_device", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart__yes {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart__yes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart_instrument_not_responding_error {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart_instrument_not_responding_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runchart_instrument_not_responding_error2 {
            get {
                return ResourceManager.GetString("cpsproi18n_runchart_instrument_not_responding_error2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_include_subject_answers {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_include_subject_answers", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_only_relevant_questions {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_only_relevant_questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_please_select_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_please_select_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_select_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runqueslist_section_plugin_select_none {
            get {
                return ResourceManager.GetString("cpsproi18n_runqueslist_section_plugin_select_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__ {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__answer {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__label {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__question {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__question_list_template {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__question_list_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequesdia__type {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequesdia__type", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_runtimequestiondia__runtime_questions {
            get {
                return ResourceManager.GetString("cpsproi18n_runtimequestiondia__runtime_questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_question_dialog_confirm_save_changes {
            get {
                return ResourceManager.GetString("cpsproi18n_save_question_dialog_confirm_save_changes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_question_dialog_do_not_save_changes {
            get {
                return ResourceManager.GetString("cpsproi18n_save_question_dialog_do_not_save_changes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_question_dialog_save_as_template {
            get {
                return ResourceManager.GetString("cpsproi18n_save_question_dialog_save_as_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_question_dialog_save_to_current_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_save_question_dialog_save_to_current_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_question_dialog_save_to_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_save_question_dialog_save_to_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_save_report_template_title {
            get {
                return ResourceManager.GetString("cpsproi18n_save_report_template_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequesdia__how_do_you_want_to_s {
            get {
                return ResourceManager.GetString("cpsproi18n_savequesdia__how_do_you_want_to_s", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequestiondia__cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_savequestiondia__cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequestiondia__save_as_template {
            get {
                return ResourceManager.GetString("cpsproi18n_savequestiondia__save_as_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequestiondia__save_questions_list {
            get {
                return ResourceManager.GetString("cpsproi18n_savequestiondia__save_questions_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequestiondia__save_to_a_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_savequestiondia__save_to_a_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_savequestiondia__save_to_current_subj {
            get {
                return ResourceManager.GetString("cpsproi18n_savequestiondia__save_to_current_subj", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scorechart__channel {
            get {
                return ResourceManager.GetString("cpsproi18n_scorechart__channel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scorechart__comments {
            get {
                return ResourceManager.GetString("cpsproi18n_scorechart__comments", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scorechart__ratios {
            get {
                return ResourceManager.GetString("cpsproi18n_scorechart__ratios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scorechart__scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_scorechart__scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scorechart__scoring_summations {
            get {
                return ResourceManager.GetString("cpsproi18n_scorechart__scoring_summations", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scoresum__sums {
            get {
                return ResourceManager.GetString("cpsproi18n_scoresum__sums", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_scoresum__total {
            get {
                return ResourceManager.GetString("cpsproi18n_scoresum__total", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequence_contextmenu_remove_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_sequence_contextmenu_remove_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequencebutton__apply_preset {
            get {
                return ResourceManager.GetString("cpsproi18n_sequencebutton__apply_preset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequencebutton__drag_to_reorder_sequ {
            get {
                return ResourceManager.GetString("cpsproi18n_sequencebutton__drag_to_reorder_sequ", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequencebutton__remove_this_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_sequencebutton__remove_this_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequencebutton__save_as_preset {
            get {
                return ResourceManager.GetString("cpsproi18n_sequencebutton__save_as_preset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequenceeditor___add_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_sequenceeditor___add_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequenceeditor___remove_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_sequenceeditor___remove_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_sequenceeditor__sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_sequenceeditor__sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_setsubjectworkspace__each_time_i_start_cp {
            get {
                return ResourceManager.GetString("cpsproi18n_setsubjectworkspace__each_time_i_start_cp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_setsubjectworkspace__just_use_this_path_t {
            get {
                return ResourceManager.GetString("cpsproi18n_setsubjectworkspace__just_use_this_path_t", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_setsubjectworkspace__set_the_subjects_wor {
            get {
                return ResourceManager.GetString("cpsproi18n_setsubjectworkspace__set_the_subjects_wor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_setsubjectworkspace__use_this_folder_as_t {
            get {
                return ResourceManager.GetString("cpsproi18n_setsubjectworkspace__use_this_folder_as_t", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_signalschart__exitbutton {
            get {
                return ResourceManager.GetString("cpsproi18n_signalschart__exitbutton", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_signalschart__gridlines {
            get {
                return ResourceManager.GetString("cpsproi18n_signalschart__gridlines", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_signalschart__optimization {
            get {
                return ResourceManager.GetString("cpsproi18n_signalschart__optimization", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_spot_score {
            get {
                return ResourceManager.GetString("cpsproi18n_spot_score", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_start_chart_replay_button {
            get {
                return ResourceManager.GetString("cpsproi18n_start_chart_replay_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_cannot_add_device_to_stream {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_cannot_add_device_to_stream", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_cannot_record_dir_error {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_cannot_record_dir_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_cannot_record_no_video_input {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_cannot_record_no_video_input", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_license_error {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_license_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_microphone_unavailable {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_microphone_unavailable", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_recording_with_no_audio {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_recording_with_no_audio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_process_started {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_process_started", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_recording_started {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_recording_started", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prinonia_video_recording_stopped {
            get {
                return ResourceManager.GetString("cpsproi18n_prinonia_video_recording_stopped", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_stored_auth_deleted {
            get {
                return ResourceManager.GetString("cpsproi18n_stored_auth_deleted", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_String1 {
            get {
                return ResourceManager.GetString("cpsproi18n_String1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subaddoptrow__add {
            get {
                return ResourceManager.GetString("cpsproi18n_subaddoptrow__add", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subaddopts__add_a_new_item {
            get {
                return ResourceManager.GetString("cpsproi18n_subaddopts__add_a_new_item", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subaddopts__add_new_field {
            get {
                return ResourceManager.GetString("cpsproi18n_subaddopts__add_new_field", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subaddopts__preview {
            get {
                return ResourceManager.GetString("cpsproi18n_subaddopts__preview", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subaddopts__title {
            get {
                return ResourceManager.GetString("cpsproi18n_subaddopts__title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subinfotextentries__add_entry {
            get {
                return ResourceManager.GetString("cpsproi18n_subinfotextentries__add_entry", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_additional_bioedit_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_additional_bioedit_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_bioedit_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_bioedit_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_listing_errors_auto_deselect {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_listing_errors_auto_deselect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_workspace_changed_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_workspace_changed_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_workspace_restored_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_workspace_restored_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_workspaces__error {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_workspaces__error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subject_workspaces__error_cannot_import_while_video_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_subject_workspaces__error_cannot_import_while_video_recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__add_a_new_custom_sec {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__add_a_new_custom_sec", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__add_new_section {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__add_new_section", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__additional_informati {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__additional_informati", resourceCulture);
            }
        }
    }
}
