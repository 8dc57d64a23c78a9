/*
 * Provides the shared base for typed metrics, whose name, latest value, min, max, count and sum
 * are set only by subclasses, plus a variant that ignores updates and reports a default mean.
 */
namespace VASTRemote
{
    public abstract class Metric<T> : IMetric
    {
        public abstract T GetMean();
        public abstract void Update(T value);

        public string Name { get; protected set; }
        public T Value { get; protected set; }
        public T Min { get; protected set; }
        public T Max { get; protected set; }
        public int Count { get; protected set; }

        public virtual object GetValue ()
        {
            return this.Value;
        }

        public T Sum { get; protected set; }

        public override string ToString()
        {
            // Min and Max are null-checked because T may be a reference type, and a null bound
            // appears as an empty string.
            return Name + "(min: " + (Min != null ? Min.ToString() : null) + "; max: " + (Max != null ? Max.ToString() : null) + "; cnt: " + Count + ")";
        }
    }

    public class EmptyMetric<T> : Metric<T>
    {
        public override T GetMean ()
        {
            return default(T);
        }

        public override void Update (T value)
        {
        }
    }
}
