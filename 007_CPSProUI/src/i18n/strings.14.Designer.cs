namespace CPSProUI.i18n {
    internal partial class strings {
        
        internal static string cpsproi18n_subjectchartcontrol__addnewsectionheader {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__addnewsectionheader", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__attached_files {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__attached_files", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__biographical_informa {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__biographical_informa", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__capture_subject_image {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__capture_subject_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__change_subject_image {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__change_subject_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__choose_a_picture {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__choose_a_picture", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__choose_a_picture1 {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__choose_a_picture1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__choose_subject_image {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__choose_subject_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__click_to_show_subjec {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__click_to_show_subjec", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__dont_use_this_pictur {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__dont_use_this_pictur", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__edit {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__edit_subject_image {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__edit_subject_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectchartcontrol__remove_subject_image {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectchartcontrol__remove_subject_image", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjecthorizontalstring__edit {
            get {
                return ResourceManager.GetString("cpsproi18n_subjecthorizontalstring__edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoitem__edit {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoitem__edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_delete {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_delete", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_description {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_items {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_items", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_move_down {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_move_down", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_move_up {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_move_up", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_new {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_new", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprefs_title {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprefs_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprovider__created {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprovider__created", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprovider__createnewsubject {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprovider__createnewsubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfoprovider__lastmodified {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfoprovider__lastmodified", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_cardio_problems {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_cardio_problems", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_drugs {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_drugs", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_health {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_health", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_other_info {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_other_info", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_prior_polys {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_prior_polys", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_psychiatric {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_psychiatric", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinformation_section_title_seizures {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinformation_section_title_seizures", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__cardiovascular {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__cardiovascular", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__drugs {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__drugs", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__health {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__health", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__other {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__other", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__polygraph {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__polygraph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__psychiatric {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__psychiatric", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfosection__seizures {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfosection__seizures", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfotextentries__addanewentry {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfotextentries__addanewentry", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfotextentries__are_you_sure_delete_entries {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfotextentries__are_you_sure_delete_entries", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfotextentries__editheader {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfotextentries__editheader", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfotextentry__are_you_sure_delete_entry {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfotextentry__are_you_sure_delete_entry", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectinfotextentry__edit {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectinfotextentry__edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist__deleteactivesubject {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist__deleteactivesubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist__deleteactivesubjectareyousure {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist__deleteactivesubjectareyousure", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist_actions_delete_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist_actions_delete_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist_actions_rename_subject_id {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist_actions_rename_subject_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist_subjectpopup_fullname {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist_subjectpopup_fullname", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist_subjectpopup_primary_examiner {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist_subjectpopup_primary_examiner", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlist_subjectpopup_subjectid {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlist_subjectpopup_subjectid", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__active_question_list {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__active_question_list", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__attachments {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__attachments", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__audios {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__audios", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__biographical_informa {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__biographical_informa", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__charts {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__include_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__include_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__include_questions {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__include_questions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__numerical_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__numerical_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__oss_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__oss_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__other_information {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__other_information", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__probabilities_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__probabilities_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__question_lists {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__question_lists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__response_magnitudes_scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__response_magnitudes_scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__scoring {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__scoring", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__subject_profile {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__subject_profile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectlistitem__videos {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectlistitem__videos", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjectsectiondia__choose_subject_secti {
            get {
                return ResourceManager.GetString("cpsproi18n_subjectsectiondia__choose_subject_secti", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjecttextentry__delete {
            get {
                return ResourceManager.GetString("cpsproi18n_subjecttextentry__delete", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subjecttextentry__edit {
            get {
                return ResourceManager.GetString("cpsproi18n_subjecttextentry__edit", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_subworkspaceopts__switch_subjects_work {
            get {
                return ResourceManager.GetString("cpsproi18n_subworkspaceopts__switch_subjects_work", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_support__email {
            get {
                return ResourceManager.GetString("cpsproi18n_support__email", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_support__information {
            get {
                return ResourceManager.GetString("cpsproi18n_support__information", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_support__phone {
            get {
                return ResourceManager.GetString("cpsproi18n_support__phone", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_syncchartreplay__searching_for_media {
            get {
                return ResourceManager.GetString("cpsproi18n_syncchartreplay__searching_for_media", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_template_editor_save_report_instructions {
            get {
                return ResourceManager.GetString("cpsproi18n_template_editor_save_report_instructions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_template_window_tooltip_close {
            get {
                return ResourceManager.GetString("cpsproi18n_template_window_tooltip_close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_audiorecording_error_generic {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_audiorecording_error_generic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_audiorecording_error_loading_codecs {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_audiorecording_error_loading_codecs", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_audiorecording_warning_device_not_present {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_audiorecording_warning_device_not_present", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_command_broadcaster_genericerror {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_command_broadcaster_genericerror", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_error_accessing_file {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_error_accessing_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_export_profile_not_added_ioerrors {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_export_profile_not_added_ioerrors", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_import_filesrenamed_due_to_invalid_names {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_import_filesrenamed_due_to_invalid_names", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_toast_io_error_accessing_file {
            get {
                return ResourceManager.GetString("cpsproi18n_toast_io_error_accessing_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uiflagsopt__need_to_restart_language {
            get {
                return ResourceManager.GetString("cpsproi18n_uiflagsopt__need_to_restart_language", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__am__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__am__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__ar__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__ar__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__bp__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__bp__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__close {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__close", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__durn {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__durn", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__durn1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__durn1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__eda__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__eda__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__fparea {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__fparea", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__fparea1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__fparea1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__length {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__length", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__length1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__length1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__level {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__level", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__level1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__level1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__magn {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__magn", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__pkamp {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__pkamp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__pkamp1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__pkamp1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__pl__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__pl__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__rate {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__rate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__rate1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__rate1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__start {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__start", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__start1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__start1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__stop {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__stop", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__stop1 {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__stop1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_umwin__tr__measurements {
            get {
                return ResourceManager.GetString("cpsproi18n_umwin__tr__measurements", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_continue {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_continue", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_info1 {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_info1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_info2 {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_info2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_info3 {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_info3", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_opt_local_settings {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_opt_local_settings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_opt_shared_settings {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_opt_shared_settings", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_opt_subject_profiles {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_opt_subject_profiles", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_opt_user_profiles {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_opt_user_profiles", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_warning_backup {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_warning_backup", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_warning_rollback {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_warning_rollback", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_uninst_wouldyouliketoremovedata {
            get {
                return ResourceManager.GetString("cpsproi18n_uninst_wouldyouliketoremovedata", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__0 {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__0", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__0point0 {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__0point0", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__appname {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__appname", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__chart {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__chart_space {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__chart_space", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__charts {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__coming_soon {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__coming_soon", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__error_occured {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__error_occured", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__space_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__space_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__space_charts {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__space_charts", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_universal__x {
            get {
                return ResourceManager.GetString("cpsproi18n_universal__x", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_unsuccessful_cutscore_parse {
            get {
                return ResourceManager.GetString("cpsproi18n_unsuccessful_cutscore_parse", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_updatefirmware__error_firmware_update_not_supported {
            get {
                return ResourceManager.GetString("cpsproi18n_updatefirmware__error_firmware_update_not_supported", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_updatefirmware__error_loader_missing {
            get {
                return ResourceManager.GetString("cpsproi18n_updatefirmware__error_loader_missing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_updatefirmware__error_loader_missing_title {
            get {
                return ResourceManager.GetString("cpsproi18n_updatefirmware__error_loader_missing_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_updatefirmware__error_starting_process {
            get {
                return ResourceManager.GetString("cpsproi18n_updatefirmware__error_starting_process", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_updatefirmware__error_starting_process_title {
            get {
                return ResourceManager.GetString("cpsproi18n_updatefirmware__error_starting_process_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_user_profile_deleted_notification {
            get {
                return ResourceManager.GetString("cpsproi18n_user_profile_deleted_notification", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_eda_rate {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_eda_rate", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_insuff_data_eda {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_insuff_data_eda", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_insuff_data_edatonic {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_insuff_data_edatonic", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_insuff_data_linelen {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_insuff_data_linelen", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_insuff_data_pkamp {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_insuff_data_pkamp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_insuff_data_resp {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_insuff_data_resp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_linelen {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_linelen", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_pkamp {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_pkamp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_tooltip_pkamp_resp {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_tooltip_pkamp_resp", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_win_button_print {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_win_button_print", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_win_measurements_header {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_win_measurements_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeas_window_tooltip_save_measurement {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeas_window_tooltip_save_measurement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__answer {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__answer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__beginmeasurement {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__beginmeasurement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__cardiograph {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__cardiograph", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__combined {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__combined", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__electrodermal {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__electrodermal", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__endmeasurement {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__endmeasurement", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__offset {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__offset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__onset {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__onset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__plus {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__plus", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__reset {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__reset", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__respiration {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__respiration", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__sec {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__sec", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_usermeasurementsprefs__trar {
            get {
                return ResourceManager.GetString("cpsproi18n_usermeasurementsprefs__trar", resourceCulture);
            }
        }
    }
}
