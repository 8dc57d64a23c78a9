/*
 * Lets the user pick how a subject is imported: move, copy or view only. The choice covers a
 * single subject file or a whole subject folder, for either a new subject or one whose id already
 * exists. The constructor fixes the folder and replace flags and the subject id. The Loaded
 * handler then fills every label from one of four sets of translation keys and reads the workspace
 * override setting. The three option flags are dependency properties that share one change
 * callback, which clears the other two whenever one is set to true.
 */
using CPSCore;
using CPS = CPSCore.CPS;
using CPSProUI.i18n;
using CPSProUI.Providers;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for ImportSubjectOptions.xaml
	/// </summary>
	public partial class ImportSubjectOptions : UserControl
	{
		#region CurrentWorkspaceEnabled Read-Only Dependency Property
		/// <summary>
		/// This check is the inverse of <see cref="CPS.Subject.IsSubjectsDirectoryOverride"/>.
		/// </summary>
		private static readonly DependencyPropertyKey CurrentWorkspaceEnabledPropertyKey
			= DependencyProperty.RegisterReadOnly("CurrentWorkspaceEnabled", typeof(bool), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(true));

		/// <summary>
		/// This check is the inverse of <see cref="CPS.Subject.IsSubjectsDirectoryOverride"/>.
		/// </summary>
		public static DependencyProperty CurrentWorkspaceEnabledProperty
			= CurrentWorkspaceEnabledPropertyKey.DependencyProperty;
		#endregion

		/// <summary>
		/// Move, copy and view-only all use HandleOptionPropertyChanged. Only view-only is
		/// registered with a default of true, so a new control starts with view-only chosen.
		/// Default values never raise the callback, so nothing runs at construction to enforce the
		/// exclusivity.
		/// </summary>
		public static DependencyProperty OptionMoveProperty
			= DependencyProperty.Register("OptionMove", typeof(bool), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, HandleOptionPropertyChanged));

		public static DependencyProperty OptionCopyProperty
			= DependencyProperty.Register("OptionCopy", typeof(bool), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, HandleOptionPropertyChanged));

		public static DependencyProperty OptionViewOnlyProperty
			= DependencyProperty.Register("OptionViewOnly", typeof(bool), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, HandleOptionPropertyChanged));

		/// <summary>
		/// This check is ONLY possible when a subject has a file within a folder e.g. D:\sample\2020\sample.cps.
		/// If we don't use the "Open Folder" option, we are hiding the folder path to keep the process/experience consistent per subject id.
		/// this means you can only update your current folder's subjects if you use "Open Folder".
		/// </summary>
		public static DependencyProperty CanViewOnlyProperty
			= DependencyProperty.Register("CanViewOnly", typeof(bool), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(true));

		#region SubjectID Read-Only Dependency Property
		/// <summary>
		/// The subjectid of the subject we are trying to import.
		/// </summary>
		private static readonly DependencyPropertyKey SubjectIDPropertyKey
			= DependencyProperty.RegisterReadOnly("SubjectID", typeof(string), typeof(ImportSubjectOptions),
				new FrameworkPropertyMetadata(""));

		/// <summary>
		/// The subjectid of the subject we are trying to import.
		/// </summary>
		public static DependencyProperty SubjectIDProperty
			= SubjectIDPropertyKey.DependencyProperty;
		#endregion

		/// <summary>
		/// Both are fixed at construction and exposed read-only through IsReplace and HasFolder.
		/// HandleControlLoaded reads them to decide which of the four label text sets to show.
		/// </summary>
		private bool _isReplace;
		private bool _hasFolder;

		/// <summary>
		/// Gives a file-mode, non-replace control with an empty subject id, the same as calling the
		/// main constructor with false, false and an empty string.
		/// </summary>
		public ImportSubjectOptions()
			: this(false, false, "")
		{
			
		}

		public ImportSubjectOptions(bool hasFolder, bool isReplace, string subjectKey)
		{
			// The flags and SubjectID are stored before InitializeComponent, so anything the
			// markup binds to already holds its final value. The label texts wait for Loaded
			// instead.
			_hasFolder = hasFolder;
			_isReplace = isReplace;
			this.SubjectID = subjectKey;
			InitializeComponent();
			// Each run of the handler rewrites the same texts and recomputes
			// CurrentWorkspaceEnabled, so a repeated Loaded event gives the same result.
			this.Loaded += HandleControlLoaded;
		}

		private void HandleControlLoaded(object sender, RoutedEventArgs e)
		{
			// This is read when the control loads rather than when it is constructed, so it
			// reflects the override as it stands when the control is shown. Until then the
			// property keeps its registered default of true.
			this.CurrentWorkspaceEnabled = !CPS.Subject.IsSubjectsDirectoryOverride;

			// Selecting a Folder
			if (_hasFolder)
			{
				// Import Selected Subject Folder Header UI Set.
				this.txtSubjectId.Text = I18n.tr("cpsproi18n_importsubject_subject_id", this.SubjectID);
				this.txtDescription.Text = I18n.tr("cpsproi18n_importsubjectfolder_description");
				this.txtOption1.Text = I18n.tr("cpsproi18n_importsubjectfolder_optionmove");
				this.txtOption1_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_optionmove_details");
				this.txtOption2.Text = I18n.tr("cpsproi18n_importsubjectfolder_optioncopy");
				this.txtOption2_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_optioncopy_details");
				this.txtOption3.Text = I18n.tr("cpsproi18n_importsubjectfolder_optionviewonly");
				this.txtOption3_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_optionviewonly_details");

				// Replace mode first fills the plain folder texts and then overwrites every one of
				// them. The plain folder keys therefore stay visible only when _isReplace is
				// false, and the subject id line switches to the already-exists wording.
				if (_isReplace)
				{
					// Update Folder Mode
					this.txtSubjectId.Text = I18n.tr("cpsproi18n_importsubject_subject_id_alreadyexists", this.SubjectID);
					this.txtDescription.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_description");
					this.txtOption1.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionmove");
					this.txtOption1_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionmove_details");
					this.txtOption2.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optioncopy");
					this.txtOption2_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optioncopy_details");
					this.txtOption3.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionviewonly");
					this.txtOption3_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionviewonly_details");
				}
			}
			else
			{
				// A single file gets the file wording for the header, the description and all
				// three options.
				this.txtSubjectId.Text = I18n.tr("cpsproi18n_importsubject_subject_id", this.SubjectID);
				this.txtDescription.Text = I18n.tr("cpsproi18n_importsubjectfile_description");
				this.txtOption1.Text = I18n.tr("cpsproi18n_importsubjectfile_optionmove");
				this.txtOption1_Details.Text = I18n.tr("cpsproi18n_importsubjectfile_optionmove_details");
				this.txtOption2.Text = I18n.tr("cpsproi18n_importsubjectfile_optioncopy");
				this.txtOption2_Details.Text = I18n.tr("cpsproi18n_importsubjectfile_optioncopy_details");
				this.txtOption3.Text = I18n.tr("cpsproi18n_importsubjectfile_optionviewonly");
				this.txtOption3_Details.Text = I18n.tr("cpsproi18n_importsubjectfile_optionviewonly_details");

				// As in the folder branch, replace mode overwrites all of the file texts just set,
				// including the subject id line.
				if (_isReplace)
				{
					// Update File Mode
					this.txtSubjectId.Text = I18n.tr("cpsproi18n_importsubject_subject_id_alreadyexists", this.SubjectID);
					this.txtDescription.Text = I18n.tr("cpsproi18n_importsubjectfile_replace_description");
					this.txtOption1.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionmove");
					this.txtOption1_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionmove_details");
					this.txtOption2.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optioncopy");
					this.txtOption2_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optioncopy_details");
					this.txtOption3.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionviewonly");
					this.txtOption3_Details.Text = I18n.tr("cpsproi18n_importsubjectfolder_replace_optionviewonly_details");
				}
			}
		}

		#region Option Properties
		/// <summary>
		/// This check is the inverse of <see cref="CPS.Subject.IsSubjectsDirectoryOverride"/>.
		/// </summary>
		public bool CurrentWorkspaceEnabled
		{
			// Only this control can write the value, through the private key. Outside code and
			// bindings can only read it.
			get { return (bool)this.GetValue(CurrentWorkspaceEnabledProperty); }
			private set { this.SetValue(CurrentWorkspaceEnabledPropertyKey, value); }
		}

		public bool OptionMove
		{
			get { return (bool)this.GetValue(OptionMoveProperty); }
			set { this.SetValue(OptionMoveProperty, value); }
		}

		public bool OptionCopy
		{
			get { return (bool)this.GetValue(OptionCopyProperty); }
			set { this.SetValue(OptionCopyProperty, value); }
		}

		public bool OptionViewOnly
		{
			get { return (bool)this.GetValue(OptionViewOnlyProperty); }
			set { this.SetValue(OptionViewOnlyProperty, value); }
		}

		public bool CanViewOnly
		{
			get { return (bool)this.GetValue(CanViewOnlyProperty); }
			set { this.SetValue(CanViewOnlyProperty, value); }
		}

		public string SubjectID
		{
			// SubjectID is written only once, by the constructor through the read-only key. It is
			// passed into the translated header text on every Loaded.
			get { return (string) this.GetValue(SubjectIDProperty); }
			private set { this.SetValue(SubjectIDPropertyKey, value); }
		}

		/// <summary>
		/// This means that this subject is being "updated" / "replaced".
		/// </summary>
		public bool IsReplace { get { return _isReplace; } }

		/// <summary>
		/// True when the import source is a subject folder rather than a single file. It selects
		/// the folder wording in HandleControlLoaded.
		/// </summary>
		public bool HasFolder { get { return _hasFolder; } }

		/// <summary>
		/// This shared callback keeps the three options mutually exclusive. It identifies which
		/// option changed by comparing the property identity with ReferenceEquals, then clears the
		/// other two.
		/// </summary>
		private static void HandleOptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Turning an option off changes nothing else. Clearing the selected one directly can
			// therefore leave all three false.
			bool isTurnedOn = (bool)e.NewValue;

			if (isTurnedOn)
			{
				// Move
				// Copy
				// View

				if (ReferenceEquals(e.Property, OptionCopyProperty))
				{
					// Each of these SetValue calls re-enters this callback with false, which stops
					// at the check above. If the value is already false, no callback runs at all,
					// so clearing never cascades.
					d.SetValue(OptionMoveProperty, false);
					d.SetValue(OptionViewOnlyProperty, false);
				}
				else if (ReferenceEquals(e.Property, OptionMoveProperty))
				{
					// Example: with view-only true, setting OptionMove to true clears copy, which
					// is already false so no callback runs. It then clears view-only, whose
					// callback sees false and returns, leaving move as the only choice.
					d.SetValue(OptionCopyProperty, false);
					d.SetValue(OptionViewOnlyProperty, false);
				}
				else if (ReferenceEquals(e.Property, OptionViewOnlyProperty))
				{
					d.SetValue(OptionMoveProperty, false);
					d.SetValue(OptionCopyProperty, false);
				}
			}
		}
		#endregion
	}
}
