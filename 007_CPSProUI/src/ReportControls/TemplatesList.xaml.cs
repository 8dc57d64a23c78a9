/*
 * Lists the template files found in a folder and reports the user's choice. Setting
 * TemplatesFolder, or calling RefreshTemplates, clears Templates and refills it with one
 * TemplateListItem per top-level file matching Extension. Setting SelectedTemplate raises the
 * bubbling TemplateItemSelected routed event with the new item as its source; this is how the
 * template section learns of selections. Templates is replaced per instance in the constructor.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.i18n;
using Microsoft.Win32;


namespace CPSProUI.ReportControls
{
    public partial class TemplatesList : UserControl
    {
        #region Constructor

        public TemplatesList()
        {
            // The collection is assigned before InitializeComponent, so it exists before the XAML
            // content is loaded.
            this.Templates = new ObservableCollection<TemplateListItem>();
            InitializeComponent();

            this.Templates.Add(new TemplateListItem("Test Item", DateTime.Now));
        }

        #endregion

        #region Templates DependencyProperty

        /// <summary>
        /// The metadata default collection is created once; each TemplatesList therefore assigns
        /// its own collection in the constructor so instances do not share items.
        /// </summary>
        public static readonly DependencyProperty TemplatesProperty = DependencyProperty.Register("Templates",
            typeof(ObservableCollection<TemplateListItem>),
            typeof(TemplatesList),
			new FrameworkPropertyMetadata(new ObservableCollection<TemplateListItem>()));

        public ObservableCollection<TemplateListItem> Templates
        {
            get { return (ObservableCollection<TemplateListItem>)GetValue(TemplatesProperty); }
            set { SetValue(TemplatesProperty, value); }
        }

        #endregion

        #region TemplatesFolder Dependency Property

        /// <summary>
        /// Identifies the TemplatesFolder dependency property.
        /// </summary>
        public static readonly DependencyProperty TemplatesFolderProperty = DependencyProperty.Register("TemplatesFolder",
                        typeof(string),
                        typeof(TemplatesList),
                        new FrameworkPropertyMetadata(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                        FrameworkPropertyMetadataOptions.None,
                                                        new PropertyChangedCallback(TemplatesFolderPropertyChanged)));

        public string TemplatesFolder
        {
            get { return (string)GetValue(TemplatesFolderProperty); }
            set { SetValue(TemplatesFolderProperty, value); }
        }

        /// <summary>
        /// Runs only when the folder value actually changes, so assigning the same folder again
        /// doesn't rescan; RefreshTemplates does. The default Personal folder never triggers a scan
        /// on its own.
        /// </summary>
        private static void TemplatesFolderPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
        {
            var templatesList = o as TemplatesList;

            if (templatesList != null)
			{
				templatesList.Templates.Clear();

				var templatesPath = (string)dpcea.NewValue;
				// A blank or nonexistent folder leaves the list empty instead of reaching
				// Directory.GetFiles.
				if (!String.IsNullOrWhiteSpace(templatesPath) && Directory.Exists(templatesPath))
				{
                    // Extension is a search pattern such as "*.ott". With a three-character
                    // extension, Directory.GetFiles also matches longer extensions such as
                    // ".ottx". Only the top folder is searched.
                    var filePaths = Directory.GetFiles(templatesPath, templatesList.Extension, SearchOption.TopDirectoryOnly);
                    foreach (var fileName in filePaths)
					{
						// GetFiles returns paths prefixed with the folder, so each item keeps a
						// full path together with its local last write time.
						var dt = File.GetLastWriteTime(fileName);
						var item = new TemplateListItem(fileName, dt);

						templatesList.Templates.Add(item);
					}
				}
			}
        }

        #endregion

        #region SelectedTemplate DependencyProperty

        public static readonly DependencyProperty SelectedTemplateProperty = DependencyProperty.Register("SelectedTemplate",
                        typeof(TemplateListItem),
                        typeof(TemplatesList),
                        new FrameworkPropertyMetadata(null, 
                                                        FrameworkPropertyMetadataOptions.None,
                                                        new PropertyChangedCallback(SelectedTemplatePropertyChanged)));


        public TemplateListItem SelectedTemplate
        {
            get { return (TemplateListItem)GetValue(SelectedTemplateProperty); }
            set { SetValue(SelectedTemplateProperty, value); }
        }

        /// <summary>
        /// Fires on every change of SelectedTemplate, including one that clears the selection.
        /// </summary>
        private static void SelectedTemplatePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
        {
            var templatesList = o as TemplatesList;

            if (templatesList != null)
            {
                templatesList.RaiseTemplateItemSelectedEvent(dpcea.NewValue as TemplateListItem);
            }
        }

        #endregion

        #region TemplateItemSelected Event

        /// <summary>
        /// The event bubbles, so the enclosing section can subscribe to it on this control.
        /// </summary>
        public static readonly RoutedEvent TemplateItemSelectedEvent = EventManager.RegisterRoutedEvent("SelectedTemplateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplatesList));

        public event RoutedEventHandler TemplateItemSelected
		{
			add { AddHandler(TemplateItemSelectedEvent, value); }
			remove { RemoveHandler(TemplateItemSelectedEvent, value); }
		}

		private void RaiseTemplateItemSelectedEvent(TemplateListItem templateItem)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(TemplateItemSelectedEvent);
			// The item itself is the event source, so handlers read the choice from the event args
			// rather than from the list.
			newEventArgs.Source = templateItem;
            RaiseEvent(newEventArgs);
		}
        #endregion

        #region RefreshTemplates method

        /// <summary>
        /// Performs the same scan as the folder callback, but on demand, for example after a new
        /// template has been saved. SelectedTemplate is not changed and can still point at an item
        /// object from before the rescan.
        /// </summary>
        public void RefreshTemplates()
        {
            Templates.Clear();

            if (!String.IsNullOrWhiteSpace(TemplatesFolder) && Directory.Exists(TemplatesFolder))
            {
                var filePaths = Directory.GetFiles(TemplatesFolder, Extension, SearchOption.TopDirectoryOnly);
                foreach (var fileName in filePaths)
                {
                    var dt = File.GetLastWriteTime(fileName);
                    var item = new TemplateListItem(fileName, dt);

                    Templates.Add(item);
                }
            }
        }

        #endregion

        #region Title Property

        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
                        typeof(string),
                        typeof(TemplatesList),
                        new UIPropertyMetadata(I18n.tr("cpsproi18n_report_templateslist_title")));

        /// <summary>
        /// The default title is translated once, when the property is registered, in the language
        /// active at that moment.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Extension Property

        public static readonly DependencyProperty ExtensionProperty = DependencyProperty.Register("Extension",
                        typeof(string),
                        typeof(TemplatesList),
                        new UIPropertyMetadata("*.ott"));

        /// <summary>
        /// This is a file search pattern, not a bare extension. A change takes effect on the next
        /// scan, because no callback rescans when it changes.
        /// </summary>
        public string Extension
        {
            get { return (string)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }
        #endregion
    }
}
