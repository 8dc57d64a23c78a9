/*
 * Represents a named sequence that holds a QuestionListProvider and an ordered, observable list of
 * strings. Name changes raise PropertyChanged. Order is replaced only in the constructor, so it
 * reports its own item changes through the collection's events.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;

namespace CPSProUI.QuestionEditor.Model
{
    [DebuggerDisplay("{Name} (Questions: {QuestionList})")]
    public class Sequence : INotifyPropertyChanged
    {
        private string _name;

        public Sequence(QuestionListProvider questionList)
        {
            QuestionList = questionList;
            Order = new ObservableCollection<string>();
        }

        public QuestionListProvider QuestionList { get; private set; }
        
        public string Name
        {
            get => _name;
            set 
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public ObservableCollection<string> Order { get; private set; }
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Returns an empty string for an unnamed sequence so that displays never show null.
        /// </summary>
        public override string ToString() => Name ?? string.Empty;
    }
}
