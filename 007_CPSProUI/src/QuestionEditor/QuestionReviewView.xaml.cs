/*
 * Shows a list of questions in a data grid bound to a QuestionReviewViewModel and can read a row's
 * question text aloud. The constructor that takes a view model also reads the current profile's
 * settings, which decide whether the TTS column shows and set volume, rate and voice. Buttons
 * close the view or open the run chart through NavigationManager, and two bubbling routed events,
 * CompleteAccept and CompleteCancel, are declared for containers to listen to.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.DialogControls;
using CPSProUI.QuestionEditor.Model;
using Prinonia.Core;
using Prinonia.TTS;

namespace CPSProUI.QuestionEditor
{
    public partial class QuestionReviewView : UserControl, INavigationDialog
    {
        #region RoutedEvents

        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
            "CompleteAccept",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ExportDACADialog));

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

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ExportDACADialog));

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

        #endregion RoutedEvents

        private readonly UserProfileManager m_profileManager;
        /// <summary>
        /// Created only by the constructor that takes a view model.
        /// </summary>
        private TTSRenderer tts;
        /// <summary>
        /// Backing field for IsTTSEnabled; it starts false, so speech stays off until the profile
        /// settings turn it on.
        /// </summary>
        private bool ttsEnabled = false;
        private readonly QuestionReviewViewModel ViewModel;

        public bool IsTTSEnabled
        {
            get => ttsEnabled;
            set
            {
                ttsEnabled = value;
                // Keeps the TTS column's visibility in step with the flag each time the flag is
                // set.
                UpdateTTSColumnVisibility(); // Update visibility whenever TTS enabled state changes
            }
        }

        public QuestionReviewView()
        {

            InitializeComponent();
        }

        public QuestionReviewView(QuestionReviewViewModel vm, UserProfileManager profileManager)
        {
            this.ViewModel = vm;
            InitializeComponent();

            this.DataContext = ViewModel;
            this.m_profileManager = profileManager;
            tts = new TTSRenderer();

            // Reads the profile settings after the renderer exists, since they are applied to it.
            this.RefreshTTSSettings();

        }

        public void Destroy()
        {
        }

        private void Close_Button(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
        }

        private void RunChart_Button(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowRunChart();
        }

        private void UpdateTTSColumnVisibility()
        {
            // Locate the TTS column in the DataGrid
            var ttsColumn = QuestionDataGrid.Columns.OfType<DataGridTemplateColumn>()
                .FirstOrDefault(c => c.Header?.ToString() == "TTS");

            // The column is found by its header text, TTS; if no template column has that header,
            // nothing changes.
            if (ttsColumn != null)
            {
                ttsColumn.Visibility = IsTTSEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Speaks the text of the question in the row of the clicked button.
        /// </summary>
        private void SpeakButton_Click(object sender, RoutedEventArgs e)
        {
            // 1. sender is the Button
            if (sender is Button button)
            {
                // 2. The button's DataContext is the current Question item
                var question = button.DataContext as Question;
                // Rows whose DataContext is not a Question are ignored; the question's plain Text
                // is what gets spoken.
                if (question != null)
                {
                    tts.SpeakAsync(question.Text);
                }
            }
        }

        private void RefreshTTSSettings()
        {
            try
            {
                // Without a profile configuration, the error is logged and the defaults stay:
                // speech off and renderer settings untouched.
                if (m_profileManager?.CurrentProfile?.Config == null)
                {
                    Log.LogError("Profile manager or configuration is null.", new Exception("Profile manager or configuration is null."));
                    return;
                }

                // Determine TTS is on or off
                this.IsTTSEnabled = this.m_profileManager.CurrentProfile.Config.GetBoolean("questions-sequences.tts.use-tts-for-questions");

                // Obtain configurations
                this.tts.SpeechVolume = this.m_profileManager.CurrentProfile.Config.GetInt("questions-sequences.tts.voice-volume", 90);
                // Volume defaults to 90 and rate to 0 when the profile has no value for them.
                this.tts.SpeechRate = this.m_profileManager.CurrentProfile.Config.GetInt("questions-sequences.tts.voice-rate", 0);

                tts.RefreshAvailableVoices();

                this.tts.Voice = this.m_profileManager.CurrentProfile.Config.GetString("questions-sequences.tts.voice-name");
            }
            catch (Exception ex)
            {
                // Any failure is logged; settings applied before the failure stay in effect.
                Log.LogError("An error occurred while refreshing TTS settings.", ex);
            }
        }		

    }
}
