/*
 * Carries a state's fractional progress and optional status text to StateMachine, which clamps
 * Progress to 0–1 and shows StateProgressInfo as the step name when it is set.
 */
using System;

namespace Prinonia.Polygraph.States
{
    public class StateProgressEventArgs : EventArgs
    {
        public StateProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        public StateProgressEventArgs(double progress, string progressInfo)
        {
            Progress = progress;
            StateProgressInfo = progressInfo;
        }

        public double Progress { get; private set; }
        public string StateProgressInfo { get; set; }
        public string StepInfo { get; set; }
    }
}
