/*
 * Wraps another InputSource and maps each sample through 10/(K/(sample - X) - 1), keeping no state
 * between samples.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class MicroSiemensConverter : InputSource
    {
        public MicroSiemensConverter(double kValue, double xValue, InputSource source) : base(source)
        {
            this.KValue = kValue;
            this.XValue = xValue;
        }

        public double KValue { get; set; }

        public double XValue { get; set; }

        protected override void OnReset()
        {
            
        }

        protected override double AddDataPoint(double originalData)
        {
            // Example: K=2, X=0, sample 1 gives 10/(2/1 - 1) = 10; double math never throws here,
            // so K/(sample - X) equal to 1 yields infinity.
            return (10/((KValue/(originalData - XValue))-1));
        }

        public override string ToString()
        {
            return "uS Converter [K: " + this.KValue.ToString() + ", X: " + this.XValue.ToString() + "]";
        }
    }
}
