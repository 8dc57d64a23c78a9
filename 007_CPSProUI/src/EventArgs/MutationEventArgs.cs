/*
 * Event data carrying the value before and the value after a change, both typed as object.
 */
namespace CPSProUI.EventArguments
{
	using System;

	public class MutationEventArgs : System.EventArgs
	{
		public MutationEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; private set; }

		public object NewValue { get; private set; }
	}
}
