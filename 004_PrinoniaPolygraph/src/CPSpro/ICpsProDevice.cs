using VASTRemote.Commands;
using VASTRemote.Communication;
using USB = Usb;

namespace Prinonia.Polygraph.CPSpro
{
    /// <summary>
    /// Exposes the USB HID handle for the device.
    /// </summary>
    public interface ICPSproDevice
    {
        USB.Hid Hid { get; }
    }
}
