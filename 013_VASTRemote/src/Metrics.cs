/*
 * Collects named runtime statistics grouped per calling class. MetricsManager keeps one
 * process-wide IMetrics per group name and derives that name from the caller's stack frame when
 * none is given. Each group creates a CountMetric for AddCount or a TimeMetric for AddTime on the
 * first use of a metric name. Count metrics accumulate sums, while double metrics also track min,
 * max and a standard deviation averaged over windows of 100 samples.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VASTRemote
{
    public class CountMetric : Metric<long>
    {
        public CountMetric (string name) {
            Value = 0;
            Min = 0;
            Max = 0;
            Name = name;
        }

        public override long GetMean()
        {
            if (Count <= 0) 
            {
                return 0;
            }
            // Integer division, so the mean is truncated: a sum of 7 over 2 updates gives 3.
            return this.Sum / this.Count;
        }

        public override void Update(long value)
        {
            ++Count;
            Sum += value;
            // The first update seeds Min and Max directly, since the constructor's zeros would
            // otherwise win comparisons against values that are all positive or all negative.
            if (Count > 1) 
            {
                Min = System.Math.Min (Min, value);
                Max = System.Math.Max (Max, value);
            } else {
                Min = value;
                Max = value;
            }
        }

        /// <summary>
        /// Reports the running sum rather than Value, which Update never changes in this class.
        /// </summary>
        public override object GetValue ()
        {
            return this.Sum;
        }

        public override string ToString()
        {
            return Name + " (sum: " + Sum + "; #: " + Count + ")";
        }
    }

    public class DoubleMetric : Metric<double>
    {
        /// <summary>
        /// Update holds this lock so that the counters, min, max and sample window change together;
        /// the getters do not take it.
        /// </summary>
        private readonly object _lock = new object();
        private double _stdevCount;
        private double _stdevSum;
        public DoubleMetric (string name) {
            Value = 0;
            Min = 0;
            Max = 0;
            Sample = new double[100];
            Name = name;   
        }

        public double[] Sample { get; private set; }
        public double SampleStDev { get; private set; }

        public override double GetMean () {
            return Sum / Count;
        }

        public double GetStdDev () {
            return SampleStDev;
        }

        public override void Update(double value)
        {
            lock (_lock) 
            {
                Value = value;
                this.Sum += value;
                ++Count;
                if (Count > 1) 
                {
                    Min = System.Math.Min (value, Min);
                    Max = System.Math.Max (value, Max);
                } 
                else 
                {
                    Min = value;
                    Max = value;
                }

                // The slot is Count modulo 100: updates 1 to 99 fill slots 1 to 99 and update 100
                // fills slot 0, so at every multiple of 100 the array holds exactly the last 100
                // values.
                int i_sample = Count % 100;
                Sample [i_sample] = value;
            
                if ((Count % 100) == 0) 
                {
                    double avgSample = 0;
                    for (int i = 0; i < 100; ++i) {
                        avgSample += Sample [i];
                    }
                    avgSample /= 100;
                    double s = 0;
                    for (int i = 0; i < 100; ++i)
                        s += (Sample [i] - avgSample) * (Sample [i] - avgSample);
                    s = System.Math.Sqrt (s / 99);

                    ++_stdevCount;
                    if (_stdevCount > 1) 
                    {
                        // Running mean of the per-window deviations: with an average of 4 over two
                        // windows and a new window at 7, the result is (4 * 2 + 7) / 3 = 5.
                        SampleStDev = (SampleStDev * (_stdevCount - 1) + s) / _stdevCount;
                    } 
                    else 
                    {
                        SampleStDev = s;
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0} (min: {1}; max: {2}; avg: {3}; std: {4}/{5})", Name, Min, Max, GetMean(), SampleStDev, GetStdDev());
        }
    }

    /// <summary>
    /// ToString reads values as TimeSpan ticks and prints them in milliseconds, so 10,000 ticks
    /// print as 1.
    /// </summary>
    public class TimeMetric : DoubleMetric
    {
        public TimeMetric(string name) : base(name) {}

        public override string ToString()
        {
            return string.Format("{0} (min: {1}; max: {2}; avg: {3}; std: {4}/{5})", Name, System.TimeSpan.FromTicks((long) Min).TotalMilliseconds, System.TimeSpan.FromTicks((long) Max).TotalMilliseconds, System.TimeSpan.FromTicks((long) GetMean()).TotalMilliseconds, System.TimeSpan.FromTicks((long) SampleStDev).TotalMilliseconds, System.TimeSpan.FromTicks((long) GetStdDev()).TotalMilliseconds);
        }
    }

    public class MetricsManager 
    {
        private static readonly ConcurrentDictionary<string, IMetrics> AllMetrics = new ConcurrentDictionary<string, IMetrics>();
        
        public MetricsManager() {}

        public static IMetrics GetCurrentClassMetrics () {
            return GetMetrics (GetCallerTypeName ());
        }

        public static IMetrics GetCurrentClassMetrics(string instanceName) {
            return GetMetrics (GetCallerTypeName() + "#" + instanceName);
        }

        public static IMetrics GetMetrics(string metricsName) {
            IMetrics result;
            // Get-or-add loop: if another thread inserts the same key between the failed lookup
            // and TryAdd, TryAdd fails and the next TryGetValue returns that thread's instance, so
            // all callers share one stored object.
            while (!AllMetrics.TryGetValue(metricsName, out result))
            {
                if (result == null)
                {
                    result = new Metrics ();
                }
                if (AllMetrics.TryAdd(metricsName, result))
                {
                    break;
                }
            }
            return result;
        }
        
        private class Metrics : IMetrics {
            private System.Collections.Generic.Dictionary<string, IMetric> m_metrics = new System.Collections.Generic.Dictionary<string, IMetric>();
            public Metrics() {}
            
            public Metric<T> GetMetric<T>(string name)
            {
                // A name that is missing, or registered with a different value type, yields a new
                // EmptyMetric that is not stored, so callers always get a non-null metric.
                if (this.m_metrics.ContainsKey(name))
                {
                    var metric = this.m_metrics[name] as Metric<T>;
                    if (metric != null)
                    {
                        return metric;
                    }
                }
                return new EmptyMetric<T>();
            }

            public void AddCount(string metricName, long value) {               
                if (!this.m_metrics.ContainsKey(metricName)) {
                    this.m_metrics.Add(metricName, new CountMetric (metricName));
                }
                (this.m_metrics [metricName] as Metric<long>).Update(value);
            }

            public void AddTime(string metricName, double value) {               
                if (!this.m_metrics.ContainsKey(metricName)) {
                    this.m_metrics.Add(metricName, new TimeMetric (metricName));
                }
                (this.m_metrics [metricName] as Metric<double>).Update(value);
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so the fixed depth below reaches
        /// the intended caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerTypeName() {
            // Frame 0 is this method and frame 1 is GetCurrentClassMetrics, so frame 2 is the code
            // that asked for its metrics.
            MethodBase callingFrame = new StackFrame(2, false).GetMethod();
            if (callingFrame != null) {
                System.Type declaringType = callingFrame.DeclaringType;
                // A MoveNext on a nested type whose name begins with '<' and has a '>' after it is
                // credited to the enclosing type, so such callers share their outer class's group.
                if (callingFrame.Name == "MoveNext") {
                    if (declaringType?.DeclaringType != null && declaringType.Name.StartsWith("<") && declaringType.Name.IndexOf('>', 1) > 1) {
                        declaringType = declaringType.DeclaringType;
                    }
                }
                string typeName = declaringType?.FullName;
                if (typeName != null) {                
                    // Cuts off a nested-type suffix that starts at '+<>', so 'Ns.Foo+<>c' becomes
                    // 'Ns.Foo'.
                    int index = typeName.IndexOf ("+<>", System.StringComparison.Ordinal);
                    if (index >= 0) {
                        typeName = typeName.Substring (0, index);
                    }
                }
                return typeName ?? callingFrame.Name;
            } 
            // When the frame has no method, callers share the 'global' group.
            return "global";
        }
    }
}
