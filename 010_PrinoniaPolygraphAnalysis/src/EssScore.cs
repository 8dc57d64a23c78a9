/*
 * Computes ESS spot scores for a copy of an existing scoresheet and stores each result on the
 * matching question's EssValue. The scoresheet-copying constructor first sets up persistence under
 * the subject folder, or the temp folder if there is no subject. It then calls the native entry
 * points and copies their weighted scores into the channel scores of every selected chart, and
 * finally runs BeginScoring. BeginScoring hands one electrodermal, one cardio and one respiration
 * channel per selected chart to ScoreChannelESS. ScoreChannelESS compares each usable relevant
 * question against its neighbouring controls through ReturnScore. All persistence members forward
 * to the nested SerializableObjectImpl.
 */
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Prinonia.FortranInterop;
using Prinonia.Polygraph.Analysis.IO.EssScore;

namespace Prinonia.Polygraph.Analysis
{
    /// <summary>
    /// This is the ESS Scoring API for Polygraph.dll.  This being used by
    /// CPSApps by default.
    /// </summary>
    public class EssScore : Scoresheet, ISerializableObject<EssScore>
    {
        /// <summary>
        /// Holds the file name, folder, dirty flag and index for this score. Both constructors set
        /// it, and every ISerializableObject member below forwards to it.
        /// </summary>
        private readonly SerializableObjectImpl m_serializable;

        #region Public Member Variables
        /// <summary>
        /// Final Evalution Results
        /// 1 = Truthful
        /// 2 = No Opinion
        /// 3 = Deceptive
        /// </summary>
        public int EssFinalDecision = 0;

        /// <summary>
        /// Total Sum of All Spot Scores
        /// </summary>
        public int EssTotalScore { get; set; }

        /// <summary>
        /// Upper Cutoff Score Given to a Case's Decision
        /// </summary>
        public int UpperCutoffScore = 0;

        /// <summary>
        /// Lower Cutoff Score Given to a Case's Decision
        /// </summary>
        public int LowerCutoffScore = 0;

        /// <summary>
        /// Highest Number of Non-Ignored Relevant Questions Found in Any Scored Channel
        /// </summary>
        public int ReleventQuestionCount { get; private set; }

        /// <summary>
        /// Text Representation of Decision Calculated
        /// </summary>
        public string Decision;

        /// <summary>
        /// Spot Scores Contained Within an Object for Display Purposes in CPSApps
        /// </summary>
        public IO.EssScore.EssSpotScoreData.SpotScoreContainer SpotScores;

        #endregion

        #region DLL Imports
        /// <summary>
        /// Native stdcall entry points. The scoresheet constructor calls rmagnit first and only
        /// then the Score_Get* functions, each of which writes into an array the caller passes in.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "rmagnit")]
        static private extern void rmagnit();
        /// <summary>
        /// Not called directly: it is handed to F90Util.getStrings as a method group together with
        /// the sizes 3 and 200.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetRQLABL")]
        static private extern void Score_GetRQLABL(byte[,] rqlabl);
        /// <summary>
        /// Blittable arrays such as int[,,] are pinned during the call, so values the native side
        /// writes appear in the managed array the constructor allocated.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetLSCORE")]
        static private extern void Score_GetLSCORE(int[,,] lscore);
        /// <summary>
        /// Only this array's contents are copied into the charts, indexed as [chart, channel,
        /// question].
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetWSCORE")]
        static private extern void Score_GetWSCORE(float[,,] wscore);

        /// <summary>
        /// Fills a one-dimensional float array of 60 elements supplied by the caller.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetSORTMN")]
        static private extern void Score_GetSORTMN(float[] sortmn);
        /// <summary>
        /// Passed to F90Util.getStrings with the sizes 3 and 60, like Score_GetRQLABL.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetQLABEL")]
        static private extern void Score_GetQLABEL(byte[,] qlabel);
        #endregion

        #region Constructors

        /// <summary>
        /// Loads an ESS score from an existing file. Unlike the scoresheet constructor, it makes no
        /// native call and runs no scoring.
        /// </summary>
        internal EssScore(ISerialization serialization, SerializerKind defaultSerializerKind, string fullPath, IUserProfileManager profileManager)
            : base(defaultSerializerKind, profileManager)
        {
            this.m_serializable = new SerializableObjectImpl(serialization, defaultSerializerKind, this, fullPath);
        }

        /// <summary>
        /// Builds a new ESS score from an existing scoresheet. m_serializable must be set before
        /// scoring, and the weighted scores must be copied into the channels before BeginScoring
        /// reads them.
        /// </summary>
        internal EssScore(ISerialization serialization, SerializerKind defaultSerializerKind, Scoresheet scoresheet, IUserProfileManager profileManager)
            : base(defaultSerializerKind, scoresheet, profileManager)
        {
            // Falls back to the system temp folder when the base constructor leaves Subject null,
            // so a sheet without a subject still gets a root directory.
            String rpath = System.IO.Path.GetTempPath();
            if (Subject != null)
            {
                rpath = Subject.GetSubjectDirectory();
            }
            // The subject id becomes the base file name. A null id makes GetNewName choose a
            // random name instead.
            String subject = Subject != null ? Subject.Id : null;
            this.m_serializable = new SerializableObjectImpl(serialization, this, rpath, subject);
            // GetNewName turns an id that is already taken into a free name. For example, if
            // "S12.ext" exists, the name becomes "S12_1".
            this.m_serializable.SetFileNameWithoutExtension(this.m_serializable.GetNewName(defaultSerializerKind, subject));

            rmagnit();

            String[] rqlabl = F90Util.getStrings(Score_GetRQLABL,3,200);

            double[] truth = { 0.2531, 0.5000, 0.2468 };
            double[] deceit = { 0.0000, 0.0000, 0.0000 };

            // The copy loop below keeps the chart index under 16 and the channel index under 5.
            // The question index i is used as it is, so charts are expected to have at most 60
            // questions.
            int[,,] lscore = new int[16, 5, 60];
            Score_GetLSCORE(lscore);
            float[,,] wscore = new float[16, 5, 60];
            Score_GetWSCORE(wscore);

            float[] sortmn = new float[60];
            Score_GetSORTMN(sortmn);
            String[] qlabel = F90Util.getStrings(Score_GetQLABEL,3,60);

            Chart ca = new Chart();

            // Shifts the native chart row by one when the first chart's ChartId is not "0". For
            // example, with a first ChartId of "1", chart 0 reads row 1, and chart 15 maps to row
            // 16 and is skipped by the bound check. With no charts, the offset stays 0.
            int count_zero = 0;
            Chart first_chart = this.GetChart(0);
            if (first_chart != null && first_chart.Model.ChartId != "0")
            {
                count_zero = 1;
            }

            // j counts unselected charts too, so the native row follows a chart's position in the
            // sheet, not its rank among the selected charts.
            for (int j = 0; j < ChartsCount; j++)
            {
                Chart chart = GetChart(j);
                if (chart.Selected)
                {
                    for (int i = 0; i < chart.QuestionsCount; i++)
                    {
                        Question question = chart.GetQuestion(i);

                        // k starts at 1, so legacy index 0 is never read. Channels at legacy index
                        // 5 and above are passed over by the k < 5 test.
                        for (int k = 1; k < chart.ChannelsCount; k++)
                        {
                            if (k < 5)
                            {
                                // Channels missing from the chart for a legacy index are skipped
                                // without error.
                                Channel channel = chart.FindChannel(SignalDescriptor.FromLegacyIndex(k));
                                if (channel != null)
                                {
                                    // The score is fetched by the question index, so channel score
                                    // i is taken to belong to question i.
                                    Score score = channel.GetScore(i);
                                    if (j + count_zero < 16)
                                    {
                                        // Only RelativeMeasurement is written here.
                                        // ScoreChannelESS compares Measurement, which this loop
                                        // leaves unchanged.
                                        score.RelativeMeasurement = wscore[j + count_zero, k, i];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            BeginScoring();
        }

        #endregion

        #region ESSV3 Methods

        /// <summary>
        /// Runs once per selected chart, scoring only the first channel of each type, in the order
        /// electrodermal, cardio, respiration. If a type is absent, a newly constructed Channel is
        /// passed in its place. Apart from the running maximum in ReleventQuestionCount, the order
        /// does not change any result.
        /// </summary>
        private void BeginScoring()
        {
            // for each chart selected
            foreach (Chart chart in SelectedCharts)
            {
                // find our respiration, cardio, and eda channels
                Channel[] respiration = chart.GetChannels(SignalDescriptor.DescriptorType.Respiration);
                Channel[] eda = chart.GetChannels(SignalDescriptor.DescriptorType.Electrodermal);
                Channel[] cardio = chart.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular);

                // these lists will contain our scores to calculate for the spot scores
                List<int> respiration_scores = new List<int>();
                List<int> eda_scores = new List<int>();
                List<int> cardio_scores = new List<int>();

                // process our eda channel
                // note: with some channel numbers, eda may not exist - at that point we skip
                if (eda.Count() == 0)
                {
                    ScoreChannelESS(new Channel());
                }
                else
                {
                    ScoreChannelESS(eda[0]);
                }

                // process our cardio channel
                // note: some channel numbers lack cardio, and at that point we skip
                if (cardio.Count() == 0)
                {
                    ScoreChannelESS(new Channel());
                }
                else
                {
                    ScoreChannelESS(cardio[0]);
                }

                // process our respiration channel
                if (respiration.Count() == 0)
                {
                    ScoreChannelESS(new Channel());
                }
                else
                {
                    ScoreChannelESS(respiration[0]);
                }

            }
        }

        /// <summary>
        /// Scores a single channel. Only relevant and control questions take part, in channel
        /// order. Every relevant question that is not ignored gets a spot score against the larger
        /// of its nearest non-ignored control before it and after it. The result goes into the
        /// EssValue slot that matches the channel type.
        /// </summary>
        private void ScoreChannelESS(Channel channel)
        {
            if (!channel.IsIgnored)
            {
                Score[] score_array = channel.Scores.ToArray();
                // Dropping other question types here means the neighbour search below steps over
                // them to reach the nearest control.
                List<Score> score_array_list = channel.Scores.Where(i => i.Question.Type == QuestionType.Relevant || i.Question.Type == QuestionType.Control).ToList();

                // Calculate our highest rel count
                int relevantCount = score_array_list.Where(
                    i => i.Question.Type == QuestionType.Relevant && !i.Question.IsIgnored).Count<Score>();
                // The relevant count is taken before the control check, so a channel with no
                // usable control still raises ReleventQuestionCount. The value only ever grows, so
                // it ends as the maximum across all scored channels.
                if (relevantCount > ReleventQuestionCount)
                {
                    ReleventQuestionCount = relevantCount;
                }

                int controlScoreCount = score_array_list.Where(
                    i => i.Question.Type == QuestionType.Control && !i.Question.IsIgnored).Count();

                // With no usable control, no relevant question of this channel is scored, and the
                // EssValue fields keep whatever they held before.
                if (controlScoreCount == 0)
                {
                    return;
                }

                for (int i = 0; i < score_array_list.Count; i++)
                {
                    int spot_score = 0;
                    // -1 means no control was found on that side. Because at least one usable
                    // control exists, at least one search succeeds, and the max below picks its
                    // value as long as that value is above -1.
                    double cq1_value = -1;
                    double cq2_value = -1;

                    if (score_array_list[i].Question.Type == QuestionType.Relevant && !score_array_list[i].Question.IsIgnored)
                    {
                        // Both searches start at i itself, which is the relevant question, so the
                        // first step always moves past it.
                        for (int k = i; k >= 0; k--)
                        {
                            if (score_array_list[k].Question.Type == QuestionType.Control && !score_array_list[k].Question.IsIgnored)
                            {
                                cq1_value = score_array_list[k].Measurement;
                                break;
                            }
                        }
                        // Both searches skip ignored controls, like the count check above.
                        for (int k = i; k < score_array_list.Count; k++)
                        {
                            if (score_array_list[k].Question.Type == QuestionType.Control && !score_array_list[k].Question.IsIgnored)
                            {
                                cq2_value = score_array_list[k].Measurement;
                                break;
                            }
                        }

                        // For example, a preceding control of 4.0 and a following control of 6.5
                        // give a control value of 6.5.
                        double control_value = cq1_value > cq2_value ? cq1_value : cq2_value;

                        spot_score = ReturnScore(score_array_list[i].Measurement, control_value);

                        // A matching ignore edit forces the spot score to 0 even after ReturnScore
                        // has produced a nonzero value.
                        if (ShouldIgnoreScore(channel, score_array_list[i].Question))
                        {
                            spot_score = 0;
                        }

                        // For any other descriptor type the spot score is computed but stored
                        // nowhere. Only the label below is written.
                        switch (channel.Model.SignalDescriptor.Type)
                        {
                            case SignalDescriptor.DescriptorType.Electrodermal:                                
                                // EDA spot scores count double: -1 becomes -2, and +1 becomes +2.
                                score_array_list[i].Question.EssValue.Eda = spot_score * 2;
                                break;
                            case SignalDescriptor.DescriptorType.Cardiovascular:                                
                                score_array_list[i].Question.EssValue.Cardio = spot_score;
                                break;
                            case SignalDescriptor.DescriptorType.Respiration:                                
                                score_array_list[i].Question.EssValue.Respiration = spot_score;
                                break;
                        }

                        score_array_list[i].Question.EssValue.QuestionLabel = score_array_list[i].Question.Label;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any segment, question or channel ignore edit on this channel has an
        /// Onset equal to the value GetQuestionIndexFromOffset returns for the question's
        /// TimeOnset. One match is enough, and later edits cannot reset the result to false.
        /// </summary>
        private bool ShouldIgnoreScore(Channel channel, Question question)
        {
            bool ignoreScore = false;

            if (channel.Model.EditsCount > 0)
            {
                foreach (var edit in channel.Model.GetEditsEnumerable())
                {
                    if (edit.IsSegmentIgnore() || edit.IsQuestionIgnore() || edit.IsChannelIgnore())
                    {
                        var correspondingQuestion = channel.Model.Chart.GetQuestionIndexFromOffset(
                            question.Model.TimeOnset
                        );
                        if (edit.Onset == correspondingQuestion)
                        {
                            ignoreScore = true;
                        }
                    }
                }
            }

            return ignoreScore;
        }

        /// <summary>
        /// ESSv3 Spot-By-Spot Scoring Algorithm
        /// </summary>
        private int ReturnScore(double RQ, double CQ)
        {
            // Requires a 10% margin in either direction before a spot score is nonzero. RQ 11
            // against CQ 10 gives -1 because 11 >= 11. CQ 11.5 against RQ 10 gives +1 because 11.5
            // > 11. RQ 10 against CQ 10.5 gives 0. When both values are 0, RQ >= AdjCQ holds with
            // equality, so the result is -1. The +1 test runs second, so it would win whenever
            // both tests hold.
            double AdjRQ = RQ * 1.1;
            double AdjCQ = CQ * 1.1;

            int score = 0;

            if (RQ >= AdjCQ)
            {
                score = -1; //Deceptive Response
            }

            if (CQ > AdjRQ)
            {
                score = 1; //Truthful Response
            }

            return score;
        }
        /// <summary>
        /// Collects every question whose label matches case-insensitively under the current
        /// culture. It returns an empty list when nothing matches.
        /// </summary>
        private List<Question> FindQuestions(string label, Chart chart)
        {
            List<Question> questions = new List<Question>();

            foreach (Question question in chart.Questions)
            {
                if (string.Compare(question.Label, label, true, System.Globalization.CultureInfo.CurrentCulture) == 0) //Found match
                {
                    questions.Add(question);
                }
            }
            return questions;
        }
        #endregion

        #region ISerializableObject<EssScore> Implementation

        public Serializer<EssScore> GetSerializer(SerializerKind serializerKind)
        {
            return this.m_serializable.GetSerializer(serializerKind);
        }

        /// <summary>
        /// The container is cast to Subject, giving null for any other type, while the original
        /// object is still passed to m_serializable. Each stored chart that matches a loaded chart
        /// is reattached. Loaded charts without a match are not added, unlike in NumericalScore.
        /// </summary>
        public void AssignToContainerObject(ISerialization serialization, Prinonia.Core.Config.IReadOnlyConfig config, ISerializableContainerObject containerObject)
        {
            Subject subject = containerObject as Subject;
            this.m_serializable.AssignToContainerObject(serialization, config, containerObject);
            this.Subject = subject;
            if (subject != null)
            {
                // Loaded charts are always read with the CPSpro2010 serializer kind, whatever kind
                // this score was saved with.
                foreach (CPSCore.CPS.Chart chart in subject.GetObjects<CPSCore.CPS.Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010))
                {
                    Chart existing_chart = this.GetChart(chart);
                    if (existing_chart != null)
                        existing_chart.AttachToChart(chart);
                }
            }
        }

        public string GetContainerId()
        {
            // Returns null when there is no subject. Otherwise it returns the subject id, which is
            // also the base of the file name.
            return (Subject == null) ? (null) : Subject.Id;
        }

        public void Save(SerializerKind serializerKind)
        {
            this.m_serializable.Save(serializerKind);
        }

        public bool IsDirty
        {
            get { return this.m_serializable.IsDirty; }
            set { this.m_serializable.IsDirty = value; }
        }

        /// <summary>
        /// This getter and the other null-guarded ones return String.Empty while m_serializable is
        /// not yet set. The unguarded members would throw in that state.
        /// </summary>
        public string GetDirectoryName(SerializerKind serializerKind)
        {
            return this.m_serializable != null ? this.m_serializable.GetDirectoryName(serializerKind) : String.Empty;
        }

        public String RootDirectoryPath
        {
            get { return this.m_serializable != null ? this.m_serializable.RootDirectoryPath : String.Empty; }
        }

        public string FileNameWithoutExtension
        {
            get { return this.m_serializable.FileNameWithoutExtension; }
        }

        public string GetFileNameExtension(SerializerKind serializerKind)
        {
            return this.m_serializable != null ? this.m_serializable.GetFileNameExtension(serializerKind) : String.Empty;
        }

        public string GetFileName(SerializerKind serializerKind)
        {
            return this.m_serializable.GetFileName(serializerKind);
        }

        /// <summary>
        /// Get the complete file path +  the serializer specific file name extension
        /// </summary>
        public string GetFullPath(SerializerKind serializerKind)
        {
            return this.m_serializable.GetFullPath(serializerKind);
        }

        /// <summary>
        /// The index is stored in m_serializable and can only be changed through SetIndex.
        /// </summary>
        public int Index { get { return m_serializable.Index; } }

        #endregion

        #region ISerializableObjectBase Implementation
        
        public void SetFileNameWithoutExtension(string filename)
        {
            this.m_serializable.SetFileNameWithoutExtension(filename);
        }

        public void SetFileNameExtension(SerializerKind serializerKind, string extension)
        {
            this.m_serializable.SetFileNameExtension(serializerKind, extension);
        }

        public DateTime LastModified { get { return this.m_serializable.LastModified; } }
        public DateTime Created { get { return this.m_serializable.Created; } }

        /// <summary>
        /// Bases the name on the subject id, so it matches the name the scoresheet constructor
        /// picks when the subject is the same and no new file has appeared in between.
        /// </summary>
        public string GetNewName(SerializerKind serializerKind)
        {
            String subject = Subject != null ? Subject.Id : null;
            return this.m_serializable.GetNewName(serializerKind, subject);
        }

        public void SetIndex(int index)
        {
            m_serializable.InternalSetIndex(index);
        }

        #endregion

        #region SerializableObjectImpl Class
        /// <summary>
        /// Exposes the protected index and date setters of the generic base through Internal*
        /// methods. The second constructor passes a null serializer kind to the base.
        /// </summary>
        class SerializableObjectImpl : SerializableObjectImpl<EssScore>
        {
            public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, EssScore obj, string fullPath)
                : base(serialization, serializerKind, obj, fullPath)
            {
            }

            public SerializableObjectImpl(ISerialization serialization,
                                          EssScore obj,
                                          String rootPath,
                                          String fileNameWithoutExtension)
                : base(serialization, null, obj, rootPath, fileNameWithoutExtension)
            {
            }

            public void InternalSetIndex(int idx) { this.Index = idx; }
            public void InternalSetLastModified(DateTime lastModified) { this.SetLastModified(lastModified); }
            public void InternalSetCreated(DateTime createdDate) { this.SetCreated(createdDate); }

            /// <summary>
            /// Returns name itself if no file with that name and this kind's extension exists in
            /// the kind's folder. Otherwise it appends _1, _2 and so on until a free name is found:
            /// "S12" becomes "S12_1", then "S12_2". A blank name is first replaced by
            /// Path.GetRandomFileName().
            /// </summary>
            public String GetNewName(SerializerKind serializerKind, String name)
            {
                String ret = name;
                if (String.IsNullOrWhiteSpace(ret))
                {
                    ret = System.IO.Path.GetRandomFileName();
                }
                String dir = System.IO.Path.Combine(this.RootDirectoryPath, GetDirectoryName(serializerKind));
                int count = 1;
                while (System.IO.File.Exists(System.IO.Path.Combine(dir, String.Format("{0}.{1}", ret, GetFileNameExtension(serializerKind)))))
                {
                    ret = String.Format("{0}_{1}", name, count++);
                };
                return ret;
            }
        }
        #endregion
    }
}
