/*
 * Records each raw temperature sample and derives its delta from the reference coefficients. From
 * that delta it updates the PressureOffset and PressureSensitivity that
 * TemperatureCorrectedPressureProvider reads, and it passes the sample itself through unchanged to
 * the base channel.
 */
using Prinonia.Polygraph.Inputs;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.Elite.Inputs
{
    public class PressureSensorTemperatureSource : PhysicalChannelSource, IValueProvider
    {
        private long _rawTemperature;
        private PressureCoefficients _coefficients;

        public PressureSensorTemperatureSource(PhysicalChannelType type, PressureCoefficients coefficients) : base(type)
        {
            // These neutral values stay in place until the first sample updates them.
            PressureSensitivity = 1;
            PressureOffset = 0;
            _coefficients = coefficients;
        }

        public long PressureOffset { get; private set; }
        public long PressureSensitivity { get; private set; }
        public long TemperatureDelta { get; private set; }
        public uint TemperatureRaw { get; private set; }
        public double Value { get; private set; }

        protected override double AddDataPoint(double originalData)
        {
            TemperatureRaw = (uint)originalData;
            TemperatureDelta = TemperatureRaw - (_coefficients.ReferenceTemp_C5 * _coefficients.Q5);

            // When Q3 or Q4 is zero, the divisions are skipped and offset and sensitivity keep
            // their previous values, which start as sensitivity 1 and offset 0.
            if (_coefficients.Q4 != 0 && _coefficients.Q3 != 0)
            {
                PressureOffset = ((long)_coefficients.PressureOffset_C2 * (long)_coefficients.Q2) + ((_coefficients.TempOffsetCoefficient_C4 * TemperatureDelta) / _coefficients.Q4);
                PressureSensitivity = ((long)_coefficients.PressureSensitivity_C1 * (long)_coefficients.Q1) + ((_coefficients.TempSensitivityCoefficient_C3 * TemperatureDelta) / _coefficients.Q3);
            }

            Value = originalData;

            // Returns whatever the base channel produces from the raw value.
            return base.AddDataPoint(originalData);
        }
    }
}
