namespace Prinonia.Media.Filters
{
    /// <summary>
    /// Provides an object representation of an unmanaged filter instance.
    /// </summary>
    internal class DSFilter : Util.PUnknown, IDSFilter
    {
        protected IDSFilterInfo _filterInfo;
        /// <summary>
        /// Takes over the given interface pointer through PUnknown, which releases it on dispose.
        /// </summary>
        public unsafe DSFilter(IDSFilterInfo filterInfo, IUnknown* pUnknown)
            : base(pUnknown)
        {
            // If storing the info throws, the base object is disposed so the wrapped pointer is
            // released.
            bool needDispose = true;
            try
            {
                _filterInfo = filterInfo;
                needDispose = false;
            }
            finally
            {
                if (needDispose)
                {
                    base.Dispose(true);
                }
            }
        }

        public virtual IDSFilterInfo Info
        {
            get
            {
                return _filterInfo;
            }
        }

        /// <summary>
        /// Overriden to give a nice output of the name.
        /// </summary>
        /// <returns> The object type. </returns>        
        public override string ToString()
        {
            // Throws if constructed with null info.
            return _filterInfo.FriendlyName;
        }
    }
}
