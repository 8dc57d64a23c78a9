/*
 * Exposes one question marker on the chart through the view interface, passing timing, answer,
 * label, text and marker properties through to the wrapped question visual. The core question
 * model is only held and handed out through Model; nothing here reads it or subscribes to events.
 * Answer presence is tracked locally: assigning Answer marks it present, and HasAnswer can set or
 * clear that flag on its own. Every member throws ObjectDisposedException after Dispose, which
 * releases both references.
 */
using CpsCore = CPSCore.CPS;
using CpsChartWpf = WpfChart;
using System;

namespace CPSProUI.ChartController.Wpf
{
	internal sealed class ViewQuestionImpl : IViewQuestion, IViewElement<CpsChartWpf.QuestionVisual, CpsCore.Question>
	{
		private CpsChartWpf.QuestionVisual m_visual;
		private CpsCore.Question m_source;

		/// <summary>
		/// This flag is kept here rather than on the visual. It starts false and becomes true on
		/// any Answer assignment, even one that repeats the current value.
		/// </summary>
		private bool m_hasAnswer;

		private bool _isDisposed;

		internal ViewQuestionImpl(CpsChartWpf.QuestionVisual visual, CpsCore.Question source)
		{
			m_visual = visual;
			m_source = source;
		}

	

		public double TimeOnset
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.Onset;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.Onset = value;
			}
		}

		public double TimeOffset
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.Offset;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.Offset = value;
			}
		}

		public double TimeAnswer
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.Answer;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.Answer = value;
			}
		}

		/// <summary>
		/// Writing an answer also sets HasAnswer to true. Only an explicit HasAnswer assignment
		/// clears it again.
		/// </summary>
		public int Answer
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.AnswerType;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.AnswerType = value;
				m_hasAnswer = true;
			}
		}

		public bool HasAnswer
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_hasAnswer;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_hasAnswer = value;
			}
		}

		/// <summary>
		/// The getter returns a fresh MarkerProperties snapshot of the visual's four marker fields,
		/// or null when the visual reports no score window marker. Changing the returned object
		/// does not update the chart; it must be assigned back.
		/// </summary>
		public MarkerProperties ScoreWindowMarker
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}

				if (!m_visual.HasScoreWindowMarker)
					return null;

				return new MarkerProperties()
				{
					Time = m_visual.ScoreWindowMarkerOffset,
					Label = m_visual.ScoreWindowMarkerLabel,
					Brush = m_visual.ScoreWindowMarkerBrush,
					IsDashed = m_visual.ScoreWindowMarkerIsDashed
				};
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}

				// Assigning null removes the marker. A non-null value copies time, label, brush
				// and dash style into the visual one field at a time.
				if (value == null)
				{
					this.m_visual.ClearScoreWindowMarker();
				}
				else
				{
					this.m_visual.ScoreWindowMarkerOffset = value.Time;
					this.m_visual.ScoreWindowMarkerLabel = value.Label;
					this.m_visual.ScoreWindowMarkerBrush = value.Brush;
					this.m_visual.ScoreWindowMarkerIsDashed = value.IsDashed;
				}
			}
		}

		/// <summary>
		/// This reads the visual's own flag, which is also what decides whether the
		/// ScoreWindowMarker getter returns null.
		/// </summary>
		public bool HasScoreWindowMarker
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return this.m_visual.HasScoreWindowMarker;
			}
		}

		/// <summary>
		/// This follows the same snapshot pattern as ScoreWindowMarker, with null meaning no
		/// marker, but uses the visual's EDA offset marker fields.
		/// </summary>
		public MarkerProperties EdaOffsetMarker
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}

				if (!m_visual.HasEdaOffsetMarker)
					return null;

				return new MarkerProperties()
				{
					Time = m_visual.EdaOffsetMarkerOffset,
					Label = m_visual.EdaOffsetMarkerLabel,
					Brush = m_visual.EdaOffsetMarkerBrush,
					IsDashed = m_visual.EdaOffsetMarkerIsDashed
				};
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}

				if (value == null)
				{
					this.m_visual.ClearEdaOffsetMarker();
				}
				else
				{
					this.m_visual.EdaOffsetMarkerOffset = value.Time;
					this.m_visual.EdaOffsetMarkerLabel = value.Label;
					this.m_visual.EdaOffsetMarkerBrush = value.Brush;
					this.m_visual.EdaOffsetMarkerIsDashed = value.IsDashed;
				}
			}
		}

		public bool HasEdaOffsetMarker
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return this.m_visual.HasEdaOffsetMarker;
			}
		}

		public string Label
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.QuestionLabel;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.QuestionLabel = value;
			}
		}

		public string Text
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual.QuestionText;
			}
			set
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				m_visual.QuestionText = value;
			}
		}

		/// <summary>
		/// Visual and Model hand out the wrapped objects themselves, so changes made through them
		/// bypass this wrapper entirely.
		/// </summary>
		public CpsChartWpf.QuestionVisual Visual
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_visual;
			}
		}

		public CpsCore.Question Model
		{
			get
			{
				if (_isDisposed)
				{
					throw new ObjectDisposedException("Attempted to access a disposed ViewQuestionImpl object");
				}
				return m_source;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only Dispose() calls this, always passing true, and the class has no finalizer. A second
		/// call is harmless because the flag is checked before the references are cleared.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && !this._isDisposed)
			{
				m_visual = null;
				m_source = null;
			}

			_isDisposed = true;
		}
		#endregion

		#region IViewElement<QuestionVisual,Question> Members

		/// <summary>
		/// This returns the same instance, typed as the generic view element, for callers that need
		/// the visual and model pair rather than the question interface.
		/// </summary>
		public IViewElement<CpsChartWpf.QuestionVisual, CpsCore.Question> AsIViewElement()
		{
			return this;
		}
		#endregion
	}
}
