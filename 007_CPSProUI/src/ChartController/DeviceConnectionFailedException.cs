/*
 * An exception type with no message or data; only its type marks the failure.
 */
namespace CPSProUI.ChartController
{
    internal class DeviceConnectionFailedException : System.Exception
    {
        public DeviceConnectionFailedException()
        {
        }
    }
}
