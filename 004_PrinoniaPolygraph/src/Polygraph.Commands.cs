using System;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Provides data about completed CPS Usb device commands
	/// </summary>
	public class CommandCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Create a new instance of the CommandCompletedEventArgs class
		/// </summary>
		internal CommandCompletedEventArgs(IPolygraphCommand command)
		{
			// The command is not checked for null, so ToString throws if it was given null.
			Command = command;
		}
		/// <summary>
		/// Gets the command associated with this event completion
		/// </summary>
		public IPolygraphCommand Command { get; private set; }
		/// <summary>
		/// Returns the command code represetned by the command
		/// </summary>
		public override string ToString()
		{
			return Command.ToString();
		}
	}
}
