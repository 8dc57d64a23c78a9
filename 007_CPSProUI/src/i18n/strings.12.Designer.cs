namespace CPSProUI.i18n
{
    internal partial class strings
    {
        internal static string cpsproi18n_report_templateslist_modified_label
        {
            get { return ResourceManager.GetString("cpsproi18n_report_templateslist_modified_label", resourceCulture); }
        }

        internal static string cpsproi18n_report_templateslist_title
        {
            get { return ResourceManager.GetString("cpsproi18n_report_templateslist_title", resourceCulture); }
        }

        internal static string cpsproi18n_report_titlesection_plugin_description
        {
            get { return ResourceManager.GetString("cpsproi18n_report_titlesection_plugin_description", resourceCulture); }
        }

        internal static string cpsproi18n_report_titlesection_plugin_instructions
        {
            get { return ResourceManager.GetString("cpsproi18n_report_titlesection_plugin_instructions", resourceCulture); }
        }

        internal static string cpsproi18n_report_titlesection_plugin_title_label
        {
            get { return ResourceManager.GetString("cpsproi18n_report_titlesection_plugin_title_label", resourceCulture); }
        }

        internal static string cpsproi18n_report_wizard_header_congratulations
        {
            get { return ResourceManager.GetString("cpsproi18n_report_wizard_header_congratulations", resourceCulture); }
        }

        internal static string cpsproi18n_reportfinishsection_title_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reportfinishsection_title_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_additional_section_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_additional_section_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_additional_section_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_additional_section_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_chart_durn
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_chart_durn", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_chart_durn_with_hours
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_chart_durn_with_hours", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_error_displaying_report
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_error_displaying_report", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_error_general_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_error_general_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_error_generating_report
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_error_generating_report", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_error_starting_openoffice
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_error_starting_openoffice", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_error_starting_openoffice_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_error_starting_openoffice_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_dialog_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_dialog_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_duration_plugin_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_duration_plugin_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_duration_plugin_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_duration_plugin_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_endtime_plugin_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_endtime_plugin_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_endtime_plugin_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_endtime_plugin_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_starttime_plugin_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_starttime_plugin_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_exam_starttime_plugin_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_exam_starttime_plugin_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_numerical_header
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_numerical_header", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_oss_meas_header_ratios
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_oss_meas_header_ratios", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_pref_default_wp
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_pref_default_wp", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_prob_charttable_header_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_prob_charttable_header_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_prob_charttable_header_pos
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_prob_charttable_header_pos", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_prob_charttable_type_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_prob_charttable_type_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslist_header_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslist_header_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslist_text_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslist_text_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslist_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslist_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslist_type_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslist_type_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslistsection_answer_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslistsection_answer_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslistsection_no_relevant_questions
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslistsection_no_relevant_questions", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslistsection_question_list_empty
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslistsection_question_list_empty", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslistsection_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslistsection_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_queslistsection_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_queslistsection_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_runqueslist_section_plugin_chart_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_runqueslist_section_plugin_chart_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Analysis
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Analysis", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Analysis_NumericalScoresheet
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Analysis.NumericalScoresheet", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Analysis_OSS2
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Analysis.OSS2", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Analysis_ProbabilityScores
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Analysis.ProbabilityScores", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Analysis_ResponseMagnitudes
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Analysis.ResponseMagnitudes", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo_ExamDate
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo.ExamDate", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo_ExamDuration
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo.ExamDuration", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo_ExamEndTime
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo.ExamEndTime", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo_ExaminerName
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo.ExaminerName", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_ExamInfo_ExamStartTime
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_ExamInfo.ExamStartTime", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_FunctionalityCheck
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_FunctionalityCheck", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_FunctionalityCheck_LastDate
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_FunctionalityCheck.LastDate", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_FunctionalityCheck_LastExaminer
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_FunctionalityCheck.LastExaminer", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_FunctionalityCheck_LastSensorInfo
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_FunctionalityCheck.LastSensorInfo", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_plugin_error
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_plugin_error", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Questions
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Questions", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Questions_QuestionList
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Questions.QuestionList", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Questions_QuestionTemplate
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Questions.QuestionTemplate", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_Questions_RuntimeQuestions
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_Questions.RuntimeQuestions", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_Additional
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.Additional", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_Bio
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.Bio", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_CustomSection
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.CustomSection", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_FullName
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.FullName", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_ProfileImage
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.ProfileImage", resourceCulture); }
        }

        internal static string cpsproi18n_reporting_section_SubjectInfo_SubjectID
        {
            get { return ResourceManager.GetString("cpsproi18n_reporting_section_SubjectInfo.SubjectID", resourceCulture); }
        }

        internal static string cpsproi18n_reportingeditor_select_unknownerror
        {
            get { return ResourceManager.GetString("cpsproi18n_reportingeditor_select_unknownerror", resourceCulture); }
        }

        internal static string cpsproi18n_reportplugin_item_count
        {
            get { return ResourceManager.GetString("cpsproi18n_reportplugin_item_count", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__apply_edits
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__apply_edits", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__chart
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__chart", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__charts
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__charts", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__expand_notes
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__expand_notes", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__include_biographical
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__include_biographical", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__include_chart
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__include_chart", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__include_other_inform
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__include_other_inform", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__include_questions
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__include_questions", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__show_grid
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__show_grid", resourceCulture); }
        }

        internal static string cpsproi18n_reportsdia__subject
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsdia__subject", resourceCulture); }
        }

        internal static string cpsproi18n_reportsection_empty
        {
            get { return ResourceManager.GetString("cpsproi18n_reportsection_empty", resourceCulture); }
        }

        internal static string cpsproi18n_reporttemplate_chooser_edit
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttemplate_chooser_edit", resourceCulture); }
        }

        internal static string cpsproi18n_reporttemplate_closing_with_changes
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttemplate_closing_with_changes", resourceCulture); }
        }

        internal static string cpsproi18n_reporttemplate_closing_with_changes_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttemplate_closing_with_changes_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporttemplate_editor_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttemplate_editor_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporttitle_section_description_label
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttitle_section_description_label", resourceCulture); }
        }

        internal static string cpsproi18n_reporttitlesection_plugin_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttitlesection_plugin_title", resourceCulture); }
        }

        internal static string cpsproi18n_reporttitlesection_plugin_title_short
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttitlesection_plugin_title_short", resourceCulture); }
        }

        internal static string cpsproi18n_reporttitlesection_report_exists
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttitlesection_report_exists", resourceCulture); }
        }

        internal static string cpsproi18n_reporttitlesection_report_exists_title
        {
            get { return ResourceManager.GetString("cpsproi18n_reporttitlesection_report_exists_title", resourceCulture); }
        }

        internal static string cpsproi18n_respmag_chart_table_header_label
        {
            get { return ResourceManager.GetString("cpsproi18n_respmag_chart_table_header_label", resourceCulture); }
        }

        internal static string cpsproi18n_respmag_chart_table_header_pos
        {
            get { return ResourceManager.GetString("cpsproi18n_respmag_chart_table_header_pos", resourceCulture); }
        }

        internal static string cpsproi18n_respmag_chart_table_header_type
        {
            get { return ResourceManager.GetString("cpsproi18n_respmag_chart_table_header_type", resourceCulture); }
        }

        internal static string cpsproi18n_respmag_report_dialog_choose_scoresheet
        {
            get { return ResourceManager.GetString("cpsproi18n_respmag_report_dialog_choose_scoresheet", resourceCulture); }
        }

        internal static string cpsproi18n_respmag_scoring_confirm_existing_ss
        {
            get { return ResourceManager.GetString("cpsproi18n_respmag_scoring_confirm_existing_ss", resourceCulture); }
        }

        internal static string cpsproi18n_respmags___date_of_exam_
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags___date_of_exam_", resourceCulture); }
        }

        internal static string cpsproi18n_respmags___examiner_name_
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags___examiner_name_", resourceCulture); }
        }

        internal static string cpsproi18n_respmags___subject_
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags___subject_", resourceCulture); }
        }

        internal static string cpsproi18n_respmags___time_of_exam_
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags___time_of_exam_", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__date_of_exam
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__date_of_exam", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__error_saving_scores
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__error_saving_scores", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__examiner
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__examiner", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__no_subject_select
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__no_subject_select", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__none_specified
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__none_specified", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__response_magnitudes
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__response_magnitudes", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__save
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__save", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__select_subject_view_scoresheets
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__select_subject_view_scoresheets", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__subject
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__subject", resourceCulture); }
        }

        internal static string cpsproi18n_respmags__time_of_exam
        {
            get { return ResourceManager.GetString("cpsproi18n_respmags__time_of_exam", resourceCulture); }
        }

        internal static string cpsproi18n_respmagsavedia__bar_graphs
        {
            get { return ResourceManager.GetString("cpsproi18n_respmagsavedia__bar_graphs", resourceCulture); }
        }

        internal static string cpsproi18n_respmagsavedia__individual_measureme
        {
            get { return ResourceManager.GetString("cpsproi18n_respmagsavedia__individual_measureme", resourceCulture); }
        }

        internal static string cpsproi18n_respmagsavedia__mean_response_magnit
        {
            get { return ResourceManager.GetString("cpsproi18n_respmagsavedia__mean_response_magnit", resourceCulture); }
        }

        internal static string cpsproi18n_respmagsavedia__title
        {
            get { return ResourceManager.GetString("cpsproi18n_respmagsavedia__title", resourceCulture); }
        }

        internal static string cpsproi18n_restoretemplates_confirmationmessage
        {
            get { return ResourceManager.GetString("cpsproi18n_restoretemplates_confirmationmessage", resourceCulture); }
        }

        internal static string cpsproi18n_restoretemplates_confirmationmessage_title
        {
            get { return ResourceManager.GetString("cpsproi18n_restoretemplates_confirmationmessage_title", resourceCulture); }
        }

        internal static string cpsproi18n_restoretemplates_finalstatus_errors
        {
            get { return ResourceManager.GetString("cpsproi18n_restoretemplates_finalstatus_errors", resourceCulture); }
        }

        internal static string cpsproi18n_restoretemplates_finalstatus_success
        {
            get { return ResourceManager.GetString("cpsproi18n_restoretemplates_finalstatus_success", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__10
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__10", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__11
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__11", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__12
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__12", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__14
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__14", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__16
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__16", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__18
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__18", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__20
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__20", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__22
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__22", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__24
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__24", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__26
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__26", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__28
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__28", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__36
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__36", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__48
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__48", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__72
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__72", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__8
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__8", resourceCulture); }
        }

        internal static string cpsproi18n_richtexteditdia__9
        {
            get { return ResourceManager.GetString("cpsproi18n_richtexteditdia__9", resourceCulture); }
        }

        internal static string cpsproi18n_rpteditor__preview
        {
            get { return ResourceManager.GetString("cpsproi18n_rpteditor__preview", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___file
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___file", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___format_bar
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___format_bar", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___large_view
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___large_view", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___ruler
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___ruler", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___status_bar
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___status_bar", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow___toolbar
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow___toolbar", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__about
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__about", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__align_center
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__align_center", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__align_justify
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__align_justify", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__align_left
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__align_left", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__align_right
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__align_right", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__bold
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__bold", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__bullet_style
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__bullet_style", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__bullets
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__bullets", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__change_font_color
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__change_font_color", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__copy
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__copy", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__cut
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__cut", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__e_xit
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__e_xit", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__edit
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__edit", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__export_to
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__export_to", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__font
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__font", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__format
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__format", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__help
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__help", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__insert
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__insert", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__insert_picture
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__insert_picture", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__italic
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__italic", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__mainwindow
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__mainwindow", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__new_document
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__new_document", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__open_a_document
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__open_a_document", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__open_an_image
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__open_an_image", resourceCulture); }
        }

        internal static string cpsproi18n_rptmainwindow__open_document
        {
            get { return ResourceManager.GetString("cpsproi18n_rptmainwindow__open_document", resourceCulture); }
        }
    }
}
