/*
 * Computes truthfulness probabilities for the selected charts of a scoresheet by calling routines
 * in cpsanalysis.dll, and stores itself as a file through a nested serialization helper. The
 * scoring constructor runs probabl into a 7×2 likelihood array and then calls the Score_Get*
 * functions to read back the per-label probabilities, the combined and prior probabilities, the
 * mean z-scores and the relevant labels. BuildTotalsChart then turns those arrays into a summary
 * Chart with one channel per sensor group and one placeholder question per relevant label.
 * Recalculate reruns the native routine with a new prior and rebuilds the question part of that
 * chart. AssignToContainerObject binds the totals chart's questions and channels to a subject's
 * charts again.
 */
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.FortranInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinonia.Polygraph.Analysis
{
    public class ProbabilityScore : Scoresheet, ISerializableObject<ProbabilityScore>, ISerializableObjectIndexSetter
    {
        // Implements a serializable object
        private readonly SerializableObjectImpl m_serializable;

        // Member variables required to calculate scores
        private float[,] m_lkhood;
        /// <summary>
        /// Probability truthful for each relevant label, indexed by the label's position in
        /// m_relevantLabels. Six values are read back.
        /// </summary>
        private float[] m_ppt;
        /// <summary>
        /// Combined probability truthful. The deceptive value is derived from it as 1 minus this.
        /// </summary>
        private float m_probt;
        /// <summary>
        /// Prior probability as last read from, or written to, the native library.
        /// </summary>
        private float m_prior;
        /// <summary>
        /// Control mean z-score per sensor group: index 0 is respiration, 1 is electrodermal and 2
        /// is cardiovascular. The same indices are used for m_zdiff and for the first index of
        /// m_zrmean.
        /// </summary>
        private float[] m_zcmean;
        /// <summary>
        /// Relevant mean z-scores as [sensor group, relevant label index], read as a 4×6 block.
        /// </summary>
        private float[,] m_zrmean;
        private float[] m_zdiff;
        /// <summary>
        /// The first IDXRQ entries of the native relevant-label buffer. Their order fixes the
        /// meaning of the label index used in m_ppt and m_zrmean.
        /// </summary>
        private string[] m_relevantLabels;

        /// <summary>
        /// Binds to an existing file path only. No native routine is called here, so the score
        /// arrays and TotalsChart stay unset until they are filled some other way.
        /// </summary>
        internal ProbabilityScore(ISerialization serialization, SerializerKind defaultSerializerKind, string fullPath, IUserProfileManager profileManager)
            : base(defaultSerializerKind, profileManager)
        {
            m_serializable = new SerializableObjectImpl(serialization, defaultSerializerKind, this, fullPath);
        }

        /// <summary>
        /// Scores a copy of the given scoresheet. The order matters: probabl runs first, then the
        /// getters read back what it produced, and BuildTotalsChart uses those arrays last, so it
        /// must come after them.
        /// </summary>
        internal ProbabilityScore(ISerialization serialization, SerializerKind defaultSerializerKind, Scoresheet scoresheet, IUserProfileManager profileManager)
            : base(defaultSerializerKind, scoresheet, profileManager)
        {
            // When there is no Subject, the file name stays null and the directory stays the
            // system temp path.
            string fileNameWithoutExtension = null;
            string path = Path.GetTempPath();

            // Set the path
            if (Subject != null)
            {
                path = Subject.GetSubjectDirectory();
            }

            // Set the fileNameWithoutExtension
            if (Subject != null)
            {
                fileNameWithoutExtension = Subject.Id;
            }

            // The file name is then replaced with one that does not clash with an existing file,
            // because one subject can have several of these results.
            m_serializable = new SerializableObjectImpl(serialization, this, path, fileNameWithoutExtension);
            m_serializable.SetFileNameWithoutExtension(m_serializable.GetNewName(defaultSerializerKind, fileNameWithoutExtension));

            // Initialise arrays and calculate the probabilities
            m_lkhood = new float[7, 2];
            // Fills the likelihood array. The same array is kept and passed again to
            // recalc_probabl in Recalculate.
            probabl(m_lkhood);

            // Read back the properties
            m_ppt = F90Util.getFloats(Score_GetPPT, 6);
            m_probt = F90Util.getFloat(Score_GetPROBT);
            m_prior = F90Util.getFloat(Score_GetPRIOR);

            // Get the RQLABL and ZCMEAN/ZDIFF
            var rqlabls = F90Util.getStrings(Score_GetRQLABL, 3, 200);
            m_zcmean = F90Util.getFloats(Score_GetZCMEAN, 4);
            m_zrmean = F90Util.getFloats(Score_GetZRMEAN, 4, 6);
            m_zdiff = F90Util.getFloats(Score_GetZDIFF, 4);
            // IDXRQ is the number of relevant labels actually in use. It sets the length of
            // m_relevantLabels and therefore how many entries of m_ppt and m_zrmean are read.
            var index = F90Util.getInt(Score_GetIDXRQ);
            m_relevantLabels = new string[index];
            for (int i = 0; i < index; i++)
                m_relevantLabels[i] = rqlabls[i];

            // Build the totals chart for output display
            BuildTotalsChart();
        }

        /// <summary>
        /// All of these entry points act on state held inside the native library. The getters
        /// return whatever the latest probabl or recalc_probabl call left there.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "probabl")]
        private static extern void probabl(float[,] lkhood);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "recalc_probabl")]
        private static extern void recalc_probabl(float[,] lkhood, ref float p);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetRQLABL")]
        private static extern void Score_GetRQLABL(byte[,] rqlabl);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetPPT")]
        private static extern void Score_GetPPT(float[] ppt);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetPROBT")]
        private static extern void Score_GetPROBT(ref float probt);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetPRIOR")]
        private static extern void Score_GetPRIOR(ref float probt);

        /// <summary>
        /// Writes the prior into the native library. The PriorProbability setter calls it after
        /// updating the cached field.
        /// </summary>
        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_SetPRIOR")]
        private static extern void Score_SetPRIOR(ref float probt);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetZCMEAN")]
        private static extern void Score_GetZCMEAN(float[] zcmean);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetZRMEAN")]
        private static extern void Score_GetZRMEAN(float[,] zrmean);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetZDIFF")]
        private static extern void Score_GetZDIFF(float[] zdiff);

        [DllImport("cpsanalysis.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Score_GetIDXRQ")]
        private static extern void Score_GetIDXRQ(ref int idxrq);

        /// <summary>
        /// Returns every question in the chart whose shortened Label matches, ignoring case, in
        /// chart order. It returns an empty list when nothing matches.
        /// </summary>
        private List<Question> FindQuestions(string label, Chart chart)
        {
            List<Question> questions = new List<Question>();
            foreach (var question in chart.Questions)
            {
                if (string.Compare(question.Label, label, ignoreCase: true) == 0)
                    questions.Add(question);
            }
            return questions;
        }

        /// <summary>
        /// Returns the first score whose question label matches, ignoring case, or null. It is used
        /// to find the per-label entry in a summary channel's RelevantMeanZScores.
        /// </summary>
        private Score FindScore(string label, List<Score> scores)
        {
            foreach (var score in scores)
            {
                if (string.Compare(score.Question.Label, label, ignoreCase: true) == 0)
                    return score;
            }
            return null;
        }

        /// <summary>
        /// Tells whether the question's label appears in the given label array, ignoring case. An
        /// empty array gives false.
        /// </summary>
        public bool CheckIsScored(Question question, string[] rqlabl)
        {
            foreach (var item in rqlabl)
            {
                if (string.Compare(question.Label, item, ignoreCase: true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the 1-based numbers of the selected charts. For example, with three charts where
        /// the first and third are selected, the builder holds "1, 3, " and the final ", " is
        /// trimmed, giving "1, 3". With nothing selected the result is empty.
        /// </summary>
        public string Title
        {
            get
            {
                StringBuilder titleBuilder = new StringBuilder();
                for (int i = 1; i <= ChartsCount; i++)
                {
                    if (GetChart(i - 1).Selected)
                        titleBuilder.AppendFormat("{0}, ", i.ToString());
                }
                if (titleBuilder.Length > 2)
                    titleBuilder.Length -= 2;
                return titleBuilder.ToString();
            }
        }

        public Chart TotalsChart
        {
            get;
            internal set;
        }

        /// <summary>
        /// Builds the summary chart in four passes over the selected charts, skipping any chart
        /// with id "0". Pass one creates up to three summary channels. Pass two adds one
        /// placeholder question per relevant label. Pass three sets per-label score counts. Pass
        /// four sets the control question counts.
        /// </summary>
        private void BuildTotalsChart()
        {
            TotalsChart = new Chart();
            Channel uppChannel = null;
            Channel gsrChannel = null;
            Channel casChannel = null;
            // Control labels are gathered once, with no duplicates, so that pass four counts each
            // label only once per channel.
            List<string> controlLabels = new List<string>();

            // Create channels

            // First, build a list of all the Control question labels
            for (int i = 0; i < ChartsCount; i++)
            {
                var chart = GetChart(i);
                if (chart.Model.ChartId == "0")
                    continue;
                if (!chart.Selected)
                    continue;

                if (chart != null)
                {
                    foreach (var question in chart.Questions)
                    {
                        if (question.Type == QuestionType.Control && !controlLabels.Contains(question.Label))
                            controlLabels.Add(question.Label);
                    }

                    var uppChannels = chart.GetChannels(SignalDescriptor.DescriptorType.Respiration);
                    foreach (var channel in uppChannels)
                    {
                        // Only the first respiration channel found in any selected chart becomes
                        // the summary channel. It takes group 0 of the control mean and the
                        // z-score difference.
                        if (uppChannel == null)
                        {
                            uppChannel = new Channel(uppChannels[0].Model);
                            uppChannel.ControlMeanZScore = m_zcmean[0];
                            uppChannel.MeanZScoreDiff = m_zdiff[0];

                            TotalsChart.AddChannel(uppChannel);
                        }
                    }
                    var gsrChannels = chart.GetChannels(SignalDescriptor.DescriptorType.Electrodermal);
                    if (gsrChannels.Length > 0 && gsrChannel == null)
                    {
                        foreach (var channel in gsrChannels)
                        {
                            // Electrodermal channels without a sensing method (derived channels) are not used as the summary
                            // channel's source.
                            if (channel.Model.SignalDescriptor.Method != SignalDescriptor.DescriptorMethod.None)
                            {
                                gsrChannel = new Channel(channel.Model);
                                gsrChannel.ControlMeanZScore = m_zcmean[1];
                                gsrChannel.MeanZScoreDiff = m_zdiff[1];

                                TotalsChart.AddChannel(gsrChannel);
                                break;
                            }
                        }
                    }
                    // Takes the first channel that matches the cardiovascular type and the
                    // pneumatic method, with group 2 values.
                    var casChannels = chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic });
                    if (casChannels.Length > 0 && casChannel == null)
                    {
                        casChannel = new Channel(casChannels[0].Model);
                        casChannel.ControlMeanZScore = m_zcmean[2];
                        casChannel.MeanZScoreDiff = m_zdiff[2];
                        TotalsChart.AddChannel(casChannel);
                    }
                }
            }

            // Add a representative Question for each of the relevant labels
            for (int j = 0; j < m_relevantLabels.Length; j++)
            {
                for (int i = 0; i < ChartsCount; i++)
                {
                    var chart = GetChart(i);
                    if (chart.Id == "0")
                        continue;
                    if (!chart.Selected)
                        continue;
                    var questions = FindQuestions(m_relevantLabels[j], chart);
                    if (questions.Count > 0)
                    {
                        // Create a placeholder for this label in the totals chart
                        foreach (var question in questions)
                        {
                            var placeholder = new Question(question.Model);
                            placeholder.PriorProbability = m_prior;
                            placeholder.ProbabilityTruthful = m_ppt[j];
                            TotalsChart.AddQuestion(placeholder);

                            // Add mean z-scores
                            if (uppChannel != null)
                            {
                                uppChannel.RelevantMeanZScores.Add(
                                    new Score(uppChannel, placeholder, m_zrmean[0, j]));
                            }
                            if (gsrChannel != null)
                            {
                                gsrChannel.RelevantMeanZScores.Add(
                                    new Score(gsrChannel, placeholder, m_zrmean[1, j]));
                            }
                            if (casChannel != null)
                            {
                                casChannel.RelevantMeanZScores.Add(
                                    new Score(casChannel, placeholder, m_zrmean[2, j]));
                            }
                            break;
                        }
                        break;
                    }
                }
            }

            // Count the number of each relevant question represented in the charts where there is a corresponding score
            // for each channel
            Channel[] channels = new Channel[] { uppChannel, gsrChannel, casChannel };
            // For each label and channel, counts the selected, non-ignored scores of that label
            // across charts, taking only the first channel of that type in each chart that is not
            // a derived channel without a sensing method.
            for (int k = 0; k < m_relevantLabels.Length; k++)
            {
                foreach (var channel in channels)
                {
                    if (channel != null)
                    {
                        int relevantCount = 0;
                        foreach (var chart in Charts)
                        {
                            if (chart.Id == "0")
                                continue;
                            if (!chart.Selected)
                                continue;
                            foreach (var innerChannel in chart.GetChannels(channel.Model.SignalDescriptor.Type))
                            {
                                if (innerChannel.Model.SignalDescriptor.Method != SignalDescriptor.DescriptorMethod.None)
                                {
                                    var questions = FindQuestions(m_relevantLabels[k], chart);
                                    foreach (var question in questions)
                                    {
                                        var score = innerChannel.GetScore(question);
                                        if (question.Selected && !score.IsIgnored)
                                        {
                                            relevantCount++;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        // The count goes onto the placeholder score whose label matches. If no
                        // chart contained the label, no score was added in pass two and the count
                        // is dropped.
                        var relevantScore = FindScore(m_relevantLabels[k], channel.RelevantMeanZScores);
                        if (relevantScore != null)
                            relevantScore.Count = relevantCount;
                    }
                }
            }

            // Count the number of Control questions represented in the charts and assign these to the respective channels
            foreach (var channel in new Channel[] { uppChannel, gsrChannel, casChannel })
            {
                int maxControlQuestionCount = 0;
                if (channel != null)
                {
                    foreach (var chart in Charts)
                    {
                        if (chart.Id == "0")
                            continue;
                        if (!chart.Selected)
                            continue;
                        var innerChannels = chart.GetChannels(channel.Model.SignalDescriptor.Type);
                        int controlQuestionCount = 0;
                        foreach (var innerChannel in innerChannels)
                        {
                            if (innerChannel.Model.SignalDescriptor.Method != SignalDescriptor.DescriptorMethod.None)
                            {
                                int innerControlCount = 0;
                                foreach (var controlLabel in controlLabels)
                                {
                                    var questions = FindQuestions(controlLabel, chart);
                                    foreach (var question in questions)
                                    {
                                        var score = innerChannel.GetScore(question);
                                        if (question.Selected && !score.IsIgnored)
                                        {
                                            innerControlCount++;
                                        }
                                    }
                                }
                                controlQuestionCount = Math.Max(controlQuestionCount, innerControlCount);
                            }
                        }
                        maxControlQuestionCount += controlQuestionCount;
                    }
                    // Override question counts in computed channels so channel questions match
                    // questions in reports
                    channel.SetControlQuestionsCountOverride(maxControlQuestionCount);
                }
            }

            // The totals chart's own override counts selected control questions in selected charts
            // that are not ignored on every channel. Question.IsIgnored needs each question to be
            // attached to its chart.
            int controlQuestionCountTotal = 0;
            foreach (var chart in Charts)
            {
                if (chart.Model.ChartId == "0")
                    continue;
                if (!chart.Selected)
                    continue;
                foreach (var question in chart.Questions)
                {
                    if (question.Type == QuestionType.Control && question.Selected && !question.IsIgnored)
                        controlQuestionCountTotal++;
                }
            }
            TotalsChart.SetControlQuestionsCountOverride(controlQuestionCountTotal);
        }

        /// <summary>
        /// The prior is narrowed to float for the native call. The per-label, combined and prior
        /// values are then read back, and a new TotalsChart is built that holds question
        /// placeholders only, with no channels or control count override. Only the first selected
        /// chart whose id is not "0" contributes, because of the break after its loop.
        /// </summary>
        public void Recalculate(double priorProbability)
        {
            float prior = (float)priorProbability;
            recalc_probabl(m_lkhood, ref prior);

            // Update properties
            m_ppt = F90Util.getFloats(Score_GetPPT, 6);
            m_probt = F90Util.getFloat(Score_GetPROBT);
            m_prior = F90Util.getFloat(Score_GetPRIOR);

            // Rebuild the totals chart
            TotalsChart = new Chart();
            for (int i = 0; i < ChartsCount; i++)
            {
                var chart = GetChart(i);
                if (chart.Model.ChartId == "0")
                    continue;
                if (!chart.Selected)
                    continue;
                if (chart != null)
                {
                    int j = 0;
                    foreach (var question in chart.Questions)
                    {
                        // This is a case-insensitive lookup of the question's label in
                        // m_relevantLabels. A result of -1 means the label is not scored, and such
                        // questions are left out.
                        int k = Array.FindIndex(m_relevantLabels, label => string.Compare(question.Label, label, ignoreCase: true) == 0);
                        if (question.IsRelevantQuestion && k >= 0)
                        {
                            var placeholder = new Question(question.Model);
                            placeholder.PriorProbability = m_prior;
                            // m_ppt is indexed by the question's position in m_relevantLabels.
                            placeholder.ProbabilityTruthful = m_ppt[k];
                            TotalsChart.AddQuestion(placeholder);

                            j++;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the float value widened to double. The setter narrows the value back to float
        /// and does not call the native library.
        /// </summary>
        public double CombinedProbabilityTruthful
        {
            get { return m_probt; }
            internal set { m_probt = (float)value; }
        }

        public double CombinedProbabilityDeceptive
        {
            // Computed in float before widening. For example, a combined truthful value of 0.8
            // gives about 0.2 here, possibly with float rounding such as 0.19999999.
            get { return 1.0f - m_probt; }
        }

        /// <summary>
        /// The setter updates the cached value and pushes it into the native library. It does not
        /// recompute anything; Recalculate does that.
        /// </summary>
        public double PriorProbability
        {
            get { return m_prior; }
            set
            {
                m_prior = (float)value;
                Score_SetPRIOR(ref m_prior);
            }
        }

        /// <summary>
        /// These setters let a loader restore the stored timestamps, going through the nested
        /// helper's protected setters.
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

        public void Save(SerializerKind serializerKind)
        {
            m_serializable.Save(serializerKind);
        }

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

        /// <summary>
        /// The null checks here and in the members below return an empty string when there is no
        /// serialization helper. Members without the check would throw in that case.
        /// </summary>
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

        public Serializer<ProbabilityScore> GetSerializer(SerializerKind serializerKind)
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
        /// A container that is not a Subject leaves Subject null and skips the reattachment. For
        /// each chart the subject holds under CPSpro2010, the matching analysis chart is bound.
        /// Then totals questions and channels with no model yet are bound to the subject entry with
        /// the same Id. Entries that are already bound are left unchanged.
        /// </summary>
        public void AssignToContainerObject(ISerialization serialization, Core.Config.IReadOnlyConfig config, ISerializableContainerObject containerObject)
        {
            var subject = containerObject as CPSCore.CPS.Subject;
            m_serializable.AssignToContainerObject(serialization, config, containerObject);
            Subject = subject;

            // Attach questions and channels in totals chart
            if (subject != null)
            {
                foreach (CPSCore.CPS.Chart chart in subject.GetObjects<CPSCore.CPS.Chart>(SerializerKind.CPSpro2010))
                {
                    var theChart = GetChart(chart);
                    if (theChart != null)
                        theChart.AttachToChart(chart);
                    foreach (var question in TotalsChart.Questions)
                    {
                        foreach (var subjectQuestion in chart.Questions)
                        {
                            if (question.Id == subjectQuestion.Id && question.Model == null)
                                question.AttachToQuestion(subjectQuestion);
                        }
                    }
                    foreach (var channel in TotalsChart.Channels)
                    {
                        foreach (var subjectChannel in chart.GetChannelsEnumerable())
                        {
                            if (channel.Id == subjectChannel.Id && channel.Model == null)
                                channel.AttachToChannel(subjectChannel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the owning subject's Id, or null when no subject is set.
        /// </summary>
        public string GetContainerId()
        {
            if (Subject == null)
                return null;
            return Subject.Id;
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
        /// Uses the subject Id as the base name, so the names are unique within the file's
        /// directory.
        /// </summary>
        public string GetNewName(SerializerKind serializerKind)
        {
            var containerId = Subject != null ? Subject.Id : null;
            return m_serializable.GetNewName(serializerKind, containerId);
        }

        /// <summary>
        /// Called by the serialization framework through ISerializableObjectIndexSetter to store
        /// this object's position.
        /// </summary>
        public void SetIndex(int index)
        {
            m_serializable.InternalSetIndex(index);
        }

        /// <summary>
        /// Provides a new name for a saved file
        /// </summary>
        private class SerializableObjectImpl : SerializableObjectImpl<ProbabilityScore>
        {
            public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, ProbabilityScore obj, string fullPath)
                : base(serialization, serializerKind, obj, fullPath)
            {
            }
            /// <summary>
            /// Passes no serializer kind to the base, unlike the path-based constructor.
            /// </summary>
            public SerializableObjectImpl(ISerialization serialization, ProbabilityScore obj, string rootPath, string fileNameWithoutExtension)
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

            // Custom implementation as there are potentially multiple per subject for re-analysis
            public string GetNewName(SerializerKind serializerKind, string name)
            {
                string postFix = name;
                if (string.IsNullOrWhiteSpace(postFix))
                    postFix = Path.GetRandomFileName();

                int count = 1;
                var dirPath = Path.Combine(RootDirectoryPath, GetDirectoryName(serializerKind));
                while (File.Exists(Path.Combine(dirPath, string.Format("{0}.{1}", postFix, GetFileNameExtension(serializerKind)))))
                {
                    postFix = string.Format("{0}_{1}", name, count++);
                }
                return postFix;
            }
        }        
    }
}
