/*
 * Displays a question in a rich text box beside a three-lamp stoplight and lets the host drive it
 * through dependency properties. StageIndex picks which lamp is lit, and a stage-change event from
 * the shared UIContext turns off question editing during the Offset and Answer stages.
 * Highlighting works on the rich text box's undo stack: each HighlightText call first undoes every
 * undoable action, which removes the previous highlight before the new one is applied.
 * CommitAndClearUndo sets a new baseline so later undos stop there. Double-clicking the progress
 * bar raises a bubbling cancel request for the host to handle.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CPSProUI.Providers;

namespace CPSProUI.SequenceManagement
{
    public partial class OnsetStoplight : System.Windows.Controls.UserControl
    {
        private readonly QuestionTypesProvider _questionTypesProvider;
        private readonly AnswerTypesProvider _answerTypesProvider;

        public OnsetStoplight()
        {
            // Both providers are created and filled before InitializeComponent, so they already
            // hold their types when the XAML content is built.
            _answerTypesProvider = new AnswerTypesProvider();
            _answerTypesProvider.FillTypes();
            _questionTypesProvider = new QuestionTypesProvider();
            _questionTypesProvider.FillTypes();
            InitializeComponent();
        }

        /// <summary>
        /// Receives the shared stage manager's changes while the control is loaded. During Offset
        /// or Answer, edit mode is switched off and locked. In any other stage, the toggle is
        /// enabled again but left unchecked.
        /// </summary>
        private void QuestionStageManager_StageChanged(object sender, StageEventArgs e)
        {
            if (e.NewValue == QuestionStage.Offset || e.NewValue == QuestionStage.Answer)
            {
                toggleQuestionEdit.IsChecked = false;
                toggleQuestionEdit.IsEnabled = false;
                // Pulls keyboard focus from the rich text box back onto the control, so typing
                // stops reaching the question text.
                Focus();
                return;
            }
            toggleQuestionEdit.IsEnabled = true;
        }

        /// <summary>
        /// Subscribes on Loaded and unsubscribes on Unloaded, so a control that is loaded again
        /// does not keep a second handler. If the stage manager is null at load, no stage changes
        /// are received.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            if (UIContext.CurrentContext.QuestionStageManager != null)
            {
                UIContext.CurrentContext.QuestionStageManager.StageChanged += new QuestionStageManager.StageChangeEventHandler(QuestionStageManager_StageChanged);
            }
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            if (UIContext.CurrentContext.QuestionStageManager != null)
            {
                // Removing a newly created delegate works because delegates compare equal when
                // their target and method match.
                UIContext.CurrentContext.QuestionStageManager.StageChanged -= new QuestionStageManager.StageChangeEventHandler(QuestionStageManager_StageChanged);
            }
        }

        public static readonly DependencyProperty QuestionProperty =
            DependencyProperty.Register("Question", typeof(CPSProUI.QuestionEditor.Model.Question), typeof(OnsetStoplight), new UIPropertyMetadata(null));

        public CPSProUI.QuestionEditor.Model.Question Question
        {
            get { return (CPSProUI.QuestionEditor.Model.Question)GetValue(QuestionProperty); }
            set { SetValue(QuestionProperty, value); }
        }

        /// <summary>
        /// StageIndex selects the lit lamp (0 green, 1 yellow, 2 orange, 3 red). The change
        /// callback is where the lamps get painted.
        /// </summary>
        public static DependencyProperty StageIndexProperty =
            DependencyProperty.Register("StageIndex", typeof(int), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnStageIndexChanged)));

        public int StageIndex
        {
            get { return (int)GetValue(StageIndexProperty); }
            set { SetValue(StageIndexProperty, value); }
        }

        /// <summary>
        /// Only the values 0 to 3 repaint the lamps; any other value is logged and leaves the
        /// previous fills in place. Setting the default 0 again does not raise a change, so the
        /// initial lamp fills come from the XAML.
        /// </summary>
        private static void OnStageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnsetStoplight stoplight = (OnsetStoplight)d;
            int stageIndex = (int)e.NewValue;
            Log.Debug("OnsetStoplight", "StageIndex Changed: Value is now = " + stageIndex.ToString());
            if (stageIndex == 0)
            {
                stoplight.ellipseGreen.Fill = Brushes.Green;
                stoplight.ellipseRed.Fill = Brushes.Transparent;
                stoplight.ellipseYellow.Fill = Brushes.Transparent;
                return;
            }
            if (stageIndex == 1)
            {
                stoplight.ellipseGreen.Fill = Brushes.Transparent;
                stoplight.ellipseRed.Fill = Brushes.Transparent;
                stoplight.ellipseYellow.Fill = Brushes.Yellow;
                return;
            }
            if (stageIndex == 2)
            {
                stoplight.ellipseGreen.Fill = Brushes.Transparent;
                stoplight.ellipseRed.Fill = Brushes.Transparent;
                // Stage 2 reuses the yellow lamp with an orange brush, so there are only three
                // ellipses for four stages.
                stoplight.ellipseYellow.Fill = Brushes.Orange;
                return;
            }
            if (stageIndex == 3)
            {
                stoplight.ellipseGreen.Fill = Brushes.Transparent;
                stoplight.ellipseRed.Fill = Brushes.Red;
                stoplight.ellipseYellow.Fill = Brushes.Transparent;
            }
        }

        public static DependencyProperty CurrentCountdownTickProperty =
            DependencyProperty.Register("CurrentCountdownTick", typeof(int), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

        public int CurrentCountdownTick
        {
            get { return (int)GetValue(CurrentCountdownTickProperty); }
            set { SetValue(CurrentCountdownTickProperty, value); }
        }

        public static DependencyProperty CurrentCountdownLabelProperty =
            DependencyProperty.Register("CurrentCountdownLabel", typeof(string), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));

        public string CurrentCountdownLabel
        {
            get { return (string)GetValue(CurrentCountdownLabelProperty); }
            set { SetValue(CurrentCountdownLabelProperty, value); }
        }

        public static DependencyProperty CurrentOnsetToOnsetTickProperty =
            DependencyProperty.Register("CurrentOnsetToOnsetTick", typeof(int), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCurrentOnsetToOnsetTickChanged)));

        public int CurrentOnsetToOnsetTick
        {
            get { return (int)GetValue(CurrentOnsetToOnsetTickProperty); }
            set { SetValue(CurrentOnsetToOnsetTickProperty, value); }
        }

        private static void OnCurrentOnsetToOnsetTickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnsetStoplight stoplight = (OnsetStoplight)d;
        }

        /// <summary>
        /// Delay defaults to 10. Its callback only writes the new value to the debug log.
        /// </summary>
        public static DependencyProperty DelayProperty =
            DependencyProperty.Register("Delay", typeof(int), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnDelayChanged)));

        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        private static void OnDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int delay = (int)e.NewValue;
            Log.Debug("OnsetStoplight", "Delay Changed: Value is now = " + delay.ToString());
        }

        public static DependencyProperty ShowOnsetToOnsetTimerProperty =
            DependencyProperty.Register("ShowOnsetToOnsetTimer", typeof(bool), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public bool ShowOnsetToOnsetTimer
        {
            get { return (bool)GetValue(ShowOnsetToOnsetTimerProperty); }
            set { SetValue(ShowOnsetToOnsetTimerProperty, value); }
        }

        public static DependencyProperty IsTtsEnabledProperty =
            DependencyProperty.Register("IsTtsEnabled", typeof(bool), typeof(OnsetStoplight),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public bool IsTtsEnabled
        {
            get { return (bool)GetValue(IsTtsEnabledProperty); }
            set { SetValue(IsTtsEnabledProperty, value); }
        }

        public QuestionTypesProvider QuestionTypes
        {
            get { return _questionTypesProvider; }
        }

        public AnswerTypesProvider AnswerTypes
        {
            get { return _answerTypesProvider; }
        }

        /// <summary>
        /// Bubbling routed event, so any ancestor element can handle the cancel request without
        /// holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent UserRequestedCancelQuestionEvent =
            EventManager.RegisterRoutedEvent("UserRequestedCancelQuestion", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OnsetStoplight));

        public event RoutedEventHandler UserRequestedCancelQuestion
        {
            add { AddHandler(UserRequestedCancelQuestionEvent, value); }
            remove { RemoveHandler(UserRequestedCancelQuestionEvent, value); }
        }

        /// <summary>
        /// Measures the rich text box with the size the base layout returned, so the box's desired
        /// size is refreshed on each measure pass.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            theRtfBox.Measure(size);
            return size;
        }

        public void CommitChanges()
        {
            theRtfBox.CommitEdit();
        }

        private void ProgressBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(UserRequestedCancelQuestionEvent));
        }

        /// <summary>
        /// Checking the toggle puts focus into the rich text box for editing; unchecking moves
        /// focus back to the control itself.
        /// </summary>
        private void toggleQuestionEdit_CheckToggled(object sender, RoutedEventArgs e)
        {
            if (toggleQuestionEdit.IsChecked.Value)
            {
                theRtfBox.Focus();
                return;
            }
            Focus();
        }

        /// <summary>
        /// Undoes one action at a time until CanUndo is false. Dispatcher.Invoke blocks the caller
        /// until the loop finishes on the box's UI thread. The undo stops at the last point
        /// CommitAndClearUndo reset.
        /// </summary>
        public void UndoAllActions()
        {
            if (theRtfBox == null)
            {
                Log.LogError("Attempted to undoall when theRtfBox was null", null);
                return;
            }
            theRtfBox.Dispatcher.Invoke(new Action(() =>
            {
                while (theRtfBox.CanUndo)
                {
                    theRtfBox.Undo();
                }
            }));
        }

        /// <summary>
        /// Turning IsUndoEnabled off clears the box's undo stack, and turning it on again starts an
        /// empty one. After this call, UndoAllActions cannot roll back past the current text and
        /// formatting.
        /// </summary>
        public void CommitAndClearUndo()
        {
            if (theRtfBox == null)
            {
                Log.LogError("Attempted to commit changes when the RichTextBox was null", null);
                return;
            }
            theRtfBox.Dispatcher.Invoke(new Action(() =>
            {
                theRtfBox.CommitEdit();
                theRtfBox.IsUndoEnabled = false;
                theRtfBox.IsUndoEnabled = true;
            }));
        }

        /// <summary>
        /// Offsets are counted in the range's plain text, where each paragraph end counts as a
        /// newline. Out-of-range requests return silently: for a 10-character text, startIndex 8
        /// with length 3 is ignored, because 8 + 3 &gt; 10. The background defaults to Azure when
        /// no brush is given.
        /// </summary>
        public void HighlightText(int startIndex, int length, Brush highlightColor = null, FontWeight? fontWeight = null, double? fontSizeIncrease = null)
        {
            if (theRtfBox == null)
            {
                Log.LogError("Attempted to highlight when theRtfBox was null", null);
                return;
            }
            theRtfBox.Dispatcher.Invoke(new Action(() =>
            {
                TextRange fullRange = new TextRange(theRtfBox.Document.ContentStart, theRtfBox.Document.ContentEnd);
                int textLength = fullRange.Text.Length;
                if (startIndex < 0 || startIndex >= textLength || length <= 0 || startIndex + length > textLength)
                {
                    return;
                }
                // Clears the previous highlight, along with any other undoable edits, so only one
                // highlight is visible at a time. This runs synchronously because it is already on
                // the dispatcher's thread.
                UndoAllActions();
                TextPointer start = GetTextPointerAtOffset(theRtfBox.Document.ContentStart, startIndex);
                // The end is counted from the start pointer, so length is measured in text
                // characters, with each paragraph end counted as a line break as in the plain text.
                TextPointer end = GetTextPointerAtOffset(start, length);
                // The walk returns null when it runs past the document content. In that case, or
                // when the two pointers are equal, nothing is applied.
                if (start != null && end != null && start.CompareTo(end) < 0)
                {
                    TextRange range = new TextRange(start, end);
                    range.ApplyPropertyValue(TextElement.BackgroundProperty, highlightColor ?? Brushes.Azure);
                    if (fontWeight.HasValue)
                    {
                        range.ApplyPropertyValue(TextElement.FontWeightProperty, fontWeight.Value);
                    }
                    if (fontSizeIncrease.HasValue)
                    {
                        // When the range mixes font sizes, GetPropertyValue returns
                        // DependencyProperty.UnsetValue rather than a double, so no size increase
                        // is applied.
                        object currentSize = range.GetPropertyValue(TextElement.FontSizeProperty);
                        if (currentSize is double)
                        {
                            double size = (double)currentSize;
                            range.ApplyPropertyValue(TextElement.FontSizeProperty, size + fontSizeIncrease.Value);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Walks context positions forward from start until offset characters have been counted.
        /// Text runs add their length, and a Paragraph's closing tag adds
        /// Environment.NewLine.Length; other element tags add nothing. For example, with paragraphs
        /// "ab" and "cd", offset 5 counts 2 for "ab" and 2 for the break, then lands one character
        /// into "cd".
        /// </summary>
        private TextPointer GetTextPointerAtOffset(TextPointer start, int offset)
        {
            TextPointer pointer = start;
            int counted = 0;
            for (; pointer != null; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int runLength = pointer.GetTextRunLength(LogicalDirection.Forward);
                    if (counted + runLength >= offset)
                    {
                        // The target lies inside or at the end of this run. With offset 0, this
                        // returns the start of the first run.
                        return pointer.GetPositionAtOffset(offset - counted);
                    }
                    counted += runLength;
                }
                else if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd
                    && pointer.GetAdjacentElement(LogicalDirection.Forward) is Paragraph)
                {
                    // A paragraph end counts as a line break, as it does in the range's plain text.
                    int breakLength = Environment.NewLine.Length;
                    if (counted + breakLength >= offset)
                    {
                        // An offset inside the line break, such as 3 in the example above, stays
                        // before the paragraph's closing tag. An offset exactly at its end, such
                        // as 4, moves past the tag.
                        return counted + breakLength > offset ? pointer : pointer.GetNextContextPosition(LogicalDirection.Forward);
                    }
                    counted += breakLength;
                }
            }
            return null;
        }
    }
}
