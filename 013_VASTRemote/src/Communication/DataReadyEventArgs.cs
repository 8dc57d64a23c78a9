using System;

namespace VASTRemote.Communication
{
    /// <summary>
    /// One sampling of every channel in a data frame.
    /// </summary>
    public struct SampleData
    {
        public uint MicroSecondsOffset;
        public uint PLE;
        public int SC;
        public int SR;
        public int AR;
        public int TR;
        public int ARz;
        public int TRz;
        public int BP;
        public int SeatSensor;
        public int HeadMovement;
        public int RightArmMovement;
        public int LeftArmMovement;
        public int RightFootMovement;
        public int LeftFootMovement;
        public int AnalogVoice;
    }

    /// <summary>
    /// A data frame (DataFrameReadyCommand) received while the instrument collects.
    /// </summary>
    public class DataReadyEventArgs : EventArgs
    {
        public int Id { get; set; }
        public int Seq { get; set; }
        public SampleData[] Samples { get; set; }
        public TimeSpan RTC { get; set; }
        public double T1 { get; set; }
        public double T2 { get; set; }
        public int SOPCounter { get; set; }
    }
}
