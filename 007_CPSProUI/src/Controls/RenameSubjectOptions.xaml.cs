/*
 * Takes a proposed new ID for a subject and validates it each time it changes. The result is
 * exposed through two read-only dependency properties that XAML can bind to: a validity flag and a
 * localized error message. The new ID must be non-blank, must differ from the current Subject's ID
 * ignoring case, and must contain no characters that are invalid in file names.
 */
using System;
using System.IO;

using System.Windows;
using System.Windows.Controls;

using CPSProUI.Providers;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for RenameSubjectOptions.xaml
    /// </summary>
    public partial class RenameSubjectOptions : UserControl
    {
        /// <summary>
        /// Defaults to SubjectProvider.Empty, so the validation callback reads Subject.ID from that
        /// object when no subject has been set.
        /// </summary>
        public static DependencyProperty SubjectProperty = DependencyProperty.Register("Subject", typeof( SubjectProvider ), 
            typeof( RenameSubjectOptions ), new FrameworkPropertyMetadata( SubjectProvider.Empty, FrameworkPropertyMetadataOptions.None) );
        public static DependencyProperty NewSubjectIDProperty = DependencyProperty.Register("NewSubjectID", typeof(string),
            typeof(RenameSubjectOptions), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, 
            new PropertyChangedCallback( OnNewSubjectIDChanged ) ) );

        /// <summary>
        /// Read-only: only this class holds the key, so bindings can observe the flag while only
        /// the validation callback sets it.
        /// </summary>
        private static readonly DependencyPropertyKey IsNewSubjectIDValidPropertyKey = DependencyProperty.RegisterReadOnly("IsNewSubjectIDValid", 
            typeof(bool), typeof(RenameSubjectOptions), 
            new PropertyMetadata(false) );
        public static readonly DependencyProperty IsNewSubjectIDValidProperty = IsNewSubjectIDValidPropertyKey.DependencyProperty;

        /// <summary>
        /// The default message is the empty-ID error, matching the starting state of an empty
        /// NewSubjectID and a false validity flag.
        /// </summary>
        private static readonly DependencyPropertyKey SubjectIDErrorsPropertyKey = DependencyProperty.RegisterReadOnly("SubjectIDErrors",
            typeof(string), typeof(RenameSubjectOptions),
            new PropertyMetadata( i18n.I18n.tr("cpsproi18n_renamesubjectid_idcannotbeempty") ) );
        public static readonly DependencyProperty SubjectIDErrorsProperty = SubjectIDErrorsPropertyKey.DependencyProperty;

        public RenameSubjectOptions()
        {
            InitializeComponent();

            Loaded += RenameSubjectOptions_Loaded;
        }

        void RenameSubjectOptions_Loaded( object sender, RoutedEventArgs e )
        {
        }

        //The subject for which the ID should change
        public SubjectProvider Subject
        {
            get { return (SubjectProvider)GetValue( SubjectProperty ); }
            set { SetValue( SubjectProperty, value ); }
        }

        private static void OnNewSubjectIDChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rso = d as RenameSubjectOptions;
            // Checks run in order and each failure overwrites SubjectIDErrors, so the last failing
            // check decides the message. For example, "ABC" for a subject with ID "abc" passes the
            // blank check but fails the comparison, giving the must-be-different message; a blank
            // ID also differs from any non-blank current ID, so it keeps the empty-ID message.
            bool isIDValid = ( !string.IsNullOrWhiteSpace( rso.NewSubjectID ) );
            if ( !isIDValid )
                rso.SubjectIDErrors = i18n.I18n.tr( "cpsproi18n_renamesubjectid_idcannotbeempty" );
            bool idIsDifferent = ( 0 != string.Compare( rso.NewSubjectID, rso.Subject.ID, true ) );
            if( !idIsDifferent )
                rso.SubjectIDErrors = i18n.I18n.tr("cpsproi18n_renamesubjectid_idmustbedifferent");

            // The null-coalescing keeps IndexOfAny from running on a null ID, which has already
            // failed the blank check.
            bool hasNoInvalidChars = ( ( rso.NewSubjectID ?? string.Empty ).IndexOfAny( Path.GetInvalidFileNameChars() ) < 0 );
            if(!hasNoInvalidChars)
                rso.SubjectIDErrors = i18n.I18n.tr("cpsproi18n_renamesubjectid_idcontainsinvalidcharacters");

            // Validation runs only from this callback, so assigning a different Subject does not
            // recompute the flag or the message.
            rso.IsNewSubjectIDValid = isIDValid & hasNoInvalidChars & idIsDifferent;
            if ( rso.IsNewSubjectIDValid )
                rso.SubjectIDErrors = string.Empty;
        }

        //The new id, to which to change the subject's ID.
        public string NewSubjectID
        {
            get { return (string)GetValue( NewSubjectIDProperty ); }
            set { SetValue( NewSubjectIDProperty, value ); }
        }

        //[read-only]--> true if NewSubjectID is a valid id, else false
        public bool IsNewSubjectIDValid
        {
            get { return (bool)GetValue( IsNewSubjectIDValidProperty ); }
            private set { SetValue( IsNewSubjectIDValidPropertyKey, value ); }
        }

        //[read-only] a description of why the new id is invalid
        public string SubjectIDErrors
        {
            get { return (string)GetValue( SubjectIDErrorsProperty ); }
            private set { SetValue( SubjectIDErrorsPropertyKey, value ); }
        }
    }
}
