using System;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Converts a resistance in kilo-ohms to conductance in microsiemens, clamping both ends to
    /// keep the result finite.
    /// </summary>
    public class KOhmMicroSiemensConverter : InputSource
    {
        public KOhmMicroSiemensConverter(InputSource source)
            : base(source)
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            // conversion from kohm to microsiemens
            double k = originalData;
            double abs = Math.Abs(k);

            if (k <= 0.01) // conversion from kohm to microSiemens, if source is < 0.01kohm, return 99999 microsiemens
            { return 99999D; }

            if (k >= 99999) // if source is greater than 99999, return 0.01 microsiemens
            { return 0.010D; }

            // Example: 250 kOhm gives 1000 / 250 = 4 microsiemens.
            return 1000D / k; // return microsiemens from kohm ohms
        }

        protected override void OnReset()
        {
        }
    }
}
