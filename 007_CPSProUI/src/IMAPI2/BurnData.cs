using IMAPI2.Interop;

namespace IMAPI2
{
    /// <summary>
    /// Progress of a burn, filled by the burn worker and handed to ProgressChanged: the step, the
    /// status text while the image is built, and IMAPI2's write progress while data is written.
    /// </summary>
    class BurnData
    {
        public string uniqueRecorderId;
        public string statusMessage;
        public BURN_MEDIA_TASK task;

        // IDiscFormat2DataEventArgs values
        public long elapsedTime;
        public long remainingTime;
        public long totalTime;
        public IMAPI_FORMAT2_DATA_WRITE_ACTION currentAction;
        public long startLba;
        public long sectorCount;
        public long lastReadLba;
        public long lastWrittenLba;
        public long totalSystemBuffer;
        public long usedSystemBuffer;
        public long freeSystemBuffer;
    }
}
