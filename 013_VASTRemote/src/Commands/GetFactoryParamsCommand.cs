/*
 * Reads or writes a fixed block of 16-bit factory values. With FactoryParams null the request
 * carries no parameters; with it set, the values are sent as 40 bytes. Both directions use the
 * same layout: three coefficient groups, BP, TR and AR, each with six values C1 to C6, then the
 * bootloader and firmware bundle major versions, every value high byte first. Execute builds a
 * fresh command, wraps it in an ExecutableCommand with an optional marker, and returns a task
 * completed by the first result or exception.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Prinonia.Core.Encoders;

namespace VASTRemote.Commands
{
    [CommandSpec(CommandType.GetFactoryParams)]
    public class GetFactoryParamsCommand : Command
    {
        public InstrumentFactoryParams FactoryParams { get; private set; }

        public override int GetIdentifier()
        {
            return CommandType.GetFactoryParams;
        }

        public GetFactoryParamsCommand(CommandTarget target, InstrumentFactoryParams factoryParams)
            :base(target)
        {
            FactoryParams = factoryParams;
        }

        public GetFactoryParamsCommand(CommandTarget target)
            : this(target, null)
        {
        }
        
        // called by Command.Deserialize()
        public GetFactoryParamsCommand()
            : this(CommandTarget.Remote)
        {
        }

        /// <summary>
        /// Replies are allowed 750 ms, the shortest allowance set among these commands.
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed { get { return TimeSpan.FromMilliseconds(750); } }

        // called by Command.Serialize()
        protected override string SerializeParameters()
        {
            // A null FactoryParams makes this the empty request form.
            if (FactoryParams == null)
            {
                return "";
            }
            else 
            { 
                // Each value keeps only its low 16 bits, high byte first: C1 of 0x1234 becomes
                // 0x12, 0x34. Offsets are BP 0-11, TR 12-23, AR 24-35, bootloader major 36-37 and
                // bundle major 38-39, matching OnDeserializeParams. Only the Major part of each
                // version is sent.
                return HexEncoder.GetString(new Byte[] 
                { 
                    (Byte)((FactoryParams.BPCoefficients.PressureSensitivity_C1 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.PressureSensitivity_C1 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.BPCoefficients.PressureOffset_C2 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.PressureOffset_C2 >> 0) & 0x00FF),
                    
                    (Byte)((FactoryParams.BPCoefficients.TempSensitivityCoefficient_C3 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.TempSensitivityCoefficient_C3 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.BPCoefficients.TempOffsetCoefficient_C4 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.TempOffsetCoefficient_C4 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.BPCoefficients.ReferenceTemp_C5 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.ReferenceTemp_C5 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.BPCoefficients.TemperatureSensitivity_C6 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BPCoefficients.TemperatureSensitivity_C6 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.TRCoefficients.PressureSensitivity_C1 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.PressureSensitivity_C1 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.TRCoefficients.PressureOffset_C2 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.PressureOffset_C2 >> 0) & 0x00FF),
                    
                    (Byte)((FactoryParams.TRCoefficients.TempSensitivityCoefficient_C3 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.TempSensitivityCoefficient_C3 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.TRCoefficients.TempOffsetCoefficient_C4 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.TempOffsetCoefficient_C4 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.TRCoefficients.ReferenceTemp_C5 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.ReferenceTemp_C5 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.TRCoefficients.TemperatureSensitivity_C6 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.TRCoefficients.TemperatureSensitivity_C6 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.ARCoefficients.PressureSensitivity_C1 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.PressureSensitivity_C1 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.ARCoefficients.PressureOffset_C2 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.PressureOffset_C2 >> 0) & 0x00FF),
                    
                    (Byte)((FactoryParams.ARCoefficients.TempSensitivityCoefficient_C3 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.TempSensitivityCoefficient_C3 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.ARCoefficients.TempOffsetCoefficient_C4 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.TempOffsetCoefficient_C4 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.ARCoefficients.ReferenceTemp_C5 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.ReferenceTemp_C5 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.ARCoefficients.TemperatureSensitivity_C6 >> 8) & 0x00FF),
                    (Byte)((FactoryParams.ARCoefficients.TemperatureSensitivity_C6 >> 0) & 0x00FF),

                    (Byte)((FactoryParams.BootloaderVersion.Major >> 8) & 0x00FF),
                    (Byte)((FactoryParams.BootloaderVersion.Major >> 0) & 0x00FF),
                    (Byte)((FactoryParams.FirmwareBundleVersion.Major >> 8) & 0x00FF),
                    (Byte)((FactoryParams.FirmwareBundleVersion.Major >> 0) & 0x00FF)
                });

            }
        }

        // called by Command.Deserialize()
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // 42 bytes covers the 40-byte layout plus the two trailing bytes that the other
            // commands here also drop. Anything shorter yields a null FactoryParams, which Execute
            // passes through as the task result.
            if (length >= 42)
            {
                FactoryParams = new InstrumentFactoryParams();

                // Each value is rebuilt high byte first, so 0x12 then 0x34 gives 0x1234, and every
                // result lies in 0 to 65535.
                FactoryParams.BPCoefficients.PressureSensitivity_C1 = ((buffer[0]) << 8) + buffer[1];
                FactoryParams.BPCoefficients.PressureOffset_C2 = ((buffer[2]) << 8) + buffer[3];
                FactoryParams.BPCoefficients.TempSensitivityCoefficient_C3 = ((buffer[4]) << 8) + buffer[5];
                FactoryParams.BPCoefficients.TempOffsetCoefficient_C4 = ((buffer[6]) << 8) + buffer[7];
                FactoryParams.BPCoefficients.ReferenceTemp_C5 = ((buffer[8]) << 8) + buffer[9];
                FactoryParams.BPCoefficients.TemperatureSensitivity_C6 = ((buffer[10]) << 8) + buffer[11];

                FactoryParams.TRCoefficients.PressureSensitivity_C1 = ((buffer[12]) << 8) + buffer[13];
                FactoryParams.TRCoefficients.PressureOffset_C2 = ((buffer[14]) << 8) + buffer[15];
                FactoryParams.TRCoefficients.TempSensitivityCoefficient_C3 = ((buffer[16]) << 8) + buffer[17];
                FactoryParams.TRCoefficients.TempOffsetCoefficient_C4 = ((buffer[18]) << 8) + buffer[19];
                FactoryParams.TRCoefficients.ReferenceTemp_C5 = ((buffer[20]) << 8) + buffer[21];
                FactoryParams.TRCoefficients.TemperatureSensitivity_C6 = ((buffer[22]) << 8) + buffer[23];

                FactoryParams.ARCoefficients.PressureSensitivity_C1 = ((buffer[24]) << 8) + buffer[25];
                FactoryParams.ARCoefficients.PressureOffset_C2 = ((buffer[26]) << 8) + buffer[27];
                FactoryParams.ARCoefficients.TempSensitivityCoefficient_C3 = ((buffer[28]) << 8) + buffer[29];
                FactoryParams.ARCoefficients.TempOffsetCoefficient_C4 = ((buffer[30]) << 8) + buffer[31];
                FactoryParams.ARCoefficients.ReferenceTemp_C5 = ((buffer[32]) << 8) + buffer[33];
                FactoryParams.ARCoefficients.TemperatureSensitivity_C6 = ((buffer[34]) << 8) + buffer[35];

                // Only for lengths 42 to 47 are the versions read from bytes 36 to 39 with a minor
                // of 0; for example, 00 05 at bytes 36-37 gives bootloader version 5.0. A reply of
                // 48 bytes or more gets 0.0 for both.
                if (length < 48)
                {
                    FactoryParams.BootloaderVersion = new Version(((buffer[36]) << 8) + buffer[37], 0);
                    FactoryParams.FirmwareBundleVersion = new Version(((buffer[38]) << 8) + buffer[39], 0);
                }
                else
                {
                    FactoryParams.BootloaderVersion = new Version(0, 0);
                    FactoryParams.FirmwareBundleVersion = new Version(0, 0);
                }
            }
            else
            {
                FactoryParams = null;
            }
        }

        public static Task<InstrumentFactoryParams> Execute(IRemote remote)
        {
            return Execute(remote, null);
        }

        public static Task<InstrumentFactoryParams> Execute(IRemote remote, string marker)
        {
            // The parameterless constructor targets the remote with no FactoryParams, so this
            // sends the empty request form.
            var cmd = new GetFactoryParamsCommand();
            var pendingTask = new TaskCompletionSource<InstrumentFactoryParams>(cmd);

            ExecutableCommand cmdExecute = ExecutableCommand.BuilderFrom(cmd)
                .WithResultsCallback((r) =>
                {
                    return pendingTask.TrySetResult(((GetFactoryParamsCommand)r).FactoryParams);
                })
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .Build();

            // A null marker from the one-argument overload is assigned as is.
            cmdExecute.Marker = marker;
            remote.ExecuteCommand(cmdExecute);
            return pendingTask.Task;
        }
    }
}
