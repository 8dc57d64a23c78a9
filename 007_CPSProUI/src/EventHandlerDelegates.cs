/*
 * Declares routed-event handler signatures, nested inside a holder class, and an event-args type
 * that carries one or two arbitrary values along a WPF routed event. Callers name a signature
 * through the holder, as EventHandlerDelegates.RoutedPassThroughEventHandler, and pair it with
 * PassThroughEventArgs when raising.
 */
using System.Windows;


namespace CPSProUI
{
    public class EventHandlerDelegates
    {
        
        public EventHandlerDelegates()
        {
        }

        public delegate void EmptyParamsDelegate();
        public delegate void RoutedPassThroughEventHandler(object sender, PassThroughEventArgs e);
        public delegate void RoutedOldNewEventHandler(object sender, OldNewEventArgs e);
        public delegate void RoutedOldNewExtraEventHandler(object sender, OldNewExtraEventArgs e);
        public delegate void RoutedIndexEventHandler(object sender, IndexEventArgs e);
    }

    public class PassThroughEventArgs : RoutedEventArgs
    {
        public object PassThroughValue { get; private set; }
        public object PassThroughAdditionalValue { get; private set; }
        /// <summary>
        /// With this constructor PassThroughAdditionalValue stays null. The routed event passed to
        /// the base decides which registered event these args travel with.
        /// </summary>
        public PassThroughEventArgs(RoutedEvent routedEvent, object PassThroughValue) : base(routedEvent)
        {
            this.PassThroughValue = PassThroughValue; 
        }
        /// <summary>
        /// Both values are stored as object, so handlers must cast them back to the type the raiser
        /// used.
        /// </summary>
        public PassThroughEventArgs(RoutedEvent routedEvent, object PassThroughValue, object PassThroughAdditionalValue) : base(routedEvent)
        {
            this.PassThroughValue = PassThroughValue;
            this.PassThroughAdditionalValue = PassThroughAdditionalValue;
        }
    }
}
