/*
 * Converts ProbabilityScore objects to and from an XML format, and checks whether a byte buffer
 * holds that format. CanDeserialize decodes the bytes as UTF-8 and compares the first element's
 * name with probabilityscore, using plain string slicing instead of a parser. Deserialize streams
 * the XML through an XmlReader and can validate it against an XSD under the working directory. It
 * rebuilds the root attributes, checks the version, and restores the totals chart and each chart
 * with their questions, channels and scores. Serialize builds the same element tree in an
 * XmlDocument and writes it as indented UTF-8, putting questions ahead of channels so score
 * lookups work when the file is read back.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace Prinonia.Polygraph.Analysis.ProbabilityScoreSerialization
{
    /// <summary>
    /// Overrides the Serializer&lt;ProbabilityScore&gt; hooks. Validate, CommonWorkingDirectoryPath
    /// and FilePath, used below, are inherited members, not declared here.
    /// </summary>
    public class XMLSerializer : Serializer<ProbabilityScore>
    {
        /// <summary>
        /// Adds no state of its own; both arguments go unchanged to the base constructor.
        /// </summary>
        public XMLSerializer(Core.ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Checks a buffer cheaply without building a document. It decodes the bytes as UTF-8,
        /// turns CRLF into LF, skips one exact XML declaration, then takes the text from the second
        /// character up to the first space as the root element name. A parse problem yields false
        /// rather than an exception, so callers can probe buffers of unknown type.
        /// </summary>
        public override bool CanDeserialize(Byte[] evidence)
        {
            // A null or zero-length buffer cannot hold a root element, so it is rejected before
            // any decoding.
            if(evidence == null || evidence.Length == 0)
                return false;

            // The slicing below can throw on odd text. For example, Substring gets a negative
            // length when the text has no space at all. The catch turns every such case into
            // false.
            try
            {
                String evidenceAsString = Encoding.UTF8.GetString(evidence);
                // The Substring calls below start at index 1, so text of one character cannot hold
                // a '<' plus a name and is rejected here.
                if (evidenceAsString.Length < 2)
                    return false;

                // replacing CRLF with LF
                // it is needed because XML header in .NET has CRLF as line terminators
                // and XML validation wont be able to validate element "root" via it.
                // as we need only root we may replace all CRLF with LF.
                evidenceAsString = evidenceAsString.Replace("\r\n", "\n");

                // Holds the candidate root element name, cut from the raw text rather than parsed.
                string rootElement = null;
                // Only this exact declaration is recognised and skipped: lowercase utf-8, double
                // quotes, followed by a line break. Any other declaration falls to the else
                // branch. There, for '<?xml version=...', the first space is at index 5, so
                // Substring(1, 4) yields '?xml', which fails the comparison.
                if (evidenceAsString.StartsWith(@"<?xml version=""1.0"" encoding=""utf-8""?>" + "\n"))
                {
                    // quick and dirty XML parser for root element
                    rootElement = evidenceAsString.Substring(evidenceAsString.IndexOf('\n') + 1);
                    // Worked example: after the declaration the text starts '<probabilityscore
                    // xmlns:xsi=...'. The first space is at index 17, so Substring(1, 16) yields
                    // 'probabilityscore'. If no space follows at all, IndexOf returns -1 and
                    // Substring throws, which the catch reports as false.
                    rootElement = rootElement.Substring(1, rootElement.IndexOf(' ') - 1);
                }
                else
                {
                    // quick and dirty XML parser for root element
                    rootElement = evidenceAsString.Substring(1, evidenceAsString.IndexOf(' ') - 1);
                }

                // The comparison ignores case, so ProbabilityScore or PROBABILITYSCORE as root
                // also passes. Prefixes are not stripped, so a root written as p:probabilityscore
                // fails.
                return String.Compare("probabilityscore", rootElement, true) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one document from the stream in a single forward pass. The root element must be
        /// read first so that po exists before version, totals and chart elements are handled.
        /// Within the totals and within each chart, question elements must come before the channel
        /// elements whose scores refer to them.
        /// </summary>
        protected override ProbabilityScore Deserialize(Stream inputStream, Encoding encoding)
        {
            // The single entry reads /schemas/probabilityscore.xsd when '/' is the directory
            // separator.
            String[] Schemas = {
                System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "probabilityscore.xsd")
            };
            XmlReaderSettings settings = new XmlReaderSettings();
            // Comments and whitespace nodes are dropped, so the loops below meet only markup and
            // not the indentation that Serialize writes.
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // Schema validation runs only when the inherited Validate flag is set. Because no
            // validation handler is attached, an invalid document then makes Read throw out of
            // this method.
            settings.ValidationType = Validate ? ValidationType.Schema : ValidationType.None;
            // The schema file is opened and read on every call, even when Validate is false. A
            // missing or unreadable file therefore makes Deserialize fail in either mode.
            foreach (string _schema in Schemas)
            {
                // The schema path is built by plain concatenation onto the working directory, so
                // each entry starts with a directory separator.
                FileStream fileStream = new FileStream(CommonWorkingDirectoryPath + _schema, FileMode.Open, FileAccess.Read);
                // With a null handler, any error met while reading the schema file is thrown from
                // this call.
                var schema = System.Xml.Schema.XmlSchema.Read(fileStream, null);
                fileStream.Close();
                settings.Schemas.Add(schema);
            }
            // Reader settings, including the schema set, are fixed when the reader is created, so
            // the schema loop has to finish before this line.
            XmlReader reader = XmlReader.Create(inputStream, settings);
            // Stays null until a probabilityscore element is read. As the document element it is
            // reached before any child. A document with a different root leaves po null, and the
            // totals branch or the final IsDirty line then throws.
            ProbabilityScore po = null;
            // Walks the whole document. The contents of totals and chart elements are consumed
            // through ReadSubtree readers, so at this level the switch sees the root and its
            // direct children.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "probabilityscore":
                            // The score object comes from ScoringManager rather than a
                            // constructor. It is tagged with SerializerKind.CPSpro2010 and the
                            // inherited FilePath.
                            po = ScoringManager.Manager.CreateProbabilityScore(SerializerKind.CPSpro2010, FilePath);
                            // Attributes are visited by index. Namespace declarations such as
                            // xmlns and xmlns:xsi appear here too and fall to the default case.
                            // Leaving the reader on an attribute is harmless, because the next
                            // Read moves on to the node after the element.
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                switch (reader.LocalName)
                                {
                                    case "created":
                                        // TryParse overwrites its out argument. An unparsable
                                        // created value therefore becomes DateTime.MinValue, not
                                        // the DateTime.Now set on this line.
                                        DateTime createdDate = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out createdDate);
                                        po.SetCreated(createdDate);
                                        break;
                                    case "modified":
                                        // Same rule as for created: an unparsable modified value
                                        // ends up as DateTime.MinValue.
                                        DateTime modifiedDate = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out modifiedDate);
                                        po.SetModified(modifiedDate);
                                        break;
                                    case "combinedprobabilitytruthful":
                                        // double.TryParse sets its out value to 0 on failure, so
                                        // an unparsable number becomes 0. Parsing uses the current
                                        // culture, as does the ToString call in Serialize that
                                        // wrote the value.
                                        double combinedProbabilityTruthful = 0;
                                        double.TryParse(reader.Value, out combinedProbabilityTruthful);
                                        po.CombinedProbabilityTruthful = combinedProbabilityTruthful;
                                        break;
                                    case "priorprobability":
                                        double priorProbability = 0;
                                        double.TryParse(reader.Value, out priorProbability);
                                        po.PriorProbability = priorProbability;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            break;
                        // The text of the version element decides whether the load continues at
                        // all.
                        case "version":
                            string version = reader.ReadString();
                            double ver = -1;
                            // TryParse sets ver to 0 on failure, so a missing or non-numeric
                            // version is rejected just like an old one. Example: '5.2' gives 5.2
                            // and throws; '6.0', which Serialize writes, gives 6 and passes; '7'
                            // also passes.
                            double.TryParse(version, out ver);
                            if (ver < 6.0) throw new Exception("scoresheet version is incompatible with this version");
                            break;
                        // Rebuilds po.TotalsChart. Unlike the root attributes, everything here
                        // uses strict Parse calls, so a malformed boolean or number throws out of
                        // Deserialize instead of falling back to a default.
                        case "totals":
                            // ReadSubtree confines the nested loops to this element. The new
                            // reader starts before the element, so one Read is needed to land on
                            // totals and reach its attributes.
                            XmlReader totalsReader = reader.ReadSubtree();
                            totalsReader.Read();
                            bool selected = false;
                            int controlCount = 0;
                            for (int i = 0; i < totalsReader.AttributeCount; i++)
                            {
                                totalsReader.MoveToAttribute(i);
                                switch (totalsReader.LocalName)
                                {
                                    case "id":
                                        // 26 Feb 2014 totals ID is now constant.
                                        break;
                                    case "selected":
                                        // Boolean.Parse accepts True or False in any letter case,
                                        // which covers bool.ToString output; any other text
                                        // throws.
                                        selected = Boolean.Parse(totalsReader.Value);
                                        break;
                                    case "control-count":
                                        controlCount = Int32.Parse(totalsReader.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // Whatever TotalsChart held before is replaced by a fresh Chart.
                            // Unlike the charts further down, it is built without an id.
                            po.TotalsChart = new Chart();
                            Chart totalsChart = po.TotalsChart;
                            totalsChart.Selected = selected;
                            // The stored count is applied as an override rather than recomputed.
                            // Serialize fills this attribute from ControlQuestionsCount, and 0 is
                            // passed when the attribute is absent.
                            totalsChart.SetControlQuestionsCountOverride(controlCount);

                            // Continues through every descendant of totals. Only question and
                            // channel elements are handled at this level; a channel's own children
                            // are consumed by its subtree reader.
                            while (totalsReader.Read())
                            {
                                if (totalsReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (totalsReader.LocalName)
                                    {
                                        // Every attribute is optional here. A missing id leaves
                                        // the question keyed as '-1', and other missing values
                                        // stay false or 0.
                                        case "question":
                                            string questionId = "-1";
                                            bool qSel = false;
                                            double questWeightedSum = 0;
                                            double questPriorProbability = 0;
                                            double questProbabilityTruthful = 0;
                                            for (int i = 0; i < totalsReader.AttributeCount; i++)
                                            {
                                                totalsReader.MoveToAttribute(i);
                                                switch (totalsReader.LocalName)
                                                {
                                                    case "id":
                                                        questionId = totalsReader.Value;
                                                        break;
                                                    case "selected":
                                                        qSel = Boolean.Parse(totalsReader.Value);
                                                        break;
                                                    case "weighted-sum":
                                                        questWeightedSum = Double.Parse(totalsReader.Value);
                                                        break;
                                                    case "prior-probability":
                                                        questPriorProbability = Double.Parse(totalsReader.Value);
                                                        break;
                                                    case "probability-truthful":
                                                        questProbabilityTruthful = Double.Parse(totalsReader.Value);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            // The question is added to the chart before any later
                                            // channel is read. Score elements in those channels
                                            // look their question up by id in totalsChart.
                                            Question q = new Question(questionId);
                                            q.Selected = qSel;
                                            q.WeightedSum = questWeightedSum;
                                            q.PriorProbability = questPriorProbability;
                                            q.ProbabilityTruthful = questProbabilityTruthful;
                                            totalsChart.AddQuestion(q);
                                            break;
                                        // A channel's statistics, scores and comment are gathered
                                        // on ch. The channel is attached to the chart only after
                                        // its subtree has been read.
                                        case "channel":
                                            XmlReader channelReader = totalsReader.ReadSubtree();
                                            channelReader.Read();
                                            string channelId = "-1";
                                            double controlMeanZScore = 0;
                                            double meanZScoreDiff = 0;
                                            // controlCount is reused from the totals element and
                                            // reset here. A channel without control-count
                                            // therefore gets an override of 0, not the chart's
                                            // value.
                                            controlCount = 0;
                                            for (int i = 0; i < channelReader.AttributeCount; i++)
                                            {
                                                channelReader.MoveToAttribute(i);
                                                switch (channelReader.LocalName)
                                                {
                                                    case "id":
                                                        channelId = channelReader.Value;
                                                        break;
                                                    case "control-mean-zscore":
                                                        controlMeanZScore = double.Parse(channelReader.Value);
                                                        break;
                                                    case "mean-zscore-diff":
                                                        meanZScoreDiff = double.Parse(channelReader.Value);
                                                        break;
                                                    case "control-count":
                                                        controlCount = Int32.Parse(channelReader.Value);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            // A channelId of -1 means the element had no id
                                            // attribute.
                                            Channel ch = new Channel(channelId);
                                            ch.ControlMeanZScore = controlMeanZScore;
                                            ch.MeanZScoreDiff = meanZScoreDiff;
                                            // As with the totals chart, the stored count is
                                            // applied as an override, not recomputed.
                                            ch.SetControlQuestionsCountOverride(controlCount);

                                            // Inside a channel, only scores, relevantmeanzscores
                                            // and comment are recognised; any other child is
                                            // skipped by the default case.
                                            while (channelReader.Read())
                                            {
                                                if (channelReader.NodeType == XmlNodeType.Element)
                                                {
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "scores":
                                                            // A further subtree reader limits the loop to this
                                                            // scores element, so score entries inside
                                                            // relevantmeanzscores are not picked up here.
                                                            XmlReader scoresReader = channelReader.ReadSubtree();

                                                            while (scoresReader.Read())
                                                            {
                                                                // Entries are recognised by the LocalName score.
                                                                // Their attributes are parsed with Int32.Parse or
                                                                // Double.Parse, which throw on malformed text.
                                                                if (scoresReader.LocalName == "score")
                                                                {
                                                                    String scoreQuestionId = "";
                                                                    Int32 scoreMeasurement = 0;
                                                                    Int32 scoreRawMeasurement = 0;
                                                                    Double scoreRelativeMeasurement = 0;
                                                                    Double scoreValue = 0;
                                                                    Double scoreZScore = 0;
                                                                    Double scoreRatio = 0;
                                                                    Int32 scoreStartTime = 0;
                                                                    Int32 scoreEndTime = 0;

                                                                    for (int i = 0; i < scoresReader.AttributeCount; i++)
                                                                    {
                                                                        scoresReader.MoveToAttribute(i);
                                                                        switch (scoresReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                scoreQuestionId = scoresReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                scoreMeasurement = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                scoreRawMeasurement = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                scoreRelativeMeasurement = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                scoreValue = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                scoreZScore = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                scoreRatio = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                scoreStartTime = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                scoreEndTime = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            default:
                                                                                break;
                                                                        }
                                                                    }

                                                                    // The score is tied to this channel and to the
                                                                    // question whose id its question attribute names in
                                                                    // totalsChart. When the attribute is absent, the
                                                                    // lookup key is an empty string.
                                                                    Score s = new Score(ch, totalsChart.GetQuestion(scoreQuestionId), scoreValue);
                                                                    s.Measurement = scoreMeasurement;
                                                                    s.RawMeasurement = scoreRawMeasurement;
                                                                    s.RelativeMeasurement = scoreRelativeMeasurement;
                                                                    s.ZScore = scoreZScore;
                                                                    s.Ratio = scoreRatio;
                                                                    s.StartTime = scoreStartTime;
                                                                    s.EndTime = scoreEndTime;

                                                                    // AddScore puts the entry in the channel's main
                                                                    // score list, which Serialize later walks through
                                                                    // ScoresCount and GetScore.
                                                                    ch.AddScore(s);
                                                                }
                                                            }
                                                            break;
                                                        // Same shape as scores, plus a count attribute.
                                                        // These entries go straight into
                                                        // ch.RelevantMeanZScores instead of through
                                                        // AddScore, which is the list Serialize reads them
                                                        // back from.
                                                        case "relevantmeanzscores":
                                                            XmlReader relevantAvgZScoresReader = channelReader.ReadSubtree();

                                                            while (relevantAvgZScoresReader.Read())
                                                            {
                                                                if (relevantAvgZScoresReader.LocalName == "score")
                                                                {
                                                                    String scoreQuestionId = "";
                                                                    Int32 scoreMeasurement = 0;
                                                                    Int32 scoreRawMeasurement = 0;
                                                                    Double scoreRelativeMeasurement = 0;
                                                                    Double scoreValue = 0;
                                                                    Double scoreZScore = 0;
                                                                    Double scoreRatio = 0;
                                                                    Int32 scoreStartTime = 0;
                                                                    Int32 scoreEndTime = 0;
                                                                    Int32 scoreCount = 0;

                                                                    for (int i = 0; i < relevantAvgZScoresReader.AttributeCount; i++)
                                                                    {
                                                                        relevantAvgZScoresReader.MoveToAttribute(i);
                                                                        switch (relevantAvgZScoresReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                scoreQuestionId = relevantAvgZScoresReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                scoreMeasurement = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                scoreRawMeasurement = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                scoreRelativeMeasurement = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                scoreValue = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                scoreZScore = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                scoreRatio = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                scoreStartTime = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                scoreEndTime = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            // Only totals channels carry count; the chart branch
                                                                            // further down has no case for it.
                                                                            case "count":
                                                                                scoreCount = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    Score s = new Score(ch, totalsChart.GetQuestion(scoreQuestionId), scoreValue);
                                                                    s.Measurement = scoreMeasurement;
                                                                    s.RawMeasurement = scoreRawMeasurement;
                                                                    s.RelativeMeasurement = scoreRelativeMeasurement;
                                                                    s.ZScore = scoreZScore;
                                                                    s.Ratio = scoreRatio;
                                                                    s.StartTime = scoreStartTime;
                                                                    s.EndTime = scoreEndTime;
                                                                    s.Count = scoreCount;
                                                                    ch.RelevantMeanZScores.Add(s);
                                                                }
                                                            }
                                                            break;
                                                        case "comment":
                                                            // ReadString returns the element's text. Serialize
                                                            // writes this element only for a non-empty comment,
                                                            // so when it is absent Comments is not assigned
                                                            // here.
                                                            ch.Comments = channelReader.ReadString();
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }

                                            // The finished channel, with all scores and its
                                            // comment attached, is added to the totals chart.
                                            totalsChart.AddChannel(ch);

                                            break;
                                    }
                                }
                            }
                            break;
                        // Each chart element becomes a new Chart added to po. The handling mirrors
                        // the totals branch, but with an id and selected flag, no control-count,
                        // and an ignored flag per score.
                        case "chart":
                            XmlReader chartReader = reader.ReadSubtree();
                            chartReader.Read();
                            // An absent id attribute leaves the chart with an empty-string id.
                            string chartId = String.Empty;
                            bool chartSelected = false;
                            for (int i = 0; i < chartReader.AttributeCount; i++)
                            {
                                chartReader.MoveToAttribute(i);
                                switch (chartReader.LocalName)
                                {
                                    case "id":
                                        chartId = chartReader.Value;
                                        break;
                                    case "selected":
                                        chartSelected = Boolean.Parse(chartReader.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // Unlike the totals chart, this one takes the id read from the file,
                            // and it is attached to po only after its whole subtree has been read.
                            Chart chart = new Chart(chartId);
                            chart.Selected = chartSelected;

                            while (chartReader.Read())
                            {
                                if (chartReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (chartReader.LocalName)
                                    {
                                        // These questions are added to this chart, so the score
                                        // lookups further down search this chart's questions, not
                                        // the totals.
                                        case "question":
                                            // -1 marks an absent id attribute, as in the totals
                                            // branch.
                                            string questionId = "-1";
                                            bool qSel = false;
                                            double questWeightedSum = 0;
                                            double questPriorProbability = 0;
                                            double questProbabilityTruthful = 0;
                                            for (int i = 0; i < chartReader.AttributeCount; i++)
                                            {
                                                chartReader.MoveToAttribute(i);
                                                switch (chartReader.LocalName)
                                                {
                                                    case "id":
                                                        questionId = chartReader.Value;
                                                        break;
                                                    case "selected":
                                                        qSel = Boolean.Parse(chartReader.Value);
                                                        break;
                                                    case "weighted-sum":
                                                        questWeightedSum = Double.Parse(chartReader.Value);
                                                        break;
                                                    case "prior-probability":
                                                        questPriorProbability = Double.Parse(chartReader.Value);
                                                        break;
                                                    case "probability-truthful":
                                                        questProbabilityTruthful = Double.Parse(chartReader.Value);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            Question q = new Question(questionId);
                                            q.Selected = qSel;
                                            q.WeightedSum = questWeightedSum;
                                            q.PriorProbability = questPriorProbability;
                                            q.ProbabilityTruthful = questProbabilityTruthful;
                                            chart.AddQuestion(q);

                                            break;
                                        case "channel":
                                            XmlReader channelReader = chartReader.ReadSubtree();
                                            channelReader.Read();
                                            string channelId = "-1";
                                            for (int i = 0; i < channelReader.AttributeCount; i++)
                                            {
                                                channelReader.MoveToAttribute(i);
                                                switch (channelReader.LocalName)
                                                {
                                                    case "id":
                                                        channelId = channelReader.Value;
                                                        break;
                                                    case "control-mean-zscore":
                                                        Double.Parse(channelReader.Value);
                                                        break;
                                                    case "mean-zscore-diff":
                                                        Double.Parse(channelReader.Value);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            // The channel is created from its id alone; scores,
                                            // relevant mean z-scores and comment are filled in
                                            // below.
                                            Channel ch = new Channel(channelId);

                                            while (channelReader.Read())
                                            {
                                                if (channelReader.NodeType == XmlNodeType.Element)
                                                {
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "scores":
                                                            XmlReader scoresReader = channelReader.ReadSubtree();

                                                            while (scoresReader.Read())
                                                            {
                                                                if (scoresReader.LocalName == "score")
                                                                {
                                                                    String scoreQuestionId = "";
                                                                    Int32 scoreMeasurement = 0;
                                                                    Int32 scoreRawMeasurement = 0;
                                                                    Double scoreRelativeMeasurement = 0;
                                                                    Double scoreValue = 0;
                                                                    Double scoreZScore = 0;
                                                                    Double scoreRatio = 0;
                                                                    Int32 scoreStartTime = 0;
                                                                    Int32 scoreEndTime = 0;
                                                                    // Starts false, so a score without an ignored
                                                                    // attribute is loaded as not ignored.
                                                                    Boolean isIgnored = false;

                                                                    for (int i = 0; i < scoresReader.AttributeCount; i++)
                                                                    {
                                                                        scoresReader.MoveToAttribute(i);
                                                                        switch (scoresReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                scoreQuestionId = scoresReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                scoreMeasurement = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                scoreRawMeasurement = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                scoreRelativeMeasurement = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                scoreValue = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                scoreZScore = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                scoreRatio = Double.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                scoreStartTime = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                scoreEndTime = Int32.Parse(scoresReader.Value);
                                                                                break;
                                                                            case "ignored":
                                                                                isIgnored = Boolean.Parse(scoresReader.Value);
                                                                                break;
                                                                            default:
                                                                                break;
                                                                        }
                                                                    }

                                                                    // The lookup runs in chart, so a score's question id
                                                                    // must name a question inside the same chart
                                                                    // element.
                                                                    Score s = new Score(ch, chart.GetQuestion(scoreQuestionId), scoreValue);
                                                                    s.Measurement = scoreMeasurement;
                                                                    s.RawMeasurement = scoreRawMeasurement;
                                                                    s.RelativeMeasurement = scoreRelativeMeasurement;
                                                                    s.ZScore = scoreZScore;
                                                                    s.Ratio = scoreRatio;
                                                                    s.StartTime = scoreStartTime;
                                                                    s.EndTime = scoreEndTime;
                                                                    // The flag goes in through SetIsIgnored; Serialize
                                                                    // writes it back from IsIgnored as True or False.
                                                                    s.SetIsIgnored(isIgnored);

                                                                    ch.AddScore(s);
                                                                }
                                                            }
                                                            break;
                                                        case "relevantmeanzscores":
                                                            XmlReader relevantAvgZScoresReader = channelReader.ReadSubtree();

                                                            while (relevantAvgZScoresReader.Read())
                                                            {
                                                                if (relevantAvgZScoresReader.LocalName == "score")
                                                                {
                                                                    String scoreQuestionId = "";
                                                                    Int32 scoreMeasurement = 0;
                                                                    Int32 scoreRawMeasurement = 0;
                                                                    Double scoreRelativeMeasurement = 0;
                                                                    Double scoreValue = 0;
                                                                    Double scoreZScore = 0;
                                                                    Double scoreRatio = 0;
                                                                    Int32 scoreStartTime = 0;
                                                                    Int32 scoreEndTime = 0;

                                                                    for (int i = 0; i < relevantAvgZScoresReader.AttributeCount; i++)
                                                                    {
                                                                        relevantAvgZScoresReader.MoveToAttribute(i);
                                                                        switch (relevantAvgZScoresReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                scoreQuestionId = relevantAvgZScoresReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                scoreMeasurement = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                scoreRawMeasurement = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                scoreRelativeMeasurement = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                scoreValue = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                scoreZScore = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                scoreRatio = Double.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                scoreStartTime = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                scoreEndTime = Int32.Parse(relevantAvgZScoresReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    // Built from the same attributes as a chart score,
                                                                    // without ignored and without count, and added
                                                                    // directly to RelevantMeanZScores.
                                                                    Score s = new Score(ch, chart.GetQuestion(scoreQuestionId), scoreValue);
                                                                    s.Measurement = scoreMeasurement;
                                                                    s.RawMeasurement = scoreRawMeasurement;
                                                                    s.RelativeMeasurement = scoreRelativeMeasurement;
                                                                    s.ZScore = scoreZScore;
                                                                    s.Ratio = scoreRatio;
                                                                    s.StartTime = scoreStartTime;
                                                                    s.EndTime = scoreEndTime;
                                                                    ch.RelevantMeanZScores.Add(s);
                                                                }
                                                            }
                                                            break;
                                                        case "comment":
                                                            ch.Comments = channelReader.ReadString();
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }

                                            chart.AddChannel(ch);

                                            break;
                                    }
                                }
                            }
                            // Charts are added to po in the order their elements appear in the
                            // document.
                            po.AddChart(chart);
                            break;
                    }
                }
            }
            // Loading ends with IsDirty cleared, whatever the setters above left it as. If no
            // probabilityscore element was read, po is null and this line throws.
            po.IsDirty = false;
            return po;
        }

        /// <summary>
        /// Writes the score as an indented UTF-8 document: the root attributes, a version element,
        /// the totals element, then one chart element per chart. In each container, questions are
        /// appended before channels so Deserialize can resolve score question ids. Channels whose
        /// Model is null are left out.
        /// </summary>
        protected override void Serialize(ProbabilityScore obj, Stream stream)
        {
            string xsi = @"http://www.w3.org/2001/XMLSchema-instance";
            string ns = @"http://www.vendor.example/cps/probabilityscore";

            // The whole tree is built in memory and written by a single Save at the end. If an
            // exception occurs while building, nothing reaches the stream.
            XmlDocument xmlDoc = new XmlDocument();

            XmlNamespaceManager manager = new XmlNamespaceManager(xmlDoc.NameTable);
            manager.AddNamespace(String.Empty, ns);
            manager.AddNamespace("xsi", xsi);

            // root element
            XmlElement root = xmlDoc.CreateElement("probabilityscore", ns);

            // Every element is created in namespace ns, so all of them are written unprefixed
            // under the default namespace declared on the root. Deserialize matches by LocalName
            // alone.
            XmlAttribute attr = null;
            // Added as a plain attribute so the xsi prefix is declared on the root; its value is
            // the standard XML Schema instance namespace.
            attr = xmlDoc.CreateAttribute("xmlns:xsi");
            attr.Value = xsi;
            root.Attributes.Append(attr);
            attr = xmlDoc.CreateAttribute("created");
            // RoundtripKind writes ISO 8601 text that keeps the DateTime's kind, such as a
            // trailing Z for UTC or an offset for local time. DateTime.TryParse reads this form
            // back.
            attr.Value = XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attr);
            attr = xmlDoc.CreateAttribute("modified");
            attr.Value = XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attr);
            attr = xmlDoc.CreateAttribute("combinedprobabilitytruthful");
            // Doubles are written with the current culture's ToString, the same culture that
            // Deserialize's TryParse and Parse calls use.
            attr.Value = obj.CombinedProbabilityTruthful.ToString();
            root.Attributes.Append(attr);
            attr = xmlDoc.CreateAttribute("priorprobability");
            attr.Value = obj.PriorProbability.ToString();
            root.Attributes.Append(attr);

            XmlElement version = null;
            version = xmlDoc.CreateElement("version", ns);
            // The literal 6.0 is the value Deserialize checks. Anything below 6.0 is refused
            // there, so this must stay at or above it.
            version.AppendChild(xmlDoc.CreateTextNode("6.0"));
            root.AppendChild(version);

            XmlElement totals = xmlDoc.CreateElement("totals", ns);
            // 26 Feb 2014 totals ID is now constant.
            totals.SetAttribute("id", "totals");
            // The totals element gets control-count from ControlQuestionsCount but no selected
            // attribute. On reading, selected therefore stays false for the totals chart.
            totals.SetAttribute("control-count", obj.TotalsChart.ControlQuestionsCount.ToString());
            // All questions are appended before any channel. Deserialize relies on this, because
            // each score looks up a question that must already be in the chart.
            foreach (Question q in obj.TotalsChart.Questions)
            {
                XmlElement question = xmlDoc.CreateElement("question", ns);
                question.SetAttribute("id", q.Id);
                question.SetAttribute("selected", q.Selected.ToString());
                question.SetAttribute("weighted-sum", q.WeightedSum.ToString());
                question.SetAttribute("prior-probability", q.PriorProbability.ToString());
                question.SetAttribute("probability-truthful", q.ProbabilityTruthful.ToString());

                totals.AppendChild(question);
            }

            foreach (Channel ch in obj.TotalsChart.Channels)
            {
                // Channels without a Model are skipped entirely, so neither they nor their scores
                // survive a save and reload.
                if (ch.Model != null)
                {
                    XmlElement channel = xmlDoc.CreateElement("channel", ns);
                    channel.SetAttribute("id", ch.Id);
                    channel.SetAttribute("control-mean-zscore", ch.ControlMeanZScore.ToString());
                    channel.SetAttribute("mean-zscore-diff", ch.MeanZScoreDiff.ToString());
                    channel.SetAttribute("control-count", ch.ControlQuestionsCount.ToString());
                    // A null or empty comment produces no element. The comment is placed before
                    // scores, which Deserialize accepts because it handles channel children by
                    // name in any order.
                    if (ch.Comments != null && ch.Comments != String.Empty)
                    {
                        XmlElement comments = xmlDoc.CreateElement("comment", ns);
                        comments.AppendChild(xmlDoc.CreateTextNode(ch.Comments));
                        channel.AppendChild(comments);
                    }

                    XmlElement scores = xmlDoc.CreateElement("scores", ns);
                    // Main scores are enumerated by index through ScoresCount and GetScore. Each
                    // score's Question must be non-null, since its Id is written.
                    for (int i = 0; i < ch.ScoresCount; i++)
                    {
                        Score s = ch.GetScore(i);
                        XmlElement score = xmlDoc.CreateElement("score", ns);
                        score.SetAttribute("question", s.Question.Id);
                        score.SetAttribute("measurement", s.Measurement.ToString());
                        score.SetAttribute("rawmeasurement", s.RawMeasurement.ToString());
                        score.SetAttribute("relativemeasurement", s.RelativeMeasurement.ToString());
                        score.SetAttribute("value", s.Value.ToString());
                        score.SetAttribute("zscore", s.ZScore.ToString());
                        score.SetAttribute("ratio", s.Ratio.ToString());
                        score.SetAttribute("start", s.StartTime.ToString());
                        score.SetAttribute("end", s.EndTime.ToString());

                        scores.AppendChild(score);
                    }
                    channel.AppendChild(scores);

                    // Totals channels write their relevant mean z-scores with a count attribute,
                    // which Deserialize reads back into Score.Count. The container element is
                    // written even when the list is empty.
                    XmlElement relevantmeanzscores = xmlDoc.CreateElement("relevantmeanzscores", ns);
                    for (int i = 0; i < ch.RelevantMeanZScores.Count; i++)
                    {
                        Score s = ch.RelevantMeanZScores[i];
                        XmlElement score = xmlDoc.CreateElement("score", ns);
                        score.SetAttribute("question", s.Question.Id);
                        score.SetAttribute("measurement", s.Measurement.ToString());
                        score.SetAttribute("rawmeasurement", s.RawMeasurement.ToString());
                        score.SetAttribute("relativemeasurement", s.RelativeMeasurement.ToString());
                        score.SetAttribute("value", s.Value.ToString());
                        score.SetAttribute("zscore", s.ZScore.ToString());
                        score.SetAttribute("ratio", s.Ratio.ToString());
                        score.SetAttribute("start", s.StartTime.ToString());
                        score.SetAttribute("end", s.EndTime.ToString());
                        score.SetAttribute("count", s.Count.ToString());

                        relevantmeanzscores.AppendChild(score);
                    }
                    channel.AppendChild(relevantmeanzscores);

                    totals.AppendChild(channel);
                }
            }
            root.AppendChild(totals);

            // One chart element per chart, in the order obj.Charts yields them. Here ch is a
            // Chart, and ch2 below is one of its channels.
            foreach (Chart ch in obj.Charts)
            {
                XmlElement chart = xmlDoc.CreateElement("chart", ns);

                chart.SetAttribute("id", ch.Id);
                chart.SetAttribute("selected", ch.Selected.ToString());

                foreach (Question q in ch.Questions)
                {
                    XmlElement question = xmlDoc.CreateElement("question", ns);
                    question.SetAttribute("id", q.Id);
                    question.SetAttribute("selected", q.Selected.ToString());
                    question.SetAttribute("weighted-sum", q.WeightedSum.ToString());
                    question.SetAttribute("prior-probability", q.PriorProbability.ToString());
                    question.SetAttribute("probability-truthful", q.ProbabilityTruthful.ToString());

                    chart.AppendChild(question);
                }

                // Chart channels get an id and the two z-score statistics but no control-count,
                // unlike totals channels.
                foreach (Channel ch2 in ch.Channels)
                {
                    if (ch2.Model != null)
                    {
                        XmlElement channel = xmlDoc.CreateElement("channel", ns);
                        channel.SetAttribute("id", ch2.Id);
                        channel.SetAttribute("control-mean-zscore", ch2.ControlMeanZScore.ToString());
                        channel.SetAttribute("mean-zscore-diff", ch2.MeanZScoreDiff.ToString());
                        if (ch2.Comments != null && ch2.Comments != String.Empty)
                        {
                            XmlElement comments = xmlDoc.CreateElement("comment", ns);
                            comments.AppendChild(xmlDoc.CreateTextNode(ch2.Comments));
                            channel.AppendChild(comments);
                        }

                        XmlElement scores = xmlDoc.CreateElement("scores", ns);
                        for (int i = 0; i < ch2.ScoresCount; i++)
                        {
                            Score s = ch2.GetScore(i);
                            XmlElement score = xmlDoc.CreateElement("score", ns);
                            score.SetAttribute("question", s.Question.Id);
                            score.SetAttribute("measurement", s.Measurement.ToString());
                            score.SetAttribute("rawmeasurement", s.RawMeasurement.ToString());
                            score.SetAttribute("relativemeasurement", s.RelativeMeasurement.ToString());
                            score.SetAttribute("value", s.Value.ToString());
                            score.SetAttribute("zscore", s.ZScore.ToString());
                            score.SetAttribute("ratio", s.Ratio.ToString());
                            score.SetAttribute("start", s.StartTime.ToString());
                            score.SetAttribute("end", s.EndTime.ToString());
                            // Only chart scores record ignored. bool.ToString gives True or False,
                            // which Boolean.Parse reads back.
                            score.SetAttribute("ignored", s.IsIgnored.ToString());

                            scores.AppendChild(score);
                        }
                        channel.AppendChild(scores);

                        // Chart relevant mean z-scores have no count attribute, matching the chart
                        // branch of Deserialize.
                        XmlElement relevantmeanzscores = xmlDoc.CreateElement("relevantmeanzscores", ns);
                        for (int i = 0; i < ch2.RelevantMeanZScores.Count; i++)
                        {
                            Score s = ch2.RelevantMeanZScores[i];
                            XmlElement score = xmlDoc.CreateElement("score", ns);
                            score.SetAttribute("question", s.Question.Id);
                            score.SetAttribute("measurement", s.Measurement.ToString());
                            score.SetAttribute("rawmeasurement", s.RawMeasurement.ToString());
                            score.SetAttribute("relativemeasurement", s.RelativeMeasurement.ToString());
                            score.SetAttribute("value", s.Value.ToString());
                            score.SetAttribute("zscore", s.ZScore.ToString());
                            score.SetAttribute("ratio", s.Ratio.ToString());
                            score.SetAttribute("start", s.StartTime.ToString());
                            score.SetAttribute("end", s.EndTime.ToString());

                            relevantmeanzscores.AppendChild(score);
                        }
                        channel.AppendChild(relevantmeanzscores);

                        chart.AppendChild(channel);
                    }
                }

                root.AppendChild(chart);
            }
            // The root becomes the document element only after all its children are attached.
            xmlDoc.AppendChild(root);

            // With Indent on, the root element starts on its own line after the declaration. After
            // CRLF is turned into LF, that is the layout CanDeserialize's header check expects.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            // Output goes to the caller's stream with these settings: UTF-8 and indented.
            XmlWriter writer = XmlWriter.Create(stream, settings);
            xmlDoc.Save(writer);
        }

        /// <summary>
        /// Returns a fixed folder name that contains a space; callers receive it verbatim.
        /// </summary>
        public override string GetSerializationDirectoryName()
        {
            return "probability scores";
        }

        /// <summary>
        /// Returns the extension without a leading dot.
        /// </summary>
        public override string GetFileExtension()
        {
            return "cps";
        }
    }
}
