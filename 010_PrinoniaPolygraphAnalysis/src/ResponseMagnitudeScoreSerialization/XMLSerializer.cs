/*
 * Reads and writes a response magnitude scoresheet as XML. The document has a root element
 * carrying created and modified timestamps, a version element, one totals chart, and any number of
 * chart elements; each chart holds questions and channels, and each channel's score lists refer
 * back to those questions by id. CanDeserialize looks at raw bytes for the root element name
 * without parsing them. Deserialize walks the document once with a forward-only XmlReader and
 * nested subtree readers to rebuild the object graph. Serialize builds an XmlDocument in the same
 * element order and writes it as indented UTF-8, and the two directions share attribute names, so
 * a change to one side needs the matching change on the other.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Prinonia.Polygraph.Analysis.ResponseMagnitudeScoreSerialization
{
    /// <summary>
    /// XML format for ResponseMagnitudeScore on top of the generic Serializer base. The base
    /// supplies the Validate, FilePath and CommonWorkingDirectoryPath members used below, and this
    /// class overrides its detection, reading, writing and naming members. Deserialize needs the
    /// root element to come before the totals and chart elements, because the root is what creates
    /// the scoresheet the others fill in.
    /// </summary>
    public class XMLSerializer : Serializer<ResponseMagnitudeScore>
    {
        /// <summary>
        /// Keeps no fields of its own; both arguments go straight to the base constructor.
        /// </summary>
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config)
            : base(serialization, config) { }

        /// <summary>
        /// Decides from the leading bytes alone whether the content looks like this format. It
        /// reads the name of the first element and compares it with "responsemagnitude", ignoring
        /// case. It never throws: null or empty input, too-short text and any failure while slicing
        /// the string all give false. Example: "&lt;?xml version=\"1.0\"
        /// encoding=\"utf-8\"?&gt;\r\n&lt;responsemagnitude xmlns=..." becomes "\n"-separated, the
        /// declaration line is dropped, "responsemagnitude" is cut out between '&lt;' and the first
        /// space, and the result is true.
        /// </summary>
        public override bool CanDeserialize(byte[] evidence)
        {
            // Null and zero-length arrays are rejected before any decoding is attempted.
            if (evidence == null || evidence.Length == 0)
            {
                return false;
            }

            try
            {
                // The bytes are always decoded as UTF-8, whatever encoding a declaration inside
                // names. Encoding.UTF8 replaces invalid sequences with replacement characters
                // instead of throwing, so the check goes on with that text.
                var xmlString = Encoding.UTF8.GetString(evidence);
                // At least two characters are needed because the name is sliced from index 1, just
                // after the opening '<'.
                if (xmlString.Length < 2)
                {
                    return false;
                }
                // Indented output can put "\r\n" after the declaration depending on the writer's
                // newline setting. Normalizing the line breaks lets the '\n'-terminated prefix
                // below match either style.
                xmlString = xmlString.Replace("\r\n", "\n");
                string elementName = null;
                // Only this exact declaration is recognized and skipped: double quotes, version
                // 1.0 and lowercase "utf-8", followed by a newline. Any other prolog falls to the
                // else branch, which then slices the declaration's own first token. Example:
                // "<?xml version='1.0'?>\n<responsemagnitude ..." yields "?xml" there, and the
                // method returns false.
                if (xmlString.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                {
                    // Keeps everything after the first newline, which is the one ending the
                    // declaration, so the root element now starts at index 0.
                    elementName = xmlString.Substring(xmlString.IndexOf('\n') + 1);
                    // Takes the text between '<' and the first space. For "<responsemagnitude
                    // created=..." this gives "responsemagnitude". If no space remains, IndexOf
                    // returns -1, the length becomes -2, Substring throws, and the catch turns
                    // that into false.
                    elementName = elementName.Substring(1, elementName.IndexOf(' ') - 1);
                }
                else
                {
                    // Same slicing for text that starts directly with the element, assuming its
                    // '<' is at index 0. Leading whitespace or a comment before the root shifts
                    // the slice, so the name will not match.
                    elementName = xmlString.Substring(1, xmlString.IndexOf(' ') - 1);
                }

                // Case is ignored, so "ResponseMagnitude" also matches. A prefixed name such as
                // "rm:responsemagnitude" would not match, because the slice keeps the prefix.
                return string.Compare("responsemagnitude", elementName, ignoreCase: true) == 0;
            }
            catch
            {
                // Exceptions from decoding or slicing become a negative answer instead of reaching
                // the caller.
                return false;
            }
        }

        /// <summary>
        /// Rebuilds a ResponseMagnitudeScore in one streaming pass. The outer loop reacts to four
        /// element names. The root creates the scoresheet and sets its timestamps, version guards
        /// compatibility, totals fills the totals chart, and each chart element adds a new chart.
        /// The totals and chart branches hand their element to a subtree reader and read it to the
        /// end, so their descendants never reach the outer switch. Malformed numbers, booleans or
        /// XML, and schema violations when validating, end the load with an exception instead of a
        /// partial result.
        /// </summary>
        protected override ResponseMagnitudeScore Deserialize(Stream inputStream, Encoding encoding)
        {
            // The single schema path starts with a directory separator because it is appended to
            // CommonWorkingDirectoryPath by plain string concatenation. With "/work" as the
            // working path on Unix, this gives "/work/schemas/responsemagnitude.xsd".
            var schemaFilenames = new string[] {
                System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "responsemagnitude.xsd")
            };

            // Comments and insignificant whitespace are dropped, so the element checks and subtree
            // readers below see only meaningful nodes.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // Schema validation is switched on only when the base's Validate flag is set;
            // otherwise the reader only checks that the XML is well formed.
            settings.ValidationType = Validate ? ValidationType.Schema : ValidationType.None;
            // The schemas are loaded into the settings on every call, even with validation off, so
            // the .xsd file must exist and be a valid schema or the call fails before the input is
            // touched. XmlSchema.Read with a null handler throws on schema errors instead of
            // reporting them.
            foreach (string schemaFilename in schemaFilenames)
            {
                FileStream stream = new FileStream(CommonWorkingDirectoryPath + schemaFilename, FileMode.Open, FileAccess.Read);
                XmlSchema schema = XmlSchema.Read(stream, null);
                // Closed right after reading, so the schema file handle is released before the
                // document itself is parsed.
                stream.Close();
                settings.Schemas.Add(schema);
            }

            // With ValidationType.Schema and no validation handler set, a document that breaks the
            // schema raises an exception from Read. An empty input stream throws an XmlException
            // on the first Read because it has no root element.
            XmlReader reader = XmlReader.Create(inputStream, settings);
            // Stays null until the responsemagnitude element is met. The totals and chart branches
            // write into it, so the root element must come before them, as it does in the files
            // Serialize writes.
            ResponseMagnitudeScore scoresheet = null;

            try
            {
                // Elements are dispatched on LocalName, so namespace prefixes do not affect
                // matching. Elements with other names are passed over, but their children are
                // still visited by this loop.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string elementName = reader.LocalName;

                        switch (elementName)
                        {
                            case "responsemagnitude":
                                {
                                    // Each root element gets a fresh scoresheet from the scoring
                                    // manager, tied to the base's FilePath. Attributes other than
                                    // created and modified are ignored.
                                    scoresheet = ScoringManager.Manager.CreateResponseMagnitudesScoresheet(SerializerKind.CPSpro2010, base.FilePath);
                                    // Read attributes
                                    for (var i = 0; i < reader.AttributeCount; i++)
                                    {
                                        // MoveToAttribute leaves the reader on an attribute node.
                                        // The next outer Read moves on from the owning element, so
                                        // no MoveToElement call is needed before the loop
                                        // continues.
                                        reader.MoveToAttribute(i);
                                        switch (reader.LocalName)
                                        {
                                            case "created":
                                                // DateTime.TryParse always assigns its out argument,
                                                // so the DateTime.Now start value is overwritten:
                                                // text that cannot be parsed yields
                                                // DateTime.MinValue, and that is what SetCreated
                                                // receives. The round-trip text Serialize writes
                                                // parses, but a UTC value ending in "Z" comes back
                                                // converted to local time.
                                                DateTime created_dt = DateTime.Now;
                                                DateTime.TryParse(reader.Value, out created_dt);
                                                scoresheet.SetCreated(created_dt);
                                                break;
                                            case "modified":
                                                // Same parsing rules as created, applied to the
                                                // last-modified time and passed to SetModified.
                                                DateTime modified_dt = DateTime.Now;
                                                DateTime.TryParse(reader.Value, out modified_dt);
                                                scoresheet.SetModified(modified_dt);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                }
                            case "version":
                                {
                                    // ReadString returns the element's text content, which is
                                    // "6.0" in files written by Serialize.
                                    var versionString = reader.ReadString();
                                    double version = -1;
                                    // double.TryParse sets version to 0 when the text is not a
                                    // number, overwriting the -1 start value. Missing or
                                    // non-numeric versions therefore also fail the check below.
                                    // Parsing follows the current culture.
                                    double.TryParse(versionString, out version);
                                    // Any version below 6 aborts the whole load: "6.0" and "7"
                                    // pass, while "5.9" and an empty element throw.
                                    if (version < 6)
                                    {
                                        throw new Exception("Numerical scoresheet version is incompatible with this version");
                                    }
                                    break;
                                }
                            case "totals":
                                {
                                    // The subtree reader covers only this totals element and
                                    // starts before it, so one Read puts it on the totals element
                                    // itself, where its attributes can be read. Reading the
                                    // subtree to its end also moves the main reader past totals.
                                    XmlReader totalsChartSubTree = reader.ReadSubtree();
                                    totalsChartSubTree.Read();

                                    for (var i = 0; i < totalsChartSubTree.AttributeCount; i++)
                                    {
                                        totalsChartSubTree.MoveToAttribute(i);
                                        switch (totalsChartSubTree.LocalName)
                                        {
                                            case "id":
                                                string totalsChartId = totalsChartSubTree.Value;
                                                break;
                                            case "selected":
                                                Boolean totalsChartSelected = Boolean.Parse(totalsChartSubTree.Value);
                                                break;
                                        }
                                    }

                                    // The totals chart is created with the parameterless Chart
                                    // constructor and stored on the scoresheet before any content
                                    // is read. The local is then read back from that property, and
                                    // every question and channel below is added through it.
                                    scoresheet.TotalsChart = new Chart();
                                    Chart totalsChart = scoresheet.TotalsChart;
                                    // Within totals, question and channel children are handled. A
                                    // question's attributes are read straight from this reader,
                                    // while each channel gets its own nested subtree so its
                                    // scores, relevant mean z-scores and comment are not taken for
                                    // totals-level elements.
                                    while (totalsChartSubTree.Read())
                                    {
                                        if (totalsChartSubTree.NodeType == XmlNodeType.Element)
                                        {
                                            elementName = totalsChartSubTree.LocalName;
                                            switch (elementName)
                                            {
                                                case "question":
                                                    {
                                                        // Defaults for attributes the element leaves out: id
                                                        // "-1", unselected, zero sums and probabilities, and
                                                        // a count of zero.
                                                        string id = "-1";
                                                        bool selected = false;
                                                        double weightedSum = 0;
                                                        double priorProbability = 0;
                                                        double probabilityTruthful = 0;
                                                        int count = 0;

                                                        for (var i = 0; i < totalsChartSubTree.AttributeCount; i++)
                                                        {
                                                            totalsChartSubTree.MoveToAttribute(i);
                                                            switch (totalsChartSubTree.LocalName)
                                                            {
                                                                case "id":
                                                                    id = totalsChartSubTree.Value;
                                                                    break;
                                                                case "selected":
                                                                    // Boolean.Parse accepts "True" or "False" in any
                                                                    // letter case, which matches bool.ToString as used
                                                                    // by Serialize. Any other text throws, as do
                                                                    // malformed numbers in the Double.Parse and
                                                                    // int.Parse calls beside it, and this aborts the
                                                                    // load.
                                                                    selected = Boolean.Parse(totalsChartSubTree.Value);
                                                                    break;
                                                                case "weighted-sum":
                                                                    weightedSum = Double.Parse(totalsChartSubTree.Value);
                                                                    break;
                                                                case "prior-probability":
                                                                    priorProbability = Double.Parse(totalsChartSubTree.Value);
                                                                    break;
                                                                case "probability-truthful":
                                                                    probabilityTruthful = Double.Parse(totalsChartSubTree.Value);
                                                                    break;
                                                                case "count":
                                                                    // Count is written only for totals questions, so
                                                                    // only this branch reads it. A non-integer such as
                                                                    // "2.5" throws.
                                                                    count = int.Parse(totalsChartSubTree.Value);
                                                                    break;
                                                            }
                                                        }

                                                        // Serialize writes questions before channels, so by
                                                        // the time any score element is read, the question
                                                        // it names by id is already in the chart.
                                                        Question question = new Question(id);
                                                        question.Selected = selected;
                                                        question.WeightedSum = weightedSum;
                                                        question.PriorProbability = priorProbability;
                                                        question.ProbabilityTruthful = probabilityTruthful;
                                                        question.Count = count;
                                                        totalsChart.AddQuestion(question);
                                                        break;
                                                    }
                                                case "channel":
                                                    {
                                                        // Each channel is read through its own nested
                                                        // subtree, positioned on the channel element by one
                                                        // Read so that its id can be taken before the
                                                        // Channel is constructed.
                                                        XmlReader channelSubTree = totalsChartSubTree.ReadSubtree();
                                                        channelSubTree.Read();

                                                        string channelId = "-1";

                                                        for (var i = 0; i < channelSubTree.AttributeCount; i++)
                                                        {
                                                            channelSubTree.MoveToAttribute(i);
                                                            switch (channelSubTree.LocalName)
                                                            {
                                                                case "id":
                                                                    channelId = channelSubTree.Value;
                                                                    break;
                                                                case "control-mean-zscore":
                                                                    double controlMeanZScore = Double.Parse(channelSubTree.Value);
                                                                    break;
                                                                case "mean-zscore-diff":
                                                                    double meanZScoreDifference = Double.Parse(channelSubTree.Value);
                                                                    break;
                                                            }
                                                        }

                                                        // Created after the attribute loop because the
                                                        // constructor needs the id. "-1" is used when the
                                                        // element has no id attribute.
                                                        Channel channel = new Channel(channelId);

                                                        // A channel's children are scores,
                                                        // relevantmeanzscores and comment, handled in
                                                        // whatever order they appear. Serialize writes
                                                        // comment first.
                                                        while (channelSubTree.Read())
                                                        {
                                                            if (channelSubTree.NodeType == XmlNodeType.Element)
                                                            {
                                                                elementName = channelSubTree.LocalName;
                                                                switch (elementName)
                                                                {
                                                                    case "scores":
                                                                        // Each scores wrapper is read through its own
                                                                        // subtree. The first node it yields is the scores
                                                                        // element itself, which the name test below passes
                                                                        // over.
                                                                        XmlReader scoresSubTree = channelSubTree.ReadSubtree();
                                                                        while (scoresSubTree.Read())
                                                                        {
                                                                            // A Score is built only for nodes named score. The
                                                                            // wrapper element and other names do not match this
                                                                            // test.
                                                                            if (scoresSubTree.LocalName == "score")
                                                                            {
                                                                                // Defaults for attributes a score element leaves
                                                                                // out. A missing question attribute leaves the id
                                                                                // empty, and that empty id is what GetQuestion
                                                                                // receives.
                                                                                string scoresQuestionId = "";
                                                                                int scoresMeasurement = 0;
                                                                                int scoresRawMeasurement = 0;
                                                                                double scoresRelativeMeasurement = 0;
                                                                                double scoresValue = 0;
                                                                                double scoresZScore = 0;
                                                                                double scoresRatio = 0;
                                                                                int scoresStartTime = 0;
                                                                                int scoresEndTime = 0;
                                                                                for (int i = 0; i < scoresSubTree.AttributeCount; ++i)
                                                                                {
                                                                                    scoresSubTree.MoveToAttribute(i);
                                                                                    switch (scoresSubTree.LocalName)
                                                                                    {
                                                                                        case "question":
                                                                                            scoresQuestionId = scoresSubTree.Value;
                                                                                            break;
                                                                                        case "measurement":
                                                                                            // measurement, rawmeasurement, start and end are
                                                                                            // parsed as integers, so a decimal value such as
                                                                                            // "1.5" in any of them throws during the load.
                                                                                            scoresMeasurement = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "rawmeasurement":
                                                                                            scoresRawMeasurement = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "relativemeasurement":
                                                                                            scoresRelativeMeasurement = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "value":
                                                                                            scoresValue = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "zscore":
                                                                                            scoresZScore = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "ratio":
                                                                                            scoresRatio = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "start":
                                                                                            scoresStartTime = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "end":
                                                                                            scoresEndTime = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                    }
                                                                                }
                                                                                // The question is looked up in the totals chart, so
                                                                                // totals scores must name totals questions. The
                                                                                // value goes through the constructor, and the other
                                                                                // fields are set afterwards.
                                                                                Score score = new Score(channel, totalsChart.GetQuestion(scoresQuestionId), scoresValue);
                                                                                score.Measurement = scoresMeasurement;
                                                                                score.RawMeasurement = scoresRawMeasurement;
                                                                                score.RelativeMeasurement = scoresRelativeMeasurement;
                                                                                score.ZScore = scoresZScore;
                                                                                score.Ratio = scoresRatio;
                                                                                score.StartTime = scoresStartTime;
                                                                                score.EndTime = scoresEndTime;
                                                                                // Scores in totals carry no ignore attribute, so
                                                                                // nothing is read or set for it here.
                                                                                channel.AddScore(score);
                                                                            }
                                                                        }
                                                                        break;
                                                                    case "relevantmeanzscores":
                                                                        // Same attribute layout as scores, but each Score
                                                                        // built here goes into the channel's
                                                                        // RelevantMeanZScores list instead of through
                                                                        // AddScore.
                                                                        XmlReader relevantMeanZScoresSubTree = channelSubTree.ReadSubtree();
                                                                        while (relevantMeanZScoresSubTree.Read())
                                                                        {
                                                                            if (relevantMeanZScoresSubTree.LocalName == "score")
                                                                            {
                                                                                string relevantMeanZScoresQuestionId = "";
                                                                                int relevantMeanZScoresMeasurement = 0;
                                                                                int relevantMeanZScoresRawMeasurement = 0;
                                                                                double relevantMeanZScoresRelativeMeasurement = 0;
                                                                                double relevantMeanZScoresValue = 0;
                                                                                double relevantMeanZScoresZScore = 0;
                                                                                double relevantMeanZScoresRatio = 0;
                                                                                int relevantMeanZScoresStartTime = 0;
                                                                                int relevantMeanZScoresEndTime = 0;
                                                                                for (int i = 0; i < relevantMeanZScoresSubTree.AttributeCount; ++i)
                                                                                {
                                                                                    relevantMeanZScoresSubTree.MoveToAttribute(i);
                                                                                    switch (relevantMeanZScoresSubTree.LocalName)
                                                                                    {
                                                                                        case "question":
                                                                                            relevantMeanZScoresQuestionId = relevantMeanZScoresSubTree.Value;
                                                                                            break;
                                                                                        case "measurement":
                                                                                            relevantMeanZScoresMeasurement = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "rawmeasurement":
                                                                                            relevantMeanZScoresRawMeasurement = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "relativemeasurement":
                                                                                            relevantMeanZScoresRelativeMeasurement = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "value":
                                                                                            relevantMeanZScoresValue = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "zscore":
                                                                                            relevantMeanZScoresZScore = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "ratio":
                                                                                            relevantMeanZScoresRatio = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "start":
                                                                                            relevantMeanZScoresStartTime = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "end":
                                                                                            relevantMeanZScoresEndTime = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                    }
                                                                                }
                                                                                Score score = new Score(channel, totalsChart.GetQuestion(relevantMeanZScoresQuestionId), relevantMeanZScoresValue);
                                                                                score.Measurement = relevantMeanZScoresMeasurement;
                                                                                score.RawMeasurement = relevantMeanZScoresRawMeasurement;
                                                                                score.RelativeMeasurement = relevantMeanZScoresRelativeMeasurement;
                                                                                score.ZScore = relevantMeanZScoresZScore;
                                                                                score.Ratio = relevantMeanZScoresRatio;
                                                                                score.StartTime = relevantMeanZScoresStartTime;
                                                                                score.EndTime = relevantMeanZScoresEndTime;
                                                                                // Added directly to the exposed list; scores in the
                                                                                // scores element go through AddScore instead.
                                                                                channel.RelevantMeanZScores.Add(score);
                                                                            }
                                                                        }
                                                                        break;
                                                                    case "comment":
                                                                        // ReadString takes the comment's text. Serialize
                                                                        // leaves the comment element out when the text is
                                                                        // null or empty, so in that case Comments keeps
                                                                        // whatever the Channel constructor set.
                                                                        channel.Comments = channelSubTree.ReadString();
                                                                        break;
                                                                }
                                                            }
                                                        }

                                                        // The channel is attached only after its subtree has
                                                        // been read in full, so the chart receives it with
                                                        // all its scores in place.
                                                        totalsChart.AddChannel(channel);
                                                        break;
                                                    }
                                            }

                                        }
                                    }
                                    break;
                                }
                            case "chart":
                                {
                                    // Same subtree pattern as totals, run once for each chart
                                    // element in the document.
                                    XmlReader chartSubTree = reader.ReadSubtree();
                                    chartSubTree.Read();

                                    // Unlike totals, a chart's id and selected attributes are
                                    // used. A missing id gives an empty string rather than "-1".
                                    string chartId = string.Empty;
                                    Boolean chartSelected = false;

                                    for (var i = 0; i < chartSubTree.AttributeCount; i++)
                                    {
                                        chartSubTree.MoveToAttribute(i);
                                        switch (chartSubTree.LocalName)
                                        {
                                            case "id":
                                                chartId = chartSubTree.Value;
                                                break;
                                            case "selected":
                                                chartSelected = Boolean.Parse(chartSubTree.Value);
                                                break;
                                        }
                                    }

                                    // Built after the attribute loop because the id goes into the
                                    // constructor. Selected is set straight afterwards.
                                    Chart chart = new Chart(chartId);
                                    chart.Selected = chartSelected;
                                    while (chartSubTree.Read())
                                    {
                                        if (chartSubTree.NodeType == XmlNodeType.Element)
                                        {
                                            elementName = chartSubTree.LocalName;
                                            switch (elementName)
                                            {
                                                case "question":
                                                    {
                                                        // Chart-level questions have no count attribute, so
                                                        // Count is left as the Question constructor sets it.
                                                        string id = "-1";
                                                        bool selected = false;
                                                        double weightedSum = 0;
                                                        double priorProbability = 0;
                                                        double probabilityTruthful = 0;

                                                        for (var i2 = 0; i2 < chartSubTree.AttributeCount; i2++)
                                                        {
                                                            chartSubTree.MoveToAttribute(i2);
                                                            switch (chartSubTree.LocalName)
                                                            {
                                                                case "id":
                                                                    id = chartSubTree.Value;
                                                                    break;
                                                                case "selected":
                                                                    selected = Boolean.Parse(chartSubTree.Value);
                                                                    break;
                                                                case "weighted-sum":
                                                                    weightedSum = Double.Parse(chartSubTree.Value);
                                                                    break;
                                                                case "prior-probability":
                                                                    priorProbability = Double.Parse(chartSubTree.Value);
                                                                    break;
                                                                case "probability-truthful":
                                                                    probabilityTruthful = Double.Parse(chartSubTree.Value);
                                                                    break;
                                                            }
                                                        }

                                                        Question question = new Question(id);
                                                        question.Selected = selected;
                                                        question.WeightedSum = weightedSum;
                                                        question.PriorProbability = priorProbability;
                                                        question.ProbabilityTruthful = probabilityTruthful;
                                                        chart.AddQuestion(question);
                                                        break;
                                                    }
                                                case "channel":
                                                    {
                                                        // Channel reading mirrors the totals branch, except
                                                        // that scores are looked up in this chart and scores
                                                        // carry an ignore flag.
                                                        XmlReader channelSubTree = chartSubTree.ReadSubtree();
                                                        channelSubTree.Read();

                                                        string channelId = "-1";

                                                        for (var i = 0; i < channelSubTree.AttributeCount; i++)
                                                        {
                                                            channelSubTree.MoveToAttribute(i);
                                                            switch (channelSubTree.LocalName)
                                                            {
                                                                case "id":
                                                                    channelId = channelSubTree.Value;
                                                                    break;
                                                                case "control-mean-zscore":
                                                                    double controlMeanZScore = Double.Parse(channelSubTree.Value);
                                                                    break;
                                                                case "mean-zscore-diff":
                                                                    double meanZScoreDifference = Double.Parse(channelSubTree.Value);
                                                                    break;
                                                            }
                                                        }

                                                        Channel channel = new Channel(channelId);

                                                        while (channelSubTree.Read())
                                                        {
                                                            if (channelSubTree.NodeType == XmlNodeType.Element)
                                                            {
                                                                elementName = channelSubTree.LocalName;
                                                                switch (elementName)
                                                                {
                                                                    case "scores":
                                                                        XmlReader scoresSubTree = channelSubTree.ReadSubtree();
                                                                        while (scoresSubTree.Read())
                                                                        {
                                                                            if (scoresSubTree.LocalName == "score")
                                                                            {
                                                                                string scoresQuestionId = "";
                                                                                int scoresMeasurement = 0;
                                                                                int scoresRawMeasurement = 0;
                                                                                double scoresRelativeMeasurement = 0;
                                                                                double scoresValue = 0;
                                                                                double scoresZScore = 0;
                                                                                double scoresRatio = 0;
                                                                                int scoresStartTime = 0;
                                                                                int scoresEndTime = 0;
                                                                                // The ignore flag defaults to false, so files
                                                                                // without the attribute load every score as not
                                                                                // ignored.
                                                                                bool scoresIgnore = false;
                                                                                for (int i = 0; i < scoresSubTree.AttributeCount; ++i)
                                                                                {
                                                                                    scoresSubTree.MoveToAttribute(i);
                                                                                    switch (scoresSubTree.LocalName)
                                                                                    {
                                                                                        case "question":
                                                                                            scoresQuestionId = scoresSubTree.Value;
                                                                                            break;
                                                                                        case "measurement":
                                                                                            scoresMeasurement = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "rawmeasurement":
                                                                                            scoresRawMeasurement = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "relativemeasurement":
                                                                                            scoresRelativeMeasurement = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "value":
                                                                                            scoresValue = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "zscore":
                                                                                            scoresZScore = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "ratio":
                                                                                            scoresRatio = double.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "start":
                                                                                            scoresStartTime = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "end":
                                                                                            scoresEndTime = int.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                        case "ignore":
                                                                                            // bool.Parse accepts only "True" or "False" in any
                                                                                            // letter case; other text throws and aborts the
                                                                                            // load.
                                                                                            scoresIgnore = bool.Parse(scoresSubTree.Value);
                                                                                            break;
                                                                                    }
                                                                                }
                                                                                // Looked up among this chart's own questions, so
                                                                                // score question ids must name questions of the same
                                                                                // chart element, not totals questions.
                                                                                Score score = new Score(channel, chart.GetQuestion(scoresQuestionId), scoresValue);
                                                                                score.Measurement = scoresMeasurement;
                                                                                score.RawMeasurement = scoresRawMeasurement;
                                                                                score.RelativeMeasurement = scoresRelativeMeasurement;
                                                                                score.ZScore = scoresZScore;
                                                                                score.Ratio = scoresRatio;
                                                                                score.StartTime = scoresStartTime;
                                                                                score.EndTime = scoresEndTime;
                                                                                // Set after construction through SetIsIgnored. Only
                                                                                // scores in a chart's scores element carry this
                                                                                // flag; relevant mean z-scores never do.
                                                                                score.SetIsIgnored(scoresIgnore);
                                                                                channel.AddScore(score);
                                                                            }
                                                                        }
                                                                        break;
                                                                    case "relevantmeanzscores":
                                                                        XmlReader relevantMeanZScoresSubTree = channelSubTree.ReadSubtree();
                                                                        while (relevantMeanZScoresSubTree.Read())
                                                                        {
                                                                            if (relevantMeanZScoresSubTree.LocalName == "score")
                                                                            {
                                                                                string relevantMeanZScoresQuestionId = "";
                                                                                int relevantMeanZScoresMeasurement = 0;
                                                                                int relevantMeanZScoresRawMeasurement = 0;
                                                                                double relevantMeanZScoresRelativeMeasurement = 0;
                                                                                double relevantMeanZScoresValue = 0;
                                                                                double relevantMeanZScoresZScore = 0;
                                                                                double relevantMeanZScoresRatio = 0;
                                                                                int relevantMeanZScoresStartTime = 0;
                                                                                int relevantMeanZScoresEndTime = 0;
                                                                                for (int i = 0; i < relevantMeanZScoresSubTree.AttributeCount; ++i)
                                                                                {
                                                                                    relevantMeanZScoresSubTree.MoveToAttribute(i);
                                                                                    switch (relevantMeanZScoresSubTree.LocalName)
                                                                                    {
                                                                                        case "question":
                                                                                            relevantMeanZScoresQuestionId = relevantMeanZScoresSubTree.Value;
                                                                                            break;
                                                                                        case "measurement":
                                                                                            relevantMeanZScoresMeasurement = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "rawmeasurement":
                                                                                            relevantMeanZScoresRawMeasurement = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "relativemeasurement":
                                                                                            relevantMeanZScoresRelativeMeasurement = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "value":
                                                                                            relevantMeanZScoresValue = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "zscore":
                                                                                            relevantMeanZScoresZScore = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "ratio":
                                                                                            relevantMeanZScoresRatio = double.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "start":
                                                                                            relevantMeanZScoresStartTime = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                        case "end":
                                                                                            relevantMeanZScoresEndTime = int.Parse(relevantMeanZScoresSubTree.Value);
                                                                                            break;
                                                                                    }
                                                                                }
                                                                                Score score = new Score(channel, chart.GetQuestion(relevantMeanZScoresQuestionId), relevantMeanZScoresValue);
                                                                                score.Measurement = relevantMeanZScoresMeasurement;
                                                                                score.RawMeasurement = relevantMeanZScoresRawMeasurement;
                                                                                score.RelativeMeasurement = relevantMeanZScoresRelativeMeasurement;
                                                                                score.ZScore = relevantMeanZScoresZScore;
                                                                                score.Ratio = relevantMeanZScoresRatio;
                                                                                score.StartTime = relevantMeanZScoresStartTime;
                                                                                score.EndTime = relevantMeanZScoresEndTime;
                                                                                channel.RelevantMeanZScores.Add(score);
                                                                            }
                                                                        }
                                                                        break;
                                                                    case "comment":
                                                                        // Comments behave as in the totals branch: the
                                                                        // element is present only when Serialize had
                                                                        // non-empty text.
                                                                        channel.Comments = channelSubTree.ReadString();
                                                                        break;
                                                                }
                                                            }
                                                        }

                                                        chart.AddChannel(channel);
                                                        break;
                                                    }
                                            }

                                        }
                                    }
                                    // Charts are added to the scoresheet one at a time in document
                                    // order, each after all its questions and channels are in
                                    // place.
                                    scoresheet.AddChart(chart);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Cleared once after everything is added, so the freshly loaded scoresheet is reported
            // as not dirty.
            scoresheet.IsDirty = false;

            return scoresheet;
        }

        /// <summary>
        /// Writes the scoresheet as one XmlDocument in the order Deserialize expects: the root with
        /// its timestamps, then version, totals, and one chart element per entry in Charts.
        /// Questions go before channels in every chart, so score question ids resolve when the file
        /// is read back. Channels whose Model is null are left out of both totals and charts.
        /// Numbers and booleans go through parameterless ToString, so they use the current
        /// culture's format, the same rules the Parse calls in Deserialize apply.
        /// </summary>
        protected override void Serialize(ResponseMagnitudeScore obj, Stream stream)
        {
            // The standard XML Schema instance namespace, bound below to the xsi prefix on the
            // root.
            var xsiNs = "http://www.w3.org/2001/XMLSchema-instance";
            // Default namespace for every element written. The name switches in Deserialize
            // compare local names only.
            var xmlNs = "http://www.prinoniaco.com/cps/responsemagnitude";

            var xmlDocument = new XmlDocument();
            var mgr = new XmlNamespaceManager(xmlDocument.NameTable);
            mgr.AddNamespace(string.Empty, xmlNs);
            mgr.AddNamespace("xsi", xsiNs);

            // Root element in the default namespace. Attributes always follow its name, which
            // gives CanDeserialize the space it needs to cut the name out.
            var root = xmlDocument.CreateElement("responsemagnitude", xmlNs);

            // Root attributes
            var rootAttr = (XmlAttribute)null;
            // Added as an ordinary attribute named "xmlns:xsi", so the prefix declaration appears
            // on the root element.
            rootAttr = xmlDocument.CreateAttribute("xmlns:xsi");
            rootAttr.Value = xsiNs;
            root.Attributes.Append(rootAttr);
            rootAttr = xmlDocument.CreateAttribute("created");
            // RoundtripKind keeps the DateTime kind: UTC values end in "Z", local values carry
            // their offset, and unspecified ones have no suffix.
            rootAttr.Value = XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(rootAttr);
            rootAttr = xmlDocument.CreateAttribute("modified");
            rootAttr.Value = XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(rootAttr);

            var version = (XmlElement)null;
            version = xmlDocument.CreateElement("version", xmlNs);
            // Always "6.0", which passes the minimum version of 6 checked on load.
            version.AppendChild(xmlDocument.CreateTextNode("6.0"));
            root.AppendChild(version);

            var totals = xmlDocument.CreateElement("totals", xmlNs);
            // The totals element always carries id "totals" and no selected attribute.
            totals.SetAttribute("id", "totals");
            // Totals questions are written before totals channels, so that on load each score's
            // question id can be found among questions already added.
            foreach (var q in obj.TotalsChart.Questions)
            {
                var question = xmlDocument.CreateElement("question", xmlNs);
                question.SetAttribute("id", q.Id);
                question.SetAttribute("selected", q.Selected.ToString());
                question.SetAttribute("weighted-sum", q.WeightedSum.ToString());
                question.SetAttribute("prior-probability", q.PriorProbability.ToString());
                question.SetAttribute("probability-truthful", q.ProbabilityTruthful.ToString());
                // Count is written only for totals questions; chart questions below omit it.
                question.SetAttribute("count", q.Count.ToString());
                totals.AppendChild(question);
            }
            foreach (var c in obj.TotalsChart.Channels)
            {
                // Channels without a Model are skipped, so they are not in the file and are
                // missing after a reload.
                if (c.Model == null)
                {
                    continue;
                }
                var channel = xmlDocument.CreateElement("channel", xmlNs);
                channel.SetAttribute("id", c.Id);
                channel.SetAttribute("control-mean-zscore", c.ControlMeanZScore.ToString());
                channel.SetAttribute("mean-zscore-diff", c.MeanZScoreDiff.ToString());
                // A null or empty comment produces no comment element at all, rather than an empty
                // one.
                if ((c.Comments != null) && (c.Comments != string.Empty))
                {
                    var comments = xmlDocument.CreateElement("comment", xmlNs);
                    comments.AppendChild(xmlDocument.CreateTextNode(c.Comments));
                    channel.AppendChild(comments);
                }

                var scores = xmlDocument.CreateElement("scores", xmlNs);
                // Scores are read by index through ScoresCount and GetScore. The scores element is
                // written even when the channel has no scores.
                for (int i = 0; i < c.ScoresCount; ++i)
                {
                    Score score = c.GetScore(i);
                    var scoreNode = xmlDocument.CreateElement("score", xmlNs);
                    // Each score names its question by id, and Deserialize turns that id back into
                    // a Question of the same chart.
                    scoreNode.SetAttribute("question", score.Question.Id);
                    scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                    scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                    scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                    scoreNode.SetAttribute("value", score.Value.ToString());
                    scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                    scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                    scoreNode.SetAttribute("start", score.StartTime.ToString());
                    scoreNode.SetAttribute("end", score.EndTime.ToString());
                    scores.AppendChild(scoreNode);
                }
                channel.AppendChild(scores);

                // Relevant mean z-scores use the same score element shape as scores, without an
                // ignore attribute.
                var relevantmeanzscores = xmlDocument.CreateElement("relevantmeanzscores", xmlNs);
                for (int i = 0; i < c.RelevantMeanZScores.Count; ++i)
                {
                    Score score = c.RelevantMeanZScores[i];
                    var scoreNode = xmlDocument.CreateElement("score", xmlNs);
                    scoreNode.SetAttribute("question", score.Question.Id);
                    scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                    scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                    scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                    scoreNode.SetAttribute("value", score.Value.ToString());
                    scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                    scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                    scoreNode.SetAttribute("start", score.StartTime.ToString());
                    scoreNode.SetAttribute("end", score.EndTime.ToString());
                    relevantmeanzscores.AppendChild(scoreNode);
                }
                channel.AppendChild(relevantmeanzscores);

                totals.AppendChild(channel);
            }
            root.AppendChild(totals);

            // One chart element per entry in Charts, each written after the totals element.
            foreach (var ch in obj.Charts)
            {
                var chart = xmlDocument.CreateElement("chart", xmlNs);
                chart.SetAttribute("id", ch.Id);
                // Chart questions keep id, selected and the probability figures, but no count.
                chart.SetAttribute("selected", ch.Selected.ToString());
                foreach (var q in ch.Questions)
                {
                    var question = xmlDocument.CreateElement("question", xmlNs);
                    question.SetAttribute("id", q.Id);
                    question.SetAttribute("selected", q.Selected.ToString());
                    question.SetAttribute("weighted-sum", q.WeightedSum.ToString());
                    question.SetAttribute("prior-probability", q.PriorProbability.ToString());
                    question.SetAttribute("probability-truthful", q.ProbabilityTruthful.ToString());
                    chart.AppendChild(question);
                }
                foreach (var c in ch.Channels)
                {
                    // Same rule as in totals: channels with a null Model are left out of this
                    // chart.
                    if (c.Model == null)
                    {
                        continue;
                    }
                    var channel = xmlDocument.CreateElement("channel", xmlNs);
                    channel.SetAttribute("id", c.Id);
                    channel.SetAttribute("control-mean-zscore", c.ControlMeanZScore.ToString());
                    channel.SetAttribute("mean-zscore-diff", c.MeanZScoreDiff.ToString());
                    if ((c.Comments != null) && (c.Comments != string.Empty))
                    {
                        var comments = xmlDocument.CreateElement("comment", xmlNs);
                        comments.AppendChild(xmlDocument.CreateTextNode(c.Comments));
                        channel.AppendChild(comments);
                    }

                    var scores = xmlDocument.CreateElement("scores", xmlNs);
                    for (int i = 0; i < c.ScoresCount; ++i)
                    {
                        Score score = c.GetScore(i);
                        var scoreNode = xmlDocument.CreateElement("score", xmlNs);
                        scoreNode.SetAttribute("question", score.Question.Id);
                        scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                        scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                        scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                        scoreNode.SetAttribute("value", score.Value.ToString());
                        scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                        scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                        scoreNode.SetAttribute("start", score.StartTime.ToString());
                        scoreNode.SetAttribute("end", score.EndTime.ToString());
                        // Only per-chart scores record IsIgnored. It is written as "True" or
                        // "False", which bool.Parse reads back.
                        scoreNode.SetAttribute("ignore", score.IsIgnored.ToString());
                        scores.AppendChild(scoreNode);
                    }
                    channel.AppendChild(scores);

                    var relevantmeanzscores = xmlDocument.CreateElement("relevantmeanzscores", xmlNs);
                    for (int i = 0; i < c.RelevantMeanZScores.Count; ++i)
                    {
                        Score score = c.RelevantMeanZScores[i];
                        var scoreNode = xmlDocument.CreateElement("score", xmlNs);
                        scoreNode.SetAttribute("question", score.Question.Id);
                        scoreNode.SetAttribute("measurement", score.Measurement.ToString());
                        scoreNode.SetAttribute("rawmeasurement", score.RawMeasurement.ToString());
                        scoreNode.SetAttribute("relativemeasurement", score.RelativeMeasurement.ToString());
                        scoreNode.SetAttribute("value", score.Value.ToString());
                        scoreNode.SetAttribute("zscore", score.ZScore.ToString());
                        scoreNode.SetAttribute("ratio", score.Ratio.ToString());
                        scoreNode.SetAttribute("start", score.StartTime.ToString());
                        scoreNode.SetAttribute("end", score.EndTime.ToString());
                        relevantmeanzscores.AppendChild(scoreNode);
                    }
                    channel.AppendChild(relevantmeanzscores);

                    chart.AppendChild(channel);
                }
                root.AppendChild(chart);
            }

            // The root is attached to the document only after it has been fully built.
            xmlDocument.AppendChild(root);

            // Indentation puts the root element on its own line after any declaration, which is
            // the layout CanDeserialize slices. Output is encoded as UTF-8, matching how
            // CanDeserialize decodes bytes.
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            XmlWriter writer = XmlWriter.Create(stream, settings);
            // The writer is created over the caller's stream, and this method does not close that
            // stream.
            xmlDocument.Save(writer);
        }

        /// <summary>
        /// Fixed folder name for this kind of file, returned as is, including the space.
        /// </summary>
        public override string GetSerializationDirectoryName()
        {
            return "response magnitudes";
        }

        public override string GetFileExtension()
        {
            // Extension returned without a leading dot.
            return "cps";
        }
    }
}
