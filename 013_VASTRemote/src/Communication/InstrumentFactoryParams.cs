using System;

namespace VASTRemote.Communication
{
    /// <summary>
    /// Factory calibration of the instrument's pressure sensors (C1..C6 read from the
    /// instrument; Q1..Q6 are the sensor's fixed scale factors).
    /// </summary>
    public class PressureCoefficients
    {
        public int PressureSensitivity_C1 { get; set; }
        public int PressureOffset_C2 { get; set; }
        public int TempSensitivityCoefficient_C3 { get; set; }
        public int TempOffsetCoefficient_C4 { get; set; }
        public int ReferenceTemp_C5 { get; set; }
        public int TemperatureSensitivity_C6 { get; set; }
        public int Q1 { get; set; } = 65536;
        public int Q2 { get; set; } = 131072;
        public int Q3 { get; set; } = 64;
        public int Q4 { get; set; } = 32;
        public int Q5 { get; set; } = 128;
        public int Q6 { get; set; } = 2097152;
    }

    /// <summary>
    /// Factory parameters reported by GetFactoryParamsCommand.
    /// </summary>
    public class InstrumentFactoryParams
    {
        public PressureCoefficients BPCoefficients { get; set; } = new PressureCoefficients();
        public PressureCoefficients ARCoefficients { get; set; } = new PressureCoefficients();
        public PressureCoefficients TRCoefficients { get; set; } = new PressureCoefficients();
        public Version BootloaderVersion { get; set; } = new Version(0, 0);
        public Version FirmwareBundleVersion { get; set; } = new Version(0, 0);

        /// <summary>
        /// Sensor temperature in degrees Celsius from its raw reading:
        /// (2000 + (raw - C5*Q5) * C6 / Q6) / 100.
        /// </summary>
        public decimal GetTemperature(uint raw, PressureCoefficients coefficients)
        {
            long delta = raw - ((long)coefficients.ReferenceTemp_C5 * coefficients.Q5);
            return (2000 + (delta * coefficients.TemperatureSensitivity_C6) / coefficients.Q6) / 100.0m;
        }
    }
}
