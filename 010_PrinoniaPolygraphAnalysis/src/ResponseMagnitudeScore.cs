using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.FortranInterop;

namespace Prinonia.Polygraph.Analysis {
	/// <summary>
	/// The response magnitude score class serves as a container for determining bogey response.
	/// The response magnitude score is defined by the totals chart that is saved in a file.
	/// Once the file is loaded, this class will then start scoring each chart / question in which the totals chart contains.
	/// </summary>
	public class ResponseMagnitudeScore : Scoresheet, ISerializableObject<ResponseMagnitudeScore>, ISerializableObjectIndexSetter
	{
		/// <summary>
		/// The totals chart
		/// </summary>
		public Chart TotalsChart { get; internal set; }
		private readonly ResponseMagnitudeScore.SerializableObjectImpl m_serializable;

		private class SerializableObjectImpl : SerializableObjectImpl<ResponseMagnitudeScore>
		{
			public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, ResponseMagnitudeScore obj, string fullPath) : base(serialization, serializerKind, obj, fullPath)
			{}

			public SerializableObjectImpl(ISerialization serialization, ResponseMagnitudeScore obj, string rootPath, string fileNameWithoutExtension) : base(serialization, null, obj, rootPath, fileNameWithoutExtension)
			{}

			public void InternalSetIndex(int idx)
			{
				Index = idx;
			}

			public void InternalSetLastModified(DateTime lastModified)
			{
				SetLastModified(lastModified);
			}

			public void InternalSetCreated(DateTime createdDate)
			{
				SetCreated(createdDate);
			}

			public string GetNewName(SerializerKind serializerKind, string name)
			{
				var newName = name;

				if (String.IsNullOrWhiteSpace(newName))
				{
					newName = Path.GetRandomFileName();
				}

				var i = 1;
				var destPath = Path.Combine(RootDirectoryPath, GetDirectoryName(serializerKind));

				// Appends an increasing suffix to the original name until no file with that name
				// and the kind's extension exists in the kind's directory, e.g. "S1" then "S1_1",
				// "S1_2".
				while (File.Exists(Path.Combine(destPath, $"{newName}.{GetFileNameExtension(serializerKind)}")))
				{
					// The suffix is built from the original name, so when the name was blank the
					// random name is dropped and the result starts with "_".
					newName = $"{name}_{i++}";
				}

				return newName;
			}
		}

		internal void SetCreated(DateTime created)
		{
			if (m_serializable == null)
				throw new InvalidOperationException("Instance has not been attached to a serializable object.");
			m_serializable.InternalSetCreated(created);
		}

		internal void SetModified(DateTime modified)
		{
			if (m_serializable == null)
				throw new InvalidOperationException("Instance has not been attached to a serializable object.");
			m_serializable.InternalSetLastModified(modified);
		}

		public bool IsDirty
		{
			get { return m_serializable.IsDirty; }
			set { m_serializable.IsDirty = value; }
		}

		public string GetDirectoryName(SerializerKind serializerKind)
		{
			if (m_serializable != null)
				return m_serializable.GetDirectoryName(serializerKind);
			return String.Empty;
		}

		public string RootDirectoryPath
		{
			get
			{
				if (m_serializable != null)
					return m_serializable.RootDirectoryPath;
				return String.Empty;
			}
		}

		public string FileNameWithoutExtension
		{
			get { return m_serializable.FileNameWithoutExtension; }
		}

		public string GetFileNameExtension(SerializerKind serializerKind)
		{
			if (m_serializable != null)
				return m_serializable.GetFileNameExtension(serializerKind);
			return String.Empty;
		}

		public string GetFileName(SerializerKind serializerKind)
		{
			return m_serializable.GetFileName(serializerKind);
		}

		public string GetFullPath(SerializerKind serializerKind)
		{
			return m_serializable.GetFullPath(serializerKind);
		}

		public int Index
		{
			get { return m_serializable.Index; }
		}

		public Serializer<ResponseMagnitudeScore> GetSerializer(SerializerKind serializerKind)
		{
			return m_serializable.GetSerializer(serializerKind);
		}

		public void SetFileNameWithoutExtension(string filename)
		{
			m_serializable.SetFileNameWithoutExtension(filename);
		}

		public void SetFileNameExtension(SerializerKind serializerKind, string extension)
		{
			m_serializable.SetFileNameExtension(serializerKind, extension);
		}

		/// <summary>
		/// Called by the serializable object once it has loaded on disk so it can assign subject related values
		/// rather than forcing the user to map it manually.
		/// </summary>
		/// <param name="serialization">The serialization object that contains all the information on the file system</param>
		/// <param name="config">The current configuration</param>
		/// <param name="containerObject">The subject that this object needs to assign itself to (IE load database information into.)</param>
		public void AssignToContainerObject(ISerialization serialization, IReadOnlyConfig config, ISerializableContainerObject containerObject)
		{
			// A non-subject container leaves Subject null and skips re-linking, but the
			// serializable object is still assigned.
			var subject = containerObject as CPSCore.CPS.Subject;

			m_serializable.AssignToContainerObject(serialization, config, containerObject);
			Subject = subject;

			if (subject != null)
			{
				// iterate thru every chart our subject has
				foreach (CPSCore.CPS.Chart chart in subject.GetObjects<CPSCore.CPS.Chart>(SerializerKind.CPSpro2010))
				{
					// try to find a chart on this response magnitude report that was 
					// the same id as the chart that the database has
					CPSCore.CPS.Chart c = chart;

					// Charts of this score that have no match for a recording chart are left
					// detached.
					Chart charttmp = GetChart(c);

					if (charttmp != null)
					{
						// attach the chart to us.
						charttmp.AttachToChart(c);
					}

					// Totals questions and channels are matched by Id across every recording
					// chart, and the first match wins because a Model already set is never
					// replaced.
					foreach (Question question in TotalsChart.Questions)
					{
						foreach (CPSCore.CPS.Question q in chart.Questions)
						{
							if (question.Id == q.Id && question.Model == null)
							{
								question.AttachToQuestion(q);
							}
						}
					}

					foreach (Channel channel in TotalsChart.Channels)
					{
						foreach (CPSCore.CPS.Channel ch in chart.GetChannelsEnumerable())
						{
							if (channel.Id == ch.Id && channel.Model == null)
							{
								channel.AttachToChannel(ch);
							}
						}
					}
				}
			}
		}

		public string GetContainerId()
		{
			if (Subject == null)
				return null;
			return Subject.Id;
		}

		/// <summary>
		/// Last time this object was modified on disk
		/// </summary>
		public DateTime LastModified
		{
			get { return m_serializable.LastModified; }
		}

		/// <summary>
		/// The time this object was created on disk
		/// </summary>
		public DateTime Created
		{
			get { return m_serializable.Created; }
		}

		/// <summary>
		/// Attempt to find a new name that is unique to the folder that will be saved into
		/// </summary>
		/// <param name="serializerKind"></param>
		/// <returns></returns>
		public string GetNewName(SerializerKind serializerKind)
		{
			// With no subject the name is null, so GetNewName falls back to a random file name.
			var subjectName = Subject != null ? Subject.Id : null;
			return m_serializable.GetNewName(serializerKind, subjectName);
		}

		/// <summary>
		/// Set the index of this report
		/// </summary>
		/// <param name="index"></param>
		public void SetIndex(int index)
		{
			m_serializable.InternalSetIndex(index);
		}

		/// <summary>
		/// Method that will then start scoring the totals chart which will then yield results for each of the chart / questions.
		/// This method will the results in this insance.
		/// </summary>
		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void rmagnit();

		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void Score_GetRQLABL(byte[,] rqlabl);

		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void Score_GetLSCORE(int[,,] lscore);

		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void Score_GetWSCORE(float[,,] wscore);

		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void Score_GetSORTMN(float[] sortmn);

		[DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		static extern void Score_GetQLABEL(byte[,] qlabel);

		internal ResponseMagnitudeScore(ISerialization serialization, SerializerKind serializerKind, string fullPath, IUserProfileManager profileManager)
			: base(serializerKind, profileManager)
		{
			m_serializable = new ResponseMagnitudeScore.SerializableObjectImpl(serialization, serializerKind, this, fullPath);
		}

		private List<Question> FindQuestions(string label, Chart chart)
		{
			var questions = new List<Question>();

			foreach (var question in chart.Questions)
			{
				if (String.Compare(question.Label, label, ignoreCase: true) == 0)
				{
					questions.Add(question);
				}
			}

			return questions;
		}

		internal ResponseMagnitudeScore(ISerialization serialization, SerializerKind serializerKind, Scoresheet scoresheet, IUserProfileManager profileManager)
			: base(serializerKind, scoresheet, profileManager)
		{
			// Without a subject the score is kept under the temp directory and named at random.
			var rootDir = Path.GetTempPath();
			if (Subject != null)
				rootDir = Subject.GetSubjectDirectory();

			var fileName = Subject != null ? Subject.Id : null; ;
			m_serializable = new ResponseMagnitudeScore.SerializableObjectImpl(serialization, this, rootDir, fileName);
			
			// The file name is made unique before any scoring so a save never overwrites an
			// earlier score for the same subject.
			m_serializable.SetFileNameWithoutExtension(m_serializable.GetNewName(serializerKind, fileName));

			// rmagnit must run first; the Score_Get calls below only copy out the results it
			// leaves behind.
			rmagnit();

			string[] rqlabl = F90Util.getStrings(Score_GetRQLABL, 3, 200);
			// Weights for the three channels read at lscore indices 0, 3 and 4; they add up to
			// 0.9999.
			double[] weights = new double[3] { 0.2531, 0.5, 0.2468 };
			double[] relativeWeights = new double[3];
			// The array sizes are 16 charts, 5 channels and 60 questions and must match the native
			// buffers, since the native routine writes into them directly.
			int[,,] lscore = new int[16, 5, 60];
			Score_GetLSCORE(lscore);
			float[,,] wscore = new float[16, 5, 60];
			Score_GetWSCORE(wscore);
			float[] sortmn = new float[60];
			Score_GetSORTMN(sortmn);
			string[] qlabel = F90Util.getStrings(Score_GetQLABEL, 3, 60);

			Chart totalsChart = new Chart(); // We need to create a totalchart based on the questions that have been mapped.

			// A label of three NUL characters marks the end of the filled labels; at most 60 are
			// read.
			for (int i = 0; i < 60 && qlabel[i] != "\0\0\0"; i++)
			{
				var thislabel = qlabel[i];

				// Iterate through each chart
				for (var j = 0; j < this.ChartsCount; j++)
				{
					var chart = GetChart(j);

					// Chart "0" is excluded from the totals.
					if (chart.Model.ChartId == "0")
						continue;

					if (!chart.Selected)
						continue;

					// Find questions that match the label
					foreach (Question question in FindQuestions(thislabel, chart))
					{
						if (question.Selected && !question.IsIgnored)
						{
							// Try to find the question within the totals chart
							Question totalsQuestion = totalsChart.GetQuestion(totalsChart.FindQuestionIndexByLabel(thislabel));

							// If the question is not within the chart yet, then add it.
							if (totalsQuestion == null)
							{
								totalsQuestion = new Question(question.Model);
								totalsQuestion.Selected = true;
								// The weighted sum comes from sortmn at the label's index i, not
								// from the per-chart sums worked out below.
								totalsQuestion.WeightedSum = sortmn[i];
								totalsChart.AddQuestion(totalsQuestion);
								totalsQuestion.Count = 1;
							}
							else  // If we can find it, then increment the count for this label
							{
								totalsQuestion.Count++;
							}
						}
					}
				}
			}
			// Set the totals chart
			TotalsChart = totalsChart;

			// When chart 0 is not chart "0", the native arrays are read one chart further on, so
			// chart k reads row k + 1.
			int off = 0;
			var first = this.GetChart(0);
			if (first != null && first.Model.ChartId != "0")
			{
				off = 1;
			}

			// Scan through our results
			for (int k = 0; k < this.ChartsCount; k++)
			{
				var chart = this.GetChart(k);

				// Only results for those that are selected
				if (chart.Selected)
				{
					for (int l = 0; l < chart.QuestionsCount; l++)
					{
						double sum = 0;
						double fitwt = 0;
						Question q = chart.GetQuestion(l);

						// Channel index 0 is skipped and only legacy indices 1 to 4 are read.
						for (int m = 1; m < chart.ChannelsCount && m < 5; m++)
						{
							// Find the channel that is associated with the m index
							Channel chn = chart.FindChannel(CPSCore.CPS.SignalDescriptor.FromLegacyIndex(m));

							if (chn != null)
							{
								// Find associated score with this question
								Score sc = chn.GetScore(l);

								// In case someone tries to loop thru each chart of data
								// The FOR loop structure for lscore and wscore is fixed.
								// It defaults to 16 charts.  Once the switching is activated
								// off is the offset for where we need to start at for the first chart.
								if (k + off < 16)
								{
									sc.RelativeMeasurement = wscore[k + off, m, l];
								}
							}
						}

						// Attach score to this question
						for (int n = 0; k + off < 16 && n < 200 && rqlabl[n] != "\0\0\0"; n++)
						{
							// Try to match the labels
							if (String.Compare(q.Label, rqlabl[n], ignoreCase: true) == 0 && q.Selected)
							{
								double rwt = 0;
								int ndx = 0;

								// A weight only counts when its channel has a nonzero lscore.
								// Example: if only indices 0 and 3 are set, rwt is 0.7531 and the
								// relative weights come to about 0.336 and 0.664.
								for (int o = 0; o < 3; o++)
								{
									// 0 Index becomes 0, 1 Index = 3, 2 Index = 4 how channels are mapped from fortran side.
									switch (o) {
										case 0:
											ndx = 0; // Channel 1
											break;
										case 1:
											ndx = 3; // Channel 4
											break;
										case 2:
											ndx = 4; // Channel 5
											break;
									}

									// As long as the measurement is there, then we need to calculate the relative weights
									if (lscore[k + off, ndx, l] != 0)
									{
										rwt += weights[o];
									}
								}
								// Calculate the relative weights based on the weights above.
								for (int o = 0; o < 3; o++)
								{
									// When no channel has a score, relativeWeights keeps the
									// values from the previous question, but only the channels
									// with a nonzero lscore are added below.
									if (rwt > 0)
									{
										relativeWeights[o] = weights[o] / rwt;
									}
								}
								// Time to check the scores.
								for (int o = 0; o < 3; o++)
								{
									switch (o)
									{
										case 0:
											ndx = 0; // Channel 1
											break;
										case 1:
											ndx = 3; // Channel 4
											break;
										case 2:
											ndx = 4; // Channel 5
											break;
									}

									// and start calculating sums based on weightwed score
									if (lscore[k + off, ndx, l] != 0)
									{
										//10/15/2009 Modify to reflect the scores for RMAGNIT as opposed to the old 0,3,4 channels
										sum += relativeWeights[o] * wscore[k + off, o + 1, l];
										fitwt++;
									}
								}
								// Only the first label that matches is used.
								break;
							}
						}

						// Questions that match no label, or are not selected, end up with a sum of
						// 0.
						q.WeightedSum = sum;
					}
				}
			}
		}

		/// <summary>
		/// Call this method when this object has been changed and the object needs to be resaved.
		/// </summary>
		/// <param name="serializerKind"></param>
		public void Save(SerializerKind serializerKind)
		{
			m_serializable.Save(serializerKind);
		}
	}
}
