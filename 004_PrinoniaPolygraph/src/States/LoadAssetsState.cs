/*
 * Writes screen asset blocks to the display's external flash, skipping blocks whose checksum
 * already matches. For each asset, it reads the device checksums for the asset's address range
 * once, then compares them block by block and rewrites only the mismatches. Progress is reported
 * per block and again after each asset.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using VASTRemote.Communication;
using Prinonia.Core.Firmware;
using Prinonia.Core.Encoders;

namespace Prinonia.Polygraph.States
{
    public class LoadAssetsState : AbstractState
    {
        public List<ScreenAssetFile> ScreenAssets { get; set; }

        /// <summary>
        /// ScreenAssets must be non-null. An empty list reports no progress and still returns
        /// LoadAssetsSuccess.
        /// </summary>
        public override async Task<StateExecuteResultEnum> Execute()
        {
            Logger.Log(LogLevel.Info, "LoadAssetsState", "Beginning to load assets...");

            int currentScreenNumber = 0;

            foreach (var screenAsset in ScreenAssets)
            {

                // The returned list is indexed by block number below, so it needs at least
                // SizeInBlocks entries.
                var meta = await this.BurnableDevice.GetExternalFlashChecksum(CommandTarget.Display, screenAsset.Metadata.StartAddress, screenAsset.Metadata.SizeInBlocks, 3);

                Logger.Log(LogLevel.Info, "LoadAssetsState", String.Format("loading asset \"{0}\"", screenAsset.Metadata.Name));

                // Update the checksums on the device
                for (int i = 0; i < screenAsset.Metadata.SizeInBlocks; i++)
                {
                    // The result is (0.2 + 0.8 × block fraction + assets done) / asset count. With
                    // 2 assets, block 5 of 10 in the first asset gives (0.2 + 0.4 + 0) / 2 = 0.3.
                    OnStateProgress(((.2 + .8 * (i * 1.0 / screenAsset.Metadata.SizeInBlocks) + (currentScreenNumber * 1.0)) / ScreenAssets.Count), screenAsset.Metadata.Name);

                    // The MD5 checksums are compared through their hex strings.
                    if (HexEncoder.GetString(meta[i].MD5Checksum) != HexEncoder.GetString(screenAsset.MemoryBlocks[i].MD5Checksum))
                    {
                        Logger.Log(LogLevel.Info, "LoadAssetsState", "block #" + i.ToString() + " checksum mismatch - writing to address: " + screenAsset.MemoryBlocks[i].Index);

                        // Each mismatched block gets up to 3 write attempts. A thrown exception
                        // counts as a failed attempt.
                        int attempts = 3;
                        bool status;

                        //don't let a single block stop the firmware from overall coming across
                        do
                        {
                            try
                            {
                                status = await this.BurnableDevice.WriteExternalFlash(CommandTarget.Display, screenAsset.MemoryBlocks[i].Index, screenAsset.MemoryBlocks[i].Data);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(LogLevel.Info, "LoadAssetsState", "  error: " + ex.Message + "; retrying..");
                                status = false;
                            }

                            attempts--;
                        } while (attempts > 0 && !status);
                    }
                    // Execution yields for 1 ms after every block, whether or not that block was
                    // written.
                    await Task.Delay(TimeSpan.FromMilliseconds(1));
                }

                currentScreenNumber += 1;

                // Marks the asset as complete; after the first of 2 assets, this reports 0.5.
                OnStateProgress(currentScreenNumber * 1.0 / ScreenAssets.Count, screenAsset.Metadata.Name);
            }

            Logger.Log(LogLevel.Info, "LoadAssetsState", "done");

            // Returned even if some block still failed after all its attempts, since the write
            // status is not checked after the retry loop.
            return StateExecuteResultEnum.LoadAssetsSuccess;
        }
    }
}
