using System;

namespace Prinonia.Media {
	/// <summary>
	/// FENBETO logging interface
	/// </summary>
	public interface ILogger {
		/// <summary>
		/// Log the specified source.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="source">The source.</param>
		/// <param name="message">The message.</param>
		void Log(int level,String source,String message);
		/// <summary>
		/// Log the specified exception.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="source">The source.</param>
		/// <param name="message">The message.</param>
		/// <param name="exception">The exception.</param>
		void LogException(int level,String source,String message,Exception exception);
		/// <summary>
		/// Logs a debug message.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="message">The message.</param>
		void Debug(String source,String message);
	}
}
