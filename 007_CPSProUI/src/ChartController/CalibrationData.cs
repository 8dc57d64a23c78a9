/*
 * Holds what one calibration pass produced, plus the per-channel gains set while recording with
 * it. While calibration runs, the nested Builder is handed the gain aggregators, a blood pressure
 * GDX calculator, the device frequency and the Elite calibration data. Build then reads each
 * aggregator's Value and calls ComputeGDX, copying the results into a CalibrationData whose
 * setters are private. After that, only the user gain map can change, and both of its accessors
 * lock the dictionary itself.
 */
using CPSCore.CPS;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Inputs;
using System.Collections.Generic;

namespace CPSProUI.ChartController
{
    /// <summary>
    /// What a calibration pass measured per sensor (gain/offset aggregates, the blood pressure GDX
    /// zero, the device frequency, the Elite factory calibration), plus the gains the examiner set
    /// per channel while recording with it. Built by CalibrationData.Builder when calibration ends.
    /// </summary>
    public class CalibrationData
    {
        /// <summary>
        /// Keyed by channel descriptor. A missing key reads as gain 1, so nothing has to be
        /// preloaded before GetUserGain is used.
        /// </summary>
        private readonly Dictionary<SignalDescriptor, double> m_userGains = new Dictionary<SignalDescriptor, double>();

        /// <summary>
        /// Each aggregate is null when Build ran before its aggregator was set on the builder,
        /// because of the null-conditional reads in Build.
        /// </summary>
        public AggregateResult AR { get; private set; }
        public AggregateResult TR { get; private set; }
        public AggregateResult AM { get; private set; }
        public AggregateResult AM2 { get; private set; }
        public AggregateResult SP { get; private set; }
        public AggregateResult EDA { get; private set; }
        public AggregateResult PL { get; private set; }
        /// <summary>
        /// 0 when no calculator was given to the builder.
        /// </summary>
        public double BPGDX0 { get; private set; }
        /// <summary>
        /// Copied unchanged from the builder; it is 0 if SetDeviceFrequency was never called.
        /// </summary>
        public double DeviceFrequency { get; private set; }
        public CPSEliteCalibrationData EliteCalibrationData { get; private set; }

        /// <summary>The examiner's gain for a channel; 1 until one is set.</summary>
        public double GetUserGain(SignalDescriptor descriptor)
        {
            lock (m_userGains)
            {
                // Example: before any SetUserGain for a descriptor this returns 1.0; after
                // SetUserGain(d, 2.5) it returns 2.5.
                return m_userGains.TryGetValue(descriptor, out double gain) ? gain : 1.0;
            }
        }

        public void SetUserGain(SignalDescriptor descriptor, double gain)
        {
            lock (m_userGains)
            {
                // Indexer assignment adds or overwrites, so a later call for the same descriptor
                // replaces the earlier gain.
                m_userGains[descriptor] = gain;
            }
        }

        /// <summary>
        /// Collects the aggregators while calibration samples flow; Build() reads their values.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// The setters store references and nothing is read here, so each aggregator's Value
            /// and the GDX are taken only when Build runs.
            /// </summary>
            private GainAggregate m_ar, m_tr, m_am, m_am2, m_sp, m_eda, m_ple;
            private BloodPressureGDXCalculator m_bpgdx0;
            private double m_deviceFrequency;

            public CPSEliteCalibrationData EliteCalibrationData { get; private set; }

            /// <summary>
            /// Each setter returns this so calls can be chained; setting the same item twice keeps
            /// the last value.
            /// </summary>
            public Builder SetEliteCalibrationData(CPSEliteCalibrationData data) { EliteCalibrationData = data; return this; }
            public Builder SetARAggregator(GainAggregate aggregate) { m_ar = aggregate; return this; }
            public Builder SetTRAggregator(GainAggregate aggregate) { m_tr = aggregate; return this; }
            public Builder SetAMAggregator(GainAggregate aggregate) { m_am = aggregate; return this; }
            public Builder SetAM2Aggregator(GainAggregate aggregate) { m_am2 = aggregate; return this; }
            public Builder SetSPAggregator(GainAggregate aggregate) { m_sp = aggregate; return this; }
            public Builder SetEDAAggregator(GainAggregate aggregate) { m_eda = aggregate; return this; }
            public Builder SetPLEAggregator(GainAggregate aggregate) { m_ple = aggregate; return this; }
            public Builder SetBPGDX0Calculator(BloodPressureGDXCalculator calculator) { m_bpgdx0 = calculator; return this; }
            public Builder SetDeviceFrequency(double frequency) { m_deviceFrequency = frequency; return this; }

            /// <summary>
            /// Can be called more than once; each call reads every aggregator's current Value again
            /// and calls ComputeGDX again.
            /// </summary>
            public CalibrationData Build()
            {
                return new CalibrationData
                {
                    AR = m_ar?.Value,
                    TR = m_tr?.Value,
                    AM = m_am?.Value,
                    AM2 = m_am2?.Value,
                    SP = m_sp?.Value,
                    EDA = m_eda?.Value,
                    PL = m_ple?.Value,
                    BPGDX0 = m_bpgdx0 != null ? m_bpgdx0.ComputeGDX() : 0,
                    DeviceFrequency = m_deviceFrequency,
                    EliteCalibrationData = EliteCalibrationData,
                };
            }
        }
    }
}
