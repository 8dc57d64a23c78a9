/*
 * Reads and writes OSS score documents as XML with an ossscore root element. CanDeserialize sniffs
 * the first element name from a byte prefix. Deserialize makes one XmlReader pass that builds an
 * OssScore and, for each chart element, a Chart with its questions and channels. Each channel
 * holds scores and relevant mean z-scores that point back to questions by id. Serialize builds the
 * same tree with XmlDocument, writing version 6.0 and each chart's questions before its channels,
 * which is the minimum version and the order Deserialize relies on.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Prinonia.Polygraph.Analysis.OssScoreSerialization
{
    /// <summary>
    /// Deserializes and serializes OSS score XML (*.cps) files
    /// </summary>
    public class XMLSerializer : Serializer<OssScore>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serialization">Inherited from abstract base class</param>
        /// <param name="config">Inherited from abstract base class</param>
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Determines whether or not this deserializer can properly deserialize the provided evidence
        /// </summary>
        /// <param name="evidence">First few bytes of the file in question</param>
        /// <returns>True if deserializer can understand the evidence</returns>
        public override bool CanDeserialize(byte[] evidence)
        {
            if (evidence == null || evidence.Length == 0)
            {
                // fail fast
                return false;
            }

            // file should start with some sort of tag, so get rid of that first if it exists.
            try
            {
                // Only the start of the decoded prefix is inspected. A multi-byte character cut
                // off at the end of the buffer becomes a replacement character and does not affect
                // the result.
                string line = Encoding.UTF8.GetString(evidence);
                if (line.Length < 2)
                {
                    // easier to do these checks here in the event that the string is less than 2 chars long.
                    return false;
                }

                // Normalising CRLF to LF lets the declaration check below test a single form.
                line = line.Replace("\r\n", "\n");

                string xmlTag = null;

                // Only this exact declaration, with double quotes and lowercase utf-8, is cut off
                // here. Any other declaration falls to the else branch. There the name is taken
                // from the declaration itself, "?xml", which fails the comparison.
                if (line.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                {
                    // if decl found, then cut it off.
                    xmlTag = line.Substring(line.IndexOf('\n') + 1);
                    // The name runs from after '<' to the first space, so "<ossscore created=..."
                    // gives "ossscore". Serialize always puts attributes on the root, so a space
                    // follows the name in its files. If no space follows, IndexOf returns -1. The
                    // negative length then throws, and the catch below returns false.
                    xmlTag = xmlTag.Substring(1, xmlTag.IndexOf(' ') - 1);
                }
                else
                {
                    // if there's no decl, then start reading
                    xmlTag = line.Substring(1, line.IndexOf(' ') - 1);
                }

                return String.Compare("ossscore", xmlTag, true) == 0; // case insensitive
            }
            catch
            {
                // Any exception from the substring arithmetic on a short or unusual prefix is
                // treated as "not this format" rather than passed on.
                return false;
            }
        }

        /// <inheritdoc/>
        protected override OssScore Deserialize(Stream inputStream, Encoding encoding)
        {
            // The entry starts with a directory separator and is later appended directly to
            // CommonWorkingDirectoryPath. The schema is therefore looked up at that path plus
            // separator, schemas and ossscore.xsd.
            var schemaNames = new string[] { System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "ossscore.xsd") };
            var settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;

            // Schema validation is switched on only when Validate is set. The schema files in the
            // loop below are still opened and read in either case, so a missing file throws even
            // with validation off.
            settings.ValidationType = (Validate) ? ValidationType.Schema : ValidationType.None;

            foreach (var schemaName in schemaNames)
            {
                // The stream is closed right after XmlSchema.Read; the schema object stays in the
                // settings.
                FileStream fs = new FileStream(CommonWorkingDirectoryPath + schemaName, FileMode.Open, FileAccess.Read);
                XmlSchema schema = XmlSchema.Read(fs, null);
                fs.Close();
                settings.Schemas.Add(schema);
            }

            // A single forward pass in which each element name decides what is built. Chart and
            // channel elements are read through ReadSubtree, so each inner loop stops at the end
            // of its own element.
            XmlReader reader = XmlReader.Create(inputStream, settings);

            OssScore score = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "ossscore":
                            // The root creates the score. Every later chart calls score.AddChart,
                            // so charts rely on this element being seen first, and its position as
                            // the root ensures that.
                            score = ScoringManager.Manager.CreateOssScore(SerializerKind.CPSpro2010, FilePath);

                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);

                                switch (reader.LocalName)
                                {
                                    case "created":
                                        // TryParse overwrites its out value even when it fails. An
                                        // unreadable date therefore becomes DateTime.MinValue, and
                                        // an unreadable total or observation count becomes 0, not
                                        // the initial values shown.
                                        DateTime created = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out created);
                                        score.SetCreated(created);
                                        break;
                                    case "modified":
                                        DateTime modified = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out modified);
                                        score.SetModified(modified);
                                        break;
                                    case "total":
                                        int total = 0;
                                        int.TryParse(reader.Value, out total);
                                        score.Total = total;
                                        break;
                                    case "numberofobservations":
                                        int observations = 0;
                                        int.TryParse(reader.Value, out observations);
                                        score.NumberOfObservations = observations;
                                        break;
                                }
                            }

                            break;
                        case "version":
                            // ReadString returns the element's text. Text that does not parse
                            // leaves verNumber at 0 and so fails the check below, just as "5.2"
                            // would, while "6.0", as written by Serialize, passes.
                            string verString = reader.ReadString();
                            double verNumber = -1;
                            double.TryParse(verString, out verNumber);
                            if (verNumber < 6)
                                throw new Exception("Numerical scoresheet version is incompatible with this version");
                            break;
                        case "chart":
                            // chartReader sees only this chart element. Its first Read positions
                            // it on the chart element itself so the id and selected attributes can
                            // be taken.
                            var chartReader = reader.ReadSubtree();
                            chartReader.Read();
                            string chartId = string.Empty;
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
                                        // Boolean.Parse accepts True or False in any letter case,
                                        // which matches the bool.ToString output written by
                                        // Serialize. Any other text, such as 1 or yes, throws and
                                        // ends the load.
                                        chartSelected = Boolean.Parse(chartReader.Value);
                                        break;
                                }
                            }

                            var chart = new Chart(chartId);
                            chart.Selected = chartSelected;

                            while (chartReader.Read())
                            {
                                if (chartReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (chartReader.LocalName)
                                    {
                                        case "question":
                                            // Absent attributes keep these defaults: an id of
                                            // "-1", not selected, and zero for the three
                                            // probabilities.
                                            string questionId = "-1";
                                            bool questionSelected = false;
                                            double weightedSum = 0;
                                            double priorProbability = 0;
                                            double probabilityTruthful = 0;

                                            for (int i = 0; i < chartReader.AttributeCount; i++)
                                            {
                                                chartReader.MoveToAttribute(i);
                                                switch (chartReader.LocalName)
                                                {
                                                    case "id":
                                                        questionId = chartReader.Value;
                                                        break;
                                                    case "selected":
                                                        questionSelected = Boolean.Parse(chartReader.Value);
                                                        break;
                                                    case "weighted-sum":
                                                        // Parsing here and the ToString calls in Serialize
                                                        // both follow the current culture. Files only read
                                                        // back correctly when both sides use the same
                                                        // decimal separator.
                                                        weightedSum = Double.Parse(chartReader.Value);
                                                        break;
                                                    case "prior-probability":
                                                        priorProbability = Double.Parse(chartReader.Value);
                                                        break;
                                                    case "probability-truthful":
                                                        probabilityTruthful = Double.Parse(chartReader.Value);
                                                        break;
                                                }
                                            }

                                            var question = new Question(questionId);
                                            question.Selected = questionSelected;
                                            question.WeightedSum = weightedSum;
                                            question.PriorProbability = priorProbability;
                                            question.ProbabilityTruthful = probabilityTruthful;

                                            // Questions must be in place before the chart's
                                            // channel elements are read, because every score below
                                            // looks its question up by id in this chart.
                                            chart.AddQuestion(question);

                                            break;
                                        case "channel":
                                            // The channel gets its own subtree, read like the
                                            // chart: the first Read reaches the element and its
                                            // attributes, and the loop then walks its children.
                                            var channelReader = chartReader.ReadSubtree();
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
                                                        double.Parse(channelReader.Value);
                                                        break;
                                                    case "mean-zscore-diff":
                                                        double.Parse(channelReader.Value);
                                                        break;
                                                }
                                            }

                                            // A channel element without an id produces a channel
                                            // named "-1".
                                            var channel = new Channel(channelId);

                                            while (channelReader.Read())
                                            {
                                                if (channelReader.NodeType == XmlNodeType.Element)
                                                {
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "scores":
                                                            var scoreReader = channelReader.ReadSubtree();
                                                            // Each element named score inside the scores element
                                                            // becomes one Score. The attribute loop fills
                                                            // whichever fields are present, and any absent field
                                                            // stays 0 or 0.0.
                                                            while (scoreReader.Read())
                                                            {
                                                                if (scoreReader.LocalName == "score")
                                                                {
                                                                    string questionName = "";
                                                                    int rawMeasurement = 0,
                                                                        actualMeasurement = 0,
                                                                        startTime = 0,
                                                                        endTime = 0;
                                                                    double relativeMeasurement = 0.0,
                                                                        normalizedValue = 0.0,
                                                                        zscore = 0.0,
                                                                        ratio = 0.0;

                                                                    for (int i = 0; i < scoreReader.AttributeCount; i++)
                                                                    {
                                                                        scoreReader.MoveToAttribute(i);
                                                                        switch (scoreReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                questionName = scoreReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                actualMeasurement = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                rawMeasurement = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                relativeMeasurement = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                normalizedValue = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                zscore = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                ratio = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                startTime = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                endTime = int.Parse(scoreReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    // The question is found by the id in the score's
                                                                    // question attribute. This relies on a question with
                                                                    // that id having been added to this chart earlier.
                                                                    // The value attribute becomes the score's main
                                                                    // value, and the remaining fields are set
                                                                    // afterwards.
                                                                    var newScore = new Score(channel, chart.GetQuestion(questionName), normalizedValue);
                                                                    newScore.Measurement = actualMeasurement;
                                                                    newScore.RawMeasurement = rawMeasurement;
                                                                    newScore.RelativeMeasurement = relativeMeasurement;
                                                                    newScore.ZScore = zscore;
                                                                    newScore.Ratio = ratio;
                                                                    newScore.StartTime = startTime;
                                                                    newScore.EndTime = endTime;

                                                                    channel.AddScore(newScore);
                                                                }
                                                            }
                                                            break;
                                                        case "relevantmeanzscores":
                                                            // Same score layout and attribute handling as the
                                                            // scores element, but the results go into
                                                            // RelevantMeanZScores instead of the channel's score
                                                            // list.
                                                            var rmzReader = channelReader.ReadSubtree();
                                                            while (rmzReader.Read())
                                                            {
                                                                if (rmzReader.LocalName == "score")
                                                                {
                                                                    string questionName = "";
                                                                    int rawMeasurement = 0,
                                                                        actualMeasurement = 0,
                                                                        startTime = 0,
                                                                        endTime = 0;
                                                                    double relativeMeasurement = 0.0,
                                                                        normalizedValue = 0.0,
                                                                        zscore = 0.0,
                                                                        ratio = 0.0;

                                                                    for (int i = 0; i < rmzReader.AttributeCount; i++)
                                                                    {
                                                                        rmzReader.MoveToAttribute(i);
                                                                        switch (rmzReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                questionName = rmzReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                actualMeasurement = int.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                rawMeasurement = int.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                relativeMeasurement = double.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                normalizedValue = double.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                zscore = double.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                ratio = double.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                startTime = int.Parse(rmzReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                endTime = int.Parse(rmzReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    var newScore = new Score(channel, chart.GetQuestion(questionName), normalizedValue);
                                                                    newScore.Measurement = actualMeasurement;
                                                                    newScore.RawMeasurement = rawMeasurement;
                                                                    newScore.RelativeMeasurement = relativeMeasurement;
                                                                    newScore.ZScore = zscore;
                                                                    newScore.Ratio = ratio;
                                                                    newScore.StartTime = startTime;
                                                                    newScore.EndTime = endTime;

                                                                    channel.RelevantMeanZScores.Add(newScore);
                                                                }
                                                            }
                                                            break;
                                                        case "comment":
                                                            // Serialize writes a comment element only for a
                                                            // non-empty comment. When the element is absent,
                                                            // Comments keeps whatever value the new Channel
                                                            // starts with.
                                                            channel.Comments = channelReader.ReadString();
                                                            break;
                                                    }
                                                }
                                            }

                                            // The channel is attached only after its subtree is
                                            // used up, so all of its scores and relevant mean
                                            // z-scores are already in it.
                                            chart.AddChannel(channel);

                                            break;
                                    }
                                }
                            }

                            // Reached after chartReader has consumed the whole chart element. The
                            // outer reader then goes on with the elements that follow it.
                            score.AddChart(chart);
                            break;
                    }
                }
            }

            // Cleared only after every chart has been added, so a score that has just been loaded
            // starts out as unchanged.
            score.IsDirty = false;

            return score;
        }

        /// <inheritdoc/>
        protected override void Serialize(OssScore obj, Stream stream)
        {
            string xsi = @"http://www.w3.org/2001/XMLSchema-instance";
            // Every element below is created in this namespace. Registering it as the default
            // namespace lets the tree be written without prefixes.
            string xsd = @"http://www.cps-vendor.example/cps/ossscore";

            XmlDocument xmlDoc = new XmlDocument();
            var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace(String.Empty, xsd);
            nsManager.AddNamespace("xsi", xsi);

            // Creating the root in the namespace makes XmlDocument emit the matching xmlns
            // declaration on it when saving.
            XmlElement root = xmlDoc.CreateElement("ossscore", xsd);

            XmlAttribute attrib = null;
            // Adding xmlns:xsi as an ordinary attribute declares the xsi prefix on the root.
            attrib = xmlDoc.CreateAttribute("xmlns:xsi");
            attrib.Value = xsi;
            root.Attributes.Append(attrib);

            // Deserialize reads created, modified, total and numberofobservations from the root,
            // but not decision.
            attrib = xmlDoc.CreateAttribute("decision");
            attrib.Value = obj.Decision;
            root.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("created");
            // RoundtripKind keeps the DateTimeKind in the text. For example, a UTC value gets a
            // trailing Z, and a local value gets its offset.
            attrib.Value = XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("modified");
            attrib.Value = XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("numberofobservations");
            attrib.Value = obj.NumberOfObservations.ToString();
            root.Attributes.Append(attrib);

            attrib = xmlDoc.CreateAttribute("total");
            attrib.Value = obj.Total.ToString();
            root.Attributes.Append(attrib);

            XmlElement version = null;
            version = xmlDoc.CreateElement("version", xsd);
            // Writes 6.0, which meets the minimum of 6 that Deserialize enforces.
            version.AppendChild(xmlDoc.CreateTextNode("6.0"));
            root.AppendChild(version);

            foreach (var chart in obj.Charts)
            {
                XmlElement chartEl = xmlDoc.CreateElement("chart", xsd);
                chartEl.SetAttribute("id", chart.Id);
                // bool.ToString yields True or False, which Boolean.Parse in Deserialize reads
                // back.
                chartEl.SetAttribute("selected", chart.Selected.ToString());

                // All questions of a chart are written before any of its channels. Deserialize
                // needs this order to resolve each score's question id.
                foreach (var question in chart.Questions)
                {
                    XmlElement questionEl = xmlDoc.CreateElement("question", xsd);
                    questionEl.SetAttribute("id", question.Id);
                    questionEl.SetAttribute("selected", question.Selected.ToString());
                    questionEl.SetAttribute("weighted-sum", question.WeightedSum.ToString());
                    questionEl.SetAttribute("prior-probability", question.PriorProbability.ToString());
                    questionEl.SetAttribute("probability-truthful", question.ProbabilityTruthful.ToString());
                    chartEl.AppendChild(questionEl);
                }

                foreach (var channel in chart.Channels)
                {
                    // Only channels with a Model are written. Others are left out of the file, so
                    // a reloaded score lacks them.
                    if (channel.Model != null)
                    {
                        XmlElement channelEl = xmlDoc.CreateElement("channel", xsd);
                        channelEl.SetAttribute("id", channel.Id);
                        channelEl.SetAttribute("control-mean-zscore", channel.ControlMeanZScore.ToString());
                        channelEl.SetAttribute("mean-zscore-diff", channel.MeanZScoreDiff.ToString());

                        // A null or empty comment produces no comment element at all.
                        if (channel.Comments != null && channel.Comments != string.Empty)
                        {
                            var comment = xmlDoc.CreateElement("comment", xsd);
                            comment.AppendChild(xmlDoc.CreateTextNode(channel.Comments));
                            channelEl.AppendChild(comment);
                        }

                        XmlElement scoresElement = xmlDoc.CreateElement("scores", xsd);
                        // Each score is written with its question's id, which Deserialize uses to
                        // find the question again within the same chart.
                        for (int j = 0; j < channel.ScoresCount; j++)
                        {
                            Score score = channel.GetScore(j);
                            XmlElement scoreEl = xmlDoc.CreateElement("score", xsd);
                            scoreEl.SetAttribute("question", score.Question.Id);
                            scoreEl.SetAttribute("measurement", score.Measurement.ToString());
                            scoreEl.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                            scoreEl.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                            scoreEl.SetAttribute("value", score.Value.ToString());
                            scoreEl.SetAttribute("zscore", score.ZScore.ToString());
                            scoreEl.SetAttribute("ratio", score.Ratio.ToString());
                            scoreEl.SetAttribute("start", score.StartTime.ToString());
                            scoreEl.SetAttribute("end", score.EndTime.ToString());
                            scoresElement.AppendChild(scoreEl);
                        }
                        channelEl.AppendChild(scoresElement);

                        // This element is written even when the list is empty, leaving an element
                        // with no children.
                        XmlElement relevantMeanZScoresElement = xmlDoc.CreateElement("relevantmeanzscores", xsd);
                        for (int j = 0; j < channel.RelevantMeanZScores.Count; j++)
                        {
                            Score score = channel.RelevantMeanZScores[j];
                            XmlElement scoreEl = xmlDoc.CreateElement("score", xsd);
                            scoreEl.SetAttribute("question", score.Question.Id);
                            scoreEl.SetAttribute("measurement", score.Measurement.ToString());
                            scoreEl.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                            scoreEl.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                            scoreEl.SetAttribute("value", score.Value.ToString());
                            scoreEl.SetAttribute("zscore", score.ZScore.ToString());
                            scoreEl.SetAttribute("ratio", score.Ratio.ToString());
                            scoreEl.SetAttribute("start", score.StartTime.ToString());
                            scoreEl.SetAttribute("end", score.EndTime.ToString());
                            relevantMeanZScoresElement.AppendChild(scoreEl);
                        }
                        channelEl.AppendChild(relevantMeanZScoresElement);

                        chartEl.AppendChild(channelEl);
                    }
                }

                root.AppendChild(chartEl);
            }
            xmlDoc.AppendChild(root);

            // The document is written as indented UTF-8 to the caller's stream.
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = System.Text.Encoding.UTF8;
            var writer = XmlWriter.Create(stream, settings);
            xmlDoc.Save(writer);
        }

        /// <inheritdoc/>
        public override string GetSerializationDirectoryName()
        {
            return "oss scores";
        }

        /// <inheritdoc/>
        public override string GetFileExtension()
        {
            return "cps";
        }
    }
}
