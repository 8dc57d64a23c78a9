/*
 * Routed event data listing the items added and the items removed. Its three constructors mirror
 * the RoutedEventArgs forms with and without an event and a source.
 */
namespace CPSProUI.EventArguments
{
	using System;
	using System.Collections;
	using System.Windows;

	public class RoutedItemsChangedEventArgs : RoutedEventArgs
	{
		public RoutedItemsChangedEventArgs(ICollection itemsAdded, ICollection itemsRemoved)
		{
			// Null collections become empty arrays, so handlers can read Count or enumerate both
			// lists without null checks.
			ItemsAdded = itemsAdded ?? new object[0];
			ItemsRemoved = itemsRemoved ?? new object[0];
		}

		public RoutedItemsChangedEventArgs(RoutedEvent routedEvent, ICollection itemsAdded, ICollection itemsRemoved)
			: base(routedEvent)
		{
			ItemsAdded = itemsAdded ?? new object[0];
			ItemsRemoved = itemsRemoved ?? new object[0];
		}

		public RoutedItemsChangedEventArgs(RoutedEvent routedEvent, object source, ICollection itemsAdded, ICollection itemsRemoved)
			: base(routedEvent, source)
		{
			ItemsAdded = itemsAdded ?? new object[0];
			ItemsRemoved = itemsRemoved ?? new object[0];
		}

		public ICollection ItemsAdded { get; private set; }

		public ICollection ItemsRemoved { get; private set; }
	}
}
