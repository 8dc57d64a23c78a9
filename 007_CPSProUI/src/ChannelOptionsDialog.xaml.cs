/*
 * Lets the user edit channel settings held in the active configuration. On load it finds the first
 * "channels" node among the config root's children, records each value node's current value, and
 * hands the node to the channel options control. Accept shows a saved toast, waits briefly, saves
 * the whole configuration, raises CompleteAccept and navigates. Cancel writes the recorded values
 * back before raising CompleteCancel and navigating.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Controls;
using Prinonia.Core.Config;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ChannelOptionsDialog.xaml
    /// </summary>
    public partial class ChannelOptionsDialog : UserControl, DialogControls.INavigationDialog
    {
        /// <summary>
        /// Header text defaults to "CHANNEL OPTIONS" until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ChannelOptionsDialog), new FrameworkPropertyMetadata("CHANNEL OPTIONS", FrameworkPropertyMetadataOptions.None));

        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChannelOptionsDialog));
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChannelOptionsDialog));

        // The channel values as the dialog found them, written back on cancel.
        private readonly Dictionary<IConfigNode, object> m_loadedValues = new Dictionary<IConfigNode, object>();

        public ChannelOptionsDialog()
        {
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Retrieve our current target profile parameters from our config provider and pass it down to our child stack
            ActiveConfigProvider profileProvider = ActiveConfigProvider.Instance;

            // If the root has no children, nothing is recorded and the child control gets no node,
            // so cancel restores nothing.
            var childConfigNodes = profileProvider.GetChildren();
            if (childConfigNodes != null)
            {
                foreach (var configNode in childConfigNodes)
                {
                    if (configNode.Name == "channels")
                    {
                        foreach (var valueNode in configNode.GetNodes())
                            m_loadedValues.TryAdd(valueNode, valueNode.Value);
                        // The loop stops at the first "channels" node; later nodes with that name
                        // are ignored.
                        this.theChannelOptionsControl.Node = configNode;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Forwards teardown to the child control and logs, rather than rethrows, any exception.
        /// </summary>
        public void Destroy()
        {
            try
            {
                this.theChannelOptionsControl.Destroy();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Dialog header string
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Complete Accept Event
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// The method is async void so the UI thread is released during the delay, giving the toast
        /// time to post.
        /// </summary>
        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Post the notification
            NavigationManager.ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_preferences_saved_notification"), NotificationType.Alert, false);

            // Allow time for the notification to be posted before navigating away.
            await Task.Delay(TimeSpan.FromMilliseconds(0.25));

            // Saving happens only after the delay, and the navigation that follows comes after the
            // save call returns.
            Global.SaveConfiguration(false);
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        /// <summary>
        /// Complete Cancel Event
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved here; the edits already applied to the shared config node are
            // undone so no later save keeps them.
            foreach (var loadedValue in m_loadedValues)
                loadedValue.Key.Value = loadedValue.Value;
            RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }
    }
}
