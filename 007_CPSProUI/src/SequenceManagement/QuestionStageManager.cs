/*
 * Drives a question sequence through its stages (None, Begining, FirstOnset or Onset, Offset,
 * Answer, Wait, then ChartEnded or ExamEnded) in response to space-key presses, clicks, forced
 * answers and three one-second DispatcherTimers. Most inputs funnel into AttemptStageChange. It
 * reads the current and previous stage, the timers' running flags and whether the call came from a
 * timeout, then moves the stage, starts or stops timers and raises StageChanged plus one
 * stage-specific event. Question order lives on the active QuestionListProvider, while an
 * asked-question list kept here decides which index comes next and whether the active question is
 * reasked or moved forward. The provider is re-subscribed when the UIContext's ActiveQuestions
 * changes, a sequence change resets all state, and Unload detaches everything.
 */
using CPSProUI.QuestionEditor.Model;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CPSProUI.SequenceManagement
{
    /// <summary>
    /// Its timers are DispatcherTimers created in the constructor, so they tick on the dispatcher
    /// of the thread that constructs the manager, and all stage handling runs there.
    /// </summary>
    public class QuestionStageManager
    {
        /// <summary>
        /// Only this key is handled by ChangeStage(KeyEventArgs); nothing in this class reassigns
        /// it, so StageChangeKey reports Space.
        /// </summary>
        private Key m_Key = System.Windows.Input.Key.Space;

        /// <summary>
        /// Current and previous stage are updated together on every transition, and some
        /// transitions depend on the pair: None with previous ChartEnded resumes a chart instead of
        /// starting a new Begining countdown.
        /// </summary>
        private QuestionStage m_CurrentQuestionStage = QuestionStage.None;
        private QuestionStage m_PreviousQuestionStage = QuestionStage.None;

        /// <summary>
        /// Countdown length used when leaving None for Begining; LoadSettingFromConfig does not
        /// change it.
        /// </summary>
        private TimeSpan m_InitialInterQuestionTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Countdown started at each Onset or FirstOnset to Offset step; LoadSettingFromConfig may
        /// replace the 21 s default.
        /// </summary>
        private TimeSpan m_InterQuestionTime = TimeSpan.FromSeconds(21);
        /// <summary>
        /// Length of the countdown last started, kept after it stops so CountdownRemaining and the
        /// tick handler can compare against it.
        /// </summary>
        private TimeSpan m_CurrentDelay = TimeSpan.Zero;
        /// <summary>
        /// Answer stage times out after this many milliseconds, counted in one-second ticks, so 10
        /// s expires on the tenth tick.
        /// </summary>
        private TimeSpan m_AnswerTimeoutTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Records that a key press was already seen, so auto-repeated KeyDown events do not
        /// advance the stage again and a KeyUp only counts after its matching KeyDown.
        /// </summary>
        private bool m_IsKeyDown = false;
        /// <summary>
        /// When true, pressing and releasing the key each advance the stage; when false only the
        /// release does.
        /// </summary>
        private bool m_NeedToHoldKeyDown = false;

        /// <summary>
        /// All three tick once a second. The tick counters below count whole seconds, and the
        /// IsRunning flags mirror the Start and Stop helpers; AttemptStageChange consults these
        /// flags rather than the timers.
        /// </summary>
        private DispatcherTimer m_CountdownTimer;
        private DispatcherTimer m_OnsetToOnsetTimer;
        private DispatcherTimer m_AnswerTimeoutTimer;
        private int m_CurrentOnsetToOnsetTick = 0;
        private int m_CurrentCountdownTick = 0;
        private int m_AnswerTimeoutTick = 0;

        private bool m_CountdownTimerIsRunning = false;
        private bool m_OnsetToOnsetTimerIsRunning = false;
        private bool m_AnswerTimeoutTimerIsRunning = false;
      
        /// <summary>
        /// Questions asked in the current sequence. IsAsked matches them by case-insensitive ID,
        /// while AddAskedQuestion de-duplicates with List.Contains; Reset clears the list and
        /// Unload sets it to null.
        /// </summary>
        private List<Question> m_askedQuestions = new List<Question>();

        /// <summary>
        /// Compared against Wait to pick a Wait-to-Onset branch; every assignment in this class
        /// sets it to None.
        /// </summary>
        private QuestionStage m_JumpedFromStage = QuestionStage.None;

        /// <summary>
        /// Provider of sequences and of the active question. It can be null, and each member that
        /// uses it checks for that first or goes through one that does.
        /// </summary>
        private QuestionListProvider m_activeQuestionList;
        private UIContext m_context;    

        /// <summary>
        /// Initialised with empty delegates so the class can raise these events directly without a
        /// null check.
        /// </summary>
        public event EventHandler CountdownTimerTicked = delegate { };
        public event EventHandler OnsetToOnsetTimerTicked = delegate { };
        public event EventHandler CountdownTimerExpired = delegate { };
        public event EventHandler AnswerTimerExpired = delegate { };
      

        /// <summary>
        /// Each stage transition raises StageChanged first and then one of the stage-specific
        /// events below with the same StageEventArgs; SetStage raises only StageChanged.
        /// </summary>
        public event StageChangeEventHandler StageChanged = delegate { };
        public event StageChangeEventHandler StageNowBegining = delegate { };
        public event StageChangeEventHandler StageChartEnded = delegate { };
        public event StageChangeEventHandler StageExamEnded = delegate { };
        public event StageChangeEventHandler StageNowFirstOnset = delegate { };
        public event StageChangeEventHandler StageNowOnset = delegate { };
        public event StageChangeEventHandler StageNowOffset = delegate { };
        public event StageChangeEventHandler StageNowAnswer = delegate { };
        public event StageChangeEventHandler StageNowWait = delegate { };
        public event StageChangeEventHandler StageReachedChartEnd = delegate { };
        public event StageChangeEventHandler StageReachedExamEnd = delegate { };

        /// <summary>
        /// Raised on its own, without StageChanged, when the stage key is pressed while the active
        /// sequence has no questions and no active index; both stages in its args are Begining.
        /// </summary>
        public event StageChangeEventHandler StageAttemptedInvalidState = delegate { };




        public QuestionStageManager(UIContext context)
        {
            m_CountdownTimer = new DispatcherTimer();
            m_CountdownTimer.Interval = TimeSpan.FromSeconds(1);
            m_CountdownTimer.Tick += new EventHandler(m_CountdownTimer_Tick);


            m_OnsetToOnsetTimer = new DispatcherTimer();
            m_OnsetToOnsetTimer.Interval = TimeSpan.FromSeconds(1);
            m_OnsetToOnsetTimer.Tick += new EventHandler(m_OnsetToOnsetTimer_Tick);


            m_AnswerTimeoutTimer = new DispatcherTimer();
            m_AnswerTimeoutTimer.Interval = TimeSpan.FromSeconds(1);
            m_AnswerTimeoutTimer.Tick += new EventHandler(m_AnswerTimeoutTimer_Tick);
            // Runs before m_context is assigned, so the functionality-check flag comes from the
            // static UIContext.CurrentContext, not from the context passed in.
            LoadSettingFromConfig();

            m_context = context;
            // Lets the manager follow a replaced ActiveQuestions provider; Unload removes this
            // handler again.
            m_context.PropertyChanged += new PropertyChangedEventHandler(HandleCurrentUIContextPropertyChanged);
            m_activeQuestionList = m_context.ActiveQuestions;
            if (m_activeQuestionList != null)
            {
                m_activeQuestionList.PropertyChanged += new PropertyChangedEventHandler(ActiveQuestions_PropertyChanged);
            }
        }

        /// <summary>
        /// Moves the ActiveQuestions_PropertyChanged subscription from the old provider to the new
        /// one, so only the provider held in m_activeQuestionList can trigger Reset. Removing a
        /// newly created delegate works because delegates compare equal by target and method. Stage
        /// and timers are left as they were.
        /// </summary>
        private void HandleCurrentUIContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveQuestions")
            {
                if (m_activeQuestionList != null)
                    m_activeQuestionList.PropertyChanged -= new PropertyChangedEventHandler(ActiveQuestions_PropertyChanged);

                m_activeQuestionList = ((UIContext)sender).ActiveQuestions;
                if (m_activeQuestionList != null)
                    m_activeQuestionList.PropertyChanged += new PropertyChangedEventHandler(ActiveQuestions_PropertyChanged);

            }
        }

        /// <summary>
        /// Stops all timers and detaches from both the provider and the context. Afterwards the
        /// asked list and context are null, so Reset or a second Unload would throw
        /// NullReferenceException, and the instance cannot be reused.
        /// </summary>
        public void Unload()
        {
            m_CountdownTimer.Stop();
            m_OnsetToOnsetTimer.Stop();
            m_AnswerTimeoutTimer.Stop();

            m_askedQuestions.Clear();
            m_askedQuestions = null;

            if (m_activeQuestionList != null)
            {
                m_activeQuestionList.PropertyChanged -= new PropertyChangedEventHandler(ActiveQuestions_PropertyChanged);
                m_activeQuestionList = null;
            }
            
            m_context.PropertyChanged -= new PropertyChangedEventHandler(HandleCurrentUIContextPropertyChanged);
            m_context = null;

        }

      

        /// <summary>
        /// Boolean to determine if the sequence manager has more sequences to go through
        /// </summary>
        public bool HasNextSequence
        {
            get
            {
                if (m_activeQuestionList != null)
                {
                    // With 3 sequences, index 1 gives 3 > 2, which is true, while index 2 gives
                    // false; NextSequence uses the same test to choose between advancing and
                    // wrapping to 0.
                    if (m_activeQuestionList.Sequences.Count > m_activeQuestionList.ActiveSequenceIndex + 1)
                        return true;
                    else
                        return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Read only property indicating the current question stage
        /// </summary>
        public QuestionStage CurrentQuestionStage
        {
            get
            {
                return m_CurrentQuestionStage;
            }
        }

        public QuestionStage PreviousQuestionStage
        {
            get
            {
                return m_PreviousQuestionStage;
            }
        }

        /// <summary>
        /// Key used to advance stage change
        /// </summary>
        public Key StageChangeKey
        {
            get
            {
                return m_Key;
            }
        }

        /// <summary>
        /// Number of seconds remaining until the current countdown expires.
        /// </summary>
        public int CountdownRemaining
        {
            get
            {
                // The result is truncated toward zero: a 21 s delay at tick 5 gives 16.
                // StopCountdown zeroes the tick but keeps m_CurrentDelay, so after expiry this
                // reads the full delay again; check CountdownIsRunning first. With the 10 ms
                // functionality-check interval it reads 0.
                return (int)(m_CurrentDelay.TotalSeconds - m_CurrentCountdownTick);
            }
        }

        /// <summary>
        /// if FirstOnset or Onset stage is active, indicates how long since the onset started
        /// </summary>
        public int OnsetToOnsetTime
        {
            // Whole seconds since StartOnsetToOnsetTimer. That timer starts on the Onset or
            // FirstOnset to Offset step and runs until the next Onset, exam end, chart end or
            // Reset.
            get { return m_CurrentOnsetToOnsetTick; }
        }

        /// <summary>
        /// if Answer stage is active, indicates how many seconds the answer timeout has run.
        /// </summary>
        public int AnswerTimeoutTime
        {
            // Reset to 0 whenever the answer timer stops, including at expiry.
            get { return m_AnswerTimeoutTick; }
        }

        /// <summary>
        /// Elapsed whole seconds of the running countdown; zero once it has stopped or expired.
        /// </summary>
        public int CountdownTick
        {
            get { return m_CurrentCountdownTick; }
        }

        /// <summary>
        /// AttemptStageChange uses this to decide whether an answer leads to Wait (countdown still
        /// running) or straight to the next Onset.
        /// </summary>
        public bool CountdownIsRunning
        {
            get { return m_CountdownTimerIsRunning; }
        }

        /// <summary>
        /// Number of seconds between one question and the next
        /// </summary>
        public TimeSpan QuestionInterval
        {
            get
            {
                return m_InterQuestionTime;
            }
            // Read at each Onset or FirstOnset to Offset transition, so a new value takes effect
            // from the next question onward.
            set
            {
                m_InterQuestionTime = value;
            }
        }

        public TimeSpan InitialQuestionInterval
        {
            get
            {
                return m_InitialInterQuestionTime;
            }
            // Read only when leaving None for Begining.
            set
            {
                m_InitialInterQuestionTime = value;
            }
        }

        public bool NeedToHoldKeyDown
        {
            get
            {
                return m_NeedToHoldKeyDown;
            }
            set
            {
                // Takes effect on the next key event handled by ChangeStage(KeyEventArgs).
                m_NeedToHoldKeyDown = value;
            }
        }

        public void ActiveQuestions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ActiveSequence changes trigger Reset. Reset and the stage methods assign
            // ActiveQuestionIndex themselves, and if the provider reports those assignments, this
            // case does nothing with them.
            switch (e.PropertyName)
            {
                case "ActiveSequence":
                    Reset();
                    break;
                case "ActiveQuestionIndex":
                    break;
            }
            
        }


        /// <summary>
        /// Returns to the state before any question: all timers stopped, the asked list emptied,
        /// the first question active and both stages None. The next stage change therefore starts a
        /// Begining countdown rather than resuming a chart, because the previous stage is no longer
        /// ChartEnded.
        /// </summary>
        public void Reset()
        {
            StopAnswerTimeoutTimer();
            StopCountdown();
            StopOnsetToOnsetTimer();
            m_askedQuestions.Clear();
            this.m_JumpedFromStage = QuestionStage.None;

            if (m_activeQuestionList != null)
            {
                m_activeQuestionList.ActiveQuestionIndex = 0;
            }
            m_CurrentQuestionStage = QuestionStage.None;
            m_PreviousQuestionStage = QuestionStage.None;
        }

        /// <summary>
        /// As a side effect, refreshes the IsAsked flag of every question in the active sequence,
        /// which is why the loops run to the end even after an index is found. With an active
        /// question it returns the lowest index whose question is unasked and whose ID differs,
        /// ignoring case, from the active one. For example, [A, B, C] with asked {A} and active B
        /// gives 2. With no active question or no provider it returns -1.
        /// </summary>
        public int GetNextUnaskedQuestionIndex()
        {
            if (m_activeQuestionList != null)
            {
                IList<Question> questions = m_activeQuestionList.GetActiveSequenceQuestions();

                //for each question already asked, advance the current question if
                //the current question exists in the list of askedQuestions
                if (m_activeQuestionList.ActiveQuestion != null)
                {
                    int returnIndex = -1;
                    for (int i = 0; i < questions.Count; i++)
                    {
                        Question temp = questions[i];
                        temp.IsAsked = IsAsked(temp);

                        if (temp.IsAsked == false)
                            if (string.Compare(temp.ID, m_activeQuestionList.ActiveQuestion.ID, true) != 0)
                                if (returnIndex == -1)
                                    returnIndex = i;
                    }
                    return returnIndex;
                }
                else
                    for (int i = 0; i < questions.Count; i++)
                    {
                        Question temp = questions[i];
                        temp.IsAsked = IsAsked(temp);
                    }


            }

            return -1;
        }


        /// <summary>
        /// Matches by ID ignoring case, so a different Question object with the same ID counts as
        /// asked; null is never asked.
        /// </summary>
        private bool IsAsked(Question question)
        {
            if (question == null)
                return false;

            bool askedMatch = false;
            foreach (Question temp in m_askedQuestions)
            {
                if (string.Compare(temp.ID, question.ID, true) == 0)
                {
                    askedMatch = true;
                    break;
                }
            }

            return (askedMatch);
        }

        /// <summary>
        /// Skips null and uses List.Contains, which relies on Question's own equality (by reference
        /// unless Equals is overridden); IsAsked still matches entries by ID.
        /// </summary>
        private void AddAskedQuestion(Question question)
        {
            if (question != null)
                if (!m_askedQuestions.Contains(question))
                    m_askedQuestions.Add(question);
        }


        private void ReaskQuestion(Question question)
        {
            if (m_activeQuestionList != null && question != null)
            {
                // The target index is computed before the provider call, from the asked list as it
                // stands at that moment.
                m_activeQuestionList.ReaskQuestion(question, GetNextUnaskedQuestionIndex());
            }
        }

        private void MoveCurrentQuestion(int index)
        {
            if (m_activeQuestionList != null)
            {
                // Asks the provider to move the question at the active index to index; callers
                // then set ActiveQuestionIndex themselves.
                m_activeQuestionList.MoveActiveSequenceQuestion(m_activeQuestionList.ActiveQuestionIndex, index);
            }
        }

        /// <summary>
        /// Clears IsAsked on the current sequence's questions before switching, then advances to
        /// the next sequence or wraps to 0 after the last one (3 sequences at index 2 gives 0), and
        /// finally resets. Returns the new sequence index, or -1 with no provider.
        /// </summary>
        public int NextSequence()
        {
            if (m_activeQuestionList != null)
            {
                IList<Question> questions = m_activeQuestionList.GetActiveSequenceQuestions();

                //reset the isasked flag for all questions
                foreach (Question q in questions)
                {
                    q.IsAsked = false;
                }

                if (m_activeQuestionList.Sequences.Count > m_activeQuestionList.ActiveSequenceIndex + 1)
                {
                    m_activeQuestionList.ActiveSequenceIndex++;
                }
                else
                {
                    m_activeQuestionList.ActiveSequenceIndex = 0;
                }

                Reset();
                return m_activeQuestionList.ActiveSequenceIndex;
            }

            return -1;
        }


        // RoutedEventArgs to be able to handle mouse clicks
        public bool ChangeStage(RoutedEventArgs eArgs, int eventOffsetMS)
        {
            // The event data is ignored, so a click always acts as a non-timeout stage request.
            return AttemptStageChange(false, eventOffsetMS);            
        }

        // takes in key events so that spacebar can be used to adjust the question-stage
        public bool ChangeStage(KeyEventArgs keyevent, int eventOffsetMS)
        {
            // Other keys return false and are not marked Handled, which leaves them to other
            // handlers. With no provider the key is likewise left unhandled.
            if (keyevent != null && keyevent.Key == m_Key)
            {
                if (m_activeQuestionList != null)
                {
                    IList<Question> questions = m_activeQuestionList.GetActiveSequenceQuestions();
                    // An empty sequence with no active index cannot start, so the press is
                    // reported through StageAttemptedInvalidState and refused.
                    if (m_activeQuestionList.ActiveQuestionIndex == -1 && questions.Count == 0)
                    {
                        StageAttemptedInvalidState.Invoke(this, new StageEventArgs(QuestionStage.Begining, QuestionStage.Begining, false, eventOffsetMS));
                        return false;
                    }

                    // Auto-repeat sends KeyDown repeatedly while the key is held, and m_IsKeyDown
                    // lets only the first count. In hold mode that KeyDown advances the stage and
                    // the KeyUp advances it again, so a press and release give two steps, for
                    // example Onset to Offset and then Offset to Answer.
                    if (keyevent.IsDown)
                    {
                        keyevent.Handled = true;
                        if (!m_IsKeyDown)
                        {
                            m_IsKeyDown = true;
                            //only advance the stage on the keydown if the hold-spacebar flag is true
                            if (m_NeedToHoldKeyDown == true)
                                return AttemptStageChange(false, eventOffsetMS);
                        }
                    }
                    else if (keyevent.IsUp)
                    {
                        // A KeyUp with no recorded KeyDown is still marked Handled but changes
                        // nothing.
                        keyevent.Handled = true;
                        if (m_IsKeyDown)
                        {
                            m_IsKeyDown = false;
                            return AttemptStageChange(false, eventOffsetMS);
                        }
                    }
                }
            }
            return false;
        }




        public bool ChangeStage(int eventOffsetMS)
        {
            return ChangeStage(false, eventOffsetMS);
        }
        /// <summary>
        /// Passing true makes Begining move to FirstOnset and lets Answer and Wait react as if the
        /// countdown had expired.
        /// </summary>
        public bool ChangeStage(bool wasTimeout, int eventOffsetMS)
        {
            return AttemptStageChange(wasTimeout, eventOffsetMS);

        }

        
        /// <summary>
        /// Overrides the stage without AttemptStageChange: no timers start or stop, no question
        /// index changes, only StageChanged is raised and wasTimeout is false. Setting ChartEnded
        /// twice this way makes the ChartEnded branch refuse further requests.
        /// </summary>
        public void SetStage(QuestionStage stage, int eventOffsetMS)
        {
            m_PreviousQuestionStage = m_CurrentQuestionStage;
            m_CurrentQuestionStage = stage;
            StageEventArgs args = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, false, eventOffsetMS);
            StageChanged(this, args);
        }

        /// <summary>
        /// Forces an answer of Yes if there is a current question and the stage is at Answer.
        /// </summary>
        /// <returns></returns>
        public bool ForceYes(int eventOffsetMS)
        {
            // Only the Answer stage records the answer. In Onset or Wait the call is accepted as a
            // no-op returning true, and in any other stage it returns false.
            if (m_CurrentQuestionStage == QuestionStage.Answer)
            {
                return AttemptStageChange_DoAnswer(false, StageChangeForcedAnswerType.Yes, eventOffsetMS);
            }
            else if (m_CurrentQuestionStage == QuestionStage.Onset)
            {
                //nothing
                return true;
            }
            else if (m_CurrentQuestionStage == QuestionStage.Wait)
            {
                //nothing
                return true;
            }

            return false;
        }

        public bool ForceNo(int eventOffsetMS)
        {
            // Same rules as ForceYes, with answer type No.
            if (m_CurrentQuestionStage == QuestionStage.Answer)
            {
                return AttemptStageChange_DoAnswer(false, StageChangeForcedAnswerType.No, eventOffsetMS);
            }
            else if (m_CurrentQuestionStage == QuestionStage.Onset)
            {
                //nothing
                return true;
            }
            else if (m_CurrentQuestionStage == QuestionStage.Wait)
            {
                //nothing
                return true;
            }

            return false;
        }

        public bool ForceNone(int eventOffsetMS)
        {
            // Same rules as ForceYes, with answer type None.
            if (m_CurrentQuestionStage == QuestionStage.Answer)
            {
                return AttemptStageChange_DoAnswer(false, StageChangeForcedAnswerType.None, eventOffsetMS);
            }
            else if (m_CurrentQuestionStage == QuestionStage.Onset)
            {
                //nothing
                return true;
            }
            else if (m_CurrentQuestionStage == QuestionStage.Wait)
            {
                //nothing
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets a stage changing event with a StageChangeForcedAnswerType.Empty
        /// </summary>
        /// <returns></returns>
        public bool AutoMarkAnswer(int eventOffsetMS)
        {
            // Has no Onset or Wait special case: outside Answer, AttemptStageChange_DoAnswer
            // returns false.
            return AttemptStageChange_DoAnswer(false, StageChangeForcedAnswerType.Empty, eventOffsetMS);
        }


        // changes the currentQuestionStage if the knapsack sequence has not yet been completed

        private bool AttemptStageChange(bool wasTimeout, int eventOffsetMS)
        {
            // Computed before the null check because GetNextUnaskedQuestionIndex handles a null
            // provider itself; the call also refreshes IsAsked flags. It is -1 when every other
            // question is asked and whenever there is no active question.
            bool lastQuestion = GetNextUnaskedQuestionIndex() == -1;

            if (m_activeQuestionList == null)
                return false;

            QuestionListProvider questionList = m_activeQuestionList;

            //transition from question stage: None
            if (m_CurrentQuestionStage == QuestionStage.None)
            {
                StageEventArgs newStateEvent = null;
                // None with previous ChartEnded comes from the ChartEnded-to-None step below, and
                // the current sequence continues from here without a new Begining countdown.
                if (m_PreviousQuestionStage == QuestionStage.ChartEnded)
                {
                    //if there was a previous question stage, check because we may have an extra Sequence
                    if (questionList.ActiveQuestionIndex != -1)
                    {
                        // With an active index the stage goes straight to Onset and no countdown
                        // is started; this path returns false even though the stage changed.
                        m_PreviousQuestionStage = m_CurrentQuestionStage;
                        m_CurrentQuestionStage = QuestionStage.Onset;
                        newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                        StageChanged(this, newStateEvent);
                        StageNowOnset(this, newStateEvent);

                        return false;
                    }
                    else
                    {
                        // With no active index the stage stays None and StageChartEnded is raised
                        // again with ChartEnded as the previous stage, so every further request
                        // repeats this.
                        newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                        StageChanged(this, newStateEvent);
                        StageChartEnded(this, newStateEvent);
                        return false;
                    }

                }

                //#1  Starting the countdown
                StartCountdown(InitialQuestionInterval);
                //#2  Sending the stage change notification
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                // The Begining countdown just started (3 s by default) later reaches the
                // wasTimeout branch below that moves to FirstOnset.
                m_CurrentQuestionStage = QuestionStage.Begining;
                newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowBegining(this, newStateEvent);
                return true;
            }

            
           
            // ExamEnded and ChartEnded each step back to None on the next request, raising
            // StageExamEnded or StageChartEnded.
            if (m_CurrentQuestionStage == QuestionStage.ExamEnded)
            {
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.None;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageExamEnded(this, newStateEvent);
                return true;
            }
            else if (m_CurrentQuestionStage == QuestionStage.ChartEnded)
            {
                // Only SetStage can produce ChartEnded after ChartEnded, because the transition
                // into ChartEnded below comes from Answer or Wait; such a request is refused.
                if (m_PreviousQuestionStage == QuestionStage.ChartEnded)
                {
                    return false;
                }

                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.None;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageChartEnded(this, newStateEvent);
                return true;
            }
            else if (lastQuestion && questionList.ActiveQuestion == null && HasNextSequence == false)
            {
                // The test groups as (no timeout, countdown stopped and Answer) or (timeout and
                // Wait): an answer given after the inter-question countdown, or a Wait whose
                // countdown expired. With no active question and no sequence left this ends the
                // exam; any other case falls through to the ordinary transitions.
                if (wasTimeout == false && m_CountdownTimerIsRunning == false && m_CurrentQuestionStage == QuestionStage.Answer ||
                    wasTimeout == true && m_CurrentQuestionStage == QuestionStage.Wait)
                {
                    StopOnsetToOnsetTimer();

                    AddAskedQuestion(questionList.ActiveQuestion);

                    m_PreviousQuestionStage = m_CurrentQuestionStage;
                    m_CurrentQuestionStage = QuestionStage.ExamEnded;
                    StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                    StageChanged(this, newStateEvent);
                    StageReachedExamEnd(this, newStateEvent);

                    return true;
                }

            }
            else if (lastQuestion && questionList.ActiveQuestion == null && HasNextSequence == true)
            {
                // Same test, but another sequence remains, so the stage becomes ChartEnded. The
                // next request moves to None, and the one after resumes at Onset.
                if (wasTimeout == false && m_CountdownTimerIsRunning == false && m_CurrentQuestionStage == QuestionStage.Answer ||
                    wasTimeout == true && m_CurrentQuestionStage == QuestionStage.Wait)
                {
                    StopOnsetToOnsetTimer();

                    AddAskedQuestion(questionList.ActiveQuestion);

                    m_PreviousQuestionStage = m_CurrentQuestionStage;
                    m_CurrentQuestionStage = QuestionStage.ChartEnded;
                    StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                    StageChanged(this, newStateEvent);
                    StageReachedChartEnd(this, newStateEvent);

                    return true;
                }
            }




            // The initial Begining countdown has expired, so the first question is shown. A
            // non-timeout request during Begining matches no branch and returns false.
            if (wasTimeout && m_CurrentQuestionStage == QuestionStage.Begining)
            {
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.FirstOnset;
                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowFirstOnset(this, newStateEvent);
                return true;
            }
            else if (wasTimeout == false && m_CurrentQuestionStage == QuestionStage.Onset)
            {
                // DoQuestionProcessing may reask or move the question and change
                // ActiveQuestionIndex, so it must run before the question is recorded as asked.
                // Only the question active after it is marked, and then the inter-question
                // countdown and onset timer start.
                DoQuestionProcessing();

                AddAskedQuestion(questionList.ActiveQuestion);

                m_JumpedFromStage = QuestionStage.None;
                // StartCountdown restarts from tick 0 even if a countdown is still running.
                StartCountdown(QuestionInterval);
                     
                StartOnsetToOnsetTimer();
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Offset;
                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowOffset(this, newStateEvent);
                return true;
            }
            else if (wasTimeout == false && m_CurrentQuestionStage == QuestionStage.FirstOnset)
            {
                // Same as the Onset branch; FirstOnset differs only in how it was reached, from
                // Begining.
                DoQuestionProcessing();

                AddAskedQuestion(questionList.ActiveQuestion);

                m_JumpedFromStage = QuestionStage.None;
                StartCountdown(QuestionInterval);

                StartOnsetToOnsetTimer();
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Offset;
                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowOffset(this, newStateEvent);
                return true;
            }
            else if (wasTimeout == false && m_CurrentQuestionStage == QuestionStage.Offset)
            {
                // Starts the 10 s answer timer while the inter-question countdown keeps running.
                StartAnswerTimeoutTimer();
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Answer;
                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowAnswer(this, newStateEvent);
                return true;
            }
            else if (m_CurrentQuestionStage == QuestionStage.Answer)
            {
                // Any request in Answer, whether from a timeout or not, is handled as an unmarked
                // answer of type Empty.
                return AttemptStageChange_DoAnswer(wasTimeout, StageChangeForcedAnswerType.Empty, eventOffsetMS);
            }
            else if (wasTimeout && m_CurrentQuestionStage == QuestionStage.Wait && m_JumpedFromStage == QuestionStage.Wait)
            {
                // Same as the next branch, and also clears m_JumpedFromStage.
                m_JumpedFromStage = QuestionStage.None;
                StopOnsetToOnsetTimer();
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Onset;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowOnset(this, newStateEvent);

                return true;
            }
            else if (wasTimeout && m_CurrentQuestionStage == QuestionStage.Wait)
            {
                // The inter-question countdown ended while waiting, so the onset timer stops and
                // the next question is shown. A non-timeout request in Wait reaches the final
                // return false, so a key press or click cannot cut the wait short.
                StopOnsetToOnsetTimer();
                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Onset;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowOnset(this, newStateEvent);

                return true;
            }

            // Reached for requests that fit no transition, such as a click during Begining or
            // Wait.
            return false;
           
            
        }

        /// <summary>
        /// Runs just before the active question is marked asked. If it was already asked, the
        /// provider reasks it, and the index is then read again from GetNextUnaskedQuestionIndex.
        /// Otherwise, an unasked question earlier than the active index triggers a move from the
        /// active index to that slot. For example, active 3 and unasked 1 moves the question from 3
        /// to 1 and makes 1 active. When both indexes are -1, the index becomes 0.
        /// </summary>
        private void DoQuestionProcessing()
        {
            if (m_activeQuestionList == null)
                return;

            if (IsAsked(m_activeQuestionList.ActiveQuestion))
            {
                ReaskQuestion(m_activeQuestionList.ActiveQuestion);
                m_activeQuestionList.ActiveQuestionIndex = GetNextUnaskedQuestionIndex();
            }
            else
            {
                int nextUnaskedIndex = GetNextUnaskedQuestionIndex();
                if (nextUnaskedIndex != -1 && nextUnaskedIndex < m_activeQuestionList.ActiveQuestionIndex)
                {
                    MoveCurrentQuestion(nextUnaskedIndex);
                    m_activeQuestionList.ActiveQuestionIndex = nextUnaskedIndex;
                }
                else if (nextUnaskedIndex == m_activeQuestionList.ActiveQuestionIndex)
                {
                    m_activeQuestionList.ActiveQuestionIndex = 0;
                }
            }
        }

        /// <summary>
        /// Leaves Answer based on the timers. A non-timeout answer after the countdown finished
        /// goes straight to Onset with the next unasked index. An answer or timeout while the
        /// countdown still runs goes to Wait, whose countdown timeout moves on later. A timeout
        /// with both timers stopped goes to Onset. Returns true whenever the stage is Answer and a
        /// provider exists, even when no branch applies, such as a timeout while the answer timer
        /// still runs.
        /// </summary>
        private bool AttemptStageChange_DoAnswer(bool wasTimeout, StageChangeForcedAnswerType wasForced, int eventOffsetMS)
        {
            if (m_CurrentQuestionStage != QuestionStage.Answer)
                return false;

            if (m_activeQuestionList == null)
                return false;

            // Captured before ActiveQuestionIndex changes so the event args report the question
            // that was answered, together with the forced answer type.
            Question currentQuestion = m_activeQuestionList.ActiveQuestion;

            if (m_CountdownTimerIsRunning == false && wasTimeout == false)
            {
                StopAnswerTimeoutTimer();
                StopOnsetToOnsetTimer();

                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Onset;

                // Set before the events are raised so their handlers already see the next question
                // as active.
                m_activeQuestionList.ActiveQuestionIndex = GetNextUnaskedQuestionIndex();

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, currentQuestion, wasForced, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowOnset(this, newStateEvent);
            }
            else if (m_CountdownTimerIsRunning == true)
            {
                StopAnswerTimeoutTimer();

                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Wait;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, currentQuestion, wasForced, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowWait(this, newStateEvent);
            }
            else if (m_AnswerTimeoutTimerIsRunning == false && m_CountdownTimerIsRunning == true && wasTimeout == true)
            {
                StopAnswerTimeoutTimer();

                m_PreviousQuestionStage = m_CurrentQuestionStage;
                m_CurrentQuestionStage = QuestionStage.Wait;

                StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, currentQuestion, wasForced, eventOffsetMS);
                StageChanged(this, newStateEvent);
                StageNowWait(this, newStateEvent);
            }
            else if (m_AnswerTimeoutTimerIsRunning == false && m_CountdownTimerIsRunning == false)
            {
                if (wasTimeout == true)
                {
                    StopAnswerTimeoutTimer();
                    StopOnsetToOnsetTimer();

                    m_PreviousQuestionStage = m_CurrentQuestionStage;
                    m_CurrentQuestionStage = QuestionStage.Onset;

                    m_activeQuestionList.ActiveQuestionIndex = GetNextUnaskedQuestionIndex();

                    StageEventArgs newStateEvent = new StageEventArgs(m_PreviousQuestionStage, m_CurrentQuestionStage, wasTimeout, currentQuestion, wasForced, eventOffsetMS);
                    StageChanged(this, newStateEvent);
                    StageNowOnset(this, newStateEvent);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the hold-key flag and the inter-question interval from the current profile. Any
        /// exception is swallowed and leaves whatever was assigned before it. Such exceptions
        /// include an unparsable boolean or a value that is not exactly a boxed int, since the
        /// (int) cast unboxes. The initial 3 s interval and the 10 s answer timeout are not
        /// configured here.
        /// </summary>
        public void LoadSettingFromConfig()
        {
            try
            {
                IConfig config = Global.UserProfileManager.CurrentProfile.Config;

                m_NeedToHoldKeyDown = Boolean.Parse(config.GetValue("questions-sequences.hold-space-during-question").ToString());

                if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    // 10 ms makes the one-second countdown expire on its first tick, since 0 + 1
                    // >= 0.01.
                    m_InterQuestionTime = TimeSpan.FromMilliseconds(10);
                }
                else
                {

                    string unit = (string)config.GetValue("questions-sequences.unit");
                    int seconds;
                    // An empty or null unit leaves the interval unchanged.
                    if (unit != null && unit != String.Empty)
                    {
                        seconds = (int)config.GetValue("questions-sequences.charts");

                        // Unit "s" in any letter case means seconds, and any other unit means
                        // milliseconds; for example, 21000 with unit "ms" gives 21 s.
                        if (string.Compare(unit, "s", true) == 0)
                            m_InterQuestionTime = TimeSpan.FromSeconds(seconds);
                        else
                            m_InterQuestionTime = TimeSpan.FromMilliseconds(seconds);
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        private void StartOnsetToOnsetTimer()
        {
            // Each onset period counts from 0; StopOnsetToOnsetTimer also zeroes the count.
            m_CurrentOnsetToOnsetTick = 0;
            m_OnsetToOnsetTimerIsRunning = true;

            m_OnsetToOnsetTimer.IsEnabled = true;
            m_OnsetToOnsetTimer.Start();
        }

        private void StopOnsetToOnsetTimer()
        {
            m_OnsetToOnsetTimer.Stop();
            m_OnsetToOnsetTimerIsRunning = false;
            m_OnsetToOnsetTimer.IsEnabled = false;
            m_CurrentOnsetToOnsetTick = 0;

        }

        private void StartAnswerTimeoutTimer()
        {
            // The flag set here is what AttemptStageChange_DoAnswer checks, not the timer itself.
            m_AnswerTimeoutTick = 0;
            m_AnswerTimeoutTimerIsRunning = true;

            m_AnswerTimeoutTimer.IsEnabled = true;
            m_AnswerTimeoutTimer.Start();
           
        }

        private void StopAnswerTimeoutTimer()
        {
            m_AnswerTimeoutTimer.Stop();
            m_AnswerTimeoutTimerIsRunning = false;
            m_AnswerTimeoutTimer.IsEnabled = false;
            m_AnswerTimeoutTick = 0;
        }

        private void StartCountdown(TimeSpan countdownInterval)
        {
            // Stops any running countdown so the new delay and a zero tick count start together.
            m_CurrentDelay = countdownInterval;

            m_CountdownTimer.Stop();
            m_CurrentCountdownTick = 0;

            m_CountdownTimerIsRunning = true;

            m_CountdownTimer.Start();
        }

        private void StopCountdown()
        {
            m_CountdownTimer.Stop();
            m_CurrentCountdownTick = 0;

            m_CountdownTimerIsRunning = false;
        }


        /// <summary>
        /// Stops the ticker on the current question stage if the countdown is running.  If the 
        /// countdown is not running, does nothing.
        /// </summary>
        /// <returns></returns>
        public bool GotoToCountdownExpired(int eventOffsetMS)
        {
            // Mirrors a natural expiry by raising the same two events, then also performs the
            // timeout stage change, which the tick handler alone does not. Returns true whenever a
            // countdown was running, whatever AttemptStageChange decided.
            if (m_CountdownTimerIsRunning == true)
            {
                StopCountdown();
                CountdownTimerTicked(this, EventArgs.Empty);
                CountdownTimerExpired(this, EventArgs.Empty);
                AttemptStageChange(true, eventOffsetMS);
                return true;
            }

            return false;
        }
        public bool UserRequestedCancelQuestion(int eventOffsetMS)
        {
            // Refused when no countdown runs or during the initial Begining countdown. In Offset
            // it first steps into Answer and expires the new answer timer at once, while in Answer
            // it only expires that timer. The final timeout request then finds both timers
            // stopped. Answer goes to Onset with the next unasked index. Wait goes to Onset, or to
            // ExamEnded or ChartEnded when no question is active.
            if (m_CountdownTimerIsRunning == true && CurrentQuestionStage != QuestionStage.Begining)
            {
                StopCountdown();
                CountdownTimerTicked(this, EventArgs.Empty);
                CountdownTimerExpired(this, EventArgs.Empty);
                if (CurrentQuestionStage == QuestionStage.Offset)
                {
                    //go to answer stage
                    AttemptStageChange(false, eventOffsetMS);
                    //make it timeout
                    StopAnswerTimeoutTimer();
                    AnswerTimerExpired(this, EventArgs.Empty);
                }
                else if (CurrentQuestionStage == QuestionStage.Answer)
                {
                    //make it timeout
                    StopAnswerTimeoutTimer();
                    AnswerTimerExpired(this, EventArgs.Empty);
                }

                AttemptStageChange(true, eventOffsetMS);
                return true;
            }

            return false;
        }



        private void m_OnsetToOnsetTimer_Tick(object sender, EventArgs e)
        {
            // This counter never expires by itself; it only reports each elapsed second through
            // OnsetToOnsetTimerTicked.
            m_CurrentOnsetToOnsetTick++;
            if (m_OnsetToOnsetTimer.IsEnabled == true)
                m_OnsetToOnsetTimer.Start();
            OnsetToOnsetTimerTicked(this, EventArgs.Empty);
        }

        //called when the countdown timer ticks
        private void m_CountdownTimer_Tick(object sender, EventArgs e)
        {
            // Expires on the tick that would reach the delay. A 3 s delay counts ticks to 1 and 2
            // and expires on the third. A 2.5 s delay also expires on the third tick, since 3 >=
            // 2.5, so fractional delays round up to whole seconds. The handler only raises events;
            // moving the stage is left to CountdownTimerExpired handlers or to ChangeStage(true,
            // ...).
            if (m_CurrentCountdownTick + 1 >= m_CurrentDelay.TotalSeconds)
            {
                //We've hit our mark so stop checking... countdown has expired
                StopCountdown();
                CountdownTimerTicked(this, EventArgs.Empty);
                CountdownTimerExpired(this, EventArgs.Empty);
            }
            else
            {
                m_CurrentCountdownTick++;
                CountdownTimerTicked(this, EventArgs.Empty);
                m_CountdownTimer.Start();
            }
        }


        private void m_AnswerTimeoutTimer_Tick(object sender, EventArgs e)
        {
            // Compares in milliseconds: with 10 s, the first nine ticks advance the counter, and
            // the tenth gives 10 * 1000 >= 10000 and expires. Like the countdown, it only raises
            // AnswerTimerExpired and leaves the stage alone.
            if (((m_AnswerTimeoutTick + 1) * 1000) >= m_AnswerTimeoutTime.TotalMilliseconds)
            {
                //We've hit our mark so stop checking... countdown has expired
                StopAnswerTimeoutTimer();

                AnswerTimerExpired(this, EventArgs.Empty);
            }
            else
            {
                m_AnswerTimeoutTick++;
                m_AnswerTimeoutTimer.Start();
            }
        }



        /// <summary>
        /// Shared by all stage events. The args carry previous and new stage, the timeout flag and
        /// the event offset, and answer transitions also carry the answered question and the forced
        /// answer type.
        /// </summary>
        public delegate void StageChangeEventHandler(object sender, StageEventArgs e);
    }
}
