/*
 * Brings one target's flash in line with a firmware file. It reads block checksums from the
 * device, rewrites only the blocks whose MD5 differs, rewrites the metadata block if it differs,
 * and then asks the device to save the image. Checksums are read in batches of up to 32 and
 * collected in device order, so the second pass can pair them with the file's blocks by position.
 * Block and metadata writes are each tried three times before an exception leaves Execute.
 * Progress runs 0–0.15 while checksumming, 0.15–0.80 while writing blocks and 0.85–1.0 while
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prinonia.Core.Firmware;

namespace Prinonia.Polygraph.States
{
    public class WriteFirmwareState : AbstractState
    {
        public FirmwareFile Firmware { get; set; }

        public override async Task<StateExecuteResultEnum> Execute()
        {
            var destination = Target.ToString();
            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "-- Destination = " + destination);

            var efi = Firmware;
            var attempts = 3;
            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "loaded firmware file");

            // Without a device it returns StateFailed before any reads, and the state machine
            // retries that as an ordinary failure.
            if (BurnableDevice == null)
            {
                return StateExecuteResultEnum.StateFailed;
            }

            // Read before any writes, so the later metadata comparison uses what the device held
            // at the start of this run.
            var curFirmwareInfo = await BurnableDevice.GetFirmwareInfo(Target);

            var curBlockNbr = 0;
            var blocksThatDontMatch = "";
            var numBlocksToUpdate = 0;

            //Calculate MemoryBlock checksums, compare to actual memory block exists in image
            var allChecksums = new List<MemoryBlockMetadata>();
            while (curBlockNbr < efi.MemoryBlocks.Count)
            {
                // Block indices are taken to run on from the first file block's Index. Each batch
                // is the smaller of 32 and the blocks left, so 70 blocks are read as 32, 32 and 6.
                var deviceChecksums = await BurnableDevice.GetExternalFlashChecksum(
                                                                       Target,
                                                                       ((MemoryBlockMetadata)efi.MemoryBlocks[0]).Index + curBlockNbr,
                                                                       Math.Min(32, efi.MemoryBlocks.Count - curBlockNbr),
                                                                       3);

                for (var n = 0; n < deviceChecksums.Count; n++)
                {
                    allChecksums.Add(deviceChecksums[n]);
                    // The n-th returned checksum is compared with file block curBlockNbr + n, so
                    // this relies on the device returning entries in the requested order.
                    if (!ChecksumMatch(((MemoryBlockMetadata)efi.MemoryBlocks[curBlockNbr + n]).MD5Checksum, deviceChecksums[n].MD5Checksum))
                    {
                        blocksThatDontMatch = $"{blocksThatDontMatch}{((MemoryBlockMetadata)efi.MemoryBlocks[curBlockNbr + n]).Index};";
                        numBlocksToUpdate++;
                    }
                }

                // Advances by the number of checksums actually returned, not by the batch size
                // that was requested.
                curBlockNbr += deviceChecksums.Count;

                // we use 15 percent here because the steps in the 
                // "WriteFirmware" state are 15% 
                OnStateProgress((0.15) * curBlockNbr * 1.0 / efi.MemoryBlocks.Count);
            }
            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "Calculated Memoryblocks");

            if (blocksThatDontMatch != "")
            {
                Logger.Log(LogLevel.Debug, "WriteFirmwareState", $"{numBlocksToUpdate} of {allChecksums.Count} blocks need to be updated: {blocksThatDontMatch}");
            }
            else
            {
                Logger.Log(LogLevel.Debug, "WriteFirmwareState", $"None of the blocks need to be updated (all {allChecksums.Count} memory blocks match)");
            }

            //check image if it has any new blocks. If yes download
            curBlockNbr = 0;
            var success = false;
            // Second pass: allChecksums[i] pairs with the i-th file block. Matching blocks are
            // skipped but still advance progress.
            foreach (MemoryBlock memBlock in efi.MemoryBlocks)
            {
                if (!ChecksumMatch(memBlock.MD5Checksum, allChecksums[curBlockNbr++].MD5Checksum))
                {
                    // Each mismatched block gets three tries. On failures the log shows 2, 1 and
                    // then 0 attempts left, and the third failure throws out of Execute instead of
                    // returning StateFailed.
                    attempts = 3;
                    do
                    {
                        try
                        {
                            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "writing firmware block 0x" + memBlock.Index.ToString("X2") + " to external flash");

                            // A successful write breaks out before the decrement, leaving attempts
                            // at 1 or more.
                            await BurnableDevice.LoadFirmware(Target, memBlock, true);
                            break;
                        }
                        catch (Exception ex0)
                        {
                            Logger.Log(LogLevel.Debug,
                                       "WriteFirmwareState",
                                       string.Concat(
                                                     "writing block 0x",
                                                     memBlock.Index.ToString("X2"),
                                                     " failed (",
                                                     (attempts - 1).ToString(),
                                                     " attempts left)"));
                        }

                        attempts--;

                        if (attempts == 0)
                        {
                            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "gave up");

                            throw new Exception("Write firmware block failed; Gave up after 3 attempts");
                        }
                    }
                    while (attempts > 0);
                }

                // With 70 blocks, after the 35th block this is 0.15 + 0.65 × 0.5 = 0.475. The band
                // ends at 0.80, and the jump to 0.85 comes after the metadata step.
                OnStateProgress((0.15) + (0.65) * curBlockNbr * 1.0 / efi.MemoryBlocks.Count);
            }

            // Metadata is rewritten when either the MD5 differs or the device's Equals comparison
            // with the file metadata fails; the same three-try rule applies.
            if (!ChecksumMatch(curFirmwareInfo.MD5Checksum, efi.Metadata.MD5Checksum) || !curFirmwareInfo.Equals(efi.Metadata))
            {
                //device has older firmware, update the metadata in external flash
                attempts = 3;
                do
                {
                    try
                    {
                        Logger.Log(LogLevel.Debug, "WriteFirmwareState", "writing metadata block to location 0x0F in external flash");

                        await BurnableDevice.LoadFirmwareMetadata(Target, efi);
                        break;
                    }
                    catch (Exception)
                    {
                        Logger.Log(LogLevel.Debug, "WriteFirmwareState", "writing metadata block failed (" + (attempts - 1) + " attempts left)");
                    }

                    attempts--;

                    if (attempts == 0)
                    {
                        Logger.Log(LogLevel.Debug, "WriteFirmwareState", "gave up");

                        throw new Exception("Write firmware metadata failed; Gave up after 3 attempts");
                    }
                }
                while (attempts > 0);

                Logger.Log(LogLevel.Debug, "WriteFirmwareState", $"Firmware Build: {efi.Metadata.Date.ToUniversalTime().Date.ToShortDateString()}");
            }
            else
            {
                Logger.Log(LogLevel.Debug, "WriteFirmwareState", $"{destination} firmware metadata matches firmware from file; no need to update");
            }

            OnStateProgress(0.85);

            //save image
            success = attempts > 0;
            try
            {
                // The callback reports blocks saved. With SizeInBlocks 100 and blockIndex 50,
                // progress is 0.85 + 0.15 × 0.5 = 0.925.
                await BurnableDevice.SaveFirmware(
                                                  Target,
                                                  blockIndex =>
                                                      {
                                                          Logger.Log(LogLevel.Debug, "WriteFirmwareState", "saving firmware in progress: " + blockIndex + " of " + efi.Metadata.SizeInBlocks + " saved");
                                                          OnStateProgress(0.85 + 0.15 * blockIndex * 1.0 / efi.Metadata.SizeInBlocks);
                                                      });
            }
            catch (Exception ex)
            {
                // A save failure is logged and returned as StateFailed, so the state machine
                // retries the whole state, unlike block and metadata write failures, which throw.
                Logger.Log(LogLevel.Debug, "WriteFirmwareState", "saving block failed: +" + ex.Message);
                success = false;
            }

            Logger.Log(LogLevel.Debug, "WriteFirmwareState", "Finished Writing");
            if (success)
            {
                OnStateProgress(1.0);
                return StateExecuteResultEnum.WriteFirmwareSuccess;
            }
            else
            {
                return StateExecuteResultEnum.StateFailed;
            }
        }

        /// <summary>
        /// Compares bytes one by one. Arrays of different length never match, and the loop checks
        /// every byte instead of stopping at the first difference.
        /// </summary>
        private bool ChecksumMatch(byte[] left, byte[] right)
        {
            var match = true;

            //length of md5 hash should always be the same length
            if (left.Length != right.Length) return false;

            for (var i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    match = false;
                }
            }

            return match;
        }
    }
}
