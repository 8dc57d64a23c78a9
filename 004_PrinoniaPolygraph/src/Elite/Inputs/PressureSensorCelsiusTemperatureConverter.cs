/*
 * Converts a temperature count into a Celsius value using PressureCoefficients, and keeps the last
 * result in Value. It reuses the delta already computed by an upstream
 * PressureSensorTemperatureSource when there is one.
 */
using Prinonia.Polygraph.Inputs;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.Elite.Inputs
{
    public class PressureSensorCelsiusTemperatureConverter : InputSource, IValueProvider
    {
        private PressureCoefficients _coefficients;

        public PressureSensorCelsiusTemperatureConverter(InputSource source, PressureCoefficients coefficients) : base(source)
        {
            _coefficients = coefficients;
        }

        public double Value { get; private set; }

        protected override double AddDataPoint(double originalData)
        {
            var tempChannel = PreviousSource;

            // Walks back along the PreviousSource chain to the nearest
            // PressureSensorTemperatureSource so that its TemperatureDelta can be reused.
            while (tempChannel != null && !(tempChannel is PressureSensorTemperatureSource))
            {
                tempChannel = tempChannel.PreviousSource;
            }

            long temp = 0;

            if (tempChannel != null)
            {
                temp = ((PressureSensorTemperatureSource)tempChannel).TemperatureDelta;
            }
            else
            {
                // When no such source is found, the delta is computed from this sample in the same
                // way that source computes it.
                temp = ((uint)originalData) - (_coefficients.ReferenceTemp_C5 * _coefficients.Q5);
            }

            // A delta of 0 gives 2000 / 100 = 20.00; the result is computed in decimal and then
            // stored as a double.
            var celsius = ((2000) + ((temp * _coefficients.TemperatureSensitivity_C6) / _coefficients.Q6)) / 100.0m;

            Value = (double)celsius;

            return Value;
        }

        protected override void OnReset()
        { }
    }
}
