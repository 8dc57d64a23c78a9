/*
 * Wraps COM initialization and teardown for the calling thread.
 */
using System.Runtime.InteropServices;

namespace Prinonia.Media
{
    public class MediaContext
    {
        public MediaContext()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Init()
        {
            // Flag 0 is COINIT_MULTITHREADED. Any non-negative HRESULT, including S_FALSE, counts
            // as success and needs a matching Uninitialize.
            return Module1.CoInitializeEx(null, 0u) >= 0;
        }

        public void Uninitialize()
        {
            Module1.CoUninitialize();
        }
    }
}
