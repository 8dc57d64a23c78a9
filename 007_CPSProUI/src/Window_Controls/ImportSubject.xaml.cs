/*
 * Dialog that previews a legacy subject file before import. Each change of Path,
 * SelectedEncodingInfo or IgnoreValidationErrors reruns TryUpdatePreview. That converts the file
 * with the chosen encoding, exposes the result as Subject and switches the error elements on or
 * off. OK only sets DialogResult, so the caller reads Subject and the other properties afterwards.
 */
using System.Windows.Controls;

namespace CPSProUI.Window_Controls
{
    /// <summary>
    /// Interaction logic for ImportSubject.xaml
    /// </summary>
    public partial class ImportSubject : System.Windows.Window
    {
        public ImportSubject()
        {
            // The legacy code pages come from the code pages provider, which .NET does not register itself.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Must precede the encoding selection below, since that triggers TryUpdatePreview,
            // which uses the named elements this creates.
            InitializeComponent();
            Global.ChangeToWindowFont(this);

            // Preselects the listed encoding whose code page equals GetEncoding(0)'s, the default
            // one. If none matches, SelectedEncodingInfo stays null.
            foreach (var e in System.Text.Encoding.GetEncodings())
            {
                if (e.CodePage == System.Text.Encoding.GetEncoding(0).CodePage)
                {
                    // Fires OnSelectedEncodingInfoChanged while Path is still empty; whatever that
                    // conversion does is handled by TryUpdatePreview's catches.
                    this.SelectedEncodingInfo = e;
                    break;
                }
            }
        }

        /// <summary>
        /// On success Subject holds the converted subject and both error elements are hidden; on
        /// any failure Subject is reset to null and an explanation is shown instead.
        /// </summary>
        private void TryUpdatePreview()
        {
            try
            {
                // A null SelectedEncodingInfo makes this throw, which the generic catch below
                // turns into an error message.
                var encoding = System.Text.Encoding.GetEncoding(this.SelectedEncodingInfo.CodePage);
                var legacySubject = CPSProUI.LegacyImporter.PreviewConvertLegacySubject(this.Path, encoding, this.IgnoreValidationErrors);
                this.Subject = CPSProUI.Providers.SubjectProvider.Create(legacySubject);
                this.grdPreviewNotAvailable.Visibility = System.Windows.Visibility.Collapsed;
                this.txtImportErrorMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Prinonia.Core.ValidationException e)
            {
                this.Subject = null;
                this.grdPreviewNotAvailable.Visibility = System.Windows.Visibility.Visible;
                this.txtPreviewNotAvailableReason.Visibility = System.Windows.Visibility.Visible;
                this.txtPreviewNotAvailableReason.Text = CPSProUI.i18n.I18n.tr("cpsproi18n_import_preview_not_available_due_to_validation_errors");
                this.txtImportErrorMessage.Text = CPSProUI.i18n.I18n.tr("cpsproi18n_import_import_error_validation_info", e.Value, e.WhatFailed, e.Where);
                this.txtImportErrorMessage.Visibility = System.Windows.Visibility.Visible;
            }
            catch (System.Exception e)
            {
                this.Subject = null;
                this.grdPreviewNotAvailable.Visibility = System.Windows.Visibility.Visible;
                this.txtPreviewNotAvailableReason.Visibility = System.Windows.Visibility.Collapsed;
                this.txtPreviewNotAvailableReason.Text = "";
                this.txtImportErrorMessage.Text = CPSProUI.i18n.I18n.tr("cpsproi18n_import_import_error_generic_info", e.Message);
                this.txtImportErrorMessage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Defaults to false; toggling it reruns the preview.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IgnoreValidationErrorsProperty = System.Windows.DependencyProperty.Register("IgnoreValidationErrors", typeof(bool), typeof(ImportSubject), new System.Windows.UIPropertyMetadata(false, OnIgnoreValidationErrorsChanged));
        public bool IgnoreValidationErrors
        {
            get
            {
                return (bool)GetValue(IgnoreValidationErrorsProperty);
            }
            set
            {
                SetValue(IgnoreValidationErrorsProperty, value);
            }
        }
        private static void OnIgnoreValidationErrorsChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ImportSubject i))
            {
                return;
            }
            i.TryUpdatePreview();
        }

        /// <summary>
        /// Null until the constructor picks the default encoding.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedEncodingInfoProperty = System.Windows.DependencyProperty.Register("SelectedEncodingInfo", typeof(System.Text.EncodingInfo), typeof(ImportSubject), new System.Windows.UIPropertyMetadata(null, OnSelectedEncodingInfoChanged));
        public System.Text.EncodingInfo SelectedEncodingInfo
        {
            get
            {
                return (System.Text.EncodingInfo)GetValue(SelectedEncodingInfoProperty);
            }
            set
            {
                SetValue(SelectedEncodingInfoProperty, value);
            }
        }
        private static void OnSelectedEncodingInfoChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ImportSubject i))
            {
                return;
            }
            i.TryUpdatePreview();
        }

        /// <summary>
        /// Has no change callback; in this class only TryUpdatePreview writes it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SubjectProperty = System.Windows.DependencyProperty.Register("Subject", typeof(CPSProUI.Providers.SubjectProvider), typeof(ImportSubject), new System.Windows.UIPropertyMetadata(null));
        public CPSProUI.Providers.SubjectProvider Subject
        {
            get
            {
                return (CPSProUI.Providers.SubjectProvider)GetValue(SubjectProperty);
            }
            set
            {
                SetValue(SubjectProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string; each new path reruns the preview.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PathProperty = System.Windows.DependencyProperty.Register("Path", typeof(string), typeof(ImportSubject), new System.Windows.UIPropertyMetadata(string.Empty, OnPathChanged));
        public string Path
        {
            get
            {
                return (string)GetValue(PathProperty);
            }
            set
            {
                SetValue(PathProperty, value);
            }
        }
        private static void OnPathChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ImportSubject i))
            {
                return;
            }
            i.TryUpdatePreview();
        }

        /// <summary>
        /// Closes the dialog with a true result without checking Subject, which is null after a
        /// failed preview.
        /// </summary>
        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
