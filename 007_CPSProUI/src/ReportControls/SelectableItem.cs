/*
 * Wraps any item with an IsSelected flag that notifies bindings through INotifyPropertyChanged;
 * the report sections use it for selectable charts. Item is fixed by the constructor, and only
 * IsSelected raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace CPSProUI.ReportControls
{
    /// <summary>
    /// Encapsulates an item with an IsSelected property
    /// </summary>
    /// <typeparam name="T">Type to encapsulate</typeparam>
    public class SelectableItem<T> : INotifyPropertyChanged
    {
        #region Events & Event Triggers

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(PropertyChangedEventArgs pcea)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, pcea);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One shared args instance exists per closed generic type and is reused for every
        /// IsSelected notification, so none is allocated per change.
        /// </summary>
        public static readonly PropertyChangedEventArgs IsSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsSelected");

        #endregion

        #region Constructor

        public SelectableItem(T item)
        {
            this.Item = item;
        }

        #endregion

        #region Public Properties

        public T Item { get; private set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                // Assigning the current value raises nothing, so setting true twice in a row
                // notifies once.
                if (_isSelected != value)
                {
                    _isSelected = value; 
                    OnPropertyChanged(SelectableItem<T>.IsSelectedPropertyChangedEventArgs);
                }
            }
        }

        #endregion
    }
}
