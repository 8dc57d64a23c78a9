/*
 * Manages a vertical stack of rich-text entry controls tied to one SubjectDataSection, and keeps
 * the visible entries, the section's data items and a last-changed DateStamp in step. Accepting
 * the rich-text editor opened by the add button stores the text as a new section item and appends
 * an entry control bound to that item. Each entry reports edits through TextChanged and removal
 * through Delete; this control handles both by refreshing DateStamp and raising the bubbling
 * EntriesChanged event. The delete button asks for confirmation, then clears every entry and
 * raises RemoveGroup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectInfo_TextEntries.xaml
    /// </summary>
    public partial class SubjectInfo_TextEntries : UserControl
    {
        private DateTime m_DateStamp;

        public SubjectInfo_TextEntries()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the control is unloaded: it detaches this control's handlers from every entry
        /// and empties the stack. Unlike ClearEntries, it leaves DateStamp unchanged and raises no
        /// EntriesChanged.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            if (theContentStack != null)
            {
                if (theContentStack.Children != null && theContentStack.Children.Count > 0)
                {
                    foreach (FrameworkElement element in theContentStack.Children)
                    {
                        // This is an exact type comparison, so only SubjectInfo_TextEntry children
                        // are unhooked. Any other element in the stack is skipped here but is
                        // still removed by the Clear below.
                        if (element.GetType() == typeof(SubjectInfo_TextEntry))
                        {
                            ((SubjectInfo_TextEntry)element).TextChanged -= new EventHandlerDelegates.RoutedOldNewEventHandler(Entry_TextChanged);
                            ((SubjectInfo_TextEntry)element).Delete -= new RoutedEventHandler(Entry_Delete);
                        }
                    }
                    // The stack is cleared after the loop, because removing children while the
                    // foreach is enumerating them would break the enumeration.
                    theContentStack.Children.Clear();
                }
            }
        }

        public bool ShowSeparator
        {
            get { return (bool)GetValue(ShowSeparatorProperty); }
            set { SetValue(ShowSeparatorProperty, value); }
        }
        public static DependencyProperty ShowSeparatorProperty =
            DependencyProperty.Register("ShowSeparator", typeof(bool), typeof(SubjectInfo_TextEntries),
              new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnShowSeparatorChanged)));
        private static void OnShowSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_TextEntries entries = (SubjectInfo_TextEntries)d;
        }

        public bool ShowEndSeparator
        {
            get { return (bool)GetValue(ShowEndSeparatorProperty); }
            set { SetValue(ShowEndSeparatorProperty, value); }
        }
        public static DependencyProperty ShowEndSeparatorProperty =
            DependencyProperty.Register("ShowEndSeparator", typeof(bool), typeof(SubjectInfo_TextEntries),
              new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnShowEndSeparatorChanged)));
        private static void OnShowEndSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_TextEntries entries = (SubjectInfo_TextEntries)d;
        }


        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SubjectInfo_TextEntries),
              new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHeaderChanged)));
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_TextEntries entries = (SubjectInfo_TextEntries)d;
        }

        /// <summary>
        /// The data section whose items back the entries. New text is added to it only while it is
        /// non-null, and RemoveEntry takes items out of it.
        /// </summary>
        public SubjectDataSection SubjectInfo
        {
            get { return (SubjectDataSection)GetValue(SubjectInfoProperty); }
            set { SetValue(SubjectInfoProperty, value); }
        }
        public static DependencyProperty SubjectInfoProperty =
            DependencyProperty.Register("SubjectInfo", typeof(SubjectDataSection), typeof(SubjectInfo_TextEntries),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnSubjectInfoChanged)));
        private static void OnSubjectInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


        public DateTime DateStamp
        {
            get { return m_DateStamp; }
            set { m_DateStamp = value; }
        }

        /// <summary>
        /// Removes the data item bound to the entry from SubjectInfo, detaches the entry's
        /// handlers, takes the control out of the stack, refreshes DateStamp and raises
        /// EntriesChanged. A null entry, an empty stack or an entry not found changes nothing.
        /// </summary>
        public void RemoveEntry(SubjectInfo_TextEntry theEntry)
        {
            if (theContentStack != null && theEntry != null)
            {
                if (theContentStack.Children != null && theContentStack.Children.Count > 0)
                {
                    foreach (FrameworkElement element in theContentStack.Children)
                    {
                        if (element.GetType() == typeof(SubjectInfo_TextEntry) && element == theEntry)
                        {
                            SubjectDataItem item = ((SubjectInfo_TextEntry)element).SubjectInfo;
                            // The item bound to the entry is removed from the section before the
                            // control goes away, so the section's items keep matching the visible
                            // entries.
                            SubjectInfo.RemoveItem(item);

                            ((SubjectInfo_TextEntry)element).TextChanged -= new EventHandlerDelegates.RoutedOldNewEventHandler(Entry_TextChanged);
                            ((SubjectInfo_TextEntry)element).Delete -= new RoutedEventHandler(Entry_Delete);
                            theContentStack.Children.Remove(element);

                            DateStamp = DateTime.Now;

                            RaiseEntriesChangedEvent();

                            // The loop must end right after Remove, because enumerating Children
                            // further after it was modified would throw.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Detaches and removes every entry, then refreshes DateStamp and raises EntriesChanged
        /// once for the whole batch. On an empty stack it does nothing and raises no event. The
        /// section's data items are not touched here.
        /// </summary>
        public void ClearEntries()
        {
            if (theContentStack != null)
            {
                if (theContentStack.Children != null && theContentStack.Children.Count > 0)
                {
                    foreach (FrameworkElement element in theContentStack.Children)
                    {
                        if (element.GetType() == typeof(SubjectInfo_TextEntry))
                        {
                            ((SubjectInfo_TextEntry)element).TextChanged -= new EventHandlerDelegates.RoutedOldNewEventHandler(Entry_TextChanged);
                            ((SubjectInfo_TextEntry)element).Delete -= new RoutedEventHandler(Entry_Delete);
                        }
                    }
                    theContentStack.Children.Clear();

                    DateStamp = DateTime.Now;

                    RaiseEntriesChangedEvent();
                }
            }
        }
        /// <summary>
        /// Creates an entry stamped with the current time, titles it with the current day,
        /// subscribes to its TextChanged and Delete events and appends it to the stack. It returns
        /// null only when theContentStack does not exist, and the caller binds the data item
        /// afterwards.
        /// </summary>
        public SubjectInfo_TextEntry AddEntry()
        {
            if (theContentStack != null)
            {
                SubjectInfo_TextEntry theEntry = new SubjectInfo_TextEntry();

                DateStamp = DateTime.Now;
                // Building a new DateTime from only year, month and day drops the time of day, so
                // an entry added at 14:30 shows only its date, in the current culture's short date
                // format.
                string datestring = (new DateTime(DateStamp.Year, DateStamp.Month, DateStamp.Day)).ToShortDateString();
                theEntry.Header = "Entry added: " + datestring;
                theEntry.DateStamp = DateStamp;

                theEntry.TextChanged += new EventHandlerDelegates.RoutedOldNewEventHandler(Entry_TextChanged);
                theEntry.Delete += new RoutedEventHandler(Entry_Delete);
                // DateStamp is set again after subscribing, so the control's timestamp ends up
                // slightly later than the one given to the entry.
                DateStamp = DateTime.Now;

                theContentStack.Children.Add(theEntry);

                return theEntry;
            }

            return null;
        }
        /// <summary>
        /// Works like AddEntry, except that the entry's header and DateStamp come from the supplied
        /// datestamp. The control's own DateStamp is still set to the current time. Neither
        /// overload raises EntriesChanged.
        /// </summary>
        public SubjectInfo_TextEntry AddEntry(DateTime datestamp)
        {
            if (theContentStack != null)
            {
                SubjectInfo_TextEntry theEntry = new SubjectInfo_TextEntry();

                string datestring = (new DateTime(datestamp.Year, datestamp.Month, datestamp.Day)).ToShortDateString();
                theEntry.Header = "Entry added: " + datestring;
                theEntry.DateStamp = datestamp;

                theEntry.TextChanged += new EventHandlerDelegates.RoutedOldNewEventHandler(Entry_TextChanged);
                theEntry.Delete += new RoutedEventHandler(Entry_Delete);
                DateStamp = DateTime.Now;

                theContentStack.Children.Add(theEntry);

                return theEntry;
            }

            return null;
        }

        private void btnAddEntry_Click(object sender, RoutedEventArgs e)
        {
            EditRtfTextBlock();
        }
        private void deletebutton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationDialog dlg = NavigationManager.ShowConfirmationDialog(CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfotextentries__are_you_sure_delete_entries"));
            dlg.CompleteAccept += new RoutedEventHandler(DeleteDialog_CompleteAccept);
            dlg.CompleteCancel += new RoutedEventHandler(DeleteDialog_CompleteCancel);
        }

        /// <summary>
        /// An edit in any child entry counts as a change to the whole list, so the timestamp is
        /// refreshed and EntriesChanged is raised. The old and new text carried in the args are not
        /// used.
        /// </summary>
        private void Entry_TextChanged(object sender, OldNewEventArgs e)
        {
            DateStamp = DateTime.Now;
            RaiseEntriesChangedEvent();
        }
        private void Entry_Delete(object sender, RoutedEventArgs e)
        {
            RemoveEntry((SubjectInfo_TextEntry)sender);
        }

        private void EditRtfTextBlock()
        {
            // Opens the editor with empty starting text and a title built from the translated
            // template with Header filled in. Handlers are attached only when a dialog is
            // returned.
            RichTextEditDialog rtb = NavigationManager.ShowEditRichText("", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfotextentries__editheader", new string[] { Header }));
            if (rtb != null)
            {
                rtb.CompleteAccept += new RoutedEventHandler(texteditor_CompleteAccept);
                rtb.CompleteCancel += new RoutedEventHandler(texteditor_CompleteCancel);
            }
        }
        /// <summary>
        /// Both dialog handlers are removed first, so the dialog cannot call back into this control
        /// again. The edited RTF then becomes a new section item and a matching entry bound to it.
        /// Without a SubjectInfo the text is discarded.
        /// </summary>
        private void texteditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(RichTextEditDialog))
            {
                RichTextEditDialog te = (RichTextEditDialog)sender;
                te.CompleteAccept -= new RoutedEventHandler(texteditor_CompleteAccept);
                te.CompleteCancel -= new RoutedEventHandler(texteditor_CompleteCancel);

                if (SubjectInfo != null)
                {
                    SubjectDataItem theItem = SubjectInfo.AddItem(DateTime.Now, "application/rtf", te.Rtf);
                    SubjectInfo_TextEntry theEntry = AddEntry();
                    // Assigning the item triggers the entry's SubjectInfo change callback, which
                    // copies the item's first text value into the entry's display.
                    theEntry.SubjectInfo = theItem;
                    Log.Debug("Subjects", "TextEntries texteditor_CompleteAccept");

                    RaiseEntriesChangedEvent();
                }
                NavigationManager.Navigate();
            }
        }
        private void texteditor_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(RichTextEditDialog))
            {
                RichTextEditDialog te = (RichTextEditDialog)sender;
                te.CompleteAccept -= new RoutedEventHandler(texteditor_CompleteAccept);
                te.CompleteCancel -= new RoutedEventHandler(texteditor_CompleteCancel);

                NavigationManager.Navigate();
            }
        }

        /// <summary>
        /// Cancelling only unhooks the dialog and navigates. Navigate runs even when the sender is
        /// not a ConfirmationDialog.
        /// </summary>
        private void DeleteDialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(ConfirmationDialog))
            {
                ConfirmationDialog dlg = (ConfirmationDialog)sender;
                dlg.CompleteAccept -= new RoutedEventHandler(DeleteDialog_CompleteAccept);
                dlg.CompleteCancel -= new RoutedEventHandler(DeleteDialog_CompleteCancel);
            }
            NavigationManager.Navigate();
        }
        /// <summary>
        /// A confirmed delete empties this list and then raises RemoveGroup, so an ancestor can
        /// remove the whole control. ClearEntries raises EntriesChanged first, and only if there
        /// were entries.
        /// </summary>
        private void DeleteDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(ConfirmationDialog))
            {
                ConfirmationDialog dlg = (ConfirmationDialog)sender;
                dlg.CompleteAccept -= new RoutedEventHandler(DeleteDialog_CompleteAccept);
                dlg.CompleteCancel -= new RoutedEventHandler(DeleteDialog_CompleteCancel);

                this.ClearEntries();
                RaiseRemoveGroupEvent();
            }
            NavigationManager.Navigate();
        }

        // When the underlying data changes
        public event RoutedEventHandler EntriesChanged
        {
            add { AddHandler(EntriesChangedEvent, value); }
            remove { RemoveHandler(EntriesChangedEvent, value); }
        }
        void RaiseEntriesChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SubjectInfo_TextEntries.EntriesChangedEvent);
            RaiseEvent(args);
        }
        public static readonly RoutedEvent EntriesChangedEvent = EventManager.RegisterRoutedEvent("EntriesChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectInfo_TextEntries));


        // Remove the whole thing if all grouped together
        public event RoutedEventHandler RemoveGroup
        {
            add { AddHandler(RemoveGroupEvent, value); }
            remove { RemoveHandler(RemoveGroupEvent, value); }
        }
        void RaiseRemoveGroupEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SubjectInfo_TextEntries.RemoveGroupEvent);
            RaiseEvent(args);
        }
        /// <summary>
        /// This event bubbles. This control never removes itself, so its removal depends on an
        /// ancestor handling the event.
        /// </summary>
        public static readonly RoutedEvent RemoveGroupEvent = EventManager.RegisterRoutedEvent("RemoveGroup", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectInfo_TextEntries));
    }
}
