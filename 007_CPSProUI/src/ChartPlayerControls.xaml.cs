/*
 * Drives a chart player's transport bar: a play/pause toggle, previous and next question buttons,
 * a scrollbar used as the position slider, and labels for current and total time. Button clicks
 * and scrollbar drags are forwarded to an IMediaCoordinator when one is set. The control then
 * refreshes its time label and raises a bubbling routed event so parent elements can react.
 * SetChartLength should come before positions are shown, since the current time is computed as the
 * scrollbar's fraction of the stored chart length. Play and Pause take a flag, so callers can
 * update the button icons with or without notifying the coordinator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Media;
using System.Windows.Controls.Primitives;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ChartPlayerControls.xaml
    /// </summary>
    public partial class ChartPlayerControls : UserControl
    {
        public ChartPlayerControls()
        {
            InitializeComponent();
        }

        #region WPF User Control Events
        /// <summary>
        /// Applies the shared scrollbar style to theScrollbar each time the control loads, passing
        /// the control itself along.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            UIHelpers.ApplyScrollbarStyle(theScrollbar, this);
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// A new Guid string per instance, fixed for the control's lifetime and exposed read-only
        /// so instances can be told apart.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();
        public string Guid
        {
            get
            {
                return m_Guid;
            }
        }

        public string QuestionText
        {
            get
            {
                return theActiveQuestion.Text;
            }

            // Writes the element only when the text actually differs, so setting the same question
            // again is a no-op.
            set
            {
                if (value != theActiveQuestion.Text)
                {
                    theActiveQuestion.Text = value;
                }
            }
        }

        /// <summary>
        /// May be null. Every use below checks for null and then skips the coordinator call while
        /// still updating the UI.
        /// </summary>
        public IMediaCoordinator MediaCoordinator { get; set; }
        #endregion

        public void Destroy()
        {
        }

        /// <summary>
        /// Disables the three buttons and the scrollbar together; EnableControls re-enables exactly
        /// these four.
        /// </summary>
        public void DisableControls()
        {
            btnNextQuestion.IsEnabled = false;
            btnPlay.IsEnabled = false;
            btnPrevQuestion.IsEnabled = false;
            theScrollbar.IsEnabled = false;
        }

        public void EnableControls()
        {
            btnNextQuestion.IsEnabled = true;
            btnPlay.IsEnabled = true;
            btnPrevQuestion.IsEnabled = true;
            theScrollbar.IsEnabled = true;
        }

        private TimeSpan m_ChartLength;
        /// <summary>
        /// Stores the length for UpdateCurrentTimeLabel and shows it as m:ss from the Minutes and
        /// Seconds components, so 125 seconds shows 2:05. Hours are not shown, so 1:02:03 shows
        /// 2:03. The current-position label is reset to 0:00 whatever the scrollbar value is.
        /// </summary>
        public void SetChartLength(TimeSpan theChartLength)
        {
            m_ChartLength = theChartLength;
            string s = theChartLength.Seconds.ToString();
            if (s.Length == 1)
            {
                s = "0" + s;
            }
            lblTotalChartTime.Content = theChartLength.Minutes.ToString() + ":" + s;

            lblCurrentChartPosition.Content = "0:00";
        }

        public void UpdateCurrentTimeLabel()
        {
            // Position is Value divided by Maximum, with Minimum left out. For a 2:00 chart with
            // Maximum 3000 and Value 750, the ratio is 0.25, which gives 30 seconds and the label
            // 0:30.
            double ratio = (double)theScrollbar.Value / (double)theScrollbar.Maximum;
            TimeSpan currentTimeSpan = new TimeSpan((long)Math.Round((double)m_ChartLength.Ticks * ratio));
            string seconds = currentTimeSpan.Seconds.ToString();
            if (seconds.Length == 1)
            {
                seconds = "0" + seconds;
            }
            lblCurrentChartPosition.Content = currentTimeSpan.Minutes.ToString() + ":" + seconds;
        }

        /// <summary>
        /// Sets range and position together, then refreshes the label; it returns true on every
        /// path.
        /// </summary>
        public bool SetMinMaxCurrent(long min, long max, long current)
        {
            theScrollbar.Minimum = min;
            theScrollbar.Maximum = max;
            theScrollbar.Value = current;

            // Uses integer division on long: a Maximum of 3000 gives a SmallChange of 10 and a
            // LargeChange of 100. A Maximum under 300 gives a SmallChange of 0.
            theScrollbar.SmallChange = max / 300;
            theScrollbar.LargeChange = max / 30;

            UpdateCurrentTimeLabel();

            return true;
        }

        public bool SetCurrent(long current)
        {
            // Moves the slider without raising ScrollChanged or calling the coordinator, because
            // ScrollBar.Scroll fires only on user interaction, not when Value is set in code.
            theScrollbar.Value = current;

            UpdateCurrentTimeLabel();
            return true;
        }

        #region Play / Pause methods
        /// <summary>
        /// With informCoordinator false, only the icons swap to show Pause while playing. With
        /// true, the coordinator, if one is set, is asked to play first.
        /// </summary>
        public void Play(bool informCoordinator)
        {
            if (informCoordinator)
            {
                if (MediaCoordinator != null)
                {
                    MediaCoordinator.Play(this);
                }
            }
            PlayPath.Visibility = Visibility.Collapsed;
            PausePath.Visibility = Visibility.Visible;
        }

        public void Pause(bool informCoordinator)
        {
            if (informCoordinator)
            {
                if (MediaCoordinator != null)
                {
                    MediaCoordinator.Pause(this);
                }
            }
            PlayPath.Visibility = Visibility.Visible;
            PausePath.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// CanPause and CanPlay are both false while MediaCoordinator is null, so the play button
        /// does nothing then.
        /// </summary>
        public bool CanPause()
        {
            if (MediaCoordinator != null)
            {
                if (MediaCoordinator.IsChartPlaying)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CanPlay()
        {
            if (MediaCoordinator != null)
            {
                if (!MediaCoordinator.IsChartPlaying)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion 

        #region Routed Events

        #region PlayHit

        /// <summary>
        /// Identifies the RoutedEvent.
        /// </summary>
        public static readonly RoutedEvent PlayHitEvent = EventManager.RegisterRoutedEvent("PlayHit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartPlayerControls));

        /// <summary>
        /// Occurs when the Play button is pressed.
        /// </summary>
        public event RoutedEventHandler PlayHit
        {
            add
            {
                AddHandler(PlayHitEvent, value);
            }
            remove
            {
                RemoveHandler(PlayHitEvent, value);
            }
        }

        /// <summary>
        /// A helper method to raise the PlayHit event.
        /// </summary>
        private void RaisePlayHitEvent()
        {
            RoutedEventArgs newArgs = new RoutedEventArgs(ChartPlayerControls.PlayHitEvent);
            RaiseEvent(newArgs);
        }
        #endregion

        #region PauseHit

        /// <summary>
        /// Identifies the RoutedEvent.
        /// </summary>
        public static readonly RoutedEvent PauseHitEvent = EventManager.RegisterRoutedEvent("PauseHit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartPlayerControls));

        /// <summary>
        /// Occurs when the Pause button is pressed.
        /// </summary>
        public event RoutedEventHandler PauseHit
        {
            add
            {
                AddHandler(PauseHitEvent, value);
            }
            remove
            {
                RemoveHandler(PauseHitEvent, value);
            }
        }

        /// <summary>
        /// A helper method to raise the PauseHit event.
        /// </summary>
        private void RaisePauseHitEvent()
        {
            RoutedEventArgs newArgs = new RoutedEventArgs(ChartPlayerControls.PauseHitEvent);
            RaiseEvent(newArgs);
        }
        #endregion

        #region NextQuestionHit

        /// <summary>
        /// Identifies the RoutedEvent.
        /// </summary>
        public static readonly RoutedEvent NextQuestionHitEvent = EventManager.RegisterRoutedEvent("NextQuestionHit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartPlayerControls));

        /// <summary>
        /// Occurs when the NextQuestion button is pressed.
        /// </summary>
        public event RoutedEventHandler NextQuestionHit
        {
            add
            {
                AddHandler(NextQuestionHitEvent, value);
            }
            remove
            {
                RemoveHandler(NextQuestionHitEvent, value);
            }
        }

        /// <summary>
        /// A helper method to raise the NextQuestionHit event.
        /// </summary>
        private void RaiseNextQuestionHitEvent()
        {
            RoutedEventArgs newArgs = new RoutedEventArgs(ChartPlayerControls.NextQuestionHitEvent);
            RaiseEvent(newArgs);
        }
        #endregion

        #region PreviousQuestionHit

        /// <summary>
        /// Identifies the RoutedEvent.
        /// </summary>
        public static readonly RoutedEvent PreviousQuestionHitEvent = EventManager.RegisterRoutedEvent("PreviousQuestionHit",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartPlayerControls));

        /// <summary>
        /// Occurs when the PreviousQuestion button is pressed.
        /// </summary>
        public event RoutedEventHandler PreviousQuestionHit
        {
            add
            {
                AddHandler(PreviousQuestionHitEvent, value);
            }
            remove
            {
                RemoveHandler(PreviousQuestionHitEvent, value);
            }
        }

        /// <summary>
        /// A helper method to raise the PreviousQuestionHit event.
        /// </summary>
        private void RaisePreviousQuestionHitEvent()
        {
            RoutedEventArgs newArgs = new RoutedEventArgs(ChartPlayerControls.PreviousQuestionHitEvent);
            RaiseEvent(newArgs);
        }
        #endregion

        #region ScrollChanged

        /// <summary>
        /// Identifies the RoutedEvent.
        /// </summary>
        public static readonly RoutedEvent ScrollChangedEvent = EventManager.RegisterRoutedEvent("ScrollChanged",
            RoutingStrategy.Bubble, typeof(EventHandlerDelegates.RoutedOldNewEventHandler), typeof(ChartPlayerControls));

        /// <summary>
        /// Occurs when the scrollbar value changes.
        /// </summary>
        public event EventHandlerDelegates.RoutedOldNewEventHandler ScrollChanged
        {
            add
            {
                AddHandler(ChartPlayerControls.ScrollChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChartPlayerControls.ScrollChangedEvent, value);
            }
        }

        /// <summary>
        /// A helper method to raise the ScrollChanged event.
        /// </summary>
        private void RaiseScrollChangedEvent(object oldVal, object newVal)
        {
            OldNewEventArgs newArgs = new OldNewEventArgs(ChartPlayerControls.ScrollChangedEvent, oldVal, newVal);
            RaiseEvent(newArgs);
        }

        /// <summary>
        /// Holds the value from the previous Scroll event, which is reported as the old value of
        /// the next ScrollChanged. It starts at 0.
        /// </summary>
        private double m_ScrollCachedValue;

        /// <summary>
        /// The coordinator is told to change position first, then the label is refreshed. Next,
        /// ScrollChanged is raised with the cached value as old and e.NewValue as new, and finally
        /// e.NewValue is cached for the next call. For example, dragging to 40 and then to 55
        /// raises (0, 40) and then (40, 55).
        /// </summary>
        private void theScrollbar_Scroll(object sender, ScrollEventArgs e)
        {
            var previousVal = e.NewValue;
            if (MediaCoordinator != null)
            {
                MediaCoordinator.ChangePosition(this);
            }
            UpdateCurrentTimeLabel();
            RaiseScrollChangedEvent(m_ScrollCachedValue, e.NewValue);
            m_ScrollCachedValue = previousVal;
        }

        #endregion

        #endregion

        #region Utility Control Events
        /// <summary>
        /// Pause is checked before play, so while the coordinator reports playing, a click pauses.
        /// The icon swap and coordinator call happen before the matching PauseHit or PlayHit event
        /// is raised.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if(CanPause()) {
                Pause(true);
                RaisePauseHitEvent();
            }
            else if (CanPlay())
            {
                Play(true);
                RaisePlayHitEvent();
            }
        }

        /// <summary>
        /// The label is refreshed after the coordinator jumps, so it reflects the scrollbar value
        /// at that moment. The routed event is raised even when there is no coordinator.
        /// </summary>
        private void btnPrevQuestion_Click(object sender, RoutedEventArgs e)
        {
            if (MediaCoordinator != null)
            {
                MediaCoordinator.GotoPreviousQuestion();
            }
            UpdateCurrentTimeLabel();
            RaisePreviousQuestionHitEvent();
        }

        private void btnNextQuestion_Click(object sender, RoutedEventArgs e)
        {
            if (MediaCoordinator != null)
            {
                MediaCoordinator.GotoNextQuestion();
            }
            UpdateCurrentTimeLabel();
            RaiseNextQuestionHitEvent();
        }


        #endregion


    }
}
