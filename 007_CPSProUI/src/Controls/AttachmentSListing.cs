/*
 * Shows the files directly inside the folder named by Path as a horizontally scrolling list, each
 * with its shell icon, and keeps that list current by listening to a file-system monitor for
 * created, deleted and renamed files. A change of Path, or loading the control, detaches old
 * monitor subscriptions, rebuilds ItemsSource from the folder and attaches new ones; unloading
 * detaches them. Any ItemsSource that does not report changes is wrapped in a nested ArrayList
 * subclass that raises collection-change events. Clicking an item opens it through the shell,
 * adding copies user-chosen files into the folder, and removing raises ItemRemoved and deletes the
 * file unless a handler marks it handled.
 */
using CPSProUI.i18n;
using DNQ.Events;
using Prinonia.Core.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MarshalAs = System.Runtime.InteropServices.MarshalAsAttribute;
using UnmanagedType = System.Runtime.InteropServices.UnmanagedType;

namespace CPSProUI.Controls
{
    /// <summary>
    /// AttachmentsListing control.
    /// </summary>
    public partial class AttachmentsListing : AttachmentsListingBase, IWeakEventTarget
    {
        private ToggleButton toggleButton;
        private ScrollViewer mainScrollViewer;
        private RepeatButton btnScrollLeft;
        private RepeatButton btnScrollRight;
        private ContextMenu theContextMenu;
        private Button btnAddAttachment;
        private Grid grdAddAttachment;
        /// <summary>
        /// Taken from Global.FileSystem at construction; its FileSystemMonitor is where
        /// subscriptions are attached and detached, and it is the only source whose notifications
        /// WeakEventNotification acts on.
        /// </summary>
        private IFileSystem _fileSystem;
        private bool _isLeftButtonDown; // used in mouseUp handler to limit events handled to mouseDown/mouseUp events on the same control

        #region Dependency Properties
        // Using a DependencyProperty as the backing store for Path.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(AttachmentsListing), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnPathPropertyChanged)));
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public AttachmentsListing()
        {
            _fileSystem = Global.FileSystem;
            InitializeComponent();
            // Loaded and Unloaded can each occur more than once in WPF, so monitor subscriptions
            // are tied to these events rather than to construction.
            this.Unloaded += AttachmentsListing_Unloaded;
            this.Loaded += AttachmentsListing_Loaded;
        }

        private void AttachmentsListing_Loaded(object sender, RoutedEventArgs e)
        {
            // Replays the current Path as both old and new value, so the subscription removed on
            // Unloaded is restored and the list is rebuilt from the folder as it is now.
            OnPathPropertyChanged(this, new DependencyPropertyChangedEventArgs(PathProperty, Path, Path));
        }

        private void AttachmentsListing_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload stops folder notifications from reaching a control that is no
            // longer shown; they are attached again when the control is loaded or Path changes.
            _fileSystem.FileSystemMonitor.DetachAllEvents(this);
        }
        #endregion // Constructors

        #region Base Class Overrrides

        /// <summary>
        /// Handles OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up in a queued dispatcher callback rather than at once, so
            // until it runs these fields are null, which is why most handlers below check them for
            // null before use.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                object o = this.Template.FindName("toggleButton", this);
                toggleButton = o as ToggleButton;

                o = this.Template.FindName("mainScrollViewer", this);
                mainScrollViewer = o as ScrollViewer;

                btnScrollLeft = this.Template.FindName("btnScrollLeft", this) as RepeatButton;
                btnScrollRight = this.Template.FindName("btnScrollRight", this) as RepeatButton;

                // The scroll buttons start visible only when the content is wider than the
                // viewport: extent 400 with viewport 250 shows them, extent 200 hides them;
                // mainScrollViewer_ScrollChanged keeps this current afterwards.
                btnScrollLeft.Visibility = btnScrollRight.Visibility = mainScrollViewer.ExtentWidth > mainScrollViewer.ViewportWidth ? Visibility.Visible : Visibility.Collapsed;

                theContextMenu = this.Template.FindName("theContextMenu", this) as ContextMenu;

                btnAddAttachment = this.Template.FindName("btnAddAttachment", this) as Button;

                grdAddAttachment = this.Template.FindName("grdAddAttachment", this) as Grid;
            }));
        }
        #endregion // Base Class Overrrides

        #region Properties
        /// <summary>
        /// Path location of attachments
        /// </summary>
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
        #endregion // Properties

        #region DependencyProperty change handlers

        /// <summary>
        /// Called by the dependency property system when Path changes and directly from the Loaded
        /// handler; a sender of any other type is ignored.
        /// </summary>
        private static void OnPathPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AttachmentsListing control = sender as AttachmentsListing;
            if (control == null)
                return;

            // Earlier subscriptions are dropped first so the control is not left listening to a
            // previous folder.
            control._fileSystem.FileSystemMonitor.DetachAllEvents(control);

            var path = e.NewValue as string;

            // A null or nonexistent folder empties the list and attaches nothing, so no folder
            // notifications arrive until Path names an existing directory.
            if (path == null || !Directory.Exists(path))
            {
                control.ItemsSource = null;
                return;
            }

            control.SetItemsSourceFromPath();
            // Each created, deleted or renamed file reaches WeakEventNotification, which reloads
            // the whole folder rather than applying the single change.
            var events = new string[] { FileSystemMonitor.FileCreatedEvent, FileSystemMonitor.FileDeletedEvent, FileSystemMonitor.FileRenamedEvent };
            control._fileSystem.FileSystemMonitor.AttachEvent(events, path, "*", control);
        }

        #endregion // DependencyProperty change handlers

        #region Other Methods
        /// <summary>
        /// Rebuilds the item list from scratch. It reads Path again instead of taking a parameter
        /// because it also runs later from folder notifications, by which time the folder may have
        /// been removed.
        /// </summary>
        private void SetItemsSourceFromPath()
        {
            var path = Path;
            if (path == null || !Directory.Exists(path))
            {
                ItemsSource = null;
                return;
            }

            // Fill in the ItemsSource by getting the files from the path
            var fileList = new List<AttachmentsListingItem>();
            // If the folder cannot be read, the empty catch swallows the error and the finally
            // still assigns whatever was gathered, so an unreadable or partly read folder yields
            // an empty or partial list.
            try
            {
                var di = new DirectoryInfo(path);

                // Only the top level is listed; subfolders are returned here too but are dropped
                // by the attribute test below.
                foreach (var file in di.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly))
                {
                    BitmapSource thumbnail = null;

                    if ((file.Attributes & FileAttributes.Directory) == 0)
                    {
                        // A failure for one file is logged and that file still appears with the
                        // fallback image, so one bad icon does not stop the rest of the listing.
                        try
                        {
                            var icon = ShellIcon.GetSmallIcon(file.FullName);
                            if (icon != null)
                            {
                                using (icon)
                                {
                                    using (var iconStream = new MemoryStream())
                                    {
                                        // The GDI+ bitmap becomes a WPF image by writing it as PNG
                                        // into memory and decoding it back; rewinding to position
                                        // 0 is needed because Save leaves the stream at its end.
                                        icon.Save(iconStream, System.Drawing.Imaging.ImageFormat.Png);
                                        iconStream.Seek(0, SeekOrigin.Begin);
                                        // OnLoad makes the decoder read all pixels now, so the
                                        // frame stays usable after the using blocks dispose the
                                        // stream and the bitmap.
                                        thumbnail = BitmapDecoder.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogError("An error occured wile trying to set thumbnail for attachement file " + file.FullName, ex);
                        }
                        finally
                        {
                            if (thumbnail == null) // unable to get ShellIcon, probably in older version of windows
                            {
                                // Every listed file therefore gets an image, falling back to a
                                // packaged resource icon.
                                thumbnail = new BitmapImage(new Uri("pack://application:,,,/CPSProUI;component/Icons/CPSproIcons/attachment_red_16.png"));
                            }
                        }

                        fileList.Add(new AttachmentsListingItem(thumbnail, file.Name, file.FullName));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Assigning a List goes through OnPropertyChanged, which replaces it with a
                // change-reporting _List, so ItemsSource ends up holding that wrapper rather than
                // this list.
                ItemsSource = fileList;
            }
        }

        /// <summary>
        /// Opens the file with the program the shell associates with its type; a null item or path
        /// does nothing, and a failure is logged and shown as an error toast naming the file.
        /// </summary>
        private void openItem(AttachmentsListingItem item)
        {
            if (item != null && item.FullPath != null)
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(item.FullPath) { UseShellExecute = true });
                }
                catch (System.Exception e)
                {
                    Log.LogError("Error opening attachment: " + item.FullPath, e);
                    NavigationManager.ShowToast(String.Format(I18n.tr("cpsproi18n_attachmentslisting_error_opening_attachment"), item.Name), Prinonia.Controls.NotificationType.Error);
                }
            }
        }


        /// <summary>
        /// Creates a list with change reporting
        /// </summary>
        private class _List : ArrayList, INotifyCollectionChanged
        {
            /// <summary>
            /// Raised after each overridden mutation below has completed, so listeners see the list
            /// already changed; Clear, whole-list Reverse and Sort report Reset, while Add and
            /// Insert report the item or items passed in.
            /// </summary>
            public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Copies the given collection's elements as the starting contents without raising any
            /// event; OnPropertyChanged passes the new ItemsSource here.
            /// </summary>
            public _List(ICollection collection)
                : base(collection)
            {

            }

            public override int Add(object value)
            {
                var res = base.Add(value);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, new object[] { value });
                return res;
            }

            public override void AddRange(ICollection c)
            {
                base.AddRange(c);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, new ArrayList(c));
            }

            public override void Clear()
            {
                base.Clear();
                RaiseCollectionChanged(NotifyCollectionChangedAction.Reset, null);
            }

            public override void Insert(int index, object value)
            {
                base.Insert(index, value);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, new object[] { value });
            }

            public override void InsertRange(int index, ICollection c)
            {
                base.InsertRange(index, c);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, new ArrayList(c));
            }

            public override void RemoveAt(int index)
            {
                // The element is read before removal, since afterwards that index refers to a
                // different element or is out of range.
                var item = this[index];
                base.RemoveAt(index);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Remove, new object[] { item });
            }

            public override void RemoveRange(int index, int count)
            {
                var list = GetRange(index, count);
                base.RemoveRange(index, count);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Remove, list);
            }

            public override void Reverse()
            {
                base.Reverse();
                RaiseCollectionChanged(NotifyCollectionChangedAction.Reset, null);
            }

            public override void Reverse(int index, int count)
            {
                base.Reverse(index, count);
                var list = GetRange(index, count);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Move, list);
            }

            public override void SetRange(int index, ICollection c)
            {
                base.SetRange(index, c);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Replace, new ArrayList(c));
            }

            public override void Sort()
            {
                base.Sort();
                RaiseCollectionChanged(NotifyCollectionChangedAction.Reset, null);
            }

            public override void Sort(IComparer comparer)
            {
                base.Sort(comparer);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Reset, null);
            }

            public override void Sort(int index, int count, IComparer comparer)
            {
                base.Sort(index, count, comparer);
                var list = GetRange(index, count);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Move, list);
            }

            /// <summary>
            /// With no subscriber the change happens without any notification.
            /// </summary>
            private void RaiseCollectionChanged(NotifyCollectionChangedAction action, IList items)
            {
                if (CollectionChanged != null)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, items));
            }
        }

        /// <summary>
        /// Turns a file path into the small or large icon the Windows shell shows for it, as a
        /// System.Drawing.Bitmap, or null when it cannot be obtained.
        /// </summary>
        private static class ShellIcon
        {
            public static System.Drawing.Bitmap GetSmallIcon(string fileName)
            {
                // GetIcon adds SHGFI_ICON to these flags, so the small request becomes 0x200 |
                // 0x20 | 0x1 | 0x100 = 0x321.
                return GetIcon(fileName, Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_ADDOVERLAYS | Win32.SHGFI_SMALLICON);
            }
            public static System.Drawing.Bitmap GetLargeIcon(string fileName)
            {
                // SHGFI_LARGEICON is 0, so this differs from the small request only by leaving the
                // 0x1 bit clear, giving 0x320 once SHGFI_ICON is added.
                return GetIcon(fileName, Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_ADDOVERLAYS | Win32.SHGFI_LARGEICON);
            }

            /// <summary>
            /// Sequential layout keeps the fields in declaration order so the structure can be
            /// passed by reference to SHGetFileInfo; the two strings are marshalled as fixed inline
            /// character buffers of 260 and 80 characters.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SHFILEINFO
            {
                public IntPtr hIcon;
                public IntPtr iIcon;
                public uint dwAttributes;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szDisplayName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szTypeName;
            }

            private static System.Drawing.Bitmap GetIcon(string fileName, uint flags)
            {
                System.Drawing.Bitmap bitmap = null;
                SHFILEINFO shfi = new SHFILEINFO();

                try
                {
                    // The return value is not checked; any exception here or while converting the
                    // icon falls to the catch and yields null, which the caller treats as no icon.
                    Win32.SHGetFileInfo(fileName, 0, ref shfi, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shfi), Win32.SHGFI_ICON | flags);
                    // The cloned bitmap is what the caller receives; the icon handle itself is
                    // released in finally.
                    bitmap = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromHicon(shfi.hIcon).Clone();
                }
                catch
                {
                    bitmap = null;
                }
                finally
                {
                    // Runs whether or not conversion succeeded, so the handle filled in by
                    // SHGetFileInfo is released on both paths.
                    TryDestroyIcon(shfi.hIcon);
                }

                return bitmap;
            }

            /// <summary>
            /// Errors from DestroyIcon are swallowed so releasing the handle cannot replace the
            /// result of GetIcon with an exception.
            /// </summary>
            private static void TryDestroyIcon(IntPtr hIcon)
            {
                try
                {
                    Win32.DestroyIcon(hIcon);
                }
                catch { }
            }

            private class Win32
            {
                public const uint SHGFI_ICON = 0x100;
                public const uint SHGFI_LARGEICON = 0x0; // 'Large icon
                public const uint SHGFI_SMALLICON = 0x1; // 'Small icon
                public const uint SHGFI_ADDOVERLAYS = 0x20; // apply the appropriate overlays
                public const uint SHGFI_DISPLAYNAME = 0x000000200;

                [DllImport("shell32.dll")]
                public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

                [DllImport("User32.dll", CharSet = CharSet.Auto)]
                public static extern int DestroyIcon(IntPtr hIcon);
            }
        }

        #endregion // Other Methods

        #region Event Handlers

        /// <summary>
        /// AddAttachment throws when Path is unset or not an existing folder; that exception
        /// reaches this catch and its message is shown in an error dialog.
        /// </summary>
        private void btnAddAttachment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddAttachment();
            }
            catch (Exception ex)
            {
                Log.LogError("Error adding attachments: ", ex);
                NavigationManager.ShowError(ex.Message, I18n.tr("cpsproi18n_global__general_error_title"));
            }
        }

        private void mainBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isLeftButtonDown = true;
        }

        private void mainBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isLeftButtonDown)
            {
                // The flag is cleared before the checks, so the next release only counts after a
                // fresh press; the item to open travels in the border's Tag.
                _isLeftButtonDown = false;
                if (!(sender is Border file))
                {
                    return;
                }

                if (!(file.Tag is AttachmentsListingItem item))
                {
                    return;
                }

                openItem(item);
            }
        }

        private void btnScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            if (mainScrollViewer == null)
                return;

            // Moves the view one unit left per click; as a RepeatButton it keeps firing while
            // held, so holding it scrolls continuously.
            mainScrollViewer.ScrollToHorizontalOffset(mainScrollViewer.HorizontalOffset - 1);
        }

        private void btnScrollRight_Click(object sender, RoutedEventArgs e)
        {
            if (mainScrollViewer == null)
                return;

            mainScrollViewer.ScrollToHorizontalOffset(mainScrollViewer.HorizontalOffset + 1);
        }

        private void mainScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (btnScrollLeft != null && mainScrollViewer != null)
            {
                // Left is enabled as soon as any content is scrolled off the left edge.
                btnScrollLeft.IsEnabled = mainScrollViewer.HorizontalOffset > 0;
                btnScrollLeft.Visibility = mainScrollViewer.ExtentWidth > mainScrollViewer.ViewportWidth ? Visibility.Visible : Visibility.Collapsed;
            }

            if (btnScrollRight != null && mainScrollViewer != null)
            {
                // Right is enabled while content remains past the right edge: with extent 300 and
                // viewport 100, offset 150 gives 250 < 300 (enabled) and offset 200 gives 300 <
                // 300 (disabled).
                btnScrollRight.IsEnabled = mainScrollViewer.HorizontalOffset + mainScrollViewer.ViewportWidth < mainScrollViewer.ExtentWidth;
                btnScrollRight.Visibility = mainScrollViewer.ExtentWidth > mainScrollViewer.ViewportWidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (theContextMenu == null)
                return;

            var t = sender as ToggleButton;
            if (t != null)
                theContextMenu.PlacementTarget = t;

            // The menu opens at the toggle button only when there is at least one item.
            theContextMenu.IsOpen = Items.Count > 0;
        }

        private void theContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // The click bubbles up from the pressed menu item; ItemFromContainer maps that
            // generated MenuItem back to the AttachmentsListingItem it shows.
            var item = theContextMenu.ItemContainerGenerator.ItemFromContainer(e.OriginalSource as MenuItem) as AttachmentsListingItem;
            if (item == null)
                return;

            openItem(item);
        }

        /// <summary>
        /// Public so it can be called from outside as well as from the add button; callers must
        /// handle the exception thrown for an invalid Path, while failures after that check are
        /// caught and reported here, not rethrown.
        /// </summary>
        public void AddAttachment()
        {
            if (Path == null || !Directory.Exists(Path))
            {
                throw new Exception("Path property is not set or invalid!");
            }
            try
            {
                // The dialog opens in the attachment folder itself and allows several files; a
                // null result copies nothing.
                var files = NavigationManager.ShowOpenFileDialogMultiSelect(Path, I18n.tr("cpsproi18n_attachmentslisting_select_attachments"), "All Files (*.*)|*.*");

                if (files != null)
                {
                    string error = string.Empty;
                    // The listing is not updated here; the monitor's file-created notifications
                    // make WeakEventNotification reload the folder.
                    FileOperations.CopyItems(files, Path, out error);
                    if (!string.IsNullOrEmpty(error))
                    {
                        Log.LogMessage("Error copying attachments: " + error);
                        NavigationManager.ShowError(error, I18n.tr("cpsproi18n_global__general_error_title"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Error copying attachments: ", ex);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_attachmentslisting_error_copying_attachments"), I18n.tr("cpsproi18n_global__general_error_title"));
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Losing keyboard focus from the whole control unchecks the toggle button.
            if (e.Property.Name == "IsKeyboardFocusWithin")
            {
                var newValue = (bool)e.NewValue;
                if (!newValue)
                {
                    if (toggleButton != null)
                        toggleButton.IsChecked = false;
                }
            }
            else if (e.Property.Name == "ItemsSource")
            {
                if (e.NewValue != null)
                {
                    // A source that already reports changes is kept; any other is copied into a
                    // _List and assigned back, which re-enters this method with a source that
                    // passes this check, so the swap happens once.
                    var src = e.NewValue as INotifyCollectionChanged;
                    if (src == null)
                    {
                        // create a source that reports collection changes
                        src = new _List(e.NewValue as ICollection);
                        ItemsSource = src as IEnumerable;
                    }
                }
            }
        }

        private void miOpenItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var item = menuItem.Tag as AttachmentsListingItem;
            if (item == null)
                return;

            openItem(item);
        }

        private void miDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var item = menuItem.Tag as AttachmentsListingItem;
            if (item == null)
                return;

            RemoveItem(item);
        }

        private void miShowFolder_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var item = menuItem.Tag as AttachmentsListingItem;
            if (item == null)
                return;

            // Open the folder that contains the file
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.GetDirectoryName(item.FullPath)) { UseShellExecute = true });
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            if (button == null)
                return;

            var item = button.Tag as AttachmentsListingItem;
            if (item == null)
                return;

            RemoveItem(item);
        }

        private void RemoveItem(AttachmentsListingItem item)
        {
            // ItemRemoved is raised before anything is deleted, with the item as the event's
            // source, so handlers see the item while its file still exists.
            var args = new RoutedEventArgs(AttachmentsListingBase.ItemRemovedEvent, item);
            RaiseEvent(args);

            // A handler that sets Handled stops the deletion, and the file is not deleted here.
            if (args.Handled)
                return;

            string error = string.Empty;
            // On success the list refreshes through the monitor's file-deleted notification rather
            // than by removing the item here.
            FileOperations.DeleteItems(new string[] { item.FullPath }, out error);

            if (error != string.Empty)
            {
                MessageBox.Show(error, I18n.tr("cpsproi18n_global__general_error_title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public IComparable TargetFriendlyID
        {
            // Fixed identifier reported to the weak-event system; it is the same for every
            // instance.
            get { return "AttachmentsListing"; }
        }

        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, DNQ.Events.WeakEventArgs args)
        {
            // Only notifications from this control's own monitor are handled; any other source is
            // ignored.
            if (weakSource == _fileSystem.FileSystemMonitor)
            {
                // ItemsSource is null when the last Path check found no folder, so there is
                // nothing to reload.
                if (ItemsSource == null)
                {
                    return;
                }

                // Monitor notifications may arrive off the UI thread; CheckAccess decides whether
                // to rebuild now or queue the rebuild on the control's dispatcher, since
                // ItemsSource may only be set on the control's own thread.
                if (CheckAccess())
                {
                    SetItemsSourceFromPath();
                }
                else
                {
                    Dispatcher.BeginInvoke((Action)SetItemsSourceFromPath);
                }
            }
        }

        #endregion // Event Handlers
    }
}
