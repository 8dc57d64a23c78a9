/*
 * Reads and writes ESS score sheets as XML whose root element is EssScore. CanDeserialize sniffs
 * the root name from the raw bytes, which is what separates this format from the numerical
 * scoresheet serializer that also uses the cps extension. Deserialize streams the elements with an
 * XmlReader: the root creates the EssScore, and the version, chart and spots children then fill
 * it. Serialize builds an XmlDocument of the same shape with version 6.0 and writes it indented as
 * UTF-8. Spot scores are saved as one summed value per label, so a saved and reloaded sheet keeps
 * each spot's total but not its separate entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData;
using System.Xml;
using System.Xml.Schema;


namespace Prinonia.Polygraph.Analysis.EssScoreSerialization
{
    /// <summary>
    /// Reads/Writes ESS scores as XML
    /// </summary>
    public class XMLSerializer : Serializer<EssScore>
    {
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {

        }
        /// <summary>
        /// Is this data able to be deserialized by this serializer instance
        /// </summary>
        /// <returns>true if the data is able to be processed by this serializer, false otherwise</returns>

        public override Boolean CanDeserialize(byte[] evidence)
        {
            // Null or empty input is rejected before decoding; every later exception from the
            // string slicing is caught and turned into false, so this check does not throw.
            if (evidence == null || evidence.Length == 0)
                return false;

            try
            {
                // The whole byte array is decoded, so the sniff works on whatever prefix of the
                // file the caller passes in.
                string sample = System.Text.Encoding.UTF8.GetString(evidence);
                if (sample.Length < 2)
                    return false;

                // Folding CRLF to LF lets the declaration check below match files saved with
                // Windows line endings.
                sample = sample.Replace("\r\n", "\n");
                string rootName = null;

                // Only this exact declaration, with its case and trailing newline, is stripped;
                // any other first line falls to the else branch, where the name read becomes
                // "?xml" and the method returns false.
                if (sample.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                {
                    sample = sample.Substring(sample.IndexOf('\n') + 1); // Strip the XML declaration, if there is one
                    // The root name is the text between the opening '<' and the first space, e.g.
                    // "<EssScore xmlns=..." has its space at index 9, so Substring(1, 8) gives
                    // "EssScore"; with no space at all IndexOf returns -1, the length becomes -2,
                    // Substring throws and the catch returns false.
                    rootName = sample.Substring(1, sample.IndexOf(' ') - 1);
                }
                else
                {
                    rootName = sample.Substring(1, sample.IndexOf(' ') - 1);
                }

                // The comparison ignores case, so a root written as "essscore" also matches.
                return string.Compare("EssScore", rootName, ignoreCase: true) == 0;
            }
            catch
            {
                return false;
            }
        }

        protected override EssScore Deserialize(Stream inputStream, System.Text.Encoding encoding)
        {
            // One schema is listed; it is joined to CommonWorkingDirectoryPath by plain string
            // concatenation, so the leading separator supplies the path separator.
            var schemaPaths = new[] { System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "EssScore.xsd") };

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // Validate only turns schema checking on or off; the schema file below is still opened
            // and added on every call, so a missing file makes this method throw even with
            // validation off.
            settings.ValidationType = Validate ? ValidationType.Schema : ValidationType.None;

            foreach (string schemaPath in schemaPaths)
            {
                FileStream fs = new FileStream(CommonWorkingDirectoryPath + schemaPath, FileMode.Open, FileAccess.Read);
                XmlSchema schema = XmlSchema.Read(fs, null);
                fs.Close();
                settings.Schemas.Add(schema);
            }

            // Cases below match on LocalName only, so the namespace that Serialize writes does not
            // affect which case is taken.
            XmlReader reader = XmlReader.Create(inputStream, settings);

            EssScore essScore = null;

            //read the xml
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element) //found begin tag
                {
                    switch (reader.LocalName)
                    {
                        // The root is the first element in the document, so essScore is created
                        // here before the version, chart and spots cases dereference it.
                        case "EssScore":

                            essScore = ScoringManager.Manager.CreateEssScore(SerializerKind.CPSpro2010, this.FilePath);

                            //read attibutes
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                // MoveToAttribute leaves the reader on an attribute node; the next
                                // Read of the outer loop continues from the owning element, so
                                // walking the attributes does not disturb the traversal.
                                reader.MoveToAttribute(i);
                                string attribName = reader.LocalName;

                                switch (attribName)
                                {
                                    case "created":
                                        DateTime dtCreated = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out dtCreated);
                                        break;
                                    case "modified":
                                        DateTime dtModified = DateTime.Now;
                                        DateTime.TryParse(reader.Value, out dtModified);
                                        break;
                                    case "upperCutoff":
                                        int upperCutoff = 0;
                                        // int.TryParse writes 0 to its out value when parsing
                                        // fails, so a missing or non-numeric cutoff is stored as
                                        // 0; the total below follows the same rule.
                                        int.TryParse(reader.Value, out upperCutoff);
                                        essScore.UpperCutoffScore = upperCutoff;
                                        break;
                                    case "lowerCutoff":
                                        int lowerCutoff = 0;
                                        int.TryParse(reader.Value, out lowerCutoff);
                                        essScore.LowerCutoffScore = lowerCutoff;
                                        break;
                                    case "decision":
                                        // The decision text is kept as written, and Serialize
                                        // writes it back unchanged.
                                        essScore.Decision = reader.Value;
                                        break;
                                    case "total":
                                        int total = 0;
                                        int.TryParse(reader.Value, out total);
                                        essScore.EssTotalScore = total;
                                        break;

                                }
                            }

                            break;
                        case "version":
                            // ReadString returns the element's text, e.g. "6.0", which parses to 6
                            // and passes; a value below 6, or text that fails to parse and so
                            // yields 0, aborts the load with an exception.
                            var version = reader.ReadString();
                            double essScoreVersion = -1;
                            double.TryParse(version, out essScoreVersion);
                            if (essScoreVersion < 6)
                            {
                                throw new Exception("Numerical scoresheet version is incompatible with this version");
                            }
                            break;
                        // Reading through a subtree advances the shared underlying reader, so the
                        // outer loop does not revisit the score elements consumed here.
                        case "chart":

                            //create a separate reader for the chart data
                            XmlReader chartReader = reader.ReadSubtree();
                            

                            //read the chart data

                            while (chartReader.Read())
                            {
                                if(chartReader.LocalName == "chart")
                                {
                                    //add chart data
                                    Chart chart = new Chart(chartReader.GetAttribute("id"));
                                    // Every loaded chart is marked selected, and its id attribute
                                    // becomes the Chart id.
                                    chart.Selected = true;
                                    int subtotal = -99;
                                    int.TryParse(chartReader.GetAttribute("subtotal"), out subtotal);
                                    // A missing or non-numeric subtotal is stored as 0.
                                    chart.EssChartSubtotal = subtotal;

                                    //now read the child elements of chart
                                    XmlReader chartSubtreeReader = chartReader.ReadSubtree();

                                    
                                    // The nested subtree is scoped to this one chart, so each
                                    // score is attached to the chart whose start tag was just
                                    // read.
                                    while (chartSubtreeReader.Read())
                                    {
                                        if (chartSubtreeReader.LocalName == "score")
                                        {
                                            //create the question
                                            Question q = new Question();
                                            // Every loaded question is marked selected; each
                                            // channel value is 0 when its attribute is absent or
                                            // not an integer.
                                            q.Selected = true;
                                            int result = -99;
                                            int.TryParse(chartSubtreeReader.GetAttribute("eda"), out result);
                                            q.EssValue.Eda = result;

                                            result = -99;
                                            int.TryParse(chartSubtreeReader.GetAttribute("cardio"), out result);
                                            q.EssValue.Cardio = result;

                                            result = -99;
                                            int.TryParse(chartSubtreeReader.GetAttribute("respiration"), out result);
                                            q.EssValue.Respiration = result;

                                            // The label written from Question.Label is kept in
                                            // EssValue.QuestionLabel, not set on the question
                                            // itself.
                                            q.EssValue.QuestionLabel = chartSubtreeReader.GetAttribute("label");

                                            //add the question to the chart
                                            chart.AddQuestion(q); 

                                        }
                                    }

                                    essScore.AddChart(chart);


                                }
                                
                            }

                            break;
                        case "spots":

                            //create a separate reader for the spot data
                            XmlReader spotsReader = reader.ReadSubtree();

                            // A new container is built for each spots element; a label that
                            // repeats is appended to that label's existing entry by AddScore, not
                            // stored twice.
                            SpotScoreContainer spotScoreContainer = new SpotScoreContainer();

                            while (spotsReader.Read())
                            {
                                if (spotsReader.LocalName == "spot")
                                {
                                    //add spot data
                                    string label = spotsReader.GetAttribute("label");

                                    int score = -99;
                                    // A missing or unparsable score is added as 0.
                                    int.TryParse(spotsReader.GetAttribute("score"), out score);

                                    //add to spot score container
                                    spotScoreContainer.AddScore(label, score);
                                }
                            }

                            // Assigning replaces any spot scores the EssScore already held.
                            essScore.SpotScores = spotScoreContainer;

                            break;

                        default:
                            break;
                    }
                }
            }

            // The object has just been filled from the file, so its dirty flag is cleared.
            essScore.IsDirty = false;

            return essScore;
        }

        protected override void Serialize(EssScore obj, Stream stream)
        {
            var xsi = "http://www.w3.org/2001/XMLSchema-instance";
            var xns = "http://schemas.example/cps/EssScore";

            // The whole document is built in memory and written in one Save at the end.
            XmlDocument essScoreDoc = new XmlDocument();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(essScoreDoc.NameTable);

            nsMgr.AddNamespace(string.Empty, xns);
            nsMgr.AddNamespace("xsi", xsi);

            // version 6
            // root node 
            XmlElement root = essScoreDoc.CreateElement("EssScore", xns);

            //root node attribs
            XmlAttribute attrib = null;

            // The xsi namespace is declared through a literal xmlns:xsi attribute on the root.
            attrib = essScoreDoc.CreateAttribute("xmlns:xsi");
            attrib.Value = xsi;
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("created");
            // RoundtripKind keeps the DateTime kind: a UTC value is written with a trailing Z and
            // a local one with its offset.
            attrib.Value = XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("modified");
            attrib.Value = XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("upperCutoff");
            attrib.Value = obj.UpperCutoffScore.ToString();
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("lowerCutoff");
            attrib.Value = obj.LowerCutoffScore.ToString();
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("decision");
            attrib.Value = obj.Decision;
            root.Attributes.Append(attrib);

            attrib = essScoreDoc.CreateAttribute("total");
            attrib.Value = obj.EssTotalScore.ToString();
            root.Attributes.Append(attrib);

            //version is a child node of the root node
            XmlElement version = null;

            version = essScoreDoc.CreateElement("version", xns);
            // "6.0" meets the requirement in Deserialize that the version is at least 6, so files
            // written here pass that check.
            version.AppendChild(essScoreDoc.CreateTextNode("6.0"));
            root.AppendChild(version);


            //chart section
            foreach (Chart chart in obj.Charts)
            {
                // Only relevant questions that are not ignored are saved, so after a reload a
                // chart holds just these questions.
                var relevantQuestions = chart.Questions.Where(i => i.Type == CPSCore.CPS.QuestionType.Relevant && !i.IsIgnored);

                //chart node
                XmlElement chartNode = essScoreDoc.CreateElement("chart", xns);
                chartNode.SetAttribute("id", chart.Id);

                //get subtotal from the stored value in chart
                int chartSubtotal = 0;
                // The subtotal is the value already stored on the chart; it is not recomputed from
                // the scores written below.
                chartSubtotal = chart.EssChartSubtotal;
                chartNode.SetAttribute("subtotal", chartSubtotal.ToString());
                //question loop
                foreach (Question item in relevantQuestions)
                {
                    
                    XmlElement questionNode = essScoreDoc.CreateElement("score", xns);
                    // Label is written through ToString and read back into EssValue.QuestionLabel
                    // on load.
                    questionNode.SetAttribute("label", item.Label.ToString());
                    questionNode.SetAttribute("eda", item.EssValue.Eda.ToString());
                    questionNode.SetAttribute("cardio", item.EssValue.Cardio.ToString());
                    questionNode.SetAttribute("respiration", item.EssValue.Respiration.ToString());

                    chartNode.AppendChild(questionNode);
                }

                //append to the essScore
                root.AppendChild(chartNode);
            }

            XmlElement spotsNode = essScoreDoc.CreateElement("spots", xns);
            var spots = obj.SpotScores;
            var spotScores = spots.SpotScoreStores;
            foreach (var item in spotScores)
            {
                XmlElement spotScoreItem = essScoreDoc.CreateElement("spot", xns);
                spotScoreItem.SetAttribute("label", item.Label);
                // Each spot is written as the sum of its stored scores, e.g. entries 2 and -1 are
                // saved as score="1", and Deserialize then rebuilds that spot with the single
                // value 1.
                spotScoreItem.SetAttribute("score", item.Scores.Sum().ToString());

                spotsNode.AppendChild(spotScoreItem);
            }

            root.AppendChild(spotsNode);

            //add root child to doc
            essScoreDoc.AppendChild(root);



            XmlWriterSettings settings = new XmlWriterSettings();
            // Output is indented UTF-8.
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            

            //serialize
            XmlWriter writer = XmlWriter.Create(stream, settings);
            essScoreDoc.Save(writer);
        }

        public override string GetSerializationDirectoryName()
        {
            // The directory name and the cps extension returned below are the same kind of values
            // the numerical scoresheet serializer returns, with the extension identical, so only
            // the root-name check in CanDeserialize tells the two formats apart.
            return "ess scores";
        }

        public override string GetFileExtension()
        {
            return "cps";
        }

    }
}
