/*
 * Replays a recorded chart in a page that hides the main window's menu, status bar and toolbar
 * while it is shown. On load the page writes the chart's exam start into the header and asks the
 * chart controller for a player bound to the primary chart control. It then plays from the first
 * sample. Unloading pauses that player, and Exit restores the window parts and shows the active
 * subject's profile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using CPSProUI.i18n;

using CPSProUI.Providers;
using CPSProUI.SequenceManagement;
using System.Diagnostics;

namespace CPSProUI.PageControls
{
    public partial class ReplayChart : System.Windows.Controls.UserControl
    {
        //Runtime variables
        int m_CurrentQuestionIndex;
        System.DateTime m_examStartTime;

        private CPSCore.CPS.Chart m_Chart;
        /// <summary>
        /// Holds no player until theReplayChart_Loaded runs, so code that can run before then must
        /// allow for null.
        /// </summary>
        ChartController.ChartPlayer m_Player;

        public ReplayChart()
        {
            InitializeComponent();
        }

        public ReplayChart(CPSCore.CPS.Chart theChart)
        {
            InitializeComponent();
            this.m_Chart = theChart;            
        }

        private void theReplayChart_Loaded(object sender, RoutedEventArgs e)
        {
            Global.MainForm.ShowMenu = false;
            Global.MainForm.ShowStatusBar = false;
            Global.MainForm.ShowToolbar = false;
            
            // Loaded reads m_Chart here, so the page must be built with the chart-taking
            // constructor; the parameterless one leaves it null.
            this.lblHeaderTitle.Content = m_Chart.ExamStart.ToString("F");

            //Set Scroll viewer properties and behavior
            UIHelpers.ApplyScrollbarStyle(this.theScrollView, this);

            //Bind to chart
            var controller = CPSProUI.ChartController.ChartController.CreatePlayer(this.m_Chart, this.theChartControl.PrimaryChartControl);

            // A plain cast, so a controller that is not a ChartPlayer throws InvalidCastException
            // instead of leaving m_Player null.
            this.m_Player = (ChartController.ChartPlayer)controller;
            this.StartChart();
        }

        private void theReplayChart_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check covers an unload that happens before Loaded has assigned a player.
            this.m_Player?.Pause();
        }

        /// <summary>
        ///     Plays the chart from its first sample.
        /// </summary>
        private void StartChart()
        {
            // Resetting the position before Play makes Start replay from the beginning instead of
            // resuming where playback stopped.
            this.m_Player.Position = 0;
            this.m_Player.Play();
        }

        /// <summary>
        ///     Restores the main window's menu, status bar and toolbar
        ///     and returns to the profile of the active subject.
        /// </summary>
        private void Exit()
        {        
            // Any exception from restoring the window or navigating is logged at debug level and
            // not rethrown, so the Exit button handler never sees it.
            try
            {
                Global.MainForm.ShowMenu = true;
                Global.MainForm.ShowStatusBar = true;
                Global.MainForm.ShowToolbar = true;

                //Load SubjectProfile through NavigationManager
                NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);

            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

    #region "ToggleChannelFlags"
        /// <summary>
        /// Adornment hack.
        /// </summary>
        private void ToggleNeedleAdorner(WpfChart.ChannelCanvas channel, bool visibility)
        {
            // GetAdornerLayer returns null when the channel has no adorner layer above it, and
            // then nothing changes. Otherwise each SimpleCircleAdorner on the channel is shown or
            // hidden to match the flag. It is also made invisible to hit testing so it does not
            // take mouse input from the channel.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(channel);
            if (adornerLayer != null)
            {
                Adorner[] adorners = adornerLayer.GetAdorners(channel);
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        if (adorner is WpfChart.SimpleCircleAdorner)
                        {
                            //Set visibility
                            channel.NeedleEnabled = visibility;
                            if (channel.NeedleEnabled)
                            {
                                adorner.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                adorner.Visibility = Visibility.Hidden;
                            }

                            adorner.IsHitTestVisible = false;
                        }
                    }
                }
            }
        }
        #endregion
        //****************** BUTTON EVENT HANDLERS **********************

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            this.StartChart();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnGridLines_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the grid between shown and hidden.
            this.theChartControl.IsGridVisible = !this.theChartControl.IsGridVisible; //toggle
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Exit();
        }

        private void theOnsetStoplight_StageChanged(object sender, OldNewExtraEventArgs e)
        {
        }
    }
}
