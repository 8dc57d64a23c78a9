/*
 * Immutable record of one finished process run, built only through the nested Builder: callers
 * chain With... calls, each storing one value and returning the same builder, then Build copies
 * all stored values into a new ProcessResult whose setters are private.
 */
using System;

namespace Prinonia.Core
{
	public class ProcessResult
	{
		/// <summary>
		/// Fields never set keep their defaults: null strings, exit code 0, false flags and
		/// TimeSpan.Zero.
		/// </summary>
		public class Builder
		{
			string _command;
			string _output;
			string _errorOutput;
			int _exitCode;
			bool _noOutput;
			bool _isCombinedOutput;
			TimeSpan _runTime;

			/// <summary>
			/// Each call creates a new result from the current values, so changing the builder
			/// afterwards leaves earlier results as they are.
			/// </summary>
			public ProcessResult Build()
			{
				return new ProcessResult(_exitCode){
								Command = _command,
								Output = _output,
								ErrorOutput = _errorOutput,
								IsCombinedOutput = _isCombinedOutput,
								RunTime = _runTime,
							    NoOutput = _noOutput
				};
			}

			public Builder WithCommand(string value)
			{
				_command = value;
				return this;
			}

			public Builder WithOutput(string value)
			{
				_output = value;
				return this;
			}

			public Builder WithNoOutput(bool value)
			{
				_noOutput = value;
				return this;
			}

			public Builder WithErrorOutput(string value)
			{
				_errorOutput = value;
				return this;
			}

			public Builder WithCombinedOutput(bool value)
			{
				_isCombinedOutput = value;
				return this;
			}

			public Builder WithExitCode(int value)
			{
				_exitCode = value;
				return this;
			}

			public Builder WithRunTime(TimeSpan value)
			{
				_runTime = value;
				return this;
			}
		}

		/// <summary>
		/// Private, so only the nested Builder can create instances.
		/// </summary>
		ProcessResult(int exitCode)
		{
			ExitCode = exitCode;
		}

		public string Command { get; private set; }
		public bool NoOutput { get; private set; }
		public string Output { get; private set; }
		public string ErrorOutput { get; private set; }
		public bool IsCombinedOutput { get; private set; }
		public int ExitCode { get; private set; }
		public TimeSpan RunTime { get; private set; }
	}
}
