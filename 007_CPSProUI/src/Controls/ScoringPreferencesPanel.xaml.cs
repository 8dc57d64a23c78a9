/*
 * Backs the scoring preferences panel for two features, the scoring window and the eda offset,
 * each with a line style, a use-on-questions choice and an offset in seconds. All values are read
 * from and written to ActiveConfigProvider.Instance under dotted keys such as
 * scoring.scoring-window.line-style, not through bindings in this code. The constructor sets Node,
 * loads the XAML and applies the ColorSelector style to the two color pickers. It then runs six
 * setup methods that select each control's starting value; for the combo boxes they also attach
 * SelectionChanged handlers that write the choice back. RefreshControlsFromConfig re-reads the
 * same keys when Node changes, and the two LostFocus handlers validate, clamp and save the offset
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CPSProUI.Providers;
using Prinonia.Core;

using Color = System.Windows.Media.Color;

// IMPORTANT: IF ADDING OR CHANGING PREFERENCES IN THIS FILE, _MAKE_SURE_ TO UPDATE PreferencesReportPanel, which mirrors 
//      the preferences here!

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for ScoringPreferencesPanel.xaml
    /// </summary>
    public partial class ScoringPreferencesPanel : PreferencesPanelBase, IDisposable
    {
        /// <summary>
        /// Each boolean choice property below defaults to a true, false list created once at
        /// registration.
        /// </summary>
        public static DependencyProperty ScoreRespSeparatelyChoicesProperty = DependencyProperty.Register(
            "ScoreRespSeparatelyChoices",
            typeof(List<Boolean>),
            typeof(ScoringPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> ScoreRespSeparatelyChoices
        {
            get { return (List<Boolean>)GetValue(ScoreRespSeparatelyChoicesProperty); }
            set { SetValue(ScoreRespSeparatelyChoicesProperty, value); }
        }

        public static DependencyProperty ScorePlethysChoicesProperty = DependencyProperty.Register(
            "ScorePlethysChoices",
            typeof(List<Boolean>),
            typeof(ScoringPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> ScorePlethysChoices
        {
            get { return (List<Boolean>)GetValue(ScorePlethysChoicesProperty); }
            set { SetValue(ScorePlethysChoicesProperty, value); }
        }

        public static DependencyProperty ShowNumericalScoresChoicesProperty = DependencyProperty.Register(
            "ShowNumericalScoresChoices",
            typeof(List<Boolean>),
            typeof(ScoringPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> ShowNumericalScoresChoices
        {
            get { return (List<Boolean>)GetValue(ShowNumericalScoresChoicesProperty); }
            set { SetValue(ShowNumericalScoresChoicesProperty, value); }
        }

        public static DependencyProperty SWEnabledChoicesProperty = DependencyProperty.Register(
            "SWEnabledChoices",
            typeof(List<Boolean>),
            typeof(ScoringPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> SWEnabledChoices
        {
            get { return (List<Boolean>)GetValue(SWEnabledChoicesProperty); }
            set { SetValue(SWEnabledChoicesProperty, value); }
        }

        public static DependencyProperty EOEnabledChoicesProperty = DependencyProperty.Register(
            "EOEnabledChoices",
            typeof(List<Boolean>),
            typeof(ScoringPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> EOEnabledChoices
        {
            get { return (List<Boolean>)GetValue(EOEnabledChoicesProperty); }
            set { SetValue(EOEnabledChoicesProperty, value); }
        }

        // placeholder constructor for the designer
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception).")]
        public ScoringPreferencesPanel() : base(null)
        {
            // At design time only the XAML is loaded; no config node is set and no handlers are
            // attached.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // Designer only — safe to call InitializeComponent()
                InitializeComponent();
            }
            else
            {
                // Protect against framework or reflection usage
                throw new NotSupportedException(
                    "The parameterless constructor of ScoringPreferencesPanel is intended for design-time use only. " +
                    "Use the constructor that accepts a UserProfileManager at runtime.");
            }
        }

        public ScoringPreferencesPanel(UserProfileManager profileManager) : base(profileManager)
        {
            // With a null manager the panel loads its XAML and returns early. Node stays unset,
            // and no control is filled or wired to config.
            if (profileManager == null)
            {
                // Defensively handle designer null arguments
                InitializeComponent();
                return;
            }

            // Node is assigned before InitializeComponent. If that triggers OnNodeChanged,
            // RefreshControlsFromConfig returns at its guard because the named controls do not
            // exist yet.
            Node = profileManager.CurrentProfile.Config.GetNode("scoring");

            InitializeComponent();

            // Resource lookup is fragile, so we'll eat errors here
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // TryFindResource yields null when the key is absent, which leaves the default
                // style. Any other exception is swallowed so the setup calls below still run.
                try
                {
                    // grab the "ColorSelector" style, set the colpkr to this
                    this.colpkrLineColor.Style = (Style)this.colpkrLineColor.TryFindResource("ColorSelector");
                    this.colpkrEOLineColor.Style = (Style)this.colpkrEOLineColor.TryFindResource("ColorSelector");
                }
                catch
                {

                }
            }

            // Each setup method selects a starting value before attaching its SelectionChanged
            // handler, so the initial selection does not write back to config. Each method touches
            // its own controls and keys.
            SetupLineStyleCombobox();
            SetupUseOnQuestionsCombobox();
            SetupOffsetSecondsTextBox();
            SetupEOLineStyleCombobox();
            SetupEOUseOnQuestionsCombobox();
            SetupEOOffsetSecondsTextBox();
        }

        private void RefreshControlsFromConfig()
        {
            // Guards against calls that arrive before the panel is initialized or before
            // InitializeComponent has created the named controls.
            if (!IsInitialized ||
            cboLineStyle == null ||
            cboUseOnQuestions == null ||
            txtOffsetSeconds == null ||
            cboEOLineStyle == null ||
            cboEOUseOnQuestions == null ||
            txtEOOffsetSeconds == null)
            {
                return;
            }
            // General: Scoring Window Line Style 
            var lineStyle = ((String)ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.line-style"))?.ToLower() ?? "";
            // Matching is case-insensitive through ToLower. A missing value becomes an empty
            // string and, like any unknown text, falls to the default index 0 (Dotted).
            switch (lineStyle)
            {
                case "solid":
                    // Refresh runs after the setup handlers are attached, so changing
                    // SelectedIndex here fires SelectionChanged and writes the capitalized
                    // spelling. For example, a stored "SOLID" selects index 1 and, if the
                    // selection actually changed, is rewritten as "Solid".
                    cboLineStyle.SelectedIndex = 1;
                    break;
                case "dotted":
                default:
                    cboLineStyle.SelectedIndex = 0;
                    break;
            }

            // General: Show Scoring Window On
            var useOnQuestions = ((String)ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.use-on-questions"))?.ToLower() ?? "";
            switch (useOnQuestions)
            {
                case "all":
                    cboUseOnQuestions.SelectedIndex = 1;
                    break;
                case "scorable":
                default:
                    cboUseOnQuestions.SelectedIndex = 0;
                    break;
            }

            // General: Offset Seconds 
            var offsetSecondsValue = ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.offset-seconds");
            double offsetSecs = 5.0;
            if (offsetSecondsValue != null)
            {
                offsetSecs = Convert.ToDouble(offsetSecondsValue);
            }
            txtOffsetSeconds.Text = offsetSecs.ToString("F1");

            // Electrodermal Offset: Line Style 
            var eoLineStyle = ((String)ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.line-style"))?.ToLower() ?? "";
            switch (eoLineStyle)
            {
                case "solid":
                    cboEOLineStyle.SelectedIndex = 1;
                    break;
                case "dotted":
                default:
                    cboEOLineStyle.SelectedIndex = 0;
                    break;
            }

            // Electrodermal Offset: Show Scoring Window On
            var eoUseOnQuestions = ((String)ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.use-on-questions"))?.ToLower() ?? "";
            switch (eoUseOnQuestions)
            {
                case "all":
                    cboEOUseOnQuestions.SelectedIndex = 1;
                    break;
                case "scorable":
                default:
                    cboEOUseOnQuestions.SelectedIndex = 0;
                    break;
            }

            // Electrodermal Offset: Offset Seconds 
            var eoOffsetSecondsValue = ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.offset-seconds");
            // The eda offset defaults to 0.5 seconds instead.
            double eoOffsetSecs = 0.5;
            if (eoOffsetSecondsValue != null)
            {
                eoOffsetSecs = Convert.ToDouble(eoOffsetSecondsValue);
            }
            txtEOOffsetSeconds.Text = eoOffsetSecs.ToString("F1");
        }

        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnNodeChanged(e);
            // Base handling runs first, then the controls are reloaded from config.
            RefreshControlsFromConfig();
        }

        /// <summary>
        /// Index 0 means Dotted and 1 means Solid, matching RefreshControlsFromConfig. The handler
        /// writes the capitalized spellings back.
        /// </summary>
        private void SetupLineStyleCombobox()
        {
            var lineStyle = ((String)ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.line-style"))?.ToLower() ?? "";
            switch (lineStyle)
            {
                case "dotted":
                    cboLineStyle.SelectedIndex = 0;
                    break;
                case "solid":
                    cboLineStyle.SelectedIndex = 1;
                    break;
                default:
                    cboLineStyle.SelectedIndex = 0;
                    break;
            }

            cboLineStyle.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                // If the selection is cleared (index -1), neither case matches and nothing is
                // written.
                switch (cboLineStyle.SelectedIndex)
                {
                    case 0:
                        ActiveConfigProvider.Instance.SetValue("scoring.scoring-window.line-style", "Dotted");
                        break;
                    case 1:
                        ActiveConfigProvider.Instance.SetValue("scoring.scoring-window.line-style", "Solid");
                        break;
                }
            };
        }

        /// <summary>
        /// Index 0 means Scorable and 1 means All. Any value other than "all", including a missing
        /// one, selects Scorable.
        /// </summary>
        private void SetupUseOnQuestionsCombobox()
        {
            var useOnQuestions = ((String)ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.use-on-questions"))?.ToLower() ?? "";
            switch (useOnQuestions)
            {
                case "all":
                    cboUseOnQuestions.SelectedIndex = 1;
                    break;
                case "scorable":
                default:
                    cboUseOnQuestions.SelectedIndex = 0;
                    break;
            }

            cboUseOnQuestions.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                switch (cboUseOnQuestions.SelectedIndex)
                {
                    case 0:
                        ActiveConfigProvider.Instance.SetValue("scoring.scoring-window.use-on-questions", "Scorable");
                        break;
                    case 1:
                        ActiveConfigProvider.Instance.SetValue("scoring.scoring-window.use-on-questions", "All");
                        break;
                }
            };
        }

        /// <summary>
        /// Only fills the text box; saving happens in txtOffsetSeconds_LostFocus.
        /// </summary>
        private void SetupOffsetSecondsTextBox()
        {
            var offsetSecondsValue = ActiveConfigProvider.Instance.GetValue("scoring.scoring-window.offset-seconds");
            double offsetSecs = 5.0;
            if (offsetSecondsValue != null)
            {
                offsetSecs = Convert.ToDouble(offsetSecondsValue);
            }

            txtOffsetSeconds.Text = offsetSecs.ToString("F1");
        }

        /// <summary>
        /// Same mapping as SetupLineStyleCombobox, but for the eda-offset keys.
        /// </summary>
        private void SetupEOLineStyleCombobox()
        {
            var eoLineStyle = ((String)ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.line-style"))?.ToLower() ?? "";
            switch (eoLineStyle)
            {
                case "dotted":
                    cboEOLineStyle.SelectedIndex = 0;
                    break;
                case "solid":
                    cboEOLineStyle.SelectedIndex = 1;
                    break;
                default:
                    cboEOLineStyle.SelectedIndex = 0;
                    break;
            }

            cboEOLineStyle.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                switch (cboEOLineStyle.SelectedIndex)
                {
                    case 0:
                        ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.line-style", "Dotted");
                        break;
                    case 1:
                        ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.line-style", "Solid");
                        break;
                }
            };
        }

        /// <summary>
        /// Same mapping as SetupUseOnQuestionsCombobox, but for the eda-offset keys.
        /// </summary>
        private void SetupEOUseOnQuestionsCombobox()
        {
            var eoUseOnQuestions = ((String)ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.use-on-questions"))?.ToLower() ?? "";
            switch (eoUseOnQuestions)
            {
                case "all":
                    cboEOUseOnQuestions.SelectedIndex = 1;
                    break;
                case "scorable":
                default:
                    cboEOUseOnQuestions.SelectedIndex = 0;
                    break;
            }

            cboEOUseOnQuestions.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                switch (cboEOUseOnQuestions.SelectedIndex)
                {
                    case 0:
                        ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.use-on-questions", "Scorable");
                        break;
                    case 1:
                        ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.use-on-questions", "All");
                        break;
                }
            };
        }

        /// <summary>
        /// Fills the eda offset text only, with 0.5 as the missing-value default. Saving happens in
        /// txtEOOffsetSeconds_LostFocus.
        /// </summary>
        private void SetupEOOffsetSecondsTextBox()
        {
            var eoOffsetSecondsValue = ActiveConfigProvider.Instance.GetValue("scoring.eda-offset.offset-seconds");
            double eoOffsetSecs = 0.5;
            if (eoOffsetSecondsValue != null)
            {
                eoOffsetSecs = Convert.ToDouble(eoOffsetSecondsValue);
            }

            txtEOOffsetSeconds.Text = eoOffsetSecs.ToString("F1");
        }

        /// <summary>
        /// The four combo box keyboard-focus handlers pass sender and event args unchanged to the
        /// same UIHelpers method.
        /// </summary>
        private void cboLineStyle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cboUseOnQuestions_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cboEOLineStyle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cboEOUseOnQuestions_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void txtOffsetSeconds_LostFocus(object sender, RoutedEventArgs e)
        {
            double value;
            // Text that does not parse, such as an empty box, falls back to 5.0 before clamping.
            if (!double.TryParse(txtOffsetSeconds.Text, out value))
            {
                value = 5.0;
            }

            // Clamped to 1 through 30 seconds and then rounded to one decimal. For example, 0.25
            // becomes 1.0, 45 becomes 30.0 and 12.34 becomes 12.3.
            if (value < 1) value = 1;
            if (value > 30) value = 30;

            value = Math.Round(value, 1);

            // The cleaned value is written back to the box, so the display matches what is saved.
            txtOffsetSeconds.Text = value.ToString("F1");

            ActiveConfigProvider.Instance.SetValue("scoring.scoring-window.offset-seconds", value);
        }

        private void txtEOOffsetSeconds_LostFocus(object sender, RoutedEventArgs e)
        {
            double value;
            if (!double.TryParse(txtEOOffsetSeconds.Text, out value))
            {
                value = 0.5;
            }

            // The eda offset allows 0, so its range is 0 through 30. Text that does not parse
            // becomes 0.5 first.
            if (value < 0) value = 0;
            if (value > 30) value = 30;

            value = Math.Round(value, 1);

            txtEOOffsetSeconds.Text = value.ToString("F1");

            // Save to new Electrodermal Offset config
            ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.offset-seconds", value);

            // Also update the legacy measurement config for backwards compatibility
            int milliseconds = (int)(value * 1000);
            // The second key takes whole milliseconds as a string, truncated by the int cast. For
            // example, 0.5 seconds stores "500" and 30 stores "30000".
            ActiveConfigProvider.Instance.SetValue("user-measurements.skin-conductance.window.begin.offset", milliseconds.ToString());
        }

        public void Dispose()
        {
            // Disposal only forwards to Destroy.
            this.Destroy();
        }
    }
}
