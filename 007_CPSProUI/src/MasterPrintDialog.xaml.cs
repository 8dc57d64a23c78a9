/*
 * Lets the user pick a printer, page margins, orientation, continuous mode, copies and collation
 * for two print categories, general and charts, and then prints a chain of plugins one after
 * another. The constructor lists local and connected print queues and picks each category's queue
 * from the stored printer name or the system default. It then creates any missing config nodes and
 * binds both page setup controls two-way to ActiveConfigProvider. Accept takes the plugin list
 * from thePlugin and starts GenerateTicketAndPrintNextPlugin. Each writer's completion, cancel or
 * error advances the shared _currentPluginIndex, so the callbacks drive the chain. The printer
 * preferences buttons send a PrintTicket through the native DocumentProperties dialog and save the
 * result as XML under the profile.
 */
using Prinonia.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Xps;
using System.Xml;
using Log = CPSProUI.Log;
using CPSProUI;
using Prinonia.Core.Config;
using CPSProUI.PrintControls;
using CPSProUI.Providers;
using Prinonia.Converters;
using CPSProUI.Converters;

using CPSProUI.i18n;

namespace CPSProUI
{
    public partial class MasterPrintDialog : UserControl, DialogControls.INavigationDialog
    {
        #region Constants
        /// <summary>
        /// Prefixes for config node names, which are built by appending suffixes such as
        /// ".margin-left" or ".printer". A plugin whose PreferenceKey equals PREFERENCEKEY_CHARTS
        /// is printed with the charts settings; any other key uses the general ones.
        /// </summary>
        public const string PREFERENCEKEY_GENERAL = "printing.general";
        public const string PREFERENCEKEY_CHARTS = "printing.charts";
        #endregion

        #region Member Variables
        /// <summary>
        /// Supplies CurrentProfile.ProfileDir, whose "printing" subfolder holds the per-queue
        /// settings files.
        /// </summary>
        private readonly UserProfileManager _profileManager;
        /// <summary>
        /// Index of the plugin now printing, or -1 when no chain is running. It is incremented
        /// before each plugin and reset to -1 after the last one. The completion, cancel and error
        /// handlers all index _pluginsList with it, so it must point at the active plugin while its
        /// writer runs.
        /// </summary>
        private int _currentPluginIndex = -1;
        /// <summary>
        /// Filled on accept from thePlugin; null until the first accept.
        /// </summary>
        private List<PrintDialogPlugin> _pluginsList;
        /// <summary>
        /// Replaced for each plugin in the chain; it supplies the XpsDocumentWriter whose events
        /// advance the chain.
        /// </summary>
        private PrintTicketContainer _currentPrintTicketContainer;
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Title text; the constructor sets it from the active subject and leaves it empty when
        /// there is none.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(MasterPrintDialog), new FrameworkPropertyMetadata(
                "", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Queue used for general plugins; its change callback refreshes the newly chosen queue.
        /// </summary>
        public static readonly DependencyProperty SelectedPrintQueue_GeneralProperty =
            DependencyProperty.Register("SelectedPrintQueue_General", typeof(PrintQueue), typeof(MasterPrintDialog), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None, SelectedPrintQueue_GeneralPropertyChanged));

        public static readonly DependencyProperty SelectedPrintQueue_ChartsProperty =
            DependencyProperty.Register("SelectedPrintQueue_Charts", typeof(PrintQueue), typeof(MasterPrintDialog), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None, SelectedPrintQueue_ChartsPropertyChanged));

        #endregion

        #region Events
        /// <summary>
        /// Bubbling routed events, so an ancestor element can react when the dialog is accepted or
        /// cancelled.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MasterPrintDialog));

        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MasterPrintDialog));
        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// Chooses each category's queue in the loop. A stored printer name must match a queue's
        /// FullName exactly (case-sensitive). Only when no name is stored is the system default
        /// matched, ignoring case. Example: if the stored general printer is "\\srv\Laser" and no
        /// such queue exists, SelectedPrintQueue_General stays null and falls back to defaultQueue
        /// after the loop.
        /// </summary>
        public MasterPrintDialog(UserProfileManager profileManager)
        {
            this._profileManager = profileManager;
            this.PrintQueues = new ObservableCollection<PrintQueue>();
            PrintServer printServer = new PrintServer();
            PrintQueue defaultQueue = LocalPrintServer.GetDefaultPrintQueue();
            string defaultPrinter_General = (string)ActiveConfigProvider.Instance.GetValue("printing.general.printer");
            string defaultPrinter_Charts = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.printer");
            // Enumerates both queues installed on this machine and connections to network
            // printers; each one is added to PrintQueues.
            foreach (PrintQueue q in printServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
            {
                PrintQueues.Add(q);
                if (defaultPrinter_General != null && q.FullName == defaultPrinter_General)
                {
                    this.SelectedPrintQueue_General = q;
                }
                else if (defaultPrinter_General == null && string.Compare(q.FullName, defaultQueue.FullName, true) == 0)
                {
                    this.SelectedPrintQueue_General = q;
                }
                if (defaultPrinter_Charts != null && q.FullName == defaultPrinter_Charts)
                {
                    this.SelectedPrintQueue_Charts = q;
                }
                else if (defaultPrinter_Charts == null && string.Compare(q.FullName, defaultQueue.FullName, true) == 0)
                {
                    this.SelectedPrintQueue_Charts = q;
                }
            }
            // Default to the system default printer for "General" and "Charts"
            if (this.SelectedPrintQueue_General == null)
                this.SelectedPrintQueue_General = defaultQueue;
            if (this.SelectedPrintQueue_Charts == null)
                this.SelectedPrintQueue_Charts = defaultQueue;

            // Runs after the queues are chosen; it creates pgSetup_General, pgSetup_Charts and the
            // other named controls that the following calls use.
            this.InitializeComponent();

            // Creates only the config nodes that are missing, before the bindings below refer to
            // them: general defaults to Portrait, charts to Landscape, and neither prints
            // continuously. SaveConfiguration then persists any nodes just created.
            this.ValidateConfig(PREFERENCEKEY_GENERAL, "Portrait", false);
            this.ValidateConfig(PREFERENCEKEY_CHARTS, "Landscape", false);
            Global.SaveConfiguration(true);
            this.SetupPageSetupControlBindings(this.pgSetup_General, PREFERENCEKEY_GENERAL);
            this.SetupPageSetupControlBindings(this.pgSetup_Charts, PREFERENCEKEY_CHARTS);

            this.UpdateLayout();

            // With a subject the header becomes "FullName (ID)", or only the ID when the name is
            // blank, followed by the localized title.
            if (UIContext.CurrentContext.HasSubject)
            {
                SubjectProvider sub = SubjectProvider.ActiveSubject;
                if (String.IsNullOrWhiteSpace(sub.FullName))
                {
                    this.Header = sub.ID;
                }
                else
                {
                    this.Header = sub.FullName + " (" + sub.ID + ")";
                }

                this.Header += " " + I18n.tr("cpsproi18n_masterprintdialog_title");
            }
        }
        #endregion

        #region Properties
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public PrintQueue SelectedPrintQueue_General
        {
            get { return (PrintQueue)GetValue(SelectedPrintQueue_GeneralProperty); }
            set { SetValue(SelectedPrintQueue_GeneralProperty, value); }
        }

        /// <summary>
        /// The static callback forwards to the instance so the per-queue work runs on the dialog
        /// that owns the property.
        /// </summary>
        private static void SelectedPrintQueue_GeneralPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is MasterPrintDialog)
            {
                (o as MasterPrintDialog).SelectedPrintQueue_GeneralChanged(o, e.NewValue as PrintQueue);
            }
        }

        private void SelectedPrintQueue_GeneralChanged(object sender, PrintQueue newQueue)
        {
            // Refresh re-reads the queue's status and properties from the print server, so that
            // later use of the queue sees current values.
            newQueue.Refresh();
        }

        public PrintQueue SelectedPrintQueue_Charts
        {
            get { return (PrintQueue)GetValue(SelectedPrintQueue_ChartsProperty); }
            set { SetValue(SelectedPrintQueue_ChartsProperty, value); }
        }

        private static void SelectedPrintQueue_ChartsPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is MasterPrintDialog)
            {
                (o as MasterPrintDialog).SelectedPrintQueue_ChartsChanged(o, e.NewValue as PrintQueue);
            }
        }

        private void SelectedPrintQueue_ChartsChanged(object sender, PrintQueue newQueue)
        {
            newQueue.Refresh();
        }

        /// <summary>
        /// Filled once in the constructor with every enumerated queue; the private setter keeps
        /// outside code from replacing the collection.
        /// </summary>
        public ObservableCollection<PrintQueue> PrintQueues { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Turns a queue name into a file name prefix. Example: "\\Srv\My Printer" becomes
        /// "\\srv\my printer", drops its leading "\\" to give "srv\my printer", and becomes "srv.my
        /// printer". It then loses any invalid file name characters and ends as "srv.my_printer".
        /// Backslashes are turned into dots before the invalid-character pass, so server and
        /// printer stay separated instead of being run together.
        /// </summary>
        protected string GenerateQueueFilename(string queueName)
        {
            queueName = queueName.ToLower();
            if (queueName.StartsWith(@"\\"))
                queueName = queueName.Substring(2);
            queueName = queueName.Replace('\\', '.');
            foreach (char invalid in System.IO.Path.GetInvalidFileNameChars())
            {
                queueName = queueName.Replace(invalid.ToString(), "");
            }
            queueName = queueName.Replace(' ', '_');
            return queueName;
        }

        /// <summary>
        /// Adds defaults only for nodes that do not exist; existing user values are never
        /// overwritten. Margins start at 0.0, orientation is an enum limited to Portrait and
        /// Landscape, and continuous printing is a Boolean.
        /// </summary>
        private void ValidateConfig(string preferenceKey, string defaultOrientation, bool defaultContinuous)
        {
            ActiveConfigProvider cfg = ActiveConfigProvider.Instance;
            if (cfg.GetNode(preferenceKey + ".margin-left") == null)
            {
                IConfigNode margin = cfg.CreateNewConfigNode(preferenceKey + ".margin-left");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }

            if (cfg.GetNode(preferenceKey + ".margin-top") == null)
            {
                IConfigNode margin = cfg.CreateNewConfigNode(preferenceKey + ".margin-top");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }

            if (cfg.GetNode(preferenceKey + ".margin-right") == null)
            {
                IConfigNode margin = cfg.CreateNewConfigNode(preferenceKey + ".margin-right");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }

            if (cfg.GetNode(preferenceKey + ".margin-bottom") == null)
            {
                IConfigNode margin = cfg.CreateNewConfigNode(preferenceKey + ".margin-bottom");
                margin.Type = ConfigNodeValueType.Number;
                margin.Value = 0.0;
            }

            if (cfg.GetNode(preferenceKey + ".orientation") == null)
            {
                IConfigNode orientation = cfg.CreateNewConfigNode(preferenceKey + ".orientation");
                orientation.Type = ConfigNodeValueType.Enum;
                orientation.AddChoice("Portrait");
                orientation.AddChoice("Landscape");
                orientation.Value = defaultOrientation;
            }

            if (cfg.GetNode(preferenceKey + ".continuous-printing") == null)
            {
                IConfigNode continuous = cfg.CreateNewConfigNode(preferenceKey + ".continuous-printing");
                continuous.Type = ConfigNodeValueType.Boolean;
                continuous.Value = defaultContinuous;
            }
        }

        /// <summary>
        /// Binds each page setup property two-way to a config node. The binding path uses the node
        /// name with dots replaced by underscores, so "printing.general.margin-left" is bound as
        /// "printing_general_margin-left". Margins write back when the field loses focus and
        /// orientation on every change. The continuous flag has no converter and keeps the
        /// binding's default update trigger.
        /// </summary>
        private void SetupPageSetupControlBindings(Controls.PageSetupControl pgSetupControl, string preferenceKey)
        {
            //Margin LEFT
            Binding pageMarginLeftBinding = new Binding((preferenceKey + ".margin-left").Replace(".", "_"));
            pageMarginLeftBinding.Source = ActiveConfigProvider.Instance;
            pageMarginLeftBinding.Converter = new StringToDoubleConverter();
            pageMarginLeftBinding.Mode = BindingMode.TwoWay;
            pageMarginLeftBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            pgSetupControl.SetBinding(Controls.PageSetupControl.PageMarginLeftProperty, pageMarginLeftBinding);

            //Margin TOP
            Binding pageMarginTopBinding = new Binding((preferenceKey + ".margin-top").Replace(".", "_"));
            pageMarginTopBinding.Source = ActiveConfigProvider.Instance;
            pageMarginTopBinding.Converter = new StringToDoubleConverter();
            pageMarginTopBinding.Mode = BindingMode.TwoWay;
            pageMarginTopBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            pgSetupControl.SetBinding(Controls.PageSetupControl.PageMarginTopProperty, pageMarginTopBinding);

            //Margin RIGHT
            Binding pageMarginRightBinding = new Binding((preferenceKey + ".margin-right").Replace(".", "_"));
            pageMarginRightBinding.Source = ActiveConfigProvider.Instance;
            pageMarginRightBinding.Converter = new StringToDoubleConverter();
            pageMarginRightBinding.Mode = BindingMode.TwoWay;
            pageMarginRightBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            pgSetupControl.SetBinding(Controls.PageSetupControl.PageMarginRightProperty, pageMarginRightBinding);

            //Margin BOTTOM
            Binding pageMarginBottomBinding = new Binding((preferenceKey + ".margin-bottom").Replace(".", "_"));
            pageMarginBottomBinding.Source = ActiveConfigProvider.Instance;
            pageMarginBottomBinding.Converter = new StringToDoubleConverter();
            pageMarginBottomBinding.Mode = BindingMode.TwoWay;
            pageMarginBottomBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;

            pgSetupControl.SetBinding(Controls.PageSetupControl.PageMarginBottomProperty, pageMarginBottomBinding);

            //Page Orientation
            Binding pageOrientationBinding = new Binding((preferenceKey + ".orientation").Replace(".", "_"));
            pageOrientationBinding.Source = ActiveConfigProvider.Instance;
            pageOrientationBinding.Converter = new PageOrientationConverter();
            pageOrientationBinding.Mode = BindingMode.TwoWay;
            pageOrientationBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            pgSetupControl.SetBinding(Controls.PageSetupControl.PageOrientationProperty, pageOrientationBinding);

            //Print Continuous
            Binding printContinuousBinding = new Binding((preferenceKey + ".continuous-printing").Replace(".", "_"));
            printContinuousBinding.Source = ActiveConfigProvider.Instance;
            printContinuousBinding.Mode = BindingMode.TwoWay;

            pgSetupControl.SetBinding(Controls.PageSetupControl.IsContinuousProperty, printContinuousBinding);
        }

        /// <summary>
        /// Builds a ticket from the saved settings file if one exists, otherwise from the queue's
        /// default ticket. It overlays the on-screen copies, collation and orientation and converts
        /// the ticket to a DEVMODE buffer. It then shows the driver's dialog via
        /// DocumentProperties. Only a return value of 1 is taken as acceptance: the edited buffer
        /// is read back into the controls and saved to the settings file. Any other result leaves
        /// the controls and the file unchanged.
        /// </summary>
        private void ShowPrinterPreferences(PrintQueue selectedPrintQueue, Controls.PageSetupControl pgSetupCtrl, Prinonia.Controls.NumberPicker npCopies, CheckBox chkCollate, string settingsFileName)
        {
            // A default handle; it is freed in finally only if pinning got far enough to set
            // pDevMode.
            GCHandle pinnedBuffer = new GCHandle();
            IntPtr pDevMode = IntPtr.Zero;
            try
            {
                string printingFolder = System.IO.Path.Combine(this._profileManager.CurrentProfile.ProfileDir, "printing");
                if (!System.IO.Directory.Exists(printingFolder))
                    System.IO.Directory.CreateDirectory(printingFolder);
                // Path is <ProfileDir>\printing\<queue file name>.<settingsFileName>, for example
                // "srv.my_printer.general-print-settings.xml".
                string printSettingsFile = printingFolder + @"\" + string.Format("{0}.{1}", GenerateQueueFilename(selectedPrintQueue.FullName), settingsFileName);

                PrintTicket ticket = selectedPrintQueue.DefaultPrintTicket;
                if (System.IO.File.Exists(printSettingsFile))
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(printSettingsFile))
                    {
                        ticket = new PrintTicket(fs);
                        fs.Close();
                    }
                }

                // The on-screen values override the saved ticket, so the driver dialog opens with
                // what the user currently sees.
                ticket.CopyCount = npCopies.Number;
                ticket.Collation = chkCollate.IsChecked.Value ? System.Printing.Collation.Collated : System.Printing.Collation.Uncollated;
                ticket.PageOrientation = pgSetupCtrl.PageOrientation;

                // The converter is tied to this queue's name and client schema version, so the
                // DEVMODE matches that printer's driver.
                System.Printing.Interop.PrintTicketConverter ptc = new System.Printing.Interop.PrintTicketConverter(selectedPrintQueue.FullName, selectedPrintQueue.ClientPrintSchemaVersion);
                var hwnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;

                byte[] devMode = ptc.ConvertPrintTicketToDevMode(ticket, System.Printing.Interop.BaseDevModeType.UserDefault);

                // Pinned so native code can read and write the managed array at a fixed address.
                // The same pointer is passed as input and output, so the driver's edits land in
                // devMode itself, which is converted back below.
                pinnedBuffer = GCHandle.Alloc(devMode, GCHandleType.Pinned);
                pDevMode = pinnedBuffer.AddrOfPinnedObject();
                int bufferSize = DocumentProperties(hwnd, IntPtr.Zero, selectedPrintQueue.FullName, pDevMode, pDevMode, 14);
                if (bufferSize == 1)
                {
                    ticket = ptc.ConvertDevModeToPrintTicket(devMode);
                    npCopies.Number = ticket.CopyCount.Value;
                    chkCollate.IsChecked = ticket.Collation == System.Printing.Collation.Collated;
                    pgSetupCtrl.PageOrientation = ticket.PageOrientation.Value;
                    // The edited ticket's XML stream is written to the settings file, replacing
                    // any earlier one for this queue and category.
                    XmlDocument configurationXmlDocument = new XmlDocument();
                    configurationXmlDocument.Load(ticket.GetXmlStream());
                    configurationXmlDocument.Save(printSettingsFile);
                }
            }
            catch (Exception exc)
            {
                // Any failure, from folder creation to the native call, is reported as a localized
                // error with the exception message; in that case nothing is saved.
                NavigationManager.ShowError(String.Format(I18n.tr("cpsproi18n_print_dialog_error_creating_printer_preferences"), exc.Message), I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
            finally
            {
                if (pDevMode != IntPtr.Zero)
                {
                    pinnedBuffer.Free();
                }
            }
        }
        #endregion

        #region IDestroyable Members

        public void Destroy()
        {
        }

        #endregion

        #region Event Handling
        /// <summary>
        /// Navigates first, then fetches the plugin list and starts printing at index 0;
        /// _currentPluginIndex is -1 here because every finished chain resets it. CompleteAccept is
        /// raised as soon as GenerateTicketAndPrintNextPlugin returns for the first plugin. The
        /// remaining plugins continue through the writer callbacks.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            this._pluginsList = thePlugin.GetPlugins();
            if (this._pluginsList.Count > 0)
            {
                GenerateTicketAndPrintNextPlugin();
            }
            this.RaiseCompleteAcceptEvent();
        }

        /// <summary>
        /// Cancelling the dialog prints nothing; it only navigates and raises CompleteCancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            this.RaiseCompleteCancelEvent();
        }

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        void RaiseCompleteAcceptEvent()
        {
            var eventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(eventArgs);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Native winspool call used by ShowPrinterPreferences to show the driver's property dialog
        /// against a DEVMODE buffer.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter,
        string pDeviceName, IntPtr pDevModeOutput,
        IntPtr pDevModeInput, int fMode);

        private void RaiseCompleteCancelEvent()
        {
            var eventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// The settings file names used here are also the ones passed to PrintTicketContainer for
        /// the matching category in GenerateTicketAndPrintNextPlugin.
        /// </summary>
        private void btnPrinterPrefs_General_Click(object sender, RoutedEventArgs e)
        {
            this.ShowPrinterPreferences(this.SelectedPrintQueue_General, this.pgSetup_General, this.npCopies_General, this.chkCollate_General, "general-print-settings.xml");
        }

        private void btnPrinterPrefs_Charts_Click(object sender, RoutedEventArgs e)
        {
            this.ShowPrinterPreferences(this.SelectedPrintQueue_Charts, this.pgSetup_Charts, this.npCopies_Charts, this.chkCollate_Charts, "chart-print-settings.xml");
        }

        /// <summary>
        /// Cancels the writer the progress dialog carries in UserState, tells the current plugin it
        /// was cancelled and navigates. The writer's WritingCompleted then arrives with Cancelled
        /// set and skips its own Navigate, because that was done here.
        /// </summary>
        private void printProgressDlg_CompleteCancel(object sender, RoutedEventArgs e)
        {
            PrintingProgressDialog dlg = e.Source as PrintingProgressDialog;
            if (dlg != null)
            {
                XpsDocumentWriter xdocWriter = dlg.UserState as XpsDocumentWriter;
                if (xdocWriter != null)
                {
                    try
                    {
                        xdocWriter.CancelAsync();
                    }
                    catch { } //throws invalid operation if already completed
                }
            }

            this._pluginsList[this._currentPluginIndex].OnCancel();

            NavigationManager.Navigate();
        }
        /// <summary>
        /// Reacts only to per-page events. The localized text plus the page number, for example
        /// "...3 ", goes to the console and to the progress view.
        /// </summary>
        private void xdocWriter_WritingProgressChanged(object sender, System.Windows.Documents.Serialization.WritingProgressChangedEventArgs e)
        {
            if (e.WritingLevel == System.Windows.Documents.Serialization.WritingProgressChangeLevel.FixedPageWritingProgress)
            {
                String message = I18n.tr("cpsproi18n_printing_masterprintdialog__printingpage") + e.Number.ToString() + " ";
                Console.WriteLine(message);
                NavigationManager.UpdatePrintingProgress(message);
            }
        }

        /// <summary>
        /// A real error is passed to HandlePrintingError and the method returns, because that path
        /// advances the chain itself. A write that was cancelled with an error attached is not
        /// treated as an error here.
        /// </summary>
        private void xdocWriter_WritingCompleted(object sender, System.Windows.Documents.Serialization.WritingCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error != null)
            {
                // A failed write is reported as a printing error, which also moves on to the next plugin.
                HandlePrintingError(e.Error);
                return;
            }
            this._pluginsList[this._currentPluginIndex].OnComplete();
            // On cancel the cancel handler has already closed the progress view.
            if (!e.Cancelled)
                NavigationManager.Navigate();

            GenerateTicketAndPrintNextPlugin();
        }

        /// <summary>
        /// Prints the next plugin of the chain: charts go to the charts printer with the charts
        /// page setup, copies and collation, everything else to the general ones. The progress
        /// dialog shows while the XPS writer runs; its completion (or an error) moves on to the
        /// next plugin. Past the last plugin the chain ends.
        /// </summary>
        private void GenerateTicketAndPrintNextPlugin()
        {
            // Increments before use, so index 0 is printed first after the -1 start. Past the end
            // the index is reset to -1, so the next accept starts again at the first plugin.
            this._currentPluginIndex++;
            if (this._pluginsList == null || this._currentPluginIndex >= this._pluginsList.Count)
            {
                this._currentPluginIndex = -1;
                return;
            }

            PrintDialogPlugin plugin = this._pluginsList[this._currentPluginIndex];
            // Chooses between the charts and general printer, copies, collation and settings file
            // for this plugin.
            bool charts = plugin.PreferenceKey == PREFERENCEKEY_CHARTS;
            try
            {
                PrintQueue queue = charts ? this.SelectedPrintQueue_Charts : this.SelectedPrintQueue_General;
                // Stores the queue actually used under "<key>.printer", the same key the
                // constructor reads to preselect the printer next time.
                ActiveConfigProvider.Instance.SetValue((charts ? PREFERENCEKEY_CHARTS : PREFERENCEKEY_GENERAL) + ".printer", queue.FullName);
                string printingFolder = System.IO.Path.Combine(this._profileManager.CurrentProfile.ProfileDir, "printing");
                this._currentPrintTicketContainer = new PrintTicketContainer(
                    charts ? PREFERENCEKEY_CHARTS : PREFERENCEKEY_GENERAL,
                    queue,
                    charts ? "chart-print-settings.xml" : "general-print-settings.xml",
                    printingFolder,
                    charts ? this.npCopies_Charts.Number : this.npCopies_General.Number,
                    (charts ? this.chkCollate_Charts : this.chkCollate_General).IsChecked == true);

                XpsDocumentWriter writer = this._currentPrintTicketContainer.XdocWriter;
                // A missing writer is thrown as a localized error, which the catch below turns
                // into HandlePrintingError, so the chain moves on.
                if (writer == null)
                {
                    throw new InvalidOperationException(I18n.tr("cpsproi18n_general_printing_no_queue"));
                }
                // Both handlers are attached to each new writer; progress text and chain
                // advancement depend on them.
                writer.WritingProgressChanged += xdocWriter_WritingProgressChanged;
                writer.WritingCompleted += xdocWriter_WritingCompleted;

                // When no progress dialog is returned, no cancel handler is attached, so the run
                // cannot be cancelled from that view.
                PrintingProgressDialog progress = NavigationManager.ShowPrintingProgressDialog(plugin.InterstitialMessage, "");
                if (progress != null)
                {
                    progress.UserState = writer;
                    progress.CompleteCancel += printProgressDlg_CompleteCancel;
                }
                // After Execute, the chain advances from WritingCompleted or from the catch below,
                // never from this method directly.
                this._currentPrintTicketContainer.Execute(plugin);
            }
            catch (Exception exc)
            {
                HandlePrintingError(exc);
            }
        }

        /// <summary>
        /// Reports the error to the current plugin, logs it, shows it and navigates. It then starts
        /// the next plugin, so one failure does not stop the rest of the chain. Each error advances
        /// the index by one until the list is exhausted.
        /// </summary>
        private void HandlePrintingError(Exception exc)
        {
            this._pluginsList[this._currentPluginIndex].OnError(exc);
            Log.LogError("Print Error", exc);
            NavigationManager.ShowError(I18n.tr("cpsproi18n_printing_masterprintdialog__errorprintingdocument") + exc.Message, I18n.tr("cpsproi18n_general_printing_error_title"));

            NavigationManager.Navigate();
            GenerateTicketAndPrintNextPlugin();
        }

        #endregion

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
            // UpdateLayout first makes DesiredSize current; the plugin area is then sized to the
            // tab control's desired height minus 50.
            thePlugin.Height = theTabControl.DesiredSize.Height - 50;
        }
    }
}
