/*
 * Collects samples into a buffer of the given size, with an output of zero until it is nearly
 * full. From then on, each sample shifts the buffer left by one and is stored last. A Hann window
 * is applied to a copy, which is run through an unscaled forward and inverse Fourier transform.
 * The output is the magnitude at the middle position times 1e6.
 */
using System;
using MathNet.Filtering;
using MathNet.Numerics.IntegralTransforms;
using System.Numerics;
using MathNet.Numerics;

namespace Prinonia.Polygraph.Inputs
{
	public class FastFourierTransform : InputSource
	{
		private Complex[] fftBuffer, xfrmBuffer, zeroCopyBuffer;
		private int fftPos, samplePos;
		private int fftLength;
		private int sps;

		private double[] hanningWindow;

		public FastFourierTransform( int size, InputSource source )
			: base( source )
		{
			fftLength = size;
			sps = size;
			hanningWindow = Window.Hann(sps);
			zeroCopyBuffer = new Complex[fftLength];
            for ( var i = 0; i < fftLength; i++ )
			{
				zeroCopyBuffer[i] = Complex.Zero;
			}
            
            OnReset();
        }

		protected override double AddDataPoint( double data )
		{
			double r = 0;

			// The first size - 1 samples only fill positions 0 to size - 2.
			if ( samplePos == sps - 1 )
			{
				Array.Copy( fftBuffer, 1, fftBuffer, 0, fftLength - 1 );
				var val = data * 1;

				fftBuffer[fftPos] = new Complex( (float)val, 0 );
				Array.Copy( fftBuffer, 0, xfrmBuffer, 0, fftLength );
				for ( var i = 0; i < sps; i++ )
				{
					xfrmBuffer[i] *= hanningWindow[i];
				}
				Fourier.Forward( xfrmBuffer, FourierOptions.NoScaling );

				// An unscaled forward-then-inverse pair returns the windowed buffer multiplied by
				// its length.
				Fourier.Inverse( xfrmBuffer, FourierOptions.NoScaling );

				r = xfrmBuffer[sps / 2].Magnitude;


				Array.Copy( zeroCopyBuffer, xfrmBuffer, fftLength );
			}
			else
			{
				fftBuffer[fftPos] = new Complex( (float)(data * 1), 0 );
				++samplePos;
				++fftPos;
			}

			r = Math.Abs( r ) * 1000000;

			return r;
		}

		protected override void OnReset()
		{
			fftBuffer = new Complex[fftLength];
			xfrmBuffer = new Complex[fftLength];
			samplePos = 0;
			// Because sps equals fftLength, filling always starts at position 0.
			fftPos = (fftLength - sps) / 2;
		}
	}
}
