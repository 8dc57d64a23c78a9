/*
 * Routed event arguments carrying an integer index, stored as Object, so handlers must cast it
 * back to int.
 */
using System;
using System.Windows;

namespace CPSProUI
{
    public class IndexEventArgs : RoutedEventArgs
    {
        public Object IndexValue
        {
            get;
            private set;
        }

        public IndexEventArgs(RoutedEvent routedEvent, int indexValue) : base(routedEvent)
        {
            IndexValue = indexValue;
        }
    }
}
