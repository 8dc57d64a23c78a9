/*
 * Routed event arguments holding a value from before and after a change; the constructor sets
 * both, and handlers cast them.
 */
using System;
using System.Windows;

namespace CPSProUI
{
    public class OldNewEventArgs : RoutedEventArgs
    {
        public Object OldValue
        {
            get;
            private set;
        }

        public Object NewValue
        {
            get;
            private set;
        }

        public OldNewEventArgs(RoutedEvent routedEvent, Object oldValue, Object newValue) : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
