/*
 * Spreads one configuration node's children over eight ChannelOptionRow controls, one per channel.
 * Assigning Node runs OnNodeChanged, which matches each child's lowercased name against fixed
 * channel names. It hands each matched child to the corresponding row as that row's Node, and the
 * row then binds its own controls. Destroy tears the rows down in the same fixed order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Core.Config;
using System.Linq;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ChannelOptions.xaml
    /// This control enables visual setup of the options of all channels.
    /// </summary>
    public partial class ChannelOptions : UserControl
    {
        public ChannelOptions()
        {
            InitializeComponent();
        }

        public void Destroy()
        {
            try 
            { 
                // All eight calls share one try block, so an exception from one row skips the rows
                // after it. The exception is logged through Log.Debug with its message and stack
                // trace and is not rethrown.
                corThoracicRespiration.Destroy();
                corAbdominalRespiration.Destroy();
                corActivityMonitor.Destroy();
                corAux.Destroy();
                corCuffPressure.Destroy();
                corElectrodermal.Destroy();
                corPlethysmograph.Destroy();
                corVoice.Destroy();
            }
            catch (Exception ex) {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }
        #region WPF User Control Events
        /// <summary>
        /// Loaded and Unloaded do nothing; the rows are filled only through Node.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Dependency Properties

        #region Node Property

        public static DependencyProperty NodeProperty =
            DependencyProperty.Register("Node", typeof(IConfigNode), typeof(ChannelOptions),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnNodeChanged)));

        public IConfigNode Node
        {
            get { return (IConfigNode)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }
        /// <summary>
        /// Does nothing if Node is null, has null Children or has no children. Names are lowercased
        /// before matching, so "Voice" and "voice" both reach corVoice. A child with an unlisted
        /// name is ignored, and a duplicate name gives the row the later child. Rows whose channel
        /// is absent keep their previous node, and setting Node to null leaves all rows unchanged.
        /// </summary>
        private static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelOptions theChannelOptions = (ChannelOptions)d;
            if (theChannelOptions.Node != null && theChannelOptions.Node.Children != null && theChannelOptions.Node.Children.Count() > 0)
            {
                foreach (IConfigNode theChild in theChannelOptions.Node.Children)
                {
                    // Every child must have a non-null Name, because ToLower is called on it
                    // directly.
                    switch (theChild.Name.ToLower())
                    {
                        case "thoracic-respiration":
                            {
                                theChannelOptions.corThoracicRespiration.Node = theChild;
                                break;
                            }
                        case "abdominal-respiration":
                            {
                                theChannelOptions.corAbdominalRespiration.Node = theChild;
                                break;
                            }
                        case "activity-monitor":
                            {
                                theChannelOptions.corActivityMonitor.Node = theChild;
                                break;
                            }
                        case "aux":
                            {
                                theChannelOptions.corAux.Node = theChild;
                                break;
                            }
                        case "cuff-pressure":
                            {
                                theChannelOptions.corCuffPressure.Node = theChild;
                                break;
                            }
                        case "electrodermal":
                            {
                                theChannelOptions.corElectrodermal.Node = theChild;
                                break;
                            }
                        case "plethysmograph":
                            {
                                theChannelOptions.corPlethysmograph.Node = theChild;
                                break;
                            }
                        case "voice":
                            {
                                theChannelOptions.corVoice.Node = theChild;
                                break;
                            }
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
