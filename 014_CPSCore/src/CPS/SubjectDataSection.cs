/*
 * Groups data items under a name and label for one subject. Adding, removing or clearing items and
 * changing the name or label all call NotifySubjectDataItemChanged, which, when a subject is
 * attached, calls its OnChanged with a null path and empty values; items reach the same method
 * when their text changes.
 */
using System;
using System.Collections.Generic;

namespace CPSCore.CPS
{
    /// <summary>
    /// A container for subject data items.
    /// </summary>
    /// <remarks>A subject can have multiple data sections and each section can have multiple items.</remarks>
    public class SubjectDataSection
    {
        private List<SubjectDataItem> _items;
        private String _name = String.Empty;
        private String _label = String.Empty;

        public SubjectDataSection(Subject containerSubject)
        {
            ContainerSubject = containerSubject;
            _items = new List<SubjectDataItem>();
            // A section built without a name or label starts with empty strings; the other
            // constructors store whatever is passed, null included.
            _name = "";
            _label = "";
        }

        public SubjectDataSection(Subject containerSubject, String name)
        {
            ContainerSubject = containerSubject;
            _name = name;
            _label = "";
            _items = new List<SubjectDataItem>();
        }

        public SubjectDataSection(Subject containerSubject, String name, String label)
        {
            ContainerSubject = containerSubject;
            _name = name;
            _label = label;
            _items = new List<SubjectDataItem>();
        }

        public SubjectDataSection(Subject containerSubject, String name, String label, IEnumerable<SubjectDataItem> items)
        {
            ContainerSubject = containerSubject;
            _name = name;
            _label = label;
            // The items are copied into a new list, so later changes to the source sequence do not
            // affect the section; no notification is sent here.
            _items = new List<SubjectDataItem>(items);
        }

        public Subject ContainerSubject { get; private set; }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Only a real change notifies, so setting the same name again is silent.
                if (_name != value)
                {
                    _name = value;
                    NotifySubjectDataItemChanged(null);
                }
            }
        }

        public String Label
        {
            get
            {
                return _label;
            }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    NotifySubjectDataItemChanged(null);
                }
            }
        }

        public IEnumerable<SubjectDataItem> Items
        {
            get { return _items; }
        }

        public int ItemsCount
        {
            get { return _items.Count; }
        }

        public SubjectDataItem AddItem(String text)
        {
            // Each AddItem overload builds the item with this section as container, appends it and
            // notifies; a non-empty text also notifies once earlier, from inside the item
            // constructor. Overloads without a date stamp the item with DateTime.Now.
            SubjectDataItem itm = new SubjectDataItem(this, DateTime.Now, text);
            _items.Add(itm);
            NotifySubjectDataItemChanged(null);
            return itm;
        }

        public SubjectDataItem AddItem(String contentType, String text)
        {
            SubjectDataItem itm = new SubjectDataItem(this, DateTime.Now, contentType, text);
            _items.Add(itm);
            NotifySubjectDataItemChanged(null);
            return itm;
        }

        public SubjectDataItem AddItem(DateTime created, String text)
        {
            SubjectDataItem itm = new SubjectDataItem(this, created, text);
            _items.Add(itm);
            NotifySubjectDataItemChanged(null);
            return itm;
        }

        public SubjectDataItem AddItem(DateTime created, String contentType, String text)
        {
            SubjectDataItem itm = new SubjectDataItem(this, created, contentType, text);
            _items.Add(itm);
            NotifySubjectDataItemChanged(null);
            return itm;
        }

        public void RemoveItem(SubjectDataItem dataItem)
        {
            // Items are matched by reference, searching from the end, and only the last match is
            // removed; if none matches, nothing is notified.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (_items[i] == dataItem)
                {
                    _items.RemoveAt(i);
                    NotifySubjectDataItemChanged(null);
                    break;
                }
            }
        }

        public void ClearItems()
        {
            _items.Clear();
            // Notifies even when the list was already empty.
            NotifySubjectDataItemChanged(null);
        }

        internal void NotifySubjectDataItemChanged(SubjectDataItem whichItem)
        {
            // whichItem is not passed on, so the subject only learns that something in the section
            // changed.
            if (ContainerSubject != null)
                ContainerSubject.OnChanged(null, String.Empty, String.Empty);
        }
    }
}
