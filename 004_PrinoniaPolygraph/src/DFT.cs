/*
 * Computes a discrete Fourier transform by direct summation, and GetMagnitudes can turn its
 * complex output into squared magnitudes, which is a power spectrum.
 */
using System;
using System.Numerics;

namespace Prinonia.Polygraph
{
    internal static class DFT
    {
        /**
         * Computes the discrete Fourier transform (DFT) of the given complex vector.
         */
        public static Complex[] Transform( Complex[] input )
        {
            var n = input.Length;
            var output = new Complex[n];
            // Each term multiplies input[j] by e^(-2πi·i·j/n), which costs n² complex multiplies;
            // for empty input the loops never run and an empty array is returned.
            var constant = -2 * Math.PI / n;
            for( int i = 0; i < n; i++ )
            {
                output[i] = new Complex();
                for( int j = 0; j < n; j++ )
                {
                    var template = Complex.FromPolarCoordinates( 1.0, constant * i * j );
                    output[i] += input[j] * template;
                }
            }
            return output;
        }

        /**
         * Computes the squared magnitudes of the given complex vector.
         */
        public static double[] GetMagnitudes( Complex[] input )
        {
            var n = input.Length;
            var mags = new double[n];
            for( int i = 0; i < n; i++ )
            {
                // This is the squared magnitude, so 3+4i gives 25 rather than 5.
                mags[i] = input[i].Magnitude * input[i].Magnitude;
            }
            return mags;
        }

    }
}
