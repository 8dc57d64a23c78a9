/*
 * A WPF list control that shows participant subjects, each wrapped in a SubjectProvider, in an
 * observable collection, with an optional "create new" placeholder entry at the top. Subjects come
 * either from the caller or, in the parameterless constructor, from the current profile's subjects
 * directory, skipping any entry that matches ExcludeSubject. Picking an item either runs the
 * profile or new-subject command or leaves that to the host page, and in both cases raises the
 * bubbling SubjectSelected event. Public Sort and FilterList methods change the list box's
 * collection view. Popup-menu handlers rename or delete a subject on disk and keep the collection
 * in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using CPSCore;
using CPSCore.CPS;

using CPSProUI.Controls;
using CPSProUI.Providers;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Log = CPSProUI.Log;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for SubjectListControl.xaml
    /// </summary>
    public partial class SubjectListControl : UserControl, IDisposable
    {
        /// <summary>
        /// Id of the subject to select when the control loads; null means nothing is selected.
        /// </summary>
        private string m_focusId = null;

        #region  Dependency Properties and Properties

        public static DependencyProperty ShowPopupMenuProperty = DependencyProperty.Register("ShowPopupMenu", typeof(bool), typeof(SubjectListControl), new PropertyMetadata(true));

        public static DependencyProperty ShowPopupMenuActionsProperty = DependencyProperty.Register("ShowPopupMenuActions", typeof(bool), typeof(SubjectListControl), new PropertyMetadata(true));

        public static DependencyProperty ShowCreateNewProperty = DependencyProperty.Register(
            "ShowCreateNew",
            typeof(bool),
            typeof(SubjectListControl),
            new PropertyMetadata(true, new PropertyChangedCallback(OnShowCreateNewPropertyChanged)));
        /// <summary>
        /// When true, selecting an item only raises SubjectSelected and skips the default profile
        /// and new-subject commands.
        /// </summary>
        public static DependencyProperty OverridesSelectionEventProperty = DependencyProperty.Register("OverridesSelectionEvent", typeof(bool), typeof(SubjectListControl), new PropertyMetadata(false));

        /// <summary>Gets the Items.</summary>
        public ObservableCollection<SubjectProvider> Subjects { get; private set; }


        /// <summary>
        /// Created on first read of ItemToHeight and then shared by every instance.
        /// </summary>
        static IValueConverter mItemToHeight;
        /// <summary>Gets the ItemToHeight.</summary>
        public static IValueConverter ItemToHeight
        {
            get
            {
                if (mItemToHeight == null)
                    mItemToHeight = new ItemToHeightConverter();
                return mItemToHeight;
            }
        }
        /// <summary>
        /// Gives row height 20 to providers that wrap a real subject and 0 to anything else,
        /// including null, so rows without a subject collapse.
        /// </summary>
        private class ItemToHeightConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                    return 0;

                int result = 0;

                if (value is SubjectProvider && ((SubjectProvider)value).Subject != null)
                    result = 20;

                return result;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // One-way converter: a height cannot be turned back into a provider.
                throw new InvalidOperationException();
            }
        }

        /// <summary>Gets or sets a value indicating whether the popup menu should be shown.</summary>
        public bool ShowPopupMenu
        {
            get { return (bool)GetValue(ShowPopupMenuProperty); }
            set { SetValue(ShowPopupMenuProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether the popup menu's actions should be shown.</summary>
        public bool ShowPopupMenuActions
        {
            get { return (bool)GetValue(ShowPopupMenuActionsProperty); }
            set { SetValue(ShowPopupMenuActionsProperty, value); }
        }

        /// <summary>Gets or sets a value indicating whether the Create New Participant should be shown.</summary>
        public bool ShowCreateNew
        {
            get { return (bool)GetValue(ShowCreateNewProperty); }
            set { SetValue(ShowCreateNewProperty, value); }
        }
        /// <summary>
        /// Keeps the placeholder in Subjects in step with ShowCreateNew. It inserts the placeholder
        /// at index 0 only if it is missing, so repeated true values never duplicate it, and
        /// removes it on false. Nothing happens while m_createNewSubjectProvider is still null.
        /// </summary>
        private static void OnShowCreateNewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectListControl control = d as SubjectListControl;
            if (control != null && control.m_createNewSubjectProvider != null)
            {
                if ((bool)e.NewValue)
                {
                    if (!control.Subjects.Contains(control.m_createNewSubjectProvider))
                    {
                        control.Subjects.Insert(0, control.m_createNewSubjectProvider);
                    }
                }
                else
                {
                    control.Subjects.Remove(control.m_createNewSubjectProvider);
                }

            }
        }

        public bool OverridesSelectionEvent
        {
            get { return (bool)GetValue(OverridesSelectionEventProperty); }
            set { SetValue(OverridesSelectionEventProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ExcludeSubjectProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExcludeSubjectProperty =
            DependencyProperty.Register("ExcludeSubject", typeof(SubjectProvider), typeof(SubjectListControl), new PropertyMetadata(null, new PropertyChangedCallback(ExcludeSubjectPropertyChanged)));
        public SubjectProvider ExcludeSubject
        {
            get { return (SubjectProvider)GetValue(ExcludeSubjectProperty); }
            set { SetValue(ExcludeSubjectProperty, value); }
        }
        /// <summary>
        /// Swaps which subject is hidden. Entries equal to the new value, by reference or by ID,
        /// are removed. The old value is appended back at the end unless a matching entry is still
        /// in the list. Example: [New, A, B] with B excluded is [New, A]; setting A removes A,
        /// finds no B, and appends B, giving [New, B].
        /// </summary>
        private static void ExcludeSubjectPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SubjectListControl listControl = o as SubjectListControl;
            if (listControl != null)
            {
                ObservableCollection<SubjectProvider> observableCol = listControl.Subjects;
                SubjectProvider newSubj = e.NewValue as SubjectProvider;
                SubjectProvider oldSubj = e.OldValue as SubjectProvider;

                bool oldSubjectExists = false;
                if (newSubj != null)
                {
                    // Walks backwards so RemoveAt does not shift entries that have not been
                    // checked yet.
                    for (int i = observableCol.Count - 1; i >= 0; i--)
                    {
                        // IDs are compared with ==, which is case-sensitive, unlike the
                        // case-insensitive check in AddSubjectsToObservableCollectionInternal.
                        if (observableCol[i] == newSubj || observableCol[i].ID == newSubj.ID)
                        {
                            observableCol.RemoveAt(i);
                        }
                        else if (oldSubj != null)
                        {
                            if (observableCol[i] == oldSubj || observableCol[i].ID == oldSubj.ID)
                            {
                                oldSubjectExists = true;
                            }
                        }
                    }
                }
                // When the new value is null, the loop above never runs, so a non-null old subject
                // is always appended back.
                if (!oldSubjectExists && oldSubj != null)
                {
                    observableCol.Add(oldSubj);
                }
            }
        }

        /// <summary>
        /// The SelectedSubject dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedSubjectProperty =
              DependencyProperty.Register("SelectedSubject", typeof(SubjectProvider), typeof(SubjectListControl), new UIPropertyMetadata(null));

        public SubjectProvider SelectedSubject
        {
            get { return (SubjectProvider)GetValue(SelectedSubjectProperty); }
            set { SetValue(SelectedSubjectProperty, value); }
        }

        #endregion

        #region Class Member Declarations

        /// <summary>
        /// Re-entrancy guard: while the selection handler runs its commands, any nested
        /// SelectionChanged returns early instead of running them again.
        /// </summary>
        private bool m_IsInProcessOfSelecting = false;
        /// <summary>
        /// Used for the subjects-directory lookup on load and for the ID-exists check when
        /// renaming.
        /// </summary>
        private ISerialization _serialization;
        /// <summary>
        /// The placeholder entry for creating a new participant; the ShowCreateNew callback adds
        /// and removes this same instance.
        /// </summary>
        private SubjectProvider m_createNewSubjectProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes null subjects to the main constructor and then loads them from the profile. This
        /// way the placeholder is added first and the loaded subjects follow it.
        /// </summary>
        public SubjectListControl()
            : this(Global.Serialization, null, null, true, true, true)
        {
            var fetchedSubjects = CPSCore.CPS.Subject.GetSubjects(Global.Serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010),
                                                                  Global.UserProfileManager.CurrentProfile.Config,
                                                                  (subjectId, path, err) =>
                                                                        {
                                                                            // The loader's per-subject error callback only
                                                                            // writes the error to the console. Returning true
                                                                            // lets loading go on past the failed subject.
                                                                            Console.Write(err.ToString());
                                                                            return true;
                                                                        });
            AddSubjectsToObservableCollectionInternal(fetchedSubjects);

        }

        /// <summary>
        /// Subjects and the placeholder are created before InitializeComponent, so the
        /// ShowCreateNew callback and XAML bindings already find them.
        /// </summary>
        public SubjectListControl(ISerialization serialization
                                 , string id
                                 , IEnumerable<Subject> subjects
                                 , bool showCreateNew
                                 , bool showPopupMenu
                                 , bool showPopupMenuActions)
        {
            _serialization = serialization;
            this.Subjects = new ObservableCollection<SubjectProvider>();

            //---------------- Create New
            m_createNewSubjectProvider = SubjectProvider.Empty;

            InitializeComponent();

            this.ShowCreateNew = showCreateNew;
            this.ShowPopupMenu = showPopupMenu;
            // Actions can only be shown when the menu itself is shown; for example, (false, true)
            // gives false.
            this.ShowPopupMenuActions = showPopupMenu && showPopupMenuActions;

            //---------------- Location Item
            this.m_focusId = id;

            //---------------- Create New
            if (ShowCreateNew)
            {
                // Added here explicitly because assigning true over the default true does not
                // raise the ShowCreateNew callback.
                Subjects.Add(m_createNewSubjectProvider);
            }

            //---------------- Subjects
            AddSubjectsToObservableCollectionInternal(subjects);
        }

        /// <summary>
        /// Wraps each subject in a new provider and appends it, skipping one whose Id matches
        /// ExcludeSubject's Id, ignoring case. A null sequence adds nothing.
        /// </summary>
        private void AddSubjectsToObservableCollectionInternal(IEnumerable<Subject> subjects)
        {
            // Create the Subject Providers and Add to Observable Collection
            if (subjects != null)
            {
                foreach (Subject s in subjects)
                {
                    if (ExcludeSubject == null || ExcludeSubject.Subject == null || String.Compare(ExcludeSubject.Subject.Id, s.Id, true) != 0)
                    {
                        SubjectProvider sp = SubjectProvider.Create(s);
                        this.Subjects.Add(sp);
                    }
                }
            }
        }

        #endregion

        public void Destroy()
        { 

        }

        #region UserControl and Element Events

        /// <summary>
        /// On load, it fixes layout if the control has no size yet, selects the focus subject and
        /// refreshes the status footer. Any error here is logged and shown in an error dialog. The
        /// workspace indicators are set up afterwards, outside the try, so they still appear after
        /// a failure.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // if the control is not properly seen, then wait a little for the controls to be made and update
                if (this.ActualHeight == 0 || this.ActualWidth == 0)
                {
                    // Queued on the dispatcher so the layout pass runs after the pending work that
                    // gives the control its size.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.UpdateLayout();
                        var scrollViewer = UIHelpers.GetDescendantByType(theSubjectListBox, typeof(ScrollViewer)) as ScrollViewer;
                        scrollViewer.UpdateLayout();
                    }));
                }

                UIHelpers.ApplyScrollbarStyle(theSubjectListBox, theSubjectListBox);

                // Find the Subject on the list and select the appropriate Subject
                FindAndSelectSubjectByID(m_focusId);
                
                // Update Subject count in footer
                Global.SetStatus();
            }
            catch (Exception err)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + err.Message + "\n\n" + err.StackTrace);
                NavigationManager.ShowError(string.Format(i18n.I18n.tr("cpsproi18n_general_dialog_error_message"), err.Message, err.StackTrace), i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }

            // Show the indicator when this is working in a temporary workspace directory
            if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride)
            {
                this.txtTempWorkspace.Visibility = Visibility.Visible;
                IConfig config = Global.UserProfileManager.CurrentProfile.Config;
                // The archive image appears only when the overriding subjects directory lies under
                // the system temp folder, compared as a case-insensitive prefix.
                if (CPSCore.CPS.Subject.GetSubjectsDirectory(_serialization, SerializerKind.CPSpro2010, config).StartsWith( System.IO.Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.imgArchiveWorkspace.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Selects the first subject whose Id matches exactly, case-sensitively. Selecting it
        /// raises SelectionChanged, so the usual selection behaviour follows. A null id does
        /// nothing.
        /// </summary>
        private void FindAndSelectSubjectByID(string subjectId)
        {
            if (subjectId == null) return;

            foreach (object obj in this.theSubjectListBox.Items)
            {
                if (obj is SubjectProvider)
                {
                    SubjectProvider sp = (SubjectProvider)obj;

                    if (sp.Subject != null && sp.Subject.Id == subjectId)
                    {
                        // Scrolling first lets the list create the item's container, because
                        // ContainerFromItem can return null for an item that has not been shown
                        // yet.
                        theSubjectListBox.ScrollIntoView(obj);

                        ListBoxItem lvi = this.theSubjectListBox.ItemContainerGenerator.ContainerFromItem(sp) as ListBoxItem;

                        // If the container still does not exist, the method gives up without
                        // selecting anything.
                        if (lvi == null)
                            return;

                        lvi.IsSelected = true;

                        break;
                    }
                }
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Destroy();
        }
        #endregion

        #region List Events
        /// <summary>
        /// Maps the selected item to a provider. A provider with no subject (the placeholder)
        /// becomes null, and a bare Subject is wrapped. Unless OverridesSelectionEvent is set, null
        /// runs NewSubject and a subject runs ShowSubjectProfile. SubjectSelected is raised either
        /// way, with null for the placeholder.
        /// </summary>
        private void theSubjectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.Debug("Chart Loading", "theSubjectListBox_SelectionChanged Starting");

            var listbox = (ListBox)sender;

            if (listbox.SelectedItem != null)
            {
                try
                {
                    if (m_IsInProcessOfSelecting)
                        return;

                    SubjectProvider p = null;

                    // SelectedItem is a SubjectProvider
                    if (listbox.SelectedItem is SubjectProvider)
                    {
                        p = (SubjectProvider)listbox.SelectedItem;

                        if (p.Subject == null)
                            p = null;
                    }
                    else if (listbox.SelectedItem is Subject)
                    {
                        p = SubjectProvider.Create((Subject)listbox.SelectedItem);
                    }


                    // If no Event Handlers Attach then do the following.
                    // This allows us to treat the List differently in each 
                    // page.
                    if (!OverridesSelectionEvent)
                    {
                        m_IsInProcessOfSelecting = true;

                        if (p != null)
                        {
                            Commands.Subjects.Subject.ShowSubjectProfile.Execute(p);
                        }
                        else
                        {
                            Commands.Subjects.Subject.NewSubject.Execute(null);
                        }
                    }

                    RaiseSubjectSelectedEvent(p);
                }
                catch (Exception err)
                {
                    Log.Debug("Exception", "Error Occured: \n\n" + err.Message + "\n\n" + err.StackTrace);
                    // Rethrows after logging; the finally block still clears the guard.
                    throw;
                }
                finally
                {
                    m_IsInProcessOfSelecting = false;
                }
            }

            // Marks the event handled even when nothing is selected, so it does not bubble on to
            // parent selectors.
            e.Handled = true;
        }


        #region Sorting Methods

        /// <summary>
        /// Unknown or null criteria fall through to the ID sort.
        /// </summary>
        public void Sort(string sortCriteria, ListSortDirection direction)
        {
            switch (sortCriteria)
            {
                case "CREATED_DATE":
                    SortByCreatedDate(direction);
                    break;
                case "MODIFIED_DATE":
                    SortByModifiedDate(direction);
                    break;
                case "FIRST_NAME":
                    SortAlphabeticallyFirstName(direction);
                    break;
                case "LAST_NAME":
                    SortAlphabeticallyLastName(direction);
                    break;
                case "ID":
                default:
                    SortAlphabeticallyID(direction);
                    break;
            }
        }

        public void SortAlphabeticallyID(ListSortDirection direction)
        {
            theSubjectListBox.Items.SortDescriptions.Clear();
            // Sorting IsCreateNew in descending order puts the placeholder (true) before every
            // subject (false) in every sort method, whatever the direction.
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("IsCreateNew", ListSortDirection.Descending));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("ID", direction));
            theSubjectListBox.Items.GroupDescriptions.Clear();
            // Only the ID sort groups items, by IDFirstLetter; every other sort clears grouping.
            theSubjectListBox.Items.GroupDescriptions.Add(new PropertyGroupDescription("IDFirstLetter"));
        }

        public void SortAlphabeticallyFirstName(ListSortDirection direction)
        {
            theSubjectListBox.Items.SortDescriptions.Clear();
            theSubjectListBox.Items.GroupDescriptions.Clear();
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("IsCreateNew", ListSortDirection.Descending));
            // Subjects with a first name come before those without; ties on first name are broken
            // by last name in the same direction.
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("HasFirstName", ListSortDirection.Descending));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("FirstName", direction));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("LastName", direction));
        }

        public void SortAlphabeticallyLastName(ListSortDirection direction)
        {
            theSubjectListBox.Items.SortDescriptions.Clear();
            theSubjectListBox.Items.GroupDescriptions.Clear();
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("IsCreateNew", ListSortDirection.Descending));
            // Subjects with a last name come first; ties on last name are broken by first name.
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("HasLastName", ListSortDirection.Descending));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("LastName", direction));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("FirstName", direction));
        }

        public void SortByCreatedDate(ListSortDirection direction)
        {
            theSubjectListBox.Items.SortDescriptions.Clear();
            theSubjectListBox.Items.GroupDescriptions.Clear();
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("IsCreateNew", ListSortDirection.Descending));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("Created", direction));
        }

        public void SortByModifiedDate(ListSortDirection direction)
        {
            theSubjectListBox.Items.SortDescriptions.Clear();
            theSubjectListBox.Items.GroupDescriptions.Clear();
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("IsCreateNew", ListSortDirection.Descending));
            theSubjectListBox.Items.SortDescriptions.Add(new SortDescription("LastModified", direction));
        }

        #endregion

        #region Filter Methods

        /// <summary>
        /// Clear the filtering, so all the subjects will be shown
        /// </summary>
        public void RemoveFilterList()
        {
            theSubjectListBox.Items.Filter = null;
        }

        /// <summary>
        /// Search and filter the subject list
        /// This search will be searching the subject's name and ID
        /// </summary>
        /// <param name="searchText">The text to search</param>
        public void FilterList(string searchText)
        {
            // Blank input returns early and leaves any filter already in place, so
            // RemoveFilterList is the way to show everything again.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return;
            }

            try
            {
                // Strips backslashes, brackets and asterisks and escapes dots; for example "J.Sm*"
                // becomes "J\.Sm". Other metacharacters are kept as they are, so the text is still
                // used as a pattern.
                searchText = searchText.Replace("\\", "").Replace(".", "\\.").Replace("[", "").Replace("]", "").Replace("*", ""); // Cleanse the input for Regex
                Regex regex = new Regex(searchText, RegexOptions.IgnoreCase);
                // A subject passes if the pattern matches anywhere in FullNameOrID or in ID,
                // ignoring case; the placeholder and items that are not providers always pass.
                theSubjectListBox.Items.Filter = obj =>
                {
                    SubjectProvider subject = obj as SubjectProvider;

                    if (subject == null) return true;

                    if (subject.IsCreateNew) return true; // Always show the Create New item

                    // Search either by first name, last name, full name or id
                    string fullName = subject.FullNameOrID;
                    if (string.IsNullOrWhiteSpace(fullName) == false && regex.Match(fullName).Success)
                    {
                        return true;
                    }
                    else if (regex.Match(subject.ID).Success)
                    {
                        return true;
                    }

                    return false;
                };
            }
            catch
            {
                // If the pattern is invalid and Regex throws (for example on "a(b"), the filter is
                // cleared and every item is shown.
                theSubjectListBox.Items.Filter = null;
            }
        }
        #endregion


        #endregion


        #region Control Events
        /// <summary>
        /// Bubbling routed event whose arguments carry the chosen SubjectProvider, or null for the
        /// create-new entry.
        /// </summary>
        public event EventHandlerDelegates.RoutedPassThroughEventHandler SubjectSelected
        {
            add { this.AddHandler(SubjectSelectedEvent, value); }
            remove { this.RemoveHandler(SubjectSelectedEvent, value); }
        }
        public static readonly RoutedEvent SubjectSelectedEvent =
            EventManager.RegisterRoutedEvent("SubjectSelected", RoutingStrategy.Bubble,
                typeof(EventHandlerDelegates.RoutedPassThroughEventHandler), typeof(SequenceManagement.OnsetStoplight));

        private void RaiseSubjectSelectedEvent(SubjectProvider sp)
        {
            PassThroughEventArgs args = new PassThroughEventArgs(SubjectSelectedEvent, sp);
            RaiseEvent(args);
        }

        /// <summary>
        /// Turns vertical wheel movement into horizontal scrolling: wheel up (positive delta) moves
        /// one line left and wheel down moves one line right. Marking it handled stops the default
        /// vertical scroll.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                (sender as ScrollViewer).LineLeft();
                e.Handled = true;
            }
            else if (e.Delta < 0)
            {
                (sender as ScrollViewer).LineRight();
                e.Handled = true;
            }
        }

		/// <summary>
		/// Climbs the visual tree from the item to its nearest ContentPresenter and stretches it,
		/// so the item template fills the row width.
		/// </summary>
		private void StretchSubjectItem(object sender, RoutedEventArgs e)
		{
			var parent = VisualTreeHelper.GetParent(sender as DependencyObject);
			while(parent != null && !(parent is ContentPresenter))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}
			if (parent != null)
			{
				(parent as ContentPresenter).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			}
		}

        /// <summary>
        /// A right-button press is marked handled during the preview phase, so the list item never
        /// gets the press.
        /// </summary>
        private void HandleListItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        private void lnkRestoreWorkspace_Click(object sender, RoutedEventArgs e)
        {
            Commands.Subjects.Subject.RestoreSubjectsWorkspace.Execute(null);
        }


        /// <summary>
        /// Disables the list while the popup is open, so no other item can be selected under it.
        /// Closed turns the list back on, and the popup's provider reloads its extended
        /// information.
        /// </summary>
        private void subjectMenuPopup_Opened(object sender, EventArgs e)
        {
            this.theSubjectListBox.IsEnabled = false;
            SubjectProvider sp = (sender as System.Windows.Controls.Primitives.Popup).DataContext as SubjectProvider;
            if (sp != null)
                sp.RefreshExtendedInformation();
        }

        private void subjectMenuPopup_Closed(object sender, EventArgs e)
        {
            this.theSubjectListBox.IsEnabled = true;
        }

        /// <summary>
        /// Renames the subject chosen from the popup. The dialog reopens with the rejected ID while
        /// the entered ID already exists in the workspace, and cancelling clears the ID and stops
        /// the loop. Subjects that need newer software are refused before any dialog opens.
        /// </summary>
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            SubjectProvider subjectprovider = (sender as FrameworkElement).DataContext as SubjectProvider;

            // The Create New entry has no subject to rename.
            if (subjectprovider?.Subject != null)
            {
                // Must check if subject requires newer version because RenameSubjectOptions has a custom fields option
                // This is also checked in RenameSubjectOptions, but in case something else uses CustomFields we block it here.
                if (subjectprovider.Subject.RequiresNewerSoftware)
                {
                    NavigationManager.ShowSubjectRequiresNewerVersionError(subjectprovider.Subject, i18n.I18n.tr("cpsproi18n_error_subject_requires_newer_software_cannot_be_renamed"));
                    return;
                }

                string newId = String.Empty;
                bool repeatRename;

                // The loop goes round again only if the accept callback has set repeatRename by
                // the time ShowModalDialog returns.
                do
                {
                    repeatRename = false;
                    RenameSubjectOptions renameSubjectUI = new RenameSubjectOptions();
                    renameSubjectUI.Subject = subjectprovider;
                    renameSubjectUI.NewSubjectID = newId;
                    NavigationManager.ShowModalDialog(renameSubjectUI, new ModalDialogDelegate(i18n.I18n.tr("cpsproi18n_subjectlist_actions_rename_subject_id"),
                        (a, b) =>
                        {
                            newId = renameSubjectUI.NewSubjectID;
                            IConfig config = Global.UserProfileManager.CurrentProfile.Config;
                            if (CPSCore.CPS.Subject.Exists(_serialization, config, newId))
                            {
                                repeatRename = true;
                                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_renamesubjectid_idalreadyexistsinworkspace"), i18n.I18n.tr("cpsproi18n_subjectlist_actions_rename_subject_id"));
                                return;
                            }
                            else
                            {
                                if (subjectprovider.Rename(newId))
                                {
                                    // Refreshing the default view re-applies the current sort,
                                    // grouping and filter to the renamed ID.
                                    System.Windows.Data.CollectionViewSource.GetDefaultView(theSubjectListBox.ItemsSource).Refresh();
                                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_renamesubjectid_success"), Prinonia.Controls.NotificationType.Information);
                                }
                                else
                                {
                                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_renamesubjectid_failure"), Prinonia.Controls.NotificationType.Error);
                                }
                            }
                        },
                        (a, b) => { newId = ""; repeatRename = false; }));
                }
                while (repeatRename);
            }
        }

        /// <summary>
        /// Deletes the chosen subject's folder from disk. If it is the active subject, the user
        /// must confirm and the active subject is cleared first. The entry leaves the list only
        /// when DeleteItems returns 0, and any message it gives is shown as an error. The early
        /// returns for a wrong sender or the placeholder exit before the cache is cleared.
        /// </summary>
        private void btnDeleteSubject_Click(object sender, RoutedEventArgs e)
        {
            string ReturnMessage = String.Empty;
            try
            {
                Button thebtn = sender as Button;
                if (thebtn == null)
                    return;

                ContentPresenter listItem = thebtn.TemplatedParent as ContentPresenter;
                if (listItem == null)
                    return;

                SubjectProvider p = listItem.Content as SubjectProvider;
                if (p == null || p.Subject == null)
                    return;

                string path = System.IO.Path.GetFullPath(p.Subject.RootDirectoryPath);
                // Trailing separators are trimmed, for example "C:\\Subjects\\A\\\\" becomes
                // "C:\\Subjects\\A", before the path goes to DeleteItems.
                while (path.EndsWith("\\"))
                {
                    path = path.Substring(0, path.Length - 1);
                }

                // The ID check here is case-sensitive, because the ignoreCase argument is false.
                if (UIContext.CurrentContext.HasSubject && String.Compare(SubjectProvider.ActiveSubject.Subject.Id, p.Subject.Id, false) == 0)
                {
                    if (NavigationManager.ShowConfirmation(String.Format("{0} {1}", p.FullNameOrIDBasedOnConfig, i18n.I18n.tr("cpsproi18n_subjectlist__deleteactivesubjectareyousure")), i18n.I18n.tr("cpsproi18n_subjectlist__deleteactivesubject")) == MessageBoxResult.No)
                        return;

                    SubjectProvider.ActiveSubject = null;
                }

                if (FileOperations.DeleteItems(new string[] { path }, out ReturnMessage) == 0)
                    this.Subjects.Remove(p);


            }
            catch (Exception err)
            {
                // An exception's message goes to the same error dialog as a failure message from
                // DeleteItems.
                ReturnMessage = err.Message;
            }

            if (ReturnMessage != String.Empty)
            {
                NavigationManager.ShowError(ReturnMessage, i18n.I18n.tr("cpsproi18n_general_error_deleting_subjects_title"));
            }


            // Reached after both success and error, but not after the early returns above.
            SubjectProvider.ClearCache();
        }

        /// <summary>
        /// Closes the popup that holds the clicked icon by walking logical parents up to the
        /// nearest Popup; nothing happens if there is none.
        /// </summary>
        private void HandleListItem_PopupMenu_IconMouseButtonUp(object sender, MouseButtonEventArgs e)
        {

            DependencyObject o = LogicalTreeHelper.GetParent(sender as DependencyObject);
            while (o != null)
            {
                if (o is System.Windows.Controls.Primitives.Popup)
                {
                    (o as System.Windows.Controls.Primitives.Popup).IsOpen = false;
                    return;
                }
                o = LogicalTreeHelper.GetParent(o);
            }
        }

        #endregion

    }
}
