/*
 * Carries a success flag, a numeric value and step text for a finished execution.
 */
using System;

namespace Prinonia.Polygraph.States
{
    public class ExecuteFinishedEventArgs : EventArgs
    {
        public bool EventFinishedSuccess { get; set; }

        public double FinishedValue { get; set; }

        public string StepInfo { get; set; }
    }
}
