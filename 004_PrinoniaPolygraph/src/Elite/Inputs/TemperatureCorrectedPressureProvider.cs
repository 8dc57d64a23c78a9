/*
 * Corrects each raw pressure sample with the sensitivity and offset last computed by the linked
 * temperature source. That source must therefore process its sample first for the correction to
 * use current values.
 */
using Prinonia.Polygraph.Inputs;

namespace Prinonia.Polygraph.Elite.Inputs
{
    public class TemperatureCorrectedPressureProvider : PhysicalChannelSource, IValueProvider
    {
        public TemperatureCorrectedPressureProvider(PhysicalChannelType physicalChannelType, PressureSensorTemperatureSource temperatureSource) : base(physicalChannelType)
        {
            TemperatureSource = temperatureSource;
        }

        public PressureSensorTemperatureSource TemperatureSource { get; private set; }

        public long RawValue { get; private set; }

        protected override void OnReset()
        {
        }

        public double Value { get; private set; }

        protected override double AddDataPoint(double originalData)
        {
            RawValue = (long)originalData;

            var sensitivity = TemperatureSource.PressureSensitivity;
            var offset = TemperatureSource.PressureOffset;

            // The arithmetic is all long, with truncating divisions by 2^21 and 2^15 before the
            // scaling; sensitivity 65536, raw 1048576 and offset 0 give 32768, then 1, then
            // 0.0001.
            var newValue = ((((sensitivity * RawValue) / 2097152) - offset) / 32768) * 0.0001D;

            Value = newValue;

            return newValue;
        }
    }
}
