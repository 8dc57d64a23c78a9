/*
 * Builds the printable User Measurements report as a FlowDocument. GetDocument adds, in order, a
 * header, a subject table made from the subject's charts, and a measurement table built from the
 * subject's stored user measurements, with section breaks between them. Tables, rows and breaks
 * are created from named templates through GetResource. Each measurement row pairs a label made of
 * chart, channel, question and capture time with a padded text line whose fields depend on the
 * channel type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Inputs;

using CPSProUI.Providers;

using CPSCore.CPS;

namespace CPSProUI.Reporting.DataObjects
{
    public class UserMeasurementsDataObject : BaseScoringDataObject
    {
        #region Constructors

        // Private variables
        private SubjectProvider mSubjectProvider = null;
        private string mArg = null;

        // Private collections
        private Dictionary<string, int[]> mQuestionTotals = new Dictionary<string, int[]>();
        /// <summary>
        /// Qualified because both Prinonia.Polygraph.Analysis and CPSCore.CPS define a Chart type.
        /// </summary>
        private Dictionary<Prinonia.Polygraph.Analysis.Chart, int[]> mChartTotals = new Dictionary<Prinonia.Polygraph.Analysis.Chart, int[]>();
        private Dictionary<string, int[]> mChannelTotals = new Dictionary<string, int[]>();
        
        public UserMeasurementsDataObject(SubjectProvider subjectProvider, string arg)
            : base("Reporting\\UMStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mArg = arg;
        }

        #endregion

        #region Property Methods

        /// <summary>
        /// Returns an indication regarding whether or not the data object contains data
        /// </summary>
        public override bool HasData
        {
            // Always true, so the section is printed even when no measurements are stored.
            get { return true; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generates the subject information table
        /// </summary>
        private Table GetSubjectInfoTable()
        {
            // Get the list of all charts, along with a date
            IEnumerable<CPSCore.CPS.Chart> charts = mSubjectProvider.Charts;
            // Starting at MaxValue makes the earliest ExamStart win; with no charts the date stays
            // at MaxValue.
            DateTime examDate = DateTime.MaxValue;
            string examiner = string.Empty;
            foreach (CPSCore.CPS.Chart chart in charts)
            {
                // Date
                if (chart.ExamStart < examDate)
                {
                    examDate = chart.ExamStart;
                }

                // Examiner
                if (string.Compare(examiner, chart.ExaminerName, true) != 0)
                {
                    examiner = chart.ExaminerName;
                }
            }

            Table rtbSubjectInfo = GetResource("umXSubjectInfoTable") as Table;

            // One label/value pair per row, filled into the row template below.
            string[,] rows = new string[,]{ {i18n.I18n.tr("cpsproi18n_printing_usermeas_header_labels_subjectid"),mSubjectProvider.ID}, 
                                            {i18n.I18n.tr("cpsproi18n_printing_usermeas_header_labels_date_of_exam"),examDate.ToShortDateString()}, 
                                            {i18n.I18n.tr("cpsproi18n_printing_usermeas_header_labels_subject"),mSubjectProvider.FullNameOrIDBasedOnConfig}, 
                                            {i18n.I18n.tr("cpsproi18n_printing_usermeas_header_labels_examiner"),examiner} };

            // 4 is the row count of the array above.
            for (int i = 0; i < 4; i++)
            {
                rtbSubjectInfo.RowGroups[0].Rows.Add(GetResource("umXSubjectInfoTableRow", rows[i, 0], rows[i, 1]) as TableRow);
            }

            return rtbSubjectInfo;
        }

        /// <summary>
        /// Builds the list content
        /// </summary>
        private string GetListContent(UserMeasurement measurement)
        {
            var result = new System.Text.StringBuilder();

            // Example: Start 1, Stop 3.5, Duration 2.5 gives "[1.00s - 3.50s] 2.50s:   ", 25
            // characters, so 7 spaces are added in front to right-align it in 32.
            string header = string.Format("[{0:0.00}s - {1:0.00}s] {2:0.00}s:   ", measurement.Start, measurement.Stop, measurement.Duration);
            if (header.Length < 32)
            {
                result.Append(' ', 32 - header.Length);
            }
            result.Append(header);

            result.Append(" Magn: ");
            // A negative value is printed as "--" for every field.
            result.Append((measurement.Magnitude < 0) ? "--" : measurement.Magnitude.ToString("0.000"));

            // Magnitude is always shown; the other fields depend on channel type, and types not
            // matched below show magnitude only.
            if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                result.Append(", PkAmp: ");
                result.Append((measurement.PeakAmplitude < 0) ? "--" : measurement.PeakAmplitude.ToString("0.000"));

                result.Append(", Length: ");
                result.Append((measurement.Length < 0) ? "--" : measurement.Length.ToString("0.000"));

                result.Append(", Rate: ");
                result.Append((measurement.Rate < 0) ? "--" : measurement.Rate.ToString("0.000"));
            }
            else if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
            {
                result.Append(", PkAmp: ");
                result.Append((measurement.PeakAmplitude < 0) ? "--" : measurement.PeakAmplitude.ToString("0.000"));

                result.Append(", Rate: ");
                result.Append((measurement.Rate < 0) ? "--" : measurement.Rate.ToString("0.000"));

                result.Append(", Level: ");
                // Level counts as missing only when exactly -1, unlike the other fields, which use
                // any negative value.
                result.Append((measurement.Level == -1) ? "--" : measurement.Level.ToString("0.000"));
            }
            else if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
            {
                // Photoplethysmography channels show Area where other cardiovascular channels show
                // Level.
                if(measurement.ChannelDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                {
                    result.Append(", PkAmp: ");
                    result.Append((measurement.PeakAmplitude < 0) ? "--" : measurement.PeakAmplitude.ToString("0.000"));

                    result.Append(", Rate: ");
                    result.Append((measurement.Rate < 0) ? "--" : measurement.Rate.ToString("0.000"));

                    result.Append(", Area: ");
                    result.Append((measurement.Area < 0) ? "--" : measurement.Area.ToString("0.000"));
                }
                else
                {
                    result.Append(", PkAmp: ");
                    result.Append((measurement.PeakAmplitude < 0) ? "--" : measurement.PeakAmplitude.ToString("0.000"));

                    result.Append(", Rate: ");
                    result.Append((measurement.Rate < 0) ? "--" : measurement.Rate.ToString("0.000"));

                    result.Append(", Level: ");
                    result.Append((measurement.Level == -1) ? "--" : measurement.Level.ToString("0.000"));
                }
            }
            else if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Movement)
            {
                result.Append(", PkAmp: ");
                result.Append((measurement.PeakAmplitude < 0) ? "--" : measurement.PeakAmplitude.ToString("0.000"));

                result.Append(", Length: ");
                result.Append((measurement.Length < 0) ? "--" : measurement.Length.ToString("0.000"));
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds the list header
        /// </summary>
        private string GetListHeader(UserMeasurement measurement)
        {
            // Stays empty for channel types not matched below.
            string chartTypeString = string.Empty;

            if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                if (measurement.ChannelDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic)
                    chartTypeString = "TR";
                else if (measurement.ChannelDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal)
                    chartTypeString = "AR";
                else
                    chartTypeString = "RS";
            }
            // A plain if rather than else-if; respiration values set above are kept because none
            // of these branches match respiration.
            if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
            {
                chartTypeString = "EDA";
            }
            else if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
            {
                if (measurement.ChannelDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                    chartTypeString = "PLE";
                else
                    chartTypeString = "BP";
            }
            else if (measurement.ChannelDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Movement)
            {
                if (measurement.ChannelDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Seat)
                    chartTypeString = "AM1";
                else
                    chartTypeString = "AM2";
            }

            // Yields "chart label, channel label, question - date time".
            return string.Format("{0}, {1}, {2} - {3} {4}", Global.GetChartHeaderLabel(measurement.ChartId), chartTypeString, measurement.QuestionLabel, measurement.CaptureTime.ToShortDateString(), measurement.CaptureTime.ToShortTimeString());
        }

        /// <summary>
        /// Gets the measurements section content
        /// </summary>
        private Table GetMeasurementsSection()
        {
            // Get the table
            Table table = GetResource("umXChartTable", "Measurements") as Table;

            // Only the first stored collection is printed; if none exist the table keeps only its
            // template content.
            var lst = mSubjectProvider.Subject.GetObjects<UserMeasurementsCollection>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            if (lst.Count > 0)
            {
                foreach (UserMeasurement item in lst[0])
                {
                    // Make a header equivalent to the question name header
                    string header = GetListHeader(item);

                    // Make the measurement text
                    string text = GetListContent(item);

                    // Add this row
                    table.RowGroups[0].Rows.Add(GetResource("umXChartTableRow", header, text) as TableRow);
                }
            }

            return table;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds and returns the values document
        /// </summary>
        public override FlowDocument GetDocument()
        {
            // getDocument supplies the base document; blocks are appended in print order.
            FlowDocument icfDoc = getDocument();

            // add header
            icfDoc.Blocks.Add(GetResource("umXHeader", "User Measurements") as Block);

            // Section Break
            icfDoc.Blocks.Add(GetResource("umXSectionBreak") as Block);

            // Subject and Date information
            icfDoc.Blocks.Add(GetSubjectInfoTable());

            // Section Break
            icfDoc.Blocks.Add(GetResource("umXSectionBreak") as Block
            );
            // Measurements List
            icfDoc.Blocks.Add(GetMeasurementsSection());

            // Final section break
            icfDoc.Blocks.Add(GetResource("umXSectionBreak") as Block);

            return icfDoc;
        }
        #endregion
    }
}
