/*
 * Styling preferences panel that edits the desktop mat size setting. At runtime it first applies
 * the "ComboBox" and "ColorSelector" styles from the resource tree to its combo box and colour
 * pickers. It then selects the combo box entry that matches the "styling.desktop-mat-size" value
 * in ActiveConfigProvider and writes each later selection back to that key. Dispose hands clean-up
 * to the base class's Destroy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prinonia.Core;
using CPSProUI.Providers;

namespace CPSProUI.Controls
{
    public partial class StylingPreferencesPanel : PreferencesPanelBase, IDisposable
    {
        /// <summary>
        /// Chains to the profile-manager constructor with a null manager.
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public StylingPreferencesPanel() : this((UserProfileManager)null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>        
        /// <param name="profileManager">User Profile Manager</param>
        public StylingPreferencesPanel(UserProfileManager profileManager) : base(profileManager)
        {
            InitializeComponent();            

            // Resource lookups run only outside the designer, and any exception they throw is
            // caught and ignored so construction goes on to the combo box setup.
            if(System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) == false)
            {
                try
                {
                    // TryFindResource returns null when no resource has that key, which leaves the
                    // control with its default style.
                    cboDesktopMatSize.Style = (Style)cboDesktopMatSize.TryFindResource("ComboBox");
                    colpkrToolbarBkgBrush.Style = (Style)colpkrToolbarBkgBrush.TryFindResource("ColorSelector");
                    colpkrContentSelectionBrush.Style = (Style)colpkrContentSelectionBrush.TryFindResource("ColorSelector");
                    colpkrContentBkgBrush.Style = (Style)colpkrContentBkgBrush.TryFindResource("ColorSelector");
                    colpkrChartBackgroundBrush.Style = (Style)colpkrChartBackgroundBrush.TryFindResource("ColorSelector");
                    colpkrChartGridBrush.Style = (Style)colpkrChartGridBrush.TryFindResource("ColorSelector");
                }
                catch
                {
                }
            }

            // Runs in both design and runtime mode, after the styles are applied.
            SetupDesktopMatSizeCombobox();
        }

        private void SetupDesktopMatSizeCombobox()
        {
            // A missing value becomes an empty string, and lowercasing makes the match
            // case-insensitive: a stored "Small" becomes "small" and selects index 1. Any other
            // value leaves the selection unchanged.
            var listVal = ((string)ActiveConfigProvider.Instance.GetValue("styling.desktop-mat-size") ?? "").ToLower();

            switch(listVal)
            {
                case "none":
                    cboDesktopMatSize.SelectedIndex = 0;
                    break;
                case "small":
                    cboDesktopMatSize.SelectedIndex = 1;
                    break;
                case "large":
                    cboDesktopMatSize.SelectedIndex = 2;
                    break;
            }

            // The handler is attached only after the initial selection, so loading the value from
            // config does not write it straight back.
            cboDesktopMatSize.SelectionChanged +=
                (a, b) =>
                {
                    // The value is written back in capitalised form; index -1 or any index above 2
                    // writes nothing.
                    switch (cboDesktopMatSize.SelectedIndex)
                    {
                        case 0:
                            ActiveConfigProvider.Instance.SetValue("styling.desktop-mat-size", "None");
                            break;
                        case 1:
                            ActiveConfigProvider.Instance.SetValue("styling.desktop-mat-size", "Small");
                            break;
                        case 2:
                            ActiveConfigProvider.Instance.SetValue("styling.desktop-mat-size", "Large");
                            break;
                    }
                };
        }

        public void Dispose()
        {
            Destroy();
        }

        /// <summary>
        /// Lets the combo box open its drop-down when it receives keyboard focus.
        /// </summary>
        private void cboDesktopMatSize_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }
    }
}
