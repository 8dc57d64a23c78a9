/*
 * Applies a single Edit to the output of another filter. For Ignore edits no filtered copy is
 * made: reads return a fresh copy of the input and writes throw. For other types the edit is
 * applied once at construction, and reads fall back to a copy of the input while the edit is
 * disabled.
 */
using System;

namespace CPSCore.CPS
{
    public class EditFilter : DataFilter
    {
        private Edit m_edit;
        private SignalDescriptor.DescriptorType m_type;
        decimal m_chartVersion;

        public EditFilter(Edit edit, DataFilter data, SignalDescriptor.DescriptorType type, decimal chartVersion) : base(data, data)
        {
            m_edit = edit;
            m_type = type;
            m_chartVersion = chartVersion;
            if (m_edit.Type != EditType.Ignore)
            {
                base.Initialize();
            }
        }

        protected override double[] FilteredData {
            get {
                if (m_edit.Type != EditType.Ignore && m_edit.Enabled)
                {
                    return base.FilteredData;    
                }
                else
                {
                    double[] data = new double[Data.Count];
                    Data.CopyTo(data);
                    return data;
                }
            }
            set {
                if (m_edit.Type != EditType.Ignore)
                {
                    base.FilteredData = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Left empty because the base constructor calls this before m_edit is set; the constructor
        /// calls base.Initialize itself once the edit is known.
        /// </summary>
        protected override void Initialize()
        {
            //do nothing
        }

        protected override void ApplyFilter()
        {
            CPSUtil.ApplyEdit(m_edit, m_type, base.FilteredData, (int)Data.Frequency, m_chartVersion);
        }

    }
}
