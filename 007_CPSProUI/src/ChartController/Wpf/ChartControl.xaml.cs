/*
 * Presents a CPS chart model as a WPF control built around a ChartCanvas (theChartControl). The
 * control keeps observable lists of view channels, questions and annotations, and their
 * CollectionChanged handlers push each added item's visual into the canvas. For each added channel
 * they also build a side ChannelSpinner. Selection, highlight and clip events from the canvas are
 * re-raised outward, and ended or resized selections feed a UserMeasurement to an open
 * measurements window. When a composite scoresheet is attached, it supplies question scores and
 * per-channel score windows, while score-window and EDA-offset markers come from two MarkerConfig
 * fields read from ActiveConfigProvider. Unloading detaches every subscription and calls Dispose,
 * which nulls the question and channel lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WpfChart;
using CPSCore.CPS;
using static CPSCore.CPS.SignalDescriptor;
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using NLog;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Inputs;
using static CPSCore.CPSUtil;
using Channel = CPSCore.CPS.Channel;
using Chart = CPSCore.CPS.Chart;
using Question = CPSCore.CPS.Question;

namespace CPSProUI.ChartController.Wpf
{
    /// <summary>
    /// Interaction logic for ChartControl.xaml
    /// </summary>
    public partial class ChartControl : UserControl, IViewChart, IViewElement<ChartControl, Chart>, IDisposable
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each of the first five is re-raised from the matching theChartControl event with the
        /// canvas's sender and arguments; ChartChanged instead forwards the model's event with the
        /// model itself as sender.
        /// </summary>
        public event EventHandler ClipSet;
        public event EventHandler SelectionChanged;
        public event EventHandler SelectionStarted;
        public event EventHandler SelectionEnded;
        public event EventHandler ChannelHighlightChanged;
        public event EventHandler<ChartDataChangedEventArgs> ChartChanged;

        /// <summary>
        /// Maps between the canvas's highlighted ChannelCanvas and the IViewChannel that wraps it
        /// by comparing each ViewChannelImpl's Visual reference; a highlighted canvas that no entry
        /// in Channels wraps reads back as null.
        /// </summary>
        public IViewChannel HighlightedChannel
        {
            get
            {
                var highlightedChannelCanvas = ChartCanvas.HighlightedChannel;
                if(highlightedChannelCanvas == null)
                    return null;

                foreach(var channel in this.Channels)
                {
                    var viewChannel = channel as ViewChannelImpl;
                    if(viewChannel != null && viewChannel.Visual == highlightedChannelCanvas)
                        return channel;
                }

                return null;
            }
            // Null clears the highlight; any other value must be a ViewChannelImpl so its Visual
            // can be handed to the canvas, otherwise an ArgumentException is thrown.
            set
            {
                if(value == null)
                {
                    ChartCanvas.HighlightedChannel = null;
                    return;
                }

                var viewChannel = value as ViewChannelImpl;
                if(null == viewChannel)
                    throw new ArgumentException(this.GetType().ToString() + " requires a " + typeof(IViewChannel).ToString() + " created by " + typeof(WpfViewFactory).ToString());

                ChartCanvas.HighlightedChannel = viewChannel.Visual;
            }
        }

        /// <summary>
        /// Clears the canvas's question visuals itself, because clearing m_questions raises a Reset
        /// change that m_questions_CollectionChanged ignores. The null-conditional covers calls
        /// after Dispose has set m_questions to null.
        /// </summary>
        public void ClearQuestions()
        {
            theChartControl.ClearQuestions();
            m_questions?.Clear();
        }

        /// <summary>
        /// Adding to this list is what puts a question on screen: m_questions_CollectionChanged
        /// forwards each new item's QuestionVisual to the canvas. Only Add actions are mirrored.
        /// </summary>
        private ObservableCollection<IViewQuestion> m_questions = new ObservableCollection<IViewQuestion>();

        public System.Collections.Generic.IList<IViewQuestion> Questions
        {
            get
            {
                return m_questions;
            }
        }

        public void ClearChannels()
        {
            //remove all of the channel canvases from the chart control
            List<ChannelCanvas> channels = new List<ChannelCanvas>();
            // The ChannelCanvas children are gathered into a separate list first, because removing
            // from theChartControl.Children inside this foreach would break the enumeration.
            // Question and annotation visuals stay, and spinners are left for RemoveAllSpinners.
            foreach (UIElement e in theChartControl.Children)
            {
                if (e is ChannelCanvas)
                    channels.Add((ChannelCanvas)e);
            }

            foreach (ChannelCanvas channel in channels)
                theChartControl.Children.Remove(channel);

            // Clear raises a Reset change, which m_channels_CollectionChanged ignores, so no
            // canvas or spinner work happens here.
            m_channels.Clear();
        }

        private ObservableCollection<IViewAnnotation> m_annotations = new ObservableCollection<IViewAnnotation>();

        /// <summary>
        /// Unhooks the two handlers AddAnnotation attached before dropping the items, so a cleared
        /// annotation can no longer mark the model dirty or ask for deletion. The foreach declares
        /// ViewAnnotationImpl, so any other IViewAnnotation in the list would throw
        /// InvalidCastException.
        /// </summary>
        public void ClearAnnotations()
        {
            foreach (ViewAnnotationImpl annotation in m_annotations)
            {
                annotation.AnnotationChanged -= viewAnnotation_AnnotationChanged;
                annotation.DeleteRequested -= viewAnnotation_DeleteRequested;
            }
            theChartControl.ClearAnnotations();
            m_annotations.Clear();
        }

        public System.Collections.Generic.IList<IViewAnnotation> Annotations
        {
            get
            {
                return m_annotations;
            }
        }

        private ObservableCollection<IViewChannel> m_channels = new ObservableCollection<IViewChannel>();

        public System.Collections.Generic.IList<IViewChannel> Channels
        {
            get
            {
                return m_channels;
            }
        }

        /// <summary>
        /// Sample rate of the canvas, used throughout to turn seconds into sample positions and
        /// back. The setter truncates to int, so 256.7 becomes 256.
        /// </summary>
        public double Frequency
        {
            get
            {
                return ChartCanvas.Frequency;
            }
            set
            {
                ChartCanvas.SetFrequency((int)value);
            }
        }

        /// <summary>
        /// The marker goes straight to the canvas rather than through m_questions, so it is not
        /// part of Questions and is skipped by scoring updates and marker refreshes. Its -99 score
        /// is the value GetCompositeScore returns when there is no score.
        /// </summary>
        public void SetStartOfChartRecording(double timeOffset)
        {
            QuestionVisual startRecordingMarker = new QuestionVisual(null, null, QuestionVisual.MarkerTypes.StartOfChartMarker, -99);
            startRecordingMarker.Onset = timeOffset;
            theChartControl.AddQuestion(startRecordingMarker);
        }

        /// <summary>
        /// These four forward live readings to whichever BP or EDA spinner content
        /// CreateChannelSpinner built; while no such spinner exists, or after unloading clears the
        /// references, the calls do nothing.
        /// </summary>
        public void UpdatePressure(double pressure)
        {
            m_bpSpinnerInfo?.SetPressure(pressure);
        }

        public void UpdatePulseRate(double rate)
        {
            m_bpSpinnerInfo?.SetPulseRate(rate);
        }

        public void UpdateEDAResistance(double edaResistanceValue)
        {
            m_edaSpinnerInfo?.SetResistance(edaResistanceValue);
        }

        public void UpdateEDAConductance(double edaConductanceValue)
        {
            m_edaSpinnerInfo?.SetConductance(edaConductanceValue);
        }

        public void StartRecording()
        {
            ChartCanvas.StartRecording();
        }

        public void StopRecording()
        {
            ChartCanvas.StopRecording();
        }

        private ViewQuestionImpl m_activeQuestion;

        /// <summary>
        /// Set only by AddQuestion to the question just added. The private setter rejects anything
        /// that is not a ViewQuestionImpl, which includes null.
        /// </summary>
        public IViewQuestion ActiveQuestion
        {
            get
            {
                return m_activeQuestion;
            }
            private set
            {
                if (!(value is ViewQuestionImpl))
                    throw new ArgumentException(this.GetType()?.ToString() + " requires an IViewQuestion created by " + typeof(WpfViewFactory)?.ToString());

                m_activeQuestion = (ViewQuestionImpl)value;
            }
        }

        /// <summary>
        /// Wraps the canvas selection with the first IViewChannel whose descriptor string matches
        /// the selected channel's, compared ignoring case. Returns null when nothing is selected or
        /// no view channel matches.
        /// </summary>
        public IViewSelection Selection
        {
            get
            {
                ChartSelection selection = theChartControl.Selection;
                if (selection == null)
                    return null;

                ChannelCanvas channelCanvas = selection.Channel;
                foreach (IViewChannel viewChannel in m_channels)
                {
                    if (String.Compare(channelCanvas.SignalDescriptor, viewChannel.SignalDescriptor, true) == 0 /*true -> ignoreCase*/)
                        return new ViewSelectionImpl(theChartControl.Selection, viewChannel);
                }

                return null;
            }
        }

        /// <summary>
        /// Every view channel whose model descriptor equals the given one is passed to the
        /// three-argument overload with -1 for start and end.
        /// </summary>
        public void SetSelection(CPSCore.CPS.SignalDescriptor descriptor)
        {
            //get the channel canvas
            foreach (IViewChannel viewChartChannel in Channels)
            {
                if (((viewChartChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)?.Model.SignalDescriptor == descriptor))
                    SetSelection(viewChartChannel, -1, -1);
            }
        }

        /// <summary>
        /// Builds a multi-channel selection with at most one ChannelCanvas per descriptor, the
        /// first matching channel, in the order the descriptors come. Descriptors with no channel
        /// are skipped. The inner foreach casts every entry of Channels to
        /// IViewElement&lt;ChannelCanvas, Channel&gt;, so each must implement it.
        /// </summary>
        public void SetSelection(IEnumerable<CPSCore.CPS.SignalDescriptor> descriptors)
        {
            List<ChannelCanvas> channels = new List<ChannelCanvas>();
            foreach (CPSCore.CPS.SignalDescriptor descriptor in descriptors)
            {
                //get the channel canvas
                foreach (IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewChartChannel in Channels)
                {
                    if (viewChartChannel.Model.SignalDescriptor == descriptor)
                    {
                        channels.Add(viewChartChannel.Visual);
                        break;
                    }
                }
            }

            theChartControl.SetSelection(channels);
        }

        public void SetSelection(IViewChannel channel)
        {
            SetSelection(channel, -1, -1);
        }

        /// <summary>
        /// Scans the canvas's own channels rather than m_channels, comparing descriptor strings
        /// ignoring case. There is no break, so if several match the last index wins; if none
        /// matches, null is passed on. theChartControl_SelectionChanged treats a created selection
        /// with both ends at -1 as a whole-channel selection.
        /// </summary>
        public void SetSelection(IViewChannel channel, int selectionStart, int selectionEnd)
        {
            //compare the two channel descriptors
            ChannelCanvas chanCanvas = null;
            for (int i = 0; i < theChartControl.ChannelCount; i++)
            {
                if (String.Compare(theChartControl.GetChannel(i).SignalDescriptor, channel.SignalDescriptor.ToString(), true) == 0 /*ignore true*/)
                {
                    chanCanvas = theChartControl.GetChannel(i);
                }
            }

            theChartControl.SetSelection(chanCanvas, selectionStart, selectionEnd);
        }

        /// <summary>
        /// Stops at the first view channel whose model descriptor matches and does nothing when
        /// none does.
        /// </summary>
        public void SetSelection(CPSCore.CPS.SignalDescriptor descriptor, int selectionStart, int selectionEnd)
        {
            foreach (IViewChannel viewChartChannel in m_channels)
            {
                //get the IViewElement version of this viewChartChannel
                IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewElementChannel = viewChartChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
                if (viewElementChannel.Model.SignalDescriptor == descriptor)
                {
                    theChartControl.SetSelection(viewElementChannel.Visual, selectionStart, selectionEnd);
                    return;
                }
            }
        }

        /// <summary>
        /// Same lookup as the overload above, and it also hands the vertical bounds of the
        /// selection to the canvas.
        /// </summary>
        public void SetSelection(CPSCore.CPS.SignalDescriptor descriptor, int selectionStart, int selectionEnd, double selectionTop, double selectionBottom)
        {
            foreach (IViewChannel viewChartChannel in m_channels)
            {
                //get the IViewElement version of this viewChartChannel
                IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewElementChannel = viewChartChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
                if (viewElementChannel.Model.SignalDescriptor == descriptor)
                {
                    theChartControl.SetSelection(viewElementChannel.Visual, selectionStart, selectionEnd, selectionTop, selectionBottom);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a ViewQuestionImpl from the model question and converts its TimeSpans to sample
        /// positions with the current Frequency. It attaches the optional score-window and
        /// EDA-offset markers, then adds the question to m_questions, which puts the visual on the
        /// canvas, and makes it ActiveQuestion. At 256 Hz an onset of 12.5 s becomes sample 3200.
        /// </summary>
        public IViewQuestion AddQuestion(Question question)
        {
            //make sure we don't try to create with a null question
            if (question == null)
            {
                // A null question is logged and rejected before any view object is created.
                Log.LogError("AddQuestion argument is null!", new Exception());
                throw new NullReferenceException("AddQuestion argument is null!");
            }

            double sampleRate = Frequency;

            ViewQuestionImpl viewQuestion = null;

            // With a model, the starting score comes from GetCompositeScore, which stays at -99
            // until a scoresheet is attached and numeric scores are enabled. Without a model, -99
            // is used directly.
            if (Model != null)
            {
                viewQuestion = (ViewQuestionImpl)WpfViewFactory.CreateQuestion(question, GetCompositeScore(question, mChart));
            }
            else
            {
                viewQuestion = (ViewQuestionImpl)WpfViewFactory.CreateQuestion(question, -99);
            }

            viewQuestion.Label = question.Label;
            viewQuestion.Text = question.Text;
            viewQuestion.TimeOnset = question.TimeOnset.TotalSeconds * sampleRate;
            viewQuestion.TimeOffset = question.TimeOffset.TotalSeconds * sampleRate;

            var answer = question.Answer;
            // Answer time, answer value and the score-window marker are set only when an answer
            // exists and its Name differs from Answer.None's in a case-sensitive compare;
            // unanswered questions keep their defaults.
            if (!(answer is null) && String.Compare(answer.Name, Answer.None.Name) != 0)
            {
                viewQuestion.TimeAnswer = question.TimeAnswer.TotalSeconds * sampleRate;
                viewQuestion.Answer = question.Answer.Value;

                // The score-window marker sits OffsetSeconds after the answer. With the default
                // 5.0 s at 256 Hz and an answer at sample 4000, Time = 4000 + 1280 = 5280. With
                // ScorableOnly set, only Control, Relevant and SacrificeRelevant questions get
                // one.
                if(Model != null && m_scoreWindowMarkerConfig.Enabled)
                {
                    bool shouldPlaceMarker = !m_scoreWindowMarkerConfig.ScorableOnly || IsQuestionScorable(question.Type);
                    if(shouldPlaceMarker)
                    {
                        viewQuestion.ScoreWindowMarker = new MarkerProperties
                        {
                            Time = viewQuestion.TimeAnswer + (m_scoreWindowMarkerConfig.OffsetSeconds * sampleRate),
                            Label = m_scoreWindowMarkerConfig.Label,
                            Brush = m_scoreWindowMarkerConfig.Brush,
                            IsDashed = m_scoreWindowMarkerConfig.IsDashed
                        };
                    }
                }
            }

            // The EDA-offset marker is anchored to the onset and needs no answer. With the default
            // 0.5 s at 256 Hz and an onset at 3200, Time = 3200 + 128 = 3328.
            if (Model != null && m_edaOffsetMarkerConfig.Enabled)
            {
                bool shouldPlaceMarker = !m_edaOffsetMarkerConfig.ScorableOnly || IsQuestionScorable(question.Type);
                if (shouldPlaceMarker)
                {
                    viewQuestion.EdaOffsetMarker = new MarkerProperties
                    {
                        Time = viewQuestion.TimeOnset + (m_edaOffsetMarkerConfig.OffsetSeconds * sampleRate),
                        Label = m_edaOffsetMarkerConfig.Label,
                        Brush = m_edaOffsetMarkerConfig.Brush,
                        IsDashed = m_edaOffsetMarkerConfig.IsDashed
                    };
                }
            }

            // The add comes after all properties are filled in, so the canvas receives the visual
            // with its times and markers already set.
            m_questions.Add(viewQuestion);
            ActiveQuestion = viewQuestion;

            return viewQuestion;
        }

        /// <summary>
        /// Creates the view annotation, places it in chart coordinates, subscribes its change and
        /// delete handlers, and adds it to m_annotations so the visual reaches the canvas. X comes
        /// from TimeOffset in milliseconds: 2500 ms at 256 Hz gives 2.5 × 256 = 640.
        /// </summary>
        public IViewAnnotation AddAnnotation(Annotation annotation, bool computeYOffset)
        {
            double sampleRate = Frequency;
            ViewAnnotationImpl viewAnnotation = null;

            viewAnnotation = (ViewAnnotationImpl)WpfViewFactory.CreateAnnotation(annotation);

            viewAnnotation.Annotation = annotation.Label;
            double scaleFactor = 1;
            double yOffset = 0;

            // Only annotations with a format Version from 5.0 up to, but not including, 6.0 are
            // rescaled; every other range keeps scale 1 and offset 0. For example, a 5.x
            // annotation at YPos 1200 lands at 1200 × 0.083 − 200 = −100.4.
            if (annotation.Version <= 4.0m)
            {
                scaleFactor = 1;
                yOffset = 0;
            }
            else if ((annotation.Version > 4.0m) && annotation.Version < 5.0m)
            {
                scaleFactor = 1;
                yOffset = 0;
            }
            else if ((annotation.Version >= 5.0m) && annotation.Version < 6.0m)
            {
                scaleFactor = .083;
                yOffset = -200;
            }
            else
            {
                scaleFactor = 1;
                yOffset = 0;
            }

            // For a linked annotation, the model's YPos is rewritten from the target channel's
            // current relative vertical offset plus LinkedChannelOffset, and the target is stored
            // on the view. The loop has no break, so the last matching channel is used. The
            // version scaling below is applied to that rewritten YPos.
            if (!string.IsNullOrEmpty(viewAnnotation.Model.LinkedChannel))
            {
                foreach (IViewChannel channel in Channels)
                {
                    if (channel.SignalDescriptor == viewAnnotation.Model.LinkedChannel)
                    {
                        IAnnotationTarget linkedTarget = ((ViewChannelImpl)channel).Visual;
                        var relativeYPos = linkedTarget.GetRelativeVerticalOffset();
                        annotation.YPos = relativeYPos + annotation.LinkedChannelOffset;

                        viewAnnotation.AnnotationTarget = linkedTarget;
                        viewAnnotation.AnnotationTargetOffset = annotation.LinkedChannelOffset;
                    }
                }
            }

            viewAnnotation.Location = new System.Windows.Point((annotation.TimeOffset / 1000 * sampleRate), (annotation.YPos * scaleFactor) + yOffset);

            // Both handlers are removed again in ClearAnnotations and
            // viewAnnotation_DeleteRequested.
            viewAnnotation.AnnotationChanged += new EventHandler(viewAnnotation_AnnotationChanged);
            viewAnnotation.DeleteRequested += new EventHandler(viewAnnotation_DeleteRequested);

            m_annotations.Add(viewAnnotation);

            return viewAnnotation;
        }

        /// <summary>
        /// After a Yes confirmation, this unhooks the handlers, removes the visual from the canvas
        /// and the model annotation from the chart, and marks the chart dirty so SaveModel writes
        /// it. The view entry stays in m_annotations; ClearAnnotations unsubscribing it again is
        /// harmless, since removing an absent handler does nothing.
        /// </summary>
        private void viewAnnotation_DeleteRequested(object sender, EventArgs e)
        {
            var confirmation = NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_chartcontrol__delete_the_annotation"), string.Empty); //$NON-NLS-1$
            if (confirmation == MessageBoxResult.Yes)
            {
                var viewAnnotation = sender as ViewAnnotationImpl;
                if (viewAnnotation == null)
                    return;

                viewAnnotation.AnnotationChanged -= viewAnnotation_AnnotationChanged;
                viewAnnotation.DeleteRequested -= viewAnnotation_DeleteRequested;

                // remove the visual from the chart, and remove the model
                // from the parent chart
                theChartControl.RemoveAnnotation(viewAnnotation.Visual);
                if (Model != null)
                {
                    Model.Annotations.Remove(viewAnnotation.Model);
                    Model.IsDirty = true;
                }
            }
        }

        private void viewAnnotation_AnnotationChanged(object sender, EventArgs e)
        {
            // The visual will be updated from the setters on the view's props since those are bound.  All
            // we will do is mark the chart as dirty
            if (Model != null)
            {
                Model.IsDirty = true;
            }
        }

        /// <summary>
        /// Defaults used when a configuration key is absent or loading fails.
        /// LoadScoreWindowMarkerConfig overwrites fields one at a time, so a partial configuration
        /// mixes loaded values with these. The same instance is exposed through
        /// ScoreWindowMarkerConfig.
        /// </summary>
        private MarkerConfig m_scoreWindowMarkerConfig = new MarkerConfig
        {
            OffsetSeconds = 5.0,
            Label         = "SW",
            Brush         = System.Windows.Media.Brushes.DimGray,
            IsDashed      = true,
            Enabled       = true,
            ScorableOnly  = true
        };
        /// <summary>
        /// EDA-offset defaults: 0.5 s after onset, green, dashed, no label, scorable questions
        /// only.
        /// </summary>
        private MarkerConfig m_edaOffsetMarkerConfig = new MarkerConfig
        {
            OffsetSeconds = 0.5,
            Label = null,
            Brush = System.Windows.Media.Brushes.Green,
            IsDashed = true,
            Enabled = true,
            ScorableOnly = true
        };

        /// <summary>
        /// The view channel is created with the chart's Version and the channel's active time
        /// region, so Model must already be set. Adding it to m_channels runs
        /// m_channels_CollectionChanged, which adds the visual to the canvas, initializes its
        /// source data and builds its spinner. Only then are the model's visibility, offset and
        /// gain applied.
        /// </summary>
        public IViewChannel AddChannel(Channel channel)
        {
            ViewChannelImpl viewChannel = (ViewChannelImpl)WpfViewFactory.CreateChannel(this, channel, mChart.Version, channel.ActiveTimeRegion);

            bool isVisible   = channel.IsVisible;
            double yOffset   = channel.UserOffset;
            double yGain     = channel.UserGain;

            m_channels.Add(viewChannel);

            //since m_channels is an observable collection, this is added via the method provided by IViewChart
            viewChannel.Visual.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            viewChannel.SignalOffset      = yOffset;
            viewChannel.SignalGain        = yGain;

            return viewChannel;
        }

        public double ZoomLevel
        {
            get
            {
                return theChartControl.ScaleFactor;
            }
            set
            {
                theChartControl.SetScale(value);
            }
        }

        public void ZoomIn()
        {
            theChartControl.ZoomIn();
        }

        public void ZoomOut()
        {
            theChartControl.ZoomOut();
        }

        public void Pan(int delta)
        {
            theChartControl.Pan(delta);
        }
        public void ZoomReset()
        {
            theChartControl.ZoomReset();
        }

        public void ForceRecenterAllChannels()
        {
            theChartControl.ForceRecenterAllChannels();
        }

        public void ResetAllChannelsGainsAndOffsets()
        {
            theChartControl.ResetAllChannelsGainsAndOffsets();
        }

        /// <summary>
        /// Detaches a spinner from its channel: it resets the actions delegate and replaces it with
        /// ChannelSpinnerActionsDelegate.None, and clears the checkbox Tag the visibility handlers
        /// use to find the spinner. It also unsubscribes those handlers, so toggling a removed
        /// spinner cannot move it between panels.
        /// </summary>
        private void RemoveSpinner(ChannelSpinner spinner)
        {
            if (spinner.ActionsDelegate != null)
            {
                spinner.ActionsDelegate.Reset();
            }
            spinner.ActionsDelegate = ChannelSpinnerActionsDelegate.None;
            spinner.chkVisibility.Tag = null;
            spinner.chkVisibility.Checked -= HandleSpinnerVisibilityCheckbox_Checked;
            spinner.chkVisibility.Unchecked -= HandleSpinnerVisibilityCheckbox_Unchecked;
        }

        /// <summary>
        /// A spinner lives either in theSpinnerCanvas (shown channels) or in theSpinnerDepotPanel
        /// (hidden ones), so both are emptied. Each spinner is detached before its panel is
        /// cleared, and non-spinner children are removed without detaching.
        /// </summary>
        public void RemoveAllSpinners()
        {
            if (this.theSpinnerCanvas != null)
            {
                foreach (object obj in this.theSpinnerCanvas.Children)
                {
                    ChannelSpinner spinner = obj as ChannelSpinner;
                    if (spinner != null)
                    {
                        RemoveSpinner(spinner);
                    }
                }
                this.theSpinnerCanvas.Children.Clear();
            }

            if (this.theSpinnerDepotPanel != null)
            {
                foreach (object obj in this.theSpinnerDepotPanel.Children)
                {
                    ChannelSpinner spinner = obj as ChannelSpinner;
                    if (spinner != null)
                    {
                        RemoveSpinner(spinner);
                    }
                }
                this.theSpinnerDepotPanel.Children.Clear();
            }
        }

        public void Reset()
        {
            theChartControl.Reset(true);
        }

        public void SetOffset(double offset)
        {
            theChartControl.SetOffset(offset);
        }

        public void RequestScrollIntoView(Point point)
        {
            theChartControl.RequestScrollIntoView(point);
        }

        public IViewChannel GetChannel(int index)
        {
            return m_channels[index];
        }

        /// <summary>
        /// Converts a screen point to canvas coordinates, then removes the horizontal pan and zoom
        /// and the vertical pan; dividing by −1 flips the Y axis. Local X 500 with OffsetX 100 and
        /// ScaleX 2 gives 200; local Y 300 with OffsetY 400 gives 100.
        /// </summary>
        public Point ScreenPointToDataPoint(Point point)
        {
            Point dataPoint = theChartControl.PointFromScreen(point);
            dataPoint.X = (dataPoint.X - theChartControl.OffsetX) / theChartControl.ScaleX;
            dataPoint.Y = (dataPoint.Y - theChartControl.OffsetY) / -1;
            return dataPoint;
        }

        /// <summary>
        /// Builds the side spinner for one channel. It binds moniker, gain, vertical position and
        /// flatline state to the ChannelCanvas and binds the canvas Visibility to the spinner's
        /// checkbox. It then chooses an actions delegate and live-value content by channel moniker.
        /// BP and EDA content is also stored in m_bpSpinnerInfo or m_edaSpinnerInfo, which
        /// PlayPosition and the Update methods write to; a later channel of the same kind replaces
        /// the reference.
        /// </summary>
        private ChannelSpinner CreateChannelSpinner(IViewElement<ChannelCanvas, CPSCore.CPS.Channel> channel)
        {
            ChannelCanvas chan = channel.Visual;
            CPSCore.CPS.Channel modelChan = channel.Model;
            ChannelSpinner spinner = null;

            spinner = new ChannelSpinner();
            spinner.Width = 102;
            spinner.Margin = new Thickness(2, 0, 0, 2);

            //bind the Moniker
            Binding monikerBinding = new Binding("ChannelMoniker");
            monikerBinding.Source = chan;
            monikerBinding.Mode = BindingMode.OneWay;
            spinner.SetBinding(ChannelSpinner.MonikerProperty, monikerBinding);

            //bind the SignalVisualGain
            Binding gainBinding = new Binding("SignalVisualGain");
            // TwoWay through SpinnerToGainConverter, so turning the spinner changes the canvas
            // gain and a gain change made elsewhere moves the spinner.
            gainBinding.Source = chan;
            gainBinding.Mode = BindingMode.TwoWay;
            gainBinding.Converter = new SpinnerToGainConverter();
            spinner.SetBinding(ChannelSpinner.GainProperty, gainBinding);

            //set the bindings
            Binding canvasTopBinding = new Binding("ChannelVerticalOffset");
            // TwoWay: the channel's vertical offset sets the spinner's Canvas.Top in
            // theSpinnerCanvas, and moving the spinner writes the offset back. The converter
            // receives the spinner itself as its parameter.
            canvasTopBinding.Source = chan;
            canvasTopBinding.Mode = BindingMode.TwoWay;
            canvasTopBinding.Converter = new SpinnerTopConverter();
            canvasTopBinding.ConverterParameter = spinner;
            spinner.SetBinding(Canvas.TopProperty, canvasTopBinding);

            //bind the Flatline
            Binding flatlineBinding = new Binding("IsFlatline");
            flatlineBinding.Source = chan;
            flatlineBinding.Mode = BindingMode.OneWay;
            spinner.SetBinding(ChannelSpinner.IsFlatlineProperty, flatlineBinding);

            //Finally, Bind the visibility toggle checkbox
            Binding chkBinding = new Binding("IsChecked");
            chkBinding.Source = spinner.chkVisibility;
            chkBinding.Mode = BindingMode.TwoWay;

            chkBinding.Converter = new ChannelVisibilityConverter(this.Model);
            chkBinding.ConverterParameter = modelChan;
            // The binding is set on the channel, not the spinner: the checkbox's IsChecked is the
            // source and the canvas Visibility is the target. ChannelVisibilityConverter is given
            // the chart model and this channel's model, so ticking the box shows or hides the
            // trace.
            chan.SetBinding(ChannelCanvas.VisibilityProperty, chkBinding);

            // The Tag lets the shared Checked and Unchecked handlers find which spinner to move
            // between theSpinnerCanvas and the depot panel.
            spinner.chkVisibility.Tag = spinner;
            spinner.chkVisibility.Checked += HandleSpinnerVisibilityCheckbox_Checked;
            spinner.chkVisibility.Unchecked += HandleSpinnerVisibilityCheckbox_Unchecked;

            // Channels with a model get moniker-specific properties, and BP and EDA channels also
            // get readouts computed from recorded data. Channels without a model get the
            // recentering button, a properties config with all four flags false, and BP or EDA
            // content that has no Channel.
            if (channel.Model != null)
            {
                CPSCore.CPS.Channel channelModel = channel.Model;
                switch (channelModel.SignalDescriptor.ToCPSMoniker())
                {
                    // No moniker exists for a separate cardio or stethygraph channel: blood
                    // pressure (below) is the only cardio channel the recorder makes.
                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                        // The lambda defers building ChannelProperties, including its
                        // GetMinMaxProperties call, until the delegate invokes it, so the limits
                        // come from the channel as it is at that moment.
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner =>
                        {
                            GetMinMaxProperties(channelModel, out string maxValue, out string midValue, out string minValue);
                            return new ChannelProperties(this, channel)
                            {
                                ToggleBaselineOptionName = I18n.tr("cpsproi18n_chanprops_toggletrendline"),
                                Config = new ChannelPropertiesConfig(true, true, true, true, minValue, maxValue, midValue)
                            };
                        });
                        m_bpSpinnerInfo = new BPSpinnerContent();
                        spinner.Content = m_bpSpinnerInfo;
                        m_bpSpinnerInfo.Channel = channel.Model;
                        // The log line reads Model.ChartId, so this path needs Model set.
                        logger.Info("Calculating BP Average Pressure & HeartRate for Chart: {0}", Model.ChartId);
                        // The starting pressure is (Max + |Min|) / 200 over the channel data: Max
                        // 12000 and Min −8000 give 20000 / 200 = 100.
                        double pressure = (channel.Model.Data.Max + Math.Abs(channel.Model.Data.Min)) / (200);
                        m_bpSpinnerInfo.SetPressure(pressure, false);
                        // The starting pulse rate is computed from the whole recorded BP signal at
                        // the channel's own frequency truncated to int, and the result is
                        // truncated to int.
                        int rate = (int)BloodPressureAndPulseCalculator.PulseRateFromOfflineData(m_bpSpinnerInfo.Channel.Data, (int)m_bpSpinnerInfo.Channel.Frequency, true);
                        m_bpSpinnerInfo.SetPulseRate(rate);
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.Plethysmograph:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                        {
                            Config = new ChannelPropertiesConfig(false, false, true, false)
                        });
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner =>
                        {
                            GetMinMaxProperties(channelModel, out string maxValue, out string midValue, out string minValue);
                            return new ChannelProperties(this, channel)
                            {
                                Config = new ChannelPropertiesConfig(true, false, true, false, minValue, maxValue, midValue)
                            };
                        });
                        m_edaSpinnerInfo = new EDASpinnerContent("μS", spinner);
                        spinner.Content = m_edaSpinnerInfo;
                        m_edaSpinnerInfo.Channel = channel.Model;
                        // Conductance content starts at the midpoint of the data range: Max 30 and
                        // Min 10 give 20.
                        double value = (channel.Model.Data.Max + channel.Model.Data.Min) / 2.0;
                        m_edaSpinnerInfo.SetConductance(value);
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner =>
                        {
                            GetMinMaxProperties(channelModel, out string maxValue, out string midValue, out string minValue);
                            return new ChannelProperties(this, channel)
                            {
                                Config = new ChannelPropertiesConfig(true, false, true, false, minValue, maxValue, midValue)
                            };
                        });
                        // The kΩ label is what later steers PlayPosition to UpdateEDAResistance;
                        // the starting midpoint is set the same way as for conductance.
                        m_edaSpinnerInfo = new EDASpinnerContent("kΩ", spinner);
                        spinner.Content = m_edaSpinnerInfo;
                        m_edaSpinnerInfo.Channel = channel.Model;
                        double midConductance = (channel.Model.Data.Max + channel.Model.Data.Min) / 2.0;
                        m_edaSpinnerInfo.SetConductance(midConductance);
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.Aux1:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                        {
                            Config = new ChannelPropertiesConfig(true, false, true, false)
                        });
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.AbdominalRespiration:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                        {
                            Config = new ChannelPropertiesConfig(false, false, true, false)
                        });
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.ThoracicRespiration:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                        {
                            Config = new ChannelPropertiesConfig(false, false, true, false)
                        });
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor:
                        spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                        {
                            Config = new ChannelPropertiesConfig(false, false, true, false)
                        });
                        break;

                    // Other monikers get neither an actions delegate nor live content.
                    default:
                        break;
                }
            }
            else
            {
                // Without a model, every spinner gets the recentering button and the same generic
                // properties delegate.
                spinner.ShowRecenteringButton = true;
                spinner.ActionsDelegate = new ChannelSpinnerActionsDelegate(channel.Visual, owner => new ChannelProperties(this, channel)
                {
                    Config = new ChannelPropertiesConfig(false, false, false, false)
                });
                // The moniker is parsed from the canvas's descriptor string. No Channel is
                // assigned to the content here, so PlayPosition's Channel checks skip it.
                switch (SignalDescriptor.FromString(chan.SignalDescriptor).ToCPSMoniker())
                {
                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                        m_bpSpinnerInfo = new BPSpinnerContent();
                        spinner.Content = m_bpSpinnerInfo;
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                        m_edaSpinnerInfo = new EDASpinnerContent("μS", spinner);
                        spinner.Content = m_edaSpinnerInfo;
                        break;

                    case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                        m_edaSpinnerInfo = new EDASpinnerContent("kΩ", spinner);
                        spinner.Content = m_edaSpinnerInfo;
                        break;

                    default:
                        break;
                }
            }

            return spinner;
        }

        /// <summary>
        /// Ticking a spinner's box moves it from the depot panel back to the spinner canvas and
        /// then resizes the depot. openHeight becomes the remaining depot count times the first
        /// spinner's height plus 5: three spinners 40 high give 3 × 45 = 135. An empty depot resets
        /// openHeight to 100 and closes. Any exception is only logged.
        /// </summary>
        private void HandleSpinnerVisibilityCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var control = (sender as CheckBox)?.Tag as ChannelSpinner;

                if (control != null)
                {
                    theSpinnerDepotPanel.Children.Remove(control);
                    theSpinnerCanvas.Children.Add(control);
                }

                openHeight = 0;
                if (theSpinnerDepotPanel.Children.Count > 0)
                {
                    // The first depot child is measured and arranged by hand so its ActualHeight
                    // is valid now rather than after the next layout pass; every depot spinner is
                    // taken to be that tall.
                    theSpinnerDepotPanel.Children[0].Measure(
                        new Size(Double.MaxValue, Double.MaxValue));
                    theSpinnerDepotPanel.Children[0].Arrange(
                        new Rect(new Point(0, 0), theSpinnerDepotPanel.Children[0].DesiredSize));
                    if (theSpinnerDepotPanel.Children[0] is FrameworkElement)
                    {
                        openHeight = theSpinnerDepotPanel.Children.Count *
                                     (((FrameworkElement)theSpinnerDepotPanel.Children[0]).ActualHeight + 5);
                    }
                    UpdateSpinnerDepot();
                }
                else
                {
                    openHeight = 100;
                    CloseSpinnerDepot();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Could not change visibility of channel (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: the spinner moves into the depot and the height is
        /// recomputed the same way. Because UpdateSpinnerDepot only reopens a depot that already
        /// has height, a closed depot stays closed until its button is pressed.
        /// </summary>
        private void HandleSpinnerVisibilityCheckbox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var control = (sender as CheckBox)?.Tag as ChannelSpinner;

                if (control != null)
                {
                    theSpinnerCanvas.Children.Remove(control);
                    theSpinnerDepotPanel.Children.Add(control);
                }

                openHeight = 0;
                if (theSpinnerDepotPanel.Children.Count > 0)
                {
                    theSpinnerDepotPanel.Children[0].Measure(
                        new Size(Double.MaxValue, Double.MaxValue));
                    theSpinnerDepotPanel.Children[0].Arrange(
                        new Rect(new Point(0, 0), theSpinnerDepotPanel.Children[0].DesiredSize));
                    if (theSpinnerDepotPanel.Children[0] is FrameworkElement)
                    {
                        openHeight = theSpinnerDepotPanel.Children.Count *
                                     (((FrameworkElement)theSpinnerDepotPanel.Children[0]).ActualHeight + 5);
                    }
                    UpdateSpinnerDepot();
                }
                else
                {
                    openHeight = 100;
                    CloseSpinnerDepot();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Could not change visibility of channel (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Loads both marker configurations and wires the three collection handlers that turn list
        /// additions into canvas children. It subscribes to the canvas's selection, highlight, clip
        /// and right-click events. It binds canvas styling and watermark options to
        /// ActiveConfigProvider keys, so configuration changes reach the canvas.
        /// HandleChartControlUnloaded removes these subscriptions.
        /// </summary>
        public ChartControl()
        {
            InitializeComponent();

            this.IsFnCheckChart = false;

            LoadScoreWindowMarkerConfig();
            LoadEdaOffsetMarkerConfig();

            //handle new questions being added so I can add an index
            m_questions.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_questions_CollectionChanged);
            //add the annotation handler
            m_annotations.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_annotations_CollectionChanged);
            //add the channels handler so i can create a spinner for each added channel
            m_channels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_channels_CollectionChanged);

            theChartControl.SelectionChanged += new EventHandler<ChartSelectionEventArgs>(theChartControl_SelectionChanged);
            theChartControl.SelectionStarted += new EventHandler(theChartControl_SelectionStarted);
            theChartControl.SelectionEnded += new EventHandler(theChartControl_SelectionEnded);
            theChartControl.ChannelHighlightChanged += new EventHandler(theChartControl_ChannelHighlightChanged);
            theChartControl.ClipSet += new EventHandler(theChartControl_ClipSet);
            theChartControl.ChartRightClick += theChartControl_ChartRightClick;


            //bind the average multiple scores configuration to the mutli score window average option
            Binding avgMultipleScoreBinding = new Binding("user-measurements_respiration_combined");
            avgMultipleScoreBinding.Source = ActiveConfigProvider.Instance;
            theChartControl.SetBinding(ChartCanvas.AverageMultipleScoresProperty, avgMultipleScoreBinding);

            Binding expandAnnotationsBinding = new Binding("styling_expand-annotations");
            expandAnnotationsBinding.Source = ActiveConfigProvider.Instance;
            theChartControl.SetBinding(ChartCanvas.ExpandAnnotationsProperty, expandAnnotationsBinding);

            //bind the chart background color
            Binding chartBackgroundBinding = new Binding("styling_chartbackgroundbrush");
            chartBackgroundBinding.Source = ActiveConfigProvider.Instance;
            theChartControl.SetBinding(ChartCanvas.BackgroundBrushProperty, chartBackgroundBinding);

            Binding chartGridBinding = new Binding("styling_chartgridbrush");
            chartGridBinding.Source = ActiveConfigProvider.Instance;
            theChartControl.SetBinding(ChartCanvas.GridBrushProperty, chartGridBinding);

            Binding chartEventsBinding = new Binding("styling_charteventsbrush");
            chartEventsBinding.Source = ActiveConfigProvider.Instance;
            theChartControl.SetBinding(ChartCanvas.ChartEventsBrushProperty, chartEventsBinding);

            // Create and bind chart watermark options
            WatermarkOptions watermarkOptions = new WatermarkOptions();
            // The same WatermarkOptions object is shared with the canvas. Its properties are bound
            // through BindingOperations.SetBinding, and the converters adapt the stored
            // configuration values to the percentage, double, Color, Stretch and watermark type
            // the options expect.
            watermarkOptions.SimulationText = I18n.tr("cpsproi18n_chart_simulated_watermark");
            theChartControl.WatermarkOptions = watermarkOptions;

            Binding watermarkBinding;

            watermarkBinding = new Binding("styling_chart-watermark_opacity");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            watermarkBinding.Converter = new Prinonia.Converters.NumberToPercentageConverter();
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.OpacityProperty, watermarkBinding);

            watermarkBinding = new Binding("styling_chart-watermark_text_content");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.TextProperty, watermarkBinding);

            watermarkBinding = new Binding("styling_chart-watermark_text_size");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            watermarkBinding.Converter = new Prinonia.Converters.StringToDoubleConverter();
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.TextSizeProperty, watermarkBinding);

            watermarkBinding = new Binding("styling_chart-watermark_text_color");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            watermarkBinding.Converter = new Prinonia.Converters.ColorConverter();
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.TextColorProperty, watermarkBinding);

            watermarkBinding = new Binding("styling_chart-watermark_image_path");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.ImagePathProperty, watermarkBinding);
            
            watermarkBinding = new Binding("styling_chart-watermark_image_scaling");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            watermarkBinding.Converter = new Prinonia.Converters.StretchConverter();
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.ImageScalingProperty, watermarkBinding);

            watermarkBinding = new Binding("styling_chart-watermark_type");
            watermarkBinding.Source = ActiveConfigProvider.Instance;
            watermarkBinding.Converter = new WpfChart.WatermarkTypeConverter();
            BindingOperations.SetBinding(watermarkOptions, WatermarkOptions.WatermarkTypeProperty, watermarkBinding);

            if (!DesignerProperties.GetIsInDesignMode(this)) 
            {
                //set this down arrow geometry as the arrow for when the depot is closed (design mode will cause build error)
                Arrow.Data = Arrow.TryFindResource("DownArrowGeometry") as Geometry;
            }

            // 25 applies while there is no model; the Model setter switches to 35 when a chart is
            // assigned and back to 25 when it is cleared.
            theChartControl.BottomMargin = 25;

            // ChartViewControlLoaded computes the starting zoom once and then unsubscribes itself.
            theChartControl.Loaded += new RoutedEventHandler(ChartViewControlLoaded);
            this.Loaded += HandleChartControlLoaded;
            this.Unloaded += HandleChartControlUnloaded;
        }

        /// <summary>
        /// Tears the control down in one pass. It detaches spinners and annotations, removes the
        /// depot animation, and clears score windows and uninitializes each channel. It drops the
        /// model's ChartChanged handler and the cached spinner content and measurements window
        /// references, and removes every constructor subscription. Finally it calls Dispose.
        /// </summary>
        private void HandleChartControlUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveAllSpinners();
            ClearAnnotations();
            if(spinnerDepotStoryboard != null)
            {
                spinnerDepotStoryboard.Remove(this);
                spinnerDepotStoryboard = null;
            }
            if (Channels != null)
            {
                foreach (var channel in Channels)
                {
                    var visual = channel as IViewElement<ChannelCanvas, Channel>;
                    // Passing null clears the score windows UpdateCompositeScores gave the
                    // channel.
                    visual.Visual.SetScoreWindows<ScoreWindowVisualBase>(null);
                    channel.Uninitialize();
                }
            }
            if (this.mChart != null)
            {
                this.mChart.ChartChanged -= mChart_ChartChanged;
                this.mChart = null;
            }
            m_MeasurementsWindow = null;
            m_bpSpinnerInfo = null;
            m_edaSpinnerInfo = null;
            if (this.m_questions != null)
            {
                // A freshly constructed delegate still removes the one added in the constructor,
                // because delegate equality compares target and method.
                m_questions.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_questions_CollectionChanged);
            }
            if (this.m_annotations != null)
            {
                m_annotations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_annotations_CollectionChanged);
            }
            if (this.m_channels != null)
            {
                m_channels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(m_channels_CollectionChanged);
            }

            theChartControl.SelectionChanged -= new EventHandler<ChartSelectionEventArgs>(theChartControl_SelectionChanged);
            theChartControl.SelectionStarted -= new EventHandler(theChartControl_SelectionStarted);
            theChartControl.SelectionEnded -= new EventHandler(theChartControl_SelectionEnded);
            theChartControl.ChannelHighlightChanged -= new EventHandler(theChartControl_ChannelHighlightChanged);
            theChartControl.ClipSet -= new EventHandler(theChartControl_ClipSet);
            theChartControl.ChartRightClick -= theChartControl_ChartRightClick;
            // Dispose runs last: it empties and nulls the collections whose handlers were just
            // removed, so their Reset events reach nothing.
            Dispose();
        }

        private void HandleChartControlLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Assigning Model after the parameterless constructor hooks ChartChanged and sets the TTS
        /// icon and bottom margin.
        /// </summary>
        public ChartControl(Chart chart) : this()
        {
            this.Model = chart;
        }

        private void ChartViewControlLoaded(object sender, RoutedEventArgs e)
        {
            theChartControl.Loaded -= ChartViewControlLoaded;

            //I need to sift through all of the channels and find the bigger one to compute it's
            //default zoom value
            int maxChannelLength = 0;

            // Without a model, no zoom is computed. Channels of 9000 and 12000 samples give 12000
            // as the length to fit.
            if (mChart != null)
            {
                foreach (CPSCore.CPS.Channel chan in mChart.GetChannelsEnumerable())
                {
                    if (chan.Data.Count > maxChannelLength)
                        maxChannelLength = chan.Data.Count;
                }

                theChartControl.ComputeZoomFactor(maxChannelLength, false /*do not keep current zoom level*/);
            }
        }

        /// <summary>
        /// Only Add is handled. Each new channel's visual joins the canvas, its source data is
        /// initialized and its spinner placed in theSpinnerCanvas; the foreach cast throws for an
        /// item that is not an IViewElement&lt;ChannelCanvas, Channel&gt;.
        /// </summary>
        private void m_channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewChannel in e.NewItems)
                {
                    theChartControl.Children.Add(viewChannel.Visual);
                    (viewChannel as ViewChannelImpl)?.InitializeSourceData();
                    if (theSpinnerCanvas != null)
                    {
                        ChannelSpinner spinner = CreateChannelSpinner(viewChannel);
                        theSpinnerCanvas.Children.Add(spinner);
                    }
                }
            }
        }

        /// <summary>
        /// Removals and resets are not mirrored, which is why ClearQuestions clears the canvas
        /// itself.
        /// </summary>
        private void m_questions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (IViewElement<QuestionVisual, CPSCore.CPS.Question> viewQuestion in e.NewItems)
                {
                    theChartControl.AddQuestion(viewQuestion.Visual);
                }
            }
        }

        /// <summary>
        /// As with questions, only additions reach the canvas; ClearAnnotations and the delete
        /// handler remove visuals from the canvas directly.
        /// </summary>
        private void m_annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (IViewElement<AnnotationVisual, CPSCore.CPS.Annotation> viewAnnotation in e.NewItems)
                {
                    theChartControl.AddAnnotation(viewAnnotation.Visual);
                }
            }
        }

        /// <summary>
        /// Re-raises ClipSet, then turns the first channel whose clip line is on into a clip Edit
        /// on its model and returns; later channels with a clip line on are not visited. Model must
        /// be set, since its Version is read.
        /// </summary>
        private void theChartControl_ClipSet(object sender, EventArgs e)
        {
            if (ClipSet != null)
                ClipSet(sender, e);

            //create a clip edit for the current channel
            foreach (IViewChannel viewChannel in m_channels)
            {
                IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewElementChannel = viewChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
                ChannelCanvas channel = viewElementChannel.Visual;
                CPSCore.CPS.Channel modelChannel = viewElementChannel.Model;

                if (channel.ClipLineOn)
                {
                    double clipLineOffset = channel.ClipLineOffset;
                    int data = 0;
                    // For charts before 6.0, the fractional offset maps into the data range: Min
                    // 0, Max 1000 and offset 0.25 give 250. From 6.0 on, offset 2.5 becomes 2500.
                    if (this.Model.Version < 6.0m)
                    {
                        data = (int)(((modelChannel.Data.Max - modelChannel.Data.Min) * clipLineOffset) + modelChannel.Data.Min);
                    }
                    else
                    {
                        // In 6.0 and later, clip values are stored as raw values in microsiemens (no calculations needed)
                        data = (int)(clipLineOffset * 1000.0);
                    }

                    // If creating or adding the edit throws, an edit that was already created is
                    // removed again and an error dialog is shown; the method returns either way.
                    Edit edit = null;
                    try
                    {
                        edit = Edit.CreateClipEdit(data);
                        modelChannel.AddEdit(edit);
                        return;
                    }
                    catch(Exception)
                    {
                        if(edit != null)
                            modelChannel.RemoveEdit(edit);

                        NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title")); //$NON-NLS-1$
                        return;
                    }
                }
            }
        }

        private void theChartControl_ChannelHighlightChanged(object sender, EventArgs e)
        {
            if (ChannelHighlightChanged != null)
                ChannelHighlightChanged(sender, e);
        }

        /// <summary>
        /// When the measurements window is open, builds a UserMeasurement for the ended selection
        /// on the UI thread and hands it to the window, then re-raises SelectionEnded in every
        /// case.
        /// </summary>
        private void theChartControl_SelectionEnded(object sender, EventArgs e)
        {
            if (m_MeasurementsWindow != null)
            {
                ChartSelection selection = sender as ChartSelection;

                SignalDescriptor descriptor = SignalDescriptor.FromString(selection.Channel.SignalDescriptor);
                CPSCore.CPS.Channel modelChannel = Model.GetChannel(descriptor);

                // Sample positions become seconds by dividing by Frequency, and a right-to-left
                // drag is swapped: start 1280 and end 512 at 256 Hz become 2.0 s to 5.0 s.
                double selectionStart = selection.SelectionStart / Frequency;
                double selectionEnd = selection.SelectionEnd / Frequency;
                if (selection.SelectionEnd < selection.SelectionStart)
                {
                    selectionStart = selection.SelectionEnd / Frequency;
                    selectionEnd = selection.SelectionStart / Frequency;
                }
                double selectionHeight = selection.SelectionHeight;
                // Only a user-drawn height supplies a minimum, the lower of top and bottom;
                // otherwise NaN is passed to CreateMeasurement.
                double selectionMinimum = selection.IsUserHeight ? Math.Min(selection.SelectionTop, selection.SelectionBottom) : double.NaN;

                // The chart index comes from the active subject, so ActiveSubject must be non-null
                // here.
                var subject = SubjectProvider.ActiveSubject;
                var builder = new UserMeasurementBuilder();
                builder.SetChartInfo(Model.ChartId, subject.GetChartIndex(Model), Model.Version);
                builder.SetChannelInfo(descriptor, modelChannel.RawData, modelChannel.Frequency);
                UserMeasurement measurement = builder.CreateMeasurement(selectionStart, selectionEnd, selectionHeight, selectionMinimum);

                m_MeasurementsWindow.SetUserMeasurement(measurement, this);
            }

            SelectionEnded?.Invoke(sender, e);
        }

        private void theChartControl_SelectionStarted(object sender, EventArgs e)
        {
            SelectionStarted?.Invoke(sender, e);
        }

        /// <summary>
        /// True while a background measurement for a resized selection runs; resize events arriving
        /// meanwhile are dropped, not queued.
        /// </summary>
        private bool mIsCalculatingMeasurement = false;

        /// <summary>
        /// Created with both ends at −1 lifts the selected channel's spinner above the others. For
        /// a respiration channel, unless configuration scores them separately, it also adds every
        /// respiration channel to the selection. Resized recomputes the user measurement on a
        /// thread-pool thread, and Disposed zeroes the measurements window. SelectionChanged is
        /// raised last in every case.
        /// </summary>
        private void theChartControl_SelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            ChartSelection selection = sender as ChartSelection;

            if (e.ChangeType == ChartSelectionChangeType.Created) // the selection is being added
            {
                // if this is a null selection, don't analyze it
                if (selection != null)
                {
                    if (selection.SelectionStart == -1 &&
                        selection.SelectionEnd == -1)
                    {
                        // if the channel is an RPneumo channel we need to add the other RPneumo channel
                        SignalDescriptor descriptor = SignalDescriptor.FromString(selection.Channel.SignalDescriptor);

                        // logic to swap channel z-indexes.  Because Percentage Change affects the selection start/end, I want its Z-Index to be
                        // the greatest of all channels while the scores are calculating, then fall back after
                        for (int i = 0; i < theSpinnerCanvas.Children.Count; i++)
                        {
                            // With eight spinners, the selected one gets ZIndex 8 and the others
                            // keep their positions 0–7.
                            ChannelSpinner spinner = theSpinnerCanvas.Children[i] as ChannelSpinner;
                            if (spinner != null)
                            {
                                if (spinner.ActionsDelegate?.IsChannelSelected == true)
                                {
                                    spinner.SetValue(Panel.ZIndexProperty, theSpinnerCanvas.Children.Count);
                                }
                                else
                                {
                                    spinner.SetValue(Panel.ZIndexProperty, i);
                                }
                            }
                        }

                        // Configuration is read only for respiration channels; its value is
                        // unboxed to bool, so a null value would throw.
                        if (descriptor.Type == DescriptorType.Respiration)
                        {
                            //if the user overrides the scoring configuration (to score both RPneumo channels) use that setting instead 
                            var score_respiration_channels_separately = (bool)ActiveConfigProvider.Instance.GetValue("scoring_score-respiration-channels-separately");

                            //if the user has defined that scoring uses respiration channels together, add the other respiratory channels to the selection
                            if (score_respiration_channels_separately == false)
                            {
                                //find the other respirator channel and add it
                                for (int i = 0; i < theChartControl.ChannelCount; i++)
                                {
                                    ChannelCanvas channel = theChartControl.GetChannel(i);
                                    // descriptor is reused for each canvas channel, and channels
                                    // already in the selection are not added twice.
                                    descriptor = SignalDescriptor.FromString(channel.SignalDescriptor);
                                    if (descriptor.Type == DescriptorType.Respiration)
                                    {
                                        if (selection.Channels.Contains(channel) == false)
                                        {
                                            selection.AddChannel(channel);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (e.ChangeType == ChartSelectionChangeType.Resized)
            {
                // Requires an open measurements window, a selected channel and a composite
                // scoresheet. The model channel is looked up before the work item is queued.
                if (m_MeasurementsWindow != null && selection != null
                    && selection.Channel != null && m_compositeScoresheet != null)
                {
                    String selectedDescriptor = selection.Channel.SignalDescriptor;
                    SignalDescriptor descriptor = SignalDescriptor.FromString(selectedDescriptor);
                    CPSCore.CPS.Channel modelChannel = Model.GetChannel(descriptor);
                    if (!mIsCalculatingMeasurement)
                    {
                        // The work item computes the bounds on a pool thread and posts the
                        // measurement to the window's Dispatcher at DataBind priority. If building
                        // fails, it rescores the composite scoresheet synchronously on the UI
                        // thread under a wait cursor and tries once more. A second failure is
                        // logged, rethrown and caught by the outer empty catch, and the finally
                        // clears the busy flag in every case.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            mIsCalculatingMeasurement = true;
                            try
                            {
                                var selectionStart = selection.SelectionStart / Frequency;
                                var selectionEnd = selection.SelectionEnd / Frequency;
                                if (selection.SelectionEnd < selection.SelectionStart)
                                {
                                    selectionStart = selection.SelectionEnd / Frequency;
                                    selectionEnd = selection.SelectionStart / Frequency;
                                }
                                var selectionHeight = selection.SelectionHeight;
                                var selectionMinimum = selection.IsUserHeight ? Math.Min(selection.SelectionTop, selection.SelectionBottom) : double.NaN;
                                var subject = SubjectProvider.ActiveSubject;

                                var builder = new UserMeasurementBuilder();
                                builder.SetChartInfo(Model.ChartId, subject.GetChartIndex(Model), Model.Version);
                                builder.SetChannelInfo(descriptor, modelChannel.RawData, modelChannel.Frequency);
                                try
                                {
                                    var measurement = builder.CreateMeasurement(selectionStart, selectionEnd, selectionHeight, selectionMinimum);
                                    UserMeasurementWindow.SetMeasurementDelegate setMeasurement = m_MeasurementsWindow.SetUserMeasurement;
                                    m_MeasurementsWindow.Dispatcher.BeginInvoke(setMeasurement, DispatcherPriority.DataBind, new object[] { measurement, this });
                                }
                                catch (Exception eee)
                                {
                                    // line up the errors from chart to chart.  Rescore the scorsheet
                                    // and try again. This fixes a lot of errors online - not great but
                                    // it does avoid these errors for everyone but the first to trip on this issue
                                    Log.LogError("error getting user measurement. reloading composite scoresheet... ", eee);

                                    try
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            var cursor = Cursor;
                                            Cursor = Cursors.Wait;
                                            m_compositeScoresheet.Rescore();
                                            Cursor = cursor;
                                        });
                                        var measurement = builder.CreateMeasurement(selectionStart, selectionEnd, selectionHeight, selectionMinimum);
                                        UserMeasurementWindow.SetMeasurementDelegate setMeasurement = m_MeasurementsWindow.SetUserMeasurement;
                                        m_MeasurementsWindow.Dispatcher.BeginInvoke(setMeasurement, DispatcherPriority.DataBind, new object[] { measurement, this });
                                    }
                                    catch (Exception eee2)
                                    {
                                        Log.LogError("The attempt to reload the composite scoresheet after user measurement error failed. bailing...", eee2);
                                        // rethrow
                                        throw;
                                    }
                                }
                            }
                            catch { }
                            finally{mIsCalculatingMeasurement=false;}
                        });
                    }
                }
            }
            else if (e.ChangeType == ChartSelectionChangeType.Disposed)
            {
                if (m_MeasurementsWindow != null)
                {
                    // All four values are passed as zero when the selection goes away.
                    m_MeasurementsWindow.UpdateSelectionInfo(0, 0, 0, 0);
                }
            }

            if (SelectionChanged != null) //this must re-throw after our calculations for user measurements, or we will get a data verification error
                SelectionChanged(sender, e);
        }

        /// <summary>
        /// Saves only a dirty model, using SerializerKind.CPSpro2010. A model flagged
        /// RequiresNewerSoftware is not saved, and a dedicated error is shown instead. IsDirty is
        /// set here by annotation edits and deletions.
        /// </summary>
        public void SaveModel()
        {
            if (Model != null)
            {
                if (Model.IsDirty == true)
                {
                    if (Model.RequiresNewerSoftware == false)
                    {
                        Model.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                    }
                    else
                    {
                        string message = I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software");
                        NavigationManager.ShowChartRequiresNewerVersionError(Model, message);
                    }
                }
            }
        }

        /// <summary>
        /// Counts PlayPosition changes so spinner readouts refresh only on every tenth one.
        /// </summary>
        private int m_UpdateThrottle = 0;

        #region IViewChart Members

        public ChartControl Visual
        {
            get
            {
                return this;
            }
        }

        private Chart mChart;

        public Chart Model
        {
            get
            {
                return mChart;
            }
            set
            {
                // Acts only when the reference changes. It moves the ChartChanged subscription
                // from the old chart to the new one, shows the TTS icon only for a Tts stimulus
                // mode, and sets the bottom margin to 35 with a chart or 25 without.
                if (mChart != value)
                {
                    if (mChart != null)
                    {
                        mChart.ChartChanged -= mChart_ChartChanged;
                    }
                    mChart = value;
                    if (mChart != null)
                    {
                        mChart.ChartChanged += mChart_ChartChanged;
                    }

                    if (mChart != null)
                    {
                        //The "Text to Speech Icon" is also showed on the chart control in the chart displayed on review screen
                        this.ttsIcon.Visibility = (this.mChart.StimulusPresentationMode == StimulusPresentationMode.Tts) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        this.ttsIcon.Visibility = Visibility.Collapsed;
                    }


                    theChartControl.BottomMargin = mChart == null ? 25 : 35;
                }
            }
        }

        private void mChart_ChartChanged(object sender, ChartDataChangedEventArgs e)
        {
            if (ChartChanged != null)
                ChartChanged(this.mChart, e);
        }

        #endregion

        /// <summary>
        /// Indicates whether or not the channel currently does or does not allow for clipping to take place.
        /// </summary>
        public bool EnableClipping
        {
            get
            {
                return theChartControl.EnableClipping;
            }
            set
            {
                //set the EnableClipping on the selected channel
                theChartControl.EnableClipping = value;
                //show the clip line on the selected channel (if it's true)
                theChartControl.ShowClipLineOnSelectedChannel(value);
            }
        }

        /// <summary>
        /// 0 when nothing is selected; otherwise the selected channel's offset, which
        /// theChartControl_ClipSet interprets by chart version.
        /// </summary>
        public double ClipLineOffset
        {
            get
            {
                double result = 0;
                //get the clip line value of the selection
                if (theChartControl.Selection != null && theChartControl.Selection.Channel != null)
                {
                    result = theChartControl.Selection.Channel.ClipLineOffset;
                }
                return result;
            }
        }

        /// <summary>
        /// Called by HandleChartControlUnloaded as well as by owners; _isDisposed makes repeat
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes from the scoresheet, empties the spinner canvas, and disposes each
        /// ViewQuestionImpl, the active question and each ViewChannelImpl. It then nulls
        /// m_questions and m_channels, so Questions and Channels return null afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                if (m_compositeScoresheet != null)
                {
                    m_compositeScoresheet.ScoresUpdated -= UpdateCompositeScores;
                    m_compositeScoresheet = null;
                }

                theSpinnerCanvas.Children.Clear();

                if (m_questions != null)
                {
                    foreach (IViewQuestion question in m_questions)
                    {
                        ViewQuestionImpl impl = question as ViewQuestionImpl;
                        if (impl != null)
                        {
                            impl.Dispose();
                        }
                    }
                    m_questions.Clear();
                    m_questions = null;
                }

                if (m_activeQuestion != null)
                {
                    m_activeQuestion.Dispose();
                    m_activeQuestion = null;
                }

                if (m_channels != null)
                {
                    foreach (IViewChannel channel in m_channels)
                    {
                        ViewChannelImpl impl = channel as ViewChannelImpl;
                        if (impl != null)
                        {
                            impl.Dispose();
                        }
                    }
                    m_channels.Clear();
                    m_channels = null;
                }
            }
            _isDisposed = true;
        }

        private bool _isDisposed = false;

        private UserMeasurementWindow m_MeasurementsWindow = null;

        private Scoresheet m_compositeScoresheet;

        /// <summary>
        /// Reopens the depot to the new openHeight only when its panel already has height, meaning
        /// the depot is open; a closed depot is left as it is.
        /// </summary>
        private void UpdateSpinnerDepot()
        {
            if (theSpinnerDepotPanel.ActualHeight == 0)
            {
                return;
            }

            OpenSpinnerDepot();
        }

        /// <summary>
        /// Height the open depot grows to, before 10 pixels of padding; recalculated by the
        /// visibility handlers.
        /// </summary>
        private double openHeight = 100;
        /// <summary>
        /// −99 means not yet recorded. The first button release or close stores the depot's current
        /// ActualHeight here as the height to close back to.
        /// </summary>
        private double origHeight = -99;
        /// <summary>
        /// Capturing the mouse on press makes the button receive the release even if the pointer
        /// has left it.
        /// </summary>
        private void theSpinnerDepotButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            theSpinnerDepotButton.CaptureMouse();
        }

        /// <summary>
        /// Toggles the depot only when the release hit-tests inside the button: a panel with zero
        /// ActualHeight counts as closed and is opened, anything else is closed. Capture is
        /// released either way.
        /// </summary>
        private void theSpinnerDepotButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(theSpinnerDepotButton);
            IInputElement hit = theSpinnerDepotButton.InputHitTest(pos);
            if (origHeight == -99)
            {
                origHeight = theSpinnerDepot.ActualHeight;
            }
            if (hit != null)
            {
                if (theSpinnerDepotPanel.ActualHeight == 0)
                {
                    OpenSpinnerDepot();
                }
                else
                {
                    CloseSpinnerDepot();
                }
            }

            theSpinnerDepotButton.ReleaseMouseCapture();
        }

        /// <summary>
        /// Animates theSpinnerDepot's Height from its current value back to origHeight over 400 ms
        /// with a BackEase-in, which moves slightly away before heading to the target. It replaces
        /// any running depot storyboard. HoldEnd keeps the final height, and the panel is collapsed
        /// only when the animation completes.
        /// </summary>
        private void CloseSpinnerDepot()
        {
            if (origHeight == -99)
            {
                origHeight = theSpinnerDepot.ActualHeight;
            }
            DoubleAnimation da = new DoubleAnimation(theSpinnerDepot.ActualHeight, origHeight,
                                new Duration(TimeSpan.FromMilliseconds(400)), FillBehavior.HoldEnd);
            da.EasingFunction = new BackEase() { EasingMode = EasingMode.EaseIn, Amplitude = .75 };
            if (spinnerDepotStoryboard != null)
            {
                // Remove(this) stops the previous storyboard's clocks so its held value no longer
                // competes with the new animation.
                spinnerDepotStoryboard.Remove(this);
            }
            spinnerDepotStoryboard = new Storyboard();
            spinnerDepotStoryboard.Children.Add(da);
            // The target is found by name in this control's scope, which is why Begin is given
            // this.
            Storyboard.SetTargetName(da, "theSpinnerDepot");
            Storyboard.SetTargetProperty(da, new PropertyPath(FrameworkElement.HeightProperty));
            spinnerDepotStoryboard.Completed += HandleSpinnerDepotClosedAnimation;
            this.Arrow.Data = this.FindResource("DownArrowGeometry") as Geometry;

            spinnerDepotStoryboard.Begin(this);
        }

        /// <summary>
        /// Unsubscribes so the handler runs once per storyboard, then hides the panel.
        /// </summary>
        private void HandleSpinnerDepotClosedAnimation(object source, EventArgs a)
        {
            spinnerDepotStoryboard.Completed -= HandleSpinnerDepotClosedAnimation;
            theSpinnerDepotPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Animates the depot height to openHeight + 10 with a cubic ease-out and shows the panel
        /// immediately, unlike closing, which hides it only afterwards. With openHeight 135, the
        /// depot grows to 145.
        /// </summary>
        private void OpenSpinnerDepot()
        {
            DoubleAnimation da = new DoubleAnimation(theSpinnerDepot.ActualHeight, openHeight + 10,
                new Duration(TimeSpan.FromMilliseconds(400)), FillBehavior.HoldEnd);
            da.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };

            //cleanup the previous animation (if any) before starting the new one
            if (spinnerDepotStoryboard != null)
            {
                spinnerDepotStoryboard.Remove(this);
            }

            spinnerDepotStoryboard = new Storyboard();
            spinnerDepotStoryboard.Children.Add(da);
            Storyboard.SetTargetName(da, "theSpinnerDepot");
            Storyboard.SetTargetProperty(da, new PropertyPath(FrameworkElement.HeightProperty));

            this.Arrow.Data = this.FindResource("UpArrowGeometry") as Geometry;
            spinnerDepotStoryboard.Completed += HandleSpinnerDepotOpenedAnimation;
            spinnerDepotStoryboard.Begin(this);
            theSpinnerDepotPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only unsubscribes; the panel was already made visible in OpenSpinnerDepot.
        /// </summary>
        private void HandleSpinnerDepotOpenedAnimation(Object source, EventArgs a)
        {
            spinnerDepotStoryboard.Completed -= HandleSpinnerDepotOpenedAnimation;
        }

        #region Score Windows

        /// <summary>
        /// Attaches a composite scoresheet and brings question scores and channel score windows
        /// into line with it. A new sheet that is already scored, with rescore false, is applied at
        /// once through UpdateCompositeScores. Otherwise every question visual is flagged IsScoring
        /// until the next update, and passing the same sheet again only flags and optionally
        /// rescores. The call is ignored without a model, and a null sheet is logged and ignored.
        /// </summary>
        internal void SetCompositeScoresheet(CompositeScoresheet scoresheet, bool rescore)
        {
            if (Model == null)
            {
                return;
            }

            if (scoresheet == null)
            {
                Log.LogError("Tried to set the composite scoresheet, but it was null", new Exception());
                return;
            }

            bool updateScores = true;
            if (scoresheet != m_compositeScoresheet)
            {
                if (m_compositeScoresheet != null)
                {
                    m_compositeScoresheet.ScoresUpdated -= UpdateCompositeScores;
                }

                m_compositeScoresheet = scoresheet;
                m_compositeScoresheet.ScoresUpdated += UpdateCompositeScores;

                if (m_compositeScoresheet.IsScored && !rescore)
                {
                    updateScores = false;
                    UpdateCompositeScores(m_compositeScoresheet, EventArgs.Empty);
                }
            }

            if (updateScores)
            {
                for (int i = 0; i < Questions.Count; i++)
                {
                    IViewElement<QuestionVisual, CPSCore.CPS.Question> viewElementQuestion = Questions[i] as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                    QuestionVisual visual = viewElementQuestion.Visual;
                    visual.IsScoring = true;
                }
                this.InvalidateVisual();
            }

            // Rescoring comes last, after the subscription above exists, so any ScoresUpdated it
            // raises reaches UpdateCompositeScores.
            if (rescore)
            {
                scoresheet.Rescore();
            }
        }

        /// <summary>
        /// ScoresUpdated handler: gives each question visual its score from GetCompositeScore and
        /// clears IsScoring. It then rebuilds each channel's score-window visuals, one per score of
        /// the scored channel with the same descriptor, and repaints.
        /// </summary>
        private void UpdateCompositeScores(object source, EventArgs e)
        {
            for (int i = 0; i < Questions.Count; i++)
            {
                IViewElement<QuestionVisual, CPSCore.CPS.Question> viewElementQuestion = Questions[i] as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                QuestionVisual visual = viewElementQuestion.Visual;
                visual.CompositeScore = GetCompositeScore(viewElementQuestion.Model, this.Model);
                visual.IsScoring = false;
            }

            foreach (IViewChannel viewChartChannel in Channels)
            {
                IViewElement<ChannelCanvas, CPSCore.CPS.Channel> viewElementChannel = viewChartChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
                ChannelCanvas channelVisual = viewElementChannel.Visual;

                // Channels are left untouched when the scoresheet holds no chart for this model.
                if (m_compositeScoresheet.GetChart(Model) != null)
                {

                    Prinonia.Polygraph.Analysis.Channel channelModel = m_compositeScoresheet.GetChart(Model).GetChannel(viewElementChannel.Model.SignalDescriptor);
                    var scoreWindows = new List<ScoreWindowVisualBase>();
                    for (int i = 0; i < channelModel.ScoresCount; i++)
                    {
                        ViewScoreWindowImpl scoreWindow = WpfViewFactory.CreateScoreWindow(channelModel.GetScore(i), viewElementChannel.Model.SignalDescriptor) as ViewScoreWindowImpl;
                        scoreWindows.Add(scoreWindow.AsIViewElement().Visual);
                    }
                    channelVisual.SetScoreWindows(scoreWindows);
                }
            }

            this.InvalidateVisual();
        }
        #endregion

        #region Private
        /// <summary>
        /// Returns the scored question's WeightedSum, or −99 in any of these cases: no scoresheet,
        /// numeric scores on the chart turned off, the chart missing from the sheet, the chart
        /// having no channels, or the question not being scored.
        /// </summary>
        private double GetCompositeScore(CPSCore.CPS.Question question, Chart chart)
        {
            if (m_compositeScoresheet == null)
            {
                return -99;
            }

            // The configuration value is unboxed to bool, so a null value would throw.
            bool showNumericalScores = (bool)ActiveConfigProvider.Instance.GetValue("scoring_show-numerical-scores-on-chart");
            if (showNumericalScores != true)
            {
                // if no scores, then it should be -99
                return -99;
            }

            Prinonia.Polygraph.Analysis.Chart scoredChart = m_compositeScoresheet.GetChart(chart);

			if (scoredChart == null)
			{
				return -99;
			}

			if(scoredChart.ChannelsCount <= 0)
			{
				return -99;
			}

            Prinonia.Polygraph.Analysis.Question scoredQuestion = scoredChart.GetQuestion(question);

            if (scoredQuestion == null)
            {
                return -99;
            }
            return scoredQuestion.WeightedSum;
        }

        #region Pulse Rate
        /// <summary>
        /// Per-sample pulse-rate table built once, on the first GetPulseRate call, from the channel
        /// passed in then, and reused afterwards.
        /// </summary>
        private int[] mPulseRates = null;

        /// <summary>
        /// Finds the pulse peaks (MaxIndex) inside [index, index + period × hz] and averages the
        /// gaps between consecutive peaks. The mean gap in samples, divided by hz, gives seconds
        /// per beat, and 60 over that is the rate, truncated. With hz 60, peaks at 100, 148 and 196
        /// give a 48-sample gap, 0.8 s, so 75. Fewer than two peaks return 0.
        /// </summary>
        private static int _GetPulseRate(int index, int hz, int period, DataRange[] pulses)
        {
            int max = index + period * hz;

            List<int> candidatePulses = new List<int>();
            foreach (DataRange pair in pulses)
            {
                // if we have a touch
                if (pair.MaxIndex >= index && pair.MaxIndex <= max)
                {
                    candidatePulses.Add(pair.MaxIndex);
                }
            }

            // can't tell the difference
            if (candidatePulses.Count < 2)
            {
                return 0;
            }

            double total = 0;
            for (int i = 0; i < candidatePulses.Count - 1; i++)
            {
                total += candidatePulses[i + 1] - candidatePulses[i];
            }

            total /= candidatePulses.Count - 1;
            total /= hz;

            return (int)(60 / total);
        }

        /// <summary>
        /// On first use, this copies RawData, finds pulses, and precomputes a rate for every sample
        /// over the 300 samples (5 × 60) that follow it. After that, each call is an array lookup,
        /// so index must fall within that first channel's RawData.
        /// </summary>
        private int GetPulseRate(CPSCore.CPS.Channel channel, int index)
        {
            if (mPulseRates == null)
            {
                mPulseRates = new int[channel.RawData.Count];

                double[] data = new double[channel.RawData.Count];
                channel.RawData.CopyTo(data);

                // 60 since, if we have a 1 hz signal, we should still catch things
                DataRange[] pulses = GetPulses(data, 60);

                for (int i = 0; i < data.Length; i++)
                {
                    mPulseRates[i] = _GetPulseRate(i, 60, 5, pulses);
                }
            }

            return mPulseRates[index];
        }

        #endregion

        #endregion

        internal ChartCanvas ChartCanvas
        {
            get
            {
                return theChartControl;
            }
        }

        /// <summary>
        /// Only the spinner canvas is hidden; spinners in the depot are unaffected.
        /// </summary>
        public void ShowSpinners(bool show)
        {
            theSpinnerCanvas.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ShowScoreWindows
        {
            get
            {
                return theChartControl.ShowScoreWindows;
            }
            set
            {
                theChartControl.ShowScoreWindows = value;
            }
        }

        /// <summary>
        /// True while a measurements window is open. Setting false closes it, and its Closed
        /// handler clears the reference. Setting true opens one sized from the canvas's
        /// ActualHeight minus 100. If a selection already exists, the window is filled with a
        /// measurement built as in theChartControl_SelectionEnded.
        /// </summary>
        public bool ShowUserMeasurements
        {
            get
            {
                return m_MeasurementsWindow != null;
            }
            set
            {
                if (value == false)
                {
                    if (m_MeasurementsWindow != null)
                    {
                        m_MeasurementsWindow.Close();
                    }
                }
                else if (value == true)
                {
                    if (m_MeasurementsWindow == null)
                    {
                        double width = this.ChartCanvas.ActualHeight - 100;
                        double height = this.ChartCanvas.ActualHeight - 100;
                        m_MeasurementsWindow = NavigationManager.ShowDialogWindow(typeof(UserMeasurementWindow), this, width, height, double.NaN, double.NaN) as UserMeasurementWindow;
                        if (m_MeasurementsWindow != null)
                        {
                            // Clearing the field on Closed makes the getter report false and lets
                            // the next true open a fresh window.
                            m_MeasurementsWindow.Closed += delegate
                            {
                                m_MeasurementsWindow = null;
                            };

                            if (theChartControl.Selection != null)
                            {
                                var selection = theChartControl.Selection;
                                var descriptor = SignalDescriptor.FromString(selection.Channel.SignalDescriptor);
                                var modelChannel = Model.GetChannel(descriptor);
                                var selectionStart = selection.SelectionStart / Frequency;
                                var selectionEnd = selection.SelectionEnd / Frequency;
                                if (selection.SelectionEnd < selection.SelectionStart)
                                {
                                    selectionStart = selection.SelectionEnd / Frequency;
                                    selectionEnd = selection.SelectionStart / Frequency;
                                }
                                var selectionHeight = selection.SelectionHeight;
                                var selectionMinimum = selection.IsUserHeight ? Math.Min(selection.SelectionTop, selection.SelectionBottom) : double.NaN;

                                var subject = SubjectProvider.ActiveSubject;
                                var builder = new UserMeasurementBuilder();
                                builder.SetChartInfo(Model.ChartId, subject.GetChartIndex(Model), Model.Version);
                                builder.SetChannelInfo(descriptor, modelChannel.RawData, modelChannel.Frequency);
                                var measurement = builder.CreateMeasurement(selectionStart, selectionEnd, selectionHeight, selectionMinimum);
                                m_MeasurementsWindow.SetUserMeasurement(measurement, this);
                            }
                        }
                        else
                        {
                            NavigationManager.ShowError("The user measurements windows could not be loaded!", I18n.tr("cpsproi18n_general_error_dialog_title"));
                        }
                    }
                }
            }
        }

        public bool IsSimulation
        {
            get
            {
                return theChartControl.IsSimulation;
            }
            set
            {
                theChartControl.IsSimulation = value;
            }
        }

        public bool IsGridVisible
        {
            get
            {
                return theChartControl.IsGridVisible;
            }
            set
            {
                theChartControl.IsGridVisible = value;
            }
        }

        public bool OptimizationEnabled
        {
            get
            {
                return theChartControl.OptimizationEnabled;
            }
        }
        public bool IsFnCheckChart { get; set; }

        /// <summary>
        /// These return the live configuration objects that AddQuestion and RefreshScoringMarkers
        /// read; RefreshScoringMarkers reloads them, overwriting every field whose key is present.
        /// </summary>
        public MarkerConfig ScoreWindowMarkerConfig => m_scoreWindowMarkerConfig;
        public MarkerConfig EdaOffsetMarkerConfig => m_edaOffsetMarkerConfig;

        /// <summary>
        /// Re-parses the scoring marker configuration keys and refreshes the score window and
        /// EDA offset markers on every existing question without scoring the chart again.
        /// Questions without an answer get their score window marker cleared.
        /// </summary>
        public void RefreshScoringMarkers()
        {
            LoadScoreWindowMarkerConfig();
            LoadEdaOffsetMarkerConfig();

            // Offsets are converted to samples with the current Frequency: 5 s at 256 Hz places
            // the marker 1280 samples past TimeAnswer.
            double sampleRate = this.Frequency;
            foreach (var viewQuestion in m_questions)
            {
                // An unanswered question loses only its score-window marker; its EDA marker is
                // still evaluated below, since that hangs on the onset.
                if (!viewQuestion.HasAnswer)
                {
                    var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                    if (viewElement != null && viewElement.Visual != null)
                    {
                        viewElement.Visual.ClearScoreWindowMarker();
                    }
                }
                else if (m_scoreWindowMarkerConfig.Enabled && this.Model != null)
                {
                    bool shouldPlace = true;
                    // A question whose view element or model cannot be read keeps shouldPlace true
                    // and gets the marker.
                    if (m_scoreWindowMarkerConfig.ScorableOnly)
                    {
                        var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                        if (viewElement != null && viewElement.Model != null)
                        {
                            shouldPlace = IsQuestionScorable(viewElement.Model.Type);
                        }
                    }

                    if (shouldPlace)
                    {
                        viewQuestion.ScoreWindowMarker = new MarkerProperties
                        {
                            Time = viewQuestion.TimeAnswer + (m_scoreWindowMarkerConfig.OffsetSeconds * sampleRate),
                            Label = m_scoreWindowMarkerConfig.Label,
                            Brush = m_scoreWindowMarkerConfig.Brush,
                            IsDashed = m_scoreWindowMarkerConfig.IsDashed
                        };
                    }
                    else
                    {
                        var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                        if (viewElement != null && viewElement.Visual != null)
                        {
                            viewElement.Visual.ClearScoreWindowMarker();
                        }
                    }
                }
                else
                {
                    var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                    if (viewElement != null && viewElement.Visual != null)
                    {
                        viewElement.Visual.ClearScoreWindowMarker();
                    }
                }

                if (m_edaOffsetMarkerConfig.Enabled && this.Model != null)
                {
                    bool shouldPlace = true;
                    if (m_edaOffsetMarkerConfig.ScorableOnly)
                    {
                        var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                        if (viewElement != null && viewElement.Model != null)
                        {
                            shouldPlace = IsQuestionScorable(viewElement.Model.Type);
                        }
                    }

                    if (shouldPlace)
                    {
                        viewQuestion.EdaOffsetMarker = new MarkerProperties
                        {
                            Time = viewQuestion.TimeOnset + (m_edaOffsetMarkerConfig.OffsetSeconds * sampleRate),
                            Label = m_edaOffsetMarkerConfig.Label,
                            Brush = m_edaOffsetMarkerConfig.Brush,
                            IsDashed = m_edaOffsetMarkerConfig.IsDashed
                        };
                    }
                    else
                    {
                        var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                        if (viewElement != null && viewElement.Visual != null)
                        {
                            viewElement.Visual.ClearEdaOffsetMarker();
                        }
                    }
                }
                else
                {
                    var viewElement = viewQuestion as IViewElement<QuestionVisual, CPSCore.CPS.Question>;
                    if (viewElement != null && viewElement.Visual != null)
                    {
                        viewElement.Visual.ClearEdaOffsetMarker();
                    }
                }
            }

            // Tells the canvas the question markers have changed once all questions are updated.
            if (this.theChartControl != null)
            {
                this.theChartControl.QuestionsUpdated();
            }
        }

        /// <summary>
        /// Each key overrides its field only when present. A wrong type, such as a non-bool enabled
        /// value or an unparseable color, throws and is logged, leaving earlier fields updated and
        /// later ones unchanged. A line style of Dotted, in any case, means dashed and anything
        /// else solid. A scope of Scorable means scorable questions only, and anything else means
        /// all questions. An empty label keeps the previous one.
        /// </summary>
        private void LoadScoreWindowMarkerConfig()
        {
            try
            {
                var config = ActiveConfigProvider.Instance;

                object enabledRaw = config.GetValue("scoring.scoring-window.enabled");
                if (enabledRaw != null)
                {
                    m_scoreWindowMarkerConfig.Enabled = (bool)enabledRaw;
                }

                object offsetRaw = config.GetValue("scoring.scoring-window.offset-seconds");
                if (offsetRaw != null)
                {
                    m_scoreWindowMarkerConfig.OffsetSeconds = Convert.ToDouble(offsetRaw);
                }

                object labelRaw = config.GetValue("scoring.scoring-window.label");
                if (labelRaw is string labelStr && !string.IsNullOrEmpty(labelStr))
                {
                    m_scoreWindowMarkerConfig.Label = labelStr;
                }

                object styleRaw = config.GetValue("scoring.scoring-window.line-style");
                if (styleRaw != null)
                {
                    m_scoreWindowMarkerConfig.IsDashed = string.Compare(styleRaw.ToString(), "Dotted", StringComparison.OrdinalIgnoreCase) == 0;
                }

                object colorRaw = config.GetValue("scoring.scoring-window.line-color");
                if (colorRaw is string colorStr && !string.IsNullOrEmpty(colorStr))
                {
                    // Color strings go through the WPF ColorConverter, so names such as Red or hex
                    // forms such as #FF808080 are accepted; the brush is frozen so it can be
                    // shared.
                    var converted = (Color)ColorConverter.ConvertFromString(colorStr);
                    m_scoreWindowMarkerConfig.Brush = new SolidColorBrush(converted);
                    m_scoreWindowMarkerConfig.Brush.Freeze();
                }

                object scopeRaw = config.GetValue("scoring.scoring-window.use-on-questions");
                if (scopeRaw != null)
                {
                    m_scoreWindowMarkerConfig.ScorableOnly = string.Compare(scopeRaw.ToString(), "Scorable", StringComparison.OrdinalIgnoreCase) == 0;
                }
            }
            catch (Exception e)
            {
                Log.Debug("ChartControl", string.Format("Failed to load score window marker config: {0}", e.Message));
            }
        }

        /// <summary>
        /// Stock definition of a "scorable" question: a Control, Relevant, or Sacrifice-Relevant question.
        /// </summary>
        private static bool IsQuestionScorable(CPSCore.CPS.QuestionType type)
        {
            return type == CPSCore.CPS.QuestionType.Control ||
                   type == CPSCore.CPS.QuestionType.Relevant ||
                   type == CPSCore.CPS.QuestionType.SacrificeRelevant;
        }

        /// <summary>
        /// Same rules as the score-window loader, except that any string label replaces the current
        /// one.
        /// </summary>
        private void LoadEdaOffsetMarkerConfig()
        {
            try
            {
                var config = ActiveConfigProvider.Instance;

                object enabledRaw = config.GetValue("scoring.eda-offset.enabled");
                if (enabledRaw != null)
                {
                    m_edaOffsetMarkerConfig.Enabled = (bool)enabledRaw;
                }

                object offsetRaw = config.GetValue("scoring.eda-offset.offset-seconds");
                if (offsetRaw != null)
                {
                    m_edaOffsetMarkerConfig.OffsetSeconds = Convert.ToDouble(offsetRaw);
                }

                // Label may legitimately be empty (the default), so this branch unconditionally
                // hands the configured string to the marker — that's what hides the text.
                object labelRaw = config.GetValue("scoring.eda-offset.label");
                if (labelRaw is string labelStr)
                {
                    m_edaOffsetMarkerConfig.Label = labelStr;
                }

                object styleRaw = config.GetValue("scoring.eda-offset.line-style");
                if (styleRaw != null)
                {
                    m_edaOffsetMarkerConfig.IsDashed = string.Compare(styleRaw.ToString(), "Dotted", StringComparison.OrdinalIgnoreCase) == 0;
                }

                object colorRaw = config.GetValue("scoring.eda-offset.line-color");
                if (colorRaw is string colorStr && !string.IsNullOrEmpty(colorStr))
                {
                    var converted = (Color)ColorConverter.ConvertFromString(colorStr);
                    m_edaOffsetMarkerConfig.Brush = new SolidColorBrush(converted);
                    m_edaOffsetMarkerConfig.Brush.Freeze();
                }

                object scopeRaw = config.GetValue("scoring.eda-offset.use-on-questions");
                if (scopeRaw != null)
                {
                    m_edaOffsetMarkerConfig.ScorableOnly = string.Compare(scopeRaw.ToString(), "Scorable", StringComparison.OrdinalIgnoreCase) == 0;
                }
            }
            catch (Exception e)
            {
                Log.Debug("ChartControl", string.Format("Failed to load EDA offset marker config: {0}", e.Message));
            }
        }

        public void StartPlaying()
        {
            theChartControl.StartPlaying();
        }

        /// <summary>
        /// Also stops the spinner readout animations, so the values stay where playback ended.
        /// </summary>
        public void StopPlaying()
        {
            theChartControl.StopPlaying();

            //stop the animation of the spinner content
            if (m_bpSpinnerInfo != null)
            {
                m_bpSpinnerInfo.StopAnimations();
            }

            if (m_edaSpinnerInfo != null)
            {
                m_edaSpinnerInfo.StopAnimations();
            }

        }

        /// <summary>
        /// The getter caps PointsLimit at MaxPoints. The setter acts only on a change: it moves the
        /// limit and scrolls to it. On every tenth change it also updates the BP and EDA readouts
        /// from the sample at the same time in each channel's own rate. Position 2560 at Frequency
        /// 256 on a 30 Hz channel gives sample 2560 / 256 × 30 = 300.
        /// </summary>
        public int PlayPosition
        {
            get
            {
                return Math.Min(theChartControl.PointsLimit, theChartControl.MaxPoints);
            }
            set
            {
                if (theChartControl.PointsLimit != value)
                {
                    theChartControl.PointsLimit = value;
                    theChartControl.ScrollToLiveData(theChartControl.PointsLimit);

                    // The post-increment tests the old count, so readouts update on the 1st, 11th,
                    // 21st and later changes.
                    if ((m_UpdateThrottle++ % 10) == 0)
                    {
                        if (m_bpSpinnerInfo?.Channel != null)
                        {
                            //I need to calculate the indexable into the channel data
                            int sample = (int)(value / Frequency * m_bpSpinnerInfo.Channel.Frequency);

                            if (m_bpSpinnerInfo.Channel != null && sample >= 0 && sample < m_bpSpinnerInfo.Channel.Data.Count)
                            {
                                // Pressure shown is the raw sample times 0.01, so 9500 becomes 95;
                                // the pulse rate comes from the cached table.
                                UpdatePressure((m_bpSpinnerInfo.Channel.RawData[sample] * .01));
                                int rate = GetPulseRate(m_bpSpinnerInfo.Channel, sample);
                                UpdatePulseRate(rate);
                            }
                        }

                        //update the eda data
                        if (m_edaSpinnerInfo?.Channel != null)
                        {
                            int sample = (int)(value / Frequency * m_edaSpinnerInfo.Channel.Frequency);

                            // The label set when the spinner was created decides whether the raw
                            // sample is shown as conductance or resistance.
                            if (m_edaSpinnerInfo.Label == "μS")
                            {
                                if (m_edaSpinnerInfo.Channel != null && sample >= 0 && sample < m_edaSpinnerInfo.Channel.Data.Count)
                                {
                                    UpdateEDAConductance(m_edaSpinnerInfo.Channel.RawData[sample]);
                                }
                            }
                            else if (m_edaSpinnerInfo.Label == "kΩ")
                            {
                                if (m_edaSpinnerInfo.Channel != null && sample >= 0 && sample < m_edaSpinnerInfo.Channel.Data.Count)
                                {
                                    UpdateEDAResistance(m_edaSpinnerInfo.Channel.RawData[sample]);
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Spinner Info
        private BPSpinnerContent m_bpSpinnerInfo = null;
        private EDASpinnerContent m_edaSpinnerInfo = null;
        private Storyboard spinnerDepotStoryboard;


        public double SpinnerCanvasHeight
        {
            get
            {
                return theChartControl.ActualHeight - 30;
            }
        }

        #endregion

        /// <summary>
        /// Only the first channel under the mouse counts. There is no popup when no channel is
        /// there or the channel is digital, and the click location is converted to screen
        /// coordinates for the popup.
        /// </summary>
        private void theChartControl_ChartRightClick(object sender, ChartClickEventArgs e)
        {
            ChannelCanvas channel = null;
            foreach (var channelUnderMouse in e.ChannelsUnderMouse)
            {
                channel = channelUnderMouse;
                break;
            }
            if (channel == null) return;

            if (channel.IsDigital)
            {
                // Digital Channel, do not bring up a popup
                return;
            }
            else
            {
                ChannelHighlightToolsPopup.ShowPopup(this.PointToScreen(e.ClickLocation), channel);
            }
        }
    }
}
