/*
 * Exception types that pass a message to Exception, either formatted in the constructor from its
 * arguments or given by the caller. ValidationException and ActionNotAllowedException also keep
 * the pieces they were built from in properties with private setters, so handlers can read them
 * without parsing the message. ProcessOutputMissingException instead has an exit code that callers
 * set after construction.
 */
using System;

namespace Prinonia.Core
{
    /// <summary>
    /// Its only constructor requires an inner exception, so it always wraps a cause.
    /// </summary>
    public class NonFatalException : Exception
    {
        public NonFatalException(string message, Exception innerException)
            : base(message, innerException) {}
    }

    public class ValidationException : Exception
    {
        /// <summary>
        /// The message names value, check and place, e.g. ("range", "7", "Settings") gives "The
        /// value 7 failed validation for range in Settings.".
        /// </summary>
        public ValidationException(string whatFailed, string value, string where)
            : base(string.Format("The value {0} failed validation for {1} in {2}.", value, whatFailed, where))
        {
            WhatFailed = whatFailed;
            Where = where;
            Value = value;
        }

        public ValidationException(string whatFailed, string value, string where, Exception innerException)
            : base(string.Format("The value {0} failed validation for {1} in {2}.", value, whatFailed, where), innerException)
        {
            WhatFailed = whatFailed;
            Where = where;
            Value = value;
        }

        /// <summary>
        /// Without a place argument the message drops the "in ..." part and Where stays null.
        /// </summary>
        public ValidationException(string whatFailed, string value)
            : base(string.Format("The value {0} failed validation for {1}.", value, whatFailed))
        {
            WhatFailed = whatFailed;
            Value = value;
        }

        public ValidationException(string whatFailed, string value, Exception innerException)
            : base(string.Format("The value {0} failed validation for {1}.", value, whatFailed), innerException)
        {
            WhatFailed = whatFailed;
            Value = value;
        }

        public string WhatFailed { get; private set; }
        public string Value { get; private set; }
        public string Where { get; private set; }
    }

    public class ActionNotAllowedException : Exception
    {
        /// <summary>
        /// The caller's message is used as is, so the reason text appears only in the Reason
        /// property.
        /// </summary>
        public ActionNotAllowedException(string action, string reason, string msg)
            : base(msg)
        {
            Action = action;
            Reason = reason;
        }

        public ActionNotAllowedException(string action, string reason)
            : base ($"Action [\"{action}\"] not allowed: {reason}")
        {
            Action = action;
            Reason = reason;
        }

        /// <summary>
        /// The message reuses the inner exception's Message as the reason text, while Reason itself
        /// stays null.
        /// </summary>
        public ActionNotAllowedException(string action, Exception innerException)
            : base ($"Action [\"{action}\"] not allowed: {innerException.Message}", innerException)
        {
            Action = action;
        }

        public string Action { get; private set; }
        public string Reason { get; private set; }
    }

    public class ProcessOutputMissingException : Exception
    {
        public ProcessOutputMissingException(string messsage)
            : base (messsage) {}

        /// <summary>
        /// No constructor sets this, so it stays 0 unless the thrower assigns it.
        /// </summary>
        public int ExitCode { get; set;  }
    }
}
