/*
 * A scoresheet whose scores come from the native cpsanalysis library. The copy constructor runs
 * ossscore, reads back the total and count, then pulls the score, measurement and ratio arrays. It
 * writes them into the channels of every chart except the global one. The rest of the class
 * forwards persistence work (paths, names, dirty flag, index, dates) to a private
 * SerializableObjectImpl.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using CPSCore.CPS;

using NLog;

using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.FortranInterop;


namespace Prinonia.Polygraph.Analysis
{
	public class OssScore : Scoresheet, ISerializableObject<OssScore>, ISerializableObjectIndexSetter
    {
        #region Serializable Object Implementation

        /// <summary>
        /// Exposes protected members of the serialization base through internal setters used by
        /// OssScore.
        /// </summary>
        private class SerializableObjectImpl : SerializableObjectImpl<OssScore>
        {
            
            public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, OssScore obj, string fullPath) 
                : base(serialization, serializerKind, obj, fullPath)
            {
            }

            public SerializableObjectImpl(ISerialization serialization, OssScore obj, string rootPath, string fileNameWithoutExtension) 
                : base(serialization, null, obj, rootPath, fileNameWithoutExtension)
            {
            }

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

            /// <summary>
            /// A blank name is replaced by a random file name. A numeric suffix is then appended
            /// while a file with that name and extension exists in the kind's directory. For
            /// example, if "S12" exists, the result is "S12_1".
            /// </summary>
            public string GetNewName(SerializerKind serializerKind, string name)
            {
                string ret = name;
                if (String.IsNullOrWhiteSpace(ret))
                    ret = Path.GetRandomFileName();

                int counter = 1;
                string dir = Path.Combine(RootDirectoryPath, GetDirectoryName(serializerKind));
                while (File.Exists(
                    Path.Combine(dir, string.Format("{0}.{1}", ret, GetFileNameExtension(serializerKind)))))
                {
                    ret = string.Format("{0}_{1}", name, counter++);
                }
                return ret;
            }
        }

        #endregion

        private readonly SerializableObjectImpl m_serializable;

        /// <summary>
        /// Native entry points. ossscore computes the results, and the getters copy them into
        /// caller-supplied arrays.
        /// </summary>
        [DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void ossscore(ref int total, ref int numScores);
        [DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void Score_GetNSCORE(int [,,] nscore);
        [DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void Score_GetMMATRIX(int [,,] mmatirx);
        [DllImport("cpsanalysis.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void Score_GetRATIO(float[,,] ratio);
        
        internal OssScore(ISerialization serialization, SerializerKind defaultSerializerKind, string fullPath, IUserProfileManager profileManager)
            :base(defaultSerializerKind, profileManager)
        {
            m_serializable = new SerializableObjectImpl(serialization, defaultSerializerKind, this, fullPath);
        }

        /// <summary>
        /// Files go in the temp directory unless a subject is known, in which case they go in the
        /// subject's directory named by its id.
        /// </summary>
        internal OssScore(ISerialization serialization, SerializerKind defaultSerializerKind, Scoresheet scoresheet, IUserProfileManager profileManager)
            :base(defaultSerializerKind, scoresheet, profileManager)
        {
            string path = Path.GetTempPath();
            if (Subject != null)
			{
                path = Subject.GetSubjectDirectory();
			}
			string fileName = Subject != null ? Subject.Id : null;
            m_serializable = new SerializableObjectImpl(serialization, this, path, fileName);
            m_serializable.SetFileNameWithoutExtension(fileName);

            // It all starts with this DLL call
            int cpsTotal = 0;
            int cpsNumScores = 0;
            // Must run before the array getters below, which read the results it computes.
            ossscore(ref cpsTotal, ref cpsNumScores);

            // Arrays are requested with these dimensions and indexed below as [chart, channel,
            // slot].
            int [,,] cpsSCORE = F90Util.getInts(Score_GetNSCORE, 15, 6, 60);
            int [,,] cpsMMatrix = F90Util.getInts(Score_GetMMATRIX, 15, 4, 60);
            float [,,] cpsRatio = F90Util.getFloats(Score_GetRATIO, 15, 4, 60);

            Total = cpsTotal;
            NumberOfObservations = cpsNumScores;

            // Assign scores to channels.
            var enumerator = Charts.GetEnumerator();
            // chartIndex counts only the non-global charts. Decrementing on the global chart keeps
            // native chart positions aligned. For example, with ids "0", "1" and "2", chart "1"
            // reads native index 0.
            for (int chartIndex = 0; chartIndex < ChartsCount && enumerator.MoveNext(); chartIndex++)
            {
                var chart = enumerator.Current;
                if (chart.Id == "0") // skip global chart
                {
                    chartIndex--;
                    continue;
                }
				foreach (Channel channel in chart.Channels)
				{
					if (channel.Model.SignalDescriptor.HasLegacyIndex())
					{
                        // The legacy index is 1-based, so subtracting 1 gives the native channel
                        // position.
                        int channelIndex = channel.Model.SignalDescriptor.ToLegacyIndex() - 1;
						// A channel beyond the sixth ends the loop over the rest of this chart's
						// channels.
						if (channelIndex > 5) break; // No more score. We only have scores for 6 channels. 
                        int groupIndex = 0;
						int measurementIndex = 0;
                        int ratioIndex = 0;
						// Every score gets a value from its own slot, whatever its question type.
						for (int scoreIndex = 0; scoreIndex < channel.ScoresCount; scoreIndex++)
						{
							Score score = channel.GetScore(scoreIndex);
							score.Value = cpsSCORE[chartIndex, channelIndex, scoreIndex];
							// Only the first four channels receive measurements and ratios.
							if (channelIndex < 4)
							{
                                if (score.Question.Type == QuestionType.Relevant || score.Question.Type == QuestionType.Control)
								{
									// Ignored scores do not use up a measurement slot. Measurement
									// slots advance for relevant and control questions; ratio
									// slots advance only for relevant ones.
									if (!score.IsIgnored)
									{
										score.Measurement = cpsMMatrix[chartIndex, channelIndex, measurementIndex++];
										if (score.Question.Type == QuestionType.Relevant)
											score.Ratio = cpsRatio[chartIndex, channelIndex, ratioIndex++];
                                    }
								}
							}
						}
					}
				}
            }
        }

        public int Total { get; internal set; }

        public int NumberOfObservations { get; internal set; }

        /// <summary>
        /// "NDI" when Total is at least 8, "DI" when at most -8, otherwise "No". For example, 8
        /// gives "NDI" and -7 gives "No".
        /// </summary>
        public string Decision
        {
            get
            {
                string ret = "No";
                if (Total >= 8)
                    ret = "NDI";
                else if (Total <= -8)
                    ret = "DI";
                return ret;

            }
        }

        /// <summary>
        /// Throws when no serializable wrapper is attached; SetModified checks the same condition.
        /// </summary>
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

        #region ISerializableObject<OssScore> Members

        public void Save(SerializerKind serializerKind)
        {
            m_serializable.Save(serializerKind);
        }

        // Access to DTO

        public bool IsDirty
        {
            get
            {
                return m_serializable.IsDirty;
            }
            set
            {
                m_serializable.IsDirty = value;
            }
        }

        public string GetDirectoryName(SerializerKind serializerKind)
        {
            // Returns an empty string rather than throwing when no wrapper exists;
            // RootDirectoryPath and GetFileNameExtension behave the same way.
            return m_serializable != null ? m_serializable.GetDirectoryName(serializerKind) : string.Empty;
        }

        public string RootDirectoryPath
        {
            get
            {
                return m_serializable != null ? m_serializable.RootDirectoryPath : string.Empty;
            }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return m_serializable.FileNameWithoutExtension;
            }
        }

        public string GetFileNameExtension(SerializerKind serializerKind)
        {
            return m_serializable != null ? m_serializable.GetFileNameExtension(serializerKind) : string.Empty;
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
            get
            {
                return m_serializable.Index;
            }
        }

        public Serializer<OssScore> GetSerializer(SerializerKind serializerKind)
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

        public void AssignToContainerObject(
            ISerialization serialization, 
            Core.Config.IReadOnlyConfig config, 
            ISerializableContainerObject containerObject)
        {
            // The container may not be a Subject; then Subject becomes null and no charts are
            // reattached.
            Subject subject = containerObject as Subject;
            m_serializable.AssignToContainerObject(serialization, config, containerObject);
            Subject = subject;
            if (subject != null)
            {
                // Each stored model chart is reattached to its matching domain chart; model charts
                // with no match are skipped.
                foreach (var mdlChart in subject.GetObjects<CPSCore.CPS.Chart>(SerializerKind.CPSpro2010))
                {
                    var chart = GetChart(mdlChart);
                    if (chart != null)
                        chart.AttachToChart(mdlChart);
                }
            }
        }

        public string GetContainerId()
        {
            return Subject != null ? Subject.Id : null;
        }

        public DateTime LastModified
        {
            get { return m_serializable.LastModified; }
        }

        public DateTime Created
        {
            get { return m_serializable.Created; }
        }

        /// <summary>
        /// Bases the new name on the subject id; without a subject, GetNewName falls back to a
        /// random file name.
        /// </summary>
        public string GetNewName(SerializerKind serializerKind)
        {
            string subject = Subject != null ? Subject.Id : null;
            return m_serializable.GetNewName(serializerKind, subject);
        }

        public void SetIndex(int index)
        {
            m_serializable.InternalSetIndex(index);
        }

        #endregion
    }
}
