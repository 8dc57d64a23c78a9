/*
 * Bundles a Command with the callbacks and response rules needed to run it, built through a fluent
 * Builder. The Builder collects a results callback, an exception callback, a retry count and the
 * set of accepted response identifiers. Build then assigns them to a new instance stamped with the
 * current time. The private constructor leaves the Builder as the way to create one from outside.
 */
using System;
using System.Collections.Generic;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    public class ExecutableCommand : IExecutableCommand
    {
        public class Builder
        {
            private readonly Command _command;
            private Func<Command, bool> _resultCallback;
            private Func<Exception, bool> _exceptionCallback;
            private readonly HashSet<Int32> _acceptableResults = new HashSet<int>();
            private int _retry = 0;

            internal Builder(Command command)
            {
                _command = command;
                // The command's own identifier is always accepted; the WithAcceptableResults
                // overloads can only add more, and the set ignores duplicates.
                _acceptableResults.Add(command.GetIdentifier());
            }

            public Builder WithAcceptableResults(HashSet<Int32> results)
            {
                _acceptableResults.UnionWith(results);
                return this;
            }

            public Builder WithAcceptableResults(Int32 result)
            {
                _acceptableResults.Add(result);
                return this;
            }

            public Builder WithResultsCallback(Func<Command, bool> resultCallback)
            {
                _resultCallback = resultCallback;
                return this;
            }

            public Builder WithExceptionCallback(Func<Exception, bool> exceptionCallback)
            {
                _exceptionCallback = exceptionCallback;
                return this;
            }

            public Builder WithRetry(int numberOfRetries)
            {
                _retry = numberOfRetries;
                return this;
            }

            public ExecutableCommand Build()
            {
                var name = String.Format("Executable<{0}>", (_command != null) ?
                    _command.GetType().Name :
                    "");
                // The built instance shares the builder's HashSet rather than a copy, so results
                // added through the builder after Build also change this instance.
                return new ExecutableCommand
                {
                    Command = _command,
                    ResultCallback = _resultCallback,
                    ExceptionCallback = _exceptionCallback,
                    AcceptableResults = _acceptableResults,
                    TimeReceived = DateTimeOffset.Now,
                    Retry = _retry,
                    Name = name
                };
            }
        }

        /// <summary>
        /// Fixed at Build time, for example Executable&lt;ReadExternalFlashCommand&gt;, and
        /// returned by ToString.
        /// </summary>
        private string Name;

        #region Properties
        public Command Command { get; private set; }

        public Func<Command, Boolean> ResultCallback { get; private set; }

        public Func<Exception, Boolean> ExceptionCallback { get; private set; }

        public HashSet<Int32> AcceptableResults { get; private set; }

        /// <summary>
        /// Set once in Build; TimeSubmitted, by contrast, is left for callers to set.
        /// </summary>
        public DateTimeOffset TimeReceived { get; private set; }

        public DateTimeOffset TimeSubmitted { get; set; }

        public int Retry { get; set; }

        public String Marker { get; set; }

        #endregion Properties

        public static Builder BuilderFrom(Command command)
        {
            return new Builder(command);
        }

        private ExecutableCommand()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
