/*
 * Lets the user pick, from the local and connected print queues, one printer for charts and one
 * for general printing, and set chart print options held in ActiveConfigProvider. The constructor
 * fills PrintQueues and preselects each printer from the stored preference, or else from the
 * system default. Every later change to either selection writes that queue's full name back to the
 * configuration. Four combo boxes are loaded from stored strings and write strings back on each
 * selection change. The two preference buttons open the printer driver's own settings dialog and
 * save the result as a print ticket XML file per queue under the profile's printing folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using CPSProUI.i18n;
using CPSProUI.Providers;

using Prinonia;
using Prinonia.Controls;
using Prinonia.Core;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for PrintingPreferencesPanel.xaml
	/// </summary>
	public partial class PrintingPreferencesPanel : PreferencesPanelBase, IDisposable
	{
		/// <summary>
		/// Registered with a null default and a change callback, so each assignment of a different
		/// queue persists that queue's name, including the assignment made in the constructor.
		/// </summary>
		public static readonly DependencyProperty SelectedChartPrintQueueProperty = DependencyProperty.Register("SelectedChartPrintQueue", typeof(PrintQueue), typeof(PrintingPreferencesPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(SelectedChartPrintQueuePropertyChanged)));
		public static readonly DependencyProperty SelectedGeneralPrintQueueProperty = DependencyProperty.Register("SelectedGeneralPrintQueue", typeof(PrintQueue), typeof(PrintingPreferencesPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(SelectedGeneralPrintQueuePropertyChanged)));

		//Constructors
		[Obsolete( "This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)" )]
		public PrintingPreferencesPanel()
			: this( null )
		{ }

		public PrintingPreferencesPanel(UserProfileManager profileManager)
			: base(profileManager)
		{
			// Created before InitializeComponent so bindings set up while the XAML loads find the
			// collection instead of null; queues added later reach the view through its change
			// notifications.
			PrintQueues = new ObservableCollection<PrintQueue>();

			InitializeComponent();

			//Add all local printer connection queues to list
			string selectedChartPrinter = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.printer");
			string selectedGeneralPrinter = (string)ActiveConfigProvider.Instance.GetValue("printing.general.printer");

			// Used only when no printer preference is stored; the match below is by FullName, not
			// by object identity, because the enumerated queues are separate objects.
			PrintQueue defaultPrintQueue = LocalPrintServer.GetDefaultPrintQueue();

			// A PrintServer built without a name is the local print server; asking for Local and
			// Connections returns both locally installed queues and connections to shared network
			// printers.
			PrintServer ps = new PrintServer();
			var queues = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
			foreach (PrintQueue pq in queues)
			{
				PrintQueues.Add(pq);

				//Select default printer in combobox as the user's printer (set here if a preference was not already setup)
				if (selectedChartPrinter != null && pq.FullName == selectedChartPrinter)
				{ SelectedChartPrintQueue = pq; }
				else if (selectedChartPrinter == null && pq.FullName == defaultPrintQueue.FullName)
				{ SelectedChartPrintQueue = pq; }

				// The general printer is chosen independently of the chart printer, so both may
				// end up on the same queue. As with the chart printer, assigning the property
				// fires its change handler, so when no preference was stored the default printer's
				// name is written to the configuration straight away.
				if (selectedGeneralPrinter != null && pq.FullName == selectedGeneralPrinter)
				{ SelectedGeneralPrintQueue = pq; }
				else if (selectedGeneralPrinter == null && pq.FullName == defaultPrintQueue.FullName)
				{ SelectedGeneralPrintQueue = pq; }
			}

			// These need the named combo boxes that InitializeComponent creates, so they must stay
			// after it.
			SetupGridStyleCombobox();
			SetupQuestionBarShadingCombobox();
			SetupQuestionBarModeCombobox();
			SetupRuntimeQuestionModeCombobox();
		}
		#region PreferencesPanelBase members

		/// <summary>
		/// Cleanly destroys this control for removal from view. Dereferences the data being shown.
		/// </summary>
		public override void Destroy()
		{
			this.Focus();
			Node = null;
		}
		#endregion
		#region SelectedChartPrintQueue Property
		public PrintQueue SelectedChartPrintQueue
		{
			get
			{
				return (PrintQueue)GetValue(SelectedChartPrintQueueProperty);
			}
			set
			{
				SetValue(SelectedChartPrintQueueProperty, value);
			}
		}
		/// <summary>
		/// Static callback required by the property metadata; it forwards to the instance handler
		/// of the panel whose value changed, with the new value cast to PrintQueue.
		/// </summary>
		private static void SelectedChartPrintQueuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			if (o is PrintingPreferencesPanel)
				(o as PrintingPreferencesPanel).SelectedChartPrintQueueChanged(o, e.NewValue as PrintQueue);
		}

		private void SelectedChartPrintQueueChanged(object sender, PrintQueue newQueue)
		{
			// Refresh reloads the queue's properties from the print server before its FullName is
			// read and stored under printing.charts.printer.
			newQueue.Refresh();
			
			ActiveConfigProvider.Instance.SetValue( "printing.charts.printer", newQueue.FullName );
		}
		#endregion

		#region SelectedGeneralPrintQueue Property
		public PrintQueue SelectedGeneralPrintQueue
		{
			get
			{
				return (PrintQueue)GetValue(SelectedGeneralPrintQueueProperty);
			}
			set
			{
				SetValue(SelectedGeneralPrintQueueProperty, value);
			}
		}
		private static void SelectedGeneralPrintQueuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			if (o is PrintingPreferencesPanel)
				(o as PrintingPreferencesPanel).SelectedGeneralPrintQueueChanged(o, e.NewValue as PrintQueue);
		}

		/// <summary>
		/// Same as the chart handler, but stores under printing.general.printer, the key the
		/// constructor reads to preselect the general printer.
		/// </summary>
		private void SelectedGeneralPrintQueueChanged(object sender, PrintQueue newQueue)
		{
			newQueue.Refresh();

			ActiveConfigProvider.Instance.SetValue("printing.general.printer", newQueue.FullName);
		}
		#endregion

		/// <summary>
		/// Filled in the constructor; the private setter keeps outside code from replacing the
		/// collection the view is bound to.
		/// </summary>
		public ObservableCollection<PrintQueue> PrintQueues { get; private set; }

		private void SetupGridStyleCombobox()
		{
			// The stored value is lowercased before matching, so case does not matter; a value
			// outside the four known names leaves SelectedIndex unchanged.
			string gridStyle = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.grid.style");
			switch (gridStyle.ToLower())
			{
				case "none":
					cboChartGridStyle.SelectedIndex = 0;
					break;
				case "dotted":
					cboChartGridStyle.SelectedIndex = 1;
					break;
				case "dashed":
					cboChartGridStyle.SelectedIndex = 2;
					break;
				case "solid":
					cboChartGridStyle.SelectedIndex = 3;
					break;
			}
			// Subscribed only after the initial selection is made, so loading the stored value
			// does not write it straight back. Indices 0 to 3 map to None, Dotted, Dashed and
			// Solid, the reverse of the lookup above, so the item order in the combo box must stay
			// in step with both switches.
			cboChartGridStyle.SelectionChanged += (a, b) =>
			{
				switch (cboChartGridStyle.SelectedIndex)
				{
					case 0:
						ActiveConfigProvider.Instance.SetValue("printing.charts.grid.style", "None");
						break;
					case 1:
						ActiveConfigProvider.Instance.SetValue("printing.charts.grid.style", "Dotted");
						break;
					case 2:
						ActiveConfigProvider.Instance.SetValue("printing.charts.grid.style", "Dashed");
						break;
					case 3:
						ActiveConfigProvider.Instance.SetValue("printing.charts.grid.style", "Solid");
						break;
				}
			};
		}
		/// <summary>
		/// Same pattern as the grid style: for example, a stored "MEDIUM" lowercases to "medium"
		/// and selects index 2, and picking index 2 later stores "Medium".
		/// </summary>
		private void SetupQuestionBarShadingCombobox()
		{
			string gridStyle = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.question-bar.shading");
			switch (gridStyle.ToLower())
			{
				case "none":
					cboChartQuestionBarShading.SelectedIndex = 0;
					break;
				case "light":
					cboChartQuestionBarShading.SelectedIndex = 1;
					break;
				case "medium":
					cboChartQuestionBarShading.SelectedIndex = 2;
					break;
				case "dark":
					cboChartQuestionBarShading.SelectedIndex = 3;
					break;
			}
			cboChartQuestionBarShading.SelectionChanged += (a, b) =>
			{
				switch (cboChartQuestionBarShading.SelectedIndex)
				{
					case 0:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.shading", "None");
						break;
					case 1:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.shading", "Light");
						break;
					case 2:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.shading", "Medium");
						break;
					case 3:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.shading", "Dark");
						break;
				}
			};
		}
		/// <summary>
		/// Two-way mapping between Top/Bottom and indices 0/1, with the handler attached after the
		/// initial selection as in the other setup methods.
		/// </summary>
		private void SetupQuestionBarModeCombobox()
		{
			string gridStyle = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.question-bar.mode");
			switch (gridStyle.ToLower())
			{
				case "top":
					cboChartQuestionBarMode.SelectedIndex = 0;
					break;
				case "bottom":
					cboChartQuestionBarMode.SelectedIndex = 1;
					break;
			}
			cboChartQuestionBarMode.SelectionChanged += (a, b) =>
			{
				switch (cboChartQuestionBarMode.SelectedIndex)
				{
					case 0:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.mode", "Top");
						break;
					case 1:
						ActiveConfigProvider.Instance.SetValue("printing.charts.question-bar.mode", "Bottom");
						break;
				}
			};
		}
		private void SetupRuntimeQuestionModeCombobox()
		{
			// Maps All to index 0 and OnlyRelevant to index 1; the lowercase label "onlyrelevant"
			// matches a stored "OnlyRelevant" after ToLower.
			string gridStyle = (string)ActiveConfigProvider.Instance.GetValue("printing.charts.print-runtime-questions-mode");
			switch (gridStyle.ToLower())
			{
				case "all":
					cboRuntimeQuestionsMode.SelectedIndex = 0;
					break;
				case "onlyrelevant":
					cboRuntimeQuestionsMode.SelectedIndex = 1;
					break;
			}
			cboRuntimeQuestionsMode.SelectionChanged += (a, b) =>
			{
				switch (cboRuntimeQuestionsMode.SelectedIndex)
				{
					case 0:
						ActiveConfigProvider.Instance.SetValue("printing.charts.print-runtime-questions-mode", "All");
						break;
					case 1:
						ActiveConfigProvider.Instance.SetValue("printing.charts.print-runtime-questions-mode", "OnlyRelevant");
						break;
				}
			};
		}

		//Used to make printer queue names safe for a filename by converting to lowercase, remove any illegal or problematic characters, and replacing spaces with underscores
		//This means that settings may be 'lost' if the printer names change (i.e connect to a different remote printer).
		private string GenerateQueueFilename(string queueName)
		{
			queueName = queueName.ToLower();

			//Removing leading '\\' for remote printer names
			if (queueName.StartsWith(@"\\"))
			{
				queueName = queueName.Substring(2);
			}

			// Backslashes between server and queue become dots before invalid characters are
			// stripped; otherwise they would be deleted and the two names would run together.
			// Example: \\Server\Office Printer becomes server\office printer, then server.office
			// printer, and finally server.office_printer.
			queueName = queueName.Replace('\\', '.');

			// Each character reported by Path.GetInvalidFileNameChars is deleted rather than
			// replaced, so names that differ only in such characters produce the same file name.
			foreach (char illegalChar in Path.GetInvalidFileNameChars())
			{
				queueName = queueName.Replace(illegalChar.ToString(), "");
			}

			queueName = queueName.Replace(' ', '_');

			return queueName;
		}

		#region Event Handlers
		/// <summary>
		/// Opens the driver's document properties dialog for the chart printer. The dialog starts
		/// from this queue's saved chart ticket if one exists, or else from the queue's user
		/// ticket, and the edited settings are saved only when the dialog returns 1 (OK).
		/// </summary>
		private void btnChartPrinterPrefs_Click(object sender, RoutedEventArgs e)
		{
			string prefsPath = Path.Combine(UserProfileManager.CurrentProfile.ProfileDir, "printing");
			// The printing folder is created before the null check, so it exists even when no
			// chart printer is selected.
			if (!Directory.Exists(prefsPath))
			{
				Directory.CreateDirectory(prefsPath);
			}

			if (SelectedChartPrintQueue == null)
			{ return; }

			string queueFilename = GenerateQueueFilename(SelectedChartPrintQueue.FullName);
			// The chart suffix keeps this file apart from the general-printing file for the same
			// queue, so each printer can carry two separate saved tickets.
			string printTicketFile = Path.Combine(prefsPath, queueFilename + ".chart-print-settings.xml");
			PrintTicket savedSettings = null;

			if (File.Exists(printTicketFile))
			{
				using (FileStream fs = File.OpenRead(printTicketFile))
				{
					// A ticket read from the file takes the place of the queue's UserPrintTicket
					// as the starting point, so the dialog reopens with the settings last saved
					// here.
					savedSettings = new PrintTicket(fs);
					fs.Close();
				}
			}
			else
			{
				savedSettings = SelectedChartPrintQueue.UserPrintTicket;
			}

			// The converter is bound to this printer and its client schema version, so it
			// translates between the XML ticket and this driver's binary DEVMODE.
			System.Printing.Interop.PrintTicketConverter converter =
				new System.Printing.Interop.PrintTicketConverter(SelectedChartPrintQueue.FullName, SelectedChartPrintQueue.ClientPrintSchemaVersion);

			// The owning window's handle is passed to DocumentProperties as the parent of the
			// driver dialog.
			IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;

			byte[] deviceModeData = converter.ConvertPrintTicketToDevMode(savedSettings,
						System.Printing.Interop.BaseDevModeType.UserDefault);
			// The DEVMODE array is pinned because the native call reads from it and writes into it
			// through a raw pointer; without pinning, the garbage collector could move the array
			// during the call.
			var gcDevmode = GCHandle.Alloc(deviceModeData, GCHandleType.Pinned);

			IntPtr pDevMode = gcDevmode.AddrOfPinnedObject();

			//14 is equivalent to DM_OUT_BUFFER | DM_IN_BUFFER | DM_IN_PROMPT
			if (DocumentProperties(hWnd, IntPtr.Zero, SelectedChartPrintQueue.FullName, pDevMode, pDevMode, 14) == 1)
			{
				// The same buffer was passed as input and output, so deviceModeData now holds the
				// user's edits; converting it back gives the ticket that is written to
				// printTicketFile through XmlDocument.
				savedSettings = converter.ConvertDevModeToPrintTicket(deviceModeData);

				XmlDocument document = new XmlDocument();
				document.Load(savedSettings.GetXmlStream());
				document.Save(printTicketFile);
			}

			// Unpins the array once the native call and the conversion are done; this runs on both
			// the OK path and the cancel path.
			gcDevmode.Free();
		}

		/// <summary>
		/// Mirror of the chart handler for the general printer, reading and writing
		/// .general-print-settings.xml files instead.
		/// </summary>
		private void btnGeneralPrinterPrefs_Click(object sender, RoutedEventArgs e)
		{
			string prefsPath = Path.Combine(UserProfileManager.CurrentProfile.ProfileDir, "printing");
			if (!Directory.Exists(prefsPath))
			{
				Directory.CreateDirectory(prefsPath);
			}

			if (SelectedGeneralPrintQueue == null)
			{ return; }

			string queueFilename = GenerateQueueFilename(SelectedGeneralPrintQueue.FullName);
			string printTicketFile = Path.Combine(prefsPath, queueFilename + ".general-print-settings.xml");
			PrintTicket savedSettings = null;
			
			if (File.Exists(printTicketFile))
			{
				using (FileStream fs = File.OpenRead(printTicketFile))
				{
					savedSettings = new PrintTicket(fs);
					fs.Close();
				}
			}
			else
			{
				savedSettings = SelectedGeneralPrintQueue.UserPrintTicket;
			}

			System.Printing.Interop.PrintTicketConverter converter =
				new System.Printing.Interop.PrintTicketConverter(SelectedGeneralPrintQueue.FullName, SelectedGeneralPrintQueue.ClientPrintSchemaVersion);

			IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;

			byte[] deviceModeData = converter.ConvertPrintTicketToDevMode(savedSettings,
						System.Printing.Interop.BaseDevModeType.UserDefault);
			var gcDevmode = GCHandle.Alloc(deviceModeData, GCHandleType.Pinned);

			IntPtr pDevMode = gcDevmode.AddrOfPinnedObject();

			//14 is equivalent to DM_OUT_BUFFER | DM_IN_BUFFER | DM_IN_PROMPT
			if (DocumentProperties(hWnd, IntPtr.Zero, SelectedGeneralPrintQueue.FullName, pDevMode, pDevMode, 14) == 1)
			{
				savedSettings = converter.ConvertDevModeToPrintTicket(deviceModeData);

				XmlDocument document = new XmlDocument();
				document.Load(savedSettings.GetXmlStream());
				document.Save(printTicketFile);
			}

			gcDevmode.Free();
		}

		/// <summary>
		/// CharSet.Auto with LPTStr marshals the device name as a Unicode string to the
		/// wide-character DocumentProperties; both click handlers treat a return value of 1 as
		/// confirmation.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
		static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPTStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);
		#endregion

		/// <summary>
		/// Disposing delegates to Destroy, so both paths leave the panel in the same state.
		/// </summary>
		public void Dispose()
		{
			Destroy();
		}
	}
}
