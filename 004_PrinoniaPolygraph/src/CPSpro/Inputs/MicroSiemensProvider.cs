/*
 * Wraps another input source and rescales each of its values with a formula driven by the settable
 * KValue and XValue; reset does nothing.
 */
using Prinonia.Polygraph.Inputs;

namespace Prinonia.Polygraph.CpsPro.Inputs
{
    public class MicroSiemensProvider : InputSource
    {
        public MicroSiemensProvider(double kValue, double xValue, InputSource source) : base(source)
        {
            KValue = kValue;
            XValue = xValue;
        }

        public double KValue { get; set; }
        public double XValue { get; set; }

        protected override void OnReset()
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            // For example, K 200, X 0 and input 100 give 200/100 = 2, minus 1 gives 1, so the
            // result is 10.
            return 10 / (KValue / (originalData - XValue) - 1);
        }

        public override string ToString()
        {
            return "CPSpro uS provider [K: " + KValue.ToString() + ", X: " + XValue.ToString() + "]";
        }
    }
}
