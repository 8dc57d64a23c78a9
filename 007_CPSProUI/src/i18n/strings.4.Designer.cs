namespace CPSProUI.i18n {
    
    
    internal partial class strings {
        
        internal static string cpsproi18n_fncheck_archive_message_line2 {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_archive_message_line2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_channels {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_channels", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_check_now {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_check_now", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_checked_by {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_checked_by", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_click_check_now_button {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_click_check_now_button", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_has_not_been_performed {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_has_not_been_performed", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_header {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_header_archive {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_header_archive", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_last_checked_on {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_last_checked_on", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_questionlist_cannot_save_message {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_questionlist_cannot_save_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_questionlist_cannot_save_title {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_questionlist_cannot_save_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_fncheck_show_last {
            get {
                return ResourceManager.GetString("cpsproi18n_fncheck_show_last", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_dialog_error_message {
            get {
                return ResourceManager.GetString("cpsproi18n_general_dialog_error_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_creating_print_pref_window {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_creating_print_pref_window", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_creating_user_profile {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_creating_user_profile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_creating_user_profile_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_creating_user_profile_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_existing {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_existing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_existing_folder {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_existing_folder", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_ro_cdrom {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_ro_cdrom", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_ro_dvd {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_ro_dvd", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_subtree {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_subtree", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_dest_is_wr_cdrom {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_dest_is_wr_cdrom", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_file_too_large {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_file_too_large", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_filepath_too_large {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_filepath_too_large", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_invalid_path {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_invalid_path", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items_access_denied {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items_access_denied", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items_dest_is_root {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items_dest_is_root", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items_multifilepaths {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items_multifilepaths", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items_no_dest {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items_no_dest", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_items_rename_diff_dir {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_items_rename_diff_dir", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_message_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_message_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_mutliple_dest_paths {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_mutliple_dest_paths", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_operation_canceled {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_operation_canceled", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_path_ {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_path_", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_path_exceeded {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_path_exceeded", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_path_too_long {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_path_too_long", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_dest_are_same {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_dest_are_same", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_dest_same_parent {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_dest_same_parent", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_is_root {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_is_root", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_ro_cdrom {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_ro_cdrom", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_ro_dvd {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_ro_dvd", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_src_unformatted {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_src_unformatted", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_deleting_subjects_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_deleting_subjects_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_dialog_delete_item_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_dialog_delete_item_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_dialog_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_dialog_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_communication_error {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_communication_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_factory_calibration_error {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_factory_calibration_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_factory_calibration_incomplete {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_factory_calibration_incomplete", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_factory_calibration_missing {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_factory_calibration_missing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_factory_calibration_pressure_coefficients_oor {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_factory_calibration_pressure_coefficients_oor", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_lost_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_lost_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_instrument_malfunction_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_instrument_malfunction_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_loading_file {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_loading_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_loading_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_loading_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_loading_scoresheet_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_loading_scoresheet_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_loading_subject_file {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_loading_subject_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_saving_app_config_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_saving_app_config_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_saving_user_profile {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_saving_user_profile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_error_viewing_file {
            get {
                return ResourceManager.GetString("cpsproi18n_general_error_viewing_file", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_import_error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_import_error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_label_max {
            get {
                return ResourceManager.GetString("cpsproi18n_general_label_max", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_non_fatal_error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_non_fatal_error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_not_available_label {
            get {
                return ResourceManager.GetString("cpsproi18n_general_not_available_label", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_option_false {
            get {
                return ResourceManager.GetString("cpsproi18n_general_option_false", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_option_true {
            get {
                return ResourceManager.GetString("cpsproi18n_general_option_true", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_printing_document_error {
            get {
                return ResourceManager.GetString("cpsproi18n_general_printing_document_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_general_printing_error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_general_printing_error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_genreport_template_selection_button_new {
            get {
                return ResourceManager.GetString("cpsproi18n_genreport_template_selection_button_new", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__delete_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_global__delete_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__delete_scoresheet_title {
            get {
                return ResourceManager.GetString("cpsproi18n_global__delete_scoresheet_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__dont_try_to_load_these_subjects_again {
            get {
                return ResourceManager.GetString("cpsproi18n_global__dont_try_to_load_these_subjects_again", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__error_executing_command {
            get {
                return ResourceManager.GetString("cpsproi18n_global__error_executing_command", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__error_executing_command_title {
            get {
                return ResourceManager.GetString("cpsproi18n_global__error_executing_command_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__error_log {
            get {
                return ResourceManager.GetString("cpsproi18n_global__error_log", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__error_opening_subjects {
            get {
                return ResourceManager.GetString("cpsproi18n_global__error_opening_subjects", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__general_error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_global__general_error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__general_warning_title {
            get {
                return ResourceManager.GetString("cpsproi18n_global__general_warning_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__must_select_subject_scoring_location {
            get {
                return ResourceManager.GetString("cpsproi18n_global__must_select_subject_scoring_location", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__new_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_global__new_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__please_wait {
            get {
                return ResourceManager.GetString("cpsproi18n_global__please_wait", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarchart {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarchart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarexaminer {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarexaminer", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarnoquestions {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarnoquestions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarnosubject {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarnosubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarquestions {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarquestions", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarrecordinginstrument {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarrecordinginstrument", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarrecordingsoftware {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarrecordingsoftware", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarscoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarscoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarscoresheetnew {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarscoresheetnew", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global__statusbarsubject {
            get {
                return ResourceManager.GetString("cpsproi18n_global__statusbarsubject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global_error_accessing_user_profile {
            get {
                return ResourceManager.GetString("cpsproi18n_global_error_accessing_user_profile", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global_save_scoresheet {
            get {
                return ResourceManager.GetString("cpsproi18n_global_save_scoresheet", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_global_save_scoresheet_title {
            get {
                return ResourceManager.GetString("cpsproi18n_global_save_scoresheet_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ignoreeditopts__channel {
            get {
                return ResourceManager.GetString("cpsproi18n_ignoreeditopts__channel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ignoreeditopts__question {
            get {
                return ResourceManager.GetString("cpsproi18n_ignoreeditopts__question", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_ignoreeditopts__segment {
            get {
                return ResourceManager.GetString("cpsproi18n_ignoreeditopts__segment", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_image_capture_unavailable_chartrec {
            get {
                return ResourceManager.GetString("cpsproi18n_image_capture_unavailable_chartrec", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_image_preview_window_title {
            get {
                return ResourceManager.GetString("cpsproi18n_image_preview_window_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_imgcrop_aspect {
            get {
                return ResourceManager.GetString("cpsproi18n_imgcrop_aspect", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_imgcrop_height {
            get {
                return ResourceManager.GetString("cpsproi18n_imgcrop_height", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_imgcrop_origimage {
            get {
                return ResourceManager.GetString("cpsproi18n_imgcrop_origimage", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_imgcrop_width {
            get {
                return ResourceManager.GetString("cpsproi18n_imgcrop_width", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import__error {
            get {
                return ResourceManager.GetString("cpsproi18n_import__error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import__error_cannot_import_while_video_recording {
            get {
                return ResourceManager.GetString("cpsproi18n_import__error_cannot_import_while_video_recording", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import__subject_with_id_exists {
            get {
                return ResourceManager.GetString("cpsproi18n_import__subject_with_id_exists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_error_crc_error {
            get {
                return ResourceManager.GetString("cpsproi18n_import_error_crc_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_ignore_validation_errors {
            get {
                return ResourceManager.GetString("cpsproi18n_import_ignore_validation_errors", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_import_error_generic_info {
            get {
                return ResourceManager.GetString("cpsproi18n_import_import_error_generic_info", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_import_error_validation_info {
            get {
                return ResourceManager.GetString("cpsproi18n_import_import_error_validation_info", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_preview_not_available {
            get {
                return ResourceManager.GetString("cpsproi18n_import_preview_not_available", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_preview_not_available_due_to_validation_errors {
            get {
                return ResourceManager.GetString("cpsproi18n_import_preview_not_available_due_to_validation_errors", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_import_temporaryworkspace_warning_message {
            get {
                return ResourceManager.GetString("cpsproi18n_import_temporaryworkspace_warning_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importarchive__error_temp_location {
            get {
                return ResourceManager.GetString("cpsproi18n_importarchive__error_temp_location", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importarchive__error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_importarchive__error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__header {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__import_file_error {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__import_file_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__import_file_error_title {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__import_file_error_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__imported_0 {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__imported_0", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__importing {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__importing", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__reading_directory {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__reading_directory", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__select_folder {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__select_folder", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__subject_exists {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__subject_exists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdacadialog__subject_exists_header {
            get {
                return ResourceManager.GetString("cpsproi18n_importdacadialog__subject_exists_header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importdialog__header {
            get {
                return ResourceManager.GetString("cpsproi18n_importdialog__header", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__a_subject_with_id {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__a_subject_with_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__archive_extraction_error {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__archive_extraction_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__chart_will_be_copied {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__chart_will_be_copied", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__could_not_locate_matching_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__could_not_locate_matching_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__enter_a_subject_id {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__enter_a_subject_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__found_the_matching_subject {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__found_the_matching_subject", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__import_error {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__import_error", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__is_this_correct {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__is_this_correct", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__no_subject_id_found_on_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__no_subject_id_found_on_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__subject_directory_already_exists_choose {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__subject_directory_already_exists_choose", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer__subject_id {
            get {
                return ResourceManager.GetString("cpsproi18n_importer__subject_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importer_error_importing_chart {
            get {
                return ResourceManager.GetString("cpsproi18n_importer_error_importing_chart", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importfncheck_cannotloadchart_message {
            get {
                return ResourceManager.GetString("cpsproi18n_importfncheck_cannotloadchart_message", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importfncheck_cannotloadchart_title {
            get {
                return ResourceManager.GetString("cpsproi18n_importfncheck_cannotloadchart_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_cancel {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_cancel", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_fileorigin {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_fileorigin", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_info1 {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_info1", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_info2 {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_info2", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_ok {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_ok", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importlegacysubject_title {
            get {
                return ResourceManager.GetString("cpsproi18n_importlegacysubject_title", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubject_dialogtitle {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubject_dialogtitle", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubject_subject_id {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubject_subject_id", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubject_subject_id_alreadyexists {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubject_subject_id_alreadyexists", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_description {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optioncopy {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optioncopy", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optioncopy_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optioncopy_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optionmove {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optionmove", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optionmove_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optionmove_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optionviewonly {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optionviewonly", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_optionviewonly_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_optionviewonly_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfile_replace_description {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfile_replace_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_description {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optioncopy {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optioncopy", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optioncopy_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optioncopy_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optionmove {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optionmove", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optionmove_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optionmove_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optionviewonly {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optionviewonly", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_optionviewonly_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_optionviewonly_details", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_replace_description {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_replace_description", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_replace_optioncopy {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_replace_optioncopy", resourceCulture);
            }
        }
        
        internal static string cpsproi18n_importsubjectfolder_replace_optioncopy_details {
            get {
                return ResourceManager.GetString("cpsproi18n_importsubjectfolder_replace_optioncopy_details", resourceCulture);
            }
        }
    }
}
