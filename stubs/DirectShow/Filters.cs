// Stand-in for the native half of Prinonia.Media's filter classes (DirectShow host not in the
// repository): a filter registers by path and GUID without loading its library, so the filter
// manager works; creating a filter instance needs the host and fails with MediaException.
using System;
using System.Runtime.InteropServices;

namespace Prinonia.Media.Util {
    public partial class PUnknown {
        public unsafe PUnknown(IUnknown* pUnk) {
            m_pUnk = pUnk;
        }

        private unsafe void InternalUnsafeDispose() {
            if (m_pUnk != null) {
                Marshal.Release((IntPtr)m_pUnk);
                m_pUnk = null;
            }
        }
    }
}

namespace Prinonia.Media.Filters {
    public partial class DSFilterFactory {
        public unsafe DSFilterFactory(string libFileName, Guid filterId, DSFilterType filterType, string filterFriendlyName) {
            _filterInfo = CreateFilterInfo(filterId, libFileName, filterType, filterFriendlyName, _classFactory);
        }

        protected virtual unsafe IDSFilterInfo CreateFilterInfo(Guid filterId, string filterPath, DSFilterType filterType, string filterFriendlyName, IClassFactory* filterClassFactory) {
            return new DSFilterInfo(filterId, filterPath, filterFriendlyName, filterType);
        }

        protected virtual unsafe IDSFilter CreateFilterInstance(IClassFactory* classFactory) {
            throw new MediaException("Cannot create filter " + _filterInfo.FriendlyName + ": it needs the DirectShow host, which is not part of this build.");
        }

        private unsafe void InternalUnsafeDispose() {
            _classFactory = null;
            _libHandle = null;
        }
    }
}

namespace Prinonia.Media.Filters.Encoders {
    /// <summary>An encoder filter instance.</summary>
    internal class Encoder {
    }

    internal class AudioEncoder : Encoder {
    }
}
