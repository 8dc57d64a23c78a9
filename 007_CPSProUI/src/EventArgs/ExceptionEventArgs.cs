/*
 * Carries an exception as event data, and ToString reports that exception's own text.
 */
namespace CPSProUI.EventArguments
{
	using System;

	public class ExceptionEventArgs : System.EventArgs
	{
		public ExceptionEventArgs(Exception exc)
		{
			Exception = exc;
		}

		public Exception Exception { get; private set; }

		public override string ToString()
		{
			return Exception.ToString();
		}
	}
}
