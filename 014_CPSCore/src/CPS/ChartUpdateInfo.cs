/*
 * Mutable set of exam, examiner, instrument and cuff-pressure details. The Chart constructor
 * copies these when it builds a new chart. Passing no info there instead gives a chart with
 * default values and Manual presentation.
 */
using Prinonia.Core.IO;
using System;

namespace CPSCore.CPS
{
    public class ChartUpdateInfo
    {
        public ChartUpdateInfo()
        {
            // Defaults to Manual, so an info object with no mode set produces the same mode as a
            // chart created without info.
            this.StimulusPresentationMode = StimulusPresentationMode.Manual;
        }

        public DateTime ExamStart { get; set; }
        public DateTime ExamEnd { get; set; }

        public string ExaminerName { get; set; }
        public string ExaminerPhone { get; set; }
        public string ExaminerEmail { get; set; }
        public string ExaminerOrganization { get; set; }

        public InstrumentType Instrument { get; set; }
        public string InstrumentSerialNumber { get; set; }
        public string InstrumentFirmware { get; set; }

        public int BeginCuffPressure { get; set; }
        public int EndCuffPressure { get; set; }
        public double CaptureRate { get; set; }

        public StimulusPresentationMode StimulusPresentationMode { get; set; }

    }
}
