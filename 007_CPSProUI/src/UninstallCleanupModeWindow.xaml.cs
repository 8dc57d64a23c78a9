/*
 * A WPF dialog that holds four yes/no cleanup choices as dependency properties and derives a
 * warning's visibility from them. Each of the four registers the same change callback, which
 * recomputes WarningVisibility whenever any of them changes, though only the shared-settings and
 * subjects-and-other-data choices decide the result. The continue button just closes the window,
 * leaving the chosen values on the instance's properties.
 */
using System.Windows;
using System;


namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for UninstallCleanupModeWindow.xaml
    /// </summary>
    public partial class UninstallCleanupModeWindow : Window
    {
        public UninstallCleanupModeWindow()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty RemoveLocalSettingsProperty = DependencyProperty.Register("RemoveLocalSettings", typeof(Boolean), typeof(UninstallCleanupModeWindow), new PropertyMetadata(false, new PropertyChangedCallback(SettingChanged)));
        public Boolean RemoveLocalSettings { get { return (Boolean)GetValue(RemoveLocalSettingsProperty); } set { SetValue(RemoveLocalSettingsProperty, value); } }


        /// <summary>
        /// Runs after any of the four choice properties changes; the cast only proceeds for this
        /// window type. Example: setting RemoveSharedSettings to true shows the warning, and it
        /// hides again only once both RemoveSharedSettings and RemoveSubjectsAndOtherData are
        /// false.
        /// </summary>
        private static void SettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UninstallCleanupModeWindow window = d as UninstallCleanupModeWindow;

            if (window != null)
            {
                // Hidden rather than Collapsed keeps the warning's layout space reserved, so the
                // dialog's layout does not shift as choices toggle.
                window.WarningVisibility = (window.RemoveSubjectsAndOtherData || window.RemoveSharedSettings) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public static readonly DependencyProperty RemoveUserProfilesProperty = DependencyProperty.Register("RemoveUserProfiles", typeof(Boolean), typeof(UninstallCleanupModeWindow), new PropertyMetadata(false, new PropertyChangedCallback(SettingChanged)));
        public Boolean RemoveUserProfiles { get { return (Boolean)GetValue(RemoveUserProfilesProperty); } set { SetValue(RemoveUserProfilesProperty, value); } }

        public static readonly DependencyProperty RemoveSharedSettingsProperty = DependencyProperty.Register("RemoveSharedSettings", typeof(Boolean), typeof(UninstallCleanupModeWindow), new PropertyMetadata(false, new PropertyChangedCallback(SettingChanged)));
        public Boolean RemoveSharedSettings { get { return (Boolean)GetValue(RemoveSharedSettingsProperty); } set { SetValue(RemoveSharedSettingsProperty, value); } }

        public static readonly DependencyProperty RemoveSubjectsAndOtherDataProperty = DependencyProperty.Register("RemoveSubjectsAndOtherData", typeof(Boolean), typeof(UninstallCleanupModeWindow), new PropertyMetadata(false, new PropertyChangedCallback(SettingChanged)));
        public Boolean RemoveSubjectsAndOtherData { get { return (Boolean)GetValue(RemoveSubjectsAndOtherDataProperty); } set { SetValue(RemoveSubjectsAndOtherDataProperty, value); } }

        /// <summary>
        /// Defaults to Hidden, which matches the all-false defaults of the four choices;
        /// SettingChanged writes it.
        /// </summary>
        public static readonly DependencyProperty WarningVisibilityProperty = DependencyProperty.Register("WarningVisibility", typeof(Visibility), typeof(UninstallCleanupModeWindow), new PropertyMetadata(Visibility.Hidden));
        public Visibility WarningVisibility { get { return (Visibility)GetValue(WarningVisibilityProperty); } set { SetValue(WarningVisibilityProperty, value); } }

        /// <summary>
        /// Closing does no checking of the selections, which stay on the dependency properties.
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
