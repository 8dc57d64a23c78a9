using System;
using System.Windows;
using Prinonia.Core;
using CPSProUI.Providers;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Preferences for the e-mail node: how EmailDialog sends (default mail client, MAPI or SMTP)
    /// and the SMTP server, port and account it uses. The fields bind to the active profile's
    /// email.* settings; the password box is copied by hand, as a PasswordBox cannot bind.
    /// </summary>
    public partial class EmailOptions : PreferencesPanelBase
    {
        public static readonly DependencyProperty IsSmtpProperty = DependencyProperty.Register("IsSmtp",
            typeof(bool), typeof(EmailOptions), new UIPropertyMetadata(false));

        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public EmailOptions() : this(null)
        {
        }

        public EmailOptions(UserProfileManager profileManager) : base(profileManager)
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            txtAccountPassword.Password = (string)ActiveConfigProvider.Instance.GetValue("email.email-account-password") ?? string.Empty;
            IsSmtp = EmailDialog.IsSmtp();
            cboEmailType.SelectionChanged += (s, e) => IsSmtp = (cboEmailType.SelectedValue as string) == "smtp";
        }

        public bool IsSmtp
        {
            get { return (bool)GetValue(IsSmtpProperty); }
            set { SetValue(IsSmtpProperty, value); }
        }

        private void txtAccountPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ActiveConfigProvider.Instance.SetValue("email.email-account-password", txtAccountPassword.Password);
        }
    }
}
