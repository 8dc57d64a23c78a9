/*
 * Shows one subject's profile beside a tab strip of that subject's charts and keeps the two in
 * step. Setting the Subject property rebuilds the biographical, additional-info and data-section
 * columns. A one-shot timer then starts an asynchronous chart load, and its completion fills the
 * tab control and hooks the chart list's ListChanged event, so charts added or removed later gain
 * or lose tabs on the UI thread. TabIsCollapsed switches between a profile view (short strip,
 * full-size picture, visible columns) and a chart view (tall strip, half-size picture, hidden
 * columns). Edits from the bio, additional-info and new-section dialogs are written into the
 * subject provider, the affected column is rebuilt and the model saved. Profile images come from a
 * file picker, a camera snapshot callback or an external editor watched through a temp file, and
 * Destroy undoes the event hookups and empties the columns.
 */
using CPSCore.CPS;
using CPSProUI.ChartController;
using CPSProUI.ChartController.Wpf;
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using NLog;
using Prinonia.Controls;
using Prinonia.Converters;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for SubjectChartControl.xaml
    /// </summary>
    public partial class SubjectChartControl : UserControl, IDisposable
    {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lock object taken by the chart-load completion handler while it detaches the old
        /// m_Charts list, swaps in the new one and hooks its ListChanged event, so those steps run
        /// as one unit.
        /// </summary>
        object m_ChartsMonitor = new object();

        #region TabIsCollapsed Dependency Property

        /// <summary>
        /// Defaults to true, so a new control starts in the profile view. OnTabIsCollapsedChanged
        /// runs only when the value actually changes, so setting true again in UserControl_Loaded
        /// has no effect unless the value had been set to false before load.
        /// </summary>
        public static DependencyProperty TabIsCollapsedProperty = DependencyProperty.Register("TabIsCollapsed", typeof(bool), typeof(SubjectChartControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnTabIsCollapsedChanged));

        #endregion


        #region Subject Dependency Property

        /// <summary>
        /// Every change, including a change to null, runs OnSubjectChanged. That method clears all
        /// columns first, and only for a non-null subject rebuilds them and schedules chart
        /// loading.
        /// </summary>
        public static DependencyProperty SubjectProperty = DependencyProperty.Register("Subject", typeof(SubjectProvider), typeof(SubjectChartControl), new PropertyMetadata(null, OnSubjectChanged));

        #endregion

        /// <summary>
        /// Lets LoadChartsAsyncCompleteHandler queue AddChartTab on the tab control's dispatcher
        /// with the chart passed as the single argument.
        /// </summary>
        private delegate void AddChartTabDelegate(Chart chart);   //Callback for asynchronously adding tabs!
        private delegate void RemoveChartTabDelegate(Chart chart);
        private delegate void SetlblHasItemsDelegate();

        /// <summary>
        /// Kept so that RemoveNewSectionButton can lift the button and its separator out of the
        /// third column before a custom section is appended. AddNewSectionButton then puts them
        /// back at the end.
        /// </summary>
        Button m_AddNewSectionButton;
        Separator m_AddNewSectionSeparator;
        /// <summary>
        /// Both providers are filled once in the constructor and later only read by AddBioSection,
        /// which uses them to turn the stored marital status and sex values into display text.
        /// </summary>
        private readonly SexTypesProvider _sexTypesProvider;
        private readonly MaritalTypesProvider _maritalTypesProvider;

        /// <summary>
        /// Height the tab strip shrinks to in the profile view. The offset is subtracted from the
        /// parent's usable height when expanding: a usable height of 700 gives an expanded strip of
        /// 695.
        /// </summary>
        private double m_DownToHeight = 60;
        private double m_UpToHeightOffset = 5;

        /// <summary>
        /// Chart view of the last handled tab. SelectedChart reads its primary chart control, and
        /// it is cleared when the subject header is clicked or the control is destroyed.
        /// </summary>
        ChartsView m_SelectedChartView;
        /// <summary>
        /// Charts from the last completed load. Its ListChanged event is what keeps the tabs in
        /// step with charts added or removed afterwards.
        /// </summary>
        SerializableObjectList<Chart> m_Charts;
        /// <summary>
        /// Field stack of the current bio section. It is replaced on each AddBioSection call and
        /// read by UserControl_SizeChanged to narrow its entries.
        /// </summary>
        StackPanel m_BioStack;
        /// <summary>
        /// Chart to open once loading finishes. It is null with the single-argument constructor,
        /// and then GotoRequestedLoadChart does nothing and returns false.
        /// </summary>
        private Chart _defaultSelectedChart;


        /// <summary>
        /// Constructor
        /// </summary>
        public SubjectChartControl(Chart selectedChart, InformationTypes infoTypes)
        {
            this._sexTypesProvider = new SexTypesProvider(infoTypes);
            this._sexTypesProvider.FillTypes();

            this._maritalTypesProvider = new MaritalTypesProvider(infoTypes);
            this._maritalTypesProvider.FillTypes();

            this._defaultSelectedChart = selectedChart;
            InitializeComponent();

            // Loaded hooks the tab control events and the snapshot callback once the visual tree
            // exists; SizeChanged keeps the tab strip height matched to the control.
            Loaded += new RoutedEventHandler(UserControl_Loaded);
            SizeChanged += new SizeChangedEventHandler(UserControl_SizeChanged);

            logger.Debug("New SubjectChartControl created for: chart=[{0}]", selectedChart?.ChartId);
        }

        /// <summary>
        /// Builds a control with no chart to open after loading, so the chart list simply appears
        /// in the profile view.
        /// </summary>
        public SubjectChartControl(InformationTypes infoTypes) : this(null, infoTypes)
        {

        }


        #region Destroy

        /// <summary>
        /// Dispose and Destroy both end in _Destroy, which logs any failure during teardown instead
        /// of rethrowing it.
        /// </summary>
        public void Dispose()
        {
            logger.Debug("Disposing SubjectChartControl");
            Destroy();
        }

        public void Destroy()
        {
            _Destroy();
        }

        private void _Destroy()
        {
            try
            {
                // Clears the global snapshot callback registered in UserControl_Loaded, so camera
                // captures no longer reach this control.
                MediaHelper.UpdateVideoIOSnapshotHandler(null);

                Log.Debug("Controls", "SubjectChartControl Destroy called");
                logger.Debug("Cleanining up SubjectChartControl (destroying)");

                m_SelectedChartView = null;
                // Removing a handler through a freshly built delegate works because delegates
                // compare equal when they wrap the same method on the same target.
                theChartsTabControl.SelectionChanged -= new RoutedEventHandler(theChartsTabControl_SelectionChanged);
                theChartsTabControl.TabLabelTextEditorHidden -= new RoutedEventHandler(theChartsTabControl_TabLabelTextEditorHidden);
                theChartsTabControl.TabLabelTextChanged -= new TextChangedEventHandler(theChartsTabControl_TabLabelTextChanged);
                // ListChanged is detached before the list is dropped, so later chart additions or
                // removals no longer create or remove tabs in this control.
                if (m_Charts != null)
                {
                    m_Charts.ListChanged -= new SerializableObjectListChangedHandler<Chart>(m_Charts_ListChanged);
                    m_Charts = null;
                }
                SizeChanged -= new SizeChangedEventHandler(UserControl_SizeChanged);

                theChartsTabControl?.Destroy();

                //Now remove any column items
                while (theFirstColumn != null && theFirstColumn.Children != null && theFirstColumn.Children.Count > 0)
                {
                    // Only text-entry groups have handlers attached by this control, so only those
                    // are unhooked before each first-column child is removed.
                    if (theFirstColumn.Children[0].GetType() == typeof(SubjectInfo_TextEntries))
                    {
                        ((SubjectInfo_TextEntries)theFirstColumn.Children[0]).EntriesChanged -= new RoutedEventHandler(TextEntries_EntriesChanged);
                        ((SubjectInfo_TextEntries)theFirstColumn.Children[0]).RemoveGroup -= new RoutedEventHandler(TextEntries_RemoveGroup);
                    }

                    theFirstColumn.Children.RemoveAt(0);
                }

                while (theSecondColumn != null && theSecondColumn.Children != null && theSecondColumn.Children.Count > 0)
                {
                    theSecondColumn.Children.RemoveAt(0);
                }

                while (theThirdColumn != null && theThirdColumn.Children != null && theThirdColumn.Children.Count > 0)
                {
                    theThirdColumn.Children.RemoveAt(0);
                }

                // Setting Subject to null runs OnSubjectChanged, which clears the columns and
                // returns before any chart load is scheduled.
                Subject = null;
            }
            catch (Exception e)
            {
                // Errors during teardown are logged here rather than thrown, so Dispose returns
                // normally.
                Log.Debug("Exception", "Error Occured: \n\n" + e.Message + "\n\n" + e.StackTrace);
            }
        }

        #endregion 


        #region Private Functions

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UIHelpers.ApplyScrollbarStyle(theScrollContainer, this);

                //Make the chart tab start out collapsed
                TabIsCollapsed = true;

                // A missing subject, or the shared Empty placeholder, is the new-subject case:
                // attachments are hidden and the bio editor opens at once, and its accept handler
                // assigns the real subject.
                if (Subject == null || ReferenceEquals(Subject, SubjectProvider.Empty))
                {
                    lstAttachments_container.Visibility = Visibility.Collapsed;
                    EditBio();

                }
                else
                {
                    // Opening a subject clears its review flag and saves it, but only when this
                    // software can save it. A subject that needs newer software keeps its flag,
                    // and an error is shown instead.
                    if (Subject.RequiresReview && !Subject.Subject.RequiresNewerSoftware)
                    {
                        Subject.RequiresReview = false;
                        Subject.SaveModel();
                    }
                    if (Subject.Subject.RequiresNewerSoftware)
                    {
                        NavigationManager.ShowSubjectRequiresNewerVersionError(Subject.Subject,
                            I18n.tr("cpsproi18n_info_subject_requires_newer_software"));
                    }
                }
                // Snapshots delivered through this callback take the same crop-and-save path as a
                // file picked by the user. The handler re-runs itself on the UI thread when it is
                // called from elsewhere.
                MediaHelper.UpdateVideoIOSnapshotHandler((imagePath) =>
                {
                    HandleSubjectProfilePictureChangeRequest(imagePath);
                });

                // Deselect all tabs, which starts out the application not having a tab selected
                theChartsTabControl.SelectedItem = null;
                // The handlers are attached only after the selection has been cleared, so clearing
                // it does not run theChartsTabControl_SelectionChanged.
                theChartsTabControl.SelectionChanged += new RoutedEventHandler(theChartsTabControl_SelectionChanged);
                theChartsTabControl.TabLabelTextEditorHidden += new RoutedEventHandler(theChartsTabControl_TabLabelTextEditorHidden);
                theChartsTabControl.TabLabelTextChanged += new TextChangedEventHandler(theChartsTabControl_TabLabelTextChanged);
            }
            catch (Exception ex)
            {
                // Any failure during load setup is logged, then shown to the user as a
                // chart-loading error dialog with the message and stack trace.
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
                NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, ex.StackTrace), I18n.tr("cpsproi18n_chartloading_error_dialog_title"));
            }
        }

        public bool TabIsCollapsed
        {
            get { return (bool)GetValue(TabIsCollapsedProperty); }
            set { SetValue(TabIsCollapsedProperty, value); }
        }


        private static void OnTabIsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectChartControl scc = (SubjectChartControl)d;
            if (((bool)e.NewValue) == true)
            {
                // The collapsed state is the profile view. The strip drops to m_DownToHeight, the
                // picture returns to full size, the columns reappear and focus moves to this
                // control.
                scc.theChartsTabControl.CollapseTabs(true, scc.m_DownToHeight, true);

                scc.GrowProfilePicture();
                scc.ShowColumns(true);
                Global.FocusedElement = scc;
            }
            else
            {
                // The expanded state is the chart view. The strip grows to the parent's usable
                // height less m_UpToHeightOffset, and the columns are hidden. Focus goes to the
                // selected tab's primary chart control, or to the previously cached view if no tab
                // is selected. With neither, focus is left as it was.
                scc.theChartsTabControl.ExpandTabs(true, scc.theChartsTabControl.ParentUsableHeight - scc.m_UpToHeightOffset);

                scc.ShrinkProfilePicture();
                scc.ShowColumns(false);
                if (scc.theChartsTabControl.SelectedItem != null)
                {
                    scc.m_SelectedChartView = scc.theChartsTabControl.SelectedItem.ChartView;
                }
                if (scc.m_SelectedChartView != null)
                { Global.FocusedElement = scc.m_SelectedChartView.PrimaryChartControl; }
            }
        }

        public SubjectProvider Subject
        {
            get
            {
                return (SubjectProvider)GetValue(SubjectProperty);
            }
            set
            {
                SetValue(SubjectProperty, value);
            }
        }

        private static void OnSubjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectChartControl scc = (SubjectChartControl)d;

            // Remove all the existing columns
            scc.ClearColumns();

            if (scc.Subject == null)
            {
                Log.Debug("Subjects", "SubjectChartControl Subject Property Changed and is null");
                return;
            }

            // A functionality-check subject gets a fixed icon and either the check info view or an
            // archive notice. No bio or data sections are built for it, and the scroll container
            // is collapsed.
            if (scc.Subject.Subject as FunctionalityCheckSubject != null)
            {
                scc.lblFirstNameHeader.Content = I18n.tr("");
                scc.imgSubjectThumbnail.Source = new BitmapImage(new Uri("/CPSProUI;component/Icons/CPSproIcons/fx.png", UriKind.Relative));
                scc.lstAttachments_container.Visibility = Visibility.Visible;
                var fn = scc.Subject.Subject as FunctionalityCheckSubject;
                // An archived check also hides attachments and the info view. In both branches the
                // picture buttons stay hidden.
                if (fn.IsArchive)
                {
                    scc.lstAttachments_container.Visibility = Visibility.Collapsed;
                    scc.lblFirstNameHeader.Content = I18n.tr("cpsproi18n_fncheck_header_archive");
                    scc.theFunctionalityCheckInfoView.Visibility = Visibility.Collapsed;
                    scc.fnCheckArchiveNotice.Visibility = Visibility.Visible;
                    scc.thePictureGrid_ButtonContainer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    scc.theFunctionalityCheckInfoView.Visibility = Visibility.Visible;
                    scc.fnCheckArchiveNotice.Visibility = Visibility.Collapsed;
                    scc.thePictureGrid_ButtonContainer.Visibility = Visibility.Collapsed;
                }

                scc.theScrollContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                scc.theFunctionalityCheckInfoView.Visibility = Visibility.Collapsed;
                scc.theScrollContainer.Visibility = Visibility.Visible;
                Log.Debug("Subjects", "SubjectChartControl Subject Property Changed and id=" + scc.Subject.ID + " fullname=" + scc.Subject.FullName);

                // The name labels bind one-way to the provider, so later renames appear without a
                // rebuild. A second binding on each label drives its visibility from the same
                // property through NullStringCollapsedConverter.
                Binding b = new Binding("FirstName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                scc.lblFirstNameHeader.SetBinding(Label.ContentProperty, b);
                b = new Binding("FirstName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                b.Converter = new NullStringCollapsedConverter();
                scc.lblFirstNameHeader.SetBinding(Label.VisibilityProperty, b);


                b = new Binding("MiddleName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                scc.lblMiddleNameHeader.SetBinding(Label.ContentProperty, b);
                b = new Binding("MiddleName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                b.Converter = new NullStringCollapsedConverter();
                scc.lblMiddleNameHeader.SetBinding(Label.VisibilityProperty, b);

                b = new Binding("LastName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                scc.lblLastNameHeader.SetBinding(Label.ContentProperty, b);
                b = new Binding("LastName");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                b.Converter = new NullStringCollapsedConverter();
                scc.lblLastNameHeader.SetBinding(Label.VisibilityProperty, b);

                // The ID is copied once rather than bound, so it only refreshes when a subject is
                // assigned again.
                scc.lblIDHeader.Content = scc.Subject.ID;

                b = new Binding("ThumbnailImageSource");
                b.Source = scc.Subject;
                b.Mode = BindingMode.OneWay;
                scc.imgSubjectThumbnail.SetBinding(Image.SourceProperty, b);


                // The bio and additional sections are added first to the first column, so a
                // polygraph section from the loop below lands beneath them.
                scc.AddBioSection();
                scc.AddAdditionalBioSection();

                // Each data section is routed by its exact, case-sensitive Name. "polygraph" goes
                // to the first column; health, cardiovascular, drugs, psychiatric and seizures go
                // to the second; every other name, including custom sections, goes to the third.
                // Headers use the translated name, upper-cased.
                if (scc.Subject.Subject != null && scc.Subject.Subject.DataSectionsCount > 0)
                {
                    foreach (SubjectDataSection sds in scc.Subject.Subject.DataSections)
                    {

                        //Handle translation
                        var subjectInfoName = scc.GetTranslatedSubjectInfoName(sds.Name, sds.Label);

                        switch (sds.Name)
                        {
                            case "polygraph":
                                scc.AddTextEntrySubjectInfo(scc.theFirstColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            case "health":
                                scc.AddTextEntrySubjectInfo(scc.theSecondColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            case "cardiovascular":
                                scc.AddTextEntrySubjectInfo(scc.theSecondColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            case "drugs":
                                scc.AddTextEntrySubjectInfo(scc.theSecondColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            case "psychiatric":
                                scc.AddTextEntrySubjectInfo(scc.theSecondColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            case "seizures":
                                scc.AddTextEntrySubjectInfo(scc.theSecondColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                            default:
                                scc.AddTextEntrySubjectInfo(scc.theThirdColumn, subjectInfoName.ToUpper(), sds, true, false);
                                break;
                        }
                    }
                }

                // Added after all the sections, so the add-section button sits at the bottom of
                // the third column.
                scc.AddNewSectionButton(scc.theThirdColumn, true);
            }

            // The DispatcherTimer constructor that takes a handler starts the timer at once.
            // DoLoadCharts stops it on its first tick, so charts load a single time, about 200 ms
            // after the columns were rebuilt. This also happens for functionality-check subjects.
            logger.Debug("Subject changed: dispatching call to load charts asynchronously");

            //Timers are loosely coupled, so we dispatch with a delay instead...
            new DispatcherTimer(
                TimeSpan.FromMilliseconds(200), DispatcherPriority.Send,
                    new EventHandler(scc.DoLoadCharts), Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// Stopping the sender first makes the timer one-shot. Without that, LoadCharts would run
        /// again on every 200 ms tick.
        /// </summary>
        private void DoLoadCharts(object o, EventArgs e)
        {
            (o as DispatcherTimer).Stop();

            logger.Debug("Dispatched call to load charts");
            Log.Debug("Chart Loading", "SubjectChartControl OnSubjectProviderChanged, in BeginInvoke LoadCharts Starting");
            LoadCharts();
            Log.Debug("Chart Loading", "SubjectChartControl OnSubjectProviderChanged, in BeginInvoke LoadCharts Done");
        }



        /// <summary>
        /// Returns the model of the cached view's primary chart control. It reflects the last tab
        /// handled by selection or expansion, and is null when no view is cached or the view has no
        /// primary control.
        /// </summary>
        public Chart SelectedChart
        {
            get
            {
                if (m_SelectedChartView == null) { return null; }
                IViewElement<ChartControl, Chart> c = m_SelectedChartView.PrimaryChartControl;
                if (c != null)
                {
                    return c.Model;
                }
                return null;
            }
        }

        /// <summary>
        /// Switches to the chart view before looking for the tab, so the view changes even when no
        /// tab holds the chart. The result tells whether a matching tab was found and selected.
        /// </summary>
        public bool SelectChart(Chart chart)
        {
            this.TabIsCollapsed = false;
            var tabItem = this.theChartsTabControl.SelectTabWithChart(chart);
            return (tabItem != null);
        }

        /// <summary>
        /// Performs a translation on a subject data section.  If the translation is missing, or equal the translation key, the label is returned.
        /// If the label is missing, the Name is returned.  This allows for for dynamic translations, and translations of default subject data sections, while falling back on
        /// user-provided translations.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        private string GetTranslatedSubjectInfoName(string name, string label)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return name; //Name is what is returned if its not set
            }


            // The key is the lower-cased name with its spaces removed: "Medical History" gives
            // cpsproi18n_subjectinfosection__medicalhistory.
            var translationKey = "cpsproi18n_subjectinfosection__"
                + name.ToLowerInvariant().Replace(" ", "");

            var translatedString = I18n.tr(translationKey);

            // A blank result, or one identical to the key itself, counts as missing. In that case
            // the label is used, or, failing that, the name.
            if (!string.IsNullOrWhiteSpace(translatedString) && !string.Equals(translatedString, translationKey, StringComparison.Ordinal))
            {
                return translatedString;
            }

            if (!string.IsNullOrWhiteSpace(label))
            {
                return label;
            }
            return name;
        }

        private void LoadCharts()
        {
            logger.Debug("Attempting to load charts");
            // Without an underlying subject there is nothing to load, and the loading indicator is
            // never started.
            var s = Subject?.Subject;
            if (s == null)
            {
                return;
            }

            Log.Debug("Chart Loading", "SubjectChartControl LoadCharts Called");
            // The indicator started here is stopped either by LoadChartsErrorHandler or by the
            // work queued from LoadChartsAsyncCompleteHandler.
            theChartsTabControl?.StartLoading();

            // Returns at once. The completion handler can be called several times while loading
            // progresses and acts only once the handler reports completion.
            s.GetObjectsAsync<Chart>(LoadChartsErrorHandler, false,
                LoadChartsAsyncCompleteHandler);
            Log.Debug("Chart Loading", "SubjectChartControl LoadCharts Finished");
        }

        /// <summary>
        /// Stops the indicator started in LoadCharts, shows a warning and logs the exception. No
        /// tabs are created, and m_Charts is left as it was.
        /// </summary>
        private void LoadChartsErrorHandler(SerializationErrorInfo sei)
        {
            theChartsTabControl.StopLoading();
            NavigationManager.ShowError(I18n.tr("cpsproi18n_error_loading_charts"),
                    string.Empty, MessageBoxImage.Warning);
            Log.LogError(null, sei.Exception);
        }


        /// <summary>
        /// Ignores progress calls and, on completion, replaces m_Charts under m_ChartsMonitor. It
        /// then queues the tab creation and a final step on the tab control's dispatcher; the final
        /// step stops the indicator and opens the requested chart or shows the no-charts notice.
        /// </summary>
        private void LoadChartsAsyncCompleteHandler(AsyncSerializerHandler<Chart> handler)
        {
            Log.Debug("Chart Loading", "SubjectChartControl LoadCharts Subject.GetObjectsAsync Tick");
            if (handler.IsComplete)
            {
                Log.Debug("Chart Loading", "SubjectChartControl LoadCharts Subject.GetObjectsAsync handler.IsComplete");

                lock (m_ChartsMonitor)
                {
                    // A previous list is detached before being replaced, so its changes no longer
                    // reach this control's tabs.
                    if (m_Charts != null)
                    {
                        m_Charts.ListChanged -= new SerializableObjectListChangedHandler<Chart>(m_Charts_ListChanged);
                        m_Charts = null;
                    }
                    m_Charts = handler.List;

                    if ((m_Charts != null) && (m_Charts.Count > 0))
                    {
                        m_Charts.ListChanged += new SerializableObjectListChangedHandler<Chart>(m_Charts_ListChanged);

                        foreach (Chart chart in m_Charts)
                        {
                            // A chart without a label gets a numbered one from Index + 1, so Index
                            // 0 gets the translation filled with "1". It is then saved so the
                            // label persists, unless the chart needs newer software.
                            if (chart.Label == null)
                            {
                                chart.Label = I18n.tr("cpsproi18n_universal__chart_space", (chart.Index + 1).ToString());
                                if (!chart.RequiresNewerSoftware)
                                {
                                    chart.Save(SerializerKind.CPSpro2010);//Done for converting older CPS files into the new version.  Needed to save labels.
                                }
                            }
                            // Each tab is queued rather than added here. Queued operations at the
                            // same priority run in order, so the finishing action below runs after
                            // every tab has been added.
                            theChartsTabControl.Dispatcher.BeginInvoke(new AddChartTabDelegate(AddChartTab), chart);
                        }


                        // The selection is reset to none before GotoRequestedLoadChart, so only a
                        // requested chart ends up selected and the control stays in the profile
                        // view otherwise.
                        theChartsTabControl.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            theChartsTabControl.StopLoading();
                            theChartsTabControl.CollapseTabs(false, m_DownToHeight, true);
                            theChartsTabControl.SelectedIndex = -1;

                            GotoRequestedLoadChart();
                        }));
                    }
                    else
                    {
                        // An empty list is still hooked, so charts created later appear as tabs.
                        // The no-charts notice is shown only when no requested chart was opened.
                        if (m_Charts != null)
                        {
                            m_Charts.ListChanged += new SerializableObjectListChangedHandler<Chart>(m_Charts_ListChanged);
                        }
                        theChartsTabControl.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            var gotoSuccess = GotoRequestedLoadChart();

                            theChartsTabControl.StopLoading();
                            if (!gotoSuccess)
                            {
                                theChartsTabControl.ShowNoCharts(true);
                                theChartsTabControl.CollapseTabs(false, m_DownToHeight, true);
                            }
                        }));
                    }
                }
                Log.Debug("Chart Loading", "SubjectChartControl LoadCharts Subject.GetObjectsAsync handler.IsComplete stuff done");
            }
        }

        /// <summary>
        /// Opens the modal bio editor on the current subject, which may be null or the Empty
        /// placeholder for a new subject. The accept and cancel handlers receive the editor window
        /// as sender.
        /// </summary>
        private void EditBio()
        {
            // Show the proper Modal window
            ModalDialogDelegate mdd = new ModalDialogDelegate(new RoutedEventHandler(bioeditor_CompleteAccept), new RoutedEventHandler(bioeditor_CompleteCancel));
            NavigationManager.ShowBioEditorModalDialog(Subject, mdd);
        }

        /// <summary>
        /// When the dialog is not shown, no handlers are attached. Otherwise the accept and cancel
        /// handlers detach themselves when they run.
        /// </summary>
        private void EditAdditionalBio()
        {
            AdditionalBioEditDialog ued = NavigationManager.ShowAdditionalEditBio();
            if (ued != null)
            {
                ued.SetSubject(this.Subject);
                ued.CompleteAccept += new RoutedEventHandler(additionalbioeditor_CompleteAccept);
                ued.CompleteCancel += new RoutedEventHandler(additionalbioeditor_CompleteCancel);
            }
        }


        /// <summary>
        /// remove all columns
        /// </summary>
        private void ClearColumns()
        {
            // Empties all three columns, which removes the bio, additional and data-section views
            // along with the add-section button and its separator.
            if (theFirstColumn != null && theFirstColumn.Children != null)
            {
                theFirstColumn.Children.Clear();
            }
            if (theSecondColumn != null && theSecondColumn.Children != null)
            {
                theSecondColumn.Children.Clear();
            }
            if (theThirdColumn != null && theThirdColumn.Children != null)
            {
                theThirdColumn.Children.Clear();
            }
        }

        private void ShowColumns(bool show)
        {
            if (show)
            {
                if (theFirstColumn != null)
                {
                    theFirstColumn.Visibility = Visibility.Visible;
                }
                if (theSecondColumn != null)
                {
                    theSecondColumn.Visibility = Visibility.Visible;
                }
                if (theThirdColumn != null)
                {
                    theThirdColumn.Visibility = Visibility.Visible;
                }
            }
            else if (!show)
            {
                // Hidden, unlike Collapsed, keeps the columns' layout space while the chart view
                // is shown, so the page does not reflow when the view switches.
                if (theFirstColumn != null)
                {
                    theFirstColumn.Visibility = Visibility.Hidden;
                }
                if (theSecondColumn != null)
                {
                    theSecondColumn.Visibility = Visibility.Hidden;
                }
                if (theThirdColumn != null)
                {
                    theThirdColumn.Visibility = Visibility.Hidden;
                }
            }
        }


        /// <summary>
        /// Used before the bio, additional and polygraph sections are re-added after an edit. The
        /// second and third columns keep their contents.
        /// </summary>
        private void ClearFirstColumn()
        {
            // remove all columns
            if (theFirstColumn != null && theFirstColumn.Children != null)
            {
                theFirstColumn.Children.Clear();
            }
        }

        private void AddBioSection()
        {
            // Builds a bordered grid. The header and edit button share row 0, which has a fixed
            // height of 22 pixels; a separator fills row 1 and the field stack row 2.
            StackPanel newBoxStack = new StackPanel();
            Border bioBox = new Border();
            bioBox.BorderBrush = Brushes.Transparent;
            bioBox.BorderThickness = new Thickness(1);
            bioBox.Margin = new Thickness(0, 0, 0, 15);
            newBoxStack.Children.Add(bioBox);
            theFirstColumn.Children.Add(newBoxStack);

            //Create the big fake group box
            Grid newBioSection = new Grid();
            newBioSection.Background = Brushes.Transparent;
            newBioSection.SnapsToDevicePixels = true;

            RowDefinition rowHeader = new RowDefinition();
            rowHeader.Height = new GridLength(22);
            newBioSection.RowDefinitions.Add(rowHeader);
            newBioSection.RowDefinitions.Add(new RowDefinition());
            newBioSection.RowDefinitions.Add(new RowDefinition());
            newBioSection.RowDefinitions.Add(new RowDefinition());

            bioBox.Child = newBioSection;
            Label newHeader;



            // Add bound border
            Binding mouseOverBindingBounds = new Binding("IsMouseOver");
            // Both bindings follow the grid's IsMouseOver, so the border brush and the edit button
            // appear only while the pointer is over the section.
            mouseOverBindingBounds.Source = newBioSection;
            mouseOverBindingBounds.Mode = BindingMode.OneWay;
            mouseOverBindingBounds.Converter = new BoolToBrushConverter();

            // Add bound button
            Binding mouseOverBindingButton = new Binding("IsMouseOver");
            mouseOverBindingButton.Source = newBioSection;
            mouseOverBindingButton.Mode = BindingMode.OneWay;
            mouseOverBindingButton.Converter = new BooleanToVisibilityConverter();

            bioBox.SetBinding(Border.BorderBrushProperty, mouseOverBindingBounds);


            // new native header
            newHeader = new Label();
            newHeader.Style = (Style)this.FindResource("SubjectInfo_Header_Vertical");
            newHeader.Content = I18n.tr("cpsproi18n_subjectchartcontrol__biographical_informa");
            newHeader.SetValue(Grid.RowProperty, 0);
            newBioSection.Children.Add(newHeader);

            // and new native edit button
            Button newEditButton = new Button();
            newEditButton.HorizontalAlignment = HorizontalAlignment.Right;
            newEditButton.ToolTip = I18n.tr("cpsproi18n_subjectchartcontrol__edit");
            newEditButton.Style = (Style)this.FindResource("SmallImageButton");

            Image buttonContents = new Image();
            buttonContents.Style = (Style)this.FindResource("SmallImageButtonImage");
            buttonContents.Source = new BitmapImage(new Uri("pack://application:,,,/CPSProUI;component/Icons/CPSproIcons/edit_icon.png"));
            newEditButton.Content = buttonContents;

            newEditButton.SetValue(Grid.RowProperty, 0);

            newBioSection.Children.Add(newEditButton);


            newEditButton.SetBinding(Button.VisibilityProperty, mouseOverBindingButton);

            newEditButton.Click += new RoutedEventHandler(newEditButton_Click);


            Separator bioSeparator = new Separator();
            bioSeparator.SetValue(Grid.RowProperty, 1);
            newBioSection.Children.Add(bioSeparator);

            // The stack is kept in m_BioStack so that UserControl_SizeChanged can narrow its
            // entries.
            m_BioStack = new StackPanel();
            m_BioStack.SetValue(Grid.RowProperty, 2);
            newBioSection.Children.Add(m_BioStack);

            // ID
            SubjectInfo_HorizontalString iID = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
            // Every field is read-only here, with no edit button and no double-click editing.
            // Changes go through the bio editor opened by the section's edit button.
            iID.ShowEditButton = false;
            iID.CanDoubleClickEdit = false;
            iID.Text = Subject.ID;
            iID.Name = "siID"; // needs to be named for when we load this stuff out of a file later

            // first name
            SubjectInfo_HorizontalString iFirstName = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__firstname"));
            iFirstName.ShowEditButton = false;
            iFirstName.CanDoubleClickEdit = false;
            iFirstName.Text = Subject.FirstName;
            iFirstName.Name = "siFirstName"; // needs to be named for when we load this stuff out of a file later

            // Rows are shaded by hand in alternation with black at alpha 10 of 255. The pattern
            // holds with or without a date of birth: SSN is unshaded, then either DOB is shaded or
            // marital status is.
            iFirstName.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // middle name
            SubjectInfo_HorizontalString iMiddleName = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__middlename"));
            iMiddleName.ShowEditButton = false;
            iMiddleName.CanDoubleClickEdit = false;
            iMiddleName.Text = Subject.MiddleName;
            iMiddleName.Name = "siMiddleName"; // needs to be named for when we load this stuff out of a file later

            // last name
            SubjectInfo_HorizontalString iLastName = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__lastname"));
            iLastName.ShowEditButton = false;
            iLastName.CanDoubleClickEdit = false;
            iLastName.Text = Subject.LastName;
            iLastName.Name = "siLastName"; // needs to be named for when we load this stuff out of a file later

            iLastName.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // ssn
            SubjectInfo_HorizontalString iSSN = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
            iSSN.ShowEditButton = false;
            iSSN.CanDoubleClickEdit = false;
            iSSN.Text = Subject.SSN;
            iSSN.Name = "siSSN"; // needs to be named for when we load this stuff out of a file later

            // dob and age, only if subject has dob --------------------
            if (Subject.DateOfBirth.HasValue)
            {
                // dob
                SubjectInfo_HorizontalString iDOB = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
                // This row and the age row exist only when a date of birth is set. The date uses
                // the current culture's short date format.
                iDOB.ShowEditButton = false;
                iDOB.CanDoubleClickEdit = false;
                iDOB.Text = Subject.DateOfBirth.Value.ToShortDateString();
                iDOB.Name = "siDOB"; // needs to be named for when we load this stuff out of a file later

                iDOB.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

                // age
                SubjectInfo_HorizontalString iAge = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
                iAge.ShowEditButton = false;
                iAge.CanDoubleClickEdit = false;
                // calculate age
                iAge.Text = Subject.Age.ToString();
                iAge.Name = "siAge"; // needs to be named for when we load this stuff out of a file later
            }
            // END dob and age --------------------------------------------

            // marital status
            SubjectInfo_HorizontalString iMaritalStatus = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__maritalstatus"));
            iMaritalStatus.ShowEditButton = false;
            iMaritalStatus.CanDoubleClickEdit = false;
            // Marital status and sex are stored values, turned into display text by the providers
            // filled in the constructor.
            iMaritalStatus.Text = _maritalTypesProvider.GetI18n(this.Subject.MaritalStatus);
            iMaritalStatus.Name = "siMaritalStatus"; // needs to be named for when we load this stuff out of a file later

            iMaritalStatus.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // sex
            SubjectInfo_HorizontalString iSex = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
            iSex.ShowEditButton = false;
            iSex.CanDoubleClickEdit = false;
            iSex.Text = this._sexTypesProvider.GetI18n(this.Subject.Sex);
            iSex.Name = "siSex"; // needs to be named for when we load this stuff out of a file later

            // Address
            SubjectInfo_HorizontalString iAddress = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__address"));
            iAddress.ShowEditButton = false;
            iAddress.CanDoubleClickEdit = false;
            iAddress.Text = Subject.FirstAddressString;
            iAddress.Name = "siAddress"; // needs to be named for when we load this stuff out of a file later

            iAddress.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // Phone
            SubjectInfo_HorizontalString iPhone = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
            iPhone.ShowEditButton = false;
            iPhone.CanDoubleClickEdit = false;
            iPhone.Text = Subject.FirstPhoneNumber;
            iPhone.Name = "siPhone"; // needs to be named for when we load this stuff out of a file later

            // Email
            SubjectInfo_HorizontalString iEmail = AddHorizontalSubjectInfo(m_BioStack, I18n.tr(""));
            iEmail.ShowEditButton = false;
            iEmail.CanDoubleClickEdit = false;
            iEmail.Text = Subject.FirstEmail;
            iEmail.Name = "siEmail"; // needs to be named for when we load this stuff out of a file later

            iEmail.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // Ethnicity
            SubjectInfo_HorizontalString iEthnicity = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__ethnicity"));
            iEthnicity.ShowEditButton = false;
            iEthnicity.CanDoubleClickEdit = false;
            iEthnicity.Text = Subject.FirstEthnicity;
            iEthnicity.Name = "siEthnicity"; // needs to be named for when we load this stuff out of a file later

            // Education
            SubjectInfo_HorizontalString iEducation = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__education"));
            iEducation.ShowEditButton = false;
            iEducation.CanDoubleClickEdit = false;
            iEducation.Text = Subject.FirstEducation;
            iEducation.Name = "siEducation"; // needs to be named for when we load this stuff out of a file later

            iEducation.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));

            // Citizenship
            SubjectInfo_HorizontalString iCitizenship = AddHorizontalSubjectInfo(m_BioStack, I18n.tr("cpsproi18n_biosection__citizenship"));
            iCitizenship.ShowEditButton = false;
            iCitizenship.CanDoubleClickEdit = false;
            iCitizenship.Text = Subject.FirstCitizenship;
            iCitizenship.Name = "siCitizenship"; // needs to be named for when we load this stuff out of a file later
        }

        private void AddAdditionalBioSection()
        {
            List<AdditionalSubjectInfoProvider> subjectInfo = Subject.GetAdditionalFields();
            // Nothing at all is added when the list of additional fields is null or empty,
            // including the header and edit button.
            if (subjectInfo != null && subjectInfo.Count > 0)
            {
                StackPanel newBoxStack = new StackPanel();
                Border bioBox = new Border();
                bioBox.BorderBrush = Brushes.Transparent;
                bioBox.BorderThickness = new Thickness(1);
                bioBox.Margin = new Thickness(0, 0, 0, 15);
                newBoxStack.Children.Add(bioBox);
                theFirstColumn.Children.Add(newBoxStack);

                //Create the big fake group box
                Grid newBioSection = new Grid();
                newBioSection.Background = Brushes.Transparent;
                newBioSection.SnapsToDevicePixels = true;

                RowDefinition rowHeader = new RowDefinition();
                rowHeader.Height = new GridLength(22);
                newBioSection.RowDefinitions.Add(rowHeader);
                newBioSection.RowDefinitions.Add(new RowDefinition());
                newBioSection.RowDefinitions.Add(new RowDefinition());
                newBioSection.RowDefinitions.Add(new RowDefinition());

                bioBox.Child = newBioSection;
                Label newHeader;



                // Add bound border
                Binding mouseOverBindingBounds = new Binding("IsMouseOver");
                mouseOverBindingBounds.Source = newBioSection;
                mouseOverBindingBounds.Mode = BindingMode.OneWay;
                mouseOverBindingBounds.Converter = new BoolToBrushConverter();

                // Add bound button
                Binding mouseOverBindingButton = new Binding("IsMouseOver");
                mouseOverBindingButton.Source = newBioSection;
                mouseOverBindingButton.Mode = BindingMode.OneWay;
                mouseOverBindingButton.Converter = new BooleanToVisibilityConverter();

                bioBox.SetBinding(Border.BorderBrushProperty, mouseOverBindingBounds);


                // new native header
                newHeader = new Label();
                newHeader.Style = (Style)this.FindResource("SubjectInfo_Header_Vertical");
                newHeader.Content = I18n.tr("cpsproi18n_subjectchartcontrol__additional_informati");
                newHeader.SetValue(Grid.RowProperty, 0);
                newBioSection.Children.Add(newHeader);

                // and new native edit button
                Button newEditButton = new Button();
                newEditButton.HorizontalAlignment = HorizontalAlignment.Right;
                newEditButton.ToolTip = I18n.tr("cpsproi18n_subjectchartcontrol__edit");
                newEditButton.Style = (Style)this.FindResource("SmallImageButton");

                Image buttonContents = new Image();
                buttonContents.Style = (Style)this.FindResource("SmallImageButtonImage");
                buttonContents.Source = new BitmapImage(new Uri("pack://application:,,,/CPSProUI;component/Icons/CPSproIcons/edit_icon.png"));
                newEditButton.Content = buttonContents;

                newEditButton.SetValue(Grid.RowProperty, 0);

                newBioSection.Children.Add(newEditButton);


                newEditButton.SetBinding(Button.VisibilityProperty, mouseOverBindingButton);

                // This section's edit button opens the additional-info dialog, not the bio editor.
                newEditButton.Click += new RoutedEventHandler(AdditionalEditButton_Click);


                Separator bioSeparator = new Separator();
                bioSeparator.SetValue(Grid.RowProperty, 1);
                newBioSection.Children.Add(bioSeparator);

                StackPanel tStack = new StackPanel();
                tStack.SetValue(Grid.RowProperty, 2);
                newBioSection.Children.Add(tStack);

                // Rows are named siadditem0, siadditem1 and so on by position, and odd positions
                // are shaded: with three fields, only the second is shaded.
                int i = 0;
                // add the additional info fields
                foreach (AdditionalSubjectInfoProvider asif in subjectInfo)
                {
                    SubjectInfo_HorizontalString iItem = AddHorizontalSubjectInfo(tStack, asif.Title);
                    iItem.ShowEditButton = false;
                    iItem.CanDoubleClickEdit = false;
                    iItem.Text = asif.SelectedItem;
                    iItem.Name = "siadditem" + i.ToString(); // needs to be named for when we load this stuff out of a file later

                    if ((i % 2) != 0)
                    {
                        iItem.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Re-adds only the sections named "polygraph" to a cleared first column. The header here
        /// is the section's Label, upper-cased.
        /// </summary>
        private void AddPolygraphTopic()
        {
            if (Subject.Subject != null && Subject.Subject.DataSectionsCount > 0)
            {
                foreach (SubjectDataSection sds in Subject.Subject.DataSections)
                {
                    if (sds.Name == "polygraph")
                    {
                        AddTextEntrySubjectInfo(theFirstColumn, sds.Label.ToUpper(), sds, true, false);
                    }
                }
            }
        }


        /// <summary>
        /// Appends an upper-cased header label and, if requested, a separator directly to the given
        /// column.
        /// </summary>
        private void AddSection(StackPanel theColumn, string theSectionName, bool showSeparator)
        {
            Label newLabel = new Label();
            newLabel.Style = (Style)this.FindResource("SubjectInfo_Header_Vertical");
            newLabel.Content = theSectionName.ToUpper();
            theColumn.Children.Add(newLabel);

            if (showSeparator)
            {
                Separator separator = new Separator();
                theColumn.Children.Add(separator);
            }
        }

        /// <summary>
        /// The header is the title upper-cased with a colon, so "Address" becomes "ADDRESS:". The
        /// entry is appended to the given stack and returned for further setup.
        /// </summary>
        private SubjectInfo_HorizontalString AddHorizontalSubjectInfo(StackPanel theColumn, string theTitle)
        {
            SubjectInfo_HorizontalString entry = new SubjectInfo_HorizontalString();
            entry.Title = theTitle;
            entry.Header = theTitle.ToUpper() + ":";
            theColumn.Children.Add(entry);
            return entry;
        }

        /// <summary>
        /// Same as the two-argument form, but also caps the width of the entry's text.
        /// </summary>
        private SubjectInfo_HorizontalString AddHorizontalSubjectInfo(StackPanel theColumn, string theTitle, double maxTextWidth)
        {
            SubjectInfo_HorizontalString entry = new SubjectInfo_HorizontalString();
            entry.Title = theTitle;
            entry.Header = theTitle.ToUpper() + ":";
            entry.MaxTextWidth = maxTextWidth;
            theColumn.Children.Add(entry);
            return entry;
        }

        private SubjectInfo_TextEntries AddTextEntrySubjectInfo(StackPanel theColumn, string theTitle, SubjectDataSection theSubjectSection, bool showSeparator, bool showEndSeparator)
        {
            SubjectInfo_TextEntries entries = new SubjectInfo_TextEntries();
            entries.ShowSeparator = showSeparator;
            entries.ShowEndSeparator = showEndSeparator;
            entries.Header = theTitle.ToUpper();
            entries.SubjectInfo = theSubjectSection;
            theColumn.Children.Add(entries);

            // Only items with at least one text item get an entry, and the shading counter moves
            // only for those. For items A (text), B (none) and C (text), A is unshaded and C is
            // shaded.
            if (entries != null && theSubjectSection.Items != null && theSubjectSection.ItemsCount > 0)
            {
                int i = 0;
                foreach (SubjectDataItem sdi in theSubjectSection.Items)
                {
                    if (sdi.TextItems != null && sdi.TextItemsCount > 0)
                    {
                        SubjectInfo_TextEntry entry = entries.AddEntry(sdi.Created);
                        entry.SubjectInfo = sdi;

                        if ((i % 2) != 0)
                        {
                            entry.Background = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));
                        }

                        i++;
                    }
                }
            }

            // EntriesChanged saves the whole subject; RemoveGroup deletes the section from the
            // model and from this view.
            entries.EntriesChanged += new RoutedEventHandler(TextEntries_EntriesChanged);
            entries.RemoveGroup += new RoutedEventHandler(TextEntries_RemoveGroup);

            return entries;
        }


        /// <summary>
        /// Optionally puts a separator before the button. Both are remembered so
        /// RemoveNewSectionButton can remove them as a pair.
        /// </summary>
        private Button AddNewSectionButton(StackPanel theColumn, bool showSeparator)
        {
            if (showSeparator)
            {
                Separator separator = new Separator();
                theColumn.Children.Add(separator);
                m_AddNewSectionSeparator = separator;
            }

            Button button = new Button();
            button.Style = (Style)this.FindResource("DarkStatusBarButton");
            button.Content = I18n.tr("cpsproi18n_subjectchartcontrol__add_new_section");
            button.Name = "btnAddNewSection";
            button.ToolTip = I18n.tr("cpsproi18n_subjectchartcontrol__add_a_new_custom_sec");
            button.Click += new RoutedEventHandler(btnAddNewSection_Click);

            theColumn.Children.Add(button);
            m_AddNewSectionButton = button;

            return button;
        }
        /// <summary>
        /// Takes the button and its separator out of their panels and forgets both.
        /// AddNewSectionButton must be called afterwards to restore them at the end of the column.
        /// </summary>
        private void RemoveNewSectionButton()
        {
            if (m_AddNewSectionButton != null && m_AddNewSectionButton.Parent != null)
            {

                if (m_AddNewSectionButton.Parent.GetType() == typeof(StackPanel))
                {
                    ((StackPanel)m_AddNewSectionButton.Parent).Children.Remove(m_AddNewSectionButton);
                    if (m_AddNewSectionSeparator != null)
                    {
                        ((StackPanel)m_AddNewSectionSeparator.Parent).Children.Remove(m_AddNewSectionSeparator);
                    }
                }
            }
            m_AddNewSectionButton.Click -= new RoutedEventHandler(btnAddNewSection_Click);
            m_AddNewSectionButton = null;
            m_AddNewSectionSeparator = null;
        }


        private void AddChartTab(Chart chart)
        {
            Log.Debug("Chart Loading", "AddChartTab Called");
            if (this.theChartsTabControl != null)
            {
                // The header text is derived from the chart together with the whole list, and is
                // passed as both text arguments of the new tab.
                var headerlbl = Global.GetChartHeaderLabel(chart, m_Charts);
                var tabItem = this.theChartsTabControl.AddTab(headerlbl, headerlbl, chart);

                //When you click on a tab (not just select it programmatically), maybe its the chart you want, maybe you want to go to chart data view.  Do the smart thing and sort it out.
                tabItem.PreviewMouseLeftButtonUp += (object sender, MouseButtonEventArgs e) => { Tab_PreviewMouseLeftButtonUp(sender, e); };

                // In the profile view the new tab's chart is made invisible, and its content stays
                // hidden until selection, so adding tabs never switches views.
                if (this.theChartsTabControl.IsCollapsed)
                {
                    tabItem.MakeChartInvisible();
                }
                tabItem.ContentVisible = false;
                this.theChartsTabControl.ShowNoCharts(false);
            }
            // Makes the charts grid re-evaluate its Visibility now that a tab has been added.
            this.theChartsGrid.InvalidateProperty(VisibilityProperty);
        }

        /// <summary>
        /// Removing the last tab returns to the profile view and shows the no-charts notice.
        /// </summary>
        private void RemoveChartTab(Chart chart)
        {
            Log.Debug("Chart Loading", "RemoveChartTab Called");
            if (theChartsTabControl != null)
            {
                theChartsTabControl.RemoveTab(chart);
                if (theChartsTabControl.TabCount == 0)
                {
                    this.TabIsCollapsed = true;
                    theChartsTabControl.ShowNoCharts(true);
                }
            }
        }


        /// <summary>
        /// Switches to the chart view and selects the requested chart's tab. If no tab holds it,
        /// the chart is added back to m_Charts and given a tab first. Returns true whenever a chart
        /// was requested and false only when none was.
        /// </summary>
        private bool GotoRequestedLoadChart()
        {
            if (this._defaultSelectedChart != null)
            {
                Log.Debug("Chart Loading", "GotoRequestedLoadChart Called");
                TabIsCollapsed = false;

                if (theChartsTabControl.SelectTabWithChart(this._defaultSelectedChart) != null)
                {
                    return true;
                }

                //it was already deleted, so create a new one!
                m_Charts.Add(_defaultSelectedChart);
                AddChartTab(_defaultSelectedChart);
                TabIsCollapsed = false;
                theChartsTabControl.SelectTabWithChart(_defaultSelectedChart);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Win32 calls used to bring the external editor's window forward. WM_SYSCOMMAND with
        /// SC_RESTORE restores the window if it is minimised, then SetForegroundWindow activates
        /// it.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);
        const uint WM_SYSCOMMAND = 0x0112;
        const uint SC_RESTORE = 0xF120;

        /// <summary>
        /// The render transform scales the picture to half size around its top-left corner without
        /// changing layout, so neighbouring elements keep their place. The picture buttons and
        /// attachments are hidden in the chart view.
        /// </summary>
        private void ShrinkProfilePicture()
        {
            thePictureGrid.RenderTransform = new ScaleTransform(0.5, 0.5, 0, 0);
            thePictureGrid_ButtonContainer.Visibility = Visibility.Collapsed;

            lstAttachments_container.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Undoes ShrinkProfilePicture with an identity scale and shows the picture buttons and
        /// attachments again.
        /// </summary>
        private void GrowProfilePicture()
        {
            thePictureGrid.RenderTransform = new ScaleTransform(1.0, 1.0, 0, 0);
            thePictureGrid_ButtonContainer.Visibility = Visibility.Visible;

            lstAttachments_container.Visibility = Visibility.Visible;
        }

        void m_Charts_ListChanged(object sender, SerializableObjectListChangedEventArgs<Chart> e)
        {
            // List changes can be raised off the UI thread, so the handler first re-runs itself
            // synchronously on the tab control's dispatcher before touching any tab.
            if (!theChartsTabControl.Dispatcher.CheckAccess())
            {
                theChartsTabControl.Dispatcher.Invoke(new Action<Object, SerializableObjectListChangedEventArgs<Chart>>(m_Charts_ListChanged), sender, e);
                return;
            }

            lock (theChartsTabControl)
            {
                System.Console.WriteLine(" |---------->  Charts List Changed: Added {0}, Removed {1}", e.AddedItems.Length, e.RemovedItems.Length);
                foreach (Chart chart in e.AddedItems)
                {
                    System.Console.WriteLine(" |---------->  Charts List Changed, Adding {0}", chart.GetFileName(SerializerKind.CPSpro2010));
                    AddChartTab(chart);
                }

                // The selected chart is captured before any removal, so the check compares against
                // the selection as it was when the change arrived.
                bool wasSelectedRemoved = false;
                Chart selectedChart = SelectedChart;
                foreach (Chart chart in e.RemovedItems)
                {
                    System.Console.WriteLine(" |---------->  Charts List Changed, Removing {0}", chart.GetFileName(SerializerKind.CPSpro2010));
                    if (selectedChart == chart)
                    {
                        wasSelectedRemoved = true;
                    }
                    RemoveChartTab(chart);
                }
                // If the selected chart went away, the first remaining tab is selected. With no
                // tabs left, nothing is selected and the strip collapses to m_DownToHeight.
                if (wasSelectedRemoved)
                {
                    if (theChartsTabControl.TabCount > 0)
                    {
                        theChartsTabControl.SelectedIndex = 0;
                    }
                    else
                    {
                        theChartsTabControl.SelectedIndex = -1;
                        theChartsTabControl.CollapseTabs(true, m_DownToHeight, true);
                    }

                }

            }
        }

        #endregion

        #region Event Handlers


        #region UI Handlers

        private void newEditButton_Click(object sender, RoutedEventArgs e)
        {
            EditBio();
        }

        private void AdditionalEditButton_Click(object sender, RoutedEventArgs e)
        {
            EditAdditionalBio();
        }

        /// <summary>
        /// Opens an empty text dialog for the section title. The accept handler creates the
        /// section, and both handlers detach themselves.
        /// </summary>
        private void btnAddNewSection_Click(object sender, RoutedEventArgs e)
        {
            TextEditDialog ued = NavigationManager.ShowEditText("", I18n.tr("cpsproi18n_subjectchartcontrol__addnewsectionheader"));
            if (ued != null)
            {
                ued.CompleteAccept += new RoutedEventHandler(addnewsectiontexteditor_CompleteAccept);
                ued.CompleteCancel += new RoutedEventHandler(addnewsectiontexteditor_CompleteCancel);
            }
        }


        //When you click on a tab (not just select it programmatically), maybe its the chart you want, maybe you want to go to chart data view.  Do the smart thing and sort it out.
        void Tab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on any tab while in the profile view switches to the chart view. The tab
            // control handles the selection itself.
            if (TabIsCollapsed)
            {
                Log.Debug("Chart Loading", "Tab_PreviewMouseLeftButtonUp Called, TabIsCollapsed == true");
                TabIsCollapsed = false; //this call to TabIsCollapsed to false will cause Global.FocusedElement to get set to the right chart, so we don't need to do that.
            }

            if (theChartsTabControl.SelectedItem == null)
            {
                Log.Debug("Controls", "theChartsTabControl.SelectedItem == null");
            }
        }

        private void theChartCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void theChartCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Only a Ctrl+click opens the annotation picker; a plain click is left to the chart
            // control.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ChartControl m = (ChartControl)sender;
                double pointX = Mouse.GetPosition(null).X;
                double pointY = Mouse.GetPosition(null).Y;
                Point pscreen = new Point(pointX, pointY);
                Point dataPoint = m.ScreenPointToDataPoint(pscreen);
                // The data X is rescaled by 1000 divided by Frequency (X 512 at Frequency 256
                // becomes 2000) before the picker receives it together with the selected chart.
                dataPoint.X = dataPoint.X / m.Frequency * 1000.0d;

                NavigationManager.ShowAnnotationPicker(m, dataPoint, SelectedChart);
            }
        }

        private void spinnerCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            NavigationManager.ShowChannelOptionsDialog();
        }


        /// <summary>
        /// When a tab is selected programatically, this gets called.
        /// When a tab is selected by clicking on it (internal), this does NOT get called.  Instead Tab_PreviewMouseLeftButtonUp gets called instead
        /// </summary>
        private void theChartsTabControl_SelectionChanged(object sender, RoutedEventArgs e)
        {
            Log.Debug("Chart Loading", "theChartsTabControl_SelectionChanged Called");
            CustomChartTabItem tab = theChartsTabControl.SelectedItem;
            if (tab == null) { return; }

            // The view is cached even in the profile view, so expanding later can focus it. Focus
            // moves right away only in the chart view.
            m_SelectedChartView = tab.ChartView;

            if (m_SelectedChartView == null) { return; }

            if (!TabIsCollapsed)
            {
                Global.FocusedElement = m_SelectedChartView.PrimaryChartControl;
            }
        }

        private void theChartsTabControl_TabLabelTextEditorHidden(object sender, RoutedEventArgs e)
        {
            Log.Debug("Chart Loading", "theChartsTabControl_TabLabelTextEditorHidden Called");
            // Acts only when the editor changed a non-empty header on a tab that has a chart, and
            // the header differs from the chart's stored label.
            if (theChartsTabControl.SelectedItem != null && theChartsTabControl.SelectedItem.Chart != null
               && theChartsTabControl.SelectedItem.Header != null && theChartsTabControl.SelectedItem.Header != ""
               && theChartsTabControl.SelectedItem.HasTextEditorChanged)
            {
                if (theChartsTabControl.SelectedItem.Chart.Label != theChartsTabControl.SelectedItem.Header)
                {
                    theChartsTabControl.SelectedItem.Chart.Label = theChartsTabControl.SelectedItem.Header;

                    //Kludge to give the user multiple chances to save the chart label if it fails.
                    bool saveFailed = false;

                    // A save that throws asks the user: Yes retries, and any other answer stops
                    // with the new label kept in memory but not saved. A chart needing newer
                    // software is never saved; it shows an error, which ends the loop.
                    do
                    {
                        saveFailed = false;
                        try
                        {
                            if (!theChartsTabControl.SelectedItem.Chart.RequiresNewerSoftware)
                            {
                                theChartsTabControl.SelectedItem.Chart.Save(SerializerKind.CPSpro2010);
                            }
                            else
                            {
                                NavigationManager.ShowChartRequiresNewerVersionError(
                                    theChartsTabControl.SelectedItem.Chart,
                                    I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                            }
                        }
                        catch
                        {
                            if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_error_saving_chart_message"), I18n.tr("cpsproi18n_error_saving_chart_title"))
                              == MessageBoxResult.Yes)
                            {
                                saveFailed = true;
                            }
                        }
                    }
                    while (saveFailed);
                }
            }
        }

        private void theChartsTabControl_TabLabelTextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Any edit inside a data-section group saves the whole subject model.
        /// </summary>
        private void TextEntries_EntriesChanged(object sender, RoutedEventArgs e)
        {
            Log.Debug("Subjects", "Saving Subject from TextEntries_EntriesChanged fullname=" + Subject.FullName);
            Subject.SaveModel();
        }
        private void TextEntries_RemoveGroup(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Subject.Subject != null && Subject.Subject.DataSectionsCount > 0)
                {
                    if (sender is SubjectInfo_TextEntries)
                    {
                        SubjectInfo_TextEntries entries = sender as SubjectInfo_TextEntries;
                        // The section is removed from the model first, then its view from
                        // whichever stack panel holds it, and the subject is saved. Failures are
                        // logged and not shown to the user.
                        Subject.Subject.RemoveDataSection(entries.SubjectInfo);

                        // remove from container
                        if (entries.Parent is StackPanel)
                        {
                            StackPanel panel = (StackPanel)entries.Parent;
                            panel.Children.Remove(entries);
                        }

                        Log.Debug("Subjects", "Saving Subject from TextEntries_RemoveGroup fullname=" + Subject.FullName);
                        Subject.SaveModel();
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes resize the strip: to m_DownToHeight in the profile view, or to
            // the parent's usable height less m_UpToHeightOffset in the chart view.
            if (TabIsCollapsed && e.HeightChanged == true)
            {
                theChartsTabControl.CollapseTabs(false, m_DownToHeight, true);
            }
            else if (e.HeightChanged == true) //grow the tab control
            {
                theChartsTabControl.ExpandTabs(false, theChartsTabControl.ParentUsableHeight - m_UpToHeightOffset);
            }

            // for some reason, when the textboxes get small enough, they don't get small enough to
            // allow the name entry boxes to stretch with the window.  They get to a size, and stop.  The problem is the
            // width constraint of the textboxes.  So, this one nasty part of the UI allows the text boxes to shrink
            // to a decent small size when the UI itself gets ing enough, then grow back out to the normal max.
            if (e.WidthChanged == true &&
               m_BioStack != null && m_BioStack.ActualWidth != 0 &&
               m_BioStack.ActualWidth <= 250 &&
               m_BioStack.Children != null && m_BioStack.Children.Count > 0)
            {
                // Applies when the bio stack is between 1 and 250 pixels wide: each bio field's
                // text width is then capped at 180.
                foreach (Object child in m_BioStack.Children)
                {
                    if (child.GetType() == typeof(SubjectInfo_HorizontalString))
                    {
                        ((SubjectInfo_HorizontalString)child).MaxTextWidth = 180;
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the subject header returns to the profile view and forgets the cached chart
        /// view, so SelectedChart is null until a tab is handled again.
        /// </summary>
        private void theSubjectIDHeaderGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.TabIsCollapsed = true;
            Global.FocusedElement = this;
            m_SelectedChartView = null;
        }

        /// <summary>
        /// A null file name is ignored by HandleSubjectProfilePictureChangeRequest. Any failure
        /// here resets the thumbnail to the default person icon and shows a warning toast.
        /// </summary>
        private void imgSubjectThumbnailChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fileName = NavigationManager.ShowOpenFileDialog(MediaHelper.GetSubjectImagesFolder(), "Select an Image",
                    "Image Files|*.png;*.jpg;*.bmp;*.gif|All Files|*.*");
                HandleSubjectProfilePictureChangeRequest(fileName);
            }
            catch (Exception)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_failed_to_set_subject_thumbnail"), NotificationType.Warning);
                imgSubjectThumbnail.Source = new BitmapImage(new Uri("/CPSProUI;component/Icons/CPSproIcons/Person-48.png", UriKind.Relative));
            }
        }

        private void HandleSubjectProfilePictureChangeRequest(string fileName)
        {
            // When called off the UI thread, as the snapshot callback can be, the method re-runs
            // itself synchronously on the control's dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    HandleSubjectProfilePictureChangeRequest(fileName);
                });
                return;
            }

            try
            {
                if (fileName != null)
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the image does not keep the
                    // file open afterwards.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(fileName);
                    bi.EndInit();

                    ImageCropperControl icc = new ImageCropperControl();
                    icc.OriginalImage = bi;

                    // Nothing is stored until the crop preview is accepted; cancelling does
                    // nothing. Accepting sets the cropped image on the active subject, named after
                    // the file without its extension (face.jpg gives face), and saves it.
                    ModalDialogDelegate imagePreviewDelegate = new ModalDialogDelegate(I18n.tr("cpsproi18n_image_preview_window_title"), (s, rea) =>
                    {
                        var subj = SubjectProvider.ActiveSubject;
                        if (subj != null)
                        {
                            subj.SetProfileImage(icc.CroppedImage, Path.GetFileNameWithoutExtension(fileName), fileName, DateTime.Now);
                            imgSubjectThumbnail.Source = icc.CroppedImage;

                            subj.SaveModel();

                            var ds = Global.DateString;

                            var imgFolder = MediaHelper.GetSubjectImagesFolder();
                            if (imgFolder != null)
                            {
                                // The file's folder is lower-cased and given a trailing backslash
                                // (C:\Pics becomes c:\pics\), then compared with the lower-cased
                                // images folder. A file from any other folder is copied there,
                                // named with the date string plus its original extension.
                                // File.Copy does not overwrite, so an existing target is logged as
                                // an error.
                                var dirname = Path.GetDirectoryName(fileName).ToLowerInvariant();
                                if (!dirname.EndsWith("\\"))
                                {
                                    dirname += "\\";
                                }

                                if (dirname != imgFolder.ToLowerInvariant())
                                {
                                    //Copy the image into the subject images folder
                                    try
                                    {
                                        File.Copy(fileName,
                                            imgFolder + ds
                                            + Path.GetExtension(fileName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.LogError("Error copying image to subject profile!", ex);
                                    }
                                }
                            }
                        }
                    }, (a, b) => { });

                    NavigationManager.ShowModalDialog(icc, imagePreviewDelegate);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Error updating subject profile image", ex);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_failed_to_set_subject_thumbnail"), NotificationType.Warning);
                imgSubjectThumbnail.Source = new BitmapImage(new Uri("/CPSProUI;component/Icons/CPSproIcons/Person-48.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Removes every stored profile image, shows the default person icon and saves the subject.
        /// </summary>
        private void imgSubjectThumbnailDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Subject.RemoveAllProfileImages();
            imgSubjectThumbnail.Source = new BitmapImage(new Uri("/CPSProUI;component/Icons/CPSproIcons/Person-48.png", UriKind.Relative));
            Subject.SaveModel();
        }


        /// <summary>
        /// These three fields are non-null only while an edit session runs. The edit click starts a
        /// session only when the process field is null, and ThumbnailEditCleanup resets all three.
        /// </summary>
        Process m_editThumbnailProc = null; //Track the Edit Thumbnail image process (Currently Paint)
        FileSystemWatcher m_editThumbnailFSWatcher = null; //A file watcher tracking the thumbnail file to react to changes and update the thumbnail image
        string m_editThumbnailTempFilePath = null; //Path to the temp file.
        private void imgSubjectThumbnailEditButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_editThumbnailProc == null)
            {
                if (Subject != null && Subject.Subject != null)
                {
                    // Only a bitmap source can be encoded to a file; any other image source ends
                    // the action without doing anything.
                    var bitmapSource = Subject.ThumbnailImageSource as BitmapSource;
                    if (bitmapSource == null)
                    {
                        return; //we failed to convert image to a file, so we can't edit it, and we're done here.
                    }

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmapSource));


                    // GetTempFileName creates an empty, uniquely named file, which is then
                    // overwritten with the PNG-encoded thumbnail.
                    m_editThumbnailTempFilePath = System.IO.Path.GetTempFileName();

                    using (System.IO.FileStream fileStream = new System.IO.FileStream(m_editThumbnailTempFilePath, System.IO.FileMode.Create))
                    {
                        encoder.Save(fileStream);
                        fileStream.Close();
                    }


                    // The watcher filters on that exact file name in the temp folder, so each save
                    // made in the editor raises Changed and reloads the thumbnail.
                    m_editThumbnailFSWatcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(m_editThumbnailTempFilePath),
                        System.IO.Path.GetFileName(m_editThumbnailTempFilePath));

                    m_editThumbnailFSWatcher.Changed += new FileSystemEventHandler(ThumbnailFileChangedEventHandler);
                    m_editThumbnailFSWatcher.EnableRaisingEvents = true;

                    // Started directly rather than through the shell, with the temp path quoted so
                    // a path containing spaces arrives as one argument.
                    var startInfo = new System.Diagnostics.ProcessStartInfo("mspaint.exe",
                          string.Format("\"{0}\"", m_editThumbnailTempFilePath));

                    startInfo.UseShellExecute = false;

                    m_editThumbnailProc = new System.Diagnostics.Process();
                    m_editThumbnailProc.StartInfo = startInfo;
                    // EnableRaisingEvents is required for Exited to fire. Exited runs the cleanup,
                    // and the main window's Closing handler kills the process, which in turn
                    // raises Exited.
                    m_editThumbnailProc.EnableRaisingEvents = true;

                    //Cleanup the thumbnail edit process (and file resources) if the main window closes, and when the process exits.
                    Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                    m_editThumbnailProc.Exited += new EventHandler(ThumbnailEditCleanup);

                    m_editThumbnailProc.Start();

                }
            }
        }

        private void ThumbnailFileChangedEventHandler(object o, FileSystemEventArgs a)
        {
            // Changed arrives on a watcher thread, so the reload runs synchronously on the
            // thumbnail's dispatcher.
            imgSubjectThumbnail.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    Thread.Sleep(250); //Sleep before trying to open it.  Otherwise, we're sometimes able to open if when Paint doesn't have it available.

                    Exception lastExceptionLoading = null;
                    // Up to ten attempts, 250 ms apart, cover the editor still holding the file. A
                    // success breaks out with tries at 10 or less. If all ten fail, the last
                    // tries++ < 10 check leaves tries at 11, which raises the wrapped exception
                    // and the warning toast.
                    int tries = 0; // handle the file being temporarily locked with a retry 10 times before throwing exception.
                    while (tries++ < 10)
                    {

                        FileStream fs = null;
                        try
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            fs = new FileStream(m_editThumbnailTempFilePath, FileMode.Open);
                            if (fs != null)
                            {
                                bitmap.StreamSource = fs;
                                bitmap.EndInit();
                                // The reloaded image is stored with an empty name and path, and
                                // the model is saved after every successful reload.
                                Subject.SetProfileImage(bitmap, "", "", DateTime.Now);
                                imgSubjectThumbnail.Source = bitmap;
                                imgSubjectThumbnail.InvalidateProperty(Image.SourceProperty);
                                imgSubjectThumbnail.InvalidateVisual();
                                fs.Close();
                                Subject.SaveModel();
                                break; //exit while loop
                            }
                        }
                        catch (Exception e)
                        {
                            lastExceptionLoading = e;
                            Thread.Sleep(250);//sleep 0.25 seconds before trying again
                        }
                        finally
                        {
                            if (fs != null)
                            {
                                fs.Dispose();
                            }
                        }
                    }
                    if (tries > 10)
                    {
                        throw new Exception("Error setting image", lastExceptionLoading);
                    }
                }
                catch (Exception e)
                {
                    Log.LogError("Error updating subject profile image", e);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_failed_to_set_subject_thumbnail"), NotificationType.Warning);
                }
            }));
        }

        /// <summary>
        /// Runs when the editor exits, on a thread other than the UI thread. It stops and disposes
        /// the watcher, deletes the temp file if it exists and clears the process reference, so a
        /// new session can start.
        /// </summary>
        private void ThumbnailEditCleanup(object sender, EventArgs e)
        {
            try
            {
                if (m_editThumbnailFSWatcher != null)
                {
                    m_editThumbnailFSWatcher.Changed -= new FileSystemEventHandler(ThumbnailFileChangedEventHandler);
                    m_editThumbnailFSWatcher.EnableRaisingEvents = false;
                    m_editThumbnailFSWatcher.Dispose();
                    m_editThumbnailFSWatcher = null;
                }
                if (m_editThumbnailTempFilePath != null)
                {
                    if (System.IO.File.Exists(m_editThumbnailTempFilePath))
                    {
                        try
                        {
                            System.IO.File.Delete(m_editThumbnailTempFilePath);
                        }
                        catch { } //doesn't matter if this fails. It's in the temp folder anyway.
                    }
                    m_editThumbnailTempFilePath = null;
                }
                m_editThumbnailProc = null;
            }
            catch (Exception ex)
            {
                Log.LogError("Error cleaning up Thumbnail Edit", ex);
                // Cleanup failures are logged and rethrown; the finally block below still removes
                // the Closing handler first.
                throw;
            }
            finally
            {
                if (this.Dispatcher != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The main window belongs to the UI thread, so its Closing handler is
                        // removed through the dispatcher.
                        Application.Current.MainWindow.Closing -= new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                    });
                }
            }
        }
        /// <summary>
        /// Killing the editor raises Exited, so ThumbnailEditCleanup still runs and removes the
        /// temp file.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_editThumbnailProc != null)
            {
                m_editThumbnailProc.Kill(); //kill the image editing process
            }
        }

        private void bioeditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            // save entries
            if (sender != null && sender is BioEditorWindow)
            {
                try
                {

                    BioEditorWindow be = (BioEditorWindow)sender;
                    // With no subject yet, adopting the editor's provider sets Subject, and
                    // OnSubjectChanged then rebuilds every column and loads the charts.
                    if (Subject == null || Subject.Subject == null)
                    {
                        Subject = be.Subject;
                    }
                    else
                    {
                        SubjectProvider sp = be.Subject;
                        SubjectProvider mp = Subject;    // main provider
                        // When the editor used a separate provider instance, the listed bio fields
                        // are copied across one by one; the same instance already holds them. The
                        // first column is rebuilt either way.
                        if (!object.ReferenceEquals(sp, mp))
                        {
                            mp.Citizenships = sp.Citizenships;
                            mp.DateOfBirth = sp.DateOfBirth;
                            mp.Educations = sp.Educations;
                            mp.Emails = sp.Emails;
                            mp.Ethnicities = sp.Ethnicities;
                            mp.LastName = sp.LastName;
                            mp.FirstName = sp.FirstName;
                            mp.MiddleName = sp.MiddleName;
                            mp.PhoneNumbers = sp.PhoneNumbers;
                            mp.MaritalStatus = sp.MaritalStatus;
                            mp.Sex = sp.Sex;
                            mp.SSN = sp.SSN;
                            mp.StreetAddresses = sp.StreetAddresses;
                        }
                        ClearFirstColumn();
                        AddBioSection();
                        AddAdditionalBioSection();
                        AddPolygraphTopic();
                    }

                    // After saving, the subject becomes the active one, and the attachments list
                    // binds to its folder and is shown. UserControl_Loaded had hidden it for a new
                    // subject.
                    if (Subject != null && Subject.Subject != null)
                    {
                        Log.Debug("Subjects", "Saving Subject from bioeditor_CompleteAccept fullname=" + Subject.FullName);
                        Subject.SaveModel();
                        SubjectProvider.ActiveSubject = Subject;
                        lstAttachments.SetBinding(AttachmentsListing.PathProperty, new Binding("AttachmentsDirectory") { Source = SubjectProvider.ActiveSubject });
                        lstAttachments_container.Visibility = Visibility.Visible;
                    }
                    be.Close();
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
                    NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, ex.StackTrace), I18n.tr("cpsproi18n_general_error_dialog_title"));
                }
            }
            if (UIContext.CurrentContext.HasSubject == false)
            {
                NavigationManager.ShowSubjectList(null);
            }
        }

        /// <summary>
        /// Cancelling while the context has no subject clears the active subject and returns to the
        /// subject list. With a subject, only the editor closes.
        /// </summary>
        private void bioeditor_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender is BioEditorWindow)
            {
                BioEditorWindow be = (BioEditorWindow)sender;
                be.Close();
                if (UIContext.CurrentContext.HasSubject == false)
                {
                    SubjectProvider.ActiveSubject = null;   // this will close the subject profile too
                    NavigationManager.ShowSubjectList(null);
                }
            }
        }

        private void additionalbioeditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            // save entries
            if (sender != null && sender.GetType() == typeof(AdditionalBioEditDialog))
            {
                try
                {
                    AdditionalBioEditDialog ued = (AdditionalBioEditDialog)sender;
                    // The dialog's handlers are detached first, so each one runs at most once per
                    // dialog.
                    ued.CompleteAccept -= new RoutedEventHandler(additionalbioeditor_CompleteAccept);
                    ued.CompleteCancel -= new RoutedEventHandler(additionalbioeditor_CompleteCancel);


                    SubjectProvider sp = ued.Subject;
                    SubjectProvider mp = Subject;    // main provider
                    // When the dialog used a separate provider, each additional field is copied
                    // across by title. Then the first column is rebuilt and the subject saved and
                    // made active. Navigate runs even after an error.
                    if (!object.ReferenceEquals(sp, mp))
                    {
                        List<AdditionalSubjectInfoProvider> asip = sp.GetAdditionalFields();
                        if (asip != null && asip.Count > 0)
                        {
                            foreach (AdditionalSubjectInfoProvider a in asip)
                            {
                                mp.SetAdditionalField(a.Title, a.SelectedItem);
                            }
                        }
                    }

                    ClearFirstColumn();
                    AddBioSection();
                    AddAdditionalBioSection();
                    AddPolygraphTopic();

                    Log.Debug("Subjects", "Saving Subject from additionalbioeditor_CompleteAccept fullname=" + Subject.FullName);
                    Subject.SaveModel();
                    SubjectProvider.ActiveSubject = Subject;
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
                    NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, ex.StackTrace), I18n.tr("cpsproi18n_subject_additional_bioedit_error_dialog_title"));
                }
                NavigationManager.Navigate();
            }
        }

        /// <summary>
        /// A dialog without a subject leads back to the subject list; otherwise only Navigate is
        /// called.
        /// </summary>
        private void additionalbioeditor_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(AdditionalBioEditDialog))
            {
                AdditionalBioEditDialog ued = (AdditionalBioEditDialog)sender;
                ued.CompleteAccept -= new RoutedEventHandler(additionalbioeditor_CompleteAccept);
                ued.CompleteCancel -= new RoutedEventHandler(additionalbioeditor_CompleteCancel);

                if (ued.Subject == null)
                {
                    NavigationManager.ShowSubjectList(null);
                    return;
                }
                NavigationManager.Navigate();
            }
        }

        private void addnewsectiontexteditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            // save entries
            if (sender != null && sender.GetType() == typeof(TextEditDialog))
            {
                TextEditDialog ued = (TextEditDialog)sender;
                ued.CompleteAccept -= new RoutedEventHandler(addnewsectiontexteditor_CompleteAccept);
                ued.CompleteCancel -= new RoutedEventHandler(addnewsectiontexteditor_CompleteCancel);

                // A section is created only for a non-null title with a loaded subject that has a
                // data-section list. Navigate runs in every case.
                if (ued.Text != null && Subject != null && Subject.Subject != null && Subject.Subject.DataSections != null)
                {
                    // The button and separator are removed, the section is appended and the button
                    // is re-added, so it stays last. The section is named customsection with the
                    // title as its label, so on reload OnSubjectChanged also places it in the
                    // third column.
                    RemoveNewSectionButton();

                    SubjectDataSection newSection = Subject.Subject.AddDataSection("customsection", ued.Text);

                    AddTextEntrySubjectInfo(this.theThirdColumn, ued.Text.ToUpper(), newSection, true, false);

                    AddNewSectionButton(theThirdColumn, true);
                    Log.Debug("Subjects", "Saving Subject from addnewsectiontexteditor_CompleteAccept fullname=" + Subject.FullName);
                    Subject.SaveModel();
                }
                NavigationManager.Navigate();
            }
        }

        private void addnewsectiontexteditor_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(TextEditDialog))
            {
                TextEditDialog ued = (TextEditDialog)sender;
                ued.CompleteAccept -= new RoutedEventHandler(addnewsectiontexteditor_CompleteAccept);
                ued.CompleteCancel -= new RoutedEventHandler(addnewsectiontexteditor_CompleteCancel);

                NavigationManager.Navigate();
            }
        }
        #endregion


        private void imgSubjectThumbnailDropDown_Click(object sender, RoutedEventArgs e)
        {
            // When the current context has no subject, the menu never opens.
            if (UIContext.CurrentContext.HasSubject == false)
            {
                return;
            }

            var tb = imgSubjectThumbnailDropDown;
            if (tb.IsChecked.Value) // click comes through first, this turns to to false, then don;t do anything
            {
                tb.IsChecked = false; // get it pointed in the right direction at least, if open
                // While an edit session runs, the button brings the editor window forward instead
                // of opening the menu.
                if (m_editThumbnailProc != null)
                {
                    SendMessage(m_editThumbnailProc.MainWindowHandle, WM_SYSCOMMAND, SC_RESTORE, 0);
                    SetForegroundWindow(m_editThumbnailProc.MainWindowHandle);
                }
                else
                {
                    // The menu is rebuilt each time it opens: choose or change image, then remove
                    // and edit only when a thumbnail exists, then capture from the camera. It
                    // therefore has either two or four items.
                    ContextMenu cm = new ContextMenu();

                    MenuItem mi = new MenuItem();
                    if (Subject.HasThumbnailImage)
                    {
                        mi.Header = I18n.tr("cpsproi18n_subjectchartcontrol__change_subject_image");
                    }
                    else
                    {
                        mi.Header = I18n.tr("cpsproi18n_subjectchartcontrol__choose_subject_image");
                    }
                    mi.Click += imgSubjectThumbnailChangeButton_Click;
                    cm.Items.Add(mi);

                    if (Subject.HasThumbnailImage)
                    {
                        MenuItem mi1 = new MenuItem();
                        mi1.Header = I18n.tr("cpsproi18n_subjectchartcontrol__remove_subject_image");
                        mi1.Click += imgSubjectThumbnailDeleteButton_Click;
                        cm.Items.Add(mi1);

                        MenuItem mi2 = new MenuItem();
                        mi2.Header = I18n.tr("cpsproi18n_subjectchartcontrol__edit_subject_image");
                        mi2.Click += imgSubjectThumbnailEditButton_Click;
                        cm.Items.Add(mi2);
                    }

                    MenuItem mi3 = new MenuItem();
                    mi3.Header = I18n.tr("cpsproi18n_subjectchartcontrol__capture_subject_image");
                    mi3.Click += delegate(object s, RoutedEventArgs rea)
                    {
                        Global.ShowCameraView(true);
                    };
                    cm.Items.Add(mi3);

                    imgSubjectThumbnailDropDown.ContextMenu = cm;
                    cm.IsOpen = true;
                }
            }
        }



        #endregion

        /// <summary>
        /// Navigates, then opens the profile of the functionality-check subject, wrapped in a new
        /// provider.
        /// </summary>
        private void requestNavigateToFnCheck(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            NavigationManager.ShowSubjectProfile(SubjectProvider.Create(FunctionalityCheckProvider.Instance.Subject), true);
        }

        /// <summary>
        /// Failures while adding an attachment are logged and shown in a general error dialog.
        /// </summary>
        private void btnPaperclip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lstAttachments.AddAttachment();
            }
            catch (Exception ex)
            {
                Log.LogError("Error adding attachments: ", ex);
                NavigationManager.ShowError(ex.Message, I18n.tr("cpsproi18n_global__general_error_title"));
            }
        }

        /// <summary>
        /// Asks each tab's chart view to refresh its scoring markers. The null checks skip missing
        /// tabs or views, and any error is only logged.
        /// </summary>
        public void RefreshScoringMarkers()
        {
            try
            {
                for (int i = 0; i < this.theChartsTabControl.TabCount; i++)
                {
                    this.theChartsTabControl.GetTabAtIndex(i)?.ChartView?.RefreshScoringMarkers();
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Error refreshing scoring markers", ex);
            }
        }
    }
}
