using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace CPSProUI
{
    /// <summary>
    /// The set of simple file operations (not file I/O operations) that
    /// can be executed.
    /// </summary>
    public static class FileOperations
    {
        #region shell32.dll file operation structures and functions

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;

            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;

            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        //http://msdn.microsoft.com/en-us/library/bb762164(VS.85).aspx
        private const int FO_MOVE = 0x0001;
        private const int FO_COPY = 0x0002;
        private const int FO_DELETE = 0x0003;
        private const int FO_RENAME = 0x0004;

        //http://msdn.microsoft.com/en-us/library/bb762164(VS.85).aspx
        private const int FOF_MULTIDESTFILES = 0x0001;
        private const int FOF_CONFIRMMOUSE = 0x0002;
        private const int FOF_SILENT = 0x0004;// don't create progress/report
        private const int FOF_RENAMEONCOLLISION = 0x0008;
        private const int FOF_NOCONFIRMATION = 0x0010;//Don't prompt the user.
        private const int FOF_WANTMAPPINGHANDLE = 0x0020;
        private const int FOF_ALLOWUNDO = 0x0040;
        private const int FOF_FILESONLY = 0x0080;  // on *.*, do only files
        private const int FOF_SIMPLEPROGRESS = 0x0100;// means don't show names of files
        private const int FOF_NOCONFIRMMKDIR = 0x0200; // don't confirm making any needed dirs
        private const int FOF_NOERRORUI = 0x0400;//Don't put up error UI.

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        #endregion

        /// <summary>
        /// Deletes the items specified in paths.
        /// </summary>
        /// <param name="paths">A string[] of fully qualified paths that will be deleted. Wildcards are not supported.</param>
        /// <param name="errorMessage">Out message containing the translated error reason why the operation failed.</param>
        /// <returns>An SHFileOperation error code.</returns>
        public static int DeleteItems(string[] paths, out string errorMessage)
        {
            errorMessage = string.Empty;

            SHFILEOPSTRUCT s = new SHFILEOPSTRUCT();
            s.wFunc = FO_DELETE;
            s.fFlags = FOF_ALLOWUNDO;

            StringBuilder pathList = new StringBuilder();
            foreach (string path in paths)
            {
                pathList.AppendFormat("{0}\0", path);
            }
            pathList.Append("\0");

            s.pFrom = pathList.ToString();

            int result = SHFileOperation(ref s);

            // If there are no other errors, then check for ERROR_CANCELLED
            if (result == 0)
                result = s.fAnyOperationsAborted ? ERROR_CANCELLED : result;

            // Each code has two possible meanings - just publish the one that makes the most sense
            switch (result)
            {
                case 0:    // Operation completed successfully!
                    break;
                case ERROR_CANCELLED:  // The user cancelled out this operation, just exit quietly
                    break;
                default:
                    errorMessage = GetTranslatedSHFileOperationErrorMessage(result);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Copies the items given in paths to the location defined by to.
        /// </summary>
        /// <param name="paths">A string[] of fully qualified paths that will be copied. Wildcards are not supported.</param>
        /// <param name="to">The fully qualified path of the target directory.</param>
        /// <param name="errorMessage">Out message containing the translated error reason why the operation failed.</param>
        /// <returns></returns>
        public static int CopyItems(string[] paths, string to, out string errorMessage)
        {
            errorMessage = string.Empty;

            SHFILEOPSTRUCT s = new SHFILEOPSTRUCT();
            s.wFunc = FO_COPY;
            s.fFlags = FOF_ALLOWUNDO;

            StringBuilder pathList = new StringBuilder();
            foreach (string path in paths)
            {
                pathList.AppendFormat("{0}\0", path);
            }
            pathList.Append("\0");

            s.pFrom = pathList.ToString();

            pathList.Clear();
            pathList.AppendFormat("{0}\0", to);
            s.pTo = pathList.ToString();

            int result = SHFileOperation(ref s);

            // If there are no other errors, then check for ERROR_CANCELLED
            if (result == 0)
                result = s.fAnyOperationsAborted ? ERROR_CANCELLED : result;

            // Each code has two possible meanings - just publish the one that makes the most sense
            switch (result)
            {
                case 0:    // Operation completed successfully!
                    break;
                case ERROR_CANCELLED:  // The user cancelled out this operation, just exit quietly
                    break;
                default:
                    errorMessage = GetTranslatedSHFileOperationErrorMessage(result);
                    break;
            }

            return result;
        }

        private static string GetTranslatedSHFileOperationErrorMessage(int result)
        {
            // Some error codes are exactly the same, excepting the context in which
            // this method is called. We'll just make a generic message for all of the locations
            // that these errors can occur in rather than trying to be very specific.
            string errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items");

            // The return codes for DeleteItems and CopyItems are used in the same way.
            // Some error codes don't necessarily apply to delete operations, but we
            // have decided to translate them all anyway in case we reuse them at a later date.
            switch (result)
            {
                case 0x71://DE_SAMEFILE
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_src_dest_are_same");  //The source and destination files are the same file.
                    break;

                case 0x72://DE_MANYSRC1DEST
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items_multifilepaths");//Multiple file paths were specified in the source buffer, but only one destination file path.
                    break;

                case 0x73:// DE_DIFFDIR
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items_rename_diff_dir");//Rename operation was specified but the destination path is a different directory; use the move operation instead.
                    break;

                case 0x74://DE_ROOTDIR
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_src_is_root");//The source is a root directory, which cannot be moved or renamed.
                    break;

                case 0x75://DE_OPCANCELLED
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_operation_canceled");//The operation was canceled by the user, or silently canceled if the appropriate flags were supplied to SHFileOperation.
                    break;

                case 0x76://DE_DESTSUBTREE
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_subtree");//The destination is a subtree of the source.
                    break;

                case 0x78://DE_ACCESSDENIEDSRC
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items_access_denied");// Security settings denied access to the source.
                    break;

                case 0x79://DE_PATHTOODEEP
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_path_too_long");//The source or destination path exceeded or would exceed MAX_PATH.
                    break;

                case 0x7A://DE_MANYDEST
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_mutliple_dest_paths");//The operation involved multiple destination paths.
                    break;

                case 0x7C://DE_INVALIDFILES
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_invalid_path");//The path in the source or destination or both was invalid.
                    break;

                case 0x7D://DE_DESTSAMETREE
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_src_dest_same_parent");//The source and destination have the same parent folder.
                    break;

                case 0x7E://DE_FLDDESTISFILE
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_existing");//The destination path is an existing file.
                    break;

                case 0x80://DE_FILEDESTISFLD
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_existing_folder"); // The destination path is an existing folder.
                    break;

                case 0x81://DE_FILENAMETOOLONG
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_filepath_too_large");//The name of the file exceeds MAX_PATH.
                    break;

                case 0x82://DE_DEST_IS_CDROM
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_ro_cdrom");//The destination is a read-only CD-ROM, possibly unformatted.
                    break;

                case 0x83://DE_DEST_IS_DVD
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_ro_dvd");//The destination is a read-only DVD, possibly unformatted.
                    break;

                case 0x84://DE_DEST_IS_CDRECORD
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_dest_is_wr_cdrom");//The destination is a writable CD-ROM, possibly unformatted.
                    break;

                case 0x85://DE_FILE_TOO_LARGE
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_file_too_large");//The file involved in the operation is too large for the destination media or file system.
                    break;

                case 0x86://DE_SRC_IS_CDROM
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_src_ro_cdrom");//The source is a read-only CD-ROM, possibly unformatted.
                    break;

                case 0x87://DE_SRC_IS_DVD
                    errorReason = CPSProUI.i18n.I18n.tr("");//The source is a read-only DVD, possibly unformatted.
                    break;

                case 0x88://DE_SRC_IS_CDRECORD
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_src_unformatted");//The source is a writable CD-ROM, possibly unformatted.
                    break;

                case 0xB7://ERROR_ALREADY_EXISTS
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_path_exceeded");
                    break;

                case 0x402://DE_ERROR_MAX 
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items");//An error occurred during the operation. The source files were not moved or were only partially moved.
                    break;

                case 0x10000://ERRORONDEST
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items_no_dest");//The destination is invalid, or, if creating a folder, the name already exists.
                    break;

                case 0x10074://DESTSUBTREERENAME
                    errorReason = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_deleting_items_dest_is_root");//Rename operation was attempted on a destination root.
                    break;

                default:
                    // Just pass in the default error message specified at the top of this method
                    break;
            }

            return errorReason;
        }

        #region Error Codes

        //http://msdn.microsoft.com/en-us/library/bb762164(VS.85).aspx
        private const int ERROR_CANCELLED = 0x4C7;

        #endregion
    }
}
