/*
 * Holds one question as a bindable model that raises PropertyChanged when any of its values
 * actually changes. Plain text and RTF are kept in step by passing them through a temporary WPF
 * FlowDocument. Setting Text loads it as plain text and regenerates the RTF from it. Setting Rtf
 * reloads and re-saves real RTF, then refreshes Text from the document's trimmed content; any
 * other input is handed to Text. Duplicate copies the backing fields directly, so the copy raises
 * no events.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace CPSProUI.QuestionEditor.Model
{
    public class Question : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the copy in an object initializer on the private fields, which a static member of
        /// the class may reach, so no setter logic or RTF round trip runs. The copy gets a fresh
        /// GUID and is reset to not asked. Because it reads Media through the getter, a null Media
        /// becomes an empty string.
        /// </summary>
        public static Question Duplicate(Question original)
        {
            return new Question()
            {
                _id = Guid.NewGuid().ToString(),
                _text = original.Text,
                _rtf = original.Rtf,
                _label = original.Label,
                _type = original.Type,
                _answer = original.Answer,
                _media = original.Media,
                _isAsked = false
            };
        }

        private string _id = string.Empty;
        private string _label = string.Empty;
        private string _type = string.Empty;
        private string _answer = string.Empty;
        private string _text = string.Empty;
        /// <summary>
        /// Unlike the other fields this starts as null; the Media getter turns null into an empty
        /// string when it is read.
        /// </summary>
        private string _media = null;
        private string _rtf = string.Empty;
        private bool _isAsked = false;


        public string ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        public string Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }
        public string Answer
        {
            get { return _answer; }
            set
            {
                if (_answer != value)
                {
                    _answer = value;
                    OnPropertyChanged("Answer");
                }
            }
        }
        public string Media
        {
            get
            {
                // Normalises lazily, so readers never see null even after the setter stored null.
                if (_media == null)
                    _media = string.Empty;

                return _media;
            }
            set
            {
                if (_media != value)
                {
                    _media = value;
                    OnPropertyChanged("Media");
                }
            }
        }
        public string Text
        {
            get { return _text; }
            set
            {
                if (!string.Equals(_text, value))
                {
                    // Compares with string.Equals so a null value is handled without an exception.
                    Console.WriteLine("Setting Question.Text property..");
                    FlowDocument tempDoc = new FlowDocument();
                    // The range spans the whole empty document, so Load replaces all of its
                    // content.
                    TextRange tempRange = new TextRange(tempDoc.ContentStart, tempDoc.ContentEnd);

                    using (MemoryStream theMemoryStream = new MemoryStream())
                    {
                        using (StreamWriter theStreamWriter = new StreamWriter(theMemoryStream, Encoding.UTF8))
                        {
                            theStreamWriter.Write(value);
                            // Flush and rewind before Load, otherwise the range would read from
                            // the end of the stream and load nothing.
                            theStreamWriter.Flush();
                            theMemoryStream.Seek(0, SeekOrigin.Begin);

                            tempRange.Load(theMemoryStream, DataFormats.Text);
                        }
                    }

                    // Stores what the range reports rather than value itself, so Text can read
                    // back differently from what was assigned.
                    _text = tempRange.Text;

                    using (MemoryStream theMemoryStream = new MemoryStream())
                    {
                        // Derives the RTF from the same document, so both fields always describe
                        // identical content after this setter.
                        tempRange.Save(theMemoryStream, DataFormats.Rtf);
                        theMemoryStream.Seek(0, SeekOrigin.Begin);
                        using (StreamReader theStreamReader = new StreamReader(theMemoryStream))
                        {
                            _rtf = theStreamReader.ReadToEnd();
                        }
                    }

                    OnPropertyChanged("Text");
                    // Both names are raised because one assignment changes both backing fields.
                    OnPropertyChanged("Rtf");
                }
            }
        }
        public string Rtf
        {
            get { return _rtf; }
            set
            {
                Console.WriteLine("Setting Question.Rtf property..");
                if (!string.Equals(_rtf, value))
                {
                    // Blank input is treated as clearing the question, and the RTF is regenerated
                    // through the Text setter.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Text = string.Empty;
                    }
                    else
                    {
                        // Only input that begins like an RTF document is parsed as RTF; anything
                        // else is taken as plain text in the else branch.
                        if (value.StartsWith("{\\rtf"))
                        {
                            // Save but clean it up first (also, compress the RTF a little)
                            FlowDocument tempDoc = new FlowDocument();
                            TextRange tempRange = new TextRange(tempDoc.ContentStart, tempDoc.ContentEnd);

                            using (MemoryStream theMemoryStream = new MemoryStream())
                            {
                                using (StreamWriter theStreamWriter = new StreamWriter(theMemoryStream, Encoding.UTF8))
                                {
                                    theStreamWriter.Write(value);
                                    theStreamWriter.Flush();
                                    theMemoryStream.Seek(0, SeekOrigin.Begin);

                                    tempRange.Load(theMemoryStream, DataFormats.Rtf);
                                }
                            }

                            using (MemoryStream theMemoryStream = new MemoryStream())
                            {
                                // Re-saving the loaded document rewrites the RTF in the form the
                                // range produces, rather than keeping the caller's markup.
                                tempRange.Save(theMemoryStream, DataFormats.Rtf);
                                theMemoryStream.Seek(0, SeekOrigin.Begin);
                                using (StreamReader theStreamReader = new StreamReader(theMemoryStream))
                                {
                                    _rtf = theStreamReader.ReadToEnd();
                                }
                            }

                            // But also, keep the seperate Unicode text:
                            tempRange.Text = tempRange.Text.Trim();
                            // The trim happens after the RTF was saved, so only _text is trimmed
                            // and _rtf keeps the untrimmed content.
                            if (tempRange.Text != _text)
                            {
                                _text = tempRange.Text;
                                OnPropertyChanged("Text"); ;
                            }

                            OnPropertyChanged("Rtf");
                        }
                        else
                        {
                            Text = value;
                        }
                    }
                }
            }
        }
        public bool IsAsked
        {
            get { return _isAsked; }
            set
            {
                if (_isAsked != value)
                {
                    _isAsked = value;
                    OnPropertyChanged("IsAsked");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // Copies the delegate first so a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            // A question labelled "Q1" with text "Capital?" shows as "Q1: Capital?".
            return string.Format("{0}: {1}", Label, Text);
        }
    }
}
