/*
 * Hosts a report template editor window whose panel pairs a ToolsPanel (PanelA) with an Editor
 * (PanelB). The window's TemplateFile property is bound two-way to the Editor's TemplateFile, and
 * each change to it is re-raised as a bubbling TemplateFileChanged routed event. The window draws
 * its own chrome: buttons and a title grid minimize, maximize, restore, drag and close it, and
 * StateChanged keeps the maximize button's glyph in step. ToolsPanel_Insert passes a chosen
 * section to the Editor while the content is blurred and curtained, and Editor handlers set the
 * title, close the window and enable the tools panel. A shell32 helper fetches file-type icons,
 * and a converter maps Visibility to bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Interop;

namespace CPSProUI.Reporting
{
    /// <summary>
    /// Interaction logic for TemplateEditor.xaml
    /// </summary>
    public partial class TemplateEditor : Window
    {
        /// <summary>
        /// Character capacities of the fixed-size string buffers in SHFILEINFO; they must match the
        /// native structure's array sizes or the marshalled layout and size will be wrong.
        /// </summary>
        private const int MAX_PATH = 260;
        private const int MAX_TYPE = 80;

        /// <summary>
        /// Sequential layout and CharSet.Auto, matching the SHGetFileInfo import, make this struct
        /// line up field by field with the native one, with the two strings marshalled inline as
        /// fixed-length character arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TYPE)]
            public string szTypeName;

            /// <summary>
            /// Initializes every field so the struct can be passed by ref; index seeds iIcon.
            /// </summary>
            public SHFILEINFO(int index)
            {
                hIcon = IntPtr.Zero;
                iIcon = index;
                dwAttributes = 0;
                szDisplayName = "";
                szTypeName = "";
            }
        };

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SHGetFileInfo(string pszPath,
                                            uint dwFileAttributes,
                                            ref SHFILEINFO psfi,
                                            uint cbFileInfo,
                                            uint uFlags);

        /// <summary>
        /// Flag values passed as uFlags. LargeIcon is 0, so a large icon is returned whenever
        /// SmallIcon is absent, and adding LargeIcon to a combination changes nothing.
        /// </summary>
        [Flags]
        enum SHGFI : int
        {
            /// <summary>get icon</summary>
            Icon = 0x000000100,
            /// <summary>get display name</summary>
            DisplayName = 0x000000200,
            /// <summary>get type name</summary>
            TypeName = 0x000000400,
            /// <summary>get attributes</summary>
            Attributes = 0x000000800,
            /// <summary>get icon location</summary>
            IconLocation = 0x000001000,
            /// <summary>return exe type</summary>
            ExeType = 0x000002000,
            /// <summary>get system icon index</summary>
            SysIconIndex = 0x000004000,
            /// <summary>put a link overlay on icon</summary>
            LinkOverlay = 0x000008000,
            /// <summary>show icon in selected state</summary>
            Selected = 0x000010000,
            /// <summary>get only specified attributes</summary>
            Attr_Specified = 0x000020000,
            /// <summary>get large icon</summary>
            LargeIcon = 0x000000000,
            /// <summary>get small icon</summary>
            SmallIcon = 0x000000001,
            /// <summary>get open icon</summary>
            OpenIcon = 0x000000002,
            /// <summary>get shell size icon</summary>
            ShellIconSize = 0x000000004,
            /// <summary>pszPath is a pidl</summary>
            PIDL = 0x000000008,
            /// <summary>use passed dwFileAttribute</summary>
            UseFileAttributes = 0x000000010,
            /// <summary>apply the appropriate overlays</summary>
            AddOverlays = 0x000000020,
            /// <summary>Get the index of the overlay</summary>
            OverlayIndex = 0x000000040,
        }

        /// <summary>
        /// The binding makes the Editor's TemplateFile follow this window's TemplateFile and pushes
        /// the Editor's edits back on every property change rather than on focus loss.
        /// </summary>
        public TemplateEditor()
        {
            this.InitializeComponent();

            // Bind the templatefile to the editor's editor.
            Binding b = new Binding("TemplateFile");
            b.Source = this;
            b.Mode = BindingMode.TwoWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            (this.thePanel.PanelB as Editor).SetBinding(Editor.TemplateFileProperty, b);

            CPSWindowing.PositionWindow(this);
            CPSWindowing.MakeTaskbarAware(this);
            CPSWindowing.DecorateSystemMenu(this);
            Window w = this as Window;
            if (w != null)
            {
                w.StateChanged += new EventHandler(w_StateChanged);
                // Called once directly so the maximize/restore glyph matches the starting window
                // state before any StateChanged event fires.
                w_StateChanged(w, new EventArgs());
            }

            // Copies the main window's font when one exists; otherwise the window keeps its own
            // font settings.
            if (Application.Current.MainWindow != null)
            {
                this.FontFamily = Application.Current.MainWindow.FontFamily;
                this.FontSize = Application.Current.MainWindow.FontSize;
            }
        }


        /// <summary>
        /// Asks the shell for the icon of strPath, small when bSmall is set and large otherwise.
        /// UseFileAttributes makes the shell choose the icon from the name and the attributes
        /// argument instead of reading the file, so the path need not exist. cbFileInfo tells the
        /// native side the size of the struct it may fill.
        /// </summary>
        private static Icon GetIcon(string strPath, bool bSmall, int index)
        {
            SHFILEINFO info = new SHFILEINFO(index);
            int cbFileInfo = Marshal.SizeOf(info);
            SHGFI flags;
            if (bSmall)
                flags = Reporting.TemplateEditor.SHGFI.Icon | Reporting.TemplateEditor.SHGFI.SmallIcon | Reporting.TemplateEditor.SHGFI.UseFileAttributes;
            else
                flags = Reporting.TemplateEditor.SHGFI.Icon | Reporting.TemplateEditor.SHGFI.UseFileAttributes;

            SHGetFileInfo(strPath, 256, ref info, (uint)cbFileInfo, (uint)flags);
            // FromHandle wraps the icon handle the shell wrote into hIcon.
            return System.Drawing.Icon.FromHandle(info.hIcon);
        }

        #region Event Handlers
        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMainMenuMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles: Normal maximizes, and any other state restores to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        private void btnMainMenuMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A single press drags the window; a double-click toggles between Normal and Maximized
            // and marks the event handled so it travels no further.
            if (e.ClickCount == 1)
            {
                this.DragMove(); // Move the window.
            }
            else
            {
                Window w = this as Window;
                if (w != null)
                {
                    if (w.WindowState == WindowState.Normal)
                    {
                        w.WindowState = WindowState.Maximized;
                        e.Handled = true;
                    }
                    else
                    {
                        w.WindowState = WindowState.Normal;
                        e.Handled = true;
                    }
                }
            }
        }

        private void w_StateChanged(object sender, EventArgs e)
        {
            // Swaps the button's path geometry: MaximizeGeometry while Normal, RestoreGeometry
            // otherwise. FindResource throws if either key cannot be found.
            if ((sender as Window).WindowState == WindowState.Normal)
            {
                this.pthMinMax.Data = this.FindResource("MaximizeGeometry") as Geometry;
                this.btnMainMenuMaximize.ToolTip = CPSProUI.i18n.I18n.tr("");
            }
            else
            {
                this.pthMinMax.Data = this.FindResource("RestoreGeometry") as Geometry;
                this.btnMainMenuMaximize.ToolTip = CPSProUI.i18n.I18n.tr("");
            }
        }

        /// <summary>
        /// Forwards the window close to the Editor; nothing happens if PanelB is not an Editor.
        /// </summary>
        private void root_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Editor editor = this.thePanel.PanelB as Editor;
            if (editor == null)
            {
                return;
            }
            editor.Close();
        }

        /// <summary>
        /// Handles the Insert event raised by ToolsPanel, whose Source is set to the chosen
        /// ReportingItem, so OriginalSource carries that item here.
        /// </summary>
        private void ToolsPanel_Insert(object sender, RoutedEventArgs e)
        {
            Editor editor = this.thePanel.PanelB as Editor;
            if (editor == null)
            {
                return;
            }

            ReportingItem item = e.OriginalSource as ReportingItem;
            if (item == null)
            {
                return;
            }

            System.Windows.Media.Effects.BlurEffect blur = new System.Windows.Media.Effects.BlurEffect();
            blur.Radius = 5;
            blur.KernelType = System.Windows.Media.Effects.KernelType.Gaussian;

            // Blur plus a 50% grey rectangle (alpha 128 of 255) cover the main content. Both are
            // removed as soon as InsertTemplatePlaceHolder returns, so they are only seen if that
            // call keeps the UI thread pumping messages while it runs.
            this.theMainContentGrid.Effect = blur;
            System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
            r.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            r.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            r.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 128, 128, 128));
            this.theCurtain.Children.Add(r);

            editor.InsertTemplatePlaceHolder(item.FullName);

            this.theCurtain.Children.Clear();
            this.theMainContentGrid.Effect = null;
        }        
        #endregion


        #region PROPERTIES
        // The DependencyProperty as the backing store for TemplateFile.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TemplateFileProperty = DependencyProperty.Register("TemplateFile", typeof(string), typeof(TemplateEditor), new FrameworkPropertyMetadata("test", FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(TemplateFilePropertyChanged)));
        /// <summary>
        /// Associated template file to load / edit
        /// </summary>
        public string TemplateFile
        {
            // Until set, TemplateFile holds the registered default "test", and that value flows to
            // the Editor through the two-way binding.
            get
            {
                return (string)GetValue(TemplateFileProperty);
            }

            set
            {
                SetValue(TemplateFileProperty, value);
            }
        }

        // Need to run this if the value gets changed
        private static void TemplateFilePropertyChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs dpcea)
        {
            // Property-changed callbacks run only when the value actually changes, so setting the
            // same path twice raises no event; changes arriving from the Editor through the
            // binding raise it as well.
            TemplateEditor c = o as TemplateEditor;
            if (c != null)
            {
                c.RaiseTemplateFileChangedEvent();
            }
        }
        #endregion


        #region EVENTS
        /// <summary>
        /// Bubbling routed event raised from this window each time TemplateFile changes; handlers
        /// attach through the TemplateFileChanged accessor.
        /// </summary>
        public static readonly RoutedEvent TemplateFileChangedEvent = EventManager.RegisterRoutedEvent("TemplateFileChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateEditor));
        public event RoutedEventHandler TemplateFileChanged
        {
            add { AddHandler(TemplateFileChangedEvent, value); }
            remove { RemoveHandler(TemplateFileChangedEvent, value); }
        }

        void RaiseTemplateFileChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TemplateEditor.TemplateFileChangedEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }
        #endregion

        private void Editor_DocumentTitleChanged(object sender, RoutedEventArgs e)
        {
            Editor editor = sender as Editor;
            if(editor == null)
            {
                return;
            }

            // The localized title format receives the Editor's DocumentTitle as {0}.
            this.root.Title = String.Format(CPSProUI.i18n.I18n.tr("cpsproi18n_reporttemplate_editor_title"), editor.DocumentTitle);

        }

        private void Editor_QuitInvoked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The ToolsPanel is switched on here, after the Editor reports it has loaded; nothing in
        /// this window disables it again.
        /// </summary>
        private void Editor_EditorLoaded(object sender, RoutedEventArgs e)
        {
            ToolsPanel panel = this.thePanel.PanelA as ToolsPanel;
            if (panel == null)
            {
                return;
            }

            panel.IsEnabled = true;
        }

        /// <summary>
        /// The Editor's own Loaded event is what triggers LoadEditor.
        /// </summary>
        private void Editor_Loaded(object sender, RoutedEventArgs e)
        {
            Editor editor = sender as Editor;
            if (editor == null)
            {
                return;
            }
            editor.LoadEditor();
        } 
    }

    /// <summary>
    /// One-way converter: Visible maps to true, Hidden and Collapsed to false. The unboxing cast
    /// throws for null or for any value that is not a Visibility, and ConvertBack throws, so
    /// bindings through it cannot write back.
    /// </summary>
    public class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
