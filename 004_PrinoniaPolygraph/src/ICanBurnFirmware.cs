/*
 * Declares the firmware programming operations held as BurnableDevice by IState and
 * IStateProvider. Each bootloader, flash read or write, checksum and firmware load call names a
 * CommandTarget. It also carries connection and operating-mode members so that the update steps
 * can connect and check the device mode.
 */
using Prinonia.Core.Firmware;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VASTRemote;
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace Prinonia.Polygraph
{
    public interface ICanBurnFirmware
    {
        Task EnterBootLoaderMode(CommandTarget target);

        Task ExitBootLoaderMode(CommandTarget target);

        /// <summary>
        /// Reads metadata for numBlocks blocks starting at firstBlockIndex, taking a retry count.
        /// </summary>
        Task<List<MemoryBlockMetadata>> GetExternalFlashChecksum(CommandTarget target, int firstBlockIndex, int numBlocks, int retry);

        Task<FirmwareMetadata> GetFirmwareInfo(CommandTarget target);

        Task<MemoryBlockMetadata> GetInternalFlashChecksum(CommandTarget target, int location);

        Task<byte[]> ReadExternalFlash(CommandTarget target, int blockIndex);

        Task<byte[]> ReadInternalFlash(CommandTarget target, int blockIndex);

        /// <summary>
        /// The progress callback receives an int while firmware is saved.
        /// </summary>
        Task SaveFirmware(CommandTarget target, Action<int> progressCallback);

        Task<bool> LoadFirmware(CommandTarget target, MemoryBlock memoryBlock, bool force);

        Task<bool> LoadFirmwareMetadata(CommandTarget target, FirmwareFile firmwareFile);

        Task<bool> WriteExternalFlash(CommandTarget target, int blockIndex, byte[] data);

        PolygraphDeviceOperatingMode OperatingMode { get; }

        Task<bool> Connect();

        bool IsConnected { get; }
    }
}
