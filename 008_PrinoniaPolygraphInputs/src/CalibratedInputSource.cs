/*
 * Passes each sample through an optional pre-scale transform, then the regression's Transform,
 * then an optional post-scale transform, and stores the result in Value. A null at any step skips
 * the remaining steps, and the raw sample is used instead. The constructor requires the post and
 * inverse-post transforms to be both given or both null. It also checks the pair round-trips on
 * ten test values.
 */
namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// An Inputsource that allows regression fits to be calibrated
	/// </summary>
	public class CalibratedInputSource : InputSource, IValueProvider
	{
		/// <summary>
		/// The regression used to calibrate the signal from the respiration transducer
		/// </summary>
		public RegressionCoefficients RegressionCoefficients { get; set; }
        
        
		public System.Func<double, double?> PreScaleTransform{ get; }

		public System.Func<double, double?> PostScaleTransform { get; }

		public System.Func<double, double?> InvPostScaleTransform { get; }

		public CalibratedInputSource(InputSource source, RegressionCoefficients regressionCoefficients,
            System.Func<double, double?> preScaleTransform, 
            System.Func<double, double?> postScaleTransform,
            System.Func<double, double?> invPostScaleTransform)
			: base(source)
		{
			this.RegressionCoefficients = regressionCoefficients;

			this.PreScaleTransform = preScaleTransform;
			this.PostScaleTransform = postScaleTransform;
			this.InvPostScaleTransform = invPostScaleTransform;

            if (postScaleTransform == null && invPostScaleTransform != null) 
				throw new System.ArgumentException("The inverse post scale transform must also be null if no post scale transform is given");
            
            if(postScaleTransform != null)
			{
				if (invPostScaleTransform == null)
					throw new System.ArgumentException("The inverse post scale transform must also be specified if a post scale transform is given");

				// Each test value must come back within double.Epsilon. A null from the post
				// transform feeds 0 to the inverse, and a null from the inverse makes diff null,
				// which counts as no difference.
				foreach(var test in new double[] { 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0, 20.0, 50.0, 100.0 })
				{
					var restored = invPostScaleTransform(postScaleTransform(test) ?? 0);
					var diff = test - restored;

					if (System.Math.Abs(diff ?? 0) > double.Epsilon)
                    {
						throw new System.ArgumentException("The inverse post scale transform is not an inverse of the post scale transform given");
                    }                        
					
				}
            }
        }


		/// <summary>
		/// With no transforms, only the regression is applied.
		/// </summary>
		public CalibratedInputSource(InputSource source, RegressionCoefficients regressionCoefficients)
			: this(source, regressionCoefficients, null, null, null)
        {}

		protected override double AddDataPoint(double originalData)
        {
			// Starting from the raw value means the regression sees the raw sample when there is
			// no pre-scale transform.
			var val = (double?)originalData;

            if (PreScaleTransform != null)
				val = PreScaleTransform(originalData);

			if (val != null)
			{	
				// If RegressionCoefficients or its Transform is null, val becomes null and the
				// output falls back to the raw sample.
				val = this.RegressionCoefficients?.Transform?.Invoke(val.Value);
			}

			if (val != null && PostScaleTransform != null)
				val = PostScaleTransform((double)val);

            if (val != null)
				Value = (double)val;
			else
				Value = originalData;

			return Value;
		}

		/// <summary>
		/// Access the value that has been calculated since the latest actual data point.
		/// </summary>
		public double Value { get; private set; }

		protected override void OnReset()
		{
		}

		public override string ToString()
		{
			// The Beta0 and Beta1 placeholders print empty when no coefficients are set.
			return string.Format("CalibratedInputSource (B0={0:0.0000};B1={1:0.0000})", this.RegressionCoefficients?.Beta0, this.RegressionCoefficients?.Beta1);
		}
	}
}
