namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_printing_masterprintplugin__printsubjectprofile {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printsubjectprofile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printsubjectprofiles {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printsubjectprofiles", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_masterprintplugin__printusermeasurement {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_masterprintplugin__printusermeasurement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_numerical_header_labels_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_numerical_header_labels_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_numerical_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_numerical_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_numerical_header_labels_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_numerical_header_labels_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_oss_header_labels_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_oss_header_labels_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_oss_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_oss_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_oss_header_labels_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_oss_header_labels_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_category_name_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_category_name_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_continuous_roll {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_continuous_roll", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_ensure_printer_set_continuous {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_ensure_printer_set_continuous", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_group_channel_options {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_group_channel_options", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_group_other_options {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_group_other_options", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_group_printer {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_group_printer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_print_in_bw {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_print_in_bw", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_pref_subject_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_pref_subject_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_prob_header_labels_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_prob_header_labels_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_prob_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_prob_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_prob_header_labels_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_prob_header_labels_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_ques_seq_active_list {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_ques_seq_active_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_ques_seq_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_ques_seq_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_queslist_report_header {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_queslist_report_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_queslist_subject_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_queslist_subject_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_queslist_subjectid_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_queslist_subjectid_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_queslist_subjectinfo_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_queslist_subjectinfo_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_queslist_title_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_queslist_title_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlist_header_answer {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlist_header_answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlist_header_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlist_header_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlist_header_question {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlist_header_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlist_pos_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlist_pos_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlist_type_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlist_type_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_questionlistingvisual__questionlists {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_questionlistingvisual__questionlists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__n {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__n", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__question {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__r {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__r", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__respmags {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__respmags", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__respmagsdetailedreport {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__respmagsdetailedreport", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__respmagsforcharts {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__respmagsforcharts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__sortedrelativerespmags {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__sortedrelativerespmags", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags__wtsum {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags__wtsum", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags_header_labels_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags_header_labels_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_respmags_header_labels_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_respmags_header_labels_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_header {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_address {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_address", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_age {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_age", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_citizenship {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_citizenship", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_dateofbirth {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_dateofbirth", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_education {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_education", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_email {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_email", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_ethnicity {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_ethnicity", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_id {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_maritalstatus {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_maritalstatus", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_name {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_name", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_phone {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_phone", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_sex {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_sex", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_subjectprofile_info_ssn {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_subjectprofile_info_ssn", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_usermeas_header_labels_date_of_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_usermeas_header_labels_date_of_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_usermeas_header_labels_examiner {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_usermeas_header_labels_examiner", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_usermeas_header_labels_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_usermeas_header_labels_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printing_usermeas_header_labels_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_printing_usermeas_header_labels_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printmulticharts_plugin_no_avail_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_printmulticharts_plugin_no_avail_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printmulticharts_plugin_option_fit_to_one_page {
            get {
                return ResourceManager.GetString("cpsproi18n_printmulticharts_plugin_option_fit_to_one_page", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printmulticharts_plugin_scale_label {
            get {
                return ResourceManager.GetString("cpsproi18n_printmulticharts_plugin_scale_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printmulticharts_plugin_select_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_printmulticharts_plugin_select_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printquestionsdlg_title {
            get {
                return ResourceManager.GetString("cpsproi18n_printquestionsdlg_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printqueuestatus_busy {
            get {
                return ResourceManager.GetString("cpsproi18n_printqueuestatus_busy", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printqueuestatus_error {
            get {
                return ResourceManager.GetString("cpsproi18n_printqueuestatus_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printqueuestatus_offline {
            get {
                return ResourceManager.GetString("cpsproi18n_printqueuestatus_offline", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printqueuestatus_online {
            get {
                return ResourceManager.GetString("cpsproi18n_printqueuestatus_online", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_printqueuestatus_ready {
            get {
                return ResourceManager.GetString("cpsproi18n_printqueuestatus_ready", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_prob_scoring_save_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_prob_scoring_save_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__5000 {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__5000", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__charts {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__combined {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__combined", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__deceptive_probabilit {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__deceptive_probabilit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__error_saving_scores {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__error_saving_scores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__n {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__n", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__print {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__print", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__prior_probability_of {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__prior_probability_of", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__probabilities {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__probabilities", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__questions {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__recalculate {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__recalculate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__save {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__save", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probabilitiesdia__truthful_probability {
            get {
                return ResourceManager.GetString("cpsproi18n_probabilitiesdia__truthful_probability", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probability_report_dialog_choose_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_probability_report_dialog_choose_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probability_scoring_confirm_existing_ss {
            get {
                return ResourceManager.GetString("cpsproi18n_probability_scoring_confirm_existing_ss", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probssavedia__individual_measureme {
            get {
                return ResourceManager.GetString("cpsproi18n_probssavedia__individual_measureme", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probssavedia__mean_zscores {
            get {
                return ResourceManager.GetString("cpsproi18n_probssavedia__mean_zscores", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probssavedia__probabilities {
            get {
                return ResourceManager.GetString("cpsproi18n_probssavedia__probabilities", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_probssavedia__title {
            get {
                return ResourceManager.GetString("cpsproi18n_probssavedia__title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__10 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__10", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__11 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__11", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__12 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__12", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__14 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__14", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__16 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__16", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__18 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__18", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__20 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__20", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__22 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__22", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__24 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__24", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__26 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__26", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__28 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__28", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__36 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__36", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__48 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__48", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__72 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__72", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__8 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__8", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__9 {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__9", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__answer {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__control {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__control", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__end_of_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__end_of_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__label {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__neutral {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__neutral", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__no {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__no", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__none {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__other {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__other", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__question {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__relevant {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__relevant", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__sacrifice_relevant {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__sacrifice_relevant", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__start_of_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__start_of_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__symptomatic {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__symptomatic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__type {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__type", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queseditdia__yes {
            get {
                return ResourceManager.GetString("cpsproi18n_queseditdia__yes", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_include_expected_answers {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_include_expected_answers", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_only_relevant_questions {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_only_relevant_questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_please_select_question_lists {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_please_select_question_lists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_select_all {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_select_all", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_queslist_section_plugin_select_none {
            get {
                return ResourceManager.GetString("cpsproi18n_queslist_section_plugin_select_none", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_editor_error_adding_question_to_library {
            get {
                return ResourceManager.GetString("cpsproi18n_question_editor_error_adding_question_to_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_editor_error_adding_question_to_list {
            get {
                return ResourceManager.GetString("cpsproi18n_question_editor_error_adding_question_to_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_editor_menuitem_apply_sequence_preset {
            get {
                return ResourceManager.GetString("cpsproi18n_question_editor_menuitem_apply_sequence_preset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_editor_menuitem_save_as_preset {
            get {
                return ResourceManager.GetString("cpsproi18n_question_editor_menuitem_save_as_preset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_list_review_begin_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_question_list_review_begin_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_list_review_close {
            get {
                return ResourceManager.GetString("cpsproi18n_question_list_review_close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_list_review_review_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_question_list_review_review_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_question_list_save_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_question_list_save_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditdia__edit_question {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditdia__edit_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_as_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_as_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_new_question_to_ {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_new_question_to_", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_new_question_to_1 {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_new_question_to_1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_question_to_the_ {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_question_to_the_", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_seleced_question {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_seleced_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_the_current_orde {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_the_current_orde", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_to_active_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_to_active_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_to_both {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_to_both", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__add_to_library {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__add_to_library", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__answer {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__are_you_sure_new_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__are_you_sure_new_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__attachment__add_image {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__attachment__add_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__attachment__delete_image {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__attachment__delete_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__cancel_exam {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__cancel_exam", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__cant_reorder_this_question {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__cant_reorder_this_question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__control {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__control", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__couldnt_find_active_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__couldnt_find_active_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__create_a_new_questio {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__create_a_new_questio", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_question_message {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_question_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_sequence {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_sequence", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_sequence_item {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_sequence_item", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_sequence_message {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_sequence_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__delete_sequence_title {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__delete_sequence_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__end_of_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__end_of_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__enter_name_of_sequence_preset {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__enter_name_of_sequence_preset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_questioneditor__exam_in_progress {
            get {
                return ResourceManager.GetString("cpsproi18n_questioneditor__exam_in_progress", resourceCulture);
            }
        }
    }
}
