/*
 * Shows one rich-text entry bound to a SubjectDataItem and lets the user edit or delete it.
 * Binding an item copies its first text value into theTextblock. The edit button, or a
 * double-click on the header or text, opens a rich-text editor; accepting it writes the new RTF to
 * both the text block and the item, and raises TextChanged with the old and new text when they
 * differ. The delete button asks for confirmation and raises Delete, leaving the actual removal to
 * whoever handles that event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Prinonia;
using CPSCore.CPS;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectInfo_TextEntry.xaml
    /// </summary>
    public partial class SubjectInfo_TextEntry : UserControl
    {
        /// <summary>
        /// Plain backing field for DateStamp; the owning list sets it when the entry is created.
        /// </summary>
        private DateTime m_DateStamp;

        public SubjectInfo_TextEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing SubjectInfo on unload releases the bound item. The change callback does nothing
        /// for null, so the displayed text stays.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            SubjectInfo = null;
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SubjectInfo_TextEntry),
              new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHeaderChanged)));
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_TextEntry entry = (SubjectInfo_TextEntry)d;
        }

        public SubjectDataItem SubjectInfo
        {
            get { return (SubjectDataItem)GetValue(SubjectInfoProperty); }
            set { SetValue(SubjectInfoProperty, value); }
        }
        public static DependencyProperty SubjectInfoProperty =
            DependencyProperty.Register("SubjectInfo", typeof(SubjectDataItem), typeof(SubjectInfo_TextEntry),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnSubjectInfoChanged)));
        /// <summary>
        /// Loads the text block from the first entry of the item's TextItems. With a null item or
        /// no text items, the text block keeps its current content.
        /// </summary>
        private static void OnSubjectInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SubjectInfo_TextEntry TE = (SubjectInfo_TextEntry)d;
            if (TE.SubjectInfo != null)
            {
                if (TE.SubjectInfo.TextItems != null && TE.SubjectInfo.TextItemsCount > 0)
                {
                    TE.theTextblock.Rtf = TE.SubjectInfo.TextItems.First().Value;
                }
            }
        }


        public DateTime DateStamp
        {
            get { return m_DateStamp; }
            set { m_DateStamp = value; }
        }


        private void EditRtfTextBlock()
        {
            // Returns without opening the editor when the text block is missing; otherwise the
            // current RTF is passed as the editor's starting text.
            if (theTextblock == null) { return; }
            RichTextEditDialog rtb = NavigationManager.ShowEditRichText(theTextblock.Rtf, CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfotextentry__edit"));
            if (rtb != null)
            {
                rtb.CompleteAccept += new RoutedEventHandler(texteditor_CompleteAccept);
                rtb.CompleteCancel += new RoutedEventHandler(texteditor_CompleteCancel);
            }
        }
        /// <summary>
        /// Both handlers are unhooked first, so this dialog cannot reach this entry again. oldval
        /// and newval start empty, so when theTextblock is missing no change is detected and no
        /// event fires.
        /// </summary>
        private void texteditor_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(RichTextEditDialog))
            {
                RichTextEditDialog te = (RichTextEditDialog)sender;
                te.CompleteAccept -= new RoutedEventHandler(texteditor_CompleteAccept);
                te.CompleteCancel -= new RoutedEventHandler(texteditor_CompleteCancel);

                string oldval = "";
                string newval = "";
                if (theTextblock != null)
                {
                    oldval = theTextblock.Rtf;
                    newval = te.Rtf;
                    theTextblock.Rtf = te.Rtf;
                    if (SubjectInfo != null)
                    {
                        // Only the first text item is updated, the same one the change callback
                        // loads from.
                        if (SubjectInfo.TextItems != null && SubjectInfo.TextItemsCount > 0)
                        {
                            SubjectInfo.TextItems.First().Value = te.Rtf;
                            Log.Debug("Subjects", "TextEntry texteditor_CompleteAccept");
                        }
                    }
                }
                NavigationManager.Navigate();

                // TextChanged is raised after navigating and only on a real change. For example,
                // accepting the editor without altering the text raises nothing.
                if (oldval != newval)
                {
                    RaiseTextChangedEvent(oldval, newval);
                }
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

        // When the underlying data changes
        public event EventHandlerDelegates.RoutedOldNewEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }
        void RaiseTextChangedEvent(string oldval, string newval)
        {
            // The args carry the previous and new RTF strings so that handlers can compare them.
            OldNewEventArgs args = new OldNewEventArgs(SubjectInfo_TextEntry.TextChangedEvent, oldval, newval);
            RaiseEvent(args);
        }
        /// <summary>
        /// The event bubbles, so ancestors of this entry also receive it; the owning list
        /// subscribes on each entry directly.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(EventHandlerDelegates.RoutedOldNewEventHandler), typeof(SubjectInfo_TextEntry));


        // When the Delete button is pressed
        public event RoutedEventHandler Delete
        {
            add { AddHandler(DeleteEvent, value); }
            remove { RemoveHandler(DeleteEvent, value); }
        }
        void RaiseDeleteEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SubjectInfo_TextEntry.DeleteEvent);
            RaiseEvent(args);
        }
        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectInfo_TextEntry));


        private void editbutton_Click(object sender, RoutedEventArgs e)
        {
            EditRtfTextBlock();
        }
        /// <summary>
        /// Double-clicking the header or the text opens the same editor as the edit button.
        /// </summary>
        private void lblHeader_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditRtfTextBlock();
        }
        private void theTextblock_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditRtfTextBlock();
        }
        private void deletebutton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationDialog dlg = NavigationManager.ShowConfirmationDialog(CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfotextentry__are_you_sure_delete_entry"));
            dlg.CompleteAccept += new RoutedEventHandler(DeleteDialog_CompleteAccept);
            dlg.CompleteCancel += new RoutedEventHandler(DeleteDialog_CompleteCancel);
        }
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
        /// A confirmed delete only raises Delete; the entry removes nothing itself. Navigate runs
        /// even when the sender is not a ConfirmationDialog.
        /// </summary>
        private void DeleteDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(ConfirmationDialog))
            {
                ConfirmationDialog dlg = (ConfirmationDialog)sender;
                dlg.CompleteAccept -= new RoutedEventHandler(DeleteDialog_CompleteAccept);
                dlg.CompleteCancel -= new RoutedEventHandler(DeleteDialog_CompleteCancel);

                RaiseDeleteEvent();
            }
            NavigationManager.Navigate();
        }
    }
}
