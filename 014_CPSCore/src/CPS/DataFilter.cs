using System;
using System.Collections;
using System.Collections.Generic;

using Prinonia.Core;

using CPSCore;

namespace CPSCore.CPS
{
    /// <summary>
    /// A base class for filtering CPS data.
    /// </summary>
    public abstract class DataFilter : IData, IEnumerable<double>, IEnumerable
    {
        /// <summary>
        /// This field is read directly by GetEnumerator, so an override of FilteredData does not
        /// affect enumeration.
        /// </summary>
        private double[] m_filteredData;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DataFilter class.
        /// </summary>
        /// <param name="data">Data to filter.</param>
        /// <param name="linkedFilter">Filter that the filtered output is linked to. This is passed in just to have a reference to it, it is not applied.</param>
        protected DataFilter(IData data, DataFilter linkedFilter)
        {
            this.Data = data;
            // The region is copied once at construction and cannot change afterwards, so a filter
            // has to be rebuilt to pick up a new region.
            this.ActiveTimeRegion = this.Data.ActiveTimeRegion;
            this.LinkedFilter = linkedFilter;

            // Initialize calls the virtual ApplyFilter before any derived constructor body has
            // run, so derived fields are still at their defaults when the filter first runs.
            Initialize();
        }
        #endregion

        #region IData

        /// <summary>
        /// Returns active time region from input data.
        /// </summary>
        public TimeRange ActiveTimeRegion { get; }

        public virtual double Frequency
        {
            get
            {
                return Data.Frequency;
            }
        }

        /// <summary>
        /// Total number of samples in the filtered data.
        /// </summary>
        public virtual int Count
        {
            get
            {
                // Count comes from the input, not from FilteredData, so it holds only while a
                // filter keeps the sample count unchanged.
                return Data.Count;
            }
        }

        /// <summary>
        /// Get the sample at the specified index.
        /// </summary>
        public virtual double this[int index]
        {
            get
            {
                return this.FilteredData[index];
            }
        }

        /// <summary>
        /// Convert filtered data to byte array.
        /// </summary>
        public virtual byte[] ConvertToByteArray()
        {
            return CPSUtil.DoublesToBytes(this.FilteredData);
        }

        public virtual void CopyTo(double[] array)
        {
            // The target array must hold at least FilteredData.Length elements or Array.Copy
            // throws.
            Array.Copy(FilteredData, 0, array, 0, FilteredData.Length);
        }

        public virtual void CopyTo(int[] array)
        {
            for (int i = 0; i < FilteredData.Length; i++)
            {
                // The cast truncates toward zero, e.g. -2.7 becomes -2.
                array[i] = (int)FilteredData[i];
            }
        }

        #endregion

        #region IEnumerator

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        public IEnumerator<double> GetEnumerator()
        {
            // This enumerates the stored array and bypasses the virtual FilteredData getter.
            return ((IEnumerable<double>)m_filteredData).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the filter to the data.
        /// </summary>
        protected abstract void ApplyFilter();

        protected virtual void Initialize()
        {
            // The input is copied into a fresh buffer, so filtering never changes the upstream
            // data.
            FilteredData = new double[this.Data.Count];
            this.Data.CopyTo(m_filteredData);
            ApplyFilter();
        }
 
        #endregion

        #region Properties

        public IData Data { get; }

        public DataFilter LinkedFilter { get; }

        /// <summary>
        /// Filtered data.
        /// </summary>
        protected virtual double[] FilteredData {
            get
            {
                return m_filteredData;
            }
            set
            {
                m_filteredData = value;
            }
        }
        #endregion
    }
}
