/*
 * Declares the callback shape that passes a single RecordingDevice to its handlers.
 */
namespace CPSProUI.Providers
{
    public delegate void RecordingDeviceUpdated(RecordingDevice device);
}
