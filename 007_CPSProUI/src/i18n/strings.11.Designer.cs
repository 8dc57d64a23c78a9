namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_questioneditor__label {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__load {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__load", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__load_a_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__load_a_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__load_from_template {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__load_from_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__load_question_file {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__load_question_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__neutral {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__neutral", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__new {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__new", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__new_question {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__new_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__new_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__new_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__new_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__new_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__no {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__no", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__none {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__open_template {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__open_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__other {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__other", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__please_provide_name {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__please_provide_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_added_to_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_added_to_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_already_in_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_already_in_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_editor {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_editor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_list_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_list_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__question_template_saved {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__question_template_saved", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__questions_already_in_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__questions_already_in_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__quit_and_save_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__quit_and_save_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__relevant {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__relevant", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__remove {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__remove", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__remove_from_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__remove_from_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__remove_question_from_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__remove_question_from_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__remove_seleced_quest {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__remove_seleced_quest", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__remove_seleced_quest1 {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__remove_seleced_quest1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__resume_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__resume_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__sacrifice_relevant {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__sacrifice_relevant", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_as {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_as", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_changes {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_changes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_changes_text {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_changes_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_question_templa {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_question_templa", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_template_as {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_template_as", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__save_this_question_l {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__save_this_question_l", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__select_a_question_first {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__select_a_question_first", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__sequences {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__sequences", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__some_questions_already_in_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__some_questions_already_in_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__start_of_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__start_of_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__symptomatic {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__symptomatic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__template {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__type {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__type", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__yes {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__yes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_delete_question_title {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_delete_question_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_error_saving_title {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_error_saving_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_load_from_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_load_from_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_modified {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_modified", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionaction_currentToActiveSequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionaction_currentToActiveSequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionaction_noSequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionaction_noSequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionaction_toActiveSequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionaction_toActiveSequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionaction_toAllSequences {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionaction_toAllSequences", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionlistaction_fromAnotherSubject {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionlistaction_fromAnotherSubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionlistaction_fromCurrentSubject {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionlistaction_fromCurrentSubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionlistaction_fromTemplate {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionlistaction_fromTemplate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newquestionlistaction_loadEmpty {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newquestionlistaction_loadEmpty", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newsequenceaction_empty {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newsequenceaction_empty", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_newsequenceaction_fromActiveList {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_newsequenceaction_fromActiveList", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_save_unknownerror {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_save_unknownerror", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_saveactivelistaction_toAnotherSubject {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_saveactivelistaction_toAnotherSubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_saveactivelistaction_toCurrentSubject {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_saveactivelistaction_toCurrentSubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_saveactivelistaction_toNewTemplate {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_saveactivelistaction_toNewTemplate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor_speak_question_text {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor_speak_question_text", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questions_selection_dialog_empirical {
            get {
                return ResourceManager.GetString("cpsproi18n_questions_selection_dialog_empirical", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questions_selection_dialog_objective {
            get {
                return ResourceManager.GetString("cpsproi18n_questions_selection_dialog_objective", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questions_selection_dialog_probabilities {
            get {
                return ResourceManager.GetString("cpsproi18n_questions_selection_dialog_probabilities", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questions_selection_dialog_respmags {
            get {
                return ResourceManager.GetString("cpsproi18n_questions_selection_dialog_respmags", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ratioswin__close {
            get {
                return ResourceManager.GetString("cpsproi18n_ratioswin__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ratioswin__ratios {
            get {
                return ResourceManager.GetString("cpsproi18n_ratioswin__ratios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rawdatarecording_prompt {
            get {
                return ResourceManager.GetString("cpsproi18n_rawdatarecording_prompt", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_rawdatarecording_title {
            get {
                return ResourceManager.GetString("cpsproi18n_rawdatarecording_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_currentid {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_currentid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_failure {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_failure", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_idalreadyexistsinworkspace {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_idalreadyexistsinworkspace", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_idcannotbeempty {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_idcannotbeempty", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_idcontainsinvalidcharacters {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_idcontainsinvalidcharacters", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_idmustbedifferent {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_idmustbedifferent", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_newid {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_newid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_renamesubjectid_success {
            get {
                return ResourceManager.GetString("cpsproi18n_renamesubjectid_success", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_replay_chart_exit_button {
            get {
                return ResourceManager.GetString("cpsproi18n_replay_chart_exit_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_replay_chart_header_title {
            get {
                return ResourceManager.GetString("cpsproi18n_replay_chart_header_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_no_items_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_no_items_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_select_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_additionalinfo_select_none {
            get {
                return ResourceManager.GetString("cpsproi18n_report_additionalinfo_select_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_biosection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_biosection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_biosection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_biosection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_biosection_no_items_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_biosection_no_items_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_no_sections_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_no_sections_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_select_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_customsection_select_none {
            get {
                return ResourceManager.GetString("cpsproi18n_report_customsection_select_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_dialog_label_user_description {
            get {
                return ResourceManager.GetString("cpsproi18n_report_dialog_label_user_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_available_reports_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_available_reports_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_available_templates_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_available_templates_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_new_template {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_new_template", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_placeholder_description {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_placeholder_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_placeholder_dialog_button_cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_placeholder_dialog_button_cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_placeholder_dialog_button_ok {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_placeholder_dialog_button_ok", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_placeholder_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_placeholder_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_save_template_dialog_button_cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_save_template_dialog_button_cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_save_template_dialog_button_save {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_save_template_dialog_button_save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_save_template_dialog_template_name_label {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_save_template_dialog_template_name_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_editor_wait_loading_editor {
            get {
                return ResourceManager.GetString("cpsproi18n_report_editor_wait_loading_editor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finish_section_description {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finish_section_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finish_section_press_accept_to_generate {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finish_section_press_accept_to_generate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finish_section_subject_label {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finish_section_subject_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finish_section_title_untitled {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finish_section_title_untitled", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finishsection_plugin_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finishsection_plugin_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_finishsection_plugin_title_short {
            get {
                return ResourceManager.GetString("cpsproi18n_report_finishsection_plugin_title_short", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_numerical_question_totals_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_numerical_question_totals_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_numericalsection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_numericalsection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_numericalsection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_numericalsection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_numericalsection_no_scoresheets_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_numericalsection_no_scoresheets_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_numericalsection_selected_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_report_numericalsection_selected_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_oss_total_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_oss_total_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_osslsection_no_scoresheets_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_osslsection_no_scoresheets_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_osssection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_osssection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_osssection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_osssection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_osssection_new_ss_button {
            get {
                return ResourceManager.GetString("cpsproi18n_report_osssection_new_ss_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_osssection_selected_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_report_osssection_selected_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_placeholder_options_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_placeholder_options_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_prob_total_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_prob_total_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_prob_totals_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_prob_totals_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_probsection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_probsection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_probsection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_probsection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_probsection_new_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_report_probsection_new_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_probsection_no_scoresheets_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_probsection_no_scoresheets_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_probsection_selected_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_report_probsection_selected_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_queslist_plugin_current_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_report_queslist_plugin_current_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_queslistsection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_queslistsection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_queslistsection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_queslistsection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_queslistsection_no_question_lists_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_queslistsection_no_question_lists_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmags_chart_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmags_chart_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmags_charttotal_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmags_charttotal_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmags_totals_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmags_totals_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmagsection_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmagsection_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmagsection_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmagsection_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmagsection_new_ss_button {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmagsection_new_ss_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmagssection_no_scoresheets_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmagssection_no_scoresheets_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_respmagssection_selected_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_report_respmagssection_selected_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_runtime_ques_current_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_report_runtime_ques_current_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_runtimeques_check_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_runtimeques_check_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_runtimeques_continue_no_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_report_runtimeques_continue_no_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_runtimeques_no_charts_selected {
            get {
                return ResourceManager.GetString("cpsproi18n_report_runtimeques_no_charts_selected", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_section_title_author {
            get {
                return ResourceManager.GetString("cpsproi18n_report_section_title_author", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_template_confirm_overwrite {
            get {
                return ResourceManager.GetString("cpsproi18n_report_template_confirm_overwrite", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_template_confirm_overwrite_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_template_confirm_overwrite_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_template_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_report_template_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_template_dialog_title_short {
            get {
                return ResourceManager.GetString("cpsproi18n_report_template_dialog_title_short", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_templatesection_plugin_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_report_templatesection_plugin_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_report_templatesection_plugin_wait_loading_template {
            get {
                return ResourceManager.GetString("cpsproi18n_report_templatesection_plugin_wait_loading_template", resourceCulture);
            }
        }
    }
}
