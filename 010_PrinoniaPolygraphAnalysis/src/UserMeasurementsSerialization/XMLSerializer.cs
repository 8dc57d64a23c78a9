/*
 * Reads and writes a collection of user measurements as XML. CanDeserialize inspects the leading
 * bytes to find the root element name, and accepts only "usermeasurements", compared
 * case-insensitively. Deserialize walks the XML with an XmlReader, takes created and modified from
 * the root element, and builds one UserMeasurement from the attributes of each item element.
 * Serialize builds an XmlDocument with the same root and item attribute names and writes it as
 * indented UTF-8, so the two methods must keep those names in step to round-trip. Both Deserialize
 * and Serialize close the stream they are given.
 */
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Prinonia.Polygraph.Analysis.UserMeasurementsSerialization
{
    /// <summary>
    /// Serializer for UserMeasurements
    /// </summary>
    public class XMLSerializer : Serializer<UserMeasurementsCollection>
    {
        /// <summary>
        /// Constructor - Create a new instance of XMLSerializer with the specified serialization
        /// </summary>
        /// <param name="serialization">Serialization reference</param>
        /// <param name="config">Configuration</param>
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
            
        }

        /// <summary>
        /// Check if stream can be deserialized by this serializer
        /// </summary>
        /// <param name="evidence">Bytes of file/block to determine if it can be de-serialized</param>
        /// <returns>True if can de-serialize, False otherwise</returns>
        public override bool CanDeserialize(byte[] evidence)
        {
            // Null or empty evidence is rejected before any decoding.
            if (evidence == null || evidence.Length == 0)
                return false;
            try
            {
                // The evidence is decoded as UTF-8 text so the root element name can be found by
                // string search.
                string docType = System.Text.UTF8Encoding.UTF8.GetString(evidence);
                // Fewer than two characters cannot hold a "<" followed by a name.
                if (docType.Length < 2)
                    return false;
                // Carriage-return/line-feed pairs are reduced to a single line feed, so the
                // declaration test below also matches files written with that line ending.
                docType = docType.Replace("\r\n", "\n");
                string rootName;
                // Only this exact declaration, with lowercase utf-8 and double quotes, is
                // recognised; any other leading text goes to the else branch, which takes the
                // first token after its opening character.
                if (docType.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                {
                    // Skips past the declaration line; for example "<?xml ...?>\n<usermeasurements
                    // xmlns=..." leaves "<usermeasurements xmlns=...".
                    rootName = docType.Substring(docType.IndexOf('\n') + 1);
                    // Takes the text between "<" and the first space, giving "usermeasurements" in
                    // the example above; a root with no space, such as "<usermeasurements>", makes
                    // IndexOf return -1, and the negative length throws, which the catch turns
                    // into false.
                    rootName = rootName.Substring(1, rootName.IndexOf(' ') - 1);
                }
                else
                {
                    rootName = docType.Substring(1, docType.IndexOf(' ') - 1);
                }
                // A true ignoreCase argument makes "UserMeasurements" match as well.
                return String.Compare("usermeasurements", rootName, true) == 0;
            }
            catch
            {
                // Any failure while slicing the text means the bytes are not recognised.
                return false;
            }

        }

        /// <summary>
        /// Deserialize a stream to the underlying object
        /// </summary>
        /// <param name="inputStream">Stream to deserialize</param>
        /// <returns>Object populated by deserialization process</returns>
        protected override UserMeasurementsCollection Deserialize(Stream inputStream, Encoding encoding)
        {
            // The path starts with a separator because it is appended directly to
            // CommonWorkingDirectoryPath below.
            string[] schemaFiles = { System.IO.Path.DirectorySeparatorChar + System.IO.Path.Combine("schemas", "usermeasurements.xsd") };
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // With ValidationType None the reader does not validate against the schemas added
            // below; they are only loaded into the settings.
            settings.ValidationType = ValidationType.None;
            for (int i = 0; i < schemaFiles.Length; i++)
            {
                // The schema file must exist under the working directory, or this throws before
                // the input stream is read.
                FileStream schemaStreamer = new FileStream(base.CommonWorkingDirectoryPath + schemaFiles[i], FileMode.Open, FileAccess.Read);
                XmlSchema schema = XmlSchema.Read(schemaStreamer, null);
                schemaStreamer.Close();
                settings.Schemas.Add(schema);
            }
            XmlReader reader = XmlReader.Create(inputStream, settings);
            // The collection is named after the source file, without its extension.
            string fileName = System.IO.Path.GetFileNameWithoutExtension(base.FilePath);
            UserMeasurementsCollection outMeasurements = new UserMeasurementsCollection(base.GetSerialization(), fileName);
            // Every usermeasurements element met in the stream is handled, and the items of each
            // are added to the same collection.
            while (reader.Read())
            {
                XmlNodeType nType = reader.NodeType;
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "usermeasurements")
                {
                    if (reader.AttributeCount > 0)
                    {
                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                            reader.MoveToAttribute(i);
                            switch (reader.LocalName)
                            {
                                case "created":
                                    // TryParse overwrites this preset value, so an unparsable date
                                    // yields DateTime.MinValue rather than the current time.
                                    DateTime created = DateTime.Now;
                                    DateTime.TryParse(reader.Value, out created);
                                    outMeasurements.SetCreated(created);
                                    break;
                                case "modified":
                                    DateTime modified = DateTime.Now;
                                    DateTime.TryParse(reader.Value, out modified);
                                    outMeasurements.SetModified(modified);
                                    break;
                            }
                        }
                        // Returns the reader from the last attribute to the element, so that
                        // ReadSubtree below starts at the element itself.
                        reader.MoveToElement();
                    }
                    // The subtree reader covers this element and its descendants; once it is
                    // exhausted, the outer reader sits at the element's end, and the outer loop
                    // carries on from there.
                    XmlReader subReader = reader.ReadSubtree();
                    if (reader.NodeType == XmlNodeType.Attribute)
                        reader.MoveToElement();
                    while (subReader.Read())
                    {
                        // Only item elements become measurements; other elements inside the root
                        // are ignored.
                        if (subReader.NodeType == XmlNodeType.Element && subReader.LocalName == "item")
                        {
                            string channel = string.Empty;
                            string question = string.Empty;
                            string chart = string.Empty;
                            // -1 marks a numeric attribute that is absent, NaN marks a missing
                            // vertical start, and MinValue marks a missing capture time; an
                            // attribute that is present but fails to parse becomes 0 instead,
                            // because TryParse writes 0 on failure.
                            double start = -1;
                            double stop = -1;
                            double duration = -1;
                            double peakAmp = -1;
                            double length = -1;
                            double level = -1;
                            double rate = -1;
                            double area = -1;
                            double magnitude = -1;
                            double verticalStart = double.NaN;
                            DateTime captured = DateTime.MinValue;
                            for (int i = 0; i < subReader.AttributeCount; i++)
                            {
                                subReader.MoveToAttribute(i);
                                switch (subReader.LocalName)
                                {
                                    case "channel":
                                        channel = subReader.Value;
                                        break;
                                    case "chart":
                                        chart = subReader.Value;
                                        break;
                                    case "question":
                                        question = subReader.Value;
                                        break;
                                    case "start":
                                        // Parsing uses the current culture, like the ToString
                                        // calls in Serialize, so files round-trip only under the
                                        // same number format. Rounding to three decimals keeps
                                        // millisecond precision, e.g. 12.34567 becomes 12.346.
                                        Double.TryParse(subReader.Value, out start);
                                        start = Math.Round(start, 3);
                                        break;
                                    case "stop":
                                        Double.TryParse(subReader.Value, out stop);
                                        stop = Math.Round(stop, 3);
                                        break;
                                    case "duration":
                                        Double.TryParse(subReader.Value, out duration);
                                        break;
                                    case "pkamp":
                                        Double.TryParse(subReader.Value, out peakAmp);
                                        break;
                                    case "length":
                                        Double.TryParse(subReader.Value, out length);
                                        break;
                                    case "level":
                                        Double.TryParse(subReader.Value, out level);
                                        break;
                                    case "rate":
                                        Double.TryParse(subReader.Value, out rate);
                                        break;
                                    case "area":
                                        Double.TryParse(subReader.Value, out area);
                                        break;
                                    case "captured":
                                        DateTime.TryParse(subReader.Value, out captured);
                                        break;
                                    case "magnitude":
                                        Double.TryParse(subReader.Value, out magnitude);
                                        break;
                                    case "verticalstart":
                                        // An empty value keeps NaN, matching Serialize, which
                                        // writes NaN as an empty string.
                                        if(subReader.Value != "")
                                            Double.TryParse(subReader.Value, out verticalStart);
                                        break;
                                }
                            }
                            UserMeasurement measurement = new UserMeasurement();
                            measurement.ChartId = chart;
                            // The channel text is turned back into a descriptor; Serialize writes
                            // it with the descriptor's ToString.
                            measurement.ChannelDescriptor = SignalDescriptor.FromString(channel);
                            measurement.QuestionLabel = question;
                            measurement.Start = start;
                            measurement.Stop = stop;
                            measurement.Duration = duration;
                            measurement.PeakAmplitude = peakAmp;
                            measurement.Length = length;
                            measurement.Level = level;
                            measurement.Rate = rate;
                            measurement.Area = area;
                            measurement.Magnitude = magnitude;
                            measurement.VerticalStart = verticalStart;
                            measurement.CaptureTime = captured;
                            // The hash takes start and stop in whole milliseconds, e.g. 12.346
                            // becomes 12346; a missing start of -1 gives -1000.
                            measurement.ComputeHash((int)(start*1000), (int)(stop*1000));
                            outMeasurements.Add(measurement);
                        }
                    }
                    
                }
            }
            // The caller's stream is closed here and cannot be reused afterwards.
            inputStream.Close();
            // The dirty flag is cleared after all the Add calls, so a freshly loaded collection
            // counts as unmodified.
            outMeasurements.IsDirty = false;
            return outMeasurements;
        }

        /// <summary>
        /// Serialize an object to a stream
        /// </summary>
        /// <param name="obj">Object to be serialized</param>
        /// <param name="outStream">Stream to output serialized object to</param>
        protected override void Serialize(UserMeasurementsCollection obj, Stream outStream)
        {
            const string XSI_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";
            const string NAMESPACE = "http://www.prinoniaco.com/cps/usermeasurements";
            // A null collection writes nothing and leaves the output stream open.
            if (null == obj)
            {
                return;
            }

            // A collection without a Subject is likewise not written, and the stream stays open.
            if (null == obj.Subject)
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            var nm = new XmlNamespaceManager(doc.NameTable);
            nm.AddNamespace(string.Empty, NAMESPACE);
            nm.AddNamespace("xsi", XSI_NAMESPACE);

            // Create xml header...
            XmlElement root = doc.CreateElement("usermeasurements", NAMESPACE);
            XmlAttribute attr = null;
            //attributes
            attr = doc.CreateAttribute("xmlns:xsi");
            attr.Value = XSI_NAMESPACE;
            root.Attributes.Append(attr);
            attr = doc.CreateAttribute("xsi", "schemaLocation", XSI_NAMESPACE);
            // schemaLocation pairs the namespace with the schema file name, separated by a space.
            attr.Value = NAMESPACE + " usermeasurements.xsd";
            root.Attributes.Append(attr);
            attr = doc.CreateAttribute("created");
            // RoundtripKind keeps the DateTimeKind, so a UTC time is written with a trailing Z and
            // a local time with its offset; DateTime.TryParse reads both forms back.
            attr.Value = System.Xml.XmlConvert.ToString(obj.Created, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attr);
            attr = doc.CreateAttribute("modified");
            attr.Value = System.Xml.XmlConvert.ToString(obj.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attr);
            attr = doc.CreateAttribute("version");
            // The version is fixed, and Deserialize does not read it.
            attr.Value = "1.0";
            root.Attributes.Append(attr);
            //Ouput channel entries
            foreach (UserMeasurement measurement in obj)
            {
                // Null entries are skipped, so the file may hold fewer items than the collection.
                if (null == measurement)
                    continue;
                // Items are created in the root's namespace, so they inherit its default
                // namespace.
                XmlElement msmtElement = doc.CreateElement("item", NAMESPACE);
                msmtElement.SetAttribute("channel", measurement.ChannelDescriptor.ToString());
                msmtElement.SetAttribute("chart", measurement.ChartId);
                msmtElement.SetAttribute("question", measurement.QuestionLabel);
                msmtElement.SetAttribute("start", measurement.Start.ToString());
                msmtElement.SetAttribute("stop", measurement.Stop.ToString());
                msmtElement.SetAttribute("duration", measurement.Duration.ToString());
                msmtElement.SetAttribute("magnitude", measurement.Magnitude.ToString());
                // NaN is written as an empty string, which Deserialize reads back as NaN.
                msmtElement.SetAttribute("verticalstart", Double.IsNaN(measurement.VerticalStart)?"":(measurement.VerticalStart.ToString()));
                msmtElement.SetAttribute("pkamp", measurement.PeakAmplitude.ToString());
                msmtElement.SetAttribute("length", measurement.Length.ToString());
                msmtElement.SetAttribute("level", measurement.Level.ToString());
                msmtElement.SetAttribute("rate", measurement.Rate.ToString());
                msmtElement.SetAttribute("area", measurement.Area.ToString());
                msmtElement.SetAttribute("captured", System.Xml.XmlConvert.ToString(measurement.CaptureTime, XmlDateTimeSerializationMode.RoundtripKind));
                
                root.AppendChild(msmtElement);
            }
            // The root is attached only after every item has been appended to it.
            doc.AppendChild(root);

            XmlWriterSettings ws = new XmlWriterSettings();
            // With CheckCharacters off, the writer does not reject characters that are invalid in
            // XML.
            ws.CheckCharacters = false;
            ws.NewLineHandling = System.Xml.NewLineHandling.None;
            ws.Encoding = System.Text.Encoding.UTF8;
            // Indentation puts each item element on its own line.
            ws.Indent = true;

            XmlWriter w = XmlWriter.Create(outStream, ws);
            doc.Save(w);
            // Closing the writer flushes the document into the output stream.
            w.Close();
            // The output stream is closed as well, so callers cannot write to it afterwards.
            outStream.Close();
        }

        /// <summary>
        /// An empty directory name is returned.
        /// </summary>
        public override String GetSerializationDirectoryName() { return ""; }
        /// <summary>
        /// Files of this format use the "cps" extension.
        /// </summary>
        public override String GetFileExtension() { return "cps"; }

    }
}
