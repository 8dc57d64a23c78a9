/*
 * Runs a step-by-step report wizard. The first step picks a document template, which a worker
 * thread then opens hidden in an office suite over UNO, and each placeholder field in it becomes
 * its own step. A PluginStack holds the steps in display order, and _pluginsMap finds the same
 * step objects by name; both are filled while the template is parsed and read again when the
 * report is generated. Next first hands over from the template step to LoadEditor and
 * ParsePlaceHolders, which rebuild the stack through the dispatcher. Accept walks the document's
 * fields again, lets each mapped step write its content, saves the result beside the subject's
 * file and opens it.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ReportWizardDialog.xaml
    /// </summary>
    public partial class ReportWizardDialog : UserControl, DialogControls.INavigationDialog
    {
        /// <summary>
        /// Steps in display order, taken from the pluginStack resource in the constructor. Its
        /// CurrentPlugin decides which step the content area shows.
        /// </summary>
        private ReportControls.PluginStack _plugins;
        /// <summary>
        /// Profile settings handed to each section step that the factory or the title step creates.
        /// </summary>
        private readonly IReadOnlyConfig _config;
        private readonly InformationTypes _infoTypes;
        /// <summary>
        /// Finds steps by key: report.templates, report.title, report.finish and each parsed
        /// placeholder's full name. Add throws on a key that is already present, and clearing
        /// _plugins leaves this map as it is.
        /// </summary>
        private Dictionary<string, ReportControls.ReportSectionPluginBase> _pluginsMap = new Dictionary<string, ReportControls.ReportSectionPluginBase>();

        /// <summary>
        /// Reads config and information types from the current profile, builds the UI, puts the
        /// template picker in as the only step and registers cleanup of the office session for when
        /// the control unloads.
        /// </summary>
        public ReportWizardDialog(Prinonia.Core.UserProfileManager profileManager)
        {
            _config = profileManager.CurrentProfile.Config;
            _infoTypes = new InformationTypes(profileManager.CurrentProfile);

            InitializeComponent();

            // At run time each part's style is looked up by resource key; a key that isn't found
            // gives a null style. In the designer this block is skipped.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                dialogBorder.Style = dialogBorder.TryFindResource("Dialog_DarkBackgroundShader") as Style;
                dialogOuterBorder.Style = dialogOuterBorder.TryFindResource("Dialog_OuterBorder") as Style;
                dialogInnerBorder.Style = dialogInnerBorder.TryFindResource("Dialog_GrayBorder") as Style;
                headerBackground.Style = headerBackground.TryFindResource("Dialog_HeaderBackground") as Style;
                lblHeaderTitle.Style = lblHeaderTitle.TryFindResource("PageHeaderLabelStyle") as Style;
                whiteBackgroundRect.Style = whiteBackgroundRect.TryFindResource("Dialog_WhiteContentBackground") as Style;

                btnAccept.Style = btnAccept.TryFindResource("ImageButton") as Style;
                btnAcceptImg.Style = btnAcceptImg.TryFindResource("ImageButtonImage") as Style;
                btnCancel.Style = btnCancel.TryFindResource("ImageButton") as Style;
                btnCancelImg.Style = btnCancelImg.TryFindResource("ImageButtonImage") as Style;

                btnPreviousPlugin.Style = btnPreviousPlugin.TryFindResource("ImageButton") as Style;
                btnNextPlugin.Style = btnNextPlugin.TryFindResource("ImageButton") as Style;

            }

            var templatesPlugin = new ReportControls.ReportTemplatesSectionPlugin(profileManager);

            _plugins = this.TryFindResource("pluginStack") as ReportControls.PluginStack;
            // The handler is attached before CurrentPlugin is set below, so that first assignment
            // already fills the content area through SetCurrentPlugin.
            _plugins.CurrentPluginChanged += _plugins_CurrentPluginChanged;
            _plugins.Add(new ReportControls.PluginStackItem(templatesPlugin));
            // Kept in the map as well as the stack under report.templates; btnNext_Click reaches
            // it through the stack's current item instead.
            _pluginsMap.Add("report.templates", templatesPlugin);
            // The first step is shown at once; Next reads it as the current step.
            _plugins.CurrentPlugin = _plugins[0];

            Header = i18n.I18n.tr("cpsproi18n_reporting_dialog_title");
            // Enables forward navigation while only the template step exists; btnNext_Click moves
            // on from that step by loading the template rather than by paging.
            _plugins.HasNext = true;

            // Once the control unloads, the office document session is closed and the reference
            // dropped, so a later generate or parse finds no context and does nothing.
            this.Unloaded += (a, b) =>
            {
                if (_ooContext != null)
                {
                    _ooContext.Close();
                }
                _ooContext = null;
            };
        }

        /// <summary>
        /// Fires whenever the stack's current step changes, whether through paging or through a
        /// click on a step bar, and swaps the shown step.
        /// </summary>
        private void _plugins_CurrentPluginChanged(object sender, EventArgs e)
        {
            var ps = sender as ReportControls.PluginStack;

            SetCurrentPlugin(ps.CurrentPlugin);
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Dependency property that defaults to false; btnNext_Click sets it to false once the
        /// template step agrees to be left.
        /// </summary>
        public bool HasAnotherStep
        {
            get { return (bool)GetValue(HasAnotherStepProperty); }
            set { SetValue(HasAnotherStepProperty, value); }
        }

        /// <summary>
        /// Accept Button
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            GenerateReport();
            NavigationManager.Navigate();
            RaiseCompleteAcceptEvent();
        }

        /// <summary>
        /// Leaves without generating anything. The office session stays open until the Unloaded
        /// handler closes it.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            RaiseCompleteCancelEvent();
        }

        /// <summary>
        /// Backs the Header property; the default is an empty string until the constructor sets the
        /// translated title.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header",
            typeof(string),
            typeof(ReportWizardDialog),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None)
            );

        public static readonly DependencyProperty HasAnotherStepProperty = DependencyProperty.Register(
           "HasAnotherStep",
           typeof(bool),
           typeof(ReportWizardDialog),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None)
       );

        /// <summary>
        /// Bubbling routed event raised after Accept, so a container higher in the element tree can
        /// react to a finished report.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { this.AddHandler(CompleteAcceptEvent, value); }
            remove { this.RemoveHandler(CompleteAcceptEvent, value); }
        }

        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ReportWizardDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
            "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReportWizardDialog));

        /// <summary>
        /// Bubbling routed event raised after Cancel, matching CompleteAccept.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { this.AddHandler(CompleteCancelEvent, value); }
            remove { this.RemoveHandler(CompleteCancelEvent, value); }
        }

        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ReportWizardDialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReportWizardDialog));

        #region Paging

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            _plugins.Previous();
        }

        /// <summary>
        /// _templateFilename works as the switch for this button. While it is null, Next asks the
        /// template step whether it may be left and, if a template is selected, starts loading it.
        /// Once it is set, Next just pages forward. Nothing in this class sets it back to null, so
        /// a later Next never reloads.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_templateFilename == null)
            {

                var plugin = _plugins.CurrentPlugin.Plugin as ReportControls.ReportTemplatesSectionPlugin;
                // The cast assumes the current item is the template step, which holds while
                // _templateFilename is null because it is then the only step. If
                // NotifyNavigateAway returns false, nothing changes and the user stays on this
                // step.
                if (plugin.NotifyNavigateAway())
                {
                    HasAnotherStep = false;

                    if (plugin.SelectedTemplate != null)
                    {
                        _templateFilename = plugin.SelectedTemplate.FileName;
                        // Loading runs on a thread-pool thread, which leaves the UI responsive
                        // while the office suite starts; LoadEditor touches UI state only through
                        // the dispatcher.
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(LoadEditor), _templateFilename);
                    }
                }
            }
            else
            {
                _plugins.Next();
            }
        }
        #endregion

        /// <summary>
        /// Called from LoadEditor on the worker thread. It replaces every step with a title step,
        /// then one step per placeholder field that has a usable name, then the finish step. Each
        /// stack or map change is marshalled to the UI thread with Dispatcher.Invoke; the UNO field
        /// walk stays on the worker thread. Without a context it does nothing, and the template
        /// step remains.
        /// </summary>
        private void ParsePlaceHolders()
        {
            List<string> _found = new List<string>();
            if (_ooContext != null)
            {
                // Clearing the stack drops the template step from view. Its report.templates entry
                // stays in _pluginsMap.
                Dispatcher.Invoke(() =>
                {
                    _plugins.Clear();
                    var tl = new ReportControls.ReportTitleSectionPlugin()
                    {
                        InfoTypes = _infoTypes,
                        Config = _config
                    };
                    _plugins.Add(new ReportControls.PluginStackItem(tl));
                    _pluginsMap.Add("report.title", tl);
                    // The template's steps start with the title step.
                    _plugins.CurrentPlugin = _plugins[0];
                });

                // Walks every text field in the loaded document. Only JumpEdit fields, the
                // placeholders, are turned into steps; other field kinds are passed over.
                unoidl.com.sun.star.container.XEnumerationAccess fieldsAccess = (_ooContext.Document as unoidl.com.sun.star.text.XTextFieldsSupplier).getTextFields();
                unoidl.com.sun.star.beans.XPropertySet xPropertySet = null;
                unoidl.com.sun.star.container.XEnumeration fieldsEnum = fieldsAccess.createEnumeration();
                while (fieldsEnum.hasMoreElements())
                {
                    uno.Any xAnyField = fieldsEnum.nextElement();
                    object objField = xAnyField.Value;
                    unoidl.com.sun.star.lang.XServiceInfo xSIField = xAnyField.Value as unoidl.com.sun.star.lang.XServiceInfo;
                    xPropertySet = xAnyField.Value as unoidl.com.sun.star.beans.XPropertySet;
                    if (xSIField.supportsService("com.sun.star.text.textfield.JumpEdit"))
                    {
                        // PlaceHolder holds the section name, and Hint becomes the user
                        // description shown above the step.
                        var fieldName = (string)xPropertySet.getPropertyValue("PlaceHolder").Value;
                        var fieldDescription = (string)xPropertySet.getPropertyValue("Hint").Value;
                        // Only names with a dot after the first character count. For
                        // "report.notes.text" the split at the last dot gives section type
                        // "report.notes"; "summary" (no dot, -1) and ".x" (dot at 0) are skipped.
                        if (fieldName.LastIndexOf('.') > 0)
                        {
                            var fullname = fieldName.Substring(0, fieldName.LastIndexOf('.'));
                            var field = fieldName.Substring(fieldName.LastIndexOf('.') + 1);
                            // Any exception inside the UI-thread block is returned instead of
                            // thrown, so one bad field does not stop the enumeration; the failing
                            // name is recorded in _found.
                            System.Exception ex = Dispatcher.Invoke(() =>
                              {
                                  try
                                  {
                                      ReportControls.ReportSectionPluginBase plugin = null;
                                      // A factory exception becomes an error-wrapper step that
                                      // carries the message, so the wizard still shows a step for
                                      // the field instead of losing it.
                                      try
                                      {
                                          plugin = ReportControls.ReportSectionFactory.CreateSectionPlugin(fullname, _config, _infoTypes);
                                      }
                                      catch (Exception e)
                                      {
                                          plugin = new ReportControls.ReportSectionPluginErrorWrapper();
                                          (plugin as ReportControls.ReportSectionPluginErrorWrapper).SetErrorInformation(fullname, fullname, e.Message);
                                      }

                                      // The factory may also return null for an unknown section
                                      // type; that case gets an error-wrapper step too.
                                      if (plugin == null)
                                      {
                                          plugin = new ReportControls.ReportSectionPluginErrorWrapper();
                                          (plugin as ReportControls.ReportSectionPluginErrorWrapper).SetErrorInformation(fullname, fullname, "No valid plugins matched this section type.");
                                      }

                                      if (plugin != null)
                                      {
                                          plugin.SetUserDescription(fieldDescription);
                                          _plugins.Add(new ReportControls.PluginStackItem(plugin));
                                          // Keyed by the full placeholder name, not the section
                                          // type, so GenerateReport can look the step up from the
                                          // same field later. A second field with the same
                                          // placeholder name makes Add throw; the step has already
                                          // been added to the stack by then.
                                          _pluginsMap.Add(fieldName, plugin);
                                      }
                                  }
                                  catch (Exception e)
                                  {
                                      return e;
                                  }
                                  return null;
                              });

                            if (ex != null)
                            {
                                _found.Add(fieldName);
                            }
                        }
                    }
                }

                // The finish step goes in last and gets a reference back to this dialog, so it is
                // always the final page after all placeholder steps.
                Dispatcher.Invoke(() =>
                   {
                       var fin = new ReportControls.ReportFinishSectionPlugin();
                       fin.WizardDialog = this;
                       _plugins.Add(new ReportControls.PluginStackItem(fin));
                       _pluginsMap.Add("report.finish", fin);
                   });
            }
        }

        /// <summary>
        /// Created on the worker thread in LoadEditor, then read on the UI thread by GenerateReport
        /// and the Unloaded handler. Null means no document is available.
        /// </summary>
        private Reporting.OpenOfficeContext _ooContext;
        /// <summary>
        /// Path of the chosen template. Once it is set, btnNext_Click pages instead of loading.
        /// </summary>
        private string _templateFilename;

        /// <summary>
        /// Thread-pool callback that receives the template path as its state object. It starts a
        /// UNO session, loads the template without showing it and then builds the steps from its
        /// placeholders.
        /// </summary>
        private void LoadEditor(object templateFileObj)
        {
            var templateFile = (string)templateFileObj;
            try
            {
                // Connects to an office process through UNO; each later call in this method
                // depends on this context.
                var localContext = uno.util.Bootstrap.bootstrap();
                _ooContext = new Reporting.OpenOfficeContext(localContext);
                unoidl.com.sun.star.awt.XToolkit toolkit = (unoidl.com.sun.star.awt.XToolkit)_ooContext.Factory.createInstanceWithContext(
                    "com.sun.star.awt.Toolkit", _ooContext.Context);
                _ooContext.Desktop = (unoidl.com.sun.star.frame.XDesktop)_ooContext.Factory.createInstanceWithContext(
                    "com.sun.star.frame.Desktop", _ooContext.Context);
                // AsTemplate opens the file as a new untitled document based on the template, so
                // the template file itself is not edited. Hidden keeps the office window from
                // appearing.
                unoidl.com.sun.star.beans.PropertyValue[] loadProps = new unoidl.com.sun.star.beans.PropertyValue[4];
                loadProps[0] = new unoidl.com.sun.star.beans.PropertyValue();
                loadProps[0].Name = "AsTemplate";
                loadProps[0].Value = new uno.Any(true);
                loadProps[1] = new unoidl.com.sun.star.beans.PropertyValue();
                loadProps[1].Name = "Hidden";
                loadProps[1].Value = new uno.Any(true);
                loadProps[2] = new unoidl.com.sun.star.beans.PropertyValue();
                loadProps[2].Name = "SuggestedSaveAsDir";
                // Suggests the active subject's root directory as the save location. This needs an
                // active subject, and an exception here goes to the catch below.
                loadProps[2].Value = new uno.Any(Providers.SubjectProvider.ActiveSubject.Subject.RootDirectoryPath);
                loadProps[3] = new unoidl.com.sun.star.beans.PropertyValue();
                loadProps[3].Name = "SuggestedSaveAsName";
                loadProps[3].Value = new uno.Any("My Report.odt");

                var path = "file:///" + templateFile.Replace(@"\", "/");
                unoidl.com.sun.star.frame.XComponentLoader componentLoader = (_ooContext.Desktop as unoidl.com.sun.star.frame.XComponentLoader);
                _ooContext.Document = (unoidl.com.sun.star.text.XTextDocument)componentLoader.loadComponentFromURL(
                    path, "odk_officedev_desk", 4, loadProps);

                // The controller, frame and window are stored on the context alongside the
                // document.
                var xController = ((unoidl.com.sun.star.frame.XModel)_ooContext.Document).getCurrentController();
                _ooContext.Frame = xController.getFrame();
                _ooContext.Window = _ooContext.Frame.getContainerWindow();

                var a = (_ooContext.Document as unoidl.com.sun.star.beans.XPropertySet).getPropertySetInfo().getProperties();

                // Runs only after the document has loaded; any exception from parsing is also
                // caught below.
                ParsePlaceHolders();
            }
            catch (Exception ex)
            {
                // Any failure shows a translated error and drops the session. The wizard stays on
                // its current steps, and the template name stays set.
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_reporting_dialog_error_starting_openoffice"), i18n.I18n.tr("cpsproi18n_reporting_dialog_error_starting_openoffice_title"));
                // Close may throw, or _ooContext may still be null if the failure came before it
                // was created; the empty catch absorbs both so the error path can finish.
                try
                {
                    _ooContext.Close();
                }
                catch { }
                _ooContext = null;
            }
        }

        /// <summary>
        /// Shows the given stack item in the content host, or empties the title and description
        /// when the item or its step is null.
        /// </summary>
        private void SetCurrentPlugin(ReportControls.PluginStackItem pluginItem)
        {
            currentPlugin.Children.Clear();
            ReportControls.ReportSectionPluginBase plugin = null;
            if (pluginItem != null)
            {
                plugin = pluginItem.Plugin;
            }
            if (plugin != null)
            {
                currentPlugin.Children.Add(plugin);
                currentPluginTitle.Content = plugin.Title;
                currentPluginDescription.Text = plugin.UserDescription;
                // A blank user description collapses the panel so it takes no space. With no step,
                // Hidden is used below, which keeps the panel's layout space.
                userDescription.Visibility = string.IsNullOrWhiteSpace(plugin.UserDescription) ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                currentPluginTitle.Content = "";
                currentPluginDescription.Text = "";
                userDescription.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The step bar's Grid carries its PluginStackItem in Tag. Setting CurrentPlugin raises
        /// CurrentPluginChanged, which redraws the content. A sender that is not a Grid is ignored.
        /// </summary>
        private void PluginStackItem_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var bar = sender as Grid;
            if (bar != null)
            {
                _plugins.CurrentPlugin = bar.Tag as ReportControls.PluginStackItem;
            }
        }

        /// <summary>
        /// Fills the loaded document and saves a copy. It sets the document properties from the
        /// title step, walks the placeholder fields in the same way as ParsePlaceHolders, and lets
        /// each step keyed by the field's full name write its content into that field. The copy
        /// goes to a reports folder beside the subject's file, and the saved file is then opened.
        /// Without a context nothing is saved or opened.
        /// </summary>
        private void GenerateReport()
        {
            unoidl.com.sun.star.text.XTextField xTextField = null;
            string filename = null;
            try
            {
                if (_ooContext != null)
                {
                    // The dictionary indexer throws when report.title is missing; the outer catch
                    // logs that and shows the generating error.
                    var plugin = this._pluginsMap["report.title"] as ReportControls.ReportTitleSectionPlugin;
                    if (plugin != null)
                    {
                        unoidl.com.sun.star.document.XDocumentProperties xDocProps = (_ooContext.Document as unoidl.com.sun.star.document.XDocumentPropertiesSupplier).getDocumentProperties();
                        xDocProps.Title = plugin.ReportTitle;
                        xDocProps.Subject = Providers.SubjectProvider.ActiveSubject.Subject.Id;
                        xDocProps.Generator = "CPSpro Fusion Report Wizard v1.0";
                        xDocProps.Description = plugin.ReportDescription;
                        xDocProps.Author = plugin.ReportAuthor;
                        xDocProps.Keywords = new string[] { "CPSpro", "Fusion", "Polygraph Report", Providers.SubjectProvider.ActiveSubject.Subject.Id };
                    }

                    // Enumerates the fields again rather than caching them during parsing, so the
                    // field objects passed to GenerateContent are the document's current ones.
                    unoidl.com.sun.star.container.XEnumerationAccess fieldsAccess = (_ooContext.Document as unoidl.com.sun.star.text.XTextFieldsSupplier).getTextFields();
                    unoidl.com.sun.star.beans.XPropertySet xPropertySet = null;
                    unoidl.com.sun.star.container.XEnumeration fieldsEnum = fieldsAccess.createEnumeration();
                    while (fieldsEnum.hasMoreElements())
                    {
                        uno.Any xAnyField = fieldsEnum.nextElement();
                        xTextField = xAnyField.Value as unoidl.com.sun.star.text.XTextField;
                        unoidl.com.sun.star.lang.XServiceInfo xSIField = xAnyField.Value as unoidl.com.sun.star.lang.XServiceInfo;
                        xPropertySet = xAnyField.Value as unoidl.com.sun.star.beans.XPropertySet;
                        if (xSIField.supportsService("com.sun.star.text.textfield.JumpEdit"))
                        {
                            var fieldName = (string)xPropertySet.getPropertyValue("PlaceHolder").Value;
                            var fieldDescription = (string)xPropertySet.getPropertyValue("Hint").Value;
                            if (fieldName.LastIndexOf('.') > 0)
                            {
                                var fullname = fieldName.Substring(0, fieldName.LastIndexOf('.'));
                                var field = fieldName.Substring(fieldName.LastIndexOf('.') + 1);

                                // GenerateContent runs on the UI thread: directly when already on
                                // it, as from the Accept click, otherwise through
                                // Dispatcher.Invoke. A failing section is logged, and the other
                                // sections still run.
                                if (Dispatcher.CheckAccess())
                                {
                                    var sectionPlugin = _pluginsMap[fieldName];
                                    if (sectionPlugin != null)
                                    {
                                        try
                                        {
                                            sectionPlugin.GenerateContent(_ooContext, xTextField);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.LogError("Report Section Error For " + fieldName, e);
                                        }
                                    }
                                }
                                else
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        var sectionPlugin = _pluginsMap[fieldName];
                                        if (sectionPlugin != null)
                                        {
                                            try
                                            {
                                                sectionPlugin.GenerateContent(_ooContext, xTextField);
                                            }
                                            catch (Exception e)
                                            {
                                                Log.LogError("Report Section Error For " + fieldName, e);
                                            }
                                        }
                                    });
                                }
                            }
                        }
                    }
                    // Reports go into a reports subfolder of the directory that holds the
                    // subject's CPSpro2010 file, which is created when it doesn't exist.
                    var fromDir = System.IO.Path.GetDirectoryName(Providers.SubjectProvider.ActiveSubject.Subject.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010));
                    fromDir = System.IO.Path.Combine(fromDir, "reports");
                    if (!System.IO.Directory.Exists(fromDir))
                    {
                        System.IO.Directory.CreateDirectory(fromDir);
                    }
                    // The file name is the report title plus .odt; for a title "Case 12" the
                    // result is <dir>\reports\Case 12.odt.
                    var toFile = fromDir + @"\" + plugin.ReportTitle + ".odt";
                    var uri = "file:///" + toFile.Replace(@"\", "/");
                    unoidl.com.sun.star.beans.PropertyValue[] saveProps = new unoidl.com.sun.star.beans.PropertyValue[1];
                    saveProps[0] = new unoidl.com.sun.star.beans.PropertyValue();
                    saveProps[0].Name = "FilterName";
                    // writer8 is the ODF text filter. storeToURL writes a copy and leaves the
                    // loaded document open.
                    saveProps[0].Value = new uno.Any("writer8");
                    (_ooContext.Document as unoidl.com.sun.star.frame.XStorable).storeToURL(uri, saveProps);
                    // Whether the file exists on disk after the store decides whether the report
                    // is opened at all.
                    if (System.IO.File.Exists(toFile))
                    {
                        filename = toFile;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Error Generating Report", ex);
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_reporting_dialog_error_generating_report"), i18n.I18n.tr("cpsproi18n_reporting_dialog_error_general_title"));
            }
            if (filename != null)
            {
                try
                {
                    var wordProcessor = (string)Providers.ActiveConfigProvider.Instance.GetValue("reporting.wordprocessor");
                    // A blank setting, or one equal to the translation of the empty key, opens the
                    // file with its shell-associated program. Any other value is run as an
                    // executable with the path in quotes.
                    if(string.IsNullOrWhiteSpace(wordProcessor) || string.Equals(wordProcessor, CPSProUI.i18n.I18n.tr(""), StringComparison.InvariantCultureIgnoreCase))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(wordProcessor, string.Format("\"{0}\"", filename));
                    }
                }
                catch (Exception ex)
                {
                    // A failure while launching is logged and shown, but the saved report stays on
                    // disk.
                    Log.LogError("Error Displaying Generated Report", ex);
                    NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_reporting_dialog_error_displaying_report"), i18n.I18n.tr("cpsproi18n_reporting_dialog_error_general_title"));
                }
            }
        }

        /// <summary>
        /// Returns the title entered in the title step. It returns "unnamed" when that step is
        /// missing, because the indexer throws and the empty catch swallows it, or when the entry
        /// is not a title step.
        /// </summary>
        public string GetReportTitle()
        {
            try
            {
                var plugin = this._pluginsMap["report.title"] as ReportControls.ReportTitleSectionPlugin;
                if (plugin != null)
                {
                    return plugin.ReportTitle;
                }
            }
            catch { }
            return "unnamed";
        }

        /// <summary>
        /// Has an empty body; the office session is closed by the Unloaded handler set up in the
        /// constructor.
        /// </summary>
        public void Destroy()
        {

        }
    }
}
