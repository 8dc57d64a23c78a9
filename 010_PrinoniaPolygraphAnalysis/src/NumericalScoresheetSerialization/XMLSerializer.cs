/*
 * Reads and writes numerical scoresheets as XML whose root is numericalscoresheet. CanDeserialize
 * sniffs the root name from the raw bytes. Deserialize can validate against
 * schemas/numericalscoresheet.xsd and walks the element stream with nested ReadSubtree readers,
 * building a NumericalScore from its charts, each chart's questions and channels, and each
 * channel's main score list and relevant mean z-score list. Serialize builds an XmlDocument of the
 * same shape with version 6.0 and writes it as indented UTF-8. Within a chart, questions must be
 * read before channels, because every score looks up its question on that chart by id; Serialize
 * writes them in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace Prinonia.Polygraph.Analysis.NumericalScoresheetSerialization
{
    public class XMLSerializer : Serializer<NumericalScore>
    {
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Returns false for null or empty input, and the catch turns any exception from the string
        /// slicing below into false as well.
        /// </summary>
        public override bool CanDeserialize(byte[] evidence)
        {
            if (evidence == null || evidence.Length == 0)
                return false;

            try
            {
                string sample = System.Text.Encoding.UTF8.GetString(evidence);
                if (sample.Length < 2)
                    return false;

                sample = sample.Replace("\r\n", "\n");
                string rootName = null;

                // Only this exact UTF-8 declaration followed by a newline, after CRLF folding, is
                // removed; any other first line leaves "?xml" as the name, which gives false.
                if (sample.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                {
                    sample = sample.Substring(sample.IndexOf('\n') + 1); // Strip the XML declaration, if there is one
                    rootName = sample.Substring(1, sample.IndexOf(' ') - 1);
                }
                else
                {
                    // Example: "<numericalscoresheet xmlns=...>" has its first space at index 20,
                    // so Substring(1, 19) yields "numericalscoresheet"; with no space anywhere,
                    // Substring gets a negative length, throws, and the catch returns false.
                    rootName = sample.Substring(1, sample.IndexOf(' ') - 1);
                }

                // The comparison ignores case.
                return string.Compare("numericalscoresheet", rootName, ignoreCase: true) == 0;
            }
            catch
            {
                return false;
            }
        }

        protected override NumericalScore Deserialize(Stream inputStream, System.Text.Encoding encoding)
        {
            // Schema paths are joined to CommonWorkingDirectoryPath by plain concatenation, so the
            // leading directory separator supplies the separator.
            var schemaPaths = new[] { System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "numericalscoresheet.xsd") };

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // Validate only switches schema checking on or off; the schema below is loaded and
            // added either way.
            settings.ValidationType = Validate ? ValidationType.Schema : ValidationType.None;

            foreach (string schemaPath in schemaPaths)
            {
                // The schema file is opened on every call, so a missing file throws out of
                // Deserialize whether or not validation is on.
                FileStream fs = new FileStream(CommonWorkingDirectoryPath + schemaPath, FileMode.Open, FileAccess.Read);
                XmlSchema schema = XmlSchema.Read(fs, null);
                fs.Close();
                settings.Schemas.Add(schema);
            }

            // Elements are matched on LocalName only, so the namespace Serialize writes does not
            // affect dispatch.
            XmlReader reader = XmlReader.Create(inputStream, settings);

            NumericalScore numericalScore = null;

            //read the xml
            while (reader.Read())
            {
                // Only start tags are dispatched; end tags, text and other node types fall
                // through.
                if (reader.NodeType == XmlNodeType.Element) //found begin tag
                {
                    switch (reader.LocalName)
                    {
                        case "numericalscoresheet":
                            
                            // The root start tag is the first element, so numericalScore exists
                            // before the name, metadata and chart cases dereference it.
                            numericalScore = ScoringManager.Manager.CreateNumericalScore(SerializerKind.CPSpro2010, this.FilePath);

                            //read attibutes
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string attribName = reader.LocalName;

                                switch (attribName)
                                {
                                    case "final-call":
                                        // Parsing ignores case and also accepts a numeric string,
                                        // e.g. "ndi" gives NDI and "3" gives NSR; an unknown name
                                        // throws ArgumentException and ends the load.
                                        numericalScore.FinalCall = (NSFinalCall)Enum.Parse(typeof(NSFinalCall), reader.Value, true);
                                        break;
                                    case "created":
                                        DateTime dtCreated = DateTime.Now;
                                        // When the text does not parse, TryParse leaves
                                        // DateTime.MinValue in dtCreated, and that is what
                                        // SetCreated receives; modified below behaves the same
                                        // way.
                                        DateTime.TryParse(reader.Value, out dtCreated);
                                        numericalScore.SetCreated(dtCreated);
                                        break;
                                    case "modified":
                                        DateTime dtModified = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out dtModified);
                                        numericalScore.SetModified(dtModified);
                                        break;

                                }
                            }

                            break;
                        case "version":
                            // ReadString returns the text, e.g. "6.0", which parses to 6 and
                            // passes; a value below 6, or text that fails to parse and so yields
                            // 0, aborts the load.
                            var version = reader.ReadString();
                            double numericalScoreVersion = -1;
                            double.TryParse(version, out numericalScoreVersion);
                            if (numericalScoreVersion < 6)
                            {
                                throw new Exception("Numerical scoresheet version is incompatible with this version");
                            }
                            break;
                        case "name":
                            // ReadString returns the element's text content, so an empty name
                            // element gives an empty string.
                            numericalScore.Name = reader.ReadString();
                            break;
                        case "metadata":
                            // Each metadata element adds one entry, in document order.
                            numericalScore.Metadata.Add(reader.ReadString());
                            break;
                        case "chart":

                            //create a separate reader for the chart data
                            XmlReader chartReader = reader.ReadSubtree();
                            // The first Read on a new subtree reader moves it onto the chart start
                            // tag itself, which is needed before the chart's attributes can be
                            // read.
                            chartReader.Read();

                            string chartID = string.Empty;
                            bool chartSelected = false;

                            //loop through chart data
                            for (int i = 0; i < chartReader.AttributeCount; i++)
                            {
                                chartReader.MoveToAttribute(i);
                                string chartAttribName = chartReader.LocalName;

                                switch (chartAttribName)
                                {
                                    case "id":
                                        chartID = chartReader.Value;
                                        break;
                                    case "selected":
                                        // bool.Parse accepts "True" or "False" in any case, which
                                        // matches what Serialize writes through bool.ToString; any
                                        // other text throws FormatException.
                                        chartSelected = bool.Parse(chartReader.Value);
                                        break;
                                }
                            }

                            //create the chart and set the attribs
                            Chart chart = new Chart(chartID);
                            // Without id or selected attributes the chart gets an empty id and
                            // stays unselected; the chart is added to the sheet only after its
                            // whole subtree has been read.
                            chart.Selected = chartSelected;

                            //loop through the children of the chart
                            while (chartReader.Read())
                            {
                                if (chartReader.NodeType == XmlNodeType.Element) //found begin tag
                                {
                                    switch (chartReader.LocalName)
                                    {
                                        case "question":                                            
                                            // Defaults when an attribute is absent: id "-1", not
                                            // selected, and 0 for the weighted sum and both
                                            // probabilities.
                                            string questionID = "-1";
                                            bool questionSelected = false;
                                            double sum = 0;
                                            double priorProbability = 0;
                                            double probabilityTruthful = 0;

                                            //read question level attributes
                                            for (int i = 0; i < chartReader.AttributeCount; i++)
                                            {
                                                chartReader.MoveToAttribute(i);
                                                string questionAttribName = chartReader.LocalName;

                                                switch (questionAttribName)
                                                {
                                                    case "id":
                                                        questionID = chartReader.Value;
                                                        break;
                                                    case "selected":
                                                        questionSelected = bool.Parse(chartReader.Value);
                                                        break;
                                                    case "weighted-sum":
                                                        // double.Parse here and ToString in Serialize both
                                                        // use the current culture, so a file reads back as
                                                        // written only under the same decimal separator;
                                                        // non-numeric text throws FormatException.
                                                        sum = double.Parse(chartReader.Value);
                                                        break;
                                                    case "prior-probability":
                                                        priorProbability = double.Parse(chartReader.Value);
                                                        break;
                                                    case "probability-truthful":
                                                        probabilityTruthful = double.Parse(chartReader.Value);
                                                        break;
                                                }
                                            }

                                            // Questions join the chart as they are read; scores
                                            // inside later channel elements find them through
                                            // chart.GetQuestion, so a question element must come
                                            // before any channel that refers to it.
                                            Question q = new Question(questionID);
                                            q.Selected = questionSelected;
                                            q.WeightedSum = sum;
                                            q.PriorProbability = priorProbability;
                                            q.ProbabilityTruthful = probabilityTruthful;

                                            //add the question to the chart
                                            chart.AddQuestion(q);
                                            
                                            break;
                                        case "channel":

                                            //create a separate reader for the channel
                                            XmlReader channelReader = chartReader.ReadSubtree();
                                            // Puts the channel subtree onto the channel start tag
                                            // so that its attributes can be read.
                                            channelReader.Read();

                                            // A channel without an id attribute gets "-1".
                                            string channelID = "-1";


                                            for (int i = 0; i < channelReader.AttributeCount; i++)
                                            {
                                                channelReader.MoveToAttribute(i);
                                                string channelAttribName = channelReader.LocalName;

                                                switch (channelAttribName)
                                                {
                                                    case "id":
                                                        channelID = channelReader.Value;
                                                        break;
                                                    case "control-mean-zscore":
                                                        double.Parse(channelReader.Value);
                                                        break;
                                                    case "mean-zscore-diff":
                                                        double.Parse(channelReader.Value);
                                                        break;
                                                }
                                            }

                                            // The channel is created once its id is known and is
                                            // added to the chart only after its whole subtree has
                                            // been processed, so it arrives with all of its
                                            // scores.
                                            Channel channel = new Channel(channelID);

                                            // Handles scores, relevantmeanzscores and comment
                                            // children of the channel; any other element is
                                            // ignored.
                                            while (channelReader.Read())
                                            {
                                                if (channelReader.NodeType == XmlNodeType.Element) //found begin tag
                                                {
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "scores":
                                                           
                                                            // A subtree limited to this scores element, so the
                                                            // score elements under relevantmeanzscores are not
                                                            // collected into the main list.
                                                            XmlReader scoreReader = channelReader.ReadSubtree();

                                                            while (scoreReader.Read())
                                                            {
                                                                if (scoreReader.LocalName == "score")
                                                                {                                                                  
                                                                    // Defaults are an empty question id and zeros;
                                                                    // measurement, rawmeasurement, start and end use
                                                                    // int.Parse, so a value such as "1.5" there throws
                                                                    // FormatException.
                                                                    string question = "";
                                                                    int measurement = 0;
                                                                    int rawMeasurement = 0;
                                                                    double relmeasurement = 0;
                                                                    double value = 0;
                                                                    double zscore = 0;
                                                                    double ratio = 0;
                                                                    int start = 0;
                                                                    int end = 0;

                                                                    for (int i = 0; i < scoreReader.AttributeCount; i++)
                                                                    {
                                                                        scoreReader.MoveToAttribute(i);
                                                                        switch (scoreReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                question = scoreReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                measurement = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                rawMeasurement = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                relmeasurement = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                value = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                zscore = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                ratio = double.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                start = int.Parse(scoreReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                end = int.Parse(scoreReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    // The question is resolved by id on the current
                                                                    // chart; the score is built from channel, question
                                                                    // and value, the remaining fields are copied, and
                                                                    // AddScore appends it to the channel's main list.
                                                                    Score score = new Score(channel, chart.GetQuestion(question), value);
                                                                    score.Measurement = measurement;
                                                                    score.RawMeasurement = rawMeasurement;
                                                                    score.RelativeMeasurement = relmeasurement;
                                                                    score.ZScore = zscore;
                                                                    score.Ratio = ratio;
                                                                    score.StartTime = start;
                                                                    score.EndTime = end;

                                                                    channel.AddScore(score);
                                                                }
                                                                
                                                            }                                                            

                                                            break;


                                                        case "relevantmeanzscores":

                                                            // Scoped to the relevantmeanzscores element; its
                                                            // scores go straight into the channel's
                                                            // RelevantMeanZScores list, not through AddScore.
                                                            XmlReader relevantMeanZScoreReader = channelReader.ReadSubtree();

                                                            //we're going to do the same thing for channel.scores but place this in a diff collection
                                                            //keep this in a sep while loop we need to loop each property of this node differently
                                                            while (relevantMeanZScoreReader.Read())
                                                            {
                                                                if (relevantMeanZScoreReader.LocalName == "score")
                                                                {
                                                                    string question = "";
                                                                    int measurement = 0;
                                                                    int rawMeasurement = 0;
                                                                    double relmeasurement = 0;
                                                                    double value = 0;
                                                                    double zscore = 0;
                                                                    double ratio = 0;
                                                                    int start = 0;
                                                                    int end = 0;

                                                                    for (int i = 0; i < relevantMeanZScoreReader.AttributeCount; i++)
                                                                    {
                                                                        relevantMeanZScoreReader.MoveToAttribute(i);
                                                                        switch (relevantMeanZScoreReader.LocalName)
                                                                        {
                                                                            case "question":
                                                                                question = relevantMeanZScoreReader.Value;
                                                                                break;
                                                                            case "measurement":
                                                                                measurement = int.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "rawmeasurement":
                                                                                rawMeasurement = int.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "relativemeasurement":
                                                                                relmeasurement = double.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "value":
                                                                                value = double.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "zscore":
                                                                                zscore = double.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "ratio":
                                                                                ratio = double.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "start":
                                                                                start = int.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                            case "end":
                                                                                end = int.Parse(relevantMeanZScoreReader.Value);
                                                                                break;
                                                                        }
                                                                    }

                                                                    // Built the same way as a main-list score, including
                                                                    // the question lookup on this chart.
                                                                    Score score = new Score(channel,chart.GetQuestion(question),value);
                                                                    score.Measurement = measurement;
                                                                    score.RawMeasurement = rawMeasurement;
                                                                    score.RelativeMeasurement = relmeasurement;
                                                                    score.ZScore = zscore;
                                                                    score.Ratio = ratio;
                                                                    score.StartTime = start;
                                                                    score.EndTime = end;

                                                                    //add to the channel
                                                                    channel.RelevantMeanZScores.Add(score);
                                                                }

                                                            }                                                           

                                                            break;
                                                        case "comment":
                                                            // The comment text replaces whatever comment the
                                                            // channel held.
                                                            channel.Comments = channelReader.ReadString();
                                                            break;
                                                    }
                                                }
                                            }

                                            //add channel to chart
                                            chart.AddChannel(channel);

                                            break;
                                        default:
                                                break;
                                    }
                                }
                            }

                            //add chart to the numscoresheet
                            numericalScore.AddChart(chart);

                            break;
                      
                        default:
                            break;
                    }
                }
            }
            
            // The sheet has just been filled from the file, so its dirty flag is cleared.
            numericalScore.IsDirty = false;

            return numericalScore;
        }

        /// <summary>
        /// Builds the document in memory in the order Deserialize needs: root attributes, name,
        /// version, metadata, then for each chart its questions before its channels, and writes it
        /// once at the end.
        /// </summary>
        protected override void Serialize(NumericalScore obj, Stream stream)
        {
            var xsi = "http://www.w3.org/2001/XMLSchema-instance";
            var xns = "http://schemas.example/cps/numericalscoresheet";

            XmlDocument scoreDoc = new XmlDocument();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(scoreDoc.NameTable);

            nsMgr.AddNamespace(string.Empty, xns);
            nsMgr.AddNamespace("xsi", xsi);

            // version 6
            // root node 
            XmlElement root = scoreDoc.CreateElement("numericalscoresheet", xns);

            //root node attribs
            XmlAttribute attrib = null;

            // The xsi namespace is declared through a literal xmlns:xsi attribute on the root.
            attrib = scoreDoc.CreateAttribute("xmlns:xsi");
            attrib.Value = xsi;
            root.Attributes.Append(attrib);

            attrib = scoreDoc.CreateAttribute("final-call");
            // The final call is written by its enum name, e.g. NDI, which Enum.Parse reads back.
            attrib.Value = Enum.GetName(typeof(NSFinalCall), obj.FinalCall);
            root.Attributes.Append(attrib);

            attrib = scoreDoc.CreateAttribute("created");
            // RoundtripKind keeps the DateTime kind: UTC values get a trailing Z and local values
            // their offset, and DateTime.TryParse reads either form on load.
            attrib.Value = XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            attrib = scoreDoc.CreateAttribute("modified");
            attrib.Value = XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            //version is a child node of the root node
            XmlElement childElement = null;

            childElement = scoreDoc.CreateElement("name", xns);
            childElement.AppendChild(scoreDoc.CreateTextNode(obj.Name));
            root.AppendChild(childElement);

            // "6.0" meets the requirement in Deserialize that the version is at least 6.
            childElement = scoreDoc.CreateElement("version", xns);
            childElement.AppendChild(scoreDoc.CreateTextNode("6.0"));
            root.AppendChild(childElement);


            //metadata loop
            foreach (string meta in obj.Metadata)
            {
                childElement = scoreDoc.CreateElement("metadata", xns);
                // Each metadata entry is trimmed on write, so leading or trailing whitespace does
                // not survive a save and reload.
                childElement.AppendChild(scoreDoc.CreateTextNode(meta.Trim()));
                root.AppendChild(childElement);
            }


            //chart section
            foreach (Chart c in obj.Charts)
            {
                XmlElement chartNode = scoreDoc.CreateElement("chart", xns);
                chartNode.SetAttribute("id", c.Id);
                // bool.ToString writes "True" or "False", which bool.Parse reads back.
                chartNode.SetAttribute("selected", c.Selected.ToString());

                //child nodes of chart - there are two of these
                // - question
                // - channel

                //question loop
                foreach (Question lQuestion in c.Questions)
                {
                    // Every question of the chart is written, whatever its type, with numbers
                    // formatted in the current culture.
                    XmlElement questionNode = scoreDoc.CreateElement("question", xns);
                    questionNode.SetAttribute("id", lQuestion.Id);
                    questionNode.SetAttribute("selected", lQuestion.Selected.ToString());
                    questionNode.SetAttribute("weighted-sum", lQuestion.WeightedSum.ToString());
                    questionNode.SetAttribute("prior-probability", lQuestion.PriorProbability.ToString());
                    questionNode.SetAttribute("probability-truthful", lQuestion.ProbabilityTruthful.ToString());

                    chartNode.AppendChild(questionNode);
                }

                //channel loop
                foreach (Channel chanItem in c.Channels)
                {
                    // this channel does not have any evidence and does not serialize anything
                    if (chanItem.Model == null)
                        continue;

                    XmlElement chanNode = scoreDoc.CreateElement("channel", xns);
                    chanNode.SetAttribute("id", chanItem.Id);
                    chanNode.SetAttribute("control-mean-zscore", chanItem.ControlMeanZScore.ToString());
                    chanNode.SetAttribute("mean-zscore-diff", chanItem.MeanZScoreDiff.ToString());

                    //channel comment
                    if (chanItem.Comments != null && chanItem.Comments != string.Empty)
                    {
                        XmlElement chanCommentNode = scoreDoc.CreateElement("comment", xns);
                        chanCommentNode.AppendChild(scoreDoc.CreateTextNode(chanItem.Comments));
                        chanNode.AppendChild(chanCommentNode);
                    }

                    // The scores container is always written, even for a channel with no scores,
                    // so the reader finds an empty list, not a missing one.
                    XmlElement chanScoresNode = scoreDoc.CreateElement("scores", xns); 

                    //loop through the channels score
                    for (int i = 0; i < chanItem.ScoresCount; i++)
                    {
                        Score score = chanItem.GetScore(i);
                        XmlElement scoreNode = scoreDoc.CreateElement("score", xns);
                        // The score names its question by id; on load that id is resolved against
                        // this same chart's questions, so score.Question is expected to be one of
                        // them.
                        scoreNode.SetAttribute("question", score.Question.Id);
                        scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                        scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                        scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                        scoreNode.SetAttribute("value", score.Value.ToString());
                        scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                        scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                        scoreNode.SetAttribute("start", score.StartTime.ToString());
                        scoreNode.SetAttribute("end", score.EndTime.ToString());
                        chanScoresNode.AppendChild(scoreNode);
                    }
                    chanNode.AppendChild(chanScoresNode);

                    XmlElement chanRelevantmeanzsScoresNode = scoreDoc.CreateElement("relevantmeanzscores", xns);
                      
                    //loop through the channels relevantmeanzsscore
                    for (int i = 0; i < chanItem.RelevantMeanZScores.Count; i++)
                    {
                        Score score = chanItem.RelevantMeanZScores[i];
                        XmlElement scoreNode = scoreDoc.CreateElement("score", xns);
                        scoreNode.SetAttribute("question", score.Question.Id);
                        scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                        scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                        scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                        scoreNode.SetAttribute("value", score.Value.ToString());
                        scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                        scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                        scoreNode.SetAttribute("start", score.StartTime.ToString());
                        scoreNode.SetAttribute("end", score.EndTime.ToString());
                        chanRelevantmeanzsScoresNode.AppendChild(scoreNode);
                    }
                    chanNode.AppendChild(chanRelevantmeanzsScoresNode);

                    chartNode.AppendChild(chanNode);
                }

                //add chart to root
                root.AppendChild(chartNode);
            }

            //add root child to doc
            scoreDoc.AppendChild(root);


            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Output is indented UTF-8.
            settings.Encoding = System.Text.Encoding.UTF8;

            XmlWriter writer = XmlWriter.Create(stream, settings);
            scoreDoc.Save(writer);
        }

        public override string GetSerializationDirectoryName()
        {
            // Files are placed under "scoring" with the cps extension, the same extension the ESS
            // serializer returns, so the root-name check in CanDeserialize is what separates the
            // two formats.
            return "scoring";
        }

        public override string GetFileExtension()
        {
            return "cps";
        }
    }
}
