/*
 * Wraps a CPSCore chart as an analysis chart that owns its questions and channels and gives
 * lookups over them by position, id, label or signal descriptor. Adding a channel with no scores
 * gives it one Score per question already present, so questions must be added before channels,
 * which is the order used by the model constructor, AttachToChart and Clone. Question selection
 * changes, along with the chart's own, are re-raised through the chart's SelectionChanged event,
 * either right away or gathered between BeginUpdateSelected and EndUpdateSelected into one event.
 * The control question count can be computed from the questions or forced by an override.
 */
using System;
using System.Collections.Generic;

using CPSCore.CPS;


namespace Prinonia.Polygraph.Analysis {
	/// <summary>
	/// Represents a 'chart' within a exam
	/// </summary>
	public class Chart {
		private string m_id;
		private bool m_selected;
		private List<Question> m_questions;
		private List<Channel> m_channels;
		/// <summary>
		/// Set by CompositeScoresheet to mark which charts take part in composite scoring.
		/// </summary>
		internal bool _isCompositeElement;

		/// <summary>
		/// True between BeginUpdateSelected and EndUpdateSelected; while set, changed entities go
		/// into _deferredEntitiesChanged instead of raising events.
		/// </summary>
		private bool _isDeferredSelectionChanged;
		private HashSet<object> _deferredEntitiesChanged;
		public event EventHandler<ScorableEntitySelectionChangedEventArgs> SelectionChanged;

		private bool m_overrideControlQuestionsCount;
		private int m_controlQuestionsCount;

		public int EssChartSubtotal;


		public Chart() {
			this.m_questions = new List<Question>();
			this.m_channels = new List<Channel>();
			this.m_selected = true;
		}

		public Chart(string id)
			: this() {
			this.m_id = id;
		}

		public Chart(CPSCore.CPS.Chart chart) : this() {
			this.Model = chart;
			this.m_id = chart.ChartId;

			// This will create the hierarchy without having to link separate object (including events)
			foreach (CPSCore.CPS.Question legacyQuestion in chart.Questions) {
				this.AddQuestion((new Question(legacyQuestion)));
			}
			foreach (CPSCore.CPS.Channel legacyChannel in chart.GetChannelsEnumerable()) {
				this.AddChannel(new Channel(legacyChannel));
			}
		}

		/// <summary>
		/// Pairs model questions and channels with existing ones by position: a match is
		/// re-attached to the model item and a missing one is created and appended. Existing items
		/// past the model's counts are kept. Questions go first so that new channels get scores for
		/// all of them.
		/// </summary>
		public void AttachToChart(CPSCore.CPS.Chart chart) {
			for (int i = 0; i < chart.Questions.Count; i++) {
				Question myQuestion = GetQuestion(i);
				if (myQuestion != null) {
					myQuestion.AttachToQuestion(chart.Questions[i]);
				} else {
					myQuestion = new Question(chart.Questions[i]);
					this.AddQuestion(myQuestion);
				}
			}

			for (int i = 0; i < chart.ChannelsCount; i++) {
				Channel myChannel = GetChannel(i);
				if (myChannel != null) {
					myChannel.AttachToChannel(chart.GetChannel(i));
				} else {
					myChannel = new Channel(chart.GetChannel(i));
					this.AddChannel(myChannel);
				}
			}

			this.Model = chart;
			this.m_id = chart.ChartId;
		}

		public IEnumerable<Question> Questions {
			get { return m_questions; }
		}

		public Question GetQuestion(int index) {
			if (index < 0 || index >= m_questions.Count)
				return null;

			return m_questions[index];
		} // end method

		public Question GetQuestion(CPSCore.CPS.Question question) {
			foreach (Question analysisQuestion in m_questions) {
				if (analysisQuestion.Id == question.Id) {
					return analysisQuestion;
				} // end if
			} // end foreach

			return null;
		}

		public Question GetQuestion(string id) {
			foreach (Question analysisQuestion in m_questions) {
				if (analysisQuestion.Id == id) {
					return analysisQuestion;
				} // end if
			} // end foreach

			return null;
		}

		/// <summary>
		/// Matches by Id rather than by reference, so a clone of a question with the same Id is
		/// found too.
		/// </summary>
		public int GetQuestionIndex(Question question) {
			for (int i = 0; i < this.QuestionsCount; i++) {
				if (this.GetQuestion(i).Id == question.Id) {
					return i;
				} // end if
			} // end for

			return -1;
		} // end method

		public int FindQuestionIndexByLabel(string label) {
			for (int i = 0; i < this.QuestionsCount; i++) {
				// The true argument makes the comparison ignore case, so "r1" finds "R1"; the
				// first match wins.
				if (string.Compare(this.GetQuestion(i).Label, label, true) == 0) {
					return i;
				}
			}

			return -1;
		}

		public void AddQuestion(Question question) {
			// The question is attached and subscribed here; RemoveQuestion and ClearQuestions undo
			// the subscription.
			question.AttachToChart(this);
			m_questions.Add(question);
			question.SelectionChanged += question_SelectionChanged;
		}

		private void question_SelectionChanged(object sender, EventArgs e) {
			// A HashSet means an entity that changes several times in one deferred batch is
			// reported once.
			if (_isDeferredSelectionChanged) {
				if (_deferredEntitiesChanged == null) {
					_deferredEntitiesChanged = new HashSet<object>();
				}
				_deferredEntitiesChanged.Add(sender);
			} else {
				if (SelectionChanged != null)
					SelectionChanged(this, new ScorableEntitySelectionChangedEventArgs(sender));
			}
		}

		public void RemoveQuestion(Question question) {
			question.SelectionChanged -= question_SelectionChanged;
			m_questions.Remove(question);
		}

		public int QuestionsCount {
			get { return m_questions.Count; }
		}

		public void ClearQuestions() {
			foreach (Question question in m_questions) {
				question.SelectionChanged -= question_SelectionChanged;
			}
			m_questions.Clear();
		}

		public CPSCore.CPS.Chart Model {
			get;
			private set;
		}

		public string Id {
			get { return m_id; }
		}

		public int ChannelsCount {
			get { return m_channels.Count; }
		}

		public Channel GetChannel(int index) {
			if (index < 0 || index >= m_channels.Count)
				return null;
			return m_channels[index];
		}

		public Channel GetChannel(SignalDescriptor descriptor) {
			foreach (Channel analysisChannel in m_channels) {
				if (analysisChannel.Model != null) {
					// Channels with no model are skipped, and the first exact descriptor match is
					// returned.
					if (analysisChannel.Model.SignalDescriptor == descriptor) {
						return analysisChannel;
					} // end if
				} // end if
			} // end foreach

			return null;
		}

		public Channel GetChannel(CPSCore.CPS.Channel channel) {
			foreach (Channel analysisChannel in m_channels) {
				if (analysisChannel.Id == channel.Id) {
					return analysisChannel;
				} // end if
			} // end foreach

			return null;
		}

		/// <summary>
		/// Tries an exact descriptor match first. Failing that, respiration falls back to type and
		/// area, electrodermal to type and method, and cardiovascular to type and area while
		/// skipping electrocardiography channels. The first fallback match is returned, otherwise
		/// null.
		/// </summary>
		public Channel FindChannel(SignalDescriptor descriptor) {
			Channel ret = GetChannel(descriptor);
			if (ret == null) {
				if (descriptor.Type == SignalDescriptor.DescriptorType.Respiration) {
					Channel[] matches = GetChannels(new Enum[] {descriptor.Type, descriptor.Area});
					if (matches.Length > 0)
						return matches[0];
				} else if (descriptor.Type == SignalDescriptor.DescriptorType.Electrodermal) {
					Channel[] matches = GetChannels(new Enum[] {descriptor.Type, descriptor.Method});
					if (matches.Length > 0)
						return matches[0];
				} else if (descriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular) {
					Channel[] matches = GetChannels(new Enum[] {descriptor.Type, descriptor.Area});
					foreach (Channel channel in matches) {
						if (channel.Model != null && channel.Model.SignalDescriptor.Method != SignalDescriptor.DescriptorMethod.Electrocardiography)
							return channel;
					} // end foreach
				} // end if
			} // end if

			return ret;
		}

		/// <summary>
		/// The public overloads below cast their enum argument to Enum so they all land here;
		/// channels with no model never match.
		/// </summary>
		private Channel[] GetChannels(Enum e) {
			List<Channel> list = new List<Channel>();

			foreach (Channel analysisChannel in this.Channels) {
				if (analysisChannel.Model != null) {
					if (analysisChannel.Model.SignalDescriptor.Matches(e)) {
						list.Add(analysisChannel);
					} // end if
				} // end if
			} // end foreach

			return list.ToArray();
		}

		public Channel[] GetChannels(SignalDescriptor.DescriptorArea area) {
			return GetChannels((Enum)area);
		}

		public Channel[] GetChannels(SignalDescriptor.DescriptorMethod method) {
			return GetChannels((Enum)method);
		}

		public Channel[] GetChannels(SignalDescriptor.DescriptorType type) {
			return GetChannels((Enum)type);
		}

		public Channel[] GetChannels(Enum[] e) {
			List<Channel> list = new List<Channel>();

			foreach (Channel analysisChannel in this.Channels) {
				if (analysisChannel.Model != null) {
					if (analysisChannel.Model.SignalDescriptor.Matches(e)) {
						list.Add(analysisChannel);
					} // end if
				} // end if
			} // end foreach

			return list.ToArray();
		}

		internal void AddChannel(Channel channel) {
			channel.AttachToChart(this);

			// Scores are created only for a channel that has none, in the chart's question order,
			// so only questions added before this call get a score.
			if (channel.ScoresCount == 0) {
				foreach (Question question in this.Questions) {
					channel.AddScore(new Score(channel, question));
				} // end foreach
			} // end if

			this.m_channels.Add(channel);
		}

		public bool Selected {
			get { return m_selected; }
			set {
				// Only a real change is reported; setting the current value again does nothing.
				if (m_selected != value) {
					m_selected = value;

					if (_isDeferredSelectionChanged) {
						if (_deferredEntitiesChanged == null) {
							_deferredEntitiesChanged = new HashSet<object>();
						}
						_deferredEntitiesChanged.Add(this);
					} else {
						if (SelectionChanged != null)
							SelectionChanged(this, new ScorableEntitySelectionChangedEventArgs(this));
					}
				}
			}
		}

		/// <summary>
		/// Calls do not nest: one EndUpdateSelected ends deferral however many times this was
		/// called.
		/// </summary>
		public void BeginUpdateSelected() {
			_isDeferredSelectionChanged = true;
			if (_deferredEntitiesChanged == null) {
				_deferredEntitiesChanged = new HashSet<object>();
			}
		}

		public void EndUpdateSelected() {
			// One event carries every entity gathered in the batch. If it is empty, or nobody is
			// subscribed, nothing is raised, and the gathered set is discarded either way.
			if (_deferredEntitiesChanged != null && SelectionChanged != null) {
				if (_deferredEntitiesChanged.Count > 0) {
					SelectionChanged(this, new ScorableEntitySelectionChangedEventArgs(_deferredEntitiesChanged));
				}
			}
			_isDeferredSelectionChanged = false;
			_deferredEntitiesChanged = null;
		}


		public IEnumerable<Channel> Channels {
			// A read-only view over the live list, so channels added later show up through an
			// earlier reference.
			get { return new System.Collections.ObjectModel.ReadOnlyCollection<Channel>(this.m_channels); }
		}

		/// <summary>
		/// The copy shares the same Model but gets cloned questions. Each cloned channel's scores
		/// are re-pointed by index to the new questions before the channel is added, so scores
		/// don't reference the original chart's questions.
		/// </summary>
		public Chart Clone() {
			Chart chart = new Chart(this.m_id);

			chart.Model = this.Model;
			chart.Selected = this.Selected;
			foreach (Question question in Questions) {
				chart.AddQuestion(question.Clone());
			}

			foreach (Channel channel in Channels) {
				Channel cloneChannel = channel.Clone();
				for (int j = 0; j < chart.QuestionsCount; j++) {
					Score score = cloneChannel.GetScore(j);
					if (score != null) {
						score.AttachToQuestion(chart.GetQuestion(j));
					}
				}
				chart.AddChannel(cloneChannel);
			}

			return chart;
		}

		internal void SetControlQuestionsCountOverride(int count) {
			m_overrideControlQuestionsCount = true;
			m_controlQuestionsCount = count;
		}

		public int ControlQuestionsCount {
			get {
				// Once SetControlQuestionsCountOverride has been called, its value is returned
				// without looking at the questions.
				if (m_overrideControlQuestionsCount) {
					return m_controlQuestionsCount;
				}
				int value = 0;
				foreach (Question question in Questions) {
					// Counts control questions that are selected and not ignored, e.g. three
					// control questions with one deselected give 2.
					if (question.Type == QuestionType.Control && question.Selected && !question.IsIgnored) {
						value++;
					}
				}

				return value;
			}
		}

		public override string ToString() {
			if (this.Model == null) {
				return "";
			}

			return this.Model.ToString() + " " + (this.m_selected ? "" : "");
		}
	}
}
