/*
 * Plays a chart view back in real time. A 50 ms DispatcherTimer tick adds the Stopwatch's elapsed
 * milliseconds to a starting offset, converts the sum to a sample index through the view's
 * Frequency, and writes it to the view's PlayPosition until the longest channel's length is
 * reached. Setting Position directly discards the stopwatch and recomputes the offset, so the next
 * tick resumes from the new point. After each move the active and upcoming questions are
 * recomputed. The question scans walk the list in index order and stop at the first onset at or
 * past the position, so they rely on the list being ordered by onset.
 */
using CPSCore.CPS;
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace CPSProUI.ChartController
{
	public class ChartPlayer : ChartController
	{
		public event EventHandler PlaybackStarted;

		public event EventHandler PlaybackComplete;

		public event EventHandler PositionChanged;

		public event EventHandler ActiveQuestionChanged;

		private bool m_isPlaying;

		private double m_speed;

		private DispatcherTimer tmrPlayback;

		/// <summary>
		/// A null value means the next tick starts timing afresh from startOffset alone.
		/// </summary>
		private Stopwatch swAdvanceChartPosition;

		/// <summary>
		/// Playback start point in milliseconds, derived as sample index × 1000 / Frequency.
		/// </summary>
		private double startOffset;

		public bool IsPlaying
		{
			get
			{
				return m_isPlaying;
			}
			private set
			{
				m_isPlaying = value;
			}
		}

		public IViewQuestion ActiveQuestion { get; private set; }

		public IViewQuestion UpcomingQuestion { get; private set; }

		public int Position
		{
			get
			{
				return base.View.PlayPosition;
			}
			set
			{
				if (value != base.View.PlayPosition)
				{
					base.View.PlayPosition = value;
					// Dropping the stopwatch keeps time already elapsed from being added to the
					// new offset on the next tick.
					if (swAdvanceChartPosition != null)
					{
						swAdvanceChartPosition.Stop();
					}
					swAdvanceChartPosition = null;
					// For example, position 500 at Frequency 250 gives 2000 ms.
					startOffset = (double)value * 1000.0 / base.View.Frequency;
					DetermineActiveQuestion();
					// Exceptions thrown by listeners are swallowed so a handler cannot break
					// seeking or playback.
					try
					{
						if (this.PositionChanged != null)
						{
							this.PositionChanged(this, EventArgs.Empty);
						}
					}
					catch
					{
					}
				}
			}
		}

		public double Speed
		{
			get
			{
				return m_speed;
			}
			set
			{
				m_speed = value;
			}
		}

		/// <summary>
		/// Onset of the last question that starts strictly before the play position, or -1. With
		/// onsets 100 and 300 and position 300, this gives 100.
		/// </summary>
		public int OnsetTimeOfPreviousQuestion
		{
			get
			{
				IViewQuestion previousQuestion = null;
				for (int i = 0; i < base.View.Questions.Count; i++)
				{
					IViewQuestion question = base.View.Questions[i];
					if ((int)question.TimeOnset >= base.View.PlayPosition)
					{
						break;
					}
					previousQuestion = question;
				}
				if (previousQuestion != null)
				{
					return (int)previousQuestion.TimeOnset;
				}
				return -1;
			}
		}

		/// <summary>
		/// Onset of the first question that starts strictly after the play position, or -1 when
		/// none does.
		/// </summary>
		public int OnsetTimeOfNextQuestion
		{
			get
			{
				IViewQuestion nextQuestion = null;
				for (int i = 0; i < base.View.Questions.Count; i++)
				{
					IViewQuestion question = base.View.Questions[i];
					if (base.View.PlayPosition < (int)question.TimeOnset)
					{
						nextQuestion = question;
						break;
					}
				}
				if (nextQuestion != null)
				{
					return (int)nextQuestion.TimeOnset;
				}
				return -1;
			}
		}

		public bool HasPreviousQuestion
		{
			get
			{
				IViewQuestion previousQuestion = null;
				for (int i = 0; i < base.View.Questions.Count; i++)
				{
					IViewQuestion question = base.View.Questions[i];
					if ((int)question.TimeOnset >= base.View.PlayPosition)
					{
						break;
					}
					previousQuestion = question;
				}
				if (previousQuestion != null)
				{
					return true;
				}
				return false;
			}
		}

		public bool HasNextQuestion
		{
			get
			{
				IViewQuestion nextQuestion = null;
				for (int i = 0; i < base.View.Questions.Count; i++)
				{
					IViewQuestion question = base.View.Questions[i];
					if (base.View.PlayPosition < (int)question.TimeOnset)
					{
						nextQuestion = question;
						break;
					}
				}
				if (nextQuestion != null)
				{
					return true;
				}
				return false;
			}
		}

		internal ChartPlayer(Chart source, IViewChart view)
			: base(source, view)
		{
			// The end of playback is the longest channel's sample count, or 0 when there are no
			// channels.
			base.MaxDataPoints = 0;
			foreach (Channel channel in source.GetChannelsEnumerable())
			{
				if (channel.Data.Count > base.MaxDataPoints)
				{
					base.MaxDataPoints = channel.Data.Count;
				}
			}
		}

		/// <summary>
		/// Raises no event; the timer is discarded so that Play builds a new one.
		/// </summary>
		public void Pause()
		{
			m_isPlaying = false;
			base.View.StopPlaying();
			if (tmrPlayback != null)
			{
				tmrPlayback.Stop();
			}
			tmrPlayback = null;
		}

		/// <summary>
		/// PlaybackStarted fires only on a transition from stopped; calling Play while playing just
		/// restarts the timer and offset.
		/// </summary>
		public void Play()
		{
			if (!m_isPlaying)
			{
				try
				{
					if (this.PlaybackStarted != null)
					{
						this.PlaybackStarted(this, EventArgs.Empty);
					}
				}
				catch
				{
				}
			}
			m_isPlaying = true;
			base.View.StartPlaying();
			swAdvanceChartPosition = null;
			// A position at or past the end restarts playback from the beginning.
			if (Position >= base.MaxDataPoints)
			{
				startOffset = 0.0;
			}
			else
			{
				startOffset = (double)Position * 1000.0 / base.View.Frequency;
			}
			// The old timer is stopped so that only one timer keeps ticking.
			if (tmrPlayback != null)
			{
				tmrPlayback.Stop();
			}
			tmrPlayback = new DispatcherTimer();
			tmrPlayback.Interval = TimeSpan.FromMilliseconds(50.0);
			tmrPlayback.Tick += AdvanceChartPosition;
			tmrPlayback.Start();
		}

		private void DetermineActiveQuestion()
		{
			IViewQuestion activeQuestion = null;
			IViewQuestion upcomingQuestion = null;
			if (base.View.Questions.Count > 0)
			{
				upcomingQuestion = base.View.Questions[0];
			}
			int i;
			for (i = 0; i < base.View.Questions.Count; i++)
			{
				int playPosition = base.View.PlayPosition;
				IViewQuestion question = base.View.Questions[i];
				double onset = question.TimeOnset;
				// A question ends at its answer time when it is answered at or after its offset;
				// otherwise it ends at its offset.
				double end = (question.HasAnswer && question.TimeAnswer >= question.TimeOffset) ? question.TimeAnswer : question.TimeOffset;
				bool hasNext = false;
				IViewQuestion nextQuestion = null;
				double nextOnset = -1.0;
				if (i + 1 < base.View.Questions.Count)
				{
					hasNext = true;
					nextQuestion = base.View.Questions[i + 1];
					nextOnset = nextQuestion.TimeOnset;
				}
				// With questions (100–200) and (400–500), position 150 makes the first question
				// active, and the upcoming slot keeps its initial value, the first question.
				// Position 250 makes the second question upcoming.
				if (onset < (double)playPosition && end > (double)playPosition)
				{
					activeQuestion = question;
					break;
				}
				if (onset < (double)playPosition && hasNext && nextOnset > (double)playPosition)
				{
					upcomingQuestion = nextQuestion;
					break;
				}
				if (onset >= (double)playPosition)
				{
					upcomingQuestion = question;
					break;
				}
			}
			// The loop ran to the end without a match, for example at position 600 above, so no
			// question lies ahead.
			if (i >= base.View.Questions.Count)
			{
				upcomingQuestion = null;
			}
			// The event fires only when either reference actually changes.
			if (ActiveQuestion != activeQuestion || UpcomingQuestion != upcomingQuestion)
			{
				ActiveQuestion = activeQuestion;
				UpcomingQuestion = upcomingQuestion;
				try
				{
					if (this.ActiveQuestionChanged != null)
					{
						this.ActiveQuestionChanged(this, EventArgs.Empty);
					}
				}
				catch
				{
				}
			}
		}

		public IViewQuestion ScrollToPreviousQuestion()
		{
			IViewQuestion previousQuestion = null;
			for (int i = 0; i < base.View.Questions.Count; i++)
			{
				IViewQuestion question = base.View.Questions[i];
				if ((int)question.TimeOnset >= base.View.PlayPosition)
				{
					break;
				}
				previousQuestion = question;
			}
			if (previousQuestion != null)
			{
				Position = (int)previousQuestion.TimeOnset;
				return previousQuestion;
			}
			return null;
		}

		public IViewQuestion ScrollToNextQuestion()
		{
			IViewQuestion nextQuestion = null;
			for (int i = 0; i < base.View.Questions.Count; i++)
			{
				IViewQuestion question = base.View.Questions[i];
				if (base.View.PlayPosition < (int)question.TimeOnset)
				{
					nextQuestion = question;
					break;
				}
			}
			if (nextQuestion != null)
			{
				Position = (int)nextQuestion.TimeOnset;
				return nextQuestion;
			}
			return null;
		}

		/// <summary>
		/// Samples elapsed since the previous question's onset, or -1 when there is no earlier
		/// question.
		/// </summary>
		public int GetTimeFromPreviousQuestionOnset()
		{
			int onsetTimeOfPreviousQuestion = OnsetTimeOfPreviousQuestion;
			if (onsetTimeOfPreviousQuestion > -1)
			{
				return Position - onsetTimeOfPreviousQuestion;
			}
			return -1;
		}

		public void ScrollToStart()
		{
			Position = 0;
		}

		public void ScrollToEnd()
		{
			// Landing exactly on MaxDataPoints means a later Play restarts from 0.
			Position = base.MaxDataPoints;
		}

		/// <summary>
		/// The first tick after a reset uses startOffset alone and starts the stopwatch. Later
		/// ticks add the elapsed time, so with an offset of 2000 ms, 1000 ms elapsed and Frequency
		/// 250, the position is 750.
		/// </summary>
		private void AdvanceChartPosition(object o, EventArgs e)
		{
			int position = (int)(startOffset * base.View.Frequency / 1000.0);
			if (swAdvanceChartPosition == null)
			{
				swAdvanceChartPosition = new Stopwatch();
				swAdvanceChartPosition.Start();
			}
			else
			{
				position = (int)(((double)swAdvanceChartPosition.ElapsedMilliseconds + startOffset) * base.View.Frequency / 1000.0);
			}
			// The position is clamped before the pause, and the clamped value is still written and
			// reported below.
			if (base.MaxDataPoints <= position)
			{
				position = base.MaxDataPoints;
				Pause();
				try
				{
					if (this.PlaybackComplete != null)
					{
						this.PlaybackComplete(this, EventArgs.Empty);
					}
				}
				catch
				{
				}
			}
			// This writes the view directly instead of using the Position setter, which would
			// reset the stopwatch on every tick.
			base.View.PlayPosition = position;
			DetermineActiveQuestion();
			try
			{
				if (this.PositionChanged != null)
				{
					this.PositionChanged(this, EventArgs.Empty);
				}
			}
			catch
			{
			}
		}
	}
}
