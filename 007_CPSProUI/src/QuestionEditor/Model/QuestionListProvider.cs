using CPSCore.CPS;
using CPSProUI.i18n;
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Diagnostics;
using System.Xml.XPath;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections;
using Prinonia;

namespace CPSProUI.QuestionEditor.Model
{
	[DebuggerDisplay("{DebuggerString}")]
	public sealed class QuestionListProvider : INotifyPropertyChanged
	{
		/// <summary>
		/// Represents the data for "None" questions.
		/// </summary>
		public static readonly QuestionListProvider None = new QuestionListProvider(string.Empty, false, true);

		#region Properties

		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				if (_isDirty != value)
				{
					_isDirty = value;
					OnPropertyChanged(nameof(IsDirty));
				}
			}
		}


		/// <summary>
		/// Gets whether or not the question list is read-only.
		/// </summary>
		public bool IsReadOnly { get; private set; }

		/// <summary>
		/// Gets the header text for the question list.
		/// </summary>
		public string Header
		{
			get { return _header; }
			set
			{
				if (_header != value)
				{
					_header = value;
					OnPropertyChanged(nameof(Header));
				}
			}
		}
		protected string _header;

		/// <summary>
		/// Gets or sets the name of the question list.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					HasCustomName = true;
					OnPropertyChanged(nameof(Name));
				}
			}
		}
		protected string _name;

		/// <summary>
		/// Gets whether or not the list has a custom name given to it.
		/// </summary>
		public bool HasCustomName { get; private set; }

		/// <summary>
		/// Gets or sets the path to the file that this question list was loaded from or saved to.
		/// </summary>
		public string Path
		{
			get { return _path; }
			set
			{
				if (_path != value)
				{
					_path = value;
					OnPropertyChanged(nameof(Path));
				}
			}
		}
		protected string _path;

		/// <summary>
		/// Gets or sets whether or not the question list represents a template.
		/// </summary>
		public bool IsTemplate
		{
			get { return _isTemplate; }
			private set
			{
				if (_isTemplate != value)
				{
					_isTemplate = value;
					Header = _isTemplate ? I18n.tr("cpsproi18n_runtimequesdia__question_list_template") : I18n.tr("cpsproi18n_runtimequesdia__question_list");
					OnPropertyChanged(nameof(IsTemplate));
				}
			}
		}
		private bool _isTemplate;

		/// <summary>
		/// Gets the list of questions that belongs to the question list.
		/// </summary>
		public ObservableCollection<Question> Questions { get; }

		/// <summary>
		/// Gets the list of sequences that belongs to the question list.
		/// </summary>
		public ObservableCollection<Sequence> Sequences { get; }

		/// <summary>
		/// Gets or sets the index of the active sequence.
		/// </summary>
		public int ActiveSequenceIndex
		{
			get { return _activeSequenceIndex; }
			set
			{
				if (value < 0)
					value = 0;
				if (value >= Sequences.Count)
					value = Sequences.Count - 1;
				if (_activeSequenceIndex != value)
				{
					_activeSequenceIndex = value;
					OnPropertyChanged(nameof(ActiveSequenceIndex));
					OnPropertyChanged(nameof(ActiveSequence));

					if (_activeSequenceIndex >= 0 &&
						_activeSequenceIndex < Sequences.Count &&
						Sequences[_activeSequenceIndex] != null)
					{
						var activeSequenceIds = Sequences[_activeSequenceIndex].Order;
						this.ReorderQuestions(activeSequenceIds);
					}

					ActiveQuestionIndex = 0;
				}
			}
		}
		protected int _activeSequenceIndex = -1;

		/// <summary>
		/// Gets the currently active sequence model.
		/// </summary>
		public Sequence ActiveSequence
		{
			get
			{
				if (_activeSequenceIndex >= 0 && _activeSequenceIndex < Sequences.Count)
					return Sequences[_activeSequenceIndex];
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether or not we have to reorder sequences after a deletion.
		/// This is a workaround for odd results in the UI. Whereas this is considered
		/// a non-patient, generic designer we need to do this to prevent crashes wherein
		/// the UI needs updating after a data model change in the view, because the way
		/// the View is mixing WinForms and WPF causes problems.
		/// </summary>
		public bool DontReorderAfterDelete { get; set; }

		/// <summary>
		/// Gets or sets the index of the question in the selected sequence that is being edited.
		/// </summary>
		public int ActiveQuestionIndex
		{
			get { return _activeQuestionIndex; }
			set
			{
				var seq = ActiveSequence;
				if (seq == null)
				{
					return;
				}

				if (value >= seq.Order.Count)
					value = seq.Order.Count - 1;
				if (_activeQuestionIndex != value)
				{
					_activeQuestionIndex = value;
					OnPropertyChanged(nameof(ActiveQuestionIndex));
					OnPropertyChanged(nameof(ActiveQuestion));
				}
			}
		}
		protected int _activeQuestionIndex = -1;

		/// <summary>
		/// Gets the currently active question model.
		/// </summary>
		public Question ActiveQuestion
		{
			get
			{
				if(ActiveSequence == null)
				{
					return null;
				}

				if (_activeQuestionIndex >= 0 && _activeQuestionIndex < ActiveSequence.Order.Count)
					return this.Questions[_activeQuestionIndex];
				return null;
			}
		}
		#endregion

		#region Data Updating
		/// <summary>
		/// Reorders the list of questions based upon the given list of IDs.
		/// </summary>
		/// <param name="idList">The list where all IDs are represented in the order the questions are to be in.</param>
		private void ReorderQuestions(IEnumerable<string> idList)
		{
			var ids = idList.ToArray();
			int i = 0;
			foreach (string id in ids)
			{
				// If we've already moved into IDs that belong anywhere within ranges already there, we don't need to check anymore.
				if (i >= this.Questions.Count)
					return;

				if (string.Compare(this.Questions[i].ID, id, true) != 0)
				{
					// The IDs don't line up, attempt to find the ID somewhere higher in the list.
					for (int j = i + 1; j < this.Questions.Count; ++j)
					{
						if (string.Compare(this.Questions[j].ID, id, true) == 0)
						{
							// It's a match higher in the list, move it.
							this.Questions.Move(j, i);
							break;
						}
					}
				}

				++i;
			}
		}

		/// <summary>
		/// Used to reorder a question sequence within a question list. This only supports a single question per ID.
		/// </summary>
		/// <returns></returns>
		private void ReorderSequence(int index, IEnumerable<Question> questions)
		{
			if (index < 0 || this.Sequences.Count == 0)
			{
				return;
			}
			int i = 0;
			var sequence = this.Sequences[index].Order;
			foreach (var question in questions)
			{
				// If we've lost some questions, then we need to stop auto-ordering as it doesn't make much sense.
				if (i < 0 || i >= sequence.Count)
					return;

				string id = sequence[i];
				if (string.Compare(question.ID, id, true) != 0)
				{
					// The IDs don't line up, attempt to find the ID somewhere higher in the list.
					for (int j = i + 1; j < sequence.Count; ++j)
					{
						if (string.Compare(sequence[j], question.ID, true) == 0)
						{
							// It's a match higher in the list, move it.
							sequence.Move(j, i);
							break;
						}
					}
				}

				++i;
			}
		}

		/// <summary>
		/// Checks to see if this question list contains the given question.
		/// </summary>
		/// <param name="question"></param>
		/// <returns></returns>
		public bool ContainsQuestionText(string text)
		{
			foreach (var q in Questions)
			{
				if (string.Compare(q.Text, text, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets whether or not the given question is contained in the sequence.
		/// </summary>
		/// <param name="question"></param>
		/// <returns></returns>
		public bool IsQuestionInSequence(Sequence sequence, string questionId)
		{
			if(sequence == null)
			{
				return false;
			}

			foreach(var id in sequence.Order)
			{
				if(string.Compare(id, questionId, true) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks to see if any question has a media element set into it.
		/// </summary>
		/// <returns></returns>
		public bool CheckForMediaElements()
		{
			bool result = false;
			foreach (var item in this.Questions)
			{
				if (item.Media != string.Empty)
				{
					return true;
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the question data model for the question with the given ID.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Question GetQuestionById(string id)
		{
			if (Questions != null)
			{
				foreach (var q in Questions)
				{
					if (string.Compare(q.ID, id, true) == 0)
					{
						return q;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the question data model for the question at the given index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Question GetQuestionByIndex(int index)
		{
			if (Questions != null && index >= 0 && index < Questions.Count)
			{
				return Questions[index];
			}

			return null;
		}

		public int GetQuestionIndex(string id)
		{
			for (var i = 0; i < this.Questions.Count; ++i)
			{
				if (string.Compare(this.Questions[i].ID, id, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets the questions that are used in the given sequence.
		/// </summary>
		/// <param name="sequenceIndex"></param>
		/// <returns></returns>
		public IList<Question> GetSequenceQuestions(int sequenceIndex)
		{
			if (sequenceIndex < 0 || sequenceIndex >= this.Sequences.Count)
			{
				return null;
			}

			var sequenceQuestions = new List<Question>();

			foreach (var qid in Sequences[sequenceIndex].Order)
			{
				sequenceQuestions.Add(GetQuestionById(qid));
			}

			return sequenceQuestions;
		}

		/// <summary>
		/// Gets the questions that are actively being edited in the view.
		/// </summary>
		/// <returns></returns>
		public IList<Question> GetActiveSequenceQuestions()
		{
			if (this.ActiveSequenceIndex >= 0 && this.ActiveSequenceIndex < this.Sequences.Count)
			{
				return GetSequenceQuestions(ActiveSequenceIndex);
			}
			return new List<Question>();
		}

		public Question CreateNewQuestion()
		{
			return new Question
			{
				ID = Guid.NewGuid().ToString(),
				Type = QuestionType.Neutral.Name,
				Label = "~",
				Answer = Answer.None.Name
			};
		}

		/// <summary>
		/// Adds a new question and appends it to the end of all commonly used question sequences.
		/// </summary>
		/// <returns></returns>
		public Question AddNewQuestion()
		{
			var question = CreateNewQuestion();

			this.Questions.Add(question);

			return question;
		}

		public Question DuplicateQuestion(Question originalQuestion)
		{
			var question = Question.Duplicate(originalQuestion);

			this.Questions.Add(question);

			return question;
		}

		public void ReaskQuestion(Question question, int atIndex)
		{
			if (question is ReaskedQuestion)
			{
				question = (question as ReaskedQuestion).Original;
			}
			var re = new ReaskedQuestion(question);
			re.ID = Guid.NewGuid().ToString();

			int count = 1;
			var activeSequence = GetActiveSequenceQuestions();
			for (int i = 0; i < activeSequence.Count; ++i)
			{
				var seqQ = activeSequence[i];
				if (seqQ is ReaskedQuestion && string.Compare((seqQ as ReaskedQuestion).OriginalID, question.ID, true) == 0)
				{
					count++;
				}
				else if (string.Compare(seqQ.ID, question.ID, true) == 0)
				{
					count++;
				}
			}

			if (atIndex == -1)
			{
				atIndex = activeSequence.Count;
			}

			Questions.Add(re);
			var sequence = this.ActiveSequence;
			sequence?.Order.Insert(atIndex, re.ID);

			if (count > 0)
			{
				string name;
				if (question is ReaskedQuestion)
				{
					name = GetQuestionById((question as ReaskedQuestion).ID).Label;
				}
				else
				{
					name = question.Label;
				}
			}
		}

		public void MoveActiveSequenceQuestion(int from, int to)
		{
			var seq = this.ActiveSequence;
			if (seq == null)
			{
				return;
			}
			seq.Order.Move(from, to);
		}

		public void AddQuestionToSequence(Question question, int index)
		{
			if (index < 0)
			{
				index = 0;
			}
			if (index >= this.Sequences.Count)
			{
				index = this.Sequences.Count - 1;
			}
			if (index < 0)
			{
				return;
			}
			var seq = this.Sequences[index];
			if (!seq.Order.Contains(question.ID))
			{
				seq.Order.Add(question.ID);
			}
		}
		public void InsertQuestionToSequence(Question question, int sequenceIndex, int sequenceItemIndex)
		{
			if (sequenceIndex < 0)
			{
				sequenceIndex = 0;
			}
			if (sequenceIndex >= this.Sequences.Count)
			{
				sequenceIndex = this.Sequences.Count - 1;
			}
			if (sequenceIndex < 0)
			{
				return;
			}
			var seq = this.Sequences[sequenceIndex];
			if (!seq.Order.Contains(question.ID))
			{
				seq.Order.Insert(sequenceItemIndex, question.ID);
			}
		}

		public void AddQuestionToAllSequences(Question question)
		{
			for (int i = 0; i < this.Sequences.Count; ++i)
			{
				AddQuestionToSequence(question, i);
			}
		}

		/// <summary>
		/// Inserts the question at the given index of the active sequence and appends it to all other sequences.
		/// </summary>
		/// <param name="question"></param>
		/// <param name="index"></param>
		public void InsertQuestionToAllSequences(Question question, int index)
		{
			if (this.ActiveSequenceIndex != -1)
			{
				InsertQuestionToSequence(question, this.ActiveSequenceIndex, index);
			}
			for (int i = 0; i < this.Sequences.Count; ++i)
			{
				if (i != this.ActiveSequenceIndex)
				{
					AddQuestionToSequence(question, i);
				}
			}
		}

		/// <summary>
		/// Adds a new sequence and appends it to the end of all commonly used question sequences.
		/// </summary>
		/// <returns></returns>
		public Sequence AddNewSequence()
		{
			var seq = new Sequence(this);
			seq.Name = I18n.tr("cpsproi18n_sequenceeditor__sequence", (Sequences.Count + 1).ToString());

			this.Sequences.Add(seq);

			return seq;
		}

		public Sequence AddNewSequence(IEnumerable<Question> questions)
		{
			var seq = new Sequence(this);
			seq.Name = I18n.tr("cpsproi18n_sequenceeditor__sequence", (Sequences.Count + 1).ToString());

			foreach (var question in questions)
			{
				seq.Order.Add(question.ID);
			}

			this.Sequences.Add(seq);

			return seq;
		}

		/// <summary>
		/// Sets the question sequence that is being edited with by the view.
		/// </summary>
		/// <param name="sequence"></param>
		public void SelectSequence(Sequence sequence)
		{
			int index = -1;
			for (int i = 0; i < this.Sequences.Count; ++i)
			{
				if (this.Sequences[i] == sequence)
				{
					index = i;
					break;
				}
			}

			if (index != -1)
			{
				this.ActiveSequenceIndex = index;
			}
		}

		/// <summary>
		/// Deletes the question with the given ID from the question list.
		/// </summary>
		/// <param name="id"></param>
		public void DeleteQuestionById(string id)
		{
			Question toRemove = null;
			foreach (var question in this.Questions)
			{
				if (string.Compare(question.ID, id, true) == 0)
				{
					toRemove = question;
					break;
				}
			}

			if (toRemove != null)
			{
				DontReorderAfterDelete = true;
				this.Questions.Remove(toRemove);
			}

			foreach (var sequences in this.Sequences)
			{
				if (sequences.Order.Contains(id))
				{
					DontReorderAfterDelete = true;
					sequences.Order.Remove(id);
				}
			}
		}

		/// <summary>
		/// Deletes a collection of questions from the the question list.
		/// </summary>
		/// <param name="questions"></param>
		public void DeleteQuestions(IEnumerable questions)
		{
			if (questions == null)
				return;

			for (int i = this.Questions.Count - 1; i >= 0; --i)
			{
				foreach (var question in questions)
				{
					string qid = string.Empty;

					if (question is Question)
					{
						qid = (question as Question).ID;
					}
					else if (question is string)
					{
						qid = question as string;
					}
					else
					{
						continue;
					}

					if (string.Compare(this.Questions[i].ID, qid, true) == 0)
					{
						qid = this.Questions[i].ID; // Get the reference for updating sequences.
						this.Questions.RemoveAt(i);
						foreach (var seq in this.Sequences)
						{
							if (seq.Order.Contains(qid))
							{
								seq.Order.Remove(qid);
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes the given sequence from the list.
		/// </summary>
		/// <param name="sequence"></param>
		public void DeleteSequence(Sequence sequence)
		{
			if (Sequences.Contains(sequence))
			{
				Sequences.Remove(sequence);
			}
		}
		#endregion

		#region Foreign Language Parsing
		/// <summary>
		/// Loads a question list from an Axciton QLS file.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool LoadFromAxcitonFile(string path)
		{
			if(string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			string[] file;
			try
			{
				file = File.ReadAllLines(path);
			}
			catch (Exception e)
			{
				Log.LogError("Error loading Axciton file from " + path + ".", e);
				return false;
			}

			if (file.Length == 0)
			{
				return false;
			}

			this.Questions.Clear();
			this.Sequences.Clear();

			var sequence = new Sequence(this);
			sequence.Name = "Sequence 1";
			this.Sequences.Add(sequence);

			Question previousQuestion = null;
			int skippedLines = 0;

			foreach (var line in file)
			{
				if (line.Length < 8)
				{
					// Other lines that do not begin with <label><rtf>
					// 1234567890
					continue;
				}

				// Other lines can be either note lines, or continuity lines.
				var label = line.Substring(0, 4).Trim();
				var text = line.Substring(8).Trim();

				if (skippedLines < 2 && string.IsNullOrWhiteSpace(text))
				{
					// First two lines are usually the "#FILE= <patient file name>" and "*DATE=<date>" that we dont need yet.
					skippedLines++;
					continue;
				}

				if (string.IsNullOrWhiteSpace(label))
				{
					// Other lines that do not begin with <label><rtf>
					// 1234567890
					continue;
				}
				else if (label.StartsWith("...."))
				{
					if (previousQuestion != null)
					{
						previousQuestion.Text += " " + text;
						previousQuestion.Rtf += " " + text;
					}
				}
				else
				{
					previousQuestion = new Question()
					{
						ID = label,
						Label = label,
						Type = ConvertLabelToPrinoniaQuestionType(label),
						Text = text,
						Rtf = text,
						Answer = ConvertLabelToPrinoniaExpectedResponse(label),
						Media = string.Empty
					};
					this.Questions.Add(previousQuestion);
					sequence.Order.Add(previousQuestion.ID);
				}
				skippedLines++;
			}
			return true;
		}

		/// <summary>
		/// Converts a foreign question type name into a recognized question type name.
		/// </summary>
		/// <param name="foreignType"></param>
		/// <returns></returns>
		public string ConvertForeignQuestionTypeToPrinoniaQuestionType(string foreignType)
		{
			if(foreignType == null)
			{
				return QuestionType.Neutral.Name;
			}
			switch(foreignType)
			{
				// Common name
				case "X":
				case "Start of Chart":
				case "Start":
					return QuestionType.StartOfChart.Name;
				case "I":
				case "N":
				case "Irrelevant / Neutral":
				case "Normal":
				case "Neutral":
					return QuestionType.Neutral.Name;
				case "SR":
				case "Sacrifice Relevant":
				case "SacrificeRelevant":
					return QuestionType.SacrificeRelevant.Name;
				case "C":
				case "Control / Comparison":
				case "Control":
					return QuestionType.Control.Name;
				case "R":
				case "Relevant":
				case "Key":
					return QuestionType.Relevant.Name;
				case "XX":
				case "End of Chart":
				case "End":
					return QuestionType.EndOfChart.Name;
				case "Other":
				case "Padding":
					return QuestionType.Other.Name;
				case "Symptomatic":
				case "Sym":
				case "SY":
					return QuestionType.Symptomatic.Name;
				default:
					return QuestionType.Unknown.Name;	
			}
		}

		/// <summary>
		/// Attempts to convert Axciton native label text to a question type.
		/// </summary>
		/// <param name="labelText"></param>
		/// <returns></returns>
		public string ConvertLabelToPrinoniaQuestionType(string labelText)
		{
			if(string.IsNullOrEmpty(labelText))
			{
				return QuestionType.Unknown.Name;
			}

			var begin = labelText[0];

			if (labelText.Contains('C'))
			{
				return QuestionType.Control.Name;
			}
			else if (labelText.Contains('R'))
			{
				return QuestionType.Relevant.Name;
			}
			else if (labelText == "X")
			{
				return QuestionType.StartOfChart.Name;
			}
			else if (labelText == "XX")
			{
				return QuestionType.EndOfChart.Name;
			}
			else if (char.IsDigit(begin) || begin == 'I' || begin == 'E' || begin == 'N')
			{
				return QuestionType.Neutral.Name;
			}
			else if (begin == 'S')
			{
				return QuestionType.Symptomatic.Name;
			}

			return QuestionType.Unknown.Name;
		}

		/// <summary>
		/// Attempts to convert Axciton native label text to an expected answer.
		/// </summary>
		/// <param name="labelText"></param>
		/// <returns></returns>
		public string ConvertLabelToPrinoniaExpectedResponse(string labelText)
		{
			if(string.IsNullOrEmpty(labelText))
			{
				return Answer.Yes.Name;
			}

			if (labelText.Contains("C") || labelText.Contains("R"))
			{
				return Answer.No.Name;
			}
			else if (labelText == "X" || labelText == "XX")
			{
				return Answer.None.Name;
			}

			return Answer.Yes.Name;
		}

		/// <summary>
		/// Loads a single question list from an Lafayette LXQ file.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool LoadFromLafayetteLXQFile(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			XDocument xml;
			try
			{
				xml = XDocument.Load(path);
			}
			catch (Exception e)
			{
				Log.LogError("Error loading LXQ file from " + path + ".", e);
				return false;
			}

			// Check if it's the older Lafayette XML format (v4 and earlier)
			if (xml.Root.Name.LocalName == "LXQuestionDocument")
			{
				return ConvertFromLafayetteLXQOldV4Document(xml);
			}
			// Check if it's the newer Edge format (v5+)
			else if (xml.Root.Name.LocalName == "QuestionSetTemplate")
			{
				return ConvertFromLafayetteLXQEdgeDocument(xml);
			}
			else
			{
				Log.LogError("Unsupported LXQ file format.", new Exception("Unsupported LXQ file format"));
				return false;
			}
		}

		private bool ConvertFromLafayetteLXQOldV4Document(XDocument lxqDoc)
		{
			if (lxqDoc?.Root == null)
			{
				return false;
			}

			var qlists = lxqDoc.Root.Elements("QuestionList");
			if (qlists == null || qlists.Any() == false)
			{
				return false;
			}

			this.Questions.Clear();
			this.Sequences.Clear();

			// Only one Q and A set
			var theQList = qlists.First();

			// Create the questions
			foreach (var q in theQList.Elements("Question"))
			{
				this.Questions.Add(new Question
				{
					ID = q.Element("ID")?.Value.Trim(),
					Type = ConvertForeignQuestionTypeToPrinoniaQuestionType(q.Element("Type")?.Value.Trim()),
					Label = q.Element("ID")?.Value.Trim(),
					Text = q.Element("Text")?.Value.Trim(),
					Answer = q.Element("ExpectedResponse")?.Value.Trim() ?? Answer.None.Name,
					Media = string.Empty,
					Rtf = q.Element("Rtf")?.Value.Trim() ?? q.Element("Text")?.Value.Trim()
				});
			}

			// Create the sequences
			int sequenceNumber = 1;
			foreach (var qlist in qlists)
			{
				var sequence = new Sequence(this);
				sequence.Name = string.Format("Sequence {0}", sequenceNumber++);

				var sequenceIds = qlist.Elements("Question").Select(q => q.Element("ID")?.Value.Trim())
																.ToList();
				foreach (var id in sequenceIds)
				{
					sequence.Order.Add(id);
				}

				this.Sequences.Add(sequence);
			}

			return true;
		}

		private bool ConvertFromLafayetteLXQEdgeDocument(XDocument lxqDoc)
		{
			if (lxqDoc?.Root == null)
			{
				return false;
			}

			var questionNs = XNamespace.Get("http://schemas.datacontract.org/2004/07/LXEdge.Model.QuestionSet");
			var arrayNs = XNamespace.Get("http://schemas.microsoft.com/2003/10/Serialization/Arrays");
			var serializationNs = XNamespace.Get("http://schemas.microsoft.com/2003/10/Serialization/");

			var questions = lxqDoc.Root.Element(questionNs + "Questions")?
											.Elements(arrayNs + "anyType")
											.ToList();

			if (questions == null || questions.Any() == false)
			{
				return false;
			}

			this.Questions.Clear();
			this.Sequences.Clear();

			// First pass: Create all questions and store their xml id mappings
			var questionDict = new Dictionary<string, Question>();
			var idMapping = new Dictionary<string, string>(); // Maps xml ids to question ids

			foreach (var q in questions)
			{
				var xmlId = q.Attribute(serializationNs + "Id")?.Value.Trim();
				var question = new Question
				{
					ID = q.Element(questionNs + "Id")?.Value.Trim(),
					Type = ConvertForeignQuestionTypeToPrinoniaQuestionType(q.Element(questionNs + "Type")?.Value.Trim()),
					Label = q.Element(questionNs + "Id")?.Value.Trim(),
					Text = q.Element(questionNs + "Text")?.Value.Trim(),
					Answer = q.Element(questionNs + "ExpectedResponse")?.Value.Trim() ?? Answer.None.Name,
					Media = string.Empty,
					Rtf = q.Element(questionNs + "Text")?.Value.Trim()
				};

				this.Questions.Add(question);
				questionDict[question.ID] = question;
				if (!string.IsNullOrEmpty(xmlId)) { 
					idMapping[xmlId] = question.ID;
				}
			}

			// Second pass: Create sequences using question lists and the id mapping
			var questionLists = lxqDoc.Root.Element(questionNs + "QuestionLists")?
												.Elements(arrayNs + "anyType")
												.ToList();
			if (questionLists != null)
			{
				int sequenceNumber = 1;
				foreach (var qlist in questionLists)
				{
					var sequence = new Sequence(this);
					sequence.Name = string.Format("Sequence {0}", sequenceNumber++);

					var qlistQuestions = qlist.Element(questionNs + "Questions");
					if (qlistQuestions != null)
					{
						var sequenceIds = qlistQuestions.Elements(arrayNs + "anyType")
														.Select(q => q.Attribute(serializationNs + "Ref")?.Value.Trim())
														.Where(id => !string.IsNullOrEmpty(id))
														.Select(id => idMapping.ContainsKey(id) ? idMapping[id] : null)
														.Where(id => id != null)
														.ToList();

						foreach (var id in sequenceIds)
						{
							sequence.Order.Add(id);
						}
					}

					this.Sequences.Add(sequence);
				}
			}

			return true;
		}

		/// <summary>
		/// Loads a single question list from an Limestone EXAM file.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool LoadFromLimestoneFile(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			string[] file;
			try
			{
				file = File.ReadAllLines(path);
			}
			catch (Exception e)
			{
				Log.LogError("Error loading Limestone file from " + path + ".", e);
				return false;
			}

			// Must have at least one line.
			if (file.Length == 0)
			{
				return false;
			}

			this.Questions.Clear();
			this.Sequences.Clear();

			var lastLine = file[file.Length - 1].Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in lastLine)
			{
				// Split apart the Question
				var question = line.Split(new [] { '|' });

				if (question.Length < 8)
				{
					// Not uasble line
					continue;
				}

				var newQuestion = new Question()
				{
					// ID, Type
					ID = question[0].Trim() + question[7].Trim(),
					Type = ConvertForeignQuestionTypeToPrinoniaQuestionType(question[0].Trim()),
					Label = question[0].Trim() == "X" || question[0].Trim() == "XX"  ? question[0].Trim() : question[0].Trim() + question[7].Trim(),
					Text = question[1].Trim(),
					Answer = question[3].Trim() ?? Answer.None.Name,
					Media = string.Empty,
					Rtf =  question[1].Trim()
				};
				this.Questions.Add(newQuestion);
			}

			int sequenceNumber = 1;
			for (int i = 0; i < file.Length - 1; ++i)
			{
				var sequence = new Sequence(this);
				sequence.Name = string.Format("Sequence {0}", sequenceNumber++);

				var order = file[i].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in order)
				{
					int index;
					if (int.TryParse(item.Trim().TrimEnd('~'), out index))
					{
						// It's a question index, add the ID column.
						if (index >= 1 && index <= this.Questions.Count)
						{
							sequence.Order.Add(this.Questions[index - 1].ID);
						}
					}
				}

				this.Sequences.Add(sequence);
			}

			return true;
		}
		#endregion

		#region Question List Loading and Saving
		private QuestionListProvider(string name, bool isTemplate, bool isReadOnly)
		{
			this.IsReadOnly = isReadOnly;
			this.IsTemplate = isTemplate;
			this.Header = isTemplate ? I18n.tr("cpsproi18n_runtimequesdia__question_list_template") : I18n.tr("cpsproi18n_runtimequesdia__question_list");
			this.Name = name;
			this.Questions = new ObservableCollection<Question>();
			this.Sequences = new ObservableCollection<Sequence>();
			this.Sequences.CollectionChanged += HandleSequencesCollectionChanged;
			this.Questions.CollectionChanged += HandleQuestionsCollectionChanged;
		}

		/// <summary>
		/// Loads a new question list from a file.
		/// </summary>
		/// <param name="path">The path of the file to load from.</param>
		/// <param name="asTemplate">Whether or not the question list represents a template.</param>
		/// <returns></returns>
		public static QuestionListProvider Load(string path, bool asTemplate = false)
		{
			var cpsQuestionData = new QuestionListProvider(System.IO.Path.GetFileNameWithoutExtension(path), false, asTemplate);
			cpsQuestionData._isLoading = true;
			try
			{
				switch (System.IO.Path.GetExtension(path).ToLower())
				{
					case ".lxq":
						cpsQuestionData.LoadFromLafayetteLXQFile(path);
						break;
					case ".exam":
						cpsQuestionData.LoadFromLimestoneFile(path);
						break;
					case ".qls":
						cpsQuestionData.LoadFromAxcitonFile(path);
						break;
					default:
						cpsQuestionData.ConvertFromXDocument(XDocument.Load(path));
						break;
				}
			}
			catch (Exception e)
			{
				Log.LogError("Error loading Question List data from " + path + ".", e);
				cpsQuestionData = null;
			}
			finally
			{
				if (cpsQuestionData != null)
				{
					cpsQuestionData.IsTemplate = asTemplate;
					cpsQuestionData._isLoading = false;
					cpsQuestionData.ActiveSequenceIndex = 0;
					cpsQuestionData.IsDirty = false;
				}
			}

			return cpsQuestionData;
		}

		public static QuestionListProvider Load(Stream stream)
		{
			var cpsQuestionData = new QuestionListProvider("", false, false);
			cpsQuestionData._isLoading = true;
			try
			{
				cpsQuestionData.ConvertFromXDocument(XDocument.Load(stream));
			}
			catch (Exception e)
			{
				Log.LogError("Error loading Question List XML data from stream.", e);
				cpsQuestionData = null;
			}
			finally
			{
				if (cpsQuestionData != null)
				{
					cpsQuestionData._isLoading = false;
					cpsQuestionData.ActiveSequenceIndex = 0;
					cpsQuestionData.IsDirty = false;
				}
			}

			return cpsQuestionData;
		}

		public static QuestionListProvider NewTemplate(string name)
		{
			return new QuestionListProvider(name, true, false) { HasCustomName = false };
		}

		public static QuestionListProvider NewList(string name)
		{
			return new QuestionListProvider(name, false, false) { HasCustomName = false };
		}

		/// <summary>
		/// Saves the question list to the current file it was saved at.
		/// </summary>
		public void Save()
		{
			SaveTo(Path);
		}

		/// <summary>
		/// Saves the question list as a template into the given path.
		/// </summary>
		/// <param name="path">The path of the file to save the question list to.</param>
		/// <param name="updatePath">Causes the question list to use the new path as the current saved path. Useful for saving a template as a new file name/path.</param>
		public void SaveAsTemplate(string path, bool updatePath = false)
		{
			var isTemplate = this.IsTemplate;
			this.IsTemplate = true;
			SaveTo(path, updatePath);
			if (!updatePath)
			{
				this.IsTemplate = isTemplate;
			}
		}

		/// <summary>
		/// Saves a template as a normal question list file.
		/// </summary>
		/// <param name="path">The path of the file to save the question list to.</param>
		/// <param name="updatePath">Causes the question list to use the new path as the current saved path. Useful for saving a template as a new file name/path.</param>
		public void SaveAsQuestionList(string path, bool updatePath = false)
		{
			var isTemplate = this.IsTemplate;
			this.IsTemplate = false;
			this.IsReadOnly = false;
			SaveTo(path, updatePath);
			if (!updatePath)
			{
				this.IsTemplate = isTemplate;
			}
		}

		/// <summary>
		/// Saves the question list to the given file name/path.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="updatePath"></param>
		private void SaveTo(string path, bool updatePath = false)
		{
			if(string.IsNullOrWhiteSpace(path))
			{
				return;
			}
			if (updatePath)
			{
				Path = path;
			}
			try
			{
				var theDoc = ConvertToXDocument();
				Global.FileSystem.SetFullAccess(path);
				theDoc.Save(path);
				IsDirty = false;
			}
			catch (System.Exception e)
			{
				Log.LogError("Error saving file", e);
			}
		}

		/// <summary>
		/// Saves data to the given stream.
		/// </summary>
		/// <param name="stream"></param>
		public void SaveTo(Stream stream)
		{
			ConvertToXDocument().Save(stream);
			IsDirty = false;
		}

		/// <summary>
		/// Constructs the question list data structure and puts it into an XDocument.
		/// </summary>
		/// <returns>The question list in an XDocument.</returns>
		private XDocument ConvertToXDocument()
		{
			var theDoc = new XDocument();

			var docRoot = new XElement("QuestionsList");
			docRoot.SetAttributeValue("Version", 1.2.ToString("0.0"));
			if (IsTemplate)
			{
				docRoot.SetAttributeValue("Mode", "Template");
			}
			theDoc.AddFirst(docRoot);

			var name = new XElement("Name");
			theDoc.Root.Add(name);
			if (this.Name != null)
			{
				name.Value = this.Name;
			}

			var sequences = new XElement("Sequences");
			theDoc.Root.Add(sequences);

			var questions = new XElement("Questions");
			theDoc.Root.Add(questions);

			// Build up the Questions section from the Loaded Question List
			if (this.Questions != null) // Exception gaurd against no loaded list
			{
				foreach (var q in this.Questions)
				{
					var question = new XElement("Question",
																new XAttribute("ID", q.ID),
																new XAttribute("Label", q.Label),
																new XAttribute("Type", q.Type),
																new XAttribute("Answer", q.Answer),
																new XAttribute("Media", q.Media),
																new XElement("Text", q.Text),
																new XElement("Rtf", q.Rtf)
					);
					questions.Add(question);
				}
			}

			// Build up the Sequences section from the Loaded Question List
			if (this.Sequences != null) // Exception gaurd against no loaded list
			{
				foreach (var seq in this.Sequences)
				{
					// Build each Q&A list
					var ssequence = new XElement("Sequence");
					var order = new XElement("Order");

					if (seq.Order != null) // Exception gaurd against no Order iten in Q&A Sequence
					{
						// Place the IDs in a specific order
						foreach (var item in seq.Order)
						{
							var questionID = new XElement("Item", new XAttribute("Value", item)); // Add IDs of the questions in this sequence
							order.Add(questionID);
						}
					}
					// Create the Sequence sections
					if (seq.Name != null) // Exception Gaurd against un-named list
					{
						var seqName = new XAttribute("SequenceName", seq.Name);
						ssequence.Add(seqName);
					}

					ssequence.Add(order);

					sequences.Add(ssequence);
				}
			}

			return theDoc;
		}

		/// <summary>
		/// Reads the question list data structure from an XDocument.
		/// </summary>
		/// <returns>Whether or not the document could be read.</returns>
		private bool ConvertFromXDocument(XDocument theDoc)
		{
			if (theDoc?.Root == null)
			{
				return false;
			}

			// Check the file version and do any conversions needed
			decimal fileVersion;
			if(!decimal.TryParse((theDoc.Root.Attribute("Version")?.Value ?? "1.0").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out fileVersion))
			{
				fileVersion = 1.0M;
			}
			Convert typeConvert = this.NoConvert;
			Convert answerConvert = this.NoConvert;
			// Convert pre 1.2 file formats to 1.2 type file
			if(fileVersion == 1.0M)
			{
				typeConvert = this.Convert10TypeTo12;
				answerConvert = this.Convert10AnswerTo12;
			}

			// Check to see if records exist
			IsTemplate = string.Compare("Template", theDoc.Root.Attribute("Mode")?.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
			Name = theDoc.Root.Element("Name")?.Value;

			// ReadIn the questions
			var questions = theDoc.Root.Element("Questions")?.Elements("Question");
			if (questions != null) // Exception guard against no questions records
			{
				foreach (var questionInfo in questions)
				{
					var question = new Question()
					{
						ID = questionInfo.Attribute("ID")?.Value.Trim(),
						Answer = answerConvert(questionInfo.Attribute("Answer")?.Value.Trim()),
						Media = answerConvert(questionInfo.Attribute("Media")?.Value.Trim()),
						Type = typeConvert(questionInfo.Attribute("Type")?.Value.Trim()),
						Label = questionInfo.Attribute("Label")?.Value.Trim(),
						Rtf = questionInfo.Element("Rtf")?.Value.Trim(),
						Text = questionInfo.Element("Text")?.Value.Trim()
					};
					this.Questions.Add(question);
				}
			}

			// Readin the sequences (Exempt tests built with the 4.2 version of CPS wont
			// have a Sequence)
			var sequences = theDoc.Root.Element("Sequences")?.Elements("Sequence");
			if (sequences != null) // Exception guard against no sequence records
			{
				int seqCount = 1;
				foreach (var seqInfo in sequences)
				{
					// Save the data
					var sequence = new Sequence(this);
					sequence.Name = seqInfo.Attribute("SequenceName")?.Value;

					// Produce a name if needed.
					if (sequence.Name == null) // Exception guard against unnamed list
					{
						//Create a default sequence name.
						sequence.Name = I18n.tr("cpsproi18n_sequenceeditor__sequence", seqCount.ToString());
					}
					seqCount++;

					// Readin the order the questions will be in
					var questionOrder = seqInfo.Element("Order")?.Elements("Item");
					if (questionOrder != null)
					{
						foreach (var id in questionOrder)
						{
							sequence.Order.Add(id.Attribute("Value")?.Value);
						}
					}
					this.Sequences.Add(sequence);
				}
			}

			return true;
		}

		private string Convert10TypeTo12(string type)
		{
			var result = QuestionType.Unknown.Name;
			if (string.Compare(type, "Control", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.Control.Name;
			}
			else if (string.Compare(type, "Neutral", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.Neutral.Name;
			}
			else if (string.Compare(type, "Relevant", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.Relevant.Name;
			}
			else if (string.Compare(type, "Sacrifice Relevant", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.SacrificeRelevant.Name;
			}
			else if (string.Compare(type, "Other", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.Other.Name;
			}
			else if (string.Compare(type, "Symptomatic", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.Symptomatic.Name;
			}
			else if (string.Compare(type, "End Of Chart", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.EndOfChart.Name;
			}
			else if (string.Compare(type, "Start Of Chart", StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = QuestionType.StartOfChart.Name;
			}

			return result;
		}

		private string Convert10AnswerTo12(string answer)
		{
			var result = answer;
			if (string.Compare(answer, I18n.tr("cpsproi18n_questioneditor__yes"), StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.Yes.Name;
			}
			else if (string.Compare(answer, I18n.tr("cpsproi18n_questioneditor__no"), StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.No.Name;
			}
			else if (string.Compare(answer, I18n.tr("cpsproi18n_questioneditor__none"), StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.None.Name;
			}
			else if (string.Compare(answer, I18n.tr("cpsproi18n_questioneditor__silent"), StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.Silent.Name;
			}
			else if (string.Compare(answer, Answer.Yes.Name, StringComparison.OrdinalIgnoreCase) == 0) // Validate 1.2 will properly load
			{
				result = Answer.Yes.Name;
			}
			else if (string.Compare(answer, Answer.No.Name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.No.Name;
			}
			else if (string.Compare(answer, Answer.None.Name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.None.Name;
			}
			else if (string.Compare(answer, Answer.Silent.Name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = Answer.Silent.Name;
			}

			return result;
		}

		private string NoConvert(string value)
		{
			return value;
		}

		/// <summary>
		/// This is a workout to get the default binding in the RuntimeData
		/// control to work. It needs this to display the name instead of the
		/// class name. Somewhere, it needs a ToString to work.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name is null ? "" : Name;
		}

		/// <summary>
		/// Used to generate a debugger string while using a tool like the Locals tab of the IDE.
		/// </summary>
		protected string DebuggerString
		{
			get
			{
				if (this != None)
					return string.Format("Name={0}; Seq={1}; IsTemplate={2}", Name, ActiveSequenceIndex, IsTemplate);
				else
					return "-NONE-";
			}
		}

		/// <summary>
		/// This is a convert to convert the type or type name.
		/// Used for different file versions.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private delegate string Convert(string value);
		#endregion

		/// <summary>
		/// This should check the supplied file to see if it needs to be
		/// processed with a conversion tool, or if it is already the updated version.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static bool NeedsToBeUpdated(Stream stream)
		{
			var theDoc = XDocument.Load(stream);
			decimal fileVersion;
			if (!decimal.TryParse((theDoc?.Root?.Attribute("Version")?.Value ?? "1.0").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out fileVersion))
			{
				fileVersion = 1.0M;
			}

			return fileVersion < 1.2M;
		}

		#region Events
		/// <summary>
		/// Handles notifying the UI that the sequences list has been modified in some way.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleSequencesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Sequence n in e.NewItems)
				{
					n.Order.CollectionChanged += HandleOrderCollectionChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (Sequence n in e.OldItems)
				{
					n.Order.CollectionChanged -= HandleOrderCollectionChanged;
				}
			}

			IsDirty = true;
		}

		/// <summary>
		/// Handles any modifications to any of the stored sequences.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleOrderCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_ignoreOrderChanged)
			{
				return;
			}
			foreach (var seq in this.Sequences)
			{
				if (seq.Order == sender)
				{
					_ignoreQuestionsChanged = true;
					if (!DontReorderAfterDelete && seq == ActiveSequence)
					{
						ReorderQuestions(seq.Order);
					}
					_ignoreQuestionsChanged = false;
					break;
				}
			}

			IsDirty = true;
			DontReorderAfterDelete = false;
		}

		private bool _isLoading;
		private bool _ignoreQuestionsChanged;
		private bool _ignoreOrderChanged;
		private bool _isDirty;

		/// <summary>
		/// Handles any changes to the Question collection to handle renaming and property changes
		/// on all items.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleQuestionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Question n in e.NewItems)
				{
					n.PropertyChanged += HandleQuestionChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (Question n in e.OldItems)
				{
					n.PropertyChanged -= HandleQuestionChanged;
				}
			}
			if(_isLoading)
			{
				return;
			}
			if(_ignoreQuestionsChanged)
			{
				return;
			}

			_ignoreOrderChanged = true;
			this.ReorderSequence(_activeSequenceIndex, Questions);
			_ignoreOrderChanged = false;
		}

		/// <summary>
		/// Handles a Question model changing its property.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleQuestionChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName != nameof(Question.Rtf))
			{
				IsDirty = true;
			}
		}

		/// <summary>
		/// Occurs whenever a property value for this model changes.
		/// This is used to update the view accordingly for all uses.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Trigger PropertyChanged event for the given property name.
		/// </summary>
		/// <param name="name"></param>
		private void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
