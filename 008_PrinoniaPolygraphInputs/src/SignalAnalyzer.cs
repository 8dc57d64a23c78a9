using System;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Calculates low- and-high-pass filter settings for a signal.
    /// </summary>
    public class SignalAnalyzer
    {
        /// <summary>
        ///  Calculates the dominant frequency of a signal.
        /// </summary>
        /// <param name="values"> Values of the signal.</param>
        /// <param name="sampleRate">Sample rate of the signal.</param>
        /// <returns> Dominant frequency of the signal.</returns>
        public static double GetDominantFrequency(double[] values, double sampleRate)
        {
            // Estimates the dominant frequency from the largest FFT magnitude below half the
            // sample count.
            if (values == null || values.Length == 0)
                throw new ArgumentException("Input signal values cannot be null or empty.");

            Complex32[] spectrumComplex = values.Select(v => new Complex32((float)v, 0)).ToArray();
            Fourier.Forward(spectrumComplex, FourierOptions.AsymmetricScaling);

            // Dominant frequency ignoring DC component
            var spectrum = spectrumComplex.Select(c => c.Magnitude).ToArray();

            // Bin 0 is the DC level and is skipped; a single sample makes spectrum[1] out of
            // range.
            int dominantIndex = 1;
            double maxAmp = spectrum[1];
            for (int i = 2; i < spectrum.Length / 2; ++i) // Nyquist
            {
                if (spectrum[i] > maxAmp)
                {
                    maxAmp = spectrum[i];
                    dominantIndex = i;
                }
            }

            // Example: bin 5 of 1000 samples at 100 Hz gives 5 * 100 / 1000 = 0.5 Hz.
            return (dominantIndex * sampleRate) / values.Length;
        }

        /// <summary>
        /// Calculates low-pass cutoff frequency from given signal values in Hz
        /// </summary>
        /// <param name="values">Values of the signal.</param>
        /// <param name="sampleRate">Sample rate of the signal.</param>
        /// <returns>The low-pass cutoff frequency.</returns>
        public static double CalculateLowpassCutoffFrequency(double[] values, double sampleRate)
        {
            // Cutoff placed 10% above the dominant frequency so it stays in the passband.
            return GetDominantFrequency(values, sampleRate) * 1.1;
        }

        /// <summary>
        /// Calculates high-pass cutoff frequency from given signal values in Hz
        /// </summary>
        /// <param name="values">Values of the signal.</param>
        /// <param name="sampleRate">Sample rate of the signal.</param>
        /// <returns>The high-pass cutoff frequency.</returns>
        public static double CalculateHighpassCutoffFrequency(double[] values, double sampleRate)
        {
            // Cutoff placed 10% below the dominant frequency so it stays in the passband.
            return GetDominantFrequency(values, sampleRate) * 0.9;
        }
    }
}
