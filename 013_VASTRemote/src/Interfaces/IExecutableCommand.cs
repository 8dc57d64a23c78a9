using System;
using System.Collections.Generic;
using VASTRemote.Commands;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// wrapper used to execute commands
    /// </summary>
    public interface IExecutableCommand
    {
        /// <summary>
        /// The command to execute
        /// </summary>
        Command Command { get; }

        /// <summary>
        /// method called when result is received
        /// </summary>
        Func<Command, bool> ResultCallback { get; }

        /// <summary>
        /// method called when error is received
        /// </summary>
        Func<Exception, bool> ExceptionCallback { get; }

        /// <summary>
        /// list of acceptable command numbers, if one is received the result callback is called
        /// </summary>
        HashSet<int> AcceptableResults { get; }

        /// <summary>
        /// time the command was received from the wire
        /// </summary>
        DateTimeOffset TimeReceived { get; }

        /// <summary>
        /// time the command was submitted
        /// </summary>
        DateTimeOffset TimeSubmitted { get; set; }

        /// <summary>
        /// the number of times the same command didn't result in a response, or a Retry is scheduled
        /// </summary>
        int Retry { get; set; }

        /// <summary>
        /// Marker for the command passed to the remote, this is passed back to the user with the command executes
        /// Intended for logging, so you can keep track of executed commands better.
        /// </summary>
        string Marker { get; }
    }
}
