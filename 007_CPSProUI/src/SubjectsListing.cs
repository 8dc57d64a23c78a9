using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prinonia.Controls;
using CPSCore.CPS;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.EventArguments;

namespace CPSProUI
{
    /// <summary>
    /// A TreeView responsible for listing subjects and all corresponding attached
    /// data (questions, charts, etc.)
    /// </summary>
    public class SubjectsListing : TreeView
    {
        #region DependencyProperties (and ways to access and react to them)

        public ObservableCollection<Subject> Subjects
        {
            get { return (ObservableCollection<Subject>)GetValue(SubjectsProperty); }
            set { SetValue(SubjectsProperty, value); }
        }
        public static DependencyProperty SubjectsProperty =
            DependencyProperty.Register("Subjects", typeof(ObservableCollection<Subject>), typeof(SubjectsListing),
            new PropertyMetadata(null, OnSubjectsChanged));
        private static void OnSubjectsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var subjectsListing = (SubjectsListing)d;
            subjectsListing.ReloadItems();
        }

        public bool MultiSelectEnabled
        {
            get { return (bool)GetValue(MultiSelectEnabledProperty); }
            set { SetValue(MultiSelectEnabledProperty, value); }
        }
        public static DependencyProperty MultiSelectEnabledProperty =
            DependencyProperty.Register("MultiSelectEnabled", typeof(bool), typeof(SubjectsListing),
                new PropertyMetadata(true, OnMultiSelectEnabledChanged));
        private static void OnMultiSelectEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var subjectsListing = (SubjectsListing)d;
            // Turning multi-select off unchecks every top-level item, so no stale multiple
            // selection survives. Turning it back on leaves the checks as they are.
            if (!((bool)e.NewValue))
            {
                foreach (var i in subjectsListing.Items)
                {
                    var theItem = i as ListingItem;
                    if (theItem != null)
                    {
                        theItem.IsChecked = false;
                    }
                }
            }
        }


        /// <summary>
        /// The ShowSubjectProfileOptions property is used to specify whether or not
        /// subject profiles should be included in the contents being exported. If it
        /// is false, none of the subject profiles will not be exportable. If true, each
        /// profile can be individually controlled as well.
        /// </summary>
        public bool ShowSubjectProfileOptions
        {
            get { return (bool)GetValue(ShowSubjectProfileOptionsProperty); }
            set { SetValue(ShowSubjectProfileOptionsProperty, value); }
        }
        public static DependencyProperty ShowSubjectProfileOptionsProperty =
            DependencyProperty.Register("ShowSubjectProfileOptions", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowSubjectProfileOptionsChanged)));
        private static void OnShowSubjectProfileOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowSubjectProfileOptionsRoot property is used to specify whether or not a
        /// root item should be included in the list of subject profiles which is responsible
        /// for "checking" or "unchecking" all of the individual fields in a subject's profile. 
        /// </summary>
        public bool ShowSubjectProfileOptionsRoot
        {
            get { return (bool)GetValue(ShowSubjectProfileOptionsRootProperty); }
            set { SetValue(ShowSubjectProfileOptionsRootProperty, value); }
        }
        public static DependencyProperty ShowSubjectProfileOptionsRootProperty =
            DependencyProperty.Register("ShowSubjectProfileOptionsRoot", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(ShowSubjectProfileOptionsRootChanged)));
        private static void ShowSubjectProfileOptionsRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowChartsRoot property is used to specify whether or not a root item should
        /// be included in the list of charts which is responsible for "checking" or "unchecking"
        /// all of the charts at the same time.
        /// </summary>
        public bool ShowChartsRoot
        {
            get { return (bool)GetValue(ShowChartsRootProperty); }
            set { SetValue(ShowChartsRootProperty, value); }
        }
        public static DependencyProperty ShowChartsRootProperty =
            DependencyProperty.Register("ShowChartsRoot", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowChartsRootChanged)));
        private static void OnShowChartsRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowChartOptions property is used to specify whether or not charts should be
        /// included as individual items which are able to be "checked" or "unchecked" when the
        /// charts root item is checked or unchecked.
        /// </summary>
        public bool ShowChartOptions
        {
            get { return (bool)GetValue(ShowChartOptionsProperty); }
            set { SetValue(ShowChartOptionsProperty, value); }
        }
        public static DependencyProperty ShowChartOptionsProperty =
            DependencyProperty.Register("ShowChartOptions", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowChartOptionsChanged)));
        private static void OnShowChartOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowQuestionLists property is used to specify whether or not question lists should be included as
        /// individual items which are able to be "checked" or "unchecked" when the question lists root item is
        /// checked or unchecked.
        /// </summary>
        public bool ShowQuestionLists
        {
            get { return (bool)GetValue(ShowQuestionListsProperty); }
            set { SetValue(ShowQuestionListsProperty, value); }
        }
        public static DependencyProperty ShowQuestionListsProperty =
            DependencyProperty.Register("ShowQuestionLists", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowQuestionListsChanged)));
        private static void OnShowQuestionListsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowScoringRoot property is used to specify whether or not a root item should be
        /// included in the list of scoring results which is responsible for "checking" or "unchecking"
        /// all of the scoring result types at once.
        /// </summary>
        public bool ShowScoringRoot
        {
            get { return (bool)GetValue(ShowScoringRootProperty); }
            set { SetValue(ShowScoringRootProperty, value); }
        }
        public static DependencyProperty ShowScoringRootProperty =
            DependencyProperty.Register("ShowScoringRoot", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringRootChanged)));
        private static void OnShowScoringRootChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowScoringNumerical property is used to specify whether or not scoring numerical results should
        /// be included as an individual item which is able to be "checked" or "unchecked" when the scoring
        /// results root item is checked or unchecked.
        /// </summary>
        public bool ShowScoringNumerical
        {
            get { return (bool)GetValue(ShowScoringNumericalProperty); }
            set { SetValue(ShowScoringNumericalProperty, value); }
        }
        public static DependencyProperty ShowScoringNumericalProperty =
            DependencyProperty.Register("ShowScoringNumerical", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringNumericalChanged)));
        private static void OnShowScoringNumericalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowScoringOSS property is used to specify whether or not the OSS scoring results should
        /// be included as an individual item which is able to be "checked" or "unchecked" when the scoring
        /// results root item is checked or unchecked.
        /// </summary>
        public bool ShowScoringOSS
        {
            get { return (bool)GetValue(ShowScoringOSSProperty); }
            set { SetValue(ShowScoringOSSProperty, value); }
        }
        public bool ShowScoringESS
        {
            get { return (bool)GetValue(ShowScoringESSProperty); }
            set { SetValue(ShowScoringESSProperty, value); }
        }
        public static DependencyProperty ShowScoringOSSProperty =
            DependencyProperty.Register("ShowScoringOSS", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringOSSChanged)));
        public static DependencyProperty ShowScoringESSProperty =
            DependencyProperty.Register("ShowScoringESS", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringESSChanged)));
        private static void OnShowScoringOSSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }
        private static void OnShowScoringESSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowScoringResponseMagnitudes property is used to specify whether or not the scoring
        /// response magnitudes axis charts should be included as an individual item which is able to be
        /// "checked" or "unchecked" when the scoring results root item is checked or unchecked.
        /// </summary>
        public bool ShowScoringResponseMagnitudes
        {
            get { return (bool)GetValue(ShowScoringResponseMagnitudesProperty); }
            set { SetValue(ShowScoringResponseMagnitudesProperty, value); }
        }
        public static DependencyProperty ShowScoringResponseMagnitudesProperty =
            DependencyProperty.Register("ShowScoringResponseMagnitudes", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringResponseMagnitudesChanged)));
        private static void OnShowScoringResponseMagnitudesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        /// <summary>
        /// The ShowScoringProbabilities property is used to specify whether or not the scoring probabilities
        /// axis chart should be included as an individual item which is able to be "checked" or "unchecked"
        /// when the scoring results root item is checked or unchecked.
        /// </summary>
        public bool ShowScoringProbabilities
        {
            get { return (bool)GetValue(ShowScoringProbabilitiesProperty); }
            set { SetValue(ShowScoringProbabilitiesProperty, value); }
        }
        public static DependencyProperty ShowScoringProbabilitiesProperty =
            DependencyProperty.Register("ShowScoringProbabilities", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowScoringProbabilitiesChanged)));
        private static void OnShowScoringProbabilitiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }

        public bool ShowVideos
        {
            get { return (bool)GetValue(ShowVideosProperty); }
            set { SetValue(ShowVideosProperty, value); }
        }
        public static DependencyProperty ShowVideosProperty =
            DependencyProperty.Register("ShowVideos", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, OnShowVideosChanged));
        private static void OnShowVideosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }

        public bool ShowAudios
        {
            get { return (bool)GetValue(ShowAudiosProperty); }
            set { SetValue(ShowAudiosProperty, value); }
        }
        public static DependencyProperty ShowAudiosProperty =
            DependencyProperty.Register("ShowAudios", typeof(bool), typeof(SubjectsListing),
                new FrameworkPropertyMetadata(true, OnShowAudiosChanged));
        private static void OnShowAudiosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        public bool ShowAttachments
        {
            get { return (bool)GetValue(ShowAttachmentsProperty); }
            set { SetValue(ShowAttachmentsProperty, value); }
        }
        public static DependencyProperty ShowAttachmentsProperty =
            DependencyProperty.Register("ShowAttachments", typeof(bool), typeof(SubjectsListing),
                new PropertyMetadata(true, OnShowAttachmentsChanged));
        private static void OnShowAttachmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SubjectsListing)d).ReloadItems();
        }


        #endregion

        private ScrollViewer m_scrollViewer;

        /// <summary>
        /// SubjectsListing constructor.
        /// </summary>
        public SubjectsListing()
        {
            
        }


        /// <summary>
        /// The ReloadItems method is responsible for updating the combination of SubjectListingItems
        /// which will be displayed within the list. For each subject profile which is to be listed
        /// and included as part of an export, this method will update the SubjectListingItem with
        /// all of the apppropriate ListingItem children.
        /// </summary>
        private void ReloadItems()
        {
            // detach event handlers for existing list child items
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                ListingItem subjectCategoryItem = Items[i] as ListingItem;
                if (subjectCategoryItem != null)
                {
                    subjectCategoryItem.CheckedChanged -= subjectCategoryItem_CheckedChanged;
                    Items.Remove(subjectCategoryItem);
                }
            }
            // clear any existing items from the list
            Items.Clear();
            // A null Subjects value leaves the list empty; an empty collection ends the same way.
            if (Subjects == null)
            {
                return;
            }

            // rebuild the subject category contents. This isn't too performance hungry, can revisit if performance becomes a problem
            bool includeSomeErrors = false;
            // One failing subject does not stop the others from loading: its item is skipped, a
            // toast is shown, and a single error dialog appears after the loop.
            foreach (var subject in Subjects)
            {
                SubjectListingItem newSubjectCategory = null;
                try
                {
                    // Every Show option is read once per rebuild; changing any of them later
                    // triggers ReloadItems through its callback and rebuilds the whole tree.
                    newSubjectCategory = new SubjectListingItem(Global.Serialization, subject, ShowSubjectProfileOptions, ShowSubjectProfileOptionsRoot,
                        ShowChartOptions, ShowChartsRoot, ShowQuestionLists,
                        ShowScoringRoot, ShowScoringNumerical, ShowScoringOSS, ShowScoringESS, ShowScoringResponseMagnitudes, ShowScoringProbabilities,
                        ShowVideos, ShowAudios, ShowAttachments);

                    // The handler is attached before the single-select uncheck below, so that
                    // uncheck also passes through subjectCategoryItem_CheckedChanged.
                    newSubjectCategory.EnableParentChecking = true;
                    newSubjectCategory.CheckedChanged += subjectCategoryItem_CheckedChanged;

                    // Items that report HasErrors are still added to the list but count toward the
                    // error dialog shown after the loop.
                    if (newSubjectCategory.HasErrors)
                    {
                        includeSomeErrors = true;
                    }
                    // In single-select mode new items start unchecked, so that no selection is
                    // made until the user picks one.
                    if (!MultiSelectEnabled)
                    {
                        newSubjectCategory.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    includeSomeErrors = true;
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_export_profile_not_added_ioerrors", subject.Id), NotificationType.Warning, true);
                    Log.LogError("Error adding the subject profile: " + subject.Id + " to the export list", ex);
                }
                if (newSubjectCategory != null)
                {
                    Items.Add(newSubjectCategory);
                }
            }
            if (includeSomeErrors)
            {
                NavigationManager.ShowError(I18n.tr("cpsproi18n_subjectslisting__some_subjects_not_added_to_export"), I18n.tr("cpsproi18n_subjectslisting__some_subjects_not_added_title"));
            }
        }

        private ScrollViewer ScrollViewer
        {
            get
            {
                try
                {
                    // the TreeView will have a ScrollViewer within its first child... Lets get to it
                    if (m_scrollViewer == null && IsLoaded)
                    {
                        // This relies on the template having a ScrollViewer as the child of its
                        // first visual child; any other layout gives null, and the scroll methods
                        // then do nothing.
                        DependencyObject firstChild = VisualTreeHelper.GetChild(this, 0);
                        if (firstChild != null)
                        {
                            m_scrollViewer = VisualTreeHelper.GetChild(firstChild, 0) as ScrollViewer;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // for now, not too big of a problem if we can't get the ScrollViewer
                    Log.LogError("Attempt to get the ScrollViewer for Subjects Listing failed!", ex);
                }
                return m_scrollViewer;
            }
        }

        /// <summary>
        /// location is a delta relative to the current offset, not an absolute position. For
        /// example, with VerticalOffset 100, location 50 and ScrollableHeight 120, the view scrolls
        /// to 120 after clamping. A delta of 0 does nothing.
        /// </summary>
        private void ScrollToLocation(double location)
        {
            if (ScrollViewer != null && Items != null && Items.Count > 0)
            {
                double offset = 0.0;
                offset = location;
                if (offset != 0.0)
                {
                    offset = offset + ScrollViewer.VerticalOffset;

                    if (offset < 0.0)
                        offset = 0.0;
                    else if (offset > ScrollViewer.ScrollableHeight)
                        offset = ScrollViewer.ScrollableHeight;

                    ScrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// The GetActiveSubjectItem returns the item which corresponds to the subject profile which
        /// is currently active within the application.
        /// </summary>
        /// <returns>The item which corresponds to the subject profile which is currently active within
        /// the application, null if that subject is not currently displayed.</returns>
        public SubjectListingItem GetActiveSubjectItem()
        {
            if (Items != null)
            {
                // Returns null when no subject is active or when anything in the lookup throws.
                if (UIContext.CurrentContext.HasSubject)
                {
                    try
                    {
                        String activeSubjectId = SubjectProvider.ActiveSubject.Subject.Id;
                        foreach (var item in Items)
                        {

                            var subjectListingItem = item as SubjectListingItem;
                            // get the subject listing item which matches the active subject in the UIContext
                            if (subjectListingItem != null && subjectListingItem.ContentIsSubject())
                            {
                                var subject = subjectListingItem.Contents as Subject;
                                // The match is by subject Id using an ordinal comparison.
                                if (subject != null && string.Equals(subject.Id, activeSubjectId))
                                {
                                    return subjectListingItem;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return null;
        }

        #region Item list items
        /// <summary>
        /// Selects all subject profile items within the list.
        /// </summary>
        public void SelectAll()
        {
            // Set before any IsChecked change so that the check handler collects changes instead
            // of raising one event per item. The flag is reset only after the combined event is
            // raised, so an exception in between leaves it set.
            _captureIncludedItemsEvents = true;
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem && ((ListingItem)curItem).IsEnabled)
                {
                    ((ListingItem)curItem).IsChecked = true;
                }

            }
            // Raises a single combined event even when nothing changed, in which case both lists
            // are empty.
            RaiseCapturedIncludedItemsChangedEvent();
            _captureIncludedItemsEvents = false;
        }

        /// <summary>
        /// Unselects all subject profile items within the list.
        /// </summary>
        public void UnselectAll()
        {
            _captureIncludedItemsEvents = true;
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem)
                {
                    ((ListingItem)curItem).IsChecked = false;
                }
            }
            RaiseCapturedIncludedItemsChangedEvent();
            _captureIncludedItemsEvents = false;
        }

        /// <summary>
        /// Selects the specified subject listing items, and optionally deselects all
        /// subject profiles not specfied within the list.
        /// </summary>
        /// <param name="itemsToSelect">The subject listing items which should be selected.</param>
        /// <param name="deselectOthers">Whether or not other subject listings should be unselected.</param>
        public void Select(IEnumerable<ListingItem> itemsToSelect, bool deselectOthers)
        {
            // Batches the check changes into one IncludedItemsChanged event, the same way
            // SelectAll does.
            _captureIncludedItemsEvents = true;
            HashSet<ListingItem> itemsHashSet = null;
            // A caller's HashSet is used as is and is not copied, so its comparer decides which
            // items match. Any other sequence is copied into a set, which drops duplicates.
            if (itemsToSelect is HashSet<ListingItem>)
            {
                itemsHashSet = (HashSet<ListingItem>)itemsToSelect;
            }
            else
            {
                itemsHashSet = new HashSet<ListingItem>(itemsToSelect);
            }
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem)
                {
                    if (itemsHashSet.Contains((ListingItem)curItem))
                    {
                        // Disabled items are never checked, even when they are requested; with
                        // deselectOthers they can still be unchecked.
                        if (((ListingItem)curItem).IsEnabled)
                        {
                            ((ListingItem)curItem).IsChecked = true;
                        }
                    }
                    else if (deselectOthers)
                    {
                        ((ListingItem)curItem).IsChecked = false;
                    }
                }
            }
            RaiseCapturedIncludedItemsChangedEvent();
            _captureIncludedItemsEvents = false;
        }


        /// <summary>
        /// Unselects the specified subject listing items, and optionally selects all
        /// subject profiles not specified within the list.
        /// </summary>
        /// <param name="itemsToUnselect">The subject listing items which should be unselected.</param>
        /// <param name="selectOthers">Whether or not other subject listings should be selected.</param>
        public void Unselect(IEnumerable<ListingItem> itemsToUnselect, bool selectOthers)
        {
            // Batches the check changes into one IncludedItemsChanged event, the same way
            // SelectAll does.
            _captureIncludedItemsEvents = true;
            HashSet<ListingItem> itemsHashSet = null;
            if (itemsToUnselect is HashSet<ListingItem>)
            {
                itemsHashSet = (HashSet<ListingItem>)itemsToUnselect;
            }
            else
            {
                itemsHashSet = new HashSet<ListingItem>(itemsToUnselect);
            }
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem)
                {
                    if (itemsHashSet.Contains((ListingItem)curItem))
                    {
                        ((ListingItem)curItem).IsChecked = false;
                    }
                    else if (selectOthers && ((ListingItem)curItem).IsEnabled)
                    {
                        ((ListingItem)curItem).IsChecked = true;
                    }
                }

            }
            RaiseCapturedIncludedItemsChangedEvent();
            _captureIncludedItemsEvents = false;
        }
        #endregion

        /// <summary>
        /// Expands all subject profile items.
        /// </summary>
        public void ExpandAll()
        {
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem)
                {
                    ((ListingItem)curItem).ExpandDownward();
                }

            }
        }

        /// <summary>
        /// Collapses all subject profile items.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var curItem in Items)
            {
                if (curItem is ListingItem)
                {
                    ((ListingItem)curItem).CollapseDownward();
                }

            }
        }

        /// <summary>
        /// Gets all of the QuestionListListingItems which are included within the export.
        /// </summary>
        /// <returns>List of listing items which are to be included within the export.</returns>
        public List<QuestionListListingItem> GetQuestionListItems()
        {
            List<QuestionListListingItem> returnItemsList = new List<QuestionListListingItem>();
            foreach (var subjectItem in Items)
            {
                // Every entry in Items is assumed to be a SubjectListingItem; any other type makes
                // the cast throw.
                foreach (var questionListItem in ((SubjectListingItem)subjectItem).IncludedQuestionLists)
                {
                    if (questionListItem.IsChecked)
                    {
                        returnItemsList.Add(questionListItem);
                    }
                }
            }
            return returnItemsList;
        }

        /// <summary>
        /// Gets the SubjectListingItems which are included within the export.
        /// </summary>
        /// <returns>List of subject listing items which are to be included within the export.</returns>
        public List<SubjectListingItem> GetIncludedSubjectListingItems()
        {
            List<SubjectListingItem> includedSubjectListingItems = new List<SubjectListingItem>();
            foreach (SubjectListingItem subjectListItem in Items)
            {
                // A subject counts as included if it is checked itself or if any of its children
                // are marked for inclusion.
                if (subjectListItem.HasAnythingToInclude || subjectListItem.IsChecked)
                {
                    includedSubjectListingItems.Add(subjectListItem);
                }
            }
            return includedSubjectListingItems;
        }

        public void ScrollToItem(ListingItem theItem)
        {
            if (theItem != null)
            {
                // look through each item and get its actual height
                int subjectCount = 0;
                double scrollToVerticalOffset = 0;
                // The offset is the sum of ActualHeight over the visible items above theItem.
                // Every entry must be a ListingItem or the foreach cast throws. If the item is not
                // found, nothing scrolls.
                foreach (ListingItem listItem in Items)
                {
                    if (listItem == theItem)
                    {
                        ScrollToLocation(scrollToVerticalOffset - (ScrollViewer != null ? ScrollViewer.VerticalOffset : 0.0));
                        return;
                    }
                    if (listItem.Visibility == Visibility.Visible)
                    {
                        scrollToVerticalOffset = scrollToVerticalOffset + listItem.ActualHeight;
                    }
                    subjectCount = subjectCount + 1;
                }
            }
        }


        /// <summary>
        /// The subjectCategoryItem_CheckedChanged method is responsible for responding
        /// to changes to the checkbox state of any of the ListingItem children of the
        /// SubjectListingItems within the list. As such, this method maintains the list
        /// of items which are being included for the export, but also updates the UI to
        /// ensure that parent/child check relationships are maintained as they should be.
        /// </summary>
        /// <param name="sender">The object (ListingItem) whose CheckedChanged events caused this method to be invoked.</param>
        /// <param name="e">The event arguments of the CheckedChanged event which caused this method to be invoked.</param>
        private void subjectCategoryItem_CheckedChanged(object sender, OldNewEventArgs e)
        {
            //check for singleselect and turn off any checked items that aren't the current item
            if (!MultiSelectEnabled && (bool)e.NewValue)
            {
                // In single-select mode, checking one item unchecks every other checked item. Each
                // of those unchecks fires this handler again with NewValue false, so the loop does
                // not recurse further. The cast assumes every entry in Items is a ListingItem.
                foreach (var curItem in Items)
                {
                    if ((curItem != sender) && ((curItem as ListingItem).IsChecked))
                    {
                        (curItem as ListingItem).IsChecked = false;
                    }
                }
            }
            
            if (!_captureIncludedItemsEvents)
            {
                // Outside a batch, each single check change raises its own IncludedItemsChanged
                // event at once, with the item as added or removed depending on its new state.
                RaiseIncludedItemsChangedEvent((ListingItem)sender);
            }
            else
            {
                // Inside a batch the item is only recorded; RaiseCapturedIncludedItemsChangedEvent
                // later reports all of them in one event. An item toggled twice in one batch lands
                // in both lists.
                if (((ListingItem)sender).IsChecked)
                {
                    _capturedItemsAdded.Add(sender);
                }
                else
                {
                    _capturedItemsRemoved.Add(sender);
                }
            }
        }


        #region OnPropertyChanged and other message handlers
        /// <summary>
        /// The OnPropertyChanged event callback is overridden here and passes the change
        /// on to the base class.
        /// </summary>
        /// <param name="e">The arguments associated with the event.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        #endregion


        private bool _captureIncludedItemsEvents;
        private System.Collections.ArrayList _capturedItemsAdded = new System.Collections.ArrayList();
        private System.Collections.ArrayList _capturedItemsRemoved = new System.Collections.ArrayList();

        public event EventHandler<EventArguments.RoutedItemsChangedEventArgs> IncludedItemsChanged
        {
            add { AddHandler(IncludedItemsChangedEvent, value); }
            remove { RemoveHandler(IncludedItemsChangedEvent, value); }
        }

        /// <summary>
        /// This is set up to provide UI automation of changes, do not remove.
        /// </summary>
        public static readonly RoutedEvent IncludedItemsChangedEvent = EventManager.RegisterRoutedEvent(
        "IncludedItemsChanged", RoutingStrategy.Bubble, typeof(EventHandler<EventArguments.RoutedItemsChangedEventArgs>), typeof(SubjectsListing));


        private void RaiseIncludedItemsChangedEvent(ListingItem theItem)
        {
            RoutedItemsChangedEventArgs args = null;
            // Checked means added and unchecked means removed; each event carries exactly one
            // item, and the other list is null.
            if (theItem.IsChecked)
            {
                args = new RoutedItemsChangedEventArgs(IncludedItemsChangedEvent, this, new object[] { theItem }, null);
            }
            else
            {
                args = new RoutedItemsChangedEventArgs(IncludedItemsChangedEvent, this, null, new object[] { theItem });
            }

            RaiseEvent(args);
        }


        private void RaiseCapturedIncludedItemsChangedEvent()
        {
            // The lists are passed by reference and then cleared, so a handler that keeps args'
            // collections after the event will see them empty.
            var args = new RoutedItemsChangedEventArgs(IncludedItemsChangedEvent, this, _capturedItemsAdded, _capturedItemsRemoved);
            RaiseEvent(args);
            _capturedItemsAdded.Clear();
            _capturedItemsRemoved.Clear();
        }
    }
}
