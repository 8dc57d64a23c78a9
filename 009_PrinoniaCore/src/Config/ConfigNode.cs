using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Prinonia.Core.Config
{	
	/// <summary>
	/// A single node within a configuration object. In addition to fields for a name and
	/// value, provides access to the node type and creation/modification information.
	/// Any number of child IConfigNodes can be added to this node.
	/// </summary>
	public
	class
	ConfigNode : IConfigNode, IClonableConfigNode, IParentableConfigNode
	{
		#region Constructors

		/// <summary>
		/// Choices arrive as one comma separated string; a literal comma inside a choice must be
		/// written as "%44" and is restored here after the split and trim. A null value is stored
		/// as null, anything else as its ToString text.
		/// </summary>
		internal
		ConfigNode(ConfigNodeValueType type, string name, object value, string choiceList)
		{
			m_children = new List<IConfigNode>();

			m_type = type;
			m_name = name;

			if (!String.IsNullOrEmpty(choiceList))
			{
				string[] options = choiceList.Split(',');
				for (int i = 0; i < options.Length; i++)
				{
					// The escape is replaced only after splitting, so an escaped comma never
					// causes a split.
					options[i] = options[i].Trim().Replace(CHOICE_SEPERATOR_ESCAPE, CHOICE_SEPERATOR);
				}

				m_choices = new List<String>(options);
			}
			else
			{
				m_choices = new List<String>();
			}

			if (value != null)
			{
				m_value = value.ToString();
			}
			else
			{
				m_value = null;
			}
		}

		#endregion

		#region IConfigNode Properties and Methods

		/// <summary>
		/// Gets or sets the value type of this node
		/// </summary>
		public
		ConfigNodeValueType
		Type
		{
			get
			{
				return m_type;
			}
			set
			{
				if (m_type != value)
				{
					ConfigNodeValueType oldVal = m_type;
					m_type = value;
					RaiseMutationEvent(ConfigNodeMutationKind.Type, oldVal);
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of this node
		/// </summary>
		public
		string
		Name
		{
			get
			{
				return m_name;
			}
			set
			{
				// Names are compared without case, so renaming "Foo" to "FOO" keeps the old name
				// and raises no event.
				if (String.Compare(m_name, value, StringComparison.OrdinalIgnoreCase) != 0)
				{
					string oldVal = m_name;
					m_name = value;
					RaiseMutationEvent(ConfigNodeMutationKind.Name, oldVal);
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of this node
		/// </summary>
		public
		object
		Value
		{
			// The value is always stored as text and converted on every read, so a value that
			// fails to parse reads back as false or 0 rather than throwing.
			get
			{
				switch (m_type)
				{
					case ConfigNodeValueType.Boolean:

						bool b;
						if (Boolean.TryParse(m_value, out b))
						{
							return b;
						}
						else
						{
							return false;
						}

					case ConfigNodeValueType.Number:

						double d;
						if (Double.TryParse(m_value, out d))
						{
							// Zero is handled first because the integer test below divides by the
							// value.
							if (d == 0.0)
							{
								return 0;
							}
							else if ((Int32)d / d == 1.0)
							{
								// this should be an integer
								return (int)d;
							}
							else
							{
								return d;
							}
						}
						else
						{
							return 0;
						}

					case ConfigNodeValueType.Path:
						{
							if (m_value == null)
							{
								return string.Empty;
							}

							string path = m_value;

							// A stored Path holds the %MYDOCUMENTS% token in place of the user's
							// documents folder, and the token is expanded again on read. For
							// example "%MYDOCUMENTS%\Data\" reads as the full folder path followed
							// by "Data\".
							if (path.IndexOf(MY_DOCUMENTS_FOLDER_ESCAPE) != -1)
							{
								path = path.Replace(MY_DOCUMENTS_FOLDER_ESCAPE, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
							}

							return path;
						}

					default:
					case ConfigNodeValueType.String:
					case ConfigNodeValueType.Enum:
					case ConfigNodeValueType.Color:
					case ConfigNodeValueType.Password:
					case ConfigNodeValueType.Font:

						return m_value;
				}
			}
			// The value is checked against the node's current type before it is stored. When both
			// are changed, as in SetValue with a type, Type must be set first. A value that fails
			// the check throws and leaves the node unchanged.
			set
			{
				bool validType = true;
				string oldVal;

				switch (m_type)
				{
					case ConfigNodeValueType.Boolean:

						validType = (value is bool);
						if (!validType && value is string)
						{
							bool b;
							validType = Boolean.TryParse((string)value, out b);
						}
						break;

					case ConfigNodeValueType.Number:

						// Only int, double, float, short or numeric text pass here; long and
						// decimal are rejected.
						validType = (value is int || value is double || value is float || value is short);
						double dbl;
						if (!validType && (value is string) && Double.TryParse((string)value, out dbl))
						{
							validType = true;
						}
						break;


					case ConfigNodeValueType.String:
					case ConfigNodeValueType.Password:

						validType = true;
						break;

					case ConfigNodeValueType.Path:

						validType = true;
						if (value != null)
						{
							string pathValue = value.ToString();

							// Path values always end in a directory separator, so on Windows "C:\A" is
							// stored as "C:\A\".
							if (!pathValue.EndsWith(System.IO.Path.DirectorySeparatorChar))
							{
								// ensure all directory paths will have a trailing slash
								pathValue += System.IO.Path.DirectorySeparatorChar;
							}

							string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
							// The documents folder is matched anywhere in the path, without case,
							// and only the first match is turned back into the token.
							int pos = pathValue.IndexOf(documentsFolder, StringComparison.CurrentCultureIgnoreCase);
							if (pos != -1)
							{
								pathValue = pathValue.Substring(0, pos) + MY_DOCUMENTS_FOLDER_ESCAPE + pathValue.Substring(pos + documentsFolder.Length);
							}

							value = pathValue;
						}

						break;

					case ConfigNodeValueType.Enum:

						bool found = false;
						if (value != null)
						{
							// An Enum value must match one of the current choices, ignoring case.
							// Null, or a node with no choices, always fails the check.
							foreach (String choice in m_choices)
							{
								if (String.Compare(choice, value.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
								{
									found = true;
									break;
								}
							}
						}
						validType = found;
						break;

					case ConfigNodeValueType.Color:

						// This pattern is not anchored, so any text that contains a '#' and six
						// hex digits passes. A null value throws NullReferenceException here
						// instead of failing validation.
						if (!Regex.IsMatch(value.ToString(), "#[0-9a-f]{6}|#[0-9a-f]{8}", RegexOptions.IgnoreCase))
						{
							validType = false;
						}
						break;

					case ConfigNodeValueType.Font:

						break;
				}

				if (!validType)
				{
					throw new System.Exception("Invalid object type. Expected " + m_type);
				}

				// see if anything is changing before generating mutation events
				try
				{
					// Null is stored as the empty string, so a null value can never be read back
					// as null after it is set.
					if (value == null)
					{
						value = String.Empty;
					}

					// String and Password values count as unchanged only when equal with case. Other
					// values that are equal ignoring case count as unchanged, so changing only the
					// case of such a value is dropped and raises no event.
					if (m_value != null && String.Compare(m_value, value.ToString(), m_type == ConfigNodeValueType.String || m_type == ConfigNodeValueType.Password ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
					{
						return;
					}
				}
				catch (Exception)
				{

					throw;
				}

				oldVal = m_value;
				m_value = value.ToString();

				RaiseMutationEvent(ConfigNodeMutationKind.Value, oldVal);
			}
		}

		/// <summary>
		/// Returns the value without any de-serialization
		/// </summary>
		public
		string
		RawValue
		{
			get
			{
				return m_value;
			}
			internal set
			{
				m_value = value;
			}
		}

		public
		bool
		Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				if (m_visible != value)
				{
					m_visible = value;
					// The previous value passed to the event is the opposite of the new
					// visibility.
					RaiseMutationEvent(ConfigNodeMutationKind.Visible, m_visible == false);
				}
			}
		}

		/// <summary>
		/// Returns a string that represents this configuration setting
		/// </summary>
		public
		override
		String
		ToString()
		{
			return String.Format("{0}, {1}, {2}", Name, Type, Value);
		}

		/// <summary>
		/// Gets the list of child nodes held by this node
		/// </summary>
		public
		virtual
		IConfigNode[]
		Children
		{
			// Each read returns a new array, so callers may change the tree while they loop over
			// it.
			get
			{
				return m_children.ToArray();
			}
		}

		/// <summary>
		/// Gets an enumerable object representing the list of valid choices
		/// </summary>
		public
		IEnumerable<String>
		Choices
		{
			get
			{
				return m_choices;
			}
		}

		/// <summary>
		/// Completely replaces the list of valid choices for this option
		/// </summary>
		/// <param name="choices"></param>
		public
		void
		SetChoices(IEnumerable<String> choices)
		{
			// The new list is compared with the current one item by item, ignoring case. An
			// identical list is not stored and raises no event.
			bool isEqual = true;
			List<String> temp = new List<string>(choices);

			using (var temp_ie = temp.GetEnumerator())
			using (var m_choices_ie = m_choices.GetEnumerator())
			{
				while (temp_ie.MoveNext())
				{
					if (!m_choices_ie.MoveNext())
					{
						isEqual = false;
						break;
					}

					if (String.Compare(temp_ie.Current, m_choices_ie.Current, StringComparison.OrdinalIgnoreCase) != 0)
					{
						isEqual = false;
						break;
					}
				}

				// If any current choices remain after the new list runs out, the lists differ in
				// length.
				if (m_choices_ie.MoveNext())
				{
					isEqual = false;
				}
			}

			if (isEqual)
			{
				return;
			}

			// The old list is wrapped, not copied, but it is then replaced rather than changed, so
			// the event still sees the old items.
			IEnumerable<String> oldVal = m_choices.AsReadOnly();
			m_choices = temp;

			RaiseMutationEvent(ConfigNodeMutationKind.Choices, oldVal);
		}

		/// <summary>
		/// Adds a choice to the list of valid choices, if it does not already exist
		/// </summary>
		/// <param name="choice"></param>
		public
		void
		AddChoice(String choice)
		{
			// Duplicates are checked without case. Unlike the other choice setters, this one
			// raises no mutation event.
			foreach (String validChoice in m_choices)
			{
				if (String.Compare(validChoice, choice, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return;
				}
			}

			m_choices.Add(choice);
		}

		/// <summary>
		/// Insert a new entry into the list of valid choices, or moves the specified entry to the provided index.
		/// </summary>
		/// <param name="index">Valid indexes are 0 through ChoicesCount - 1</param>
		/// <param name="choice"></param>
		public
		void
		InsertChoice(int index, String choice)
		{
			// An index out of range appends the choice, or does nothing if the choice already
			// exists, instead of throwing.
			if (index < 0 || index >= m_choices.Count)
			{
				AddChoice(choice);
				return;
			}

			for (int i = 0; i < m_choices.Count; i++)
			{
				if (String.Compare(m_choices[i], choice, StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (index == i)
					{
						return;
					}

					// This view wraps the same list that is shifted below, so event handlers see
					// the order after the move rather than before it.
					IEnumerable<String> oldVal = m_choices.AsReadOnly();

					// The items between the old and new positions shift by one. For example,
					// moving "c" from index 3 to index 1 gives direction +1, so [a,b,x,c] becomes
					// [a,c,b,x].
					int direction = i - index;
					int absDirection = Math.Abs(direction);
					direction = direction / absDirection;

					string tempChoice = m_choices[i];

					int j = i;
					for (int k = 0; k < absDirection; k++)
					{
						m_choices[j] = m_choices[j - direction];
						j -= direction;
					}

					m_choices[index] = tempChoice;

					RaiseMutationEvent(ConfigNodeMutationKind.Choices, oldVal);
					return;
				}
			}

			IEnumerable<String> oldValC = m_choices.AsReadOnly();
			m_choices.Insert(index, choice);

			RaiseMutationEvent(ConfigNodeMutationKind.Choices, oldValC);
		}

		/// <summary>
		/// Removes the provided choice from the list of valid choices, if it is present
		/// </summary>
		/// <param name="choice"></param>
		public
		void
		RemoveChoice(String choice)
		{
			bool found = false;
			String match = null;
			foreach (String validChoice in m_choices)
			{
				if (String.Compare(validChoice, choice, StringComparison.OrdinalIgnoreCase) == 0)
				{
					found = true;
					match = validChoice;
					break;
				}
			}

			// Only the first match ignoring case is removed, and no event is raised.
			if (found)
			{
				m_choices.Remove(match);
			}
		}

		/// <summary>
		/// Removes all entries from the list of valid choices
		/// </summary>
		public
		void
		ClearChoices()
		{
			// Clearing the choices raises no event, and an Enum node with no choices will reject
			// every value.
			m_choices.Clear();
		}

		/// <summary>
		/// Returns the value of the specified entry in the choices list
		/// </summary>
		/// <param name="index">Valid indexes are 0 through ChoicesCount - 1</param>
		/// <returns></returns>
		public
		string
		GetChoice(int index)
		{
			return m_choices[index];
		}

		/// <summary>
		/// Sets the value of the specified entry in the choice list
		/// </summary>
		/// <param name="index">Valid indexes are 0 through ChoicesCount - 1</param>
		/// <param name="value"></param>
		public
		void
		SetChoice(int index, String value)
		{
			// Throws ArgumentOutOfRangeException for a bad index. A change that only alters case
			// is ignored.
			if (String.Compare(m_choices[index], value, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return;
			}

			IEnumerable<String> oldVal = m_choices.AsReadOnly();
			m_choices[index] = value;

			RaiseMutationEvent(ConfigNodeMutationKind.Choices, oldVal);
		}

		/// <summary>
		/// Returns the number of entries in the choices list
		/// </summary>
		public
		int
		ChoicesCount
		{
			get
			{
				return m_choices.Count;
			}
		}


		/// <summary>
		/// Gets the node that is the parent of this node
		/// </summary>
		public
		IConfigNode
		Parent
		{
			get { return m_parent; }
		}

		/// <summary>
		/// Adds a new child node to this node
		/// </summary>
		/// <param name="node"></param>
		public
		virtual
		void
		AddNode(IConfigNode node)
		{
			m_children.Add(node);

			IParentableConfigNode pNode = node as IParentableConfigNode;
			if (pNode != null)
			{
				pNode.SetParent(this);
			}

			ConfigNodeMutationEventArg eventArgs = new ConfigNodeMutationEventArg(this, ConfigNodeMutationKind.NodeAdded, null);
			// Raised with the child as the sender and this node as the Source.
			if (NodeMutationEvent != null)
			{
				NodeMutationEvent(node, eventArgs);
			}

			node.NodeMutationEvent += node_NodeMutationEvent;
		}

		void
		node_NodeMutationEvent(IConfigNode node, ConfigNodeMutationEventArg e)
		{
			BubbleMutationEvent(node, e);
		}

		/// <summary>
		/// Removes an existing node from the tree
		/// </summary>
		/// <param name="node"></param>
		public
		virtual
		void
		RemoveNode(IConfigNode node)
		{
			// We unsubscribe first, so the child's own events stop bubbling up before it leaves
			// the tree. The parent is cleared only after the NodeRemoved event, so handlers can
			// still find the parent from the removed node.
			node.NodeMutationEvent -= node_NodeMutationEvent;

			m_children.Remove(node);
			ConfigNodeMutationEventArg eventArgs = new ConfigNodeMutationEventArg(this, ConfigNodeMutationKind.NodeRemoved, null);
			if (NodeMutationEvent != null)
			{
				NodeMutationEvent(node, eventArgs);
			}

			IParentableConfigNode pNode = node as IParentableConfigNode;
			if (pNode != null)
			{
				pNode.SetParent(null);
			}
		}

		/// <summary>
		/// Gets an existing node from this node
		/// </summary>
		/// <param name="nodePath">a period delimited path to the desired node</param>
		/// <returns>returns null if the node does not exist</returns>
		public
		virtual
		IConfigNode
		GetNode(string nodePath)
		{
			// A path such as "a.b.c" is resolved one name at a time, ignoring case. If two
			// children share a name, the first one wins. A null, empty or unknown path returns
			// null.
			if (String.IsNullOrEmpty(nodePath))
			{
				return null;
			}

			if (nodePath.IndexOf('.') != -1)
			{
				string nextNode = nodePath.Substring(0, nodePath.IndexOf('.'));
				string remaining = nodePath.Substring(nodePath.IndexOf('.') + 1);

				IConfigNode child = null;
				foreach (IConfigNode node in this.Children)
				{
					if (String.Compare(node.Name, nextNode, StringComparison.OrdinalIgnoreCase) == 0)
					{
						child = node;
						break;
					}
				}

				if (child != null)
				{
					return child.GetNode(remaining);
				}
			}
			else
			{
				// we're matching on the node name
				foreach (IConfigNode node in this.Children)
				{
					if (String.Compare(node.Name, nodePath, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return node;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the node at the node provided, if it exists. Otherwise, inserts and returns a new node of type String
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		IConfigNode
		InsertNode(string nodePath)
		{
			if (String.IsNullOrEmpty(nodePath))
			{
				// A path ending in a '.' makes the next call fail with this exception, after part
				// of the path may already have been created.
				throw new ArgumentException("Invalid nodePath: " + nodePath);
			}
			else if (nodePath.IndexOf('.') != -1)
			{
				// we need to recursively create the entire path to the node
				string nextNode = nodePath.Substring(0, nodePath.IndexOf('.'));
				string remaining = nodePath.Substring(nodePath.IndexOf('.') + 1);

				IConfigNode child = GetNode(nextNode);
				if (child != null)
				{
					return child.InsertNode(remaining);
				}
				else
				{
					child = new ConfigNode(ConfigNodeValueType.List, nextNode, null, null);
					IConfigNode node = child.InsertNode(remaining);
					AddNode(child);
					return node;
				}
			}
			else
			{
				// does this node already exist?
				IConfigNode node = GetNode(nodePath);
				if (node != null)
				{
					return node;
				}
				else
				{
					node = new ConfigNode(ConfigNodeValueType.String, nodePath, String.Empty, null);
					AddNode(node);
					return node;
				}
			}
		}
		/// <summary>
		/// Returns the node at the node provided, if it exists. Otherwise, inserts and returns a new node of the specified type
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		IConfigNode
		InsertNode(string nodePath, ConfigNodeValueType type)
		{
			if (String.IsNullOrEmpty(nodePath))
			{
				throw new ArgumentException("Invalid nodePath: " + nodePath);
			}
			else if (nodePath.IndexOf('.') != -1)
			{
				// we need to recursively create the entire path to the node
				string nextNode = nodePath.Substring(0, nodePath.IndexOf('.'));
				string remaining = nodePath.Substring(nodePath.IndexOf('.') + 1);

				IConfigNode child = GetNode(nextNode);
				if (child != null)
				{
					return child.InsertNode(remaining, type);
				}
				else
				{
					child = new ConfigNode(ConfigNodeValueType.List, nextNode, null, null);
					IConfigNode node = child.InsertNode(remaining, type);
					AddNode(child);
					return node;
				}
			}
			else
			{
				// does this node already exist?
				IConfigNode node = GetNode(nodePath);
				if (node != null)
				{
					return node;
				}
				else
				{
					node = new ConfigNode(type, nodePath, String.Empty, null);
					AddNode(node);
					return node;
				}
			}
		}

		/// <summary>
		/// Inserts a node at a specific index within the collection of immediate children
		/// </summary>
		/// <param name="index"></param>
		/// <param name="node"></param>
		public
		IConfigNode
		InsertNode(int index, IConfigNode node)
		{
			// Throws ArgumentOutOfRangeException outside 0 through ChildNodeCount. The order of
			// steps matches AddNode.
			m_children.Insert(index, node);

			IParentableConfigNode pNode = node as IParentableConfigNode;
			if (pNode != null)
			{
				pNode.SetParent(this);
			}

			ConfigNodeMutationEventArg eventArgs = new ConfigNodeMutationEventArg(this, ConfigNodeMutationKind.NodeAdded, null);
			if (NodeMutationEvent != null)
			{
				NodeMutationEvent(node, eventArgs);
			}

			node.NodeMutationEvent += node_NodeMutationEvent;

			return node;
		}

		/// <summary>
		/// Moves the node at the provided oldIndex to the provided newIndex within the collection of immediate children
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if one or more of the provided indexes lay outside of the collection</exception>
		/// <param name="oldIndex">Valid indexes are 0 through ChildNodeCount - 1</param>
		/// <param name="newIndex">Valid indexes are 0 through ChildNodeCount - 1</param>
		/// <returns>Returns the moved IConfigNode instance</returns>
		public
		IConfigNode
		MoveNode(int oldIndex, int newIndex)
		{
			if (oldIndex < 0 || oldIndex >= m_children.Count ||
				newIndex < 0 || newIndex >= m_children.Count)
			{
				throw new ArgumentOutOfRangeException();
			}

			IConfigNode node = m_children[oldIndex];
			if (oldIndex == newIndex)
			{
				return node;
			}

			// The move uses the same shift method as InsertChoice, so only items between the two
			// indexes change position.
			int direction = oldIndex - newIndex;
			int absDirection = Math.Abs(direction);
			direction = (direction == 0 ? 0 : direction / absDirection);

			int j = oldIndex;
			for (int k = 0; k < absDirection; k++)
			{
				m_children[j] = m_children[j - direction];
				j -= direction;
			}
			m_children[newIndex] = node;

			ConfigNodeMutationEventArg eventArgs = new ConfigNodeMutationEventArg(this, ConfigNodeMutationKind.NodeMoved, null);
			if (NodeMutationEvent != null)
			{
				NodeMutationEvent(node, eventArgs);
			}

			return node;
		}

		static
		protected
		string
		ReconstitueChoiceList(IEnumerable<String> choices)
		{
			StringBuilder sb = new StringBuilder();
			foreach (String choice in choices)
			{
				sb.AppendFormat("{0},", choice);
			}

			if (sb.Length > 0)
			{
				sb.Length = sb.Length - 1;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Resets the node to match what is specified in the provided configuration
		/// </summary>
		/// <param name="deep">Whether this node's children should also be reset.</param>
		/// <param name="defaultConfig">The default configuration object with which to compare values</param>
		public
		void
		RestoreFromDefault(bool deep, IConfig defaultConfig)
		{
			if (defaultConfig == null)
			{
				throw new ArgumentNullException("defaultConfig", "An app-specific default configuration must be specified");
			}

			// The lookup uses this node's path from the root, so a default config must hold the
			// same path. When the defaults contain no such node, this node is left as it is,
			// though its children are still reset when deep is set.
			string path = GetNodePath();
			IConfigNode defaultNode = defaultConfig.GetNode(path);

			if (defaultNode != null)
			{
				// The order matters: choices come first so an Enum default passes validation, and
				// type comes before value so the value is checked against the new type.
				this.SetChoices(defaultNode.Choices);
				this.Type = defaultNode.Type;
				this.Value = defaultNode.Value;
			}

			if (deep)
			{
				foreach (IConfigNode child in Children)
				{
					child.RestoreFromDefault(true, defaultConfig);
				}
			}
		}

		public
		IConfigNode[]
		GetNodes()
		{
			var children = this.Children;
			var results = new List<IConfigNode>();

			foreach (var node in children)
			{
				if (node.Children.Length > 0)
				{
					results.AddRange(node.GetNodes());
				}
				else
				{
					results.Add(node);
				}
			}

			return results.ToArray();
		}

		/// <summary>
		/// Returns the period delimited path to this node, starting at the root node.
		/// </summary>
		/// <returns></returns>
		public
		string
		GetNodePath()
		{
			IConfigNode node = this;
			var chunks = new List<string>();

			while (node != null)
			{
				if (node.IsRootNode())
				{
					break;
				}
				chunks.Add(node.Name);
				node = node.Parent;
			}

			var sb = new StringBuilder();
			for (int i = chunks.Count - 1; i >= 0; i--)
			{
				sb.Append(chunks[i]);
				sb.Append('.');
			}

			if (sb.Length > 1)
			{
				sb.Length -= 1;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets the IConfig instance that contains this node, or null if not applicable
		/// </summary>
		/// <returns></returns>
		public
		virtual
		IConfig
		GetConfig()
		{
			IConfigNode parent = Parent;
			// Both branches return the same thing: the topmost node as an IConfig, or null if it
			// is not one.
			if (parent == null && IsRootNode() && this as IConfig != null)
			{
				return this as IConfig;
			}
			else if (parent == null)
			{
				return this as IConfig;
			}
			else
			{
				return parent.GetConfig();
			}
		}

		/// <summary>
		/// Returns the value of the specified node, or the provided default
		/// if the specified node does not exist.
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		virtual
		object
		GetValue(string nodePath, object defaultValue)
		{
			IConfigNode node = GetNode(nodePath);
			if (node != null)
			{
				return node.Value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Returns the value of the specified node. 
		/// </summary>
		public
		virtual
		object
		GetValue(string nodePath)
		{
			// Returns null when the node does not exist.
			return GetNode(nodePath)?.Value;
		}

		/// <summary>
		/// Sets the value of the specified node, if that node already exists.
		/// </summary>
		/// <param name="nodePath"></param>
		/// <param name="value"></param>
		public
		virtual
		void
		SetValue(string nodePath, object value)
		{
			IConfigNode node = GetNode(nodePath);
			if (node != null)
			{
				node.Value = value;
			}
			else
			{
				throw new System.Exception("Node not found");
			}
		}

		/// <summary>
		/// Sets the value and type of the specified node, if that node already exists.
		/// </summary>
		/// <param name="nodePath"></param>
		/// <param name="value"></param>
		/// <param name="type"></param>
		public
		virtual
		void
		SetValue(string nodePath, object value, ConfigNodeValueType type)
		{
			IConfigNode node = GetNode(nodePath);
			if (node != null)
			{
				node.Type = type;
				node.Value = value;
			}
			else
			{
				throw new System.Exception("Node not found");
			}
		}

		/// <summary>
		/// Sets the value and type of the specified node, creating the node if it does not already exist.
		/// </summary>
		/// <param name="nodePath"></param>
		/// <param name="value"></param>
		public
		virtual
		void
		SetValueCreate(string nodePath, object value)
		{
			// A new node is created as a String, so a value must be valid for String type.
			if (GetNode(nodePath) == null)
			{
				InsertNode(nodePath);
			}
			SetValue(nodePath, value);
		}

		/// <summary>
		/// Sets the value and type of the specified node, creating the node if it does not already exist.
		/// </summary>
		/// <param name="nodePath"></param>
		/// <param name="value"></param>
		/// <param name="type"></param>
		public
		virtual
		void
		SetValueCreate(string nodePath, object value, ConfigNodeValueType type)
		{
			// The node is created as a String, and SetValue then changes it to the given type
			// before setting the value.
			if (GetNode(nodePath) == null)
			{
				InsertNode(nodePath);
			}

			SetValue(nodePath, value, type);
		}

		/// <summary>
		/// Returns the boolean value of the specified node, or false if the node does not exist
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		bool
		GetBoolean(string nodePath)
		{
			IConfigNode node = GetNode(nodePath);
			if (node == null)
			{
				return false;
			}
			else
			{
				bool val;
				// Reads the raw text, so a node of any type whose text is "true" returns true, and
				// text that does not parse returns false.
				Boolean.TryParse(node.RawValue, out val);

				return val;
			}
		}

		/// <summary>
		/// Sets the value of the node at the specified location.
		/// </summary>
		/// <exception cref="System.Exception">Throws a System.Exception if there is no IConfigNode at the specified location.</exception> 
		/// <param name="nodePath"></param>
		/// <param name="value"></param>
		public
		void
		SetBoolean(string nodePath, bool value)
		{
			SetValue(nodePath, value, ConfigNodeValueType.Boolean);
		}

		/// <summary>
		/// Returns the value of the specified node, or String.Empty if the node does not exist
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		string
		GetString(string nodePath)
		{
			var node = GetNode(nodePath);
			// A Path node comes back with the documents token already expanded.
			return node == null ? String.Empty : node.Value == null ? String.Empty : node.Value.ToString();
		}

		/// <summary>
		///  Sets the specified node to a String value
		/// </summary>
		/// <exception cref="System.Exception">Throws a System.Exception if there is no IConfigNode at the specified location.</exception> 
		public
		void
		SetString(string nodePath, string value)
		{
			SetValue(nodePath, value, ConfigNodeValueType.String);
		}

		/// <summary>
		/// Returns the path value of the specified node, or String.Empty if the node does not exist
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		string
		GetPath(string nodePath)
		{
			IConfigNode node = GetNode(nodePath);
			if (node == null)
			{
				return string.Empty;
			}
			else if (node.Type == ConfigNodeValueType.Path && node.Value != null)
			{
				return node.Value.ToString();
			}
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		///  Sets the value of the specified node to a path
		/// </summary>
		/// <exception cref="System.Exception">Throws a System.Exception if there is no IConfigNode at the specified location.</exception> 
		public
		void
		SetPath(string nodePath, string value)
		{
			SetValue(nodePath, value, ConfigNodeValueType.Path);
		}

		/// <summary>
		/// Returns the integer value of the specified node, or the specified default value if the node does not exist
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		int
		GetInt(string nodePath, int defaultValue)
		{
			IConfigNode node = GetNode(nodePath);
			if (node == null)
			{
				return defaultValue;
			}
			else
			{
				int val;
				// Text such as "2.5" fails to parse as an integer and returns the default value.
				if (!Int32.TryParse(node.RawValue, out val))
				{
					val = defaultValue;
				}

				return val;
			}
		}

		/// <summary>
		/// Sets the value of the specified node to an Integer value
		/// </summary>
		/// <exception cref="System.Exception">Throws a System.Exception if there is no IConfigNode at the specified location.</exception> 
		public
		void
		SetInt(string nodePath, int value)
		{
			// SetInt and SetDouble change the node's type to Number. The value is stored as text
			// in the current culture's format.
			SetValue(nodePath, value, ConfigNodeValueType.Number);
		}

		/// <summary>
		/// Returns the double value of a specified node, or the specified default value if the node does not exist
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		public
		double
		GetDouble(string nodePath, double defaultValue)
		{
			IConfigNode node = GetNode(nodePath);
			if (node == null)
			{
				return defaultValue;
			}
			else
			{
				double val;
				if (!Double.TryParse(node.RawValue, out val))
				{
					val = defaultValue;
				}

				return val;
			}
		}

		/// <summary>
		/// Sets the value of a specified node to a Double value
		/// </summary>
		/// <exception cref="System.Exception">Throws a System.Exception if there is no IConfigNode at the specified location.</exception> 
		public
		void
		SetDouble(string nodePath, double value)
		{
			SetValue(nodePath, value, ConfigNodeValueType.Number);
		}

		#endregion

		internal
		void
		RaiseMutationEvent(ConfigNodeMutationKind type, object oldValue)
		{
			ConfigNodeMutationEventArg e = new ConfigNodeMutationEventArg(this, type, oldValue);
			BubbleMutationEvent(this, e);
		}

		#region Private Variables

		public static readonly string Root = "<ROOT>";

		const string CHOICE_SEPERATOR_ESCAPE = "%44";
		const string CHOICE_SEPERATOR = ",";
		const string MY_DOCUMENTS_FOLDER_ESCAPE = "%MYDOCUMENTS%";

		ConfigNodeValueType m_type;
		string m_name;
		string m_value;
		bool m_visible = true;

		List<IConfigNode> m_children;
		IConfigNode m_parent;
		List<String> m_choices;

		#endregion

		/// <summary>
		/// Events from every child are passed up through each ancestor, so one handler on the root
		/// sees the whole tree. The sender stays the node where the event began.
		/// </summary>
		protected
		virtual
		void
		BubbleMutationEvent(IConfigNode src, ConfigNodeMutationEventArg e)
		{
			if (NodeMutationEvent != null)
			{
				NodeMutationEvent(src, e);
			}
		}


		#region IParentableConfigNode Members

		#region IConfigNode Members
		public
		event
		ConfigNodeMutationHandler
		NodeMutationEvent;

		#endregion

		#region IClonableConfigNode Members

		IConfigNode
		IClonableConfigNode.CloneNode()
		{
			// Value is read back as parsed and expanded, so a Path is taken in by the new node
			// without converting it back to the token, and unparseable numbers become 0. The clone
			// gets no parent, and its Visible flag goes back to true.
			ConfigNode node = new ConfigNode(this.Type, this.Name, this.Value, ReconstitueChoiceList(this.Choices));
			foreach (IConfigNode child in this.Children)
			{
				IClonableConfigNode cloneableNode = child as IClonableConfigNode;

				if (cloneableNode != null)
				{
					node.AddNode(cloneableNode.CloneNode());
				}
				else
				{
					throw new System.Exception("Unable to clone node: " + child.Name + " (node is not clonable)");
				}
			}

			return node;
		}

		#endregion

		#region IParentableConfigNode Members

		void
		IParentableConfigNode.SetParent(IConfigNode parent)
		{
			m_parent = parent;
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns true if this instance is considered a root node (meaning its Name property matches what is returned by
		/// the Root static property). Usually true if the instance is also an IConfig type
		/// </summary>
		/// <returns></returns>
		public bool IsRootNode()
		{
			// A node counts as the root only by its name "<ROOT>", ignoring case, not by having no
			// parent.
			return String.Compare(ConfigNode.Root, this.Name, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}

	public delegate void ConfigNodeMutationHandler(IConfigNode node, ConfigNodeMutationEventArg e);

	public enum ConfigNodeMutationKind
	{
		Name,
		Value,
		Choices,
		Type,
		Visible,
		NodeAdded,
		NodeRemoved,
		NodeMoved
	};

	public class ConfigNodeMutationEventArg : EventArgs
	{
		public ConfigNodeMutationEventArg(IConfigNode src, ConfigNodeMutationKind type, object oldValue)
		{
			this.Type = type;
			this.Source = src;
			this.PreviousValue = oldValue;
		}

		public ConfigNodeMutationKind Type { get; private set; }
		public IConfigNode Source { get; private set; }
		public object PreviousValue { get; private set; }
	}
}
