/*
 * Shows a subject's stored user measurements and the values of the current chart selection in one
 * window, and lets the user save, delete, replay and print them. On construction the stored
 * collection is read from the subject, or created and saved when none can be read. Each entry is
 * wrapped in a UserMeasurementsProvider and listed newest first, and only entries from the source
 * chart can be selected. SetUserMeasurement is the single entry point for showing a measurement:
 * charts call it with their ChartControl for a new selection, and the list calls it with null to
 * put a stored selection back on the chart. The fields m_measurement, m_userMeasurementsCollection
 * and m_measurementSourceChartCtrl link these steps: the save, delete and replay handlers all read
 * them, and every change to the stored collection is saved at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using CPSProUI.PrintControls;
using CPSProUI.Providers;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using System.Windows.Threading;
using CPSProUI.ChartController;

namespace CPSProUI
{
    public partial class UserMeasurementWindow : Window
    {
        /// <summary>
        /// Items bound to the measurement list, kept newest first: the load sorts them that way and
        /// btnSave_Click inserts at index 0. Its CollectionChanged handler keeps btnPrint in step
        /// with the item count. The property is set to null in Window_Closing after the handler is
        /// detached.
        /// </summary>
        public ObservableCollection<UserMeasurementsProvider> UserMeasurements { get; private set; }

        /// <summary>
        /// Supplies the subject whose measurements are loaded, and is handed to the print plugin.
        /// When it or its Subject is null, nothing is loaded and the list stays empty.
        /// </summary>
        private SubjectProvider m_subjectProvider;

        /// <summary>
        /// Stored collection behind the list. Each add or remove through this window is followed by
        /// a Save with the same serializer kind that was used to read it. It stays null when there
        /// is no subject.
        /// </summary>
        private UserMeasurementsCollection m_userMeasurementsCollection;
        /// <summary>
        /// Measurement whose values are on display. Incoming measurements are compared against it,
        /// and btnSave_Click stores it.
        /// </summary>
        private UserMeasurement m_measurement;
        /// <summary>
        /// Chart whose Frequency turns seconds into sample indices and whose Model.ChartId decides
        /// which list entries are enabled. SetUserMeasurement replaces it whenever it is given a
        /// non-null source chart.
        /// </summary>
        private ChartControl m_measurementSourceChartCtrl;
        /// <summary>
        /// On a new instance the property is still null, so the first branch creates the collection
        /// and attaches the count handler. The handler touches btnPrint, so items may only be added
        /// after InitializeComponent has built the controls, which is why loading comes last. When
        /// the subject is present, chartControl must be non-null because the load reads its
        /// Model.ChartId.
        /// </summary>
        public UserMeasurementWindow(Window owner, UserProfileManager profileManager, ISerialization serialization, SubjectProvider subjectProvider, ChartControl chartControl)
        {
            if (UserMeasurements == null)
            {
                UserMeasurements = new ObservableCollection<UserMeasurementsProvider>();
                UserMeasurements.CollectionChanged += UserMeasurements_CollectionChanged;
            }
            else
            {
                UserMeasurements.Clear();
            }

            InitializeComponent();
            this.Owner = owner;
            // Font settings are copied from Application.Current.MainWindow, so a main window must
            // exist when this one is built.
            FontFamily = Application.Current.MainWindow.FontFamily;
            FontSize = Application.Current.MainWindow.FontSize;

            m_subjectProvider = subjectProvider;
            m_measurementSourceChartCtrl = chartControl;
            // The profile config is used only if a new stored collection has to be created.
            LoadUserMeasurements(serialization, profileManager.CurrentProfile.Config);
        }

        /// <summary>
        /// Fills UserMeasurements from the subject in four steps: read or create the stored
        /// collection, wrap each entry, sort by capture time and publish the result. Building a
        /// plain list first means the observable collection gets the items already in order. Each
        /// Add then raises CollectionChanged once.
        /// </summary>
        private void LoadUserMeasurements(ISerialization serialization, Prinonia.Core.Config.IReadOnlyConfig config)
        {
            UserMeasurements.Clear();

            List<UserMeasurementsProvider> measurements = new List<UserMeasurementsProvider>();

            // A null provider or a null subject skips the whole block, so an empty list is
            // published and the stored collection stays null.
            Subject subject = m_subjectProvider == null ? null : m_subjectProvider.Subject;
            if (subject != null)
            {
                SerializableObjectList<UserMeasurementsCollection> list = null;
                // Only the first collection that the subject returns is used. If the read throws,
                // the error is logged, list stays null and a new collection is created below.
                try
                {
                    list = subject.GetObjects<UserMeasurementsCollection>(SerializerKind.CPSpro2010);

                    if (list.Count > 0)
                    {
                        m_userMeasurementsCollection = list[0];
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError("Error loading user measurements", ex);
                }

                // Reached when nothing was read, either because the subject holds no collection or
                // because the read failed. The new collection is saved at once. It is appended to
                // list only when the read succeeded, since list is null after an exception.
                if (m_userMeasurementsCollection == null)
                {
                    m_userMeasurementsCollection = new UserMeasurementsCollection(serialization, config, subject, "usermeasurements");
                    m_userMeasurementsCollection.Save(SerializerKind.CPSpro2010);

                    list?.Add(m_userMeasurementsCollection);
                }

                // Null entries are skipped. An entry is enabled only when its ChartId equals the
                // source chart's ChartId. For example, with source chart 3 an entry from chart 3
                // can be selected, while an entry from chart 5 is listed but is deselected at once
                // in lstMeasurements_SelectionChanged.
                foreach (UserMeasurement m in m_userMeasurementsCollection)
                {
                    if (m != null)
                    {
                        UserMeasurementsProvider p = new UserMeasurementsProvider(m);
                        p.IsEnabled = m.ChartId == m_measurementSourceChartCtrl.Model.ChartId;
                        measurements.Add(p);
                    }
                }

                // The collection is saved again only if it reports unsaved changes after the
                // entries have been read.
                if (m_userMeasurementsCollection.IsDirty)
                {
                    m_userMeasurementsCollection.Save(SerializerKind.CPSpro2010);
                }
            }

            // Compares b to a, so the order is descending and the newest capture comes first. A
            // 10:05 measurement is listed above a 09:40 one.
            measurements.Sort((a, b) =>
                {
                    return b.UserMeasurement.CaptureTime.CompareTo(a.UserMeasurement.CaptureTime);
                });
            
            foreach (UserMeasurementsProvider m in measurements)
            {
                UserMeasurements.Add(m);
            }
        }

        /// <summary>
        /// Runs on every add, remove and clear. Print is available only while at least one entry is
        /// listed.
        /// </summary>
        void UserMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            btnPrint.IsEnabled = UserMeasurements.Count > 0;
        }

        /// <summary>
        /// Detaches the count handler before dropping the collection, so no further list changes
        /// reach btnPrint.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (UserMeasurements != null)
            {
                UserMeasurements.CollectionChanged -= UserMeasurements_CollectionChanged;
                UserMeasurements = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Decides whether an incoming measurement matches the one already shown, so that
        /// SetUserMeasurement can skip redundant updates. A null on either side counts as
        /// different, so the first measurement is always applied. Times are compared as sample
        /// indices at the current chart frequency rather than as raw seconds.
        /// </summary>
        private bool IsTheSameMeasurement(UserMeasurement measurement1, UserMeasurement measurement2)
        {
            if (measurement1 == null || measurement2 == null)
            {
                return false;
            }

            if (measurement1.ChartId != measurement2.ChartId) return false;                  // If not the same chart
            if (measurement1.ChannelDescriptor != measurement2.ChannelDescriptor) return false;           // If not the same ChannelType

            // Runs when either side has a vertical bound. Math.Round of NaN stays NaN and NaN
            // never equals a number, so a measurement with a vertical bound never matches one
            // without. When both are NaN, the vertical comparison is skipped.
            if (!double.IsNaN(measurement1.VerticalStart) || !double.IsNaN(measurement2.VerticalStart))
            { // Compare circumpneumatic selection
                if (Math.Round(measurement1.VerticalStart, 3) != Math.Round(measurement2.VerticalStart, 3)) return false;        // If not the same upper
                if (Math.Round(measurement1.Magnitude, 3) != Math.Round(measurement2.Magnitude, 3)) return false;        // If not the same lower
            }

            // Seconds are converted to samples with .NET's default banker's rounding. At 30 Hz,
            // Start 1.000 and 1.010 both give 30 (30.3 rounds to 30), while 1.020 gives 30.6,
            // which rounds to 31. At 30 Hz a value of 30.5 rounds to 30, not 31.
            int start1 = (int)Math.Round(measurement1.Start * m_measurementSourceChartCtrl.Frequency);
            int start2 = (int)Math.Round(measurement2.Start * m_measurementSourceChartCtrl.Frequency);
            if (start1 != start2) return false;                 // If not the same start

            int stop1 = (int)Math.Round(measurement1.Stop * m_measurementSourceChartCtrl.Frequency);
            int stop2 = (int)Math.Round(measurement2.Stop * m_measurementSourceChartCtrl.Frequency);
            if (stop1 != stop2) return false;                   // If not the same stop

            return true;
        }

        /// <summary>
        /// Shows a measurement's values and sets up the window around it. Callers must pass a
        /// non-null measurement, because the label code below reads its properties. When
        /// sourceChartControl is non-null, the measurement comes from that chart's new selection.
        /// When it is null, the measurement is a stored entry and is drawn back onto the current
        /// chart. Labels, title, error panel and the save button all follow from the measurement's
        /// channel type and error state.
        /// </summary>
        public void SetUserMeasurement(UserMeasurement measurement, ChartControl sourceChartControl)
        {
            if (IsTheSameMeasurement(m_measurement, measurement))
            {
                // return if the same measurement; don't set again
                return;
            }

            m_measurement = measurement;

            // The new chart becomes the frequency and ChartId source. The list selection is
            // cleared because the values shown now come from the chart. That raises
            // SelectionChanged with no added items, and the handler ignores it.
            if (sourceChartControl != null)
            {
                m_measurementSourceChartCtrl = sourceChartControl;
                lstMeasurements.SelectedItem = null;
            }
            else
            {
                // Replays the stored selection on the chart in samples. At 256 Hz, Start 2.5 s
                // becomes sample 640 and Stop 3.0 s becomes sample 768.
                int start = (int)Math.Round(measurement.Start * m_measurementSourceChartCtrl.Frequency);
                int stop = (int)Math.Round(measurement.Stop * m_measurementSourceChartCtrl.Frequency);
                // A NaN VerticalStart means a time-only selection. Otherwise the vertical range
                // runs from VerticalStart to VerticalStart plus Magnitude; for example,
                // VerticalStart 10 and Magnitude 4 give upper 10 and lower 14. SetSelection takes
                // lower before upper.
                if (double.IsNaN(measurement.VerticalStart))
                {
                    m_measurementSourceChartCtrl.SetSelection(measurement.ChannelDescriptor, start, stop);
                }
                else
                {
                    double upper = measurement.VerticalStart;
                    double lower = measurement.VerticalStart + measurement.Magnitude;
                    m_measurementSourceChartCtrl.SetSelection(measurement.ChannelDescriptor, start, stop, lower, upper);
                }
            }

            // Standard measurements
            lblStart.Visibility = System.Windows.Visibility.Visible;
            lblStop.Visibility = System.Windows.Visibility.Visible;
            lblDuration.Visibility = System.Windows.Visibility.Visible;
            lblMagnitude.Visibility = System.Windows.Visibility.Visible;

            // The four basic values are always shown, formatted to three decimals in the current
            // culture.
            lblStart.Content = measurement.Start.ToString("0.000");
            lblStop.Content = measurement.Stop.ToString("0.000");
            lblDuration.Content = measurement.Duration.ToString("0.000");
            lblMagnitude.Content = measurement.Magnitude.ToString("0.000");

            // Chooses which of the five extra rows (peak, length, rate, level, area) are visible.
            // Each of the four recognised channel types sets the visibility of all five, so no row
            // from a previous measurement stays visible. A negative value is shown as "--", with a
            // tooltip telling the user the selection holds too little data. An unrecognised type
            // changes only the title.
            if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
            {
                lblPeakLabel.Visibility = Visibility.Visible;
                lblPeak.Visibility = Visibility.Visible;
                if (measurement.PeakAmplitude < 0)
                {
                    lblPeak.Content = "--";
                    lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_pkamp");
                }
                else
                {
                    lblPeak.Content = measurement.PeakAmplitude.ToString("0.000");
                    lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_pkamp_resp");
                }

                lblLengthLabel.Visibility = Visibility.Visible;
                lblLength.Visibility = Visibility.Visible;
                if (measurement.Length < 0)
                {
                    lblLength.Content = "--";
                    lblLength.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_linelen");
                }
                else
                {
                    lblLength.Content = measurement.Length.ToString("0.000");
                    lblLength.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_linelen");
                }

                lblRateLabel.Visibility = Visibility.Visible;
                lblRate.Visibility = Visibility.Visible;
                if (measurement.Rate < 0)
                {
                    lblRate.Content = "--";
                    lblRate.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_resp");
                }
                else
                {
                    lblRate.Content = measurement.Rate.ToString("0.000");
                    lblRate.ToolTip = "The respiration rate (breaths per minute) for the selected respiration window.";
                }

                lblLevelLabel.Visibility = Visibility.Collapsed;
                lblLevel.Visibility = Visibility.Collapsed;
                lblAreaLabel.Visibility = Visibility.Collapsed;
                lblArea.Visibility = Visibility.Collapsed;

                if (measurement.ChannelDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
                {
                    Title = I18n.tr("");
                }
                else
                {
                    Title = I18n.tr("cpsproi18n_umwin__ar__measurements");
                }
            }
            else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
            {
                // For electrodermal channels, peak and level are visible. The rate row is filled
                // in but stays collapsed.
                lblPeakLabel.Visibility = Visibility.Visible;
                lblPeak.Visibility = Visibility.Visible;
                if (measurement.PeakAmplitude < 0)
                {
                    lblPeak.Content = "--";
                    lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_pkamp");
                }
                else
                {
                    lblPeak.Content = measurement.PeakAmplitude.ToString("0.000");
                    lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_pkamp");
                }

                lblLengthLabel.Visibility = Visibility.Collapsed;
                lblLength.Visibility = Visibility.Collapsed;

                lblRateLabel.Visibility = Visibility.Collapsed;
                lblRate.Visibility = Visibility.Collapsed;
                if (measurement.Rate < 0)
                {
                    lblRate.Content = "--";
                    lblRate.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_eda"); 
                }
                else
                {
                    lblRate.Content = measurement.Rate.ToString("0.000");
                    lblRate.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_eda_rate"); 
                }

                lblLevelLabel.Visibility = Visibility.Visible;
                lblLevel.Visibility = Visibility.Visible;
                if (measurement.Level < 0)
                {
                    lblLevel.Content = "--";
                    lblLevel.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_edatonic"); 
                }
                else
                {
                    lblLevel.Content = measurement.Level.ToString("0.000");
                    lblLevel.ToolTip = "The EDA tonic level expressed in μS for Conductance, or kΩ for Resistance respectively.";
                }

                lblAreaLabel.Visibility = Visibility.Collapsed;
                lblArea.Visibility = Visibility.Collapsed;

                Title = I18n.tr("cpsproi18n_umwin__eda__measurements");
            }
            else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
            {
                // Photoplethysmography shows peak, rate and area. Other cardiovascular channels
                // show peak, rate and the cuff level instead of the area, and format the rate to
                // two decimals rather than three.
                if (measurement.ChannelDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                {
                    lblPeakLabel.Visibility = Visibility.Visible;
                    lblPeak.Visibility = Visibility.Visible;
                    if (measurement.PeakAmplitude < 0)
                    {
                        lblPeak.Content = "--";
                        lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_pkamp");
                    }
                    else
                    {
                        lblPeak.Content = measurement.PeakAmplitude.ToString("0.000");
                        lblPeak.ToolTip = "The amplitude of the most significant change in blood pressure.";
                    }

                    lblLengthLabel.Visibility = Visibility.Collapsed;
                    lblLength.Visibility = Visibility.Collapsed;

                    lblRateLabel.Visibility = Visibility.Visible;
                    lblRate.Visibility = Visibility.Visible;
                    if (measurement.Rate < 0)
                    {
                        lblRate.Content = "--";
                        lblRate.ToolTip = "Insufficient data to calculate heart rate. Increase selection window size..";
                    }
                    else
                    {
                        lblRate.Content = measurement.Rate.ToString("0.000");
                        lblRate.ToolTip = "The heart rate (beats per minute) for the selected window.";
                    }

                    lblLevelLabel.Visibility = Visibility.Collapsed;
                    lblLevel.Visibility = Visibility.Collapsed;

                    lblAreaLabel.Visibility = Visibility.Visible;
                    lblArea.Visibility = Visibility.Visible;
                    if (measurement.Area<0)
                    {
                        lblArea.Content = "--";
                        lblArea.ToolTip = "Insufficient data to calculate the area. Increase selection window size..";
                    }
                    else
                    {
                        lblArea.Content = measurement.Area.ToString("0.000");
                        lblArea.ToolTip = "The area of the selected windows.";
                    }

                    Title = I18n.tr("");
                }
                else
                {
                    lblPeakLabel.Visibility = Visibility.Visible;
                    lblPeak.Visibility = Visibility.Visible;
                    if (measurement.PeakAmplitude < 0)
                    {
                        lblPeak.Content = "--";
                        lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_pkamp");
                    }
                    else
                    {
                        lblPeak.Content = measurement.PeakAmplitude.ToString("0.000");
                        lblPeak.ToolTip = "The amplitude of the most significant change in blood pressure.";
                    }

                    lblLengthLabel.Visibility = Visibility.Collapsed;
                    lblLength.Visibility = Visibility.Collapsed;

                    lblRateLabel.Visibility = Visibility.Visible;
                    lblRate.Visibility = Visibility.Visible;
                    if (measurement.Rate < 0)
                    {
                        lblRate.Content = "--";
                        lblRate.ToolTip = "Insufficient data to calculate heart rate. Increase selection window size..";
                    }
                    else
                    {
                        lblRate.Content = measurement.Rate.ToString("0.00");
                        lblRate.ToolTip = "The heart rate (beats per minute) for the selected window.";
                    }

                    lblLevelLabel.Visibility = Visibility.Visible;
                    lblLevel.Visibility = Visibility.Visible;
                    if (measurement.Level < 0)
                    {
                        lblLevel.Content = "--";
                        lblLevel.ToolTip = "Insufficient data to establish the cuff pressure level. Increase selection window size..";
                    }
                    else
                    {
                        lblLevel.Content = measurement.Level.ToString("0.000");
                        lblLevel.ToolTip = "The cuff pressure level expressed in mmHG for the selected area.";
                    }

                    lblAreaLabel.Visibility = Visibility.Collapsed;
                    lblArea.Visibility = Visibility.Collapsed;

                    Title = I18n.tr("");
                }
            }
            else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Movement)
            {
                // Movement channels show only peak amplitude and line length. Rate, level and area
                // are collapsed.
                lblPeakLabel.Visibility = Visibility.Visible;
                lblPeak.Visibility = Visibility.Visible;
                if (measurement.PeakAmplitude < 0)
                {
                    lblPeak.Content = "--";
                    lblPeak.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_pkamp");
                }
                else
                {
                    lblPeak.Content = measurement.PeakAmplitude.ToString("0.000");
                    lblPeak.ToolTip = "The amplitude of the most significant movement indication within the selection window.";
                }

                lblLengthLabel.Visibility = Visibility.Visible;
                lblLength.Visibility = Visibility.Visible;
                if (measurement.Length < 0)
                {
                    lblLength.Content = "--";
                    lblLength.ToolTip = I18n.tr("cpsproi18n_usermeas_tooltip_insuff_data_linelen");
                }
                else
                {
                    lblLength.Content = measurement.Length.ToString("0.000");
                    lblLength.ToolTip = "The calculated average line length in the selected area of the activity monitor tracing. Stronger reaction is indicated by larger lengths.";
                }

                lblRateLabel.Visibility = Visibility.Collapsed;
                lblRate.Visibility = Visibility.Collapsed;

                lblLevelLabel.Visibility = Visibility.Collapsed;
                lblLevel.Visibility = Visibility.Collapsed;

                lblAreaLabel.Visibility = Visibility.Collapsed;
                lblArea.Visibility = Visibility.Collapsed;

                Title = I18n.tr("cpsproi18n_umwin__am__measurements");
            }
            else
            {
                Title = I18n.tr("cpsproi18n_umwin__measurements");
            }

            // A measurement with an error replaces both value grids with the error text. Hidden,
            // unlike Collapsed, keeps the grids' layout space, so the window does not resize.
            if (measurement.HasError)
            {
                leftMeasurementsGrid.Visibility = Visibility.Hidden;
                rightMeasurementsGrid.Visibility = Visibility.Hidden;
                lblMeasurementsError.Visibility = Visibility.Visible;
                lblMeasurementsError.Content = measurement.GetError();
            }
            else
            {
                leftMeasurementsGrid.Visibility = Visibility.Visible;
                rightMeasurementsGrid.Visibility = Visibility.Visible;
                lblMeasurementsError.Visibility = Visibility.Hidden;
            }

            // Disable the save button if the current subject is in READ ONLY MODE! ... or measurement has an error
            btnSave.IsEnabled = !measurement.HasError && SubjectProvider.ActiveSubject.IsEditable;
        }

        /// <summary>
        /// Shows only the four basic values for a selection that has not been turned into a
        /// measurement, and collapses every extra row. It does not change m_measurement, the title,
        /// the error panel or the save button.
        /// </summary>
        public void UpdateSelectionInfo(double start, double stop, double duration, double magnitude)
        {
             // Standard measurements
            lblStart.Visibility = System.Windows.Visibility.Visible;
            lblStop.Visibility = System.Windows.Visibility.Visible;
            lblDuration.Visibility = System.Windows.Visibility.Visible;
            lblMagnitude.Visibility = System.Windows.Visibility.Visible;

            lblStart.Content = start.ToString("0.000");
            lblStop.Content = stop.ToString("0.000");
            lblDuration.Content = duration.ToString("0.000");
            lblMagnitude.Content = magnitude.ToString("0.000");

            lblPeakLabel.Visibility = Visibility.Collapsed;
            lblPeak.Visibility = Visibility.Collapsed;

            lblLengthLabel.Visibility = Visibility.Collapsed;
            lblLength.Visibility = Visibility.Collapsed;

            lblRateLabel.Visibility = Visibility.Collapsed;
            lblRate.Visibility = Visibility.Collapsed;

            lblLevelLabel.Visibility = Visibility.Collapsed;
            lblLevel.Visibility = Visibility.Collapsed;

            lblAreaLabel.Visibility = Visibility.Collapsed;
            lblArea.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A single click starts a window drag. A double click has ClickCount 2, so it does not
        /// start one.
        /// </summary>
        private void root_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Window.GetWindow(this).DragMove();
            }
        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The delete button sits inside the list item template. Its TemplatedParent is the
        /// ContentPresenter, whose Content is the row's provider. If any step fails to match, the
        /// method returns without doing anything.
        /// </summary>
        private void DeleteMeasurementButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) return;

            ContentPresenter presenter = element.TemplatedParent as ContentPresenter;
            if (presenter == null) return;

            UserMeasurementsProvider measurement = presenter.Content as UserMeasurementsProvider;
            if (measurement == null) return;

            //prevent deletions if the subject requires a new software version 
            if (SubjectProvider.ActiveSubject.Subject.RequiresNewerSoftware)
            {
                NavigationManager.ShowSubjectRequiresNewerVersionError(SubjectProvider.ActiveSubject.Subject, I18n.tr("cpsproi18n_info_subject_requires_newer_software_cannot_detele_measurements"));
                return;
            }

            if (NavigationManager.ShowConfirmation("Are you sure you want to delete this measurement?", "Delete Measurement?") == MessageBoxResult.Yes)
            {
                // The entry is removed from the stored collection first and saved if that changed
                // it. Then the row is removed from the list. That removal finds the row through
                // the provider's Equals and raises CollectionChanged, which updates btnPrint.
                m_userMeasurementsCollection.Remove(measurement.UserMeasurement);

                if (m_userMeasurementsCollection.IsDirty)
                {
                    m_userMeasurementsCollection.Save(SerializerKind.CPSpro2010);
                }

                UserMeasurements.Remove(measurement);
            }
        }

        /// <summary>
        /// Stores the measurement on display and lists it at the top. The button is disabled at
        /// once, so the same measurement cannot be saved twice. It is enabled again only when
        /// SetUserMeasurement accepts a different measurement without an error.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (m_measurement != null)
            {
                btnSave.IsEnabled = false;

                // The Contains check prevents a duplicate entry in the stored collection, but the
                // save and the list insert still run. Inserting at index 0 keeps the newest-first
                // order, and the new row is marked enabled without checking its ChartId.
                if (!m_userMeasurementsCollection.Contains(m_measurement))
                {
                    m_userMeasurementsCollection.Add(m_measurement);
                }

                m_userMeasurementsCollection.Save(SerializerKind.CPSpro2010);
                UserMeasurements.Insert(0, new UserMeasurementsProvider(m_measurement) { IsEnabled = true });
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The print plugin gets the same subject provider that the list was loaded from.
            NavigationManager.ShowPrintDialog(new PrintUserMeasurementPlugin(m_subjectProvider));
        }

        /// <summary>
        /// Has the same signature as SetUserMeasurement, so a delegate of this type can wrap that
        /// method.
        /// </summary>
        public delegate void SetMeasurementDelegate(UserMeasurement measurement, ChartControl sourceChartControl);

        /// <summary>
        /// Only the first added item is used. An enabled entry is replayed on the chart through
        /// SetUserMeasurement with a null chart. A disabled entry, one from another chart, is
        /// deselected at once. The deselection raises this handler again with no added items, which
        /// does nothing.
        /// </summary>
        private void lstMeasurements_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                UserMeasurementsProvider p = e.AddedItems[0] as UserMeasurementsProvider;
                if (p != null && p.UserMeasurement != null)
                {
                    if (p.IsEnabled)
                    {
                        SetUserMeasurement(p.UserMeasurement, null);
                    }
                    else
                    {
                        lstMeasurements.SelectedItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// List row for one stored measurement. It computes its display strings once, in the
        /// constructor, so they do not follow later changes to the wrapped measurement. IsEnabled
        /// is set by the window to mark rows from the source chart.
        /// </summary>
        public class UserMeasurementsProvider
        {
            public UserMeasurementsProvider(UserMeasurement userMeasurement)
            {
                this.UserMeasurement = userMeasurement;
                this.ProcessListHeader(userMeasurement);
                this.Content = this.ProcessListContent(userMeasurement);
            }

            public UserMeasurement UserMeasurement { get; private set; }

            public string ChartName { get; private set; }
            public string ChannelAndQuestion { get; private set; }
            public string CaptureTime { get; private set; }
            public string Content { get; private set; }

            public bool IsEnabled { get; set; }

            /// <summary>
            /// Two rows are equal when they wrap equal measurements. ObservableCollection.Remove in
            /// DeleteMeasurementButton_Click relies on this.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is UserMeasurementsProvider))
                {
                    return false;
                }

                return this.UserMeasurement.Equals((obj as UserMeasurementsProvider).UserMeasurement);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Builds the row body in up to three lines: start and stop, then duration and
            /// magnitude, then values for the channel type. Each negative value prints as "--".
            /// Level prints "--" only when it is exactly -1, so other negative levels are formatted
            /// as numbers. For an unrecognised channel type the text ends after the line break that
            /// follows the second line.
            /// </summary>
            private string ProcessListContent(UserMeasurement measurement)
            {
                StringBuilder builder = new StringBuilder();

                builder.Append(I18n.tr(""));
                builder.Append(" ");
                builder.Append(measurement.Start.ToString("0.000"));
                builder.Append(", ");
                builder.Append(I18n.tr(""));
                builder.Append(" ");
                builder.Append(measurement.Stop.ToString("0.000"));
                builder.AppendLine();

                builder.Append(I18n.tr("cpsproi18n_umwin__list_duration"));
                builder.Append(" ");
                builder.Append(measurement.Duration.ToString("0.000"));
                builder.Append(", ");
                builder.Append(I18n.tr("cpsproi18n_umwin__list_magnitude"));
                builder.Append(" ");
                builder.Append(measurement.Magnitude < 0 ? "--" : measurement.Magnitude.ToString("0.000"));
                builder.AppendLine();

                if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
                {
                    builder.Append(String.Format("{0} {1}", I18n.tr(""), measurement.PeakAmplitude < 0 ? "--" : measurement.PeakAmplitude.ToString("0.000")));
                    builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Length < 0 ? "--" : measurement.Length.ToString("0.000")));
                    builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Rate < 0 ? "--" : measurement.Rate.ToString("0.000")));
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
                {
                    builder.Append(String.Format("{0} {1}", I18n.tr(""), measurement.PeakAmplitude < 0 ? "--" : measurement.PeakAmplitude.ToString("0.000")));
                    builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Rate < 0 ? "--" : measurement.Rate.ToString("0.000")));
                    builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Level == -1 ? "--" : measurement.Level.ToString("0.000")));
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
                {
                    if (measurement.ChannelDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                    {
                        builder.Append(String.Format("{0} {1}", I18n.tr(""), measurement.PeakAmplitude < 0 ? "--" : measurement.PeakAmplitude.ToString("0.000")));
                        builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Rate < 0 ? "--" : measurement.Rate.ToString("0.000")));
                        builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Area < 0 ? "--" : measurement.Area.ToString("0.000")));
                    }
                    else
                    {
                        builder.Append(String.Format("{0} {1}", I18n.tr(""), measurement.PeakAmplitude < 0 ? "--" : measurement.PeakAmplitude.ToString("0.000")));
                        builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Rate < 0 ? "--" : measurement.Rate.ToString("0.000")));
                        builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Level == -1 ? "--" : measurement.Level.ToString("0.000")));
                    }
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Movement)
                {
                    builder.Append(String.Format("{0} {1}", I18n.tr(""), measurement.PeakAmplitude < 0 ? "--" : measurement.PeakAmplitude.ToString("0.000")));
                    builder.Append(String.Format(", {0} {1}", I18n.tr(""), measurement.Length < 0 ? "--" : measurement.Length.ToString("0.000")));
                }

                return builder.ToString();
            }

            /// <summary>
            /// Derives a short channel tag from the channel type plus its area or method, and sets
            /// the header strings. A photoplethysmography channel with question label Q3 gives "PLE
            /// / Q3". An unrecognised type leaves the tag empty, giving " / Q3". Every movement
            /// area other than Seat is tagged AM2.
            /// </summary>
            private void ProcessListHeader(UserMeasurement measurement)
            {
                string channel = string.Empty;
                if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
                {
                    if (measurement.ChannelDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
                    {
                        channel = "TR";
                    }
                    else if (measurement.ChannelDescriptor.Area == SignalDescriptor.DescriptorArea.Abdominal)
                    {
                        channel = "AR";
                    }
                    else
                    {
                        channel = "RS";
                    }
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
                {
                    channel = "EDA";
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
                {
                    if (measurement.ChannelDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                    {
                        channel = "PLE";
                    }
                    else
                    {
                        channel = "BP";
                    }
                }
                else if (measurement.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Movement)
                {
                    if (measurement.ChannelDescriptor.Area == SignalDescriptor.DescriptorArea.Seat)
                    {
                        channel = "AM1";
                    }
                    else
                    {
                        channel = "AM2";
                    }
                }

                this.ChartName = Global.GetChartHeaderLabel(measurement.ChartId);
                this.ChannelAndQuestion = channel + " / " + measurement.QuestionLabel;
                // Date and time use the current culture's short formats.
                this.CaptureTime = String.Format("{0} {1}", measurement.CaptureTime.ToShortDateString(), measurement.CaptureTime.ToShortTimeString());
            }
        }
    }
}
