/*
 * Wraps a device moniker in a PUnknown, and gives subclasses an InitFilter hook to configure the
 * filter made from it.
 */
using System;
using Prinonia.Media.Util;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Recording {
    public partial class AVInputDevice {

        private PUnknown m_moniker;
        private String m_cachedFriendlyName = null;


        protected unsafe AVInputDevice(IMoniker* obj) {
            m_moniker = new PUnknown((IUnknown*)obj);
        }


        /// <summary>
        /// Does nothing here; the audio and video devices override it to apply their configuration.
        /// </summary>
        protected virtual unsafe void InitFilter(IBaseFilter* filter) {}

    

        public override string ToString() {
            return this.FriendlyName;
        }
                

    }

}
