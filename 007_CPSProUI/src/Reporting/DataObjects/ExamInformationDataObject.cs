/*
 * Answers one exam field, chosen by the constructor's string, from the subject's CPSpro2010
 * charts. "ExaminerName" comes from the first chart, while "ExamDate" and "ExamTime" come from the
 * earliest chart start. HasData reports whether that field can be given, and _getData returns the
 * formatted value. Any other field name gives no data and a null value.
 */
namespace CPSProUI.Reporting.DataObjects
{
    using CPSCore.CPS;
    using System;
    using System.Linq;

    public class ExamInformationDataObject : BaseDataObject
    {
        private Subject mSubject;

        private string mArg;
        public ExamInformationDataObject(Subject subject, string arg)
        {
            mSubject = subject;
            mArg = arg;
        }

        public override bool HasData
        {
            get
            {
                // ExaminerName counts as present only if the first chart's name differs from the
                // empty string; date and time need just one chart.
                switch (mArg)
                {
                    case "ExaminerName":
                        {
                            var charts = mSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                            if (charts.Count > 0)
                                return charts.First().ExaminerName != string.Empty;
                            break;
                        }
                    case "ExamDate":
                    case "ExamTime":
                        if (mSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010).Count() > 0)
                        {
                            return true;
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null when the subject has no charts or the field name is not recognized.
        /// </summary>
        protected override object _getData(string format)
        {
            switch (mArg)
            {
                case "ExaminerName":
                    {
                        var charts = mSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                        if (charts.Count > 0)
                            return charts.First().ExaminerName;
                        break;
                    }
                case "ExamDate":
                    // The earliest start is found by scanning every chart from DateTime.MaxValue
                    // downward.
                    DateTime dt = DateTime.MaxValue;
                    {
                        var charts = mSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                        if (charts.Count() > 0)
                        {
                            foreach (var chart in charts)
                            {
                                if (chart.ExamStart < dt)
                                {
                                    dt = chart.ExamStart;
                                }
                            }
                            // The date format is fixed as two-digit month, two-digit day and
                            // four-digit year, whatever the current culture.
                            return dt.ToString("MM/dd/yyyy");
                        }
                    }
                    break;
                case "ExamTime":
                    DateTime earliestStart = DateTime.MaxValue;
                    {
                        var charts = mSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                        if (charts.Count() > 0)
                        {
                            foreach (var chart in charts)
                            {
                                if (chart.ExamStart < earliestStart)
                                {
                                    earliestStart = chart.ExamStart;
                                }
                            }

                            // "T" uses the current culture's long time pattern, so the time text
                            // depends on that culture.
                            return earliestStart.ToString("T");
                        }
                    }
                    break;
            }
            return null;
        }
    }
}
