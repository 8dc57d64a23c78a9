/*
 * Groups several print dialog plugins behind a single PrintDialogPlugin so that they print as one
 * job. OnPrint collects each plugin's paginator, splitting any MultiplePaginatorContainer into its
 * parts, and wraps them all in one new MultiplePaginatorContainer. Cancel, error and completion
 * are forwarded to each plugin in the order they were added. All grouped plugins must share one
 * settings filename and preference key, which the container adopts; once emptied, it returns to
 * "printing" and "general-print-settings.xml".
 */
namespace CPSProUI.PrintControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using CPSProUI.i18n;

    public class MultiplePrintDialogPluginContainer : PrintDialogPlugin, IEnumerable<PrintDialogPlugin>
    {
        private List<PrintDialogPlugin> _plugins = new List<PrintDialogPlugin>();

        public MultiplePrintDialogPluginContainer()
        {
            this.Header = String.Empty;
            this.InterstitialMessage = String.Empty;
            this.PreferenceKey = "printing";
            this.SettingsFilename = "general-print-settings.xml";
        }

        public void AddPlugin(PrintDialogPlugin plugin)
        {
            if (_plugins.Count > 0)
            {
                // Both checks compare against the first plugin, ignoring case, and throw before
                // anything is added, so the shared settings stay consistent.
                if (String.Compare(plugin.SettingsFilename, _plugins[0].SettingsFilename, true) != 0)
                {
                    throw new Exception("Invalid plugin was added to the container. Each plugin added to the same container must have the same settings filename, and the same preference key");
                }

                if (String.Compare(plugin.PreferenceKey, _plugins[0].PreferenceKey, true) != 0)
                {
                    throw new Exception("Invalid plugin was added to the container. Each plugin added to the same container must have the same settings filename, and the same preference key");
                }
            }

            // A plugin that is already present is ignored, so adding it twice does not make it
            // print twice.
            if (!_plugins.Contains(plugin))
            {
                _plugins.Add(plugin);

                this.PreferenceKey = plugin.PreferenceKey;
                this.SettingsFilename = plugin.SettingsFilename;
            }
        }


        public void RemovePlugin(PrintDialogPlugin plugin)
        {
            if (_plugins.Contains(plugin))
            {
                _plugins.Remove(plugin);

                // The default settings return only when the last plugin is removed; otherwise the
                // container keeps the values taken from the last plugin added.
                if (_plugins.Count == 0)
                {
                    //reset the settings file and preferences information
                    this.PreferenceKey = "printing";
                    this.SettingsFilename = "general-print-settings.xml";
                }
            }
        }

        public void Clear()
        {
            _plugins.Clear();

            this.PreferenceKey = "printing";
            this.SettingsFilename = "general-print-settings.xml";
        }

        public int Count
        {
            get
            {
                return _plugins.Count;
            }
        }

        public void SetHeader(string header)
        {
            this.Header = header;
        }

        public void SetInterstitialMessage(string message)
        {
            this.InterstitialMessage = message;
        }

        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            List<DocumentPaginator> paginators = new List<DocumentPaginator>();
            for (int i = 0; i < _plugins.Count; i++)
            {
                PrintDialogPlugin plugin = _plugins[i];
                // A plugin that throws is logged and reported in an error dialog, then skipped, so
                // the other plugins still print.
                try
                {
                    DocumentPaginator result = plugin.OnPrint(pageSize, pageMargin);
                    MultiplePaginatorContainer mpc = result as MultiplePaginatorContainer;

                    if (mpc != null)
                    {
                        // Nested containers are flattened, so the result holds only the individual
                        // paginators.
                        foreach (DocumentPaginator paginator in mpc)
                        {
                            paginators.Add(paginator);
                        }
                    }
                    else
                    {
                        paginators.Add(result);
                    }

                }
                catch (Exception ex)
                {
                    Log.LogError(String.Empty, ex);
                    NavigationManager.ShowError(String.Format(I18n.tr("cpsproi18n_print_multichart_dialog_error_printing"), plugin.Name), I18n.tr("cpsproi18n_general_printing_error_title"));
                }
            }


            // If every plugin fails, this container is empty.
            return new MultiplePaginatorContainer(paginators, pageSize, pageMargin);
        }

        public override void OnCancel()
        {
            for (int i = 0; i < _plugins.Count; i++)
            {
                _plugins[i].OnCancel();
            }
        }

        public override void OnError(Exception reason)
        {
            for (int i = 0; i < _plugins.Count; i++)
            {
                _plugins[i].OnError(reason);
            }
        }

        public override void OnComplete()
        {
            for (int i = 0; i < _plugins.Count; i++)
            {
                _plugins[i].OnComplete();
            }
        }

        public override FrameworkElement GetAdvancedOptions()
        {
            // The group has no advanced options panel of its own.
            return null;
        }

        public IEnumerator<PrintDialogPlugin> GetEnumerator()
        {
            return _plugins.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return _plugins.GetEnumerator();
        }
    }
}
