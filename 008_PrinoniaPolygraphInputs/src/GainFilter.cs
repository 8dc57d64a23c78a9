/*
 * Applies the linear map output = input * Gain + Offset to each sample; for example, Gain 2 and
 * Offset 1 turn 3 into 7. Both properties can be changed between samples and take effect on the
 * next one.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class GainFilter : InputSource
    {
        public GainFilter(double offset, double gain, InputSource source)
            : base(source)
        {
            Offset = offset;
            Gain = gain;
        }

        public double Offset
        {
            get;
            set;
        }

        public double Gain
        {
            get;
            set;
        }

        protected override void OnReset()
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            return originalData * Gain + Offset;
        }

        public override string ToString()
        {
            return "GainFilter [G: " + Gain.ToString() + ", O: " + Offset.ToString() + "]";
        }
    }
}
