/*
 * Lists a set of files as selectable entries, reports the current selection to callers, and passes
 * selection changes up the element tree. SetItems rebuilds the shared Items collection from
 * FileInfo objects, and GetSelectedItems reads back whatever the inner list has selected. Changes
 * in the inner list are re-raised as this control's own bubbling SelectionChanged event. After a
 * modal host has been set through SetModalHostControl, a double click on the list triggers that
 * host's accept action.
 */
using CPSProUI.Providers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Controls;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for SerializableObjectListing.xaml
    /// </summary>
    public partial class SerializableObjectListing : UserControl, IModalAwareControl
    {
        /// <summary>
        /// Registered with a default of SelectionMode.Multiple, so the SelectionMode property reads
        /// Multiple until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
           DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(SerializableObjectListing), new UIPropertyMetadata(SelectionMode.Multiple));

        /// <summary>
        /// Bubble routing lets any ancestor element handle SelectionChanged without subscribing to
        /// this control directly.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SerializableObjectListing));

        /// <summary>
        /// Created once and never replaced; SetItems clears and refills this same instance, so
        /// anything holding a reference sees the changes through its collection notifications.
        /// </summary>
        private ObservableCollection<SerializableObjectListingItemProvider> _items = new ObservableCollection<SerializableObjectListingItemProvider>();
        /// <summary>
        /// Stays null until SetModalHostControl is called, and while it is null a double click has
        /// no effect.
        /// </summary>
        private IModalControl _modalControl = null;

        public SerializableObjectListing()
        {
            InitializeComponent();
        }

        public void SetItems(IEnumerable<FileInfo> fileInfoCollection)
        {
            // Clearing first means the listing shows only the files passed in; an empty sequence
            // leaves it empty.
            Items.Clear();            

            foreach(var fileInfo in fileInfoCollection)
            {
                Items.Add(new SerializableObjectListingItemProvider(fileInfo));
            }
        }

        public ObservableCollection<SerializableObjectListingItemProvider> Items
        {
            get { return _items; }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public List<SerializableObjectListingItemProvider> GetSelectedItems()
        {
            var ret = new List<SerializableObjectListingItemProvider>();

            // Every selected entry is cast back to the provider type, in the order theList reports
            // them; with nothing selected the returned list is empty.
            foreach(var si in theList.SelectedItems)
            {
                ret.Add((SerializableObjectListingItemProvider)si);
            }

            return ret;
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            UIHelpers.ApplyScrollbarStyle(theScrollViewer, theScrollViewer);
        }

        private void theList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The added and removed items from the inner event are not forwarded, so handlers call
            // GetSelectedItems to see the selection.
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public IModalControl GetModalHostControl()
        {
            return _modalControl;
        }

        public void SetModalHostControl(IModalControl control)
        {
            _modalControl = control;
        }

        private void theList_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the second click of a double click has ClickCount 2; single clicks fall through
            // without action.
            if(e.ClickCount == 2)
            {
                if(_modalControl != null)
                {
                    _modalControl.RaiseCompleteAcceptEvent();
                }
            }
        }
    }
}
