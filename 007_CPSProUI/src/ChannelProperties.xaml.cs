/*
 * Shows and edits the settings of one chart channel in a popup. The constructor reads the
 * channel's signal descriptor to build the header and source texts and to pick a config path for
 * the shares picker. It also binds the color picker to the channel's color node and, when a
 * channel model exists, loads its edits and mirrors its filter and active-region state into
 * dependency properties. Each dependency-property callback writes a toggle straight back into the
 * channel model or canvas. Opening the popup subscribes to the owner control's visibility, and
 * closing unsubscribes and detaches from the model. ChannelPropertiesConfig, applied through
 * Config, decides which options and stats are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CPSCore.CPS;
using WpfChart;
using CPSProUI.ChartController;
using CPSProUI.ChartController.Wpf;
using Prinonia.Core;
using Prinonia.Controls;
using System.Collections.ObjectModel;
using Prinonia.Core.Config;
using CPSProUI.Providers;
using System.Collections.Generic;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ChannelProperties.xaml
    /// </summary>
    public partial class ChannelProperties : Popup
    {
        /// <summary>
        /// Holds which options the popup shows. The default is one ChannelPropertiesConfig instance
        /// shared by every popup, and it never passes through OnConfigPropertyChanged, because WPF
        /// runs that callback only when a value is assigned.
        /// </summary>
        public static DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(ChannelPropertiesConfig), typeof(ChannelProperties),
            new PropertyMetadata(new ChannelPropertiesConfig(true, true, true, true), new PropertyChangedCallback(OnConfigPropertyChanged)));


        #region Ctors
        public ChannelProperties(System.Windows.Controls.Control owner, IViewElement<ChannelCanvas, Channel> channel)
        {
            // Created before InitializeComponent so that any binding the markup sets up finds a
            // non-null collection; the property has no change notification, so a later assignment
            // would not reach bindings.
            ChannelEdits = new ObservableCollection<ChannelEditProvider>();
            InitializeComponent();
            this.m_visual = channel.Visual;
            this.m_model = channel.Model;
            this.m_control = owner;

            // Each listed moniker picks the config path for its shares setting, and both
            // electrodermal monikers share one path; any other signal leaves the path null, which
            // hides the shares section and makes the restore-defaults button do nothing.
            var sigDescrip = SignalDescriptor.FromString(m_visual.SignalDescriptor);
            var sigMoniker = sigDescrip.ToCPSMoniker();
            m_sharesConfigPath = null;
            switch(sigMoniker)
            {
                case SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    m_sharesConfigPath = "channels_abdominal-respiration_shares";
                    break;
                case SignalDescriptor.CPSMoniker.ThoracicRespiration:
                    m_sharesConfigPath = "channels_thoracic-respiration_shares";
                    break;
                case SignalDescriptor.CPSMoniker.SkinConductance:
                    m_sharesConfigPath = "channels_electrodermal_shares";
                    break;
                case SignalDescriptor.CPSMoniker.SkinResistance:
                    m_sharesConfigPath = "channels_electrodermal_shares";
                    break;
                case SignalDescriptor.CPSMoniker.BloodPressure:
                    m_sharesConfigPath = "channels_cuff-pressure_shares";
                    break;
                case SignalDescriptor.CPSMoniker.Plethysmograph:
                    m_sharesConfigPath = "channels_plethysmograph_shares";
                    break;
                case SignalDescriptor.CPSMoniker.ActivityMonitor:
                    m_sharesConfigPath = "channels_activity-monitor_shares";
                    break;
                case SignalDescriptor.CPSMoniker.Aux1:
                    m_sharesConfigPath = "channels_aux_shares";
                    break;
                case SignalDescriptor.CPSMoniker.ActivityMonitor2:
                    m_sharesConfigPath = "channels_activity-monitor2_shares";
                    break;
                default:
                    break;
            }

            lblHeaderTitle.Content = GetTranslatedSignalTypeFromDescriptor(sigDescrip);
            chanInfoSource.Text = GetTranslatedSignalSourceFromDescriptor(sigDescrip);

            if (m_sharesConfigPath != null)
            {
                // TwoWay with the PropertyChanged trigger writes every change in the number picker
                // straight to the active config, with no apply step.
                npShares.SetBinding(NumberPicker.NumberProperty,
                    new Binding(m_sharesConfigPath)
                    {
                        Source = ActiveConfigProvider.Instance,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Mode = BindingMode.TwoWay,
                    });
            }
            else
            {
                // Without a config path there is nothing to bind the shares picker to.
                divShares.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.m_model == null)
            {
                // With no channel model there are no edits, so the edits tab is hidden.
                tabEdits.Visibility = System.Windows.Visibility.Collapsed;
            }

            #region Colors

            // Finds the top-level "channels" node by a case-insensitive name match and, inside it,
            // the node named "<configuration name>.color". Both voice channels map to "voice", so
            // they edit one shared color. A null name or a missing node ends the search with the
            // picker left unbound.
            var channelsNode = ActiveConfigProvider.Instance.GetChildren();
            foreach (var node in channelsNode)
            {
                if (string.Compare(node.Name, "channels", true) == 0)
                {
                    var nodename = SignalDescriptor.GetNameForConfiguration(SignalDescriptor.FromString(this.m_visual.SignalDescriptor));
                    if (nodename == null) { break; }
                    if (nodename == "examiner-voice" || nodename == "subject-voice") { nodename = "voice"; }
                    var channelnode = node.GetNode(string.Format("{0}{1}", nodename, ".color"));
                    if (channelnode == null) { break; }
                    this.colorPicker1.SetBinding(ColorSelectorControl.SelectedColorProperty, new System.Windows.Data.Binding("Value") { Mode = System.Windows.Data.BindingMode.TwoWay, Source = channelnode });
                    // The chart background brush is bound one-way as the opposite-color
                    // constraint, so the picker is told about the current background whenever it
                    // changes.
                    this.colorPicker1.SetBinding(ColorSelectorControl.OppositeColorConstraintProperty, new System.Windows.Data.Binding("styling_chartbackgroundbrush") { Mode = BindingMode.OneWay, Source = ActiveConfigProvider.Instance });
                    break;
                }
            }

            #endregion


            #region Edits
            if (this.m_model != null)
            {
                LoadEdits(m_model, m_visual);
                // Keeps the edit list in step with the model while the popup is open; root_Closed
                // removes this handler again.
                m_model.EditCollectionChanged += new EditCollectionChangedHandler(chanModel_EditCollectionChanged);

                this.Detrend = (m_model.FilterMask & DataFilterType.Detrend) != 0;
                this.Filter = (m_model.FilterMask & DataFilterType.Highpass) != 0;
                // Setting ActiveFormatting to false moves it off its default of true, so the
                // callback runs and writes TimeRange.Whole, which turns an Unspecified region into
                // Whole. A specific region leaves the value at true, so no callback runs and the
                // range is kept.
                this.ActiveFormatting = ((m_model.ActiveTimeRegion != TimeRange.Whole) && (m_model.ActiveTimeRegion != TimeRange.Unspecified));
            }
            #endregion
            #region Baseline

            if (this.m_visual != null)
            {
                // The default is true, so only a canvas mode of false changes the value and runs
                // the callback, which writes the same value back and redraws.
                this.ToggleBaselineDisplay = this.m_visual.ToggleBaselineDisplayMode;
            }
            #endregion
        }

        /// <summary>
        /// Builds the header text from the descriptor's type, using the method for cardiovascular
        /// signals and the area for respiration. A cardiovascular signal with another method is
        /// translated from an empty key, and an unlisted type gives an empty string.
        /// </summary>
        private string GetTranslatedSignalTypeFromDescriptor(SignalDescriptor signalDescriptor)
        {
            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
            {
                if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_cardio_blood_pressure");
                }
                if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_cardio_plethysmograph");
                }
                return i18n.I18n.tr("");
            }

            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_thoracic_respiration");
                }
                if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Abdominal)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_abdominal_respiration");
                }
                return i18n.I18n.tr("cpsproi18n_chaninfo_respiration");
            }

            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Movement)
            {
                return i18n.I18n.tr("cpsproi18n_chaninfo_activitymonitor");
            }
            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
            {
                return i18n.I18n.tr("cpsproi18n_chaninfo_electrodermal_response");
            }
            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Audio)
            {
                return i18n.I18n.tr("cpsproi18n_chaninfo_voice");
            }

            return "";
        }
        
        /// <summary>
        /// Builds the source line from the descriptor's type plus its method or area. Some
        /// combinations fall through to the empty string at the end, such as a pneumatic
        /// cardiovascular signal at an area other than finger or arm, or an electrodermal signal
        /// with an unlisted method.
        /// </summary>
        private string GetTranslatedSignalSourceFromDescriptor(SignalDescriptor signalDescriptor)
        {
            if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
            {
                if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_cardio_plethysmograph_source_finger");
                }
                else if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                {
                    if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Finger)
                    {
                        return i18n.I18n.tr("cpsproi18n_chaninfo_cardio_blood_pressure_source_finger");
                    }
                    else if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Arm)
                    {
                        return i18n.I18n.tr("cpsproi18n_chaninfo_cardio_blood_pressure_source_arm");
                    }
                }
            }
            else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_respiration_source_pneumo");
                }
                else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Piezoelectric)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_respiration_source_piezo");
                }
                return i18n.I18n.tr("cpsproi18n_chaninfo_respiration");
            }
            else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Movement)
            {
                if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Seat)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_activitymonitor_area_seat");
                }
                else if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Foot)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_activitymonitor_area_foot");
                }
                else if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Arm)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_activitymonitor_area_arm");
                }
                return i18n.I18n.tr("cpsproi18n_chaninfo_activitymonitor_source_movementsensor");
            }
            else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
            {
                if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_eda_source_resistance");
                }
                else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Conductance)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_eda_source_conductance");
                }
                else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Potential)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_eda_source_potential");
                }
            }
            else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Audio)
            {
                if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Subject)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_voice_source_subject");
                }
                else if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Examiner)
                {
                    return i18n.I18n.tr("cpsproi18n_chaninfo_voice_source_examiner");
                }
            }

            return "";
        }
        #endregion
        /// <summary>
        /// Each event comes with new Edit objects, wrapped again here. Contains and Remove match
        /// them through ChannelEditProvider.Equals, which compares the wrapped edits, so an added
        /// edit already listed is skipped, and a removed edit is found even though the wrapper is a
        /// new object.
        /// </summary>
        private void chanModel_EditCollectionChanged(object sender, EditCollectionChangedEventArgs e)
        {
            foreach (var item in e.EditsAdded)
            {
                if (!this.ChannelEdits.Contains(new ChannelProperties.ChannelEditProvider(item)))
                    this.ChannelEdits.Add(new ChannelProperties.ChannelEditProvider(item));
            }
            foreach (var item in e.EditsRemoved)
            {
                var prov = new ChannelEditProvider(item);
                if (this.ChannelEdits.Contains(prov))
                {
                    this.ChannelEdits.Remove(prov);
                }
            }
        }

        /// <summary>
        /// Wraps one Edit for the edits list, adding a translated display name and a bindable
        /// enabled flag. Two wrappers are equal when their edits are equal.
        /// </summary>
        public class ChannelEditProvider
        {
            private Edit m_edit;
            public ChannelEditProvider(Edit edit)
            {
                m_edit = edit;
            }

            public string Name
            {
                get
                {
                    // The key is the edit type's text, lower-cased with its spaces removed, after
                    // a fixed prefix; a type whose text is "Time Shift" would look up
                    // "cpsproi18n_channelproperties__edit_timeshift". An empty translation gives
                    // String.Empty.
                    if (!String.IsNullOrEmpty(m_edit.Type.ToString()))
                    {
                        String answerString = m_edit.Type.ToString().ToLower().Replace(" ", "");
                        answerString = i18n.I18n.tr("cpsproi18n_channelproperties__edit_" + answerString);
                        if (!String.IsNullOrEmpty(answerString)) 
                        { return answerString; }
                    }
                    return String.Empty;
                }
            }
            public bool IsEnabled
            {
                get { return m_edit.Enabled; }
                // Writes only when the value differs, so rebinding the same value leaves the Edit
                // untouched.
                set { if (m_edit.Enabled != value) m_edit.Enabled = value; }
            }

            public Edit Edit { get { return this.m_edit; } }
            public override bool Equals(object obj)
            {
                // A null or any other type fails this test and is never equal.
                if (!(obj is ChannelEditProvider))
                    return false;
                return this.Edit.Equals((obj as ChannelEditProvider).Edit);
            }
        }

        private void LoadEdits(Channel chanModel, ChannelCanvas chanCanvas)
        {
            // Clearing first lets a reload replace the list instead of appending duplicates.
            this.ChannelEdits.Clear();
            foreach (Edit e in chanModel.GetEditsEnumerable())
            {
                this.ChannelEdits.Add(new ChannelEditProvider(e));
            }
        }


        public ChannelPropertiesConfig Config
        {
            get { return (ChannelPropertiesConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>
        /// Shows or hides each option from the new config. A non-null StatsLabel shows the stats
        /// group with that header and the min and max texts, and null hides it. Nothing happens
        /// when Config is set to null.
        /// </summary>
        private static void OnConfigPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelProperties chanProps = d as ChannelProperties;
            ChannelPropertiesConfig config = e.NewValue as ChannelPropertiesConfig;
            if (chanProps != null && config != null)
            {
                chanProps.chkDetrend.Visibility = config.DetrendEnabled ? Visibility.Visible : Visibility.Collapsed;
                chanProps.chkFilter.Visibility = config.FilterEnabled ? Visibility.Visible : Visibility.Collapsed;
                chanProps.chkActiveFormatting.Visibility = config.ActiveFormattingEnabled ? Visibility.Visible : Visibility.Collapsed;
                chanProps.ToggleBaselineOptionVisible = config.ToggleBaselineEnabled ? Visibility.Visible : Visibility.Collapsed;

                if (config.StatsLabel != null)
                {
                    chanProps.grpStats.Visibility = Visibility.Visible;
                    chanProps.grpStats.Header = config.StatsLabel;
                    chanProps.lblMinValue.Text = config.MinValue;
                    chanProps.lblMaxValue.Text = config.MaxValue;
                }
                else
                {
                    chanProps.grpStats.Visibility = Visibility.Collapsed;
                }
            }
        }
    


        #region Basic Stuff

        private void root_Closed(object sender, EventArgs e)
        {
            // Releases the edit wrappers, detaches from the model's edit event (a new delegate
            // over the same instance and method matches the one added), and drops the model
            // reference. It also undoes the visibility subscription made in root_Opened, so each
            // open and close keeps the subscriptions balanced.
            this.ChannelEdits.Clear();
            if (this.m_model != null)
            {
                this.m_model.EditCollectionChanged -= new EditCollectionChangedHandler(chanModel_EditCollectionChanged);
                this.m_model = null;
            }
            m_control.IsVisibleChanged -= m_control_IsVisibleChanged;
        }


        void m_control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closes the popup whenever the owner control stops being visible, so it does not stay
            // on screen without it.
            if (!(sender as System.Windows.Controls.Control).IsVisible)
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// Subscribes here rather than in the constructor because root_Closed unsubscribes, so a
        /// popup opened several times holds one subscription at a time.
        /// </summary>
        private void root_Opened(object sender, EventArgs e)
        {
            m_control.IsVisibleChanged += m_control_IsVisibleChanged;

            colorPicker1.Focus();
            
            // The color picker is hidden while the popup captures the mouse and is shown again
            // afterwards. Setting StaysOpen to false lets WPF close the popup on a click outside
            // it.
            colorPicker1.Visibility = System.Windows.Visibility.Collapsed;
            this.CaptureMouse();
            StaysOpen = false;
            colorPicker1.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        public ObservableCollection<ChannelEditProvider> ChannelEdits { get; private set; }

        /// <summary>
        /// Setting the bit uses OR. Clearing XORs the mask with its own Detrend bit, which removes
        /// the bit when present and is a no-op when absent. With the mask Detrend|Highpass, the AND
        /// gives Detrend and the XOR leaves Highpass; without Detrend, the AND gives 0 and the mask
        /// is unchanged.
        /// </summary>
        private static void OnDetrendChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (ChannelProperties)d;
            var n = (bool)e.NewValue;
            if (n)
            {
                obj.m_model.FilterMask |= DataFilterType.Detrend;
            }
            else
            {
                obj.m_model.FilterMask ^= (obj.m_model.FilterMask & DataFilterType.Detrend);
            }
        }
        public static DependencyProperty DetrendProperty =
            DependencyProperty.Register("Detrend", typeof(bool), typeof(ChannelProperties), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnDetrendChanged)));

        private bool Detrend
        {
            get { return (bool)GetValue(DetrendProperty); }
            set { SetValue(DetrendProperty, value); }
        }

        /// <summary>
        /// Works like OnDetrendChanged on the Highpass bit, leaving every other bit of FilterMask
        /// as it was.
        /// </summary>
        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (ChannelProperties)d;
            var n = (bool)e.NewValue;
            if (n)
            {
                obj.m_model.FilterMask |= DataFilterType.Highpass;
            }
            else
            {
                obj.m_model.FilterMask ^= (obj.m_model.FilterMask & DataFilterType.Highpass);
            }
        }
        public static DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(bool), typeof(ChannelProperties), new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnFilterChanged)));

        private bool Filter
        {
            get { return (bool)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// When checked with at least two questions, the region starts at the first question's
        /// onset. It ends at the last question's offset when that is later than the start,
        /// otherwise at the last question's onset when that is later. With neither, with fewer than
        /// two questions, or when unchecked, the region is Whole. With a first onset of 10, a last
        /// offset of 5 and a last onset of 50, the region is 10 to 50.
        /// </summary>
        private static void OnActiveFormattingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (ChannelProperties)d;
            bool isChecked = (bool)e.NewValue;
            if (isChecked)
            {
                List<Question> questions = obj.m_model.Chart.Questions;
                if (questions.Count > 1)
                {
                    TimeOffset start = TimeOffset.FromBeggining(questions[0].TimeOnset);
                    // Sometimes, offset is not set to meaningful value, using onset will correct these cases
                    if (questions[questions.Count - 1].TimeOffset > questions[0].TimeOnset)
                    {
                        TimeOffset end = TimeOffset.FromBeggining(questions[questions.Count - 1].TimeOffset);
                        obj.m_model.ActiveTimeRegion = new TimeRange(start, end);
                    }
                    else if (questions[questions.Count - 1].TimeOnset > questions[0].TimeOnset)
                    {
                        TimeOffset end = TimeOffset.FromBeggining(questions[questions.Count - 1].TimeOnset);
                        obj.m_model.ActiveTimeRegion = new TimeRange(start, end);
                    }
                    else
                    {
                        obj.m_model.ActiveTimeRegion = TimeRange.Whole;
                    }
                }
                else
                {
                    obj.m_model.ActiveTimeRegion = TimeRange.Whole;
                }
            }
            else
            {
                obj.m_model.ActiveTimeRegion = TimeRange.Whole;
            }
        }
        /// <summary>
        /// The default of true matters. The constructor's assignment of false triggers the
        /// callback, while an assignment of true does not.
        /// </summary>
        public static DependencyProperty ActiveFormattingProperty =
            DependencyProperty.Register("ActiveFormatting", typeof(bool), typeof(ChannelProperties), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnActiveFormattingChanged)));

        private bool ActiveFormatting
        {
            get { return (bool)GetValue(ActiveFormattingProperty); }
            set { SetValue(ActiveFormattingProperty, value); }
        }

        /// <summary>
        /// Pushes the flag to the canvas and invalidates it, so it redraws with the new baseline
        /// mode at once.
        /// </summary>
        private static void OnToggleBaselineDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (ChannelProperties)d;
            bool isChecked = (bool)e.NewValue;
            obj.m_visual.ToggleBaselineDisplayMode = isChecked;
            obj.m_visual.InvalidateVisual();
        }
        public static DependencyProperty ToggleBaselineDisplayProperty =
        DependencyProperty.Register("ToggleBaselineDisplay", typeof(bool), typeof(ChannelProperties), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnToggleBaselineDisplayChanged)));

        private bool ToggleBaselineDisplay
        {
            get { return (bool)GetValue(ToggleBaselineDisplayProperty); }
            set { SetValue(ToggleBaselineDisplayProperty, value); }
        }

        /// <summary>
        /// Starts collapsed and is set only by OnConfigPropertyChanged from ToggleBaselineEnabled.
        /// </summary>
        public static DependencyProperty ToggleBaselineOptionVisibleProperty =
            DependencyProperty.Register("ToggleBaselineOptionVisible", typeof(Visibility), typeof(ChannelProperties), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.None));

        public Visibility ToggleBaselineOptionVisible
        {
            get { return (Visibility)GetValue(ToggleBaselineOptionVisibleProperty); }
            set { SetValue(ToggleBaselineOptionVisibleProperty, value); }
        }

        /// <summary>
        /// The default text is translated once, when the type is first initialized, and is shared
        /// by every instance; a later language change does not update it.
        /// </summary>
        public static DependencyProperty ToggleBaselineOptionNameProperty =
            DependencyProperty.Register("ToggleBaselineOptionName", typeof(string), typeof(ChannelProperties), new FrameworkPropertyMetadata(i18n.I18n.tr("cpsproi18n_chanprops_togglebaseline"), FrameworkPropertyMetadataOptions.None));

        public string ToggleBaselineOptionName
        {
            get { return (string)GetValue(ToggleBaselineOptionNameProperty); }
            set { SetValue(ToggleBaselineOptionNameProperty, value); }
            
        }

        #region Edits
        /// <summary>
        /// Walks from the clicked button to its templated ContentPresenter to reach the
        /// ChannelEditProvider of that row, and silently returns if any link is missing or if no
        /// chart element has focus.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var trigger = sender as FrameworkElement;
            if (trigger == null)
                return;
            var prov = trigger.TemplatedParent as ContentPresenter;
            if (prov == null)
                return;
            var obj = prov.Content as ChannelEditProvider;
            if (obj == null)
                return;

            var chart = Global.FocusedElement as IViewElement<ChartControl, Chart>;
            if (chart == null)
                return;
            var channel = m_model;

            // A chart that needs newer software is not modified, because the delete is saved right
            // away below.
            if (chart.Model.RequiresNewerSoftware)
            {
                NavigationManager.ShowChartRequiresNewerVersionError(chart.Model, i18n.I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                return;
            }

            var result = NavigationManager.ShowConfirmation(i18n.I18n.tr("cpsproi18n_channelproperties__are_you_sure_delete"), 
                i18n.I18n.tr("cpsproi18n_channelproperties__delete_edit"));
            if (result == MessageBoxResult.Yes)
            {
                // Only after a Yes is the edit disabled, removed from this popup's channel and the
                // focused chart saved in the CPSpro2010 format.
                obj.IsEnabled = false;
                channel.RemoveEdit(obj.Edit);
                chart.Model.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
            }

        }

        #endregion

        #region Shares
        /// <summary>
        /// Uses underscores so that it can serve as a binding path on the config provider. The
        /// restore below turns them into dots, so "channels_aux_shares" becomes the node path
        /// "channels.aux.shares", and hyphens inside a name are kept.
        /// </summary>
        String m_sharesConfigPath;
        void btnDefaultShares_Click(object sender, RoutedEventArgs e)
        {
            if (m_sharesConfigPath != null)
            {
                // Restores only the node for this channel's shares from the default config into
                // the current profile's config.
                var profileMgr = CPSProUI.Global.UserProfileManager;
                var profileConfig = profileMgr.CurrentProfile.Config;
                var defaultConfig = profileMgr.GetDefaultConfig(null);
                profileConfig.RestoreFromDefault(m_sharesConfigPath.Replace('_', '.'), defaultConfig);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null when the popup was opened without a channel model, and set to null again in
        /// root_Closed. The Detrend, Filter and ActiveFormatting callbacks dereference it.
        /// </summary>
        private CPSCore.CPS.Channel m_model;
        /// <summary>
        /// The canvas that supplies the signal descriptor and receives the baseline display mode.
        /// </summary>
        private ChannelCanvas m_visual;
        /// <summary>
        /// The owner control whose loss of visibility closes the popup.
        /// </summary>
        private System.Windows.Controls.Control m_control;
        #endregion
    }

    /// <summary>
    /// Its setters are private, so a config's options cannot change after construction. The
    /// parameterless constructor leaves every option off, and both shorter constructors leave
    /// StatsLabel null, which hides the stats group. The longest constructor sets StatsLabel,
    /// MinValue and MaxValue for that group.
    /// </summary>
    public class ChannelPropertiesConfig
    {
        public ChannelPropertiesConfig()
        {
            DetrendEnabled = false;
            FilterEnabled = false;
            ToggleBaselineEnabled = false;
            StatsLabel = null;
        }

        public ChannelPropertiesConfig(bool detrend, bool filter, bool activeFormatting, bool toggleBaseline)
        {
            DetrendEnabled = detrend;
            FilterEnabled = filter;
            ActiveFormattingEnabled = activeFormatting;
            ToggleBaselineEnabled = toggleBaseline;
            StatsLabel = null;
        }

        public ChannelPropertiesConfig(bool detrend, bool filter, bool activeFormatting, bool toggleBaseline, string statsLabel, string min, string max)
        {
            DetrendEnabled = detrend;
            FilterEnabled = filter;
            ActiveFormattingEnabled = activeFormatting;
            ToggleBaselineEnabled = toggleBaseline;
            StatsLabel = statsLabel;
            MinValue = min;
            MaxValue = max;
        }

        public bool DetrendEnabled { get; private set; }
        public bool FilterEnabled { get; private set; }
        public bool ToggleBaselineEnabled { get; private set; }
        public bool ActiveFormattingEnabled { get; private set; }
        public string StatsLabel { get; private set; }
        public string MinValue { get; private set; }
        public string MaxValue { get; private set; }
    }
}
