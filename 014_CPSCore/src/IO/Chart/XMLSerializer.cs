/*
 * Reads and writes charts as XML documents whose root element is `chart`. CanDeserialize sniffs
 * the first element name of a byte buffer. Deserialize makes one forward pass with an XmlReader,
 * optionally validating against an XSD loaded from the working directory, and fills a Chart as
 * each element name is met. It then normalises the result: it upgrades the version, fills missing
 * examiner fields, derives per-channel active time regions from the questions and settles the
 * dirty flag. Serialize builds an XmlDocument in a fixed element order and folds SHA-256 sums of
 * every question and every channel's data block into one chart digest, which it writes into a
 * metadata element reserved early in the document. The `chart` element must come before every
 * other recognised element, and `version` and `question` elements must come before `channel`
 * elements, because later cases read the chart's version and its question list.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace CPSCore.IO.Chart
{
    using CPSCore.CPS;

    /// <summary>
    /// Provides a means of reading/writing charts from/to XML.
    /// </summary>
    public class XMLSerializer : Serializer<Chart>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// See <see cref="Serializer{T}.CanDeserialize(byte[])"/>.
        /// </summary>
        public override bool CanDeserialize(byte[] evidence)
        {
            // A null or empty buffer is rejected before any decoding is attempted.
            if (evidence == null || evidence.Length == 0)
            {
                return false;
            }
            // Any exception raised while decoding or slicing is reported as false. For example, if
            // the text after the declaration contains no space, IndexOf returns -1 and
            // Substring(1, -2) throws.
            try
            {
                // The whole buffer is decoded as UTF-8. The default UTF8 encoding substitutes
                // invalid byte sequences rather than throwing, so binary input still reaches the
                // name check and normally fails there.
                string data = System.Text.Encoding.UTF8.GetString(evidence);
                // At least two characters are needed: the opening '<' plus one character of the
                // element name.
                if (data.Length < 2)
                {
                    return false;
                }
                // CRLF is turned into LF so that the declaration test below matches files saved
                // with either line ending.
                data = data.Replace("\r\n", "\n");
                string type = null;
                // Only this exact declaration, with this casing, double quotes and a line break
                // straight after it, is stripped. A declaration written differently falls to the
                // else branch. There the name becomes "?xml", so the comparison fails. For
                // example, `<?xml version="1.0"?>` followed by a newline yields false.
                if (data.StartsWith(@"<?xml version=""1.0"" encoding=""utf-8""?>" + "\n"))
                {
                    data = data.Substring(data.IndexOf('\n') + 1);
                    // The root element is assumed to start at the first character after the line
                    // break. Its name runs up to the first space in the remaining text. For
                    // `<chart xmlns=...>` the space is at index 6, giving Substring(1, 5) =
                    // "chart". The root element therefore has to carry at least one attribute for
                    // the name to end at the right place.
                    type = data.Substring(1, data.IndexOf(' ') - 1);
                }
                else
                {
                    // Without the expected declaration, the buffer itself must start with '<'
                    // followed by the root name, with the same space rule as above.
                    type = data.Substring(1, data.IndexOf(' ') - 1);
                }
                // The comparison ignores case, so a root named "Chart" or "CHART" is also
                // accepted.
                return String.Compare("chart", type, true) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads chart.xsd from the schemas folder under the common working directory through the
        /// serialization's file system. ReadWrite sharing lets the file be opened while other
        /// handles have it open. The stream is disposed once the schema has been parsed. With no
        /// validation handler passed, XmlSchema.Read throws on schema errors instead of returning a
        /// partial schema.
        /// </summary>
        private XmlSchema GetSchema()
        {
            string xsdFilePath = Path.Combine(CommonWorkingDirectoryPath, "schemas", "chart.xsd");
            using (Stream stream = GetSerialization().FileSystem.OpenFile(xsdFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return XmlSchema.Read(stream, null);
            }
        }

        /// <summary>
        /// See <see cref="Serializer{T}.Deserialize(Stream, System.Text.Encoding)"/>.
        /// </summary>
        protected override Chart Deserialize(Stream inputStream, System.Text.Encoding encoding)
        {
            // The schema is loaded and added even when Validate is false. A missing or unreadable
            // chart.xsd therefore makes every load fail, not only validating loads.
            XmlSchema schema = GetSchema();
            System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            settings.Schemas.Add(schema);
            // No ValidationEventHandler is attached. When Validate is true, the first schema
            // violation throws an XmlSchemaValidationException out of Deserialize instead of being
            // skipped.
            settings.ValidationType = Validate ? System.Xml.ValidationType.Schema : System.Xml.ValidationType.None;
            System.Xml.XmlReader reader = XmlReader.Create(inputStream, settings);
            Chart chart = null;
            // Both timestamps default to the moment of loading. DateTime.TryParse writes
            // DateTime.MinValue on failure, so a present but malformed created or modified value
            // becomes MinValue, not now.
            DateTime created = DateTime.Now;
            DateTime lastModified = DateTime.Now;
            // A fresh GUID is the chart id only when the `chart` element has no id attribute;
            // otherwise the attribute overwrites it.
            string id = System.Guid.NewGuid().ToString();
            // Holds one active-range flag per signal descriptor. Only the first channel seen with
            // a given descriptor sets it, and the post-pass reads it for every channel with that
            // descriptor.
            Dictionary<SignalDescriptor, bool> activeTimeRegions = new Dictionary<SignalDescriptor, bool>();
            bool isDirty = false;
            // Elements are dispatched by local name at any depth. Elements consumed through
            // ReadSubtree below share the reader's position, so their children never reach this
            // outer switch.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        // Every later case dereferences chart, so this element has to be the first
                        // recognised one in the document.
                        case "chart":
                            chart = new Chart(id);
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "id":
                                            // The id attribute replaces the GUID generated above.
                                            chart.ChartId = reader.Value;
                                            break;
                                        case "created":
                                            // Timestamps are only held in locals here. They reach
                                            // the chart when the `subject` element is processed.
                                            DateTime.TryParse(reader.Value, out created);
                                            break;
                                        case "modified":
                                            DateTime.TryParse(reader.Value, out lastModified);
                                            break;
                                    }
                                }
                            }
                            break;
                        case "created":
                            // A `created` child element overrides the attribute. It only takes
                            // effect if it appears before `subject`, because that is where the
                            // timestamps are applied.
                            DateTime.TryParse(reader.ReadString(), out created);
                            break;
                        case "version":
                            // An unparsable or empty version leaves 0. Because 0 is at most 6.0
                            // and at most 6.1, such a chart also gets the legacy interval and
                            // user-offset handling in the question and channel cases.
                            decimal version = 0;
                            decimal.TryParse(reader.ReadString(), out version);
                            chart.Version = version;
                            break;
                        case "label":
                            chart.Label = reader.ReadString().Trim();
                            break;
                        case "metadata":
                            var metadatastr = reader.ReadString().Trim();
                            // A `stimulus-presentation-mode=` entry is turned into the typed
                            // property, and the text after the prefix is handed to
                            // StimulusPresentationMode.From. Every other entry is kept verbatim
                            // after trimming, including `digest-v1=` and `last-modified-with=`
                            // entries, which Serialize later reads back from Metadata.
                            if (metadatastr.StartsWith("stimulus-presentation-mode="))
                            {
                                chart.StimulusPresentationMode = StimulusPresentationMode.From(metadatastr.Substring("stimulus-presentation-mode=".Length));
                            }
                            else
                            {
                                chart.Metadata.Add(metadatastr);
                            }
                            break;
                        case "vendor":
                            chart.Vendor = reader.ReadString();
                            break;
                        case "instrument":
                            // If the capture-rate attribute is missing or unparsable, the rate
                            // stays 0.0. Serial and firmware stay null when absent, and Serialize
                            // then omits those attributes.
                            double captureRate = 0.0;
                            string serial = null;
                            string firmware = null;
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "capture-rate":
                                            double.TryParse(reader.Value, out captureRate);
                                            break;
                                        case "serial":
                                            serial = reader.Value;
                                            break;
                                        case "firmware":
                                            firmware = reader.Value;
                                            break;
                                    }
                                }
                            }
                            // The reader is still positioned on the last attribute. It must move
                            // back to the element before ReadString can return the element's text
                            // content.
                            reader.MoveToElement();
                            InstrumentType instrument;
                            // An empty or unrecognised instrument name, matched
                            // case-insensitively, falls back to a fixed default member instead of
                            // failing the load.
                            if (!Enum.TryParse(reader.ReadString(), true, out instrument))
                            {
                                instrument = InstrumentType.CPSPro;
                            }
                            chart.Instrument = instrument;
                            chart.InstrumentSerialNumber = serial;
                            chart.InstrumentFirmware = firmware;
                            chart.CaptureRate = captureRate;
                            break;
                        case "subject":
                            // The subject id configures serialization for the chart. The created
                            // and modified values collected so far are then applied. Timestamps
                            // that appear after this element are never applied.
                            string subjectId = reader.ReadString();
                            chart.ConfigureSerialization(GetSerialization(), Config, subjectId);
                            chart.SetCreated(created);
                            chart.SetModified(lastModified);
                            break;
                        case "exam":
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "start":
                                            DateTime examStart;
                                            // TryParse failure leaves DateTime.MinValue, and that
                                            // value is still assigned, so a malformed exam start
                                            // or end becomes MinValue.
                                            DateTime.TryParse(reader.Value, out examStart);
                                            chart.ExamStart = examStart;
                                            break;
                                        case "end":
                                            DateTime examEnd;
                                            DateTime.TryParse(reader.Value, out examEnd);
                                            chart.ExamEnd = examEnd;
                                            break;
                                    }
                                }
                            }
                            // The reader returns from the attributes to the element so that
                            // ReadSubtree is scoped to `exam` and its keyword children.
                            reader.MoveToElement();
                            System.Xml.XmlReader examSubtree = reader.ReadSubtree();
                            while (examSubtree.Read())
                            {
                                // Only `keyword` elements inside `exam` are collected, in document
                                // order. Other children are read past and ignored.
                                if (examSubtree.NodeType == XmlNodeType.Element && examSubtree.LocalName == "keyword")
                                {
                                    string keyword = examSubtree.ReadString();
                                    chart.Keywords.Add(keyword);
                                }
                            }
                            break;
                        case "examiner":
                            // Any of phone, email or org missing here stays null until the
                            // post-pass replaces it with an empty string and marks the chart
                            // dirty.
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "phone":
                                            chart.ExaminerPhone = reader.Value;
                                            break;
                                        case "email":
                                            chart.ExaminerEmail = reader.Value;
                                            break;
                                        case "org":
                                            chart.ExaminerOrganization = reader.Value;
                                            break;
                                    }
                                }
                            }
                            reader.MoveToElement();
                            chart.ExaminerName = reader.ReadString();
                            break;
                        case "question":
                            // ReadSubtree does not move the outer reader. The loop below can still
                            // read the question's attributes from reader before questionTree walks
                            // the children.
                            System.Xml.XmlReader questionTree = reader.ReadSubtree();
                            {
                                QuestionType type = null;
                                string label = null;
                                // All timing values default to zero. A zero interval is later
                                // replaced by the configured default.
                                TimeSpan interval = TimeSpan.Zero;
                                TimeSpan start = TimeSpan.Zero;
                                TimeSpan end = TimeSpan.Zero;
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "type":
                                            // The question type is resolved by name through
                                            // QuestionType.GetByName. If the attribute is missing,
                                            // type stays null.
                                            type = QuestionType.GetByName(reader.Value);
                                            break;
                                        case "label":
                                            label = reader.Value;
                                            break;
                                        case "start":
                                            // Offsets are parsed by CPSUtil.GetTimeOffsetMS.
                                            // Serialize writes them as whole milliseconds with an
                                            // "ms" suffix, such as "1500ms".
                                            start = TimeSpan.FromMilliseconds(CPSUtil.GetTimeOffsetMS(reader.Value));
                                            break;
                                        case "end":
                                            end = TimeSpan.FromMilliseconds(CPSUtil.GetTimeOffsetMS(reader.Value));
                                            break;
                                        case "interval":
                                            if (chart.Version <= 6.0M)
                                            {
                                                // charts up to v6.0 encoded intervals incorrectly.
                                                int parsedInterval = CPSUtil.GetTimeOffsetMS(reader.Value);
                                                // In a chart at version 6.0 or below, an interval
                                                // without an "ms" suffix is scaled by 1000 and the
                                                // chart is marked dirty so that it is saved again in
                                                // the current form. For example, if "15" parses to
                                                // 15, the interval becomes 15000 ms. A value like
                                                // "15000ms" is kept as parsed.
                                                if (!reader.Value.EndsWith("ms", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    parsedInterval *= 1000;
                                                    chart.IsDirty = true;
                                                }
                                                interval = TimeSpan.FromMilliseconds(parsedInterval);
                                            }
                                            else
                                            {
                                                interval = TimeSpan.FromMilliseconds(CPSUtil.GetTimeOffsetMS(reader.Value));
                                            }
                                            break;
                                    }
                                }

                                string text = null;
                                string rtfText = null;
                                TimeSpan timeAnswer = TimeSpan.Zero;
                                Answer answer = null;
                                // The content type is declared once per question, not per `text`
                                // element. A second `text` child without a content-type attribute
                                // reuses the previous child's type.
                                string ct = null;
                                while (questionTree.Read())
                                {
                                    if (questionTree.NodeType == XmlNodeType.Element)
                                    {
                                        switch (questionTree.LocalName)
                                        {
                                            case "text":
                                                for (int j = 0; j < questionTree.AttributeCount; j++)
                                                {
                                                    questionTree.MoveToAttribute(j);
                                                    if (questionTree.LocalName == "content-type")
                                                    {
                                                        ct = questionTree.Value;
                                                    }
                                                }
                                                questionTree.MoveToElement();
                                                // Only plain text and RTF are recognised. Text with
                                                // any other or missing content type is skipped.
                                                if (ct == "text/plain")
                                                {
                                                    text = questionTree.ReadString();
                                                }
                                                else if (ct == "application/rtf")
                                                {
                                                    rtfText = questionTree.ReadString();
                                                }
                                                break;
                                            case "answer":
                                                // The expected answer is taken from the attribute
                                                // through Answer.FromString. If there is no answer
                                                // element, answer stays null.
                                                if (questionTree.HasAttributes)
                                                {
                                                    for (int j = 0; j < questionTree.AttributeCount; j++)
                                                    {
                                                        questionTree.MoveToAttribute(j);
                                                        switch (questionTree.LocalName)
                                                        {
                                                            case "start":
                                                                timeAnswer = TimeSpan.FromMilliseconds(CPSUtil.GetTimeOffsetMS(questionTree.Value));
                                                                break;
                                                            case "expected":
                                                                answer = Answer.FromString(questionTree.Value);
                                                                break;
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                                // A zero interval, whether missing or parsed as zero, is replaced
                                // by Question.GetDefaultInterval(Config). The constructor call
                                // below clamps end and answer time so they are never before start.
                                // For example, start 5000 ms, end 3000 ms and answer 0 ms give a
                                // question spanning 5000–5000 ms with its answer at 5000 ms.
                                if (interval == TimeSpan.Zero)
                                {
                                    interval = Question.GetDefaultInterval(Config);
                                }
                                // We had an issue where some charts were saved with negative durations. These charts would fail to open or be queued in the instrument.
                                // CPS v5.1 (and beyond) check that the durations are >=0.  We construct a question that is fixed up automatically.
                                Question question = new Question(start, end > start ? end : start, timeAnswer > start ? timeAnswer : start, interval, answer, label, type, text, rtfText);
                                // Questions are kept in document order. Ignore edits refer to them
                                // by 1-based position, and the active time region uses the first
                                // and last entries.
                                chart.Questions.Add(question);
                            }
                            break;
                        case "annotation":
                            // Unlike `question`, the annotation attributes are read only when
                            // HasAttributes is true. A missing version attribute leaves the
                            // default 5.0.
                            System.Xml.XmlReader annotationTree = reader.ReadSubtree();
                            double ypos = 0d;
                            double yoffset = 0d;
                            string label2 = null;
                            int start2 = 0;
                            decimal version2 = 5.0M;
                            string source = null;
                            string channel = null;
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "ypos":
                                            double.TryParse(reader.Value, out ypos);
                                            break;
                                        case "label":
                                            label2 = reader.Value;
                                            break;
                                        case "start":
                                            // The annotation start is kept as an integer number of
                                            // milliseconds. Serialize writes it back with an "ms"
                                            // suffix.
                                            start2 = CPSUtil.GetTimeOffsetMS(reader.Value);
                                            break;
                                        case "version":
                                            decimal.TryParse(reader.Value, out version2);
                                            break;
                                        case "channel":
                                            channel = reader.Value;
                                            break;
                                        case "source":
                                            source = reader.Value;
                                            break;
                                        case "yoffset":
                                            double.TryParse(reader.Value, out yoffset);
                                            break;
                                    }
                                }
                            }
                            string text2 = null;
                            string rtfText2 = null;
                            // As with questions, the content type carries over between `text`
                            // children of the same annotation.
                            string contentType = null;
                            while (annotationTree.Read())
                            {
                                if (annotationTree.NodeType == XmlNodeType.Element)
                                {
                                    switch (annotationTree.LocalName)
                                    {
                                        case "text":
                                            for (int j = 0; j < annotationTree.AttributeCount; j++)
                                            {
                                                annotationTree.MoveToAttribute(j);
                                                if (annotationTree.LocalName == "content-type")
                                                {
                                                    contentType = annotationTree.Value;
                                                }
                                            }
                                            annotationTree.MoveToElement();
                                            if (contentType == "text/plain")
                                            {
                                                text2 = annotationTree.ReadString();
                                            }
                                            else if (contentType == "application/rtf")
                                            {
                                                rtfText2 = annotationTree.ReadString();
                                            }
                                            break;
                                    }
                                }
                            }
                            Annotation annotation = new Annotation(start2, ypos, label2, version2, text2, rtfText2);
                            annotation.LinkedChannel = channel;
                            annotation.LinkedChannelOffset = yoffset;
                            // A source equal to the motion label maps to the shared Motion
                            // instance. Any other non-null label creates a new source object. A
                            // missing attribute means Manual. Serialize writes Source.Label back,
                            // so all three cases round-trip.
                            if (source == AnnotationSources.Motion.Label)
                            {
                                annotation.Source = AnnotationSources.Motion;
                            }
                            else if (source != null)
                            {
                                annotation.Source = new AnnotationSources(source);
                            }
                            else
                            {
                                annotation.Source = AnnotationSources.Manual;
                            }
                            chart.Annotations.Add(annotation);
                            break;
                        case "channel":
                            System.Xml.XmlReader channelReader = reader.ReadSubtree();
                            // The defaults differ on purpose: raw gain and offset default to 0,
                            // while user gain defaults to 1 so that an absent attribute leaves the
                            // displayed scale unchanged.
                            double gain = 0.0;
                            double userGain = 1.0;
                            double offset = 0.0;
                            double userOffset = 0;
                            int frequency = 0;
                            bool isVisible = true;
                            List<Edit> edits = new List<Edit>();
                            bool useActiveRanges = false;
                            bool detrendVisualization = false;
                            bool detrendExplicit = false;
                            bool filterVisualization = false;
                            if (reader.HasAttributes)
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.LocalName)
                                    {
                                        case "gain":
                                            double.TryParse(reader.Value, out gain);
                                            break;
                                        case "offset":
                                            double.TryParse(reader.Value, out offset);
                                            break;
                                        case "frequency":
                                            // Frequency is parsed by CPSUtil.GetFrequencyHz.
                                            // Serialize writes it as an integer followed by "Hz".
                                            frequency = CPSUtil.GetFrequencyHz(reader.Value);
                                            break;
                                        case "ignore":
                                            if (String.Compare(reader.Value, "true", true) == 0)
                                            {
                                                // The ignore edit uses the current channel count as
                                                // onset and its negation as offset. The count is
                                                // taken before this channel is added. For example,
                                                // with two channels already loaded this produces
                                                // Edit(Ignore, 2, -2).
                                                edits.Add(new Edit(EditType.Ignore, chart.ChannelsCount, -chart.ChannelsCount));
                                            }
                                            break;
                                        case "usergain":
                                            double.TryParse(reader.Value, out userGain);
                                            break;
                                        case "useroffset":
                                            // The version checked here is whatever the `version`
                                            // element set earlier. If that element comes after the
                                            // channel, the default version 0 applies, and the
                                            // offset is forced to 0.0.
                                            if (chart.Version <= 6.1M)
                                            {
                                                // charts up to v6.1 may carry a stale useroffset; force it to 0.0.
                                                userOffset = 0.0;
                                            }
                                            else
                                            {
                                                double.TryParse(reader.Value, out userOffset);
                                            }
                                            break;
                                        case "visible":
                                            // bool.TryParse writes false on failure, so a
                                            // malformed `visible` value hides the channel. Only a
                                            // missing attribute keeps the default true.
                                            bool.TryParse(reader.Value, out isVisible);
                                            break;
                                        case "detrend":
                                            {
                                                // detrendExplicit is set only when the value parses.
                                                // An unparsable value is treated like an absent one
                                                // and falls through to the default rule applied
                                                // after the subtree is read.
                                                if (bool.TryParse(reader.Value, out bool detrend))
                                                {
                                                    detrendVisualization = detrend;
                                                    detrendExplicit = true;
                                                }
                                            }
                                            break;
                                        case "filter":
                                            {
                                                if (bool.TryParse(reader.Value, out bool filter))
                                                {
                                                    filterVisualization = filter;
                                                }
                                            }
                                            break;
                                        case "enable-active-range":
                                            {
                                                if (bool.TryParse(reader.Value, out bool v))
                                                {
                                                    useActiveRanges = v;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            // rawData stays null unless a `data` element is both base64-encoded
                            // and gzip-compressed. In that case the channel is created with no
                            // samples loaded.
                            byte[] rawData = null;
                            // start by assuming the channel is a thoracic respiration channel.
                            SignalDescriptor.DescriptorType inputType = SignalDescriptor.DescriptorType.Respiration;
                            SignalDescriptor.DescriptorMethod inputMethod = SignalDescriptor.DescriptorMethod.Pneumatic;
                            SignalDescriptor.DescriptorArea inputArea = SignalDescriptor.DescriptorArea.Thoracic;
                            // -1 marks a cuff pressure that was not present. Only values other
                            // than -1 overwrite the chart-level pressures.
                            int attributeBeginCuffPressure = -1;
                            int attributeEndCuffPressure = -1;
                            setInt processAttribute = null;
                            string attributeName = null;
                            string attributeValue = null;
                            string dataType = null;
                            string dataContentType = null;
                            string dataContentEncoding = null;
                            // Collects every named `attribute` element for this channel.
                            // Dictionary.Add throws ArgumentException if the same name appears
                            // twice in one channel, so duplicate names fail the whole load.
                            Dictionary<string, string> otherAttributes = new Dictionary<string, string>();
                            while (channelReader.Read())
                            {
                                if (channelReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (channelReader.LocalName)
                                    {
                                        case "signal":
                                            if (channelReader.HasAttributes)
                                            {
                                                for (int i = 0; i < channelReader.AttributeCount; i++)
                                                {
                                                    channelReader.MoveToAttribute(i);
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "type":
                                                            // Each attribute is converted by its own
                                                            // SignalDescriptor parser. Attributes left out keep
                                                            // the defaults above.
                                                            inputType = SignalDescriptor.TypeFromString(channelReader.Value);
                                                            break;
                                                        case "method":
                                                            inputMethod = SignalDescriptor.MethodFromString(channelReader.Value);
                                                            break;
                                                        case "area":
                                                            inputArea = SignalDescriptor.AreaFromString(channelReader.Value);
                                                            break;
                                                        case "moniker":
                                                            string moniker = channelReader.Value;
                                                            break;
                                                    }
                                                }
                                            }
                                            break;
                                        case "edits":
                                            System.Xml.XmlReader editReader = channelReader.ReadSubtree();
                                            // The first Read positions editReader on the `edits`
                                            // element itself, so the loop below sees only its
                                            // descendants.
                                            editReader.Read();
                                            double editversion = 5.0;
                                            while (editReader.Read())
                                            {
                                                // The type, bounds and enabled flag are reset on
                                                // each node. Any element child creates an edit, so
                                                // an element with an unlisted name becomes a Clip
                                                // with onset and offset 0.
                                                EditType type = EditType.Clip;
                                                int start = 0;
                                                int end = 0;
                                                bool enable = true;
                                                if (editReader.NodeType == XmlNodeType.Element)
                                                {
                                                    switch (editReader.LocalName)
                                                    {
                                                        case "clip":
                                                            type = EditType.Clip;
                                                            if (editReader.HasAttributes)
                                                            {
                                                                for (int i = 0; i < editReader.AttributeCount; i++)
                                                                {
                                                                    editReader.MoveToAttribute(i);
                                                                    switch (editReader.LocalName)
                                                                    {
                                                                        case "version":
                                                                            double.TryParse(editReader.Value, out editversion);
                                                                            break;
                                                                        case "enabled":
                                                                            bool.TryParse(editReader.Value, out enable);
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            // A clip stores its point in the element text, which
                                                            // Serialize writes from Onset. End stays 0. A
                                                            // non-numeric text leaves start at 0.
                                                            int.TryParse(editReader.ReadString(), out start);
                                                            break;
                                                        case "ignore":
                                                            type = EditType.Ignore;
                                                            if (editReader.HasAttributes)
                                                            {
                                                                for (int i = 0; i < editReader.AttributeCount; i++)
                                                                {
                                                                    editReader.MoveToAttribute(i);
                                                                    switch (editReader.LocalName)
                                                                    {
                                                                        case "version":
                                                                            double.TryParse(editReader.Value, out editversion);
                                                                            break;
                                                                        case "enabled":
                                                                            bool.TryParse(editReader.Value, out enable);
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            // The label is matched case-insensitively against
                                                            // questions already loaded, so `question` elements
                                                            // must come before the channel. A match at index 2
                                                            // gives start = end = 3 (1-based). No match leaves
                                                            // both at 0.
                                                            string questionLabel = editReader.ReadString();
                                                            for (int j = 0; j < chart.Questions.Count; j++)
                                                            {
                                                                if (String.Compare(chart.Questions[j].Label, questionLabel, true) == 0)
                                                                {
                                                                    start = j + 1;
                                                                    end = start; // the ignore region is bracketed by questions.
                                                                    break;
                                                                }
                                                            }
                                                            break;
                                                        case "interpolate":
                                                            type = EditType.Interpolate;
                                                            if (editReader.HasAttributes)
                                                            {
                                                                for (int i = 0; i < editReader.AttributeCount; i++)
                                                                {
                                                                    editReader.MoveToAttribute(i);
                                                                    switch (editReader.LocalName)
                                                                    {
                                                                        case "onset":
                                                                            // Interpolate and move edits take their bounds from
                                                                            // onset and offset attributes, parsed as millisecond
                                                                            // offsets just like the question times.
                                                                            start = CPSUtil.GetTimeOffsetMS(editReader.Value);
                                                                            break;
                                                                        case "offset":
                                                                            end = CPSUtil.GetTimeOffsetMS(editReader.Value);
                                                                            break;
                                                                        case "version":
                                                                            double.TryParse(editReader.Value, out editversion);
                                                                            break;
                                                                        case "enabled":
                                                                            bool.TryParse(editReader.Value, out enable);
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        case "move":
                                                            type = EditType.Move;
                                                            if (editReader.HasAttributes)
                                                            {
                                                                for (int i = 0; i < editReader.AttributeCount; i++)
                                                                {
                                                                    editReader.MoveToAttribute(i);
                                                                    switch (editReader.LocalName)
                                                                    {
                                                                        case "onset":
                                                                            start = CPSUtil.GetTimeOffsetMS(editReader.Value);
                                                                            break;
                                                                        case "offset":
                                                                            end = CPSUtil.GetTimeOffsetMS(editReader.Value);
                                                                            break;
                                                                        case "version":
                                                                            double.TryParse(editReader.Value, out editversion);
                                                                            break;
                                                                        case "enabled":
                                                                            bool.TryParse(editReader.Value, out enable);
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                    }
                                                    Edit edit = new Edit(type, start, end);
                                                    edit.Enabled = enable;
                                                    edits.Add(edit);
                                                }
                                            }
                                            break;
                                        case "data":
                                            if (channelReader.HasAttributes)
                                            {
                                                for (int i = 0; i < channelReader.AttributeCount; i++)
                                                {
                                                    channelReader.MoveToAttribute(i);
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "content-type":
                                                            dataContentType = channelReader.Value;
                                                            break;
                                                        case "type":
                                                            dataType = channelReader.Value;
                                                            break;
                                                        case "content-encoding":
                                                            dataContentEncoding = channelReader.Value;
                                                            break;
                                                    }
                                                }
                                            }
                                            channelReader.MoveToElement();
                                            string dataStr = channelReader.ReadString();
                                            byte[] dataBytes = null;
                                            // Only base64 content is decoded.
                                            // Convert.FromBase64String throws FormatException on
                                            // malformed text, and this aborts the whole load.
                                            if (String.Compare(dataContentEncoding, "base64", true) == 0)
                                            {
                                                dataBytes = Convert.FromBase64String(dataStr);
                                            }

                                            if (dataBytes != null)
                                            {
                                                // Only gzip content is decompressed. Base64 data
                                                // with any other content type leaves rawData null.
                                                if (String.Compare(dataContentType, "application/x-gzip", true) == 0)
                                                {
                                                    // The input MemoryStream is read-only over the
                                                    // decoded bytes. The GZipStream disposes it, and the
                                                    // whole decompressed payload is copied into a
                                                    // growable buffer.
                                                    using (GZipStream zippedData = new GZipStream(new MemoryStream(dataBytes, 0, dataBytes.Length, false, true), CompressionMode.Decompress, false))
                                                    using (MemoryStream uncompressedData = new MemoryStream())
                                                    {
                                                        zippedData.CopyTo(uncompressedData);
                                                        rawData = uncompressedData.ToArray();
                                                    }
                                                }
                                            }
                                            break;

                                        case "attribute":
                                            // State is reset for each `attribute` element, so a
                                            // setter chosen for one element never fires for the
                                            // next.
                                            attributeName = "";
                                            attributeValue = "";
                                            processAttribute = null;
                                            if (channelReader.HasAttributes)
                                            {
                                                for (int i = 0; i < channelReader.AttributeCount; i++)
                                                {
                                                    channelReader.MoveToAttribute(i);
                                                    switch (channelReader.LocalName)
                                                    {
                                                        case "name":
                                                            attributeName = channelReader.Value;
                                                            if (String.Compare(channelReader.Value, "begincuffpressure", true) == 0)
                                                            {
                                                                // The delegate captures a local of the channel case,
                                                                // so a converted pressure lands in
                                                                // attributeBeginCuffPressure of the channel being
                                                                // read.
                                                                processAttribute = delegate (int value) { attributeBeginCuffPressure = value; };
                                                            }
                                                            else if (String.Compare(channelReader.Value, "endcuffpressure", true) == 0)
                                                            {
                                                                processAttribute = delegate (int value) { attributeEndCuffPressure = value; };
                                                            }
                                                            break;
                                                        case "value":
                                                            attributeValue = channelReader.Value;
                                                            // The mmHg conversion runs only when a known name
                                                            // came before the value in attribute order. The
                                                            // setter is reset for each attribute element.
                                                            if (processAttribute != null)
                                                            {
                                                                // CPSUtil.GetMmHg parses the value. Serialize writes
                                                                // these values as an integer followed by "mmHg".
                                                                int mmHg = CPSUtil.GetMmHg(channelReader.Value);
                                                                processAttribute(mmHg);
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                            // Every named attribute is kept as a raw string,
                                            // including the two cuff-pressure ones. They are also
                                            // stored on the channel through SetAttribute further
                                            // down.
                                            if (attributeName != "")
                                            {
                                                otherAttributes.Add(attributeName, attributeValue);
                                            }
                                            break;
                                    }
                                }
                            }
                            SignalDescriptor sd = new SignalDescriptor(inputType, inputMethod, inputArea);
                            Channel ch = new Channel(sd, null, gain, offset, frequency);
                            // The cuff pressures are chart-level values. If several channels carry
                            // them, the last channel read decides.
                            if (attributeBeginCuffPressure != -1)
                            {
                                chart.BeginCuffPressure = attributeBeginCuffPressure;
                            }
                            if (attributeEndCuffPressure != -1)
                            {
                                chart.EndCuffPressure = attributeEndCuffPressure;
                            }
                            if (rawData != null)
                            {
                                // The sample format is chosen by the `type` attribute,
                                // case-insensitively. An unrecognised type leaves the data empty
                                // even when bytes were decoded. Serialize always writes binary64.
                                if (String.Compare(dataType, "binary64", true) == 0)
                                {
                                    ch.Data.SetDataFromBinary64ByteArray(rawData);
                                }
                                else if (String.Compare(dataType, "binary32", true) == 0)
                                {
                                    ch.Data.SetDataFromBinary32ByteArray(rawData);
                                }
                                else if (String.Compare(dataType, "long", true) == 0)
                                {
                                    ch.Data.SetDataFromInt64ByteArray(rawData);
                                }
                                else if (String.Compare(dataType, "integer", true) == 0)
                                {
                                    ch.Data.SetDataFromInt32ByteArray(rawData);
                                }
                            }
                            // The edits filter is always on. Detrend and highpass are added
                            // according to the flags gathered above.
                            DataFilterType filters = (DataFilterType.Edits);
                            // Explicit true enables detrend and explicit false leaves it off. When
                            // the attribute was absent or unparsable, only photoplethysmography
                            // channels get detrend. In that case the chart is marked dirty, so the
                            // next save writes the attribute explicitly.
                            if (detrendVisualization)
                            {
                                filters |= DataFilterType.Detrend;
                            }
                            else if (detrendExplicit == false)
                            {
                                // channel detrend value was not explicitly specified, set it to the default.
                                if (ch.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                                {
                                    filters |= DataFilterType.Detrend;
                                    chart.IsDirty = true; // indicate that the chart needs to be re-saved to persist this.
                                }
                            }
                            if (filterVisualization)
                            {
                                filters |= DataFilterType.Highpass;
                            }

                            ch.UserGain = userGain;
                            ch.UserOffset = userOffset;
                            ch.IsVisible = isVisible;
                            chart.AddChannel(ch);
                            // The dirty flag is saved before AddEdits and restored after it.
                            // Whatever AddEdits does to IsDirty is undone, so loading edits alone
                            // never makes the chart appear modified.
                            isDirty = chart.IsDirty;
                            ch.AddEdits(edits);
                            chart.IsDirty = isDirty;
                            // The filter mask is applied without raising events, which avoids
                            // notifying listeners while the chart is still being built.
                            ch.SetFilterMaskWithoutRaisingEvents(filters);

                            // If we have not already applied stimulus ranges for this signal, apply them.
                            if (!activeTimeRegions.ContainsKey(ch.SignalDescriptor))
                            {
                                // The first channel of each signal descriptor decides whether that
                                // descriptor uses active ranges. Later channels with the same
                                // descriptor are ignored here.
                                activeTimeRegions.Add(ch.SignalDescriptor, useActiveRanges);
                            }

                            foreach (var item in otherAttributes)
                            {
                                ch.SetAttribute(item.Key, item.Value);
                            }
                            break;
                        case "video":
                            // Trim always returns a string, so only the empty check matters. Blank
                            // video references are dropped.
                            var vidref = reader.ReadString().Trim();
                            if (vidref != null && vidref != string.Empty)
                            {
                                chart.VideoFiles.Add(vidref);
                            }
                            break;
                    }
                }
            }
            // A chart older than the latest version is relabelled as latest and marked dirty, so
            // saving rewrites it in the current format.
            if (chart.Version < Chart.LatestChartVersion)
            {
                chart.IsDirty = true;
                chart.Version = Chart.LatestChartVersion;
            }
            // Examiner fields left unset by a missing attribute are filled with empty strings, and
            // the chart is marked dirty.
            if (chart.ExaminerPhone == null)
            {
                chart.ExaminerPhone = string.Empty;
                chart.IsDirty = true;
            }
            if (chart.ExaminerOrganization == null)
            {
                chart.ExaminerOrganization = string.Empty;
                chart.IsDirty = true;
            }
            if (chart.ExaminerEmail == null)
            {
                chart.ExaminerEmail = string.Empty;
                chart.IsDirty = true;
            }
            // The dirty state is captured before the active-region loop and restored after it, so
            // assigning ActiveTimeRegion does not count as a modification.
            isDirty = chart.IsDirty;
            // By default, we're operating on the WHOLE dataset.
            // Apply any necessary time restrictions using Questions to remove unwanted
            // time regions at the start and end (remember pretest and post test data is
            // saved in the chart.)
            // Set the indexes so that we only show data starting with the first question
            // and ending with the last question.
            for (int i = 0; i < chart.ChannelsCount; i++)
            {
                // Each channel starts with the whole recording. It is narrowed only when there are
                // at least two questions and its descriptor's flag is true.
                Channel channel = chart.GetChannel(i);
                channel.ActiveTimeRegion = TimeRange.Whole;
                if (chart.Questions != null && chart.Questions.Count > 1)
                {
                    // Every channel's descriptor was entered into activeTimeRegions by the channel
                    // case, so this lookup finds an entry.
                    if (activeTimeRegions[channel.SignalDescriptor] == true)
                    {

                        TimeOffset start = TimeOffset.FromBeggining(chart.Questions[0].TimeOnset);
                        // The range runs from the first question's onset to the last question's
                        // offset. If the first onset is 10 s and the last offset is 200 s, the
                        // range is 10–200 s. If the last offset does not lie after the first
                        // onset, the last onset is used instead. If neither lies after it, the
                        // region stays Whole.
                        if (chart.Questions[chart.Questions.Count - 1].TimeOffset > chart.Questions[0].TimeOnset)
                        {
                            TimeOffset end = TimeOffset.FromBeggining(chart.Questions[chart.Questions.Count - 1].TimeOffset);
                            channel.ActiveTimeRegion = new TimeRange(start, end);
                        }
                        else if (chart.Questions[chart.Questions.Count - 1].TimeOnset > chart.Questions[0].TimeOnset)
                        {
                            TimeOffset end = TimeOffset.FromBeggining(chart.Questions[chart.Questions.Count - 1].TimeOnset);
                            channel.ActiveTimeRegion = new TimeRange(start, end);
                        }
                    }
                }
            }
            chart.IsDirty = isDirty;
            if (chart.RequiresNewerSoftware)
            {
                // make sure IsDirty = false because the chart requires a newer software present before it can be resaved.
                // Otherwise, we might end up automatically resaving it (since you can do that without selecting "Save As
                // to a different name").
                chart.IsDirty = false;
            }
            return chart;
        }

        /// <summary>
        /// See <see cref="Serializer{T}.Serialize(T, Stream)"/>.
        /// </summary>
        protected override void Serialize(Chart chart, Stream stream)
        {
            // The check runs before anything is built or written, so a refused chart leaves the
            // output stream untouched.
            if (chart.RequiresNewerSoftware)
            {
                // verify that chart can be opened in the current software
                throw new InvalidOperationException("Cannot save chart (" + chart.ChartId + "): requires newer software version");
            }
            // ns is the standard XML Schema instance namespace, used for the xsi:schemaLocation
            // attribute. ns0 is the chart namespace given to every element created below.
            string ns = "http://www.w3.org/2001/XMLSchema-instance";
            string ns0 = "http://www.vendor.example/cps/chart";
            XmlDocument doc = new XmlDocument();
            System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace(String.Empty, ns0);
            nsmgr.AddNamespace("xsi", ns);

            XmlElement chartDigestOutputElement;
            // Each question's hash and each channel data block's hash are XORed into this buffer.
            // The result becomes the chart-level digest-v1 value.
            XorBuffer chartDigest = new XorBuffer();
            // lastDigest holds the digest from the chart's existing metadata, so the new digest
            // can be compared with it at the end.
            string lastDigest = string.Empty;

            XmlElement xmlnode = doc.CreateElement("chart", ns0);
            XmlAttribute xsns = null;
            xsns = doc.CreateAttribute("xmlns:xsi");
            xsns.Value = ns;
            xmlnode.Attributes.Append(xsns);
            XmlAttribute attcsl = doc.CreateAttribute("xsi", "schemaLocation", ns);
            attcsl.Value = ns0 + " chart.xsd";
            xmlnode.Attributes.Append(attcsl);
            XmlAttribute attcre = doc.CreateAttribute("created");
            // RoundtripKind keeps the DateTimeKind in the text, so local and UTC timestamps
            // survive the round trip through DateTime.TryParse on load.
            attcre.Value = XmlConvert.ToString(chart.Created, XmlDateTimeSerializationMode.RoundtripKind);
            xmlnode.Attributes.Append(attcre);
            XmlAttribute attlmor = doc.CreateAttribute("modified");
            attlmor.Value = XmlConvert.ToString(chart.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            xmlnode.Attributes.Append(attlmor);
            xmlnode.SetAttribute("id", chart.ChartId);

            XmlElement xmlnode1 = doc.CreateElement("version", ns0);
            // The version is written with the decimal's default formatting. Deserialize reads it
            // back with decimal.TryParse.
            xmlnode1.AppendChild(doc.CreateTextNode("" + chart.Version));
            xmlnode.AppendChild(xmlnode1);

            if (chart.Label != null && chart.Label != string.Empty)
            {
                xmlnode1 = doc.CreateElement("label", ns0);
                xmlnode1.AppendChild(doc.CreateTextNode(chart.Label.Trim()));
                xmlnode.AppendChild(xmlnode1);
            }

            // The product name and version come from the entry assembly's attributes, with fixed
            // fallbacks. If GetEntryAssembly returns null, the metadata entry is still written
            // with the default name and no version.
            var productName = "CPSPro Fusion";
            var version = "";
            var versionUpdated = false;
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    foreach (var attribute in assembly.GetCustomAttributes(false))
                    {
                        if (attribute is AssemblyProductAttribute prodAttr)
                        {
                            productName = prodAttr.Product;
                        }
                    }

                    // A null assembly version leaves just " v" after the product name.
                    version = " v" + assembly.GetName().Version?.ToString();
                }
                xmlnode1 = doc.CreateElement("metadata", ns0);
                xmlnode1.AppendChild(doc.CreateTextNode("last-modified-with=" + productName + version));
                xmlnode.AppendChild(xmlnode1);
                // versionUpdated becomes true only after the fresh entry is appended. If anything
                // above throws, the old last-modified-with entries are kept, because the loop
                // below does not skip them.
                versionUpdated = true;
            }
            catch
            {
            }

            // Stored metadata is copied in order with three exceptions. Stale last-modified-with
            // entries are dropped once a fresh one exists. The digest entry is captured rather
            // than written, because Substring(10) removes exactly the "digest-v1=" prefix. The
            // presentation mode is written separately.
            foreach (string s in chart.Metadata)
            {
                // skip this data if it is already included.
                if (versionUpdated && s.StartsWith("last-modified-with=", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                if (s.StartsWith("digest-v1=", StringComparison.InvariantCultureIgnoreCase))
                {
                    // save the original digest of the file so we can verify it against our digest below
                    lastDigest = s.Substring(10);
                }
                else if (s.StartsWith("stimulus-presentation-mode="))
                {
                    // this is handled separately as a StimulusPresentationMode instance
                    continue;
                }
                else
                {
                    xmlnode1 = doc.CreateElement("metadata", ns0);
                    xmlnode1.AppendChild(doc.CreateTextNode(s.Trim()));
                    xmlnode.AppendChild(xmlnode1);
                }
            }

            // The presentation mode is always written. When it is null the entry ends right after
            // the '=', and Deserialize passes that empty suffix to StimulusPresentationMode.From.
            var xmlStimulusPresentationMetadataNode = doc.CreateElement("metadata", ns0);
            var stimulusPresentationModeMetadata = $"stimulus-presentation-mode={chart.StimulusPresentationMode?.ToString()}";
            xmlStimulusPresentationMetadataNode.AppendChild(doc.CreateTextNode(stimulusPresentationModeMetadata));
            xmlnode.AppendChild(xmlStimulusPresentationMetadataNode);

            // The digest element is appended now to fix its position in the output. Its text is
            // only added after all questions and channels have been hashed.
            chartDigestOutputElement = doc.CreateElement("metadata", ns0);
            xmlnode.AppendChild(chartDigestOutputElement);

            xmlnode1 = doc.CreateElement("vendor", ns0);
            // The vendor element always receives this fixed text. Chart.Vendor read on load is not
            // written back.
            xmlnode1.AppendChild(doc.CreateTextNode("Examplesoft CPS v5.0"));
            xmlnode.AppendChild(xmlnode1);

            xmlnode1 = doc.CreateElement("instrument", ns0);
            // Capture rate is written with three decimals using the current culture. Deserialize
            // parses it with double.TryParse under the current culture.
            xmlnode1.SetAttribute("capture-rate", chart.CaptureRate.ToString("0.000"));
            if (chart.InstrumentSerialNumber != null)
            {
                xmlnode1.SetAttribute("serial", chart.InstrumentSerialNumber);
            }
            if (chart.InstrumentFirmware != null)
            {
                xmlnode1.SetAttribute("firmware", chart.InstrumentFirmware);
            }
            // Enum.GetName returns null for a value that is not a defined member, which makes the
            // instrument element empty.
            xmlnode1.AppendChild(doc.CreateTextNode(Enum.GetName(typeof(InstrumentType), chart.Instrument)));
            xmlnode.AppendChild(xmlnode1);

            xmlnode1 = doc.CreateElement("subject", ns0);
            xmlnode1.AppendChild(doc.CreateTextNode(chart.SubjectId));
            xmlnode.AppendChild(xmlnode1);

            xmlnode1 = doc.CreateElement("exam", ns0);
            xmlnode1.SetAttribute("start", XmlConvert.ToString(chart.ExamStart, XmlDateTimeSerializationMode.RoundtripKind));
            xmlnode1.SetAttribute("end", XmlConvert.ToString(chart.ExamEnd, XmlDateTimeSerializationMode.RoundtripKind));

            foreach (string keyword in chart.Keywords)
            {
                XmlElement kw = doc.CreateElement("keyword", ns0);
                kw.AppendChild(doc.CreateTextNode(keyword));
                xmlnode1.AppendChild(kw);
            }
            xmlnode.AppendChild(xmlnode1);

            xmlnode1 = doc.CreateElement("examiner", ns0);
            // Null examiner fields are written as empty strings, matching the defaults Deserialize
            // fills in.
            xmlnode1.SetAttribute("phone", chart.ExaminerPhone ?? string.Empty);
            xmlnode1.SetAttribute("email", chart.ExaminerEmail ?? string.Empty);
            xmlnode1.SetAttribute("org", chart.ExaminerOrganization ?? string.Empty);
            xmlnode1.AppendChild(doc.CreateTextNode(chart.ExaminerName));
            xmlnode.AppendChild(xmlnode1);

            foreach (Question question in chart.Questions)
            {
                // Each question gets its own digest. The UTF-8 bytes of its type, label, start,
                // end, interval, plain text, answer time and expected answer are XORed together in
                // this order. The SHA-256 of the result is stored on the element and folded into
                // the chart digest.
                XorBuffer questionDigest = new XorBuffer();
                XmlElement questionOutputElement = doc.CreateElement("question", ns0);
                questionOutputElement.SetAttribute("type", question.Type.ToString());
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(question.Type.ToString()));
                questionOutputElement.SetAttribute("label", question.Label);
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(question.Label));
                // Times are truncated to whole milliseconds by the int cast, so 1234.9 ms is
                // written as "1234ms". The same truncated text feeds the digest.
                questionOutputElement.SetAttribute("start", string.Format("{0}ms", (int)question.TimeOnset.TotalMilliseconds));
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}ms", (int)question.TimeOnset.TotalMilliseconds)));
                questionOutputElement.SetAttribute("end", string.Format("{0}ms", (int)question.TimeOffset.TotalMilliseconds));
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}ms", (int)question.TimeOffset.TotalMilliseconds)));
                questionOutputElement.SetAttribute("interval", string.Format("{0}ms", (int)question.TimeInterval.TotalMilliseconds));
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}ms", (int)question.TimeInterval.TotalMilliseconds)));

                // Only the plain-text form of the question is written. Encoding.GetBytes throws
                // ArgumentNullException for a null string, so a question with null Text or Label
                // makes the whole save throw.
                XmlElement questionTextOutputElement = doc.CreateElement("text", ns0);
                questionTextOutputElement.SetAttribute("content-type", "text/plain");
                questionTextOutputElement.AppendChild(doc.CreateTextNode(question.Text));
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(question.Text));
                questionOutputElement.AppendChild(questionTextOutputElement);

                xmlnode1 = doc.CreateElement("answer", ns0);
                xmlnode1.SetAttribute("start", string.Format("{0}ms", (int)question.TimeAnswer.TotalMilliseconds));
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}ms", (int)question.TimeAnswer.TotalMilliseconds)));
                // The expected answer is written with ToString, which Answer.FromString reads back
                // on load.
                xmlnode1.SetAttribute("expected", question.Answer.ToString());
                questionDigest.Xor(System.Text.Encoding.UTF8.GetBytes(question.Answer.ToString()));
                questionOutputElement.AppendChild(xmlnode1);
                using (SHA256 questionSHA = SHA256.Create())
                {
                    var questionSum = questionSHA.ComputeHash(questionDigest.ToArray());
                    chartDigest.Xor(questionSum);
                    // The digest attribute is prefixed with the hash and encoding names, and the
                    // same prefix is used on data elements and on the chart digest.
                    questionOutputElement.SetAttribute("digest", "SHA256$Base64:" + Convert.ToBase64String(questionSum));
                }

                xmlnode.AppendChild(questionOutputElement);
            }

            foreach (Annotation annotation in chart.Annotations)
            {
                XmlElement annotationOutputElement = doc.CreateElement("annotation", ns0);
                annotationOutputElement.SetAttribute("ypos", annotation.YPos.ToString());
                annotationOutputElement.SetAttribute("label", annotation.Label);
                // The start is written as integer milliseconds plus "ms", the form
                // CPSUtil.GetTimeOffsetMS parses on load.
                annotationOutputElement.SetAttribute("start", annotation.TimeOffset.ToString() + "ms");
                // The version is written with two decimals, such as 5.00. The load default of 5.0
                // applies only when the attribute is missing.
                annotationOutputElement.SetAttribute("version", annotation.Version.ToString("0.00"));
                annotationOutputElement.SetAttribute("yoffset", annotation.LinkedChannelOffset.ToString());
                if (annotation.Source != null)
                {
                    annotationOutputElement.SetAttribute("source", annotation.Source.Label);
                }
                annotationOutputElement.SetAttribute("channel", annotation.LinkedChannel);

                // Plain text and RTF each become their own `text` element, and only when
                // non-empty. On load, the content-type attribute routes each element back to the
                // right field.
                if (annotation.Text != null && !annotation.Text.Equals(string.Empty))
                {
                    XmlElement annotationTextOutputElement = doc.CreateElement("text", ns0);
                    annotationTextOutputElement.SetAttribute("content-type", "text/plain");
                    annotationTextOutputElement.AppendChild(doc.CreateTextNode(annotation.Text));
                    annotationOutputElement.AppendChild(annotationTextOutputElement);
                }
                if (annotation.Rtf != null && !annotation.Rtf.Equals(string.Empty))
                {
                    XmlElement annotationRtfOutputElement = doc.CreateElement("text", ns0);
                    annotationRtfOutputElement.SetAttribute("content-type", "application/rtf");
                    annotationRtfOutputElement.AppendChild(doc.CreateTextNode(annotation.Rtf));
                    annotationOutputElement.AppendChild(annotationRtfOutputElement);
                }
                xmlnode.AppendChild(annotationOutputElement);
            }

            foreach (Channel channel in chart.GetChannelsEnumerable())
            {
                XmlElement channelOutputElement = doc.CreateElement("channel", ns0);
                channelOutputElement.SetAttribute("gain", channel.Gain.ToString());
                channelOutputElement.SetAttribute("offset", channel.Offset.ToString());
                channelOutputElement.SetAttribute("frequency", channel.Frequency.ToString() + "Hz");
                channelOutputElement.SetAttribute("usergain", channel.UserGain.ToString());
                channelOutputElement.SetAttribute("useroffset", channel.UserOffset.ToString());
                // Booleans are written in lower case, which bool.TryParse accepts on load.
                channelOutputElement.SetAttribute("visible", channel.IsVisible.ToString().ToLower());
                channelOutputElement.SetAttribute("detrend", ((channel.FilterMask & DataFilterType.Detrend) != 0).ToString().ToLower());
                channelOutputElement.SetAttribute("filter", ((channel.FilterMask & DataFilterType.Highpass) != 0).ToString().ToLower());
                // The flag is true only for a restricted region. A channel that Deserialize
                // narrowed to the question span therefore saves true, and one left Whole or
                // Unspecified saves false.
                var activeTimeRangeValid = channel.ActiveTimeRegion != TimeRange.Whole && channel.ActiveTimeRegion != TimeRange.Unspecified;
                channelOutputElement.SetAttribute("enable-active-range", activeTimeRangeValid.ToString().ToLower());
                xmlnode1 = doc.CreateElement("signal", ns0);
                xmlnode1.SetAttribute("type", channel.SignalDescriptor.GetTypeAsString());
                xmlnode1.SetAttribute("method", channel.SignalDescriptor.GetMethodAsString());
                xmlnode1.SetAttribute("area", channel.SignalDescriptor.GetAreaAsString());
                string moniker = channel.SignalDescriptor.ToCPSMonikerString();
                if (moniker != null)
                {
                    xmlnode1.SetAttribute("moniker", moniker);
                }
                channelOutputElement.AppendChild(xmlnode1);

                // The edits element is omitted entirely when the channel has no edits. On load,
                // the edit list is then empty.
                if (channel.EditsCount > 0)
                {
                    XmlElement edits = doc.CreateElement("edits", ns0);
                    foreach (Edit edit in channel.GetEditsEnumerable())
                    {
                        XmlElement editElement = null;
                        if (edit.Type == EditType.Clip)
                        {
                            editElement = doc.CreateElement("clip", ns0);
                            // A clip writes its onset as element text, which the load path parses
                            // back into start.
                            editElement.AppendChild(doc.CreateTextNode("" + edit.Onset));
                        }
                        else if (edit.Type == EditType.Ignore)
                        {
                            editElement = doc.CreateElement("ignore", ns0);
                            // A negative onset with a positive offset names question -Onset-1, so
                            // Onset -3 names Questions[2]. The second test reduces to both values
                            // being positive. It names Questions[Onset-1], so a loaded edit with
                            // start = end = 3 again names Questions[2]. Other combinations produce
                            // an ignore element with no text.
                            if (edit.Onset < 0 && edit.Offset > 0)
                            {
                                string label = chart.Questions[(-edit.Onset) - 1].Label;
                                editElement.AppendChild(doc.CreateTextNode(label));
                            }
                            else if ((edit.Onset < 0 || edit.Offset > 0) && (edit.Onset > 0 && edit.Offset > 0))
                            {
                                string label = chart.Questions[edit.Onset - 1].Label;
                                editElement.AppendChild(doc.CreateTextNode(label));
                            }
                        }
                        else if (edit.Type == EditType.Interpolate)
                        {
                            editElement = doc.CreateElement("interpolate", ns0);
                            editElement.SetAttribute("onset", edit.Onset.ToString() + "ms");
                            editElement.SetAttribute("offset", edit.Offset.ToString() + "ms");
                        }
                        else if (edit.Type == EditType.Move)
                        {
                            editElement = doc.CreateElement("move", ns0);
                            editElement.SetAttribute("onset", edit.Onset.ToString() + "ms");
                            editElement.SetAttribute("offset", edit.Offset.ToString() + "ms");
                        }
                        // Only the four handled edit types are written. Each gets an explicit
                        // enabled attribute, which the load path reads with bool.TryParse.
                        if (editElement != null)
                        {
                            if (edit.Enabled)
                            {
                                editElement.SetAttribute("enabled", "true");
                            }
                            else
                            {
                                editElement.SetAttribute("enabled", "false");
                            }
                            edits.AppendChild(editElement);
                        }
                    }
                    channelOutputElement.AppendChild(edits);
                }
                // Channel data is always written the same way: 64-bit samples, gzip-compressed,
                // then base64-encoded. This is the one combination the load path fully decodes for
                // every data type.
                XmlElement dataElement = doc.CreateElement("data", ns0);
                dataElement.SetAttribute("content-type", "application/x-gzip");
                dataElement.SetAttribute("type", "binary64");
                dataElement.SetAttribute("content-encoding", "base64");

                byte[] ba = channel.RawData.ConvertToByteArray();
                string base64 = string.Empty;
                using (System.IO.MemoryStream compressedDataBuf = new System.IO.MemoryStream())
                {
                    // leaveOpen is true, so closing the GZipStream writes the gzip trailer while
                    // the MemoryStream stays usable. Length bounds the GetBuffer array, because
                    // the buffer can be larger than the written bytes.
                    using (System.IO.Compression.GZipStream zippedData = new System.IO.Compression.GZipStream(compressedDataBuf, System.IO.Compression.CompressionMode.Compress, true))
                    {
                        zippedData.Write(ba, 0, ba.Length);
                        zippedData.Close();
                    }
                    base64 = Convert.ToBase64String(compressedDataBuf.GetBuffer(), 0, (int)compressedDataBuf.Length);
                    compressedDataBuf.Close();
                }
                // The base64 text goes into a CDATA section. The data digest below is computed
                // over the UTF-8 bytes of that text, not over the raw samples.
                XmlCDataSection cdataSection = doc.CreateCDataSection(base64);
                dataElement.AppendChild(cdataSection);
                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(cdataSection.Data);
                using (SHA256 dataSHA = SHA256.Create())
                {
                    var dataSum = dataSHA.ComputeHash(dataBytes);
                    chartDigest.Xor(dataSum);
                    dataElement.SetAttribute("digest", "SHA256$Base64:" + Convert.ToBase64String(dataSum));
                }
                channelOutputElement.AppendChild(dataElement);

                // Blood pressure channels get begin and end cuff pressures from the chart-level
                // values, written as integers with an "mmHg" suffix.
                if (SignalDescriptor.GetCPSMoniker(channel.SignalDescriptor) == SignalDescriptor.CPSMoniker.BloodPressure)
                {
                    xmlnode1 = doc.CreateElement("attribute", ns0);
                    xmlnode1.SetAttribute("name", "begincuffpressure");
                    xmlnode1.SetAttribute("value", chart.BeginCuffPressure.ToString() + "mmHg");
                    channelOutputElement.AppendChild(xmlnode1);

                    xmlnode1 = doc.CreateElement("attribute", ns0);
                    xmlnode1.SetAttribute("name", "endcuffpressure");
                    xmlnode1.SetAttribute("value", chart.EndCuffPressure.ToString() + "mmHg");
                    channelOutputElement.AppendChild(xmlnode1);
                }

                // Handle arbitrary other attributes
                foreach (var h in channel.GetAttributes())
                {
                    // An element is created for every channel attribute, but it is appended only
                    // when its name is not one of the two cuff-pressure names. This prevents those
                    // attributes, which were stored on the channel during load, from being written
                    // twice.
                    xmlnode1 = doc.CreateElement("attribute", ns0);
                    if (h.Key != "begincuffpressure" && h.Key != "endcuffpressure")
                    {
                        xmlnode1.SetAttribute("name", h.Key);
                        xmlnode1.SetAttribute("value", h.Value);
                        channelOutputElement.AppendChild(xmlnode1);
                    }
                }

                xmlnode.AppendChild(channelOutputElement);
            }

            // The chart digest covers only question fields and channel data text. Annotations,
            // metadata, edits, channel settings and video references do not affect it.
            var chartDigestStr = "SHA256$Base64:" + chartDigest.GetBase64();
            chartDigestOutputElement.AppendChild(doc.CreateTextNode("digest-v1=" + chartDigestStr));
            // When the new digest differs from the loaded one, every stored digest-v1 entry is
            // replaced by the new value in the in-memory chart. Removal runs backwards so that
            // RemoveAt does not skip neighbours. The console warning appears only when a previous
            // digest existed.
            if (lastDigest != chartDigestStr)
            {
                for (int i = chart.Metadata.Count - 1; i >= 0; i--)
                {
                    if (chart.Metadata[i].StartsWith("digest-v1="))
                    {
                        chart.Metadata.RemoveAt(i);
                    }
                }
                chart.Metadata.Add("digest-v1=" + chartDigestStr);
                if (lastDigest != string.Empty)
                {
                    Console.WriteLine("WARNING!! Chart DigestV1 different from previous DigestV1 for same chart for chart: {0}", chart.ChartId);
                }
            }

            // Video references are written last, in list order, one element each.
            foreach (var video in chart.VideoFiles)
            {
                XmlElement videoOutputElement = doc.CreateElement("video", ns0);
                videoOutputElement.AppendChild(doc.CreateTextNode(video));
                xmlnode.AppendChild(videoOutputElement);
            }

            // The root element is attached to the document only after it is fully populated,
            // including the late digest text.
            doc.AppendChild(xmlnode);

            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.Encoding = System.Text.Encoding.UTF8;
            // The writer indents the output and encodes it as UTF-8. doc.Save writes the XML
            // declaration followed by the root element.
            XmlWriter xw = XmlWriter.Create(stream, xws);

            doc.Save(xw);
        }

        /// <summary>
        /// Used by the attribute-element handling in Deserialize to route a converted mmHg value to
        /// the begin or end cuff-pressure local.
        /// </summary>
        delegate void setInt(int value);


        /// <summary>
        /// See <see cref="Serializer{T}.GetSerializationDirectoryName"/>.
        /// </summary>
        public override string GetSerializationDirectoryName()
        {
            // Serialized charts are kept in a subdirectory with this name.
            return "charts";
        }

        /// <summary>
        /// See <see cref="Serializer{T}.GetFileExtension"/>.
        /// </summary>
        /// <returns></returns>
        public override string GetFileExtension()
        {
            // Files written by this serializer use this extension, without a leading dot.
            return "cps";
        }
    }
}
