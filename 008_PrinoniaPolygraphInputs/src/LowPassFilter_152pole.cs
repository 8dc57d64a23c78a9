/*
 * Second-order recursive low-pass filter with one fixed coefficient set: each input is divided by
 * GAIN, and the output is x[n-2] + 2x[n-1] + x[n] plus weighted feedback from the last two
 * outputs. It starts from zero history and filters from the very first sample.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class LowPassFilter_152pole : InputSource
    {
        private double[] xv = new double[3];

        private double[] yv = new double[3];

        private double GAIN = 1513.365061;

        public LowPassFilter_152pole(LowPassFilter.Type type, InputSource source)
            : base(source)
        {}

        protected override void OnReset()
        {
            xv = new double[3];
            yv = new double[3];
        }

        public bool EnableDebugOutput { get; set; }

        protected override double AddDataPoint(double data)
        {
            xv[0] = xv[1]; xv[1] = xv[2];
            xv[2] = data / GAIN;
            yv[0] = yv[1]; yv[1] = yv[2];
            yv[2] = (xv[0] + xv[2]) + 2 * xv[1] + (-0.9286270861 * yv[0]) + (+1.9259839697 * yv[1]);
            return yv[2];
        }
    }
}
