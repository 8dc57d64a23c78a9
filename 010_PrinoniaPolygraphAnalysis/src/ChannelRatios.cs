/*
 * Builds a grid of scoring ratios for one channel of a chart. Relevant questions become columns
 * and control questions become rows, and each cell pairs one relevant value with one control value
 * in a NumericalScoringRatio. Each value is normally the channel's measurement for that question.
 * For a respiration channel with combining turned on, the value is instead averaged across every
 * respiration channel of the chart. The grid and a short channel title are fixed in the
 * constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using CPSCore.CPS;


namespace Prinonia.Polygraph.Analysis {
	public class ChannelRatios {
		#region Column and Row

		/// <summary>
		/// One relevant question's entry in the grid, holding the channel measurement (or combined
		/// respiration value) that every row's ratio uses as its column side.
		/// </summary>
		public class Column {
			private SignalDescriptor m_signalDescriptor;
			private Question m_question;
			private double m_value;


			internal Column(SignalDescriptor signalDescriptor, Question question, double value) {
				this.m_signalDescriptor = signalDescriptor;
				this.m_question = question;
				this.m_value = value;
			}


			public string Label {
				get { return this.m_question.Label; }
			}

			public SignalDescriptor SignalDescriptor {
				get { return this.m_signalDescriptor; }
			}

			public double Value {
				get { return this.m_value; }
			}


			public override string ToString() {
				return String.Format("{0}/{1}", this.Label, this.m_signalDescriptor.ToCPSMoniker());
			}
		}


		/// <summary>
		/// One control question's entry in the grid; after construction it also holds its own line
		/// of ratios, one per column in column order.
		/// </summary>
		public class Row {
			private readonly double m_value;
			private NumericalScoringRatio[] m_ratios;
			private readonly SignalDescriptor m_signalDescriptor;
			private readonly Question m_question;


			internal Row(SignalDescriptor signalDescriptor, Question question, double value) {
				this.m_signalDescriptor = signalDescriptor;
				this.m_question = question;
				this.m_value = value;
			}


			/// <summary>
			/// The constructor passes in the same array it stores as m_ratios[rowIndex], so the row
			/// and the full grid share cell objects; rowIndex and numColumns are not used here.
			/// </summary>
			internal void SetScores(NumericalScoringRatio[] ratios, int rowIndex, int numColumns) {
				m_ratios = ratios;
			}

			public string Label {
				get { return this.m_question.Label; }
			}

			public SignalDescriptor SignalDescriptor {
				get { return this.m_signalDescriptor; }
			}

			public double Value {
				get { return this.m_value; }
			}

			public NumericalScoringRatio[] Ratios {
				// Hands out a copy of the array, so replacing an element in the result leaves the
				// row's stored line unchanged.
				get { return (NumericalScoringRatio[])this.m_ratios.Clone(); }
			}

			public override string ToString() {
				return String.Format("{0}/{1}", this.Label, this.m_signalDescriptor.ToCPSMoniker());
			}
		}

		#endregion


		/// <summary>
		/// Titles are picked by the signal descriptor's legacy index minus one; the second list
		/// labels the first two slots "RS" when respiration channels are combined.
		/// </summary>
		private static string[] m_titles = {"TR", "AR", "SC", "BP", "PL"};
		private static string[] m_resp_titles = {"RS", "RS", "SC", "BP", "PL"};

		private string m_title;
		private List<Column> m_columns = new List<Column>();
		private List<Row> m_rows = new List<Row>();
		/// <summary>
		/// Indexed [row][column], that is [control question][relevant question], with the same
		/// sizes as m_rows and m_columns.
		/// </summary>
		private NumericalScoringRatio[][] m_ratios;

		private Chart m_chart;
		private Channel m_channel;


		public ChannelRatios(Chart chart, Channel channel, bool separate_respiration) {
			this.m_chart = chart;
			this.m_channel = channel;

			bool combine_respiration = !separate_respiration;

			SignalDescriptor signalDescriptor = channel.Model.SignalDescriptor;
			List<Question> relevantQuestions = new List<Question>();
			List<Question> controlQuestions = new List<Question>();


			// Questions of any other type are left out of the grid.
			foreach (Question question in this.m_chart.Questions) {
				if (question.Type == QuestionType.Relevant) {
					relevantQuestions.Add(question);
				} else if (question.Type == QuestionType.Control) {
					controlQuestions.Add(question);
				} // end else if
			} // end foreach

			foreach (Question question in relevantQuestions) {
				if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration) {
					// Combined value is the mean of all respiration channels' measurements plus
					// 0.5, e.g. measurements 1.0 and 2.0 give 1.5 + 0.5 = 2.0; with no respiration
					// channels it stays 0.0 and no 0.5 is added.
					if (combine_respiration) {
						double value = 0.0;
						Channel[] channels = this.m_chart.GetChannels(SignalDescriptor.DescriptorType.Respiration);
						foreach (Channel tempChannel in channels)
							value += tempChannel.GetScore(question).Measurement;
						double avg_score = 0.0;
						if (channels.Length != 0)
							avg_score = (value / channels.Length) + 0.5;
						this.m_columns.Add(new Column(signalDescriptor, question, avg_score));
					} else {
						this.m_columns.Add(new Column(signalDescriptor, question, this.m_channel.GetScore(question).Measurement));
					} // end else
				} else {
					this.m_columns.Add(new Column(signalDescriptor, question, channel.GetScore(question).Measurement));
				} // end else
			} // end foreach

			foreach (Question question in controlQuestions) {
				if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration) {
					if (combine_respiration) {
						double value = 0.0;
						Channel[] channels = this.m_chart.GetChannels(SignalDescriptor.DescriptorType.Respiration);
						foreach (Channel tempChannel in channels)
							value += tempChannel.GetScore(question).Measurement;
						double avg_score = 0.0;
						if (channels.Length != 0)
							avg_score = (value / channels.Length) + 0.5;
						this.m_rows.Add(new Row(signalDescriptor, question, avg_score));
					} else {
						this.m_rows.Add(new Row(signalDescriptor, question, this.m_channel.GetScore(question).Measurement));
					} // end else
				} else {
					this.m_rows.Add(new Row(signalDescriptor, question, channel.GetScore(question).Measurement));
				} // end else
			} // end foreach


			// Calculuate the scores for each column/row intersection

			this.m_ratios = new NumericalScoringRatio[this.m_rows.Count][];
			// Rows and columns must both be filled before this loop, since every cell reads one
			// column and one row value.
			for (int i = 0; i < this.m_rows.Count; i++) {
				this.m_ratios[i] = new NumericalScoringRatio[this.m_columns.Count];
				for (int j = 0; j < this.m_columns.Count; j++) {
					this.m_ratios[i][j] = new NumericalScoringRatio(this.m_columns[j].Label, this.m_columns[j].Value,
						this.m_rows[i].Label, this.m_rows[i].Value);
				} // end for
			} // end for

			for (int i = 0; i < this.m_rows.Count; i++) {
				this.m_rows[i].SetScores(this.m_ratios[i], i, this.m_columns.Count);
			} // end for

			string[] titles = m_titles;
			if (combine_respiration)
				titles = m_resp_titles;

			// Example: a legacy index of 2 gives slot 1, which is "AR", or "RS" when combining; an
			// index at or beyond the list length leaves Title null.
			int listIndex = signalDescriptor.ToLegacyIndex() - 1;
			if (listIndex < titles.Length)
				this.m_title = titles[listIndex];
		}


		public string Title {
			get { return this.m_title; }
		}

		public ReadOnlyCollection<Column> Columns {
			get { return this.m_columns.AsReadOnly(); }
		}

		public ReadOnlyCollection<Row> Rows {
			get { return this.m_rows.AsReadOnly(); }
		}

		public NumericalScoringRatio[][] Ratios {
			get { return this.m_ratios; }
		}

		/// <summary>
		/// Produces a tab-separated table: the title line, a header of column labels after a
		/// leading tab, then one line per row with its label and each ratio's text, all ended with
		/// CRLF.
		/// </summary>
		public override string ToString() {
			StringBuilder[] sbArray = new StringBuilder[this.m_rows.Count + 1];

			sbArray[0] = new StringBuilder("\t");
			for (int i = 0; i < this.m_columns.Count; i++) {
				sbArray[0].Append(this.m_columns[i].Label + "\t");
			} // end for

			for (int i = 0; i < this.m_rows.Count; i++) {
				sbArray[i + 1] = new StringBuilder(this.m_rows[i].Label + "\t");
				for (int j = 0; j < this.m_columns.Count; j++) {
					sbArray[i + 1].Append(this.m_ratios[i][j] + "\t");
				} // end for
			} // end for

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < sbArray.Length; i++) {
				sb.Append(sbArray[i] + "\r\n");
			} // end for

			return this.m_title + "\r\n" + sb;
		}
	}
}
