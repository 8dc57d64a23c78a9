/*
 * Shows one chart's question sequence as a row of equal-width bars inside the template's
 * StackPanel "theSequenceStack", and keeps the chart's Selected flag in step with this toggle's
 * IsIncluded property. OnLoaded finds the stack, copies the chart's Selected flag into IsIncluded
 * and builds the bars. RefreshSequence clears and rebuilds them again whenever SequencedQuestions,
 * IsIncluded, Width or Height change. SelectAllType and DeselectAllType change inclusion on the
 * existing bars by question type. Both they and the IsIncluded callback wrap their changes in the
 * chart's BeginUpdateSelected/EndUpdateSelected pair.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.SequenceManagement
{
    public class SequenceQuestionSelectionButton : ToggleButton
    {
        /// <summary>
        /// Defaults to an empty string; the change callback does nothing.
        /// </summary>
        public static DependencyProperty SequenceNameProperty = DependencyProperty.Register("SequenceName", typeof(string), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSequenceNameChanged)));
        public static DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShowTitleChanged)));
        /// <summary>
        /// Registered with the concrete List type, which the CLR getter below casts back to; any
        /// change rebuilds the bars through OnSequencedQuestionsChanged.
        /// </summary>
        public static DependencyProperty SequencedQuestionsProperty = DependencyProperty.Register("SequencedQuestions", typeof(System.Collections.Generic.List<Prinonia.Polygraph.Analysis.Question>), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSequencedQuestionsChanged)));
        /// <summary>
        /// Has no change callback, so a new size reaches only bars built by the next
        /// RefreshSequence.
        /// </summary>
        public static DependencyProperty LabelSizeProperty = DependencyProperty.Register("LabelSize", typeof(double), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Like LabelSize, read only when bars are built, so a change shows after the next rebuild.
        /// </summary>
        public static DependencyProperty ColorfulProperty = DependencyProperty.Register("Colorful", typeof(bool), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Defaults to true; OnIsIncludedChanged writes every change through to the chart's
        /// Selected flag.
        /// </summary>
        public static DependencyProperty IsIncludedProperty = DependencyProperty.Register("IsIncluded", typeof(bool), typeof(SequenceQuestionSelectionButton), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIsIncludedChanged)));

        private double m_totalWidth = 0;
        /// <summary>
        /// Width given to each bar, the stack's ActualWidth divided by the question count, e.g. 300
        /// / 6 questions = 50 per bar.
        /// </summary>
        private double m_barWidth = 0;
        private double m_totalHeight = 0;
        /// <summary>
        /// Template part found in OnLoaded; until then RefreshSequence returns without building
        /// anything.
        /// </summary>
        StackPanel m_SequenceStack = null;
        /// <summary>
        /// Supplied by the constructor and read directly by OnIsIncludedChanged, RefreshSequence
        /// and both type selection methods.
        /// </summary>
        Chart m_Chart = null;

        public SequenceQuestionSelectionButton(Chart chart)
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            m_Chart = chart;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

        }
        /// <summary>
        /// The template lookup runs here, so bars exist only once the control is loaded; any
        /// exception is logged and swallowed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.Template != null)
            {
                try
                {
                    m_SequenceStack = this.Template.FindName("theSequenceStack", this) as StackPanel;
                    if (m_SequenceStack == null)
                    {
                        Log.Debug("Sequences", "SequenceQuestionSelectionButton OnLoad theSequenceStack not found");
                    }

                    if (m_Chart != null)
                    {
                        // Triggers OnIsIncludedChanged only when the value differs from the
                        // current one, e.g. chart.Selected false against the default true, which
                        // then writes back to the chart and rebuilds.
                        IsIncluded = m_Chart.Selected;
                    }

                    RefreshSequence();
                }
                catch (System.Exception ex)
                {
                    Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Destroy removes both handlers, so if this button is loaded again OnLoaded does not
        /// rerun.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Destroy();
        }
        public void Destroy()
        {
            try
            {
                this.Loaded -= OnLoaded;
                this.Unloaded -= OnUnloaded;
                string sequenceName = SequenceName;
            }
            catch (System.Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }
        public string SequenceName
        {
            get
            {
                return (string)GetValue(SequenceNameProperty);
            }
            set
            {
                SetValue(SequenceNameProperty, value);
            }
        }
        private static void OnSequenceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public bool ShowTitle
        {
            get
            {
                return (bool)GetValue(ShowTitleProperty);
            }
            set
            {
                SetValue(ShowTitleProperty, value);
            }
        }
        private static void OnShowTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The getter casts the stored value to List, matching the type the property was registered
        /// with.
        /// </summary>
        public System.Collections.Generic.IList<Prinonia.Polygraph.Analysis.Question> SequencedQuestions
        {
            get
            {
                return (System.Collections.Generic.List<Prinonia.Polygraph.Analysis.Question>)GetValue(SequencedQuestionsProperty);
            }
            set
            {
                SetValue(SequencedQuestionsProperty, value);
            }
        }
        private static void OnSequencedQuestionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SequenceQuestionSelectionButton)d).RefreshSequence();
        }
        public double LabelSize
        {
            get
            {
                return (double)GetValue(LabelSizeProperty);
            }
            set
            {
                SetValue(LabelSizeProperty, value);
            }
        }
        public bool Colorful
        {
            get
            {
                return (bool)GetValue(ColorfulProperty);
            }
            set
            {
                SetValue(ColorfulProperty, value);
            }
        }
        public bool IsIncluded
        {
            get
            {
                return (bool)GetValue(IsIncludedProperty);
            }
            set
            {
                SetValue(IsIncludedProperty, value);
            }
        }
        /// <summary>
        /// Order matters: the chart is opened for update, its flag set, the bars rebuilt (forced to
        /// excluded when the chart is not selected) and only then the update closed.
        /// </summary>
        private static void OnIsIncludedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SequenceQuestionSelectionButton))
            {
                return;
            }
            SequenceQuestionSelectionButton sqsb = (SequenceQuestionSelectionButton)d;
            sqsb.m_Chart.BeginUpdateSelected();
            sqsb.m_Chart.Selected = (bool)e.NewValue;
            sqsb.RefreshSequence();
            sqsb.m_Chart.EndUpdateSelected();
        }
        /// <summary>
        /// Discards all bars and builds new ones sized from the stack's current actual size; a null
        /// or empty question list leaves the stack empty.
        /// </summary>
        public void RefreshSequence()
        {
            if (m_SequenceStack == null)
            {
                return;
            }
            m_SequenceStack.Children.Clear();
            if (SequencedQuestions != null && SequencedQuestions.Count() > 0)
            {
                m_totalWidth = m_SequenceStack.ActualWidth;
                m_barWidth = (m_SequenceStack.ActualWidth / (double)SequencedQuestions.Count());
                m_totalHeight = m_SequenceStack.ActualHeight;
                string debugSequence = "SequenceQuestionSelectionButton RefreshSequence: ";
                if (SequenceName != null)
                {
                    debugSequence += "name=" + SequenceName + ", ";
                }

                debugSequence += "m_SequenceStack width=" + m_totalHeight.ToString() + ", m_SequenceStack height=" + m_totalHeight.ToString();
                foreach (Question question in SequencedQuestions)
                {
                    SequenceQuestionSelectionButtonItem b = new SequenceQuestionSelectionButtonItem(question, m_barWidth, m_totalHeight, Colorful, LabelSize);
                    // When the chart is not selected, each new bar is excluded, and the item's
                    // setter also writes false into that question's Selected flag.
                    if (!m_Chart.Selected)
                    {
                        b.IsIncluded = false;
                    }

                    m_SequenceStack.Children.Add(b);
                }
            }
        }
        /// <summary>
        /// Does nothing for an unselected chart; otherwise includes every bar whose question has
        /// the given type and leaves other bars as they are.
        /// </summary>
        public void SelectAllType(CPSCore.CPS.QuestionType questionType)
        {
            if (!m_Chart.Selected)
            {
                return;
            }
            if (m_SequenceStack.Children != null && m_SequenceStack.Children.Count > 0)
            {
                m_Chart.BeginUpdateSelected();
                // Each child is cast to SequenceQuestionSelectionButtonItem, the only type
                // RefreshSequence adds.
                foreach (SequenceQuestionSelectionButtonItem b in m_SequenceStack.Children)
                {
                    if (b.Question != null && b.Question.Type == questionType)
                    {
                        b.IsIncluded = true;
                    }
                }
                m_Chart.EndUpdateSelected();
            }
        }
        /// <summary>
        /// Unlike SelectAllType this runs whether or not the chart is selected, excluding matching
        /// bars.
        /// </summary>
        public void DeselectAllType(CPSCore.CPS.QuestionType questionType)
        {
            if (m_SequenceStack.Children != null && m_SequenceStack.Children.Count > 0)
            {
                m_Chart.BeginUpdateSelected();
                foreach (SequenceQuestionSelectionButtonItem b in m_SequenceStack.Children)
                {
                    if (b.Question != null)
                    {
                        if (b.Question != null && b.Question.Type == questionType)
                        {
                            b.IsIncluded = false;
                        }
                    }
                }
                m_Chart.EndUpdateSelected();
            }
        }
        /// <summary>
        /// Rebuilds when Width or Height change, matched by property name, so the bars are resized
        /// to the new space.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "Width" || e.Property.Name == "Height")
            {
                RefreshSequence();
            }
        }
    }
}
