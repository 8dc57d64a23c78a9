/*
 * Shows and edits measurement windows for three signals (respiration, skin conductance and
 * cardiograph), each with a begin and an end offset anchored to onset, offset or answer, plus a
 * choice for respiration between Combined and TRAR. OnNodeChanged reads the child nodes of the
 * bound Node and fills the controls, turning stored milliseconds into seconds. SaveValues reads
 * the controls back and writes the same keys, in milliseconds, through the active config provider,
 * and also copies the skin-conductance begin offset into a scoring key. Saving runs on Unloaded
 * and on Destroy, and each catches and logs its exceptions. Load and save use matching key
 * strings, so renaming a key in one place means renaming it in the other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Controls;
using Prinonia.Core.Config;
using CPSProUI.Controls;
using Microsoft.Win32;
using Prinonia.Core;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for UserMeasurementsOptions.xaml
    /// </summary>
    public partial class UserMeasurementsOptions : PreferencesPanelBase
    {

        /// <summary>
        /// constructor used for WPF designer support only
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public UserMeasurementsOptions() : this(null)
        {
            
        }
        /// <summary>
        /// Passes the profile manager to the base panel; InitializeComponent builds the named
        /// controls from XAML, and both OnNodeChanged and SaveValues read those fields, so it must
        /// run first.
        /// </summary>
        public UserMeasurementsOptions(UserProfileManager profileManager) : base(profileManager)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes the current control values to configuration before the base teardown. A failure
        /// in SaveValues is logged with its message only and is not rethrown, so base.Destroy still
        /// runs.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                SaveValues();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", string.Format("Error saving values during Destroy: {0}", ex.Message));
            }

            // Called after saving so the controls are still intact while SaveValues reads them.
            base.Destroy();
        }

        /// <summary>
        /// Refills the controls from configuration whenever the bound Node changes; the event
        /// arguments are not used, only the current Node.
        /// </summary>
        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            // A cleared Node leaves the controls holding whatever they last showed.
            if (this.Node == null)
                return;

            // Children are matched below by their full dotted path from GetNodePath, not by their
            // leaf name.
            IConfigNode[] allreportparams = this.Node.GetNodes();

            // A null or empty child array changes no control.
            if (allreportparams != null && allreportparams.Count() > 0)
            {
                foreach (IConfigNode reportparam in allreportparams)
                {
                    string nodePath = reportparam.GetNodePath();

                    // Each path drives only its own controls, so the order of the children does
                    // not matter; paths not listed fall through to default and are ignored.
                    switch (nodePath)
                    {
                        case "user-measurements.respiration.window.begin.offset":
                            txtRespirationBegin.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.respiration.window.begin.relative-to":
                            // The value is lowercased first, so "Onset" or "ONSET" also match; a
                            // value other than the three names leaves all three radios as they
                            // were. Each branch sets all three buttons so exactly one ends up
                            // checked.
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radRespirationBeginOnset.IsChecked = true;
                                radRespirationBeginOffset.IsChecked = false;
                                radRespirationBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radRespirationBeginOnset.IsChecked = false;
                                radRespirationBeginOffset.IsChecked = true;
                                radRespirationBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radRespirationBeginOnset.IsChecked = false;
                                radRespirationBeginOffset.IsChecked = false;
                                radRespirationBeginAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.respiration.window.begin.unit":
                            // The label is always set to "sec" whatever the stored unit says,
                            // because the offset box above shows the value already divided by
                            // 1000.
                            lblRespirationBeginUnits.Content = "sec";
                            break;
                        case "user-measurements.respiration.window.end.offset":
                            // Same millisecond-to-second conversion as the begin offset: 250
                            // becomes 0.25.
                            txtRespirationEnd.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.respiration.window.end.relative-to":
                            // Same three-way selection as the begin anchor, applied to the end
                            // radios.
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radRespirationEndOnset.IsChecked = true;
                                radRespirationEndOffset.IsChecked = false;
                                radRespirationEndAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radRespirationEndOnset.IsChecked = false;
                                radRespirationEndOffset.IsChecked = true;
                                radRespirationEndAnswer.IsChecked = false;

                            }
                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radRespirationEndOnset.IsChecked = false;
                                radRespirationEndOffset.IsChecked = false;
                                radRespirationEndAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.respiration.window.end.unit":
                            lblRespirationEndUnits.Content = "sec";
                            break;
                        case "user-measurements.respiration.combined":
                            // The value is cast straight to bool, so this node has to hold a boxed
                            // bool rather than text; true selects Combined and false selects TRAR.
                            if ((bool)reportparam.Value)
                            {
                                radRespirationCombined.IsChecked = true;
                                radRespirationTRAR.IsChecked = false;
                            }
                            else
                            {
                                radRespirationCombined.IsChecked = false;
                                radRespirationTRAR.IsChecked = true;
                            }
                            break;
                        case "user-measurements.skin-conductance.window.begin.offset":
                            // Skin-conductance begin offset, milliseconds shown as seconds.
                            txtSkinConductanceBegin.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.skin-conductance.window.begin.relative-to":
                            // Skin-conductance begin anchor, same case-insensitive three-way
                            // match.
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radSkinConductanceBeginOnset.IsChecked = true;
                                radSkinConductanceBeginOffset.IsChecked = false;
                                radSkinConductanceBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radSkinConductanceBeginOnset.IsChecked = false;
                                radSkinConductanceBeginOffset.IsChecked = true;
                                radSkinConductanceBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radSkinConductanceBeginOnset.IsChecked = false;
                                radSkinConductanceBeginOffset.IsChecked = false;
                                radSkinConductanceBeginAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.skin-conductance.window.begin.unit":
                            lblSkinConductanceBeginUnits.Content = "sec";
                            break;
                        case "user-measurements.skin-conductance.window.end.offset":
                            // Skin-conductance end offset, milliseconds shown as seconds.
                            txtSkinConductanceEnd.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.skin-conductance.window.end.relative-to":
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radSkinConductanceEndOnset.IsChecked = true;
                                radSkinConductanceEndOffset.IsChecked = false;
                                radSkinConductanceEndAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radSkinConductanceEndOnset.IsChecked = false;
                                radSkinConductanceEndOffset.IsChecked = true;
                                radSkinConductanceEndAnswer.IsChecked = false;
                            }

                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radSkinConductanceEndOnset.IsChecked = false;
                                radSkinConductanceEndOffset.IsChecked = false;
                                radSkinConductanceEndAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.skin-conductance.window.end.unit":
                            lblSkinConductanceEndUnits.Content = "sec";
                            break;
                        case "user-measurements.cardiograph.window.begin.offset":
                            // Cardiograph begin offset, milliseconds shown as seconds.
                            txtCardiographBegin.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.cardiograph.window.begin.relative-to":
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radCardiographBeginOnset.IsChecked = true;
                                radCardiographBeginOffset.IsChecked = false;
                                radCardiographBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radCardiographBeginOnset.IsChecked = false;
                                radCardiographBeginOffset.IsChecked = true;
                                radCardiographBeginAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radCardiographBeginOnset.IsChecked = false;
                                radCardiographBeginOffset.IsChecked = false;
                                radCardiographBeginAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.cardiograph.window.begin.unit":
                            lblCardiographBeginUnits.Content = "sec";
                            break;
                        case "user-measurements.cardiograph.window.end.offset":
                            // Cardiograph end offset, milliseconds shown as seconds.
                            txtCardiographEnd.Number = Convert.ToDouble(reportparam.Value) / 1000.0;
                            break;
                        case "user-measurements.cardiograph.window.end.relative-to":
                            if (reportparam.Value.ToString().ToLower() == "onset")
                            {
                                radCardiographEndOnset.IsChecked = true;
                                radCardiographEndOffset.IsChecked = false;
                                radCardiographEndAnswer.IsChecked = false;
                            }
                            else if (reportparam.Value.ToString().ToLower() == "offset")
                            {
                                radCardiographEndOnset.IsChecked = false;
                                radCardiographEndOffset.IsChecked = true;
                                radCardiographEndAnswer.IsChecked = false;
                            }

                            else if (reportparam.Value.ToString().ToLower() == "answer")
                            {
                                radCardiographEndOnset.IsChecked = false;
                                radCardiographEndOffset.IsChecked = false;
                                radCardiographEndAnswer.IsChecked = true;
                            }
                            break;
                        case "user-measurements.cardiograph.window.end.unit":
                            lblCardiographEndUnits.Content = "sec";
                            break;
                        // Keys not handled here, including any other children of the node, are
                        // skipped.
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Loading is handled by OnNodeChanged, so nothing happens here.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saving here too means values are written whenever the panel leaves the visual tree;
        /// together with Destroy the same keys can be written twice with the same values.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveValues();
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace without rethrowing, so unloading continues even
                // if a write fails.
                Log.Debug("Exception","Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads each radio group and offset box in the same order as the keys are loaded and
        /// writes every key as a string through Providers.ActiveConfigProvider.Instance, not
        /// through this.Node. Offsets go back to milliseconds so a load and save round trip keeps
        /// the stored unit.
        /// </summary>
        private void SaveValues()
        {
            // Reassigned before every offset write below, so the empty start value is never
            // written.
            string value = "";
            string relativeTo = "";
            // For this first block relativeTo stays empty unless one of the three radios is
            // checked.
            if (radRespirationBeginOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radRespirationBeginOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radRespirationBeginAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Seconds are turned into milliseconds and cast to int, which drops any fraction: 2.5
            // in the box is written as "2500".
            value = ((int)TimeSpan.FromSeconds(txtRespirationBegin.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.respiration.window.begin.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.respiration.window.begin.relative-to", relativeTo);
            // relativeTo is reused for each window edge. Each block sets it again from its own radio
            // group before it is saved.
            if (radRespirationEndOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radRespirationEndOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radRespirationEndAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Same conversion for the respiration end offset: 0.75 is written as "750".
            value = ((int)TimeSpan.FromSeconds(txtRespirationEnd.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.respiration.window.end.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.respiration.window.end.relative-to", relativeTo);
            // Starts as true, so if neither Combined nor TRAR is checked the key is saved as true.
            bool combined = true;
            if (radRespirationCombined.IsChecked.Value == true)
            {
                combined = true;
            }
            else if (radRespirationTRAR.IsChecked.Value == true)
            {
                combined = false;
            }
            // bool.ToString writes the text "True" or "False".
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.respiration.combined", combined.ToString());
            if (radSkinConductanceBeginOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radSkinConductanceBeginOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radSkinConductanceBeginAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Skin-conductance begin offset, seconds back to whole milliseconds.
            value = ((int)TimeSpan.FromSeconds(txtSkinConductanceBegin.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.skin-conductance.window.begin.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.skin-conductance.window.begin.relative-to", relativeTo);
            
            // Also sync with scoring.eda-offset.offset-seconds
            try {
                // The scoring key takes the offset in seconds, not milliseconds, so the box value
                // is used directly.
                double offsetSecs = txtSkinConductanceBegin.Number;
                // F1 keeps one decimal place: 2 is written as "2.0" and 1.5 as "1.5". This write
                // has its own try so a failure is logged and the remaining skin-conductance and
                // cardiograph keys are still saved.
                Providers.ActiveConfigProvider.Instance.SetValue("scoring.eda-offset.offset-seconds", offsetSecs.ToString("F1"));
            } catch (Exception ex) {
                Log.Debug("UserMeasurementsOptions", $"Failed to sync EDA offset: {ex.Message}");
            }
            
            // Skin-conductance end anchor, chosen from its own radio group.
            if (radSkinConductanceEndOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radSkinConductanceEndOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radSkinConductanceEndAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Skin-conductance end offset, seconds back to whole milliseconds.
            value = ((int)TimeSpan.FromSeconds(txtSkinConductanceEnd.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.skin-conductance.window.end.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.skin-conductance.window.end.relative-to", relativeTo);
            // Cardiograph begin anchor, chosen from its own radio group.
            if (radCardiographBeginOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radCardiographBeginOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radCardiographBeginAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Cardiograph begin offset, seconds back to whole milliseconds.
            value = ((int)TimeSpan.FromSeconds(txtCardiographBegin.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.cardiograph.window.begin.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.cardiograph.window.begin.relative-to", relativeTo);
            // Cardiograph end anchor, the last of the six window edges.
            if (radCardiographEndOnset.IsChecked.Value == true)
            {
                relativeTo = "onset";
            }
            else if (radCardiographEndOffset.IsChecked.Value == true)
            {
                relativeTo = "offset";
            }
            else if (radCardiographEndAnswer.IsChecked.Value == true)
            {
                relativeTo = "answer";
            }
            // Cardiograph end offset, seconds back to whole milliseconds; this is the final key
            // written.
            value = ((int)TimeSpan.FromSeconds(txtCardiographEnd.Number).TotalMilliseconds).ToString();
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.cardiograph.window.end.offset", value);
            Providers.ActiveConfigProvider.Instance.SetValue("user-measurements.cardiograph.window.end.relative-to", relativeTo);
        }
    }
}
