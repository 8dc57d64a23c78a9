/*
 * Exposes the Usb.Hid object of a CPSpro device as one read-only property.
 */
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.CPSpro
{
    public interface ICPSproDevice
    {
        Usb.Hid Hid { get; }
    }
}
