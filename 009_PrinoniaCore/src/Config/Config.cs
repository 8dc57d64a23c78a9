namespace Prinonia.Core.Config
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using Prinonia.Core.IO;

    /// <summary>
    /// Represents a configuration file.
    /// </summary>
    public class Config : ConfigNode, IConfig
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        private string m_filename;
        private bool m_isDirty;
        private ConfigCheckout m_checkout;
        private string m_profileName;

        /// <summary>Initializes a new instance of the <see cref="Config"/> class.</summary>
        /// <param name="fileSystem">An instance of <see cref="IFileSystem"/></param>
        /// <param name="stream">The stream pointing the underlying configuration file to load</param>
        /// <param name="fileName">Which file to open</param>
        /// <param name="configUpgradeTransformer">Object specialized in upgrading older config files. Pass null if config file is new</param>
        internal Config(IFileSystem fileSystem, Stream stream, string fileName, IConfigUpgradeTransformer configUpgradeTransformer)
            : base(ConfigNodeValueType.List, Root, null, null)
        {
            // Initialize member variable(s).
            this.m_filename = fileName;
            this.FileSystem = fileSystem;
            // 1.0 is the version assumed when the file has no version attribute.
            this.FileVersion = new Version(1, 0);

            // A null XmlResolver stops external resources from being resolved. CloseInput makes
            // reader.Close below also close the caller's stream.
            var readerSetting = new XmlReaderSettings()
            {
                CheckCharacters = true,
                CloseInput = true,
                ConformanceLevel = ConformanceLevel.Document,
                IgnoreComments = true,
                IgnoreWhitespace = true,
                XmlResolver = null,
            };
            var reader = XmlReader.Create(stream, readerSetting);

            // Use the root node as the container into which the other nodes will be loaded.
            IConfigNode node = this;

            // Hook into the ConfigNode event bubble and listen for the changing of node name/value.
            this.NodeMutationEvent += this.root_NodeMutationEvent;

            // By default, set the created date to now. This will get overwritten if the config file has this attribute.
            this.CreatedDate = DateTime.Now;
            // This is a default only. A createdwith attribute in the file replaces it.
            this.CreatedWith = this.GetSoftwareProductInfo();

            // Open up the file and read its contents.
            while (reader.Read())
            {
                string localName = reader.LocalName;
                switch (localName)
                {
                    case "config":
                        if (!reader.HasAttributes)
                        {
                            continue;
                        }

                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                            reader.MoveToAttribute(i);

                            localName = reader.LocalName;
                            switch (localName)
                            {
                                case "version":
                                    try
                                    {
                                        // An unparsable version is ignored, so FileVersion keeps
                                        // the 1.0 default set above.
                                        var v = new Version(reader.Value);
                                        this.FileVersion = v;
                                    }
                                    catch
                                    {
                                    }

                                    break;
                                case "created":
                                    // An unparsable date keeps the value already set. For
                                    // "created" that is the load time.
                                    if (!DateTime.TryParse(reader.Value, out DateTime created))
                                    {
                                        break;
                                    }

                                    this.CreatedDate = created;
                                    break;
                                case "modified":
                                    if (!DateTime.TryParse(reader.Value, out DateTime modified))
                                    {
                                        break;
                                    }

                                    this.ModifiedDate = modified;
                                    break;
                                case "createdwith":
                                    this.CreatedWith = reader.Value;
                                    break;
                                case "modifiedwith":
                                    this.ModifiedWith = reader.Value;
                                    break;
                                case "profilename":
                                    this.m_profileName = reader.Value;
                                    break;
                            }
                        }

                        continue;
                    case "node":
                        // Only start and end tags change the tree. Other reader node types that
                        // carry the "node" name are skipped.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string name = string.Empty;
                            string type = "List";
                            string choice = string.Empty;
                            bool visible = true;

                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);

                                localName = reader.LocalName;
                                switch (localName)
                                {
                                    case "name":
                                        name = reader.Value;
                                        break;
                                    case "type":
                                        type = reader.Value;
                                        break;
                                    case "choices":
                                        choice = reader.Value;
                                        break;
                                    case "visible":
                                        // Any value other than "true", ignoring case, hides the
                                        // node. A missing attribute leaves it visible.
                                        visible = string.Compare(reader.Value, "true", true) == 0;
                                        break;
                                }
                            }

                            // Move the reader back to the element node.
                            reader.MoveToElement();

                            // Process the value of this node.
                            object value = null;
                            string strValue = null;
                            // The comparison here ignores case, but the switch below does not. A
                            // type such as "string" is read as a value node yet keeps a null
                            // value.
                            if (string.Compare(type, "List", true) != 0)
                            {
                                strValue = reader.ReadString();
                                // Empty element text leaves value null, not an empty string. This
                                // mirrors the writer, which adds no text node for an empty value.
                                if (strValue.CompareTo(string.Empty) != 0)
                                {
                                    // A type name that matches no case leaves value null.
                                    // Enum.Parse further on then decides whether the name is
                                    // accepted at all.
                                    switch (type)
                                    {
                                        case "String":
                                            value = strValue;
                                            break;
                                        case "Boolean":
                                            value = strValue;
                                            break;
                                        case "Number":
                                            value = strValue;
                                            break;
                                        case "Enum":
                                            value = strValue;
                                            break;
                                        case "Color":
                                            value = strValue;
                                            break;
                                        case "Path":
                                            value = strValue;
                                            break;
                                        case "Password":
                                            value = strValue;
                                            break;
                                        case "Font":
                                            value = strValue;
                                            break;
                                    }
                                }
                            }

                            // Create the new node.
                            var newnode = new ConfigNode((ConfigNodeValueType)Enum.Parse(typeof(ConfigNodeValueType), type, true), name, value, choice);
                            newnode.Visible = visible;

                            // Add the new node to the current node.
                            node.AddNode(newnode);

                            // If this node is a list type and it's has descendants then adjust the current node for these descendants.
                            if (newnode.Type == ConfigNodeValueType.List && !reader.IsEmptyElement)
                            {
                                // Get ready for descendants.
                                node = newnode;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Make sure we aren't at the root node.
                            if (node.Parent != null)
                            {
                                // Get ready for succeeding sibling nodes.
                                node = node.Parent;
                            }
                            else
                            {
                                // Throw an exception because at the root node we shouldn't be here.
                                throw new Exception("This is a 'Should Never Happen' exception.");
                            }
                        }

                        continue;
                    default:
                        continue;
                }
            }

            reader.Close();

            // At this point we're clean.
            this.m_isDirty = false;

            // A null transformer makes the right side null, so this check always passes in that
            // case and the warning below is logged for every load, even a version 1.0 file.
            if (this.FileVersion != configUpgradeTransformer?.MostRecentVersion)
            {
                if (configUpgradeTransformer != null)
                {
                    try
                    {
                        this.UpgradeExceptions = configUpgradeTransformer.ApplyUpgrade(this);
                        // FileVersion only moves to the newest version when the upgrade reports no
                        // errors. A partly failed upgrade keeps the old number, so the next load
                        // tries the upgrade again.
                        if (this.UpgradeExceptions == null || this.UpgradeExceptions.Count == 0)
                        {
                            this.FileVersion = configUpgradeTransformer.MostRecentVersion;
                        }
                        else
                        {
                            logger.Warn("{0} error(s) prevented this configuration ({1}) from being upgraded from {2} to version {3}", this.UpgradeExceptions.Count, fileName, this.FileVersion, configUpgradeTransformer.MostRecentVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "An unexpected error prevented this configuration ({0}) from being upgraded from {1} to version {2}", fileName, this.FileVersion, configUpgradeTransformer.MostRecentVersion);
                    }
                }
                else
                {
                    logger.Warn("Configuration v{0} was loaded but no upgrade transformer was configured", this.FileVersion);
                }
            }
        }

        /// <summary>Gets the exceptions encountered while attempting to upgrade an older config file (if any).</summary>
        public ICollection<Exception> UpgradeExceptions { get; private set; }

        /// <summary>Gets an instance of <see cref="IFileSystem"/></summary>
        protected IFileSystem FileSystem { get; }

        /// <summary>Gets the document version.</summary>
        /// <value>The document version.</value>
        public Version FileVersion { get; private set; }

        /// <summary>Gets the date that the document was created.</summary>
        public DateTime CreatedDate { get; private set; }

        /// <summary>Gets the date that the document was last modified.</summary>
        public DateTime ModifiedDate { get; private set; }

        /// <summary>Gets the name of the software product that created this document..</summary>
        public string CreatedWith { get; private set; }

        /// <summary>Gets the name of the software product that last modified this document.</summary>
        public string ModifiedWith { get; private set; }

        /// <summary>Gets the name of the config file profile that this config file represents.</summary>
        public string ProfileName => this.m_profileName;

        /// <summary>Sets the name of the config file profile, marking the config as changed if the name differs.</summary>
        /// <param name="profileName">The new profile name.</param>
        public void SetProfileName(string profileName)
        {
            // The config is marked dirty only when the name actually changes. Setting the same
            // name again keeps the config clean.
            if (this.m_profileName != profileName)
            {
                this.m_profileName = profileName;
                this.m_isDirty = true;
            }
        }

        /// <summary>Gets a value indicating whether this config has unsaved changes.</summary>
        public bool IsDirty => this.m_isDirty;

        /// <summary>
        /// Builds the element for one node and, recursively, its subtree. Elements are created in
        /// nodens so that they match the root's namespace.
        /// </summary>
        private static XmlElement GetXml(IConfigNode n, XmlDocument doc, string nodens)
        {
            // Create and add the node's element.
            XmlElement element = doc.CreateElement("node", nodens);
            element.SetAttribute("name", n.Name);

            // Determine if this node is a list type.
            var children = n.Children;
            // A node with children gets no type attribute, and the reader defaults a missing type
            // to "List". A list with no children falls to the else branch and writes its type
            // explicitly.
            if (children.Length > 0)
            {
                // Iterate over this node's child nodes.
                foreach (var child in children)
                {
                    // Create the child node.
                    XmlElement childNode = GetXml(child, doc, nodens);

                    // Add the child to this node.
                    element.AppendChild(childNode);
                }
            }
            else
            {
                // Set the type.
                element.SetAttribute("type", n.Type.ToString());

                // Build the choice list.
                if (n.ChoicesCount > 0)
                {
                    var sb = new StringBuilder();
                    foreach (var choice in n.Choices)
                    {
                        // A comma inside a choice is written as %44 so the comma stays the
                        // separator. For example, ["a,b", "c"] becomes "a%44b,c".
                        sb.Append(choice.Replace(",", "%44"));
                        sb.Append(",");
                    }

                    // This drops the trailing comma. ChoicesCount > 0 ensures at least one comma
                    // was appended.
                    sb.Length -= 1;
                    element.SetAttribute("choices", sb.ToString());
                }

                // Set the node's value.
                string value = n.Value != null ? n.Value.ToString() : string.Empty;

                // The Path type defines special behavior where the RawValue is used (as apposed to a processed version of the
                // value that may have been passed through an ITransformer).
                if (n.Type == ConfigNodeValueType.Path)
                {
                    // Path nodes store RawValue, so a transformed value is never written back over
                    // the user's original text.
                    value = n.RawValue != null ? n.RawValue : string.Empty;
                }

                // Only set the node's content if it's non-null or empty string.
                if (string.Compare(value, string.Empty) != 0)
                {
                    // An empty value gets no text node, and loading such an element gives a null
                    // value.
                    element.AppendChild(doc.CreateTextNode(value));
                }
            }

            // Mark the node as hidden if it isn't visible.
            if (!n.Visible)
            {
                element.SetAttribute("visible", "false");
            }

            return element;
        }

        /// <summary>
        /// Any name, value, type or add/remove mutation anywhere in the tree marks the whole config
        /// dirty.
        /// </summary>
        private void root_NodeMutationEvent(IConfigNode node, ConfigNodeMutationEventArg e)
        {
            // Mark this configuration as dirty because some value has been changed.
            this.m_isDirty = true;
        }

        /// <summary>Adds a node to the current config.</summary>
        /// <param name="nodePath">The path to the new node.</param>
        /// <returns>The new node.</returns>
        public IConfigNode CreateNode(string nodePath)
        {
            // Null and empty paths are rejected before any lookup.
            if (string.IsNullOrEmpty(nodePath))
            {
                throw new ArgumentException("Invalid nodePath: " + nodePath);
            }

            // The nodePath refers to a yet-to-exist child node.
            if (nodePath.IndexOf('.') != -1)
            {
                // The path is split at the first dot only. For example, "a.b.c" gives parent "a",
                // and "b.c" is passed to InsertNode.
                string parentNodePath = nodePath.Substring(0, nodePath.IndexOf('.'));
                string childNodePath = nodePath.Substring(nodePath.IndexOf('.') + 1);
                var node = this.GetNode(parentNodePath);
                if (node != null)
                {
                    return node.InsertNode(childNodePath);
                }
                else
                {
                    // A missing parent is built as a List node. Its child is inserted before the
                    // parent is attached to this config.
                    var newNode = new ConfigNode(ConfigNodeValueType.List, parentNodePath, null, null);
                    var newChild = newNode.InsertNode(childNodePath);
                    this.AddNode(newNode);
                    return newChild;
                }
            }

            // The path specifies a single (possibly already existing) node.
            else
            {
                var theNode = this.GetNode(nodePath);
                if (theNode != null)
                {
                    return theNode;
                }
                else
                {
                    // A single-segment path that does not exist yet is created as a String node
                    // with an empty value.
                    theNode = new ConfigNode(ConfigNodeValueType.String, nodePath, string.Empty, null);
                    this.AddNode(theNode);
                    return theNode;
                }
            }
        }

        /// <summary>Saves the config file.</summary>
        public void Save()
        {
            // The stamps are set before writing so that the saved file carries them.
            this.ModifiedDate = DateTime.Now;
            this.ModifiedWith = this.GetSoftwareProductInfo();
            SaveCore(this.FileSystem, this, this.m_filename);
            // This is reached only when SaveCore returns. If the write throws, the config stays
            // dirty.
            this.m_isDirty = false;
        }

        /// <summary>
        ///     Copies the config data to the given file using the Config.FileName and loads the copied nodes into this config. When this method returns the config's profile name also respects the value stored in
        ///     profileName.
        /// </summary>
        /// <param name="otherConfig">The Config instance containing the data values that should be copied to the given demand</param>
        public void CopyFrom(IReadOnlyConfig otherConfig)
        {
            SaveCore(this.FileSystem, otherConfig, this.m_filename);
            // The copied file is read back so this config's nodes are replaced by the copied ones.
            var copy = new Config(this.FileSystem, this.FileSystem.OpenFile(this.m_filename, FileMode.Open, FileAccess.Read, FileShare.Read), this.m_filename, null);
            foreach (var child in this.Children)
            {
                this.RemoveNode(child);
            }

            foreach (var child in copy.Children)
            {
                copy.RemoveNode(child);
                this.AddNode(child);
            }

            this.ModifiedDate = DateTime.Now;
            this.ModifiedWith = this.GetSoftwareProductInfo();
            SaveCore(this.FileSystem, this, this.m_filename);
            this.m_isDirty = false;
        }

        private string GetSoftwareProductInfo()
        {
            // "CPS" is returned when there is no entry assembly or reading it fails.
            string product = "CPS";

            // Failures while reading assembly data are swallowed, so stamping never stops a load
            // or save.
            try
            {
                // Get the executing process' assembly.
                var assembly = Assembly.GetEntryAssembly();

                // If we got the assembly...
                if (assembly != null)
                {
                    // Get the AssemblyProduct attribute & value; fallback to "CPS" if no AssemblyProduct attribute specified.
                    product = (assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false).FirstOrDefault() as AssemblyProductAttribute)?.Product ?? "CPS";

                    // Get any classic product/version info.
                    return $"{product} v{assembly.GetName().Version}";
                }
            }
            catch
            {
            }

            return product;
        }

        /// <summary>Saves a copy of the config to a new file.</summary>
        internal static void SaveCore(IFileSystem fileSystem, IReadOnlyConfig config, string pathName)
        {
            // The first namespace is used for xsi:schemaLocation. The second is the namespace of
            // the config and node elements.
            string xmlns = "http://www.w3.org/2001/XMLSchema-instance";
            string nodens = "http://www.vendor.example/cps/config";

            XmlDocument doc = new XmlDocument();
            XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
            manager.AddNamespace(string.Empty, nodens);
            manager.AddNamespace("xsi", xmlns);
            XmlElement root = doc.CreateElement("config", nodens);
            XmlAttribute attrib = null;

            // Attribute: xamlns:xsi
            attrib = doc.CreateAttribute("xmlns:xsi");
            attrib.Value = xmlns;
            root.Attributes.Append(attrib);

            // Attribute: xsi:schemaLocation
            attrib = doc.CreateAttribute("xsi", "schemaLocation", xmlns);
            // schemaLocation pairs the namespace with the schema file name, separated by a space.
            attrib.Value = nodens + " config.xsd";
            root.Attributes.Append(attrib);

            // Attribute: version
            attrib = doc.CreateAttribute("version");
            attrib.Value = config.FileVersion.ToString();
            root.Attributes.Append(attrib);

            // Attribute: created
            attrib = doc.CreateAttribute("created");
            // RoundtripKind keeps the DateTimeKind. DateTime.Now is local, so the written value
            // carries the local offset.
            attrib.Value = XmlConvert.ToString(config.CreatedDate, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            // Attribute: modified
            attrib = doc.CreateAttribute("modified");
            attrib.Value = XmlConvert.ToString(config.ModifiedDate, XmlDateTimeSerializationMode.RoundtripKind);
            root.Attributes.Append(attrib);

            // Attribute: createdWith
            attrib = doc.CreateAttribute("createdwith");
            attrib.Value = config.CreatedWith;
            root.Attributes.Append(attrib);

            // Attribute: modifiedWith
            attrib = doc.CreateAttribute("modifiedwith");
            attrib.Value = config.ModifiedWith;
            root.Attributes.Append(attrib);

            // The attribute is left out when the profile name is empty. On load, m_profileName
            // then stays null.
            if (!string.IsNullOrEmpty(config.ProfileName))
            {
                attrib = doc.CreateAttribute("profilename");
                attrib.Value = config.ProfileName;
                root.Attributes.Append(attrib);
            }

            // Iterate over all root's child nodes.
            foreach (var child in config.Children)
            {
                // Create the child node.
                XmlElement childNode = GetXml(child, doc, nodens);

                // Add the child to the root node.
                root.AppendChild(childNode);
            }

            // Add root to the document.
            doc.AppendChild(root);

            // Indent only changes layout. The reader ignores whitespace, so a file written here
            // reads back the same.
            var settings = new XmlWriterSettings()
            {
                CheckCharacters = false,
                NewLineHandling = NewLineHandling.None,
                Encoding = System.Text.Encoding.UTF8,
                Indent = true,
            };

            try
            {
                // FileMode.Create truncates an existing file. FileShare.None keeps other openers
                // out while the file is written.
                using (var stream = fileSystem.OpenFile(pathName, FileMode.Create, FileAccess.Write, FileShare.None))
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    doc.Save(writer);
                    writer.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Checks out this config so that changes can be applied or reverted later.</summary>
        public void Checkout()
        {
            // Only one checkout may be open at a time.
            if (this.IsCheckedOut)
            {
                throw new InvalidOperationException("This config instance is locked. Call Checkin before attempting a Checkout.");
            }

            var c = this as IClonableConfigNode;
            if (c is null)
            {
                throw new InvalidOperationException("This config instance cannot be checked out because the root note is not clonable!");
            }

            // The checkout wraps a clone, so edits made during the checkout do not touch the live
            // nodes until Checkin.
            var clone = c.CloneNode();
            this.m_checkout = ConfigCheckout.Checkout(clone);
        }

        /// <summary>Apply all changes in the checkout to this Config instance.</summary>
        public void Checkin()
        {
            if (!this.IsCheckedOut)
            {
                throw new InvalidOperationException("Cannot checkin a checkout instance unless it has been checked out. Are you calling Checkin too many times?");
            }

            // ChangedNodes holds one event per node, the latest one. If a node is renamed and then
            // given a new value, only the value change is replayed.
            foreach (var evt in this.m_checkout.ChangedNodes)
            {
                switch (evt.Type)
                {
                    case ConfigNodeMutationKind.Name:
                        // A rename is found by its old path, which the event carries as
                        // PreviousValue.
                        var node = this.GetNode(evt.PreviousValue.ToString());
                        node.Name = evt.Source.Name;
                        break;
                    case ConfigNodeMutationKind.NodeAdded:
                        this.AddNode(evt.Source);
                        break;
                    case ConfigNodeMutationKind.NodeRemoved:
                        this.RemoveNode(evt.Source);
                        break;
                    case ConfigNodeMutationKind.Type:
                        var n2 = this.GetNode(evt.Source.GetNodePath());
                        n2.Type = evt.Source.Type;
                        break;
                    case ConfigNodeMutationKind.Value:
                        var n3 = this.GetNode(evt.Source.GetNodePath());
                        n3.Value = evt.Source.Value;
                        break;
                }
            }

            // The checkout is closed only after all changes have been replayed. Clearing
            // m_checkout sends reads and writes back to the base tree.
            this.m_checkout.IsCheckedOut = false;
            this.m_checkout = null;
        }

        /// <summary>Reverts to before</summary>
        public void RevertCheckout()
        {
            // This drops the checkout and every change recorded in it. The live tree was never
            // edited through the checkout.
            this.m_checkout.IsCheckedOut = false;
            this.m_checkout = null;
        }

        /// <summary>Determines whether this config is checked out.</summary>
        public bool IsCheckedOut => this.m_checkout?.IsCheckedOut == true;

        /// <summary>Gets the children of this node.</summary>
        public override IConfigNode[] Children
        {
            get
            {
                // While a checkout is open, readers see the checkout's copy rather than the live
                // children.
                if (this.m_checkout != null)
                {
                    return this.m_checkout.Children;
                }
                else
                {
                    return base.Children;
                }
            }
        }

        /// <summary>Adds a node to this node. If this node is not a list type node will throw an exception.</summary>
        /// <param name="node">The node to be added.</param>
        public override void AddNode(IConfigNode node)
        {
            // During a checkout, an added node goes only to the checkout. Checkin later replays it
            // on the live tree.
            if (this.m_checkout != null)
            {
                this.m_checkout.AddNode(node);
                return;
            }

            base.AddNode(node);
        }

        /// <summary>Removes a node from this node.</summary>
        /// <param name="node">The node to be removed.</param>
        public override void RemoveNode(IConfigNode node)
        {
            if (this.m_checkout != null)
            {
                this.m_checkout.RemoveNode(node);
                return;
            }

            base.RemoveNode(node);
        }

        /// <summary>Sets the value for a node if it doesn't already have a value.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="type">The value type.</param>
        /// <param name="value">The value to set.</param>
        public void PutNode(string nodePath, ConfigNodeValueType type, object value)
        {
            // When specifying a node path, use the format: node1.node2.node3.
            if (this.GetNode(nodePath) == null)
            {
                this.InsertNode(nodePath, type).Value = value;
            }
        }

        /// <summary>Gets a specific node by specifying the full path to the node.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <returns>A reference to the node within the config. Null/Nothing if not found.</returns>
        public override IConfigNode GetNode(string nodePath)
        {
            // During a checkout, lookups resolve against the copy, so edits made in it are
            // visible.
            if (this.m_checkout != null)
            {
                return this.m_checkout.GetNode(nodePath);
            }

            return base.GetNode(nodePath);
        }

        /// <summary>Gets the value of a node by specifying the path to the node.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <returns>The specified node's value cast as an object. Null/Nothing if not found or value is null.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">If the config node does not exist.</exception>
        public override object GetValue(string nodePath)
        {
            if (this.m_checkout != null)
            {
                return this.m_checkout.GetValue(nodePath);
            }

            return base.GetValue(nodePath);
        }

        /// <summary>Sets the value of a node by specifying the path to the node.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">If the config node does not exist.</exception>
        /// <exception cref="T:System.InvalidCastException">If the value type is not the same as the node's value type.</exception>
        public override void SetValue(string nodePath, object value)
        {
            if (this.m_checkout != null)
            {
                this.m_checkout.SetValue(nodePath, value);
            }

            base.SetValue(nodePath, value);
        }

        /// <summary>Sets the value of a node by specifying the path to the node.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="type">The value type.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">If the config node does not exist.</exception>
        public override void SetValue(string nodePath, object value, ConfigNodeValueType type)
        {
            this.m_checkout?.SetValue(nodePath, value, type);
            base.SetValue(nodePath, value, type);
        }

        /// <summary>Sets the value of a node by specifying the path to the node. If a node at that path does not already exist then one will be created.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="T:System.InvalidCastException">If the value type is not the same as the node's value type.</exception>
        public override void SetValueCreate(string nodePath, object value)
        {
            this.m_checkout?.SetValue(nodePath, value);
            base.SetValueCreate(nodePath, value);
        }

        /// <summary>Sets the value of a node by specifying the path to the node. If a node at that path does not already exist then one will be created.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="type">The value type.</param>
        public override void SetValueCreate(string nodePath, object value, ConfigNodeValueType type)
        {
            this.m_checkout?.SetValue(nodePath, value, type);
            base.SetValueCreate(nodePath, value, type);
        }

        /// <summary>Restores the node (and all child nodes if it's a list node) from the provider default config node. Is no config node then no action is taken.</summary>
        /// <param name="nodePath">The path to the node separated by periods.</param>
        /// <param name="defaultConfig">An instance of <see cref="IConfig"/></param>
        public void RestoreFromDefault(string nodePath, IConfig defaultConfig)
        {
            // This resolves against the checkout when one is open, matching GetNode.
            var node = this.m_checkout != null ? this.m_checkout.GetNode(nodePath) : base.GetNode(nodePath);
            if (node == null)
            {
                return;
            }

            node.RestoreFromDefault(false, defaultConfig);
        }

        /// <summary>
        ///     In a non-checkout situation, same usage as <see cref="Prinonia.Core.Config.Config.RemoveNode"/> and <see cref="Prinonia.Core.Config.Config.AddNode"/>. In a checkout situation, just calls
        ///     add/remove.
        /// </summary>
        /// <param name="old">The old node instance</param>
        /// <param name="knew">The new node instance</param>
        /// <returns>The knew parameter</returns>
        public IConfigNode ReplaceNode(IConfigNode old, IConfigNode knew)
        {
            // Remove does nothing if the old node is null
            this.RemoveNode(old);
            // Add just does nothing if the new node is null
            this.AddNode(knew);
            return knew;
        }
    }

    /// <summary>Represents a checkout of a configuration node.</summary>
    internal class ConfigCheckout : ConfigNode
    {
        private readonly IConfigNode m_sourceConfig;

        /// <summary>Hold a dictionary of changed nodes, key is the config node that changed, value is the instance of <see cref="ConfigNodeMutationEventArg"/> that defines the change</summary>
        private readonly Dictionary<IConfigNode, ConfigNodeMutationEventArg> m_changedNodes = new Dictionary<IConfigNode, ConfigNodeMutationEventArg>();

        /// <summary>
        /// The checkout root copies type, name, value and choices from the source, and it starts in
        /// the checked-out state.
        /// </summary>
        private ConfigCheckout(IConfigNode config)
            : base(config.Type, config.Name, config.Value, ReconstitueChoiceList(config.Choices))
        {
            this.m_sourceConfig = config;

            this.IsCheckedOut = true;
        }

        internal static ConfigCheckout Checkout(IConfigNode config)
        {
            var checkout = new ConfigCheckout(config);
            // The checkout starts with every child of the cloned source, so all paths resolve as
            // they do in the live tree.
            foreach (var c in checkout.m_sourceConfig.Children)
            {
                checkout.AddNode(c);
            }

            return checkout;
        }

        public bool IsCheckedOut { get; internal set; }

        /// <summary>
        /// This returns a snapshot list, so Checkin iterates a fixed set even if replaying changes
        /// fires more events.
        /// </summary>
        internal IList<ConfigNodeMutationEventArg> ChangedNodes => new List<ConfigNodeMutationEventArg>(this.m_changedNodes.Values);

        /// <summary>
        /// Each change is recorded before it bubbles on, keyed by source node. A later change to
        /// the same node replaces the earlier entry.
        /// </summary>
        protected override void BubbleMutationEvent(IConfigNode src, ConfigNodeMutationEventArg e)
        {
            // If the dictionary of changed nodes doesn't already contain this source then add it -- just contain the first modification in the dictionary.
            if (!this.m_changedNodes.ContainsKey(e.Source))
            {
                this.m_changedNodes.Add(e.Source, e);
            }
            else
            {
                // Update the event that gets stored here.
                this.m_changedNodes[e.Source] = e;
            }

            base.BubbleMutationEvent(src, e);
        }
    }
}
