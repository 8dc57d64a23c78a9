using System.Linq;
using VASTRemote.Communication;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// Exposes the instrument factory settings behind this calibration source.
    /// </summary>
    public interface ITemperatureAwareCalibrationSource
    {
        /// <summary>
        /// The factory parameters from which this calibration source was produced.
        /// </summary>
        InstrumentFactoryParams FactoryParams { get; }
    }
}
