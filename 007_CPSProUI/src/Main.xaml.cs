/*
 * Hosts the application's main page: it owns the custom title bar and menu, a context-sensitive
 * toolbar, the list of recent subject folders, and the Help and Templates menu actions.
 * Page_Loaded wires the page to the active configuration, to profile-change notifications and to
 * the recently-used-folders config node, and Main_Unloaded detaches the profile and configuration
 * subscriptions. Content pages choose their toolbar by calling one of the SetToolbarFor* methods,
 * each of which first disables and hides every button and then turns on only its own set. Toolbar
 * clicks are forwarded to Global, NavigationManager, the focused ChartControl or the current
 * SubjectListControl, and the subject list's sort state is kept in
 * LocalApplicationSettingsProvider so it survives navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CPSProUI.Providers;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CPSProUI.DialogControls;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using CPSProUI.Commands;
using CPSCore.CPS;
using Prinonia.Core.Config;
using Prinonia.Core;
using CPSProUI.ChartController.Wpf;
using CPSCore;
using CPSProUI.PageControls;
using static CPSProUI.i18n.I18n;
using Environment = System.Environment;
using System.Windows.Controls;
using Prinonia;
using Prinonia.Polygraph.Inputs;
using DNQ.Events;
using Prinonia.Core.IO;
using UEHandling;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Page, IWeakEventTarget
    {
        /// <summary>
        /// Supplies the current profile, whose config holds the recently-used folders and the
        /// subjects directory, and the weak profile-change notifier attached in Page_Loaded.
        /// </summary>
        readonly UserProfileManager _profileManager;
        /// <summary>
        /// Serialization service that is passed on to Subject.GetSubjectsDirectory when working out
        /// which recent folder is the active one.
        /// </summary>
        readonly ISerialization _serialization;

        private Timer expTimer;
        /// <summary>
        /// Repeating timer that drives continuous chart panning while a pan button is held; a new
        /// one replaces it on each press and it is set to null on release.
        /// </summary>
        private DispatcherTimer tmrPanning;
        /// <summary>
        /// Growth factor applied to the pan speed on every tick; both pan handlers set it back to
        /// 1.10 on each press, so acceleration always starts fresh.
        /// </summary>
        private double accel = 1.10;        // 10% Acceleration per 100ms Tick

        /// <summary>
        /// Current pan step, signed: negative pans left and positive pans right; each pan press
        /// overwrites this value before the timer starts.
        /// </summary>
        double speed = -2.5;

        /// <summary>
        /// Constructor of the CPSPro Main Page.
        /// </summary>
        /// <param name="profileManager"></param>
        /// <param name="rsp"></param>
        /// <param name="serialization"></param>
        public Main(UserProfileManager profileManager, RecordingDeviceProvider rsp, ISerialization serialization)
        {
            // Dependencies are stored before InitializeComponent so anything the XAML triggers
            // during loading can already use them.
            this._profileManager = profileManager;
            this._serialization = serialization;
            // The collection is created before DataContext is set and the XAML is loaded, so
            // bindings to SubjectsWorkspaceItems find a live ObservableCollection and see later
            // Clear and Add calls.
            this.SubjectsWorkspaceItems = new ObservableCollection<Control>();
            this.RecordingDeviceProvider = rsp;

            // The page is its own binding source, so XAML bindings resolve against properties such
            // as ShowMenu, ShowToolbar, SubjectsWorkspaceItems and RecordingDeviceProvider.
            this.DataContext = this;
            InitializeComponent();
            // Unloaded is hooked here rather than in Page_Loaded so the matching detach code is
            // always registered once per instance.
            this.Unloaded += Main_Unloaded;
        }

        /// <summary>
        /// Notify the UEHandling system of the examiner information.
        /// </summary>
        private void RecordExaminerNameUnderAppRunInfo()
        {
            // Each value is cast straight to string; if a key is missing or holds another type,
            // the exception skips the remaining Set calls and is swallowed, so a config problem
            // never stops the page from loading.
            try
            {
                // Runs on every page load and again on every PropertyChanged of the active
                // configuration, so the recorded examiner details follow edits made in
                // Preferences.
                ActiveConfigProvider activeProvider = ActiveConfigProvider.Instance;
                ApplicationRunningInformation.Instance.Set("Examiner Name", (string)activeProvider.GetValue("account.examiner-name"));
                ApplicationRunningInformation.Instance.Set("Examiner Email", (string)activeProvider.GetValue("account.examiner-email"));
                ApplicationRunningInformation.Instance.Set("Examiner Phone", (string)activeProvider.GetValue("account.examiner-phone"));
                ApplicationRunningInformation.Instance.Set("Application Language", (string)activeProvider.GetValue("ui-flags.language"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the event handler that responds to a state change in the window.
        /// </summary>
        /// <param name="sender">Relevant window.</param>
        /// <param name="e">Empty EventArgs child.</param>
        private void w_StateChanged(object sender, EventArgs e)
        {
            // Any state other than Normal, including Minimized, falls to the else branch and shows
            // the restore glyph; called once directly from Page_Loaded so the glyph matches the
            // window before any state change happens.
            if ((sender as Window).WindowState == WindowState.Normal)
            {
                pthMinMax.Data = (System.Windows.Media.Geometry)FindResource("MaximizeGeometry");
                btnMainMenuMaximize.ToolTip = tr("");
            }
            else
            {
                pthMinMax.Data = (System.Windows.Media.Geometry)FindResource("RestoreGeometry");
                btnMainMenuMaximize.ToolTip = tr("");
            }
        }

        /// <summary>
        /// Builds a canonical form of a folder path so two spellings of the same folder compare
        /// equal: the Uri step turns a file URI or absolute path into a local path, trailing
        /// separators are cut and the result is upper-cased invariantly.
        /// </summary>
        private string NormalizePath(string path)
        {
            // For example, "c:\Data\Subjects\" becomes "C:\DATA\SUBJECTS", which matches
            // "C:\data\subjects"; the Uri constructor needs an absolute path or URI, and a
            // relative string makes it throw.
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        /// <summary>
        /// Rebuilds the Subjects workspace menu from scratch: one item per existing recent folder,
        /// a separator, then a fixed "choose directory" item. Its signature matches
        /// NodeMutationEvent so the config node can call it whenever the list changes; Page_Loaded
        /// also calls it directly with a null argument.
        /// </summary>
        private void PopulateSubjectsWorkspaceItems(IConfigNode configNode, ConfigNodeMutationEventArg eArg)
        {
            // The old items are removed first, so each call reflects only the current config and
            // never appends duplicates to a previous build.
            this.SubjectsWorkspaceItems.Clear();

            // Shared counter that gives every generated control a distinct name,
            // mnuSubjectWorkspace0, mnuSubjectWorkspace1 and so on, across folder items, the
            // separator and the final item.
            int uiControlIndexForXamlConventionCompliance = 0;

            // With a null node, as when the profile has no recently-used-folders entry, the menu
            // ends up holding only the "choose directory" item.
            if (configNode != null)
            {
                // The mutation event may report a single entry rather than the list itself;
                // stepping up to the parent makes the loop below always walk the whole list.
                if (configNode.Type != ConfigNodeValueType.List)
                {
                    configNode = configNode.Parent;
                }

                // Exact, case-sensitive string set used to drop repeated entries after
                // trailing-backslash trimming; paths that differ only by case are still listed
                // separately.
                HashSet<string> seenPaths = new HashSet<string>();

                // Enumerate through all the child nodes.
                foreach (IConfigNode child in configNode.Children)
                {
                    // Entries that are not strings, or whose folder no longer exists on disk, are
                    // skipped silently and produce no menu item.
                    if (child.Value is string && Directory.Exists(((string)child.Value)))
                    {
                        string recentlyUsedFolder = ((string)child.Value);
                        // One trailing backslash is cut so "D:\Cases\" and "D:\Cases" collapse to
                        // one entry, but a drive root such as "D:\" keeps its backslash because
                        // GetPathRoot returns the same string.
                        if (recentlyUsedFolder.EndsWith("\\") && recentlyUsedFolder != Path.GetPathRoot(recentlyUsedFolder))
                        {
                            recentlyUsedFolder = recentlyUsedFolder.Substring(0, recentlyUsedFolder.Length - 1);
                        }

                        // Skip if we've already seen this path
                        if (seenPaths.Contains(recentlyUsedFolder))
                        {
                            continue;
                        }
                        seenPaths.Add(recentlyUsedFolder);

                        MenuItem anItem = new MenuItem();
                        anItem.Name = String.Format("mnuSubjectWorkspace{0}", uiControlIndexForXamlConventionCompliance++);
                        anItem.Command = CPSProUI.Commands.Subjects.Subject.ChooseSubjectsDirectory;
                        // The folder path travels as the command parameter;
                        // InvalidateSubjectWorkspaceMenuItems uses it to find the checked item,
                        // and the command receives it as the directory to switch to.
                        anItem.CommandParameter = recentlyUsedFolder;

                        // GetDirectoryName returns null for a root such as "D:\", so the full path
                        // is used instead and the header still has a location part.
                        string directory = Path.GetDirectoryName(recentlyUsedFolder) ?? recentlyUsedFolder;
                        string folderName = Path.GetFileName(recentlyUsedFolder);
                        // Long locations are shortened for display only: with a 45-character
                        // parent path and a 10-character folder name the total 55 exceeds 50, so
                        // the header shows the first 20 characters of the parent followed by
                        // "..."; the tooltip keeps the full path.
                        if ((directory.Length + folderName.Length) > 50)
                        {
                            directory = directory.Substring(0, Math.Min(20, directory.Length)) + "...";
                        }

                        anItem.Header = folderName.ToUpper() + "   (" + directory + ")";
                        anItem.ToolTip = recentlyUsedFolder;
                        anItem.Style = (System.Windows.Style)this.FindResource("MenuItem");
                        anItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                        anItem.VerticalContentAlignment = VerticalAlignment.Center;
                        this.SubjectsWorkspaceItems.Add(anItem);
                    }
                }

                // The separator depends on how many children the node has, not on how many folder
                // items were added above.
                if (configNode.Children.Length > 0)
                {
                    Separator aSeparator = new Separator();
                    aSeparator.Name = String.Format("mnuSubjectWorkspace{0}", uiControlIndexForXamlConventionCompliance++);
                    this.SubjectsWorkspaceItems.Add(aSeparator);
                }
            }

            // This item has no CommandParameter, so the check-mark pass below never checks it and
            // the command receives no preselected folder.
            MenuItem chooseDirectoryItem = new MenuItem();
            chooseDirectoryItem.Name = String.Format("mnuSubjectWorkspace{0}", uiControlIndexForXamlConventionCompliance++);
            chooseDirectoryItem.Header = tr("cpsproi18n_main__choose_subjects_work");
            chooseDirectoryItem.Style = (System.Windows.Style)this.FindResource("MenuItem");
            chooseDirectoryItem.Command = CPSProUI.Commands.Subjects.Subject.ChooseSubjectsDirectory;
            chooseDirectoryItem.HorizontalContentAlignment = HorizontalAlignment.Left;
            chooseDirectoryItem.VerticalContentAlignment = VerticalAlignment.Center;
            this.SubjectsWorkspaceItems.Add(chooseDirectoryItem);

            // Check marks are refreshed after every rebuild, because new MenuItem objects start
            // unchecked.
            this.InvalidateSubjectWorkspaceMenuItems();
        }

        /// <summary>
        /// Marks the recent-folder item that matches the current profile's subjects directory. Both
        /// sides go through NormalizePath, so case and trailing separators do not matter;
        /// separators and items without a string CommandParameter are left alone.
        /// </summary>
        public void InvalidateSubjectWorkspaceMenuItems()
        {
            // The current directory is resolved through the current profile's config each time, so
            // calling this after the subjects directory changes updates the check marks without
            // rebuilding the menu.
            string currentSubjectsDir = NormalizePath(CPSCore.CPS.Subject.GetSubjectsDirectory(_serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, (Prinonia.Core.Config.IReadOnlyConfig)_profileManager.CurrentProfile.Config));
            foreach (Control item in this.SubjectsWorkspaceItems)
            {
                MenuItem mItem = item as MenuItem;
                if (mItem != null && mItem.CommandParameter is string)
                {
                    string itemDirectory = (string)mItem.CommandParameter;
                    mItem.IsChecked = (currentSubjectsDir == NormalizePath(itemDirectory));
                }
            }
        }

        public bool ShowMenu
        {
            get { return (bool)GetValue(ShowMenuProperty); }
            set { SetValue(ShowMenuProperty, value); }
        }
        /// <summary>
        /// Defaults to true; every change runs OnShowMenuChanged, which applies the new value to
        /// the top-level menus directly in code.
        /// </summary>
        public static DependencyProperty ShowMenuProperty = DependencyProperty.Register("ShowMenu", typeof(bool), typeof(Main), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowMenuChanged)));

        /// <summary>
        /// Enables or disables the File, View, Subjects, Templates and Analysis menus and the Tools
        /// Preferences item together; only the first five are also dimmed to half opacity, while
        /// Preferences changes only its IsEnabled state.
        /// </summary>
        private static void OnShowMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Main instance = (Main)d;
            bool enabled = ((bool)e.NewValue);

            instance.mnuitemFile.IsEnabled = enabled;
            instance.mnuitemView.IsEnabled = enabled;
            instance.mnuitemSubjects.IsEnabled = enabled;
            instance.mnuitemTemplates.IsEnabled = enabled;
            instance.mnuitemAnalysis.IsEnabled = enabled;
            instance.mnuitemTools_Preferences.IsEnabled = enabled;

            if (enabled == true)
            {
                instance.mnuitemFile.Opacity = 1;
                instance.mnuitemView.Opacity = 1;
                instance.mnuitemSubjects.Opacity = 1;
                instance.mnuitemTemplates.Opacity = 1;
                instance.mnuitemAnalysis.Opacity = 1;
            }
            if (enabled == false)
            {
                instance.mnuitemFile.Opacity = 0.50;
                instance.mnuitemView.Opacity = 0.50;
                instance.mnuitemSubjects.Opacity = 0.50;
                instance.mnuitemTemplates.Opacity = 0.50;
                instance.mnuitemAnalysis.Opacity = 0.50;
            }
        }

        /// <summary>
        /// Set once in the constructor and exposed so XAML bindings on this page can reach the
        /// recording device provider.
        /// </summary>
        public RecordingDeviceProvider RecordingDeviceProvider
        {
            get;
            private set;
        }

        /// <summary>
        /// Backing collection for the Subjects workspace menu; PopulateSubjectsWorkspaceItems is
        /// the only code here that changes its contents.
        /// </summary>
        public ObservableCollection<Control> SubjectsWorkspaceItems
        {
            get;
            private set;
        }

        public bool ShowToolbar
        {
            get { return (bool)GetValue(ShowToolbarProperty); }
            set { SetValue(ShowToolbarProperty, value); }
        }
        /// <summary>
        /// Defaults to true and registers OnShowToolbarChanged as its change callback.
        /// </summary>
        public static DependencyProperty ShowToolbarProperty = DependencyProperty.Register("ShowToolbar", typeof(bool), typeof(Main), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowToolbarChanged)));


        private static void OnShowToolbarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Main instance = (Main)d;
        }

        public bool ShowStatusBar
        {
            get { return (bool)GetValue(ShowStatusBarProperty); }
            set { SetValue(ShowStatusBarProperty, value); }
        }
        /// <summary>
        /// Defaults to true and has no change callback, so any effect of changing it comes from
        /// bindings.
        /// </summary>
        public static DependencyProperty ShowStatusBarProperty = DependencyProperty.Register("ShowStatusBar", typeof(bool), typeof(Main), new PropertyMetadata(true));

        /// <summary>
        /// Resets IsEnabled on the toolbar controls; every SetToolbarFor* method calls it before
        /// HideAllToolbarButtons so no button from the previous mode stays usable.
        /// </summary>
        public void DisableAllToolbarButtons()
        {
            toolbarBold.IsEnabled = false;
            toolbarItalic.IsEnabled = false;
            toolbarUnderline.IsEnabled = false;
            toolbarFontSize.IsEnabled = false;
            toolbarFontColor.IsEnabled = false;
            toolbarPlay.IsEnabled = false;
            toolbarEdit.IsEnabled = false;
            toolbarClip.IsEnabled = false;
            toolbarIgnore.IsEnabled = false;
            toolbarInterpolate.IsEnabled = false;
            toolbarMove.IsEnabled = false;
            toolbarReset.IsEnabled = false;
            toolbarToggleGridlines.IsEnabled = false;
            toolbarZoomIn.IsEnabled = false;
            toolbarZoomOut.IsEnabled = false;
            toolbarPanLeft.IsEnabled = false;
            toolbarPanRight.IsEnabled = false;
            toolbarPanPreviousQuestion.IsEnabled = false;
            toolbarPanNextQuestion.IsEnabled = false;
            toolbarMeasurementsWindow.IsEnabled = false;
            toolbarLaunchPREVIEW.IsEnabled = false;
            toolbarShowNumericalScoring.IsEnabled = false;
            toolbarSortListBy.IsEnabled = false;
            toolbarAscendDecend.IsEnabled = false;
            toolbarFilterList.IsEnabled = false;
        }
        /// <summary>
        /// Uses Hidden rather than Collapsed, so the buttons keep their layout space and the
        /// toolbar's size does not shift between modes; hiding theDynamicToolbar here means the
        /// whole bar stays hidden until a SetToolbarFor* method shows it again.
        /// </summary>
        public void HideAllToolbarButtons()
        {
            toolbarBold.Visibility = Visibility.Hidden;
            toolbarItalic.Visibility = Visibility.Hidden;
            toolbarUnderline.Visibility = Visibility.Hidden;
            toolbarFontSize.Visibility = Visibility.Hidden;
            toolbarFontColor.Visibility = Visibility.Hidden;
            toolbarPlay.Visibility = Visibility.Hidden;
            toolbarEdit.Visibility = Visibility.Hidden;
            toolbarClip.Visibility = Visibility.Hidden;
            toolbarIgnore.Visibility = Visibility.Hidden;
            toolbarShowMeasurements.Visibility = Visibility.Hidden;
            toolbarInterpolate.Visibility = Visibility.Hidden;
            toolbarMeasurementsWindow.Visibility = Visibility.Hidden;
            toolbarMove.Visibility = Visibility.Hidden;
            toolbarReset.Visibility = Visibility.Hidden;
            toolbarToggleGridlines.Visibility = Visibility.Hidden;
            toolbarZoomIn.Visibility = Visibility.Hidden;
            toolbarZoomOut.Visibility = Visibility.Hidden;
            toolbarPanLeft.Visibility = Visibility.Hidden;
            toolbarPanRight.Visibility = Visibility.Hidden;
            toolbarPanPreviousQuestion.Visibility = Visibility.Hidden;
            toolbarPanNextQuestion.Visibility = Visibility.Hidden;
            toolbarLaunchPREVIEW.Visibility = Visibility.Hidden;
            toolbarShowNumericalScoring.Visibility = Visibility.Hidden;
            stackFilter.Visibility = Visibility.Hidden;
            stackSort.Visibility = Visibility.Hidden;
            toolbarSortListBy.Visibility = Visibility.Hidden;
            toolbarAscendDecend.Visibility = Visibility.Hidden;
            toolbarFilterList.Visibility = Visibility.Hidden;

            theDynamicToolbar.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Text-editing mode: only the bold, italic, underline, font size and font color controls
        /// are enabled and shown, and their clicks are forwarded to Global.
        /// </summary>
        public void SetToolbarForRichText()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarBold.IsEnabled = true;
            toolbarItalic.IsEnabled = true;
            toolbarUnderline.IsEnabled = true;
            toolbarFontSize.IsEnabled = true;
            toolbarFontColor.IsEnabled = true;

            toolbarBold.Visibility = Visibility.Visible;
            toolbarItalic.Visibility = Visibility.Visible;
            toolbarUnderline.Visibility = Visibility.Visible;
            toolbarFontSize.Visibility = Visibility.Visible;
            toolbarFontColor.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows only the Edit button after the full reset.
        /// </summary>
        public void SetToolbarForEdit()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarEdit.IsEnabled = true;
            toolbarEdit.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows only the Play button, whose click opens the run chart through NavigationManager.
        /// </summary>
        public void SetToolbarForPlay()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarPlay.IsEnabled = true;
            toolbarPlay.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        public void SetToolbarForPlayAndEdit()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarPlay.IsEnabled = true;
            toolbarPlay.Visibility = Visibility.Visible;
            toolbarEdit.IsEnabled = true;
            toolbarEdit.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Read-only chart mode: grid toggle, zoom, reset, panning, question stepping and Play are
        /// offered, but none of the editing tools.
        /// </summary>
        public void SetToolbarForChartView()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();
            toolbarToggleGridlines.IsEnabled = true;
            toolbarZoomIn.IsEnabled = true;
            toolbarZoomOut.IsEnabled = true;
            toolbarReset.IsEnabled = true;
            toolbarPanLeft.IsEnabled = true;
            toolbarPanRight.IsEnabled = true;
            toolbarPanPreviousQuestion.IsEnabled = true;
            toolbarPanNextQuestion.IsEnabled = true;
            toolbarPlay.IsEnabled = true;
            toolbarToggleGridlines.Visibility = Visibility.Visible;
            toolbarZoomIn.Visibility = Visibility.Visible;
            toolbarZoomOut.Visibility = Visibility.Visible;
            toolbarReset.Visibility = Visibility.Visible;
            toolbarPanLeft.Visibility = Visibility.Visible;
            toolbarPanRight.Visibility = Visibility.Visible;
            toolbarPanPreviousQuestion.Visibility = Visibility.Visible;
            toolbarPanNextQuestion.Visibility = Visibility.Visible;
            toolbarPlay.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;

        }
        /// <summary>
        /// Chart editing mode: the chart view tools plus interpolate, move, ignore, clip,
        /// measurements and numerical scoring.
        /// </summary>
        public void SetToolbarForChartEdit()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarToggleGridlines.IsEnabled = true;
            toolbarZoomIn.IsEnabled = true;
            toolbarZoomOut.IsEnabled = true;
            toolbarReset.IsEnabled = true;
            toolbarPanLeft.IsEnabled = true;
            toolbarPanRight.IsEnabled = true;
            toolbarPanPreviousQuestion.IsEnabled = true;
            toolbarPanNextQuestion.IsEnabled = true;
            toolbarInterpolate.IsEnabled = true;
            toolbarMove.IsEnabled = true;
            toolbarIgnore.IsEnabled = true;
            toolbarClip.IsEnabled = true;
            toolbarMeasurementsWindow.IsEnabled = true;
            // The PREVIEW launcher is offered only when its executable is found; otherwise it
            // keeps the disabled and hidden state from the reset above.
            if (pREVIEW.ExeExists())
            {
                toolbarLaunchPREVIEW.IsEnabled = true;
                toolbarLaunchPREVIEW.Visibility = Visibility.Visible;
            }
            toolbarShowNumericalScoring.IsEnabled = true;
            toolbarPlay.IsEnabled = true;

            toolbarToggleGridlines.Visibility = Visibility.Visible;
            toolbarZoomIn.Visibility = Visibility.Visible;
            toolbarZoomOut.Visibility = Visibility.Visible;
            toolbarReset.Visibility = Visibility.Visible;
            toolbarPanLeft.Visibility = Visibility.Visible;
            toolbarPanRight.Visibility = Visibility.Visible;
            toolbarPanPreviousQuestion.Visibility = Visibility.Visible;
            toolbarPanNextQuestion.Visibility = Visibility.Visible;
            // toolbarShowMeasurements is only made visible here; its IsEnabled state is not
            // changed by any of the SetToolbarFor* methods.
            toolbarShowMeasurements.Visibility = Visibility.Visible;
            toolbarInterpolate.Visibility = Visibility.Visible;
            toolbarMove.Visibility = Visibility.Visible;
            toolbarIgnore.Visibility = Visibility.Visible;
            toolbarClip.Visibility = Visibility.Visible;
            toolbarMeasurementsWindow.Visibility = Visibility.Visible;
            toolbarShowNumericalScoring.Visibility = Visibility.Visible;
            toolbarPlay.Visibility = Visibility.Visible;
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Subject list mode: shows the sort field, sort direction and filter controls, restores
        /// their state from the saved settings and re-sorts the list. The current content page must
        /// be a SubjectListControl, because the cast at the end throws otherwise.
        /// </summary>
        public void SetToolbarForSubjectList()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarSortListBy.IsEnabled = true;
            toolbarSortListBy.Visibility = Visibility.Visible;
            toolbarAscendDecend.IsEnabled = true;
            toolbarAscendDecend.Visibility = Visibility.Visible;
            toolbarFilterList.IsEnabled = true;
            toolbarFilterList.Visibility = Visibility.Visible;
            stackFilter.Visibility = Visibility.Visible;
            stackSort.Visibility = Visibility.Visible;

            // Set the toggle state of the sort button based on the user settings
            bool isAscending = LocalApplicationSettingsProvider.Instance.SubjectListSortAscending == true;
            // The direction is stored in the button's Tag, which toolbarAscendDecend_Click reads
            // to decide which way to toggle; this method therefore has to run before the direction
            // button is clicked.
            ListSortDirection direction = isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            toolbarAscendDecend.Tag = direction;
            AscendingArrow.Visibility = isAscending ? Visibility.Visible : Visibility.Collapsed;
            DescendingArrow.Visibility = isAscending ? Visibility.Collapsed : Visibility.Visible;

            // Clear the filter box
            toolbarFilterList.Text = "";

            // Set the combobox selected item based on the user settings
            string sortCriteria = LocalApplicationSettingsProvider.Instance.SubjectListSortCriteria;
            // The saved key, such as "LAST_NAME", is turned into its translated label because the
            // combo box items are matched by their displayed text, ignoring case.
            string selectedItemText = MapSortCriteriaToLabel(sortCriteria);
            foreach (object item in toolbarSortListBy.Items)
            {
                if (item is ComboBoxItem)
                {
                    if (string.Compare(((ComboBoxItem)item).Content.ToString(), selectedItemText, true) == 0)
                    {
                        // Changing the selection here can raise
                        // toolbarSortListBy_SelectionChanged, which writes the mapped key back to
                        // the settings and sorts; the explicit Sort below runs in every case,
                        // including when no item matches and the selection is left as it was.
                        toolbarSortListBy.SelectedItem = item;
                        break;
                    }
                }
            }

            ((SubjectListControl)NavigationManager.CurrentContentPage).Sort(sortCriteria, direction);
            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows only the numerical scoring button after the full reset.
        /// </summary>
        public void SetToolbarForNumericalScoring()
        {
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            toolbarShowNumericalScoring.IsEnabled = true;
            toolbarShowNumericalScoring.Visibility = Visibility.Visible;

            theDynamicToolbar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Disables the whole content area; the null check covers calls made before
        /// InitializeComponent has assigned theMainContentGrid.
        /// </summary>
        public void DisableContent()
        {
            if (theMainContentGrid != null)
            {
                theMainContentGrid.IsEnabled = false;
            }
        }
        /// <summary>
        /// Counterpart of DisableContent with the same null guard.
        /// </summary>
        public void EnableContent()
        {
            if (theMainContentGrid != null)
            {
                theMainContentGrid.IsEnabled = true;
            }
        }

        /// <summary>
        /// Implementation of the 'Access.Menu.File.Exit' click event.
        /// </summary>
        /// <param name="sender">Relevant control.</param>
        /// <param name="e">RoutedEventArgs child.</param>
        private void mnuitemFile_Exit_Click(object sender, RoutedEventArgs e)
        {
            // The page closes its host only when it sits directly inside a Window; in any other
            // host this menu item does nothing.
            if (this.Parent is Window)
            {
                (this.Parent as Window).Close();
            }
        }

        /// <summary>
        /// Implementation of the 'Access.Menu.Tools.Preferences' click event.
        /// </summary>
        /// <param name="sender">Relevant control.</param>
        /// <param name="e">RoutedEventArgs child.</param>
        private void mnuitemTools_Preferences_Click(object sender, RoutedEventArgs e)
        {
            // The completion handlers are attached only if NavigationManager actually returned a
            // dialog.
            PreferencesDialog aDialog = NavigationManager.ShowPreferencesDialog();
            if (aDialog != null)
            {
                // Both handlers detach both events when either fires, so each opening of the
                // dialog leaves no subscriptions behind on it.
                aDialog.CompleteAccept += thePrefDialog_CompleteAccept;
                aDialog.CompleteCancel += thePrefDialog_CompleteCancel;
            }
        }
        private void thePrefDialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // Only an exact PreferencesDialog sender is handled; a subclass or other sender is
            // ignored and its subscriptions are left in place.
            if (sender == null || sender.GetType() != typeof(PreferencesDialog))
            {
                return;
            }
            PreferencesDialog theDialog = (PreferencesDialog)sender;
            if (theDialog != null)
            {
                theDialog.CompleteAccept -= thePrefDialog_CompleteAccept;
                theDialog.CompleteCancel -= thePrefDialog_CompleteCancel;
            }
        }
        private void thePrefDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (sender == null || sender.GetType() != typeof(PreferencesDialog))
            {
                return;
            }
            PreferencesDialog theDialog = (PreferencesDialog)sender;
            if (theDialog != null)
            {
                theDialog.CompleteAccept -= thePrefDialog_CompleteAccept;
                theDialog.CompleteCancel -= thePrefDialog_CompleteCancel;
                
                // Accepting Preferences applies the new settings right away: the content margin is
                // rebuilt from Global.PreferedDesktopMatBorder, the same value Page_Loaded uses.
                theContentSectionGrid.Margin = new Thickness(Global.PreferedDesktopMatBorder);

                // Reset the question stage colors using user preferences
                UIContext.CurrentContext.QuestionStageManager?.LoadSettingFromConfig();

                // Scoring markers are redrawn only when a subject chart is the current page; other
                // pages pick up the new settings when they next draw.
                SubjectChartControl subjectChartControl = NavigationManager.CurrentContentPage as SubjectChartControl;
                if (subjectChartControl != null)
                {
                    subjectChartControl.RefreshScoringMarkers();
                }
            }
        }
        private void toolbarBold_Click(object sender, RoutedEventArgs e)
        {
            Global.Bold();
        }
        private void toolbarItalic_Click(object sender, RoutedEventArgs e)
        {
            Global.Italic();
        }
        private void toolbarUnderline_Click(object sender, RoutedEventArgs e)
        {
            Global.Underline();
        }
        private void toolbarFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box item's content text, for example "12", is passed on unchanged;
            // Global.FontSize interprets it.
            Global.FontSize(((ComboBoxItem)toolbarFontSize.SelectedItem).Content.ToString());
        }
        private void toolbarFontColor_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            Global.FontColor(toolbarFontColor.SelectedColor);
        }
        private void toolbarEdit_Click(object sender, RoutedEventArgs e)
        {
        }
        private void toolbarStop_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Play always opens the run chart through NavigationManager, whichever toolbar mode
        /// enabled it.
        /// </summary>
        private void toolbarPlay_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowRunChart();
        }
        private void toolbarFastBack_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the start of the chart by setting its offset to zero; nothing happens
            // unless a ChartControl has focus according to Global.
            if (Global.FocusedElement is ChartControl)
            {
                (Global.FocusedElement as ChartControl).SetOffset(0.0);
            }
        }
        private void toolbarFastForward_Click(object sender, RoutedEventArgs e)
        {
            if (Global.FocusedElement is ChartControl)
            {
                ChartControl chartControl = Global.FocusedElement as ChartControl;
                // Jumps to the end by asking the chart to scroll its last point into view; only
                // channel 0 is used to find that point.
                var channel = chartControl.GetChannel(0);
                int pointLastIndex = channel.Points.Count - 1;
                chartControl.RequestScrollIntoView(channel.Points[pointLastIndex]);
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Examiner details are recorded before the configuration handler is attached, so the
            // first values are captured even if the configuration never changes.
            RecordExaminerNameUnderAppRunInfo();

            // Profile changes arrive through the weak event mechanism and land in
            // WeakEventNotification; TryDetachEvent in Main_Unloaded is the matching call.
            _profileManager.CurrentProfileChangedNotifier.TryAttachEvent(UserProfileManager.CurrentProfileChangedEvent, this);

            ActiveConfigProvider.Instance.PropertyChanged += ActiveConfigurationChangedHandler;

            // The toolbar starts disabled and hidden; content pages call a SetToolbarFor* method
            // to show their own set.
            DisableAllToolbarButtons();
            HideAllToolbarButtons();

            IConfigNode recentlyUsedFoldersNode = ((IConfigNode)_profileManager.CurrentProfile.Config).GetNode("recently-used-folders");
            if (recentlyUsedFoldersNode != null)
            {
                // Subscribing before the first population means later edits to the recent-folder
                // list rebuild the menu automatically; with no node there is nothing to subscribe
                // to, but the menu is still built.
                recentlyUsedFoldersNode.NodeMutationEvent += PopulateSubjectsWorkspaceItems;
            }
            PopulateSubjectsWorkspaceItems(recentlyUsedFoldersNode, null);

            // Applies the preferred border margin at load; thePrefDialog_CompleteAccept reapplies
            // it when Preferences are accepted.
            theContentSectionGrid.Margin = new Thickness( Global.PreferedDesktopMatBorder);

            Window win = this.Parent as Window;
            if (win != null) 
            {
                // The handler is attached and then called once by hand, so the maximize/restore
                // glyph is correct from the start rather than only after the first state change.
                win.StateChanged += new EventHandler(w_StateChanged);
                w_StateChanged(win, EventArgs.Empty);
                // Only done when the page is hosted directly in a Window, as is everything else in
                // this block.
                Global.ChangeToWindowFont(mnuMainMenu);
            }
        }
        private void Main_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the two subscriptions made in Page_Loaded that point at long-lived objects:
            // the weak profile event and the configuration's PropertyChanged.
            _profileManager.CurrentProfileChangedNotifier.TryDetachEvent(UserProfileManager.CurrentProfileChangedEvent, this);

            ActiveConfigProvider.Instance.PropertyChanged -= ActiveConfigurationChangedHandler;
        }
        private void ActiveConfigurationChangedHandler(object source, EventArgs e)
        {
            RecordExaminerNameUnderAppRunInfo();
        }
        /// <summary>
        /// Called from WeakEventNotification with the event's RealSource; it only writes a line to
        /// the console.
        /// </summary>
        private void ActiveUserProfileChangedHandler(object oldProfile)
        {
            Console.WriteLine("[MAIN] --> Notified that the current User Profile has changed..");
        }
        private void theMain_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Log.Debug("Key", "Main KeyUp");
        }
        /// <summary>
        /// Custom title bar behaviour: a single click starts dragging the window, and a double
        /// click toggles between maximized and normal.
        /// </summary>
        private void mnuMainMenu_TitleMouseButtonHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                (this.Parent as Window).DragMove();
            }
            else
            {
                Window win = this.Parent as Window;
                if (win != null)
                {
                    switch (win.WindowState)
                    {
                        // Normal maximizes; any other state, including Maximized, returns to
                        // Normal, and the event is marked handled so the click goes no further.
                        case WindowState.Normal:
                            win.WindowState = WindowState.Maximized;
                            e.Handled = true;
                            break;
                        default:
                            win.WindowState = WindowState.Normal;
                            e.Handled = true;
                            break;
                    }
                }
            }
        }
        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing errors are swallowed, so a failed close leaves the window open without any
            // message.
            try
            {
                (this.Parent as Window).Close();
            }
            catch { }
        }
        private void btnMainMenuMinimize_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggles between Normal and Maximized; any state other than Normal counts as maximized
        /// and goes back to Normal.
        /// </summary>
        private void btnMainMenuMaximize_Click(object sender, RoutedEventArgs e)
        {
            Window win = (this.Parent as Window);
            if (win.WindowState == WindowState.Normal)
            {
                win.WindowState = WindowState.Maximized;
            }
            else
            {
                win.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Turns a saved sort key into the translated label shown in the sort combo box, ignoring
        /// case; an unknown key gives an empty string, which SetToolbarForSubjectList then tries to
        /// match against the items.
        /// </summary>
        private string MapSortCriteriaToLabel(string sortCriteria)
        {
            if (string.Compare(sortCriteria, "ID", true) == 0)
            {
                return tr("cpsproi18n_main__toolbar_sort_by_id");
            }
            if (string.Compare(sortCriteria, "FIRST_NAME", true) == 0)
            {
                return tr("cpsproi18n_main__toolbar_sort_by_first_name");
            }
            if (string.Compare(sortCriteria, "LAST_NAME", true) == 0)
            {
                return tr("cpsproi18n_main__toolbar_sort_by_last_name");
            }
            if (string.Compare(sortCriteria, "CREATED_DATE", true) == 0)
            {
                return tr("cpsproi18n_main__toolbar_sort_by_created_date");
            }
            if (string.Compare(sortCriteria, "MODIFIED_DATE", true) == 0)
            {
                return tr("cpsproi18n_main__toolbar_sort_by_modified_date");
            }
            return "";
        }
        /// <summary>
        /// Inverse of MapSortCriteriaToLabel: compares the displayed label against each translated
        /// label, ignoring case, and returns the fixed key; an unmatched label gives an empty
        /// string.
        /// </summary>
        private string MapLabelToSortCriteria(string translatedLabel)
        {
            if (string.Compare(translatedLabel, tr("cpsproi18n_main__toolbar_sort_by_id"), true) == 0)
            {
                return "ID";
            }
            if (string.Compare(translatedLabel, tr("cpsproi18n_main__toolbar_sort_by_first_name"), true) == 0)
            {
                return "FIRST_NAME";
            }
            if (string.Compare(translatedLabel, tr("cpsproi18n_main__toolbar_sort_by_last_name"), true) == 0)
            {
                return "LAST_NAME";
            }
            if (string.Compare(translatedLabel, tr("cpsproi18n_main__toolbar_sort_by_created_date"), true) == 0)
            {
                return "CREATED_DATE";
            }
            if (string.Compare(translatedLabel, tr("cpsproi18n_main__toolbar_sort_by_modified_date"), true) == 0)
            {
                return "MODIFIED_DATE";
            }
            return "";
        }

        /// <summary>
        /// Saves the chosen key before sorting so the choice survives navigation; the direction is
        /// reread from the settings, not from the button's Tag.
        /// </summary>
        private void toolbarSortListBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NavigationManager.CurrentContentIsSubjectList)
            {
                string sortCriteria = "";
                if (toolbarSortListBy.SelectedItem != null && toolbarSortListBy.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem SelectedItem = (ComboBoxItem)toolbarSortListBy.SelectedItem;
                    sortCriteria = MapLabelToSortCriteria(SelectedItem.Content.ToString());
                }
                // With no ComboBoxItem selected, or an unrecognised label, an empty key is saved
                // and passed to Sort.
                LocalApplicationSettingsProvider.Instance.SubjectListSortCriteria = sortCriteria;

                ListSortDirection direction = LocalApplicationSettingsProvider.Instance.SubjectListSortAscending == true ? ListSortDirection.Ascending : ListSortDirection.Descending;

                ((SubjectListControl)NavigationManager.CurrentContentPage).Sort(sortCriteria, direction);
            }
        }
        /// <summary>
        /// Flips the sort direction: the saved setting, the Tag and the arrow icons change
        /// together, then the list is re-sorted with the saved key. The Tag must already hold a
        /// ListSortDirection, which SetToolbarForSubjectList sets.
        /// </summary>
        private void toolbarAscendDecend_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationManager.CurrentContentIsSubjectList)
            {
                // This is a toggle.  Change the tag of the button to teh proper value.
                if (((ListSortDirection)toolbarAscendDecend.Tag) == ListSortDirection.Ascending)
                {
                    LocalApplicationSettingsProvider.Instance.SubjectListSortAscending = false;
                    toolbarAscendDecend.Tag = ListSortDirection.Descending;
                    AscendingArrow.Visibility = Visibility.Hidden;
                    DescendingArrow.Visibility = Visibility.Visible;
                }
                else
                {
                    LocalApplicationSettingsProvider.Instance.SubjectListSortAscending = true;
                    toolbarAscendDecend.Tag = ListSortDirection.Ascending;
                    AscendingArrow.Visibility = Visibility.Visible;
                    DescendingArrow.Visibility = Visibility.Hidden;
                }

                string sortCriteria = LocalApplicationSettingsProvider.Instance.SubjectListSortCriteria;
                ListSortDirection direction = LocalApplicationSettingsProvider.Instance.SubjectListSortAscending == true ? ListSortDirection.Ascending : ListSortDirection.Descending;

                ((SubjectListControl)NavigationManager.CurrentContentPage).Sort(sortCriteria, direction);
            }
        }
        /// <summary>
        /// Filtering runs on every keystroke; an empty box removes the filter, and any other text
        /// is passed to the list as typed.
        /// </summary>
        private void toolbarFilterList_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (NavigationManager.CurrentContentIsSubjectList)
            {
                if (toolbarFilterList.Text == null || toolbarFilterList.Text == "")
                {
                    ((SubjectListControl)NavigationManager.CurrentContentPage).RemoveFilterList();
                }
                else
                {
                    ((SubjectListControl)NavigationManager.CurrentContentPage).FilterList(toolbarFilterList.Text);
                }
            }
        }
        /// <summary>
        /// Starts continuous panning to the left that speeds up while the button is held; any timer
        /// left from an earlier press is stopped first so two timers never pan at once.
        /// </summary>
        private void toolbarPanLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tmrPanning != null)
            {
                tmrPanning.Stop();
            }

            // Fallback step used when no chart has focus or its exam span is empty or reversed.
            double initialSpeed = -2.5;

            if( Global.FocusedElement is ChartControl )
            {
                ChartControl chartControl = (Global.FocusedElement as ChartControl);
                if( chartControl.Model != null )
                {
                    if (chartControl.Model.ExamEnd > chartControl.Model.ExamStart)
                    {
                        // The step scales with the exam length so long exams pan faster: a
                        // 600-second exam gives 600 × 0.005 = 3.0, negated to -3.0 for the left
                        // direction.
                        initialSpeed = (chartControl.Model.ExamEnd - chartControl.Model.ExamStart).TotalSeconds * 0.005 * -1;
                    }
                }
            }

            this.speed = initialSpeed;
            this.accel = 1.10;        // 10% Acceleration per 100ms Tick
            // Ticks every 100 ms on the current dispatcher at Input priority; HandlePanning does
            // the actual panning on each tick.
            this.tmrPanning = new DispatcherTimer(TimeSpan.FromMilliseconds(100.0), DispatcherPriority.Input, HandlePanning, Dispatcher.CurrentDispatcher);
            this.tmrPanning.Start();
        }
        /// <summary>
        /// Mirror of toolbarPanLeft_MouseDown with a positive step; both share tmrPanning, speed
        /// and accel, so pressing one stops the other.
        /// </summary>
        private void toolbarPanRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tmrPanning != null)
            {
                tmrPanning.Stop();
            }

            double initialSpeed = 2.5;

            if( Global.FocusedElement is ChartControl )
            {
                ChartControl chartControl = (Global.FocusedElement as ChartControl);
                if( chartControl.Model != null )
                {
                    if (chartControl.Model.ExamEnd > chartControl.Model.ExamStart)
                    {
                        // Same span-based step as panning left, without the sign change: a
                        // 600-second exam gives +3.0.
                        initialSpeed = (chartControl.Model.ExamEnd - chartControl.Model.ExamStart).TotalSeconds * 0.005;
                    }
                }
            }

            this.speed = initialSpeed;
            this.accel = 1.10;        // 10% Acceleration per 100ms Tick
            this.tmrPanning = new DispatcherTimer(TimeSpan.FromMilliseconds(100.0), DispatcherPriority.Input, HandlePanning, Dispatcher.CurrentDispatcher);
            this.tmrPanning.Start();
        }

        /// <summary>
        /// Each tick multiplies the step by accel and pans by its integer part. From 3.0 the first
        /// ticks pan 3, 3, 3, 4, then after ten ticks about 7.78 gives 7; from the -2.5 fallback
        /// the first tick gives -2.75 and pans -2, since the cast truncates toward zero.
        /// </summary>
        private void HandlePanning(object sender, EventArgs e)
        {
            // The timer keeps ticking when focus moves away from a chart, but nothing is panned
            // and the speed does not grow until a chart has focus again.
            if (Global.FocusedElement is ChartControl)
            {
                ChartControl chartControl = Global.FocusedElement as ChartControl;
                this.speed = this.speed * this.accel;
                chartControl.Pan((int)this.speed);
            }
        }

        /// <summary>
        /// Shared mouse-up handler for both pan buttons; stopping and clearing the timer ends
        /// panning, and the next press starts again from the initial speed.
        /// </summary>
        private void toolbarPanLeftRight_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.tmrPanning != null)
            {
                this.tmrPanning.Stop();
            }
            this.tmrPanning = null;
        }
        /// <summary>
        /// Mimics a window icon: a single click opens the system menu for the host window, and a
        /// double click closes it.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window win = this.Parent as Window;
            if (e.ClickCount == 1)
            {
                CPSWindowing.ShowSystemMenu(win);
            }
            else
            {
                win.Close();
            }
        }
        private void mnuitemHelp_AboutCPS_Click(object sender, RoutedEventArgs e)
        {
            // Holding Ctrl while choosing About runs a UI reset and garbage collection instead of
            // showing the About box.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ResetUIAndForceGCCollect();
            }
            else
            {
                NavigationManager.ShowAboutBox();
            }
        }

        /// <summary>
        /// Clears the active subject, calls NavigationManager.Navigate several times and then
        /// forces a full garbage collection.
        /// </summary>
        private void ResetUIAndForceGCCollect()
        {
            Providers.SubjectProvider.ActiveSubject = null;
            NavigationManager.Navigate();
            NavigationManager.Navigate();
            NavigationManager.Navigate();
            NavigationManager.Navigate();
            NavigationManager.Navigate();
            GC.Collect();
        }

        private void mnuitemTemplates_Reports_Click(object sender, RoutedEventArgs e)
        {
            OpenReportTemplateWindow win = new OpenReportTemplateWindow();
            // The editor opens only when the dialog returns true; an accepted dialog with no
            // template selected opens the editor with an empty TemplateFile.
            if (win.ShowDialog().Value)
            {
                string selTemplate = string.Empty;
                if (win.SelectedTemplate != null)
                {
                    selTemplate = win.SelectedTemplate.FileName;
                }

                // The editor is modeless and owned by the application's main window, so it stays
                // above that window.
                CPSProUI.Reporting.TemplateEditor c = new CPSProUI.Reporting.TemplateEditor() { TemplateFile = selTemplate, Owner = Application.Current.MainWindow };
                c.Show();
            }
        }

        private void mnuitemHelp_ExaminerReference_LinkItemClicked(object sender, RoutedEventArgs e)
        {
            // Each help document item carries its file name in Tag; the file is looked up in the
            // "Reference Documents" folder next to the assembly that contains App.
            MenuItem mnuItem = (e.Source as MenuItem);
            if (mnuItem != null)
            {
                string sourceFileName = mnuItem.Tag.ToString();
                string documentPath = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Reference Documents"), sourceFileName);
                if (File.Exists(documentPath))
                {
                    try
                    {
                        // UseShellExecute makes the operating system open the document with its
                        // associated program instead of trying to run it as an executable.
                        var proc1 = new System.Diagnostics.ProcessStartInfo(documentPath) { UseShellExecute = true };
                        System.Diagnostics.Process.Start(proc1);
                    }
                    catch (Exception)
                    {
                        // A launch failure shows the same "document not found" message as a
                        // missing file, with the file name passed to the translated text.
                        MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] {sourceFileName}), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] { sourceFileName }), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Same lookup and launch steps as the examiner reference handler; only the menu item that
        /// supplies the Tag differs.
        /// </summary>
        private void mnuitemHelp_DrugDictionaryClicked(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = (e.Source as MenuItem);
            if (mnuItem != null)
            {
                string sourceFileName = mnuItem.Tag.ToString();
                string documentPath = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Reference Documents"), sourceFileName);
                if (File.Exists(documentPath))
                {
                    try
                    {
                        var proc1 = new System.Diagnostics.ProcessStartInfo(documentPath) { UseShellExecute = true };
                        System.Diagnostics.Process.Start(proc1);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] { sourceFileName }), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] { sourceFileName }), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Same lookup and launch steps again, used for the online manual item.
        /// </summary>
        private void mnuitemHelp_OnlineManualClicked(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = (e.Source as MenuItem);
            if (mnuItem != null)
            {
                string sourceFileName = mnuItem.Tag.ToString();
                string documentPath = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Reference Documents"), sourceFileName);
                if (File.Exists(documentPath))
                {
                    try
                    {
                        var proc1 = new System.Diagnostics.ProcessStartInfo(documentPath) { UseShellExecute = true };
                        System.Diagnostics.Process.Start(proc1);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] { sourceFileName }), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(tr("cpsproi18n_main__help_examiner_reference_documentNotFound_message", new string[] { sourceFileName }), tr("cpsproi18n_main__help_examiner_reference_documentNotFound_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void mnuitemHelp_Support_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowSupportBox();
        }

        /// <summary>
        /// Asks for confirmation, then reports all files copied or errors based on
        /// RestoreTemplates' result; nothing is copied if the user does not answer Yes.
        /// </summary>
        private void mnuitemTemplates_Restore_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult confirmWindow = NavigationManager.ShowConfirmation(tr("cpsproi18n_restoretemplates_confirmationmessage"), tr("cpsproi18n_restoretemplates_confirmationmessage_title"));
            if (confirmWindow == MessageBoxResult.Yes)
            {
                if (RestoreTemplates() == true)
                {
                    NavigationManager.ShowInformation(tr("cpsproi18n_restoretemplates_finalstatus_success"), "");
                }
                else
                {
                    NavigationManager.ShowInformation(tr("cpsproi18n_restoretemplates_finalstatus_errors"), "");
                }
            }
        }

        /// <summary>
        /// Copies the shipped default templates into the user's Documents\Prinonia\CPS\templates
        /// folder, creating folders as needed. It returns false as soon as a required folder is
        /// missing or cannot be created, and otherwise reports whether every file was copied.
        /// </summary>
        private bool RestoreTemplates()
        {
            string commmonAppDataFolderSource = Path.Combine(Global.GetCommonAppDataDirectory(false), "default-content");
            if (Directory.Exists(commmonAppDataFolderSource) == false)
            {
                Log.LogError("Could not find the Prinonia Common Application Data folder.", new Exception("Prinonia common application data folder does not exist!"));
                return false;
            }

            // The personal folder is rooted at the user's documents folder; both it and its
            // templates subfolder are created if absent.
            string personalDocumentsDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Prinonia\\CPS");
            if (Directory.Exists(personalDocumentsDataFolder) == false)
            {
                Log.LogMessage("The Prinonia CPS directory was not found in the user's personal documents folder. Creating it..");
                try
                {
                    Directory.CreateDirectory(personalDocumentsDataFolder);
                }
                catch (Exception ex)
                {
                    Log.LogError("Could not create the personal CPS data folder in the user profile at: " + personalDocumentsDataFolder, ex);
                    return false;
                }
            }
            string personalDataTemplatesFolder = Path.Combine(personalDocumentsDataFolder, "templates");
            if (Directory.Exists(personalDataTemplatesFolder) == false)
            {
                Log.LogMessage("The templates directory was not found in the user's personal documents folder. Copying templates from CommonAppData folder..");
                try
                {
                    Directory.CreateDirectory(personalDataTemplatesFolder);
                }
                catch (Exception ex)
                {
                    Log.LogError("Could not create the personal templates folder for this user at: " + personalDataTemplatesFolder, ex);
                    return false;
                }
            }
            string sourceTemplatesFolderPath = Path.Combine(commmonAppDataFolderSource, "templates");
            int succesfulFilesCopied = 0;
            int totalFilesToCopy = 0;
            // Existing files with the same name are overwritten, while files that exist only in
            // the personal folder are kept.
            TryCopyFilesAndFoldersRecursively(sourceTemplatesFolderPath, personalDataTemplatesFolder, out succesfulFilesCopied, out totalFilesToCopy);
            Log.LogMessage(string.Format("Successfully copied {0} of {1} templates into the personal documents folder.", succesfulFilesCopied, totalFilesToCopy));
            // Success means the counts match: with 12 files found and 11 copied the result is
            // false; a source tree with no files gives 0 of 0, which counts as success.
            return totalFilesToCopy == succesfulFilesCopied;
        }

        /// <summary>
        /// Copies one folder level, then recurses into each subfolder, adding up per-file counts
        /// instead of stopping at the first error. A file that fails is logged and counted in
        /// filesToCopy but not in filesCopied.
        /// </summary>
        private bool TryCopyFilesAndFoldersRecursively(string sourcePath, string targetPath, out int filesCopied, out int filesToCopy)
        {
            filesCopied = 0;
            filesToCopy = 0;
            // copy all files in this folder first
            foreach (string fileName in Directory.EnumerateFiles(sourcePath))
            {
                filesToCopy += 1;
                try
                {
                    string destinationFilePath = Path.Combine(targetPath, Path.GetFileName(fileName));
                    // The destination is deleted first because File.Copy without the overwrite
                    // flag throws when the target already exists.
                    if (File.Exists(destinationFilePath))
                    {
                        File.Delete(destinationFilePath);
                    }
                    File.Copy(fileName, destinationFilePath);
                    filesCopied += 1;
                }
                catch (Exception ex)
                {
                    Log.LogError(string.Format("Error copying the \"{0}\" file to the personal documents folder.", fileName), ex);
                }
            }
            foreach (string folderName in Directory.EnumerateDirectories(sourcePath))
            {
                try
                {
                    string destinationSubFolderPath = Path.Combine(targetPath, Path.GetFileName(folderName));
                    if (Directory.Exists(destinationSubFolderPath) == false)
                    {
                        Directory.CreateDirectory(destinationSubFolderPath);
                    }
                    int subDirectoryFilesCopied = 0;
                    int subDirectoryFilesToCopy = 0;
                    // The recursive call's return value is not used; success is judged only from
                    // the summed counts.
                    TryCopyFilesAndFoldersRecursively(folderName, destinationSubFolderPath, out subDirectoryFilesCopied, out subDirectoryFilesToCopy);
                    filesCopied += subDirectoryFilesCopied;
                    filesToCopy += subDirectoryFilesToCopy;
                }
                catch (Exception ex)
                {
                    Log.LogError(string.Format("Error creating the \"{0}\" directory in the personal documents folder.", folderName), ex);
                }
            }
            return filesCopied == filesToCopy;
        }

        /// <summary>
        /// Fixed identifier by which the weak event system knows this page as a target.
        /// </summary>
        public System.IComparable TargetFriendlyID
        {
            get { return "MainPage"; }
        }
        /// <summary>
        /// Entry point for weak event callbacks; only the current-profile-changed event is acted
        /// on, and any other event name is ignored.
        /// </summary>
        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            if (eventName == UserProfileManager.CurrentProfileChangedEvent)
            {
                ActiveUserProfileChangedHandler(args.RealSource);
            }
        }


    }
}
