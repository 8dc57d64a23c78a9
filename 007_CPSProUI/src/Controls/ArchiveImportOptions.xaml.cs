/*
 * Presents three archive import choices (current workspace, new workspace, view only) as boolean
 * dependency properties that behave like one radio group. A read-only flag says whether the
 * current-workspace choice may be used, and it is computed when the control loads from the
 * subjects directory override setting.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for ArchiveImportOptions.xaml
    /// </summary>
    public partial class ArchiveImportOptions : UserControl
    {
        public ArchiveImportOptions()
        {
            InitializeComponent();
            this.Loaded += HandleControlLoaded;
        }

        /// <summary>
        /// The current workspace is offered only when no subjects directory override is in effect.
        /// </summary>
        private void HandleControlLoaded(object sender, RoutedEventArgs e)
        {
            CurrentWorkspaceEnabled = !CPSCore.CPS.Subject.IsSubjectsDirectoryOverride;
        }

        #region Dependency Properties
        /// <summary>
        /// The key stays private so only this class can set the flag, while others see the public
        /// read-only property, which is true until the control loads.
        /// </summary>
        private static DependencyPropertyKey CurrentWorkspaceEnabledPropertyKey = DependencyProperty.RegisterReadOnly("CurrentWorkspaceEnabled", typeof(bool), typeof(ArchiveImportOptions), new FrameworkPropertyMetadata(true));
        public static DependencyProperty CurrentWorkspaceEnabledProperty = CurrentWorkspaceEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// Current workspace is the default choice, and the other two start false.
        /// </summary>
        public static DependencyProperty OptionCurrentWorkspaceProperty = DependencyProperty.Register("OptionCurrentWorkspace", typeof(bool), typeof(ArchiveImportOptions), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(HandleOptionPropertyChanged)));
        public static DependencyProperty OptionNewWorkspaceProperty = DependencyProperty.Register("OptionNewWorkspace", typeof(bool), typeof(ArchiveImportOptions), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(HandleOptionPropertyChanged)));
        public static DependencyProperty OptionViewOnlyProperty = DependencyProperty.Register("OptionViewOnly", typeof(bool), typeof(ArchiveImportOptions), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(HandleOptionPropertyChanged)));

        public bool CurrentWorkspaceEnabled
        {
            get { return(bool)GetValue(CurrentWorkspaceEnabledProperty); }
            private set { SetValue(CurrentWorkspaceEnabledPropertyKey, value); }
        }

        public bool OptionCurrentWorkspace
        {
            get { return(bool)GetValue(OptionCurrentWorkspaceProperty); }
            set { SetValue(OptionCurrentWorkspaceProperty, value); }
        }

        public bool OptionNewWorkspace
        {
            get { return (bool)GetValue(OptionNewWorkspaceProperty); }
            set { SetValue(OptionNewWorkspaceProperty, value); }
        }

        public bool OptionViewOnly
        {
            get { return (bool)GetValue(OptionViewOnlyProperty); }
            set { SetValue(OptionViewOnlyProperty, value); }
        }

        /// <summary>
        /// Setting one option to true clears the other two; those clears arrive here with false and
        /// change nothing, so there is no recursion. Setting an option to false selects nothing
        /// else, so all three can end up false.
        /// </summary>
        private static void HandleOptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue == true)
            {
                // True
                if(e.Property == OptionCurrentWorkspaceProperty)
                {
                    d.SetValue(OptionNewWorkspaceProperty, false);
                    d.SetValue(OptionViewOnlyProperty, false);
                }
                else if(e.Property == OptionNewWorkspaceProperty)
                {
                    d.SetValue(OptionCurrentWorkspaceProperty, false);
                    d.SetValue(OptionViewOnlyProperty, false);
                }
                else if(e.Property == OptionViewOnlyProperty)
                {
                    d.SetValue(OptionNewWorkspaceProperty, false);
                    d.SetValue(OptionCurrentWorkspaceProperty, false);
                }
            }
        }
        #endregion
    }
}
