/*
 * Test window with an Items dependency property holding a collection of ListBoxItem, which it
 * replaces with three sample items when root_Loaded runs.
 */
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;

namespace CPSProUI
{
    //#####################################################################################
    /// <summary> This is scratch pad for testing. </summary> 
    //#####################################################################################

    public partial class Scratch : Window

    {
        public Scratch()
        {
            InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// The metadata default is one collection instance that every Scratch window reads until
        /// Items is assigned.
        /// </summary>
        public static DependencyProperty ItemsProperty =
           DependencyProperty.Register("Items", typeof(ObservableCollection<ListBoxItem>),
           typeof(Scratch), new FrameworkPropertyMetadata(new ObservableCollection<ListBoxItem>(), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnItemsChanged)));
        public ObservableCollection<ListBoxItem> Items
        {
            get
            {
                return (ObservableCollection<ListBoxItem>)GetValue(ItemsProperty);
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }


        /// <summary>
        /// Empty, so a new Items value has no side effects beyond the property system's own change
        /// notification.
        /// </summary>
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills a new collection and assigns it once at the end, so the property changes a
            // single time instead of items being added to the shared default.
            ObservableCollection<ListBoxItem> i = new ObservableCollection<ListBoxItem>();
            ListBoxItem item = new ListBoxItem();
            item.Content = "Source Item 1";
            i.Add(item);
            item = new ListBoxItem();
            item.Content = "Source Item 2";
            i.Add(item);
            item = new ListBoxItem();
            item.Content = "Source Item 3";
            i.Add(item);

            Items = i;
        }
    }
}
