/*
 * Reads and writes subject records as XML. CanDeserialize guesses the format from the raw bytes by
 * taking the root element's name, without parsing. Deserialize walks the document once with a
 * forward-only reader, optionally checking it against subject.xsd. It builds the subject, its
 * nested information items, modification entries, metadata and data sections. Serialize builds an
 * XmlDocument in the same element layout and writes it as indented UTF-8, putting id first because
 * Deserialize creates the subject when it reads that element.
 */
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace CPSCore.IO.Subject
{
    public class XMLSerializer : Serializer<CPS.Subject>
    {
        public XMLSerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Decides whether the bytes look like a subject record by taking the name of the first
        /// element and comparing it, ignoring case, with "subject". Null or empty input returns
        /// false at once, and any exception while slicing the text also yields false rather than
        /// propagating.
        /// </summary>
        public override Boolean CanDeserialize(Byte[] evidence)
        {
            if (evidence == null || evidence.Length == 0)
            {
                return false;
            }

            try
            {
                String contents = Encoding.UTF8.GetString(evidence);
                if (contents.Length < 2)
                {
                    return false;
                }
                else
                {
                    // Line endings are normalized first so the header check and the newline search
                    // below behave the same for files written with CRLF.
                    contents = contents.Replace("\r\n", "\n");
                    String answer = null;

                    // Only this exact declaration, with double quotes and lowercase utf-8 and
                    // followed by a newline, is stripped. Any other declaration falls to the else
                    // branch, where the name taken is "?xml" and the result is false.
                    if (contents.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
                    {
                        answer = contents.Substring(contents.IndexOf('\n') + 1);
                        answer = answer.Substring(1, answer.IndexOf(' ') - 1);
                    }
                    else
                    {
                        // The name runs from index 1 up to the first space, so "<subject
                        // xmlns=...>" gives Substring(1, 8 - 1) = "subject". A bare "<subject>"
                        // with no space anywhere makes IndexOf return -1 and Substring throw on
                        // the negative length, which the catch turns into false. A space appearing
                        // only later in the text gives a longer name that does not match.
                        answer = contents.Substring(1, contents.IndexOf(' ') - 1);
                    }
                    return (String.Compare("subject", answer, true) == 0);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads schemas/subject.xsd under the common working directory on each call.
        /// FileShare.ReadWrite lets the read go ahead while another handle has the file open for
        /// writing. XmlSchema.Read with a null handler throws on schema errors instead of reporting
        /// them.
        /// </summary>
        private XmlSchema GetSchema()
        {
            String schemapath = Path.Combine(CommonWorkingDirectoryPath, "schemas", "subject.xsd");
            using (Stream reader = base.GetSerialization().FileSystem.OpenFile(schemapath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return XmlSchema.Read(reader, null);
            }
        }

        /// <summary>
        /// Root attributes are buffered in locals and applied only when the id element creates the
        /// subject, so they must come before id. The key, created, version, modifiedby, data and
        /// metadata handlers all write to the subject, so id has to be read before any of them;
        /// Serialize writes it in that order. Info items are collected under a synthetic root list
        /// and moved onto the subject at the end.
        /// </summary>
        protected override CPS.Subject Deserialize(Stream inputStream, Encoding encoding)
        {
            // The schema is read and added even when Validate is off, where ValidationType.None
            // leaves it unused, so the schema file must be readable for any load to succeed.
            XmlSchema schema = this.GetSchema();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            // Whitespace is ignored so the indentation that Serialize writes does not turn up as
            // text nodes.
            settings.IgnoreWhitespace = true;
            // This matches Serialize, which also turns character checking off, so values holding
            // characters XML does not allow can be read back.
            settings.CheckCharacters = false;
            settings.Schemas.Add(schema);
            settings.ValidationType = Validate ? ValidationType.Schema : ValidationType.None;

            XmlReader xmlReader = XmlReader.Create(inputStream, settings);
            // The top of this stack is the list that new info items go into. It starts with a
            // synthetic list of type list. Each non-empty list info is pushed and each closing
            // info tag pops, so after a well-formed document only the root remains.
            Stack<CPS.SubjectInformationItem> workingListStack = new Stack<CPS.SubjectInformationItem>();
            CPS.SubjectInformationItem root = new CPS.SubjectInformationItem(base.InfoTypes, null, "<ROOT>", "list", String.Empty, IgnoreValidationErrors);
            workingListStack.Push(root);
            CPS.Subject subject = null;
            // These defaults stay when an attribute is absent: current time, no review, no
            // integrity check. When an attribute is present but does not parse, TryParse resets
            // the value to DateTime.MinValue or 0 instead.
            DateTime subjectCreated = DateTime.Now;
            DateTime subjectModified = DateTime.Now;
            int subjectRequireReview = 0;
            Boolean subjectRequiresIntegrityCheck = false;
            while (xmlReader.Read())
            {
                if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.LocalName == "info"))
                {
                    workingListStack.Pop();
                }
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (xmlReader.LocalName)
                    {
                        case "subject":
                            if (xmlReader.HasAttributes)
                            {
                                for (Int32 i = 0; i < xmlReader.AttributeCount; i++)
                                {
                                    xmlReader.MoveToAttribute(i);
                                    switch (xmlReader.LocalName)
                                    {
                                        case "created":
                                            DateTime.TryParse(xmlReader.Value, out subjectCreated);
                                            break;
                                        case "modified":
                                            DateTime.TryParse(xmlReader.Value, out subjectModified);
                                            break;
                                        case "requiresreview":
                                            // Any nonzero integer counts as requiring review, so
                                            // "2" gives true. Serialize itself only writes "1" or
                                            // "0".
                                            Int32.TryParse(xmlReader.Value, out subjectRequireReview);
                                            break;
                                        case "requiresintegritycheck":
                                            // Boolean.TryParse accepts only "true" or "false" in
                                            // any letter case, so "1" fails and takes the branch
                                            // below, giving true. An absent attribute leaves
                                            // false.
                                            if (!Boolean.TryParse(xmlReader.Value, out subjectRequiresIntegrityCheck))
                                            {
                                                // If the tag is there but we can't parse the value, set the requirement to true for backward compatibility
                                                subjectRequiresIntegrityCheck = true;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        case "id":
                            String subjectId = xmlReader.ReadString();
                            // The functionality-check id, matched ignoring case, yields the
                            // FunctionalityCheckSubject subtype; any other id builds a plain
                            // Subject. The buffered root attributes are applied here.
                            if (String.Compare(subjectId, CPS.FunctionalityCheckSubject.FunctionalityCheckSubjectId, true) == 0)
                            {
                                subject = new CPS.FunctionalityCheckSubject(this.GetSerialization(), base.Config);
                            }
                            else
                            {
                                subject = new CPS.Subject(this.GetSerialization(), base.Config, subjectId);
                            }
                            subject.SetCreated(subjectCreated);
                            subject.SetModified(subjectModified);
                            subject.RequiresReview = subjectRequireReview != 0;
                            subject.RequiresIntegrityCheck = subjectRequiresIntegrityCheck;
                            break;
                        case "key":
                            subject.Version6Key = xmlReader.ReadString();
                            break;
                        case "created":
                            // A separate created element overrides the root attribute. An
                            // unparsable value sets DateTime.MinValue.
                            DateTime.TryParse(xmlReader.ReadString(), out subjectCreated);
                            subject.SetCreated(subjectCreated);
                            break;
                        case "version":
                            Version subjectVersion = null;
                            String subjectVersionString = xmlReader.ReadString();
                            // Version fallback: "3.2" parses directly. A bare integer such as "5"
                            // fails Version.TryParse, which needs at least two parts, and becomes
                            // 5.0. Anything else becomes 0.0.
                            if (!Version.TryParse(subjectVersionString, out subjectVersion))
                            {
                                Int32 model = 0;
                                if (Int32.TryParse(subjectVersionString, out model))
                                {
                                    subjectVersion = new Version(model, 0);
                                }
                                else
                                {
                                    subjectVersion = new Version(0, 0);
                                }
                            }
                            subject.Version = subjectVersion;
                            break;
                        case "modifiedby":
                            // The when attribute defaults to the current time if absent and to
                            // DateTime.MinValue if unparsable. MoveToElement returns to the
                            // element so ReadString reads its text as the examiner.
                            DateTime modifiedWhen = DateTime.Now;
                            for (Int32 i = 0; i < xmlReader.AttributeCount; i++)
                            {
                                xmlReader.MoveToAttribute(i);
                                if (xmlReader.LocalName == "when")
                                {
                                    DateTime.TryParse(xmlReader.Value, out modifiedWhen);
                                }
                            }
                            xmlReader.MoveToElement();
                            subject.ModifiedBy.Add(new SubjectModifiedByAttribute(xmlReader.ReadString(), modifiedWhen));
                            break;
                        case "info":
                            // Missing attributes leave an empty name, type "string" and an empty
                            // value.
                            String infoName = "";
                            String infoType = "string";
                            String infoValue = "";
                            for (Int32 i = 0; i < xmlReader.AttributeCount; i++)
                            {
                                xmlReader.MoveToAttribute(i);
                                switch (xmlReader.LocalName)
                                {
                                    case "name":
                                        infoName = xmlReader.Value;
                                        break;
                                    case "type":
                                        infoType = xmlReader.Value;
                                        break;
                                    case "value":
                                        infoValue = xmlReader.Value;
                                        break;
                                }
                            }
                            xmlReader.MoveToElement();
                            CPS.SubjectInformationItem item = null;
                            // Unknown types fall through the default label into the string
                            // handling, and the type text is passed on unchanged.
                            switch (infoType)
                            {
                                default:
                                case "string":
                                    item = workingListStack.Peek().CreateInformationItem(infoName, infoType, infoValue, this.IgnoreValidationErrors);
                                    break;
                                case "date":
                                    // DateTime.Parse throws on bad text, which aborts the whole
                                    // load. The value is stored as yyyy-MM-dd, so any time part is
                                    // dropped.
                                    DateTime date = DateTime.Parse(infoValue);
                                    item = workingListStack.Peek().CreateInformationItem(infoName, infoType, date.ToString("yyyy-MM-dd"), this.IgnoreValidationErrors);
                                    break;
                                case "list":
                                    item = workingListStack.Peek().CreateInformationItem(infoName, infoType, String.Empty, this.IgnoreValidationErrors);
                                    // A self-closing list has no end tag, so pushing it would
                                    // leave it on the stack for good. Only lists with children are
                                    // pushed, which keeps each pop paired with a push. Non-list
                                    // info elements are not pushed, which relies on them being
                                    // empty elements as Serialize writes them.
                                    if (!xmlReader.IsEmptyElement)
                                    {
                                        workingListStack.Push(item);
                                    }
                                    break;
                                case "binary":
                                    item = workingListStack.Peek().CreateInformationItem(infoName, infoType, infoValue, this.IgnoreValidationErrors);
                                    break;
                            }
                            break;

                        case "data":
                            // The subtree reader covers the data element and its descendants, and
                            // its first Read lands on the data element itself, which is not an
                            // item. The name and label attributes become the new section's name
                            // and label.
                            XmlReader data = xmlReader.ReadSubtree();
                            String dataName = null;
                            String dataLabel = null;
                            for (Int32 i = 0; i < xmlReader.AttributeCount; i++)
                            {
                                xmlReader.MoveToAttribute(i);
                                switch (xmlReader.LocalName)
                                {
                                    case "name":
                                        dataName = xmlReader.Value;
                                        break;
                                    case "label":
                                        dataLabel = xmlReader.Value;
                                        break;
                                }
                            }
                            if (xmlReader.NodeType == XmlNodeType.Attribute)
                            {
                                xmlReader.MoveToElement();
                            }
                            CPS.SubjectDataSection section = subject.AddDataSection(dataName, dataLabel);
                            while (data.Read())
                            {
                                if ((data.NodeType == XmlNodeType.Element) && (data.LocalName == "item"))
                                {
                                    // An item with no created attribute keeps this fixed default.
                                    // A created attribute that is present but malformed makes
                                    // DateTime.Parse throw.
                                    DateTime created = new DateTime(1900, 1, 1);
                                    for (Int32 i = 0; i < data.AttributeCount; i++)
                                    {
                                        data.MoveToAttribute(i);
                                        if (data.LocalName == "created")
                                        {
                                            created = DateTime.Parse(data.Value);
                                        }
                                    }
                                    if (data.NodeType == XmlNodeType.Attribute)
                                    {
                                        data.MoveToElement();
                                    }
                                    SubjectDataItem dataItem = section.AddItem(created, null);
                                    // Reads the item's children until its closing tag, which is
                                    // matched ignoring case. Each text child adds one text entry
                                    // with its content-type attribute, or null if that is absent,
                                    // and its text content.
                                    while (data.Read())
                                    {
                                        if ((data.NodeType == XmlNodeType.EndElement) && String.Compare(data.LocalName, "item", true) == 0)
                                        {
                                            break;
                                        }
                                        if ((data.NodeType == XmlNodeType.Element) && (data.LocalName == "text"))
                                        {
                                            String contentType = null;
                                            for (Int32 i = 0; i < data.AttributeCount; i++)
                                            {
                                                data.MoveToAttribute(i);
                                                if (data.LocalName == "content-type")
                                                {
                                                    contentType = data.Value;
                                                }
                                            }
                                            if (data.NodeType == XmlNodeType.Attribute)
                                            {
                                                data.MoveToElement();
                                            }
                                            dataItem.AddTextItem(contentType, data.ReadString());
                                        }
                                    }
                                }
                            }
                            break;

                        case "metadata":
                            subject.SetMetadata(-1, xmlReader.ReadString());
                            break;
                    }
                }
            }
            // Move only the one element that got loaded to highest level only (for backward compatibility)
            if (workingListStack.Count <= 1)
            {
                foreach (SubjectInformationItem item in new List<CPS.SubjectInformationItem>(workingListStack.Pop().InformationItems))
                {
                    subject.AddInformationItem(item);
                }
            }
            // A key equal to the id after trimming and ignoring case is dropped. Serialize writes
            // key only when it is non-null, so such a key does not survive a load and save.
            if (subject.Version6Key != null && String.Compare(subject.Version6Key.Trim(), subject.Id, true) == 0)
            {
                subject.Version6Key = null;
            }
            // Cleared last so the newly built subject starts out unchanged, whatever the setters
            // above did.
            subject.IsDirty = false;
            return subject;
        }

        /// <summary>
        /// Builds the whole document in memory and writes it in one go. The order is root
        /// attributes, id, key, version, modifiedby, metadata, info and data, which is what
        /// Deserialize expects. Subjects flagged as needing newer software are refused with an
        /// exception before anything is written.
        /// </summary>
        protected override void Serialize(CPS.Subject subject, Stream stream)
        {
            if (subject.RequiresNewerSoftware)
            {
                throw new InvalidOperationException("Cannot save subject (" + subject.Id + "): requires newer software version");
            }

            String namespaceXsiSchema = "http://www.w3.org/2001/XMLSchema-instance";
            String namespaceSubject = "http://www.prinoniaco.com/cps/subject";

            XmlDocument doc = new XmlDocument();
            XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
            manager.AddNamespace("", namespaceSubject);
            manager.AddNamespace("xsi", namespaceXsiSchema);

            // Elements are created in the subject namespace, making it the default namespace on
            // the root. The xsi prefix is declared by hand so schemaLocation can point at
            // subject.xsd.
            XmlElement docElement = doc.CreateElement("subject", namespaceSubject);
            XmlAttribute attr = null;
            attr = doc.CreateAttribute("xmlns:xsi");
            attr.Value = namespaceXsiSchema;
            docElement.Attributes.Append(attr);
            attr = doc.CreateAttribute("xsi", "schemaLocation", namespaceXsiSchema);
            attr.Value = namespaceSubject + " subject.xsd";
            docElement.Attributes.Append(attr);

            attr = doc.CreateAttribute("created");
            // RoundtripKind keeps the DateTime kind, so UTC times get a trailing Z and local times
            // an offset. DateTime.TryParse in Deserialize reads either form back.
            attr.Value = XmlConvert.ToString(subject.Created, XmlDateTimeSerializationMode.RoundtripKind);
            docElement.Attributes.Append(attr);

            attr = doc.CreateAttribute("modified");
            attr.Value = XmlConvert.ToString(subject.LastModified, XmlDateTimeSerializationMode.RoundtripKind);
            docElement.Attributes.Append(attr);

            // Written only when true, because an absent attribute reads back as false.
            if (subject.RequiresIntegrityCheck)
            {
                attr = doc.CreateAttribute("requiresintegritycheck");
                attr.Value = "true";
                docElement.Attributes.Append(attr);
            }
            
            // requiresreview is written in every case, as "1" or "0".
            if (subject.RequiresReview)
            {
                attr = doc.CreateAttribute("requiresreview");
                attr.Value = "1";
                docElement.Attributes.Append(attr);
            }
            else
            {
                attr = doc.CreateAttribute("requiresreview");
                attr.Value = "0";
                docElement.Attributes.Append(attr);
            }

            // id comes straight after the root attributes because Deserialize creates the subject
            // when it reads this element.
            XmlElement element = doc.CreateElement("id", namespaceSubject);
            element.AppendChild(doc.CreateTextNode(subject.Id));
            docElement.AppendChild(element);

            if (subject.Version6Key != null)
            {
                element = doc.CreateElement("key", namespaceSubject);
                element.AppendChild(doc.CreateTextNode(subject.Version6Key));
                docElement.AppendChild(element);
            }

            element = doc.CreateElement("version", namespaceSubject);
            // Only the major and minor parts are written, so a Version of 3.2.1 is saved as "3.2".
            element.AppendChild(doc.CreateTextNode(String.Format("{0}.{1}", subject.Version.Major, subject.Version.Minor)));
            docElement.AppendChild(element);

            foreach (SubjectModifiedByAttribute modifier in subject.ModifiedBy)
            {
                element = doc.CreateElement("modifiedby", namespaceSubject);
                element.SetAttribute("when", XmlConvert.ToString(modifier.When, XmlDateTimeSerializationMode.RoundtripKind));
                element.AppendChild(doc.CreateTextNode(modifier.Examiner));
                docElement.AppendChild(element);
            }

            String productName = "CPSPro Fusion";
            String productVersion = "";
            Boolean productAdded = false;
            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    foreach (Attribute entryAttribute in entryAssembly.GetCustomAttributes(false))
                    {
                        if (entryAttribute is AssemblyProductAttribute)
                        {
                            productName = ((AssemblyProductAttribute)entryAttribute).Product;
                        }
                    }
                    productVersion = " v" + entryAssembly.GetName().Version;
                }

                element = doc.CreateElement("metadata", namespaceSubject);
                element.AppendChild(doc.CreateTextNode("last-modified-with=" + productName + productVersion));
                docElement.AppendChild(element);

                productAdded = true;
            }
            catch
            {
                // Not crucial
            }

            // Existing last-modified-with entries, matched ignoring case, are skipped only when
            // the new one was written. That leaves exactly one such entry in that case, and the
            // old ones survive if building the new one failed.
            foreach (String metadata in subject.Metadata)
            {
                if (productAdded && metadata.StartsWith("last-modified-with=", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Already added
                }
                else
                {
                    element = doc.CreateElement("metadata", namespaceSubject);
                    element.AppendChild(doc.CreateTextNode(metadata));
                    docElement.AppendChild(element);
                }
            }

            // Info items are written before data sections, with list items nested inside their
            // info element.
            AddInformationItems(doc, namespaceSubject, docElement, subject.InformationItems);

            foreach (CPS.SubjectDataSection section in subject.DataSections)
            {
                element = doc.CreateElement("data", namespaceSubject);
                element.SetAttribute("name", section.Name);
                element.SetAttribute("label", section.Label);

                foreach (SubjectDataItem item in section.Items)
                {
                    XmlElement itemElement = doc.CreateElement("item", namespaceSubject);
                    itemElement.SetAttribute("created", XmlConvert.ToString(item.Created, XmlDateTimeSerializationMode.RoundtripKind));

                    foreach (CPS.SubjectDataItem.Text textItem in item.TextItems)
                    {
                        XmlElement textElement = doc.CreateElement("text", namespaceSubject);
                        textElement.SetAttribute("content-type", textItem.ContentType);
                        textElement.AppendChild(doc.CreateTextNode(textItem.Value));
                        itemElement.AppendChild(textElement);
                    }

                    element.AppendChild(itemElement);
                }

                docElement.AppendChild(element);
            }

            doc.AppendChild(docElement);
            // Output is indented UTF-8; Deserialize ignores the indentation whitespace.
            XmlWriterSettings settings = new XmlWriterSettings();
            // Characters that are not valid in XML are written rather than rejected. Newlines in
            // values are entitized where a reader would otherwise normalize them.
            settings.CheckCharacters = false;
            settings.NewLineHandling = NewLineHandling.Entitize;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            // XmlWriter.Create leaves the caller's stream open by default, so Close flushes the
            // XML without closing the stream.
            XmlWriter xmlWriter = XmlTextWriter.Create(stream, settings);
            doc.Save(xmlWriter);
            xmlWriter.Close();
        }

        /// <summary>
        /// Writes one info element per item under the given parent, recursing into list items so
        /// the element nesting mirrors the item tree. Lists get no value attribute, while every
        /// other type, including unknown ones, writes its value as is. An empty list becomes an
        /// element with no children, which Deserialize sees as empty and does not push.
        /// </summary>
        private void AddInformationItems(XmlDocument doc, String namespc, XmlElement element, IEnumerable<CPS.SubjectInformationItem> items)
        {
            foreach (CPS.SubjectInformationItem item in items)
            {
                XmlElement infoItem = doc.CreateElement("info", namespc);
                infoItem.SetAttribute("name", item.Name);
                infoItem.SetAttribute("type", item.Type);

                switch (item.Type)
                {
                    case "list":
                        this.AddInformationItems(doc, namespc, infoItem, item.InformationItems);
                        break;
                    case "binary":
                        {
                            infoItem.SetAttribute("value", item.Value);
                        }
                        break;
                    case "string":
                    case "date":
                    default:
                        infoItem.SetAttribute("value", item.Value);
                        break;
                }
                element.AppendChild(infoItem);
            }
        }

        /// <summary>
        /// Returns ".", the relative name for the current directory, instead of a subfolder name.
        /// </summary>
        public override String GetSerializationDirectoryName()
        {
            return ".";
        }

        /// <summary>
        /// The extension is returned without a leading dot.
        /// </summary>
        public override String GetFileExtension()
        {
            return "cps";
        }
    }
}
