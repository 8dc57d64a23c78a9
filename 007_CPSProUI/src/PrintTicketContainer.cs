using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Xml;
using System.Printing;
using System.Windows.Xps;

namespace CPSProUI
{
    using CPSProUI.Providers;
    using CPSProUI.PrintControls;

    /// <summary>
    /// Container object that provides easy access to the print objects required for printing.
    /// </summary>
    public class PrintTicketContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrintTicketContainer"/> class.
        /// </summary>
        /// <param name="prefKey">The preference key.</param>
        /// <param name="selectedPrintQueue">The selected print queue.</param>
        /// <param name="settingsFilename">Used to store the user settings.</param>
        /// <param name="copies">The copies.</param>
        /// <param name="collate">if set to <c>true</c> [collate].</param>
        public PrintTicketContainer(string prefKey, PrintQueue selectedPrintQueue, string settingsFilename, string settingsDirectory, int copies, bool collate)
        {
            // Build runs from the constructor, so every field and property it reads must be
            // assigned above this call; moving a line below Build leaves it null or zero during
            // setup.
            _printingDirectory = settingsDirectory;
            PreferenceKey = prefKey;
            SelectedPrintQueue = selectedPrintQueue;
            SettingsFilename = settingsFilename;
            Copies = copies;
            Collate = collate;
            Build();
        }

        /// <summary>
        /// Converts the name the print queue into a valid filename.  Replace all characters valid in a windows
        /// queue name but not in a filename with the closest filename acceptable character equivalent.
        /// </summary>
        /// <param name="queueName"></param>
        /// <returns></returns>
        protected string GenerateQueueFilename(string queueName)
        {
            // Leading backslashes are dropped and the rest become dots, so a network queue name of
            // the form \\host\queue becomes host.queue; characters not allowed in file names are
            // removed and spaces become underscores. The name is lowercased so names that differ
            // only in case share one settings file.
            if (queueName == null)
                return null;

            queueName = queueName.ToLower();
            if (queueName.StartsWith("\\\\") == true)
                queueName = queueName.Substring(2);

            // windows local queues navigated through explorer show a queue as \\<computer-name>\<queue-name>
            // and need the \ replaced by a .
            queueName = queueName.Replace('\\', '.');

            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
                queueName = queueName.Replace(invalidChar.ToString(), "");

            queueName = queueName.Replace(' ', '_');

            return queueName;
        }

        // Initializes all the properties according to the user's preferences.
        protected virtual void Build()
        {
            // Without a preference key, queue or settings file name, Build leaves every property
            // at its default, including a null XdocWriter, which makes Execute return false.
            if (PreferenceKey == null)
                return;

            if (SelectedPrintQueue == null)
                return;

            if (SettingsFilename == null)
                return;

            //-- Initialize a print ticket according to the user's settings.
            ActiveConfigProvider prefs = ActiveConfigProvider.Instance;

            String orientation = PreferenceKey + ".orientation";
            String left = PreferenceKey + ".margin-left";
            String top = PreferenceKey + ".margin-top";
            String right = PreferenceKey + ".margin-right";
            String bottom = PreferenceKey + ".margin-bottom";
            int copies = Copies;
            copies = Copies;

            bool collate = Collate;
            collate = Collate;

            if (SelectedPrintQueue != null)
            {
                String queueName = GenerateQueueFilename(SelectedPrintQueue.FullName);

                // if the printing directory doesn't exist create it.
                if (Directory.Exists(_printingDirectory) == false)
                    Directory.CreateDirectory(_printingDirectory);

                // The settings file is named per printer, as queue file name, a dot, then the
                // settings file name, so each printer keeps its own saved ticket in the printing
                // directory.
                String filename = Path.Combine(_printingDirectory, String.Format("{0}.{1}", queueName, SettingsFilename));

                // The queue default is the fallback when no saved file exists or the saved ticket
                // cannot be read; any failure to parse the file is swallowed and the default is
                // used instead.
                this.PrintTicket = SelectedPrintQueue.DefaultPrintTicket;
                try
                {
                    if (File.Exists(filename))
                    {
                        using (FileStream filePrintTicket = File.OpenRead(filename))
                        {
                            PrintTicket = new PrintTicket(filePrintTicket);
                            filePrintTicket.Close();
                        }
                    }
                }
                catch
                {
                    PrintTicket = SelectedPrintQueue.DefaultPrintTicket;
                }

                // Set the user print ticket as the default for the selected queue.
                SelectedPrintQueue.UserPrintTicket = PrintTicket;

                // get the orientation attribute
                string ori = (String)prefs.GetValue(orientation);

                // The comparison ignores case; any other value or a missing preference leaves the
                // orientation from the loaded ticket unchanged.
                if (String.Compare(ori, "landscape", true) == 0)
                    PrintTicket.PageOrientation = PageOrientation.Landscape;
                else if (String.Compare(ori, "portrait", true) == 0)
                    PrintTicket.PageOrientation = PageOrientation.Portrait;

                // Incomplete size or resolution information is only logged; setup continues and
                // relies on the capabilities query below.
                if (PrintTicket.PageMediaSize == null || PrintTicket.PageMediaSize.Height == null || PrintTicket.PageMediaSize.Width == null)
                {
                    Log.LogError(String.Format("The selected print queue: \"{0}\" does not provide complete complete Page Size information: PageSize = {1}", SelectedPrintQueue.FullName, PrintTicket.PageMediaSize), null);
                }

                if (PrintTicket.PageResolution == null || PrintTicket.PageResolution.X == null || PrintTicket.PageResolution.Y == null)
                {
                    Log.LogError(String.Format("The selected print queue: \"{0}\" does not provide complete complete Page Resolution information: PageResolution = {1}", SelectedPrintQueue.FullName, PrintTicket.PageResolution), null);
                }
               
                double width = 0;
                double height = 0;
                // Capabilities are queried with the final ticket, so the oriented page height and
                // width already reflect the chosen orientation and need no swap here.
                var printCaps = SelectedPrintQueue.GetPrintCapabilities(PrintTicket);
                if (printCaps != null)
                {
                    // A missing height or width aborts setup with an exception rather than
                    // printing on a zero-sized page.
                    if (printCaps.OrientedPageMediaHeight != null && printCaps.OrientedPageMediaHeight.HasValue)
                    {
                        if (printCaps.OrientedPageMediaHeight != null && printCaps.OrientedPageMediaHeight.HasValue)
                            height = printCaps.OrientedPageMediaHeight.Value;
                    }
                    else
                    {
                        Log.LogError(String.Format("The selected print queue: \"{0}\" does not provide oriented page height: the height was set to 0!", SelectedPrintQueue.FullName), null);
                        throw new Exception(String.Format("An attempt to get the page size for the selected printer (\"{0}\") failed!", SelectedPrintQueue.FullName));
                    }

                    if (printCaps.OrientedPageMediaWidth != null && printCaps.OrientedPageMediaWidth.HasValue)
                    {
                        if (printCaps.OrientedPageMediaWidth != null && printCaps.OrientedPageMediaWidth.HasValue)
                            width = printCaps.OrientedPageMediaWidth.Value;
                    }
                    else
                    {
                        Log.LogError(String.Format("The selected print queue: \"{0}\" does not provide oriented page width: the width was set to 0!", SelectedPrintQueue.FullName), null);
                        throw new Exception(String.Format("An attempt to get the page size for the selected printer (\"{0}\") failed!", SelectedPrintQueue.FullName));
                    }
                }
                else
                {
                    Log.LogError(String.Format("The selected print queue: \"{0}\" does not provide print capabilities! (returned NULL)", SelectedPrintQueue.FullName), null);
                    throw new Exception(String.Format("An attempt to get print capabilities for the selected printer (\"{0}\") failed!", SelectedPrintQueue.FullName));
                }

                PageSize = new Size(width, height);

                double originTop = 0, originLeft = 0, marginBottom = 0, marginRight = 0, imageHeight = 0, imageWidth = 0;

                // The page is taken as landscape when wider than tall; the imageable extents and
                // origins are swapped whenever their shape disagrees with the page, so the area
                // always lies the same way as PageSize.
                if (PageSize.Width > PageSize.Height)
                {
                    if (printCaps.PageImageableArea.ExtentWidth > printCaps.PageImageableArea.ExtentHeight)
                    {
                        imageWidth = printCaps.PageImageableArea.ExtentWidth;
                        imageHeight = printCaps.PageImageableArea.ExtentHeight;
                        originTop = printCaps.PageImageableArea.OriginHeight;
                        originLeft = printCaps.PageImageableArea.OriginWidth;
                    }
                    else
                    {
                        imageWidth = printCaps.PageImageableArea.ExtentHeight;
                        imageHeight = printCaps.PageImageableArea.ExtentWidth;
                        originLeft = printCaps.PageImageableArea.OriginHeight;
                        originTop = printCaps.PageImageableArea.OriginWidth;
                    }
                }
                else if (printCaps.PageImageableArea.ExtentHeight > printCaps.PageImageableArea.ExtentWidth)
                {
                    imageWidth = printCaps.PageImageableArea.ExtentWidth;
                    imageHeight = printCaps.PageImageableArea.ExtentHeight;
                    originTop = printCaps.PageImageableArea.OriginHeight;
                    originLeft = printCaps.PageImageableArea.OriginWidth;
                }
                else
                {
                    imageWidth = printCaps.PageImageableArea.ExtentHeight;
                    imageHeight = printCaps.PageImageableArea.ExtentWidth;
                    originLeft = printCaps.PageImageableArea.OriginHeight;
                    originTop = printCaps.PageImageableArea.OriginWidth;
                }

                // Margins are what the page leaves outside the imageable area: for a 816 by 1056
                // page with origin 48,48 and area 720 by 960, bottom and right are both 48.
                marginBottom = PageSize.Height - originTop - imageHeight;
                marginRight = PageSize.Width - originLeft - imageWidth;

                try
                {
                    // Preference margins are multiplied by 96 to give device-independent units,
                    // which implies they are stored in inches; each margin is never less than the
                    // printer's own margin, so a 0.25 preference gives 24 but a printer origin of
                    // 48 wins.
                    originLeft = Math.Max(originLeft, 96 * Convert.ToDouble(prefs.GetValue(left)));
                    originTop = Math.Max(originTop, 96 * Convert.ToDouble(prefs.GetValue(top)));
                    marginRight = Math.Max(marginRight, 96 * Convert.ToDouble(prefs.GetValue(right)));
                    marginBottom = Math.Max(marginBottom, 96 * Convert.ToDouble(prefs.GetValue(bottom)));
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
                PageMargin = new Thickness(originLeft, originTop, marginRight, marginBottom);

                // The ticket is saved after the orientation change but before copies and collation
                // are set, so the per-printer file keeps orientation and paper choices while
                // copies and collation always come from the caller.
                XmlDocument printticketdoc = new XmlDocument();
                printticketdoc.Load(PrintTicket.GetXmlStream());
                printticketdoc.Save(filename);

                // set the copy and collation counts
                PrintTicket.CopyCount = copies;
                PrintTicket.Collation = ((collate == true) ? System.Printing.Collation.Collated : System.Printing.Collation.Uncollated);

                // get an XpsDocumentWriter for printing
                XdocWriter = PrintQueue.CreateXpsDocumentWriter(SelectedPrintQueue);
            }
            else
            {
                Log.LogError("Attempted to create a print ticket container but the selected print queue was NULL", null);
            }
        }

        /// <summary>
        /// Gets the XPS document writer.
        /// </summary>
        /// <value>
        /// The XPS document writer.
        /// </value>
        public XpsDocumentWriter XdocWriter { get; protected set; }
        /// <summary>
        /// Gets the selected print queue.
        /// </summary>
        /// <value>
        /// The selected print queue.
        /// </value>
        public PrintQueue SelectedPrintQueue { get; protected set; }

        /// <summary>
        /// Gets the preference key.
        /// </summary>
        /// <value>
        /// The preference key.
        /// </value>
        public string PreferenceKey { get; protected set; }
        /// <summary>
        /// Gets the settings filename.
        /// </summary>
        /// <value>
        /// The settings filename.
        /// </value>
        public string SettingsFilename { get; protected set; }

        private readonly string _printingDirectory;

        /// <summary>
        /// Gets the print ticket.
        /// </summary>
        /// <value>
        /// The print ticket.
        /// </value>
        public PrintTicket PrintTicket { get; protected set; }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        public Size PageSize { get; protected set; }

        /// <summary>
        /// Gets the page margin.
        /// </summary>
        /// <value>
        /// The page margin.
        /// </value>
        public Thickness PageMargin { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether [collate].
        /// </summary>
        /// <value>
        /// <c>true</c> if [collate]; otherwise, <c>false</c>.
        /// </value>
        public bool Collate { get; protected set; }

        /// <summary>
        /// Gets the copies.
        /// </summary>
        /// <value>
        /// The copies.
        /// </value>
        public int Copies { get; protected set; }

        /// <summary>
        /// Executes the specified plugin.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <returns></returns>
        public virtual bool Execute(PrintDialogPlugin plugin)
        {
            // Returns false only when there is no plugin or no writer; exceptions from building or
            // submitting the pages reach the caller.
            bool success;
            // start the printing process
            if (plugin != null && XdocWriter != null)
            {
                try
                {
                    // WriteAsync returns before printing finishes, so true only means the job was
                    // submitted; progress and completion are reported through the writer's events,
                    // not through this return value.
                    XdocWriter.WriteAsync(plugin.OnPrint(PageSize, PageMargin), PrintTicket, plugin);
                    success = true;
                }
                catch(Exception)
                {
                    throw;
                }
            }
            else
            {
                return false;
            }

            return success;
        }
    }
}
