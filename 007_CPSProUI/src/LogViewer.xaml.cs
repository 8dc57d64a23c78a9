/*
 * Shows each given log file in its own read-only tab and offers two ways to pass the logs on:
 * handing them to a COM drop handler as if they were dragged onto it, or packing them into a zip
 * archive. The constructor copies the paths. The Loaded handler reads each file on a thread-pool
 * thread and posts the tab creation back to the UI dispatcher, where each tab is inserted in
 * header order. The email button sends the paths given to the constructor, while the zip button
 * asks Log.GetLogFiles for its own list.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using Prinonia.Core.Config;
using CPSProUI.ReportControls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : Window
    {
        /// <summary>
        /// This is the window's own copy of the paths. It is never null, and it is empty when none
        /// were given, so the Loaded loop needs no null check.
        /// </summary>
        private string[] _logFiles;
        private const uint MK_LBUTTON = 1;

        /// <summary>
        /// Delegates with null, which leaves an empty list and therefore no tabs.
        /// </summary>
        public LogViewer()
            : this(null)
        {
        }
        /// <summary>
        /// Constructor for the log viewer.
        /// </summary>
        /// <param name="logFiles">Paths to log files.</param>
        public LogViewer(string[] logFiles)
        {
            InitializeComponent();

            if (logFiles != null && logFiles.Length > 0)
            {
                // Clone copies the array, so later changes to the caller's array don't alter which
                // files are shown or sent.
                _logFiles = (string[])logFiles.Clone();
            }
            else
            {
                _logFiles = new string[0] { };
            }

            // Reading is deferred to Loaded, so no file work starts until the window is shown.
            Loaded += new RoutedEventHandler(LogViewer_Loaded);
        }

        /// <summary>
        /// Window loaded, load the log files.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void LogViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // If Version is null, ?. yields null and the concatenation leaves only the prefix
            // text.
            string version = "Software Version: " + typeof(App).Assembly.GetName().Version?.ToString();
            softwareVersion.Content = version;

            // Any items defined in markup are removed before the file tabs arrive.
            tbControl.Items.Clear();

            foreach (string logFile in _logFiles)
            {
                // Each file is read on its own pool thread, so the reads can finish in any order;
                // the sorted insert in LoadLogFile keeps the final tab order independent of that.
                ThreadPool.QueueUserWorkItem((usrState) =>
                {
                    string file = (string)usrState;
                    LoadLogFile(file);
                }, logFile);
            }
        }

        /// <summary>
        /// Runs on a pool thread and builds the header and text without touching any control. A
        /// file that doesn't exist produces no tab and no message.
        /// </summary>
        private void LoadLogFile(string file)
        {
            if (File.Exists(file))
            {
                string hdr = System.IO.Path.GetFileNameWithoutExtension(file);
                // Example: "app.log" last written 90 seconds ago gives the header "app  -  1 min
                // ago". The age is fixed at read time and is not refreshed later.
                hdr += "  -  " + this.FormatLogName(File.GetLastWriteTime(file));
                string txt = null;

                try
                {
                    // FileShare.ReadWrite lets the file open while another handle still has it
                    // open for writing; a narrower share mode would make that open fail with an
                    // IOException.
                    using (FileStream src = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader reader = new StreamReader(src))
                        {
                            txt = reader.ReadToEnd();
                            reader.Close();
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A file that cannot be read is skipped and gets no tab.
                    Log.LogError("Unable to read log file " + file + ".", ex);
                    return;
                }

                // WPF controls belong to the dispatcher thread, so the tab is built there. The
                // captured hdr and txt carry the results across. Background priority runs this
                // after input and rendering work.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabItem panel = new TabItem();
                    panel.Header = hdr;
                    TextBox content = new TextBox();
                    content.IsReadOnly = true;
                    content.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    content.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    content.TextWrapping = TextWrapping.NoWrap;
                    content.Text = txt;

                    panel.Content = content;

                    // A value of -1 means no existing header sorts after this one, so the tab is
                    // appended at the end.
                    int index = -1;

                    //Sort the panels
                    for (int i = 0; i < tbControl.Items.Count; i++)
                    {
                        TabItem pnlItem = tbControl.Items[i] as TabItem;

                        // Inserts before the first tab whose header compares greater, ignoring
                        // case. Example: with tabs "alpha" and "gamma", a new "Beta" gets index 1,
                        // giving alpha, Beta, gamma.
                        if (pnlItem != null && string.Compare(pnlItem.Header.ToString(), hdr, true) > 0)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index > -1)
                    {
                        tbControl.Items.Insert(index, panel);
                    }
                    else
                    {
                        tbControl.Items.Add(panel);
                    }

                    // Runs after every insert, so the view returns to the first tab each time
                    // another file arrives.
                    tbControl.SelectedIndex = 0;

                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Generates a nicely formatted string of the given date/time relative to the current time.
        /// </summary>
        /// <param name="dt">DateTime to format.</param>
        /// <returns>Formatted date/time string.</returns>
        private string FormatLogName(DateTime dt)
        {
            // Below a minute or an hour, the Seconds and Minutes components equal the whole count.
            // A write time in the future gives a negative span, which also lands in the first
            // branch.
            TimeSpan ts = DateTime.Now - dt;

            if (ts.TotalSeconds < 60)
            {
                return ts.Seconds.ToString() + " sec. ago";
            }
            else if (ts.TotalMinutes < 60)
            {
                return ts.Minutes.ToString() + " min ago";
            }
            else if (ts.TotalHours < 24)
            {
                // Files aged one to 24 hours show the clock time of the write in long time format.
                return "Today at " + dt.ToLongTimeString();
            }
            else if (dt.Year == DateTime.Now.Year)
            {
                // Older files in the current year show the abbreviated month and day; the month
                // name follows the current culture.
                return dt.ToString("MMM dd");
            }
            else
            {
                return dt.ToString("MMM dd yyyy");
            }
        }
        
        /// <summary>
        /// Compresses the specified files into a single zip file containing the log files and saves it to the provided path.
        /// </summary>
        /// <param name="files">Files to compress.</param>
        /// <param name="examinerName">Examiner name.</param>
        /// <param name="destination">Zip file destinanation.</param>
        private void CreateLogFilesZip(string[] files, string examinerName, string destination)
        {
            // Builds the archive in memory, with every file under one folder, and writes it only
            // when Save is called.
            Ionic.Zip.ZipFile zip = null;
            zip = new Ionic.Zip.ZipFile();

            // The folder name combines the examiner name with a year-month-day-hour-minute stamp.
            string dirName = "CPS Logs - " + examinerName + " - " + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm");
            zip.AddDirectoryByName(dirName);

            int filesAdded = 0;

            foreach (string file in files)
            {
                try
                {
                    // A file whose add throws, such as a missing one, is skipped silently and not
                    // counted.
                    zip.AddFile(file, dirName + "/");
                    filesAdded++;
                }
                catch { }
            }

            // If no file was added, nothing is written at destination.
            if (filesAdded > 0)
            {
                zip.Save(destination);
            }
        }

        /// <summary>
        /// Handles the click event for the close button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the default email client with all of the CPS log files as attachments.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void btnEmailAll_Click(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so the finally block can release the object even when a
            // later step throws.
            object dth = null;
            try
            {
                // Creates the COM object registered under this class ID. If it isn't registered,
                // the exception goes to the catch below.
                dth = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("9E56BE60-C50F-11CF-9A2C-00A0C90A90CE")));
                
                if (dth != null)
                {
                    // The as cast queries the COM object for IDropTarget. If the cast yields null,
                    // the button does nothing and shows no error.
                    IDropTarget dropHandler = dth as IDropTarget;
                    
                    if (dropHandler != null)
                    {
                        // Wraps the paths given to the constructor, not the list that the zip
                        // button uses.
                        DropTargetDataObject dto = new DropTargetDataObject(_logFiles);

                        System.Drawing.Point pt = new System.Drawing.Point(0,0);
                        // The point and the starting effect are passed as zero. The handler can
                        // update effect through ref, and Drop then reuses that value.
                        UInt32 effect = 0;

                        // DragEnter must come before Drop so the handler accepts the data; MK_LBUTTON is
                        // the key state of a left-button drag.
                        dropHandler.DragEnter(dto, MK_LBUTTON, pt, ref effect);
                        dropHandler.Drop(dto, MK_LBUTTON, pt, ref effect);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in creating or calling the handler shows this localized error and is
                // not logged.
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_error_starting_default_mail_client"), i18n.I18n.tr("cpsproi18n_error_starting_default_mail_client_title"));
            }
            finally
            {
                if (dth != null)
                {
                    // Releases the runtime callable wrapper's reference at once instead of waiting
                    // for garbage collection.
                    Marshal.ReleaseComObject(dth);
                }
            }
        }

        /// <summary>
        /// Creates a zip archive and saves it to the provided path.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void btnCreateZip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string examinerName = Global.UserProfileManager.CurrentProfile.Config.GetString("account.examiner-name");
                // Runs of whitespace become one hyphen; example: "Dr. A. B" becomes "Dr.-A.-B".
                examinerName = Regex.Replace(examinerName, @"\s+", "-");
                // Drops every character that is not an ASCII letter, digit or hyphen, so
                // "Dr.-A.-B" becomes "Dr-A-B".
                examinerName = Regex.Replace(examinerName, @"[^a-zA-Z0-9-]*", "");

                string defaultName = "Cps-Logs-" + examinerName + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".zip";

                // A null destination skips saving and shows no message.
                string destination = NavigationManager.ShowSaveFileDialog(null, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Where would you like to save the archive?", "Zip Archive (*.zip)|*.zip|All Files (*.*)|*.*", defaultName, ".zip");

                if (destination != null)
                {
                    // The cleaned name is also used for the folder inside the zip. The success
                    // message follows whenever nothing throws, even if no file was added.
                    CreateLogFilesZip(Log.GetLogFiles(true), examinerName, destination);
                    NavigationManager.ShowInformation(i18n.I18n.tr("cpsproi18n_logviewer_save_successful"), i18n.I18n.tr("cpsproi18n_logviewer_save_title"));
                }
            }
            catch(Exception ex)
            {
                // Any failure, from reading the setting through writing the zip, is logged and
                // then shown as one generic error.
                Log.LogError("An error occurred while trying to archive and save the application log files.", ex);
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_logviewer_save_unknownerror"), i18n.I18n.tr("cpsproi18n_logviewer_save_title"));
            }
        }
    }
}
