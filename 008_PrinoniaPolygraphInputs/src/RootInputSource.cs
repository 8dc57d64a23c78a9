/*
 * Entry point of a processing tree: ExternalAddDataPoint pushes a value through this node to every
 * observer, and the node itself only remembers the last value as Value.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class RootInputSource : InputSource, IValueProvider
    {
        public RootInputSource() : base(null)
        {

        }

        public void ExternalAddDataPoint(double originalData)
        {
            base.AddDataPointInternal(originalData);
        }

        protected override double AddDataPoint(double originalData)
        {
            // With IsPassthrough set, this method is skipped and Value stops updating.
            Value = originalData;
            return originalData;
        }

        protected override void OnReset()
        {
        }

        public override string ToString()
        {
            return "CPS.RootInputSource";
        }

        public double Value
        {
            get;
            private set;
        }
    }
}
