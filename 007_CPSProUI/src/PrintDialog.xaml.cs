/*
 * Hosts a PrintDialogPlugin inside a printing dialog. It lists local and connected print queues
 * and preselects the printer saved under the plugin's preference key, falling back to the system
 * default. Construction seeds any missing margin, orientation and continuous-printing settings
 * with defaults and then binds the page setup control two-way to them. Accept saves the printer,
 * builds a PrintTicketContainer, subscribes to the XPS writer's progress and completion events,
 * shows a printing progress dialog whose cancel stops the writer, and runs the plugin through the
 * container. The preferences button opens the driver's document properties window over a per-queue
 * saved ticket and stores the edited result.
 */
using CPSProUI.Controls;
using CPSProUI.Converters;
using CPSProUI.DialogControls;
using CPSProUI.i18n;
using CPSProUI.PrintControls;
using CPSProUI.Providers;
using Ionic.Zip;
using NLog;
using Prinonia;
using Prinonia.Converters;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Polygraph.Analysis;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Interop;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for PrintDialog.xaml
    /// </summary>
    public partial class PrintDialog : UserControl, INavigationDialog
    {
        #region Members

        /// <summary>
        /// Gives the current profile's directory, under which print settings files live in a
        /// "printing" subfolder.
        /// </summary>
        private readonly UserProfileManager _profileManager;
        /// <summary>
        /// The hosted plugin supplies the preference key, header, settings filename and pages, and
        /// is told of completion, cancellation and errors.
        /// </summary>
        private readonly PrintDialogPlugin _plugin;

        #region Dependency Properties and events

        /// <summary>
        /// Starts empty and is overwritten with the plugin's header in the constructor.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(PrintDialog), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Set in the constructor before InitializeComponent, so the callback can fire before the
        /// XAML elements exist.
        /// </summary>
        public static readonly DependencyProperty SelectedPrintQueueProperty =
            DependencyProperty.Register("SelectedPrintQueue", typeof(PrintQueue), typeof(PrintDialog),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(SelectedPrintQueuePropertyChanged)));
        public PrintQueue SelectedPrintQueue
        {
            get { return (PrintQueue)GetValue(SelectedPrintQueueProperty); }
            set { SetValue(SelectedPrintQueueProperty, value); }
        }
        private static void SelectedPrintQueuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The static callback forwards to the instance method, passing the dialog as the
            // sender and the new queue.
            if (o is PrintDialog dlg)
                dlg.SelectedPrintQueueChanged(o, e.NewValue as PrintQueue);
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here. The queue list and selection are set before InitializeComponent, so
        /// XAML bindings see them at once. ValidateConfig runs before SetupBindings, so every bound
        /// setting already exists with a default value.
        /// </summary>
        public PrintDialog(PrintDialogPlugin plugin, UserProfileManager profileManager)
        {
            _profileManager = profileManager;
            _plugin = plugin;

            PrintQueues = new ObservableCollection<PrintQueue>();
            //find available print queues
            string queue = (string)ActiveConfigProvider.Instance.GetValue(_plugin.PreferenceKey + ".printer");
            PrintServer printServer = new PrintServer();
            PrintQueue defaultQueue = LocalPrintServer.GetDefaultPrintQueue();

            // Every queue is added to the list. A saved name must match FullName exactly,
            // including case, while the default queue is matched ignoring case. If several queues
            // match, the last one wins.
            foreach (PrintQueue pq in printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
            {
                PrintQueues.Add(pq);
                //get default printer
               if(queue != null && pq.FullName == queue)
                {
                    SelectedPrintQueue = pq;
                }else if(queue == null && string.Compare(pq.FullName, defaultQueue.FullName, true) == 0)
                {
                    SelectedPrintQueue = pq;
                }
            }
            // This covers the case where the saved printer no longer appears, for example when it
            // was removed. The default queue object is then used even though it is a separate
            // instance from the matching entry in PrintQueues.
            if (SelectedPrintQueue == null)
                SelectedPrintQueue = defaultQueue;

            Header = _plugin.Header;

            InitializeComponent();
            ValidateConfig();
            SetupBindings();
        }

        /// <summary>
        /// The plugin is added as a child here rather than in the constructor, because thePlugin is
        /// created only by InitializeComponent. Loaded can fire again if the control is
        /// re-attached, so the plugin is added only once.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            //inject the plugin
            if (!thePlugin.Children.Contains(_plugin))
                thePlugin.Children.Add(_plugin);
        }

        private void SelectedPrintQueueChanged(object sender, PrintQueue newQueue)
        {
            // Refresh re-reads the queue's properties from the print server, so status and
            // capabilities are current for the newly chosen printer.
            newQueue.Refresh();//just in case
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Assigned once in the constructor and filled during queue enumeration. The private setter
        /// keeps callers from replacing the list.
        /// </summary>
        public ObservableCollection<PrintQueue> PrintQueues
        {
            get;
            private set;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Creates each of the six settings only when its node is absent, so values the user
        /// already stored are never overwritten. Margins default to 0.0, orientation is a
        /// two-choice list defaulting to Portrait, and continuous printing defaults to false. The
        /// configuration is saved on every call, even when nothing was created.
        /// </summary>
        private void ValidateConfig()
        {
            ActiveConfigProvider config = ActiveConfigProvider.Instance;
            if (config.GetNode(_plugin.PreferenceKey + ".margin-left") == null)
            {
                IConfigNode margin = config.CreateNewConfigNode(_plugin.PreferenceKey + ".margin-left");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }
            if (config.GetNode(_plugin.PreferenceKey + ".margin-top") == null)
            {
                IConfigNode margin = config.CreateNewConfigNode(_plugin.PreferenceKey + ".margin-top");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }

            if (config.GetNode(_plugin.PreferenceKey + ".margin-right") == null)
            {
                IConfigNode margin = config.CreateNewConfigNode(_plugin.PreferenceKey + ".margin-right");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }
            if (config.GetNode(_plugin.PreferenceKey + ".margin-bottom") == null)
            {
                IConfigNode margin = config.CreateNewConfigNode(_plugin.PreferenceKey + ".margin-bottom");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }
            if (config.GetNode(_plugin.PreferenceKey + ".orientation") == null)
            {
                IConfigNode orientation = config.CreateNewConfigNode(_plugin.PreferenceKey + ".orientation");
                orientation.Type = ConfigNodeValueType.List;
                orientation.AddChoice("Portrait");
                orientation.AddChoice("Landscape");
                orientation.Value = "Portrait";

            }

            if (config.GetNode(_plugin.PreferenceKey + ".continuous-printing") == null)
            {
                IConfigNode orientation = config.CreateNewConfigNode(_plugin.PreferenceKey + ".continuous-printing");
                orientation.Type = ConfigNodeValueType.Boolean;
                orientation.Value = false;
            }
            Global.SaveConfiguration(true);
        }

        /// <summary>
        /// Setup the data bindings to this UI component.
        /// </summary>
        private void SetupBindings()
        {
            Binding binding;

            #region pgSetup page margin and orientation values
            // The binding path is the config key with each '.' replaced by '_'. For example, a
            // preference key "a.b" yields the path "a_b_margin-left".
            binding = new Binding((_plugin.PreferenceKey + ".margin-left").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Converter = new StringToDoubleConverter();
            binding.Mode = BindingMode.TwoWay;
            // With LostFocus, a margin typed into the page setup control is written to the
            // configuration only when the field loses focus, not on every keystroke.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            pgSetup.SetBinding(PageSetupControl.PageMarginLeftProperty, binding);

            binding = new Binding((_plugin.PreferenceKey + ".margin-top").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Converter = new StringToDoubleConverter();
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            pgSetup.SetBinding(PageSetupControl.PageMarginTopProperty, binding);


            binding = new Binding((_plugin.PreferenceKey + ".margin-right").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Converter = new StringToDoubleConverter();
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            pgSetup.SetBinding(PageSetupControl.PageMarginRightProperty, binding);

            binding = new Binding((_plugin.PreferenceKey + ".margin-bottom").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Converter = new StringToDoubleConverter();
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            pgSetup.SetBinding(PageSetupControl.PageMarginBottomProperty, binding);

            binding = new Binding((_plugin.PreferenceKey + ".orientation").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Converter = new PageOrientationConverter();
            binding.Mode = BindingMode.TwoWay;
            // Orientation uses PropertyChanged, so the configuration follows each change
            // immediately.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            pgSetup.SetBinding(PageSetupControl.PageOrientationProperty, binding);

            // No converter and no explicit trigger here, so the value passes through as-is with
            // the dependency property's default update behavior.
            binding = new Binding((_plugin.PreferenceKey + ".continuous-printing").Replace(".", "_"));
            binding.Source = Providers.ActiveConfigProvider.Instance;
            binding.Mode = BindingMode.TwoWay;
            pgSetup.SetBinding(PageSetupControl.IsContinuousProperty, binding);
            #endregion
        }
        
        /// <summary>
        /// Turns a queue's full name into a file name prefix. For example, "\\Server\Office
        /// Printer" becomes "server\office printer" after lowercasing and removing the leading
        /// slashes, then "server.office printer", then "server.office_printer". Backslashes become
        /// dots before invalid characters are removed, so the server and queue parts stay
        /// separated.
        /// </summary>
        private string GenerateQueueFilename(string queueName)
        {
            queueName = queueName.ToLower();
            if (queueName.StartsWith(@"\\")) queueName = queueName.Substring(2);

            queueName = queueName.Replace('\\', '.');
            foreach (char ch in Path.GetInvalidFileNameChars())
                queueName = queueName.Replace(ch.ToString(), "");
            queueName = queueName.Replace(' ', '_');
            return queueName;
        }
        #endregion

        #region INavigationDialog
        public void Destroy()
        {

        }
        #endregion

        #region Error Handlers
        /// <summary>
        /// The plugin hears about the failure first, then the error is logged and shown. The final
        /// Navigate call runs after the error message is displayed.
        /// </summary>
        private void HandlePrintingError(Exception exc)
        {
            _plugin.OnError(exc);
            Log.LogError("Print Error", exc);
            NavigationManager.ShowError(I18n.tr("cpsproi18n_general_printing_document_error", exc.Message), I18n.tr("cpsproi18n_general_printing_error_title"));
            NavigationManager.Navigate();
        }
        #endregion

        #region Events
        /// <summary>
        /// Starts the print job: remembers the chosen printer, builds the ticket for the plugin's
        /// preferences and this dialog's copies and collation, shows the progress dialog (which can
        /// cancel the write) and hands the plugin's pages to the XPS writer.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The chosen printer is saved before the ticket is built, so it is remembered even
                // if the rest of the print fails.
                ActiveConfigProvider.Instance.SetValue(_plugin.PreferenceKey + ".printer", SelectedPrintQueue.FullName);
                Global.SaveConfiguration(true);

                string directory = System.IO.Path.Combine(_profileManager.CurrentProfile.ProfileDir, "printing");
                // Comparing IsChecked with true treats an unset (null) checkbox as not collated.
                var container = new PrintTicketContainer(_plugin.PreferenceKey, SelectedPrintQueue, _plugin.SettingsFilename, directory, npCopies.Number, chkCollate.IsChecked == true);
                XpsDocumentWriter writer = container.XdocWriter;
                // A null writer is turned into an exception, which sends control to the catch
                // block and HandlePrintingError.
                if (writer == null)
                {
                    throw new InvalidOperationException(I18n.tr("cpsproi18n_general_printing_no_queue"));
                }
                // Handlers are attached before Execute starts writing, so no progress or
                // completion event can be raised before they are in place.
                writer.WritingProgressChanged += xdocWriter_WritingProgressChanged;
                writer.WritingCompleted += xdocWriter_WritingCompleted;

                // This dialog closes; the progress dialog takes its place until the write completes.
                NavigationManager.Navigate();
                PrintingProgressDialog progress = NavigationManager.ShowPrintingProgressDialog(_plugin.InterstitialMessage, "");
                // When no progress dialog is returned, no cancel path to the writer is wired, and
                // the write runs to completion.
                if (progress != null)
                {
                    // The writer rides on the progress dialog's UserState so the cancel handler
                    // can reach it through the event source alone.
                    progress.UserState = writer;
                    progress.CompleteCancel += printProgressDlg_CompleteCancel;
                }
                container.Execute(_plugin);
                RaiseCompleteAcceptEvent();
            }
            catch (Exception exc)
            {
                // This catches failures from every step above, including those after this dialog
                // has already navigated away.
                HandlePrintingError(exc);
            }
        }

        /// <summary>
        /// Navigates first, then tells the plugin, then raises CompleteCancel to this dialog's
        /// ancestors.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            _plugin.OnCancel();
            RaiseCompleteCancelEvent();
        }

        #region Navigation Dialog Events
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Raised only after container.Execute returns without throwing.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent(
                "CompleteAccept",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PrintDialog));

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs argz = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(argz);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent(
                "CompleteCancel",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PrintDialog));

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs argz = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(argz);
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Imports DocumentProperties from winspool.drv. The same unmanaged buffer can be passed as
        /// both input and output, so the driver edits the device settings in place.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "DocumentProperties", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter,
        string pDeviceName,
        IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);
        private void btnPrinterPrefs_Click(object sender, RoutedEventArgs e)
        {
            // Freed in the finally block only if pinning succeeded, which is detected by pDevMode
            // being non-zero.
            GCHandle hDevMode = new GCHandle();
            IntPtr pDevMode = IntPtr.Zero;
            try
            {
                string directory = System.IO.Path.Combine(_profileManager.CurrentProfile.ProfileDir, "printing");
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                // The settings file is "<queue file name>.<plugin settings filename>" in the
                // profile's printing folder, so each printer keeps its own saved ticket per
                // plugin.
                string path = directory + @"\" + String.Format("{0}.{1}", GenerateQueueFilename(SelectedPrintQueue.FullName), _plugin.SettingsFilename);
                // Starts from the queue's default ticket and replaces it with the saved one when a
                // file exists.
                PrintTicket ticket = SelectedPrintQueue.DefaultPrintTicket;
                if (File.Exists(path))
                {
                    using (FileStream fs = File.OpenRead(path))
                    {
                        ticket = new PrintTicket(fs);
                        fs.Close();
                    }
                }

                // The dialog's current copies, collation and orientation override the loaded
                // values, so the driver window opens showing what the dialog shows.
                ticket.CopyCount = npCopies.Number;
                ticket.Collation = chkCollate.IsChecked.Value ? Collation.Collated : Collation.Uncollated;
                ticket.PageOrientation = pgSetup.PageOrientation;

                PrintTicketConverter converter = new PrintTicketConverter(SelectedPrintQueue.FullName, SelectedPrintQueue.ClientPrintSchemaVersion);
                IntPtr hWnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
                byte[] devmode = converter.ConvertPrintTicketToDevMode(ticket, BaseDevModeType.UserDefault);
                // The byte array is pinned so the native call can read and write it without the
                // garbage collector moving it. Afterwards, devmode holds the edited settings.
                hDevMode = GCHandle.Alloc(devmode, GCHandleType.Pinned);
                pDevMode = hDevMode.AddrOfPinnedObject();
                // Only a return of 1 is treated as accepted. Any other result leaves the controls
                // and the saved file unchanged.
                if (DocumentProperties(hWnd, IntPtr.Zero, SelectedPrintQueue.FullName, pDevMode, pDevMode, 14) == 1)
                {
                    //get the new values back
                    ticket = converter.ConvertDevModeToPrintTicket(devmode);
                    // The driver's choices are pushed back into the dialog's controls, and the
                    // full ticket is saved as XML, replacing any earlier file at that path.
                    npCopies.Number = ticket.CopyCount.Value;
                    chkCollate.IsChecked = ticket.Collation == Collation.Collated;
                    pgSetup.PageOrientation = ticket.PageOrientation.Value;

                    XmlDocument doc = new XmlDocument();
                    doc.Load(ticket.GetXmlStream());
                    doc.Save(path);
                }
            }
            catch (Exception ex)
            {
                // Failures here are shown to the user and not rethrown, so the print dialog stays
                // open.
                NavigationManager.ShowError(String.Format(I18n.tr("cpsproi18n_general_error_creating_print_pref_window"), ex.Message), I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
            finally
            {
                if (pDevMode != IntPtr.Zero)
                    hDevMode.Free();
            }
        }

        private void printProgressDlg_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // The progress dialog is found through the event source, and its UserState gives back
            // the writer stored in btnAccept_Click.
            PrintingProgressDialog dlg = e.Source as PrintingProgressDialog;
            if (dlg != null)
            {
                XpsDocumentWriter writer = dlg.UserState as XpsDocumentWriter;
                if(writer != null)
                {
                    try
                    {
                        // Exceptions from CancelAsync are swallowed so that OnCancel and Navigate
                        // below always run.
                        writer.CancelAsync();
                    }
                    catch { }
                }
            }
            _plugin.OnCancel();
            NavigationManager.Navigate();
        }

        private void xdocWriter_WritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
        {
            // Only fixed-page progress is reported, and e.Number is used as the page number. The
            // text goes to both the console and the progress dialog.
            if(e.WritingLevel == WritingProgressChangeLevel.FixedPageWritingProgress)
            {
                string progress = "Printing Page " + e.Number.ToString();
                System.Console.WriteLine(progress);
                NavigationManager.UpdatePrintingProgress(progress);
           }
        }

        private void xdocWriter_WritingCompleted(object sender, WritingCompletedEventArgs e)
        {
            _plugin.OnComplete();
            // Navigate closes the printing progress view after the write finishes.
            // WritingCompleted is also raised on cancel and error, so OnComplete runs in those
            // cases too; on cancel the cancel handler has already closed the progress view.
            if (!e.Cancelled)
                NavigationManager.Navigate();//printing progress
        }
        #endregion
        #endregion
    }
}
