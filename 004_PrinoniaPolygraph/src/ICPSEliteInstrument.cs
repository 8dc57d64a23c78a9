/*
 * Declares the CPSElite instrument operations: checksum, timeout, lock and processing metrics, and
 * firmware info. It also covers memory clearing, byte-sequence and no-op commands sent to a
 * CommandTarget, board reset, and getting and setting the instrument clock. Loading, saving and
 * verifying calibration data, including its pressure coefficients, complete the set.
 */
using System;
using System.Threading.Tasks;
using VASTRemote;
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace Prinonia.Polygraph
{
    public interface ICPSEliteInstrument
    {
        CountMetric ChecksumErrorsMetric { get; }

        InstrumentFirmwareInfo FirmwareInfo { get; }

        TimeMetric LockTimeMetric { get; }

        TimeMetric ProcessTimeMetric { get; }

        CountMetric TimeoutErrorsMetric { get; }

        Task<bool> ClearExternalMemory(CommandTarget target, int location);

        Task<GetByteSequenceCommand.ResponseBlock> GetByteSequence(CommandTarget target, int numBytes, bool echoBack, byte value, int sendPadding);

        Task<DateTimeOffset> GetInstrumentTime();

        Task<CPSEliteCalibrationData> LoadCalibration();

        Task<bool> NoOp(CommandTarget target);

        Task<bool> ResetBoard();

        Task<bool> SaveCalibration(CPSEliteCalibrationData calibrationData);

        Task SetInstrumentTime();

        bool VerifyPressureCoefficients(CPSEliteCalibrationData calibrationData, bool throwError);
    }
}
