/*
 * Keeps an observable list of report-section plugin items for a wizard, tracks which item is
 * current and exposes bindable HasNext, HasPrevious, IsValid and PluginIsValid flags. Add, Insert
 * and RemoveAt change the list, recompute the flags and then raise property and collection
 * notifications. When those notifications go out, OnCollectionChanged first makes the first item
 * current if none is set, or clears the current item once the list is empty. Every change of
 * CurrentPlugin, whether from Next/Previous or a direct set, runs OnCurrentPluginChanged. That
 * method resyncs the index, moves IsSelected, moves the ValidationChanged subscription to the new
 * plugin and calls NotifyNavigate on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
namespace CPSProUI.ReportControls
{
    public class PluginStack : DependencyObject,
    INotifyCollectionChanged, INotifyPropertyChanged, IList<PluginStackItem>
    {
        /// <summary>
        /// Position of CurrentPlugin in _items; OnCurrentPluginChanged re-derives it, and
        /// Insert/RemoveAt shift it when items move before it.
        /// </summary>
        private int _currentIndex = 0;
        #region Dependency Properties
        /// <summary>
        /// HasNext and HasPrevious are recomputed from _currentIndex after every navigation, add,
        /// insert, remove and clear.
        /// </summary>
        public static readonly DependencyProperty HasNextProperty =
            DependencyProperty.Register("HasNext", typeof(bool), typeof(PluginStack),
             new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty HasPreviousProperty =
            DependencyProperty.Register("HasPrevious", typeof(bool), typeof(PluginStack),
             new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// True only when every item's plugin reports IsValid; set by SetIsValid and forced to
        /// false by Clear.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(PluginStack),
             new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Mirrors IsValid of the current plugin only, refreshed on selection and on that plugin's
        /// ValidationChanged.
        /// </summary>
        public static readonly DependencyProperty PluginIsValidProperty =
            DependencyProperty.Register("PluginIsValid", typeof(bool), typeof(PluginStack),
             new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// The change callback routes every assignment of CurrentPlugin into
        /// OnCurrentPluginChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentPluginProperty =
            DependencyProperty.Register("CurrentPlugin", typeof(PluginStackItem), typeof(PluginStack),
             new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, CurrentPluginPropertyChanged));
        /// <summary>
        /// Raised at the end of OnCurrentPluginChanged, after selection, flags and subscriptions
        /// have been updated, including when the current item becomes null.
        /// </summary>
        public event EventHandler CurrentPluginChanged;

        #endregion
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public PluginStack()
        {
            // _items and _monitor must exist before any list member or notification runs.
            InitializeInternalCollection();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Moves to the next plugin in the tab order.
        /// </summary>
        public void Next()
        {
            // On the last item nothing happens; for an empty list Count - 1 is -1, so index 0 also
            // returns here. Example: Count 3, index 2 returns.
            if (_currentIndex >= this.Count - 1)
                return;
            if (CurrentPlugin != null)
            {
                // The current plugin can refuse to be left by returning false, in which case
                // neither the index nor CurrentPlugin changes.
                if (CurrentPlugin.Plugin.NotifyNavigateAway())
                {
                    _currentIndex++;
                    // Assigning CurrentPlugin fires the property callback, which re-derives
                    // _currentIndex and updates HasNext/HasPrevious.
                    CurrentPlugin = _items[_currentIndex];
                }
            }
        }
        /// <summary>
        /// Moves to the previous plugin in the tab order.
        /// </summary>
        public void Previous()
        {
            // Already at the first item, so there is nothing to go back to.
            if (_currentIndex <= 0)
                return;
            if (CurrentPlugin != null)
            {
                if (CurrentPlugin.Plugin.NotifyNavigateAway())
                {
                    _currentIndex--;
                    CurrentPlugin = _items[_currentIndex];
                }
            }
        }
        #endregion
        #region Plugin Properties
        public bool HasNext
        {
            get { return (bool)GetValue(HasNextProperty);  }
            set { SetValue(HasNextProperty, value); }
        }
        public bool HasPrevious
        {
            get { return (bool)GetValue(HasPreviousProperty); }
            set { SetValue(HasPreviousProperty, value); }
        }
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public bool PluginIsValid
        {
            get { return (bool)GetValue(PluginIsValidProperty); }
            set { SetValue(PluginIsValidProperty, value); }
        }
        public PluginStackItem CurrentPlugin
        {
            get { return (PluginStackItem)GetValue(CurrentPluginProperty); }
            set { SetValue(CurrentPluginProperty, value); }
        }
        /// <summary>
        /// Static callback required by the dependency property registration; it forwards to the
        /// instance method.
        /// </summary>
        private static void CurrentPluginPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
        {
            PluginStack stack = o as PluginStack;
            if (stack != null)
                stack.OnCurrentPluginChanged(stack, EventArgs.Empty);
        }
        protected virtual void OnCurrentPluginChanged(object sender, EventArgs e)
        {
            if (CurrentPlugin != null)
            {
                // Re-deriving the index keeps _currentIndex right when CurrentPlugin is set
                // directly rather than through Next/Previous.
                int newIndex = _items.IndexOf(CurrentPlugin);
                _currentIndex = newIndex;
                // Unhooking the previous plugin ensures only the current plugin's validation
                // changes reach Plugin_ValidationChanged.
                if (_previousPlugin != null)
                {
                    _previousPlugin.IsSelected = false;
                    _previousPlugin.Plugin.ValidationChanged -= Plugin_ValidationChanged;
                }
                CurrentPlugin.IsSelected = true;
                _previousPlugin = CurrentPlugin;
                // Example: with 3 items and index 1 both flags become true; at index 2 HasNext is
                // false.
                HasPrevious = (_currentIndex > 0) ? true : false;
                HasNext     = (_currentIndex < _items.Count - 1) ? true : false;
                if ((CurrentPlugin == null) || (CurrentPlugin.Plugin == null))
                {
                    PluginIsValid = false;
                }
                else
                {
                    PluginIsValid = CurrentPlugin.Plugin.IsValid;
                }
                // Subscribed after the old handler is removed, and NotifyNavigate runs last so the
                // plugin is already selected when it is told about navigation.
                CurrentPlugin.Plugin.ValidationChanged += Plugin_ValidationChanged;
                CurrentPlugin.Plugin.NotifyNavigate();
            }
            else if (_previousPlugin != null)
            {
                // When the stack loses its current item, the old plugin's handler is dropped so it
                // no longer updates PluginIsValid.
                _previousPlugin.Plugin.ValidationChanged -= Plugin_ValidationChanged;
                _previousPlugin = null;
            }
            // Raised for both a new item and a cleared one.
            if (CurrentPluginChanged != null)
            {
                CurrentPluginChanged(this, e);
            }
        }
        /// <summary>
        /// Only the current plugin's event is attached, so its state feeds PluginIsValid, and the
        /// overall flag is rescanned.
        /// </summary>
        void Plugin_ValidationChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            PluginIsValid = CurrentPlugin.Plugin.IsValid;
            SetIsValid();
        }
        /// <summary>
        /// Stops at the first invalid plugin; an empty list yields true.
        /// </summary>
        void SetIsValid()
        {
            bool valid = true;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Plugin.IsValid == false)
                {
                    valid = false;
                    break;
                }
            }
            IsValid = valid;
        }
        #endregion
        #region IList<T> Collection Wrapper
        /// <summary>
        /// The last selected item, kept so its IsSelected flag and event handler can be undone on
        /// the next change.
        /// </summary>
        private PluginStackItem _previousPlugin;
        private Collection<PluginStackItem> _items;
        /// <summary>
        /// Counts CollectionChanged dispatches in progress, for CheckReentrancy.
        /// </summary>
        private SimpleMonitor _monitor;
        private void InitializeInternalCollection()
        {
            _monitor = new SimpleMonitor();
            _items = new System.Collections.ObjectModel.Collection<PluginStackItem>();
        }
        public void Add(PluginStackItem item)
        {
            // Items whose plugin has no options are dropped without any event or flag update.
            if (item.Plugin.HasOptions == false)
                return;
            this.CheckReentrancy();
            // Appending at the end never moves the current item, so _currentIndex stays as is.
            int index = _items.Count;
            _items.Insert(index, item);
            HasPrevious = (_currentIndex > 0) ? true : false;
            HasNext = (_currentIndex < _items.Count - 1) ? true : false;
            SetIsValid();
            // "Count" and "Item[]" are the property names WPF bindings watch on collections.
            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            // If this is the first item, OnCollectionChanged makes it current before listeners are
            // told.
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }
        public void Clear()
        {
            this.CheckReentrancy();
            _items.Clear();
            HasPrevious     = (_currentIndex > 0) ? true : false;
            HasNext         = (_currentIndex < _items.Count - 1) ? true : false;
            // Set directly because SetIsValid would return true for an empty list.
            IsValid         = false;
            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            // The reset path clears CurrentPlugin, which also detaches the old plugin's validation
            // handler.
            OnCollectionReset();
        }
        public bool Contains(PluginStackItem item)
        {
            return _items.Contains(item);
        }
        public void CopyTo(PluginStackItem[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }
        public int Count
        {
            get { return _items.Count; }
        }
        public bool IsReadOnly
        {
            get { return false; }
        }
        public bool Remove(PluginStackItem item)
        {
            this.CheckReentrancy();
            // A missing item returns false without side effects; otherwise RemoveAt does all
            // bookkeeping.
            int index = _items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }
        public int IndexOf(PluginStackItem item)
        {
            return _items.IndexOf(item);
        }
        public void Insert(int index, PluginStackItem item)
        {
            this.CheckReentrancy();
            _items.Insert(index, item);
            // Inserting at or before the current slot pushes the current item right. Example:
            // current 2, insert at 1, current becomes 3 and CurrentPlugin stays the same object.
            if (index <= _currentIndex)
                _currentIndex++;
            HasPrevious     = (_currentIndex > 0) ? true : false;
            HasNext         = (_currentIndex < _items.Count - 1) ? true : false;
            SetIsValid();
            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }
        public void RemoveAt(int index)
        {
            // Range is checked before any state is touched.
            if ((index < 0) || (index >= _items.Count))
                throw new System.ArgumentOutOfRangeException();
            this.CheckReentrancy();
            PluginStackItem item = _items[index];
            _items.RemoveAt(index);
            // Removing the current item selects whichever item slid into its slot, or the new last
            // one. Example: 3 items, current index 2 removed, Math.Min(2, 1) selects index 1. If
            // the list is now empty, OnCollectionChanged clears CurrentPlugin.
            if ((item == CurrentPlugin) && (_items.Count > 0))
                CurrentPlugin = _items[Math.Min(index, _items.Count - 1)];
            else if (index < _currentIndex)
                _currentIndex--;
            HasPrevious     = (_currentIndex > 0) ? true : false;
            HasNext         = (_currentIndex < _items.Count - 1) ? true : false;
            SetIsValid();
            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }
        public PluginStackItem this[int index]
        {
            get
            {
                return _items[index];
            }
            set
            {
                this.CheckReentrancy();
                PluginStackItem item = _items[index];
                // Replaces the item in place and raises a Replace notification carrying both old
                // and new item.
                _items[index] = value;
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, item, value, index);
            }
        }
        public IEnumerator<PluginStackItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
        #region INotifyCollectionChanged, INotifyPropertyChanged impl.
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns the monitor itself, so disposing it at the end of a using block decrements the
        /// busy count.
        /// </summary>
        protected IDisposable BlockReentrancy()
        {
            _monitor.Enter();
            return _monitor;
        }
        protected void CheckReentrancy()
        {
            // A change made inside a CollectionChanged handler is rejected only when more than one
            // handler is attached; a single handler may still modify the list.
            if (_monitor.Busy)
            {
                if ((CollectionChanged != null) && (CollectionChanged.GetInvocationList().Length > 1))
                    throw new InvalidOperationException(ObservableCollectionReentrancyNotAllowed);
            }
        }
        /// <summary>
        /// Nesting counter: Enter increments, Dispose decrements, Busy while the count is above
        /// zero.
        /// </summary>
        [Serializable]
        [TypeForwardedFrom("WindowsBase, Version=3.0.0.0, Culture=Neutral, PublicKeyToken=31bf3856ad364e35")]
        private class SimpleMonitor : IDisposable
        {
            public void Dispose()
            {
                this._busyCount--;
            }

            public void Enter()
            {
                this._busyCount++;
            }

            public bool Busy
            {
                get { return (this._busyCount > 0); }
            }
            private int _busyCount;
        }
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Runs before listeners are told, so handlers already see a non-empty stack with a
            // current item and an empty stack with none.
            if ((_items.Count > 0) && (CurrentPlugin == null))
            {
                CurrentPlugin = _items[0];
            }
            else
            {
                if ((_items.Count == 0) && (CurrentPlugin != null))
                {
                    CurrentPlugin = null;
                }
            }
            if (CollectionChanged != null)
            {
                // Handlers run under the monitor, which makes CheckReentrancy see the collection
                // as busy.
                using (BlockReentrancy())
                {
                    CollectionChanged(this, e);
                }
            }
        }
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            // Arguments are reordered because the event-args constructor takes the new item before
            // the old one.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }
        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        private const string CountString = "Count";
        private const string IndexerName = "Item[]";
        /// <summary>
        /// Used as the exception message text for rejected reentrant changes.
        /// </summary>
        private const string ObservableCollectionReentrancyNotAllowed = "ObservableCollectionReentrancyNotAllowed";
        #endregion
    }
}
