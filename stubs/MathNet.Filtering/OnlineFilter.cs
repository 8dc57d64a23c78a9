// Stand-in for MathNet.Filtering: the online low-pass filter Prinonia.Polygraph.Inputs creates.
// CreateLowpass(Finite, ...) builds a linear-phase FIR low-pass from a Hamming-windowed sinc with
// unit gain at DC; ProcessSample filters one sample at a time.
using System;

namespace MathNet.Filtering
{
    public enum ImpulseResponse
    {
        Finite
    }

    public abstract class OnlineFilter
    {
        /// <summary>
        /// A low-pass filter for signals sampled at sampleRate Hz passing frequencies below
        /// cutoffRate Hz; order + 1 taps (order rounded down to even).
        /// </summary>
        public static OnlineFilter CreateLowpass(ImpulseResponse mode, double sampleRate, double cutoffRate, int order)
        {
            var half = Math.Max(0, order / 2);
            var taps = new double[2 * half + 1];
            var fc = cutoffRate / sampleRate; // cycles per sample
            double sum = 0;
            for (var i = 0; i < taps.Length; i++)
            {
                var n = i - half;
                var sinc = n == 0 ? 2 * fc : Math.Sin(2 * Math.PI * fc * n) / (Math.PI * n);
                var window = taps.Length == 1 ? 1 : 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (taps.Length - 1));
                taps[i] = sinc * window;
                sum += taps[i];
            }
            for (var i = 0; i < taps.Length; i++)
            {
                taps[i] /= sum;
            }
            return new OnlineFirFilter(taps);
        }

        public abstract double ProcessSample(double sample);

        public abstract void Reset();
    }

    /// <summary>
    /// Direct-form FIR: y[n] = sum over k of c[k] * x[n-k], with x before the first sample taken as 0.
    /// </summary>
    public class OnlineFirFilter : OnlineFilter
    {
        private readonly double[] _coefficients;
        private readonly double[] _history;
        private int _position;

        public OnlineFirFilter(double[] coefficients)
        {
            _coefficients = (double[])coefficients.Clone();
            _history = new double[coefficients.Length];
        }

        public override double ProcessSample(double sample)
        {
            _history[_position] = sample;
            double result = 0;
            for (int k = 0, j = _position; k < _coefficients.Length; k++, j = j == 0 ? _history.Length - 1 : j - 1)
            {
                result += _coefficients[k] * _history[j];
            }
            _position = (_position + 1) % _history.Length;
            return result;
        }

        public override void Reset()
        {
            Array.Clear(_history, 0, _history.Length);
            _position = 0;
        }
    }
}
