/*
 * Holds timestamped text entries belonging to a subject data section and reports every change
 * upward. A change to a Text value calls back into its item, the item calls
 * NotifySubjectDataItemChanged on its section, and the section passes it to the subject, so edits
 * at any level reach the subject as long as each link is not null.
 */
using System;
using System.Collections.Generic;

namespace CPSCore.CPS
{
    /// <summary>
    /// A data item inside a container (a subject data section). Simple version containing only text item.
    /// </summary>
    public class SubjectDataItem
    {
        private List<Text> _textItems;

        internal SubjectDataItem(SubjectDataSection container)
        {
            Container = container;
            // Created uses local time from DateTime.Now unless a constructor is given a value.
            Created = DateTime.Now;
            _textItems = new List<Text>();
        }

        internal SubjectDataItem(SubjectDataSection container, String text)
        {
            Container = container;
            Created = DateTime.Now;
            _textItems = new List<Text>();
            // A null text leaves the item with no entries, unlike the Text constructors, which
            // store null as an empty string.
            if (text != null)
            {
                _textItems.Add(new Text(this, text));
            }
        }

        internal SubjectDataItem(SubjectDataSection container, String contentType, String text)
        {
            Container = container;
            Created = DateTime.Now;
            _textItems = new List<Text>();
            if (text != null)
            {
                _textItems.Add(new Text(this, contentType, text));
            }
        }

        internal SubjectDataItem(SubjectDataSection container, DateTime created, String text)
        {
            Container = container;
            Created = created;
            _textItems = new List<Text>();
            if (text != null)
            {
                _textItems.Add(new Text(this, text));
            }
        }

        internal SubjectDataItem(SubjectDataSection container, DateTime created, String contentType, String text)
        {
            Container = container;
            Created = created;
            _textItems = new List<Text>();
            if (text != null)
            {
                _textItems.Add(new Text(this, contentType, text));
            }
        }

        public SubjectDataSection Container { get; private set; }

        /// <summary>
        /// Changing Created sends no notification, unlike the text operations.
        /// </summary>
        public DateTime Created { get; set; }

        public IEnumerable<Text> TextItems
        {
            get { return _textItems; }
        }

        public int TextItemsCount
        {
            get { return _textItems.Count; }
        }

        public void AddTextItem(String text)
        {
            // Because the Text constructor sets Value through its setter, a non-empty text already
            // notifies once before it is added to the list, and this call notifies again.
            _textItems.Add(new Text(this, text));
            if (Container != null)
                Container.NotifySubjectDataItemChanged(this);
        }

        public void AddTextItem(String contentType, String text)
        {
            _textItems.Add(new Text(this, contentType, text));
            if (Container != null)
                Container.NotifySubjectDataItemChanged(this);
        }

        public void Clear()
        {
            _textItems.Clear();
            if (Container != null)
                Container.NotifySubjectDataItemChanged(this);
        }

        public void RemoveTextItem(Int32 index)
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from List.RemoveAt
            // before any notification.
            _textItems.RemoveAt(index);
            if (Container != null)
                Container.NotifySubjectDataItemChanged(this);
        }

        private void NotifyTextItemChanged()
        {
            if (Container != null)
                Container.NotifySubjectDataItemChanged(this);
        }

        /// <summary>
        /// One text entry with a content type, defaulting to text/plain, that notifies its owning
        /// item when its value changes.
        /// </summary>
        public class Text
        {
            private SubjectDataItem _container;
            private String _value = String.Empty;

            public Text(SubjectDataItem itm)
            {
                _container = itm;
                ContentType = "text/plain";
            }

            public Text(SubjectDataItem itm, String text)
            {
                _container = itm;
                ContentType = "text/plain";
                // _value starts empty, so an empty or null text makes no change and sends no
                // notification.
                Value = text ?? String.Empty;
            }

            public Text(SubjectDataItem itm, String contentType, String text)
            {
                _container = itm;
                ContentType = contentType;
                Value = text ?? String.Empty;
            }

            public SubjectDataItem Container
            {
                get { return _container; }
            }

            public String ContentType { get; private set; }

            public String Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    // Assigning the current value again is ignored, so repeated writes cause no
                    // notifications.
                    if (_value != value)
                    {
                        _value = value;
                        if (_container != null)
                            _container.NotifyTextItemChanged();
                    }
                }
            }
        }
    }
}
