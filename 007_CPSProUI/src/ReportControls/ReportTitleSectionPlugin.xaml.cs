/*
 * Collects the report's title, author and description. The section is valid only while the edited
 * text is non-empty and no existing report with the same name is left unconfirmed. The author
 * starts from the configured examiner name, or the Windows user name when that is blank. When a
 * box loses focus, and again when the user navigates away, the title becomes a path in the
 * "reports" folder beside the subject's saved file. If that file exists, the user is asked to
 * confirm, and the answer sets both IsValid and doOverwrite. Any later text edit clears
 * doOverwrite, so a new name is checked again.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.ReportControls;
using CPSProUI.i18n;
using CPSProUI.Providers;


namespace CPSProUI.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportTitleSectionPlugin.xaml
    /// </summary>
    public sealed partial class ReportTitleSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Becomes true once the user agrees to overwrite the existing report for the current text.
        /// While it is true, both existence checks are skipped.
        /// </summary>
        bool doOverwrite;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ReportTitleSectionPlugin class.
        /// </summary>
        public ReportTitleSectionPlugin()
        {
            InitializeComponent();

            this.HasOptions = true;

            SetTitle(I18n.tr("cpsproi18n_reporttitlesection_plugin_title"));
            SetShortTitle(I18n.tr("cpsproi18n_reporttitlesection_plugin_title_short"));
            SetUserDescription("");

            // The section starts invalid because the title is empty.
            this.IsValid = false;

            // The style lookup is skipped in the designer. At run time, TryFindResource returns
            // null when no "TextBox" resource is found, which leaves the box with its default
            // style.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.txtTitle.Style = (Style)this.txtTitle.TryFindResource("TextBox");
                this.txtAuthor.Style = (Style)this.txtAuthor.TryFindResource("TextBox");
                this.txtDescription.Style = (Style)this.txtDescription.TryFindResource("TextBox");
            }

            // Focusing waits until the title box has loaded.
            this.txtTitle.Loaded += (sender, e) =>
            {
                this.txtTitle.Focus();
            };


            // A null, empty or all-space examiner name falls back to the logged-on Windows user
            // name.
            this.ReportAuthor = (string)ActiveConfigProvider.Instance.GetValue("account.examiner-name");
            if (String.IsNullOrWhiteSpace(this.ReportAuthor))
            {
                this.ReportAuthor = Environment.UserName;
            }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the ReportTitle dependency property.
        /// </summary>
        public static readonly DependencyProperty ReportTitleProperty = DependencyProperty.Register("ReportTitle",
                        typeof(string),
                        typeof(ReportTitleSectionPlugin),
                        new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.None));

        public string ReportTitle
        {
            get { return (string)GetValue(ReportTitleProperty); }
            set { SetValue(ReportTitleProperty, value); }
        }

        /// <summary>
        /// Identifies the ReportAuthor dependency property.
        /// </summary>
        public static readonly DependencyProperty ReportAuthorProperty = DependencyProperty.Register("ReportAuthor",
                        typeof(string),
                        typeof(ReportTitleSectionPlugin),
                        new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.None));

        public string ReportAuthor
        {
            get { return (string)GetValue(ReportAuthorProperty); }
            set { SetValue(ReportAuthorProperty, value); }
        }

        /// <summary>
        /// Identifies the ReportDescription dependency property.
        /// </summary>
        public static readonly DependencyProperty ReportDescriptionProperty = DependencyProperty.Register("ReportDescription",
                        typeof(string),
                        typeof(ReportTitleSectionPlugin),
                        new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.None));

        public string ReportDescription
        {
            get { return (string)GetValue(ReportDescriptionProperty); }
            set { SetValue(ReportDescriptionProperty, value); }
        }

        #endregion

        #region Event Handlers

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validity follows the text of whichever box raised the event: "  " trims to length 0
            // and makes the section invalid. Every edit also clears doOverwrite, so a confirmation
            // given for one name doesn't carry over to the next.
            this.IsValid = (sender as TextBox).Text.Trim().Length > 0;
            this.doOverwrite = false;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            // This check runs on the text of the box that lost focus, and only while no overwrite
            // has been confirmed.
            if (tb != null && this.doOverwrite == false)
            {
                // The reports folder sits in the directory of the subject's saved file.
                var dir = System.IO.Path.GetDirectoryName(this.SubjectInfo.Subject.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010));
                // The wizard writes ".odt" reports. For example, a title "Exam1" is checked here as
                // reports\Exam1.odt.
                var rptPath = System.IO.Path.Combine(dir, "reports") + @"\" + tb.Text + ".odt";

                if (File.Exists(rptPath))
                {
                    // Ask about a duplicate file
                    var result = NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_reporttitlesection_report_exists", tb.Text), I18n.tr("cpsproi18n_reporttitlesection_report_exists_title"));
                    // Yes accepts the existing name and marks it confirmed. Any other answer
                    // invalidates the section until the text changes.
                    if (result == MessageBoxResult.Yes)
                    {
                        this.IsValid = true;
                        this.doOverwrite = true;
                    }
                    else
                    {
                        this.IsValid = false;
                        this.doOverwrite = false;
                    }
                }
            }
        }

        #endregion

        #region Method Overrides

        public override void NotifyNavigate()
        {
            // Makes the title box reachable and selects all of its text, so typing replaces the
            // current title.
            this.txtTitle.Focusable = true;
            this.txtTitle.IsTabStop = true;
            this.txtTitle.Select(0, txtTitle.Text.Length);
        }

        public override bool NotifyNavigateAway()
        {
            // This repeats the existence check using ReportTitle, which covers leaving without the
            // box losing focus first. It is skipped once an overwrite has been confirmed.
            if (this.doOverwrite == false)
            {
                // Ensure the document doesn't already exist
                var dir = System.IO.Path.GetDirectoryName(this.SubjectInfo.Subject.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010));
                var rptPath = System.IO.Path.Combine(dir, "reports") + @"\" + this.ReportTitle + ".odt";

                if (File.Exists(rptPath))
                {
                    // Ask about a duplicate file
                    var result = NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_reporttitlesection_report_exists", this.ReportTitle), I18n.tr("cpsproi18n_reporttitlesection_report_exists_title"));
                    if (result == MessageBoxResult.Yes)
                    {
                        this.IsValid = true;
                        this.doOverwrite = true;
                    }
                    else
                    {
                        this.IsValid = false;
                        this.doOverwrite = false;
                    }
                }
            }

            // For example, the title "Exam1" with reports\Exam1.odt present and the answer No
            // returns false. With no such file, the IsValid left by the last text edit is returned
            // unchanged.
            return this.IsValid;
        }

        #endregion
    }
}
